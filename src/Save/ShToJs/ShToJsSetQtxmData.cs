/*
 * Handles removed Qtxm-style items using the project's QtxmFunctions_STD instance. Instead of the
 * base handling, it removes reviewed-as-removed items only when they are not fixed rows. It
 * ignores the clear flag and does not pass the copy or not-clear delegates.
 */
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.Expand;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.Backup;
using System;
using System.Collections.Generic;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.ShToJs
{
    public class ShToJsSetQtxmData<T> : ShToJsSetGcData<T>
        where T : IExpandModel
    {
        /// <summary>
        /// This field is set in HandleShRemoveData, and RemoveFilter uses it, so the filter depends
        /// on that call coming first.
        /// </summary>
        protected QtxmFunctions_STD Qtxmfun;

        public ShToJsSetQtxmData(EpDataType dataType, Func<T, object?> getExpandFunc,
            Func<T, IClearBackup> getClearBackupFunc, Func<T,
                IJsshBackupCommonData> getCopyCommonItem, Action<T>? notClearOtherAction)
            : base(dataType, getExpandFunc, getClearBackupFunc, getCopyCommonItem, notClearOtherAction)
        {
        }

        protected override void HandleShRemoveData(ZaoJia_GcBase gc)
        {
            var data = gc.GcData(DataType) as IList<T>;

            // The instance is looked up by the project's GcGuid.
            Qtxmfun = QtxmFunctions_STD.GetInstance(gc.GcGuid);

            // A missing list or a missing functions instance skips removal entirely.
            if (data == null || Qtxmfun == null)
                return;

            CommonHelpers.RemoveShRemoveData(data, GetExpandFunc, null, RemoveFilter);
        }


        /// <summary>
        /// Returns true, which allows removal, only for rows that IsFixedRow rejects under the
        /// current IsDqfHb setting.
        /// </summary>
        protected bool RemoveFilter(T item)
        {
            return !Qtxmfun.IsFixedRow(item, Qtxmfun.IsDqfHb());
        }
    }
}
