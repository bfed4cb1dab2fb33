/*
 * Handles one part of a settlement/audit ledger: editing a row's calculation basis, its
 * calculation type, its unit price and its quantities, and deleting rows, plus the checks that
 * decide whether each of these cells may be edited. The low-level edit methods write to the row's
 * settlement or audit data (GetJsshCommon/GetShCommon) and then report each old/new pair to
 * GlobalData.ChangeFactory.OnChanging, using a property path built from GetJsshPropertyName. The
 * view-level methods wrap those edits in an UndoBatch so they undo as one step, then run CalAll on
 * the project so totals follow the edit. The CanEdit* methods read only row kind (ZhysLb), Cslb,
 * JsType, deletion state and project mode, and change nothing.
 */
using Alvorio.NetCore.Factory;

using Alvorio.ZaoJia.NetCore.Bizlogic.Service.Yss;
using Alvorio.ZaoJia.NetCore.CommonAPI;
using Alvorio.ZaoJia.NetCore.ControlFunctions.YssFunctions;
using Alvorio.ZaoJia.NetCore.ControlFunctions.YssFunctions.Name;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface.Yss;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.Container;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions;
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using MonitoredUndo;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.PropertyInject;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save
{
    public partial class JsshYss : YssService, IJsshYss, IYsExtension, IMethodCallbackRefresh
    {
        /// <summary>
        /// 设置工程项目编辑时开发属性
        /// </summary>
        private void SetIsSpecial_ForBreakGl(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys, int needBreakGl)
        {
            // Acts only when a break is requested (needBreakGl == 1) on a kind-0 row that has a
            // parent; the row's special flag is cleared, and so is the parent's when the parent is
            // a kind-1 row that is special, so neither stays flagged after the break.
            if (needBreakGl == 1 && selZhys.ZhysLb == 0 && selZhys.Parent != null)
            {
                if (selZhys.IsSpecial(curGc) == true)
                {
                    selZhys.SetIsSpecial(curGc, false);
                }
                ZaoJia_GC_Zhys parent = selZhys.Parent as ZaoJia_GC_Zhys;
                if (parent != null && parent.ZhysLb == 1 && parent.IsSpecial(curGc) == true)
                {
                    parent.SetIsSpecial(curGc, false);
                }
            }
        }

        /// <summary>
        /// 是否判断算式，主要是给计算基础单元格控制事件
        /// </summary>
        public bool CanEditJsjc(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, out string msg)
        {
            // msg starts empty so callers can show it without a null check; only the formula check
            // below fills it.
            msg = "";
            // Only kind-2 rows can have their basis cell edited; every other kind falls through to
            // the final false with an empty msg.
            if (zhys.ZhysLb == 2)
            {
                // The stored formula is checked first; a non-empty message from IsJsgsRight blocks
                // editing and is passed back to the caller.
                msg = IsJsgsRight(zhys.GetJsshCommon(gc).Jsjc);
                if (!string.IsNullOrEmpty(msg))
                {
                    return false;//公式不匹配，返回false
                }

                // A kind-2 row with children is not editable; a null child list counts the same as
                // an empty one.
                if (zhys.Children == null || zhys.Children?.Count == 0)
                {
                    // && binds tighter than ||, so this reads as (not a budget-audit project and
                    // not an audit-of-contract project) OR JsType is not 计算基础未处理; an
                    // audit-of-contract project can therefore still edit once the row's audit
                    // JsType has left that value.
                    return !gc.IsYsSh() && (!gc.IsSh() || !gc.IsShHt()) || zhys.GetShCommon(false).JsType != (int)Alvorio.ZaoJia.NetCore.ControlFunctions.YssFunctions.Name.YssSl.JsTypeEnum.计算基础未处理;
                }
            }

            return false;
        }

        public virtual string IsJsgsRight(string jsgs)
        {
            // An empty or null formula is treated as valid and yields no message.
            if (string.IsNullOrEmpty(jsgs))
            {
                return null;
            }
            #region 判断公式
            // Rejects an operator at the end ("A+"), two operators in a row ("A+*B"), an operator
            // right after "(" ("(*A)") and one right before ")" ("(A+)"); "(A+B)*2" passes.
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"[\+\/\-\*]$|[\+\/\-\*][\+\/\-\*]|\([\+\/\-\*]|[\+\/\-\*]\)");
            var t = reg.Matches(jsgs);
            if (t.Count != 0)
            {
                return "计算公式不符合规定，请检查后重新输入";
            }
            // Full-width brackets 【 】 are rejected so that only ASCII [ ] reach the cell-reference
            // handling below.
            System.Text.RegularExpressions.Regex regexpre = new System.Text.RegularExpressions.Regex(@"\【|\】");
            if (regexpre.Matches(jsgs).Count != 0)
            {
                return "计算公式不能输入中文【】";
            }
            // Only the counts of "(" and ")" are compared, so "(A+B" fails while ")A+B(" passes
            // this step.
            var reg1 = jsgs.Count(o => o == '(');
            var reg2 = jsgs.Count(o => o == ')');
            if (reg1 != reg2)
            {
                return "括号不匹配";
            }
            #endregion

            // Cell references are written as [id]; splitting on the four operators and both
            // parentheses leaves each reference as its own piece.
            if (jsgs.Contains("["))
            {
                var datalist = jsgs.Split('+', '-', '*', '/', '(', ')');
                List<string> noexistsCell = new List<string>();
                for (int i = 0; i < datalist.Count(); i++)
                {
                    string item = datalist[i];
                    if (item.Contains("["))
                    {
                        // Strips the first and last character of a piece: for "[12]" (length 4),
                        // Substring(1,3) gives "12]" and Substring(0,2) gives "12", so id is 12;
                        // pieces that do not parse leave id at 0.
                        int.TryParse(item.Substring(1, item.Length - 1).Substring(0, Math.Max(0, item.Length - 2)), out int id);
                    }
                }
            }
            // All format checks above have passed by this point, so null means the formula is
            // acceptable.
            return null;
        }

        /// <summary>
        /// 编辑计算基础
        /// </summary>
        /// <param name="curGc">工程项目对象</param>
        /// <param name="selZhys">结算书行</param>
        /// <param name="oldValue">原有值</param>
        /// <param name="newValue">新值</param>
        public void EditJsjc(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys, object oldValue, object newValue)
        {
            // A null new value leaves the row untouched and records no change.
            if (newValue == null) return;
            var shCommon = selZhys.GetJsshCommon(curGc);
            shCommon.Jsjc = newValue.ToString();

            IEpGcChange changeFactory = GlobalData.ChangeFactory;
            // Only the new text is stored and the change reported here; EditJsjcView and DeleteYss
            // run the recalculation afterwards.
            changeFactory.OnChanging(curGc, selZhys, selZhys.GetJsshPropertyName(curGc) + ".Jsjc", oldValue, newValue);

        }

        /// <summary>
        /// 编辑计算基础并重新计算
        /// </summary>
        /// <param name="gc">工程对象</param>
        /// <param name="zhys">将要修改的结算书</param>
        [MethodCallbackRefresh, AutoTestMethod]
        public virtual void EditJsjcView(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, object oldValue, object newValue)
        {
            string description = "修改计算基础";
            // The edit and the recalculation share one undo batch, so a single undo reverts both;
            // UndoRedoCallBack runs on undo/redo.
            using (var batch = new UndoBatch(gc, description, UndoRedoCallBack))
            {
                this.EditJsjc(gc, zhys, oldValue, newValue);
                var curLxsj = GlobalZaoJia.ZaoJiaData[gc.ProjectGcGuid];
                // Recalculates the whole project entry for this project with EnumCal.Update, after
                // the new basis text has been stored.
                curLxsj.Project.Cal.CalAll(gc.GcGuid, EnumCal.Update);
            }
        }
        public void Deletezhys_Sh(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys)
        {
            // Deletion marks only apply to audit projects; in every other mode the method returns
            // before touching anything.
            if (!curGc.IsSh())
            {
                return;
            }
            // Old state and edit flag are captured before SetCurrentDbShState, and the new values
            // are read back after it, because that call can change EditFlag as well as DbShState
            // and both changes have to be reported.
            EnumDbShState oldDbShState = selZhys.GetShExpand().DbShState;
            byte oldContetFlag = selZhys.GetShCommon(false).EditFlag;
            selZhys.GetShExpand().SetCurrentDbShState(EnumDbShState.删除);
            EnumDbShState newDbShState = selZhys.GetShExpand().DbShState;
            byte newContetFlag = selZhys.GetShCommon(false).EditFlag;

            IEpGcChange changeFactory = GlobalData.ChangeFactory;
            changeFactory.OnChanging(curGc, selZhys, selZhys.GetJsshPropertyName(curGc) + ".EditFlag", oldContetFlag, newContetFlag);
            changeFactory.OnChanging(curGc, selZhys, ZhysJsshExtension.GetShExpandProperty("DbShState"), oldDbShState, newDbShState);
            // Sub-items linked to this row by its Id have their Ysid_Base reset to 0; each reset
            // is reported on its own, and items already at 0 are skipped so no empty change is
            // recorded.
            if (GcExtension.GetDezcDic(curGc).TryGetValue(selZhys.Id, out var dezcList))
            {
                foreach (var dezc in dezcList)
                {
                    if (dezc.Ysid_Base != 0)
                    {
                        int oldYsidBase = dezc.Ysid_Base;
                        dezc.Ysid_Base = 0;
                        changeFactory.OnChanging(curGc, dezc, "Ysid_Base", oldYsidBase, dezc.Ysid_Base);
                    }
                }
            }
        }

        /// <summary>
        /// 将项目编辑为计算基础或者非计算基础
        /// </summary>
        /// <param name="curGc">工程项目对象</param>
        /// <param name="selZhys">结算书行</param>
        /// <param name="oldValue">原有值</param>
        /// <param name="newValue">新值</param>
        public void EditJsType(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys, object oldValue, object newValue)
        {
            // Only calculation-basis rows (Cslb 1) and calculation-basis item rows (Cslb 2) change
            // their quantities here; other rows skip straight to the fee and quantity refresh at
            // the end.
            if (selZhys.Cslb == 1 || selZhys.Cslb == 2)//计算基础，计算基础定额
            {
                int oldValue1 = selZhys.GetJsshCommon(curGc).JsType;
                // JsType is read after it has been set, so this branch handles a row that has just
                // become 计算基础未处理.
                if (selZhys.GetJsshCommon(curGc).JsType == (int)YssSl.JsTypeEnum.计算基础未处理)//如果是修改为计算基础
                {
                    decimal sl = selZhys.GetJsshCommon(curGc).Cysl;
                    // The current quantity Cysl is saved in SjFsSlBak so that switching back to
                    // 定额名称 can restore it below.
                    selZhys.GetJsshCommon(curGc).SjFsSlBak = sl;
                    Dictionary<string, object> temp = new Dictionary<string, object>();
                    temp.Add("IsBreakGl", 0);
                    // The options carry IsBreakGl = 0 and the last argument is -1; the same
                    // options are reused for each child so the row and its children are re-edited
                    // the same way.
                    this.EditJsSl(curGc, selZhys, "Cysl", sl, selZhys.Cysl,temp,-1);
                    foreach (ZaoJia_GC_Zhys item in selZhys.Children)
                    {
                        decimal child_sl = item.GetJsshCommon(curGc).Cysl;
                        this.EditJsSl(curGc, item, "Cysl", child_sl, item.Cysl, temp, -1);
                    }
                }
                else if (selZhys.GetJsshCommon(curGc).JsType == (int)YssSl.JsTypeEnum.定额名称)
                {
                    // Special rows take their values from the row itself: priced or fee rows copy
                    // Yssl, Cysl and the expression Q, while material-list rows are handed to
                    // SetJsSlMbQd.
                    if (selZhys.IsSpecialQd(curGc))
                    {
                        if (selZhys.IsGjQd() || selZhys.IsFyQd())
                        {
                            selZhys.GetJsshCommon(curGc).Sl = selZhys.Yssl;
                            selZhys.GetJsshCommon(curGc).Cysl = selZhys.Cysl;
                            selZhys.GetJsshCommon(curGc).Jss = selZhys.Q;//估价清单给计算式赋值
                        }
                        else if (selZhys.IsMbQd())
                        {
                            this.SetJsSlMbQd(curGc, selZhys);
                        }
                    }
                    else
                    {
                        var bakCysl = selZhys.GetJsshCommon(curGc).SjFsSlBak;
                        // The backup is restored only when positive; with no saved quantity (0),
                        // Cysl is left as it is.
                        if (bakCysl > 0)
                        {
                            this.EditJsSl(curGc, selZhys, "Cysl", selZhys.Cysl, bakCysl);
                        }
                    }
                }
                IEpGcChange changeFactory = GlobalData.ChangeFactory;
                // The JsType change is reported with the caller's old and new values, not with
                // values read from the row.
                changeFactory.OnChanging(curGc, selZhys, selZhys.GetJsshPropertyName(curGc) + ".JsType", oldValue, newValue);
            }
            // Fee items are recalculated and the post-edit update runs for every row, including
            // ones outside Cslb 1 and 2.
            this.CommonStd.ReCalFyDe_Azfy(curGc);
            this.UpdateAfterEditJsSl(curGc, selZhys);
        }


        /// <summary>
        /// 可编辑工程量
        /// </summary>
        /// <param name="zhys"></param>
        /// <returns></returns>
        public bool CanEditSl_De(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
        {

            // Only kind-0 rows qualify; every other kind returns false.
            if (zhys.ZhysLb == 0)
            {
                // In a contract project a special row's quantity is locked; in an audit project a
                // row marked 删除 is locked.
                if (gc.IsHt() && zhys.IsSpecial(gc))
                {
                    return false;
                }
                if (gc.IsSh() && zhys.GetShExpand().DbShState == EnumDbShState.删除)
                {
                    return false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        public bool CanEditSl_Sh(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, out string msg)
        {
            msg = "";
            // Audit quantities are editable only when the project is both in audit mode and an
            // audit of a contract; otherwise false with an empty msg.
            if (gc.IsSh() && gc.IsShHt())
            {
                if (zhys.ZhysLb == 1)
                {
                    // For kind-1 rows the checks run in order: deleted, then Zjbg, then special in
                    // a settlement-audit-only project, then quantities built up by period.
                    if (CanEditSl_WhenTrueDel(zhys) == false)
                    {
                        return false;
                    }
                    if (zhys.IsZjbg(gc))
                    {
                        return false;
                    }
                    if (zhys.IsShSpecial() && gc.IsOnlyJssh())
                    {
                        return false;
                    }
                    // Fqfs == 1 means the quantity is summed from period quantities, so it is the
                    // only case here that fills msg, telling the user to edit the period table.
                    if (zhys.GetShCommon(false).Fqfs == 1)
                    {
                        msg = "结算工程量计算方式为【按分期量累加计算】，请在分期工程量表中修改";
                        return false;
                    }
                    return true;
                }
                else if (zhys.ZhysLb == 3)//变更
                {
                    // Kind-3 rows (changes) are editable only when IsBzj is set.
                    if (zhys.IsBzj)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        private bool CanEditSl_WhenTrueDel(ZaoJia_GC_Zhys zhys)
        {
            // Rows whose audit state is 删除 are read-only.
            if (zhys.GetShExpand().DbShState == EnumDbShState.删除)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 可编辑审核工程量（就是修改红色的结算量）
        /// </summary>
        /// <param name="zhys"></param>
        /// <returns></returns>
        public bool CanEditSl_Jssh(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
        {
            // Either argument being null gives false rather than an exception.
            if (gc == null || zhys == null) return false;
            // A non-zero Cslb row whose JsType is 计算基础未处理 gets its quantity from its calculation
            // basis, so the cell is locked; all other rows are editable.
            if ((zhys.Cslb != 0 && zhys.GetJsshCommon(gc).JsType == (int)YssSl.JsTypeEnum.计算基础未处理))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 控制结算书量可编辑
        /// </summary>
        /// <returns></returns>
        public bool CanEditSl(ZaoJia_GC_Zhys selZhys)
        {
            // A null row is not editable; kind-3 rows depend on IsBzj; every other kind is
            // editable.
            if (selZhys == null) return false;
            else if (selZhys.ZhysLb == 3)
            {
                if (selZhys.IsBzj) { return true; }
                else { return false; }
            }
            else return true;
        }
        /// <summary>
        /// 编辑工程量后按结算或审核进行更新
        /// </summary>
        /// <param name="curGc"></param>
        /// <param name="selZhys"></param>
        private void EditSl_AfterAction(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys)
        {
            // Settlement mode is checked first; in a project that is neither settlement nor audit,
            // nothing is updated.
            if (curGc.IsJs())
            {
                this.UpdateAfterEditJsSl(curGc, selZhys);
            }
            else if (curGc.IsSh())
            {
                this.UpdateAfterEditShSl(curGc, selZhys);
            }
        }

        /// <summary>
        /// 设置预算书字段值，防止粘贴数据时导致的在材料书、台区下粘贴数据，然后台区或者材料书的专业特征都没有值,粘贴完毕后数据库的数据异常
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="zhys"></param>
        public void SetYsField_ForPaste(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
        {
            // Rows for which IsZjcs is true keep their values in a budget-audit project; in every
            // other case the budget fields are reset below.
            if (zhys.IsZjcs() && gc.IsYsSh())
            {
                return;
            }
            // Clears the expression, the quantities Yssl and Cysl, the unit price and the total,
            // and the IsHtn flag, so pasted rows do not bring values from their source.
            zhys.SetQ("");
            zhys.SetYssl(0);
            zhys.SetCysl(0);
            zhys.SetZhdj(0);
            zhys.SetZhhj(0);
            zhys.SetIsHtn(gc, false);
        }

        /// <summary>
        /// 在工程书的标签上删除预算书
        /// </summary>
        /// <param name="gc">工程对象</param>
        /// <param name="zhys">被删除的结算书对象</param>
        /// <param name="lstDeleteZhys">要删除的所有预算书列表</param>
        /// <returns>1：程序异常。0：以上条件都不满足。单独删除非计算基础（复价）的预算书，不用重计算。2：删除计算基础时需要调用MainWindow的UpdateGLToView事件</returns>
        [AutoTestMethod]
        public int DeleteYss(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, List<ZaoJia_GC_Zhys> lstDeleteZhys)
        {
            // -1 is also what a null list returns.
            int result = -1;
            if (lstDeleteZhys == null) { return result; }

            //去除列表中没有任何的定额子目的结算书预算书
            List<ZaoJia_GC_Zhys> lstForEditSl = lstDeleteZhys.Where(o => o.IsHasNoSsData() == false).ToList();
            // The caller's list is changed in place; after this call it holds only the rows that
            // were actually deleted.
            lstDeleteZhys.RemoveAll(o => lstForEditSl.Contains(o));

            using (var batch = new UndoBatch(gc, "删除预算书", UndoRedoCallBack))
            {
                foreach (var item in lstForEditSl)
                {
                    // Calculation-basis rows have their formula cleared to "" and their rate Fl
                    // set to 0m; other rows have their quantity Sl set to 0m.
                    if (item.Cslb == (int)Alvorio.ZaoJia.NetCore.ControlFunctions.YssFunctions.Name.YssSl.CsType.计算基础)
                    {
                        object oldjsjc = item.GetJsshCommon(gc).Jsjc;
                        object newjsjc = "";
                        this.EditJsjc(gc, item, oldjsjc, newjsjc);
                        oldjsjc = item.GetJsshCommon(gc).Fl;
                        newjsjc = 0m;
                        this.EditFl(gc, item, oldjsjc, newjsjc);
                    }
                    else
                    {
                        object oldsl = item.GetShCommon(false).Sl;
                        object newsl = 0m;
                        this.EditJsSl(gc, item, "Sl", oldsl, newsl);
                    }
                    // In audit projects each kept row is also marked 删除; in other modes
                    // Deletezhys_Sh does nothing.
                    Deletezhys_Sh(gc, item);
                }
                // The status code comes from deleting the data-less rows through the main-window
                // routine.
                result = YssStd.DeleteYss_MainWindow(gc, lstDeleteZhys, false);
                // If the clicked row was one of the kept rows, the code is forced to -1 whatever
                // the deletion returned.
                if (lstForEditSl.Contains(zhys)) { result = -1; }

                var curLxsj = GlobalZaoJia.ZaoJiaData[gc.ProjectGcGuid];
                // The whole project is recalculated with EnumCal.Delete inside the same undo
                // batch, so one undo restores both the rows and the totals.
                curLxsj.Project.Cal.CalAll(gc.GcGuid, EnumCal.Delete);

                MethodRefreshAction.Invoke("DeleteYss");
                // Returning inside the using block still disposes the batch before the caller gets
                // the result.
                return result;
            }
        }

        /// <summary>
        /// 编辑自筹费单价
        /// </summary>
        /// <param name="curGc">工程对象</param>
        /// <param name="selZhys">要编辑的结算书</param>
        /// <param name="oldValue">旧值</param>
        /// <param name="newValue">新值</param>
        [AutoTestMethod]
        public void EditZjfForView(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys, object oldValue, object newValue)
        {
            string desc = "修改单价";
            // The price edit and the following recalculation, which uses EnumCal.Delete, form one
            // undo step.
            using (var batch = new UndoBatch(curGc, desc, UndoRedoCallBack))
            {
                this.EditZjf(curGc, selZhys, oldValue, newValue);
                var curLxsj = GlobalZaoJia.ZaoJiaData[curGc.ProjectGcGuid];
                curLxsj.Project.Cal.CalAll(curGc.GcGuid, EnumCal.Delete);

            }
        }
        /// <summary>
        /// 修改一条结算书的自筹费单价并同步定额子目
        /// </summary>
        /// <param name="curGc">工程实体</param>
        /// <param name="selZhys">选择的结算书</param>
        /// <param name="oldValue">旧值</param>
        /// <param name="newValue">新值</param>
        public void EditZjf(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys, object oldValue, object newValue)
        {

            // Only kind-5 rows carry this price; others are ignored with no change recorded.
            if (selZhys.ZhysLb != 5) { return; }

            var shCommon = selZhys.GetJsshCommon(curGc);
            var oldDj = shCommon.Dj;
            // Convert.ToDecimal turns null into 0 and throws on text it cannot read as a number.
            shCommon.Dj = Convert.ToDecimal(newValue);

            IEpGcChange changeFactory = GlobalData.ChangeFactory;
            // Two changes are reported: Zjf with the caller's values, and Dj with the value
            // actually stored.
            changeFactory.OnChanging(curGc, selZhys, selZhys.GetJsshPropertyName(curGc) + ".Zjf", oldValue, newValue);
            changeFactory.OnChanging(curGc, selZhys, selZhys.GetJsshPropertyName(curGc) + ".Dj", oldDj, shCommon.Dj);


            // The property-injection factory is chosen so that the sub-item sync writes into the
            // settlement data in settlement mode and the audit data in audit mode; in any other
            // mode the default config is kept.
            var config = curGc.GetDefaultPropertyConfig();
            if (curGc.IsJs())
            {
                config.CreateZhysPropertyChangeFunc = (zhys) => new ZhysPropertyInjectCore(curGc, zhys, zhys.GetJsCommon(), true);
            }
            else if (curGc.IsSh())
            {
                config.CreateZhysPropertyChangeFunc = (zhys) => new ZhysPropertyInjectCore(curGc, zhys, zhys.GetShCommon(false), true);
            }



            // The config applies only inside this using block, so the sync of Zhdj to the row's
            // sub-items uses it and later code does not.
            using (var disp = PropertyInjectHelpers.UsingPropertyInjectConfig(curGc, config, null))
            {
                YssStd.TongBuDezc_ForYssZcsb(curGc.GcGuid, selZhys, "Zhdj");
            }
        }


        /// <summary>
        /// 是否能编辑计算基础单元格
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="zhys"></param>
        /// <returns></returns>
        public bool CanEditJsType(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
        {

            // Only kinds 1 and 2 can have their calculation type edited; every other kind returns
            // false.
            if (zhys.ZhysLb == 1 || zhys.ZhysLb == 2)
            {
                if (zhys.ZhysLb == 2)
                {
                    //计算基础定额不能有子节点
                    if (zhys.Children?.Count > 0)
                    {
                        return false;
                    }
                }
                // Rows whose audit state is 删除 are read-only whatever their kind.
                if (zhys.GetShExpand().DbShState == EnumDbShState.删除)
                {
                    return false;
                }

                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
