/*
 * Handles edits to a quota composition line's settlement and audited quantities and contents,
 * keeping each quantity and its per-unit content consistent with the owning item's engineering
 * quantity. Each edit method writes the edited value and the value derived from it. It then
 * reports old and new values through the project item's gc functions via OnChanging, and reruns
 * the settlement calculation for the whole project item. The writes happen inside an UndoBatch
 * built with DezcJsCallBack, which repeats that recalculation for the project item passed to it.
 * CommonFunc lazily fetches the shared function set used to obtain the gc functions.
 */
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsExpand;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;
using MonitoredUndo;
using System;
using System.Collections.Generic;
using static Alvorio.ZaoJia.NetCore.InterfaceAndModel.GlobalZaoJia;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Fz
{
    /// <summary>
    /// 根据作业分部计算实施方案接口公共实现 
    /// </summary>
    [ServiceImplAttr(typeof(IJsshFz), "jssh", true)]
    public class JsshFz : IJsshFz, IMethodCallbackRefresh
    {
        /// <summary>
        /// 记录错误日志
        /// </summary>
        protected IEpLog log = new EpLog(typeof(JsshFz));

        /// <summary>
        /// 通用函数，内置一些常规函数
        /// </summary>
        private CommonFunctions_STD _commonFunc;
        /// <summary>
        /// 通用函数
        /// </summary>
        protected virtual CommonFunctions_STD CommonFunc
        {
            get
            {
                // The instance is fetched once on first use and cached, so later reads return the
                // same object unless a subclass overrides the property.
                if (_commonFunc == null)
                {
                    _commonFunc = CommonFunctions_STD.GetInstance();
                }

                return _commonFunc;
            }
        }
        /// <summary>
        /// 修改定额组成结算数量
        /// </summary>
        [MethodCallbackRefresh]
        [AutoTestMethod]
        public virtual void EditDezcJsSl(ZaoJia_GcBase curGc, decimal Sl, ZaoJia_GC_Dezc zaoJia_GC_Dezc, ZaoJia_Rcj rcj, object oldjssl, object newcellvalue)
        {
            // Settlement figures live in the Js entry of the composition's DezcJsExpand; the
            // caller passes the edited cell's old and new values separately.
            DezcJsCommon jsCommon = zaoJia_GC_Dezc.ExpandModel.Get<DezcJsExpand>().DataDictionary["Js"];
            // A zero engineering quantity would make the content division below fail, so the Js
            // quantity is put back to the old cell value. The method then returns before any undo
            // batch or recalculation.
            if (Sl == 0)
            {
                jsCommon.Sl = decimal.Parse(oldjssl.ToString());
                return;
            }
            using (new UndoBatch(curGc, "修改定额组成结算数量", DezcJsCallBack))
            {
                // The new quantity is written inside the batch so that it is grouped with the
                // derived content as one undoable change.
                jsCommon.Sl = (decimal)newcellvalue;
                //精度
                int preZCSl = curGc.GetPrecision("PreZCSl");

                //获取定额计算公式类
                var gcFun = CommonFunc.GetGcFunctions(curGc);

                // The old content is read before it is overwritten because the OnChanging calls
                // below need it.
                decimal oldSlJss = decimal.Parse(zaoJia_GC_Dezc.Sl_Jss);//结算工程含量
                // Example: settlement quantity 10, engineering quantity 3 and PreZCSl 3 give 10 /
                // 3 rounded to 3.333, stored as text.
                zaoJia_GC_Dezc.Sl_Jss = (jsCommon.Sl / Sl).Round(preZCSl).ToString();//结算工程含量 = 结算数量  /  工程数量
                // Sl is parsed back from the rounded text so that both fields hold the same value.
                zaoJia_GC_Dezc.Sl = decimal.Parse(zaoJia_GC_Dezc.Sl_Jss);//结算工程组成结算

                //修改原始定额项中的数量（Dezc:定额组成）
                gcFun.OnChanging(zaoJia_GC_Dezc, "ExpandModel[DezcJsExpand].DataDictionary[Js].Sl", oldjssl, newcellvalue);
                // Notifications are sent after the assignments, each carrying the value captured
                // beforehand and the new one.
                gcFun.OnChanging(zaoJia_GC_Dezc, "Sl", oldSlJss, decimal.Parse(zaoJia_GC_Dezc.Sl_Jss));
                gcFun.OnChanging(zaoJia_GC_Dezc, "Sl_Jss", oldSlJss.ToString(), zaoJia_GC_Dezc.Sl_Jss);

                // Recalculates the whole project item in settlement mode so that totals pick up
                // the new content.
                ZaoJiaData[curGc.ProjectGcGuid].Project.Cal.CalAll(curGc.GcGuid, EnumCal.结算, false);
            }
        }
        /// <summary>
        /// 定额组成更新接口
        /// </summary>
        protected virtual void DezcJsCallBack(IEnumerable<IChange> lstChanges, object obj)
        {
            // Only a project item object triggers recalculation; any other object passed in is
            // ignored.
            if (obj is ZaoJia_GcBase curGc)
            {
                ZaoJiaData[curGc.ProjectGcGuid].Project.Cal.CalAll(curGc.GcGuid, EnumCal.结算, false);
            }
        }
        /// <summary>
        /// 修改定额组成审定数量
        /// </summary>
        [MethodCallbackRefresh]
        [AutoTestMethod]
        public virtual void EditDezcSdSl(ZaoJia_GcBase curGc, decimal Sl, ZaoJia_GC_Dezc zaoJia_GC_Dezc, ZaoJia_Rcj rcj, object oldSdSl, object newcellvalue)
        {
            // Audited figures live in the Sh entry of DezcShExpand, and the quantity is written
            // through the DezcJsCommon type.
            DezcShCommon shCommon = zaoJia_GC_Dezc.ExpandModel.Get<DezcShExpand>().DataDictionary["Sh"];
            // This is the same zero guard as the settlement edit: the old audited quantity is
            // restored and the method stops.
            if (Sl == 0)
            {
                ((DezcJsCommon)shCommon).Sl = decimal.Parse(oldSdSl.ToString());
                return;
            }
            using (new UndoBatch(curGc, "修改定额组成审定数量", DezcJsCallBack))
            {
                ((DezcJsCommon)shCommon).Sl = (decimal)newcellvalue;
                //精度
                int preZCSl = curGc.GetPrecision("PreZCSl");
                //获取定额计算公式类
                var gcFun = CommonFunc.GetGcFunctions(curGc);

                // Unlike the settlement path, audited content has no text copy; only Sl is
                // updated.
                decimal oldSlJss = zaoJia_GC_Dezc.Sl;//审定工程含量
                // Example: audited quantity 8, engineering quantity 5 and PreZCSl 2 give a content
                // of 1.6.
                zaoJia_GC_Dezc.Sl = (((DezcJsCommon)shCommon).Sl / Sl).Round(preZCSl);//审定工程含量 = 审定数量  /  工程数量

                //修改原始定额项中的数量（Dezc:定额组成）
                gcFun.OnChanging(zaoJia_GC_Dezc, "ExpandModel[DezcShExpand].DataDictionary[Sh].Sl", oldSdSl, newcellvalue);
                gcFun.OnChanging(zaoJia_GC_Dezc, "Sl", oldSlJss, zaoJia_GC_Dezc.Sl);

                ZaoJiaData[curGc.ProjectGcGuid].Project.Cal.CalAll(curGc.GcGuid, EnumCal.结算, false);
            }
        }
        /// <summary>
        /// 修改定额组成结算含量
        /// </summary>
        [MethodCallbackRefresh]
        [AutoTestMethod]
        public virtual void EditDezcSlJss(ZaoJia_GcBase curGc, decimal Sl, ZaoJia_GC_Dezc zaoJia_GC_Dezc, object OldCellValue)
        {
            // This reverses EditDezcJsSl: the content is the edited value and the settlement
            // quantity is derived from it. The new content is read from Sl_Jss, which already
            // holds the edited cell value, and the old one from OldCellValue. No zero guard is
            // needed because multiplying by zero simply yields a zero quantity.
            using (new UndoBatch(curGc, "修改定额组成含量", DezcJsCallBack))
            {
                //重新赋值数量
                Validator.ConvertBack(zaoJia_GC_Dezc.Sl_Jss, out decimal newSlJss);

                //获取原含量
                Validator.ConvertBack(OldCellValue.ToString(), out decimal oldSlJss);

                int preZCSl = curGc.GetPrecision("PreZCSl");

                var JsCommon = zaoJia_GC_Dezc.ExpandModel.Get<DezcJsExpand>().DataDictionary["Js"];

                //获取定额计算公式类
                var gcFun = CommonFunc.GetGcFunctions(curGc);

                // The quantity is captured for the OnChanging call before it is recomputed.
                decimal oldDezcJsSl = JsCommon.Sl;

                // Example: content 2.5 times engineering quantity 4 gives a settlement quantity of
                // 10, rounded to PreZCSl places.
                JsCommon.Sl = (newSlJss * Sl).Round(preZCSl);

                // Rewriting Sl_Jss normalises the text to the parsed decimal and keeps Sl in step
                // with it.
                zaoJia_GC_Dezc.Sl_Jss = newSlJss.ToString();
                zaoJia_GC_Dezc.Sl = newSlJss;

                //修改原始定额项中的数量（Dezc:定额组成）
                gcFun.OnChanging(zaoJia_GC_Dezc, "ExpandModel[DezcJsExpand].DataDictionary[Js].Sl", oldDezcJsSl, JsCommon.Sl);
                gcFun.OnChanging(zaoJia_GC_Dezc, "Sl", oldSlJss, newSlJss);
                gcFun.OnChanging(zaoJia_GC_Dezc, "Sl_Jss", oldSlJss.ToString(), newSlJss.ToString());

                ZaoJiaData[curGc.ProjectGcGuid].Project.Cal.CalAll(curGc.GcGuid, EnumCal.结算, false);
            }
        }
        /// <summary>
        /// 修改定额组成审定含量
        /// </summary>
        [MethodCallbackRefresh]
        [AutoTestMethod]
        public virtual void EditDezcSdSlJss(ZaoJia_GcBase curGc, decimal Sl, ZaoJia_GC_Dezc zaoJia_GC_Dezc, object OldCellValue)
        {
            // This is the audited counterpart of EditDezcSlJss. The edited content comes from the
            // Sh entry's Hl, and the audited quantity is derived as Hl times the engineering
            // quantity.
            using (new UndoBatch(curGc, "修改定额组成审定含量", DezcJsCallBack))
            {
                DezcShCommon shCommon = zaoJia_GC_Dezc.ExpandModel.Get<DezcShExpand>().DataDictionary["Sh"];
                //重新赋值数量
                Validator.ConvertBack(((DezcJsCommon)shCommon).Hl.ToString(), out decimal newSlJss);

                //获取原含量
                Validator.ConvertBack(OldCellValue.ToString(), out decimal oldSlJss);

                int preZCSl = curGc.GetPrecision("PreZCSl");

                //获取定额计算公式类
                var gcFun = CommonFunc.GetGcFunctions(curGc);

                decimal oldDezcShSl = ((DezcJsCommon)shCommon).Sl;
                // The old content for the notification is taken from Sl, not from OldCellValue.
                decimal oldDezcShHl = zaoJia_GC_Dezc.Sl;

                ((DezcJsCommon)shCommon).Sl = (newSlJss * Sl).Round(preZCSl);

                zaoJia_GC_Dezc.Sl = newSlJss;

                //修改原始定额项中的数量（Dezc:定额组成）
                gcFun.OnChanging(zaoJia_GC_Dezc, "ExpandModel[DezcShExpand].DataDictionary[Sh].Sl", oldDezcShSl, ((DezcJsCommon)shCommon).Sl);
                gcFun.OnChanging(zaoJia_GC_Dezc, "Sl", oldDezcShHl, newSlJss);

                // Recalculates the project item in settlement mode, as the other edits do.
                ZaoJiaData[curGc.ProjectGcGuid].Project.Cal.CalAll(curGc.GcGuid, EnumCal.结算, false);
            }
        }
        #region 刷新方法接口
        /// <summary>
        /// 刷新方法
        /// </summary>
        public Action<string> MethodRefreshAction { get; set; }
        #endregion
    }
}
