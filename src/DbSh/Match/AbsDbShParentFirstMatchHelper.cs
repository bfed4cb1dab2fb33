/*
 * Matches two flat, ordered row lists, ss and sh, in which nesting comes only from order and
 * Compare: the rows right after a parent for which Compare(parent, row) is positive are its
 * descendants. BeginMatch groups the ss rows into top-level rows with their descendants, pairs
 * each group with an sh row of equal key and equal level, and recurses into the descendants of
 * every pair. Unpaired ss rows are inserted into ShSource as Remove, paired sh rows become Equal,
 * and leftover Redundant sh rows become Add. ShSource is edited in place throughout, so positions
 * and descendants are looked up again after changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.ModelExtension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using Alvorio.NetCore.Factory;

#nullable enable
namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh.Match
{
    public abstract class AbsDbShParentFirstMatchHelper<T, TMatchKey> : IDbShMatchHelper where T : class, IData
    {
        /// <summary>
        /// The ss rows. This list is not changed here, but unmatched ss rows are themselves
        /// inserted into ShSource and have their id, state and ht data changed.
        /// </summary>
        protected readonly IList<T> SsSource;
        /// <summary>
        /// The sh rows, edited in place: ss rows are inserted, Remove rows deleted and states
        /// changed.
        /// </summary>
        protected readonly IList<T> ShSource;
        protected readonly ZaoJia_GcBase CurGc;

        /// <summary>
        /// Set when ShSource was empty at construction; every insertion index is then 0.
        /// </summary>
        protected bool UseDefaultIndex;

        protected AbsDbShParentFirstMatchHelper(ZaoJia_GcBase curGc, IList<T> ssSource, IList<T> shSource)
        {
            CurGc = curGc;
            SsSource = ssSource;
            ShSource = shSource;
            if (shSource.Count == 0)
            {
                UseDefaultIndex = true;
            }
        }

        protected abstract bool DataFilter(T item);
        protected abstract TMatchKey GetKey(T item);
        protected abstract IDbShState GetDbShState(T item);
        protected abstract int Compare(T item1, T item2);
        protected abstract int GetSsId(T item);
        protected abstract void ClearHtData(T item);
        protected abstract void ClearSsData(T item);
        protected abstract void ClearShData(T item);
        public abstract void MatchSuccessedCallback(T ssData, T shData);

        /// <summary>
        /// Starts with no parent. A copy of ShSource is the range, so rows inserted during the pass
        /// never become candidates or Add rows.
        /// </summary>
        public virtual void BeginMatch()
        {
            BeginMatch(SsSource, null, ShSource.ToList());
        }
        /// <summary>
        /// Pairs all groups first, then inserts unmatched groups, then recurses into pairs, then
        /// marks leftovers. Each paired sh row is set to Equal at once so later groups skip it, and
        /// groups act as dictionary keys by reference.
        /// </summary>
        protected virtual void BeginMatch(IList<T> ssList, T? shParent, IList<T> shList)
        {
            var ssMatchMap = ConvertSource(ssList);
            var shMatchSuccessed = new Dictionary<DbShParentMatch, T>();
            foreach (var ssData in ssMatchMap)
            {
                if (TrySearchMatchedShData(ssData, shList, out var shData))
                {
                    shMatchSuccessed[ssData] = shData;
                    GetDbShState(shData).SetCurrentDbShState(EnumDbShState.Equal);
                }
            }

            // Walks backwards because groups are inserted at one index. With unmatched groups A
            // and B and index 5, B goes in at 5, then A at 5 pushes B to 6, so A stays before B.
            for (var i = ssMatchMap.Count - 1; i >= 0; i--)
            {
                var ssData = ssMatchMap[i];
                if (!shMatchSuccessed.ContainsKey(ssData))
                {
                    HandleShRemoveData(ssData, shParent, shList);
                }
            }

            // Recursion waits until all insertions at this level are done, so descendants are
            // found in the updated ShSource.
            for (var i = ssMatchMap.Count - 1; i >= 0; i--)
            {
                var ssData = ssMatchMap[i];
                if (shMatchSuccessed.TryGetValue(ssData, out var shData))
                {
                    HandleMatchSuccessed(ssData, shData);
                }
            }
            // Only rows of this range that pass DataFilter and are still Redundant become Add;
            // paired rows here and in recursions are Equal.
            HandleShAddData(shList.Where(o => DataFilter(o) && GetDbShState(o).GetCurrentDbShState() == EnumDbShState.Redundant).ToList());
        }

        /// <summary>
        /// Re-pairs shData with a given ss row. The ss rows linked to shData's subtree are kept as
        /// Remove copies, the subtree's links are cleared, any other sh row linked to ssData is
        /// unlinked, and matching reruns below shData before the kept rows go back in. Recording
        /// must come before clearing, since clearing deletes Remove rows and drops links.
        /// </summary>
        public virtual void HandleMatchSuccessed(IList<T> ssSource, T ssData, T shData)
        {
            var ssDescendants = GetDescendants(ssSource, ssData);
            var shDescendants = GetDescendants(ShSource, shData);
            // With duplicate Ids the later ss row wins.
            var ssSourceDictionary = new Dictionary<int, T>();
            foreach (var item in ssSource)
            {
                ssSourceDictionary[item.Id] = item;
            }
            var originalSsList = ShSourceRecordOriginalSsList(ssSourceDictionary, shData, shDescendants);
            ShSourceClearSsData(ShSource, shData, shDescendants);
            ResetOriginalPpCs(ShSource, ssData.Id);
            // Recomputed because clearing may have deleted Remove rows from the subtree.
            shDescendants = GetDescendants(ShSource, shData);
            SetMatchSuccessedData(ssData, shData);
            BeginMatch(ssDescendants, shData, shDescendants);
            InsertOriginalSsList(ShSource, shData, originalSsList);
        }
        /// <summary>
        /// 重置与原ss相同的工程量的pp和cs
        /// </summary>
        protected virtual void ResetOriginalPpCs(IList<T> source, int ssOriginalId)
        {
            // Clears the subtree of the first sh row still linked to this ss row with needSetAdd,
            // so its Equal rows become Add instead of Redundant.
            var sameItem = source.FirstOrDefault(o => GetSsId(o) == ssOriginalId);
            if (sameItem == null)
            {
                return;
            }
            var shDescendants = GetDescendants(ShSource, sameItem);
            ShSourceClearSsData(ShSource, sameItem, shDescendants, true);
        }
        /// <summary>
        /// 记录替换sh时，原sh设计的ss列表
        /// </summary>
        protected virtual IList<T> ShSourceRecordOriginalSsList(Dictionary<int, T> ssSourceDictionary, T shData, IList<T> shDescendants)
        {
            // When shData itself has no usable link the result is empty, even if its descendants
            // have one.
            var result = new List<T>();
            if (!CheckAndGetSsData(ssSourceDictionary, shData, out var ssData))
            {
                return result;
            }
            result.Add(ssData);
            foreach (var item in shDescendants)
            {
                if (CheckAndGetSsData(ssSourceDictionary, item, out ssData))
                {
                    result.Add(ssData);
                }
            }
            return result;
        }
        protected virtual bool CheckAndGetSsData(Dictionary<int, T> ssSourceDictionary, T shData, out T ssData)
        {
            // Add rows have no ss counterpart and are skipped.
            if (GetDbShState(shData).GetCurrentDbShState() == EnumDbShState.Add)
            {
                ssData = null;
                return false;
            }
            return TryGetSsDataFromShData(ssSourceDictionary, shData, out ssData);
        }
        protected virtual bool TryGetSsDataFromShData(Dictionary<int, T> ssSourceDictionary, T shData, out T ssData)
        {
            var ssId = GetSsId(shData);
            if (!ssSourceDictionary.TryGetValue(ssId, out var originalData))
            {
                ssData = null;
                return false;
            }
            // The value returned by DeepCopyWithSerialize, not the dictionary entry, is marked
            // Remove.
            ssData = originalData.DeepCopyWithSerialize();
            SetShRemoveData(ssData);
            return true;
        }
        /// <summary>
        /// 清除sh source中的ssid和工程量bh信息
        /// </summary>
        protected virtual void ShSourceClearSsData(IList<T> shSource, T shData, IList<T> shDescendants, bool needSetAdd = false)
        {
            // A set lets each ShSource row be checked against the subtree by reference.
            ISet<T> dataSet = new HashSet<T>();
            dataSet.Add(shData);
            foreach (var item in shDescendants)
            {
                dataSet.Add(item);
            }
            // Backwards so RemoveAt does not shift rows not yet visited. Remove rows are deleted,
            // Equal rows lose their ss data and become Add when needSetAdd is set, and every other
            // kept row becomes Redundant.
            for (var i = shSource.Count - 1; i >= 0; i--)
            {
                var item = shSource[i];
                if (dataSet.Contains(item))
                {
                    var dbShState = GetDbShState(item);
                    if (dbShState.GetCurrentDbShState() == EnumDbShState.Remove)
                    {
                        shSource.RemoveAt(i);
                        continue;
                    }
                    else
                    {
                        if (dbShState.GetCurrentDbShState() == EnumDbShState.Equal)
                        {
                            ClearSsData(item);
                            if (needSetAdd)
                            {
                                dbShState.SetCurrentDbShState(EnumDbShState.Add);
                                continue;
                            }
                        }
                    }
                    dbShState.SetCurrentDbShState(EnumDbShState.Redundant);
                }
            }
        }
        protected virtual void InsertOriginalSsList(IList<T> shSource, T shData, IList<T> originalSsList)
        {
            // Moves past every row r with Compare(shData, r) >= 0 and stops at the first negative
            // one or the end. If shData is absent, IndexOf gives -1 and the scan starts at 0.
            var startIndex = shSource.IndexOf(shData);
            while ((++startIndex) < shSource.Count)
            {
                if (Compare(shData, shSource[startIndex]) < 0)
                {
                    break;
                }
            }
            // Inserting backwards at one index keeps the recorded order.
            for (var i = originalSsList.Count - 1; i >= 0; i--)
            {
                shSource.Insert(startIndex, originalSsList[i]);
            }
        }
        protected virtual void HandleMatchSuccessed(DbShParentMatch ssData, T shData)
        {
            SetMatchSuccessedData(ssData.Item, shData);

            // The sh descendants come from the current ShSource, which may already hold rows
            // inserted at this level.
            BeginMatch(ssData.Descendants, shData, GetDescendants(ShSource, shData));
        }
        protected virtual void SetMatchSuccessedData(T ssData, T shData)
        {
            GetDbShState(shData).SetCurrentDbShState(EnumDbShState.Equal);
            MatchSuccessedCallback(ssData, shData);
        }
        protected virtual void HandleShRemoveData(DbShParentMatch ssMatchData, T? shParent, IList<T> shRange)
        {
            var index = GetAddItemIndex(ShSource, shParent, shRange);
            InsertShRemoveData(ssMatchData, index);
        }
        protected virtual void InsertShRemoveData(DbShParentMatch ssMatchData, int insertIndex)
        {
            // Descendants go in backwards and the parent last, all at insertIndex, so the parent
            // ends up first with its descendants after it in ss order.
            for (var j = ssMatchData.Descendants.Count - 1; j >= 0; j--)
            {
                SetShRemoveData(ssMatchData.Descendants[j]);
                ShSource.Insert(insertIndex, ssMatchData.Descendants[j]);
            }
            SetShRemoveData(ssMatchData.Item);
            ShSource.Insert(insertIndex, ssMatchData.Item);
        }
        protected virtual void SetShRemoveData(T ssData)
        {
            // Each inserted ss row goes through CurGc.SetDataID, is marked Remove and has its ht
            // data cleared.
            CurGc.SetDataID(ssData);
            GetDbShState(ssData).SetCurrentDbShState(EnumDbShState.Remove);
            ClearHtData(ssData);
        }
        protected virtual void HandleShAddData(IList<T> shList)
        {
            foreach (var data in shList)
            {
                SetShAddData(data);
            }
        }
        protected virtual void SetShAddData(T data)
        {
            GetDbShState(data).SetCurrentDbShState(EnumDbShState.Add);
        }

        protected virtual bool TrySearchMatchedShData(DbShParentMatch ssData, IList<T> shList, out T? shData)
        {
            var key = GetKey(ssData.Item);
            // Keys match when both are null or Equals holds. The row must also pass DataFilter,
            // not yet be Equal, and have Compare 0 against the ss row; the first such row wins.
            shData = shList.FirstOrDefault(o => ((key == null && GetKey(o) == null) || key?.Equals(GetKey(o)) == true) && DataFilter(o) && GetDbShState(o).GetCurrentDbShState() != EnumDbShState.Equal && Compare(ssData.Item, o) == 0);
            return shData != null;
        }
        protected virtual int GetAddItemIndex(IList<T> source, T? parent, IList<T> range)
        {
            // Order of rules: 0 when ShSource started empty; after the range's last row; at top
            // level with no range, after the last ShSource row passing DataFilter (gives 0 when
            // none does, since IndexOf returns -1); otherwise right after the parent.
            if (UseDefaultIndex)
            {
                return 0;
            }
            if (range.Any())
            {
                return source.IndexOf(range.LastOrDefault()) + 1;
            }
            if (parent == null)
            {
                return source.IndexOf(source.LastOrDefault(DataFilter)) + 1;
            }
            return source.IndexOf(parent) + 1;
        }
        protected DbShParentMatch? ConvertSource(IList<T> source, T item)
        {
            // Rebuilds all groups and returns the one whose Item is this exact reference, or null.
            return ConvertSource(source).FirstOrDefault(o => o.Item == item);
        }
        protected IList<DbShParentMatch> ConvertSource(IList<T> source)
        {
            IList<DbShParentMatch> result = new List<DbShParentMatch>();
            // Rows failing DataFilter are dropped before grouping.
            source = source.Where(DataFilter).ToList();
            if (!source.Any())
            {
                return result;
            }
            var current = new DbShParentMatch
            {
                Item = source[0]
            };
            result.Add(current);
            // Each row is compared with the group's top row, not the row before it. With Cch
            // levels 1, 2, 3, 1 the groups are [1 with 2, 3] and [1]; a row with Compare <= 0
            // starts a new group.
            for (var i = 1; i < source.Count; i++)
            {
                if (Compare(current.Item, source[i]) > 0)
                {
                    current.Descendants.Add(source[i]);
                }
                else
                {
                    current = new DbShParentMatch
                    {
                        Item = source[i]
                    };
                    result.Add(current);
                }
            }
            return result;
        }
        protected IList<T> GetDescendants(IList<T> source, T parent)
        {
            IList<T> result = new List<T>();
            bool isBanDescendants = false;
            // Collecting starts after the parent reference and ends at the first row with
            // Compare(parent, row) <= 0; an absent parent gives an empty list.
            foreach (var currentData in source)
            {
                if (currentData == parent)
                {
                    isBanDescendants = true;
                    continue;
                }
                if (isBanDescendants)
                {
                    if (Compare(parent, currentData) > 0)
                    {
                        result.Add(currentData);
                    }
                    else
                    {
                        isBanDescendants = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// A top-level ss row with the rows grouped under it, used as a dictionary key by
        /// reference.
        /// </summary>
        protected class DbShParentMatch
        {
            public T Item { get; set; }
            public IList<T> Descendants { get; } = new List<T>();
        }
    }
}
