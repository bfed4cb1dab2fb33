/*
 * Converts one unit's construction data into review data by running a fixed, ordered list of
 * setter objects over it, then adjusting which fee-rate rows are hidden. SetData first gives the
 * options to each setter that accepts them, then calls SetGcData(gc) on that setter. The setter
 * list is built once on first access and reused, so its instances keep their state, including the
 * last options passed, across calls.
 */
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsExpand;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.JsToSh;

/// <summary>
/// 建设数据转送审
/// 单位工程
/// </summary>
public class JsToShDwgc
{
    /// <summary>
    /// Null until SetDataList is first read; after that the same list and setter instances serve
    /// every later SetData call.
    /// </summary>
    private IList<IJsshSetGcData> _setDataList;

    /// <summary>
    /// 单位工程送审数据列表
    /// </summary>
    public IList<IJsshSetGcData> SetDataList =>
        _setDataList ??= CreateDefaultSetList();

    public void SetData(ZaoJia_GcBase gc, JsDataToShOptions options)
    {
        foreach (var setGcData in SetDataList)
        {
            // 设置不同选项
            if (setGcData is IJsToShSetGcData setShGcData)
            {
                // Assigned before SetGcData so the setter reads this call's options, since the
                // reused instance would otherwise still hold the previous call's options.
                setShGcData.SetDataOptions = options;
            }
            // 设置数据
            setGcData.SetGcData(gc);
            // Called inside the loop, so the fee-rate adjustment runs after every setter rather
            // than once at the end.
            SetQfblb(gc);
        }
    }

    /// <summary>
    /// List order is execution order: deleted items are removed first, the per-type setters follow,
    /// and JsToShSetGcxx runs last, 12 entries in all; subclasses may override to change or extend
    /// it.
    /// </summary>
    protected virtual IList<IJsshSetGcData> CreateDefaultSetList()
    {
        // 执行送审数据转换
        return new List<IJsshSetGcData>() 
        {
            #region 送审树

            new ZhysRemoveDelData(SingletonHelper.GetSingle<DwgcDataJsToShHelpers>()),
            new JsToShSetGcData<ZaoJia_GC_Zhys>(EpDataType.ZaoJia_GC_Fbfx),
            new JsToShSetGcData<ZaoJia_GC_Zhys>(EpDataType.ZaoJia_GC_Csxm),
            new JsToShSetDezcData(),
            new JsToShSetGcData<ZaoJia_GC_Zlje>(EpDataType.ZaoJia_GC_Zlje),
            new JsToShSetGcData<ZaoJia_GC_Zygczg>(EpDataType.ZaoJia_GC_Zygczg),
            new JsToShSetGcData<ZaoJia_GC_Jrg>(EpDataType.ZaoJia_GC_Jrg),
            new JsToShSetGcData<ZaoJia_GC_Zcbfwf>(EpDataType.ZaoJia_GC_Zcbfwf),
            new JsToShSetGcData<ZaoJia_GC_Spxcqz>(EpDataType.ZaoJia_GC_Spxcqz),
            new JsToShSetGcData<ZaoJia_GC_Qtxm>(EpDataType.ZaoJia_GC_Qtxm),
            new JsToShSetGcData<ZaoJia_GC_Dwhz>(EpDataType.ZaoJia_GC_Dwhz),

            #endregion

            new JsToShSetGcxx(),
        };
    }

    /// <summary>
    /// 设置送审数据的取费部分
    /// </summary>
    /// <param name="gc"></param>
    public virtual void SetQfblb(ZaoJia_GcBase gc)
    {
        // Returns without change when the fee-rate data is absent or is not an
        // IList<ZaoJia_GC_Qfbl>.
        if (gc.GcData(EpDataType.ZaoJia_GC_Qfbl, false) is not IList<ZaoJia_GC_Qfbl> qfbl)
        {
            return;
        }

        if (gc.IsYsSh())
        {
            // Un-hides the HiddenBl entries before hiding the HiddenBlYssh entries, so a FyBh
            // found in both sets ends up hidden; when IsYsSh() is false the flags are left
            // untouched.
            qfbl.Where(o => GcModelExtensions.HiddenBl.Contains(o.FyBh)).ForEach(o => o.IsHidden = false);
            qfbl.Where(o => GcModelExtensions.HiddenBlYssh.Contains(o.FyBh)).ForEach(o => o.IsHidden = true);
        }
    }
}
