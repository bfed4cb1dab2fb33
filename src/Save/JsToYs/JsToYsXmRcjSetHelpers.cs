/*
 * Builds per-unit material copies when a unit's price data differs from the project material's own
 * prices. The constructor scans every project material and every unit entry in that material's
 * DwgcRcjDictionary. For each differing price triple it adds one deep copy to the project material
 * list and records the unit's old-to-new id mapping. GetDwgcNewRcjId later looks up that mapping
 * by unit GId and falls back to the old id.
 */
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.JsToYs;

/// <summary>
/// 建设数据转原始数据的人材机设置
/// </summary>
public class JsToYsXmRcjSetHelpers
{
    private readonly ZaoJia_Project _project;
    private readonly IList<ZaoJia_Rcj> _xmRcjList;

    /// <summary>
    /// (rcjId,xxj,hsXxj,tzxs)-newRcjId
    /// </summary>
    private Dictionary<Tuple<int,decimal,decimal,decimal>,int> RcjXxjDictionary { get; } = new();

    /// <summary>
    /// (gcId,rcjId)-目标Id
    /// </summary>
    private Dictionary<Tuple<string,int>,int> GcRcjIdDictionary { get; } = new();

    public JsToYsXmRcjSetHelpers(ZaoJia_Project project)
    {
        _project = project;
        _xmRcjList = project.GetProjectRcj();
        Init();
    }

    public int GetDwgcNewRcjId(ZaoJia_GcBase gc,int oldRcjId)
    {
        return GcRcjIdDictionary.GetValueOrDefault(new Tuple<string, int>(gc.GId, oldRcjId), oldRcjId);
    }

    private void Init()
    {
        // Iterates a snapshot because AddNewRcj appends to _xmRcjList during the loop; the copies
        // it adds are not scanned themselves.
        foreach (var rcj in _xmRcjList.ToList())
        {
            foreach (var (gcGuid, rcjJsCommon) in rcj.GetJsCommon().DwgcRcjDictionary)
            {
                GetXxj(rcj,rcjJsCommon,out var xxj,out var hsXxj,out var tzxs);

                // A unit whose prices match the material gets no copy and no mapping, so its
                // lookup returns the original id.
                if (xxj==rcj.Xxj && hsXxj==rcj.HsXxj && tzxs==rcj.Tzxs)
                {
                    continue;
                }
                
                var xxjTuple = new Tuple<int, decimal, decimal, decimal>(rcj.Id, xxj, hsXxj, tzxs);
                if (!RcjXxjDictionary.TryGetValue(xxjTuple,out var newRcjId))
                {
                    newRcjId=AddNewRcj(rcj,xxj,hsXxj,tzxs);
                    //加入缓存
                    RcjXxjDictionary[xxjTuple]=newRcjId;
                }
                GcRcjIdDictionary[new Tuple<string, int>(gcGuid, rcj.Id)] = newRcjId;
            }
        }
    }

    private int AddNewRcj(ZaoJia_Rcj rcj,decimal xxj,decimal hsXxj,decimal tzxs)
    {
        // The copy carries all of the source material's data; only the three price values and the
        // Id assigned by SetDataID differ.
        var newRcj = rcj.DeepCopyWithSerialize<ZaoJia_Rcj>();
        SetXxj(newRcj,xxj,hsXxj,tzxs);

        _project.SetDataID(newRcj);
        _xmRcjList.Add(newRcj);

        return newRcj.Id;
    }

    private void GetXxj(ZaoJia_Rcj rcj,RcjJsCommon common,out decimal xxj,out decimal hsXxj,out decimal tzxs)
    {
        // Without fq data the triple equals the material's own values, so Init skips this unit.
        if (!common.DicFqData.Any())
        {
            xxj = rcj.Xxj;
            hsXxj = rcj.HsXxj;
            tzxs = rcj.Tzxs;
            return;
        }
        //设置成 信息价
        var (_, fqData) = common.DicFqData.FirstOrDefault();
        xxj = fqData.Jsj;
        hsXxj = fqData.HsJsj;
        tzxs = fqData.JsjTzxs;
    }

    private void SetXxj(ZaoJia_Rcj rcj, decimal xxj, decimal hsXxj, decimal tzxs)
    {
        rcj.Xxj = xxj;
        rcj.HsXxj = hsXxj;
        rcj.Tzxs = tzxs;
    }
    
}
