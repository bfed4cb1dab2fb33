/*
 * Matches the dezc rows under a matched de, taking ShGc, SsGc and DbShCommonHelpers either from a
 * DbShYssMatchHelper or directly. Copied dezc rows are re-pointed at ShGc and given a state, and
 * rcj lookups for both sides go through one dictionary.
 */
using System.Collections.Generic;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;

using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.MatchHelpers;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh.Match
{
    public class DbShDezcMatchHelper : MatchDezcHelper
    {
        protected ZaoJia_GcBase ShGc { get; }

        protected ZaoJia_GcBase SsGc { get; }

        protected DbShCommonHelpers DbShCommonHelpers { get;  }

        public DbShDezcMatchHelper(DbShYssMatchHelper setYssMatchHelper)
        {
            this.ShGc = setYssMatchHelper.ShGc;
            this.SsGc = setYssMatchHelper.SsGc;
            DbShCommonHelpers = setYssMatchHelper.DbShCommonHelpers;
        }

        public DbShDezcMatchHelper(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc, DbShCommonHelpers commonHelpers)
        {
            this.ShGc = shGc;
            this.SsGc = ssGc;
            this.DbShCommonHelpers = commonHelpers;
        }

        #region 重写父类方法

        /// <summary>
        /// Resets the ys and rcj ids against ShGc for de.Id, then stamps each dezc row with state.
        /// </summary>
        protected override void CopyDataTrimDezcData(ZaoJia_GcBase gc, ZaoJia_GC_Zhys de, IList<ZaoJia_GC_Dezc> dezcList, EnumDbShState state)
        {
            this.DbShCommonHelpers.ResetDezcYsIdAndRcjId(ShGc, de.Id, dezcList);
            this.DbShCommonHelpers.DezcSetDbShState(dezcList, state);
        }

        /// <summary>
        /// Looks up the sh project's rcj dictionary by RcjId, the same way as TryGetShRcjByDezc,
        /// and returns false when the id is absent.
        /// </summary>
        protected override bool TryGetSsRcjByDezc(ZaoJia_GC_Dezc dezc, out ZaoJia_Rcj rcj)
        {
            return DbShCommonHelpers.ShXmRcjDictionary.TryGetValue(dezc.RcjId, out rcj);
        }

        protected override bool TryGetShRcjByDezc(ZaoJia_GC_Dezc dezc, out ZaoJia_Rcj rcj)
        {
            return DbShCommonHelpers.ShXmRcjDictionary.TryGetValue(dezc.RcjId, out rcj);
        }

        #endregion
    }
}
