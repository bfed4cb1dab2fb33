/*
 * Handles per-Gc Rcj data and several Yss list operations for the IJsshGc service. Each Rcj keeps
 * per-Gc common data in DwgcRcjDictionary, keyed by Gc GId, and string-keyed backups in its Backup
 * DataDictionary. The copy methods move those entries from a source Gc to a target Gc as
 * serialized deep copies, so the two Gcs never share an entry instance. The remaining methods
 * clear or set flags on linked Zhys and Dezc, build prompt and label text, and wrap YssStd,
 * YssFunctions_STD and YssView calls inside the Gc's property-inject config scope.
 */
using Alvorio.NetCore.Factory;
using System;
using System.Collections.Generic;
using Alvorio.ZaoJia.NetCore.CommonAPI;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.ControlFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Backup;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using System.Linq;
using Alvorio.NetCore.Factory.Helpers;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc
{
    [ServiceImplAttr(typeof(IGcStateFun))]
    public partial class JsshGc : IJsshGc, IMethodCallbackRefresh
    {
        /// <summary>
        /// Finds every GclGl entry whose BaseId equals the selected Zhys Id and looks up each
        /// linked Zhys by GldeId. It turns IsSpecial off on each one and collects them for
        /// SetQdSpecial.
        /// </summary>
        public void CancelGlSpecialZhys(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys lstSelDe)
        {
            var specials = curGc.GetGclGlList();
            // Fetched once so each linked entry is matched in memory instead of being queried
            // again per item.
            var allZhyss = YssFunctions_STD.GetInstance().GetYssItems(curGc.GcGuid, 3);
            var listZhys = new List<ZaoJia_GC_Zhys>();
            if (specials !=null)
            {
                var list = specials.Where(o => o.BaseId == lstSelDe.Id).ToList();
                foreach (var item in list)
                {
                    var zhys = allZhyss.FirstOrDefault(o => o.Id == item.GldeId);
                    // The old value is read before the assignment so the change record gets both
                    // values. A Zhys that was already not special produces no OnChanging call.
                    var oldQdSpecial = zhys.GetJsExpand().IsSpecial;
                    zhys.GetJsExpand().IsSpecial = false;
                    listZhys.Add(zhys);
                    if (oldQdSpecial != zhys.GetJsExpand().IsSpecial)
                    {
                        GlobalData.ChangeFactory.OnChanging(curGc, zhys, "ExpandModel[ZhysJsExpand].IsSpecial", oldQdSpecial, zhys.GetJsExpand().IsSpecial);
                    }
                }
            }
            // Runs even when there are no specials, and then receives an empty list.
            SetQdSpecial(curGc, listZhys);
        }

        /// <summary>
        /// Has no effect outside an Ht Gc. Each pasted Yss gets IsDelState reset, and its own IsDel
        /// is copied to every Dezc filed under its Id in the Dezc dictionary. A pasted Yss with no
        /// dictionary entry only gets the reset.
        /// </summary>
        public void SetIsDelAfterPaste_Htn(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selYss,
            List<ZaoJia_GC_Zhys> lstPasteYss)
        {
            if (!curGc.IsHt())
                return;
            var dezcDict = curGc.GetDezcDic();
            foreach (var yss in lstPasteYss)
            {
                yss.IsDelState = false;
                if (dezcDict.TryGetValue(yss.Id, out var lstDezc))
                {
                    foreach (var dezc in lstDezc)
                    {
                        dezc.IsDel = yss.IsDel;
                    }
                }
            }
        }


        public bool GetZhysIsFq(ZaoJia_GcBase curGc)
        {
            return curGc.IsJsfq();
        }

        /// <summary>
        /// In an Ht Gc the prompt ends in a YesNo suffix. Otherwise it ends in YesNoCancel, and the
        /// text explains that No deletes the list but keeps the lower items.
        /// </summary>
        public virtual string MsgContentForDeleteQd(ZaoJia_GcBase curGc)
        {
            string msgContent = string.Empty;
            if (curGc.IsHt())
            {
                msgContent = "是否删除清单和下级定额\\YesNo";
            }
            else
            {
                msgContent =
                    "是否删除清单和下级定额\r\n【是】删除清单和下级定额\r\n【否】删除清单但保留下级定额\\YesNoCancel";
            }
            return msgContent;
        }

        /// <summary>
        /// Works on the Rcj's common data for this Gc. IsUse is always set. IsTc is set only in an
        /// Ht Gc for RcjLb 1 with a unit other than "%", so an RcjLb 1 Rcj measured in "%" gets
        /// only IsUse.
        /// </summary>
        public void DealDezc_InitForAddRcj(ZaoJia_GcBase gc, ZaoJia_Rcj rcj)
        {
            try
            {
                if (gc != null && rcj != null)
                {
                    var rcjJsCommon = rcj.GetJsshDwgcCommon(gc);
                    if (rcjJsCommon != null)
                    {
                        if (gc.IsHt() && rcj.RcjLb == 1 && !"%".Equals(rcj.Dw))
                        {
                            rcjJsCommon.IsTc =true;
                        }

                        rcjJsCommon.IsUse =true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the caller cannot tell that initialisation
                // failed.
                EpLog.Error(nameof(DealDezc_InitForAddRcj), nameof(DealDezc_InitForAddRcj), ex);
            }
        }

        /// <summary>
        /// The source Gc's type picks the Js or the Sh common data and dictionary. The dictionary
        /// is cleared only when both GId and project differ, which drops entries for every other
        /// Gc. The target GId then gets a fresh deep copy, overwriting any earlier entry.
        /// </summary>
        public void ResetCloneRcj(ZaoJia_GcBase sourceGc, ZaoJia_GcBase tagGc, ZaoJia_Rcj rcj)
        {
            if (sourceGc == null || tagGc == null)
            {
                return;
            }

            var isJsGc = sourceGc.IsJs();
            var rcjCommon = isJsGc ? rcj.GetJsDwgcCommon(sourceGc) : rcj.GetShDwgcCommon(sourceGc);
            var dwgcRcjDict = isJsGc ? rcj.GetJsCommon().DwgcRcjDictionary : rcj.GetShCommon().DwgcRcjDictionary;
            if (sourceGc.GId != tagGc.GId && sourceGc.GetProject() != tagGc.GetProject())
            {
                dwgcRcjDict.Clear();
            }

            dwgcRcjDict[tagGc.GId] = rcjCommon.DeepCopyWithSerialize();
        }


        /// <summary>
        /// Copies data from sourceRcj onto a separate tagRcj, overwriting existing target entries.
        /// Any missing piece is simply skipped.
        /// </summary>
        public virtual void UpDateRcjBackUp(ZaoJia_GcBase sourceGc, ZaoJia_GcBase tagGc, ZaoJia_Rcj sourceRcj,
            ZaoJia_Rcj tagRcj)
        {
            try
            {
                if (sourceGc == null || tagGc == null || sourceRcj == null || tagRcj == null)
                {
                    return;
                }

                var htShBackup = sourceRcj.GetHtBackupByGc(sourceGc);
                // The key is built with the DbSh key helper even when the target Gc is not DbSh,
                // unlike UpDateRcjJsshData.
                var htBackupTagKey = tagGc.GetDbShDwgcRcjBackupKey("Ht");
                if (htShBackup != null)
                {
                    var copyHtShBackup = htShBackup.DeepCopyWithSerialize();
                    tagRcj.GetBackup().DataDictionary[htBackupTagKey] = copyHtShBackup;
                    // Rewrites GId references inside the copied backup from the source Gc to the
                    // target Gc.
                    copyHtShBackup.UpdateGid(sourceGc.GId, tagGc.GId);
                }

                var jsDwgc = sourceRcj.GetJsDwgcCommon(sourceGc);
                if (jsDwgc != null)
                {
                    tagRcj.GetJsCommon().DwgcRcjDictionary[tagGc.GId] = jsDwgc.DeepCopyWithSerialize();
                }
            }
            catch (Exception ex)
            {
                EpLog.Error(nameof(UpDateRcjBackUp), nameof(UpDateRcjBackUp), ex);
            }
        }

        /// <summary>
        /// 拷贝备用字段
        /// </summary>
        public void UpDateRcjJsshData(ZaoJia_GcBase sourceGc, ZaoJia_GcBase tagGc)
        {
            // Unlike UpDateRcjBackUp, the source and target data end up on the same Rcj objects of
            // the source Gc. Entries the target already has are left untouched.
            var bll = IOFunctions.GetInstance();
            foreach (var rcj in (sourceGc.GcData(EpDataType.ZaoJia_Rcj) as ListEx<ZaoJia_Rcj>))
            {
                var htShBackup = rcj.GetHtBackupByGc(sourceGc);
                var htShBackupTagGc = rcj.GetHtBackupByGc(tagGc);
                // A DbSh target uses its own derived key; any other target uses the plain "Ht"
                // key. The Ss key below follows the same rule.
                var htBackupTagKey = tagGc.IsDbSh() ? tagGc.GetDbShDwgcRcjBackupKey("Ht") : "Ht";
                // Copies only when the source has an Ht backup and the target does not yet have
                // one.
                if (htShBackup != null && htShBackupTagGc == null)
                {
                    var copyHtShBackup = bll.DeepCopyWithSerialize(htShBackup);
                    rcj.GetBackup().DataDictionary.Add(htBackupTagKey, copyHtShBackup);
                }

                var ssBackup = rcj.GetSsBackupByGc(sourceGc);
                var ssBackupTagGc = rcj.GetSsBackupByGc(tagGc);
                var backupTagKey = tagGc.IsDbSh() ? tagGc.GetDbShDwgcRcjBackupKey("Ss") : "Ss";
                if (ssBackup != null && ssBackupTagGc == null)
                {
                    var copySsBackup = bll.DeepCopyWithSerialize(ssBackup);
                    rcj.GetBackup().DataDictionary.Add($"{backupTagKey}", copySsBackup);
                }

                var shDwgcCommon = rcj.GetSsDwgcCommon(sourceGc);
                // Adds the Ss common copy only when the target GId has no entry yet, so repeated
                // calls keep the first copy.
                if (!rcj.GetSsCommon().DwgcRcjDictionary.TryGetValue(tagGc.GId, out _))
                {
                    rcj.GetSsCommon().DwgcRcjDictionary.Add(tagGc.GId, bll.DeepCopyWithSerialize(shDwgcCommon));
                }
            }
        }

        /// <summary>
        /// Returns false when either Gc is missing. Otherwise it needs both the Rcj fields,
        /// compared under the given mode, and the per-Gc common data to match. Js or Sh common data
        /// is chosen by the source Gc alone.
        /// </summary>
        public bool RcjEqual(ZaoJia_GcBase sourceGc, ZaoJia_GcBase tagGc, ZaoJia_Rcj rcjSource, ZaoJia_Rcj rcjTaget,
            byte mode)
        {
            if (sourceGc == null || tagGc == null)
            {
                return false;
            }

            bool isJsGc = sourceGc.IsJs();
            var sCommon = isJsGc? rcjSource.GetJsDwgcCommon(sourceGc):rcjSource.GetShDwgcCommon(sourceGc);
            var tCommon = isJsGc? rcjTaget.GetJsDwgcCommon(tagGc):rcjTaget.GetShDwgcCommon(tagGc);
            return rcjSource.IsEqual(rcjTaget, mode) && sCommon.IsEqual(tCommon);
        }

        public bool NeedShowChangeZhdjView(ZaoJia_GcBase gc, ZaoJia_GC_Zhys selZhys)
        {
            using var config = gc.UsingPropertyInjectConfig(gc.GetPropertyConfig());
            var qd = selZhys.Children.FirstOrDefault() as ZaoJia_GC_Zhys;
            // Returns false only for exactly one child with Zmlb "独" and Sjgcl_Qd above zero. A
            // single child with Sjgcl_Qd 0 gives true. With no children, the count test
            // short-circuits before qd is read.
            return selZhys.Children.Count != 1 || qd.Zmlb != "独" || qd.Sjgcl_Qd <= 0;
        }

        /// <summary>
        /// Does nothing when gc or selZhys is null. Otherwise the insert runs inside the Gc's
        /// property-inject config scope.
        /// </summary>
        public void InsertZcsbToYss(string gcGuid, ZaoJia_GcBase gc, int ysid, ZaoJia_GC_Zhys selZhys, int dezcId,
            Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj> tupleDezcRcj)
        {
            if (gc != null && selZhys != null)
            {
                using var config = gc.UsingPropertyInjectConfig(gc.GetPropertyConfig());
                YssFunctions_STD.GetInstance()
                    .InsertZcsbToYssCommon(gcGuid, gc, ysid, selZhys, dezcId, tupleDezcRcj);
            }
        }


        public virtual bool Paste_Yss(string gcGuid_target, int selZhysId_target, bool IsPasteQd,
            bool isCut, out List<ZaoJia_GC_Zhys> lstPaste)
        {
            // Set first so the out list is empty rather than unassigned when the target Gc is not
            // found and false is returned.
            lstPaste = new List<ZaoJia_GC_Zhys>();
            var gc = CommonStd.Gc(gcGuid_target);
            if (gc!=null)
            {
                using var config = gc.UsingPropertyInjectConfig(gc.GetPropertyConfig());
                return YssView.GetInstance()
                    .Paste_YssCommon(gcGuid_target, selZhysId_target, IsPasteQd, isCut, out lstPaste);
            }
            return false;
        }

        public void DealCgJx(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
        {
            JsshYssApi.SetIsSpecialField(gc, zhys);
        }

        public virtual bool IsShowQddetree(ZaoJia_GcBase curGc)
        {
            return true;
        }

        /// <summary>
        /// Reacts only to the "CxhtTabItem" tab. qdlb 0 sends "FbfxCxht", and any other value sends
        /// "CsxmCxht".
        /// </summary>
        public void YssFzContentShowExtend(string windowGuid, ZaoJia_GcBase curGc,
            int qdlb, string selTabItemName)
        {
            if (selTabItemName == "CxhtTabItem")
            {
                GlobalData.SendMessage(windowGuid, qdlb == 0 ? "FbfxCxht" : "CsxmCxht",
                    "ShowDataCxht");
            }
        }

        /// <summary>
        /// Does nothing here. Overrides supply the behaviour.
        /// </summary>
        public virtual void UpdateIsPpFlag(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, bool isOnChanging = true)
        {
           
        }

        public string ZhdjShowText(ZaoJia_GcBase gc)
        {
            // An Sh Gc shows the first label, and every other Gc shows the second.
            if (gc.IsSh())
            {
                return "审定单价";
            }

            return "结算单价";
        }
        // 一级菜单上插空行
        public ZaoJia_GC_Zhys InsertBlankToWhere(ZaoJia_GcBase currentGc,
            ZaoJia_GC_Zhys zhys, ListEx<ZaoJia_GC_Zhys> lstZhys, bool isForward)
        {
            // Like the other two blank-row methods below, this one holds the Gc's property-inject
            // config until YssStd returns.
            using var config = currentGc.UsingPropertyInjectConfig(currentGc.GetPropertyConfig());
            return YssStd.InsertBlankToWhere(currentGc, zhys, lstZhys, isForward);
        }

        public ZaoJia_GC_Zhys InsertBlankCsToWhere(ZaoJia_GcBase currentGc,
            ZaoJia_GC_Zhys zhys, ListEx<ZaoJia_GC_Zhys> lstCsxm, string insertTarget)
        {
            using var config = currentGc.UsingPropertyInjectConfig(currentGc.GetPropertyConfig());
            return YssStd.InsertBlankCsToWhere(currentGc, zhys, lstCsxm, insertTarget);
        }

        

        public ZaoJia_GC_Zhys AddBlankToWhere(ZaoJia_GcBase currentGc, byte cslb,
            ListEx<ZaoJia_GC_Zhys> lstZhys)
        {
            using var config = currentGc.UsingPropertyInjectConfig(currentGc.GetPropertyConfig());
            return YssStd.AddBlankToWhere(currentGc, cslb, lstZhys);
        }
    }
}
