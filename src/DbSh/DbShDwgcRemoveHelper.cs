/*
 * Puts the single-unit project SsGc into the shared project list at a given index and then
 * rebuilds the data tied to it. SetData runs the whole sequence. It inserts the project, giving it
 * a new GUID if its id is already taken. It then resets the quota material ids and copies them
 * into the Ss common record, recalculates material usage and edit flags, sets the fee rate values
 * to zero, and clears the contract and ZhysJss data. Order matters: later steps read the RcjId
 * values and the GId keys that earlier steps write.
 */
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh
{
    /// <summary>
    /// 单位工程移除类
    /// </summary>
    public class DbShDwgcRemoveHelper : IDbShDwgcDataSet
    {
        protected readonly DbShDataSetHelpers DataSetHelpers;
        /// <summary>
        /// Position in DataSetHelpers.ShGcList at which SsGc is inserted.
        /// </summary>
        protected readonly int SsGcIndx;
        /// <summary>
        /// Project that every step changes in place.
        /// </summary>
        protected readonly ZaoJia_GcBase SsGc;



        public DbShDwgcRemoveHelper(DbShDataSetHelpers dataSetHelpers, int ssGcIndx, ZaoJia_GcBase ssGc)
        {
            DataSetHelpers = dataSetHelpers;
            SsGcIndx = ssGcIndx;
            SsGc = ssGc;
        }

        public void SetData()
        {
            AddSsGc();

            // Material ids are reset first, so that the next line copies the new RcjId values into
            // SsRcjId rather than the stale ones.
            ResetDezcRcjId();
            ResetDezcSsRcjId(SsGc);
            ResetDwgcRcjIsUse(SsGc);

            // Updates the project's own edit flags without touching materials; materials are
            // handled one by one in UpdateRcjEditState.
            SingletonHelper.GetSingle<EditFlagHelper>().UpdateEditFlagAndZjSmWithoutRcj(SsGc, null);

            UpdateRcjEditState(SsGc);

            ResetQfblbBlsz(SsGc);

            ClearHtData(SsGc);
            ClearZhysJss(SsGc);
        }

        #region Protected Methods

        protected virtual void AddSsGc()
        {
            // A GId clash with a listed project leads to a fresh GUID. Material entries stored
            // under the old id are then moved to the new one, so later lookups by gc.GId still
            // find them.
            if (DataSetHelpers.ShGcList.Any(o => SsGc.GId == o.GId))
            {
                var initGid = SsGc.GId;
                SsGc.ResetGcId(Guid.NewGuid().ToString());
                ResetRcjSsData(SsGc.GetXmRcjList(), initGid, SsGc.GId);
            }

            // Runs after any re-keying, so it sees the final GId.
            DataSetHelpers.DbShCommonHelpers.InsertSsRcj(SsGc);

            SsGc.GetSsCommon().SsGcGId = SsGc.GId;
            DataSetHelpers.ShGcList.Insert(SsGcIndx, SsGc);
            // The suffix is appended on every call, so running SetData twice on the same project
            // gives the name two suffixes.
            SsGc.SetGcMc(SsGc.Mc + "(审减)");
            SingletonHelper.GetSingle<CommonHelpers>().GcSetDbShState(SsGc, EnumDbShState.UseJsh);
            SsGc.SetShGcxx(SsGc);
        }

        /// <summary>
        /// 重置工程对应的人材机数据
        /// </summary>
        /// <param name="xmRcjList"></param>
        /// <param name="oldGcGid"></param>
        /// <param name="newGcGid"></param>
        protected virtual void ResetRcjSsData(IList<ZaoJia_Rcj> xmRcjList, string oldGcGid, string newGcGid)
        {
            foreach (var rcj in xmRcjList)
            {
                ResetRcjSsData(rcj, oldGcGid, newGcGid);
            }
        }

        /// <summary>
        /// 重置人材机数据
        /// </summary>
        protected virtual void ResetRcjSsData(ZaoJia_Rcj rcj, string oldGcGid, string newGcGid)
        {
            // Both key moves run under a lock on the material object, so other code locking the
            // same object never sees one moved and the other not.
            lock (rcj)
            {
                var rcjCommon = rcj.GetSsCommon();
                // Remove with out both reads and deletes the old entry. If the old key is missing,
                // no new key is added.
                if (rcjCommon.DwgcRcjDictionary.Remove(oldGcGid, out var rcjJsCommon))
                {
                    rcjCommon.DwgcRcjDictionary[newGcGid] = rcjJsCommon;
                }

                // DicRefSl may be null. The "== true" check skips the move both when it is null
                // and when the key is absent.
                if (rcj.DicRefSl?.Remove(oldGcGid, out var value) == true)
                {
                    rcj.DicRefSl[newGcGid] = value;
                }
            }

        }

        /// <summary>
        /// 移除单位工程需要重置材料id
        /// </summary>
        protected virtual void ResetDezcRcjId()
        {
            foreach (var (_, dezcs) in SsGc.GetDezcDic())
            {
                DataSetHelpers.DbShCommonHelpers.ResetDezcRcjId(SsGc, dezcs);
            }
        }

        protected virtual void ResetDezcSsRcjId(ZaoJia_GcBase gc)
        {
            gc.GcDataDoAction<ZaoJia_GC_Dezc>(EpDataType.Dezc, (_, dezc) => dezc.GetSsCommon().SsRcjId = dezc.RcjId);
        }

        /// <summary>
        /// 审减后手动移除部分数据 , 没有移除的数据自动认为将工程数据后使用了这些人材机的
        /// </summary>
        protected virtual void ResetDwgcRcjIsUse(ZaoJia_GcBase gc)
        {
            // The set removes duplicate ids, so a material used by several quota items is flagged
            // only once. Ids that are missing from ShXmRcjDictionary are skipped.
            ISet<int> rcjIdSet = new HashSet<int>();
            gc.GcDataDoAction<ZaoJia_GC_Dezc>(EpDataType.Dezc, (_, dezc) => rcjIdSet.Add(dezc.RcjId));

            foreach (var rcjId in rcjIdSet)
            {
                if (DataSetHelpers.DbShCommonHelpers.ShXmRcjDictionary.TryGetValue(rcjId, out var rcj))
                {
                    rcj.GetShDwgcCommon(gc).IsUse = true;
                }
            }
        }

        /// <summary>
        /// 更新可能受影响的工程的编辑状态
        /// </summary>
        protected virtual void UpdateRcjEditState(ZaoJia_GcBase gc)
        {
            var updater = SingletonHelper.GetSingle<EditFlagHelper>();
            foreach (var rcj in DataSetHelpers.DbShCommonHelpers.ShXmRcjDictionary.Select(o => o.Value))
            {
                // Skips materials that have no entry for this project's GId, which may be the
                // re-keyed id set in AddSsGc.
                if (!rcj.GetSsCommon().DwgcRcjDictionary.ContainsKey(gc.GId))
                {
                    continue;
                }

                var rcjDwgcCommon1 = rcj.GetSsDwgcCommon(gc);
                if (rcjDwgcCommon1 is not null)
                {
                    // Copies IsUse and DbShState from the Ss record to the Sh record only when
                    // both records exist. The edit flag update below runs either way.
                    var rcjDwgcCommon2 = rcj.GetShDwgcCommon(gc);
                    if (rcjDwgcCommon2 is not null)
                    {
                        rcjDwgcCommon2.IsUse = rcjDwgcCommon1.IsUse;
                        rcjDwgcCommon2.DbShState = rcjDwgcCommon1.DbShState;
                    }
                }

                updater.UpdateRcjEditFlagAndZjSm(gc, rcj, null, true);
            }
        }

        protected virtual void ResetQfblbBlsz(ZaoJia_GcBase gc)
        {
            // Each fee rate row of the project gets Blsz set to 0.
            foreach (var gcQfbl in gc.GcData(EpDataType.Qfbl, false) as ListEx<ZaoJia_GC_Qfbl>)
            {
                gcQfbl.Blsz = 0;
            }
        }

        protected virtual void ClearHtData(ZaoJia_GcBase gc)
        {
            // Clears contract data across nine item lists, from sub-item works through to the unit
            // summary.
            gc.GetFbfxList().ForEach(o => o.ClearHtData());
            gc.GetCsxmList().ForEach(o => o.ClearHtData());
            gc.GetQtxmList().ForEach(o => o.ClearHtData());
            gc.GetZljeList().ForEach(o => o.ClearHtData());
            gc.GetZygczgList().ForEach(o => o.ClearHtData());
            gc.GetJrgList().ForEach(o => o.ClearHtData());
            gc.GetSpxcqzList().ForEach(o => o.ClearHtData());
            gc.GetZcbfwfList().ForEach(o => o.ClearHtData());
            gc.GetDwhzList().ForEach(o => o.ClearHtData());
        }

        protected virtual void ClearZhysJss(ZaoJia_GcBase gc)
        {
            // Only the sub-item and measure lists hold ZhysJss data here, and both are passed the
            // project itself.
            gc.GetFbfxList().ForEach(o => o.ClearZhysJssData(gc));
            gc.GetCsxmList().ForEach(o => o.ClearZhysJssData(gc));
        }
        #endregion Protected Methods
    }
}
