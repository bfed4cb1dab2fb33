/*
 * Specializes parent-first matching for rows that carry a Cch level. Rows with Cch 0 take no part
 * in matching. After the normal pass, the first Cch-0 row of each source can be paired through the
 * match callback.
 */
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh.Match
{
    public abstract class AbsDbShCchDataMatchHelper<T, TMatchKey> : AbsDbShParentFirstMatchHelper<T, TMatchKey> where T : class, ICch, IData
    {
        protected virtual bool IsNeedToSumSsJe => true;

        protected AbsDbShCchDataMatchHelper(ZaoJia_GcBase curGc, IList<T> ssSource, IList<T> shSource) : base(curGc, ssSource, shSource)
        {

        }
        public override void BeginMatch()
        {
            base.BeginMatch();
            if (IsNeedToSumSsJe)
            {
                SumSsJe();
            }
        }
        protected static IList<T> GetSource(ZaoJia_GcBase gc, EpDataType dataType)
        {
            return gc.GcData(dataType) as IList<T>;
        }

        protected override bool DataFilter(T item)
        {
            return item.Cch != 0;
        }
        /// <summary>
        /// A deeper row has a larger Cch, so Compare(parent, row) is positive for a descendant. A
        /// parent at Cch 1 and a row at Cch 3 give 2, and two rows at the same Cch give 0, which
        /// the matcher treats as the same level.
        /// </summary>
        protected override int Compare(T item1, T item2)
        {
            return item2.Cch - item1.Cch;
        }
        /// <summary>
        /// Calls the match callback only when both sources hold a Cch-0 row; otherwise nothing
        /// happens.
        /// </summary>
        protected virtual void SumSsJe()
        {
            T ssMatch = SsSource.FirstOrDefault(o => !DataFilter(o));
            if (ssMatch == null)
            {
                return;
            }
            T shMatch = ShSource.FirstOrDefault(o => !DataFilter(o));
            if (shMatch == null)
            {
                return;
            }
            MatchSuccessedCallback(ssMatch, shMatch);
        }
    }
}
