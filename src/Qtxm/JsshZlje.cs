/*
 * Handles editing and template import for provisional-sum rows (ZaoJia_GC_Zlje) of the project
 * that a gcGuid selects. Every public entry point first resolves the project into the shared
 * CurrentGc and reloads the row list into LstZlje, so each call works on fresh state.
 * GetZljeCommon then picks, by CurrentGc.IsJs(), which of the row's two value sets (JsCommon or
 * ShCommon) a read or write goes to. Edits and imports are wrapped in an UndoBatch, so each
 * becomes one undo step. CalAll then recalculates the totals.
 */
using static Alvorio.NetCore.Factory.GlobalData;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using System;
using System.Collections.Generic;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using System.Linq;
using System.Linq.Expressions;
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers;
using MonitoredUndo;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Qtxm
{
    /// <summary>
    /// Keeps its working project and lists (CurrentGc, LstZlje, LstQtxm) in base-class properties,
    /// so calls on one instance overwrite each other's context.
    /// </summary>
    public class JsshZlje : JsshQtxmBase, IJsshZlje
    {
        /// <summary>
        /// Logger tagged with this type; the edit validator uses it to record exceptions it
        /// swallows.
        /// </summary>
        protected IEpLog EpLog { get; } = new EpLog(typeof(JsshZlje));

        #region 暂列金额

        /// <summary>
        /// Returns the JsCommon set when CurrentGc.IsJs() is true and ShCommon otherwise. A null
        /// row yields a new, detached ZljeJsCommon, so writes to it change no row. A non-empty
        /// gcGuid also replaces CurrentGc as a side effect.
        /// </summary>
        protected virtual ZljeJsCommon GetZljeCommon(ZaoJia_GC_Zlje zlje,string gcGuid="")
        {
            if (zlje==null)
            {
                return new ZljeJsCommon();
            }

            if (!string.IsNullOrEmpty(gcGuid))
            {
                CurrentGc = _comFunc.Gc(gcGuid);
            }

            if (CurrentGc.IsJs())
            {
                return zlje.GetJsCommon();
            }

            return zlje.GetShCommon();
        }

        /// <summary>
        /// Public overload with the arguments reversed; it forwards to the protected version, which
        /// switches CurrentGc when gcGuid is given.
        /// </summary>
        public virtual ZljeJsCommon GetZljeCommon(string gcGuid,ZaoJia_GC_Zlje zlje)
        {
           return GetZljeCommon(zlje, gcGuid);
        }

        /// <summary>
        /// Returns two lists of bound property names for the selected row, chosen by the project's
        /// mode and the row's IsJsHtn or IsShHtn flag.
        /// </summary>
        public void CanEdit_Zlje(string gcGuid, ZaoJia_GC_Zlje selZlje, out string[] arrYsBoundName, out string[] arrJsshBoundName)
        {
            CurrentGc = _comFunc.Gc(gcGuid);
            // Both outputs start empty, and every branch below then assigns them.
            arrYsBoundName = new string[] { };
            arrJsshBoundName = new string[] { };
            GetZljeCommon(selZlje);
            if (CurrentGc.IsJs())
            {
                if (selZlje.IsJsHtn())
                {
                    arrYsBoundName = new[] { "Bz" };
                    arrJsshBoundName = new[] { "Jsgs", "Fl", "Je" };
                }
                else
                {
                    arrYsBoundName = new[] { "Xh", "Mc", "Dw", "Bz" };
                    arrJsshBoundName = new[] { "Jsgs", "Fl", "Je" };
                }
            }
            else if (CurrentGc.IsOnlyJssh() && selZlje.IsShHtn())
            {
                arrYsBoundName = new[] { "Bz" };
                arrJsshBoundName = new[]{"Jsgs", "Fl","Je","ZjSm"};
            }
            else
            {
                arrYsBoundName = new[] { "Xh", "Mc", "Dw", "Bz" };
                arrJsshBoundName = new[] { "Jsgs", "Fl", "Je", "ZjSm" };
            }
        }

        /// <summary>
        /// Checks a formula (Jsgs) edit before it is applied. It returns a message ending in "\\OK"
        /// when the check fails and an empty string otherwise. Any exception is logged and also
        /// reported as an empty string.
        /// </summary>
        public string JudgeMB_CellEditEnded_Zlje(string gcGuid, params object[] args)
        {
            try
            {
                _qtxmFunc = QtxmFunctions_STD.GetInstance(gcGuid);
                CurrentGc = _comFunc.Gc(gcGuid);
                LstZlje = CurrentGc.GcData(EpDataType.ZaoJia_GC_Zlje) as ListEx<ZaoJia_GC_Zlje>;
                // The args layout is [row Id, property name, old value, new value], the same
                // layout that CellEditEnded_Zlje reads.
                int zljeId = (int)args[0]; //Id
                string bdPropertyName = (string)args[1];
                object oldValue = args[2];
                object newValue = args[3];
                string result=string.Empty;
                ZaoJia_GC_Zlje selZlje = LstZlje.FirstOrDefault(o => o.Id==zljeId);
                //计算式验证错误不执行
                if (bdPropertyName == "Jsgs")
                {
                    bool isFormulaOk = false;
                    bool isNumberOk = false;
                    bool isVariableOk = false;
                    if (newValue != null)
                    {
                        // On failure the old formula is written back. The message is chosen in a
                        // fixed order: formula syntax, then numbers, then fee variables.
                        if (!QtxmService.DetermineByJsgs(CurrentGc, newValue.ToString(), selZlje.Qfid, out isNumberOk, out isFormulaOk, out isVariableOk))
                        {
                            GetZljeCommon(selZlje).Jsgs = oldValue is null ? null : oldValue.ToString();
                            if (!isFormulaOk)
                            {
                                result = "计算式存在错误，请重新编辑\\OK";
                            }
                            else if (!isNumberOk)
                            {
                                result = "存在不正确的数字变量，请重新编辑\\OK";
                            }
                            else
                            {
                                result = "存在不正确的取费变量，请重新编辑\\OK";
                            }
                        }
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                EpLog.Error(nameof(JudgeMB_CellEditEnded_Zlje), "JudgeMB_CellEditEnded_Zlje", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Applies a cell edit to the mode-selected value set and keeps Je = GetJe(Jsgs) × Fl /
        /// 100, rounded to the PreQtxm precision. It returns null when no row has the given Id.
        /// </summary>
        [MethodCallbackRefresh]
        [AutoTestMethod]
        public virtual string CellEditEnded_Zlje(string gcGuid, params object[] args)
        {
            CurrentGc =  _comFunc.Gc(gcGuid);
            LstQtxm = CurrentGc.GcData(EpDataType.ZaoJia_GC_Qtxm) as ListEx<ZaoJia_GC_Qtxm>;
            LstZlje = CurrentGc.GcData(EpDataType.ZaoJia_GC_Zlje) as ListEx<ZaoJia_GC_Zlje>;
            int zljeId = Convert.ToInt32(args[0]); //Id
            var selZlje = LstZlje.FirstOrDefault(o => o.Id == zljeId);
            if (selZlje == null)
            {
                return null;
            }

            string bdPropertyName = args[1].ToString();
            object oldValue = args[2];
            object newValue = args[3];

            string result = string.Empty;

            _qtxmFunc = QtxmFunctions_STD.GetInstance(gcGuid);
            // The new value is written before oldJe is read. For Jsgs or Fl edits, oldJe is
            // therefore still the previous amount; for a Je edit it is already the new value.
            _comFunc.SetPropertyValue(GetZljeCommon(selZlje),bdPropertyName, newValue);
            decimal oldJe = GetZljeCommon(selZlje).Je;
            using (new UndoBatch(CurrentGc, "编辑暂列金额", QtxmUndoRedoCallBack, EnumUndoRedoView.Qtxm))
            {
                switch (bdPropertyName)
                {
                    case nameof(ZljeJsCommon.Jsgs):
                        // Example: if GetJe evaluates the formula to 2000 and Fl is 5, then Je =
                        // 2000 × 5 / 100 = 100 before rounding.
                        GetZljeCommon(selZlje).Je = (_qtxmFunc.GetJe(GetZljeCommon(selZlje).Jsgs) * GetZljeCommon(selZlje).Fl / 100m).Round(CurrentGc.GetPrecision("PreQtxm")); 
                        ChangeFactory.OnChanging(CurrentGc, selZlje, GetStrCommon(EpDataType.ZaoJia_GC_Zlje) + "Je", oldJe, GetZljeCommon(selZlje).Je);
                        break;
                    case nameof(ZljeJsCommon.Fl):
                        // The rate is rounded first, so Je is derived from the stored rounded
                        // rate.
                        GetZljeCommon(selZlje).Fl = GetZljeCommon(selZlje).Fl.Round(CurrentGc.GetPrecision("PreQtxm"));
                        GetZljeCommon(selZlje).Je = (_qtxmFunc.GetJe(GetZljeCommon(selZlje).Jsgs) * GetZljeCommon(selZlje).Fl / 100m).Round(CurrentGc.GetPrecision("PreQtxm"));
                        ChangeFactory.OnChanging(CurrentGc, selZlje, GetStrCommon(EpDataType.ZaoJia_GC_Zlje) + "Je", oldJe, GetZljeCommon(selZlje).Je);
                        break;
                    case nameof(ZljeJsCommon.Je):
                        GetZljeCommon(selZlje).Je = GetZljeCommon(selZlje).Je.Round(CurrentGc.GetPrecision("PreQtxm"));
                        // When the formula is empty or a plain number, it is replaced by the
                        // amount and the rate is set to 100, so recomputing gives the same Je. For
                        // example, Je 1234.5 gives Jsgs "1234.5" and Fl 100. A real formula is
                        // left as it is.
                        if (string.IsNullOrEmpty(GetZljeCommon(selZlje).Jsgs) ||
                            decimal.TryParse(GetZljeCommon(selZlje).Jsgs, out decimal _))
                        {
                            string oldJsgs = GetZljeCommon(selZlje).Jsgs;
                            decimal oldFl = GetZljeCommon(selZlje).Fl;
                            GetZljeCommon(selZlje).Jsgs = GetZljeCommon(selZlje).Je.ToString();
                            GetZljeCommon(selZlje).Fl = 100;
                            ChangeFactory.OnChanging(CurrentGc, selZlje, GetStrCommon(EpDataType.ZaoJia_GC_Zlje) + "Jsgs", oldJsgs, GetZljeCommon(selZlje).Jsgs);
                            ChangeFactory.OnChanging(CurrentGc, selZlje, GetStrCommon(EpDataType.ZaoJia_GC_Zlje) + "Fl", oldFl, GetZljeCommon(selZlje).Fl);
                        }
                        break;
                    default:
                        break;
                }
                // Records the edited property itself with the caller's old and new values, in
                // addition to any derived changes recorded above.
                ChangeFactory.OnChanging(CurrentGc, selZlje, GetStrCommon(EpDataType.ZaoJia_GC_Zlje) + bdPropertyName, oldValue, newValue);
                ResetDbShState(selZlje);
            }
            
            // Runs after the undo batch has closed, so the recalculation is outside the recorded
            // batch.
            CalAll();

            return result;
        }

        /// <summary>
        /// Copies template rows into the project under fee id qfid. It returns 1 when the input is
        /// empty or the copy succeeds, and 2 when QfblAvailable rejects the formulas for that qfid.
        /// </summary>
        [MethodCallbackRefresh]
        [AutoTestMethod]
        public virtual int ApplyZljeFromOther(string gcGuid, IList<ZaoJia_GC_Zlje> lstItems, short qfid)
        {
            CurrentGc = _comFunc.Gc(gcGuid);
            _qtxmFunc = QtxmFunctions_STD.GetInstance(gcGuid);
            LstZlje = CurrentGc.GcData(EpDataType.ZaoJia_GC_Zlje) as ListEx<ZaoJia_GC_Zlje>;
           
            //应用暂列金额从模板库
            List<ZaoJia_GC_Zlje> rLstZlje = new List<ZaoJia_GC_Zlje>();
            if (lstItems == null || lstItems.Count == 0)
            {
                return 1;
            }

            List<string> jsgsValues = new List<string>();
            foreach (ZaoJia_GC_Zlje tmpZlje in lstItems)
            {
                jsgsValues.Add(tmpZlje.Jsgs);
            }

            var qfbls = CurrentGc.GcData(EpDataType.ZaoJia_GC_Qfbl) as IList<ZaoJia_GC_Qfbl>;
            if (_qtxmFunc.QfblAvailable(jsgsValues, qfid, qfbls))
            {
                foreach (ZaoJia_GC_Zlje zlje in lstItems)
                {
                    // Deep copies keep the template rows unchanged. Every copy takes the same
                    // qfid, so the grouping below sees a single group.
                    ZaoJia_GC_Zlje tmpZlje = zlje.DeepCopyObj();
                    tmpZlje.Qfid = qfid;
                    _qtxmFunc.SetQtxmOtherPropertyInfo(gcGuid, tmpZlje);
                    rLstZlje.Add(tmpZlje);
                }

                using (new UndoBatch(CurrentGc, "应用暂列金额模板", QtxmUndoRedoCallBack, EnumUndoRedoView.Qtxm))
                {
                    //首先同一个QFID分组
                    short curQfid = -9999;
                    int index = 0;
                    bool isCurQfIdExist = false;
                    rLstZlje.ForEach(o =>
                    {
                        ZaoJia_GC_Zlje findZlje;
                        if (o.Qfid != curQfid)
                        {
                            findZlje = LstZlje.FirstOrDefault(obj => obj.Qfid == o.Qfid);
                            if (findZlje != null)
                            {
                                curQfid = o.Qfid;
                                index = LstZlje.IndexOf(findZlje);
                                LstZlje.RemoveAll(s =>
                                {
                                    return s.Qfid == curQfid;
                                });
                                isCurQfIdExist = true;
                            }
                            else
                            {
                                curQfid = o.Qfid;
                                index = LstZlje.Count;
                                isCurQfIdExist = true;
                            }
                        }
                        else
                        {
                            isCurQfIdExist = true;
                            index++;
                        }

                        if (isCurQfIdExist)
                        {
                            // Each inserted copy receives a project data id before it enters the
                            // list.
                            CurrentGc.SetDataID(o);
                            LstZlje.Insert(index, o);
                        }
                    });
                    foreach (ZaoJia_GC_Zlje tmpZlje in rLstZlje)
                    {
                        // Copies the template's Jsgs and Fl into the value set for the current
                        // mode. Je is computed only when a formula exists, and it uses the
                        // unrounded rate; Fl is rounded afterwards.
                        GetZljeCommon(tmpZlje).Jsgs = tmpZlje.Jsgs;
                        GetZljeCommon(tmpZlje).Fl = tmpZlje.Fl;
                        if (!string.IsNullOrEmpty(tmpZlje.Jsgs))
                        {
                            GetZljeCommon(tmpZlje).Je = (_qtxmFunc.GetJe(GetZljeCommon(tmpZlje).Jsgs) * GetZljeCommon(tmpZlje).Fl / 100m).Round(CurrentGc.GetPrecision("PreQtxm"));
                            GetZljeCommon(tmpZlje).Fl = GetZljeCommon(tmpZlje).Fl.Round(CurrentGc.GetPrecision("PreQtxm"));
                        }
                    }
                    // Unlike the cell edit, this recalculation runs inside the undo batch.
                    CalAll();
                }
            }
            else
            {
                return 2;
            }

            return 1;
        }

        #endregion
    }
}
