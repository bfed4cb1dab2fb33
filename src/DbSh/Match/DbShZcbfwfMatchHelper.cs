/*
 * Matches one list of ZaoJia_GC_Zcbfwf rows against a second list for the same data type, pairing
 * rows by their Mc text through the abstract base helper. The overrides supply the key, the state
 * object and the stored Ss id, and they clear data under the "Ht", "Ss" and "Sh" keys. When two
 * rows are paired, the Ss-keyed expand data and backups move from the first-list row onto its
 * second-list partner.
 */
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using System.Collections.Generic;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh.Match
{
    public  class DbShZcbfwfMatchHelper : AbsDbShCchDataMatchHelper<ZaoJia_GC_Zcbfwf, string>
    {
        public DbShZcbfwfMatchHelper(ZaoJia_GcBase curGc, IList<ZaoJia_GC_Zcbfwf> ssSource, IList<ZaoJia_GC_Zcbfwf> shSource) : base(curGc, ssSource, shSource)
        {
        }

        /// <summary>
        /// Both lists are read with the same EpDataType, and shGc is the one passed to the base as
        /// the current project.
        /// </summary>
        public DbShZcbfwfMatchHelper(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc) : base(shGc, GetSource(ssGc, EpDataType.工程_政策处理措施), GetSource(shGc, EpDataType.工程_政策处理措施))
        {
        }

        /// <summary>
        /// Rows whose Mc strings are equal become match candidates.
        /// </summary>
        protected override string GetKey(ZaoJia_GC_Zcbfwf item)
        {
            return item.Mc;
        }

        protected override IDbShState GetDbShState(ZaoJia_GC_Zcbfwf item)
        {
            return item.GetShExpand();
        }

        protected override int GetSsId(ZaoJia_GC_Zcbfwf item)
        {
            return item.GetSsCommon().DbShSsId;
        }

        /// <summary>
        /// Zeroes the three numeric fields, empties both strings and drops the "Ht" backup.
        /// </summary>
        protected override void ClearHtData(ZaoJia_GC_Zcbfwf item)
        {
            item.Je = 0;
            item.Jsgs = string.Empty;
            item.Jsjc = string.Empty;
            item.Fl = 0;
            item.Xmjz = 0;
            item.GetBackup().ClearBackup("Ht");
        }

        protected override void ClearSsData(ZaoJia_GC_Zcbfwf item)
        {
            item.GetBackup().ClearBackup("SsHt");
            item.GetBackup().ClearBackup("Ss");
            item.GetShExpand().ClearData("Ss");
        }

        protected override void ClearShData(ZaoJia_GC_Zcbfwf item)
        {
            // Puts a new ZcbfwfShCommon in the "Sh" slot instead of clearing the old one.
            item.GetShExpand().DataDictionary["Sh"] = new ZcbfwfShCommon();
        }

        /// <summary>
        /// Copies only the "Ss" expand entry and the "SsHt"/"Ss" backups; ssData is left unchanged.
        /// </summary>
        public override void MatchSuccessedCallback(ZaoJia_GC_Zcbfwf ssData, ZaoJia_GC_Zcbfwf shData)
        {
            shData.GetShExpand().CopyDataFromKey(ssData.GetShExpand(), "Ss");
            shData.GetBackup().CopyBackupFromKeys(ssData.GetBackup(), "SsHt", "Ss");
        }

        /// <summary>
        /// Runs the base step first, then copies IsBreakHjRelation from the row's Ss common to its
        /// Sh common; either cast throws if the object is not a ZcbfwfJsCommon.
        /// </summary>
        protected override void SetShRemoveData(ZaoJia_GC_Zcbfwf ssData)
        {
            base.SetShRemoveData(ssData);
            ((ZcbfwfJsCommon)ssData.GetShCommon()).IsBreakHjRelation = ((ZcbfwfJsCommon)ssData.GetSsCommon()).IsBreakHjRelation;
        }
    }
}
