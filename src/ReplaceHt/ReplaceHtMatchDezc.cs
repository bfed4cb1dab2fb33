/*
 * Dezc matcher for ht replacement. It resolves the rcj for both ss and sh Dezc items from one xm
 * rcj dictionary keyed by rcj id, and it skips the copy/trim step.
 */
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.MatchHelpers;
using System.Collections.Generic;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.ReplaceHt;

public class ReplaceHtMatchDezc : MatchDezcHelper
{
    public Dictionary<int, ZaoJia_Rcj> XmRcjDictionary { get; }

    public ReplaceHtMatchDezc(Dictionary<int, ZaoJia_Rcj> xmRcjDictionary)
    {
        XmRcjDictionary = xmRcjDictionary;
    }

    /// <summary>
    /// Empty, so no Dezc data is copied or trimmed for any state.
    /// </summary>
    protected override void CopyDataTrimDezcData(ZaoJia_GcBase gc, ZaoJia_GC_Zhys de, IList<ZaoJia_GC_Dezc> dezcList,
        EnumDbShState state)
    {
    }

    protected override bool TryGetSsRcjByDezc(ZaoJia_GC_Dezc dezc, out ZaoJia_Rcj rcj)
    {
        return TryGetRcjByDezc(dezc, out rcj);
    }

    protected override bool TryGetShRcjByDezc(ZaoJia_GC_Dezc dezc, out ZaoJia_Rcj rcj)
    {
        return TryGetRcjByDezc(dezc, out rcj);
    }

    protected bool TryGetRcjByDezc(ZaoJia_GC_Dezc dezc, out ZaoJia_Rcj rcj)
    {
        // A Dezc whose RcjId is not a key returns false with a default rcj.
        return XmRcjDictionary.TryGetValue(dezc.RcjId, out rcj);
    }
}
