/*
 * Converts one EpDataType of a gc from js data to sh, with an optional filter on models. For each
 * model and expand given to SetData, an expand that implements IJsshSetJsData<T> receives the gc,
 * the model and SetDataOptions. The expand keys for T come from the IJsshSave singleton.
 */
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.Expand;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand.Options;
using System;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.JsToSh;

public class JsToShSetGcData<T>:AbsGcDataConvertBase<T>,IJsToShSetGcData where T:IExpandModel
{
    /// <summary>
    /// 计算数据转成送审<br/>
    /// <inheritdoc cref="AbsGcDataConvertBase{T}.AbsGcDataConvertBase"/>
    /// </summary>
    /// <param name="dataType"><inheritdoc cref="AbsEpProjectDataConvert{T}.DataType"/></param>
    public JsToShSetGcData(EpDataType dataType)
    {
        DataType = dataType;
    }
        
    /// <summary>
    /// 计算数据转成送审<br/>
    /// <inheritdoc cref="JsToShSetGcData{T}.JsToShSetGcData(EpDataType)"/>
    /// </summary>
    /// <param name="dataType"></param>
    /// <param name="filter"><inheritdoc cref="AbsGcDataConvertBase{T}.DataFilter"/></param>
    public JsToShSetGcData(EpDataType dataType,Func<T,bool> filter):this(dataType)
    {
        // The filter is stored in the base's DataFilter after the data type is set.
        DataFilter = filter;
    }
        
    /// <inheritdoc cref="AbsGcDataConvertBase{T}.DataType"/>
    protected override EpDataType DataType { get; }

    /// <summary>
    /// Jssh的数据转换选项
    /// </summary>
    public JsDataToShOptions SetDataOptions { get; set; }
    
    /// <inheritdoc cref="AbsGcDataConvertBase{T}.SetData"/>
    protected override void SetData(ZaoJia_GcBase gc, T model,IExpandModelInfo expand)
    {
        // An expand that does not implement IJsshSetJsData<T> is skipped without error.
        if (expand is not IJsshSetJsData<T> setDataExpand)
        {
            return;
        }
        setDataExpand.SetJsData(gc, model, SetDataOptions);
    }

    protected override string[] CreateJsshExpandKeyArray()
    {
        // The keys are looked up by T's type from the IJsshSave singleton on each call.
        return SingletonHelper.GetSingle<IJsshSave>().GetShExpandKeys(typeof(T));
    }
}
