/*
 * Supplies the Spxcqz hooks for AbsDbShCchDataMatchHelper: Mc as the key, the ShExpand as state,
 * DbShSsId from the Ss common data, and the clearing and copying of Ht, Ss and Sh data. The two-GC
 * constructor reads both lists by EpDataType and passes shGc as the current GC.
 */
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using System.Collections.Generic;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh.Match
{
    public class DbShSpxcqzMatchHelper : AbsDbShCchDataMatchHelper<ZaoJia_GC_Spxcqz, string>
    {
        public DbShSpxcqzMatchHelper(ZaoJia_GcBase curGc, IList<ZaoJia_GC_Spxcqz> ssSource, IList<ZaoJia_GC_Spxcqz> shSource) : base(curGc, ssSource, shSource)
        {
        }

        public DbShSpxcqzMatchHelper(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc) : base(shGc, GetSource(ssGc, EpDataType.ZaoJia_GC_Spxcqz), GetSource(shGc, EpDataType.ZaoJia_GC_Spxcqz))
        {
        }

        protected override string GetKey(ZaoJia_GC_Spxcqz item)
        {
            // Only Mc forms the key, so items with equal names get equal keys, unlike the Qtxm
            // helper's Xmlb plus Mc key.
            return item.Mc;
        }

        protected override IDbShState GetDbShState(ZaoJia_GC_Spxcqz item)
        {
            return item.GetShExpand();
        }

        protected override int GetSsId(ZaoJia_GC_Spxcqz item)
        {
            return item.GetSsCommon().DbShSsId;
        }

        protected override void ClearHtData(ZaoJia_GC_Spxcqz item)
        {
            // Zeroes price, quantity and total, and drops the "Ht" backup.
            item.Dj = decimal.Zero;
            item.Sl = decimal.Zero;
            item.Hj = decimal.Zero;
            item.GetBackup().ClearBackup("Ht");
        }

        protected override void ClearSsData(ZaoJia_GC_Spxcqz item)
        {
            item.GetBackup().ClearBackup("SsHt");
            item.GetBackup().ClearBackup("Ss");
            item.GetShExpand().ClearData("Ss");
        }

        protected override void ClearShData(ZaoJia_GC_Spxcqz item)
        {
            // Replaces the "Sh" entry with a new SpxcqzShCommon instead of clearing its fields.
            item.GetShExpand().DataDictionary["Sh"] = new SpxcqzShCommon();
        }

        public override void MatchSuccessedCallback(ZaoJia_GC_Spxcqz ssData, ZaoJia_GC_Spxcqz shData)
        {
            // Copies the same "Ss" expand data and "SsHt" and "Ss" backups as the Qtxm helper,
            // from the ss item onto the sh item.
            shData.GetShExpand().CopyDataFromKey(ssData.GetShExpand(), "Ss");
            shData.GetBackup().CopyBackupFromKeys(ssData.GetBackup(), "SsHt", "Ss");
        }
    }
}
