/*
 * Removal handling for Zhys items that also cleans up their dezc entries. With the clear flag set,
 * it marks children through DeChildrenSetRemoveEditFlag and removes each reviewed-as-removed item
 * whose ZhysLb is not 4. Each removed item is taken out of both the dezc dictionary, by Id, and
 * the list. The list's relationships are then rebuilt. With the flag off, it falls back to the
 * base helper.
 */
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.CommonAPI;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.Backup;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.ShToJs
{
    public class ShToJsSetZhysData : ShToJsSetGcData<ZaoJia_GC_Zhys>
    {
        public ShToJsSetZhysData(EpDataType dataType,
            Func<ZaoJia_GC_Zhys, object?> getExpandFunc,
            Func<ZaoJia_GC_Zhys, IClearBackup> getClearBackupFunc,
            Func<ZaoJia_GC_Zhys, IJsshBackupCommonData>? getCopyCommonItem,
            Action<ZaoJia_GC_Zhys>? notClearOtherAction)
            : base(dataType, getExpandFunc, getClearBackupFunc, getCopyCommonItem, notClearOtherAction)
        {
        }

        protected override void HandleShRemoveData(ZaoJia_GcBase gc)
        {

            if (IsClearShRemoveData)
            {

                var data = gc.GcData(DataType) as IList<ZaoJia_GC_Zhys>;

                // Children are marked before the removal check, so that check sees the updated
                // flags.
                CommonHelpers.DeChildrenSetRemoveEditFlag(data);

                var dezcDictionary = gc.GetDezcDic();

                // ToList takes a snapshot of the matching items, so removing them from data inside
                // the loop is allowed; items with ZhysLb 4 are never removed here.
                foreach (var zhys in data.Where(o => o.ZhysLb != 4 && CommonHelpers.IsShRemoveData(o, GetExpandFunc, out _)).ToList())
                {
                    dezcDictionary.Remove(zhys.Id);
                    data.Remove(zhys);
                }

                // Relationships are rebuilt once, after all removals.
                CommonFunctions.GetInstance().ResetRelationShip(data, false);

            }
            else
            {
                base.HandleShRemoveData(gc);
            }
        }

    }
}
