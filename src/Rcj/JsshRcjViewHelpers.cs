/*
 * Edits the per-unit-project adjustment records (RcjJsCommon and its per-period RcjFqCommon
 * entries) that belong to ZaoJia_Rcj items, then posts refresh events. Public edit methods turn
 * each item into RcjEditParams through GetEditRcjCommon. JsshRcjJsCommonEditWithOutRefreshViewData
 * then picks a branch by property name and runs the writes inside a BeginEditRcjCommonWithUnReDo
 * scope. Price edits pass through SetJqjEdit or SetJsjEdit/SetJsjProperty, which round with
 * RoundRcjXxj, convert with YgzCalTzHsj/YgzTzCalCsj and refill the price source with GetJgly.
 * Results go out through GlobalZaoJia.AddDoneData, and the undo/redo callbacks rerun CalAll.
 */
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.InfoExtension;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.Rcj;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.Rcj.RcjAndZbclEdit.Base;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.Rcj.RcjAndZbclEdit.Decorator;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.EditParams;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using MonitoredUndo;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Rcj
{
    /// <summary>
    /// 视图层人材机单例助手
    /// </summary>
    [ServiceImplAttr(typeof(IJsshRcjViewHelpers), true)]
    public class JsshRcjViewSingletonHelpers : IJsshRcjViewHelpers, IMethodCallbackRefresh
    {
        #region Singleton

        /// <summary>
        /// Backing field for EpLog. It stays null until the first error is logged, and is then
        /// created with GetType(), so a derived class logs under its own runtime type.
        /// </summary>
        private IEpLog _epLog;
        protected virtual IEpLog EpLog => _epLog ?? (_epLog = new EpLog(GetType()));


        private CommonFunctions_STD _commonStd;
        /// <summary>
        /// Fetched once from CommonFunctions_STD.GetInstance on first use. It writes properties by
        /// name, rounds prices, reads precisions, converts taxes and creates the blank RCJ models
        /// sent in refresh events.
        /// </summary>
        protected virtual CommonFunctions_STD CommonStd => _commonStd ?? (_commonStd = CommonFunctions_STD.GetInstance());

        private IJsshRcj _jsshRcjApi;
        /// <summary>
        /// Resolved once through SingletonHelper on first access. Within this class only SetRcjFqTc
        /// reads it, to get the filter that selects the items belonging to a tree.
        /// </summary>
        protected IJsshRcj JsshRcjApi => _jsshRcjApi ?? (_jsshRcjApi = SingletonHelper.GetSingle<IJsshRcj>());

        /// <summary>
        /// Backing field for RcjViewCommon; it is filled on the first read of that property.
        /// </summary>
        private RcjViewCommonFunctions _rcjViewCommon;

        #endregion

        #region IJsshRcjViewHelpers实现
        /// <summary>
        /// 人材机视图公共方法助手集合<see cref="RcjViewCommonFunctions"/>
        /// </summary>
        public virtual RcjViewCommonFunctions RcjViewCommon
        {
            get
            {
                // Created on first access. The Ghfs branch uses its RcjHzEdit and XmRcjEdit to
                // push changes through the item-level edit pipeline.
                if (_rcjViewCommon == null)
                {
                    _rcjViewCommon = RcjViewCommonFunctions.GetInstance();
                }
                return _rcjViewCommon;
            }
        }

        /// <summary>
        /// 方法回调,传入刷新树的工程名称
        /// </summary>
        public Action<string> MethodRefreshAction { get; set; }

        /// <summary>
        /// 设置人材机调整方式
        /// </summary>
        /// <param name="gc">单位工程</param>
        /// <param name="rcjtreeBm">人材机视图树的标识</param>
        /// <param name="tzfs">调整方式</param>
        /// <returns></returns>
        [MethodCallbackRefresh]
        [AutoTestMethod]
        public virtual bool SetRcjTzfs(ZaoJia_GcBase gc, string rcjtreeBm, string tzfs)
        {
            try
            {
                if (gc != null)
                {
                    // A unit project at the JS level records this change under the JsRcjJsfs undo
                    // view; every other level uses UnitProjectRcjView.
                    var undoView = gc.Lb == (byte)EnumHierarchy.JS ? EnumUndoRedoView.JsRcjJsfs : EnumUndoRedoView.UnitProjectRcjView;
                    // Everything inside this using block, including the early returns, runs in one
                    // undo/redo scope labelled with the description. On undo or redo,
                    // TzfsRefreshViewUndoRedoCallBack posts the refresh event and recalculates.
                    using (RcjJsCommon.BeginEditRcjCommonWithUnReDo(gc, "调整方式调整", isRefresh: true, RefreshViewUndoRedoCallBack: TzfsRefreshViewUndoRedoCallBack, undoView: undoView))
                    {
                        Dictionary<string, ListEx<InfoProperty>> dicGcInfo = GlobalZaoJia.ZaoJiaData[gc.ProjectGcGuid].DicInfo[gc.GcGuid];
                        if (!dicGcInfo.Any())
                        {
                            // An empty info table leaves nothing to set. The method returns false
                            // from inside the using block, and the undo scope is still disposed.
                            return false;
                        }
                        // The tree identifier gives two things: the property-group key
                        // (GetRcjTreeKey) and the code prefix (GetRcjTreeBm). The setting searched
                        // for is that prefix followed by RCJTZFS.
                        var propKey = rcjtreeBm.GetRcjTreeKey();

                        if (dicGcInfo.TryGetValue(propKey, out var dicGcInfoValue))
                        {
                            //设置人材机树调整方式
                            var tzfsTData = dicGcInfoValue?.FirstOrDefault(o => o.Bm == $"{rcjtreeBm.GetRcjTreeBm()}RCJTZFS");
                            if (tzfsTData != null)
                            {
                                var oldTzfs = tzfsTData.Value;
                                // The new value and the group key are written first. OnChanging
                                // then receives both the old and the new value, so the change is
                                // reported against gc with both sides known.
                                tzfsTData.Value = tzfs;
                                tzfsTData.Lb = propKey;
                                GlobalData.ChangeFactory.OnChanging(gc, tzfsTData, "Value", oldTzfs, tzfsTData.Value, gc, 0);

                                // IsCached is cleared, and the event carries a freshly created
                                // blank RCJ model with IsRefrehRcj instead of a specific item.
                                // true is returned only after both steps.
                                gc.IsCached = false;
                                GlobalZaoJia.AddDoneData(gc.ProjectGcGuid, gc.GcGuid, new DataEventArgs(CommonStd.CreateModelInstance<ZaoJia_Rcj>(EpDataType.RCJ), EvDataChangingMode.IsRefrehRcj));
                                return true;
                            }
                        }
                    }
                }
                // Reached when gc is null or when the tree's group or setting entry is absent; in
                // those cases no value has been changed.
                return false;
            }
            catch (Exception e)
            {
                EpLog.Error(nameof(SetRcjTzfs), nameof(SetRcjTzfs), e);
                return false;
            }
        }

        /// <summary>
        /// 设置取费
        /// </summary>
        /// <param name="curGc">当前单位工程</param>
        /// <param name="listRcj">人材机模型列表</param>
        /// <param name="rgQf">人工取费</param>
        /// <param name="clQf">材料取费</param>
        /// <param name="jxQf">机械取费</param>
        /// <returns>取费已发生改变的RCJ模型集合</returns>
        [MethodCallbackRefresh]
        [AutoTestMethod]
        public virtual IList<ZaoJia_Rcj> SetRcjQf(ZaoJia_GcBase curGc, List<ZaoJia_Rcj> listRcj, byte? rgQf, byte? clQf, byte? jxQf)
        {
            // Collects items whose fee setting differed from the argument. An item is added once
            // for each differing record, so the result can hold the same item several times.
            IList<ZaoJia_Rcj> listRcjs = new List<ZaoJia_Rcj>();
            // This method has no try/catch of its own. An exception from the loop leaves the using
            // block and reaches the caller.
            using (RcjJsCommon.BeginEditRcjCommonWithUnReDo(curGc, "编辑取费设置", isRefresh: true, RefreshViewUndoRedoCallBack: RefreshViewUndoRedoCallBack))
            {
                foreach (var rcj in listRcj)
                {
                    // A null fee argument means that category is left alone. Items with RcjLb 1, 2
                    // or 3 are skipped when rgQf, clQf or jxQf respectively is null.
                    if (rgQf == null && rcj.RcjLb == 1) //人 
                    {
                        continue;
                    }
                    else if (clQf == null && rcj.RcjLb == 2)
                    {
                        continue;
                    }
                    else if (jxQf == null && rcj.RcjLb == 3)
                    {
                        continue;
                    }
                    List<RcjJsCommon> lstRcjCommons = GetEditRcjCommon(curGc, rcj);
                    if (lstRcjCommons?.Count > 0)
                    {
                        foreach (RcjJsCommon rcjJsCommon in lstRcjCommons)
                        {
                            // Picks the argument that matches the item's RcjLb, and any other
                            // RcjLb gives null. Example: rgQf = 2, an item with RcjLb 1 and a
                            // record with Qf 0. The values differ, so the item is listed and Qf
                            // becomes 2. With a null tempQf, Qf is never written, even when the
                            // item gets listed.
                            byte? tempQf = rcj.RcjLb == 1 ? rgQf : rcj.RcjLb == 2 ? clQf : rcj.RcjLb == 3 ? jxQf : default;
                            if (tempQf != rcjJsCommon.Qf)
                            {
                                listRcjs.Add(rcj); //发生改变的人材机模型集合
                                if (tempQf != null)
                                {
                                    rcjJsCommon.Qf = (byte)tempQf;
                                }
                            }
                        }
                    }
                    // A RefreshRcj event is posted for every item that was not skipped, whether or
                    // not any of its records changed.
                    GlobalZaoJia.AddDoneData(curGc.ProjectGcGuid, curGc.GcGuid, new DataEventArgs(rcj, EvDataChangingMode.RefreshRcj));
                }
            }
            return listRcjs;
        }

        /// <summary>
        /// 设置风险幅度范围
        /// </summary>
        /// <param name="curGc">当前单位工程</param>
        /// <param name="listRcj">人材机列表</param>
        /// <param name="fxfdfw">风险幅度范围文本</param>
        [MethodCallbackRefresh]
        [AutoTestMethod]
        public virtual void SetRcjFxfdfw(ZaoJia_GcBase curGc, List<ZaoJia_Rcj> listRcj, string fxfdfw)
        {
            try
            {
                // A null unit project or a null item list returns before any undo scope is opened.
                if (curGc == null || listRcj == null)
                {
                    return;
                }
                using (RcjJsCommon.BeginEditRcjCommonWithUnReDo(curGc, "编辑风险幅度范围", isRefresh: true, RefreshViewUndoRedoCallBack: RefreshViewUndoRedoCallBack))
                {
                    foreach (var rcj in listRcj)
                    {
                        // Records whose text already matches, as judged by EqualsString, are not
                        // written again.
                        foreach (var jsCommon in GetEditRcjCommon(curGc, rcj))
                        {
                            if (fxfdfw.EqualsString(jsCommon.Fxfdfw))
                            {
                                continue;
                            }
                            jsCommon.Fxfdfw = fxfdfw;
                        }
                        // Posted once per item, even when none of its records were written.
                        GlobalZaoJia.AddDoneData(curGc.ProjectGcGuid, curGc.GcGuid, new DataEventArgs(rcj, EvDataChangingMode.RefreshRcj));
                    }
                }
            }
            catch (Exception e)
            {
                EpLog.Error(nameof(SetRcjFxfdfw), nameof(SetRcjFxfdfw), e);
            }
        }

        /// <summary>
        /// 设置期数
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="lstRcj">人材机模型集合</param>
        /// <param name="qs">期数</param>
        public virtual void SetRcjFq(ZaoJia_GcBase gc, List<ZaoJia_Rcj> lstRcj, int qs)
        {
            try
            {
                // Unlike the other setters in this class, this one opens no undo scope and posts
                // no refresh event; it only rewrites the data.
                if (gc != null && lstRcj?.Count > 0)
                {
                    foreach (var rcj in lstRcj)
                    {
                        var lstRcjCommons = GetEditRcjCommon(gc, rcj);
                        // Only the first record from GetEditRcjCommon is reset. At levels where
                        // several records come back, the others keep their Jqj values and period
                        // tables.
                        var rcjCommon = lstRcjCommons?.FirstOrDefault();
                        if (rcjCommon != null)
                        {
                            // The Jqj pair is reset to the item's own Xxj and HsXxj, and its price
                            // source is cleared, before the period table is rebuilt.
                            rcjCommon.Jqj = rcj.Xxj;
                            rcjCommon.HsJqj = rcj.HsXxj;
                            rcjCommon.JqjJgly = String.Empty;
                            // The period table is replaced, not merged. Keys run from 1 to qs, and
                            // each entry is built by InitFqDataByRcj from the record's CurRcj.
                            // Example: qs = 3 gives keys 1, 2 and 3; qs = 0 or a negative qs
                            // leaves an empty table.
                            rcjCommon.DicFqData = new Dictionary<int, RcjFqCommon>();
                            for (int i = 1; i <= qs; i++)
                            {
                                //制造一些数据
                                rcjCommon.DicFqData.Add(i, RcjJsshExtension.InitFqDataByRcj(gc, rcjCommon.CurRcj));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EpLog.Error(nameof(SetRcjFq), nameof(SetRcjFq), ex);
            }
        }

        /// <summary>
        /// 设置单期多期调差
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="rcjTreeBm">人材机树标识</param>
        /// <param name="isFq">是否分期</param>
        /// <param name="fqData">期数数据</param>
        [MethodCallbackRefresh]
        [AutoTestMethod]
        public virtual void SetRcjFqTc(ZaoJia_GcBase gc, string rcjTreeBm, bool isFq, string fqData)
        {
            try
            {
                if (gc != null)
                {
                    // The undo scope is always tagged JsRcjJsfs here. On undo or redo,
                    // RcjFqTcRefreshViewUndoRedoCallBack posts IsRefrehFq.
                    using (RcjJsCommon.BeginEditRcjCommonWithUnReDo(gc, "单期多期调差", isRefresh: true, RefreshViewUndoRedoCallBack: RcjFqTcRefreshViewUndoRedoCallBack, undoView: EnumUndoRedoView.JsRcjJsfs))
                    {
                        Dictionary<string, ListEx<InfoProperty>> dicGcInfo = GlobalZaoJia.ZaoJiaData[gc.ProjectGcGuid].DicInfo[gc.GcGuid];
                        // This return happens inside the using block, so the scope still closes.
                        // The IsRefrehFq event after the block is not posted on this path.
                        if (!dicGcInfo.Any())
                        {
                            return;
                        }
                        var propKey = rcjTreeBm.GetRcjTreeKey();

                        if (dicGcInfo.TryGetValue(propKey, out var dicGcInfoValue))
                        {
                            //设置人材机树调差数据
                            var fqData1 = dicGcInfoValue?.FirstOrDefault(o => o.Bm == $"{rcjTreeBm.GetRcjTreeBm()}JSFQDATA");
                            // If the tree already has a JSFQDATA entry, it is updated in place and
                            // reported through OnChanging. Otherwise the value is handed to
                            // gc.SetRcjFqData.
                            if (fqData1 != null)
                            {
                                var oldFqData = fqData1.Value;
                                fqData1.Value = fqData;
                                fqData1.Lb = propKey;
                                GlobalData.ChangeFactory.OnChanging(gc, fqData1, "Value", oldFqData, fqData1.Value, gc, 0);
                            }
                            else
                            {
                                gc.SetRcjFqData(rcjTreeBm, fqData.ToString());
                            }
                            //设置人材机树是否调差属性
                            var fq = dicGcInfoValue?.FirstOrDefault(o => o.Bm == $"IS{rcjTreeBm.GetRcjTreeBm()}JSFQ");
                            // The flag is stored as the text of isFq ("True" or "False") under the
                            // code IS + prefix + JSFQ. It follows the same update-or-delegate
                            // pattern as the period data above.
                            if (fq != null)
                            {
                                var oldFq = fq.Value;
                                fq.Value = isFq.ToString();
                                fq.Lb = rcjTreeBm.GetRcjTreeKey();
                                GlobalData.ChangeFactory.OnChanging(gc, fq, "Value", oldFq, fq.Value, gc, 0);
                            }
                            else
                            {
                                gc.SetIsRcjTreeJsFq(rcjTreeBm, isFq.ToString());
                            }
                        }

                        // Items from the unit project's summary list are kept only when the tree's
                        // filter returns true. A null filter or a null list therefore selects
                        // nothing.
                        Func<ZaoJia_Rcj, bool> rcjFilter = JsshRcjApi.GetRcjFilterFunc(gc, rcjTreeBm);
                        var filterRcjList = gc.GetJsshDwgcRcjhzMxList()?.Where(p => rcjFilter?.Invoke(p) == true)?.ToList();
                        if (filterRcjList?.Count > 0)
                        {
                            foreach (var fRcj in filterRcjList)
                            {
                                // For each selected item, the first record's Jqj pair is reset to
                                // the item's Xxj pair. Then every period entry gets Jsj, HsJsj and
                                // JsjTzxs from the item's Xxj, HsXxj and Tzxs, its price source
                                // cleared, and JbJ_F0 and Xxj_Ft set to zero.
                                var tempRcjJsCommon = GetEditRcjCommon(gc, fRcj)?.FirstOrDefault();
                                if (tempRcjJsCommon != null)
                                {
                                    tempRcjJsCommon.Jqj = fRcj.Xxj;
                                    tempRcjJsCommon.HsJqj = fRcj.HsXxj;
                                    tempRcjJsCommon.JqjJgly = String.Empty;
                                    if (tempRcjJsCommon.DicFqData?.Count > 0)
                                    {
                                        foreach (var rcjFqCommon in tempRcjJsCommon.DicFqData.Values)
                                        {
                                            rcjFqCommon.Jsj = fRcj.Xxj;
                                            rcjFqCommon.HsJsj = fRcj.HsXxj;
                                            rcjFqCommon.JsjTzxs = fRcj.Tzxs;
                                            rcjFqCommon.JsjJgly = string.Empty;
                                            rcjFqCommon.JbJ_F0 = 0;
                                            rcjFqCommon.Xxj_Ft = 0;
                                        }
                                    }
                                }
                            }
                        }
                        gc.IsCached = false;
                    }
                    // Posted only after the undo scope has been disposed, and only when gc was
                    // non-null and the info table was not empty.
                    GlobalZaoJia.AddDoneData(gc.ProjectGcGuid, gc.GcGuid, new DataEventArgs(CommonStd.CreateModelInstance<ZaoJia_Rcj>(EpDataType.RCJ), EvDataChangingMode.IsRefrehFq));
                }
            }
            catch (Exception e)
            {
                EpLog.Error(nameof(SetRcjFqTc), nameof(SetRcjFqTc), e);
            }
        }

        /// <summary>
        /// 取消调差
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="listRcj">人材机集合</param>
        [MethodCallbackRefresh]
        [AutoTestMethod]
        public virtual void CancelTc(ZaoJia_GcBase gc, List<ZaoJia_Rcj> listRcj)
        {
            try
            {
                // A null list or a null unit project returns before any undo scope is opened.
                if (listRcj == null || gc == null)
                {
                    return;
                }

                using (RcjJsCommon.BeginEditRcjCommonWithUnReDo(gc, "取消调差", isRefresh: true, RefreshViewUndoRedoCallBack: RefreshViewUndoRedoCallBack))
                {
                    foreach (var rcj in listRcj)
                    {
                        var lstCommons = GetEditRcjCommon(gc, rcj);
                        if (lstCommons?.Count > 0)
                        {
                            // Only records with IsTc set are touched, and IsAutoTc is cleared
                            // together with IsTc.
                            foreach (var rcjJsCommon in lstCommons)
                            {
                                if (rcjJsCommon.IsTc)
                                {
                                    rcjJsCommon.IsTc = false;
                                    rcjJsCommon.IsAutoTc = false;
                                }
                            }
                        }
                        // A CancelTc event is posted for every item in the list, even if none of
                        // its records had IsTc set.
                        GlobalZaoJia.AddDoneData(gc.ProjectGcGuid, gc.GcGuid, new DataEventArgs(rcj, EvDataChangingMode.CancelTc));
                    }
                }
            }
            catch (Exception e)
            {
                EpLog.Error(nameof(CancelTc), nameof(CancelTc), e);
            }
        }

        /// <summary>
        /// 人材机模型集合撤销/重做后的界面刷新方法
        /// </summary>
        /// <param name="changes"></param>
        /// <param name="gc"></param>
        protected virtual void RefreshViewUndoRedoCallBack(IEnumerable<IChange> changes, object gc)
        {
            // The second argument arrives as object; anything other than a ZaoJia_GcBase is
            // ignored.
            if (gc is ZaoJia_GcBase curGc)
            {
                // A change counts as an IsTc change when it is a PropertyChange whose name
                // contains the text IsTc. In that case CancelTc is posted, otherwise RefreshRcj.
                // Either way the event carries a blank RCJ model, not the changed items.
                if (changes?.Any(o => (o as PropertyChange)?.PropertyName?.Contains("IsTc") == true) == true)
                {
                    GlobalZaoJia.AddDoneData(curGc.ProjectGcGuid, curGc.GcGuid, new DataEventArgs(CommonStd.CreateModelInstance<ZaoJia_Rcj>(EpDataType.RCJ), EvDataChangingMode.CancelTc));
                }
                else
                {
                    GlobalZaoJia.AddDoneData(curGc.ProjectGcGuid, curGc.GcGuid, new DataEventArgs(CommonStd.CreateModelInstance<ZaoJia_Rcj>(EpDataType.RCJ), EvDataChangingMode.RefreshRcj));
                }
                // After the event, the project's calculator reruns CalAll for this unit project in
                // RefreshRcj mode.
                GlobalZaoJia.ZaoJiaData[curGc.ProjectGcGuid].Project.Cal.CalAll(curGc.GcGuid, EnumCal.RefreshRcj, false);
            }
        }

        /// <summary>
        /// 人材机调整方式模型集合撤销/重做后的界面刷新方法
        /// </summary>
        /// <param name="changes"></param>
        /// <param name="gc"></param>
        protected virtual void TzfsRefreshViewUndoRedoCallBack(IEnumerable<IChange> changes, object gc)
        {
            // Follows the same pattern as RefreshViewUndoRedoCallBack but always posts
            // IsRefrehRcj. That is the same event SetRcjTzfs posts after a forward edit.
            if (gc is ZaoJia_GcBase curGc)
            {
                GlobalZaoJia.AddDoneData(curGc.ProjectGcGuid, curGc.GcGuid, new DataEventArgs(CommonStd.CreateModelInstance<ZaoJia_Rcj>(EpDataType.RCJ), EvDataChangingMode.IsRefrehRcj));
                GlobalZaoJia.ZaoJiaData[curGc.ProjectGcGuid].Project.Cal.CalAll(curGc.GcGuid, EnumCal.RefreshRcj, false);
            }
        }

        /// <summary>
        /// 人材机调差模型集合撤销/重做后的界面刷新方法
        /// </summary>
        /// <param name="changes"></param>
        /// <param name="gc"></param>
        protected virtual void RcjFqTcRefreshViewUndoRedoCallBack(IEnumerable<IChange> changes, object gc)
        {
            // Always posts IsRefrehFq, the same event SetRcjFqTc posts after a forward edit, and
            // then recalculates in RefreshRcj mode.
            if (gc is ZaoJia_GcBase curGc)
            {
                GlobalZaoJia.AddDoneData(curGc.ProjectGcGuid, curGc.GcGuid, new DataEventArgs(CommonStd.CreateModelInstance<ZaoJia_Rcj>(EpDataType.RCJ), EvDataChangingMode.IsRefrehFq));
                GlobalZaoJia.ZaoJiaData[curGc.ProjectGcGuid].Project.Cal.CalAll(curGc.GcGuid, EnumCal.RefreshRcj, false);
            }
        }

        /// <summary>
        /// 人材机数据编辑，价格形成及对应的界面数据刷新
        /// </summary>
        /// <param name="gc">当前单位工程对象</param>
        /// <param name="rcj">人材机</param>
        /// <param name="qs">期数</param>
        /// <param name="proName">属性名称</param>
        /// <param name="oldValue">属性原始值</param>
        /// <param name="newValue">属性新值</param>
        /// <param name="description">撤销操作描述</param>
        [MethodCallbackRefresh]
        [AutoTestMethod]
        public virtual void JsshRcjJsEdit(ZaoJia_GcBase gc, ZaoJia_Rcj rcj, string qs, string proName, object oldValue, object newValue, string description)
        {
            try
            {
                if (gc != null && rcj != null)
                {
                    // The single item becomes a one-element list, and GetEditParams yields one
                    // parameter per record of that item. proName also serves as the branch
                    // selector in JsshRcjJsCommonEdit.
                    List<RcjEditParams> rcjEditParams = GetEditParams(gc, new List<ZaoJia_Rcj>() { rcj }, qs, proName, oldValue, newValue);
                    if (rcjEditParams?.Count > 0)
                    {
                        JsshRcjJsCommonEdit(gc, rcjEditParams, description, proName, true);
                    }
                }
            }
            catch (Exception e)
            {
                EpLog.Error(nameof(JsshRcjJsEdit), nameof(JsshRcjJsEdit), e);
            }
        }

        /// <summary>
        /// 批量编辑人材机数据，将对数据进行同步，价格形成及对应的界面刷新
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="lstRcj">人材机集合，其中Item1:人材机模型集合，Item2:属性原始值，Item3：属性新值</param>
        /// <param name="qs">期数</param>
        /// <param name="proName">属性名称</param>
        /// <param name="description">撤销操作描述</param>
        /// <param name="isRefresh">是否刷新</param>
        /// <param name="isUndoRedo">是否记录撤销/恢复</param>
        [MethodCallbackRefresh]
        [AutoTestMethod]
        public virtual void JsshRcjJsPlEdit(ZaoJia_GcBase gc, List<Tuple<List<ZaoJia_Rcj>, object, object>> lstRcj, string qs, string proName, string description, bool isRefresh = false, bool isUndoRedo = true)
        {
            try
            {
                // Delegates with no edit action. In the IsTc branch the plain write therefore runs
                // and IsAutoTc ends up false.
                JsshRcjJsPlEditWithOutRefreshViewData(gc, lstRcj, qs, proName, description, isRefresh, null, isUndoRedo);
            }
            catch (Exception e)
            {
                EpLog.Error(nameof(JsshRcjJsPlEdit), nameof(JsshRcjJsPlEdit), e);
            }
        }

        /// <summary>
        /// 批量编辑人材机数据，将对数据进行同步，价格形成及对应的界面刷新，修改参数，以使得处理算法不被调差公式覆盖
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="lstRcj">人材机集合，其中Item1:人材机模型集合，Item2:属性原始值，Item3：属性新值</param>
        /// <param name="qs">期数</param>
        /// <param name="proName">属性名称</param>
        /// <param name="description">撤销操作描述</param>
        /// <param name="isRefresh">是否刷新</param>
        /// <param name="isUndoRedo">是否记录撤销/恢复</param>
        [MethodCallbackRefresh]
        [AutoTestMethod]
        public virtual void JsshRcjJsPlEditWithEditAction(ZaoJia_GcBase gc, List<Tuple<List<ZaoJia_Rcj>, object, object>> lstRcj, string qs, string proName, string description, bool isRefresh = false, bool isUndoRedo = true)
        {
            try
            {
                // This action replaces the plain write: it sets the property by name, then sets
                // IsAutoTc to true, the opposite of the default IsTc path. Only the IsTc branch of
                // JsshRcjJsCommonEditWithOutRefreshViewData calls EditAction, so for any other
                // property name this action never runs.
                Action<object> editAction = (obj) =>
                {
                    if (obj is RcjEditParams editParams)
                    {
                        if (editParams.Obj is RcjJsCommon rcjJsCommon)
                        {
                            CommonStd.SetPropertyValue(rcjJsCommon, editParams.PropName, editParams.NewValue);
                            rcjJsCommon.IsAutoTc = true;
                        }
                    }
                };
                JsshRcjJsPlEditWithOutRefreshViewData(gc, lstRcj, qs, proName, description, isRefresh, editAction, isUndoRedo);
            }
            catch (Exception e)
            {
                EpLog.Error(nameof(JsshRcjJsPlEdit), "JsshRcjJsPlEditWithAction", e);
            }
        }

        /// <summary>
        /// 人材机数据编辑，将对数据进行同步，价格形成及对应的界面不刷新
        /// </summary>
        /// <param name="gc">单位工程</param>
        /// <param name="lstRcj">人材机集合，其中Item1:人材机模型集合，Item2:属性原始值，Item3：属性新值</param>
        /// <param name="qs">期数</param>
        /// <param name="proName">属性名称</param>
        /// <param name="description">撤销操作描述</param>
        /// <param name="isRefresh">是否刷新</param>
        /// <param name="editAction">修改属性后的回调</param>
        /// <param name="isUndoRedo">是否记录撤销/恢复</param>
        public virtual void JsshRcjJsPlEditWithOutRefreshViewData(ZaoJia_GcBase gc, List<Tuple<List<ZaoJia_Rcj>, object, object>> lstRcj, string qs, string proName, string description, bool isRefresh = false, Action<object> editAction = null, bool isUndoRedo = true)
        {
            try
            {
                // Each tuple supplies its own items and its own old and new values, but all tuples
                // share qs and proName. Their parameters are concatenated so the whole batch goes
                // through one call and one branch.
                if (gc != null && lstRcj != null)
                {
                    List<RcjEditParams> lstRcjEditParams = new List<RcjEditParams>();

                    //封装数据
                    foreach (var editRcj in lstRcj)
                    {
                        // A null result from GetEditParams is treated as an empty list. Every
                        // parameter is then given the same editAction, which may be null.
                        List<RcjEditParams> tempRcjEditParams = GetEditParams(gc, editRcj.Item1, qs, proName, editRcj.Item2, editRcj.Item3) ?? new List<RcjEditParams>();
                        tempRcjEditParams?.ForEach(o => o.EditAction = editAction);
                        lstRcjEditParams.AddRange(tempRcjEditParams);
                    }
                    if (lstRcjEditParams?.Count > 0)
                    {
                        // proName is passed as singleProName, so it is the property name that
                        // decides which branch handles the batch.
                        JsshRcjJsCommonEditWithOutRefreshViewData(gc, lstRcjEditParams, description, proName, isUndoRedo);
                    }
                }
            }
            catch (Exception e)
            {
                EpLog.Error(nameof(JsshRcjJsPlEditWithOutRefreshViewData), nameof(JsshRcjJsPlEditWithOutRefreshViewData), e);
            }
        }

        /// <summary>
        /// 获取编辑的参数，需在每次编辑的时候调用
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="lstRcj">人材机集合</param>
        /// <param name="qs">期数</param>
        /// <param name="proName">属性名称</param>
        /// <param name="oldValue">属性原始值</param>
        /// <param name="newValue">属性新值</param>
        /// <returns></returns>
        protected virtual List<RcjEditParams> GetEditParams(ZaoJia_GcBase gc, List<ZaoJia_Rcj> lstRcj, string qs, string proName, object oldValue, object newValue)
        {
            try
            {
                // Every parameter for an item carries the same old and new values and the item as
                // SourceRcj, with one parameter per record. Example: an item with three per-unit
                // records at a UNIT-level gc gives three parameters.
                List<RcjEditParams> lstRcjEditParams = new List<RcjEditParams>();
                if (gc != null && lstRcj != null)
                {
                    foreach (var rcj in lstRcj)
                    {
                        List<RcjJsCommon> lstJsJsCommon = GetEditRcjCommon(gc, rcj);
                        if (lstJsJsCommon != null)
                        {
                            foreach (var jsCommon in lstJsJsCommon)
                            {
                                RcjEditParams rcjEditParams = new RcjEditParams()
                                {
                                    Obj = jsCommon,
                                    OldValue = oldValue,
                                    NewValue = newValue,
                                    PropName = proName,
                                    RcjQs = qs,
                                    SourceRcj = rcj,
                                };
                                // GetEditRcjCommon's default branch adds its lookup result
                                // unchecked, so the list can contain null. Null records are
                                // dropped here.
                                if (jsCommon != null)
                                {
                                    lstRcjEditParams.Add(rcjEditParams);
                                }
                            }
                        }
                    }
                }
                return lstRcjEditParams;
            }
            catch (Exception e)
            {
                EpLog.Error(nameof(GetEditParams), nameof(GetEditParams), e);
                // On failure an empty list is returned, and every caller in this class then does
                // nothing.
                return new List<RcjEditParams>();
            }
        }

        /// <summary>
        /// 人材机编辑通用方法
        /// </summary>
        /// <param name="lstRcjEditParams"></param>
        /// <param name="description">撤销恢复操作描述</param>
        /// <param name="singleProName">语句进行单条属性判断</param>
        /// <param name="isUndoRedo">是否记录撤销/恢复</param>
        [MethodCallbackRefresh]
        public virtual void JsshRcjJsCommonEdit(ZaoJia_GcBase gc, List<RcjEditParams> lstRcjEditParams, string description, string singleProName = "", bool isUndoRedo = true)
        {
            try
            {
                // Forwards the call unchanged to the WithOutRefreshViewData variant, logging any
                // failure under this method's name.
                JsshRcjJsCommonEditWithOutRefreshViewData(gc, lstRcjEditParams, description, singleProName, isUndoRedo);
            }
            catch (Exception e)
            {
                EpLog.Error(nameof(JsshRcjJsCommonEdit), nameof(JsshRcjJsCommonEdit), e);
            }
        }

        /// <summary>
        /// 人材机编辑通用方法，但不刷新界面数据
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="lstRcjEditParams">人材机参数</param>
        /// <param name="description">撤销/恢复操作描述</param>
        /// <param name="singleProName">语句进行单条属性判断</param>
        /// <param name="isUndoRedo">是否记录撤销/恢复</param>
        public virtual void JsshRcjJsCommonEditWithOutRefreshViewData(ZaoJia_GcBase gc, List<RcjEditParams> lstRcjEditParams, string description, string singleProName = "", bool isUndoRedo = true)
        {
            try
            {
                // A null gc or an empty list does nothing. Otherwise singleProName picks the
                // branch, not each parameter's PropName. An empty or unmatched name falls through
                // to the price path under default.
                if (gc != null)
                {
                    if (lstRcjEditParams?.Count > 0)
                    {
                        switch (singleProName)
                        {
                            // Bz values are written by name inside an undo scope with no isRefresh
                            // and no refresh callback, and no done-data event is posted.
                            case "Bz":
                                using (RcjJsCommon.BeginEditRcjCommonWithUnReDo(gc, description))
                                {
                                    foreach (var editParams in lstRcjEditParams)
                                    {
                                        if (editParams.Obj is RcjJsCommon rcjJsCommon)
                                        {
                                            CommonStd.SetPropertyValue(rcjJsCommon, editParams.PropName, editParams.NewValue);
                                        }
                                    }
                                }
                                break;
                            // Only records that are RcjShCommon are written; other record types in
                            // the list are skipped. IsNoAutoASetZjsm is cleared before the value
                            // is set.
                            case "Zjsm":
                            case "XmZjsm":
                                {
                                    using (RcjJsCommon.BeginEditRcjCommonWithUnReDo(gc, description))
                                    {
                                        foreach (var editParams in lstRcjEditParams)
                                        {
                                            if (editParams.Obj is RcjShCommon rcjShCommon)
                                            {
                                                rcjShCommon.IsNoAutoASetZjsm = false;
                                                CommonStd.SetPropertyValue(rcjShCommon, editParams.PropName, editParams.NewValue);
                                            }
                                        }
                                    }
                                }
                                break;
                            // Only decimal values are applied; anything else, such as a boxed
                            // double or a string, is ignored. The value is rounded to the unit
                            // project's PreZCSl precision, passed through RoundWithoutEndZero, and
                            // IsBreakJgSl is set.
                            case "JgSl":
                                using (RcjJsCommon.BeginEditRcjCommonWithUnReDo(gc, description, isRefresh: true))
                                {
                                    foreach (var rcjEdit in lstRcjEditParams)
                                    {
                                        if (rcjEdit.Obj is RcjJsCommon rcj)
                                        {
                                            var val = rcjEdit.NewValue;
                                            if (val is decimal tempJgsl)
                                            {
                                                rcj.JgSl = tempJgsl.Round(gc.GetPrecision("PreZCSl")).RoundWithoutEndZero();
                                                rcj.IsBreakJgSl = true;
                                            }
                                        }
                                    }
                                }
                                break;
                            case "IsTc":
                                #region 选中单条调差
                                // IsTc is read before and after each write. A CancelTc event is
                                // posted only for parameters whose record's IsTc actually changed.
                                // When an EditAction is set, it replaces the plain write entirely.
                                Action tcActions = () =>
                                {
                                    foreach (var rcjEdit in lstRcjEditParams)
                                    {
                                        RcjJsCommon curRcjJsCommon = rcjEdit.Obj as RcjJsCommon;
                                        var oldTcValue = curRcjJsCommon?.IsTc;
                                        if (rcjEdit.EditAction != null)
                                        {
                                            rcjEdit.EditAction(rcjEdit);
                                        }
                                        else
                                        {
                                            if (rcjEdit.Obj is RcjJsCommon rcjJsCommon)
                                            {
                                                CommonStd.SetPropertyValue(rcjJsCommon, rcjEdit.PropName, rcjEdit.NewValue);
                                                // Without an EditAction, a direct edit always clears
                                                // IsAutoTc.
                                                rcjJsCommon.IsAutoTc = false;
                                            }
                                        }
                                        var newTcValue = curRcjJsCommon?.IsTc;
                                        if (oldTcValue != newTcValue)
                                        {
                                            GlobalZaoJia.AddDoneData(gc.ProjectGcGuid, gc.GcGuid, new DataEventArgs(CommonStd.CreateModelInstance<ZaoJia_Rcj>(EpDataType.RCJ), EvDataChangingMode.CancelTc));
                                        }
                                    }
                                };
                                #endregion
                                // With isUndoRedo false, the writes run without an undo scope and
                                // no refresh callback is attached.
                                if (isUndoRedo)
                                {
                                    using (RcjJsCommon.BeginEditRcjCommonWithUnReDo(gc, description, isRefresh: true, RefreshViewUndoRedoCallBack: RefreshViewUndoRedoCallBack))
                                    {
                                        tcActions();
                                    }
                                }
                                else
                                {
                                    tcActions();
                                }
                                break;
                            case "Ghfs":
                                // Set when at least one parameter takes the ordinary path. Those
                                // parameters are collected in lstPtParams and written together
                                // later in a single undo scope.
                                bool isWk = false;//是否发生外扣修改
                                List<RcjEditParams> lstPtParams = new List<RcjEditParams>();
                                foreach (var editParams in lstRcjEditParams)
                                {
                                    // The special path needs both OldValue and NewValue to parse
                                    // as byte and one of them to be 1. Examples: 0→1 and 1→0 take
                                    // it, while 0→2 does not. A value that fails to parse, such as
                                    // null, always sends the parameter to the ordinary path.
                                    if (byte.TryParse(editParams.OldValue?.ToString(), out var oldGhfsValue))
                                    {
                                        if (byte.TryParse(editParams.NewValue?.ToString(), out var newGhfsValue))
                                        {
                                            #region 外扣转固定或固定转外扣
                                            if (oldGhfsValue == (byte)1 || newGhfsValue == (byte)1)
                                            {
                                                // For a split item (IsChaiFen), a change to or from
                                                // 1 is refused. The record's property is set back to
                                                // OldValue and the parameter is skipped.
                                                if (editParams.SourceRcj?.IsChaiFen == true)
                                                {
                                                    CommonStd.SetPropertyValue(editParams.Obj, editParams.PropName, editParams.OldValue);
                                                    continue;
                                                }

                                                // The item-level edit sets IsJg to true exactly when
                                                // the new value is 1.
                                                Action<ZaoJia_Rcj> editAction = o => { o.IsJg = newGhfsValue == 1; };
                                                // The callback receives the decorator and the (old,
                                                // new) tuple passed as subGruopCallBackState. When
                                                // the decorator is an
                                                // AbsRcjEditRefreshZbclDecorator, a handler is
                                                // appended to its EditAction so that each edited
                                                // item also receives the new value through SetGhfs.
                                                Action<object, IRcjAndZbclEdit, object> refreshZbclActions = (gc, editBase, obj) =>
                                                {
                                                    if (obj is Tuple<byte, byte> odlAndNewGhfs)
                                                    {
                                                        if (editBase is AbsRcjEditRefreshZbclDecorator refreshZbcl)
                                                        {
                                                            refreshZbcl.EditAction += o =>
                                                            {
                                                                // For a unit project, the item's own record gets the
                                                                // new value and a RcjWkLdFt event is posted. For a
                                                                // project, every per-unit entry of the first unit
                                                                // project's project-level record is updated, and no
                                                                // event is posted.
                                                                if (gc is ZaoJia_GcBase temGc)
                                                                {
                                                                    o.GetJsshDwgcCommon(temGc).SetGhfs(o, odlAndNewGhfs.Item2);
                                                                    GlobalZaoJia.AddDoneData(temGc.ProjectGcGuid, temGc.GcGuid, new DataEventArgs(o, EvDataChangingMode.RcjWkLdFt));
                                                                }
                                                                else if (gc is ZaoJia_Project project)
                                                                {
                                                                    var jsshXmRcjCommon = o.GetJsshXmRcjCommon(project.GetProjectGcList().FirstOrDefault()).DwgcRcjDictionary;
                                                                    if (jsshXmRcjCommon == null)
                                                                    {
                                                                        return;
                                                                    }
                                                                    jsshXmRcjCommon.ForEach(p => p.Value.SetGhfs(o, odlAndNewGhfs.Item2));
                                                                }
                                                            };
                                                        }
                                                    }
                                                };
                                                // JS-level unit projects go through RcjHzEdit with
                                                // gc; any other level goes through XmRcjEdit with
                                                // the owning project. Afterwards the parameter is
                                                // skipped, so it never reaches lstPtParams.
                                                if (gc.Lb == (byte)EnumHierarchy.JS)
                                                {
                                                    RcjViewCommon.RcjHzEdit.DoingRcjCommonEdits(gc, new List<ZaoJia_Rcj>() { editParams.SourceRcj }, editAction, isOthLd: true, description, subGroupCallback: refreshZbclActions, subGruopCallBackState: new Tuple<byte, byte>(oldGhfsValue, newGhfsValue));
                                                }
                                                else
                                                {
                                                    RcjViewCommon.XmRcjEdit.DoingRcjCommonEdits(gc.GetProject(), new List<ZaoJia_Rcj>() { editParams.SourceRcj }, editAction, isOthLd: true, description, subGroupCallback: refreshZbclActions, subGruopCallBackState: new Tuple<byte, byte>(oldGhfsValue, newGhfsValue));
                                                }
                                                continue;
                                            }
                                            #endregion
                                        }
                                    }
                                    isWk = true;
                                    lstPtParams.Add(editParams);
                                }
                                if (isWk)
                                {
                                    // All ordinary-path writes share this one undo scope with
                                    // RefreshViewUndoRedoCallBack. No done-data event is posted
                                    // from this branch.
                                    using (RcjJsCommon.BeginEditRcjCommonWithUnReDo(gc, description, isRefresh: true, RefreshViewUndoRedoCallBack: RefreshViewUndoRedoCallBack))
                                    {
                                        foreach (var editParams in lstPtParams)
                                        {
                                            if (editParams.Obj is RcjJsCommon rcjJsCommon)
                                            {
                                                CommonStd.SetPropertyValue(rcjJsCommon, editParams.PropName, editParams.NewValue);
                                                // The comparison with false passes only when CurRcj
                                                // exists and its IsZg is false. A null CurRcj gives
                                                // null, which does not equal false.
                                                bool wk = false;
                                                if (wk == rcjJsCommon.CurRcj?.IsZg)
                                                {
                                                    // A new value of 1 with a parsable old value has
                                                    // already taken the special path. This reset of IsTc
                                                    // and IsAutoTc is therefore reached only when
                                                    // OldValue did not parse as a byte.
                                                    if (byte.TryParse(editParams.NewValue?.ToString(), out var temp) && temp == 1)
                                                    {
                                                        rcjJsCommon.IsTc = false;
                                                        rcjJsCommon.IsAutoTc = false;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            default:
                                {
                                    // The tax mode and the project's YgzCsfs setting are read once
                                    // for the whole batch and passed down to every price
                                    // conversion.
                                    var yggs = gc.GetJsfs();
                                    var csfs = gc.Xm?.GetValue("XMGK", "YgzCsfs");
                                    // Starts at 2 and is replaced by each record's precision from
                                    // GetRcjDjPrecision. A record with no CurRcj reuses the value
                                    // left by the previous parameter.
                                    int djPreWei = 2;
                                    using (RcjJsCommon.BeginEditRcjCommonWithUnReDo(gc, description, isRefresh: true, RefreshViewUndoRedoCallBack: RefreshViewUndoRedoCallBack))
                                    {
                                        foreach (var editParams in lstRcjEditParams)
                                        {
                                            if (editParams.Obj is RcjJsCommon rcjJsCommon)
                                            {
                                                if (rcjJsCommon.CurRcj != null)
                                                {
                                                    djPreWei = CommonStd.GetRcjDjPrecision(gc, rcjJsCommon.CurRcj, true);
                                                }
                                            }
                                            // Names listed in ListJqjProperty go to SetJqjEdit,
                                            // which writes the record itself. Every other name
                                            // goes to SetJsjEdit, which writes the selected period
                                            // entries.
                                            if (!IsJqjProperty(editParams.PropName))
                                            {
                                                SetJsjEdit(gc, editParams, yggs, csfs, djPreWei);
                                            }
                                            else
                                            {
                                                SetJqjEdit(gc, editParams, yggs, csfs, djPreWei);
                                            }
                                            // Each parameter posts its own RefreshRcj event, with
                                            // the source item when known and a blank RCJ model
                                            // otherwise. An item with three records therefore
                                            // posts three events.
                                            if (editParams.SourceRcj != null)
                                            {
                                                GlobalZaoJia.AddDoneData(gc.ProjectGcGuid, gc.GcGuid, new DataEventArgs(editParams.SourceRcj, EvDataChangingMode.RefreshRcj));
                                            }
                                            else
                                            {
                                                GlobalZaoJia.AddDoneData(gc.ProjectGcGuid, gc.GcGuid, new DataEventArgs(CommonStd.CreateModelInstance<ZaoJia_Rcj>(EpDataType.RCJ), EvDataChangingMode.RefreshRcj));
                                            }
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                EpLog.Error(nameof(JsshRcjJsCommonEditWithOutRefreshViewData), nameof(JsshRcjJsCommonEditWithOutRefreshViewData), e);
            }
        }

        /// <summary>
        /// 设置计取价通用编辑逻辑
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="rcjEditParams">人材机编辑参数</param>
        /// <param name="jsfs">计税方式</param>
        /// <param name="csfs">舍位方式</param>
        /// <param name="preJe">金额小数位数</param>
        protected virtual void SetJqjEdit(ZaoJia_GcBase gc, RcjEditParams rcjEditParams, string jsfs = "", string csfs = "", int preJe = 2)
        {
            try
            {
                // Only RcjJsCommon targets are handled; anything else is ignored.
                if (rcjEditParams?.Obj is RcjJsCommon jsCommon)
                {
                    switch (rcjEditParams.PropName)
                    {
                        case "Jqj":
                            // The new Jqj must be a decimal. It is rounded by RoundRcjXxj, HsJqj
                            // is derived from it using the item's Tzxs, and the price source is
                            // refilled. When YgzCalTzHsj returns false (tax mode "0"), HsJqj keeps
                            // its old value.
                            if (rcjEditParams.NewValue is decimal currJqj)
                            {
                                jsCommon.Jqj = RoundRcjXxj(gc, jsCommon.CurRcj, currJqj);
                                if (YgzCalTzHsj(jsfs, csfs, preJe, jsCommon.Jqj, jsCommon.CurRcj.Tzxs, out var hsj))
                                {
                                    jsCommon.HsJqj = hsj;
                                }

                                jsCommon.JqjJgly = GetJgly(jsCommon, jsCommon.Jqj);
                            }
                            break;
                        // Mirror of the Jqj case: the tax-inclusive value is rounded and Jqj is
                        // derived back with YgzTzCalCsj. The price source is computed from the
                        // resulting Jqj. Example with tax mode "2": setting HsJqj to 12.5 also
                        // makes Jqj 12.5.
                        case "HsJqj":
                            if (rcjEditParams.NewValue is decimal hsJqj)
                            {
                                jsCommon.HsJqj = RoundRcjXxj(gc, jsCommon.CurRcj, hsJqj);
                                if (YgzTzCalCsj(jsfs, csfs, preJe, jsCommon.HsJqj, jsCommon.CurRcj.Tzxs, out var csj))
                                {
                                    jsCommon.Jqj = csj;
                                }
                                jsCommon.JqjJgly = GetJgly(jsCommon, jsCommon.Jqj);
                            }
                            break;
                        // Other names, such as Qf or Fxfdfw, are written by name with no rounding
                        // and no derived values.
                        default:
                            CommonStd.SetPropertyValue(jsCommon, rcjEditParams.PropName, rcjEditParams.NewValue);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                EpLog.Error(nameof(SetJqjEdit), nameof(SetJqjEdit), e);
            }
        }

        /// <summary>
        /// 设置计算价通用编辑逻辑
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="rcjEditParams">人材机编辑参数</param>
        /// <param name="jsfs">计税方式</param>
        /// <param name="csfs">舍位方式</param>
        /// <param name="preJe">金额小数位数</param>
        protected virtual void SetJsjEdit(ZaoJia_GcBase gc, RcjEditParams rcjEditParams, string jsfs = "", string csfs = "", int preJe = 2)
        {
            try
            {
                if (gc == null)
                {
                    return;
                }
                if (rcjEditParams?.Obj is RcjJsCommon jsCommon)
                {
                    //获取对应的人材机多期信息
                    var tempRcjFqCommons = GetRcjFqCommon(gc, jsCommon, rcjEditParams.RcjQs);
                    // GetRcjFqCommon decides which periods are selected, from the unit project's
                    // level and RcjQs. Every selected period receives the same edit.
                    if (tempRcjFqCommons != null)
                    {
                        foreach (var tempRcjFqCommon in tempRcjFqCommons)
                        {
                            SetJsjProperty(gc, rcjEditParams, tempRcjFqCommon, jsfs, csfs, preJe);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                EpLog.Error(nameof(SetJsjEdit), nameof(SetJsjEdit), e);
            }
        }

        /// <summary>
        /// 设置计算价属性
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="rcjEditParams">人材机编辑参数</param>
        /// <param name="fqCommon">期数数据</param>
        /// <param name="jsfs">计税方式</param>
        /// <param name="csfs">舍位方式</param>
        /// <param name="preJe">金额小数位数</param>
        protected virtual void SetJsjProperty(ZaoJia_GcBase gc, RcjEditParams rcjEditParams, RcjFqCommon fqCommon, string jsfs = "", string csfs = "", int preJe = 2)
        {
            try
            {
                // A null gc or a null period entry returns without writing anything.
                if (gc == null || fqCommon == null)
                {
                    return;
                }
                if (rcjEditParams?.Obj is RcjJsCommon jsCommon)
                {
                    switch (rcjEditParams.PropName)
                    {
                        // The period's own JsjTzxs is used here, not the item's Tzxs as in the Jqj
                        // case. The rounded Jsj drives HsJsj and the period's price source.
                        case "Jsj":
                            if (rcjEditParams.NewValue is decimal currJsj)
                            {
                                fqCommon.Jsj = RoundRcjXxj(gc, jsCommon.CurRcj, currJsj);

                                if (YgzCalTzHsj(jsfs, csfs, preJe, fqCommon.Jsj, fqCommon.JsjTzxs, out var hsj))
                                {
                                    fqCommon.HsJsj = hsj;
                                }

                                fqCommon.JsjJgly = GetJgly(jsCommon, fqCommon.Jsj);
                            }
                            break;
                        // The rounded HsJsj drives Jsj through YgzTzCalCsj. The price source is
                        // then computed from the resulting Jsj, not from HsJsj.
                        case "HsJsj":
                            if (rcjEditParams.NewValue is decimal hsJsj)
                            {
                                fqCommon.HsJsj = RoundRcjXxj(gc, jsCommon.CurRcj, hsJsj);

                                if (YgzTzCalCsj(jsfs, csfs, preJe, fqCommon.HsJsj, fqCommon.JsjTzxs, out var csj))
                                {
                                    fqCommon.Jsj = csj;
                                }
                                fqCommon.JsjJgly = GetJgly(jsCommon, fqCommon.Jsj);
                            }
                            break;
                        // The new factor is stored first, and the global XgClsl setting then
                        // decides which side stays fixed. When XgClsl is set, Jsj stays and HsJsj
                        // is recomputed; otherwise HsJsj stays and Jsj is recomputed. In both
                        // cases the price source is refilled from Jsj.
                        case "JsjTzxs":
                            if (rcjEditParams.NewValue is decimal tzxs)
                            {
                                fqCommon.JsjTzxs = tzxs;
                                if (GlobalZaoJia.gSet.SoftInfo.BasicInfo.XgClsl)
                                {
                                    if (YgzCalTzHsj(jsfs, csfs, preJe, fqCommon.Jsj, fqCommon.JsjTzxs, out var hsj))
                                    {
                                        fqCommon.HsJsj = hsj;
                                    }
                                    fqCommon.JsjJgly = GetJgly(jsCommon, fqCommon.Jsj);
                                }
                                else
                                {
                                    if (YgzTzCalCsj(jsfs, csfs, preJe, fqCommon.HsJsj, fqCommon.JsjTzxs, out var csj))
                                    {
                                        fqCommon.Jsj = csj;
                                    }
                                    fqCommon.JsjJgly = GetJgly(jsCommon, fqCommon.Jsj);
                                }
                            }
                            break;
                        default:
                            //处理光标移动会导致信息价小数位数变化的问题
                            if (rcjEditParams.NewValue is decimal v)
                            {
                                // Decimal JbJ_F0 and Xxj_Ft values are rounded to PreClDj
                                // precision and written back into NewValue itself. Later periods
                                // that receive the same parameter object therefore get the
                                // already-rounded value.
                                if (rcjEditParams.PropName == "JbJ_F0" || rcjEditParams.PropName == "Xxj_Ft")
                                {
                                    rcjEditParams.NewValue = v.Round(gc.GetPrecision("PreClDj")).RoundWithoutEndZero();
                                }
                            }
                            // Any other name is written by name onto the period entry, not onto
                            // the record.
                            CommonStd.SetPropertyValue(fqCommon, rcjEditParams.PropName, rcjEditParams.NewValue);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                EpLog.Error(nameof(SetJsjProperty), nameof(SetJsjProperty), e);
            }
        }

        /// <summary>
        /// 获取人材机期数数据
        /// </summary>
        /// <param name="rcjJsCommon">人材机集合</param>
        /// <param name="fq">期数，1：表示第一期；2-X:表示第2-X期；空：表示默认</param>
        /// <returns></returns>
        protected virtual List<RcjFqCommon> GetRcjFqCommon(ZaoJia_GcBase gc, RcjJsCommon rcjJsCommon, string fq)
        {
            // Filled by SplitFq from the fq text. They stay 0 at every other level, where they are
            // not read.
            int startQf = 0, endQf = 0;
            try
            {
                //获取对应的多期人材机数据
                List<RcjFqCommon> rcjCommons = new List<RcjFqCommon>();
                // At SH_UNIT_COMP level, the periods come from the fq text: keys from startQf to
                // endQf inclusive, with absent keys skipped. If SplitFq returns false, nothing is
                // selected.
                if (gc?.Lb == (byte)EnumHierarchy.SH_UNIT_COMP)
                {
                    if (rcjJsCommon != null)
                    {
                        if (rcjJsCommon.DicFqData?.Count > 0)
                        {
                            if (fq.SplitFq(ref startQf, ref endQf))
                            {
                                for (int i = startQf; i <= endQf; i++)
                                {
                                    if (rcjJsCommon.DicFqData.TryGetValue(i, out var tempJsCommon))
                                    {
                                        rcjCommons.Add(tempJsCommon);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // At every other level fq is ignored and keys 1..Count are taken. Example:
                    // keys 1, 2 and 3 give all three; keys 1, 2 and 5 give only 1 and 2, because
                    // the loop stops at Count = 3.
                    if (rcjJsCommon != null)
                    {
                        if (rcjJsCommon.DicFqData?.Count > 0)
                        {
                            for (int i = 1; i <= rcjJsCommon.DicFqData?.Count; i++)
                            {
                                if (rcjJsCommon.DicFqData.TryGetValue(i, out var tempJsCommon))
                                {
                                    rcjCommons.Add(tempJsCommon);
                                }
                            }
                        }
                    }
                }
                return rcjCommons;
            }
            catch (Exception e)
            {
                EpLog.Error(nameof(GetRcjFqCommon), nameof(GetRcjFqCommon), e);
                return new List<RcjFqCommon>();
            }
        }


        /// <summary>
        /// 获取当前编辑人材机项目
        /// </summary>
        /// <param name="rcj"></param>
        public virtual List<RcjJsCommon> GetEditRcjCommon(ZaoJia_GcBase gc, ZaoJia_Rcj rcj, int mode = 0)
        {
            try
            {
                List<RcjJsCommon> lstRcjCommons = new List<RcjJsCommon>();

                // A null gc or a null item gives an empty list.
                if (gc != null && rcj != null)
                {
                    // Any mode above 0 gathers every per-unit record of the item's project-level
                    // record: UNIT uses GetJsCommon, SH_PROJ uses GetSsCommon and SH_UNIT_COMP
                    // uses GetShCommon. Any other level returns an empty list in this mode.
                    if (mode > 0) //获取全部
                    {
                        switch (gc.Lb)
                        {
                            case (byte)EnumHierarchy.UNIT:
                                {
                                    if (rcj.GetJsCommon() is XmRcjJsCommon commonInfo)
                                    {
                                        commonInfo.DwgcRcjDictionary?.Values.ForEach(o => { lstRcjCommons.Add(o); });
                                    }
                                }
                                break;
                            case (byte)EnumHierarchy.SH_PROJ:
                                {
                                    if (rcj.GetSsCommon() is XmRcjShCommon commonInfo)
                                    {
                                        commonInfo.DwgcRcjDictionary?.Values.ForEach(o => { lstRcjCommons.Add(o); });
                                    }
                                }
                                break;
                            case (byte)EnumHierarchy.SH_UNIT_COMP:
                                {
                                    if (rcj.GetShCommon() is XmRcjShCommon commonInfo)
                                    {
                                        commonInfo.DwgcRcjDictionary?.Values.ForEach(o => { lstRcjCommons.Add(o); });
                                    }
                                }
                                break;
                        }

                    }
                    else
                    {
                        // With the default mode 0, UNIT and SH_PROJ use gc.IsJs() to choose
                        // between the JS and SH project-level records, and all of that record's
                        // per-unit records are returned.
                        switch (gc.Lb)
                        {
                            case (byte)EnumHierarchy.UNIT:
                            case (byte)EnumHierarchy.SH_PROJ:
                                if (gc.IsJs())
                                {
                                    if (rcj.GetJsCommon() is XmRcjJsCommon commonInfo)
                                    {
                                        commonInfo.DwgcRcjDictionary?.Values.ForEach(o => { lstRcjCommons.Add(o); });
                                    }
                                }
                                else
                                {
                                    if (rcj.GetShCommon() is XmRcjShCommon commonInfo)
                                    {
                                        commonInfo.DwgcRcjDictionary?.Values.ForEach(o => { lstRcjCommons.Add(o); });
                                    }
                                }
                                break;
                            // Any other level returns exactly one entry: the item's own record for
                            // this gc, which may be null.
                            default:
                                lstRcjCommons.Add(gc.IsJs() ? rcj.GetJsDwgcCommon(gc) : rcj.GetShDwgcCommon(gc));
                                break;
                        }

                    }
                }
                return lstRcjCommons;
            }
            catch (Exception e)
            {
                EpLog.Error(nameof(GetEditRcjCommon), "GetRcjJsCommon", e);
                return new List<RcjJsCommon>();
            }
        }

        /// <summary>
        /// 判断人材机属性是否相等
        /// </summary>
        /// <param name="gc">单位工程</param>
        /// <param name="cloneRcj">克隆的人材机副本</param>
        /// <param name="rcj">当前人材机属性</param>
        /// <returns>两个人材机相等返回True，否则返回False</returns>
        public virtual bool IsEqualRcj(ZaoJia_GcBase gc, ZaoJia_Rcj cloneRcj, ZaoJia_Rcj rcj, bool isMatchHsXxj)
        {
            try
            {
                // Returns true when gc is null or when either item has no record for gc, so a
                // missing record counts as equal. IsEquals decides, with isMatchHsXxj passed
                // through, only when both records exist. An exception returns false.
                if (gc != null)
                {
                    var one = cloneRcj?.GetJsshDwgcCommon(gc);
                    if (one != null)
                    {
                        var two = rcj?.GetJsshDwgcCommon(gc);
                        if (two != null)
                        {
                            return one.IsEquals(two, isMatchHsXxj);
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                EpLog.Error(nameof(IsEqualRcj), nameof(IsEqualRcj), e);
                return false;
            }
        }

        /// <summary>
        /// 计算人材机造价数据
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="rcjJsCommon">人材机数据</param>
        public virtual void CalRcj(ZaoJia_GcBase gc, RcjJsCommon rcjJsCommon)
        {
            //基类不实现
        }


        /// <summary>
        /// 人材机表同步二四定额测试数据
        /// </summary>
        /// <param name="args"></param>
        public virtual void EditDezcRcj(EditEndedArgs args)
        {
            try
            {
                if (args != null)
                {
                    // Only JS-level unit projects are synchronised; anything else is ignored.
                    if (args.GcFunc?.Gc?.IsJs() == true)
                    {
                        var gc = args.GcFunc.Gc;
                        // The current row must hold at least two elements, with the item at index
                        // 1; otherwise the edit is ignored.
                        if (!args.GetCurrentItem(out object[] rowObj) || rowObj == null || rowObj.Length <= 1)
                        {
                            return;
                        }

                        if (rowObj[1] is ZaoJia_Rcj zj_rcj)
                        {
                            string propName = args.PropertyName;
                            switch (propName)
                            {
                                // Only Xxj and HsXxj edits are synchronised, with isXm false, so
                                // CalRcj receives the unit project itself.
                                case "Xxj":
                                case "HsXxj":
                                    TongBuEditJs(gc, zj_rcj, args.PropertyName, false);
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                EpLog.Error(nameof(EditDezcRcj), nameof(EditDezcRcj), e);
            }
        }

        /// <summary>
        /// 人材机表同步测试数据
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="editmodel"></param>
        /// <param name="propname"></param>
        /// <param name="newvalue"></param>
        public virtual void TrimRcjEditModel(ZaoJia_GcBase obj, IRcjAndZbclEdit<ZaoJia_Rcj> editmodel, string propname, object newvalue)
        {
            try
            {
                if (obj != null)//单位工程
                {
                    if (obj.IsJs() || obj.IsSh())
                    {
                        // Nothing runs at this point. For Xxj, HsXxj and Tzxs, a handler is
                        // appended to editmodel.EditAction, and it runs TongBuEditJs for each item
                        // when the edit model later applies the edit. Each call appends a further
                        // handler.
                        if (editmodel != null && !string.IsNullOrEmpty(propname))
                        {
                            switch (propname)
                            {
                                case "Xxj":
                                case "HsXxj":
                                case "Tzxs":
                                    editmodel.EditAction += o => TongBuEditJs(obj, o, propname, false);
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                EpLog.Error(nameof(TrimRcjEditModel), nameof(TrimRcjEditModel), e);
            }
        }

        /// <summary>
        /// 人材机表同步测试数据
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="editmodel"></param>
        /// <param name="propname"></param>
        /// <param name="newvalue"></param>
        public virtual void TrimRcjEditModel(ZaoJia_Project obj, IRcjAndZbclEdit<ZaoJia_Rcj> editmodel, string propname, object newvalue)
        {
            try
            {
                if (obj != null)
                {
                    if (obj.IsJs() || obj.IsSh())
                    {
                        if (editmodel != null && !string.IsNullOrEmpty(propname))
                        {
                            switch (propname)
                            {
                                case "Xxj":
                                case "HsXxj":
                                case "Tzxs":
                                    editmodel.EditAction += o =>
                                    {
                                        // For each edited item, the handler finds the project's
                                        // unit projects whose GId is a key in that item's per-unit
                                        // dictionary for that unit project. Each match is
                                        // synchronised with isXm true, so CalRcj receives the unit
                                        // project's Xm.
                                        var tempSets = obj.GetProjectGcList()?.Where(p => o.GetJsshXmRcjCommon(p)?.DwgcRcjDictionary?.ContainsKey(p.GId) == true).ToList();
                                        if (tempSets?.Count > 0)
                                        {
                                            foreach (var set in tempSets)
                                            {
                                                TongBuEditJs(set, o, propname, true);
                                            }
                                        }
                                    };
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                EpLog.Error(nameof(ZaoJia_Project), nameof(ZaoJia_Project), e);
            }
        }

        /// <summary>
        /// 订阅DoingEdits操作，在人材机批量编辑的时候，进行部分操作处理
        /// </summary>
        /// <param name="changes"></param>
        /// <param name="root"></param>
        public void DoingEditsUndoRedoCallBack(IEnumerable<IChange> changes, ISupportsUndo root)
        {
            try
            {
                if (root is ZaoJia_GcBase gc)
                {
                    if (gc.IsJs() || gc.IsSh())
                    {
                        // Each change whose Target is a ZaoJia_Rcj posts a DoingEdits event for
                        // that item; other targets are skipped. With a null or empty change set,
                        // one RefreshRcj event with a blank model is posted instead.
                        if (changes != null && changes.Count() > 0)
                        {
                            foreach (var dynamicPropertyChange in changes)
                            {
                                if (dynamicPropertyChange.Target is ZaoJia_Rcj rcj)
                                {
                                    GlobalZaoJia.AddDoneData(gc.ProjectGcGuid, gc.GcGuid, new DataEventArgs(rcj, EvDataChangingMode.DoingEdits));
                                }
                            }
                        }
                        else
                        {
                            GlobalZaoJia.AddDoneData(gc.ProjectGcGuid, gc.GcGuid, new DataEventArgs(CommonStd.CreateModelInstance<ZaoJia_Rcj>(EpDataType.RCJ), EvDataChangingMode.RefreshRcj));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                EpLog.Error(nameof(DoingEditsUndoRedoCallBack), nameof(DoingEditsUndoRedoCallBack), e);
            }

        }

        /// <summary>
        /// Copies the item's Xxj, HsXxj and Jgly into the Jqj, HsJqj and JqjJgly of the item's
        /// record for gc, then calls CalRcj. CalRcj receives gc.Xm when isXm is true and gc
        /// otherwise. CalRcj is empty in this class, so any recalculation comes from an override.
        /// </summary>
        protected virtual void TongBuEditJs(ZaoJia_GcBase gc, ZaoJia_Rcj rcj, string propname, bool isXm)
        {
            try
            {
                if (gc != null && !string.IsNullOrEmpty(propname))
                {
                    if (rcj.GetJsshDwgcCommon(gc) is RcjJsCommon tempJSCommon)
                    {
                        tempJSCommon.Jqj = rcj.Xxj;
                        tempJSCommon.HsJqj = rcj.HsXxj;
                        tempJSCommon.JqjJgly = rcj.Jgly;
                        CalRcj(isXm ? gc.Xm : gc, tempJSCommon);
                    }
                }
            }
            catch (Exception e)
            {
                EpLog.Error(nameof(TongBuEditJs), nameof(TongBuEditJs), e);
            }
        }

        #endregion

        #region 其他方法

        /// <summary>
        /// 一个税率计算人材机本期
        /// </summary>
        /// <param name="jsfs">计税方式</param>
        /// <param name="csfs">取价方式</param>
        /// <param name="preJe">人材机造价小数</param>
        /// <param name="hsj">含税价</param>
        /// <param name="tzxs">调整系数</param>
        /// <param name="csj">人材机造价</param>
        /// <returns></returns>
        public virtual bool YgzTzCalCsj(string jsfs, string csfs, int preJe, decimal hsj, decimal tzxs, out decimal csj)
        {
            // csj starts at 0, so a false result leaves it at 0. Callers assign it only when true
            // is returned.
            csj = default(decimal);
            try
            {
                #region 一税率 or 三税率 计算
                // The tax mode decides the result. "2" returns hsj unchanged, "0" returns false,
                // and any other value, null included, converts through GetCsj with tzxs, csfs and
                // preJe. Example: jsfs "2" and hsj 12.5 give csj 12.5 and true.
                if (jsfs != "0" && jsfs != "2")
                {
                    csj = CommonStd.GetCsj(hsj, tzxs, csfs, preJe);
                    return true;
                }
                else if ("2".Equals(jsfs))
                {
                    csj = hsj;
                    return true;
                }
                else
                {
                    return false;
                }
                #endregion
            }
            catch (Exception e)
            {
                EpLog.Error(nameof(YgzTzCalCsj), nameof(YgzTzCalCsj), e);
                return true;
            }
        }

        /// <summary>
        /// 一个税率计算本期
        /// </summary>
        /// <param name="jsfs">计税方式</param>
        /// <param name="csfs">取价方式</param>
        /// <param name="preJe">人材机造价小数</param>
        /// <param name="csj">人材机造价</param>
        /// <param name="tzxs">调整系数</param>
        /// <param name="hsj">含税价</param>
        /// <returns></returns>
        public virtual bool YgzCalTzHsj(string jsfs, string csfs, int preJe, decimal csj, decimal tzxs, out decimal hsj)
        {
            hsj = default(decimal);
            try
            {
                #region 一税率 or 三税率 计算
                // Mirror of YgzTzCalCsj: "0" gives false, "2" copies csj, and anything else, null
                // included, calls GetHsj. Callers store hsj only on true, so under mode "0" the
                // tax-inclusive side keeps its previous value.
                if (jsfs == "0")
                {
                    return false;
                }
                else if (jsfs == "2")
                {
                    hsj = csj;
                }
                else
                {
                    hsj = CommonStd.GetHsj(csj, tzxs, csfs, preJe);
                }
                return true;
                #endregion
            }
            catch (Exception e)
            {
                EpLog.Error(nameof(YgzCalTzHsj), nameof(YgzCalTzHsj), e);
                return true;
            }
        }

        /// <summary>
        /// 判空置换一个税率
        /// </summary>
        /// <param name="obj">单位工程或项目</param>
        /// <param name="rcj">人材机对象</param>
        /// <param name="value">人材机单价</param>
        /// <returns>一个税率的舍位价</returns>
        public virtual decimal RoundRcjXxj<T>(T obj, ZaoJia_Rcj rcj, decimal value)
        {
            try
            {
                // A unit project rounds with its own settings. A project rounds with its first
                // unit project, which is null when the list is empty or null. Any other type, or
                // an exception, returns 0, and callers store that 0 as the price.
                if (obj is ZaoJia_GcBase gc)
                {
                    return CommonStd.RoundRcjXxj(gc, rcj, value);
                }
                else if (obj is ZaoJia_Project project)
                {
                    return CommonStd.RoundRcjXxj(project.GetProjectGcList()?.FirstOrDefault(), rcj, value);
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception e)
            {
                EpLog.Error(nameof(RoundRcjXxj), nameof(RoundRcjXxj), e);
                return 0;
            }
        }

        private List<string> _listJqjProperty;
        /// <summary>
        /// Built once on first read. Names in this list are written onto the record itself by
        /// SetJqjEdit; any other name, such as Jsj, HsJsj or JsjTzxs, is treated as a period field.
        /// The match is case-sensitive.
        /// </summary>
        protected virtual List<string> ListJqjProperty => _listJqjProperty ?? (_listJqjProperty = new List<string>() { "Ghfs", "IsTc", "Qf", "Bz", "Fxfdfw", "JgSl", "Jqj", "HsJqj", "JqjJgly", "JqjFdl", "IsBreakJgSl", "Zjsm" });

        /// <summary>
        /// 获取对应的人材机属性字段是否为计取价的属性字段，true是，false不是
        /// </summary>
        /// <param name="property">计取价属性字段</param>
        public virtual bool IsJqjProperty(string property)
        {
            try
            {
                // A null property name is not in the list, so the result is false.
                return ListJqjProperty?.Contains(property) == true;
            }
            catch { return false; }
        }

        protected string GetJgly(RcjJsCommon rcjJsCommon, decimal csj)
        {
            try
            {
                string jgly = "";
                // Needs a non-null record with a non-null CurRcj; otherwise the result is the
                // empty string.
                if (rcjJsCommon is { CurRcj: { } rcj })
                {
                    // Items that meet this condition get the fixed 自行询价 text only when the price
                    // is non-zero. All other items depend only on IsChaiFen and never on the
                    // price. Example: RcjLb 2, RcjLbMx 1 and price 0 give an empty string, while
                    // RcjLb 1, not split, price 0 gives the fixed text.
                    if ((rcj.RcjLb == 2 && (rcj.RcjLbMx == 1 || rcj.RcjLbMx == 2)) || rcj.IsBcRcj)//材料或半成品费，或者是空调风管板材
                    {
                        jgly = csj != 0 ? "自行询价" : "";
                    }
                    else
                    {
                        jgly = !rcj.IsChaiFen ? "自行询价" : "";
                    }
                }
                return jgly;
            }
            catch (Exception e)
            {
                EpLog.Error(nameof(GetJgly), nameof(GetJgly), e);
                return "";
            }
        }
        #endregion

    }
}
