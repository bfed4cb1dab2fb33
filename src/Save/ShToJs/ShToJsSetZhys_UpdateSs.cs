/*
 * Same clear-flag behaviour as ShToJsSetZhysData, but it delegates removal to
 * CommonHelpers.RemoveShRemoveData. With the clear flag set, that helper is given a callback that
 * drops each removed item's dezc entry by Id and a filter that protects items with ZhysLb 4. Child
 * flags are set beforehand, and relationships are reset afterwards. Otherwise the base removal
 * handling runs.
 */
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.CommonAPI;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.Backup;
using System;
using System.Collections.Generic;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.ShToJs
{

    public class ShToJsSetZhys_UpdateSs : ShToJsSetGcData<ZaoJia_GC_Zhys>
    {
        public ShToJsSetZhys_UpdateSs(EpDataType dataType,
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
                CommonHelpers.DeChildrenSetRemoveEditFlag(data);
                var dezcDictionary = gc.GetDezcDic();
                // The callback receives each item the helper removes, keeping the dezc dictionary
                // in step with the list.
                CommonHelpers.RemoveShRemoveData(data, GetExpandFunc, o =>
                {
                    dezcDictionary.Remove(o.Id);
                }, o => o.ZhysLb != 4);

                // Relationships are rebuilt after removal, so links to removed items are
                // recomputed.
                CommonFunctions.GetInstance().ResetRelationShip(data, false);
            }
            else
            {
                base.HandleShRemoveData(gc);
            }
        }
    }
}
