/*
 * Implements the type-specific hooks of AbsReplaceHtQtxm for ZaoJia_GC_Zlje: the data type, a
 * DbShZljeMatchHelper over the ss and sh lists, and lookups of an item's state and expand data. It
 * also restores an item's values from the ss backup and writes the item to sh with ShOnly.
 */
using System.Collections.Generic;
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.ReplaceHt;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Backup;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand.Options;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh.Match;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.ReplaceHt
{
    public class ReplaceZlje : AbsReplaceHtQtxm<ZaoJia_GC_Zlje>
    {
        protected override Alvorio.NetCore.Factory.EpDataType DataType => Alvorio.NetCore.Factory.EpDataType.ZaoJia_GC_Zlje;

        protected override AbsDbShCchDataMatchHelper<ZaoJia_GC_Zlje, string> GetMatchHelper(ZaoJia_GcBase gc, IList<ZaoJia_GC_Zlje> ssSource, IList<ZaoJia_GC_Zlje> shSource)
        {
            return new DbShZljeMatchHelper(gc, ssSource, shSource);
        }

        protected override IDbShState GetDbShState(ZaoJia_GC_Zlje item)
        {
            // GetShExpand supplies both the IDbShState returned here and the IJsshExpandData
            // returned by GetExpand.
            return ZljeJsshExtension.GetShExpand(item);
        }

        protected override IJsshExpandData GetExpand(ZaoJia_GC_Zlje item)
        {
            return ZljeJsshExtension.GetShExpand(item);
        }

        protected override void ConvertDataFromSsBackup(ZaoJia_GC_Zlje item)
        {
            // Six fields are copied back from the backup. Je is taken as stored, not recomputed
            // from Jsgs, and any field not listed keeps its current value.
            JsshZljeBackupData ssBackup = ZljeJsshExtension.GetSsBackup(item);
            item.Mc = ssBackup.Mc;
            item.Jsgs = ssBackup.Jsgs;
            item.Je = ssBackup.Je;
            item.Bz = ssBackup.Bz;
            item.Xh = ssBackup.Xh;
            item.Dw = ssBackup.Dw;
        }

        protected override void ConvertHtToSh(
            ZaoJia_GcBase gc,
            ZaoJia_GC_Zlje item)
        {
            // The same SetData call with ShOnly as in the other workers writes the item to sh.
            YsToShHelpers.SetData(gc, item, JsDataToShOptions.ShOnly);
        }
    }
}
