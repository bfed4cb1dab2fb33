/*
 * Implements the behaviour registered under "YsSh" for both IGcStateFun and IShFun. Most overrides
 * return fixed flags, choose grid configuration names or forward price loading to RcjViewCommon,
 * and the rest compute totals for material summary views. SetRcjIsZycl is the largest routine. It
 * reads or seeds rule settings in the gc's "ZYCL" group, records and clears the automatic flags in
 * each material's DicIsZycl for this gc, and re-marks materials by ranking and by the CLF fee
 * rules. It then raises a done-data event for each material whose flag ended up different. Entries
 * flagged in DicIsManualZycl are not changed by any of these passes. SetGcHtState stores the IsHtn
 * state and, for unit gcs, passes it to every Zhys row through UpDateZhysLockState.
 */
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.ControlFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Settings;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Core.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc
{
	/// <summary>
	/// Both attributes use the same "YsSh" key, so a lookup of either interface by that key
	/// resolves to this class.
	/// </summary>
	[ServiceImplAttr(typeof(IGcStateFun), new object[] { "YsSh" })]
	[ServiceImplAttr(typeof(IShFun), new object[] { "YsSh" })]
	public class YsshGc : ShGc, IYsshGc
	{
		public override bool IsHtn(ZaoJia_GcBase curGc)
		{
			return true;
		}

		public override string GetUILb(ZaoJia_GcBase CurGc)
		{
			return EnumUI.YsSh.ToString();
		}

		public override bool GetZhysIsHtwUnmatched(ZaoJia_GC_Zhys zaoJia_GC_Zhys)
		{
			return true;
		}

		public override bool IsShowQddetree(ZaoJia_GcBase curGc)
		{
			return true;
		}

		// The base initialization runs first, so SetDefaultJsType is applied on top of whatever
		// the base set up for the row.
		public override void InitialSlAndJss(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
		{
			base.InitialSlAndJss(gc, zhys);
			zhys.SetDefaultJsType(gc);
		}

		public override void SetYssExpandModel_ForPasteEx(ZaoJia_GcBase currentGc_target, ZaoJia_GC_Zhys tagZhys, ZaoJia_GC_Zhys sourceZhys, ZaoJia_GcBase sourceGc)
		{
			// After the base paste copy, five Zhys values are copied from the source row to the
			// target, so a pasted row keeps its source's values for these fields.
			base.SetYssExpandModel_ForPasteEx(currentGc_target, tagZhys, sourceZhys, sourceGc);
			tagZhys.SetZhdj(sourceZhys.Zhdj);
			tagZhys.SetZhhj(sourceZhys.Zhhj);
			tagZhys.SetFl(sourceZhys.Fl);
			tagZhys.SetJsjc(sourceZhys.Jsjc);
			tagZhys.Jsjs = sourceZhys.Jsjs;
		}

		public override bool IsDezcReadOnly(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
		{
			// The row is read-only if the state function registered for gc type 0 says so, or if
			// the row's DbShState is Yrw.
			return GcFunctionsExtensions.GetSingleByGcType<IGcStateFun>(0).IsDezcReadOnly(gc, zhys) || zhys.GetShExpand().DbShState == EnumDbShState.Yrw;
		}

		public override bool IsBzhsReadOnly(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
		{
			return GcFunctionsExtensions.GetSingleByGcType<IGcStateFun>(0).IsBzhsReadOnly(gc, zhys) || zhys.GetShExpand().DbShState == EnumDbShState.Yrw;
		}

		public override bool IsReSetRcjTree(ZaoJia_GcBase gc)
		{
			return true;
		}

		public override void YyCjzsDataCore(ZaoJia_Project project, ZaoJia_Rcj selRcj, decimal hsj, decimal csj, string jgly, string gys, string pp, int num = -1, decimal dwHsxs = 1m, object args = null)
		{
			// The args parameter is not passed on; both overloads always call RcjViewCommon with
			// null for it.
			RcjViewCommon.YyCjzsDataCore(project, selRcj, hsj, csj, jgly, gys, pp, num, dwHsxs, null);
		}

		public override ZaoJia_Rcj YyCjzsDataCore(ZaoJia_GcBase gc, ZaoJia_Rcj selRcj, decimal hsj, decimal csj, string jgly, string gys, string pp, int num = -1, decimal dwHsxs = 1m, Dictionary<string, string> args = null)
		{
			return RcjViewCommon.YyCjzsDataCore(gc, selRcj, hsj, csj, jgly, gys, pp, num, dwHsxs, null);
		}

		public override void SetRcjIsZycl(ZaoJia_GcBase gc, bool isFromCal = false)
		{
			// Each setting below is read from the "ZYCL" group. When a key is missing, its default
			// is written back into the gc and used, so later calls find it. When a value is
			// present but not "1", the flag reads as false.
			bool isClfzb = true;
			string checkIsClfZb = gc.GetValue("ZYCL", "ISCLFZB");
			if (checkIsClfZb == null)
			{
				gc.AddValue("ZYCL", "ISCLFZB", "1", "是否以材料费占比作为依据");
			}
			else
			{
				isClfzb = checkIsClfZb == "1";
			}
			decimal clfzb = 5m;
			string clfzbStr = gc.GetValue("ZYCL", "CLFZB");
			if (clfzbStr == null)
			{
				gc.AddValue("ZYCL", "CLFZB", "5", "材料费占比");
			}
			else
			{
				// If the text does not parse, decimal.TryParse leaves clfzb at 0, which makes the
				// share threshold 0 further down.
				decimal.TryParse(clfzbStr, out clfzb);
			}
			bool isTopcl = false;
			string checkIsTopcl = gc.GetValue("ZYCL", "ISTOPCL");
			if (checkIsTopcl == null)
			{
				gc.AddValue("ZYCL", "ISTOPCL", "0", "是否以比重前几位的材料作为依据");
			}
			else
			{
				isTopcl = checkIsTopcl == "1";
			}
			int topcl = 5;
			string topclStr = gc.GetValue("ZYCL", "TOPCL");
			if (topclStr == null)
			{
				gc.AddValue("ZYCL", "TOPCL", "5", "比重前几的材料");
			}
			else
			{
				// A failed parse leaves topcl at 0, so the ranking loop stops at the first
				// material that is not manually flagged.
				int.TryParse(topclStr, out topcl);
			}
			bool isClJc = false;
			string isClJcStr = gc.GetValue("ZYCL", "ISCLJC");
			if (isClJcStr == null)
			{
				gc.AddValue("ZYCL", "ISCLJC", "0", "是否以有价差的材料作为依据");
			}
			else
			{
				isClJc = isClJcStr == "1";
			}
			bool isZcsb = true;
			string isZcsbStr = gc.GetValue("ZYCL", "ISZCSB");
			if (isZcsbStr == null)
			{
				gc.AddValue("ZYCL", "ISZCSB", "1", "是否以主材设备作为依据");
			}
			else
			{
				isZcsb = isZcsbStr == "1";
			}
			// Only materials with RcjLb 2 that are not split are considered. Those with "%" as
			// unit are kept separately, and their value is later subtracted from the CLF base.
			List<ZaoJia_Rcj> rcjList = (from o in gc.GetJsshDwgcRcjhzMxList()
			where o.RcjLb == 2 && !o.IsChaiFen
			select o).ToList<ZaoJia_Rcj>();
			List<ZaoJia_Rcj> zrcjList = (from o in rcjList
			where "%".Equals(o.Dw)
			select o).ToList<ZaoJia_Rcj>();
			// Maps a material Id to its flag before recalculation, so that the final loop can
			// report only real changes. Only materials that are not manually flagged, and only the
			// first one seen for each Id, are recorded. An existing flag is recorded and then
			// reset to false; a material with no entry is recorded as false.
			Dictionary<int, bool> rcjCheckDict = new Dictionary<int, bool>();
			foreach (ZaoJia_Rcj autoRcj in rcjList)
			{
				bool isManualZycl = false;
				if (autoRcj.DicIsManualZycl == null || !autoRcj.DicIsManualZycl.TryGetValue(gc.GId, out isManualZycl) || !isManualZycl)
				{
					bool isZycl;
					if (!rcjCheckDict.ContainsKey(autoRcj.Id))
					{
						if (autoRcj.DicIsZycl != null && autoRcj.DicIsZycl.TryGetValue(gc.GId, out isZycl))
						{
							rcjCheckDict.Add(autoRcj.Id, isZycl);
							autoRcj.DicIsZycl[gc.GId] = false;
						}
						else
						{
							rcjCheckDict.Add(autoRcj.Id, false);
						}
					}
				}
			}
			if (isTopcl)
			{
				List<Tuple<ZaoJia_Rcj, decimal>> tupleList = new List<Tuple<ZaoJia_Rcj, decimal>>();
				foreach (ZaoJia_Rcj item in rcjList)
				{
					// The ranking key is Xxj times the gc quantity. For example, Xxj 20 with Sl 15
					// ranks at 300.
					tupleList.Add(Tuple.Create(item, item.Xxj * item.GetJsshDwgcCommon(gc, null).Sl));
				}
				List<ZaoJia_Rcj> sortRcjLst = (from o in tupleList
				orderby o.Item2 descending
				select o.Item1).ToList<ZaoJia_Rcj>();
				int idx = 0;
				foreach (ZaoJia_Rcj autoRcj2 in sortRcjLst)
				{
					// idx is incremented before the manual check, so manually flagged materials
					// still use up one of the topcl places without being changed.
					idx++;
					bool isManualZycl2 = false;
					if (autoRcj2.DicIsManualZycl == null || !autoRcj2.DicIsManualZycl.TryGetValue(gc.GId, out isManualZycl2) || !isManualZycl2)
					{
						if (idx > topcl)
						{
							break;
						}
						if (autoRcj2.DicIsZycl == null)
						{
							autoRcj2.DicIsZycl = new Dictionary<string, bool>();
						}
						autoRcj2.DicIsZycl[gc.GId] = true;
					}
				}
			}
			// The CLF share, main-material and price-difference rules run only when the gc has
			// fee-rate data; otherwise only the ranking rule can set flags.
			ListEx<ZaoJia_GC_Qfbl> qfblList = gc.GcData(EpDataType.ZaoJia_GC_Qfbl, false) as ListEx<ZaoJia_GC_Qfbl>;
			if (qfblList != null)
			{
				decimal hzClj = 0m;
				ZaoJia_GC_Qfbl autoClqfbl = (from o in qfblList
				where o.FyBh == "CLF"
				select o).FirstOrDefault<ZaoJia_GC_Qfbl>();
				if (autoClqfbl != null)
				{
					hzClj = autoClqfbl.Blsz;
				}
				decimal jzClj = (zrcjList == null) ? 0m : zrcjList.Sum((ZaoJia_Rcj o) => o.Xxj * o.GetJsshDwgcCommon(gc, null).Sl);
				// The base is the CLF Blsz minus the value of the "%"-unit materials. For example,
				// Blsz 10000 minus 1000 gives 9000. With clfzb 5 the threshold is 450, so a
				// material with Xxj 30 and Sl 20 (600) is marked.
				hzClj -= jzClj;
				foreach (ZaoJia_Rcj hjrcj in rcjList)
				{
					bool isManual = false;
					if (hjrcj.DicIsManualZycl != null && hjrcj.DicIsManualZycl.TryGetValue(gc.GId, out isManual) && isManual)
					{
						continue;
					}
					if (isClfzb && hjrcj.Xxj * hjrcj.GetJsshDwgcCommon(gc, null).Sl >= hzClj * clfzb / 100m)
					{
						if (hjrcj.DicIsZycl == null)
						{
							hjrcj.DicIsZycl = new Dictionary<string, bool>();
						}
						hjrcj.DicIsZycl[gc.GId] = true;
					}
					// The three rules only ever set the flag to true. A material that meets any
					// one of the enabled rules is marked, and none of them unmarks a material.
					if (isZcsb && hjrcj.RcjLb == 2 && hjrcj.RcjLbMx == RcjLbMx.Zcsb)
					{
						if (hjrcj.DicIsZycl == null)
						{
							hjrcj.DicIsZycl = new Dictionary<string, bool>();
						}
						hjrcj.DicIsZycl[gc.GId] = true;
					}
					if (isClJc && hjrcj.Xxj != hjrcj.Dej)
					{
						if (hjrcj.DicIsZycl == null)
						{
							hjrcj.DicIsZycl = new Dictionary<string, bool>();
						}
						hjrcj.DicIsZycl[gc.GId] = true;
					}
				}
			}
			using (List<ZaoJia_Rcj>.Enumerator enumerator = rcjList.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ZaoJia_Rcj zrcj = enumerator.Current;
					bool isZyclDic;
					// A material is reported when its recorded flag and its final flag differ. If
					// it has no final entry, that counts as false, so it is reported only if it
					// was recorded as true.
					if (rcjCheckDict.TryGetValue(zrcj.Id, out isZyclDic))
					{
						bool posIsZycl;
						if (zrcj.DicIsZycl != null && zrcj.DicIsZycl.TryGetValue(gc.GId, out posIsZycl))
						{
							if (isZyclDic == posIsZycl)
							{
								continue;
							}
						}
						else if (!isZyclDic)
						{
							continue;
						}
						DataEventArgs e = new DataEventArgs(zrcj, 0, -1, -1);
						// The change is queued against this project and gc as done data, with the
						// material as the event payload.
						GlobalZaoJia.AddDoneData(gc.ProjectGcGuid, gc.GcGuid, e);
					}
				}
			}
		}

		public override bool SetXmRcjVisble(ZaoJia_GC_XmRcjHz_View xmRcj, bool visble)
		{
			// Rows with a zero quantity are hidden whatever visibility is requested.
			return xmRcj.Sl != 0m && visble;
		}

		public override void RefreshRcjhzHj(ZaoJia_GcBase gc, List<ZaoJia_GC_Rcjhz_View> listRcj, RcjLeibie_View sel, IList<Action<string>> SetHjAndHjJcValueActios)
		{
			if (gc == null || sel == null)
			{
				return;
			}
			// At least three callbacks are needed, because indexes 0 to 2 are invoked. With fewer,
			// nothing is updated.
			if (SetHjAndHjJcValueActios != null && SetHjAndHjJcValueActios.Count >= 3)
			{
				Func<ZaoJia_GC_Rcjhz_View, decimal> getSlFunc = (ZaoJia_GC_Rcjhz_View o) => ((RcjJsCommon)o.BaseData.GetShDwgcCommon(gc)).Sl;
				listRcj = listRcj.FindAll((ZaoJia_GC_Rcjhz_View o) => !o.BaseData.IsChaiFen && o.Visible);
				decimal hj = 0m;
				if (listRcj != null)
				{
					listRcj.ForEach(delegate(ZaoJia_GC_Rcjhz_View o)
					{
						// Each row is rounded to 2 places before it is added, so the total is a
						// sum of rounded amounts. For example, Xxj 1.234 with Sl 3 adds 3.70.
						hj += MathExtension.Round(o.BaseData.Xxj * getSlFunc(o), 2);
					});
				}
				decimal scHj = hj;
				hj = 0m;
				if (listRcj != null)
				{
					listRcj.ForEach(delegate(ZaoJia_GC_Rcjhz_View o)
					{
						hj += MathExtension.Round((o.BaseData.Xxj - o.BaseData.Dej) * getSlFunc(o), 2);
					});
				}
				decimal scJcHj = hj;
				// Totals are formatted with the invariant culture, so the decimal separator is "."
				// on any locale. Callback 0 receives the Xxj total, callback 1 the Xxj−Dej total,
				// and callback 2 a label text.
				SetHjAndHjJcValueActios[0]?.Invoke(scHj.ToString(CultureInfo.InvariantCulture));
				SetHjAndHjJcValueActios[1]?.Invoke(scJcHj.ToString(CultureInfo.InvariantCulture));
				SetHjAndHjJcValueActios[2]?.Invoke("市场价合计：");
			}
		}

		protected override decimal GetHtwRcjJchj(ZaoJia_GcBase gc, RcjLeibie_View sel, List<object> listRcj, Func<object, ZaoJia_Rcj> getRcj, Func<object, decimal> GetFilterRcjSlFunc)
		{
			decimal result;
			try
			{
				if (gc == null || sel == null)
				{
					result = 0m;
				}
				else if (listRcj == null || listRcj.Count == 0)
				{
					result = 0m;
				}
				else
				{
					decimal hj = 0m;
					if (listRcj != null)
					{
						listRcj.ForEach(delegate(object o)
						{
							// Each list item is mapped to its material through getRcj, and then to
							// its editable calc entries. Only entries with IsUse contribute.
							List<RcjJsCommon> rcjJsCols = JsshRcjViewHelpers.GetEditRcjCommon(gc, getRcj?.Invoke(o), 0);
							if (rcjJsCols?.Count > 0)
							{
								foreach (RcjJsCommon autoRcjCols in rcjJsCols)
								{
									if (autoRcjCols.IsUse)
									{
										// The difference is taken against Jsj of the DicFqData
										// entry with key 1. Each term is rounded to 2 places, and
										// the sum is rounded again.
										hj += MathExtension.Round((autoRcjCols.Xxj - autoRcjCols.DicFqData[1].Jsj) * autoRcjCols.Sl, 2);
									}
								}
							}
						});
					}
					result = MathExtension.Round(hj, 2);
				}
			}
			catch (Exception ex)
			{
				// Any failure is logged and yields 0 instead of propagating to the view.
				EpLog.Error("GetHtwRcjJchj", "GetHtwRcjJchj", ex);
				result = 0m;
			}
			return result;
		}

		public override void RefreshXmRcjHj(ZaoJia_GcBase gc, List<ZaoJia_GC_XmRcjHz_View> listRcj, RcjLeibie_View sel, IList<Action<object>> setHjAndHjJcValueActions)
		{
			try
			{
				if (gc != null && sel != null)
				{
					if (setHjAndHjJcValueActions != null && setHjAndHjJcValueActions.Count >= 5)
					{
						// A row's quantity is the sum of Sl over all unit-gc entries of its
						// project-level calc data.
						Func<ZaoJia_GC_XmRcjHz_View, decimal> getSlFunc = (ZaoJia_GC_XmRcjHz_View o) => ((XmRcjJsCommon)o.BaseData.GetShCommon()).DwgcRcjDictionary.Values.Sum((RcjJsCommon a) => a.Sl);
						listRcj = listRcj.FindAll((ZaoJia_GC_XmRcjHz_View o) => !o.BaseData.IsChaiFen && o.Visible);
						decimal hj = 0m;
						if (listRcj != null)
						{
							listRcj.ForEach(delegate(ZaoJia_GC_XmRcjHz_View o)
							{
								hj += MathExtension.Round(o.BaseData.Xxj * getSlFunc(o), 2);
							});
						}
						// As in RefreshRcjhzHj, two passes give the Xxj total and the Xxj−Dej
						// total, each made of amounts rounded to 2 places. Exceptions are logged
						// and swallowed.
						decimal tmpHj = hj;
						hj = 0m;
						if (listRcj != null)
						{
							listRcj.ForEach(delegate(ZaoJia_GC_XmRcjHz_View o)
							{
								hj += MathExtension.Round((o.BaseData.Xxj - o.BaseData.Dej) * getSlFunc(o), 2);
							});
						}
						decimal tmpHjJc = hj;
						setHjAndHjJcValueActions[0]?.Invoke(tmpHj.ToString(CultureInfo.InvariantCulture));
						setHjAndHjJcValueActions[1]?.Invoke(tmpHjJc.ToString(CultureInfo.InvariantCulture));
						setHjAndHjJcValueActions[3]?.Invoke(true);
						setHjAndHjJcValueActions[4]?.Invoke(true);
						setHjAndHjJcValueActions[5]?.Invoke(true);
					}
				}
			}
			catch (Exception ex)
			{
				EpLog.Error("RefreshXmRcjHj", "RefreshXmRcjHj", ex);
			}
		}

		public override List<string> YyXmRcjFilterGid(ZaoJia_Project project, ZaoJia_Rcj beforeRcj, ZaoJia_Rcj afterRcj, List<string> lstGid)
		{
			// The gid list is returned unchanged; no filtering is applied.
			return lstGid;
		}

		public override bool IsShowTabQfsz(ZaoJia_GcBase curGc)
		{
			return true;
		}

		public override bool IsShowDgZjxxMx(ZaoJia_GcBase curGc)
		{
			return true;
		}

		public override List<SclbMx> LoadSclbMx(ZaoJia_GcBase curGc, ListEx<ZaoJia_Rcj> xmRcjList, List<string> listGcGuid)
		{
			List<SclbMx> lstMx = new List<SclbMx>();
			List<ScLb> scLbList = GlobalZaoJia.gSet.DeData.ScLbList;
			int round = 2;
			if (scLbList != null)
			{
				XmRcjView xmRcjView = XmRcjView.GetInstance();
				foreach (ScLb autoScLb in scLbList)
				{
					// Entries with Id 0 get no detail row.
					if (autoScLb.Id != 0)
					{
						SclbMx scMx = new SclbMx();
						scMx.ScBj = (byte)autoScLb.Id;
						scMx.Mc = ((AbsXmRcjView)xmRcjView).GetSclbMc(curGc, autoScLb);
						scMx.Dw = autoScLb.Dw;
						decimal ss = 0m;
						decimal sh = 0m;
						foreach (string gcGuid in listGcGuid)
						{
							// Gc guids that do not resolve are skipped. Totals are summed across
							// all resolved gcs for every material in xmRcjList.
							ZaoJia_GcBase gc = ComStd.TryGetGcByGId(gcGuid);
							if (gc != null)
							{
								foreach (ZaoJia_Rcj questRcj in xmRcjList)
								{
									// Materials whose ScBj is listed in ExtraIds count towards
									// both sh and ss. Otherwise, sh uses the material's current
									// ScBj and ss uses the ScBj of its backup for this gc.
									bool isContainsScBj = autoScLb.ExtraIds.Contains(questRcj.ScBj);
									if (questRcj.ScBj == autoScLb.Id || isContainsScBj)
									{
										sh += ((RcjJsCommon)questRcj.GetCurRcjShCommon(gc)).Sl * questRcj.Scxs;
									}
									byte? scbj;
									int? ssBj;
									if ((scbj = questRcj.GetSsBackupByGc(gc, false)?.ScBj) == null)
									{
										ssBj = null;
									}
									else
									{
										ssBj = new int?((int)scbj.GetValueOrDefault());
									}
									int? ssBj2 = ssBj;
									int scBj = autoScLb.Id;
									if (ssBj2.GetValueOrDefault() == scBj && ssBj2 != null || isContainsScBj)
									{
										ss += ((RcjJsCommon)questRcj.GetCurRcjSsCommon(gc)).Sl * questRcj.Scxs;
									}
								}
							}
						}
						SclbMxShCommon detail = ((AbsJsshExpandBase<SclbMxShCommon>)scMx.ExpandModel.Get<SclbMxShExpand>()).DataDictionary["Sh"];
						detail.SsSl = MathExtension.RoundWithoutEndZero(MathExtension.Round(ss, round));
						detail.SdSl = MathExtension.RoundWithoutEndZero(MathExtension.Round(sh, round));
						// ZjSl is sh minus ss. For example, sh 12.5 and ss 10 give 2.5. Each value
						// is rounded to the round precision (2) before RoundWithoutEndZero.
						detail.ZjSl = MathExtension.RoundWithoutEndZero(MathExtension.Round(sh - ss, round));
						lstMx.Add(scMx);
					}
				}
			}
			return lstMx;
		}

		public override string GetDataGridPz(ZaoJia_GcBase curGc, string CurrentNode, string Jsfs, Dictionary<string, object> dic)
		{
			// With no gc, the node name is returned as the configuration name.
			bool flag = curGc == null;
			string result;
			if (flag)
			{
				result = CurrentNode;
			}
			else
			{
				string text = CurrentNode;
				if (!(text == "XmRcj"))
				{
					if (!(text == "Qdxm"))
					{
						if (!(text == "Csxm"))
						{
							if (!(text == "RcjHz"))
							{
								if (text == "Qtxm" || text == "Zjxx" || text == "Dwhz" || text == "XmJjcx")
								{
									result = CurrentNode;
								}
								else
								{
									result = base.GetDataGridPz(curGc, CurrentNode, Jsfs, dic);
								}
							}
							else
							{
								object rcjLb = null;
								// The "leibie" entry selects the Zycl variant. In every RcjHz,
								// XmRcj and RcjHz-Zycl choice, a Jsfs of "1" picks the Yb name and
								// anything else picks the Jy name.
								bool? flag2 = dic?.TryGetValue("leibie", out rcjLb);
								if (flag2.GetValueOrDefault() && "主要材料".Equals(rcjLb?.ToString()))
								{
									bool flag3 = !curGc.GetJsfs().Equals("1");
									if (flag3)
									{
										result = "JyRcjHzZycl";
									}
									else
									{
										result = "YbRcjHzZycl";
									}
								}
								else
								{
									bool flag4 = !curGc.GetJsfs().Equals("1");
									if (flag4)
									{
										result = "JyRcjHz";
									}
									else
									{
										result = "YbRcjHz";
									}
								}
							}
						}
						else
						{
							// Csxm and Qdxm switch to their Jssh configurations only when IsJsSh
							// holds; otherwise they keep the node name.
							bool flag5 = !curGc.IsJsSh();
							if (flag5)
							{
								result = CurrentNode;
							}
							else
							{
								result = "JsshCsxm";
							}
						}
					}
					else
					{
						bool flag6 = !curGc.IsJsSh();
						if (flag6)
						{
							result = CurrentNode;
						}
						else
						{
							result = "JsshQdxm";
						}
					}
				}
				else
				{
					bool flag7 = !"1".Equals(curGc?.GetJsfs());
					if (flag7)
					{
						result = "JyXmRcj";
					}
					else
					{
						result = "YbXmRcj";
					}
				}
			}
			return result;
		}

		public override bool JudgeRemove<T>(T Qtxm)
		{
			ZaoJia_GC_Qtxm qtxm = Qtxm as ZaoJia_GC_Qtxm;
			bool result;
			if (qtxm != null)
			{
				// Each known type can be removed only when it has no Ss data and its category is
				// not the excluded one. For Jrg, Xmlb must be 1, 2 or 3. Any other type is passed
				// to JudgeRemoveOther_Sh.
				result = (qtxm.Cch != EnuQtxmCch.其他项目 && qtxm.IsHasNoSsData());
			}
			else
			{
				ZaoJia_GC_Zlje zlje = Qtxm as ZaoJia_GC_Zlje;
				if (zlje != null)
				{
					result = (zlje.Cch == EnuZljeCch.现场签证 || zlje.Cch == EnuZljeCch.无量项目) && zlje.IsHasNoSsData();
				}
				else
				{
					ZaoJia_GC_Zygczg yzjgczd = Qtxm as ZaoJia_GC_Zygczg;
					if (yzjgczd != null)
					{
						result = (yzjgczd.Cch != EnuZygczgCch.合同内工程 && yzjgczd.IsHasNoSsData());
					}
					else
					{
						ZaoJia_GC_Jrg jrg = Qtxm as ZaoJia_GC_Jrg;
						if (jrg != null)
						{
							result = (new int[]
							{
								1,
								2,
								3
							}.Contains((int)jrg.Xmlb) && jrg.IsHasNoSsData());
						}
						else
						{
							ZaoJia_GC_Zcbfwf zcbfwf = Qtxm as ZaoJia_GC_Zcbfwf;
							if (zcbfwf != null)
							{
								result = (zcbfwf.Cch != 0 && zcbfwf.IsHasNoSsData());
							}
							else
							{
								ZaoJia_GC_Spxcqz spxcqz = Qtxm as ZaoJia_GC_Spxcqz;
								if (spxcqz != null)
								{
									result = (spxcqz.Cch != 0 && spxcqz.IsHasNoSsData());
								}
								else
								{
									result = this.JudgeRemoveOther_Sh<T>(Qtxm);
								}
							}
						}
					}
				}
			}
			return result;
		}

		public override bool IsYssh(ZaoJia_GcBase Gc)
		{
			return true;
		}

		public override bool YyCjzsDataBeforeCheck(ZaoJia_GcBase gc, ZaoJia_Rcj selectRcj, out string msg)
		{
			// msg stays empty for a null gc and when CanRcjEdit refuses, so a false result does
			// not always come with a message.
			msg = string.Empty;
			bool result;
			if (gc == null)
			{
				result = false;
			}
			else if (selectRcj == null)
			{
				msg = "请选取一条要替换的材料";
				result = false;
			}
			else if (selectRcj.IsLockDj)
			{
				msg = "该材料为锁定状态，无法载价";
				result = false;
			}
			else if (selectRcj.IsChaiFen || selectRcj.Dw == "%" || selectRcj.Dw == "元")
			{
				msg = "拆分材料、百分比材料、单位为元的材料不能修改材料价格";
				result = false;
			}
			else if (!this.CanRcjEdit(gc, selectRcj))
			{
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}

		public override bool GetIsJgcl(ZaoJia_Rcj rcj, ZaoJia_GcBase gc)
		{
			return false;
		}

		public void SetGcHtState(ZaoJia_GcBase Gc, bool IsHt)
		{
			// Nothing happens when the state is unchanged. Otherwise the new value is stored, and
			// the row lock states are refreshed only for 单位工程 gcs.
			if (Gc.GetShExpand().IsHtn != IsHt)
			{
				Gc.GetShExpand().IsHtn = IsHt;
				if (Gc.Lb == EnumGclb.单位工程)
				{
					this.UpDateZhysLockState(Gc, IsHt);
				}
			}
		}

		public void UpDateZhysLockState(ZaoJia_GcBase Gc, bool IsHt)
		{
			// Rows from both the Zhys and HisZhys lists are processed together.
			IEnumerable<ZaoJia_GC_Zhys> zushi = (Gc.GcData(EpDataType.ZaoJia_GC_Zhys, false) as ListEx<ZaoJia_GC_Zhys>).Union(Gc.GcData(EpDataType.ZaoJia_GC_HisZhys, false) as ListEx<ZaoJia_GC_Zhys>);
			foreach (ZaoJia_GC_Zhys item in zushi)
			{
				// Rows with Cslb not equal to 1 that are neither Up nor Up2 get LockZhdjState set
				// to the state. The second branch is reached only by rows with Cslb 1 or by Up/Up2
				// rows, and it acts only on Down rows. Entering the state turns ActCal off and
				// sets JsType to 0; leaving it turns ActCal on and sets JsType to 2.
				if (item.Cslb != 1 && item.ZhysLb != EnuZhysLb.Up && item.ZhysLb != EnuZhysLb.Up2)
				{
					item.LockZhdjState = IsHt;
				}
				else if (item.ZhysLb == EnuZhysLb.Down)
				{
					((ZhysJsCommon)item.GetShCommon(false)).ActCal = !IsHt;
					((ZhysJsCommon)item.GetShCommon(false)).JsType = ((!IsHt) ? (byte)2 : (byte)0);
				}
			}
		}
	}
}
