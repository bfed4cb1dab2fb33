/*
 * Converts one unit's construction data back into original data in a fixed order. It first
 * rewrites each Dezc entry's material id to the unit-specific id held by the project-level
 * material helper. It then passes every item of each data type through the matching
 * JsToYsConvertHelpers.Convert overload, after dropping inferred summary rows. Finally it deletes
 * the fee-rate rows whose FyBh is in HiddenBlYssh; the review conversion only hides those rows.
 * xmRcjHelper must be non-null whenever the unit has Dezc entries, because GetDwgcNewRcjId is
 * called on it for each one.
 */
using System;
using System.Collections.Generic;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.JsToYs;

/// <summary>
/// 建设数据转原始数据_单位工程
/// </summary>
public class JsToYsDwgc
{
    private CommonHelpers _commonHelpers;

    protected CommonHelpers CommonHelpers =>
        _commonHelpers ??= SingletonHelper.GetSingle<CommonHelpers>();

    /// <summary>
    /// 设置单位工程数据
    /// </summary>
    public void SetData(ZaoJia_GcBase gc,JsToYsXmRcjSetHelpers xmRcjHelper,JsToYsConvertHelpers convertHelpers)
    {
        // Material ids are remapped before any other data type is converted.
        SetDezc(gc,xmRcjHelper);
        SetFbfx(gc, convertHelpers);
        SetCsxm(gc, convertHelpers);
        SetQtxm(gc, convertHelpers);
        SetZlje(gc, convertHelpers);
        SetZygczg(gc, convertHelpers);
        SetJrg(gc, convertHelpers);
        SetZcbfwf(gc, convertHelpers);
        SetSpxcqz(gc, convertHelpers);
        SetDwhz(gc, convertHelpers);

        // Runs after all conversions, so the fee-rate rows hidden in review data are removed from
        // the list outright rather than flagged.
        if (gc.GcData(EpDataType.ZaoJia_GC_Qfbl, false) is IList<ZaoJia_GC_Qfbl> qfblList)
        {
            qfblList.RemoveAll(o=> GcModelExtensions.HiddenBlYssh.Contains(o.FyBh));
        }
    }

    protected virtual IList<IJsshSetGcData> CreateDefaultSetList()
    {
        return new List<IJsshSetGcData>() 
            { new ZhysRemoveDelData(SingletonHelper.GetSingle<DwgcDataYsToJsHelpers>()) };
    }

    /// <summary>
    /// Each entry's RcjId is replaced through the helper using this unit's GId. An id with no
    /// recorded mapping is returned unchanged, so only materials whose unit prices differed from
    /// the project price move to a copied material. For example, if the helper maps (gc.GId, 5) to
    /// 12, an entry with RcjId 5 becomes 12.
    /// </summary>
    protected virtual void SetDezc(ZaoJia_GcBase gc, JsToYsXmRcjSetHelpers xmRcjHelper)
    {
        foreach (var (_, dezcList) in gc.GetDezcDic())
        {
            // Entries are only reassigned and never removed, so the backward walk does not change
            // the result.
            for (var i = dezcList.Count - 1; i >= 0; i--)
            {
                var dezc = dezcList[i];
                dezc.RcjId = xmRcjHelper.GetDwgcNewRcjId(gc,dezc.RcjId);
            }
        }
    }

    protected void SetFbfx(ZaoJia_GcBase gc, JsToYsConvertHelpers convertHelpers)
    {
        SetYss(gc, EpDataType.ZaoJia_GC_Fbfx, convertHelpers);
    }

    protected void SetCsxm(ZaoJia_GcBase gc, JsToYsConvertHelpers convertHelpers)
    {
        SetYss(gc, EpDataType.ZaoJia_GC_Csxm, convertHelpers);
    }
    
    /// <summary>
    /// The Fbfx and Csxm data both hold ZaoJia_GC_Zhys items, so they share this method and the
    /// same Convert overload.
    /// </summary>
    protected void SetYss(ZaoJia_GcBase gc, EpDataType epDataType, JsToYsConvertHelpers convertHelpers)
    {
        SetData<ZaoJia_GC_Zhys>(gc, epDataType,convertHelpers.Convert);
    }
    
    protected void SetQtxm(ZaoJia_GcBase gc, JsToYsConvertHelpers convertHelpers)
    {
        SetData<ZaoJia_GC_Qtxm>(gc, EpDataType.ZaoJia_GC_Qtxm,convertHelpers.Convert);
    }
    
    protected void SetZlje(ZaoJia_GcBase gc, JsToYsConvertHelpers convertHelpers)
    {
        SetData<ZaoJia_GC_Zlje>(gc, EpDataType.ZaoJia_GC_Zlje,convertHelpers.Convert);
    }
    
    protected void SetZygczg(ZaoJia_GcBase gc, JsToYsConvertHelpers convertHelpers)
    {
        SetData<ZaoJia_GC_Zygczg>(gc, EpDataType.ZaoJia_GC_Zygczg,convertHelpers.Convert);
    }
    
    protected void SetJrg(ZaoJia_GcBase gc, JsToYsConvertHelpers convertHelpers)
    {
        SetData<ZaoJia_GC_Jrg>(gc, EpDataType.ZaoJia_GC_Jrg,convertHelpers.Convert);
    }
    
    protected void SetZcbfwf(ZaoJia_GcBase gc, JsToYsConvertHelpers convertHelpers)
    {
        SetData<ZaoJia_GC_Zcbfwf>(gc, EpDataType.ZaoJia_GC_Zcbfwf,convertHelpers.Convert);
    }
    
    protected void SetSpxcqz(ZaoJia_GcBase gc, JsToYsConvertHelpers convertHelpers)
    {
        SetData<ZaoJia_GC_Spxcqz>(gc, EpDataType.ZaoJia_GC_Spxcqz,convertHelpers.Convert);
    }
    
    protected void SetDwhz(ZaoJia_GcBase gc, JsToYsConvertHelpers convertHelpers)
    {
        //删除推测的单位汇总
        if (gc.GcData(EpDataType.ZaoJia_GC_Dwhz, false) is IList<ZaoJia_GC_Dwhz> dwhzList)
        {
            // Done before the SetData call below, so removed rows are never converted.
            dwhzList.RemoveAll(o => o.GetJsCommon().IsTc);
        }
        SetData<ZaoJia_GC_Dwhz>(gc, EpDataType.ZaoJia_GC_Dwhz,convertHelpers.Convert);
    }

    /// <summary>
    /// GcDataDoAction calls the lambda once per item of the given type; the first lambda argument
    /// is ignored and only the item is handed to the conversion.
    /// </summary>
    protected void SetData<T>(ZaoJia_GcBase gc, EpDataType epDataType, Action<T> convertAction)
    {
        gc.GcDataDoAction<T>(epDataType, (_, o) =>
        {
            convertAction.Invoke(o);
        });
    }
}
