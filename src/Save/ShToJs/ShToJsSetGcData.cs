/*
 * Generic save step that converts the Sh data of one project data type into Js data. Before the
 * base class returns the item list, GetDataList runs HandleShRemoveData, which passes the list,
 * the delegates and the clear flag to CommonHelpers. After that, SetData converts each item whose
 * expand implements IJsshSetShData<T>. The clear flag is set from outside through
 * SetIsClearShRemoveData, and subclasses override HandleShRemoveData to change how removed items
 * are treated.
 */
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.Expand;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.Backup;
using System;
using System.Collections.Generic;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.ShToJs
{
    public class ShToJsSetGcData<T> : AbsGcDataConvertBase<T>, ISetClearShRemoveData
        where T : IExpandModel
    {

        private CommonHelpers? _commonHelpers;

        protected CommonHelpers CommonHelpers => _commonHelpers ??= SingletonHelper.GetSingle<CommonHelpers>();

        /// <summary>
        /// The delegates are stored unchanged, and only getCopyCommonItem and notClearOtherAction
        /// may be null.
        /// </summary>
        public ShToJsSetGcData(EpDataType dataType,
            Func<T, object?> getExpandFunc,
            Func<T, IClearBackup> getClearBackupFunc, Func<T, IJsshBackupCommonData>? getCopyCommonItem,
            Action<T>? notClearOtherAction)
        {
            DataType = dataType;
            GetExpandFunc = getExpandFunc;
            GetClearBackupFunc = getClearBackupFunc;
            GetCopyCommonItem = getCopyCommonItem;
            NotClearOtherAction = notClearOtherAction;
        }

        public Func<T, object?> GetExpandFunc { get; }

        public Func<T, IClearBackup>? GetClearBackupFunc { get; }

        public Func<T, IJsshBackupCommonData>? GetCopyCommonItem { get; }

        public Action<T>? NotClearOtherAction { get; }


        protected override IList<T>? GetDataList(ZaoJia_GcBase gc)
        {
            // Removal handling runs first, so the list returned by the base already reflects
            // removals.
            HandleShRemoveData(gc);

            return base.GetDataList(gc);
        }

        protected virtual void HandleShRemoveData(ZaoJia_GcBase gc)
        {
            // GcData is cast with as, so a data object that is not an IList<T> reaches the helper
            // as null.
            CommonHelpers.HandleShRemoveData<T>(gc.GcData(DataType) as IList<T>, GetExpandFunc, IsClearShRemoveData, GetCopyCommonItem, NotClearOtherAction);
        }

        protected override void SetData(ZaoJia_GcBase gc, T model, IExpandModelInfo expand)
        {
            // Expands that cannot set Sh data are skipped and left unconverted.
            if (expand is not IJsshSetShData<T> setData)
                return;

            CommonHelpers.ConvertShDataToJs(gc, model, _ => setData, GetClearBackupFunc);

        }

        protected override string[] CreateJsshExpandKeyArray()
        {
            // The Js expand keys for T are supplied by the IJsshSave singleton.
            return SingletonHelper.GetSingle<IJsshSave>().GetJsExpandKeys(typeof(T));
        }

        protected override EpDataType DataType { get; }

        protected bool IsClearShRemoveData { get; set; }

        /// <summary>
        /// The value stays in force for later calls until it is set again, except where a subclass
        /// overwrites it.
        /// </summary>
        public void SetIsClearShRemoveData(bool isClearData)
        {
            IsClearShRemoveData = isClearData;
        }
    }
}
