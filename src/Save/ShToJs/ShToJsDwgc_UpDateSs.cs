/*
 * Builds the list of conversion steps that carry budget-review data into settlement for this
 * ShToJsDwgc subclass, overriding the base class's CreateDefaultSetList. Removed combined-item
 * data is handled first by a helper that shares the DwgcDataYsToJsHelpers singleton. Every other
 * step is tied to one EpDataType and gets three accessors and a ConvertShRemove callback inherited
 * from ShToJsDwgc. Two of those accessors read the item's ShExpand and one reads its backup.
 */
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.Backup;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using System.Collections.Generic;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.ShToJs
{
    /// <summary>
    /// 预算->结算，电网工程SS修改项
    /// </summary>
    public class ShToJsDwgc_UpDateSs : ShToJsDwgc
    {
        /// <summary>
        /// 生成默认设置列表
        /// </summary>
        /// <returns></returns>
        protected override IList<IJsshSetGcData> CreateDefaultSetList()
        {
            // Entries are created in the order they appear here. The Zhys entries for
            // MaterialZcj11 and MaterialZc come first, then the Dezc entry, then six other-item
            // tables (Zcf1 to Zcf5 and Qtf), and DwHz last. Each generic entry is typed to the
            // model class it converts.
            return new List<IJsshSetGcData>
            {
                new ZhysRemoveDelData(SingletonHelper.GetSingle<DwgcDataYsToJsHelpers>()),
                new ShToJsSetZhys_UpdateSs(EpDataType.MaterialZcj11, o => o.GetShExpand(),o=>o.GetBackup(),o=>o.GetShExpand(), ConvertShRemoveZhys),
                new ShToJsSetZhys_UpdateSs(EpDataType.MaterialZc, o => o.GetShExpand(),o=>o.GetBackup(),o=>o.GetShExpand(), ConvertShRemoveZhys),
                new ShToJsSetDezcData(),
                new ShToJsSetQtxmData<ZaoJia_GC_Zlje>(EpDataType.MaterialZcf1, o => o.GetShExpand(), o=>o.GetBackup(),o=>o.GetShExpand(), ConvertShRemoveZlje),
                new ShToJsSetQtxmData<ZaoJia_GC_Zygczg>(EpDataType.MaterialZcf2, o => o.GetShExpand(),o=>o.GetBackup(),o=>o.GetShExpand(), ConvertShRemoveZygczgj),
                new ShToJsSetQtxmData<ZaoJia_GC_Jrg>(EpDataType.MaterialZcf3, o => o.GetShExpand(), o=>o.GetBackup(),o=>o.GetShExpand(), ConvertShRemoveJrg),
                new ShToJsSetQtxmData<ZaoJia_GC_Zcbfwf>(EpDataType.MaterialZcf4, o => o.GetShExpand(), o=>o.GetBackup(),o=>o.GetShExpand(), ConvertShRemoveZcbfwf),
                new ShToJsSetQtxmData<ZaoJia_GC_Spxcqz>(EpDataType.MaterialZcf5, o => o.GetShExpand(), o=>o.GetBackup(),o=>o.GetShExpand(), ConvertShRemoveSpxcqz),
                new ShToJsSetQtxmData<ZaoJia_GC_Qtxm>(EpDataType.MaterialQtf, o => o.GetShExpand(), o=>o.GetBackup(),o=>o.GetShExpand(), ConvertShRemoveQtxm),
                new ShToJsSetGcData<ZaoJia_GC_Dwhz>(EpDataType.DwHz, o => o.GetShExpand(), o=>o.GetBackup(),o=>o.GetShExpand(), ConvertShRemoveDwhz),
            };
        }
    }
}
