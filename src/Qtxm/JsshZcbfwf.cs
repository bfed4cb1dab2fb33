/*
 * Handles the total-contractor service fee rows of a project's other-items data: which columns can
 * be edited, checking a typed calculation formula, recalculating amounts after a cell edit, and
 * replacing the rows of one fee category from a template. Each public method first loads CurrentGc
 * and often the row list from the project guid, and GetZcbfwfCommon depends on that, because it
 * picks the Js or Sh figures by the current project's mode. Edits and template imports run inside
 * an UndoBatch and are logged through ChangeFactory.OnChanging. CalAll runs after the batch
 * closes, so project totals are recalculated once per operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using MonitoredUndo;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Qtxm;

public class JsshZcbfwf : JsshQtxmBase, IJsshZcbfwf
{
    #region 公有方法

    /// <summary>
    /// Resolved from the container on every access rather than cached.
    /// </summary>
    protected IEpLog EpLog => Container.Resolve<IEpLog>();

    /// <summary>
    /// Returns the figures the current mode works on: GetJsCommon when CurrentGc.IsJs(), otherwise
    /// GetShCommon. A null row yields a fresh, unattached ZcbfwfJsCommon, so writes to it are lost.
    /// A non-empty gcGuid replaces CurrentGc first; without it the caller must already have set
    /// CurrentGc.
    /// </summary>
    protected virtual ZcbfwfJsCommon GetZcbfwfCommon(ZaoJia_GC_Zcbfwf zcbfwf,string gcGuid="")
    {
        if (zcbfwf == null)
        {
            return new ZcbfwfJsCommon();
        }

        if (!string.IsNullOrEmpty(gcGuid))
        {
            CurrentGc = _comFunc.Gc(gcGuid);
        }
        return CurrentGc.IsJs()?zcbfwf.GetJsCommon():zcbfwf.GetShCommon();
    }

    /// <summary>
    /// Public entry with the guid first; it only reorders the arguments.
    /// </summary>
    public virtual ZcbfwfJsCommon GetZcbfwfCommon(string gcGuid, ZaoJia_GC_Zcbfwf zcbfwf)
    {
        return GetZcbfwfCommon(zcbfwf,gcGuid);
    }

    /// <summary>
    /// Sets the out arrays to the column names editable in the row's base (Ys) and mode (Jssh)
    /// parts. A row that IsJsHtn in Js mode, or IsShHtn when the project IsOnlyJssh, gets the short
    /// set (remark, amount, plus ZjSm outside Js). All other rows get the full descriptive and
    /// calculation columns; ZjSm is added only outside Js mode.
    /// </summary>
    public void CanEdit_Zcbfwf(string gcGuid, ZaoJia_GC_Zcbfwf selZcbfwf, out string[] arrYsBoundName,
        out string[] arrJsshBoundName)
    {
        CurrentGc = _comFunc.Gc(gcGuid);
        arrYsBoundName = new string[] { };
        arrJsshBoundName = new string[] { };
        var selZcbfwfCommon = GetZcbfwfCommon(selZcbfwf);

        if (CurrentGc.IsJs())
        {
            if (selZcbfwf.IsJsHtn())
            {
                arrYsBoundName = ["Bz"];
                arrJsshBoundName = ["Je"];
            }
            else
            {
                arrYsBoundName = ["Xh", "Mc", "Fwnr", "Jsjc", "Bz"];
                arrJsshBoundName = ["Jsgs", "Xmjz", "Fl"];
            }
        }
        else
        {
            if (CurrentGc.IsOnlyJssh() && selZcbfwf.IsShHtn())
            {
                arrYsBoundName = ["Bz"];
                arrJsshBoundName = ["Je", "ZjSm"];
            }
            else
            {
                arrYsBoundName = ["Xh", "Mc", "Fwnr", "Jsjc", "Bz"];
                arrJsshBoundName = ["Jsgs", "Xmjz", "Fl", "ZjSm"];
            }
        }
    }

    /// <summary>
    /// Checks an edit before it is applied. args holds [0] the row Id as a boxed int (a direct
    /// cast, so another numeric type throws), [1] the property name, [2] the old value, [3] the new
    /// value. Only Jsgs is checked; any other property returns the empty string.
    /// </summary>
    public string JudgeMB_CellEditEnded_Zcbfwf(string gcGuid, params object[] args)
    {
        try
        {
            _qtxmFunc = QtxmFunctions_STD.GetInstance(gcGuid);
            CurrentGc = _comFunc.Gc(gcGuid);
            LstZcbfwf = CurrentGc.GcData(EpDataType.EpGc_Zcbfwf) as ListEx<ZaoJia_GC_Zcbfwf>;

            var zcbfwfId = (int)args[0];
            var zcbfwfPropertyName = (string)args[1];
            var oldValue = args[2];
            var newValue = args[3];
            var errorMsg = string.Empty;

            // A missing row is not tested here; with a Jsgs edit it leads to the exception
            // handler.
            var curZcbfwf = LstZcbfwf.FirstOrDefault(o => o.Id == zcbfwfId);
            if ("Jsgs".Equals(zcbfwfPropertyName)) {
                var isNumberOk = false;
                var isFormulaOk = false;
                var isVariableOk = false;
                if (newValue != null &&
                    !QtxmService.DetermineByJsgs(CurrentGc, newValue.ToString(), curZcbfwf.Qfid, out isNumberOk, out isFormulaOk, out isVariableOk)) {
                    // A rejected formula is rolled back on the row's figures before the message is
                    // chosen.
                    GetZcbfwfCommon(curZcbfwf).Jsgs = oldValue?.ToString();

                    // Messages have a fixed priority: formula error first, then number error, then
                    // fee-variable error.
                    if (!isFormulaOk) {
                        errorMsg = "计算式存在错误，请重新编辑\\OK";
                        return errorMsg;
                    }

                    if (!isNumberOk) {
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
            // Any failure is logged and reported as an empty string, the same value a valid edit
            // returns.
            EpLog.Error("JudgeMB_CellEditEnded_Zcbfwf", "JudgeMB_CellEditEnded_Zcbfwf", ex);
            return string.Empty;
        }
    }

    [MethodCallbackRefresh]
    [AutoTestMethod]
    public virtual string CellEditEnded_Zcbfwf(string gcGuid, params object[] args)
    {
        // Same args layout as JudgeMB_CellEditEnded_Zcbfwf, but the Id is converted, so any
        // numeric type is accepted. Returns null when no row has that Id, otherwise the empty
        // string.
        CurrentGc = _comFunc.Gc(gcGuid);
        LstQtxm = CurrentGc.GcData(EpDataType.EpGc_Qtxm) as ListEx<ZaoJia_GC_Qtxm>;
        LstZcbfwf = CurrentGc.GcData(EpDataType.EpGc_Zcbfwf) as ListEx<ZaoJia_GC_Zcbfwf>;
        var zcbfwfId = Convert.ToInt32(args[0]);
        var curZcbfwf = LstZcbfwf.FirstOrDefault(o => o.Id == zcbfwfId);
        if (curZcbfwf == null)
        {
            return null;
        }
        var zcbfwfPropertyName = args[1].ToString();
        var oldValue = args[2];
        var newValue = args[3];
        var errorMsg = string.Empty;
        _qtxmFunc = QtxmFunctions_STD.GetInstance(gcGuid);
        //属性赋值（修改后的值）

        _comFunc.SetPropertyValue(GetZcbfwfCommon(curZcbfwf), zcbfwfPropertyName, newValue);
        // These are read after the new value is stored, so the variable for the edited property
        // already holds the new value; the final OnChanging therefore uses args[2] for the old
        // side.
        var oldJe = GetZcbfwfCommon(curZcbfwf).Je;
        var oldXmjz = GetZcbfwfCommon(curZcbfwf).Xmjz;
        var oldJsgs = GetZcbfwfCommon(curZcbfwf).Jsgs;
        using (new UndoBatch(CurrentGc, "编辑总承包服务费", QtxmUndoRedoCallBack))
        {
            switch (zcbfwfPropertyName)
            {
                case "Jsgs":
                    // Amount = value of formula × rate ÷ 100, rounded to the PreQtxm precision.
                    // For example, a formula worth 2000 with Fl 3 gives Je 60. The base Xmjz gets
                    // the formula value without rounding.
                    GetZcbfwfCommon(curZcbfwf).Je =
                         (_qtxmFunc.GetJe(GetZcbfwfCommon(curZcbfwf).Jsgs) * GetZcbfwfCommon(curZcbfwf).Fl /
                          100).Round(CurrentGc.GetPrecision("PreQtxm"));
                    GetZcbfwfCommon(curZcbfwf).Xmjz = _qtxmFunc.GetJe(GetZcbfwfCommon(curZcbfwf).Jsgs);
                    GlobalData.ChangeFactory.OnChanging(CurrentGc, curZcbfwf,
                        GetStrCommon(EpDataType.EpGc_Zcbfwf) + "Je", oldJe, GetZcbfwfCommon(curZcbfwf).Je);
                    GlobalData.ChangeFactory.OnChanging(CurrentGc, curZcbfwf,
                        GetStrCommon(EpDataType.EpGc_Zcbfwf) + "Xmjz", oldXmjz, GetZcbfwfCommon(curZcbfwf).Xmjz);
                    break;
                case "Xmjz":
                    // A typed base is rounded first and the amount is recomputed from it.
                    GetZcbfwfCommon(curZcbfwf).Xmjz =
                        GetZcbfwfCommon(curZcbfwf).Xmjz.Round(CurrentGc.GetPrecision("PreQtxm"));
                    GetZcbfwfCommon(curZcbfwf).Je =
                        (_qtxmFunc.GetJe(GetZcbfwfCommon(curZcbfwf).Xmjz.ToString()) * GetZcbfwfCommon(curZcbfwf).Fl / 100)
                        .Round(CurrentGc.GetPrecision("PreQtxm"));
                    GlobalData.ChangeFactory.OnChanging(CurrentGc, curZcbfwf,
                        GetStrCommon(EpDataType.EpGc_Zcbfwf) + "Je", oldJe, GetZcbfwfCommon(curZcbfwf).Je);

                    // A blank or plain-number formula is replaced by the new base so the two stay
                    // equal. A real expression is kept, even though it no longer matches Xmjz.
                    if (string.IsNullOrEmpty(GetZcbfwfCommon(curZcbfwf).Jsgs?.Trim()) ||
                        decimal.TryParse(GetZcbfwfCommon(curZcbfwf).Jsgs, out _))
                    {
                        GetZcbfwfCommon(curZcbfwf).Jsgs = GetZcbfwfCommon(curZcbfwf).Xmjz.ToString();
                        GlobalData.ChangeFactory.OnChanging(CurrentGc, curZcbfwf,
                            GetStrCommon(EpDataType.EpGc_Zcbfwf) + "Jsgs", oldJsgs,
                            GetZcbfwfCommon(curZcbfwf).Jsgs);
                    }
                    break;
                case "Fl":
                    // A rate change recomputes the amount from the existing base, leaving Jsgs and
                    // Xmjz untouched.
                    GetZcbfwfCommon(curZcbfwf).Fl = GetZcbfwfCommon(curZcbfwf).Fl.Round(CurrentGc.GetPrecision("PreQtxm"));
                    GetZcbfwfCommon(curZcbfwf).Je =
                        (_qtxmFunc.GetJe(GetZcbfwfCommon(curZcbfwf).Xmjz.ToString()) * GetZcbfwfCommon(curZcbfwf).Fl / 100)
                        .Round(CurrentGc.GetPrecision("PreQtxm"));
                    GlobalData.ChangeFactory.OnChanging(CurrentGc, curZcbfwf,
                        GetStrCommon(EpDataType.EpGc_Zcbfwf) + "Je", oldJe, curZcbfwf.Je);
                    break;
            }

            // The edited property itself is always logged, in addition to the derived changes
            // above.
            GlobalData.ChangeFactory.OnChanging(CurrentGc, curZcbfwf,
                GetStrCommon(EpDataType.EpGc_Zcbfwf) + zcbfwfPropertyName, oldValue, newValue);
            this.ResetDbShState(curZcbfwf);
        }
        CalAll();
        return errorMsg;
    }

    [MethodCallbackRefresh]
    [AutoTestMethod]
    public virtual int ApplyZcbfwfFromOther(string gcGuid, IList<ZaoJia_GC_Zcbfwf> lstItems, short qfid)
    {
        //数据初始化
        CurrentGc = _comFunc.Gc(gcGuid);
        _qtxmFunc = QtxmFunctions_STD.GetInstance(gcGuid);
        LstZcbfwf = CurrentGc.GcData(EpDataType.EpGc_Zcbfwf) as ListEx<ZaoJia_GC_Zcbfwf>;

        var lstNewZcbfwf = new List<ZaoJia_GC_Zcbfwf>();
        if (lstItems == null || !lstItems.Any())
        {
            return 1;
        }
        var lstJsgs = new List<string>();
        foreach (var zcbfwf in lstItems)
        {
            lstJsgs.Add(zcbfwf.Jsgs);
        }
        var lstQfbl = CurrentGc.GcData(EpDataType.EpGc_Qfbl) as IList<ZaoJia_GC_Qfbl>;
        if (_qtxmFunc.QfblAvailable(lstJsgs, qfid, lstQfbl))
        {
            foreach (var zcbfwf in lstItems)
            {
                // Deep copies leave the template rows unchanged; every copy is moved to the target
                // category.
                var newZcbfwf = zcbfwf.DeepCopyObj();
                newZcbfwf.Qfid = qfid;
                _qtxmFunc.SetQtxmOtherPropertyInfo(gcGuid, newZcbfwf);
                lstNewZcbfwf.Add(newZcbfwf);
            }

            using (new UndoBatch(CurrentGc, "应用总承包服务费模板", QtxmUndoRedoCallBack))
            {
                // -9999 ensures the first copy starts a new category block. Because all copies
                // share qfid, that happens only once.
                var curQfid = (short)-9999;
                var index = 0;
                var bOp = false;
                lstNewZcbfwf.ForEach(o =>
                {
                    // If the category already has rows, they are all removed and the copies take
                    // the position of the first one; otherwise the copies are appended. Later
                    // copies follow in input order. For example, [A(q1), B(q2), C(q2), D(q3)] with
                    // two copies for q2 becomes [A, n1, n2, D].
                    if (o.Qfid != curQfid)
                    {
                        var qfidZcbfwf1 =
                            LstZcbfwf.FirstOrDefault(obj => obj.Qfid == o.Qfid);
                        if (qfidZcbfwf1 != null)
                        {
                            curQfid = o.Qfid;
                            index = LstZcbfwf.IndexOf(qfidZcbfwf1);
                            LstZcbfwf.RemoveAll(s => s.Qfid == curQfid);
                            bOp = true;
                        }
                        else
                        {
                            curQfid = o.Qfid;
                            index = LstZcbfwf.Count;
                            bOp = true;
                        }
                    }
                    else
                    {
                        bOp = true;
                        index++;
                    }

                    if (bOp)
                    {
                        // Each copy gets a data Id before it enters the list.
                        CurrentGc.SetDataID(o);
                        LstZcbfwf.Insert(index, o);
                    }
                });
                foreach (var zcbfwf in lstNewZcbfwf)
                {
                    // Copies the row-level formula and rate into the mode's figures and derives
                    // the amount and base the same way as a Jsgs edit. Rows with an empty formula
                    // keep their copied Je and Xmjz.
                    GetZcbfwfCommon(zcbfwf).Jsgs = zcbfwf.Jsgs;
                    GetZcbfwfCommon(zcbfwf).Fl = zcbfwf.Fl;
                    if (!string.IsNullOrEmpty(GetZcbfwfCommon(zcbfwf).Jsgs))
                    {
                        GetZcbfwfCommon(zcbfwf).Je =
                            (_qtxmFunc.GetJe(GetZcbfwfCommon(zcbfwf).Jsgs) * GetZcbfwfCommon(zcbfwf).Fl / 100)
                            .Round(CurrentGc.GetPrecision("PreQtxm"));
                        GetZcbfwfCommon(zcbfwf).Xmjz = _qtxmFunc.GetJe(GetZcbfwfCommon(zcbfwf).Jsgs);
                    }
                }
            }

            CalAll();
            return 1;
        }

        return 2;
    }

    #endregion
}
