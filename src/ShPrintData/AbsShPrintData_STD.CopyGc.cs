/*
 * Flattens a project tree into a printable list of Gcxx rows for the audit report. CopyGc takes
 * the children of a node, copies each one into a Gcxx and gives it a dotted sequence number. It
 * then recurses into that child, so the result holds each row followed by all of its descendants.
 * Rows with Lb 3 read their fee rates and summary amounts from the node's own data. Other rows are
 * filled afterwards by summing the Lb 3 rows beneath them.
 */
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.ShPrintData
{
    /// <summary>
    /// 审计数据
    /// </summary>
    public abstract partial class AbsShPrintData_STD
    {
        /// <summary>
        /// Builds the rows under gc, using parentXh as the numbering prefix; an empty prefix
        /// numbers the rows from "1". It returns an empty list when gc is null or has no children.
        /// It returns null when any step in this call throws.
        /// </summary>
        public virtual List<Gcxx> CopyGc(ListEx<ZaoJia_GcBase> xmtree, ZaoJia_GcBase gc, string parentXh)
        {
            var result = new List<Gcxx>();
            try
            {
                int num = 0;
                // Children are looked up in xmtree rather than held on gc, so the same tree must
                // be passed down on each recursive call.
                var children = gc?.Children<ZaoJia_GcBase>(xmtree);
                if (children != null)
                {
                    foreach (ZaoJia_GcBase t in children)
                    {
                        Gcxx item = t.AutoCopy<ZaoJia_GcBase, Gcxx>();
                        if (string.IsNullOrEmpty(parentXh))
                        {
                            // num counts siblings, so the first child of the root gets "1" and the
                            // second gets "2".
                            item.Xh = (1 + num).ToString();
                        }
                        else
                        {
                            // With parentXh "2", the third child becomes "2.3". The recursive call
                            // passes this value on, so its own children become "2.3.1" and so on.
                            item.Xh = parentXh + "." + (1 + num).ToString();
                        }
                        num++;
                        // These project-level fields come from gc, the parent passed in, not from
                        // the child. Every sibling therefore shares the same values.
                        item.Zzj_Xm = gc.Zzj;
                        item.Jzmj_Xm = gc.Xmmj;
                        // A zero area on the parent makes the per-area price fall back to the
                        // whole total, which avoids dividing by zero. For example, Zzj 1,000,000
                        // over Xmmj 500 gives 2000.
                        item.Dfzj_Xm = (gc.Xmmj == 0) ? item.Zzj_Xm : (item.Zzj_Xm / item.Jzmj_Xm);
                        item.SsZzj = t.GetSsCommon().Zzj;
                        item.ShZzj = t.GetShCommon().Zzj;
                        item.ZjJe = item.ShZzj - item.SsZzj;
                        // The change ratio is a percentage of the Ss total. For example, Ss 200
                        // and Sh 250 give ZjJe 50 and ZjBl 25. A zero Ss total gives 100 when Sh
                        // is non-zero, and 0 when both are zero.
                        item.ZjBl = item.SsZzj == 0 ? (item.ShZzj == 0 ? 0 : 100) : item.ZjJe * 100 / item.SsZzj;
                        // Only Lb 3 nodes read their own fee and summary data here; other levels
                        // are totalled from their descendants below.
                        if (t.Lb == 3)
                        {
                            // An area that is missing or cannot be parsed becomes 0.
                            item.Jzmj = decimal.TryParse(t.GetValue("DWGC", "JZMJ"), out decimal jzmj) ? jzmj : 0;
                            if (t.Xmmj != 0)
                            {
                                // Same divide-by-zero fallback as the project-level price, here
                                // using the node's own total and area.
                                item.Dfzj = (t.Zzj / t.Xmmj);
                            }
                            else
                            {
                                item.Dfzj = (t.Zzj);
                            }
                            // If parsing fails, zy keeps the enum's default value, and that
                            // default is what gets stored as text.
                            Enum.TryParse(t.GetValue("DWGC", "ZY"), out EnumZYLB zy);
                            item.Zy = zy.ToString();

                            // The rate list is expected to be a ListEx of Qfbl rows. The lookups
                            // below find the first row whose FyBh matches each fee code.
                            var qfbls = t.GcData(EpDataType.ZaoJia_GC_Qfbl) as ListEx<ZaoJia_GC_Qfbl>;
                            var fbfxrgf = qfbls.FirstOrDefault(o => o.FyBh == "FBFX_RGF");
                            var fbfxclf = qfbls.FirstOrDefault(o => o.FyBh == "FBFX_CLF");
                            var fbfxzcf = qfbls.FirstOrDefault(o => o.FyBh == "FBFX_ZCF");
                            var fbfxfcf = qfbls.FirstOrDefault(o => o.FyBh == "FBFX_FCF");
                            var fbfxsbf = qfbls.FirstOrDefault(o => o.FyBh == "FBFX_SBF");
                            var fbfxjxf = qfbls.FirstOrDefault(o => o.FyBh == "FBFX_JXF");
                            var fbfxglf = qfbls.FirstOrDefault(o => o.FyBh == "FBFX_GLF");
                            var clzgf = qfbls.FirstOrDefault(o => o.FyBh == "CLZGJ");
                            var fbfxlr = qfbls.FirstOrDefault(o => o.FyBh == "FBFX_LR");
                            var zygczg = qfbls.FirstOrDefault(o => o.FyBh == "ZYGCZG");
                            var zxjscszg = qfbls.FirstOrDefault(o => o.FyBh == "ZXJSCSZGJ");
                            var fbfxzgf = qfbls.FirstOrDefault(o => o.FyBh == "FBFX_ZGCLF");
                            item.FbfxRgf = (fbfxrgf == null) ? 0 : fbfxrgf.Blsz;
                            item.FbfxClf = (fbfxclf == null) ? 0 : fbfxclf.Blsz;
                            item.FbfxFcf = (fbfxfcf == null) ? 0 : fbfxfcf.Blsz;
                            item.FbfxSbf = (fbfxsbf == null) ? 0 : fbfxsbf.Blsz;
                            item.FbfxZcf = (fbfxzcf == null) ? 0 : fbfxzcf.Blsz;
                            item.FbfxJxf = (fbfxjxf == null) ? 0 : fbfxjxf.Blsz;
                            item.FbfxGlf = (fbfxglf == null) ? 0 : fbfxglf.Blsz;
                            item.Clzgf = (clzgf == null) ? 0 : clzgf.Blsz;
                            item.Zygczg = (zygczg == null) ? 0 : zygczg.Blsz;
                            item.Zxjscszg = (zxjscszg == null) ? 0 : zxjscszg.Blsz;
                            // Zgj is the sum of the three rates just read, each counting as 0 when
                            // its row is absent.
                            item.Zgj = item.Clzgf + item.Zygczg + item.Zxjscszg;
                            item.FbfxLr = (fbfxlr == null) ? 0 : fbfxlr.Blsz;
                            item.FbfxZgclf = (fbfxzgf == null) ? 0 : fbfxzgf.Blsz;

                            var rgf = qfbls.FirstOrDefault(o => o.FyBh == "RGF");
                            var clf = qfbls.FirstOrDefault(o => o.FyBh == "CLF");
                            var fcf = qfbls.FirstOrDefault(o => o.FyBh == "FCF");
                            var zcf = qfbls.FirstOrDefault(o => o.FyBh == "ZCF");
                            var sbf = qfbls.FirstOrDefault(o => o.FyBh == "SBF");
                            var jxf = qfbls.FirstOrDefault(o => o.FyBh == "JXF");
                            var glf = qfbls.FirstOrDefault(o => o.FyBh == "GLF");
                            item.Rgf = (rgf == null) ? 0 : rgf.Blsz;
                            item.Clf = (clf == null) ? 0 : clf.Blsz;
                            item.Fcf = (fcf == null) ? 0 : fcf.Blsz;
                            item.Sbf = (sbf == null) ? 0 : sbf.Blsz;
                            item.Zcf = (zcf == null) ? 0 : zcf.Blsz;
                            item.Jxf = (jxf == null) ? 0 : jxf.Blsz;
                            item.Glf = (glf == null) ? 0 : glf.Blsz;
                            // The direct cost is the total Zhhj over both lists combined, counting
                            // only rows that are not deleted and have ZhysLb 0.
                            item.Dezjf = (t.GcData(EpDataType.ZaoJia_GC_Zhys) as ListEx<ZaoJia_GC_Zhys>)
                                .Concat(t.GcData(EpDataType.ZaoJia_GC_LQJZ) as ListEx<ZaoJia_GC_Zhys>)
                                .Where(o => !o.IsDel && o.ZhysLb == 0)
                                .Sum(o => o.Zhhj);

                            // Summary rows are matched by their Xmlb code: "10" and "5" feed Lr
                            // and SjHj.
                            var dwhz = t.GcData(EpDataType.ZaoJia_GC_Dwhz) as ListEx<ZaoJia_GC_Dwhz>;
                            var lr = dwhz.FirstOrDefault(o => o.Xmlb == "10");
                            var sjhj = dwhz.FirstOrDefault(o => o.Xmlb == "5");
                            item.Lr = (lr == null) ? 0 : lr.Je;
                            item.SjHj = (sjhj == null) ? 0 : sjhj.Je;

                            var lr2 = qfbls.FirstOrDefault(o => o.FyBh == "LR");
                            item.Lr = (lr2 == null) ? 0 : lr2.Blsz;

                            var rgjc = qfbls.FirstOrDefault(o => o.FyBh == "RGJC");
                            var fcjc = qfbls.FirstOrDefault(o => o.FyBh == "FCJC");
                            var jxjc = qfbls.FirstOrDefault(o => o.FyBh == "JXJC");
                            item.RgJc = (rgjc == null) ? 0 : rgjc.Blsz;
                            item.FcJc = (fcjc == null) ? 0 : fcjc.Blsz;
                            item.JxJc = (jxjc == null) ? 0 : jxjc.Blsz;
                            // Unlike the "14" lookups, the Xmlb "4" lookup has no null check. A
                            // node without that row therefore throws, and this call returns null.
                            item.SsGf = dwhz.FirstOrDefault(o => o.Xmlb == "4").GetSsCommon().Hj;
                            item.SsGfJc = dwhz.FirstOrDefault(o => o.Xmlb == "14")?.GetSsCommon().Hj ?? 0;
                            item.ShGf = dwhz.FirstOrDefault(o => o.Xmlb == "4").GetShCommon().Hj;
                            item.ShGfJc = dwhz.FirstOrDefault(o => o.Xmlb == "14")?.GetShCommon().Hj ?? 0;
                            item.ShAqwmsgf = t.GetShCommon().Aqwmsgf;
                            item.SsAqwmsgf = t.GetSsCommon().Aqwmsgf;
                            //安全文明措施费金额判断
                            var isAqwm = (t.GcData(EpDataType.ZaoJia_GC_LQJZ) as IList<ZaoJia_GC_Zhys>).Any(o => o.Cslb == 1 && o.CsfyBj == "1.1" && !o.IsDel);
                            // Runs after the reads above so they are not affected by the clear. It
                            // applies only to nodes other than _Gc whose CacheDwgc call returns
                            // true.
                            if (t.GcGuid != _Gc.GcGuid && t.Lb == 3 && IOFunctions_STD.GetInstance().CacheDwgc(GlobalZaoJia.ZaoJiaData[t.ProjectGcGuid], t, string.Empty))
                            {
                                GlobalZaoJia.ZaoJiaData[t.ProjectGcGuid].ClearGcData(t.GcGuid);
                            }
                            ZaoJia_GC_Qfbl aqwmsgf = null;
                            // When that row exists the AQWMSGJBF rate is used; otherwise the
                            // AQWMSGF rate is used.
                            if (isAqwm)
                            {
                                aqwmsgf = qfbls.FirstOrDefault(o => o.FyBh == "AQWMSGJBF");
                            }
                            else
                            {
                                aqwmsgf = qfbls.FirstOrDefault(o => o.FyBh == "AQWMSGF");
                            }
                            item.Aqwmsgjbf = (aqwmsgf == null) ? 0 : aqwmsgf.Blsz;
                            
                        }
                        // The row is added before its descendants, so the result is in pre-order:
                        // each parent comes directly before its subtree.
                        result.Add(item);
                        // The child's own Xh becomes the prefix for its subtree. A null result
                        // from a failed subtree makes the sums below throw, so the failure spreads
                        // upward as null.
                        var list = CopyGc(xmtree, t, item.Xh);
                        if (t.Lb != 3)
                        {
                            var jzmj=0m;
                            if (t.Lb == 2)
                            {
                                // Lb 2 reads its area from the DXGC group and Lb 1 from the XMGK
                                // group. Any other level, or a value that cannot be parsed, leaves
                                // the area at 0.
                                decimal.TryParse(t.GetValue("DXGC", "JZMJ"), out jzmj);
                            }
                            else if (t.Lb == 1)
                            {
                                decimal.TryParse(t.GetValue("XMGK", "JZMJ"), out jzmj);
                            }
                            item.Jzmj = jzmj;
                            if (t.Xmmj != 0)
                            {
                                item.Dfzj = (t.Zzj / t.Xmmj);
                            }
                            else
                            {
                                item.Dfzj = (t.Zzj);
                            }
                            // list holds every descendant at any depth, not only direct children.
                            // Filtering on Lb 3 therefore sums each unit-level row once, without
                            // also adding intermediate totals.
                            item.Dezjf = list.Where(o=>o.Lb==3).Sum(o => o.Dezjf);
                            item.Rgf = list.Where(o => o.Lb == 3).Sum(o => o.Rgf);
                            item.Clf = list.Where(o => o.Lb == 3).Sum(o => o.Clf);
                            item.Fcf = list.Where(o => o.Lb == 3).Sum(o => o.Fcf);
                            item.Sbf = list.Where(o => o.Lb == 3).Sum(o => o.Sbf);
                            item.Zcf = list.Where(o => o.Lb == 3).Sum(o => o.Zcf);
                            item.Jxf = list.Where(o => o.Lb == 3).Sum(o => o.Jxf);
                            item.Glf = list.Where(o => o.Lb == 3).Sum(o => o.Glf);
                            item.Lr = list.Where(o => o.Lb == 3).Sum(o => o.Lr);
                            item.SjHj = list.Where(o => o.Lb == 3).Sum(o => o.SjHj);
                            item.Clzgf = list.Where(o => o.Lb == 3).Sum(o => o.Clzgf);
                            item.Aqwmsgjbf = list.Where(o => o.Lb == 3).Sum(o => o.Aqwmsgjbf);
                            item.Zgj = list.Where(o => o.Lb == 3).Sum(o => o.Zgj);
                            item.RgJc = list.Where(o => o.Lb == 3).Sum(o => o.RgJc);
                            item.FcJc = list.Where(o => o.Lb == 3).Sum(o => o.FcJc);
                            item.JxJc = list.Where(o => o.Lb == 3).Sum(o => o.JxJc);
                            item.ScGcl = list.Where(o => o.Lb == 3).Sum(o => o.ScGcl);
                            item.ScGjl = list.Where(o => o.Lb == 3).Sum(o => o.ScGjl);
                            item.ScMcl = list.Where(o => o.Lb == 3).Sum(o => o.ScMcl);
                            item.ScSnl = list.Where(o => o.Lb == 3).Sum(o => o.ScSnl);
                            item.ScSptl = list.Where(o => o.Lb == 3).Sum(o => o.ScSptl);
                            item.ScSpsjl = list.Where(o => o.Lb == 3).Sum(o => o.ScSpsjl);
                            item.SsGf = list.Where(o => o.Lb == 3).Sum(o => o.SsGf);
                            item.ShGf = list.Where(o => o.Lb == 3).Sum(o => o.ShGf);
                            item.SsGfJc = list.Where(o => o.Lb == 3).Sum(o => o.SsGfJc);
                            item.ShGfJc = list.Where(o => o.Lb == 3).Sum(o => o.ShGfJc);
                            item.ShAqwmsgf = list.Where(o => o.Lb == 3).Sum(o => o.ShAqwmsgf);
                            item.SsAqwmsgf = list.Where(o => o.Lb == 3).Sum(o => o.SsAqwmsgf);
                        }
                        // Descendants are appended after their parent row, keeping the tree order
                        // for the printed list.
                        result.AddRange(list);
                    }

                }
            }
            catch (Exception ex)
            {
                // Logs the failure with DataName and returns null instead of a partial list; the
                // caller's own sums then fail in the same way.
                log.Error("GetData", "ShPrintData_STD中CopyGc:" + DataName, ex);
                return null;
            }
            return result;
        }

    }
}
