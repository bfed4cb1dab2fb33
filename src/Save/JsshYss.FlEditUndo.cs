/*
 * Handles contract reuse and replacement, marks special bill items such as day-work entries,
 * refreshes data after undo or redo, and edits fee rates. ReplaceHt and EditFlForView each open an
 * UndoBatch on the current project, so every change made inside it is undone as one step. Both
 * batches route undo and redo through UndoRedoCallBack: ReplaceHt calls it from its own lambda,
 * and EditFlForView passes it in directly. That callback rebuilds the bill or measure trees,
 * renumbers them and recalculates. EditFl writes a rounded rate and reports each property change
 * to ChangeFactory, and EditFlForView wraps it in a batch and recalculates.
 * NeedShowEmpty_ForLcOrLcBl and CanEditFl decide whether a cell shows empty and whether a rate can
 * be edited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using static Alvorio.NetCore.Factory.GlobalData;
using Alvorio.ZaoJia.NetCore.Bizlogic.Service.Yss;
using Alvorio.ZaoJia.NetCore.CommonAPI;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Communication;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface.Yss;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.Container;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Enums;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using MonitoredUndo;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save
{
    public partial class JsshYss : YssService, IJsshYss, IYsExtension, IMethodCallbackRefresh
    {
        #region 合同复用
        /// <summary>
        /// The batch label is "替换合同" when curGc is a contract and "复用合同" otherwise. Work runs in a
        /// fixed order: snapshot, repair, sum, fee recalculation, full recalculation, final
        /// snapshot. The lambda handed to UndoBatch runs on undo or redo. It rebuilds the trees,
        /// re-sums, and queues refresh events for the changed object and for both item lists.
        /// </summary>
        [MethodCallbackRefresh]
        public virtual void ReplaceHt(ZaoJia_GcBase curGc, Func<object, object, bool> repairsFuntion, Action SumFun, object fromObj, object toObj)
        {
            string changeInfo = "替换合同";
            if (!curGc.IsHt())
            {
                changeInfo = "复用合同";
            }
            using (UndoBatch ub = new UndoBatch(curGc, changeInfo, (changes, state) =>
            {
                UndoRedoCallBack(changes, state);
                SumFun?.Invoke();
                // The refresh code defaults to a simple set. When toObj is project-level data
                // (epType 工程), it becomes the labour, material and machine data refresh code
                // instead.
                int opType = EnumOpType.SimpleSet.GetHashCode();
                if (toObj is IData && (toObj as IData).epType == EpDataType.工程)
                {
                    opType = RcjRefreshEnum.更新人材机数据.GetHashCode();
                }
                if (toObj is IData toData)
                {
                    //更新材料设备暂估价的可替换材料数据
                    if (toData.epType == EpDataType.工程量清单 || toData.epType == EpDataType.措施项目)
                    {
                        // Only bill and measure items queue this extra event, a blank 人材机 instance
                        // with the 替换合同 code, so the replaceable-material data for provisional
                        // prices gets refreshed.
                        GlobalZaoJia.AddDoneData(curGc.ProjectGcGuid, curGc.GcGuid, new DataEventArgs(CommonStd.CreateModelInstance<ZaoJia_Rcj>(EpDataType.人材机), (byte)RcjRefreshEnum.替换合同.GetHashCode()));
                    }
                }
                // These three events are queued on every undo or redo, whatever toObj is: one for
                // toObj itself and a full reload of the bill list and of the measure list.
                GlobalZaoJia.AddDoneData(curGc.ProjectGcGuid, curGc.GcGuid, new DataEventArgs(toObj, (byte)opType));
                GlobalZaoJia.AddDoneData(curGc.ProjectGcGuid, curGc.GcGuid, new DataEventArgs(CommonStd.CreateModelInstance<ZaoJia_GC_Zhys>(EpDataType.工程量清单), (byte)EnumOpType.ReLoad));
                GlobalZaoJia.AddDoneData(curGc.ProjectGcGuid, curGc.GcGuid, new DataEventArgs(CommonStd.CreateModelInstance<ZaoJia_GC_Zhys>(EpDataType.措施项目), (byte)EnumOpType.ReLoad));
            }))
            {
                UndoHelpers undoHelper = new UndoHelpers(curGc);
                // Two actions are registered on the helper: one sets IsRemainTempData true and one
                // sets it false on each 人材机 shell-common extension. Both casts assume the saved
                // objects are ZaoJia_Rcj whose extension is AbsJsshRcjExpand<XmRcjShCommon>.
                undoHelper.SaveStateActionForRcj((a) => ((AbsJsshRcjExpand<XmRcjShCommon>)(a as ZaoJia_Rcj).GetShExpand()).IsRemainTempData = true, (a) => ((AbsJsshRcjExpand<XmRcjShCommon>)(a as ZaoJia_Rcj).GetShExpand()).IsRemainTempData = false);
                undoHelper.SaveInStack(toObj);

                // The repair function receives toObj first and fromObj second, the reverse of this
                // method's parameter order.
                repairsFuntion?.Invoke(toObj, fromObj);
                SumFun?.Invoke();

                // Both fee recalculations run over the combined list of bill and measure items,
                // before the project-wide recalculation that follows.
                curGc.GetSingle<IGcStateFun>().ReCalFyDe_Azfy(curGc, curGc.GetFbfxAndCsxmList());
                curGc.GetSingle<IGcStateFun>().ReCalFyDe_Cgjx(curGc, curGc.GetFbfxAndCsxmList());

                GlobalZaoJia.ZaoJiaData[curGc.ProjectGcGuid].Project.Cal.CalAll(curGc.GcGuid, EnumCal.全部人工费调增部分, false);

                // The final snapshot is taken last so it holds the repaired and recalculated
                // values that redo must restore.
                undoHelper.SaveCurState();
            }
        }
        #endregion

        #region 给计日等特殊清单暂时设置IsSpecial值为true
        /// <summary>
        /// Works only on a section (ZhysLb 1) and only when the project has a bill link list.
        /// Children that pass FilterDeForSpecialQd are checked one by one. A child counts as
        /// special when it is a fee item ("费" or Zmlx 7), or when its link's BaseId points outside
        /// the filtered set. It is not special when BaseId points to a sibling in the set, and a
        /// child with no link keeps its old flag. Example: A's link has an outside BaseId, and B's
        /// link has BaseId equal to A.Id. Then A is special, B is not, and the section is left
        /// unchanged.
        /// </summary>
        public void SetIsSpecialFieldForYsToJs(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys)
        {
            var gclGls = curGc.GetGclGlList();
            if (gclGls == null)
            {
                return;
            }

            if (selZhys.ZhysLb == 1)
            {
                var qdfls = selZhys.Children.OfType<ZaoJia_GC_Zhys>()?.Where(o => FilterDeForSpecialQd(o))
                    .ToList();
                if (qdfls.Count == 0)
                {
                    return;
                }
                foreach (var item in qdfls)
                {
                    if ("费".Equals(item.Zmlb) || item.Zmlx == 7)
                    {
                        item.GetJsExpand().IsSpecial = true;
                        continue;
                    }

                    var gl = gclGls.FirstOrDefault(o => o.GldeId == item.Id);

                    if (gl == null)
                    {
                        continue;
                    }
                    if (!qdfls.Select(o => o.Id).Contains(gl.BaseId))
                    {
                        item.GetJsExpand().IsSpecial = true;
                    }
                    else
                    {
                        item.GetJsExpand().IsSpecial = false;
                    }
                }
                //全部都是特殊项（计日），则设置分部为特殊项
                if (qdfls.All(o => o.GetJsExpand().IsSpecial))
                {
                    selZhys.GetJsExpand().IsSpecial = true;
                }
            }
        }
        #endregion

        #region 撤销重做
        /// <summary>
        /// arg2 must be the project, or nothing happens. The changed items decide what is rebuilt.
        /// If every item has Cslb 0, only the bill list is rebuilt. If none has Cslb 0, only the
        /// measure list is rebuilt. A mix rebuilds both. Children are cleared before
        /// ResetRelationShip so the rebuilt trees do not collect duplicate children. Numbering is
        /// then reset for the rebuilt lists.
        /// </summary>
        public void UndoRedoCallBack(IEnumerable<IChange> arg1, object arg2)
        {
            if (!(arg2 is ZaoJia_GcBase curGc))
            {
                return;
            }
            ICommonFunctions cmfuns = CommonFunctions.GetInstance();
            YssFunctions_STD yssstd = YssFunctions_STD.GetInstance();

            //0（清单子目）.1（措施子目）.3（清单和措施）
            int isQdCs = 0;
            var undoDatasForZhys = UndoRedoHelper.Instance.GetDataFromChanges<ZaoJia_GC_Zhys>(arg1);
            if (undoDatasForZhys != null && undoDatasForZhys.Count > 0)
            {
                //需要刷新
                if (undoDatasForZhys.All(o => o.Cslb == 0))
                {
                    isQdCs = 0;
                    var qds = (curGc.GcData(EpDataType.工程量清单) as ListEx<ZaoJia_GC_Zhys>);
                    qds.ForEach(o => { o.Children?.Clear(); });
                    cmfuns.ResetRelationShip(qds);
                }
                else if (undoDatasForZhys.All(o => o.Cslb != 0))
                {
                    isQdCs = 1;
                    var cs = (curGc.GcData(EpDataType.措施项目) as ListEx<ZaoJia_GC_Zhys>);
                    cs.ForEach(o => { o.Children?.Clear(); });
                    cmfuns.ResetRelationShip(cs);
                }
                else
                {
                    isQdCs = 3;
                    var qds = (curGc.GcData(EpDataType.工程量清单) as ListEx<ZaoJia_GC_Zhys>);
                    qds.ForEach(o => { o.Children?.Clear(); });
                    cmfuns.ResetRelationShip(qds);
                    var cs = (curGc.GcData(EpDataType.措施项目) as ListEx<ZaoJia_GC_Zhys>);
                    cs.ForEach(o => { o.Children?.Clear(); });
                    cmfuns.ResetRelationShip(cs);
                }

                if (isQdCs == 0)
                {
                    yssstd.SetQdxhAll(curGc.GcGuid);
                }
                else if (isQdCs == 1)
                {
                    yssstd.SetCsxhAll(curGc.GcGuid);
                }
                else
                {
                    yssstd.SetQdxhAll(curGc.GcGuid);
                    yssstd.SetCsxhAll(curGc.GcGuid);
                }
            }

            // This recalculation runs even when no item changes were found. Undo of a pure value
            // edit still refreshes totals.
            GlobalZaoJia.ZaoJiaData[curGc.ProjectGcGuid].Project.Cal.CalAll(curGc.GcGuid, EnumCal.全部人工费调增部分, false);
        }
        #endregion

        #region 特殊编辑界面
        public System.Action<string> MethodRefreshAction { get; set; }
        #region 判断是否显示空值
        /// <summary>
        /// 短路表达式（判断是否显示空值）
        /// >等于1或者3即：是计时点工或者是单价构成
        /// >分部费用，即是否是合同农民工 
        /// </summary>
        /// <param name="zhys"></param>
        /// <returns></returns>
        public bool NeedShowEmpty_ForLcOrLcBl(ZaoJia_GC_Zhys zhys, bool isHtn, bool isSpecial, byte cslb, byte zhysLb, byte jsType)
        {
            //用于判断计时，点工，单价构成是否可编辑
            if ((cslb == 1 || cslb == 3))
            {
                return true;
            }
            //单价构成    高速公路定额调整
            if (zhysLb == 4)
            {
                return true;
            }
            //分部费用，且不是合同农民工
            if (zhysLb == 1)
            {
                //去除清单计绩点工等特殊清单
                if (isSpecial && zhys.IsFyQd())
                {
                    return true;
                }
                //不是合同农民工(不是主合同，也不是UnProjectHtSection发包造价指标)，则显示页面（即分部费用其它文本）
                if (!isHtn)
                {
                    return true;
                }
                if (cslb == 2 && jsType == 0)
                {
                    return true;
                }
                // Reached only for a section (zhysLb 1) that is a contract and not a special fee
                // bill, and that does not have cslb 2 with jsType 0. Example: cslb 2, jsType 1,
                // isHtn true, isSpecial false gives false.
                return false;
            }

            // Any zhysLb other than 1 and 4 falls through to showing empty.
            return true;
        }
        #endregion

        #region 是否可以编辑费率
        /// <summary>
        /// 1甲供材料、甲供设备费不允许修改。2计划利润率、风险费率不允许修改。合同的录入 收入合同的劳动专业费率模式为费率计算 不允行修改
        /// </summary>
        /// <param name="zhys"></param>
        /// <returns></returns>
        public bool CanEditFl(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
        {
            // For contracts, only items with ZhysLb 2 whose JsType is 1 are editable. All other
            // contract rows are locked, and the base rule is never consulted for them.
            if (gc.IsHt())
            {
                if (zhys.ZhysLb == 2 && (zhys.GetShCommon() as ZhysJsCommon).JsType == 1)
                {
                    return true;
                }
                return false;
            }
            //建设审核中的主合同，还要看是否需要计算
            if (gc.IsYsSh() && gc.IsJsSh())
            {
                // When the project is in both pre-review and settlement review, measure items
                // (Cslb 1) with ActCal false are locked. Other items fall through to the base
                // YssService rule.
                if (zhys.Cslb == 1 && !((zhys.GetShCommon() as ZhysJsCommon)).ActCal)
                {
                    return false;
                }
            }
            return YssService.CanEditFl(gc, zhys);
        }
        #endregion

        #region 修改费率
        /// <summary>
        /// newValue must be a boxed decimal, or the cast throws. It is rounded to the project's
        /// "PreFl" precision, and that rounded value is both stored and reported as the new value.
        /// </summary>
        public void EditFl(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys, object oldValue, object newValue)
        {
            int preFl = curGc.Xm.GetPrecision("PreFl");
            newValue = ((decimal) newValue).Round(preFl);
            var zhysjs = selZhys.GetJsshCommon(curGc);
            zhysjs.Fl = (decimal)newValue;
            // In review mode, an item with ZhysLb 2, in the 管理员不存在显示 state, and with Sl and Cysl
            // both 0 gets both quantities set to 1 and its state switched to 允许修改. Each change is
            // reported to ChangeFactory so it can be undone with the rate.
            if (curGc.IsSh() && selZhys.ZhysLb == 2 && selZhys.GetShExpand().DbShState == EnumDbShState.管理员不存在显示)
            {
                if (zhysjs.Sl == (decimal)0 && zhysjs.Cysl == (decimal)0)
                {
                    zhysjs.Sl = 1;
                    ChangeFactory.OnChanging(curGc, selZhys, selZhys.GetJsshPropertyName(curGc)+".Sl", (decimal)0, (decimal)1);
                    zhysjs.Cysl = 1;
                    ChangeFactory.OnChanging(curGc, selZhys, selZhys.GetJsshPropertyName(curGc) + ".Cysl", (decimal)0, (decimal)1);
                    selZhys.GetShExpand().SetCurrentDbShState(EnumDbShState.允许修改);
                    ChangeFactory.OnChanging(curGc, selZhys, selZhys.GetJsshExpandPropertyName(curGc) + "DbShState", EnumDbShState.管理员不存在显示, EnumDbShState.允许修改);
                }
            }
            // The rate change is reported last, after any quantity and state changes above, and
            // carries the caller's original oldValue.
            ChangeFactory.OnChanging(curGc, selZhys, selZhys.GetJsshPropertyName(curGc) + ".Fl", oldValue, newValue);
        }
        #endregion

        #region 保存用
        /// <summary>
        /// Used by the view. EditFl and the recalculation run in one undo batch with
        /// UndoRedoCallBack as its callback. A single undo reverts the rate and any auto-filled
        /// quantities, then refreshes the lists and totals.
        /// </summary>
        [MethodCallbackRefresh]
        [AutoTestMethod]
        public virtual void EditFlForView(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys, object oldValue, object newValue)
        {
            string changeInfo = "修改费率";
            using (UndoBatch ub = new UndoBatch(curGc, changeInfo, UndoRedoCallBack))
            {
                EditFl(curGc, selZhys, oldValue, newValue);
                GlobalZaoJia.ZaoJiaData[curGc.ProjectGcGuid].Project.Cal.CalAll(curGc.GcGuid, EnumCal.Ymnrg, false);
            }
        }
        #endregion 
        #endregion
    }
}
