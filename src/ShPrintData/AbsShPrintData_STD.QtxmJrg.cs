/*
 * Builds the print rows for one project's other-items table and its day-work table from the source
 * lists in DicGcSource. Each source row is copied into a print model that also carries its Ss and
 * Sh amounts and the difference between them. Both methods return the rows in print order as an
 * object. GetQtxmMx can group other items under one heading per section (Qfid). GetJrgb lays out
 * labour, material and machinery blocks, each with a subtotal, then a combined
 * management-fee-and-profit row that also carries the grand total.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using Alvorio.ZaoJia.NetCore.CommonAPI;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Settings;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.ControlFunctions;
using Alvorio.NetCore.Factory;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.ShPrintData
{
    using Qtxm = Alvorio.ZaoJia.NetCore.WPF.PrintModel.Qtxm;
    /// <summary>
    /// 实现造价打印数据层抽象类
    /// <para>抽象类，具体实现留至子类，可继承扩展</para>
    /// <para>为了区分，打印的时候 税前审后，用 Ss 开头表示【税前】，用 Sh 开头表示【税后】</para>
    /// </summary>
    public abstract partial class AbsShPrintData_STD
    {
        /// <summary>
        /// 获取单个工程其他项目(审后)
        /// <para>可根据当前打印模板，控制需要显示的其他项目，过滤不需要显示的其他项目(通过 filtersId 参数传递过滤条件)</para>
        /// </summary>
        public virtual object GetQtxmMx(ZaoJia_GcBase _Gc, string[] filtersId)
        {
            // A null project yields null rather than an empty list, so callers must handle both.
            if (_Gc == null) return null;
            List<Qtxm> lstQtxm = new List<Qtxm>();
            //原始数据
            IList<ZaoJia_GC_Qtxm> tempQtxm;
            // Rows with Xmlb "5" are dropped before grouping, so they neither print nor count
            // toward headings or section sums.
            tempQtxm = (DicGcSource[EpDataType.ZaoJia_Gc_Qtxm] as IList<ZaoJia_GC_Qtxm>).Where(o => o.Xmlb != "5").ToList();

            int qfmode;
            // If the setting is missing or not an integer, TryParse leaves qfmode at 0, which is
            // the mode that inserts section headings.
            int.TryParse(_Gc.Xm.GetValue("XMGK", "QtxmDqfMode"), out qfmode);
            //获取所有不同的部位
            IList<short> lstQfid = tempQtxm.Select(o => o.Qfid).Distinct().ToList();
            //部位对应的序号
            int numQfid = 1;

            // Section mode is used only when filter "1" is requested and the rows span at least
            // two distinct Qfid values; a single Qfid falls back to plain mode.
            bool dqfFlag = false;
            //过滤 选择独立分部
            if (filtersId.Contains("1") && lstQfid.Count() > 1)
            {
                dqfFlag = true;
            }

            foreach (var item in tempQtxm)
            {
                // In section mode, rows with Qfid 0 are left out; in plain mode, only Qfid 0 rows
                // are kept.
                if (dqfFlag && item.Qfid == 0)
                {
                    continue;
                }
                if (!dqfFlag && item.Qfid != 0)
                {
                    continue;
                }
                // numQfid starts at 1 and points at the next expected Qfid in first-appearance
                // order. For Qfids [0, 3, 5], the first row with Qfid 3 gets a heading, then the
                // first row with Qfid 5 does. Headings therefore line up only when each Qfid's
                // rows are contiguous and in that order.
                if (dqfFlag && item.Qfid == lstQfid[numQfid] && qfmode == 0)
                {
                    Qtxm newHj = new Qtxm();
                    // The heading takes its name from the pricing-method entry with the same Qfid.
                    // Its amount sums only the Je of that section's rows whose Cch is 1.
                    var dqf = GlobalZaoJia.gSet.DeData.DicJjcx[_Gc.GetJjff().ToString()].FirstOrDefault(o => o.Qfid == lstQfid[numQfid]);
                    ((ZaoJia_GC_Qtxm)newHj).Mc = dqf.Gclx;
                    ((ZaoJia_GC_Qtxm)newHj).Je = tempQtxm.Sum(o => o.Qfid == lstQfid[numQfid] && o.Cch == 1 ? o.Je : 0);   //行号为1的不指定分部小标题
                    lstQtxm.Add(newHj);

                    numQfid++;
                    // After the last section, the index wraps to 0, so the next heading would
                    // match lstQfid[0].
                    if (numQfid >= lstQfid.Count()) numQfid = 0;
                }

                Qtxm newItem = PrintData_STD.AutoCopy<ZaoJia_GC_Qtxm, Qtxm>(item);
                newItem.SsJsJe = ((QtxmJsCommon)item.GetSsCommon()).Je;
                newItem.ShJsJe = ((QtxmJsCommon)item.GetShCommon()).Je;
                // The change amount is Sh minus Ss. For example, Ss 1000 and Sh 1200 give 200.
                newItem.ZjJe = newItem.ShJsJe - newItem.SsJsJe;
                newItem.ZjSm = item.GetShCommon().ZjSm;
                // Categories 2.1, 2.2, 3 and 4 get a note in Bz2 pointing to their detail table.
                // Other categories leave Bz2 as copied.
                if (((ZaoJia_GC_Qtxm)newItem).Xmlb == "2.1")
                {
                    newItem.Bz2 = "明细详见材料暂估价表";
                }
                if (((ZaoJia_GC_Qtxm)newItem).Xmlb == "2.2")
                {
                    newItem.Bz2 = "明细详见专业工程暂估价表";
                }
                if (((ZaoJia_GC_Qtxm)newItem).Xmlb == "3")
                {
                    newItem.Bz2 = "明细详见计日工表";
                }
                if (((ZaoJia_GC_Qtxm)newItem).Xmlb == "4")
                {
                    newItem.Bz2 = "明细详见总承包服务费计价表";
                }
                lstQtxm.Add(newItem);
            }


            return lstQtxm;
        }

        /// <summary>
        /// 获取单个工程计日工(审后)
        /// </summary>
        public virtual object GetJrgb(ZaoJia_GcBase _Gc, string[] filtersId)
        {
            List<Jrg> lstJrg = new List<Jrg>();
            // The stored grand-total row is removed here and read back from the unfiltered source
            // at the end.
            IList<ZaoJia_GC_Jrg> tempJrg = (DicGcSource[EpDataType.ZaoJia_Gc_Jrg] as IList<ZaoJia_GC_Jrg>).Where(o => o.Xmlb != JrgXmlb.Hjje).ToList();


            //计日工人工费
            foreach (var item in tempJrg)
            {
                // Each block lists its fee rows and its insurance rows in source order, each
                // converted by GetShJrgxx.
                if (item.Xmlb == JrgXmlb.Rgjrgf || item.Xmlb == JrgXmlb.Rgbxf)   //计日工人工费/计日工人工保险费
                {
                    lstJrg.Add(GetShJrgxx(_Gc, item));
                }
            }
            //小计
            var hj = tempJrg.FirstOrDefault(o => o.Xmlb == JrgXmlb.Rgxj);
            // A stored subtotal row's Hj is used when present. Otherwise Hj is summed from the
            // main fee rows only, without insurance rows.
            decimal xjHj = hj == null ? tempJrg.Where(o => o.Xmlb == JrgXmlb.Rgjrgf).Sum(p => p.Hj) : hj.Hj;
            Jrg xj = new Jrg
            {
                Xmlb = JrgXmlb.Rgxj,
                Mc = "小计",
                Hj = xjHj,
                Zdhj = xjHj,
                SsHj = lstJrg.Where(o => ((ZaoJia_GC_Jrg)o).Xmlb == JrgXmlb.Rgjrgf).Sum(p => p.SsHj),
                ShHj = lstJrg.Where(o => ((ZaoJia_GC_Jrg)o).Xmlb == JrgXmlb.Rgjrgf).Sum(p => p.ShHj),
                ZjJe = lstJrg.Where(o => ((ZaoJia_GC_Jrg)o).Xmlb == JrgXmlb.Rgjrgf).Sum(p => p.ZjJe)
            };
            // The Ss, Sh and change sums above also cover only the main fee rows. Because lstJrg
            // holds every block so far, the Xmlb filter is what keeps each sum to its own block.
            lstJrg.Add(xj);

            //计日工材料费
            foreach (var item in tempJrg)
            {
                if (item.Xmlb == JrgXmlb.Cljrgf || item.Xmlb == JrgXmlb.Clbxf)   //计日工材料费/计日工材料保险费
                {
                    lstJrg.Add(GetShJrgxx(_Gc, item));
                }
            }
            //小计
            var hj1 = tempJrg.FirstOrDefault(o => o.Xmlb == JrgXmlb.Clxj);
            // Same fallback as the labour subtotal, applied to material rows.
            decimal xjHj1 = hj1 == null ? tempJrg.Where(o => o.Xmlb == JrgXmlb.Cljrgf).Sum(p => p.Hj) : hj1.Hj;
            xj = new Jrg
            {
                Xmlb = JrgXmlb.Clxj,
                Mc = "小计",
                Hj = xjHj1,
                Zdhj = xjHj1,
                SsHj = lstJrg.Where(o => ((ZaoJia_GC_Jrg)o).Xmlb == JrgXmlb.Cljrgf).Sum(p => p.SsHj),
                ShHj = lstJrg.Where(o => ((ZaoJia_GC_Jrg)o).Xmlb == JrgXmlb.Cljrgf).Sum(p => p.ShHj),
                ZjJe = lstJrg.Where(o => ((ZaoJia_GC_Jrg)o).Xmlb == JrgXmlb.Cljrgf).Sum(p => p.ZjJe)
            };
            lstJrg.Add(xj);

            //计日工机械费
            foreach (var item in tempJrg)
            {
                if (item.Xmlb == JrgXmlb.Jxjrgf || item.Xmlb == JrgXmlb.Jxbxf)   //计日工机械费/计日工机械保险费
                {
                    lstJrg.Add(GetShJrgxx(_Gc, item));
                }
            }
            //小计
            var hj2 = tempJrg.FirstOrDefault(o => o.Xmlb == JrgXmlb.Jxxj);
            // Same fallback as the labour subtotal, applied to machinery rows.
            decimal xjHj2 = hj2 == null ? tempJrg.Where(o => o.Xmlb == JrgXmlb.Jxjrgf).Sum(p => p.Hj) : hj2.Hj;
            xj = new Jrg
            {
                Xmlb = JrgXmlb.Jxxj,
                Mc = "小计",
                Hj = xjHj2,
                Zdhj = xjHj2,
                SsHj = lstJrg.Where(o => ((ZaoJia_GC_Jrg)o).Xmlb == JrgXmlb.Jxjrgf).Sum(p => p.SsHj),
                ShHj = lstJrg.Where(o => ((ZaoJia_GC_Jrg)o).Xmlb == JrgXmlb.Jxjrgf).Sum(p => p.ShHj),
                ZjJe = lstJrg.Where(o => ((ZaoJia_GC_Jrg)o).Xmlb == JrgXmlb.Jxjrgf).Sum(p => p.ZjJe)
            };
            lstJrg.Add(xj);

            //企业管理费和利润
            decimal hj3 = tempJrg.Where(o => o.Xmlb == 11 || o.Xmlb == 12).Sum(p => p.Hj);
            // Xmlb 11 and 12 are merged into one row, summing Hj together with the Js, Ss and Sh
            // amounts from each row's common data.
            decimal jsHj = tempJrg.Where(o => o.Xmlb == 11 || o.Xmlb == 12).Sum(p => p.GetJsCommon().Hj);
            decimal ssHj = tempJrg.Where(o => o.Xmlb == 11 || o.Xmlb == 12).Sum(p => ((JrgJsCommon)p.GetSsCommon()).Hj);
            decimal shHj = tempJrg.Where(o => o.Xmlb == 11 || o.Xmlb == 12).Sum(p => ((JrgJsCommon)p.GetShCommon()).Hj);
            Jrg hjxj = new Jrg
            {
                Xmlb = 11,
                Xh = "四",
                Mc = "企业管理费和利润",
                Hj = hj3,
                Zdhj = hj3,
                JsHj = jsHj,
                SsHj = ssHj,
                ShHj = shHj,
                ZjJe = shHj - ssHj
            };
            // The combined row is last and also holds JrgHj, taken from the source's total row, or
            // 0 when there is none.
            lstJrg.Add(hjxj);

            //总计
            hjxj.JrgHj = (DicGcSource[EpDataType.ZaoJia_Gc_Jrg] as IList<ZaoJia_GC_Jrg>).FirstOrDefault(o => o.Xmlb == JrgXmlb.Hjje)?.Hj ?? 0;
            return lstJrg;
        }
    }
}
