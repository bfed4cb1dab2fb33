/*
 * Bulk deletion of bill-of-quantities rows, either in one project part (gcGuid) or in every
 * qualifying part of the same project. Both entry points pick rows from
 * YssFunctions_STD.GetYssItems, delete them with DeleteYss in two calls split by Cslb (0, then 2),
 * and then run CalAll with EnumCal.清单 on each part they changed. For the current part only, the
 * work runs inside an UndoBatch. Across the project, each part's undo/redo history is cleared,
 * IsCached is reset and the project is marked modified instead. A small filter for Js/Sh modes
 * sits alongside.
 */
using MonitoredUndo;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface.Yss;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.Bizlogic.Service.Yss;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.Container;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save
{
    /// <summary>
    /// 工程量清单
    /// </summary>
    public partial class JsshYss : YssService, IJsshYss
    {
        public IList<ZaoJia_GC_Zhys> FiterlstCsxmQd(IList<ZaoJia_GC_Zhys> lstCsxm, ZaoJia_GcBase gc)
        {
            // In Js or Sh mode, rows whose JsshExpand has IsHtn set are dropped into a new list.
            // Otherwise the caller's list instance is returned unchanged.
            if (gc.IsJs() || gc.IsSh())
            {
                return lstCsxm.Where(o => !o.GetJsshExpand(gc).IsHtn).ToList();
            }

            return lstCsxm;
        }

        /// <summary>
        ///    批量删除工程量为0的行
        /// </summary>
        [MethodCallbackRefresh]
        protected virtual void PlDeleteGclZeroHtw(string gcGuid, bool isCurGc, byte deleteLb, bool isLockQd)
        {
            // gc is read once and used for every Sl lookup, so quantities are judged in that
            // part's Jssh context.
            var gc = CommonStd.Gc(gcGuid);
            var project = gc.ProjectGcGuid;
            if (isCurGc)
            {
                var YssFunctions = YssFunctions_STD.GetInstance();
                ListEx<ZaoJia_GC_Zhys>? lstCsxmAll = YssFunctions.GetYssItems(gcGuid, 3);

                List<ZaoJia_GC_Zhys>? glist = null;
                // deleteLb selects which rows count: 0 is ZhysLb 0 only, 1 is ZhysLb 1 only, 2 is
                // both. Each case needs Sl == 0 and IsDel false.
                if (deleteLb == 0)
                {
                    glist = lstCsxmAll.Where(o => o.ZhysLb == 0 && o.GetJsshCommon(gc).Sl == 0 && !o.IsDel).ToList();
                }
                else if (deleteLb == 1)
                {
                    glist = lstCsxmAll.Where(o => o.ZhysLb == 1 && o.GetJsshCommon(gc).Sl == 0 && !o.IsDel).ToList();
                    // Rows whose Tzbz is "锁" are deleted only when isLockQd is true. The deleteLb
                    // == 0 branch applies neither this filter nor Descendants.
                    if (!isLockQd)
                    {
                        glist = glist.Where(o => o.Tzbz != "锁").ToList();
                    }

                    glist = ParentAndChildren.Descendants(glist, true);
                }
                else if (deleteLb == 2)//两个都删除
                {
                    // Example with isLockQd false: A (ZhysLb 0, Sl 0, Cslb 0) is kept. B (ZhysLb
                    // 1, Sl 0, Tzbz "锁") is dropped by the lock filter. C (ZhysLb 1, Sl 5) fails
                    // the Sl test. Only A reaches DeleteYss, through the Cslb 0 call.
                    glist = lstCsxmAll.Where(o =>
                    {
                        if (o.ZhysLb == 0 || o.ZhysLb == 1)
                        {
                            if (o.GetJsshCommon(gc).Sl == 0)
                            {
                                return !o.IsDel;
                            }
                            
                        }
                        return false;
                    }).ToList();
                    if (!isLockQd)
                    {
                        glist = glist.Where(o => o.Tzbz != "锁").ToList();
                    }
                    // The list returned by ParentAndChildren.Descendants(glist, true) replaces
                    // glist and is what gets deleted.
                    glist = ParentAndChildren.Descendants(glist, true);
                }

                // If deleteLb is outside 0..2, glist stays null. That case and an empty match both
                // leave without opening an undo batch.
                if (glist == null || glist.Count == 0)
                {
                    return;
                }

                // Declared with using, so the batch stays open until the method returns and covers
                // both deletions and the recalculation.
                using var undoBatch = new UndoBatch(gc,
                    "批量删除工程量为0的项", UndoRedoCallBack, EnumUndoRedoView.Gc);

                // Rows are deleted in two groups, Cslb 0 first and then Cslb 2. Rows with any
                // other Cslb are never deleted here.
                var glist1 = glist.Where(o => o.Cslb == 0).ToList();
                if (glist1.Count > 0)
                {
                    YssFunctions.DeleteYss(gcGuid, glist1, false, false);
                }

                var glist2 = glist.Where(o => o.Cslb == 2).ToList();
                if (glist2.Count > 0)
                {
                    YssFunctions.DeleteYss(gcGuid, glist2, false, false);
                }

                //删除之后需要重新计算掌控信息
                if (GlobalZaoJia.ZaoJiaData.ContainsKey(project))
                {
                    // Recalculation runs only when the project is loaded in
                    // GlobalZaoJia.ZaoJiaData. Otherwise the rows are deleted and nothing is
                    // recalculated.
                    GlobalZaoJia.ZaoJiaData[project].Project.Cal.CalAll(gc.GcGuid, EnumCal.清单, false);
                }
            }
            else
            {
                // Without a loaded project entry, the all-parts mode does nothing at all.
                if (GlobalZaoJia.ZaoJiaData.ContainsKey(project))
                {
                    var YssFunctions = YssFunctions_STD.GetInstance();
                    var getXmtreeFunctions = XmtreeFunctions_STD.GetInstance();
                    // Only tree nodes that are not IsHt() and have Lb 3 or 1 are processed. ToList
                    // takes a snapshot before the loop modifies anything.
                    foreach (var item in GlobalZaoJia.ZaoJiaData[project].LstXmTree.Where(o => !o.IsHt() && (o.Lb == 3 || o.Lb == 1)).ToList())
                    {
                        var gcGuids = item.GcGuid;
                        var lstCsxmAll = YssFunctions.GetYssItems(gcGuids, 3);

                        List<ZaoJia_GC_Zhys>? glist = null;
                        if (deleteLb == 0)
                        {
                            // Quantities here are read through each tree item rather than the gc
                            // passed in, so every part is judged in its own context.
                            glist = lstCsxmAll.Where(o => o.ZhysLb == 0 && o.GetJsshCommon(item).Sl == 0 && !o.IsDel).ToList();
                        }
                        else if (deleteLb == 1)
                        {
                            glist = lstCsxmAll.Where(o => o.ZhysLb == 1 && o.GetJsshCommon(item).Sl == 0 && !o.IsDel).ToList();
                            if (!isLockQd)
                            {
                                glist = glist.Where(o => o.Tzbz != "锁").ToList();
                            }
                            glist = ParentAndChildren.Descendants(glist, true);
                        }
                        else if (deleteLb == 2)//两个都删除
                        {
                            glist = lstCsxmAll.Where(o =>
                            {
                                if (o.ZhysLb == 0 || o.ZhysLb == 1)
                                {
                                    if (o.GetJsshCommon(item).Sl == 0)
                                    {
                                        return !o.IsDel;
                                    }
                                   
                                }
                                return false;
                            }).ToList();
                            if (!isLockQd)
                            {
                                glist = glist.Where(o => o.Tzbz != "锁").ToList();
                            }
                            glist = ParentAndChildren.Descendants(glist, true);
                        }

                        // A part with no matching rows is skipped. Its cache flag, undo history
                        // and totals are left as they were.
                        if (glist?.Count == 0)
                        {
                            continue;
                        }

                        var glist1 = glist.Where(o => o.Cslb == 0).ToList();
                        if (glist1.Count > 0)
                        {
                            YssFunctions.DeleteYss(gcGuids, glist1, false, false);
                        }

                        var glist2 = glist.Where(o => o.Cslb == 2).ToList();
                        if (glist2.Count > 0)
                        {
                            YssFunctions.DeleteYss(gcGuids, glist2, false, false);
                        }

                        //设置相关工程为未缓存
                        getXmtreeFunctions.ClearGcUndoRedo(gcGuids);
                        // No UndoBatch is used in this mode, so the part's undo/redo history is
                        // cleared and IsCached is reset after deleting.
                        item.IsCached = false;

                        //开始重新计算掌控
                        GlobalZaoJia.ZaoJiaData[project].Project.Cal.CalAll(item.GcGuid, EnumCal.清单, false);
                    }
                    // The project is flagged as modified even if every part was skipped.
                    GlobalZaoJia.ZaoJiaData[project].Project.IsModified = true;
                }
            }
        }

        /// <summary>
        /// Permanently removes rows flagged IsDel, in the current part or across all qualifying
        /// parts, using the same undo, cache and recalculation pattern as the zero-quantity
        /// deletion.
        /// </summary>
        [MethodCallbackRefresh]
        protected virtual void PlDeleteDelHtw(string gcGuid, bool isCurGc)
        {
            var commonFunctions_STD = CommonFunctions_STD.GetInstance();
            var gc = commonFunctions_STD.Gc(gcGuid);

            if (isCurGc)
            {
                // The batch is opened before any deletion, so the fee-item removals and the row
                // removals fall into one batch.
                using var undoBatch = new UndoBatch(gc,
                    "批量删除所有假删除项", UndoRedoCallBack, EnumUndoRedoView.Gc);

                var project = gc.ProjectGcGuid;
                PlDeleteIsDelForOneDwgc(gcGuid, gc);

                if (GlobalZaoJia.ZaoJiaData.ContainsKey(project))
                {
                    GlobalZaoJia.ZaoJiaData[project].Project.Cal.CalAll(gc.GcGuid, EnumCal.清单, false);
                }
            }
            else
            {
                var project = gc.ProjectGcGuid;

                if (GlobalZaoJia.ZaoJiaData.ContainsKey(project))
                {
                    var getXmtreeFunctions = XmtreeFunctions_STD.GetInstance();
                    foreach (var item in GlobalZaoJia.ZaoJiaData[project].LstXmTree.Where(o => !o.IsHt() && (o.Lb == 3 || o.Lb == 1)).ToList())
                    {
                        string item1 = item.GcGuid;
                        // Each part is resolved separately, so its own fee-item functions and
                        // dictionary are used in the helper.
                        var gc1 = commonFunctions_STD.Gc(item1);
                        PlDeleteIsDelForOneDwgc(item1, gc1);
                        getXmtreeFunctions.ClearGcUndoRedo(item1);
                        item.IsCached = false;

                        GlobalZaoJia.ZaoJiaData[project].Project.Cal.CalAll(item.GcGuid, EnumCal.清单, false);
                    }
                    GlobalZaoJia.ZaoJiaData[project].Project.IsModified = true;
                }
            }
        }

        /// <summary>
        /// Works in two stages for one part. First, for every ZhysLb 0 row that is not blank, the
        /// fee entries in currentGc.GetDezcDic() under that row's Id that are marked IsDel are
        /// deleted. Then the IsDel rows themselves are deleted.
        /// </summary>
        private void PlDeleteIsDelForOneDwgc(string gcGuid, ZaoJia_GcBase currentGc)
        {
            var YssFunctions = YssStd;
            ListEx<ZaoJia_GC_Zhys>? lstCsxmAll = YssFunctions.GetYssItems(gcGuid, 3);

            // Fee entries are deleted through a Dezc_HuanSuan_Decorator wrapped around the part's
            // Dezc functions, not through the bare functions.
            IDezcFunctions_STD jssh_DezcFunctions = new Dezc_HuanSuan_Decorator(CommonStd.GetGcFunctions(currentGc).Dezc);
            
            var dezcDic = currentGc.GetDezcDic();

            foreach (var item in lstCsxmAll.Where(o => o.ZhysLb == 0 && !o.IsBlank).ToList())
            {
                if (dezcDic.ContainsKey(item.Id))
                {
                    var dezcIds = dezcDic[item.Id].Where(o => o.IsDel).Select(o => o.Id).ToArray();
                    // DeleteList runs only when at least one flagged entry exists. Its out result
                    // is discarded.
                    if (dezcIds.Length != 0)
                    {
                        jssh_DezcFunctions.DeleteList(item.Id, dezcIds, out _);
                    }
                }
            }
            //删除结算假删除项（结算新增的清单，在结算工程量清单这儿会真删除）
            var glist1 = lstCsxmAll.Where(o => o.Cslb == 0 && o.IsDel && o.ZhysLb != 4).ToList();
            // Rows with ZhysLb 4 are excluded from both deletions even when flagged IsDel.
            if (glist1.Count > 0)
            {
                YssFunctions.DeleteYss(gcGuid, glist1, false, false);
            }

            //删除送审假删除项（送审新增的清单，在结算工程量清单这儿会真删除）
            var glist2 = lstCsxmAll.Where(o => o.Cslb == 2 && o.IsDel && o.ZhysLb != 4).ToList();
            // As with the first group, only rows with Cslb 2 are deleted here. Flagged rows with
            // any other Cslb remain.
            if (glist2.Count > 0)
            {
                YssFunctions.DeleteYss(gcGuid, glist2, false, false);
            }
        }
    }
}
