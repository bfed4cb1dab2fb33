/*
 * Variant for items that are also IData, which always processes removed data with the clear flag
 * off. Any value set through SetIsClearShRemoveData is replaced before each removal pass, and the
 * flag stays false afterwards.
 */
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.Expand;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.Backup;
using System;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.ShToJs
{
    public class ShToJsSetGcData_Sp<T> : ShToJsSetGcData<T>
        where T : IData, IExpandModel
    {
        public ShToJsSetGcData_Sp(EpDataType dataType,
            Func<T, object?> getExpandFunc,
            Func<T, IClearBackup> getClearBackupFunc, Func<T, Common.Interfaces.IJsshBackupCommonData>? getCopyCommonItem,
            Action<T>? notClearOtherAction) : base(dataType, getExpandFunc, getClearBackupFunc, getCopyCommonItem, notClearOtherAction)
        {

        }

        protected override void HandleShRemoveData(ZaoJia_GcBase gc)
        {
            // The flag is written before the base call, so the helper always receives false.
            IsClearShRemoveData = false;
            base.HandleShRemoveData(gc);
        }
    }
}
