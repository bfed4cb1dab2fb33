/*
 * Recalculates pricing data for a project node and its parents. UpDateZbclOverride rebuilds the
 * quantities of the node's GC_Zbcl and GC_Cecl rows from the used Rcj summary rows and drops
 * unmatched automatic rows. It then adds entries for flagged Rcj that matched nothing and reloads
 * the project-level dictionaries. CalZjcsByJsjcOverride picks how Zhdj and Zhhj are computed from
 * the JsType. The summary helpers and CalXmTree write amounts into JeWithoutRcjTz and Zzj, and
 * CalXmTree rolls child totals up to the root. Several overrides only forward to abstract members
 * that subclasses supply.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.Rcj.RcjEditEndHelper;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Calculate
{
    public abstract class YsshCalculateOverride : JsshCalculateOverride
    {
        /// <summary>
        /// Keyed by Id, because List2Dic builds it from element Id.
        /// </summary>
        protected abstract Dictionary<int, ZaoJia_Rcj> dicxmRcj { get; set; }

        /// <summary>
        /// Passed to DyZbcl as the project-level lookup and rebuilt at the end of
        /// UpDateZbclOverride when its final branch runs.
        /// </summary>
        protected abstract Dictionary<int, ZaoJia_Zbcl> dicxmZbcl { get; set; }

        protected abstract Dictionary<int, ZaoJia_Cecl> dicxmCecl { get; set; }

        /// <summary>
        /// Keyed by GcGuid; UpDateZbclOverride indexes it directly for the Qz_B precision, so an
        /// entry for the node must exist before any Cecl row is matched.
        /// </summary>
        protected abstract ConcurrentDictionary<string, CalcCache> dicDwgcCache { get; set; }

        /// <summary>
        /// The first argument is keyed by RcjId, and callers look returned items up by their Id in
        /// that same dictionary. A returned item therefore updates a row only when its Id equals
        /// that row's RcjId.
        /// </summary>
        public abstract List<ZaoJia_Zbcl> DyZbcl(Dictionary<int, ZaoJia_GC_Zbcl> dicGcZbcl,
            Dictionary<int, ZaoJia_Zbcl> dicXmZbcl);

        public abstract List<ZaoJia_Cecl> DyCeZsCl(Dictionary<int, ZaoJia_GC_Cecl> dicGcCeZscl,
            Dictionary<int, ZaoJia_Cecl> dicXmCeZscl);

        protected abstract void CalTopSingle<T>(CalcCache cache, T fenbu) where T : ZaoJia_GC_Zhys;

        protected abstract void CalDeJjcxHj(CalcCache cache, ZaoJia_GC_Zhys de);

        /// <summary>
        /// ToDictionary throws on a duplicate Id, so each source list must have unique Ids.
        /// </summary>
        protected static Dictionary<int, T> List2Dic<T>(IEnumerable<T> list) where T : ZaoJia_Zbcl => list.ToDictionary(o => o.Id);

        protected YsshCalculateOverride(YsshCalConfig config) : base(config)
        {
        }
        public override void UpDateZbclOverride(ZaoJia_GcBase gc)
        {
            base.UpDateZbclOverride(gc);
            var calc = CommonFunctions_STD.GetInstance();
            //工程里的人材机
            var dicuuRcj = new Dictionary<int, ZaoJia_Rcj>();
            // Keeps only rows marked IsUse in review data, and for a repeated Id the first row
            // wins.
            foreach (var item in gc.GetJsshDwgcRcjhzMxList())
            {
                if (item.GetShDwgcCommon(gc).IsUse && !dicuuRcj.ContainsKey(item.Id))
                {
                    //验收目前是这样处理，并非合价讲义或设定的原则
                    dicuuRcj.Add(item.Id, item);
                }
            }

            //需要判断的人材机
            List<ZaoJia_Rcj> lstJudgeRcj = new List<ZaoJia_Rcj>();
            foreach (var item in dicuuRcj)
            {
                // Rows whose Rcj cannot be resolved are skipped and never considered for new
                // entries.
                var rcj = GetRcj<ZaoJia_Rcj>(item.Value);
                if (rcj == null)
                {
                    continue;
                }

                // Only these flagged Rcj may need an entry added later, if no existing row ends up
                // using them.
                if (rcj.IsZg || rcj.IsJg || rcj.IsJp || rcj.IsCetz || rcj.IsZstz)
                {
                    lstJudgeRcj.Add(rcj);
                }
            }

            var dwgcZbcl = gc.GcData(EpDataType.GcZbcl) as ListEx<ZaoJia_GC_Zbcl>;
            RcjHzEditHelper rcjEditEndHelper = RcjViewCommonFunctions.GetInstance().RcjHzEdit;
            // The search helper sees this flag while matching; it is cleared again after both
            // loops.
            rcjEditEndHelper.IsCalculating = true;
            var usedZbclList = new List<ZaoJia_GC_Zbcl>();
            var usedZbclRcjList = new List<ZaoJia_Rcj>();
            var usedCezsclList = new List<ZaoJia_GC_Cecl>();
            var usedCezsclRcjList = new List<ZaoJia_Rcj>();
            // Reused by ref across all iterations, so each successful TrySearchRcj overwrites the
            // previous match.
            ZaoJia_Rcj rcj1 = default;
            ZaoJia_Rcj rcj2 = default;
            if (dwgcZbcl != null)
            {
                var dicGcZbcl = new Dictionary<int, ZaoJia_GC_Zbcl>();
                foreach (var item in dwgcZbcl)
                {
                    // The first row per RcjId is the one that receives quantities. Later
                    // duplicates are zeroed below but never refilled, so they are removed unless
                    // IsManual or the node IsDzTb.
                    if (!dicGcZbcl.ContainsKey(item.RcjId))
                    {
                        dicGcZbcl.Add(item.RcjId, item);
                    }
                }

                var lstZbcl = DyZbcl(dicGcZbcl, dicxmZbcl);
                // Quantities are zeroed before accumulation so that += starts from zero on every
                // recalculation instead of stacking onto old totals.
                dwgcZbcl.ForEach(o => { o.Sl = 0; o.FbfxSl = 0; o.CsxmSl = 0; });
                foreach (var zbcl in lstZbcl)
                {
                    if (rcjEditEndHelper.TrySearchRcj(gc, zbcl, ref rcj1) && dicGcZbcl.ContainsKey(zbcl.Id))
                    {
                        if (dicuuRcj.ContainsKey(rcj1.Id))
                        {
                            // Sl comes from the review common data, while FbfxSl and CsxmSl come
                            // from the Jssh common data of the same Rcj.
                            dicGcZbcl[zbcl.Id].Sl += dicuuRcj[rcj1.Id].GetShDwgcCommon(gc).Sl;
                            dicGcZbcl[zbcl.Id].FbfxSl += dicuuRcj[rcj1.Id].GetJsshDwgcCommon(gc).FbfxSl;
                            dicGcZbcl[zbcl.Id].CsxmSl += dicuuRcj[rcj1.Id].GetJsshDwgcCommon(gc).CsxmSl;
                            usedZbclList.Add(dicGcZbcl[zbcl.Id]);
                            usedZbclRcjList.Add(rcj1);
                        }
                    }
                }
            }

            var dwgcCezscl = gc.GcData(EpDataType.GcCecl) as ListEx<ZaoJia_GC_Cecl>;
            var dicGcCezscl = new Dictionary<int, ZaoJia_GC_Cecl>();
            if (dwgcCezscl != null)
            {
                foreach (var item in dwgcCezscl)
                {
                    if (!dicGcCezscl.ContainsKey(item.RcjId))
                    {
                        dicGcCezscl.Add(item.RcjId, item);
                    }
                }

                var lstCezscl = DyCeZsCl(dicGcCezscl, dicxmCecl);
                dwgcCezscl.ForEach(o => { o.Sl = 0; o.FbfxSl = 0; o.CsxmSl = 0; });
                // Both settings are evaluated once for the node before the loop, since they do not
                // change per row.
                var isFlowzbtb = calc.IsXmZbcl(gc.GcGuid) && gc.IsTb();
                var tzfsCzj = "0".Equals(gc.GetCeZsTzfs());
                foreach (var item in lstCezscl)
                {
                    if (rcjEditEndHelper.TrySearchRcj(gc, item, ref rcj2) && dicGcCezscl.ContainsKey(item.Id))
                    {
                        if (dicuuRcj.ContainsKey(rcj2.Id))
                        {
                            dicGcCezscl[item.Id].Sl += dicuuRcj[rcj2.Id].GetShDwgcCommon(gc).Sl;
                            dicGcCezscl[item.Id].FbfxSl += dicuuRcj[rcj2.Id].GetJsshDwgcCommon(gc).FbfxSl;
                            dicGcCezscl[item.Id].CsxmSl += dicuuRcj[rcj2.Id].GetJsshDwgcCommon(gc).CsxmSl;
                            if (isFlowzbtb) //项目设置模糊查找工程标准参考价流转的，更新标准参考价
                            {
                                if (tzfsCzj)
                                {
                                    // Writes to the item returned by DyCeZsCl, not to the node's
                                    // row. The "0" mode stores the price in TbDj, and any other
                                    // mode stores it in Xxj_Ft.
                                    item.TbDj = rcj2.Xxj;
                                }
                                else
                                {
                                    item.Xxj_Ft = rcj2.Xxj;
                                }
                            }

                            // The result is the Rcj's share of the node total, rounded to the
                            // cache precision, and a zero Zzj is treated as 1 to avoid division by
                            // zero. Example: Xxj 50, Sl 4 and Zzj 1000 give 50*4/1000 = 0.2.
                            dicGcCezscl[item.Id].Qz_B = (rcj2.Xxj *
                                                        dicuuRcj[rcj2.Id].GetShDwgcCommon(gc).Sl /
                                                (gc.Zzj == 0 ? 1 : gc.Zzj)).Round(dicDwgcCache[gc.GcGuid].preQzB);
                            usedCezsclList.Add(dicGcCezscl[item.Id]);
                            usedCezsclRcjList.Add(rcj2);
                        }
                    }
                }
            }

            rcjEditEndHelper.IsCalculating = false;
            //设置为,自动流转的,且在未用到的集合里移除掉
            if (!gc.IsDzTb())
            {
                // Runs only for non-IsDzTb nodes. Manual rows always survive, and automatic rows
                // survive only if a match filled them in this pass.
                dwgcZbcl?.RemoveAll(o => !o.IsManual && !usedZbclList.Contains(o));
                dwgcCezscl?.RemoveAll(o => !o.IsManual && !usedCezsclList.Contains(o));
            }

            if (!gc.IsDzTb() || calc.IsXmZbcl(gc?.GcGuid))
            {
                var gcFunctions = calc.GetGcFunctions(gc);
                // Handles flagged Rcj that filled no Zbcl row. Rcj whose state is 签名 are left
                // untouched. One call is made per flag that is set, so an Rcj with both IsZg and
                // IsJg gets two calls.
                foreach (var item in lstJudgeRcj.Where(o => !usedZbclRcjList.Contains(o)))
                {
                    if (item.GetRcjDbShState(gc, gc.GId) == EnumDbShState.签名)
                    {
                        continue;
                    }

                    //否则暗扣人材机判断
                    if (item.IsZg)
                    {
                        gcFunctions.Rcj.AddOrDelZbcl(item, nameof(item.IsZg), true);
                    }

                    if (item.IsJg)
                    {
                        gcFunctions.Rcj.AddOrDelZbcl(item, nameof(item.IsJg), true);
                    }

                    if (item.IsJp)
                    {
                        gcFunctions.Rcj.AddOrDelZbcl(item, nameof(item.IsJp), true);
                    }
                }
                // The Cecl pass uses its own used list, so an Rcj matched for Zbcl but not for
                // Cecl still gets a Cecl entry here.
                foreach (var item in lstJudgeRcj.Where(o =>
                             !usedCezsclRcjList.Contains(o) && (o.IsCetz || o.IsZstz)))
                {
                    if (item.GetRcjDbShState(gc, gc.GId) == EnumDbShState.签名)
                    {
                        continue;
                    }

                    gcFunctions.Rcj.AddCecl(item);
                }
                // Reloaded after the additions above so the next call to DyZbcl and DyCeZsCl sees
                // the new project-level entries.
                dicxmZbcl = List2Dic(zaoJiaData.LstXmZbcl);
                dicxmCecl = List2Dic(zaoJiaData.LstXmCecl);
            }
        }

        /// <summary>
        /// 通用计算减测减幅方法-除单价
        /// </summary>
        public override void CalZjcsByJsjcOverride<T>(string gcGuid, T zjcs)
        {
            var gc = CommonFunctionStd.Gc(gcGuid);
            var cache = GetCalcCache(gcGuid);
            var jsshCommon = Config.GetJsshCommon(zjcs);
            switch (jsshCommon.JsType)
            {
                // Under the original budget rule, the item's own getters supply price and total,
                // and the calculation base is ignored.
                case (byte)EnumZhysJsshType.原预算规则:
                    zjcs.Zhdj = zjcs.GetZhdj();
                    zjcs.Zhhj = zjcs.GetZhhj();
                    return;
                case (byte)EnumZhysJsshType.原始单价送审:
                case (byte)EnumZhysJsshType.原始合价送审:
                    // When the total relation is broken for the 合价 type, the stored MemoryHj is
                    // used for both unit price and total.
                    if (jsshCommon.IsBreakHjRelation && jsshCommon.JsType == (byte)EnumZhysJsshType.原始合价送审)
                    {
                        zjcs.Zhdj = jsshCommon.MemoryHj;
                        zjcs.Zhhj = jsshCommon.MemoryHj;
                        return;
                    }

                    // Review nodes take the base from the Jssh common data, and other nodes take
                    // it from the item. Both apply the cache's Je precision.
                    if (gc.IsSh())
                    {
                        calByJsjsAction.Invoke(zjcs, cache.CalQfblFormula(jsshCommon.Jsjc), cache.preJe);
                    }
                    else
                    {
                        calByJsjsAction.Invoke(zjcs, cache.CalQfblFormula(zjcs.Jsjc), cache.preJe);
                    }

                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Each helper pairs a summary-row getter with a setter that copies the row's Je into
        /// JeWithoutRcjTz.
        /// </summary>
        protected override IList<SetHzzdHelper> CreateSetHzzdHelpers()
        {
            var singletonHelper = SingletonHelper.GetSingle<CommonHelpers>();
            return new List<SetHzzdHelper>
            {
                new SetHzzdHelper(singletonHelper.GetDwhzXmlbFbfx, (gc, dwhz) =>
                {
                    var jsshcommon = Config.GetJsshCommon(gc, false);
                    jsshcommon.JeWithoutRcjTz.FbfxHj = dwhz.Je;
                }),
                new SetHzzdHelper(singletonHelper.GetDwhzXmlbCsxm, (gc, dwhz) =>
                {
                    var jsshcommon = Config.GetJsshCommon(gc, false);
                    jsshcommon.JeWithoutRcjTz.CsxmHj = dwhz.Je;
                }),
                new SetHzzdHelper(singletonHelper.GetDwhzXmlbQtxm, (gc, dwhz) =>
                {
                    var jsshcommon = Config.GetJsshCommon(gc, false);
                    jsshcommon.JeWithoutRcjTz.QtxmHj = dwhz.Je;
                }),
                new SetHzzdHelper(singletonHelper.GetDwhzXmlbGf, (gc, dwhz) =>
                {
                    var jsshcommon = Config.GetJsshCommon(gc, false);
                    jsshcommon.JeWithoutRcjTz.GfHj = dwhz.Je;
                }),
                new SetHzzdHelper(singletonHelper.GetDwhzXmlbSj, (gc, dwhz) =>
                {
                    var jsshcommon = Config.GetJsshCommon(gc, false);
                    jsshcommon.JeWithoutRcjTz.SjHj = dwhz.Je;
                }),
                new SetHzzdHelper(singletonHelper.GetDwhzXmlbGczj, (gc, dwhz) =>
                {
                    var jsshcommon = Config.GetJsshCommon(gc, false);
                    jsshcommon.JeWithoutRcjTz.Hj = dwhz.Je;
                    // Setting Zzj here also fixes the divisor that later Qz_B calculations in
                    // UpDateZbclOverride use.
                    Config.SetGcJsshZzj(gc, dwhz.Je, false);
                    gc.Zzj = dwhz.Je;
                }),
            };
        }

        /// <summary>
        /// Recurses up through Parent until it returns null, so every ancestor is recomputed from
        /// its children. A leaf does no summing and only passes the call up.
        /// </summary>
        public override void CalXmTree(ZaoJia_GcBase gc)
        {
            if (gc == null)
            {
                return;
            }

            var children = gc.Children(zaoJiaData.LstXmTree);
            if (children?.Any() == true)
            {
                // Review nodes also refresh the default variant of the totals from their
                // children's values.
                if (gc.IsSh())
                {
                    var zzj = children.Sum(o => Config.GetGcJsshZzj(o));
                    var jsshcommon1 = Config.GetJsshCommon(gc);
                    jsshcommon1.SumChildren(children);
                    Config.SetGcJsshZzj(gc, zzj);
                }

                // The variant selected by false is always summed and becomes the node's Zzj.
                // Example: children with 100 and 250 give 350.
                decimal v = children.Sum(o => Config.GetGcJsshZzj(o, false));
                var jsshcommon = Config.GetJsshCommon(gc, false);
                jsshcommon.SumChildren(children, false);
                Config.SetGcJsshZzj(gc, v, false);
                gc.Zzj = v;
            }

            var parent = gc.Parent(zaoJiaData.LstXmTree);
            CalXmTree(parent);
        }

        public override void InitialQfblOverride()
        {
            InitialQfbl();
        }

        /// <summary>
        /// Does nothing in this layer.
        /// </summary>
        public override void SetOtherGcHzzdOverride(ZaoJia_GcBase gc)
        {
        }

        /// <summary>
        /// Forwards to the subclass implementation.
        /// </summary>
        public override void CalDeJjcxHjOverride(CalcCache cache, ZaoJia_GC_Zhys de)
        {
            CalDeJjcxHj(cache, de);
        }

        public override void CalTopSingleOverride<T>(CalcCache cache, T fenbu)
        {
            CalTopSingle<T>(cache, fenbu);
        }
    }
}
