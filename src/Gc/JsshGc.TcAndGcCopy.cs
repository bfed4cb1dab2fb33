/*
 * Keeps resource-item adjustment flags, review-record edits and ribbon callbacks in step for a
 * unit of work, and copies cost-composition data from one unit of work to another. Most members
 * branch on IsJs to choose between the Js and Sh expansion data of the same unit. SetDefaultIsTc
 * reads flags from every IsHt unit in the project, then writes onto the given unit and reports
 * each write to GlobalData.ChangeFactory. CopyGcJjcx replaces the target's two composition
 * entries, copies five DWGC values, runs the SetOtherCopyData hook, may push Fl rates across, and
 * then recalculates. Several wrappers apply the unit's property-inject config only for the length
 * of one forwarded call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.CommonAPI;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Communication;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ServiceInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.ControlFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc
{
    /// <summary>
    /// 单位工程界面服务类型
    /// </summary>
    public partial class JsshGc : IJsshGc, IGcStateFun, IMethodCallbackRefresh
    {
        /// <summary>
        /// 按合同阶段单位工程中已调差的人材机，设置当前单位工程对应人材机的调差状态
        /// </summary>
        public virtual void SetDefaultIsTc(ZaoJia_GcBase gc, bool isCytc)
        {
            // Property-path prefix for the change record; it starts as the Js path and is switched
            // to the Sh path when the unit is not IsJs.
            string jsshPre = "ExpandModel[RcjJsExpand].DataDictionary[Js].";
            if (!gc.IsJs())
            {
                jsshPre = "ExpandModel[RcjShExpand].DataDictionary[Sh].";
            }

            //获取合同阶段单位工程中已调差的人材机
            List<ZaoJia_Rcj> ischeckRcjs = new List<ZaoJia_Rcj>();
            // The list is every IsHt unit in the project, and gc itself if it is IsHt; each flag
            // is read with that contract unit as context, not with gc.
            foreach (ZaoJia_GcBase item in gc.GetProjectGcList().Where(o => o.IsHt()))
            {
                if (gc.IsJs())
                {
                    ischeckRcjs.AddRange(item.GetJsshDwgcRcjhzMxList().Where(o => o.GetCurRcjJsshCommon(item).IsTc));
                }
                else
                {
                    // The Sh side reads the flag by casting GetCurRcjShCommon to RcjJsCommon, so
                    // that object must be an RcjJsCommon or the cast throws InvalidCastException.
                    ischeckRcjs.AddRange(item.GetJsshDwgcRcjhzMxList().Where(o => ((RcjJsCommon)o.GetCurRcjShCommon(item)).IsTc));
                }
            }

            //更改DwgcRcjDictionary的IsTc
            foreach (var item in gc.GetJsshDwgcRcjhzMxList())
            {
                // List.Contains compares with Equals, so an item matches by its equality, not by
                // name; an item that several contract units flagged only appears more than once in
                // the list, which changes nothing here.
                if (ischeckRcjs.Contains(item))
                {
                    // The old value is read before the overwrite so the change record holds both
                    // values; the record is made even when old and new are equal.
                    bool oldTc = false;
                    if (gc.IsJs())
                    {
                        oldTc = item.GetCurRcjJsshCommon(gc).IsTc;
                        item.GetCurRcjJsshCommon(gc).IsTc = isCytc;
                    }
                    else
                    {
                        oldTc = ((RcjJsCommon)item.GetCurRcjShCommon(gc)).IsTc;
                        ((RcjJsCommon)item.GetCurRcjShCommon(gc)).IsTc = isCytc;
                    }
                    // Example: a Js unit with GId 5 gives the path
                    // "ExpandModel[RcjJsExpand].DataDictionary[Js].DwgcRcjDictionary[5].IsTc".
                    GlobalData.ChangeFactory.OnChanging(gc, item, jsshPre + $"DwgcRcjDictionary[{gc.GId}].IsTc", oldTc, isCytc, null);
                }
            }
        }

        /// <summary>
        /// Reads Cytc from the Js expansion when IsJs and from the Sh expansion otherwise; SetCytc
        /// writes the same place and records no change.
        /// </summary>
        public bool GetCytc(ZaoJia_GcBase zaoJia_Gc)
        {
            if (zaoJia_Gc.IsJs())
            {
                return zaoJia_Gc.GetJsExpand().Cytc;
            }
            else
            {
                return zaoJia_Gc.GetShExpand().Cytc;
            }
        }

        public void SetCytc(ZaoJia_GcBase zaoJia_Gc, bool newValue)
        {
            if (zaoJia_Gc.IsJs())
            {
                zaoJia_Gc.GetJsExpand().Cytc = newValue;
            }
            else
            {
                zaoJia_Gc.GetShExpand().Cytc = newValue;
            }
        }

        /// <summary>
        /// Acts only when obj is a ZaoJia_GcBase. It posts three done-data notices keyed by the
        /// project and unit guids, then recalculates with two flags.
        /// </summary>
        protected virtual void CytcCallBack(IEnumerable<MonitoredUndo.IChange> lstChanges, object obj)
        {
            if (obj is Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GcBase gc)
            {
                var guid = gc.ProjectGcGuid;
                GlobalZaoJia.AddDoneData(guid, gc.GcGuid, new DataEventArgs(ComStd.CreateModelInstance<ZaoJia_GcBase>(EpDataType.机补差单位工程)));
                GlobalZaoJia.AddDoneData(guid, gc.GcGuid, new DataEventArgs(ComStd.CreateModelInstance<ZaoJia_Rcj>(EpDataType.日初阶_基本费)));
                // Same model type as the line above, sent again with the byte tag 102.
                GlobalZaoJia.AddDoneData(guid, gc.GcGuid, new DataEventArgs(ComStd.CreateModelInstance<ZaoJia_Rcj>(EpDataType.日初阶_基本费), (byte)102));
                GlobalZaoJia.ZaoJiaData[guid].Project.Cal.CalAll(gc.GcGuid, EnumCal.计算工作底表备份 | EnumCal.计算统筹表, false);
                //通知单位工程汇总表批改
                if (lstChanges?.Any(o => o.TargetType == EpDataType.单位工程汇总) == true)
                {
                    GlobalZaoJia.AddDoneData(guid, gc.GcGuid, new DataEventArgs(ComStd.CreateModelInstance<ZaoJia_GC_Dwhz>(EpDataType.单位工程汇总), (byte)6));
                }
            }
        }

        /// <summary>
        /// Result starts with Statu 0 and is set to 1 only after the edit and its change record
        /// finish inside the undo batch; an exception leaves no result.
        /// </summary>
        [MethodCallbackRefresh]
        public virtual ReturnInfo ShjlEditEnding(ZaoJia_GcBase gc, ShProcessRecordData shjl, string proName, object oldValue, object newValue)
        {
            ReturnInfo result = new ReturnInfo(1);
            result.Statu = 0;
            using (new MonitoredUndo.UndoBatch(gc, "编辑审核过程记录"))
            {
                // An unknown proName assigns nothing, but the change is still recorded and success
                // is still returned.
                switch (proName)
                {
                    case nameof(ShProcessRecordData.Person):
                        shjl.Person = newValue?.ToString();
                        break;
                    case nameof(ShProcessRecordData.Content):
                        shjl.Content = newValue?.ToString();
                        break;
                    case nameof(ShProcessRecordData.Time):
                        // A null newValue gives a null Time; a boxed value of another type throws
                        // InvalidCastException.
                        shjl.Time = (DateTime?)newValue;
                        break;
                    case nameof(ShProcessRecordData.Bz):
                        shjl.Bz = newValue?.ToString();
                        break;
                }
                // The property path for the record comes from GetShPropertyName for this record
                // and property.
                GlobalData.ChangeFactory.OnChanging(gc, gc, gc.GetShPropertyName(shjl, proName), oldValue, newValue);
                result.Statu = 1;
                result.Msg = "操作成功";
            }
            return result;
        }

        /// <summary>
        /// Copies values from zjcs onto the Js common data of selZhys; Sl takes Yssl, Jss is forced
        /// to "1", and no change is recorded.
        /// </summary>
        public virtual void SetSsShMoban(ZaoJia_GC_Zhys zjcs, ZaoJia_GC_Zhys selZhys)
        {

            var commonzhys = selZhys.GetJsCommon();
            commonzhys.Jsjc = zjcs.Jsjc;

            commonzhys.Fl = zjcs.Fl;
            commonzhys.Sl = zjcs.Yssl;
            commonzhys.Cysl = zjcs.Cysl;

            commonzhys.Jss = "1";
        }


        public bool RibbonTabSelectionChanged(string tag, out Action<string, ZaoJia_GcBase, string> changeAction)
        {
            // changeAction is always set, to a no-op by default, so callers never get null.
            changeAction = (string windowGuid, ZaoJia_GcBase curGc, string operType) => { };

            // Only the exact, case-sensitive tag "Fxbg" gives an action, which tells the window's
            // status bar to show its zoom bar, and returns true.
            if (tag == "Fxbg")
            {
                changeAction = (string windowGuid, ZaoJia_GcBase curGc, string operType) =>
                {
                    GlobalData.SendMessage(windowGuid, "StatusBar", new Tuple<string, bool>("SetZoomBarVis", true));
                };
                return true;
            }
            return false;
        }

        /// <summary>
        /// 检查单位工程项目需不需要隐藏
        /// </summary>
        public virtual bool CheckXmPageNeedHide(ZaoJia_GcBase currentGc_target)
        {
            // Always false here; overrides may hide the page.
            return false;
        }

        public bool InitRibbonHiddenByName(string btnName)
        {
            // Passes the fixed scope "jssh" to the core check.
            return CoreService.InitRibbonHiddenByName(btnName, "jssh");
        }

        public virtual int GetZjcsMb(ZaoJia_GcBase curGc, IList<ZaoJia_GC_Zhys> lstZjcs, bool IsAppend)
        {
            return JsshYssApi.GetZjcsMb(curGc, lstZjcs, IsAppend);
        }

        /// <summary>
        /// 结算定额匹配单价汇总表
        /// 【IsGroupSame】 是否导入取费组名相同的，如果为true，则需要提示该取费组下的取费代码是否需要带到导入文件中
        ///【IsSingle】是否为单独导入
        /// </summary>
        /// <returns></returns>
        public virtual bool Csxmzy(ZaoJia_GcBase gc, Dictionary<int, Tuple<int?, ZaoJia_Qd_Qdxm>> Dic, bool IsGroupSame, bool IsSingle)
        {
            // The using declaration keeps the config until the method ends, so it covers both the
            // common call and the clearing of the type 3 items.
            using var t1 = gc.UsingPropertyInjectConfig(gc.GetPropertyConfig());
            var result = YssView.GetInstance().CsxmzyCommon(gc, Dic, IsGroupSame, IsSingle);

            var lstYss = YssStd.GetItems(gc, (byte)3);
            // Clears the injected config on each type 3 item; a null list skips this.
            lstYss?.ForEach(o => o.ClearPropertyInjectConfig());
            return result;
        }

        /// <summary>
        /// 结算定额匹配单价回返
        /// </summary>
        /// <returns></returns>
        public virtual bool Csxmhf(ZaoJia_GcBase gc, Dictionary<int, int> dicHfRelation)
        {
            using var t1 = gc.UsingPropertyInjectConfig(gc.GetPropertyConfig());
            var result = YssView.GetInstance().CsxmhfCommon(gc, dicHfRelation);

            var lstYss = YssStd.GetItems(gc, (byte)3);
            lstYss?.ForEach(o => o.ClearPropertyInjectConfig());
            return result;
        }

        public string GetFlName()
        {
            // Constant path of Fl in the Zhys Js expansion data.
            return "ExpandModel[ZhysJsExpand].DataDictionary[Js].Fl";
        }

        public void SetQfszFl_OneDwgc_ForGcState(ZaoJia_GcBase gc, object FlItem, short qfid, decimal oldFl, decimal newFl, bool IsTongbuDjgc)
        {
            // The config applies only while the forwarded call runs.
            using var t1 = gc.UsingPropertyInjectConfig(gc.GetPropertyConfig());
            JjcxFunctions_STD.GetInstance(gc.GcGuid).SetQfszFl_OneDwgc_ForCall(gc, FlItem, qfid, oldFl, newFl, IsTongbuDjgc);
        }

        /// <summary>
        /// 复制单位工程数据
        /// </summary>
        /// <param name="sourceGc">源单位工程</param>
        /// <param name="tagGc">目标单位工程</param>
        public virtual void CopyGcJjcx(ZaoJia_GcBase sourceGc, ZaoJia_GcBase tagGc)
        {
            // The target's project data is looked up by the target's ProjectGcGuid.
            var zaoJiaData = GlobalZaoJia.ZaoJiaData[tagGc.ProjectGcGuid];
            var iO = CommonAPI.IOFunctions.GetInstance();
            // Removing first lets the following Add put in a new entry for the target unit.
            zaoJiaData.DicJjcx.Remove(tagGc.GcGuid);
            zaoJiaData.DicJjcxMx.Remove(tagGc.GcGuid);
            // The as cast yields null when the source data is of another type, and that null is
            // passed on to the copy call.
            zaoJiaData.DicJjcx.Add(tagGc.GcGuid,
               iO.DeepCopyWithSerialize(sourceGc.GcData(EpDataType.机构成分) as ListEx<ZaoJia_GC_Jjcx>));
            zaoJiaData.DicJjcxMx.Add(tagGc.GcGuid,
                iO.DeepCopyWithSerialize(sourceGc.GcData(EpDataType.机构成分明细) as DictionaryEx<int, ListEx<ZaoJia_GC_JjcxMx>>));

            // Five DWGC values are read; any that is null is skipped, so the target keeps its own
            // value.
            var Qftjqy = sourceGc.GetValue("DWGC", "QFTJQY");
            var LrDeOrGcFl = sourceGc.GetValue("DWGC", "LrDeOrGcFl");
            var JyDeOrGcFl = sourceGc.GetValue("DWGC", "JyDeOrGcFl");
            var Gclb = sourceGc.GetValue("DWGC", "GCLB");
            var QfyMark = sourceGc.GetValue("DWGC", "QfyMark");

            if (Qftjqy != null)
                tagGc.SetValue("DWGC", "QFTJQY", Qftjqy);
            if (LrDeOrGcFl != null)
                tagGc.SetValue("DWGC", "LrDeOrGcFl", LrDeOrGcFl);
            if (JyDeOrGcFl != null)
                tagGc.SetValue("DWGC", "JyDeOrGcFl", JyDeOrGcFl);
            if (Gclb != null)
                tagGc.SetValue("DWGC", "GCLB", Gclb);
            if (QfyMark != null)
                tagGc.SetValue("DWGC", "QfyMark", QfyMark);

            // The hook runs before the target data is read back, so an override can affect what
            // follows.
            SetOtherCopyData(sourceGc, tagGc);
            var ListdwhzMx = tagGc.GcData(EpDataType.机构成分明细) as DictionaryEx<int, ListEx<ZaoJia_GC_JjcxMx>>;
            // With no composition detail on the target, the method returns before the rate copy
            // and the recalculation.
            if (ListdwhzMx is null)
            {
                return;
            }
            //取费标记不为0，或为定额计价模式1时，复制后还需要设置父费率
            if (tagGc.GetQfyMark() != "0" || tagGc.IsDejj() && tagGc.DejjMode() == "1")
            {
                // && binds tighter than ||, so this runs when the mark is not "0", or when IsDejj
                // and DejjMode is "1". A mark of "1" gets here, but SetCsxmFl returns at once, so
                // only SetDwhzFl acts.
                SetCsxmFl(sourceGc, tagGc);
                SetDwhzFl(tagGc, ListdwhzMx);
            }
            // Recalculates the target with the same two flags the callback uses.
            tagGc.GetProject().Cal.CalAll(tagGc.GcGuid, EnumCal.计算工作底表备份 | EnumCal.计算统筹表, false);
        }

        /// <summary>
        /// 复制数据时设置其他必要数据
        /// </summary>
        /// <param name="sourceGc"></param>
        /// <param name="tagGc"></param>
        public virtual void SetOtherCopyData(ZaoJia_GcBase sourceGc, ZaoJia_GcBase tagGc)
        {
        }

        /// <summary>
        /// 设置父费率
        /// </summary>
        private void SetCsxmFl(ZaoJia_GcBase sourceGc, ZaoJia_GcBase tagGc)
        {
            // A mark of "1" copies no rates.
            if (tagGc.GetQfyMark() == "1")
            {
                return;
            }
            // Neither list may be null, or the foreach loops throw NullReferenceException.
            var tagZhys = tagGc.GcData(EpDataType.暂估价预算) as ListEx<ZaoJia_GC_Zhys>;
            var sourceZhys = sourceGc.GcData(EpDataType.暂估价预算) as ListEx<ZaoJia_GC_Zhys>;
            var dicZhjj = new Dictionary<string, ZaoJia_GC_Zhys>();
            foreach (var item in sourceZhys)
            {
                if (item.Cslb == 1)
                {
                    // The key is CsfyBj followed by Qfid, for example "A" and 12 give "A12"; only
                    // items with Cslb 1 are indexed, and the first item with a key wins.
                    var key = item.CsfyBj + item.Qfid.ToString();
                    if (!dicZhjj.ContainsKey(key))
                        dicZhjj.Add(key, item);
                }
            }

            foreach (var item in tagZhys)
            {
                if (item.Cslb == 1)
                {
                    var key = item.CsfyBj + item.Qfid.ToString();
                    if (dicZhjj.ContainsKey(key))
                    {
                        // Sets both the item's Fl and its Js common Fl to the source rate, with no
                        // change record.
                        item.Fl = dicZhjj[key].Fl;
                        item.GetJsCommon().Fl = item.Fl;
                    }
                }
            }
        }
    }
}
