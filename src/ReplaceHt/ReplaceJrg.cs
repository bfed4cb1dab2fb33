/*
 * Gives AbsReplaceHtQtxm the hooks it needs for ZaoJia_GC_Jrg items: the data type to read, the
 * match helper that pairs the ss and sh lists, and the item's state and expand data. It also
 * restores an item's values from the ss backup and writes the item to sh.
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
    public class ReplaceJrg : AbsReplaceHtQtxm<ZaoJia_GC_Jrg>
    {
        protected override Alvorio.NetCore.Factory.EpDataType DataType => Alvorio.NetCore.Factory.EpDataType.ZaoJia_GC_Jrg;

        protected override AbsDbShCchDataMatchHelper<ZaoJia_GC_Jrg, string> GetMatchHelper(ZaoJia_GcBase gc, IList<ZaoJia_GC_Jrg> ssSource, IList<ZaoJia_GC_Jrg> shSource)
        {
            return new DbShJrgMatchHelper(gc, ssSource, shSource);
        }

        protected override IDbShState GetDbShState(ZaoJia_GC_Jrg item)
        {
            // GetDbShState and GetExpand both return the result of GetShExpand, so one object
            // serves as both the state and the expand data.
            return JrgJsshExtension.GetShExpand(item);
        }

        protected override IJsshExpandData GetExpand(ZaoJia_GC_Jrg item)
        {
            return JrgJsshExtension.GetShExpand(item);
        }

        protected override void ConvertDataFromSsBackup(ZaoJia_GC_Jrg item)
        {
            // Eight fields are overwritten from the backup. Hj is taken as stored, not recomputed
            // from Sl and Dj, and fields not listed keep their current values.
            JsshJrgBackupData ssBackup = JrgJsshExtension.GetSsBackup(item);
            item.Xh = ssBackup.Xh;
            item.Mc = ssBackup.Mc;
            item.Dw = ssBackup.Dw;
            item.Sl = ssBackup.Sl;
            item.Dj = ssBackup.Dj;
            item.Hj = ssBackup.Hj;
            item.Bz = ssBackup.Bz;
            item.Bh = ssBackup.Bh;
        }

        protected override void ConvertHtToSh(
            ZaoJia_GcBase gc,
            ZaoJia_GC_Jrg item)
        {
            YsToShHelpers.SetData(gc, item, JsDataToShOptions.ShOnly);
        }
    }
}
