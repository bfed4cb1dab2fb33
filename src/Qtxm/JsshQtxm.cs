/*
 * Edits, validates and applies template rows for the "other item" (ZaoJia_GC_Qtxm) data of a
 * project that is found by its guid. Each public entry point first resolves the project into the
 * shared CurrentGc field and reloads LstQtxm and _qtxmFunc, so the protected helpers that read
 * those fields must only run after that setup. GetQtxmCommon chooses the Js or the Sh common view
 * of a row from the project mode, and all reads and writes of Jsjc and Je go through that view. A
 * cell edit runs in two passes: JudgeMB_CellEditEnded_Qtxm returns a message, or an empty string
 * to accept. CellEditEnded_Qtxm then writes the value, records the changes inside an undo batch
 * and recalculates through CalAll.
 */
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Settings;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand.Options;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh.Match;
using MonitoredUndo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Qtxm
{
    public class JsshQtxm : JsshQtxmBase, IJsshQtxm
    {
        /// <summary>
        /// Resolved from the global log factory on every access; in this class it only records
        /// exceptions that the edit handlers swallow.
        /// </summary>
        protected IEpLog EpLog => EpGlobal.GetLogManageFactory().GetLog(this);

        /// <summary>
        /// 获取qtxm的通用比较类
        /// </summary>
        /// <param name="qtxm"></param>
        /// <param name="gcGuid"></param>
        /// <returns></returns>
        protected virtual QtxmJsCommon GetQtxmCommon(ZaoJia_GC_Qtxm qtxm, string gcGuid = "")
        {
            // A null row gets a fresh, detached object, so writes to it reach no stored row.
            if (qtxm == null)
            {
                return new QtxmJsCommon();
            }

            if (!string.IsNullOrEmpty(gcGuid))
            {
                // Side effect: replaces the shared CurrentGc, which the Js/Sh choice below and
                // every later helper read.
                CurrentGc = _comFunc.Gc(gcGuid);
            }

            // The returned object is the row's stored view for the current mode, so callers that
            // assign to it change the row itself.
            if (CurrentGc.IsJs())
            {
                return qtxm.GetJsCommon();
            }
            else
            {
                return qtxm.GetShCommon();
            }
        }

        /// <summary>
        /// 获取qtxm的通用对比类
        /// </summary>
        /// <param name="gcGuid"></param>
        /// <param name="qtxm"></param>
        /// <returns></returns>
        public virtual QtxmJsCommon GetQtxmCommon(string gcGuid, ZaoJia_GC_Qtxm qtxm)
        {
            // Public overload with the parameters swapped; it only forwards to the protected
            // version.
            return GetQtxmCommon(qtxm, gcGuid);
        }

        /// <summary>
        /// Returns, through the two out arrays, the property names that may be edited on the row:
        /// plain columns in arrYsBoundName and Jssh columns in arrJsshBoundName, chosen by project
        /// mode and row kind.
        /// </summary>
        public virtual void CanEdit_Qtxm(string gcGuid, ZaoJia_GC_Qtxm selQtxm, out string[] arrYsBoundName, out string[] arrJsshBoundName)
        {
            CurrentGc = _comFunc.Gc(gcGuid);
            arrYsBoundName = new string[0];
            arrJsshBoundName = new string[0];

            GetQtxmCommon(selQtxm, "");

            if (CurrentGc.IsJs())
            {
                if (selQtxm.IsJsHtn())
                {
                    // A Js HTN row allows only Bz; its Je stays editable only when Xmlb is "0",
                    // otherwise no Jssh column is editable.
                    arrYsBoundName = ["Bz"];
                    if (selQtxm.Xmlb == "0")
                    {
                        arrJsshBoundName = ["Je"];
                    }
                    else
                    {
                        arrJsshBoundName = [];
                    }
                }
                else
                {
                    arrYsBoundName = ["Xh", "Mc", "Dw", "Xmlb", "Bz"];
                    arrJsshBoundName = ["Jsjc", "Je"];
                }
            }
            else if (CurrentGc.IsOnlyJssh() && selQtxm.IsShHtn())
            {
                // A Sh HTN row in a project that is only Jssh allows Bz and the ZjSm note, but no
                // amounts.
                arrYsBoundName = ["Bz"];
                arrJsshBoundName = ["ZjSm"];
            }
            else
            {
                // This fallback covers every project that is not Js and every other row, and it
                // adds ZjSm to the Js set.
                arrYsBoundName = ["Xh", "Mc", "Dw", "Xmlb", "Bz"];
                arrJsshBoundName = ["Jsjc", "Je", "ZjSm"];
            }
        }

        /// <summary>
        /// 对传入数据进行计算式合法性判定
        /// </summary>
        /// <param name="gcGuid"></param>
        /// <param name="args">length of args 4 ,args[0] is Id of qtxm ,args[1] is property name ,args[2] is the value before edit ,args[3] is the value after edit</param>
        /// <returns></returns>
        public string JudgeMB_CellEditEnded_Qtxm(string gcGuid, params object[] args)
        {
            // Any exception is logged and turned into an empty string, which the caller reads as
            // "edit accepted".
            try
            {
                CurrentGc = _comFunc.Gc(gcGuid);
                LstQtxm = CurrentGc.GcData(EpDataType.ZaoJia_GC_Qtxm) as ListEx<ZaoJia_GC_Qtxm>;
                _qtxmFunc = QtxmFunctions_STD.GetInstance(gcGuid);

                // args[0] is unboxed directly, so it must be a boxed int; any other type throws,
                // and the catch below then accepts the edit.
                int qtxmId = (int)args[0];
                string propertyName = (string)args[1];
                object oldValue = args[2];
                object newValue = args[3];
                string strResult = string.Empty;
                // When no row has this Id, selItem is null and the first member access throws into
                // the catch.
                ZaoJia_GC_Qtxm selItem = LstQtxm.FirstOrDefault(o => o.Id == qtxmId);

                // Only Jsjc edits are validated; edits to any other property always pass.
                if (propertyName == "Jsjc" && newValue != null)
                {
                    // A value counts as a plain number only when it parses and prints back
                    // unchanged. For example, "12.50" gives 12.50m and prints "12.50", so it
                    // passes as a number. "1,000" parses to 1000, but "1000" differs from the
                    // input, so it goes to formula validation.
                    bool isNumber = decimal.TryParse(newValue.ToString(), out decimal value);
                    bool isComplate = newValue.ToString() == value.ToString();
                    if (!isNumber || !isComplate)
                    {
                        // The text is validated as a formula for the row's Qfid. isValid covers
                        // the variable names and isFormulaValid covers the syntax.
                        QtxmService.DetermineByJsgs(CurrentGc, newValue.ToString(), selItem.Qfid, out bool isValid, out bool isFormulaValid, out _);
                        if (isValid & isFormulaValid)
                        {
                            // IsJsgsCircularRef returns false when it finds a cycle, so the
                            // negation means a circular reference. The walk uses the formulas as
                            // they are stored on the rows.
                            if (!IsJsgsCircularRef(CurrentGc, selItem, selItem))
                            {
                                return strResult = "循环引用!\\OK";
                            }
                            else
                            {
                                // Rows whose Xmlb is "0" skip the linked-change prompt.
                                if (selItem.Xmlb != "0")
                                {
                                    if (oldValue != newValue)
                                    {
                                        // The previous formula is passed because a linked row is
                                        // only offered for change when its formula still equals
                                        // the old value.
                                        strResult = JudgeMB_ChangeRelatedJsjc(selItem, oldValue.ToString());
                                    }
                                    if (!string.IsNullOrEmpty(strResult))
                                    {
                                        return strResult;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A syntax error takes precedence over a bad-variable message.
                            if (!isFormulaValid)
                            {
                                return strResult = "计算式存在错误，请重新编辑\\OK";
                            }

                            return strResult = "存在不正确的变量，请重新编辑\\OK";
                        }
                    }
                }

                // An empty string means the edit is accepted.
                return string.Empty;
            }
            catch (System.Exception ex)
            {
                EpLog.Error("JudgeMB_CellEditEnded_Qtxm", "JudgeMB_CellEditEnded_Qtxm", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// 判断是否产生相关项目的循环引用
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="sourceQtxm"></param>
        /// <param name="targetQtxm"></param>
        /// <returns></returns>
        protected bool IsJsgsCircularRef(ZaoJia_GcBase gc, ZaoJia_GC_Qtxm sourceQtxm, ZaoJia_GC_Qtxm targetQtxm)
        {
            // Returns true for "no cycle found". A missing target, or one with an empty formula,
            // cannot reference anything.
            if (targetQtxm == null || string.IsNullOrEmpty(GetQtxmCommon(targetQtxm).Jsjc)) return true;

            // Rows whose name Mc appears, through ContainBl, in the target's formula, meaning the
            // rows the target depends on.
            List<ZaoJia_GC_Qtxm> lstTarRowQtxm = LstQtxm.Where(o => !string.IsNullOrEmpty(o.Mc) && GetQtxmCommon(targetQtxm).Jsjc.ContainBl(o.Mc)).ToList();
            // Measure entries with Cslb 1 whose formula names the target, or the other-items
            // total, and which therefore depend on the target.
            List<ZaoJia_GC_Zhys> lstTarSumCs = LstCsxm(gc).Where(o => !string.IsNullOrEmpty(o.Jsjc) && o.Cslb == 1 && (o.Jsjc.ContainBl(targetQtxm.Mc) || o.Jsjc.ContainBl("其他项目合计"))).ToList();
            if (lstTarRowQtxm != null)
            {
                // Depth-first walk through the rows that the target references. A referenced row
                // whose formula names the source, other than the source itself, closes a loop.
                // Otherwise the walk recurses with that row as the new target. A null source is
                // reported as circular as soon as any reference exists.
                foreach (var item in lstTarRowQtxm)
                {
                    if (sourceQtxm == null)
                    {
                        return false;
                    }
                    else if (GetQtxmCommon(item).Jsjc.ContainBl(sourceQtxm.Mc) && item != sourceQtxm)
                    {
                        return false;
                    }
                    else if (targetQtxm != item)
                    {
                        if (!IsJsgsCircularRef(gc, sourceQtxm, item))
                        {
                            return false;
                        }
                    }
                }
            }

            if (lstTarSumCs != null)
            {
                // Closes a loop through the measure side. For example, source formula "措施项目合计*0.1"
                // plus a Cslb 1 measure whose formula contains "其他项目合计" returns false.
                foreach (var itemCs in lstTarSumCs)
                {
                    if (sourceQtxm == null)
                    {
                        return false;
                    }
                    else if (GetQtxmCommon(sourceQtxm).Jsjc.ContainBl(itemCs.Mc) || GetQtxmCommon(sourceQtxm).Jsjc.ContainBl("措施项目合计") || GetQtxmCommon(sourceQtxm).Jsjc.ContainBl("总价措施项目合计"))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the Yes/No prompt for a linked change between a 暂估价 row and a row labelled with
        /// GetChangeMarkup(). It returns null when the row has no flag and an empty string when no
        /// prompt is needed; the caller treats both the same.
        /// </summary>
        protected virtual string JudgeMB_ChangeRelatedJsjc(ZaoJia_GC_Qtxm selItem, string jsjc)
        {
            string strResult = string.Empty;
            string firstValue = string.Empty;
            string secondValue = string.Empty;

            string CurrentGcProjectForm = GetChangeMarkup();
            string gcType = CurrentGc.GetJjff();
            // The flag is chosen by matching the row's Xmlb to a Markup in the settings for the
            // project's Jjff type.
            QtxmFlag qtxmFlag = GlobalZaoJia.gSet.Ztb.QtxmBj[gcType].FirstOrDefault(o => o.Markup == selItem.Xmlb);
            if (qtxmFlag == null) return null;
            // 材料暂估价 rows are excluded. Since the default markup "专业工程暂估价" itself contains "暂估价",
            // either branch can match such a row.
            if (((qtxmFlag.Name.Contains("暂估价") && !qtxmFlag.Name.Contains("材料暂估价")) || qtxmFlag.Name.Contains(CurrentGcProjectForm)))
            {
                // firstValue names the edited kind and secondValue names the kind to search for.
                // For example, a flag "专业工程暂估价" gives first "专业工程暂估价" and second "暂估价".
                if (qtxmFlag.Name.Contains(CurrentGcProjectForm))
                {
                    firstValue = CurrentGcProjectForm;
                    secondValue = "暂估价";
                }
                else
                {
                    firstValue = "暂估价";
                    secondValue = CurrentGcProjectForm;
                }

                ZaoJia_GC_Qtxm selItemFirst = null;
                if (!qtxmFlag.Name.Contains("材料暂估价"))
                {
                    // The first other row, excluding Xmlb "0", whose flag name contains
                    // secondValue becomes the partner. Any later match is ignored.
                    foreach (var qtxm in LstQtxm.Where(o => o.Xmlb != "0" && o.Id != selItem.Id))
                    {
                        QtxmFlag flag = GlobalZaoJia.gSet.Ztb.QtxmBj[gcType.ToString()].FirstOrDefault(o => o.Markup == qtxm.Xmlb);
                        if (flag != null && flag.Name.Contains(secondValue))
                        {
                            selItemFirst = qtxm;
                            break;
                        }
                    }
                }

                // The partner's base Jsjc is compared with the edited row's previous formula; only
                // an identical formula triggers the prompt.
                if (selItemFirst != null && selItemFirst.Jsjc == jsjc)
                {
                    // The prompt text carries a trailing "\YesNo" token, where the validation
                    // errors above carry "\OK".
                    return "修改" + firstValue + ",是否联动修改" + secondValue + "\\YesNo";
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Overridable hook that returns the flag label paired with 暂估价 for linked changes.
        /// </summary>
        protected virtual string GetChangeMarkup()
        {
            return "专业工程暂估价";
        }

        /// <summary>
        /// args length >= 4.args[0] is id of qtxm,args[1] is propertyName,args[2] is value before edit,args[3] is value after edit,args[4] is optional edit mode
        /// </summary>
        /// <param name="gcGuid"></param>
        /// <param name="args">args[0] is qtxm id ,args[1] is property name, args[2] is value before edit, args[3] is value after edit</param>
        /// <returns></returns>
        [MethodCallbackRefresh]
        [AutoTestMethod]
        public virtual string CellEditEnded_Qtxm(string gcGuid, params object[] args)
        {
            // Failures are logged and return an empty string. A missing row returns null.
            try
            {
                CurrentGc = _comFunc.Gc(gcGuid);
                _qtxmFunc = QtxmFunctions_STD.GetInstance(gcGuid);
                LstQtxm = CurrentGc.GcData(Alvorio.NetCore.Factory.EpDataType.ZaoJia_GC_Qtxm) as ListEx<ZaoJia_GC_Qtxm>;

                //1 获得数组的首要信息
                int qtxmId = Convert.ToInt32(args[0]);
                // args[0] goes through Convert, so any convertible numeric or string Id is
                // accepted here.
                string propertyName = (string)args[1];
                object oldValue = args[2];
                object newValue = args[3];

                ZaoJia_GC_Qtxm selItem = LstQtxm.FirstOrDefault(o => o.Id == qtxmId);
                if (selItem == null) return null;
                // A null old value becomes "" so that the string cast in ChangeRelatedJsjc and the
                // change record get a value.
                oldValue = oldValue == null ? "" : oldValue;
                string result = string.Empty;

                //2 对比类中使用反射进行赋值
                if (args.Length < 5 || Convert.ToInt32(args[4]) != 1)
                {
                    // Mode 1 in args[4] writes the old value back and skips the property change
                    // record below; any other mode, or no args[4], writes the new value. This
                    // write happens before the undo batch opens.
                    _comFunc.SetPropertyValue(GetQtxmCommon(selItem), propertyName, newValue);
                }
                else
                {
                    _comFunc.SetPropertyValue(GetQtxmCommon(selItem), propertyName, oldValue);
                }

                // The derived updates and their change records are grouped under one undo entry;
                // CalAll runs after the batch closes.
                using (new UndoBatch(CurrentGc, "编辑其他项目", QtxmUndoRedoCallBack, EnumUndoRedoView.To))
                {
                    switch (propertyName)
                    {
                        case "Jsjc":
                            // Only mode 6 on a non-"0" row copies the new formula to the linked
                            // partner. It runs after the new formula has been written above, so
                            // the partner receives it.
                            if (selItem.Xmlb != "0" && args.Length >= 5 && Convert.ToInt32(args[4]) == 6)
                            {
                                ChangeRelatedJsjc(selItem, (string)oldValue);
                            }
                            // Je is recomputed from the formula that was just written, and the old
                            // and new amounts are recorded as a Je change.
                            decimal oldJe = GetQtxmCommon(selItem).Je;
                            GetQtxmCommon(selItem).Je = _qtxmFunc.GetJe(GetQtxmCommon(selItem).Jsjc);
                            GlobalData.ChangeFactory.OnChanging(CurrentGc, selItem, GetStrCommon(Alvorio.NetCore.Factory.EpDataType.ZaoJia_GC_Qtxm) + "Je", oldJe, GetQtxmCommon(selItem).Je);
                            break;

                        case "Je":
                            // A typed amount is rounded to the project's PreQtxm precision first.
                            GetQtxmCommon(selItem).Je = MathExtension.Round(GetQtxmCommon(selItem).Je, CurrentGc.GetPrecision("PreQtxm"));
                            // An empty or plain-number Jsjc is overwritten with the rounded Je so
                            // the two stay in step. A real formula is left alone, even though Je
                            // now differs from it.
                            if (string.IsNullOrEmpty(GetQtxmCommon(selItem).Jsjc) || decimal.TryParse(GetQtxmCommon(selItem).Jsjc, out _))
                            {
                                string oldJsjc = GetQtxmCommon(selItem).Jsjc;
                                GetQtxmCommon(selItem).Jsjc = GetQtxmCommon(selItem).Je.ToString();
                                GlobalData.ChangeFactory.OnChanging(CurrentGc, selItem, GetStrCommon(Alvorio.NetCore.Factory.EpDataType.ZaoJia_GC_Qtxm) + "Jsjc", oldJsjc, GetQtxmCommon(selItem).Jsjc);
                            }
                            break;
                    }
                    if (args.Length < 5 || Convert.ToInt32(args[4]) != 1)
                    {
                        // The edited property's own change is recorded with the raw new value,
                        // before rounding, unless mode 1 was used.
                        GlobalData.ChangeFactory.OnChanging(CurrentGc, selItem, GetStrCommon(Alvorio.NetCore.Factory.EpDataType.ZaoJia_GC_Qtxm) + propertyName, oldValue, newValue);
                    }

                    // The DbSh state of the row is reset after every committed edit.
                    this.ResetDbShState(selItem);
                }

                CalAll();
                return result;
            }
            catch (System.Exception ex)
            {
                EpLog.Error("CellEditEnded_Qtxm", "CellEditEnded_Qtxm", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// 修改相关项目的计算式
        /// </summary>
        /// <param name="selItem"></param>
        /// <param name="jsjc"></param>
        protected virtual void ChangeRelatedJsjc(ZaoJia_GC_Qtxm selItem, string jsjc)
        {
            // Copies the edited row's current formula to its linked partner. The partner search
            // runs as in JudgeMB_ChangeRelatedJsjc, but firstValue here holds the label to search
            // for.
            string gcType = CurrentGc.GetJjff();
            QtxmFlag qtxmFlag = GlobalZaoJia.gSet.Ztb.QtxmBj[gcType].FirstOrDefault(o => o.Markup == selItem.Xmlb);

            if (qtxmFlag == null) return;
            string firstValue = string.Empty;
            // The partner starts as a fresh model instance and is replaced only when a matching
            // row is found.
            ZaoJia_GC_Qtxm selItemFirst = _comFunc.CreateModelInstance<ZaoJia_GC_Qtxm>(Alvorio.NetCore.Factory.EpDataType.ZaoJia_GC_Qtxm);

            //提取标记依据，确定联动修改的“暂估价”

            string CurrentGcProjectForm = GetChangeMarkup();
            if ((!qtxmFlag.Name.Contains("材料暂估价") && qtxmFlag.Name.Contains("暂估价") || qtxmFlag.Name.Contains(CurrentGcProjectForm)))
            {
                // A row flagged with the markup searches for "暂估价"; a plain 暂估价 row searches for
                // the markup.
                if (qtxmFlag.Name.Contains(CurrentGcProjectForm))
                {
                    firstValue = "暂估价";
                }
                else
                {
                    firstValue = CurrentGcProjectForm;

                }

                if (!qtxmFlag.Name.Contains("材料暂估价"))
                {
                    foreach (var qtxm in LstQtxm.Where(o => o.Xmlb != "0" && o.Id != selItem.Id))
                    {
                        QtxmFlag flag = GlobalZaoJia.gSet.Ztb.QtxmBj[gcType.ToString()].FirstOrDefault(o => o.Markup == qtxm.Xmlb);
                        if (flag != null && flag.Name.Contains(firstValue))
                        {
                            selItemFirst = qtxm;
                            break;
                        }
                    }
                }

                // The partner changes only while its formula still equals the edited row's old
                // formula jsjc.
                if (GetQtxmCommon(selItemFirst).Jsjc != jsjc)
                {
                    return;
                }

                // The change records are raised before the assignments, so the old values they
                // pass are read before being overwritten.
                GlobalData.ChangeFactory.OnChanging(CurrentGc, selItemFirst, GetStrCommon(Alvorio.NetCore.Factory.EpDataType.ZaoJia_GC_Qtxm) + "Jsjc", GetQtxmCommon(selItemFirst).Jsjc, GetQtxmCommon(selItem).Jsjc);
                GlobalData.ChangeFactory.OnChanging(CurrentGc, selItemFirst, GetStrCommon(Alvorio.NetCore.Factory.EpDataType.ZaoJia_GC_Qtxm) + "Je", GetQtxmCommon(selItemFirst).Je, _qtxmFunc.GetJe(GetQtxmCommon(selItemFirst).Jsjc));
                // The partner takes the edited row's formula, and its Je is then recalculated from
                // it.
                GetQtxmCommon(selItemFirst).Jsjc = GetQtxmCommon(selItem).Jsjc;
                GetQtxmCommon(selItemFirst).Je = _qtxmFunc.GetJe(GetQtxmCommon(selItemFirst).Jsjc);

            }
        }

        /// <summary>
        /// Match callback for DbShQtxmMatchHelper. It mutates and returns the same list instance.
        /// </summary>
        public IList<ZaoJia_GC_Qtxm> RemoveFilter(IList<ZaoJia_GC_Qtxm> lstQtxm)
        {
            // The loop runs backwards so that removing an item does not shift the indices still to
            // visit.
            for (int i = lstQtxm.Count - 1; i >= 0; i--)
            {
                ZaoJia_GC_Qtxm item = lstQtxm[i];

                // Rows for which IsHasNoSsData is true are dropped entirely.
                if (item.IsHasNoSsData())
                {
                    lstQtxm.Remove(item);
                    continue;
                }
                string jsjc = item.GetShCommon().Jsjc;
                // Each kept row has its Sh formula cleared, and the clearing is recorded as a Jsjc
                // change.
                item.GetShCommon().Jsjc = string.Empty;
                GlobalData.ChangeFactory.OnChanging(CurrentGc, item, GetStrCommon(Alvorio.NetCore.Factory.EpDataType.ZaoJia_GC_Qtxm) + "Jsjc", jsjc, string.Empty);
            }
            return lstQtxm;
        }

        /// <summary>
        /// 快捷选择/从其他项目模板中应用
        /// </summary>
        /// <param name="gcGuid"></param>
        /// <param name="lstItems"></param>
        /// <param name="qfid"></param>
        /// <returns></returns>
        [MethodCallbackRefresh]
        [AutoTestMethod]
        public virtual int ApplyQtxmFromOther(string gcGuid, IList<ZaoJia_GC_Qtxm> lstItems, short qfid)
        {
            // Returns 1 for empty input and for a completed apply, and 2 when the rows belong to
            // another fee section.
            CurrentGc = _comFunc.Gc(gcGuid);
            _qtxmFunc = QtxmFunctions_STD.GetInstance(gcGuid);
            LstQtxm = CurrentGc.GcData(Alvorio.NetCore.Factory.EpDataType.ZaoJia_GC_Qtxm) as ListEx<ZaoJia_GC_Qtxm>;
            List<ZaoJia_GC_Qtxm> lstNewQtxms = new List<ZaoJia_GC_Qtxm>();
            if (lstItems == null || lstItems.Count == 0)
            {
                return 1;
            }
            // Only the first row's Qfid is compared with qfid.
            if (lstItems[0].Qfid != qfid)
            {
                return 2;
            }
            foreach (ZaoJia_GC_Qtxm item in lstItems)
            {
                // Each template row is deep-copied, so the caller's list is never inserted into
                // LstQtxm.
                var tmp = item.DeepCopyObj();
                _qtxmFunc.SetQtxmOtherPropertyInfo(gcGuid, tmp);
                var expand = tmp.ExpandModel.Get<QtxmShExpand>();
                // The Sh and Ss expand entries are reset to converted empty common objects, and
                // the Sh formula is then seeded from the row's base Jsjc with its Je.
                expand.DataDictionary["Sh"] = JsToShHelpers.Convert(new QtxmJsCommon());
                expand.DataDictionary["Ss"] = JsToShHelpers.Convert(new QtxmJsCommon());
                tmp.GetShCommon().Jsjc = tmp.Jsjc;
                tmp.GetShCommon().Je = _qtxmFunc.GetJe(tmp.GetShCommon().Jsjc);
                lstNewQtxms.Add(tmp);
            }
            // In a Sh project that is not Ht, the whole list is matched and then replaced. In a Js
            // project that is not Ht, rows are replaced group by group per Qfid. In any other
            // project, nothing is applied and 1 is still returned.
            if (CurrentGc.IsSh() && !CurrentGc.IsHt())
            {
                lstNewQtxms.ForEach(o =>
                {
                    CurrentGc.SetDataID(o);
                });

                using UndoBatch batch = new UndoBatch(CurrentGc, "应用其他项目模板", QtxmUndoRedoCallBack, EnumUndoRedoView.To);

                //6 去除多余数据
                DbShQtxmMatchHelper dbShQtxmMatchHelper = new(LstQtxm, CurrentGc, lstNewQtxms, RemoveFilter);
                // The matcher receives RemoveFilter as a callback, so rows it handles may be
                // removed or have their Sh formula cleared.
                dbShQtxmMatchHelper.BeginMatch();
                lstNewQtxms.ForEach(o =>
                {
                    YsToShHelpers.SetData(CurrentGc, o, JsDataToShOptions.ShOnly);
                });

                // The new rows replace every existing row, and CalAll runs while the undo batch is
                // still open.
                LstQtxm.Clear();
                LstQtxm.AddRange(lstNewQtxms);
                CalAll();
            }
            if (CurrentGc.IsJs() && !CurrentGc.IsHt())
            {
                using UndoBatch batch = new UndoBatch(CurrentGc, "应用其他项目模板", QtxmUndoRedoCallBack, EnumUndoRedoView.To);

                int index = 0;
                // The sentinel -9999 makes the first row start a group. The rows of one Qfid must
                // be contiguous in the input, because a group that reappears removes the rows
                // inserted for it earlier.
                short curQfid = -9999;
                lstNewQtxms.ForEach(o =>
                {
                    // A new Qfid takes the position of the first existing row with that Qfid and
                    // deletes that whole group, or appends at the end if none exists. For example,
                    // [a(q1), b(q2), c(q2), d(q3)] with new rows x(q2) and y(q2) gives [a, x, y,
                    // d].
                    if (curQfid != o.Qfid)
                    {
                        curQfid = o.Qfid;
                        ZaoJia_GC_Qtxm selItem = LstQtxm.FirstOrDefault(obj => obj.Qfid == curQfid);
                        if (selItem != null)
                        {
                            index = LstQtxm.IndexOf(selItem);
                            LstQtxm.RemoveAll(obj => obj.Qfid == curQfid);
                        }
                        else
                        {
                            index = LstQtxm.Count;
                        }
                    }
                    else
                    {
                        // Later rows of the same group follow directly after the previous one.
                        index++;
                    }
                    CurrentGc.SetDataID(o);
                    LstQtxm.Insert(index, o);
                });
                // Ids and positions are set first; then the common formula is seeded from each
                // row's base Jsjc and Je is computed from it.
                foreach (var item in lstNewQtxms)
                {
                    GetQtxmCommon(item).Jsjc = item.Jsjc;
                    GetQtxmCommon(item).Je = _qtxmFunc.GetJe(GetQtxmCommon(item).Jsjc);
                }
                // Recalculation runs inside the undo batch, which closes at the end of this if
                // block.
                CalAll();
            }
            return 1;
        }
    }
}
