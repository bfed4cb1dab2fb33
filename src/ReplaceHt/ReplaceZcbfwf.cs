/*
 * Supplies AbsReplaceHtQtxm with the type-specific parts for ZaoJia_GC_Zcbfwf items: the
 * EpDataType to load, a DbShZcbfwfMatchHelper to pair the ss and sh lists, and an item's state and
 * expand data. It also copies an item's values back from the ss backup and pushes the item to sh.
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
    public class ReplaceZcbfwf : AbsReplaceHtQtxm<ZaoJia_GC_Zcbfwf>
    {
        protected override Alvorio.NetCore.Factory.EpDataType DataType => Alvorio.NetCore.Factory.EpDataType.ZaoJia_GC_Zcbfwf;

        /// <summary>
        /// A new helper is built on each call, so no match state is shared between calls.
        /// </summary>
        protected override AbsDbShCchDataMatchHelper<ZaoJia_GC_Zcbfwf, string> GetMatchHelper(ZaoJia_GcBase gc, IList<ZaoJia_GC_Zcbfwf> ssSource, IList<ZaoJia_GC_Zcbfwf> shSource)
        {
            return new DbShZcbfwfMatchHelper(gc, ssSource, shSource);
        }

        protected override IDbShState GetDbShState(ZaoJia_GC_Zcbfwf item)
        {
            return ZcbfwfJsshExtension.GetShExpand(item);
        }

        protected override IJsshExpandData GetExpand(ZaoJia_GC_Zcbfwf item)
        {
            return ZcbfwfJsshExtension.GetShExpand(item);
        }

        protected override void ConvertDataFromSsBackup(ZaoJia_GC_Zcbfwf item)
        {
            // Unlike ReplaceJrg, this copy carries Xmjz, Fwnr, Fl and Je and no Sl, Dj or Hj. Je
            // comes from the backup as stored, and fields not listed keep their values.
            JsshZcbfwfBackupData ssBackup = ZcbfwfJsshExtension.GetSsBackup(item);
            item.Xh = ssBackup.Xh;
            item.Mc = ssBackup.Mc;
            item.Xmjz = ssBackup.Xmjz;
            item.Fwnr = ssBackup.Fwnr;
            item.Fl = ssBackup.Fl;
            item.Je = ssBackup.Je;
            item.Bz = ssBackup.Bz;
        }

        protected override void ConvertHtToSh(
            ZaoJia_GcBase gc,
            ZaoJia_GC_Zcbfwf item)
        {
            YsToShHelpers.SetData(gc, item, JsDataToShOptions.ShOnly);
        }
    }
}
