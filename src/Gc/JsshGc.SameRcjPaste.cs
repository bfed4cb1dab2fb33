/*
 * Finds or creates the resource item (rcj) in a target project that matches a pasted item from the
 * source project, and returns its Id. The source project is looked up through
 * GlobalZaoJia.SourceGcGuid. Two predicates are picked from the projects' GcState values and IsHt
 * flags: one for base matching and one for settlement (Js) data. Candidates are ranked, and a
 * clone is added when nothing fits. On the fallback and clone paths, the chosen item then gets a
 * settlement entry for the target project built from the source item's data. The file also has a
 * helper that clears flags on a pasted item and an overridable hook that allows deletion after cut
 * and paste.
 */
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.BizlogicInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.EpFrame;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsExpand;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc
{
    public partial class JsshGc : Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.IJsshGc, Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface.IGcStateFun, Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack.IMethodCallbackRefresh
    {
        /// <summary>
        /// 这里查询工程下是否有相同的人材机，方便后续操作
        /// </summary>
        /// <param name="gcTarget">目标过程</param>
        /// <param name="LstXmRcj_target">目标工程已选择的人材机集合</param>
        /// <param name="rcj">源过程人材机对象</param>
        /// <param name="LstXmRcj_except">其余参与匹配的人材机集合</param>
        /// <returns>匹配或新增的人材机ID</returns>
        public virtual int GetSameRcjId(ZaoJia_GcBase gcTarget,
            List<ZaoJia_Rcj> LstXmRcj_target, ZaoJia_Rcj rcj, List<ZaoJia_Rcj> LstXmRcj_except, bool? isWgcXxj, ref Dictionary<ZaoJia_GC_Dezc, byte> dicNeedDealZcsb)
        {
            // The Cytc flag from the target's calculation settings is captured here and later
            // passed to the settlement comparisons of the HT-to-non-HT branches.
            var jsExpand = gcTarget.GetJsExpand();
            var targetIsHt = gcTarget.IsHt();
            var isCytc = jsExpand.Cytc;
            IDezcFunctions dezcAPI = Alvorio.ZaoJia.NetCore.CommonAPI.DezcFunctions.GetInstance();
            StandardFunctions.CommonFunctions_STD common_STD = StandardFunctions.CommonFunctions_STD.GetInstance();
            var xmg = common_STD.Project(gcTarget.ProjectGcGuid);
            ZaoJia_GCFunctions xmgFunctions = common_STD.GetGcFunctions(gcTarget);
            Alvorio.ZaoJia.NetCore.StandardFunctions.RcjhzFunctions_STD rcjhzFunctions_NEW = GlobalZaoJia.StdFactory.GetInstance<Alvorio.ZaoJia.NetCore.StandardFunctions.RcjhzFunctions_STD>(gcTarget.GcGuid);

            // The source project is not a parameter; it is resolved from the global source GUID,
            // so the caller must set that GUID before pasting.
            var gc = common_STD.TryGetGc(Alvorio.ZaoJia.NetCore.InterfaceAndModel.GlobalZaoJia.SourceGcGuid);

            //源工程和目标工程为同一个工程，返回原人材机ID
            if (gc.GcGuid.Equals(gcTarget.GcGuid))
            {
                return rcj.Id;
            }
            // The GUIDs differ at this point, so Ghfs on the source item's settlement data for the
            // source project is reset to 0 before any comparison or clone.
            if (gcTarget.GcGuid != gc.GcGuid)
                rcj.GetJsDwgcCommon(gc).Ghfs = 0;

            //相同的筛选条件
            Func<ZaoJia_Rcj, bool> sameRcjCheckFunc = xmrcj =>
            {
                // Default base match: IsEqualZbcl with its second argument true. The mixed-state
                // branch and the non-HT-to-HT branch replace it with a version that passes false.
                return xmrcj.IsEqualZbcl(rcj, true, true);
            };

            //结算数据的相同判断函数
            Func<ZaoJia_Rcj, bool> sameJsRcjCheckFunc = xmrcj =>
            {
                // Default settlement match accepts every candidate. It stays in effect when both
                // projects are HT in a different state, or when states differ other than 0 to 1.
                return true;
            };

            if (gc.GcState == gcTarget.GcState)
            {
                // ISJSFQ is read as text; a missing or unparsable value gives false, which selects
                // the non-"fq" comparison.
                Boolean.TryParse(gc.GetValue("JSSH", "ISJSFQ"), out bool isfq);
                if (gc.IsHt() && !gcTarget.IsHt())
                {
                    if (!isfq)
                    {
                        // HT source into non-HT target, without fq: the candidate's target entry
                        // must equal the source entry (with Cytc) and its source fq bucket 1 must
                        // match.
                        sameJsRcjCheckFunc = xmrcj =>
                   {
                       return xmrcj.GetJsCommon().DwgcRcjDictionary.ContainsKey(gcTarget.GId)
                       && xmrcj.GetJsDwgcCommon(gcTarget).IsEqual(rcj.GetJsDwgcCommon(gc), true, isCytc, true, false)
                       && xmrcj.GetJsDwgcCommon(gc).DicFqData[1].IsEqual(rcj.GetJsDwgcCommon(gc).DicFqData[1], true);
                   };
                    }
                    else
                    {
                        // With fq, the candidate's target Jqj and bucket-1 Jsj must equal the
                        // source Xxj, and its bucket-1 JsjTzxs must equal the source Tzxs, because
                        // these are the values written into a new entry below.
                        sameJsRcjCheckFunc = xmrcj =>
                    {
                        return xmrcj.GetJsCommon().DwgcRcjDictionary.ContainsKey(gcTarget.GId)
                        && xmrcj.GetJsDwgcCommon(gcTarget).IsEqual(rcj.GetJsDwgcCommon(gc), false, isCytc, true, false)
                        && xmrcj.GetJsDwgcCommon(gcTarget).Jqj == rcj.Xxj
                        && xmrcj.GetJsDwgcCommon(gc).DicFqData[1].IsEqual(rcj.GetJsDwgcCommon(gc).DicFqData[1], false)
                        && xmrcj.GetJsDwgcCommon(gcTarget).DicFqData[1].Jsj == rcj.Xxj
                        && xmrcj.GetJsDwgcCommon(gcTarget).DicFqData[1].JsjTzxs == rcj.Tzxs;
                    };
                    }
                }
                else if (!gc.IsHt() && gcTarget.IsHt())
                {
                    // Non-HT source into HT target loosens the base match and requires bucket-1
                    // Jsj of the target entry to equal the source's bucket-1 Jsj.
                    sameRcjCheckFunc = xmrcj =>
                    {
                        return xmrcj.IsEqualZbcl(rcj, false, true);
                    };
                    // JsjTzxs is compared with the source Tzxs because the write-back for this
                    // case sets it to that value.
                    sameJsRcjCheckFunc = xmrcj =>
                   {
                       return xmrcj.GetJsCommon().DwgcRcjDictionary.ContainsKey(gcTarget.GId)
                       && xmrcj.GetJsDwgcCommon(gcTarget).IsEqual(rcj.GetJsDwgcCommon(gc), true, false, true, false)
                       && xmrcj.GetJsDwgcCommon(gc).DicFqData[1].IsEqual(rcj.GetJsDwgcCommon(gc).DicFqData[1], false)
                       && xmrcj.GetJsDwgcCommon(gcTarget).DicFqData[1].Jsj == rcj.GetJsDwgcCommon(gc).DicFqData[1].Jsj
                       && xmrcj.GetJsDwgcCommon(gcTarget).DicFqData[1].JsjTzxs == rcj.Tzxs;
                   };
                                    }
                else if (gc.IsHt() && gcTarget.IsHt())
                {
                    // Both sides HT: entries are compared with every leading flag true, and the
                    // source fq bucket 1 is compared as well.
                    sameJsRcjCheckFunc = xmrcj =>
                   {
                       return xmrcj.GetJsCommon().DwgcRcjDictionary.ContainsKey(gcTarget.GId)
                       && xmrcj.GetJsDwgcCommon(gcTarget).IsEqual(rcj.GetJsDwgcCommon(gc), true, true, true, false)
                       && xmrcj.GetJsDwgcCommon(gc).DicFqData[1].IsEqual(rcj.GetJsDwgcCommon(gc).DicFqData[1], true);
                   };
                            }
                else if (!gc.IsHt() && !gcTarget.IsHt())
                {
                    // Both sides non-HT: only the target entry is compared, with all comparison
                    // flags false.
                    sameJsRcjCheckFunc = xmrcj =>
                   {
                       return xmrcj.GetJsCommon().DwgcRcjDictionary.ContainsKey(gcTarget.GId)
                       && xmrcj.GetJsDwgcCommon(gcTarget).IsEqual(rcj.GetJsDwgcCommon(gc), false, false, false, false);
                   };
                          }
            }
            else
            {
                // Projects in different states use the looser base match.
                sameRcjCheckFunc = xmrcj =>
                {
                    return xmrcj.IsEqualZbcl(rcj, false, true);
                };
                // State 0 into state 1 requires the target's Jqj and bucket-1 Jsj to equal the
                // source Xxj and JsjTzxs to equal the source Tzxs.
                if (gc.GcState == 0 && gcTarget.GcState == 1)
                {
                    sameJsRcjCheckFunc = xmrcj =>
                   {
                       return xmrcj.GetJsCommon().DwgcRcjDictionary.ContainsKey(gcTarget.GId)
                       && xmrcj.GetJsDwgcCommon(gcTarget).IsEqual(rcj.GetJsDwgcCommon(gc), false, false, false, false)
                       && xmrcj.GetJsDwgcCommon(gcTarget).Jqj == rcj.Xxj
                       && xmrcj.GetJsDwgcCommon(gcTarget).DicFqData[1].Jsj == rcj.Xxj
                       && xmrcj.GetJsDwgcCommon(gcTarget).DicFqData[1].JsjTzxs == rcj.Tzxs;
                   };
                               }
            }
            var GsRcjList = new List<ZaoJia_Rcj>();
            // Only an explicit false skips the price checks; null behaves like true.
            if (isWgcXxj != false)
            {
                // Candidates come from both lists. Besides the predicate, they need equal Xxj,
                // ScBj and Scxs, and the same library code derived from Bh by RcjKBh.
                GsRcjList = LstXmRcj_target.Concat(LstXmRcj_except).Where(o => sameRcjCheckFunc(o) && o.Xxj == rcj.Xxj && o.ScBj == rcj.ScBj && o.Scxs == rcj.Scxs && dezcAPI.RcjKBh(o.Bh) == dezcAPI.RcjKBh(rcj.Bh)).ToList();
            }
            else
            {
                // Without the price checks, only the predicate and the library code must match.
                GsRcjList = LstXmRcj_target.Concat(LstXmRcj_except).Where(o => sameRcjCheckFunc(o) && dezcAPI.RcjKBh(o.Bh) == dezcAPI.RcjKBh(rcj.Bh)).ToList();
            }
            var IsClone = false;
            ZaoJia_Rcj rcj_target;
            // With no candidate, a copy of the source item is added to the target list and used.
            if (GsRcjList.Count == 0)//如果没有添加此人材机
            {
                IsClone = true;
                rcj_target = CloneAddRcj(rcj, xmg, LstXmRcj_target, gc, gcTarget);
            }
            else
            {
                // Among candidates passing the settlement predicate, preference is: same Xxj and
                // in the target list, then in the target list, then any. For example, with rcj.Xxj
                // 5.0, A (5.0, not in target) and B (4.0, in target), the first pass finds nothing
                // and the second picks B.
                var fqRcj = GsRcjList.Where(o => sameJsRcjCheckFunc(o)).ToList() ?? new List<ZaoJia_Rcj>();
                rcj_target = fqRcj.FirstOrDefault(o => o.Xxj == rcj.Xxj && LstXmRcj_target.Contains(o));
                if (rcj_target == null) rcj_target = fqRcj?.FirstOrDefault(o => LstXmRcj_target.Contains(o));
                if (rcj_target == null) rcj_target = fqRcj?.FirstOrDefault();

                // A settlement match returns at once, so its existing settlement data is left
                // untouched.
                if (rcj_target != null)
                {
                    return rcj_target.Id;
                }
                // Next choice is a candidate that already has an entry for the target project
                // marked IsUse; it also returns without changes.
                rcj_target = GsRcjList.FirstOrDefault(o => o.GetJsCommon().DwgcRcjDictionary.TryGetValue(gcTarget.GId, out var temp) && temp.IsUse);
                if (rcj_target != null)
                {
                    return rcj_target.Id;
                }

                // The rest are candidates with no target entry or one not in use, ranked in the
                // same order as above.
                var noUseFqRcjList = GsRcjList.Where(o => !o.GetJsCommon().DwgcRcjDictionary.TryGetValue(gcTarget.GId, out var temp) || !temp.IsUse).ToList() ?? new List<ZaoJia_Rcj>();
                rcj_target = noUseFqRcjList?.FirstOrDefault(o => o.Xxj == rcj.Xxj && LstXmRcj_target.Contains(o));
                if (rcj_target == null) rcj_target = noUseFqRcjList?.FirstOrDefault(o => LstXmRcj_target.Contains(o));
                if (rcj_target == null) rcj_target = noUseFqRcjList?.FirstOrDefault();

                if (rcj_target == null)
                {
                    IsClone = true;
                    rcj_target = CloneAddRcj(rcj, xmg, LstXmRcj_target, gc, gcTarget);
                }
            }
            // Settlement data for the target project is written only when the states are equal;
            // the both-HT case writes nothing.
            if (gc.GcState == gcTarget.GcState)
            {
                Boolean.TryParse(gc.GetValue("JSSH", "ISJSFQ"), out bool isfq);
                if (gc.IsHt() && !gcTarget.IsHt())
                {
                    // With fq, an existing target entry is kept; only a missing one is built.
                    if (isfq)
                    {
                        if (!rcj_target.GetJsshXmRcjCommon(gcTarget).DwgcRcjDictionary.ContainsKey(gcTarget.GId))
                        {
                            // The new entry is cloned from the chosen item's source-project data,
                            // then repriced from the source item.
                            RcjJsCommon rcjDwgcExpand_Clone = rcj_target.GetJsDwgcCloneCommon(gc);
                            var fqData = rcjDwgcExpand_Clone.DicFqData[1];
                            fqData.Jsj = rcj.Xxj;
                            fqData.HsJsj = rcj.HsXxj;
                            fqData.JsjTzxs = rcj.Tzxs;
                            rcjDwgcExpand_Clone.Jqj = rcj.Xxj;
                            rcjDwgcExpand_Clone.HsJqj = rcj.HsXxj;
                            // JgSl is zeroed on the new entry.
                            rcjDwgcExpand_Clone.JgSl = 0;
                            // Bucket 1 is read before Clear and re-added, leaving it as the only
                            // fq bucket.
                            rcjDwgcExpand_Clone.DicFqData.Clear();
                            rcjDwgcExpand_Clone.DicFqData.Add(1, fqData);
                            rcj_target.GetJsCommon().DwgcRcjDictionary[gcTarget.GId] = rcjDwgcExpand_Clone;
                        }
                    }
                    else
                    {
                        // Without fq, the source item's own source-project entry is cloned and
                        // stored under the target key, replacing any existing one.
                        var rcjDwgcExpand_Clone = rcj.GetJsDwgcCloneCommon(gc);
                        rcj_target.GetJsCommon().DwgcRcjDictionary[gcTarget.GId] = rcjDwgcExpand_Clone;
                    }
                }
                else if (!gc.IsHt() && gcTarget.IsHt())
                {
                    // The clone keeps the source's bucket-1 Jsj, matching what the predicate above
                    // checks, and takes JsjTzxs from the source Tzxs.
                    var rcjDwgcExpand_Clone = rcj.GetJsDwgcCloneCommon(gc);
                    rcjDwgcExpand_Clone.DicFqData[1].JsjTzxs = rcj.Tzxs;
                    rcj_target.GetJsCommon().DwgcRcjDictionary[gcTarget.GId] = rcjDwgcExpand_Clone;
                }
                else if (!gc.IsHt() && !gcTarget.IsHt())
                {
                    var rcjDwgcExpand_Clone = rcj.GetJsDwgcCloneCommon(gc);
                    rcj_target.GetJsCommon().DwgcRcjDictionary[gcTarget.GId] = rcjDwgcExpand_Clone;
                }
            }

            //成功复制一个后移除，避免生成的过程人材机出现两个
            if (IsClone)
            {
                // A cloned item still carries the source's per-project entries; only the target
                // project's key is kept.
                foreach (var key in rcj_target.GetJsCommon().DwgcRcjDictionary?.Keys)
                {
                    if (key != gcTarget.GId)
                    {
                        rcj_target.GetJsCommon().DwgcRcjDictionary?.Remove(key);
                    }
                }
            }
            return rcj_target.Id;
        }

        /// <summary>
        /// 粘贴时重置人材机的状态
        /// </summary>
        public ZaoJia_Rcj dealPasteRcj(ZaoJia_Rcj rcj, bool isClearZbcl, bool isClearLock = false)
        {
            // Clears the IsJg, IsJp, IsZg and IsCetz markers on the passed object itself; no copy
            // is made.
            if (isClearZbcl)
            {
                //粘贴重置状态
                rcj.IsJg = false;
                rcj.IsJp = false;
                rcj.IsZg = false;
                rcj.IsCetz = false;
            }


            // Unlocks the unit price and the quantity lock only when asked, since the default is
            // false.
            if (isClearLock)
            {
                rcj.IsLockDj = false;
                rcj.IsLockHL = false;
            }

            // The same instance is returned, so callers can chain the call or ignore the result.
            return rcj;
        }

        /// <summary>
        /// 剪切粘贴后检查是否可删除
        /// </summary>
        /// <param name="curGc">当前工程</param>
        /// <param name="selZhys_source">源数据</param>
        /// <returns></returns>
        public virtual bool CutAfterPasteCheckDelete(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys_source)
        {
            // The base implementation permits deletion of the cut source in every case; derived
            // classes can override this virtual method to add checks.
            return true;
        }
    }
}
