/*
 * Manages the ZaoJia_GC_Zygczg rows of a project: it decides which columns can be edited, checks a
 * typed formula, applies a cell edit so that Jsgs and Je stay consistent, and imports rows from
 * another list grouped by Qfid. Each public method first sets the shared CurrentGc from gcGuid and
 * reloads the shared list fields, so later calls to GetZygczgjCommon depend on that order. Edits
 * run inside an UndoBatch, raise ChangeFactory.OnChanging notifications, and end with a full
 * CalAll recalculation.
 */
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Castle.Core.Internal;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using MonitoredUndo;
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Qtxm;

public class JsshZygczgj : JsshQtxmBase, IJsshZygczgj
{
	/// <summary>
	/// Used only by the catch block in JudgeMB_CellEditEnded_Zygczgj.
	/// </summary>
	protected IEpLog EpLog => FunCommon.Factory.EpLog;

	/// <summary>
	/// A null row gives a new empty common, so any writes to it are lost. A non-empty gcGuid
	/// replaces CurrentGc as a side effect; otherwise the CurrentGc already set by the caller
	/// decides between the Js and Sh views.
	/// </summary>
	protected virtual ZygczgjJsCommon GetZygczgjCommon(ZaoJia_GC_Zygczg zygczgj, string gcGuid = "")
	{
		if (zygczgj == null)
		{
			return new ZygczgjJsCommon();
		}
		if (!string.IsNullOrEmpty(gcGuid))
		{
			CurrentGc = _comFunc.Gc(gcGuid);
		}
		if (!CurrentGc.IsJs())
		{
			return zygczgj.GetShCommon();
		}
		return zygczgj.GetJsCommon();
	}

	public virtual ZygczgjJsCommon GetZygczgjCommon(string gcGuid, ZaoJia_GC_Zygczg zygczgj)
	{
		return GetZygczgjCommon(zygczgj, gcGuid);
	}

	/// <summary>
	/// Both outputs are property names, first for the Ys columns and then for the Jssh columns.
	/// There are three cases: a Js project gets Jsgs and Je; an only-Jssh project with an IsShHtn
	/// row gets Bz plus Jsgs, Je and ZjSm; every other case gets Xh, Mc, Gcnr and Bz plus the three
	/// Jssh names.
	/// </summary>
	public void CanEdit_Zygczg(string gcGuid, ZaoJia_GC_Zygczg selZygczg, out string[] arrYsBoundName, out string[] arrJsshBoundName)
	{
		CurrentGc = _comFunc.Gc(gcGuid);
		arrYsBoundName = new string[0];
		arrJsshBoundName = new string[0];
		GetZygczgjCommon(selZygczg);
		if (CurrentGc.IsJs())
		{
			if (selZygczg.IsJsHtn())
			{
				arrYsBoundName = new string[1] { "Bz" };
				arrJsshBoundName = new string[2] { "Jsgs", "Je" };
			}
			else
			{
				arrYsBoundName = new string[4] { "Xh", "Mc", "Gcnr", "Bz" };
				arrJsshBoundName = new string[2] { "Jsgs", "Je" };
			}
		}
		else if (CurrentGc.IsOnlyJssh() && selZygczg.IsShHtn())
		{
			arrYsBoundName = new string[1] { "Bz" };
			arrJsshBoundName = new string[3] { "Jsgs", "Je", "ZjSm" };
		}
		else
		{
			arrYsBoundName = new string[4] { "Xh", "Mc", "Gcnr", "Bz" };
			arrJsshBoundName = new string[3] { "Jsgs", "Je", "ZjSm" };
		}
	}

	/// <summary>
	/// args holds the row id as a boxed int (a direct cast), then the property name, the old value
	/// and the new value. An empty string means the edit is accepted. An exception is logged and
	/// also returns empty.
	/// </summary>
	public string JudgeMB_CellEditEnded_Zygczgj(string gcGuid, params object[] args)
	{
		try
		{
			_qtxmFunc = QtxmFunctions_STD.GetInstance(gcGuid);
			CurrentGc = _comFunc.Gc(gcGuid);
			LstZygczgj = CurrentGc.GcData(EpDataType.ZaoJia_GC_Zygczg) as ListEx<ZaoJia_GC_Zygczg>;
			int zygczgjId = (int)args[0];
			string propName = (string)args[1];
			object oldValue = args[2];
			object newValue = args[3];
			string errorMsg = string.Empty;
			ZaoJia_GC_Zygczg selZygczgj = LstZygczgj.FirstOrDefault((ZaoJia_GC_Zygczg o) => o.Id == zygczgjId);
			if ("Jsgs".Equals(propName) && newValue != null)
			{
				// When DetermineByJsgs rejects the formula, the old Jsgs is written back to the
				// row. The message is then chosen by checking the calculation flag first, then the
				// numeric-key flag, and otherwise the fee-variable message.
				if (!QtxmService.DetermineByJsgs(CurrentGc, newValue.ToString(), selZygczgj.Qfid, out var isNumKeyLegal, out var isCalLegal, out var isQfLegal))
				{
					GetZygczgjCommon(selZygczgj).Jsgs = oldValue?.ToString();
					if (!isCalLegal)
					{
						errorMsg = "计算式存在错误，请重新编辑\\OK";
						return errorMsg;
					}
					if (!isNumKeyLegal)
					{
						errorMsg = "存在不正确的数字变量，请重新编辑\\OK";
						return errorMsg;
					}
					errorMsg = "存在不正确的取费变量，请重新编辑\\OK";
					return errorMsg;
				}
			}
			return errorMsg;
		}
		catch (Exception ex)
		{
			EpLog.Error("JudgeMB_CellEditEnded_Zygczgj", "JudgeMB_CellEditEnded_Zygczgj", ex);
			return string.Empty;
		}
	}

	[MethodCallbackRefresh]
	[AutoTestMethod]
	public virtual string CellEditEnded_Zygczgj(string gcGuid, params object[] args)
	{
		CurrentGc = _comFunc.Gc(gcGuid);
		LstQtxm = CurrentGc.GcData(EpDataType.ZaoJia_GC_Qtxm) as ListEx<ZaoJia_GC_Qtxm>;
		LstZygczgj = CurrentGc.GcData(EpDataType.ZaoJia_GC_Zygczg) as ListEx<ZaoJia_GC_Zygczg>;
		// Convert.ToInt32 accepts any convertible id. An unknown id returns null instead of an
		// empty string.
		int zygczgjId = Convert.ToInt32(args[0]);
		ZaoJia_GC_Zygczg item = LstZygczgj.FirstOrDefault((ZaoJia_GC_Zygczg o) => o.Id == zygczgjId);
		if (item == null)
		{
			return null;
		}
		string propName = args[1].ToString();
		object oldValue = args[2];
		object newValue = args[3];
		string errorMsg = string.Empty;
		_qtxmFunc = QtxmFunctions_STD.GetInstance(gcGuid);
		// The new value is written to the Js or Sh view before the undo batch opens. The switch
		// below only derives the companion field.
		_comFunc.SetPropertyValue(GetZygczgjCommon(item), propName, newValue);
		using (new UndoBatch(CurrentGc, "编辑专业工程暂估价", QtxmUndoRedoCallBack))
		{
			decimal oldJe;
			switch (propName)
			{
			// The formula is evaluated and rounded to the PreQtxm precision, and Je is updated. A
			// blank formula leaves Je unchanged.
			case "Jsgs":
				if (!string.IsNullOrWhiteSpace(GetZygczgjCommon(item).Jsgs))
				{
					oldJe = GetZygczgjCommon(item).Je;
					decimal je = Convert.ToDecimal(GlobalData.CalcEngine.Evaluate(GetZygczgjCommon(item).Jsgs));
					GetZygczgjCommon(item).Je = Alvorio.NetCore.Factory.MathExtension.Round(je, CurrentGc.GetPrecision("PreQtxm"));
					GlobalData.ChangeFactory.OnChanging(CurrentGc, item, GetStrCommon(EpDataType.ZaoJia_GC_Zygczg) + "Je", oldJe, GetZygczgjCommon(item).Je, null, 0);
				}
				break;
			// Je is rounded. Jsgs is replaced by the Je text only when it is empty or already a
			// plain number. For example, Jsgs "100" and a new Je of 250 make Jsgs "250", while a
			// real expression is kept.
			case "Je":
			{
				GetZygczgjCommon(item).Je = Alvorio.NetCore.Factory.MathExtension.Round(GetZygczgjCommon(item).Je, CurrentGc.GetPrecision("PreQtxm"));
				string jsgs = GetZygczgjCommon(item).Jsgs?.Trim();
				if (string.IsNullOrEmpty(jsgs) || decimal.TryParse(GetZygczgjCommon(item).Jsgs, out var _))
				{
					string oldJsgs = GetZygczgjCommon(item).Jsgs;
					GetZygczgjCommon(item).Jsgs = GetZygczgjCommon(item).Je.ToString();
					GlobalData.ChangeFactory.OnChanging(CurrentGc, item, GetStrCommon(EpDataType.ZaoJia_GC_Zygczg) + "Jsgs", oldJsgs, GetZygczgjCommon(item).Jsgs, null, 0);
				}
				break;
			}
			}
			// The edited property is notified after the derived field.
			GlobalData.ChangeFactory.OnChanging(CurrentGc, item, GetStrCommon(EpDataType.ZaoJia_GC_Zygczg) + propName, oldValue, newValue, null, 0);
			ResetDbShState(item);
		}
		CalAll();
		return errorMsg;
	}

	[MethodCallbackRefresh]
	[AutoTestMethod]
	public virtual int ApplyZygczgjFromOther(string gcGuid, IList<ZaoJia_GC_Zygczg> lstItems, short qfid)
	{
		CurrentGc = _comFunc.Gc(gcGuid);
		_qtxmFunc = QtxmFunctions_STD.GetInstance(gcGuid);
		LstZygczgj = CurrentGc.GcData(EpDataType.ZaoJia_GC_Zygczg) as ListEx<ZaoJia_GC_Zygczg>;
		List<ZaoJia_GC_Zygczg> lstNewItems = new List<ZaoJia_GC_Zygczg>();
		if (lstItems == null || lstItems.Count == 0)
		{
			return 1;
		}
		List<string> lstJsgs = new List<string>();
		foreach (ZaoJia_GC_Zygczg lstItem in lstItems)
		{
			lstJsgs.Add(lstItem.Jsgs);
		}
		IList<ZaoJia_GC_Qfbl> lstQfbl = CurrentGc.GcData(EpDataType.ZaoJia_GC_Qfbl) as IList<ZaoJia_GC_Qfbl>;
		if (_qtxmFunc.QfblAvailable(lstJsgs, qfid, lstQfbl))
		{
			foreach (ZaoJia_GC_Zygczg srcItem in lstItems)
			{
				// Deep copies leave the source list untouched. Every copy gets the same qfid.
				ZaoJia_GC_Zygczg item = srcItem.DeepCopyObj();
				item.Qfid = qfid;
				_qtxmFunc.SetQtxmOtherPropertyInfo(gcGuid, item);
				lstNewItems.Add(item);
			}
			using (new UndoBatch(CurrentGc, "应用专业工程暂估模板", QtxmUndoRedoCallBack))
			{
				short curQfid = -9999;
				int index = 0;
				bool existsLastQf = false;
				// On the first copy, the existing rows with that Qfid are removed and the copies
				// go where the first of them stood; if none exist, they go at the end. Later
				// copies follow one position after the other. For example,
				// [A(q1),B(q2),C(q2),D(q3)] plus X and Y with q2 becomes [A,X,Y,D].
				lstNewItems.ForEach(delegate(ZaoJia_GC_Zygczg o)
				{
					if (o.Qfid != curQfid)
					{
						ZaoJia_GC_Zygczg tmpZygczgj = LstZygczgj.FirstOrDefault((ZaoJia_GC_Zygczg obj) => obj.Qfid == o.Qfid);
						if (tmpZygczgj != null)
						{
							curQfid = o.Qfid;
							index = LstZygczgj.IndexOf(tmpZygczgj);
							LstZygczgj.RemoveAll((ZaoJia_GC_Zygczg s) => s.Qfid == curQfid);
							existsLastQf = true;
						}
						else
						{
							curQfid = o.Qfid;
							index = LstZygczgj.Count;
							existsLastQf = true;
						}
					}
					else
					{
						existsLastQf = true;
						index++;
					}
					if (existsLastQf)
					{
						CurrentGc.SetDataID(o);
						LstZygczgj.Insert(index, o);
					}
				});
				// This copies each row's Jsgs into its Js or Sh view and recomputes Je from it,
				// using the CurrentGc set above.
				foreach (ZaoJia_GC_Zygczg newItem in lstNewItems)
				{
					GetZygczgjCommon(newItem).Jsgs = newItem.Jsgs;
					if (!string.IsNullOrEmpty(GetZygczgjCommon(newItem).Jsgs))
					{
						decimal je = Convert.ToDecimal(GlobalData.CalcEngine.Evaluate(GetZygczgjCommon(newItem).Jsgs));
						GetZygczgjCommon(newItem).Je = Alvorio.NetCore.Factory.MathExtension.Round(je, CurrentGc.GetPrecision("PreQtxm"));
					}
				}
				// Here CalAll runs inside the batch, unlike in CellEditEnded_Zygczgj.
				CalAll();
			}
			return 1;
		}
		return 2;
	}
}
