/*
 * Reuses bill rows from a source Gc in the current Gc and links each reused row back to its
 * source. ReuseQd copies the selected rows and pastes them into the current Gc. ReuseGcl then
 * writes a reused quantity into each pasted row's Jss, and SetGlQdData stores on each pasted row
 * the source GId, the source row Id and a path string. Both methods pair source and pasted rows by
 * their position among ZhysLb 1 rows, so they depend on the paste keeping that order. TiQuGcl and
 * EditGlqdBatchForMainView run their edits inside one undo batch, and CancelGlHtQd_ForCall clears
 * the link and reports both old and new values through ChangeFactory.
 */
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.Bizlogic.Service.Yss;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Core.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.PropertyInject;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Collections;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using MonitoredUndo;
using System.IO;
using System.Xml.Serialization;
using Alvorio.ZaoJia.NetCore.ControlFunctions;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Models;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface.Yss;
using Alvorio.ZaoJia.NetCore.StandardFunctions.Container;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save
{
	public partial class JsshYss : Alvorio.ZaoJia.NetCore.Bizlogic.Service.Yss.YssService, Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.IJsshYss, Alvorio.ZaoJia.NetCore.StandardFunctions.Container.IYsExtension, Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack.IMethodCallbackRefresh
	{
		private void CancelGlHtQd_ForCall(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GcBase curGc, Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys curZhys)
		{
			// The old values are captured before the fields are cleared, because each OnChanging
			// call needs the previous value alongside the new one.
			Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon.ZhysJsCommon jsshCommon = curZhys.GetJsshCommon(curGc);
			System.Tuple<string, int> oldDicHtQdId = jsshCommon.DicHtQdId;
			string oldHtQdBh = jsshCommon.HtQdBh;
			jsshCommon.DicHtQdId = null;
			jsshCommon.HtQdBh = "";
			Alvorio.NetCore.Factory.GlobalData.ChangeFactory.OnChanging(curGc, curZhys, curZhys.GetJsshPropertyName(curGc, "") + ".DicHtQdId", oldDicHtQdId, jsshCommon.DicHtQdId, null);
			Alvorio.NetCore.Factory.GlobalData.ChangeFactory.OnChanging(curGc, curZhys, curZhys.GetJsshPropertyName(curGc, "") + ".HtQdBh", oldHtQdBh, jsshCommon.HtQdBh, null);
		}

		/// <summary>
		/// Nothing runs, not even the final recalculation, when the source project's GlobalZaoJia
		/// entry is missing.
		/// </summary>
		[Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack.MethodCallbackRefreshAttribute, Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack.AutoTestMethod]
		public virtual void ReuseQd(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GcBase curGc, Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GcBase sourceGc, System.Collections.Generic.List<Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys> selectQd, bool copyChildren, int ReuseGclType, decimal LcLow = -15m, decimal LcTop = 15m, bool IsDealHtngcl = false)
		{
			string projectGcGuid = sourceGc.ProjectGcGuid;
			if (GlobalZaoJia.ZaoJiaData.TryGetValue(projectGcGuid, out GlobalZaoJia globalZaoJia))
			{
				// Rows with Cslb 0 take priority and go into the YSS list. Only when there are
				// none are the Cslb 2 rows used, and those go into the ZCB list.
				System.Collections.Generic.IEnumerable<Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys> selectedQd = from o in selectQd
				where o.Cslb == 0
				select o;
				Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ListEx<Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys> targetList;
				byte cslb;
				if (selectedQd == null || !selectedQd.Any())
				{
					selectedQd = from o in selectQd
					where o.Cslb == 2
					select o;
					targetList = (curGc.GcData(Alvorio.NetCore.Factory.EpDataType.EpDT_Jssh_ZCB) as Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ListEx<Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys>);
					cslb = 2;
				}
				else
				{
					targetList = (curGc.GcData(Alvorio.NetCore.Factory.EpDataType.EpDT_Jssh_YSS) as Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ListEx<Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys>);
					cslb = 0;
				}
				if (selectedQd != null)
				{
					// The selected rows are copied by Id first, because the PasteInsertRow call
					// below pastes from the source Gc after this copy.
					YssStd.Copy_Yss(sourceGc.GcGuid, selectedQd.Select((Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys a) => a.Id).ToList(), false, copyChildren);
					Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Models.DefaultPropertyInjectConfig defaultPropertyConfig = curGc.GetDefaultPropertyConfig();
					// Pasted rows get a property-inject core built from GetJsCommon for a Js Gc or
					// from GetShCommon(false) for an Sh Gc. Any other Gc keeps the config's
					// existing factory.
					if (curGc.IsJs())
					{
						defaultPropertyConfig.CreateZhysPropertyChangeFunc = ((Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys zhys) => new Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.PropertyInject.ZhysPropertyInjectCore(curGc, zhys, zhys.GetJsCommon(), true));
					}
					else if (curGc.IsSh())
					{
						defaultPropertyConfig.CreateZhysPropertyChangeFunc = ((Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys zhys) => new Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.PropertyInject.ZhysPropertyInjectCore(curGc, zhys, zhys.GetShCommon(false), true));
					}
					System.Collections.Generic.List<Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys> rows = null;
					// The config applies only inside this using scope, so it affects the rows
					// created by the paste.
					using (Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.PropertyInjectHelpers.UsingPropertyInjectConfig(curGc, defaultPropertyConfig, null))
					{
						// Rows are appended after the last row. For a list of five rows, the last
						// row's index is 4, so pasting starts at 5.
						rows = YssStd.PasteInsertRow(sourceGc.GcGuid, curGc.GcGuid, targetList.IndexOf(targetList.LastOrDefault()) + 1, cslb, false, false, false, true, 0);
					}
					// Quantities are written before the link data is set. Both calls receive the
					// selected source rows and the pasted rows in matching order.
					ReuseGcl(sourceGc, curGc, selectedQd, rows, ReuseGclType, IsDealHtngcl, LcTop);
					string xmTreeMcPath_WithOutXmMc = GetXmTreeMcPath_WithOutXmMc(globalZaoJia.LstXmTree, sourceGc);
					SetGlQdData(sourceGc, curGc, selectedQd, rows, xmTreeMcPath_WithOutXmMc);
				}
				// The current Gc is recalculated together with everything above it, even when no
				// rows were pasted.
				GlobalZaoJia.ZaoJiaData[curGc.ProjectGcGuid].Project.Cal.CalAll(curGc.GcGuid, Alvorio.ZaoJia.NetCore.InterfaceAndModel.EnumCal.SelfAndUp);
			}
		}

		public void SetGlQdData(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GcBase sourceGc, System.Collections.Generic.IEnumerable<Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys> source, System.Collections.Generic.IEnumerable<Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys> tag, string gcPath)
		{
			// Passing sourceGc as curGc means the link fields are read and written through
			// GetJsshCommon(sourceGc) on the target rows.
			SetGlQdData(sourceGc, sourceGc, source, tag, gcPath);
		}

		private void SetGlQdData(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GcBase sourceGc, Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GcBase curGc, System.Collections.Generic.IEnumerable<Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys> source, System.Collections.Generic.IEnumerable<Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys> tag, string gcPath)
		{
			// Only linked rows (ZhysLb 1) are paired, by index. The tag rows must contain at least
			// as many such rows as the source, because the loop is bounded by the source count.
			List<Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys> glQd = (from o in source
			where o.ZhysLb == 1
			select o)?.ToList();
			IEnumerable<Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys> tagGlQd = from o in tag
			where o.ZhysLb == 1
			select o;
			List<Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys> glJs = tagGlQd?.ToList();
			for (int i = 0; i < glQd.Count; i++)
			{
				Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon.ZhysJsCommon jsshCommon = glJs[i].GetJsshCommon(curGc);
				jsshCommon.DicHtQdId = System.Tuple.Create(sourceGc.GId, glQd[i].Id);
				// For example, gcPath "A/B" and a row Bh of "01" give "A/B/01".
				jsshCommon.HtQdBh = gcPath + "/" + glQd[i].Bh;
			}
		}

		public void ReuseGcl(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GcBase sourceGc, Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GcBase curGc, System.Collections.Generic.IEnumerable<Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys> source, System.Collections.Generic.IEnumerable<Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys> tag, int ReuseGclType, bool IsDealHtngcl, decimal LcTop)
		{
			System.Collections.Generic.IEnumerable<Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys> sourceGlQd = from o in source
			where o.ZhysLb == 1
			select o;
			List<Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys> glQd = sourceGlQd?.ToList();
			IEnumerable<Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys> tagGlQd = from o in tag
			where o.ZhysLb == 1
			select o;
			List<Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys> glJs = tagGlQd?.ToList();
			// Pairing is by position, so a different count of ZhysLb 1 rows on either side stops
			// the whole reuse with an exception.
			if (glQd?.Count != glJs?.Count)
			{
				throw new System.Exception("复用工程量出错：清单数量不一致");
			}
			for (int i = 0; i < glQd.Count; i++)
			{
				// With ReuseGclType 0 the reused quantity is based on the overrun, with 1 it is
				// the source Sl, and any other type leaves it at 0.
				decimal reuseSl = default(decimal);
				if (ReuseGclType == 0)
				{
					// The result is Sl minus the cap. For example, with Yssl 100 and LcTop 15 the
					// cap is 115. An Sl of 130 reuses 15. An Sl of 110 gives -5, so the source Sl
					// of 110 is used and, if IsDealHtngcl is set, the source Jss is set to 0. An
					// Sl of exactly 115 gives 0, which is then reused as is.
					reuseSl = DealJsGclByLc(sourceGc, glQd[i], LcTop, IsDealHtngcl);
					if (reuseSl < 0m)
					{
						reuseSl = glQd[i].GetJsshCommon(sourceGc).Sl;
						if (IsDealHtngcl)
						{
							EditJsSl(sourceGc, glQd[i], "Jss", glQd[i].GetJsshCommon(sourceGc).Jss, (object)0);
						}
					}
				}
				else if (ReuseGclType == 1)
				{
					reuseSl = glQd[i].GetJsshCommon(sourceGc).Sl;
				}
				// If either Sl or Cysl on the target row is zero, both are set to 1 before Jss is
				// written.
				if ((glJs[i].GetJsshCommon(curGc).Sl == 0m) || glJs[i].GetJsshCommon(curGc).Cysl == 0m)
				{
					glJs[i].GetJsshCommon(curGc).Sl = 1m;
					glJs[i].GetJsshCommon(curGc).Cysl = 1m;
				}
				// The old value passed here is the source row's Jss, not the target row's Jss. The
				// new value is rounded without trailing zeros.
				EditJsSl(curGc, glJs[i], "Jss", glQd[i].GetJsshCommon(sourceGc).Jss, (object)Alvorio.NetCore.Factory.MathExtension.RoundWithoutEndZero(reuseSl), null);
			}
			// IsCached is cleared on the source Gc after its rows have been read and possibly
			// edited.
			if (sourceGc.IsCached)
			{
				sourceGc.IsCached = false;
			}
		}

		/// <summary>
		/// The cap is computed as Yssl × (1 + LcTop / 100). The method returns Sl minus the cap,
		/// which is negative when Sl is under the cap.
		/// </summary>
		private decimal DealJsGclByLc(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GcBase curGC, Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys curZhys, decimal LcTop, bool isTz)
		{
			Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon.ZhysJsCommon jsshCommon = curZhys.GetJsshCommon(curGC);
			decimal maxSl = curZhys.GetYssl() * (LcTop / 100m) + curZhys.GetYssl();
			decimal overSl = jsshCommon.Sl - maxSl;
			if (overSl > 0m)
			{
				// When isTz is set and Sl exceeds the cap, SjFsSlBak is reduced by the rounded cap
				// and Sl is cut to the rounded cap. The returned overrun is still the one computed
				// before the cut.
				if (isTz)
				{
					curZhys.GetJsshCommon(curGC).SjFsSlBak -= Alvorio.NetCore.Factory.MathExtension.RoundWithoutEndZero(maxSl);
					EditJsSl(curGC, curZhys, "Sl", curZhys.GetJsshCommon(curGC).Sl, Alvorio.NetCore.Factory.MathExtension.RoundWithoutEndZero(maxSl), null);
				}
				return overSl;
			}
			return overSl;
		}

		[Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack.MethodCallbackRefreshAttribute]
		public virtual bool TiQuGcl(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GcBase curGc, System.Collections.Generic.IList<Alvorio.ZaoJia.NetCore.WPF.Core.Model.CompareZhysView> compareZhys)
		{
			// All edits and the recalculation form one undo step, which is named "提取结算工程量" and has
			// UndoRedoCallBack attached. The method always returns true.
			using (new MonitoredUndo.UndoBatch(curGc, "提取结算工程量", UndoRedoCallBack))
			{
				foreach (Alvorio.ZaoJia.NetCore.WPF.Core.Model.CompareZhysView item in compareZhys)
				{
					if (CanSetJsGcl(curGc, item))
					{
						// The settlement Sl of each eligible row is replaced by the Yssl of the
						// row it is compared against.
						decimal sl = item.BaseDataSource.GetJsshCommon(curGc).Sl;
						decimal yssl = item.TagetView.BaseDataSource.Yssl;
						EditJsSl(curGc, item.BaseDataSource, "Sl", (object)sl, (object)yssl);
					}
				}
				GlobalZaoJia.ZaoJiaData[curGc.ProjectGcGuid].Project.Cal.CalAll(curGc.GcGuid, Alvorio.ZaoJia.NetCore.InterfaceAndModel.EnumCal.SelfAndUp);
				return true;
			}
		}

		/// <summary>
		/// A row is skipped when it is unselected (State false), IsJsSpecial, has Fqfs 1, or has a
		/// Cslb other than 0 together with JsType 0.
		/// </summary>
		private bool CanSetJsGcl(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GcBase curGc, Alvorio.ZaoJia.NetCore.WPF.Core.Model.CompareZhysView zhys)
		{
			if (!zhys.State)
			{
				return false;
			}
			if (zhys.BaseDataSource.IsJsSpecial())
			{
				return false;
			}
			if (zhys.BaseDataSource.GetJsshCommon(curGc)?.Fqfs == 1)
			{
				return false;
			}
			if (zhys.BaseDataSource.Cslb != 0)
			{
				int? jsType = zhys.BaseDataSource.GetJsshCommon(curGc)?.JsType;
				// A missing JsshCommon makes JsType null, and a null JsType does not exclude the
				// row. Only an explicit 0 does.
				if ((jsType.GetValueOrDefault() == 0) & jsType.HasValue)
				{
					return false;
				}
			}
			return true;
		}

		[Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack.MethodCallbackRefreshAttribute, Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack.AutoTestMethod]
		public virtual void EditGlqdBatchForMainView(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GcBase curGc, System.Collections.Generic.List<Alvorio.ZaoJia.NetCore.WPF.Core.Model.ZaoJia_GC_Zhys_View> zhyslist, object newValue, System.Collections.Generic.Dictionary<int, string> DicGlQd, int GlqdMaxNum)
		{
			string undoName = "取消关联清单";
			using (new MonitoredUndo.UndoBatch(curGc, undoName))
			{
				foreach (Alvorio.ZaoJia.NetCore.WPF.Core.Model.ZaoJia_GC_Zhys_View zhysView in zhyslist)
				{
					// Only linked rows (ZhysLb 1) are edited. The current GlQdId, read through
					// GetShCommon(false), is passed as the old value, and all edits share one undo
					// batch.
					if (zhysView.BaseData.ZhysLb == 1)
					{
						EditGlqd(curGc, zhysView.BaseData, zhysView.BaseData.GetShCommon(false).GlQdId, newValue, DicGlQd, GlqdMaxNum);
					}
				}
			}
		}
	}
}
