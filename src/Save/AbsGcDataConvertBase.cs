/*
 * Copies expand-model values onto a project object. SetGcData takes the items of the subclass's
 * DataType from the object, narrowed by DataFilter when one is set, and passes each item's value
 * for every key to SetData. Subclasses supply the data type, the keys and the handling of each
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.Expand;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.NetCore.Factory;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save
{
    public abstract class AbsGcDataConvertBase<T> : IJsshSetGcData where T : IExpandModel
    {
        public Func<T, bool> DataFilter { get; set; }

        private string[] _jsshExpandKeyArray;
        /// <summary>
        /// Built on first read and cached; a null result is rebuilt on the next read.
        /// </summary>
        protected string[] JsshExpandKeyArray => this._jsshExpandKeyArray ?? (this._jsshExpandKeyArray = CreateJsshExpandKeyArray());

        public virtual void SetGcData(ZaoJia_GcBase gc)
        {
            foreach (var item in GetDataList(gc))
            {
                foreach (var key in JsshExpandKeyArray)
                {
                    // Called once per item and key, so 3 items and 2 keys give 6 calls.
                    SetData(gc, item, item.ExpandModel[key]);
                }
            }
        }

        protected virtual IList<T> GetDataList(ZaoJia_GcBase gc)
        {
            var dataList = gc.GcData(DataType, false).OfType<T>();
            if (DataFilter != null)
            {
                dataList = dataList.Where(DataFilter);
            }
            // Runs the filter once, before any item is processed.
            return dataList.ToList();
        }

        protected abstract void SetData(ZaoJia_GcBase gc, T model, IExpandModelInfo expand);
        protected abstract string[] CreateJsshExpandKeyArray();
        protected abstract EpDataType DataType { get; }
    }
}
