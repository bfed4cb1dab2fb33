/*
 * Matches Zygczg rows of two projects by their Mc name, giving AbsDbShCchDataMatchHelper the key,
 * state, ss id and clearing hooks it calls for each row. A matched sh row receives the ss row's
 * "Ss" expand data and its "SsHt" and "Ss" backups, so ss values move onto the sh project while Sh
 * data can be reset to a fresh ZygczgjShCommon.
 */
using System.Collections.Generic;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh.Match;

public class DbShZygczgjMatchHelper : AbsDbShCchDataMatchHelper<ZaoJia_GC_Zygczg, string> {

    #region 构造方法

    public DbShZygczgjMatchHelper(ZaoJia_GcBase curGc, IList<ZaoJia_GC_Zygczg> ssSource, IList<ZaoJia_GC_Zygczg> shSource) : base(curGc, ssSource, shSource) { }

    /// <summary>
    /// The base receives the sh project as the current project. Both lists are read for the
    /// GC_Zygczg data type, ss list first and sh list second.
    /// </summary>
    public DbShZygczgjMatchHelper(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc)
        : base(shGc, GetSource(ssGc, EpDataType.GC_Zygczg), GetSource(shGc, EpDataType.GC_Zygczg)) {

    }


    #endregion

    protected override string GetKey(ZaoJia_GC_Zygczg item) {
        // Rows with the same Mc name get the same key and are paired on that name alone.
        return item.Mc;
    }

    protected override IDbShState GetDbShState(ZaoJia_GC_Zygczg item) {
        return item.GetShExpand();
    }

    protected override int GetSsId(ZaoJia_GC_Zygczg item) {
        return item.GetSsCommon().DbShSsId;
    }

    /// <summary>
    /// Clears only Je and Jsgs, then drops the "Ht" backup so that no stale Ht values remain
    /// behind.
    /// </summary>
    protected override void ClearHtData(ZaoJia_GC_Zygczg item) {
        item.Je = 0;
        item.Jsgs = string.Empty;
        item.GetBackup().ClearBackup("Ht");
    }

    protected override void ClearSsData(ZaoJia_GC_Zygczg item) {
        item.GetBackup().ClearBackup("SsHt");
        item.GetBackup().ClearBackup("Ss");
        item.GetShExpand().ClearData("Ss");
    }

    protected override void ClearShData(ZaoJia_GC_Zygczg item) {
        // A new ZygczgjShCommon replaces whatever sat under "Sh" instead of clearing it field by
        // field.
        item.GetShExpand().DataDictionary["Sh"] = new ZygczgjShCommon();
    }

    public override void MatchSuccessedCallback(ZaoJia_GC_Zygczg ssData, ZaoJia_GC_Zygczg shData) {
        shData.GetShExpand().CopyDataFromKey(ssData.GetShExpand(), "Ss");
        shData.GetBackup().CopyBackupFromKeys(ssData.GetBackup(), "SsHt", "Ss");
    }
}
