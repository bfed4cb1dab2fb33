/*
 * Manages two kinds of edits on the cost tree's budget items: clearing their calculation
 * expressions, and switching phased (分期) settlement on, off or to a different phase count or mode.
 * Clearing either runs on the current project as one undo batch, or runs across the project's
 * sub-entries with undo history cleared instead. ChangeFenQi reads the old phase settings from the
 * JSSH values and compares them with the requested ones. It then calls one of the convert, add,
 * remove or mode-update helpers to reshape each item's per-phase list, and finally triggers a full
 * recalculation. Linking an item to a contract bill, and unlinking it, are wrapped in undo batches
 * so each can be reverted in one step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.Bizlogic.Service.Yss;
using Alvorio.ZaoJia.NetCore.ControlFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using MonitoredUndo;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save
{
    public partial class JsshYss : YssService, IJsshYss
    {
        #region 造价树上的取算或删除计算过程方法

        //删除计算过程
        [MethodCallbackRefresh]
        protected virtual void PlDeleteJsGcHtw(string gcGuid, bool isCurGc, bool isDealLockQd)
        {
            // The entry is resolved up front because both branches need it: the current branch
            // uses it as the undo owner, the other uses its ProjectGcGuid to reach the whole
            // project.
            var gc = CommonFunctions_STD.GetInstance().Gc(gcGuid);
            if (isCurGc)
            {
                // Only items of the JsGc category are fetched; when none exist the method returns
                // before opening an undo batch, so no empty batch is recorded.
                var items = YssFunctions_STD.GetInstance().GetYssItems(gcGuid, Convert.ToByte(YssXmLb.JsGc)).ToList();
                if (items.Count == 0)
                {
                    return;
                }
                //这里修改了，原来的实现方法是每条一次udnobatch,里面又有多个undobatch导致单次撤销是单个清单的
                using (new UndoBatch(gc, "批量删除计算过程", UndoRedoCallBack))
                {
                    // All per-item OnChanging records made inside the helper fall into this one
                    // batch, so a single undo restores every cleared expression together.
                    PlDeleteJsGcForCall(gcGuid, gc, items, isCurGc, isDealLockQd);
                }
            }
            else
            {
                // In this branch the work spans every matching entry of the owning project rather
                // than the given entry alone, and no undo batch is opened.
                var pGcGuid = gc.ProjectGcGuid;

                // If the project is not loaded in ZaoJiaData the call does nothing at all.
                if (GlobalZaoJia.ZaoJiaData.ContainsKey(pGcGuid))
                {
                    var fun = YssFunctions_STD.GetInstance();
                    // Keeps the tree entries that are not contracts (IsHt) and whose Lb is 1 or 3.
                    var lstGc = GlobalZaoJia.ZaoJiaData[pGcGuid].LstXmTree.Where(o => !o.IsHt() && (o.Lb == 3 || o.Lb == 1)).ToList();
                    //232654
                    foreach (var item in lstGc)
                    {
                        var subGcGuid = item.GcGuid;
                        var lstItems = fun.GetYssItems(subGcGuid, Convert.ToByte(YssXmLb.JsGc)).ToList();
                        if (lstItems.Count == 0)
                        {
                            continue;
                        }
                        PlDeleteJsGcForCall(subGcGuid, item, lstItems, isCurGc, isDealLockQd);
                        // Marking the entry uncached, and the project modified below, makes later
                        // reads reload the cleared data and flags it for saving.
                        item.IsCached = false;
                    }
                    GlobalZaoJia.ZaoJiaData[pGcGuid].Project.IsModified = true;
                }
            }
        }

        /// <summary>
        /// Shared worker for both branches of PlDeleteJsGcHtw. It filters the list, blanks each
        /// remaining item's Jss, records the change, and then lets the Yss functions clear the
        /// dependent data.
        /// </summary>
        private void PlDeleteJsGcForCall(string gcGuid, ZaoJia_GcBase currentGc, List<ZaoJia_GC_Zhys> lstItems, bool isCurGc, bool isDealLockQd)
        {
            var yssFun = YssFunctions_STD.GetInstance();
            // Unless the caller asks to include locked items, items whose Tzbz equals the lock
            // marker are dropped and keep their expressions.
            if (!isDealLockQd)
            {
                //锁定时不处理
                lstItems = lstItems.Where(o => !"锁".Equals(o.Tzbz)).ToList();
            }
            // Items already flagged IsDel are skipped whatever the lock setting.
            lstItems = lstItems.Where(o => !o.IsDel).ToList();
            lstItems.ForEach(o =>
            {
                // The old value is captured before the assignment so that OnChanging can pair the
                // old and new value for undo.
                var oldValue = o.GetJsshCommon(currentGc).Jss;
                o.GetJsshCommon(currentGc).Jss = string.Empty;
                //add undoredo
                GlobalData.ChangeFactory.OnChanging(currentGc, o, o.GetJsshPropertyName(currentGc) + ".Jss", oldValue, o.GetJsshCommon(currentGc).Jss);
                //232726 标准不处理:不处理页面处理
                //247933 标准不处理 子目添加特征不走设置工程量代码，这里会导致问题
                if (o.ZhysLb != 5)
                {
                    // Items whose ZhysLb is 5 keep only the Jss blanking above; every other item
                    // also goes through ClearJssOfZhys.
                    yssFun.ClearJssOfZhys(gcGuid, o);
                }
            });
            //非当前施工有公式需要清楚undo/redo，
            //因为线上对gcguid分了xtree和page，外面是undoredoservice,取消计算时调用了resetxtree,将undoredoservice清除了
            //但page的没清除
            if (!isCurGc)
            {
                // For non-current entries the tree undo history is wiped, because the recorded
                // changes there were not grouped into a batch.
                xmTree_STD.ClearGcUndoRedo(gcGuid);
            }
        }
        #endregion

        #region 调整联动单元 分期属性相关的操作

        //232319
        [MethodCallbackRefresh]
        [AutoTestMethod]
        public virtual void ChangeFenQi(ZaoJia_GcBase curGc, bool isFq, bool isFqGcl, int fqCount)
        {
            // Old values are parsed leniently: if the parse fails, oldIsJsFq stays false and
            // oldJsFqCount becomes 0.
            var oldIsJsFq = false;
            bool oldIsFqGcl;
            int oldJsFqCount;
            bool.TryParse(curGc.GetValue("JSSH", "ISJSFQ"), out oldIsJsFq);
            var str = curGc.GetValue("JSSH", "JSFQFS");
            // JSFQFS "1" is written for quantity mode and "2" for ratio mode. "0", which is
            // written when phasing is turned off, is also read here as quantity mode.
            if (str == "0"|| str == "1")
            {
                oldIsFqGcl = true;
            }
            else
            {
                oldIsFqGcl = false;
            }
            int.TryParse(curGc.GetValue("JSSH", "JSFQNUM"), out oldJsFqCount);
            // Decision order: enabling from off converts everything; when phasing is already on,
            // the count and mode are compared; disabling converts back to non-phased.
            if (isFq)
            {
                if (!oldIsJsFq)
                {
                    //将非分期状态转化为分期状态
                    ConvertNoFqStatusToFqStatus(curGc, isFqGcl, fqCount);
                }
                else
                {
                    //仅调整分期数
                    curGc.SetValue("JSSH", "ISJSFQ", isFq.ToString());
                    // Same mode as before: only the phase count can change.
                    if (isFqGcl == oldIsFqGcl)
                    {
                        if (fqCount > oldJsFqCount)
                        {
                            //new is bigger
                            //添加分期
                            AddFqsWhenFq(curGc, fqCount, oldJsFqCount, isFqGcl);
                        }
                        else if (fqCount == oldJsFqCount)
                        {
                            // With nothing changed, the method returns here, before the RCJ reset,
                            // undo clearing and recalculation at the end.
                            return;
                        }
                        else
                        {
                            //old is bigger
                            //减少分期
                            RemoveFqsWhenFq(curGc, fqCount, oldJsFqCount, isFqGcl);
                        }
                        // The new count is stored only after Add or Remove has read the old count
                        // it was given.
                        curGc.SetValue("JSSH", "JSFQNUM", fqCount.ToString());
                    }
                    else
                    {
                        // Mode changed: the mode and count are written first, then the lists are
                        // resized. The add and remove paths also set each item's Fqfs, so
                        // UpdateZhysFqfs is called only when the count is unchanged.
                        curGc.SetValue("JSSH", "JSFQFS", isFqGcl ? "1" : "2");
                        curGc.SetValue("JSSH", "JSFQNUM", fqCount.ToString());
                        if (fqCount > oldJsFqCount)
                        {
                            //new is bigger
                            //添加分期
                            AddFqsWhenFq(curGc, fqCount, oldJsFqCount, isFqGcl);
                        }
                        else if (fqCount < oldJsFqCount)
                        {
                            //old is bigger
                            //减少分期
                            RemoveFqsWhenFq(curGc, fqCount, oldJsFqCount, isFqGcl);
                        }
                        else
                        {
                            //更改方式
                            UpdateZhysFqfs(curGc, isFqGcl);
                        }
                    }
                }
            }
            else
            {
                // Turning phasing off overwrites all three JSSH values and clears the item lists
                // whatever the previous state was.
                ConvertFqStatusToNoFqStatus(curGc);
            }
            if (curGc != null)
            {
                // The labour/material/machine (RCJ) phase data is rebuilt only when the count or
                // the on/off flag changed; a mode-only change leaves it untouched.
                if (oldJsFqCount != fqCount || oldIsJsFq != isFq)
                {
                    //清除人材机分期
                    //262244
                    var treeBms= JsshRcjApi.ReadRcjTreeBm();
                    if (treeBms?.Count > 0)
                    {
                        //262852
                        if (isFq)
                        {
                            // Builds one range per phase; for fqCount 3 the string is
                            // "1-1;2-2;3-3", with no trailing separator.
                            var sbFqData = new System.Text.StringBuilder();
                            //262852 
                            //修复：锁定当前数据，再切换合同，然后工程精灵再切换，就看到数据了
                            for (var i = 0; i < fqCount; i++)
                            {
                                sbFqData.Append($"{i + 1}-{i + 1}");
                                if (i != fqCount - 1)
                                {
                                    sbFqData.Append(";");
                                }
                            }
                            //审计时 主材清单不指定分期 释放的材料表跟按市场价格计算的设备表需要处理

                            //为什么要按分布工程分期？如何区分合同分布工程： 兼容全费用 清单区分一下
                            foreach (var bh in treeBms)
                            {
                                // Only tree tabs that IsRcjTreeTcTab accepts and whose code does
                                // not start with "SS" receive the phase ranges, and each has its
                                // own per-tab phase flag set to "false".
                                if (curGc.IsRcjTreeTcTab(bh) && bh?.StartsWith("SS") == false)
                                {
                                    //分布也需要分期 233850 设备表 只有分布工程，需要设置分期 20250210
                                    curGc.SetRcjFqData(bh, sbFqData.ToString());
                                    curGc.SetIsRcjTreeJsFq(bh,"false");
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            foreach (var bh in treeBms)
                            {
                                // When phasing is off, the stored JSFQDATA value of every tree tab
                                // is emptied.
                                curGc.SetValue("JSSH", $"{bh.GetRcjTreeBm()}JSFQDATA", "");
                            }
                        }
                    }
                    //清除按分布工程分期
                    var lstRcj = curGc.GetJsshDwgcRcjhzMxList();
                    if (lstRcj?.Count > 0)
                    {
                        // A count of 0, for example when phasing is being turned off, is passed as
                        // 1, so the RCJ rows always get at least one phase.
                        JsshRcjViewHelpers.SetRcjFq(curGc, lstRcj?.ToList(), fqCount > 0 ? fqCount : 1);
                    }
                }
            }
            // Page undo history is cleared because the list rewrites above were not recorded as
            // undoable changes. The entry is then marked stale and modified, and the whole project
            // calculation reruns for this entry.
            XmPageView.GetInstance().ClearGcUndoRedo(curGc.GcGuid, false);
            curGc.IsCached = false;
            curGc.GetProject().IsModified = true;
            GlobalZaoJia.ZaoJiaData[curGc.ProjectGcGuid].Project.Cal.CalAll(curGc.GcGuid, EnumCal.Gczjs, false);
        }
        /// <summary>
        /// 将分期状态转化为非分期状态
        /// </summary>
        /// <param name="curGc"></param>
        public void ConvertFqStatusToNoFqStatus(ZaoJia_GcBase curGc)
        {
            // Writes the disabled state and then resets every live ZhysLb 1 item to an empty phase
            // list with Fqfs 0. A null list is replaced by a new one, so callers can rely on it
            // being non-null afterwards.
            var oldIsJsFq = false;
            //1.更改计算基础属性
            curGc.SetValue("JSSH", "ISJSFQ", oldIsJsFq.ToString());
            curGc.SetValue("JSSH", "JSFQFS", "0");
            curGc.SetValue("JSSH", "JSFQNUM", "0");
            //2.清除分期数据
            YssStd.GetYssItems(curGc.GcGuid, Convert.ToByte(YssXmLb.JsGc))
                .Where(o => o.ZhysLb == 1 && !o.IsDel).ToList().ForEach(o =>
                {
                    var curJsCommon = o.GetJsshCommon(curGc);
                    if (curJsCommon.LstFqGcl == null)
                    {
                        curJsCommon.LstFqGcl = new List<ZhysFqGclJsCommon>();
                    }
                    else
                    {
                        curJsCommon.LstFqGcl.Clear();
                    }
                    curJsCommon.Fqfs = 0;
                });
            // Tree undo history is cleared so that undo cannot bring back phase lists that no
            // longer match the JSSH settings.
            xmTree_STD.ClearGcUndoRedo(curGc.GcGuid);

        }

        /// <summary>
        /// 将非分期状态转化为分期状态
        /// </summary>
        /// <param name="curGc"></param>
        /// <param name="isFqGcl"></param>
        /// <param name="fqs"></param>
        public void ConvertNoFqStatusToFqStatus(ZaoJia_GcBase curGc, bool isFqGcl, int fqs)
        {
            // Writes the enabled state, mode and count, then builds a fresh phase list for each
            // JsGc item through InitZhysFq.
            var oldIsJsFq = true;
            //1.更改计算基础属性
            curGc.SetValue("JSSH", "ISJSFQ", oldIsJsFq.ToString());
            curGc.SetValue("JSSH", "JSFQFS", isFqGcl ? "1" : "2");
            curGc.SetValue("JSSH", "JSFQNUM", fqs.ToString());
            //2.增加分期数据
            var lstItems = YssStd.GetYssItems(curGc.GcGuid, Convert.ToByte(YssXmLb.JsGc));
            if (lstItems == null)
            {
                // A null item collection leaves the JSSH values already written and skips the
                // per-item initialisation.
                return;
            }
            lstItems.ForEach(o =>
            {
                // Every returned item is passed on without an IsDel or ZhysLb filter; InitZhysFq
                // applies its own ZhysLb check.
                InitZhysFq(curGc, o, isFqGcl ? Convert.ToByte(EnumKs_fs.FileGCL) : Convert.ToByte(EnumKs_fs.Ratio), fqs);
            });
        }

        /// <summary>
        /// 初始化指引数的分期
        /// </summary>
        /// <param name="zhys"></param>
        /// <param name="fqfs"></param>
        /// <param name="fqs"></param>
        public void InitZhysFq(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys zhys, byte fqfs, int fqs)
        {
            // Any exception is logged and swallowed, so one failing item does not stop the ForEach
            // in the caller.
            try
            {
                if (curGc != null && zhys != null)
                {
                    //262884 分期没有清除
                    var curJsCommon = zhys.GetJsshCommon(curGc);

                    // Items with a ZhysLb other than 0 or 1 lose any earlier phase list and keep
                    // their Fqfs unchanged.
                    if (zhys.ZhysLb!=1&&zhys.ZhysLb!=0)
                    {
                        //若指引数被设置成子目、单项、单位工程时，之前设置的取费基础分期将被清除
                        curJsCommon.LstFqGcl = new List<ZhysFqGclJsCommon>();
                        return;
                    }
                    else
                    {
                        if (curJsCommon.LstFqGcl == null)
                        {
                            curJsCommon.LstFqGcl = new List<ZhysFqGclJsCommon>();
                        }
                        else
                        {
                            curJsCommon.LstFqGcl.Clear();
                        }
                    }
                    curJsCommon.Fqfs = fqfs;
                    var lstFqGcl = new List<ZhysFqGclJsCommon>();
                    // Items for which IsFqSameZhys holds get the full quantity at 100 in every
                    // phase.
                    if (zhys.IsFqSameZhys(curGc))
                    {
                        for (var i = 0; i < fqs; i++)
                        {
                            var fqGcl = new ZhysFqGclJsCommon
                            {
                                Fq = (i + 1),
                                FqBl = 100,
                                FqResult = curJsCommon.Sl,
                                FqBz = ""
                            };
                            lstFqGcl.Add(fqGcl);
                        }
                    }
                    else
                    {
                        // All other items put everything in phase 1. For fqs 3 and Sl 10 the list
                        // is (1, 100, 10), (2, 0, 0), (3, 0, 0).
                        for (var i = 0; i < fqs; i++)//前面复制最后1期时，都是从第一期开始新增，所以只要改第1期即可
                        {
                            if (i == 0)
                            {
                                var fq1GclBl = 100;
                                var fq1Gcl = new ZhysFqGclJsCommon
                                {
                                    Fq = (i + 1),
                                    FqBl = fq1GclBl,
                                    FqResult = curJsCommon.Sl,
                                    FqBz = ""
                                };
                                lstFqGcl.Add(fq1Gcl);
                            }
                            else
                            {
                                var fqGcl = new ZhysFqGclJsCommon
                                {
                                    Fq = (i + 1),
                                    FqBl = 0,
                                    FqResult = 0,
                                    FqBz = ""
                                };
                                lstFqGcl.Add(fqGcl);
                            }
                        }
                    }
                    // The list built here replaces the one cleared above, so the earlier Clear
                    // only affects other holders of the old list.
                    curJsCommon.LstFqGcl = lstFqGcl;
                }
            }
            catch (Exception ex)
            {
                EpLog.Error("InitZhysFq",nameof(InitZhysFq),ex);
            }
        }

        /// <summary>
        /// 添加计算基础分期
        /// </summary>
        /// <param name="curGc"></param>
        /// <param name="fqs"></param>
        /// <param name="oldFqs"></param>
        public void AddFqsWhenFq(ZaoJia_GcBase curGc, int fqs, int oldFqs, bool isFqGcl)
        {
            // Extends each selected item's phase list by fqs minus oldFqs entries and keeps the
            // existing phases as copies.
            var needDealQd = GetNeedDealQdListForFq(curGc);
            needDealQd.ForEach(o =>
            {
                var curJsCommon = o.GetJsshCommon(curGc);
                curJsCommon.Fqfs = isFqGcl ? Convert.ToByte(EnumKs_fs.FileGCL) : Convert.ToByte(EnumKs_fs.Ratio);
                //添加
                var lstFqGcl = new List<ZhysFqGclJsCommon>();

                // Copying into a new list instead of appending in place leaves any other holder of
                // the old list unchanged. This loop expects LstFqGcl to be non-null.
                foreach (var itemFq in curJsCommon.LstFqGcl)
                {
                    var newItemFq = new ZhysFqGclJsCommon()
                    {
                        Fq = itemFq.Fq,
                        FqBl = itemFq.FqBl,
                        FqResult = itemFq.FqResult,
                        FqBz = itemFq.FqBz
                    };
                    lstFqGcl.Add(newItemFq);
                }
                var addNums = fqs - oldFqs;
                var qdSl = curJsCommon.Sl;
                var isSpecialFq = false;
                if (o.IsFqSameZhys(curGc))
                {
                    isSpecialFq = true;
                }
                // New phases are numbered after oldFqs; going from 2 to 4 phases adds phase 3 and
                // phase 4. Each new phase gets 100 and the full Sl for IsFqSameZhys items, and 0
                // and 0 otherwise.
                for (var i = 0; i < addNums; i++)
                {
                    var fqGcl = new ZhysFqGclJsCommon
                    {
                        Fq = (oldFqs + i + 1),
                        FqBl = isSpecialFq ? 100 : 0,
                        FqResult = isSpecialFq ? qdSl : 0,
                        FqBz = ""
                    };
                    lstFqGcl.Add(fqGcl);
                }
                curJsCommon.LstFqGcl = lstFqGcl;
            });
        }
        /// <summary>
        /// 缩减计算基础分期
        /// </summary>
        /// <param name="curGc"></param>
        /// <param name="fqs"></param>
        /// <param name="oldFqs"></param>
        public void RemoveFqsWhenFq(ZaoJia_GcBase curGc, int fqs, int oldFqs, bool isFqGcl)
        {
            // Shrinks each selected item's phase list by oldFqs minus fqs entries. For items other
            // than IsFqSameZhys ones, the dropped amounts are folded into the last phase that is
            // kept.
            var needDealQd = GetNeedDealQdListForFq(curGc);
            needDealQd.ForEach(o =>
            {
                var curJsCommon = o.GetJsshCommon(curGc);
                curJsCommon.Fqfs = isFqGcl ? Convert.ToByte(EnumKs_fs.FileGCL) : Convert.ToByte(EnumKs_fs.Ratio);

                if (curJsCommon.LstFqGcl == null)
                {
                    curJsCommon.LstFqGcl = new List<ZhysFqGclJsCommon>();
                }
                var removeNums = oldFqs - fqs;
                var oldCouts = curJsCommon.LstFqGcl.Count;
                // Lists that are not longer than the number to remove are left as they are, apart
                // from the Fqfs update.
                if (oldCouts > removeNums)
                {
                    // Example: with 4 phases cut to 2, removeNums is 2 and endIndex is 2. The
                    // entries at index 2 and 3 are summed into the entry at index 1, so the totals
                    // and percentages are kept.
                    var endIndex = oldCouts - removeNums;
                    if (!o.IsFqSameZhys(curGc))
                    {
                        //将多余的分期移至最后一个分期中
                        decimal addSl = 0;
                        decimal addSlBl = 0;
                        for (var i = endIndex; i < oldCouts; i++)
                        {
                            var fqGcl = curJsCommon.LstFqGcl[i];
                            addSl = addSl + fqGcl.FqResult;
                            addSlBl = addSlBl + fqGcl.FqBl;
                        }
                        curJsCommon.LstFqGcl[endIndex - 1].FqResult = curJsCommon.LstFqGcl[endIndex - 1].FqResult + addSl;
                        curJsCommon.LstFqGcl[endIndex - 1].FqBl = curJsCommon.LstFqGcl[endIndex - 1].FqBl + addSlBl;
                        //262876 缩分期还是要处理工料机其他的动态特征取系数
                        if (o.IsGlOtherde(curGc))
                        {
                            // Items for which IsGlOtherde holds have their phase quantities
                            // recomputed by ResetSpecialQdFqSl after the merge.
                            ResetSpecialQdFqSl(curGc, o);
                        }
                    }
                    // For IsFqSameZhys items the extra phases are simply dropped, since each phase
                    // already holds the full quantity.
                    curJsCommon.LstFqGcl.RemoveRange(endIndex, removeNums);
                }
            });
        }
        /// <summary>
        /// 更改分期方式
        /// </summary>
        /// <param name="curGc"></param>
        /// <param name="isFqGcl"></param>
        public void UpdateZhysFqfs(ZaoJia_GcBase curGc, bool isFqGcl)
        {
            // Only changes Fqfs, and only on items with ZhysLb 1 that are not IsSpecial and have
            // Cslb 0 or a non-zero JsType; the phase lists themselves are left unchanged.
            var needDealQd = GetNeedDealQdListForFq(curGc)?.Where(o => o.ZhysLb == 1 && !o.IsSpecial(curGc) && (o.Cslb == 0 || o.GetJsshCommon(curGc).JsType != 0))?.ToList(); //233094
            if (needDealQd == null)
            {
                needDealQd = new List<ZaoJia_GC_Zhys>();
            }
            needDealQd.ForEach(o =>
            {
                var curJsCommon = o.GetJsshCommon(curGc);
                curJsCommon.Fqfs = isFqGcl ? Convert.ToByte(EnumKs_fs.FileGCL) : Convert.ToByte(EnumKs_fs.Ratio);
            });
        }

        #endregion

        #region 相关清单的操作

        /// <summary>
        /// 设置关联合同清单
        /// </summary>
        /// <param name="curGc"></param>
        /// <param name="tagGc"></param>
        /// <param name="curZhys"></param>
        /// <param name="tagQd"></param>
        [MethodCallbackRefresh]
        [AutoTestMethod]
        public virtual void SetGlHtQd(ZaoJia_GcBase curGc, ZaoJia_GcBase tagGc, ZaoJia_GC_Zhys curZhys, ZaoJia_GC_Zhys tagQd)
        {
            // The target entry's project must be loaded; otherwise the link is not set and no undo
            // batch is opened.
            var pGcGuid = tagGc.ProjectGcGuid;
            if (GlobalZaoJia.ZaoJiaData.TryGetValue(pGcGuid, out var glZaoJiaData))
            {
                using (new UndoBatch(curGc, "设置关联合同清单"))
                {
                    // The stored link is the target entry's tree path without the project name,
                    // followed by "/" and the target bill's Bh.
                    var tabLink = GetXmTreeMcPath_WithOutXmMc(glZaoJiaData.LstXmTree, tagGc) + @"/" + tagQd.Bh;
                    var curJsCommon = curZhys.GetJsshCommon(curGc);
                    var oldDicHtQdId = curJsCommon.DicHtQdId;
                    var oldHtQdBh = curJsCommon.HtQdBh;

                    // The link is stored as the target's GId paired with the bill's Id, next to
                    // the readable path in HtQdBh.
                    curJsCommon.DicHtQdId = new Tuple<string, int>(tagGc.GId, tagQd.Id);
                    curJsCommon.HtQdBh = tabLink;
                    //266243 需要撤销重做
                    //266275 清单编号的属性没有此方法，随便取的，经过路径补全，需要保存补全后的
                    GlobalData.ChangeFactory.OnChanging(curGc, curZhys, curZhys.GetJsshPropertyName(curGc) + ".DicHtQdId", oldDicHtQdId, curJsCommon.DicHtQdId);
                    // Both properties are recorded inside one batch, so a single undo restores the
                    // old id and path together.
                    GlobalData.ChangeFactory.OnChanging(curGc, curZhys, curZhys.GetJsshPropertyName(curGc) + ".HtQdBh", oldHtQdBh, curJsCommon.HtQdBh);
                }
            }
        }
        /// <summary>
        /// 取消关联合同清单
        /// </summary>
        /// <param name="curGc"></param>
        /// <param name="lstZhys"></param>
        [MethodCallbackRefresh]
        [AutoTestMethod]
        public virtual void CancelGlHtQd(ZaoJia_GcBase curGc, List<ZaoJia_GC_Zhys> lstZhys)
        {
            // Every item is unlinked inside one batch, so one undo restores all the links.
            using (new UndoBatch(curGc, "取消关联合同清单"))
            {
                foreach (var item in lstZhys)
                {
                    CancelGlHtQd_ForCall(curGc, item);
                }
            }
        }
        #endregion
    }
}
