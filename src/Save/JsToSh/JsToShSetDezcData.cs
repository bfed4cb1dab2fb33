/*
 * Sets sh js data on every Dezc item of a gc. It passes the gc and the current SetDataOptions to
 * each item's sh expand.
 */
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand.Options;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.JsToSh;

public class JsToShSetDezcData : IJsshSetGcData, IJsToShSetGcData
{
    /// <summary>
    /// Read on every SetGcData call, so set it before calling.
    /// </summary>
    public JsDataToShOptions SetDataOptions { get; set; }

    public void SetGcData(ZaoJia_GcBase gc)
    {
        // Dictionary keys are ignored; only the item lists are walked.
        foreach (var (_, items) in gc.GetDezcDic())
        {
            foreach (var item in items)
            {
                item.GetShExpand().SetJsData(gc, item, SetDataOptions);
            }
        }
    }
}
