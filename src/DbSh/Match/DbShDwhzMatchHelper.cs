/*
 * Matches Dwhz summary rows between the ss and sh projects on a key built from Xmlb and FyMc,
 * through the AbsDbShCchDataMatchHelper base. The second constructor builds both lists from the
 * projects and drops ss rows flagged IsTc unless the ss project is Htn or Cytc. On a match, ss
 * expand data and backups are copied onto the sh row. After matching, auto-placed sh rows take
 * IsTc from their ss data.
 */
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Backup;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh.Match
{
    public class DbShDwhzMatchHelper : AbsDbShCchDataMatchHelper<ZaoJia_GC_Dwhz, string>
    {
        /// <summary>
        /// Joins Xmlb and FyMc; for example, Xmlb "A" and FyMc "B" give "A|***|B".
        /// </summary>
        private const string KeyTemplate = "{0}|***|{1}";
        private CommonHelpers _helpers;

        protected override bool IsNeedToSumSsJe => false;

        public DbShDwhzMatchHelper(ZaoJia_GcBase curGc, IList<ZaoJia_GC_Dwhz> ssSource, IList<ZaoJia_GC_Dwhz> shSource) : base(curGc, ssSource, shSource)
        {
        }

        public DbShDwhzMatchHelper(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc) : base(shGc, GetSsDwhzList(ssGc), GetSource(shGc, EpDataType.DBShDWHZ))
        {
        }


        private static IList<ZaoJia_GC_Dwhz> GetSsDwhzList(ZaoJia_GcBase gc)
        {
            var ssHt = gc.GetShExpand();
            var ssDwhzList = GetSource(gc, EpDataType.DBShDWHZ);

            if (!ssHt.IsHtn && !ssHt.Cytc)
            {
                ssDwhzList = ssDwhzList.Where(o => !o.GetSsCommon().IsTc).ToList();
            }

            return ssDwhzList;
        }

        protected override string GetKey(ZaoJia_GC_Dwhz item)
        {
            return string.Format(KeyTemplate, item.Xmlb, item.FyMc);
        }

        protected override IDbShState GetDbShState(ZaoJia_GC_Dwhz item)
        {
            return item.GetShExpand();
        }

        protected override int GetSsId(ZaoJia_GC_Dwhz item)
        {
            var id = item.GetSsCommon().DbShSsId;
            return id;
        }

        /// <summary>
        /// There is nothing to clear here for Dwhz rows.
        /// </summary>
        protected override void ClearHtData(ZaoJia_GC_Dwhz item)
        {
        }

        /// <summary>
        /// Removes the ss side from the row: the "SsHt" and "Ss" backups and the "Ss" expand data,
        /// which are the same keys MatchSuccessedCallback copies.
        /// </summary>
        protected override void ClearSsData(ZaoJia_GC_Dwhz item)
        {
            item.GetBackup().ClearBackup("SsHt");
            item.GetBackup().ClearBackup("Ss");
            item.GetShExpand().ClearData("Ss");
        }

        protected override void ClearShData(ZaoJia_GC_Dwhz item)
        {
            // Replaces the sh entry with a fresh DwhzShCommon rather than clearing fields one by
            // one.
            item.GetShExpand().DataDictionary["Sh"] = new DwhzShCommon();

        }

        public override void MatchSuccessedCallback(ZaoJia_GC_Dwhz ssData, ZaoJia_GC_Dwhz shData)
        {
            shData.GetShExpand().CopyDataFromKey(ssData.GetShExpand(), "Ss");
            shData.GetBackup().CopyBackupFromKeys(ssData.GetBackup(), "SsHt", "Ss");
        }

        /// <summary>
        /// Every row takes part in matching.
        /// </summary>
        protected override bool DataFilter(ZaoJia_GC_Dwhz item)
        {
            return true;
        }

        public override void BeginMatch()
        {
            base.BeginMatch();
            foreach (var item in ShSource)
            {
                if (item.GetShExpand().DbShState == EnumDbShState.AutoPlace)
                {
                    item.GetShCommon().IsTc = item.GetSsCommon().IsTc;
                }
            }
        }

        /// <summary>
        /// Created on first use from the singleton helper and cached in _helpers.
        /// </summary>
        protected CommonHelpers Helpers => _helpers ?? (_helpers = SingletonHelper.GetSingle<CommonHelpers>());


        protected override void SetShRemoveData(ZaoJia_GC_Dwhz ssData)
        {
            base.SetShRemoveData(ssData);

            // When a sh row already uses this FyBh, the row's FyBh is cleared and its Xmlb is
            // reset, which also changes its GetKey value.
            if (ShSource.Any(o => o.FyBh == ssData.FyBh))
            {
                ssData.FyBh = string.Empty;
                ssData.Xmlb = Helpers.GetDwhzXmlbBjrgczj(null);
            }
        }
    }
}
