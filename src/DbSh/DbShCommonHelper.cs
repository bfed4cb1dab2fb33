/*
 * Reconciles an ss gc with an sh gc across two projects. It matches their rcj items by key, then
 * copies ss common and backup data onto matched sh items. Ss items without a counterpart are
 * cloned into the sh gc, and dezc RcjId values are remapped through a per-GId cache. Zhys and dezc
 * entries are reset to a review state, and entries marked Delete are removed. ReMatchDezc runs
 * these steps in order for one de: rcj matching first, then id remapping, then dezc matching. The
 * XmRcjMatchedDictionary cache is built the first time a GId is remapped and is reused as is after
 * that.
 */
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.Backup;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Backup;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh.Match;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh
{
    public class DbShCommonHelpers
    {
        /// <summary>
        /// Backing fields for the properties below, each filled on first access and then reused.
        /// </summary>
        private CommonFunctions_STD _commonFunc;

        private CommonHelpers _commonHelpers;

        private YssFunctions_STD _yssFunctions;

        /// <summary>
        /// 把所有已经使用的
        /// </summary>
        protected Dictionary<string, Dictionary<int, int>> XmRcjMatchedDictionary { get; }

        public Dictionary<int, ZaoJia_Rcj> ShXmRcjDictionary { get; }

        public ZaoJia_Project SsProject { get; }

        public ZaoJia_Project ShProject { get; }

        public CommonFunctions_STD CommonFunc => _commonFunc ??=
            CommonFunctions_STD.GetInstance();

       public CommonHelpers CommonHelpers => _commonHelpers ??= Alvorio.NetCore.Factory.Helpers.Singleton
            .SingletonHelper.GetSingle<CommonHelpers>();


        public YssFunctions_STD YssFunctions => _yssFunctions ??=
            YssFunctions_STD.GetInstance();

        public const string NewFbName = "新增清单部分";

        /// <summary>
        /// Both projects are stored, and ShXmRcjDictionary is read once from the first gc of
        /// ShProject, so that project needs at least one gc.
        /// </summary>
        public DbShCommonHelpers(ZaoJia_Project ssProject, ZaoJia_Project shProject)
        {
            this.SsProject = ssProject;
            this.ShProject = shProject;
            XmRcjMatchedDictionary = new Dictionary<string, Dictionary<int, int>>();
            ShXmRcjDictionary = (ShProject.GetProjectGcList()[0]).GetXmRcjDic();
        }

        /// <summary>
        /// Both sides are wrapped as (rcj, RcjShCommon) pairs for the given gc and sorted by Bh
        /// before matching. When both lists are null, each side falls back to the gc's full rcj
        /// list.
        /// </summary>
        public virtual void DwgcRcjMatch(
            ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc,
            IList<ZaoJia_Rcj> listSsRcj = null,
            IList<ZaoJia_Rcj> listShRcj = null)
        {
            var lstSsRcjWrap = GetCurrentDwgcRcjList(ssGc, o => o.GetSsCommon(), listSsRcj)
                .OrderBy(o => o.Item1.Bh).ToList();
            var lstShRcjWrap = GetCurrentDwgcRcjList(shGc, o => o.GetShCommon(), listShRcj)
                .OrderBy(o => o.Item1.Bh).ToList();

            // The full pass with no lists clears every LstDbShSsId and refreshes the ss backups
            // before matching. With empty but non-null lists, such as those from a failed
            // GetSsAndShRcjByDe, this reset is skipped and nothing is matched.
            if (listSsRcj == null && listShRcj == null)
            {
                //这里是进行第一次的匹配，只处理总台账，强制重新取
                ssGc.GetXmRcjList().ForEach(o =>
                {
                    o.GetSsDwgcCommon(ssGc)?.LstDbShSsId?.Clear();
                    o.GetSsBackupByGc(ssGc, false)?.SetData(ssGc, o);
                });

                shGc.GetXmRcjList().ForEach(o => { o.GetSsDwgcCommon(shGc)?.LstDbShSsId?.Clear(); });
            }

            // Shared through ref by every insert in the third handler, so GetGcFunctions runs at
            // most once per call.
            IGcFunctions_STD gcFunctions = null;

            // Pairs are matched on CommonHelpers.GetRcjMatchKey of the rcj. The first handler
            // resets the common data of an entry passed alone, the second copies a paired ss entry
            // onto its sh counterpart, and the third inserts an entry passed alone into shGc.
            var matchResult = new MatchDataHelper<Tuple<ZaoJia_Rcj, RcjShCommon>, string>(lstSsRcjWrap,
                lstShRcjWrap, null, o => CommonHelpers.GetRcjMatchKey(o.Item1)).BeginMatchAndGetResult();
            matchResult.HandleData((_, o) =>
            {
                ResetRcjSsCommon(shGc, o.Item1);
            }, (_, ssRcj, shRcj) =>
            {
                //设置相同id 的 数据
                CopySsRcjToSh(shGc, ssRcj.Item1, ssRcj.Item2, shRcj.Item1);
            }, (_, o) =>
            {
                InsertSsRcj(shGc, ref gcFunctions, o.Item1, o.Item2);
            });
        }

        /// <summary>
        /// Re-matches the dezc entries of one ss de against its counterpart in shGc. It returns
        /// early when there is no counterpart or when either side has no dezc list.
        /// </summary>
        public void ReMatchDezc(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc, ZaoJia_GC_Zhys ssDe)
        {
            var matchHelper = new DbShDezcMatchHelper(ssGc, shGc, this);

            var cslb = ssDe.Cslb;

            // Cslb 0 selects the fbfx list; any other value selects the csxm list.
            var container = cslb == 0 ? shGc.GetFbfxList() : shGc.GetCsxmList();

            var shDe = container.FirstOrDefault(o => o.GetSsCommon(false).DbShSsId == ssDe.Id);

            // When no sh de carries ssDe.Id as its DbShSsId and shGc is not a DbSh gc, the lookup
            // falls back to the same Id.
            if (shDe == null && !shGc.IsDbSh())
            {
                shDe = container.FirstOrDefault(o => o.Id == ssDe.Id);
            }

            if (shDe == null)
            {
                return;
            }

            ssGc.GetDezcDic().TryGetValue(ssDe.Id, out var ssDezcList);
            shGc.GetDezcDic().TryGetValue(shDe.Id, out var shDezcList);
            if (ssDezcList == null || shDezcList == null)
            {
                return;
            }

            var (ssRcjList, shRcjList) = GetSsAndShRcjByDe(ssGc, shGc, ssDe, shDe);

            DwgcRcjMatch(ssGc, shGc, ssRcjList, shRcjList);

            // Runs after DwgcRcjMatch so that the remapping sees the rcj links made there. Every
            // ss dezc gets ssDe.Id as its Ysid.
            ResetDezcYsIdAndRcjId(shGc, ssDe.Id, ssDezcList);

            //这里也进行子集的删除
            shDezcList.RemoveAll(o => o.GetShExpand().GetCurrentDbShState() == EnumDbShState.Delete);

            //设置原有的为已保存样式
            shDezcList.ForEach(o => o.GetShExpand().SetCurrentDbShState(EnumDbShState.Saved));

            // By this point the deleted sh dezc entries are gone and the rest are marked Saved, so
            // only the matcher's outcome changes their state.
            matchHelper.BeginMatch(ssDezcList, shGc, shDe, shDezcList);
        }

        /// <summary>
        /// The ss side takes Item2 of each dezc rcj tuple stored under ssDe.Id. The sh side takes
        /// both the ss and the sh rcj of each triple from shDe. Both lists are deduplicated, and
        /// any exception yields two empty lists.
        /// </summary>
        public virtual (List<ZaoJia_Rcj> lstSsRcj, List<ZaoJia_Rcj> lstShRcj) GetSsAndShRcjByDe(ZaoJia_GcBase ssGc,
            ZaoJia_GcBase shGc,
            ZaoJia_GC_Zhys ssDe, ZaoJia_GC_Zhys shDe)
        {
            try
            {
                List<ZaoJia_Rcj> lstSsRcj = new List<ZaoJia_Rcj>(), lstShRcj = new List<ZaoJia_Rcj>();
                var dezcRcjDic = ssGc.GetAllDezcRcj();
                if (dezcRcjDic?.Count > 0 && dezcRcjDic.TryGetValue(ssDe.Id, out var dezcRcjList))
                {
                    dezcRcjList?.ForEach(o => { lstSsRcj.Add(o.Item2); });
                }

                foreach (var (_, ssRcj, shRcj) in shDe.GetDeSsAndShRcj(shGc))
                {
                    if (ssRcj != null)
                    {
                        lstShRcj.Add(ssRcj);
                    }

                    if (shRcj != null)
                    {
                        lstShRcj.Add(shRcj);
                    }
                }

                return (lstSsRcj.Distinct().ToList(), lstShRcj.Distinct().ToList());
            }
            catch (Exception)
            {
                return (new List<ZaoJia_Rcj>(), new List<ZaoJia_Rcj>());
            }
        }

        /// <summary>
        /// 把原始的人材机插入到汇总项目中
        /// </summary>
        /// <param name="gc"></param>
        public void InsertSsRcj(ZaoJia_GcBase gc)
        {
            // Every ss item in use for gc is inserted while gc's ProjectGcGuid temporarily points
            // at ShProject. The using block restores the guid even if an insert throws.
            var lstRcjAndCommon = GetCurrentDwgcRcjList(gc, o => o.GetSsCommon())
                .ToList();

            using (new SsRemoveGcGetRcjHelper(ShProject, gc))
            {
                IGcFunctions_STD shGcFunc = null;
                foreach (var (ssRcj, common) in lstRcjAndCommon)
                {
                    InsertSsRcj(gc, ref shGcFunc, ssRcj, common);
                }
            }
        }

        /// <summary>
        /// Clones rcj with Id reset to 0 and inserts the clone. The ss data is copied onto it, the
        /// source common is marked Delete, and gc GId is removed from the inserted item.
        /// </summary>
        public void InsertSsRcj(ZaoJia_GcBase shGc, ref IGcFunctions_STD gcFunctions, ZaoJia_Rcj rcj,
            RcjShCommon common)
        {
            if (gcFunctions == null)
            {
                gcFunctions = this.CommonFunc.GetGcFunctions(shGc);
            }

            var newRcj = gcFunctions.Clone(rcj);
            newRcj.Id = 0;
            var insertedSsRcj = gcFunctions.Rcj.InsertCloneRcjIntoList(newRcj, false, true);
            //处理设置数据

            CopySsRcjToSh(shGc, rcj, common, insertedSsRcj);

            common.DbShState = EnumDbShState.Delete;
            insertedSsRcj?.RemoveGc(shGc?.GId);
        }

        /// <summary>
        /// Clears curGc's entry from the item's ss common. The item's Ss expand data and its SsHt
        /// and Ss backups are dropped only when no other gc entry remains.
        /// </summary>
        static void ResetRcjSsCommon(ZaoJia_GcBase curGc, ZaoJia_Rcj rcj)
        {
            var xmRcjCommon = rcj.GetSsCommon();
            if (xmRcjCommon == null || xmRcjCommon.CheckIsEmptyData())
            {
                return;
            }

            //设置数据为空
            xmRcjCommon.ClearDwgcData(curGc);

            //只要有一个大于0 的 那么就不需要处理了
            if (xmRcjCommon.DwgcRcjDictionary.Any())
            {
                return;
            }

            //这里清理一次数据
            rcj.GetShExpand().ClearData("Ss");
            rcj.GetBackup().ClearBackup("SsHt");
            rcj.GetBackup().ClearBackup("Ss");
        }

        /// <summary>
        /// Creates an XmRcjShCommon under "Ss" when none exists or the existing one is empty, then
        /// stores ssCommon for curGc's GId.
        /// </summary>
        protected virtual void CopySsRcjToSh(
            ZaoJia_GcBase curGc,
            ZaoJia_Rcj ssRcj,
            RcjShCommon ssCommon,
            ZaoJia_Rcj shRcj)
        {
            var exp = shRcj.GetShExpand();
            //设置数据
            var xmRcjCommon = exp.GetSsCommon();
            if (xmRcjCommon == null || xmRcjCommon.CheckIsEmptyData())
            {
                xmRcjCommon = new XmRcjShCommon();
                exp.AddData("Ss", xmRcjCommon);
            }

            // When an earlier entry for this GId already has ids, they are merged into ssCommon
            // without duplicates. For example, old ids [5,7], an empty new list and ssRcj.Id 9
            // give [9,5,7].
            if (xmRcjCommon.DwgcRcjDictionary.TryGetValue(curGc.GId, out var model)
                && model is RcjShCommon temp && temp.LstDbShSsId?.Count > 0)
            {
                //注意这里会出现被删除的情况
                xmRcjCommon.DwgcRcjDictionary[curGc.GId] = ssCommon;
                ssCommon.LstDbShSsId.Add(ssRcj.Id);

                temp.LstDbShSsId?.ForEach(o =>
                {
                    if (!ssCommon.LstDbShSsId.Contains(o))
                    {
                        ssCommon.LstDbShSsId.Add(o);
                    }
                });
            }
            else
            {
                xmRcjCommon.DwgcRcjDictionary[curGc.GId] = ssCommon;
                ssCommon.LstDbShSsId.Add(ssRcj.Id);
            }

            CopyRcjBackupData(curGc, ssRcj, shRcj, "SsHt");
            CopyRcjBackupData(curGc, ssRcj, shRcj, "Ss");
        }

        /// <summary>
        /// Nothing happens if the ss item has no backup under key. Otherwise the plain key is set
        /// only when absent, and the gc-specific key is always overwritten.
        /// </summary>
        protected virtual void CopyRcjBackupData(ZaoJia_GcBase curGc, ZaoJia_Rcj ssRcj, ZaoJia_Rcj shRcj, string key)
        {
            if (!ssRcj.GetBackup().DataDictionary.TryGetValue(key, out var ssHtBackup))
            {
                return;
            }

            var exp = shRcj.GetBackup();
            exp.DataDictionary.TryAdd(key, ssHtBackup);
            exp.DataDictionary[curGc.GetDbShDwgcRcjBackupKey(key)] = ssHtBackup;
        }

        /// <summary>
        /// Uses lstRcj when it is non-null, otherwise gc's full rcj list. It keeps only the items
        /// that IsCurrentDwgcRcj accepts.
        /// </summary>
        protected virtual IList<Tuple<ZaoJia_Rcj, RcjShCommon>> GetCurrentDwgcRcjList(
            ZaoJia_GcBase gc,
            Func<ZaoJia_Rcj, XmRcjShCommon> getCommonFunc,
            IList<ZaoJia_Rcj> lstRcj = null)
        {
            var res = new List<Tuple<ZaoJia_Rcj, RcjShCommon>>();
            foreach (var rcj in lstRcj ?? gc.GetXmRcjList())
            {
                if (IsCurrentDwgcRcj(gc, rcj, getCommonFunc, out var rcjShCommon))
                {
                    res.Add(new Tuple<ZaoJia_Rcj, RcjShCommon>(rcj, rcjShCommon));
                }
            }

            return res;
        }

        /// <summary>
        /// Accepts an item only when its common has an entry for gc.GId that is an RcjShCommon with
        /// IsUse set.
        /// </summary>
        protected virtual bool IsCurrentDwgcRcj(
            ZaoJia_GcBase gc,
            ZaoJia_Rcj rcj,
            Func<ZaoJia_Rcj, XmRcjShCommon> getCommonFunc,
            out RcjShCommon rcjShCommon)
        {
            var xmRcjShCommon = getCommonFunc(rcj);
            rcjShCommon = null;
            if (xmRcjShCommon.DwgcRcjDictionary.TryGetValue(gc.GId, out var value))
            {
                rcjShCommon = value as RcjShCommon;
            }

            return rcjShCommon is { IsUse: true };
        }

        /// <summary>
        /// 设置定额数据的状态
        /// </summary>
        /// <param name="dezcList"></param>
        /// <param name="state"></param>
        public virtual void DezcSetDbShState(IList<ZaoJia_GC_Dezc> dezcList, EnumDbShState state)
        {
            foreach (var dezc in dezcList)
            {
                dezc.GetShExpand().SetCurrentDbShState(state);
            }
        }

        /// <summary>
        /// Remaps RcjId before setting Ysid, and applies the same newYsId to every dezc in the
        /// list.
        /// </summary>
        public virtual void ResetDezcYsIdAndRcjId(ZaoJia_GcBase curGc, int newYsId, IList<ZaoJia_GC_Dezc> dezcList)
        {
            ResetDezcRcjId(curGc, dezcList);
            foreach (var dezc in dezcList)
            {
                dezc.Ysid = newYsId;
            }
        }

        public virtual void ResetDezcRcjId(ZaoJia_GcBase curGc, IList<ZaoJia_GC_Dezc> dezcList)
        {
            // The old-to-new id map is built once per GId. If curGc is in Delete state, its
            // project guid is swapped while the map is built. A dezc whose RcjId is not in the map
            // keeps its value.
            if (!XmRcjMatchedDictionary.TryGetValue(curGc.GId, out var dic))
            {
                IDisposable removeGcGuidHelper = null;
                if (curGc.GetShExpand().GetCurrentDbShState() == EnumDbShState.Delete)
                {
                    removeGcGuidHelper = new SsRemoveGcGetRcjHelper(this.ShProject, curGc);
                }

                dic = InitSsRcjIdDictionary(curGc);
                XmRcjMatchedDictionary[curGc.GId] = dic;
                removeGcGuidHelper?.Dispose();
            }

            foreach (var dezc in dezcList)
            {
                if (dic.TryGetValue(dezc.RcjId, out var newRcjId))
                {
                    dezc.RcjId = newRcjId;
                }
            }
        }

        /// <summary>
        /// Maps each id in an item's LstDbShSsId to that item's Id. For example, item 12 with [3,4]
        /// gives {3:12, 4:12}. An id that appears under two items keeps the later item.
        /// </summary>
        protected virtual Dictionary<int, int> InitSsRcjIdDictionary(ZaoJia_GcBase curGc)
        {
            Dictionary<int, int> res = new Dictionary<int, int>();
            foreach (var (ssRcj, common) in GetCurrentDwgcRcjList(curGc, o => o.GetSsCommon()))
            {
                common.LstDbShSsId?.ForEach(o => { res[o] = ssRcj.Id; });
            }

            return res;
        }

        public virtual void ResetDezcToShState(Dictionary<int, ListEx<ZaoJia_GC_Dezc>> dezcDictionary,
            ZaoJia_GC_Zhys zhys,
            EnumDbShState dbShState)
        {
            if (!dezcDictionary.TryGetValue(zhys.Id, out var dezcList))
            {
                return;
            }

            ResetDezcListToShState(dezcList, dbShState);
        }

        protected virtual void ResetDezcListToShState(ListEx<ZaoJia_GC_Dezc> dezcList, EnumDbShState dbShState)
        {
            // Walks backwards so that RemoveAt does not shift entries that have not yet been
            // visited.
            for (var i = dezcList.Count - 1; i >= 0; i--)
            {
                var dezc = dezcList[i];
                if (dezc.GetShExpand().GetCurrentDbShState() == EnumDbShState.Delete)
                {
                    dezcList.RemoveAt(i);
                    continue;
                }

                // Surviving entries lose their Ss expand data and ss backup and take the new
                // state.
                dezc.GetShExpand().ClearData("Ss");
                dezc.GetShExpand().SetCurrentDbShState(dbShState);
                //这里还原备份数据
                CommonHelpers.ClearSsBackup(dezc.GetBackup());
            }
        }

        public virtual void ClearZhysSsData(ZaoJia_GC_Zhys zhys)
        {
            var exp = zhys.GetShExpand();
            exp.ClearData("Ss");
            //这里还原备份数据
            CommonHelpers.ClearSsBackup(zhys.GetBackup());
        }

        /// <summary>
        /// Finds the zhys linked to dbShSsId and resets it together with its descendants, which are
        /// assumed to follow it contiguously. The walk runs from the last descendant down, so
        /// removals do not move pending indexes. For example, index 4 with 2 descendants visits 6,
        /// 5 and then 4.
        /// </summary>
        public virtual void ResetShZhysData(ZaoJia_GcBase shGc, IList<ZaoJia_GC_Zhys> source,
            int dbShSsId)
        {
            var de = source.FirstOrDefault(o => o.GetSsCommon(false).DbShSsId == dbShSsId);
            if (de == null)
            {
                return;
            }

            var dezcDictionary = shGc.GetDezcDic();
            var index = source.IndexOf(de);
            for (int i = index + de.CountDescendants(); i >= index; i--)
            {
                ResetShZhysData(source, i, dezcDictionary, EnumDbShState.Modify);
            }
        }

        /// <summary>
        /// 重置审核数据
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="source"></param>
        /// <param name="zhys"></param>
        /// <param name="dbShState"></param>
        public void ResetShZhysData(
            ZaoJia_GcBase gc,
            IList<ZaoJia_GC_Zhys> source,
            ZaoJia_GC_Zhys zhys,
            EnumDbShState dbShState)
        {
            ResetShZhysData(source, source.IndexOf(zhys), gc.GetDezcDic(), dbShState);
        }

        public void ResetShZhysData(
            IList<ZaoJia_GC_Zhys> source,
            ZaoJia_GC_Zhys zhys,
            Dictionary<int, ListEx<ZaoJia_GC_Dezc>> dezcDictionary,
            EnumDbShState dbShState)
        {
            ResetShZhysData(source, source.IndexOf(zhys), dezcDictionary, dbShState);
        }

        /// <summary>
        /// Out-of-range indexes, including -1 from a failed IndexOf, are ignored.
        /// </summary>
        public void ResetShZhysData(IList<ZaoJia_GC_Zhys> source, int index,
            Dictionary<int, ListEx<ZaoJia_GC_Dezc>> dezcDictionary, EnumDbShState dbShState)
        {
            if (index < 0 || index >= source.Count)
            {
                return;
            }

            var zhys = source[index];
            // A deleted zhys is removed from the list, its dezc list is dropped and it is detached
            // from its parent. Any other zhys is cleared of ss data and gets the new state along
            // with its dezc entries.
            if (zhys.GetShExpand().GetCurrentDbShState() == EnumDbShState.Delete)
            {
                source.RemoveAt(index);
                //需要把他的子节点也移出去
                dezcDictionary.Remove(zhys.Id);
                if (zhys.Parent is ZaoJia_GC_Zhys parent)
                {
                    parent.Children.Remove(zhys);
                }
            }
            else
            {
                ClearZhysSsData(zhys);
                zhys.GetShExpand().SetCurrentDbShState(dbShState);
                ResetDezcToShState(dezcDictionary, zhys, dbShState);
            }
        }

        /// <summary>
        /// Points a gc's ProjectGcGuid at the sh project's GcGuid for the lifetime of the object,
        /// and Dispose puts back the value captured in the constructor.
        /// </summary>
        class SsRemoveGcGetRcjHelper : IDisposable
        {
            private readonly ZaoJia_GcBase _ssGc;

            private readonly string _oldProjectGuid;

            public SsRemoveGcGetRcjHelper(ZaoJia_Project shProject, ZaoJia_GcBase ssGc)
            {
                _ssGc = ssGc;
                _oldProjectGuid = ssGc.ProjectGcGuid;
                _ssGc.ProjectGcGuid = shProject.GcGuid;
            }

            public void Dispose()
            {
                _ssGc.ProjectGcGuid = _oldProjectGuid;
            }
        }
    }
}
