/*
 * Supplies the per-item hooks for pairing two lists of ZaoJia_GC_Jrg records by their Mc text. It
 * also defines how each side's data is reset, and carries the "Ss" data and backups from the ss
 * item onto its sh partner after a pairing.
 */
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Backup;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using System.Collections.Generic;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh.Match
{
    public class DbShJrgMatchHelper : AbsDbShCchDataMatchHelper<ZaoJia_GC_Jrg, string>
    {
        public DbShJrgMatchHelper(ZaoJia_GcBase curGc, IList<ZaoJia_GC_Jrg> ssSource, IList<ZaoJia_GC_Jrg> shSource)
            : base(curGc, ssSource, shSource) { }
        /// <summary>
        /// Both lists come from the JRG data of their own project, and shGc is passed on as the
        /// current project.
        /// </summary>
        public DbShJrgMatchHelper(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc)
            : base(shGc, GetSource(ssGc, EpDataType.JRG), GetSource(shGc, EpDataType.JRG)) { }

        /// <summary>
        /// Items whose Mc text is equal count as the same record.
        /// </summary>
        protected override string GetKey(ZaoJia_GC_Jrg item) => item.Mc;
        protected override IDbShState GetDbShState(ZaoJia_GC_Jrg item) => item.GetShExpand();
        protected override int GetSsId(ZaoJia_GC_Jrg item) => item.GetSsCommon().DbShSsId;

        protected override void ClearHtData(ZaoJia_GC_Jrg item)
        {
            item.Dj = decimal.Zero;
            item.Sl = decimal.Zero;
            item.Hj = decimal.Zero;
            item.Jsgs = string.Empty;
            item.GetBackup().ClearBackup("Ht");
        }

        protected override void ClearSsData(ZaoJia_GC_Jrg item)
        {
            item.GetBackup().ClearBackup("SsHt");
            item.GetBackup().ClearBackup("Ss");
            item.GetShExpand().ClearData("Ss");
        }

        protected override void ClearShData(ZaoJia_GC_Jrg item)
        {
            // Assigns a new JrgShCommon to "Sh" rather than clearing it, so the entry exists
            // afterwards.
            item.GetShExpand().DataDictionary["Sh"] = new JrgShCommon();
        }

        public override void MatchSuccessedCallback(ZaoJia_GC_Jrg ssData, ZaoJia_GC_Jrg shData)
        {
            // Copies the same "Ss" data key and "SsHt" and "Ss" backup keys that ClearSsData
            // removes.
            shData.GetShExpand().CopyDataFromKey(ssData.GetShExpand(), "Ss");
            shData.GetBackup().CopyBackupFromKeys(ssData.GetBackup(), "SsHt", "Ss");
        }
    }
}
