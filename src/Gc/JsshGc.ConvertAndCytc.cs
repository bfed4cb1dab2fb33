/*
 * Runs standard budget operations under a scoped property-inject configuration, converts a project
 * between its Js and Sh forms, adds sub-projects to a project tree, and switches a project's Cytc
 * flag together with the IsTc flags of its Rcj records. Each public method resolves or receives a
 * ZaoJia_GcBase and hands the work to helpers such as YssStd, ImportProjectHelper and
 * JsToShProjectHelper. The Cytc methods run the same sequence: compare with GetCytc, update Rcj
 * IsTc in the Js or Sh common chosen by IsJs, set the flag on the matching expand, report it
 * through ChangeFactory.OnChanging, queue refresh data with AddDoneData, then recalculate with
 * CalAll. ChangeGcToSh calls ChangeGcToJs first when the project is not Js, so Sh conversion
 * always starts from a Js project.
 */
using static Alvorio.NetCore.Factory.GlobalData;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Models;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Communication;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand.Options;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.PropertyInject;
using MonitoredUndo;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc;

/// <summary>
/// 技术审核工程类
/// </summary>
public partial class JsshGc : IJsshGc
{
    /// <summary>
    /// 在清单调差弹框情况下新增单位工程下定额看行
    /// </summary>
    /// <param name="Bh"></param>
    /// <param name="Mc"></param>
    /// <param name="Dw"></param>
    /// <param name="_IsDlf"></param>
    /// <returns></returns>
    public ZaoJia_GC_Zhys InsertBcDeWhenSelectQd_ForGcState(ZaoJia_GcBase gc, ZaoJia_GC_Zhys newDingE, ZaoJia_GC_Zhys selZhys, string Bh, string Mc, string Dw, bool _IsDlf, List<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>> dlfdezcRcj)
    {
        // The default config is taken and its zhys factory replaced, so zhys property changes
        // inside the scope use ZhysPropertyInjectCore built from the Js common when IsJs,
        // otherwise from the Sh common cast to ZhysJsCommon; that cast throws if the Sh common is
        // not a ZhysJsCommon.
        var config = gc.GetDefaultPropertyConfig();
        //变更为自定义的config
        config.CreateZhysPropertyChangeFunc = (zhys) => gc.IsJs() ? new ZhysPropertyInjectCore(gc, zhys, zhys.GetJsCommon(), true) : new ZhysPropertyInjectCore(gc, zhys, (ZhysJsCommon)zhys.GetShCommon(false), true);
        // The config applies only to the call inside this block, and the scope object is disposed
        // even when the block returns or throws.
        using (gc.UsingPropertyInjectConfig(config))
        {
            YssStd.InsertBcDeWhenSelectQd_ForCall(gc, newDingE, selZhys, Bh, Mc, Dw, _IsDlf, dlfdezcRcj);
            // Returns the caller's own newDingE instance, not a value produced by the call.
            return newDingE;
        }
    }

    public virtual void SetDeQByQd_ForGcState(string gcGuid, ZaoJia_GC_Zhys selZhys)
    {
        var gc = ComStd.Gc(gcGuid);
        // Same zhys factory override as InsertBcDeWhenSelectQd_ForGcState, but the project is
        // looked up by guid.
        var config = gc.GetDefaultPropertyConfig();
        //变更为自定义的config
        config.CreateZhysPropertyChangeFunc = (zhys) => gc.IsJs() ? new ZhysPropertyInjectCore(gc, zhys, zhys.GetJsCommon(), true) : new ZhysPropertyInjectCore(gc, zhys, (ZhysJsCommon)zhys.GetShCommon(false), true);
        using (gc.UsingPropertyInjectConfig(config))
        {
            YssStd.SetDeQByQd_ForCall(gcGuid, selZhys);
        }
    }

    public virtual List<ZaoJia_GC_Zhys> InsertDelQddeToYss(string gcGuid, List<int> lstId, int selYssId, bool isFbfx)
    {
        var gc = ComStd.Gc(gcGuid);
        // An unknown guid yields null, so callers must handle a null list.
        if (gc is null)
        {
            return null;
        }
        // Uses the project's current config as is, without the zhys factory override used above.
        using (gc.UsingPropertyInjectConfig(gc.GetPropertyConfig()))
        {
            return YssStd.InsertDelQddeToYss(gcGuid, lstId, selYssId, isFbfx);
        }
    }

    /// <summary>
    /// 由预算工程转概算或预算
    /// </summary>
    /// <param name="gcBase">预算工程</param>
    /// <param name="jsLx">转成预算还是概算</param>
    public void ChangeGcToJs(ZaoJia_GcBase gcBase, int jsLx = 0)
    {
        // JsLx is written before the check, so an already-Js project still records the new type
        // but is neither converted nor recalculated.
        gcBase.GetJsExpand().JsLx = jsLx;
        if (!gcBase.IsJs())
        {
            // The third argument is jsLx == 0, so jsLx 0 passes true and any other value passes
            // false.
            ImportProjectHelper.YsGcToJs(gcBase, true, jsLx == 0, false);
            // Full recalculation runs after conversion, because converted data is not recalculated
            // otherwise.
            gcBase.GetProject().Cal.CalAll(gcBase.GcGuid, EnumCal.四算, false);
        }
    }

    /// <summary>
    /// 由结算项目转上海结算项目
    /// </summary>
    /// <param name="jsProject">结算项目</param>
    /// <returns>生成的上海结算项目</returns>
    public ZaoJia_Project ChangeJsToSh(ZaoJia_Project jsProject, JsDataToShOptions options)
    {
        return JsToShProjectHelper.JsSaveAsSh(jsProject, options);
    }

    /// <summary>
    /// 由预算\概算工程转概算\预算\上海结算
    /// </summary>
    /// <param name="gcBase">预算\概算工程</param>
    /// <param name="jsLx">转成预算还是概算</param>
    /// <param name="options">转换选项</param>
    public void ChangeGcToSh(ZaoJia_GcBase gcBase, int jsLx = 0, JsDataToShOptions options = null)
    {
        // As in ChangeGcToJs, JsLx is stored even when the project is already Sh and nothing else
        // happens.
        gcBase.GetShExpand().JsLx = jsLx;
        if (!gcBase.IsSh())
        {
            if (!gcBase.IsJs())
            {
                // This also sets the Js expand's JsLx to the same jsLx.
                ChangeGcToJs(gcBase, jsLx);
            }
            if (options == null)
            {
                // A null options argument falls back to SsAndSh.
                options = JsDataToShOptions.SsAndSh;
            }
            // The Sh expand's state is set before JsGcToSh runs.
            gcBase.GetShExpand().SetCurrentDbShState(EnumDbShState.Jssh_DbSn);
            JsToShProjectHelper.JsGcToSh(gcBase, options);
        }
    }

    /// <summary>
    /// 创建结算单项工程(计价程序）
    /// </summary>
    /// <param name="projectGuid"></param>
    /// <param name="name"></param>
    /// <param name="jsLx"></param>
    /// <param name="InsertIndex"></param>
    /// <returns></returns>
    public ZaoJia_GcBase CreateJsDxGc(string projectGuid, string name, int jsLx, int InsertIndex = -1)
    {
        var data = GlobalZaoJia.ZaoJiaData[projectGuid];
        var newGcBase = YsToJsProjectHelper.CreateDxgcByName(data, name, jsLx);
        // Out-of-range indexes append; with three items, index 1 inserts at position 1, while -1,
        // 3 or 7 add at the end.
        if (InsertIndex < 0 || InsertIndex > data.LstXmTree.Count - 1)
        {
            data.LstXmTree.Add(newGcBase);
        }
        else
        {
            data.LstXmTree.Insert(InsertIndex, newGcBase);
        }
        return newGcBase;
    }

    /// <summary>
    /// 参与调差相关处理结束
    /// </summary>
    /// <param name="gc"></param>
    /// <param name="isCytc"></param>
    /// <returns></returns>
    [MethodCallbackRefresh]
    [AutoTestMethod]
    public virtual ReturnInfo CytcEditEnding(ZaoJia_GcBase gc, bool isCytc)
    {
        ReturnInfo info = new ReturnInfo();
        // Status starts as error, so every early return reports failure and only the final step
        // sets success.
        info.Statu = ReturnInfo.ErrorCode;
        if (gc is null)
        {
            info.Msg = "没有需要参与调差的工程";
            return info;
        }
        EnumUndoRedoView viewUndo = EnumUndoRedoView.任务中心;
        // Property-path prefixes for change records; rcjJsonName is passed to the Rcj helpers as
        // their path prefix, and both switch to the Sh expands when the project is not Js.
        string rcjNameBefore = "ExpandModel[GcJsExpand].";
        string rcjJsonName = "ExpandModel[RcjJsExpand].DataDictionary[Js].";
        bool isJs = gc.IsJs();
        if (!isJs)
        {
            rcjNameBefore = "ExpandModel[GcShExpand].";
            rcjJsonName = "ExpandModel[RcjShExpand].DataDictionary[Sh].";
        }
        // Changes made in this block are grouped into one undo batch with CytcCallBack; the early
        // return below still disposes the batch.
        using (var batch = new UndoBatch(gc, "设置参与调差", gc.ProjectGcGuid, gc.GcGuid, CytcCallBack, viewUndo))
        {            
            // Nothing changes when the flag already matches, and an error status is returned with
            // that message.
            bool cytcBefore = GetCytc(gc);
            if (cytcBefore == isCytc)
            {
                info.Msg = "工程无需修改";
                return info;
            }
            //处理进场单位汇总
            SingletonHelper.GetSingle<IJsshGchz>().DealJcDwhz(gc, isCytc);
            // ToList copies the summary list, so the helpers iterate a separate list.
            var sysrcj = gc.GetJsshDwgcRcjhzMxList()?.ToList();
            if (isCytc)
            {
                // Setting the flag marks only Rcj records tied to flagged contract projects, while
                // clearing it resets every Rcj whose IsTc differs.
                SetIsTcToTrue_For_Rcj(gc, isJs, sysrcj, isCytc, rcjJsonName);
            }
            else
            {
                SetIsTcToFalse_For_Rcj(gc, sysrcj, isCytc, rcjJsonName);
            }

            if (isJs)
            {
                gc.GetJsExpand().Cytc = isCytc;
            }
            else
            {
                gc.GetShExpand().Cytc = isCytc;
            }
            // The project flag change is recorded with old and new values after the Rcj changes.
            ChangeFactory.OnChanging(gc, gc, rcjNameBefore + "Cytc", cytcBefore, isCytc);
            // Entries typed Gc and Rcj are queued with UndoRedo change type for both kinds of
            // data.
            GlobalZaoJia.AddDoneData(gc.ProjectGcGuid, gc.GcGuid, new DataEventArgs(ComStd.CreateModelInstance<ZaoJia_GcBase>(EpDataType.Gc), EnumChangeType.UndoRedo));
            GlobalZaoJia.AddDoneData(gc.ProjectGcGuid, gc.GcGuid, new DataEventArgs(ComStd.CreateModelInstance<ZaoJia_Rcj>(EpDataType.Rcj), EnumChangeType.UndoRedo));
            // Recalculation runs inside the batch, after all flags are set.
            GlobalZaoJia.ZaoJiaData[gc.ProjectGcGuid].Project.Cal.CalAll(gc.GcGuid, EnumCal.四算, false);
            info.Statu = ReturnInfo.RightCode;
            info.Msg = "操作成功";
        }
        return info;
    }

    /// <summary>
    /// Collects GIds of projects where IsHt is true, then sets IsTc on each Rcj whose
    /// DwgcRcjDictionary has an entry keyed by one of those GIds with IsTc true; with entries {A:
    /// true, B: false}, list [B] leaves it unchanged and list [A] sets it.
    /// </summary>
    private void SetIsTcToTrue_For_Rcj(ZaoJia_GcBase gc, bool isJs, IList<ZaoJia_Rcj> rcjList, bool isCytc, string rcjNameBefore)
    {
        var data = gc.GetProjectGcList();
        //需要参与调差的工程列表
        var tcGcList = data?.Where(o => o.IsHt()).Select(o => o.GId).ToList() ?? new List<string>();
        foreach (var rcj in rcjList)
        {
            //遍历每个单位工程下是否存在参与调差的情况
            var dwgcRcjDictionary = rcj.GetJsshXmRcjCommon(gc)?.DwgcRcjDictionary;
            bool isTc = false;
            // A missing dictionary is treated as empty, so that Rcj is skipped.
            foreach (var item in dwgcRcjDictionary ?? new Dictionary<string, RcjJsCommon>())
            {
                if (tcGcList.Contains(item.Key) && item.Value.IsTc)
                {
                    isTc = true;
                }
            }
            if (isTc)
            {
                bool beforeValue = false;
                // Js reads and writes the Jssh common; otherwise the Sh common is cast to
                // RcjJsCommon, and the previous value is kept for the change record.
                if (isJs)
                {
                    beforeValue = rcj.GetCurRcjJsshCommon(gc).IsTc;
                    rcj.GetCurRcjJsshCommon(gc).IsTc = isCytc;
                }
                else
                {
                    beforeValue = ((RcjJsCommon)rcj.GetCurRcjShCommon(gc)).IsTc;
                    ((RcjJsCommon)rcj.GetCurRcjShCommon(gc)).IsTc = isCytc;
                }
                // The recorded path is prefix, DwgcRcjDictionary, the project GId in brackets,
                // then IsTc.
                ChangeFactory.OnChanging(gc, rcj, rcjNameBefore + ZaoJiaMember.DwgcRcjDictionary + "[" + gc.GId + "]." + ZaoJiaMember.IsTc, beforeValue, isCytc);
            }
        }
    }

    private void SetIsTcToFalse_For_Rcj(ZaoJia_GcBase gc, IList<ZaoJia_Rcj> rcjList, bool isCytc, string rcjNameBefore)
    {
        // Only records whose current IsTc differs are changed; this reads the Jssh common whether
        // or not the project is Js.
        foreach (var rcj in rcjList.Where(o => o.GetCurRcjJsshCommon(gc).IsTc != isCytc))
        {
            rcj.GetCurRcjJsshCommon(gc).IsTc = isCytc;
            // The old value is recorded as !isCytc because the filter guarantees the record held
            // the opposite value.
            ChangeFactory.OnChanging(gc, rcj, rcjNameBefore + ZaoJiaMember.DwgcRcjDictionary + "[" + gc.GId + "]." + ZaoJiaMember.IsTc, !isCytc, isCytc);
        }
    }

    /// <summary>
    /// 项目参与调差相关处理
    /// </summary>
    /// <param name="gc"></param>
    /// <param name="tuples"></param>
    /// <param name="isCytc"></param>
    /// <returns></returns>
    [MethodCallbackRefresh]
    [AutoTestMethod]
    public virtual ReturnInfo XmCytcEditEnding(ZaoJia_GcBase gc, List<Tuple<ZaoJia_Rcj, ZaoJia_Rcj>> tuples, bool isCytc)
    {
        // Unlike CytcEditEnding, this opens no undo batch, skips the unit summary step, and
        // reports only the project flag change, not each Rcj change.
        ReturnInfo info = new ReturnInfo();
        info.Statu = ReturnInfo.ErrorCode;
        if (gc is null)
        {
            info.Msg = "没有需要参与调差的工程";
            return info;
        }
        string prefix = "ExpandModel[GcJsExpand].";
        bool isJs = gc.IsJs();
        if (!isJs)
        {
            prefix = "ExpandModel[GcShExpand].";
        }
        bool cytcBefore = GetCytc(gc);
        if (cytcBefore == isCytc)
        {
            info.Msg = "工程无需修改";
            return info;
        }
        if (isCytc)
        {
            var data = gc.GetProjectGcList();
            //需要参与调差的工程列表
            var tcGcList = data?.Where(o => o.IsHt()).Select(o => o.GId).ToList() ?? new List<string>();
            foreach (var rels in tuples)
            {
                // Item2 is checked against flagged contract projects, while Item1 receives the new
                // IsTc.
                var cz = rels.Item2;
                // A null Item2 or missing dictionary leaves isTc false, so that pair is skipped.
                var dwgcRcjDictionary = cz?.GetJsshXmRcjCommon(gc)?.DwgcRcjDictionary;
                bool isTc = false;
                foreach (var item in dwgcRcjDictionary ?? new Dictionary<string, RcjJsCommon>())
                {
                    if (tcGcList.Contains(item.Key) && item.Value.IsTc)
                    {
                        isTc = true;
                        // The first matching entry is enough, so the search stops.
                        break;
                    }
                }
                if (isTc)
                {
                    if (isJs)
                    {
                        rels.Item1.GetCurRcjJsshCommon(gc).IsTc = isCytc;
                    }
                    else
                    {
                        ((RcjJsCommon)rels.Item1.GetCurRcjShCommon(gc)).IsTc = isCytc;
                    }
                }
            }
        }
        else
        {
            // Clearing sets IsTc on every Item1 without checking its current value.
            foreach (var rcj in tuples)
            {
                rcj.Item1.GetCurRcjJsshCommon(gc).IsTc = isCytc;
            }
        }

        if (isJs)
        {
            gc.GetJsExpand().Cytc = isCytc;
        }
        else
        {
            gc.GetShExpand().Cytc = isCytc;
        }
        // When Lb is 1, this value is set to "true" whether the flag is being set or cleared.
        if (gc.Lb == 1)
        {
            gc.SetValue("JSSH", "ISRCJCYTCTZ", "true");
        }

        // Same recording, refresh and recalculation sequence as CytcEditEnding, run outside any
        // undo batch.
        ChangeFactory.OnChanging(gc, gc, prefix + "Cytc", cytcBefore, isCytc);
        GlobalZaoJia.AddDoneData(gc.ProjectGcGuid, gc.GcGuid, new DataEventArgs(ComStd.CreateModelInstance<ZaoJia_GcBase>(EpDataType.Gc), EnumChangeType.UndoRedo));
        GlobalZaoJia.AddDoneData(gc.ProjectGcGuid, gc.GcGuid, new DataEventArgs(ComStd.CreateModelInstance<ZaoJia_Rcj>(EpDataType.Rcj), EnumChangeType.UndoRedo));
        GlobalZaoJia.ZaoJiaData[gc.ProjectGcGuid].Project.Cal.CalAll(gc.GcGuid, EnumCal.四算, false);
        info.Statu = ReturnInfo.RightCode;
        info.Msg = "操作成功";
        return info;
    }
}
