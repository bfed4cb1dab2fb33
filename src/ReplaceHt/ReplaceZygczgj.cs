/*
 * Provides AbsReplaceHtQtxm with the pieces specific to ZaoJia_GC_Zygczg: the EpDataType, a
 * DbShZygczgjMatchHelper that matches ss items against sh items, and how to reach an item's state
 * and expand data. It also restores an item's values from the ss backup and writes the item to sh.
 */
using System.Collections.Generic;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Backup;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand.Options;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh.Match;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.ReplaceHt
{
    public class ReplaceZygczgj : AbsReplaceHtQtxm<ZaoJia_GC_Zygczg>
    {
        protected override Alvorio.NetCore.Factory.EpDataType DataType => Alvorio.NetCore.Factory.EpDataType.ZaoJia_GC_Zygczgj;

        protected override AbsDbShCchDataMatchHelper<ZaoJia_GC_Zygczg, string> GetMatchHelper(ZaoJia_GcBase gc, IList<ZaoJia_GC_Zygczg> ssSource, IList<ZaoJia_GC_Zygczg> shSource)
        {
            // Each call builds its own helper over the lists it is given.
            return new DbShZygczgjMatchHelper(gc, ssSource, shSource);
        }

        protected override IDbShState GetDbShState(ZaoJia_GC_Zygczg item)
        {
            return ZygczgjJsshExtension.GetShExpand(item);
        }

        protected override IJsshExpandData GetExpand(ZaoJia_GC_Zygczg item)
        {
            return ZygczgjJsshExtension.GetShExpand(item);
        }

        protected override void ConvertDataFromSsBackup(ZaoJia_GC_Zygczg item)
        {
            // Restores Xh, Mc, Gcnr, Jsgs, Je and Bz. Unlike ReplaceZlje there is no Dw copy here,
            // and Je is taken from the backup rather than recomputed.
            JsshZygczgjBackupData ssBackup = ZygczgjJsshExtension.GetSsBackup(item);
            item.Xh = ssBackup.Xh;
            item.Mc = ssBackup.Mc;
            item.Gcnr = ssBackup.Gcnr;
            item.Jsgs = ssBackup.Jsgs;
            item.Je = ssBackup.Je;
            item.Bz = ssBackup.Bz;
        }

        protected override void ConvertHtToSh(
            ZaoJia_GcBase gc,
            ZaoJia_GC_Zygczg item)
        {
            // Written to sh with ShOnly, as in the sibling workers.
            YsToShHelpers.SetData(gc, item, JsDataToShOptions.ShOnly);
        }
    }
}
