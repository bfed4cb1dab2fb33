/*
 * Adapts MatchDeHelper for ht replacement. The sh gc, the sh Zhys list and the ss and sh Dezc
 * lists are all supplied to the constructor. The overrides below answer the base matcher's lookups
 * from those values. De insertion is a plain list insert, trimming of ss Dezc lists is skipped,
 * and each de set as sh-added also gets its cgjx recalculated.
 */
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.MatchHelpers;
using System.Collections.Generic;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.ReplaceHt;

public class ReplaceHtMatchDe : MatchDeHelper
{
    /// <summary>
    /// Both dictionaries key a Zhys to its Dezc list. A de that is missing from a dictionary makes
    /// the matching TryGet override return false.
    /// </summary>
    public ReplaceHtMatchDe(ZaoJia_GcBase shGc, IList<ZaoJia_GC_Zhys> shSource,
        Dictionary<ZaoJia_GC_Zhys, ListEx<ZaoJia_GC_Dezc>> ssDictionary,
        Dictionary<ZaoJia_GC_Zhys, ListEx<ZaoJia_GC_Dezc>> shDictioanry)
    {
        ShGc = shGc;
        ShSource = shSource;
        SsDictionary = ssDictionary;
        ShDictionary = shDictioanry;
    }
    
    public ReplaceHtMatchDe(ZaoJia_GcBase shGc, IList<ZaoJia_GC_Zhys> shSource,
        Dictionary<ZaoJia_GC_Zhys, ListEx<ZaoJia_GC_Dezc>> ssDictionary,
        Dictionary<ZaoJia_GC_Zhys, ListEx<ZaoJia_GC_Dezc>> shDictioanry,
        MatchDezcHelper matchDezcHelper):this(shGc,shSource,ssDictionary,shDictioanry)
    {
        // When this helper is given, GetMatchDezcHelper returns it instead of building a new
        // ReplaceHtMatchDezc.
        MatchDezc = matchDezcHelper;
    }
    
    #region IndexHelperSource

    protected override ZaoJia_GcBase ShGc { get; }
    protected override IList<ZaoJia_GC_Zhys> ShSource { get; }

    #endregion

    #region TryGetDezcList

    protected Dictionary<ZaoJia_GC_Zhys, ListEx<ZaoJia_GC_Dezc>> SsDictionary { get; }
    
    protected Dictionary<ZaoJia_GC_Zhys, ListEx<ZaoJia_GC_Dezc>> ShDictionary { get; }
    protected MatchDezcHelper? MatchDezc { get; }

    protected override bool TryGetSsDezcList(ZaoJia_GC_Zhys de,out ListEx<ZaoJia_GC_Dezc> dezcList)
    {
        return SsDictionary.TryGetValue(de, out dezcList);
    }

    protected override bool TryGetShDezcList(ZaoJia_GC_Zhys de,out ListEx<ZaoJia_GC_Dezc> dezcList)
    {
        return ShDictionary.TryGetValue(de, out dezcList);
    }
    #endregion

    #region matchDezc

    protected override MatchDezcHelper GetMatchDezcHelper()
    {
        // With no helper passed in, a new ReplaceHtMatchDezc is built on each call. It is built
        // over the sh gc's xm rcj dictionary.
        return MatchDezc ?? new ReplaceHtMatchDezc(ShGc.GetXmRcjDic());
    }

    /// <summary>
    /// Left empty, so ss Dezc lists go into matching as given.
    /// </summary>
    protected override void TrimSsDezcListBeforeMatch(ZaoJia_GC_Zhys de, IList<ZaoJia_GC_Dezc> dezcList)
    {
    }

    #endregion

    protected override void InsertDe(ZaoJia_GcBase gc, IList<ZaoJia_GC_Zhys> source, int insertIndex, ZaoJia_GC_Zhys de)
    {
        // Inserts straight into the given list at the index the caller chose; gc is not used.
        source.Insert(insertIndex, de);
    }

    public override void SetShAddDe(ZaoJia_GC_Zhys de)
    {
        base.SetShAddDe(de);
        // Runs after the base marks the de as sh-added, then recalculates the de's cgjx on the sh
        // gc.
        ShGc.GetSingle<IGcStateFun>().AutoCalCgjx(ShGc, de);
    }
}
