/*
 * Changes the JsType of one or many Zhys rows, and applies a quantity coefficient to selected
 * rows, for a node whose IsJs or IsSh is true. Each JsType edit runs inside an UndoBatch, so one
 * undo reverts the edit together with the recalculation it triggers. CalAll then recomputes the
 * node. When JsType becomes 2 on a row whose Hj was detached, the row is relinked and
 * recalculated, and it is detached again only if Hj still differs from MemoryHj. CanDealGclcXs
 * checks the same NeedCs keys that DealGclcXs consumes and reports the reason through message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.Bizlogic.Service.Yss;
using Alvorio.ZaoJia.NetCore.CommonAPI;
using Alvorio.ZaoJia.NetCore.ControlFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface.Yss;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.Container;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.PropertyInject;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Calculate;
using MonitoredUndo;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save
{
    /// <summary>
    ///     计算书存储 Yss 的调整
    /// </summary>
    public partial class JsshYss : YssService, IJsshYss, IYsExtension, IMethodCallbackRefresh
    {
        protected XmtreeFunctions_STD xmTree_STD = XmtreeFunctions_STD.GetInstance();

        /// <summary>
        ///     编辑结算方式
        /// </summary>
        /// <param name="curGc"></param>
        /// <param name="selZhys"></param>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        [MethodCallbackRefresh]
        [AutoTestMethod]
        public virtual void EditJsTypeForMainView(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys, object oldValue,
            object newValue)
        {
            const string undoText = "修改预算书结算方式";
            // UndoRedoCallBack is handed to the batch, and every change made inside this using
            // block, including CalAll, is grouped under undoText.
            using (new UndoBatch(curGc, undoText, UndoRedoCallBack))
            {
                // Unlike the batch variant, this method does not assign JsType itself; oldValue
                // and newValue go straight to EditJsType.
                EditJsType(curGc, selZhys, oldValue, newValue);

                //手工 编辑 结算方式的时候 直接断开限额
                if (Convert.ToInt32(newValue) == 2 && selZhys.GetJsshCommon(curGc).IsBreakHjRelation)
                {
                    // A null newValue converts to 0, so the branch above is skipped. Otherwise the
                    // flag is cleared before recalculating, so the calculators treat the row as
                    // linked.
                    selZhys.GetJsshCommon(curGc).IsBreakHjRelation = false;
                    // The calculator config is chosen by IsJs, with ShCalConfig for any other
                    // node, and it applies only inside this block.
                    using (curGc.UsingPropertyInjectConfig(curGc.IsJs()
                        ? new JsCalConfig().PropertyConfig
                        : new ShCalConfig().PropertyConfig))
                    {
                        // Cslb 1 rows are recomputed through CalZjcs for the whole node; other
                        // rows are recomputed one at a time through CalQdZhdj.
                        if (selZhys.Cslb == 1)
                        {
                            GlobalZaoJia.ZaoJiaData[curGc.ProjectGcGuid].Project.Cal.CalZjcs(curGc.GcGuid);
                        }
                        else
                        {
                            GlobalZaoJia.ZaoJiaData[curGc.ProjectGcGuid].Project.Cal.CalQdZhdj(curGc.GcGuid, selZhys);
                        }
                    }

                    // If Hj is 100 and MemoryHj is 100 after recalculation, the row stays linked;
                    // if Hj is 120, it is detached again.
                    if (selZhys.GetJsshCommon(curGc).Hj != selZhys.GetJsshCommon(curGc).MemoryHj)
                    {
                        selZhys.GetJsshCommon(curGc).IsBreakHjRelation = true;
                    }
                }

                //相关计算
                GlobalZaoJia.ZaoJiaData[curGc.ProjectGcGuid].Project.Cal.CalAll(curGc.GcGuid);
            }
        }

        /// <summary>
        ///     批量编辑计算书结算方式
        /// </summary>
        /// <param name="curGc"></param>
        /// <param name="csxmSelItems"></param>
        /// <param name="newValue"></param>
        [MethodCallbackRefresh]
        [AutoTestMethod]
        public virtual void EditJsTypebatchForMainView(ZaoJia_GcBase curGc,
            List<ZaoJia_GC_Zhys> csxmSelItems, object newValue)
        {
            const string undoText = "批量修改预算书结算方式";
            using (new UndoBatch(curGc, undoText, UndoRedoCallBack))
            {
                foreach (var csxmSelItem in csxmSelItems)
                {
                    // Rows with Cslb 2 are never switched to JsType 1; they are skipped and keep
                    // their current value.
                    if (csxmSelItem.Cslb == 2 && (byte)Convert.ToInt32(newValue) == 1)
                    {
                        continue;
                    }

                    // Rows rejected by CanEditJsType are skipped silently, and the rest of the
                    // batch still runs.
                    if (!CanEditJsType(curGc, csxmSelItem))
                    {
                        continue;
                    }

                    // The old value is captured before assignment, so EditJsType receives the true
                    // previous value and the stored byte as the new one.
                    var oldJsType = csxmSelItem.GetJsshCommon(curGc).JsType;
                    csxmSelItem.GetJsshCommon(curGc).JsType = (byte)Convert.ToInt32(newValue);
                    EditJsType(curGc, csxmSelItem, oldJsType, csxmSelItem.GetJsshCommon(curGc).JsType);

                    //手工 编辑 结算方式的时候 直接断开限额
                    if (Convert.ToInt32(newValue) == 2 && csxmSelItem.GetJsshCommon(curGc).IsBreakHjRelation)
                    {
                        // This is the same relink-and-recheck sequence as the single-row edit,
                        // repeated per row before CalAll runs once for the batch.
                        csxmSelItem.GetJsshCommon(curGc).IsBreakHjRelation = false;
                        using (curGc.UsingPropertyInjectConfig(curGc.IsJs()
                            ? new JsCalConfig().PropertyConfig
                            : new ShCalConfig().PropertyConfig))
                        {
                            if (csxmSelItem.Cslb == 1)
                            {
                                GlobalZaoJia.ZaoJiaData[curGc.ProjectGcGuid].Project.Cal.CalZjcs(curGc.GcGuid);
                            }
                            else
                            {
                                GlobalZaoJia.ZaoJiaData[curGc.ProjectGcGuid].Project.Cal.CalQdZhdj(curGc.GcGuid, csxmSelItem);
                            }
                        }

                        if (csxmSelItem.GetJsshCommon(curGc).Hj != csxmSelItem.GetJsshCommon(curGc).MemoryHj)
                        {
                            csxmSelItem.GetJsshCommon(curGc).IsBreakHjRelation = true;
                        }
                    }
                }

                //相关计算
                GlobalZaoJia.ZaoJiaData[curGc.ProjectGcGuid].Project.Cal.CalAll(curGc.GcGuid);
            }
        }

        /// <summary>
        ///     可否编辑造价说明
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="zhys"></param>
        /// <returns></returns>
        public bool CanEditZjSm(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
        {
            // ZhysLb 1 and 2 are always editable, ZhysLb 0 is editable unless the row is blank,
            // and any other ZhysLb is refused.
            if (zhys.ZhysLb is 1 or 0 or 2)
            {
                if (zhys.ZhysLb == 0)
                {
                    if (zhys.IsBlank)
                    {
                        return false;
                    }

                    return true;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        ///     项目结构树上的路径（无项目名）
        /// </summary>
        /// <param name="lstXmTree"></param>
        /// <param name="curGc"></param>
        /// <returns></returns>
        public string GetXmTreeMcPath_WithOutXmMc(IList<ZaoJia_GcBase> lstXmTree, ZaoJia_GcBase curGc)
        {
            // Recursion stops at a null node or an Lb 1 node, and neither contributes a name, so
            // that level never appears in the path.
            if (curGc == null || curGc.Lb == 1)
            {
                return "";
            }

            var sFather = GetXmTreeMcPath_WithOutXmMc(lstXmTree, curGc.Parent(lstXmTree));
            // With an Lb 1 root, a child "A" and a grandchild "B", the parent call returns "A",
            // giving "A/B"; a node directly under the root gets just its own name.
            return string.IsNullOrEmpty(sFather) ? curGc.Mc : sFather + "/" + curGc.Mc;
        }

        public bool CanDealGclcXs(ZaoJia_GcBase curGc, List<ZaoJia_GC_Zhys> lstSelYss, Dictionary<string, object> NeedCs
            , ref string message)
        {
            // Nodes that are neither IsJs nor IsSh are refused without setting message.
            if (curGc.IsJs() == false && curGc.IsSh() == false)
            {
                return false;
            }

            //选中行为空行
            if (lstSelYss.All(o => o.IsBlank))
            {
                // This only fires when every selected row is blank; a mix of blank and filled rows
                // passes.
                message = "选中行为空行，不可调整";
                return false;
            }

            //工程量为0
            if (curGc.IsJs())
            {
                if (lstSelYss.All(o => o.GetJsshCommon(curGc).Sl == 0))
                {
                    message = "选中行工程量为0，无需调整";
                    return false;
                }
            }
            else
            {
                // The IsSh branch reads Sl from GetShCommon(false), cast to ZhysJsCommon, instead
                // of GetJsshCommon.
                if (lstSelYss.All(o => ((ZhysJsCommon)o.GetShCommon(false)).Sl == 0))
                {
                    message = "选中行工程量为0，无需调整";
                    return false;
                }
            }

            // NeedCs must hold "Yydx_Qd" as a boxed bool and "Tzxs_Gcl" as something convertible
            // to decimal; a missing key throws.
            var bYydx_QD = (bool)NeedCs["Yydx_Qd"];
            var decTzxs_Gcl = Convert.ToDecimal(NeedCs["Tzxs_Gcl"]);
            // A coefficient of exactly 1 would leave quantities unchanged, so it is rejected
            // before the lock and sign checks.
            if (decTzxs_Gcl == 1)
            {
                message = "系数为1，无需调整";
                return false;
            }

            // The selection counts as locked if the node has LockQd or any selected row has Tzbz
            // "锁".
            var bIslockQd = curGc.LockQd || lstSelYss.Any(o => o.Tzbz == "锁");
            if (bYydx_QD && bIslockQd)
            {
                if (lstSelYss.All(o => o.ZhysLb == 1))
                {
                    message = "清单已锁定，不可调整";
                    return false;
                }

                // Here message is set without returning, so the method can still return true with
                // this warning, unless a later check overwrites it.
                if (lstSelYss.Any(o => o.ZhysLb == 1))
                {
                    message = "锁定的清单不参与调整";
                }
            }

            var sJsfs = curGc.GetValue("JSSH", "JSFQFS");
            // When IsJsfq is true and the JSSH/JSFQFS value is "1", adjustment is refused.
            if (curGc.IsJsfq() && sJsfs == "1")
            {
                message = "当前为按分期工程量分期状态，不可调整系数";
                return false;
            }

            //清单数量
            var lstQds = lstSelYss.FindAll(o => o.ZhysLb == 1 && o.Tzbz != "锁");
            // Locked rows are excluded here regardless of Yydx_Qd, so a selection made only of
            // locked ZhysLb 1 rows ends at "请选择清单".
            var nQdCount = lstQds?.Count ?? 0;
            if (nQdCount == 0)
            {
                message = "请选择清单";
                return false;
            }

            // Negative coefficients are refused, but 0 passes all checks.
            if (decTzxs_Gcl < 0)
            {
                message = "系数小于0，不进行下浮";
                return false;
            }

            return true;
        }

        #region 工程量调整

        /// <summary>
        ///     处理工程量
        /// </summary>
        [MethodCallbackRefresh]
        [AutoTestMethod]
        public virtual bool DealGclcXs(ZaoJia_GcBase curGc, List<ZaoJia_GC_Zhys> lstSelYss,
            Dictionary<string, object> NeedCs)
        {
            if (!curGc.IsJs() && !curGc.IsSh())
            {
                return false;
            }

            List<int> lstQds = null;
            // On non-Ht nodes, && binds before ||, so every ZhysLb 0 row is included even if its
            // Tzbz is "锁". On Ht nodes, only unlocked ZhysLb 1 rows that are neither IsZjbg nor
            // IsSpecialQd are taken.
            if (!curGc.IsHt())
            {
                lstQds = lstSelYss.FindAll(o => o.ZhysLb == 1 && o.Tzbz != "锁" || o.ZhysLb == 0)
                    .Select(o => o.Id)
                    .ToList();
            }
            else
            {
                lstQds = lstSelYss.Where(o =>
                        o.ZhysLb == 1 && o.Tzbz != "锁" && !o.IsZjbg(curGc) && !o.IsSpecialQd(curGc))
                    .Select(o => o.Id)
                    .ToList();
            }

            // The default config gets a CreateZhysPropertyChangeFunc that wraps each row in
            // ZhysPropertyInjectCore, bound to the common object of the node's mode.
            var config = curGc.GetDefaultPropertyConfig();
            if (curGc.IsJs())
            {
                config.CreateZhysPropertyChangeFunc = zhys => new ZhysPropertyInjectCore(curGc, zhys,
                    zhys.GetJsCommon(), true);
            }
            else if (curGc.IsSh())
            {
                config.CreateZhysPropertyChangeFunc = zhys => new ZhysPropertyInjectCore(curGc, zhys,
                    (ZhysJsCommon)zhys.GetShCommon(false), true);
            }

            // The config is active only while GclcXsTzCommon adjusts the rows whose Ids are in
            // lstQds.
            using (curGc.UsingPropertyInjectConfig(config))
            {
                ((YssView)YssView.GetInstance()).GclcXsTzCommon(curGc.GcGuid, NeedCs, lstQds, out _);
            }

            // Every ZhysLb 1 row in the selection gets EditSl_AfterAction, including locked or
            // excluded ones, and this runs after the config scope has ended.
            foreach (var zhys in lstSelYss.Where(o => o.ZhysLb == 1).ToList())
            {
                EditSl_AfterAction(curGc, zhys);
            }

            // True is returned once the mode gate passes; CanDealGclcXs is not called here.
            return true;
        }

        #endregion
    }
}
