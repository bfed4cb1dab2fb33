/*
 * Builds the row lists for a resource summary report that sets Ss figures against Sh figures.
 * GetRcjhzBt creates one header row per category picked by the filter ids. For each report source
 * named "AllRcj" under "RcjhzBt", it calls GetAllRcj with that header. GetAllRcj filters the
 * project's resource detail list, passes each kept row through GetShRcjxx, works out its surcharge
 * shares and adds its totals into the header. The header sums are written during GetAllRcj, so the
 * subtotal row that GetRcjhzBt appends afterwards depends on that call coming first. GetShJrgxx
 * and GetIsPrintCl are per-item helpers used on their own.
 */
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.ShPrintData
{
    public abstract partial class AbsShPrintData_STD
    {
        /// <summary>
        /// 获取审核单位工程信息
        /// </summary>
        /// <param name="_Gc"></param>
        /// <param name="rcj"></param>
        /// <returns></returns>
        public virtual Jrg GetShJrgxx(ZaoJia_GcBase _Gc, ZaoJia_GC_Jrg rcj)
        {
            // Properties with matching names are copied first, and then the Ss and Sh values are
            // set from the item's two common records, overriding anything the copy brought over.
            Jrg item = rcj.AutoCopy<ZaoJia_GC_Jrg, Jrg>();

            item.Zdhj = rcj.Hj;
            item.SsSl = rcj.GetSsCommon().Sl;
            item.ShSl = rcj.GetShCommon().Sl;
            item.SsDj = rcj.GetSsCommon().Dj;
            item.ShDj = rcj.GetShCommon().Dj;
            item.SsHj = rcj.GetSsCommon().Hj;
            item.ShHj = rcj.GetShCommon().Hj;
            // The change amount is Sh total minus Ss total, so a reduction is negative; for
            // example Ss 1200 and Sh 1000 give -200.
            item.ZjJe = item.ShHj - item.SsHj;
            item.ZjSm = rcj.GetShCommon().ZjSm;
            return item;
        }
        /// <summary>
        /// 人材机汇总表头
        /// </summary>
        /// <param name="_Gc"></param>
        /// <returns></returns>
        public virtual object GetRcjhzBt(ZaoJia_GcBase _Gc, string[] filtersId)
        {
            // Without filters the report has three header rows, and each one matches every RcjLbMx
            // of its RcjLb.
            List<Rcjhz> listdata = new List<Rcjhz>();
            List<string> arr = new List<string> { "人工", "材料", "机械" };
            bool isZCXsy = false;
            bool isChaifen = false;
            bool isMaterialBuild = false;
            // Filter "1" switches to the five-row layout. Filter "2" appends a subtotal after
            // every header. Filter "3" appends one only after headers that received detail rows.
            if (filtersId != null && filtersId.Any())
            {
                if (filtersId.Contains("1"))
                {
                    arr = new List<string> { "人工", "材料", "机械", "主材", "设备" };
                    isZCXsy = true;
                }
                if (filtersId.Contains("2"))
                {
                    isChaifen = true;
                }
                if (filtersId.Contains("3"))
                {
                    isMaterialBuild = true;
                }
            }
            for (int i = 0; i < arr.Count; i++)
            {
                Rcjhz item = new Rcjhz();
                // A RcjLbMx of 127 acts as a wildcard in GetAllRcj, where a header with 127 takes
                // every subcategory of its RcjLb. In the five-row layout the first two headers use
                // RcjLbMx 0 instead, so they take only subcategory 0.
                if (i == 0 && !isZCXsy)
                {
                    item.Xh = "一";
                    item.RcjLb = 1;
                    item.RcjLbMx = 127;
                }
                if (i == 1 && !isZCXsy)
                {
                    item.Xh = "二";
                    item.RcjLb = 2;
                    item.RcjLbMx = 127;
                }
                if (i == 2 && !isZCXsy)
                {
                    item.Xh = "三";
                    item.RcjLb = 3;
                    item.RcjLbMx = 127;
                }
                if (i == 0 && isZCXsy)
                {
                    item.Xh = "一";
                    item.RcjLb = 1;
                    item.RcjLbMx = 0;
                }
                if (i == 1 && isZCXsy)
                {
                    item.Xh = "二";
                    item.RcjLb = 2;
                    item.RcjLbMx = 0;
                }
                if (i == 2 && isZCXsy)
                {
                    item.Xh = "三";
                    item.RcjLb = 3;
                    item.RcjLbMx = 127;
                }
                // The fourth and fifth headers reuse RcjLb 2 with RcjLbMx 1 and 2, which splits
                // RcjLb 2 across three headers; for example, a resource with RcjLb 2 and RcjLbMx 1
                // lands under the fourth header.
                if (i == 3 && isZCXsy)
                {
                    item.Xh = "四";
                    item.RcjLb = 2;
                    item.RcjLbMx = 1;
                }
                if (i == 4 && isZCXsy)
                {
                    item.Xh = "五";
                    item.RcjLb = 2;
                    item.RcjLbMx = 2;
                }
                // The display name and the category label both come from the same entry in arr, so
                // the subtotal row can carry the category through Leibie.
                item.Mc1 = arr[i];
                item.Leibie = arr[i];
                item.Bz = "";
                // Each matching source has its Filters string split on ';', and a null Filters
                // becomes an empty array. GetAllRcj both returns the detail rows and adds their
                // totals into item.
                foreach (var x in ListReportSources.Where(o => o.ParentDataName == "RcjhzBt"))
                {
                    string[] filter = x.Filters == null ? new string[0] : x.Filters.Split(';');
                    if (x.DataName == "AllRcj")
                    {
                        item.AllRcj = GetAllRcj(_Gc, filter, item);
                    }
                }
                listdata.Add(item);
                //材料打印小计
                if (isChaifen || (isMaterialBuild && item.AllRcj != null && (item.AllRcj as List<Rcjhz>).Count > 0))
                {
                    // The subtotal copies the sums that GetAllRcj has already accumulated on the
                    // header. AllRcj is left null so the subtotal brings no nested rows of its
                    // own.
                    Rcjhz xj = new Rcjhz();
                    xj.Mc1 = "小计";
                    xj.Leibie = item.Leibie;
                    xj.XHj = item.XHj;
                    xj.XHjCe = item.XHjCe;
                    xj.SsXHj = item.SsXHj;
                    xj.ShXHj = item.ShXHj;
                    xj.SsXHjCe = item.SsXHjCe;
                    xj.ShXHjCe = item.ShXHjCe;
                    xj.SsJcGf = item.SsJcGf;
                    xj.ShJcGf = item.ShJcGf;
                    xj.SsJcSj = item.SsJcSj;
                    xj.ShJcSj = item.ShJcSj;
                    xj.ZjJe = item.ZjJe;
                    xj.AllRcj = null;
                    listdata.Add(xj);
                }

            }


            return listdata;
        }
        /// <summary>
        /// 获取工料机数据
        /// </summary>
        /// <param name="_Gc"></param>
        /// <param name="filtersId">过滤参数</param>
        /// <param name="RcjBt">人材机分类标头</param>
        /// <returns></returns>
        public virtual object GetAllRcj(ZaoJia_GcBase _Gc, string[] filtersId, Rcjhz RcjBt = null)
        {
            // With no project this returns null, so the header's AllRcj is null and the filter "3"
            // subtotal is not added.
            if (_Gc == null)
            {
                return null;
            }
            bool IsJsfq = _Gc.IsJsfq();
            List<Rcjhz> listdata = new List<Rcjhz>();
            List<Rcjhz> listdatac = new List<Rcjhz>();
            ListEx<ZaoJia_Rcj> dwgcrcjMxList = _Gc.GetJsshDwgcRcjhzMxList();
            bool isRengong = false;
            bool isCailiao = false;
            decimal rengongXhj = 0;
            decimal cailiaoXhj = 0;
            decimal jixieXhj = 0;
            decimal xjXhj = 0;
            bool istybj = true;
            bool isQsjc = false;
            // Filter ids used here: "1" adds category subtotal rows, "2" keeps rows with unit "%",
            // "3" drops rows whose Xxj equals Dej, "4" keeps RcjLb 3 rows with RcjLbMx 6, 7 or 8,
            // "5" drops the other RcjLb 3 rows, and "7" keeps split RcjLb 2 rows.
            if (filtersId != null)
            {
                if (filtersId.Contains("1"))
                {
                    isRengong = true;
                    rengongXhj = 0;
                    cailiaoXhj = 0;
                    jixieXhj = 0;
                }
            }
            isCailiao = false;
            if (filtersId != null)
            {
                if (filtersId.Contains("2"))
                {
                    isCailiao = true;
                }
                if (filtersId.Contains("5"))
                {
                    istybj = false;
                }
                if (filtersId.Contains("7"))
                {
                    isQsjc = true;
                }
            }
            // This precision applies only to the per-category subtotals, and it is applied to each
            // row's amount before that amount is added.
            int xiaoshuweishu = _Gc.GetPrecision("PreZCXhj");

            int j = 1;

            var dwhz = _Gc.GcData(EpDataType.Dwhz, false) as ListEx<ZaoJia_GC_Dwhz>;
            // The percentage rates of the Dwhz rows with Xmlb "4.1.*", "4.2" and "4.3" are summed
            // and divided by 100. For example, rates of 3 and 1.5 give 0.045. The rate from Xmlb
            // "5" is taken the same way, separately for the Ss and Sh sides.
            decimal jc_fbfx_j = dwhz.Where(o => o.Xmlb.StartsWith("4.1.") || o.Xmlb == "4.2" || o.Xmlb == "4.3").Sum(p => (p.GetSsCommon() as DwhzJsCommon).Fl) / 100;
            decimal jc_qt_j = dwhz.FirstOrDefault(o => o.Xmlb == "5").GetSsCommon().Fl / 100;
            decimal jc_fbfx_s = dwhz.Where(o => o.Xmlb.StartsWith("4.1.") || o.Xmlb == "4.2" || o.Xmlb == "4.3").Sum(p => (p.GetShCommon() as DwhzJsCommon).Fl) / 100;
            decimal jc_qt_s = dwhz.FirstOrDefault(o => o.Xmlb == "5").GetShCommon().Fl / 100;
            foreach (var rcj in dwgcrcjMxList)
            {
                // When a header is given, a row must have the same RcjLb and either the same
                // RcjLbMx or a header RcjLbMx of 127. With no header, every row passes this check.
                if (RcjBt == null || (rcj.RcjLb == RcjBt.RcjLb && (rcj.RcjLbMx == RcjBt.RcjLbMx || RcjBt.RcjLbMx == 127)))
                {


                    //自动过滤台班机械
                    if (rcj.Dw == "%" && !isCailiao)
                    {
                        continue;
                    }
                    if (filtersId != null)
                    {
                        if (filtersId.Contains("3") && rcj.Xxj == rcj.Dej)
                        {
                            continue;
                        }
                    }

                    // RcjLb 2 rows marked IsChaiFen are left out unless filter "7" is given.
                    if (rcj.RcjLb == 2 && rcj.IsChaiFen && !isQsjc)
                    {
                        continue;
                    }

                    if ((filtersId == null || !filtersId.Contains("4")) && rcj.RcjLb == 3 && (rcj.RcjLbMx == 6 || rcj.RcjLbMx == 7 || rcj.RcjLbMx == 8))
                    {
                        continue;
                    }
                    //过滤机械上的人工
                    if (rcj.RcjLb == 3 && rcj.RcjLbMx != 6 && rcj.RcjLbMx != 7 && rcj.RcjLbMx != 8 && !istybj)
                    {
                        continue;
                    }
                    // A row is listed if its own print flag is set, or in every case when the
                    // project reports IsHt.
                    if (GetIsPrintCl(rcj, _Gc) || _Gc.IsHt())
                    {
                        // Sl is recomputed through GetSl instead of being taken from the copy, and
                        // the displayed name is the decrypted Mc2.
                        Rcjhz item = rcj.AutoCopy<ZaoJia_Rcj, Rcjhz>();
                        item.Sl = rcj.GetSl(_Gc);
                        var mc = GlobalZaoJia.IOFunc.Decrypt(rcj.Mc2);
                        item.Mc = mc;
                        item.Mc1 = mc;
                        //处理人材机名称，为编制区分显示
                        item.XHj = item.Sl * item.Xxj;
                        item.DeHj = item.Sl * item.Dej;
                        item.Jchj = (item.Xxj - item.Dej) * item.Sl;
                        //价差按工料机价格汇总计算
                        item.Xh = j.ToString();
                        j++;
                        // This call runs before the lines below that read item.ZjJc, SsQf and
                        // ShQf.
                        GetShRcjxx(_Gc, IsJsfq, rcj, item);
                        // The Ss surcharges are skipped when the state is 双不变. Otherwise the Gf
                        // share applies only when SsQf contains "规费". For example, ZjJc 100 with
                        // rates 0.045 and 0.09 gives SsJcGf 4.5 and SsJcSj (100 + 4.5) × 0.09 =
                        // 9.405.
                        if (rcj.GetRcjDbShState(_Gc.GId, _Gc.IsDbSh()) != EnumDbShState.双不变)
                        {
                            if (item.SsQf.Contains("规费"))
                            {
                                item.SsJcGf = item.ZjJc * jc_fbfx_j;
                            }
                            item.SsJcSj = (item.ZjJc + item.SsJcGf) * jc_qt_j;
                        }
                        // The Sh side follows the same formula with the Sh rates, and it is
                        // skipped when the state is 单审核不变.
                        if (rcj.GetRcjDbShState(_Gc.GId, _Gc.IsDbSh()) != EnumDbShState.单审核不变)
                        {
                            if (item.ShQf.Contains("规费"))
                            {
                                item.ShJcGf = item.ZjJc * jc_fbfx_s;
                            }
                            item.ShJcSj = (item.ZjJc + item.ShJcGf) * jc_qt_s;
                        }
                        // Each row's amount is rounded before it is added, so a subtotal is the
                        // sum of rounded amounts. For example, 1.004 + 1.004 at two places gives
                        // 2.00, not the 2.01 that rounding the unrounded sum would give.
                        if (isRengong)
                        {
                            if (rcj.RcjLb == 1)
                            {
                                rengongXhj += ((item.Sl * item.Xxj).Round(xiaoshuweishu));

                            }
                            if (rcj.RcjLb == 2)
                            {
                                cailiaoXhj += ((item.Sl * item.Xxj).Round(xiaoshuweishu));

                            }
                            if (rcj.RcjLb == 3)
                            {
                                jixieXhj += ((item.Sl * item.Xxj).Round(xiaoshuweishu));

                            }
                            xjXhj += ((item.Sl * item.Xxj).Round(xiaoshuweishu));
                        }
                        // The header receives unrounded totals, and GetRcjhzBt copies these into
                        // its subtotal row.
                        if (RcjBt != null)
                        {
                            RcjBt.XHj += item.XHj;
                            RcjBt.XHjCe += item.XHjCe;
                            RcjBt.SsXHj += item.SsXHj;
                            RcjBt.ShXHj += item.ShXHj;
                            RcjBt.SsXHjCe += item.SsXHjCe;
                            RcjBt.ShXHjCe += item.ShXHjCe;
                            RcjBt.SsJcGf += item.SsJcGf;
                            RcjBt.ShJcGf += item.ShJcGf;
                            RcjBt.SsJcSj += item.SsJcSj;
                            RcjBt.ShJcSj += item.ShJcSj;
                            RcjBt.ZjJe += item.ZjJe;
                        }
                        listdatac.Add(item);
                    }
                }
            }
            // The rows are sorted by Bh, and rows with equal Bh keep their list order because
            // OrderBy is stable.
            var sss = listdatac.OrderBy(o => o.Bh).ToList();
            listdatac = new List<Rcjhz>();
            listdatac = sss;
            // The output is regrouped as RcjLb 1, then 2, then 3, with a subtotal row in 元 after
            // each group. Rows with any other RcjLb do not appear in the result.
            if (isRengong)
            {
                foreach (var x in listdatac)
                {
                    if (x.RcjLb == 1)
                    {
                        listdata.Add(x);
                    }
                }
                Rcjhz AA1 = new Rcjhz();
                AA1.Mc1 = "人工小计";
                AA1.Dw = "元";
                AA1.XHj = rengongXhj;
                listdata.Add(AA1);
                foreach (var x in listdatac)
                {
                    if (x.RcjLb == 2)
                    {
                        listdata.Add(x);
                    }
                }
                AA1 = new Rcjhz();
                AA1.Mc1 = "材料小计";
                AA1.Dw = "元";
                AA1.XHj = cailiaoXhj;
                listdata.Add(AA1);
                foreach (var x in listdatac)
                {
                    if (x.RcjLb == 3)
                    {
                        listdata.Add(x);
                    }
                }
                AA1 = new Rcjhz();
                AA1.Mc1 = "机械小计";
                AA1.Dw = "元";
                AA1.XHj = jixieXhj;
                listdata.Add(AA1);
            }
            else
            {
                // The same grouping is used here without the subtotal rows.
                foreach (var x in listdatac)
                {
                    if (x.RcjLb == 1)
                    {
                        listdata.Add(x);
                    }
                }
                foreach (var x in listdatac)
                {
                    if (x.RcjLb == 2)
                    {
                        listdata.Add(x);
                    }
                }
                foreach (var x in listdatac)
                {
                    if (x.RcjLb == 3)
                    {
                        listdata.Add(x);
                    }
                }
            }
            return listdata;
        }
        /// <summary>
        /// 获取打印打控制是否打印分发出去的材料
        /// </summary>
        /// <param name="xmrcj"></param>
        /// <returns></returns>
        public virtual bool GetIsPrintCl(ZaoJia_Rcj xmrcj, ZaoJia_GcBase _Gc)
        {
            // A null row is not printed; otherwise the row's own IsPrint flag decides.
            if (xmrcj == null)
            {
                return false;
            }
            return xmrcj.IsPrint;
        }
    }
}
