/*
 * A generic conversion step for one expand model type T, built on AbsGcDataConvertBase<T>. Its
 * data type is fixed at construction, and it can take an optional filter. Each model is written
 * into gc by SetDataAction when that is assigned. Otherwise the expand info writes it, if it
 * implements IJsshSetYsData<T>. The expand keys come from the IJsshSave singleton for typeof(T).
 */
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.Expand;
using System;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.YsToJs
{
    public class JsSetGcData<T> : AbsGcDataConvertBase<T> where T : IExpandModel
    {
        /// <summary>
        /// Leave null to fall back to DefaultSetDataHandle.
        /// </summary>
        public Action<ZaoJia_GcBase, T, IExpandModelInfo> SetDataAction { get; set; }

        public JsSetGcData(EpDataType dataType)
        {
            DataType = dataType;
        }

        /// <summary>
        /// Chains to the other constructor for DataType, then stores the filter in DataFilter.
        /// </summary>
        public JsSetGcData(EpDataType dataType, Func<T, bool> filter) : this(dataType)
        {
            DataFilter = filter;
        }

        protected override void SetData(ZaoJia_GcBase gc, T model, IExpandModelInfo expand)
        {
            if (SetDataAction == null)
            {
                DefaultSetDataHandle(gc, model, expand);
                return;
            }
            SetDataAction(gc, model, expand);
        }

        protected void DefaultSetDataHandle(ZaoJia_GcBase gc, T model, IExpandModelInfo expand)
        {
            // Expand info that does not implement IJsshSetYsData<T> is skipped silently, and gc
            // stays unchanged.
            if (!(expand is IJsshSetYsData<T> setYsData))
            {
                return;
            }

            setYsData.SetYsData(gc, model);
        }
        protected override string[] CreateJsshExpandKeyArray()
        {
            return SingletonHelper.GetSingle<IJsshSave>().GetJsExpandKeys(typeof(T));
        }

        protected override EpDataType DataType { get; }
    }
}
