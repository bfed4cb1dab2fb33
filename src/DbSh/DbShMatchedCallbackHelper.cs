/*
 * Applies the result of matching an item from SsProject with an item from ShProject, at whole-gc
 * level or for single list rows. GcMatchedCallback pushes both gcs through backup and conversion
 * helpers, then through a DbShDwgcEditHelper, and finally recalculates the Sh gc. The per-row
 * callbacks each wrap their edit in UndoAction, which records undo state before and after the
 * change. Edit helpers are cached per Sh gc and share one lazily built DbShCommonHelpers.
 * YssMatchedCopyHelper swaps a row's descendants for deep copies while the Fbfx and Djcs handlers
 * run, and puts the originals back afterwards.
 */
using Castle.Core.Internal;
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.CommonAPI;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.EpFrame;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.ModelExtension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand.Options;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh.Match;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.JsToSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.ShToJs;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.YsToJs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh
{
    /// <summary>
    /// 双向比对上下文功能类
    /// </summary>
    public class DbShMatchedCallbackHelper : IReplaceSsData
    {
        /// <summary>
        /// Cache keyed by shGc.GcGuid. The ssGc and qdMatchHelper given on the first request for a
        /// guid are fixed into the helper, and later requests for that guid get the same instance
        /// whatever they pass.
        /// </summary>
        protected Dictionary<string, DbShDwgcEditHelper> DbShDwgcEditHelperDictionary { get; } =
            new Dictionary<string, DbShDwgcEditHelper>();

        private readonly EpLog _log = new EpLog(typeof(DbShMatchedCallbackHelper));

        public ZaoJia_Project SsProject { get; }
        public ZaoJia_Project ShProject { get; }
        
        private DbShCommonHelpers _dbShCommonHelpers;

        /// <summary>
        /// Built on first access through the virtual CreateDbShCommonHelpers, so a subclass can
        /// supply its own; every edit helper created later receives this same instance.
        /// </summary>
        public DbShCommonHelpers DbShCommonHelpers => _dbShCommonHelpers ??= CreateDbShCommonHelpers(SsProject, ShProject);

        /// <summary>
        /// The property is typed as ShToJsDwgc but resolves the ShToJsDwgc_UpDateSs singleton, so
        /// calls through it run that type's behaviour.
        /// </summary>
        protected ShToJsDwgc ShToJsDwgcHelper => _shToJsDwgcHelper ??= 
            SingletonHelper.GetSingle<ShToJsDwgc_UpDateSs>();

        protected JsToShDwgc JsToShDwgcHelper => _jsToShDwgcHelper ??= SingletonHelper.GetSingle<JsToShDwgc>();
        protected YsToJsDwgc YsToJsDwgcHelper => _ysToJsDwgcHelper ??= SingletonHelper.GetSingle<YsToJsDwgc>();
        public YsshYsToJsDwgc YsshToJsDwgcHelper => _ysshYsToJsDwgcHelper ??= SingletonHelper.GetSingle<YsshYsToJsDwgc>();

        private ShToJsDwgc _shToJsDwgcHelper;
        private JsToShDwgc _jsToShDwgcHelper;
        private YsToJsDwgc _ysToJsDwgcHelper;
        private YsshYsToJsDwgc _ysshYsToJsDwgcHelper;

        public SaveCommon SaveCommonHelper => _saveCommonHelper ??= SingletonHelper.GetSingle<SaveCommon>();

        private CommonDataJsToSh JsToShHelpers => _jsToShHelpers ??= SingletonHelper.GetSingle<CommonDataJsToSh>();
        private SaveCommon _saveCommonHelper;
        private CommonDataJsToSh _jsToShHelpers;

        public DbShMatchedCallbackHelper(ZaoJia_Project ssProject, ZaoJia_Project shProject)
        {
            SsProject = ssProject;
            ShProject = shProject;
        }

        /// <summary>
        /// Steps run in a fixed order: Sh gc data is set first, then the Ss rcj backups, then the
        /// Ss and Sh gc data, then the edit helper, and recalculation comes last. Exceptions are
        /// logged and the progress bar is closed but nothing is rethrown, so a failure part way
        /// leaves the earlier steps applied.
        /// </summary>
        public void GcMatchedCallback(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc, IQdMatchHelper qdMatchHelper)
        {
            try
            {
                WinProgressBar.Start("正在更新送审数据", false, true);
                ShToJsDwgcHelper.SetData(shGc, true);

                SetSsRcjList(ssGc);
                // Four 20-point steps take the bar to 80 before End closes it.
                WinProgressBar.AddValue(20);

                // SsOnly makes SetData back up and fill the Ss side; the ShOnly call below skips
                // the backup.
                SetData(ssGc, JsDataToShOptions.SsOnly);
                WinProgressBar.AddValue(20);
                
                SetData(shGc, JsDataToShOptions.ShOnly);
                WinProgressBar.AddValue(20);

                // The qdMatchHelper only takes effect if no helper is cached yet for shGc.GcGuid.
                var helper = GetDwgcEditHelper(ssGc, shGc, qdMatchHelper);
                helper.SetData();
                shGc.SetShGcState(EnumShGcState.MatchFinish);

                WinProgressBar.AddValue(20);

                // IsCached is cleared before CalDwgc, so the recalculation runs after the new
                // match state is set.
                shGc.ReSetGcGldeId();
                shGc.IsCached = false;
                shGc.CalDwgc();
                WinProgressBar.End("");
            }
            catch (Exception e)
            {
                _log.Error( nameof(GcMatchedCallback),"GcMatchedCallback错误",e);
                WinProgressBar.End("");
            }
        }

        /// <summary>
        /// Backs up the gc's rcj data under "Ss" and moves the "Ht" backup to "SsHt", then writes
        /// each rcj's data into its Sh expand with SsOnly.
        /// </summary>
        protected virtual void SetSsRcjList(ZaoJia_GcBase ssGc)
        {
            SaveCommonHelper.XmRcjBackupHelper.SaveGcBackup(ssGc, "Ss");
            SaveCommonHelper.XmRcjBackupHelper.CutGcBackup(ssGc, "Ht", "SsHt");

            foreach (var rcj in ssGc.GetXmRcjList())
            {
                rcj.GetShExpand().SetJsData(rcj, JsDataToShOptions.SsOnly);
            }
        }


        /// <summary>
        /// Only ShOnly skips the "Ss" gc backup. With SsOnly, an empty Ss common is filled from the
        /// converted Js common, and an Ht gc also has its "Ht" backup moved to "SsHt". Any other
        /// option value backs up but skips that branch. Ys gcs go through YsshToJsDwgcHelper before
        /// the final JsToSh step.
        /// </summary>
        protected virtual void SetData(ZaoJia_GcBase gc, JsDataToShOptions options)
        {
            if (options != JsDataToShOptions.ShOnly)
                SaveCommonHelper.SaveGcBackup(gc, "Ss");

            if (options == JsDataToShOptions.SsOnly)
            {
                if (gc.GetSsCommon().CheckIsEmptyData())
                {
                    // The converted common is stored as a serialized deep copy, so the "Ss" entry
                    // shares no objects with the Js common it came from.
                    var cm = JsToShHelpers.Convert(gc.GetJsExpand().GetJsCommon());
                    gc.GetShExpand().DataDictionary["Ss"] =
                        cm.DeepCopyWithSerialize();
                }

                if (gc.IsHt())
                {
                    SaveCommonHelper.CutGcBackup(gc, "Ht", "SsHt");
                }
            }

            if (gc.IsYs())
            {
                YsshToJsDwgcHelper.SetData(gc, false);
            }

            JsToShDwgcHelper.SetData(gc, options);
        }

        /// <summary>
        /// Only the Sh row and its previous Sh row are stacked for undo. The using block keeps
        /// ssQd's descendants replaced by copies while HandleMatchedQdData runs, and restores them
        /// when it ends.
        /// </summary>
        public void FbfxQdMatchedCallback(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc, ZaoJia_GC_Zhys ssQd,
            ZaoJia_GC_Zhys shQd, ZaoJia_GC_Zhys oldShQd)
        {
            UndoAction(() =>
            {
                using (GetYssMatchedCopyHelper(ssQd))
                {
                    GetDwgcEditHelper(ssGc, shGc).FbfxMatchHelper.QdMatchHelpers.HandleMatchedQdData(
                        ssGc.GetFbfxList(), ssQd, shQd);
                }
            }, shGc, shQd, null, oldShQd);
        }

        /// <summary>
        /// Same pattern as FbfxQdMatchedCallback, using the Fbfx de handler.
        /// </summary>
        public void FbfxDeMatchedCallback(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc, ZaoJia_GC_Zhys ssDe,
            ZaoJia_GC_Zhys shDe, ZaoJia_GC_Zhys oldShDe)
        {
            UndoAction(() =>
            {
                using (GetYssMatchedCopyHelper(ssDe))
                {
                    GetDwgcEditHelper(ssGc, shGc).FbfxMatchHelper.DeMatchHelpers.HandleMatchedDeData(
                        ssGc.GetFbfxList(), ssDe, shDe);
                }
            }, shGc, shDe, null, oldShDe);
        }

        /// <summary>
        /// Same pattern, applied to the Djcs list and its qd handler.
        /// </summary>
        public void DjcsQdMatchedCallback(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc, ZaoJia_GC_Zhys ssQd,
            ZaoJia_GC_Zhys shQd, ZaoJia_GC_Zhys oldShQd)
        {
            UndoAction(() =>
            {
                using (GetYssMatchedCopyHelper(ssQd))
                {
                    GetDwgcEditHelper(ssGc, shGc).DjcsMatchHelper.QdMatchHelpers.HandleMatchedQdData(
                        ssGc.GetDjcsList(), ssQd, shQd);
                }
            }, shGc, shQd, null, oldShQd);
        }

        /// <summary>
        /// Same pattern, applied to the Djcs list and its de handler.
        /// </summary>
        public void DjcsDeMatchedCallback(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc, ZaoJia_GC_Zhys ssDe,
            ZaoJia_GC_Zhys shDe, ZaoJia_GC_Zhys oldShDe)
        {
            UndoAction(() =>
            {
                using (GetYssMatchedCopyHelper(ssDe))
                {
                    GetDwgcEditHelper(ssGc, shGc).DjcsMatchHelper.DeMatchHelpers.HandleMatchedDeData(
                        ssGc.GetDjcsList(), ssDe, shDe);
                }
            }, shGc, shDe, null, oldShDe);
        }

        /// <summary>
        /// Virtual, so a subclass can change how descendants are copied during a match or return a
        /// different disposable.
        /// </summary>
        protected virtual IDisposable GetYssMatchedCopyHelper(ZaoJia_GC_Zhys zhys)
        {
            return new YssMatchedCopyHelper(zhys);
        }

        /// <summary>
        /// The Sh row is marked Matched_success before the handler runs. Afterwards, relationships
        /// in the Sh gc's DbShZjcs list are rebuilt.
        /// </summary>
        public void ZjcsMatchedCallback(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc, ZaoJia_GC_Zhys ssCs,
            ZaoJia_GC_Zhys shCs, ZaoJia_GC_Zhys oldshCs)
        {
            UndoAction(() =>
            {
                var helper = GetDwgcEditHelper(ssGc, shGc).ZjcsMatchHelper;
                shCs.GetShExpand().SetCurrentDbShState(EnumDbShState.Matched_success);
                helper.HandleMatchSuccessed(ssGc.GcData(EpDataType.DbShZjcs, false) as IList<ZaoJia_GC_Zhys>, ssCs, shCs);
                CommonFunctions.GetInstance().ResetRelationShip(shGc.GcData(EpDataType.DbShZjcs, false) as IList<ZaoJia_GC_Zhys>, false);
            }, shGc, shCs, null, oldshCs);
        }

        /// <summary>
        /// Marks the Sh row as matched and copies the match data across. Only the Sh row is stacked
        /// for undo.
        /// </summary>
        public void QtxmMatchedCallback(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc, ZaoJia_GC_Qtxm ssQtxm,
            ZaoJia_GC_Qtxm shQtxm)
        {
            UndoAction(() =>
            {
                var helper = GetDwgcEditHelper(ssGc, shGc).QtxmMatchHelper;
                shQtxm.GetShExpand().SetCurrentDbShState(EnumDbShState.Matched_success);
                helper.SetMatchSunccessData(ssQtxm, shQtxm);
            }, shGc, shQtxm, null, null);
        }

        /// <summary>
        /// HandleMatchSuccessed gets the Ss gc's full DbShZlje list; MatchSuccessedCallback then
        /// runs for the matched pair.
        /// </summary>
        public void ZljeMatchedCallback(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc, ZaoJia_GC_Zlje ssZlje,
            ZaoJia_GC_Zlje shZlje)
        {
            UndoAction(() =>
            {
                var helper = GetDwgcEditHelper(ssGc, shGc).ZljeMatchHelper;
                shZlje.GetShExpand().SetCurrentDbShState(EnumDbShState.Matched_success);
                helper.HandleMatchSuccessed(ssGc.GcData(EpDataType.DbShZlje, false) as IList<ZaoJia_GC_Zlje>, ssZlje, shZlje);
                helper.MatchSuccessedCallback(ssZlje, shZlje);
            }, shGc, shZlje, null, null);
        }

        /// <summary>
        /// The Ss list is read with EpDataType.DbShSypz, and the items are then handled as
        /// ZaoJia_GC_Zygczg.
        /// </summary>
        public void ZygczgMatchedCallback(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc, ZaoJia_GC_Zygczg ssZygczgj,
            ZaoJia_GC_Zygczg shZygczgj)
        {
            UndoAction(() =>
            {
                var helper = GetDwgcEditHelper(ssGc, shGc).ZygczgjMatchHelper;
                shZygczgj.GetShExpand().SetCurrentDbShState(EnumDbShState.Matched_success);
                helper.HandleMatchSuccessed(ssGc.GcData(EpDataType.DbShSypz, false) as IList<ZaoJia_GC_Zygczg>, ssZygczgj,
                    shZygczgj);
                helper.MatchSuccessedCallback(ssZygczgj, shZygczgj);
            }, shGc, shZygczgj, null, null);
        }

        /// <summary>
        /// The Ss list passed in comes from XmJrgLeafs.
        /// </summary>
        public void JrgMatchedCallback(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc, ZaoJia_GC_Jrg ssJrg, ZaoJia_GC_Jrg shJrg)
        {
            UndoAction(() =>
            {
                var helper = GetDwgcEditHelper(ssGc, shGc).JrgMatchHelper;
                shJrg.GetShExpand().SetCurrentDbShState(EnumDbShState.Matched_success);
                helper.HandleMatchSuccessed(ssGc.GcData(EpDataType.XmJrgLeafs, false) as IList<ZaoJia_GC_Jrg>, ssJrg, shJrg);
                helper.MatchSuccessedCallback(ssJrg, shJrg);
            }, shGc, shJrg, null, null);
        }

        /// <summary>
        /// Unlike the other callbacks, it also stacks the Ss row, so undo covers ssZcbfwf as well
        /// as shZcbfwf.
        /// </summary>
        public void ZcbfwfMatchedCallback(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc, ZaoJia_GC_Zcbfwf ssZcbfwf,
            ZaoJia_GC_Zcbfwf shZcbfwf)
        {
            UndoAction(() =>
            {
                var helper = GetDwgcEditHelper(ssGc, shGc).ZcbfwfMatchHelper;
                shZcbfwf.GetShExpand().SetCurrentDbShState(EnumDbShState.Matched_success);
                helper.HandleMatchSuccessed(
                    ssGc.GcData(EpDataType.DbShZcbfwf, false) as IList<ZaoJia_GC_Zcbfwf>, ssZcbfwf, shZcbfwf);
                helper.MatchSuccessedCallback(ssZcbfwf, shZcbfwf);
            }, shGc, shZcbfwf, ssZcbfwf, null);
        }

        /// <summary>
        /// The Ss list is read with an EnumJsshDataType key rather than an EpDataType key.
        /// </summary>
        public void SpxcqzMatchedCallback(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc, ZaoJia_GC_Spxcqz ssSpxcqz,
            ZaoJia_GC_Spxcqz shSpxcqz)
        {
            UndoAction(() =>
            {
                var helper = GetDwgcEditHelper(ssGc, shGc).SpxcqzMatchHelper;
                shSpxcqz.GetShExpand().SetCurrentDbShState(EnumDbShState.Matched_success);
                helper.HandleMatchSuccessed(ssGc.GcData(EnumJsshDataType.Spxcqz, false) as IList<ZaoJia_GC_Spxcqz>, ssSpxcqz,
                    shSpxcqz);
                helper.MatchSuccessedCallback(ssSpxcqz, shSpxcqz);
            }, shGc, shSpxcqz, null, null);
        }

        /// <summary>
        /// Does not go through UndoAction and has no HandleMatchSuccessed step: it sets the state
        /// and runs MatchSuccessedCallback directly.
        /// </summary>
        public void DwhzMatchedCallback(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc, ZaoJia_GC_Dwhz ssDwhz, ZaoJia_GC_Dwhz shDwhz)
        {
            DbShDwhzMatchHelper helper = GetDwgcEditHelper(ssGc, shGc).DwhzMatchHelper;
            shDwhz.GetShExpand().SetCurrentDbShState(EnumDbShState.Matched_success);
            helper.MatchSuccessedCallback(ssDwhz, shDwhz);
        }

        /// <summary>
        /// Creates undo tracking for curGc and registers two rcj callbacks, one setting
        /// IsRemainTempData to true and one to false. It stacks SdData plus any non-null ssData and
        /// oldSdData, runs the action, then records the resulting state. If the action throws,
        /// SaveCurState is not reached.
        /// </summary>
        protected void UndoAction(Action action,ZaoJia_GcBase curGc, object SdData, object ssData = null,
            object oldSdData = null)
        {
            var undoObject = new UndoHelpers(curGc);
            undoObject?.SaveStateActionForRcj(o =>
            {
                (o as ZaoJia_Rcj).GetShExpand().IsRemainTempData = true;
            }, o =>
            {
                (o as ZaoJia_Rcj).GetShExpand().IsRemainTempData = false;
            });

            undoObject.SaveInStack(SdData);
            if (ssData != null)
                undoObject.SaveInStack(ssData);
            if (oldSdData != null)
                undoObject.SaveInStack(oldSdData);

            action?.Invoke();
            undoObject.SaveCurState();
        }

        /// <summary>
        /// Public entry point: when no helper is cached for the guid, it creates one with a null
        /// qdMatchHelper.
        /// </summary>
        public DbShDwgcEditHelper GetDwgcEditHelper(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc) => 
            GetDwgcEditHelper(ssGc, shGc, null);

        protected DbShDwgcEditHelper GetDwgcEditHelper(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc,
            IQdMatchHelper qdMatchHelper)
        {
            // The lock makes lookup and insert one step, so concurrent calls for the same guid get
            // a single helper.
            lock (this)
            {
                if (!DbShDwgcEditHelperDictionary.TryGetValue(shGc.GcGuid, out DbShDwgcEditHelper helper))
                {
                    helper = CreateDwgcEditHelper(ssGc, shGc, qdMatchHelper);
                    DbShDwgcEditHelperDictionary[shGc.GcGuid] = helper;
                }

                return helper;
            }
        }

        /// <summary>
        /// The helper is built through the framework factory from the shared DbShCommonHelpers,
        /// both gcs and the qd helper.
        /// </summary>
        protected virtual DbShDwgcEditHelper CreateDwgcEditHelper(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc,
            IQdMatchHelper qdMatchHelper) => GlobalEpFrameFunctions.CreateObjectWithParams<DbShDwgcEditHelper>(
            typeof(DbShDwgcEditHelper), DbShCommonHelpers, ssGc, shGc, qdMatchHelper);

        protected virtual DbShCommonHelpers CreateDbShCommonHelpers(
            ZaoJia_Project ssProject, ZaoJia_Project shProject) => new DbShCommonHelpers(ssProject, shProject);

        /// <summary>
        /// Works upward from gc. A node that has children in lstXm has its two Je collections
        /// cleared and re-summed from the children, and its Zzj and MemoryXmmj set to the
        /// children's totals. Example: children with Zzj 100 and 250 give the node 350. A node with
        /// no children keeps its own values. Recursion stops when Parent returns null.
        /// </summary>
        public virtual void CalSsXmTree(ZaoJia_GcBase gc, List<ZaoJia_GcBase> lstXm)
        {
            if (gc == null) return;
            var childrenGc = gc.Children(lstXm);
            if (childrenGc?.Any() == true)
            {
                gc.GetSsCommon().JeWithoutRcjTz?.Clear();
                gc.GetSsCommon().JeWithRcj?.Clear();
                foreach (var c in childrenGc.Select(o => o.GetSsCommon()))
                {
                    gc.GetSsCommon().JeWithoutRcjTz.SumChildren(c.JeWithoutRcjTz);
                    gc.GetSsCommon().JeWithRcj.SumChildren(c.JeWithRcj);
                }

                gc.GetSsCommon().Zzj = childrenGc.Sum(o => o.GetSsCommon().Zzj);
                gc.GetSsCommon().MemoryXmmj = childrenGc.Sum(o => o.GetSsCommon().MemoryXmmj);
            }

            var parent = gc.Parent(lstXm);
            CalSsXmTree(parent, lstXm);
        }

        /// <summary>
        /// The constructor records the original descendants of the parent, then links deep copies
        /// of them under the parent. Dispose links the originals back, so the parent's tree holds
        /// the copies only while the using block runs.
        /// </summary>
        protected class YssMatchedCopyHelper : IDisposable
        {
            private readonly ZaoJia_GC_Zhys _parent;
            private readonly IList<ZaoJia_GC_Zhys> _oldZhysList;

            public YssMatchedCopyHelper(ZaoJia_GC_Zhys parent)
            {
                _parent = parent;
                _oldZhysList = parent.Descendants<ZaoJia_GC_Zhys>(false);
                BuildChildren();
            }

            private void BuildChildren()
            {
                var allZhys = _oldZhysList.Select(DeepCopy).ToList();
                // The parent is put first in the list, followed by its descendants.
                allZhys.Insert(0, _parent);
                CommonFunctions.GetInstance().ResetRelationShip<ZaoJia_GC_Zhys>(allZhys, false);
            }

            /// <summary>
            /// Virtual, so a subclass can replace the serialization-based deep copy.
            /// </summary>
            protected virtual ZaoJia_GC_Zhys DeepCopy(ZaoJia_GC_Zhys zhys) => IoFunctions.DeepCopyWithSerialize(zhys);

            protected IIOFunctions IoFunctions { get; } = IOFunctions.GetInstance();

            public void Dispose()
            {
                // This adds the parent to the front of the stored original list, so a second
                // Dispose call would add it again.
                _oldZhysList.Insert(0, _parent);
                CommonFunctions.GetInstance().ResetRelationShip(_oldZhysList, false);
            }
        }
    }
}
