/*
 * Overrides in this part of ShGc handle replacing a Dezc row with a new Rcj and track the
 * Sh-expansion state (DbShState) of the rows involved. ReplaceDezcMx works in one of two ways,
 * chosen by the runtime type of its view argument. For a DezcView, it runs in one undo batch: it
 * clears the linked ZcSb entry, delegates the replacement to a Dezc_HuanSuan_Decorator, scales Sl
 * by dwhsxs, syncs Qdtz and recalculates. For a Dezc_HuanSuan_Decorator, it snapshots the existing
 * Sl values, calls ReplaceDezcBase and passes the snapshot to AddDezcRcjReplaceHs, which builds
 * HuanSuan records and marks rows as Replace. IsDelDezc, AfterCopyDezc, ReplaceDezcForCloneHasDezc
 * and Redo read or restore that state, and the remaining overrides supply a column header and
 * default Fl values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using static Alvorio.NetCore.Factory.GlobalData;
using MonitoredUndo;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;
using Alvorio.ZaoJia.NetCore.ControlFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.ControlFunctions.ViewFunctions.ViewFunction_Fz;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc
{
    /// <summary>
    /// 上海管材Class
    /// </summary>
    [ServiceImplAttr(typeof(IGcStateFun), isSingle: false)]
    [ServiceImplAttr(typeof(IShFun), isSingle: false)]
    public partial class ShGc : JsshGc, IShFun
    {
        #region 人材机替换定额明细行

        /// <summary>
        /// 替换定额明细行
        /// </summary>
        /// <param name="dezcView"></param>
        /// <param name="gc"></param>
        /// <param name="ysId"></param>
        /// <param name="cslb"></param>
        /// <param name="dezcId"></param>
        /// <param name="dezcIdList"></param>
        /// <param name="lstDezcMx"></param>
        /// <param name="dwhsxs"></param>
        /// <returns></returns>
        public override object ReplaceDezcMx(object dezcView, ZaoJia_GcBase gc,
            int ysId, byte cslb, int dezcId,
            int[]? dezcIdList,
            IList<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>>? lstDezcMx,
            decimal dwhsxs)
        {
            // Any exception in either branch is caught and turned into a null result, so callers
            // see a failure the same way as "nothing replaced".
            try
            {
                // The view argument is typed object and only two shapes are handled here; any
                // other type falls through and returns null.
                if (dezcView is DezcView tempDezcView)
                {
                    if (gc == null)
                    {
                        return null;
                    }

                    // Every change below is grouped into one UndoBatch on gc with the view's
                    // DezcUndoRedoCallBack. Leaving the using block, including through the early
                    // null returns, closes the batch.
                    using (new UndoBatch(gc, "替换人材机", tempDezcView.DezcUndoRedoCallBack))
                    {
                        IGcFunctions_STD gcFunctions = tempDezcView.CommonFunc.GetGcFunctions(gc);
                        var yssFunctions = tempDezcView.GetYssFunctions(gc);
                        IDezcFunctions_STD dezcFunctions =
                                    new Dezc_HuanSuan_Decorator(gcFunctions.Dezc);
                        ListEx<ZaoJia_GC_Dezc> lstTempDezc;
                        // Loads the Dezc rows for ysId through the decorator. A null list aborts
                        // before anything is changed.
                        dezcFunctions.GetDezcAndRcjList(ysId, out lstTempDezc, true);
                        if (lstTempDezc == null)
                        {
                            return null;
                        }

                        //  更新ZCSL
                        ZaoJia_GC_Dezc currDezc =
                            lstTempDezc.FirstOrDefault(o => o.Id == dezcId);
                        // DealDezc may return a different list than it was given, and every later
                        // step uses the returned one.
                        lstDezcMx = tempDezcView.DealDezc(gc, lstDezcMx, currDezc);
                        var currTuple = yssFunctions.GetDezcAndRcj_Tuple_SingleDe(gc.GcGuid, ysId, dezcId);
                        // The linked ZcSb entry is removed only when the current row has no Ss
                        // data and its Rcj has RcjLbMx 1 or 2. OnChanging records the GlzcsbId
                        // reset from its old value to 0, so the reset can be tracked with the rest
                        // of the batch.
                        if (currTuple != null && currTuple.Item1.IsHasNoSsData())
                        {
                            if (currTuple.Item2.RcjLbMx == 1 || currTuple.Item2.RcjLbMx == 2)
                            {
                                yssFunctions.DeleteZcSbForDezc(gc, ysId, currTuple.Item1.GlzcsbId);
                                var oldValue1 = currTuple.Item1.GlzcsbId;
                                currTuple.Item1.GlzcsbId = 0;
                                ChangeFactory.OnChanging(gc, currTuple.Item1, nameof(currTuple.Item1.GlzcsbId), oldValue1, currTuple.Item1.GlzcsbId);
                            }
                        }

                        // A null result from the decorator means no replacement happened, so Sl
                        // scaling, the Qdtz sync and recalculation are all skipped.
                        string tempGcBillsXh = dezcFunctions.ReplaceDezcMx(ysId, cslb, dezcId,
                            dezcIdList, lstDezcMx);
                        if (tempGcBillsXh == null)
                        {
                            return null;
                        }

                        // A dwhsxs of exactly 1 skips the loop. Otherwise each new row's Sl is
                        // multiplied and rounded to the "PreZCSl" precision: for example, Sl 3
                        // with dwhsxs 1.2345 gives 3.7035, which becomes 3.70 at precision 2.
                        if (lstDezcMx != null && dwhsxs != 1)
                        {
                            var gcPecision = gcFunctions.Gc.GetPrecision("PreZCSl");
                            foreach (var ts in lstDezcMx)
                            {
                                var oldValue = ts.Item1.Sl;
                                ts.Item1.Sl = (ts.Item1.Sl * dwhsxs).Round(gcPecision);
                                // EditEnded is raised only when rounding leaves a different value,
                                // so rows whose Sl did not change get no edit record.
                                if (oldValue != ts.Item1.Sl)
                                {
                                    dezcFunctions.EditEnded(ts, nameof(ZaoJia_GC_Dezc.Sl), oldValue, ts.Item1.Sl);
                                }
                            }
                        }

                        // Looks up the Ys item with this ysId among the YsGlzc items. It can be
                        // null, which only disables the Qdtz update below.
                        var yss = yssFunctions.GetItems(gc, (byte)EnumZhMxLx.YsGlzc).FirstOrDefault(o => o.Id == ysId);
                        var ddp = lstDezcMx?.FirstOrDefault()?.Item2;
                        // These steps run only if the first new row's Rcj has RcjLb 2 and RcjLbMx
                        // 1 or 2. Qdtz takes the Rcj's Gg only for an item whose Zmlb is "材", but
                        // a ZcSb is inserted for the first new row in either case.
                        if (ddp != null && ddp.RcjLb == 2)
                        {
                            if (ddp.RcjLbMx == 1 || ddp.RcjLbMx == 2)
                            {
                                if (yss != null && "材".Equals(yss.Zmlb))
                                {
                                    string oldValue = yss.Qdtz;
                                    yss.Qdtz = ddp.Gg;
                                    ChangeFactory.OnChanging(gc, yss, nameof(yss.Qdtz), oldValue, yss.Qdtz);
                                }

                                yssFunctions.InsertZcsbForDezc(gc.GcGuid, ysId, lstDezcMx[0].Item1.Id, true);
                            }
                        }

                        // Recalculation runs last, after every Sl and Qdtz edit, and still inside
                        // the undo batch.
                        gcFunctions.CalDwgc();

                        // Returns the first new Dezc row. A null list gives null, and an empty
                        // list makes the indexer throw, which the catch also turns into null.
                        return lstDezcMx?[0]?.Item1;
                    }
                }
                else if (dezcView is Dezc_HuanSuan_Decorator tempDezcFunc)
                {
                    // Captures the Dezc/Rcj pair at (ysId, dezcId) before it is replaced, for use
                    // as the "old" side of the HuanSuan records.
                    var tt = tempDezcFunc.GcFunctions.Dezc[ysId, dezcId];
                    List<Tuple<int, decimal>> lstDezcsl = new List<Tuple<int, decimal>>();
                    // Snapshots Id and Sl of tt.Item1's descendants (called with true) before
                    // ReplaceDezcBase runs. AddDezcRcjReplaceHs compares this snapshot with the
                    // values after replacement.
                    tt.Item1.Descendants<ZaoJia_GC_Dezc>(true).ForEach(o => lstDezcsl.Add(new Tuple<int, decimal>(o.Id, o.Sl)));
                    var tempGcBillsXh = tempDezcFunc.ReplaceDezcBase(ysId, cslb, dezcId,
                        dezcIdList, lstDezcMx);

                    AddDezcRcjReplaceHs(tempDezcFunc.GcFunctions, gc,
                        tt, lstDezcMx, lstDezcsl);
                    // Unlike the DezcView branch, this branch returns the string from
                    // ReplaceDezcBase rather than a Dezc row.
                    return tempGcBillsXh;
                }

                return null;

            }
            catch 
            {
                return null;
            }

        }
        /// <summary>
        /// 处理定额和人材机的换算记录
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="dezcRcj"></param>
        /// <param name="lstDezcMx"></param>
        /// <param name="args"></param>
        public override void AddDezcRcjReplaceHs(object func, ZaoJia_GcBase gc, object dezcRcj, IList<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>>? lstDezcMx, object? args)
        {
            // Nothing is recorded without gc or a replacement list, and func must be an
            // IGcFunctions_STD for anything to happen.
            if (gc == null || lstDezcMx == null)
            {
                return;
            }

            if (func is IGcFunctions_STD gcFunctions_STD)
            {
                ZaoJia_GC_Dezc? dezc = null;
                ZaoJia_Rcj? rcj = null;
                // dezcRcj may be an Id pair, resolved through the Dezc indexer, or the pair
                // objects themselves. Any other type leaves dezc and rcj null, so no record is
                // made.
                if (dezcRcj is Tuple<int, int> dezcRcjId)
                {
                    var tempX = gcFunctions_STD.Dezc[dezcRcjId.Item1, dezcRcjId.Item2];
                    dezc = tempX.Item1;
                    rcj = tempX.Item2;
                }
                else if (dezcRcj is Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj> dezcRcjObj)
                {
                    dezc = dezcRcjObj.Item1;
                    rcj = dezcRcjObj.Item2;
                }

                // args is the optional Id/Sl snapshot. If it is null or of another type, only the
                // Sl change records are skipped.
                List<Tuple<int, decimal>>? lstDezcsl = args as List<Tuple<int, decimal>>;

                // Only the first element of lstDezcMx is used as the new pair, and an empty list
                // makes the method do nothing.
                Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>? dezcRcjTuple = lstDezcMx != null && lstDezcMx.Any()
                    ? lstDezcMx[0]
                    : null;
                if (dezcRcjTuple != null && dezc != null && rcj != null)
                {
                    // RcjHs builds the HuanSuan model from the old pair to the new one. It is
                    // registered through AddDezc only when the old row has Ss data and a Sh
                    // expansion.
                    var tempHsModel = gcFunctions_STD.HuanSuan.RcjHs(dezc, rcj,
                        dezcRcjTuple.Item1, dezcRcjTuple.Item2);
                    if (!dezc.IsHasNoSsData() && dezc.GetShExpand() != null)
                    {
                        gcFunctions_STD.HuanSuan.AddDezc(tempHsModel, dezcRcjTuple.Item1, dezcRcjTuple.Item2);

                        var lstXmRcj = gc.GetXmRcjList();
                        // For each descendant, the state is set to Replace, the change is
                        // reported, and an EditDezc model holding the old state and Replace is
                        // attached to the main model's ListGlHs. newRcjId holds the matching XmRcj
                        // object found by RcjId, or null.
                        foreach (var dezcChild in dezc.Descendants<ZaoJia_GC_Dezc>(true))
                        {
                            var oldDbShState = dezcChild.GetShExpand().DbShState;
                            dezcChild.GetShExpand().SetCurrentDbShState(EnumDbShState.Replace);
                            ChangeFactory.OnChanging(gc, dezcChild,
                                DezcJsshExtension.GetShExpandProperty(nameof(DezcShExpand.DbShState)), oldDbShState,
                                EnumDbShState.Replace);
                            var newRcjId = lstXmRcj.FirstOrDefault(o => o.Id == dezcChild.RcjId);
                            var tempModel = gcFunctions_STD.HuanSuan.CreateModelInstance(true);
                            gcFunctions_STD.HuanSuan.EditDezc(tempModel, dezcChild, newRcjId,
                                DezcJsshExtension.GetShExpandProperty(nameof(DezcShExpand.DbShState)), oldDbShState,
                                EnumDbShState.Replace);
                            // ListGlHs is created on first use, so later additions in this loop
                            // can rely on it being non-null.
                            tempHsModel.ListGlHs ??= new List<ZaoJia_GC_HuanSuan>();
                            tempHsModel.ListGlHs.Add(tempModel);
                            var tempTuple = lstDezcsl?.FirstOrDefault(o => o.Item1 == dezcChild.Id);

                            // A second linked record is added for Sl only if the snapshot holds
                            // this Id and its value differs. For example, a snapshot of (7, 2.00)
                            // with a current Sl of 1.50 records Sl going from 2.00 to 1.50, while
                            // a descendant missing from the snapshot gets no Sl record.
                            if (tempTuple != null && tempTuple.Item2 != dezcChild.Sl)
                            {
                                tempModel = gcFunctions_STD.HuanSuan.CreateModelInstance(true);
                                gcFunctions_STD.HuanSuan.EditDezc(tempModel, dezcChild, newRcjId, nameof(dezcChild.Sl),
                                    tempTuple.Item2, dezcChild.Sl);
                                tempHsModel.ListGlHs
                                    .Add(tempModel);
                            }
                        }
                    }
                }
            }


        }
        /// <summary>
        /// 标识 定额明细 是否
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="copyTuple"></param>
        public override void AfterCopyDezc(ZaoJia_GcBase gc, Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj> copyTuple)
        {
            if (gc == null || copyTuple == null)
            {
                return;
            }

            var item = copyTuple.Item1;
            if (item == null)
            {
                return;
            }

            // The copy's "Ss" data is cleared before its state is set, so the copied row keeps
            // none of the source's Ss values.
            item.GetShExpand()?.ClearData("Ss");
            // 映射的定额，标识为新增
            var dezc2 = copyTuple.Item1;
            if (dezc2 == null)
            {
                return;
            }

            dezc2.GetShExpand()?.SetCurrentDbShState(EnumDbShState.Add);
        }
        /// <summary>
        /// 删除定额 - 控制删除
        /// </summary>
        /// <param name="dezc"></param>
        /// <returns></returns>
        public override bool IsDelDezc(ZaoJia_GC_Dezc dezc)
        {
            // A row is deletable if the base rule allows it or, failing that, if its DbShState is
            // Replace. A null row is never deletable by this extra rule.
            if (base.IsDelDezc(dezc))
            {
                return true;
            }

            if (dezc == null)
            {
                return false;
            }

            return dezc.GetShExpand().DbShState == EnumDbShState.Replace;
        }
        /// <summary>
        /// 修改价差报告-含税调价 的计算方式
        /// </summary>
        /// <param name="jsfs"></param>
        /// <returns></returns>
        public override string XxjColumnHeader(string jsfs)
        {

            // "1" maps to 除税价, and "0" or "2" map to 含税价. Null, empty or any other value falls
            // back to 除税价.
            if (!string.IsNullOrEmpty(jsfs))
            {
                if ("1".Equals(jsfs))
                {
                    return "除税价";
                }

                if (new[] { "0", "2" }.Contains(jsfs))
                {
                    return "含税价";
                }
            }

            return "除税价";
        }
        /// <summary>
        /// 人材机是否在定额明细上使用
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="dezc"></param>
        /// <param name="rcj"></param>
        /// <returns></returns>
        public override bool IsDezcUseRcj(ZaoJia_GcBase gc, ZaoJia_GC_Dezc dezc, ZaoJia_Rcj rcj)
        {
            // The Rcj counts as used when its Id equals the row's RcjId or, failing that, the Ss
            // common SsRcjId. With dezc null and rcj non-null, both comparisons fail and the
            // result is false.
            if (dezc?.RcjId != rcj?.Id)
            {
                return dezc?.GetSsCommon()?.SsRcjId == rcj?.Id;
            }

            return true;
        }
        /// <summary>
        /// 替换人材机
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="oldDezc"></param>
        /// <param name="newDezc"></param>
        public override void ReplaceDezcForCloneHasDezc(ZaoJia_GcBase gc, ZaoJia_GC_Dezc oldDezc, ZaoJia_GC_Dezc newDezc)
        {
            if (gc == null || oldDezc == null || newDezc == null)
            {
                return;
            }

            var oldShExpandMo = oldDezc.GetShExpand();
            var newShExpandMo = newDezc.GetShExpand();

            // The copy applies only when the new row is in Replace state. In that case IsJsData
            // and DbShState are taken from the old row, so the Replace state is overwritten, and
            // the Ss data is cleared when the old row is not Js data.
            if (oldShExpandMo != null && newShExpandMo != null &&
                newShExpandMo.DbShState == EnumDbShState.Replace)
            {
                newShExpandMo.IsJsData = oldShExpandMo.IsJsData;
                newShExpandMo.DbShState = oldShExpandMo.DbShState;
                if (!oldShExpandMo.IsJsData)
                {
                    newShExpandMo.ClearData("Ss");
                }
            }
        }
        /// <summary>
        /// 定额明细单元格编辑公共处理
        /// </summary>
        /// <param name="propName"></param>
        /// <param name="oldValue"></param>
        public override string DezcCellEditEndedCommon(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, ZaoJia_GC_Dezc dezc,
            ZaoJia_Rcj rcj,
            string propName, object oldValue, object? newValue)
        {
            // For a gc where IsHt is true, the base handling is used; otherwise the edit goes to
            // the shared DezcView instance.
            if (gc.IsHt())
            {
                return base.DezcCellEditEndedCommon(gc, zhys, dezc, rcj, propName, oldValue, newValue);
            }

            return DezcView.GetInstance()
                .DezcCellEditEndedCommon(gc, zhys, dezc, rcj, propName, oldValue, newValue);
        }
        /// <summary>
        /// 撤销换算修改
        /// </summary>
        /// <param name="absHuanSuanXxView"></param>
        /// <param name="hs"></param>
        /// <param name="dezc"></param>
        /// <param name="rcj"></param>
        /// <returns></returns>
        public override bool Redo(object? absHuanSuanXxView, ZaoJia_GcBase gc, ZaoJia_GC_HuanSuan? hs,
            ZaoJia_GC_Dezc dezc, ZaoJia_Rcj rcj)
        {
            try
            {
                // Missing inputs and exceptions return true; false is returned only after a
                // DbShState has actually been restored.
                if (absHuanSuanXxView == null || gc == null || hs == null || dezc == null || rcj == null)
                {
                    return true;
                }

                // A record is restored only when it comes from a HuanSuanXxView, has HsLb 0 and is
                // bound to the DbShState expansion property. Its oldValue must also parse to
                // EnumDbShState, otherwise true is returned.
                if (absHuanSuanXxView is HuanSuanXxView && hs.HsLb == 0)
                {
                    var dExpand = dezc.GetShExpand();
                    if (dExpand != null)
                    {
                        if (hs.BoundPropertyName == DezcJsshExtension.GetShExpandProperty(nameof(DezcShExpand.DbShState)))
                        {
                            if (hs.oldValue.GetEnumByValue(out EnumDbShState tempDbShState))
                            {
                                var oldDbShState = dExpand.DbShState;
                                dezc.GetShExpand().SetCurrentDbShState(tempDbShState);
                                ChangeFactory.OnChanging(gc, dezc,
                                    DezcJsshExtension.GetShExpandProperty(nameof(DezcShExpand.DbShState)), oldDbShState,
                                    tempDbShState);
                                return false;
                            }

                            return true;
                        }
                    }

                }
                return true;
            }
            catch
            {
                return true;
            }

        }

        /// <summary>
        /// The "Ss" entry of the ZljeShExpand dictionary is set to a converted new ZljeJsCommon.
        /// Then Fl is set to 100 on the row, its Ss common and its Sh common.
        /// </summary>
        public override void GetDefaultZlje(ZaoJia_GcBase gc, ZaoJia_GC_Zlje zlje)
        {
            zlje.ExpandModel.Get<ZljeShExpand>()
                .DataDictionary["Ss"] = JsToShHelpers.Convert(new ZljeJsCommon());
            zlje.Fl = 100m;
            zlje.GetSsCommon().Fl = 100m;
            zlje.GetShCommon().Fl = 100m;
        }
        /// <summary>
        /// Same defaulting as GetDefaultZlje, applied to Zcbfwf with ZcbfwfShExpand and
        /// ZcbfwfJsCommon.
        /// </summary>
        public override void GetDefaultZcbfwf(ZaoJia_GcBase gc, ZaoJia_GC_Zcbfwf Zcbfwf)
        {
            Zcbfwf.ExpandModel.Get<ZcbfwfShExpand>()
                .DataDictionary["Ss"] = JsToShHelpers.Convert(new ZcbfwfJsCommon());
            Zcbfwf.Fl = 100m;
            Zcbfwf.GetSsCommon().Fl = 100m;
            Zcbfwf.GetShCommon().Fl = 100m;
        }

        #endregion
    }
}
