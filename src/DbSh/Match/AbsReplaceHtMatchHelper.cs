/*
 * Rebuilds the sh row list from the ht rows by key and level. Paired rows get the match callback,
 * and unpaired ht groups are inserted into ShSource as Add rows. Sh rows left unpaired after the
 * whole recursion are removed if they were Add, or otherwise marked Remove. A shared pool of
 * unpaired sh rows keeps any sh row from pairing twice, instead of the base Equal state. Empty
 * overrides switch off the base ss-link bookkeeping.
 */
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh.Match
{
    public abstract class AbsReplaceHtMatchHelper<T, TMatchKey> : AbsDbShParentFirstMatchHelper<T, TMatchKey> where T : class, IData
    {
        private DwgcDataYsToShHelpers _ysToShHelpers;

        protected readonly ZaoJia_GcBase mHtGc;
        protected readonly ZaoJia_GcBase mShGc;
        protected abstract void SetShData(T data);

        /// <summary>
        /// Fetched from SingletonHelper on first use and cached.
        /// </summary>
        protected DwgcDataYsToShHelpers YsToShHelpers => _ysToShHelpers ?? (_ysToShHelpers = SingletonHelper.GetSingle<DwgcDataYsToShHelpers>());

        /// <summary>
        /// The ss side is read from htGc and the sh side from shGc, which becomes CurGc. IsHtn is
        /// copied from shGc's sh expansion to htGc's js expansion.
        /// </summary>
        public AbsReplaceHtMatchHelper(ZaoJia_GcBase htGc, ZaoJia_GcBase shGc, EpDataType curType) : base(shGc, GetSource(htGc, curType), GetSource(shGc, curType))
        {
            mShGc = shGc;
            mHtGc = htGc;
            mHtGc.GetJsExpand().IsHtn = shGc.GetShExpand().IsHtn;
        }
        protected static IList<T> GetSource(ZaoJia_GcBase gc, EpDataType dataType)
        {
            return gc.GcData(dataType) as IList<T>;
        }
        /// <summary>
        /// The search runs over the shared pool rather than shList. A pairing removes the sh row
        /// from the pool, so no later group at any level can take it.
        /// </summary>
        private void BeginMatch(IList<T> ssList, T shParent, IList<T> shList, List<T> SdMatchMap)
        {
            var ssMatchMap = ConvertSource(ssList);
            var shMatchSuccessed = new Dictionary<DbShParentMatch, T>();
            foreach (var ssData in ssMatchMap)
            {
                if (TrySearchMatchedShData(ssData, SdMatchMap, out var shData))
                {
                    shMatchSuccessed[ssData] = shData;
                    SdMatchMap.Remove(shData);
                }
            }

            for (var i = ssMatchMap.Count - 1; i >= 0; i--)
            {
                var ssData = ssMatchMap[i];
                if (!shMatchSuccessed.ContainsKey(ssData))
                {
                    ReplaceShAddData(ssData, shParent, shList);
                }
            }

            for (var i = ssMatchMap.Count - 1; i >= 0; i--)
            {
                var ssData = ssMatchMap[i];
                if (shMatchSuccessed.TryGetValue(ssData, out var shData))
                {
                    ReplaceMatchSuccessed(ssData, shData, SdMatchMap);
                }
            }
        }
        /// <summary>
        /// The recursion uses the private overload, so this runs once per call: the pool starts as
        /// a copy of shList, leftovers passing DataFilter are removed only after all levels, and
        /// then AfterMatch runs.
        /// </summary>
        protected override void BeginMatch(IList<T> ssList, T shParent, IList<T> shList)
        {
            var SdMatchMap = new List<T>();
            shList.ForEach(sh => {
                SdMatchMap.Add(sh);
            });
            BeginMatch(ssList, shParent, shList, SdMatchMap);

            ReplaceRemoveData(SdMatchMap.Where(o=> DataFilter(o)).ToList());

            AfterMatch(ssList, shParent, shList);
        }

        protected virtual void AfterMatch(IList<T> ssList, T shParent, IList<T> shList)
        {
        }

        protected override bool TrySearchMatchedShData(DbShParentMatch ssData, IList<T> shList, out T shData)
        {
            var key = GetKey(ssData.Item);
            // No Equal-state check is needed, since paired rows leave the pool.
            shData = shList.FirstOrDefault(o =>  key.Equals(GetKey(o)) && DataFilter(o) && Compare(ssData.Item, o) == 0);
            return shData != null;
        }
        protected virtual void ResetRelationShip(T shList, IList<T> source)
        {
        }
        protected override void SetMatchSuccessedData(T ssData, T shData)
        {
            MatchSuccessedCallback(ssData, shData);
        }
        protected virtual void ReplaceRemoveData(IList<T> shList)
        {
            foreach(var d in shList)
            {
                SetShRemoveData(d);
            }
        }
        protected override void SetShRemoveData(T shData)
        {
            // A leftover row with Add state was inserted by this matcher and is taken out of
            // ShSource. Any other row loses its ht and sh data and stays as Remove.
            if (GetDbShState(shData).GetCurrentDbShState() == EnumDbShState.Add)
            {
                ShSource.Remove(shData);
                return;
            }
            ClearHtData(shData);
            ClearShData(shData);
            GetDbShState(shData).SetCurrentDbShState(EnumDbShState.Remove);
        }
        protected virtual void ReplaceShAddData(DbShParentMatch ssMatchData, T shParent, IList<T> shRange)
        {
            var index = GetAddItemIndex(ShSource, shParent, shRange);
            // Same backwards insertion as the base class, but the ht rows are turned into sh rows
            // by SetShAddData, and ResetRelationShip runs once the group is in place.
            for (var j = ssMatchData.Descendants.Count - 1; j >= 0; j--)
            {
                SetShAddData(ssMatchData.Descendants[j]);
                ShSource.Insert(index, ssMatchData.Descendants[j]);
            }
            SetShAddData(ssMatchData.Item);
            ShSource.Insert(index, ssMatchData.Item);
            ResetRelationShip(shParent, ShSource);
        }
        protected override void SetShAddData(T data)
        {
            SetShData(data);
            GetDbShState(data).SetCurrentDbShState(EnumDbShState.Add);
            CurGc.SetDataID(data);
        }

        protected virtual void ReplaceMatchSuccessed(DbShParentMatch ssData, T shData, List<T> sdHaSet)
        {
            MatchSuccessedCallback(ssData.Item, shData);
            // The same pool is passed down, so descendants may pair with any sh row still in it.
            BeginMatch(ssData.Descendants, shData, GetDescendants(ShSource, shData), sdHaSet);
        }
        /// <summary>
        /// These empty overrides, with GetSsId returning 0, leave the base ss-link recording,
        /// clearing and reinsertion with nothing to do.
        /// </summary>
        protected override void ClearSsData(T item)
        {
        }
        protected override int GetSsId(T item)
        {
            return 0;
        }
        protected override void InsertOriginalSsList(IList<T> shSource, T shData, IList<T> originalSsList)
        {
        }
        protected override IList<T> ShSourceRecordOriginalSsList(Dictionary<int, T> ssSourceDictionary, T shData, IList<T> shDescendants)
        {
            return new List<T>();
        }
        protected override void ShSourceClearSsData(IList<T> shSource, T shData, IList<T> shDescendants, bool needSetAdd = false)
        {
        }
    }
}
