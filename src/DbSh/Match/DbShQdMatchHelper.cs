/*
 * Matches the list items of the Ss source against the Sh source held by the DbShYssMatchHelper,
 * then records the outcome on the Sh side. SetQd drives one pass: matched pairs copy Ss data into
 * the Sh item and remember which Sh Fb parent received each Ss item, Sh-only items mark their
 * children as added, and Ss-only items are inserted into the Sh list. The shared
 * SsQdMatchedFbDictionary links the matched and missing steps, so missing items can be placed
 * under the Fb that took their matched siblings. HandleMatchedQdData re-runs the matched path for
 * a single pair and inserts a copy of the original Ss item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.ZaoJia.NetCore.CommonAPI;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.ModelExtension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Backup;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using JetBrains.Annotations;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh.Match
{
    /// <summary>
    /// 数据库审后对比算法
    /// 清单匹配方法帮助者
    /// </summary>
    public class DbShQdMatchHelper
    {
        /// <summary>
        /// 设置原预算分对比算法帮助者
        /// </summary>
        public DbShYssMatchHelper SetYssMatchHelper { get; }

        /// <summary>
        /// 记录清单被分部匹配的字典
        /// key为序时原始清单Id值,value为审后分部
        /// </summary>
        protected Dictionary<int, ZaoJia_GC_Zhys> SsQdMatchedFbDictionary { get; } = new Dictionary<int, ZaoJia_GC_Zhys>();

        /// <inheritdoc cref="DbShQdMatchHelper"/>
        public DbShQdMatchHelper([NotNull] DbShYssMatchHelper setYssMatchHelper)
        {
            // Every other member reads its sources, filter, Gc and De helpers through this object.
            SetYssMatchHelper = setYssMatchHelper;
        }

        /// <summary>
        /// 设置清单对比结果
        /// </summary>
        /// <param name="getQdMatchKeyFunc">依据清单对比键返回器</param>
        public void SetQd([NotNull] Func<ZaoJia_GC_Zhys?, string> getQdMatchKeyFunc)
        {
            // Only items passing IsQd and the shared DataFilter take part, and the caller's
            // function supplies the key that pairs an Ss item with an Sh item.
            var matchResult = new MatchDataHelper<ZaoJia_GC_Zhys, string>(SetYssMatchHelper.SsSource, SetYssMatchHelper.ShSource, o => o.GetShExpand(), getQdMatchKeyFunc, o => o.IsQd() && SetYssMatchHelper.DataFilter(o)).BeginMatchAndGetResult();
            // Runs SetShAddQdData for each Sh-only item and SetMatchedQdData for each pair, so the
            // Fb dictionary is filled before the missing items are placed below.
            matchResult.HandleData(SetShAddQdData, SetMatchedQdData);
            // ShRemoveDataResult holds the Ss items that found no Sh partner.
            SetShRemoveQdData(matchResult.ShRemoveDataResult);
        }

        /// <summary>
        /// 设置已匹配的清单
        /// </summary>
        public virtual void SetMatchedQdData([NotNull] in IList<ZaoJia_GC_Zhys> source, [NotNull] in ZaoJia_GC_Zhys ssQd, [NotNull] in ZaoJia_GC_Zhys shQd)
        {
            // Copies only the values under the Ss key of the Sh expand, so the Sh item keeps its
            // own other values.
            shQd.GetShExpand().CopyDataFromKey(ssQd.GetShExpand(), nameof(ZaoJia_GC_Zhys.Ss));
            shQd.GetBackup().CopyBackupFromKeys(ssQd.GetBackup(), nameof(JsshZhysBackupData.SsHt), nameof(JsshZhysBackupData.Ss));
            // Pairs and copies the children of the two items through the De helper.
            SetYssMatchHelper.DeMatchHelpers.SetDe(ssQd, shQd);
        }

        /// <summary>
        /// 处理已处理的清单数据
        /// </summary>
        public virtual void HandleMatchedQdData([NotNull] in IList<ZaoJia_GC_Zhys> ssSource, [NotNull] in ZaoJia_GC_Zhys ssQd, [NotNull] in ZaoJia_GC_Zhys shQd)
        {
            ZaoJia_GcBase shGc = SetYssMatchHelper.ShGc;
            IList<ZaoJia_GC_Zhys> shSource = SetYssMatchHelper.ShSource;
            // The original Ss Id is read from the Sh item before any reset, and it keys both the
            // Fb record and the lookup in InsertOriginalSsQd.
            int ssOriginalId = shQd.GetSsCommon(false).DbShSsId;

            // Rolls the Sh item and its subtree back before the pair is applied again.
            ResetShQdData(shGc, shSource, shQd);

            SetYssMatchHelper.DbShCommonHelpers.ResetShZhysData(shGc, shSource, ssQd.Id);

            // Calls the public overload, which does not record the Fb, so that is done just below
            // under the original Id rather than under ssQd.Id.
            SetMatchedQdData(shSource, ssQd, shQd);
            if (shQd.Parent is ZaoJia_GC_Zhys shParent && shParent.ZhysLb == (int) EnumZhysType.Fb)
            {
                SsQdMatchedFbDictionary[ssOriginalId] = shParent;
            }

            // Runs after the Fb record so the inserted copy lands under that Fb.
            InsertOriginalSsQd(ssSource, ssOriginalId, shSource);

            // Rebuilds parent and child links across the whole Sh list after the insertions.
            CommonFunctions.GetInstance().ResetRelationShip(shSource, false);
        }

        /// <summary>
        /// 将原始的序时清单插入到审后的分部中
        /// </summary>
        /// <param name="ssSource">序时列表</param>
        /// <param name="ssOriginalId">清单原始Id值</param>
        /// <param name="shSource">审后列表</param>
        protected virtual void InsertOriginalSsQd([NotNull] IList<ZaoJia_GC_Zhys> ssSource, int ssOriginalId, [NotNull] IList<ZaoJia_GC_Zhys> shSource)
        {
            ZaoJia_GC_Zhys? ssQd = ssSource.FirstOrDefault(o => o.Id == ssOriginalId);
            // Nothing is inserted when no Ss item has the original Id.
            if (ssQd == null)
            {
                return;
            }

            // Descendants are taken from the original before copying, then each one is copied
            // separately, so the copies start out unlinked.
            var descendants = ssQd.Descendants<ZaoJia_GC_Zhys>(false);
            ssQd = ssQd.DeepCopyWithSerialize()!;

            List<ZaoJia_GC_Zhys> items = new List<ZaoJia_GC_Zhys>() {ssQd};
            foreach (var zhys in descendants)
            {
                ZaoJia_GC_Zhys newZhys = zhys.DeepCopyWithSerialize()!;
                newZhys.GetShExpand().SetCurrentDbShState(EnumDbShState.InsertFromSs);
                items.Add(newZhys);
            }

            // Relinks the copied item and its copied descendants to each other.
            CommonFunctions.GetInstance().ResetRelationShip(items, false);
            ssQd.GetShExpand().SetCurrentDbShState(EnumDbShState.InsertFromSs);
            // With no recorded Fb, or one no longer in the Sh list, the copy goes at the end.
            int insertIndex = shSource.Count;
            if (SsQdMatchedFbDictionary.TryGetValue(ssOriginalId, out var shParent))
            {
                insertIndex = shSource.IndexOf(shParent);
                if (insertIndex == -1)
                {
                    insertIndex = shSource.Count;
                }
                else
                {
                    // Skips past the Fb's whole subtree; for an Fb at index 4 with 3 descendants
                    // the copy is inserted at 8.
                    insertIndex += shParent.CountDescendants();
                    insertIndex++;
                }
            }

            SetShRemoveQdDataInsertIntoFb(shSource, insertIndex, ssQd);
        }

        /// <summary>
        /// 设置审后新增的清单数据
        /// </summary>
        protected virtual void SetShAddQdData(MatchResult<ZaoJia_GC_Zhys> result, ZaoJia_GC_Zhys shQd)
        {
            foreach (var de in shQd.Children.OfType<ZaoJia_GC_Zhys>())
            {
                // Each child of an Sh-only item is marked as added on the Sh side.
                SetYssMatchHelper.DeMatchHelpers.SetShAddDe(de);
            }
        }

        /// <summary>
        /// 设置已匹配的清单数据
        /// </summary>
        protected virtual void SetMatchedQdData(MatchResult<ZaoJia_GC_Zhys> result, ZaoJia_GC_Zhys ssQd, ZaoJia_GC_Zhys shQd)
        {
            SetMatchedQdData(result.ShSource, ssQd, shQd);
            // Keyed by ssQd.Id, which SetShRemoveQdData compares against the Ss children it walks.
            RecordSsQdMatchedFb(ssQd, shQd);
        }

        /// <summary>
        /// 记录序时已匹配原清单分部
        /// </summary>
        protected virtual void RecordSsQdMatchedFb([NotNull] ZaoJia_GC_Zhys ssQd, [NotNull] ZaoJia_GC_Zhys shQd)
        {
            // Only a direct parent of Fb type is recorded; items under any other parent leave no
            // entry.
            if (shQd.Parent is not ZaoJia_GC_Zhys shParent || shParent.ZhysLb != (int) EnumZhysType.Fb)
            {
                return;
            }

            SsQdMatchedFbDictionary[ssQd.Id] = shParent;
        }

        /// <summary>
        /// 设置审后缺失的清单数据
        /// </summary>
        protected virtual void SetShRemoveQdData(IList<ZaoJia_GC_Zhys> ssQdList)
        {
            // Groups the missing Ss items by their distinct Ss parents of Fb type.
            List<ZaoJia_GC_Zhys> matchedShFbList = ssQdList.Select(o => o.Parent as ZaoJia_GC_Zhys).Where(o => o.IsFb()).Distinct().ToList();
            Dictionary<ZaoJia_GC_Zhys, IList<ZaoJia_GC_Zhys>> shFbInsertDictionary = new Dictionary<ZaoJia_GC_Zhys, IList<ZaoJia_GC_Zhys>>();
            foreach (var shFb in matchedShFbList)
            {
                var fb = shFb!;
                Queue<ZaoJia_GC_Zhys> ssQdQueue = new Queue<ZaoJia_GC_Zhys>();
                ZaoJia_GC_Zhys? lastShMatchTopFb = null;
                // Walks the Ss Fb children in order. For children A missing, B matched to Sh Fb X,
                // C missing, D matched to Sh Fb Y, E missing, A and C go to X and E goes to Y.
                foreach (var child in fb.Children.OfType<ZaoJia_GC_Zhys>())
                {
                    if (SsQdMatchedFbDictionary.TryGetValue(child.Id, out var ssMatchedFb))
                    {
                        // Missing items seen before the first matched sibling are flushed into
                        // that sibling's Sh Fb.
                        while (ssQdQueue.Any())
                        {
                            MarkInsertSsQdMatchedShFb(shFbInsertDictionary, ssMatchedFb, ssQdQueue.Dequeue());
                        }

                        lastShMatchTopFb = ssMatchedFb;
                        continue;
                    }

                    // No matched sibling yet, so the child waits in the queue; if none follows, it
                    // stays unplaced.
                    if (lastShMatchTopFb == null)
                    {
                        ssQdQueue.Enqueue(child);
                        continue;
                    }

                    MarkInsertSsQdMatchedShFb(shFbInsertDictionary, lastShMatchTopFb, child);
                }
            }

            // Returns the missing items that no Sh Fb took.
            var shRemoveQd = SetShRemoveQdDataInsertIntoFb(SetYssMatchHelper.ShSource, ssQdList, shFbInsertDictionary);
            if (shRemoveQd.Any())
            {
                // Leftovers all go under one shared parent, which may be a newly created Fb.
                var parent = GetOrCreateShRemoveQdParentCommon(SetYssMatchHelper.ShSource, SetYssMatchHelper.DataFilter);
                SetShRemoveQdDataInsertIntoFb(SetYssMatchHelper.ShSource, parent, shRemoveQd);
            }
        }

        /// <summary>
        /// 将序时清单标记为被匹配项的子项目插入到审后数据中
        /// </summary>
        /// <param name="shFbInsertDictionary">key:将清单插入的父级值,value:插入的清单值</param>
        /// <param name="ssMatchedFb">序时匹配到的匹配项</param>
        /// <param name="ssQd">序时值</param>
        protected virtual void MarkInsertSsQdMatchedShFb(Dictionary<ZaoJia_GC_Zhys, IList<ZaoJia_GC_Zhys>> shFbInsertDictionary, ZaoJia_GC_Zhys ssMatchedFb, ZaoJia_GC_Zhys ssQd)
        {
            // Creates the list on the first use of an Fb, so later items append in walk order.
            if (!shFbInsertDictionary.TryGetValue(ssMatchedFb, out var list))
            {
                list = new List<ZaoJia_GC_Zhys>();
                shFbInsertDictionary[ssMatchedFb] = list;
            }

            list.Add(ssQd);
        }

        /// <summary>
        /// 设置审后清单数据缺失的清单插入到分部中
        /// </summary>
        /// <param name="shSource">审后数据</param>
        /// <param name="shRemoveQdList">缺失的审后清单列表</param>
        /// <param name="shFbInsertDictionary">key:将清单插入的父级值,value:插入的清单值</param>
        /// <returns>剩余清单列表</returns>
        protected virtual IList<ZaoJia_GC_Zhys> SetShRemoveQdDataInsertIntoFb([NotNull] IList<ZaoJia_GC_Zhys> shSource, IList<ZaoJia_GC_Zhys> shRemoveQdList, Dictionary<ZaoJia_GC_Zhys, IList<ZaoJia_GC_Zhys>> shFbInsertDictionary)
        {
            // A set lets each placed item be removed from the leftovers.
            var shRemoveQdSet = shRemoveQdList.ToHashSet();
            foreach ((var fb, var qdList) in shFbInsertDictionary)
            {
                SetShRemoveQdDataInsertIntoFb(shSource, fb, qdList);
                foreach (var temp in qdList)
                {
                    shRemoveQdSet.Remove(temp);
                }
            }

            // The leftovers come back in the set's enumeration order.
            return shRemoveQdSet.ToList();
        }

        /// <summary>
        /// 设置审后清单数据缺失的清单插入到分部中
        /// </summary>
        /// <param name="shSource">审后数据</param>
        /// <param name="shFb">清单匹配到的分部</param>
        /// <param name="ssQdList">清单集合</param>
        protected virtual void SetShRemoveQdDataInsertIntoFb([NotNull] IList<ZaoJia_GC_Zhys> shSource, ZaoJia_GC_Zhys shFb, [NotNull] IList<ZaoJia_GC_Zhys> ssQdList)
        {
            //可能之前会被插入到分部中,导致分部实际所处的位置可能会被移动
            int index = shSource.IndexOf(shFb);
            if (index == -1)
            {
                // An Fb not in the Sh list receives nothing and its children are not rebuilt.
                return;
            }

            // Places the items right after the Fb's current subtree.
            index += shFb.CountDescendants();
            index++;
            //逆向插入清单
            for (int i = ssQdList.Count - 1; i >= 0; i--)
            {
                // Inserting from the last item back at one fixed index leaves them in list order:
                // for [P, Q] at 8, Q goes in first and P then lands ahead of it.
                SetShRemoveQdDataInsertIntoFb(shSource, index, ssQdList[i]);
            }

            //重新将缺失的清单添加到匹配到的分部下
            shFb.RebuildParentAndChildren(ssQdList);
        }

        /// <summary>
        /// 设置审后清单数据缺失的清单插入到分部中
        /// </summary>
        /// <param name="shSource">审后数据</param>
        /// <param name="insertIndex">插入的位置值</param>
        /// <param name="ssQd">序时被匹配的清单</param>
        protected virtual void SetShRemoveQdDataInsertIntoFb([NotNull] IList<ZaoJia_GC_Zhys> shSource, int insertIndex, ZaoJia_GC_Zhys ssQd)
        {
            // Descendants are read before the item's Id is reset below.
            IList<ZaoJia_GC_Zhys> descendants = ssQd.Descendants<ZaoJia_GC_Zhys>(false);
            //逆向插入审后清单匹配值的子数据
            for (int i = descendants.Count - 1; i >= 0; i--)
            {
                // Each descendant is inserted at the same index in reverse, and the item itself is
                // inserted there last, so it comes before its descendants in their original order.
                SetYssMatchHelper.DeMatchHelpers.InsertSsDe(insertIndex, descendants[i]);
            }

            //重设数据
            ssQd.ResetZhysId(SetYssMatchHelper.ShGc);
            ssQd.SetDefaultJsType(SetYssMatchHelper.ShGc);
            // After the Id is reset, the children's ParentId is set to the new Id so they stay
            // linked.
            ssQd.Children.ForEach(o => o.ParentId = ssQd.Id);
            shSource.Insert(insertIndex, ssQd);
        }

        /// <summary>
        /// 获取审后清单数据缺失的公共父级
        /// </summary>
        /// <param name="shSource">审后数据</param>
        /// <param name="filter">过滤器</param>
        [NotNull]
        protected virtual ZaoJia_GC_Zhys GetOrCreateShRemoveQdParentCommon([NotNull] IList<ZaoJia_GC_Zhys> shSource, [NotNull] Func<ZaoJia_GC_Zhys, bool> filter)
        {
            shSource = shSource.Where(filter).ToList();
            // The search covers only items passing the filter.
            ZaoJia_GC_Zhys? result = shSource.FirstOrDefault(o => o.IsFb());
            if (result == null)
            {
                // With no Fb present, the first top item is used as the parent.
                return shSource.FirstOrDefault(o => o.IsZhysListTop())!;
            }

            // A new Fb is made, modelled on the first Fb, rather than reusing that Fb.
            return CreateShRemoveQdParentFb(result);
        }

        /// <summary>
        /// 创建清单缺失的父级分部
        /// </summary>
        /// <param name="firstFb">第一个分部</param>
        /// <returns>插入的空白分部</returns>
        [NotNull]
        protected virtual ZaoJia_GC_Zhys CreateShRemoveQdParentFb([NotNull] ZaoJia_GC_Zhys firstFb)
        {
            // The blank row copies the Cslb, ZhysLb and Cch of the model Fb.
            var result = SetYssMatchHelper.DbShCommonHelpers.YssFunctions.InsertBlank(SetYssMatchHelper.ShGc, EnumInsertZhys.Insert, -1, firstFb.Cslb, firstFb.ZhysLb, firstFb.Cch!, true);
            SetYssMatchHelper.DbShCommonHelpers.YssFunctions.SetFb(SetYssMatchHelper.ShGc.GcGuid, result, result.Cch!);
            // Clears the blank flag and gives the row a fixed name, so it shows as a real Fb
            // marked as inserted from Ss.
            result.IsBlank = false;
            result.Mc = "新增清单部分";
            result.GetShExpand().DbShState = EnumDbShState.InsertFromSs;
            return result;
        }

        /// <summary>
        /// 重设清单对比结果
        /// </summary>
        protected virtual void ResetShQdData(ZaoJia_GcBase gc, IList<ZaoJia_GC_Zhys> source, ZaoJia_GC_Zhys qd)
        {
            // The item itself is marked BackDataResume, while its descendants are reset to
            // Original below.
            qd.GetShExpand().SetCurrentDbShState(EnumDbShState.BackDataResume);
            var dezcDic = gc.GetDezcDic();
            var index = source.IndexOf(qd);
            // Walks the subtree from its last row back to the first; for an item at 10 with 3
            // descendants, i takes 13, 12 and 11.
            for (int i = index + qd.CountDescendants(); i > index; i--)
            {
                SetYssMatchHelper.DbShCommonHelpers.ResetShZhysData(source, i, dezcDic, EnumDbShState.Original);
            }
        }
    }
}
