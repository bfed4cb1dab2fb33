/*
 * Fills in the per-type hooks of AbsReplaceHtQtxm for ZaoJia_GC_Spxcqz: which data type is read,
 * which match helper lines up the ss and sh lists, and how an item's state and expand data are
 * found. It also sets how an item's values come back from the ss backup and how the item is
 * written to sh.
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
    public class ReplaceSpxcqz : AbsReplaceHtQtxm<ZaoJia_GC_Spxcqz>
    {
        protected override Alvorio.NetCore.Factory.EpDataType DataType =>
            Alvorio.NetCore.Factory.EpDataType.ZaoJia_GC_Spxcqz;

        protected override AbsDbShCchDataMatchHelper<ZaoJia_GC_Spxcqz, string> GetMatchHelper(ZaoJia_GcBase gc,
            IList<ZaoJia_GC_Spxcqz> ssSource, IList<ZaoJia_GC_Spxcqz> shSource)
        {
            return new DbShSpxcqzMatchHelper(gc, ssSource, shSource);
        }

        protected override IDbShState GetDbShState(ZaoJia_GC_Spxcqz item)
        {
            return SpxcqzJsshExtension.GetShExpand(item);
        }

        protected override IJsshExpandData GetExpand(ZaoJia_GC_Spxcqz item)
        {
            // Same call as GetDbShState, so the state and the expand data are one object.
            return SpxcqzJsshExtension.GetShExpand(item);
        }

        protected override void ConvertDataFromSsBackup(ZaoJia_GC_Spxcqz item)
        {
            // Restores seven fields from the backup. Unlike ReplaceJrg there is no Bh copy, and
            // any field not listed here is left unchanged.
            JsshSpxcqzBackupData ssBackup = SpxcqzJsshExtension.GetSsBackup(item);
            item.Xh = ssBackup.Xh;
            item.Mc = ssBackup.Mc;
            item.Sl = ssBackup.Sl;
            item.Dj = ssBackup.Dj;
            item.Hj = ssBackup.Hj;
            item.Bz = ssBackup.Bz;
            item.Dw = ssBackup.Dw;
        }

        protected override void ConvertHtToSh(
            ZaoJia_GcBase gc,
            ZaoJia_GC_Spxcqz item)
        {
            // ShOnly is passed as the option for SetData, as in the other workers.
            YsToShHelpers.SetData(gc, item, JsDataToShOptions.ShOnly);
        }
    }
}
