/*
 * Reconciles two trees of ZaoJia_GC_Zhys rows, an Ss side and an Sh side, and rewrites the Sh side
 * held in ShSource. BeginMatch pairs rows by Bh through MatchDataHelper and handles the three
 * result lists in turn. Sh-only rows are marked InAdd. Matched pairs copy Ss data into the Sh row,
 * match their Dezc lists and recurse into their children. Ss-only rows are copied into ShSource
 * under the Sh parent as InAddNoCsData. Each path ends with SetZcSb, which regenerates a row's
 * ZhysLb 5 children from its Rcj tuples; subclasses supply the project, the source list and the
 * Dezc lookups.
 */
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.MatchHelpers
{
    /// <summary>
    /// Subclasses must supply ShGc, ShSource, both Dezc lookups, the Dezc trim step and the
    /// MatchDezcHelper factory.
    /// </summary>
    public abstract class MatchDeHelper
    {
        private IEpLog _log;

        /// <summary>
        /// Created on first use and tagged with the runtime subclass type.
        /// </summary>
        protected virtual IEpLog EpLog => _log ?? (_log = new EpLog(GetType()));

        private MatchDezcHelper _matchDezcHelper;

        /// <summary>
        /// GetMatchDezcHelper runs once; the instance is cached for all later Dezc matching.
        /// </summary>
        protected MatchDezcHelper MatchDezcHelper => _matchDezcHelper ?? (_matchDezcHelper = GetMatchDezcHelper());

        protected abstract ZaoJia_GcBase ShGc { get; }

        protected abstract IList<ZaoJia_GC_Zhys> ShSource { get; }

        /// <summary>
        /// A false result means the row has no Ss Dezc list, and callers then skip Dezc work for
        /// it.
        /// </summary>
        protected abstract bool TryGetSsDezcList(ZaoJia_GC_Zhys de, out ListEx<ZaoJia_GC_Dezc> dezcList);

        protected abstract bool TryGetShDezcList(ZaoJia_GC_Zhys de, out ListEx<ZaoJia_GC_Dezc> dezcList);

        protected abstract MatchDezcHelper GetMatchDezcHelper();

        public virtual void BeginMatch(IList<ZaoJia_GC_Zhys> ssList, ZaoJia_GC_Zhys shParent, IList<ZaoJia_GC_Zhys> shList)
        {
            // Both lists must be non-null; null lists throw here rather than returning.
            if (ssList.Count == 0 && shList.Count == 0) {
                return;
            }
            // Rows are keyed by Bh, so rows whose Bh is equal on both sides become a matched pair.
            var result = new MatchDataHelper<ZaoJia_GC_Zhys, string>(ssList, shList, o => o.GetShExpand(), o => o.Bh).
                BeginMatchAndGetResult();

            // The removal step runs last, and shParent must be non-null because SetShRemoveDe
            // dereferences it to find the insert position.
            SetShAddDe(result.ShAddDataResult);
            SetMatchedDeData(result.MatchSuccessedResult);
            SetShRemoveDe(shParent, result.ShRemoveDataResult);
        }

        protected abstract void TrimSsDezcListBeforeMatch(ZaoJia_GC_Zhys de, IList<ZaoJia_GC_Dezc> dezcList);

        public virtual void SetZcSb(ZaoJia_GC_Zhys de)
        {
            try {
                // Only rows with ZhysLb 0 get generated children; null and any other kind are
                // ignored.
                if (de == null || de.ZhysLb != 0) {
                    return;
                }
                // Earlier generated children are removed first so repeated calls do not duplicate
                // them; ToList takes a snapshot because the loop edits the same Children
                // collection.
                var addedChildren = de.Children?.OfType<ZaoJia_GC_Zhys>()?.Where(o => o.ZhysLb == (byte)5)?.ToList();
                if (addedChildren == null) {
                    addedChildren = new List<ZaoJia_GC_Zhys>();
                }
                foreach (var child in addedChildren) {
                    ShSource.Remove(child);
                    child.Parent?.Children?.Remove(child);
                }
                
                // Each returned tuple can add one generated row under de.
                var ssAndRcjTuples = de.GetDeSsAndShRcj(ShGc);
                if (ssAndRcjTuples?.Count > 0) {
                    foreach (var tuple in ssAndRcjTuples) {
                        InsertZcSb(ShSource, de, tuple);
                    }
                }
            }
            catch (Exception ex) {
                // Errors are logged and not rethrown, so children removed before the failure stay
                // removed.
                EpLog.Error("SetZcSb", nameof(SetZcSb), ex);
            }
        }

        /// <summary>
        /// Builds and inserts one generated row, and returns null when nothing is inserted. That
        /// happens for null input, an Sh Rcj whose RcjLb is not 2 or whose RcjLbMx is not 1 or 2,
        /// an anchor missing from the list, or any exception.
        /// </summary>
        protected virtual ZaoJia_GC_Zhys InsertZcSb(IList<ZaoJia_GC_Zhys> lstZhys, ZaoJia_GC_Zhys de, Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj, ZaoJia_Rcj> deZcRcj)
        {
            try {
                if (lstZhys == null || de == null || deZcRcj == null) {
                    return null;
                }
                var deZc = deZcRcj.Item1;
                var ssRcj = deZcRcj.Item2;
                var shRcj = deZcRcj.Item3;
                if (shRcj != null && shRcj.RcjLb == (byte)2) {
                    if (shRcj.RcjLbMx == 1 || shRcj.RcjLbMx == 2) {
                        var comFun = CommonFunctions_STD.GetInstance();
                        var func = YssFunctions_STD.GetInstance();

                        // The data type is chosen by de.Cslb: 0 gives QDQD, anything else gives
                        // BGSJ.
                        var deNew = comFun.CreateModelInstance<ZaoJia_GC_Zhys>(de.Cslb == 0 ? EpDataType.ZaoJia_GC_QDQD : EpDataType.ZaoJia_GC_BGSJ);
                        deNew.ZhysLb = (byte)5;
                        deNew.Cslb = de.Cslb;
                        if (de.Children == null) {
                            de.Children = new List<ParentAndChildren>();
                        }
                        int insertIndex;
                        // The new row goes after the last existing ZhysLb 5 child, or directly
                        // after de if it has none. For example, with de at 4 and no such child the
                        // row lands at 5, and with a generated child at 6 it lands at 7.
                        if (de.Children.Count > 0) {
                            var lastSameSetChild = de.Children.OfType<ZaoJia_GC_Zhys>().LastOrDefault(o => o.ZhysLb == (byte)5);
                            insertIndex = lastSameSetChild == null ? lstZhys.IndexOf(de) : lstZhys.IndexOf(lastSameSetChild);
                        }
                        else {
                            insertIndex = lstZhys.IndexOf(de);
                        }
                        if (insertIndex < 0) {
                            return null;
                        }
                        insertIndex += 1;
                        deNew.Bh = shRcj.Bh;
                        // The name is taken from the Rcj's Mc2 after decryption.
                        deNew.Mc = IOFunctions_STD.GetInstance().Decrypt(shRcj.Mc2);
                        deNew.Qdtz = shRcj.Gg;
                        deNew.Dw = shRcj.Dw;
                        deNew.Cgdw = shRcj.Dw;
                        // Zmlb is the first marker for RcjLbMx 1 and the second for 2.
                        deNew.Zmlb = shRcj.RcjLbMx == 1 ? "主" : "设";
                        deNew.IsBlank = default;

                        func.SetZcsb_Gcl_Zhdj(ShGc, deNew, deZc, shRcj, false);
                        // An Id is assigned only if the earlier call left it at its default.
                        if (deNew.Id == default) {
                            ShGc.SetDataID(deNew);
                        }
                        InsertDe(ShGc, lstZhys, insertIndex, deNew);
                        //新加入 要移植备份数据
                        deNew.GetSsBackup().SetData(ShGc, deNew);
                        deNew.GetHtBackup().SetData(ShGc, deNew);

                        // Links the source Dezc back to the generated row.
                        deZc.GlzcsbId = deNew.Id;
                        var shExpand = deNew.GetShExpand();
                        var deZcShExpand = deZc.GetShExpand();
                        if (deZcShExpand != null) {
                            shExpand.IsJsData = deZcShExpand.IsJsData;
                            shExpand.DbShState = deZcShExpand.DbShState;
                            // Rows whose Dezc is InAddNoCsData keep no Ht or Sd data.
                            if (deZcShExpand.DbShState == EnumDbShState.InAddNoCsData) {
                                deNew.ClearHtData();
                                deNew.ClearSdData();
                            }
                        }
                        // Quantity Sl is copied into Cysl and into the text Jss. When the Ss Rcj
                        // has project data, Dj comes from Xxj and Hj is Dj×Sl rounded to the
                        // PreDezhhj precision. For example, Dj 12.5 and Sl 3 give 37.5.
                        var deZcJsCommon = deZc.GetSsCommon();
                        if (deZcJsCommon != null) {
                            var dwccJs = deNew.GetSsCommon(true);
                            if (dwccJs != null) {
                                dwccJs.Sl = deZcJsCommon.Sl;
                                dwccJs.Cysl = dwccJs.Sl;
                                dwccJs.Jss = dwccJs.Sl.ToString("G0");
                                var rcjJs = ssRcj?.GetSsDwgcCommon(ShGc);
                                if (rcjJs != null) {
                                    dwccJs.Dj = rcjJs.Xxj;
                                    dwccJs.Zjf = dwccJs.Dj;
                                    dwccJs.Hj = (dwccJs.Dj * dwccJs.Sl).Round(ShGc.GetPrecision("PreDezhhj"));
                                    dwccJs.ZjfHj = dwccJs.Hj;
                                }
                            }
                        }

                        if (de.Children == null) {
                            de.Children = new List<ParentAndChildren>();
                        }
                        // Registers deNew as a child of de so it is found and removed by the next
                        // SetZcSb call.
                        de.RebuildParentAndChildren(deNew);
                        return deNew;
                    }
                }
            }
            catch {
                return null;
            }
            return null;
        }

        private void SetShAddDe(IList<ZaoJia_GC_Zhys> deList)
        {
            foreach (var de in deList) {
                SetShAddDe(de);
            }
        }

        /// <summary>
        /// Children are handled first, depth-first, and every row in the subtree becomes InAdd. Its
        /// Dezc items are marked and its generated rows rebuilt only when the Sh Dezc lookup
        /// succeeds.
        /// </summary>
        public virtual void SetShAddDe(ZaoJia_GC_Zhys de)
        {
            foreach (var zhys in de.GetZhysChildren()) {
                SetShAddDe(zhys);
            }
            
            var dbState = EnumDbShState.InAdd;
            de.GetShExpand().SetCurrentDbShState(dbState);
            if (!TryGetShDezcList(de, out var dezcList)) {
                return;
            }
            foreach (var dezc in dezcList) {
                dezc.GetShExpand().SetCurrentDbShState(dbState);
            }
            SetZcSb(de);
        }

        protected virtual void SetMatchedDeData(IList<(ZaoJia_GC_Zhys ssDe, ZaoJia_GC_Zhys shDe)> matchedList)
        {
            foreach (var tuple in matchedList) {
                var ssDe = tuple.ssDe;
                var shDe = tuple.shDe;
                SetMatchedDeData(ssDe, shDe);
            }
        }

        /// <summary>
        /// Copies the Ss-keyed expand data and the SsHt and Ss backups into the Sh row. Dezc
        /// matching needs both Dezc lists. BeginMatch on the children then carries the match down
        /// the whole subtree before the generated rows are rebuilt.
        /// </summary>
        protected virtual void SetMatchedDeData(ZaoJia_GC_Zhys ssDe, ZaoJia_GC_Zhys shDe)
        {
            var shZhysExpand = shDe.GetShExpand();
            shZhysExpand.CopyDataFromKey(ssDe.GetShExpand(), "Ss");

            var zhysBackup = shDe.GetBackup();
            zhysBackup.CopyBackupFromKeys(ssDe.GetBackup(), "SsHt", "Ss");

            // 默认关联第一条
            shDe.GetSsCommon().DbShSsId = ssDe.Id;

            if (TryGetSsDezcList(ssDe, out var ssDezcList) && TryGetShDezcList(shDe, out var shDezcList)) {
                // The subclass may prune the Ss Dezc list before it is matched.
                TrimSsDezcListBeforeMatch(ssDe, ssDezcList);
                MatchDezcHelper.BeginMatch(ssDezcList, ShGc, shDe, shDezcList);
            }
            BeginMatch(ssDe.GetZhysChildren(), shDe, shDe.GetZhysChildren());
            SetZcSb(shDe);
        }

        protected virtual void SetShRemoveDe(ZaoJia_GC_Zhys parent, IList<ZaoJia_GC_Zhys> addSsDeList)
        {
            // Positions just past the parent's last descendant. For example, a parent at 10 with 3
            // descendants gives 14; a parent missing from ShSource gives its descendant count.
            var index = ShSource.IndexOf(parent) + parent.CountDescendants() + 1;
            SetShRemoveDe(parent, index, addSsDeList);
        }

        protected virtual void SetShRemoveDe(ZaoJia_GC_Zhys shParent, int insertIndex, IList<ZaoJia_GC_Zhys> ssDeList)
        {
            // Every row is inserted at the same index, so items are taken from last to first. Each
            // row's descendants go in before the row, and the result keeps the original order with
            // each parent ahead of its descendants.
            for (var i = ssDeList.Count - 1; i >= 0; i--) {
                var ssDe = ssDeList[i];
                var ssDeChildren = ssDe.Descendants<ZaoJia_GC_Zhys>(false);
                for (var j = ssDeChildren.Count - 1; j >= 0; j--) {
                    var ssChildDe = ssDeChildren[j];
                    ssChildDe.ClearHtData();
                    ssChildDe.ClearSdData();
                    InsertSsDe(insertIndex, ssChildDe);
                }
                ssDe.ClearHtData();
                ssDe.ClearSdData();
                InsertSsDe(insertIndex, ssDe);
            }
            // Re-links the copied rows under shParent once all of them are in ShSource.
            shParent.RebuildParentAndChildren(ssDeList);
        }

        public virtual void InsertSsDe(int insertIndex, ZaoJia_GC_Zhys ssDe)
        {
            // Generated ZhysLb 5 rows are not copied; SetZcSb recreates them for the copied
            // parent.
            if (ssDe.ZhysLb == 5) {
                return;
            }
            // The Id and the Dezc list are read before InsertDe, which calls ResetZhysId on the
            // row. DbShSsId still receives the Id the row had before insertion.
            var ssDeId = ssDe.Id;
            TryGetSsDezcList(ssDe, out var ssDezcList);

            InsertDe(ShGc, ShSource, insertIndex, ssDe);
            var dbState = EnumDbShState.InAddNoCsData;
            var shExpand = ssDe.GetShExpand();
            shExpand.SetCurrentDbShState(dbState);
            // Copied rows start with Hl at zero.
            ssDe.Hl = decimal.Zero;
            ssDe.GetSsCommon().DbShSsId = ssDeId;
            // Without an Ss Dezc list, no Dezc is copied and no generated rows are built.
            if (ssDezcList == null ) {
                return;
            }

            MatchDezcHelper.CopyDezc(ShGc, ssDe, ssDezcList, dbState);
            
            // Runs after CopyDezc so each Dezc's SsRcjId records its RcjId.
            UpdateDezcRcjSsId(ssDezcList);
            SetZcSb(ssDe);
        }

        private void UpdateDezcRcjSsId(IList<ZaoJia_GC_Dezc> ssDezcList)
        {
            foreach (var ssDezc in ssDezcList) {
                UpdateDezcRcjSsId(ssDezc);
            }
        }

        protected virtual void UpdateDezcRcjSsId(ZaoJia_GC_Dezc ssDezc)
        {
            var ssJsCommon = ssDezc.GetSsCommon();
            ssJsCommon.SsRcjId = ssDezc.RcjId;
        }

        /// <summary>
        /// Children must be non-null here. After the Id is reset, every child's ParentId is pointed
        /// at the new Id.
        /// </summary>
        protected virtual void InsertDe(ZaoJia_GcBase gc, IList<ZaoJia_GC_Zhys> source, int insertIndex, ZaoJia_GC_Zhys de)
        {
            de.ResetZhysId(gc);
            source.Insert(insertIndex, de);
            de.Children.ForEach(o => {
                o.ParentId = de.Id;
            });
        }

        /// <summary>
        /// Only subclasses can create instances.
        /// </summary>
        protected MatchDeHelper()
        {
        }

    }
}
