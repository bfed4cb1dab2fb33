/*
 * Builds printable Rcjhz row lists from the entries that _Gc.GetJsshDwgcRcjhzMxList() returns,
 * shaped by string codes in filtersId. Each method walks that list and skips entries by RcjLb,
 * RcjLbMx, Dw, IsChaiFen, IsZg and GetIsPrintCl. It builds an Rcjhz row from each remaining entry,
 * sets the products of Sl with Xxj and Dej, and passes the row to GetJsRcjxx before any check that
 * reads the row's settlement values. The kept rows are then sorted by Bh. GetAllRcj and GetTccl
 * group them by RcjLb with subtotal or header rows, while GetCeZscl numbers them in one run and
 * chooses its behaviour from the instance's DataName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.CommonAPI;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement;
using System.Transactions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.JsPrintData
{
    /// <summary>
    /// 静态版：费用汇总打印数据获取器
    /// </summary>
    public partial class JsPrintData_STD
    {
        #region 人材机


        /// <summary>
        /// 获取全部人材机数据
        /// </summary>
        /// <param name="filtersId"></param>
        /// <returns></returns>
        public virtual Object GetAllRcj(ZaoJia_GcBase _Gc, string[] filtersId, Rcjhz RcjBt = null)
        {
            // A null _Gc yields null here, while GetTccl and GetCeZscl return an empty list for
            // the same input, so callers of this method must handle a null result.
            if (_Gc == null)
            {
                return null;
            }
            var isJsfq = _Gc.IsJsfq();

            List<Rcjhz> resultList = new List<Rcjhz>();
            List<Rcjhz> _gclist = new List<Rcjhz>();

            var IList = _Gc.GetJsshDwgcRcjhzMxList();
            bool isRgxj = false;
            bool isCljj = false;
            decimal RgxjHtj = 0, CljjHtj = 0, JxjjHtj = 0, TotleHjHjHtj = 0;
            var IsZGJ = true;
            // Filter code "1" switches the output to grouped mode, with a subtotal row after each
            // RcjLb 1, 2 and 3 block.
            if (filtersId != null && filtersId.Contains("1"))
            {
                isRgxj = true;
                RgxjHtj = 0;
                CljjHtj = 0;
                JxjjHtj = 0;
            }
            isCljj = false;
            bool IsZGCLJJ = false;
            // Code "2" keeps entries whose Dw is "%". Code "5" drops RcjLb 3 entries outside
            // RcjLbMx 6 to 8. Code "8" keeps only rows that come back from GetJsRcjxx with both
            // IsTc and Cytc set. Codes "3", "4" and "6" are read inside the loop.
            if (filtersId != null)
            {
                if (filtersId.Contains("2"))
                {
                    isCljj = true;
                }
                if (filtersId.Contains("5"))
                {
                    IsZGJ = false;
                }
                if (filtersId.Contains("8"))
                {
                    IsZGCLJJ = true;
                }
            }
            // precision is the digit count used when rounding each row's contribution to the
            // subtotals; the rows themselves keep unrounded products.
            int precision = _Gc.GetPrecision("PreZCXhj");
            // i is consumed before the IsZGCLJJ and code "6" checks, so a row dropped there leaves
            // a gap in Xh. Because of the later sort by Bh, Xh values also need not ascend in the
            // output.
            int i = 1;
            foreach (var item in IList)
            {
                // When RcjBt is given, only entries with the same RcjLb are kept, and RcjLbMx must
                // match too unless RcjBt.RcjLbMx is 127, which accepts any RcjLbMx within that
                // RcjLb.
                if (RcjBt != null && !(item.RcjLb == RcjBt.RcjLb && (item.RcjLbMx == RcjBt.RcjLbMx || RcjBt.RcjLbMx == 127)))
                {
                    continue;
                }
                if (item.Dw == "%" && !isCljj)
                {
                    continue;
                }
                // Code "3" drops entries whose Xxj equals Dej, for example Xxj 12.5 with Dej 12.5.
                if (filtersId != null && filtersId.Contains("3") && item.Xxj == item.Dej)
                {
                    continue;
                }
                // Category 2 entries with IsChaiFen set are left out whatever the filters are.
                if (item.RcjLb == 2 && item.IsChaiFen)
                {
                    continue;
                }
                // RcjLb 3 entries with RcjLbMx 6, 7 or 8 appear only with code "4", and the next
                // check removes the other RcjLb 3 entries when code "5" has cleared IsZGJ. With
                // filters {"5"} alone, no RcjLb 3 entry survives.
                if (filtersId == null || !filtersId.Contains("4"))
                {
                    if (item.RcjLb == 3 && (item.RcjLbMx == 6 || item.RcjLbMx == 7 || item.RcjLbMx == 8))
                    {
                        continue;
                    }
                }

                if (item.RcjLb == 3 && !(item.RcjLbMx == 6 || item.RcjLbMx == 7 || item.RcjLbMx == 8))
                {
                    if (!IsZGJ)
                    {
                        continue;
                    }
                }

                // An entry is dropped only when GetIsPrintCl rejects it and _Gc.IsHt() is false;
                // when IsHt() is true, GetIsPrintCl's answer is ignored.
                if (!GetIsPrintCl(item, _Gc) && !_Gc.IsHt())
                {
                    continue;
                }

                // Sl is reset from item.GetSl(_Gc) instead of keeping what AutoCopy set, and all
                // the products below use that value.
                Rcjhz ls1 = item.AutoCopy<ZaoJia_Rcj, Rcjhz>();
                ls1.Sl = item.GetSl(_Gc);

                // Mc and Mc1 both receive Mc2 passed through IOFunc.Decrypt.
                var mc1 = InterfaceAndModel.GlobalZaoJia.IOFunc.Decrypt(item.Mc2);
                ls1.Mc = mc1;
                ls1.Mc1 = mc1;

                //汇总信息
                ls1.XHj = ls1.Sl * ls1.Xxj; //绑定到：序号及名称列的_合价
                // Jchj equals XHj minus DeHj: Sl 10, Xxj 5.2 and Dej 4.8 give XHj 52, DeHj 48 and
                // Jchj 4.
                ls1.DeHj = ls1.Sl * ls1.Dej;
                ls1.Jchj = (ls1.Xxj - ls1.Dej) * ls1.Sl;
                ls1.Xh = i.ToString();
                i++;
                // ls1 goes through GetJsRcjxx before the IsTc, Cytc and XxjCe checks below and
                // before its JsHj, XHjCe and JsSlHtj are added to RcjBt, so those steps see
                // whatever that call sets on the row.
                GetJsRcjxx(_Gc, isJsfq, item, ls1);
                if (IsZGCLJJ)
                {
                    if (!ls1.IsTc || !ls1.Cytc)
                        continue;
                }

                // Code "6" removes rows whose XxjCe is exactly zero after that call.
                if (filtersId != null && filtersId.Contains("6"))
                {
                    if (ls1.XxjCe == 0)
                    {
                        continue;
                    }
                }


                if (isRgxj)
                {
                    if (item.RcjLb == 1)
                    {
                        // Each contribution is rounded before it is summed: Sl 2 with Xxj 1.234 at
                        // precision 2 adds 2.47 rather than 2.468, so a subtotal can differ from
                        // the sum of the rows' XHj.
                        RgxjHtj += (ls1.Sl * ls1.Xxj).Round(precision);
                    }
                    if (item.RcjLb == 2)
                    {
                        CljjHtj += (ls1.Sl * ls1.Xxj).Round(precision);
                    }
                    if (item.RcjLb == 3)
                    {
                        JxjjHtj += (ls1.Sl * ls1.Xxj).Round(precision);
                    }

                    TotleHjHjHtj += (ls1.Sl * ls1.Xxj).Round(precision);
                }

                // RcjBt is the caller's object and is updated in place, so a second call with the
                // same RcjBt adds the same amounts again. Rows are counted here even when their
                // RcjLb is not one of those the grouping below outputs.
                if (RcjBt != null)
                {
                    RcjBt.JsHj = RcjBt.JsHj + ls1.JsHj;
                    RcjBt.XHj = RcjBt.XHj + ls1.XHj;
                    RcjBt.XHjCe = RcjBt.XHjCe + ls1.XHjCe;
                    RcjBt.JsSlHtj = RcjBt.JsSlHtj + ls1.JsSlHtj;
                }
                _gclist.Add(ls1);
            }

            List<Rcjhz> rgrcjlist = new List<Rcjhz>();
            // Sorting by Bh happens once here, and the grouping loops keep that order inside each
            // RcjLb block.
            List<Rcjhz> gcOrderlist = _gclist.OrderBy(o => o.Bh).ToList();
            _gclist = new List<Rcjhz>();
            _gclist = gcOrderlist;
            //人工
            if (isRgxj)
            {

                // In grouped mode the output is RcjLb 1 rows, then a 人工小计 row carrying RgxjHtj,
                // then RcjLb 2 rows and 材料小计, then RcjLb 3 rows and 机械小计. The three subtotal rows
                // appear even when their block is empty.
                foreach (var rgrcj in _gclist)
                {
                    if (rgrcj.RcjLb == 1)
                    {
                        resultList.Add(rgrcj);
                    }
                }
                Rcjhz HtjRg = new Rcjhz();
                HtjRg.Mc1 = "人工小计";
                HtjRg.Dw = "元";
                HtjRg.XHj = RgxjHtj;
                resultList.Add(HtjRg);

                foreach (var rgrcj in _gclist)
                {
                    if (rgrcj.RcjLb == 2)
                    {
                        resultList.Add(rgrcj);
                    }
                }
                Rcjhz HtjCl = new Rcjhz();
                HtjCl.Mc1 = "材料小计";
                HtjCl.Dw = "元";
                HtjCl.XHj = CljjHtj;
                resultList.Add(HtjCl);

                foreach (var rgrcj in _gclist)
                {
                    if (rgrcj.RcjLb == 3)
                    {
                        resultList.Add(rgrcj);
                    }
                }

                Rcjhz HtjJx = new Rcjhz();
                HtjJx.Mc1 = "机械小计";
                HtjJx.Dw = "元";
                HtjJx.XHj = JxjjHtj;
                resultList.Add(HtjJx);
            }
            else
            {
                // Without code "1", the same three blocks are emitted with no subtotal rows; in
                // both modes, rows whose RcjLb is not 1, 2 or 3 are dropped from the result.
                foreach (var item in _gclist)
                {
                    if (item.RcjLb == 1)
                    {
                        resultList.Add(item);
                    }
                }
                foreach (var rgrcj in _gclist)
                {
                    if (rgrcj.RcjLb == 2)
                    {
                        resultList.Add(rgrcj);
                    }
                }
                foreach (var rgrcj in _gclist)
                {
                    if (rgrcj.RcjLb == 3)
                    {
                        resultList.Add(rgrcj);
                    }
                }
            }



            return resultList;
        }

        /// <summary>
        /// 获取调差人材机
        /// </summary>
        /// <param name="filtersId"></param>
        /// <returns></returns>
        public virtual Object GetTccl(ZaoJia_GcBase _Gc, string[] filtersId)
        {

            List<Rcjhz> resultList = new List<Rcjhz>();
            List<Rcjhz> _gclist = new List<Rcjhz>();
            // These totals, filled in the loop, become the section header values. Category 2 is
            // split by IsZg into ceHjCl and ceClZgHj so that the headers can either merge or
            // separate them.
            decimal ceHjRg = 0; decimal ceHjCl = 0; decimal ceClZgHj = 0; decimal ceHjJx = 0;
            if (_Gc == null)
            {
                return resultList;
            }
            int precision = _Gc.GetPrecision("PreZCXhj");


            var isJsfq = _Gc.IsJsfq();
            bool isSUMHJ = false;
            bool IsZGJ = true;
            var IList = _Gc.GetJsshDwgcRcjhzMxList();
            if (IList == null)
            {
                return resultList;
            }



            Rcjhz ls1 = new Rcjhz();
            // Code "5" drops rows with zero XHjCe and names the headers without the 价差 suffix.
            // Code "6" clears IsZGJ, which folds IsZg material rows into the second section and
            // removes the third.
            if (filtersId != null)
            {
                if (filtersId.Contains("5"))
                {
                    isSUMHJ = true;
                }
                if (filtersId.Contains("6"))
                {
                    IsZGJ = false;
                }
            }
            foreach (var item in IList)
            {
                // Only entries whose GetJsDwgcCommon(_Gc) result has IsTc set are considered;
                // unlike GetAllRcj, nothing here filters on Dw or RcjLbMx.
                if (item.GetJsDwgcCommon(_Gc).IsTc == false)
                {
                    continue;
                }
                if (item.RcjLb == 2 && item.IsChaiFen)
                {
                    continue;
                }
                if (!GetIsPrintCl(item, _Gc) && !_Gc.IsHt())
                {
                    continue;
                }

                // ls1 is reassigned to a fresh Rcjhz on each pass, so each _gclist entry is its
                // own object even though the variable is reused for the header rows below.
                ls1 = item.AutoCopy<ZaoJia_Rcj, Rcjhz>();
                ls1.Sl = item.GetSl(_Gc);
                var mc1 = InterfaceAndModel.GlobalZaoJia.IOFunc.Decrypt(item.Mc2);
                ls1.Mc = mc1;
                ls1.Mc1 = mc1;

                //汇总信息
                ls1.XHj = ls1.Sl * ls1.Xxj; //绑定到：序号及名称列的_合价
                ls1.DeHj = ls1.Sl * ls1.Dej;
                ls1.Jchj = (ls1.Xxj - ls1.Dej) * ls1.Sl;

                GetJsRcjxx(_Gc, isJsfq, item, ls1);
                if (isSUMHJ)
                {
                    if (ls1.XHjCe == 0)
                    {
                        continue;
                    }
                }

                {
                    // Each row that passes the checks adds its XHjCe to one bucket chosen by RcjLb
                    // and IsZg and goes into _gclist. Rows with other RcjLb values reach _gclist,
                    // but no section below outputs them.
                    if (item.RcjLb == 1)
                    {
                        ceHjRg = ceHjRg + (ls1.XHjCe);
                    }
                    if (item.RcjLb == 2 && item.IsZg == false)
                    {
                        ceHjCl = ceHjCl + (ls1.XHjCe);
                    }
                    if (item.RcjLb == 2 && item.IsZg == true)
                    {
                        ceClZgHj = ceClZgHj + (ls1.XHjCe);
                    }
                    if (item.RcjLb == 3)
                    {
                        ceHjJx = ceHjJx + (ls1.XHjCe);
                    }
                    _gclist.Add(ls1);
                }
            }

            List<Rcjhz> gcOrderlist = _gclist.OrderBy(o => o.Bh).ToList();
            _gclist = new List<Rcjhz>();
            _gclist = gcOrderlist;
            // xh restarts at 1 for each section and overwrites the rows' Xh, so the numbering
            // follows Bh order within a section.
            Int32 xh = 1;
            // Sections are emitted only for the codes present, so a null filtersId gives an empty
            // result even though the loop ran.
            if (filtersId != null)
            {
                if (filtersId.Contains("1"))
                {
                    ls1 = new Rcjhz();
                    ls1.Xh = "一";
                    ls1.Mc1 = (isSUMHJ) ? "人工" : "人工价差";
                    // Header rows carry RcjLb 99, which no section loop matches, so a header is
                    // never picked up as a detail row.
                    ls1.RcjLb = 99;
                    ls1.XHjCe = ceHjRg;
                    resultList.Add(ls1);
                    xh = 1;
                    foreach (var rgrcj in _gclist)
                    {
                        if (rgrcj.RcjLb == 1)
                        {
                            rgrcj.Xh = xh.ToString();
                            xh++;
                            resultList.Add(rgrcj);
                        }
                    }
                }

                if (filtersId.Contains("2"))
                {
                    ls1 = new Rcjhz();
                    ls1.Xh = "二";
                    ls1.Mc1 = (isSUMHJ) ? "材料" : "材料价差";
                    ls1.RcjLb = 99;
                    // With code "6", the header covers both IsZg and non-IsZg material: ceHjCl 100
                    // and ceClZgHj 30 give 130. Otherwise it shows 100, and the 30 goes to the
                    // third section.
                    if (!IsZGJ)
                    {
                        ls1.XHjCe = ceHjCl + ceClZgHj;
                    }
                    else
                    {
                        ls1.XHjCe = ceHjCl;
                    }
                    resultList.Add(ls1);
                    xh = 1;
                    foreach (var rgrcj in _gclist)
                    {
                        if (rgrcj.RcjLb == 2)
                        {
                            // An IsZg row is listed here only when IsZGJ is false; otherwise it
                            // belongs to the third section.
                            if (!(rgrcj.IsZg == true && IsZGJ == true))
                            {
                                rgrcj.Xh = xh.ToString();
                                xh++;
                                resultList.Add(rgrcj);
                            }
                        }
                    }
                }

                // The third section needs both code "3" and IsZGJ, so code "6" suppresses it even
                // when "3" is present.
                if (filtersId.Contains("3") && IsZGJ)
                {
                    ls1 = new Rcjhz();
                    ls1.Xh = "三";
                    ls1.Mc1 = (isSUMHJ) ? "暂估材料" : "暂估材料价差";
                    ls1.RcjLb = 99;
                    ls1.XHjCe = ceClZgHj;
                    resultList.Add(ls1);
                    xh = 1;
                    foreach (var rgrcj in _gclist)
                    {
                        if (rgrcj.RcjLb == 2)
                        {
                            if (rgrcj.IsZg == true)
                            {
                                rgrcj.Xh = xh.ToString();
                                xh++;
                                resultList.Add(rgrcj);
                            }
                        }
                    }
                }

                if (filtersId.Contains("4"))
                {
                    ls1 = new Rcjhz();
                    // The machine header is numbered 四 normally but 三 under code "6", because the
                    // third section is skipped then. With codes {"1","4"} it is still 四, so the
                    // labels skip 二 and 三.
                    ls1.Xh = (IsZGJ) ? "四" : "三";
                    ls1.Mc1 = (isSUMHJ) ? "机械" : "机械价差";
                    ls1.RcjLb = 99;
                    ls1.XHjCe = ceHjJx;
                    resultList.Add(ls1);
                    xh = 1;
                    foreach (var rgrcj in _gclist)
                    {
                        if (rgrcj.RcjLb == 3)
                        {
                            rgrcj.Xh = xh.ToString();
                            xh++;
                            resultList.Add(rgrcj);
                        }
                    }
                }
            }



            return resultList;
        }





        /// <summary>
        /// 获取调差材料
        /// </summary>
        /// <param name="filtersId"></param>
        /// <returns></returns>
        public Object GetCeZscl(ZaoJia_GcBase _Gc, string[] filtersId)
        {
            // The early exits return this empty list; the filled list returned at the end is
            // _gclist, and filtersId is never read.
            List<Rcjhz> resultList = new List<Rcjhz>();
            List<Rcjhz> _gclist = new List<Rcjhz>();
            decimal ceHjCg = 0;
            decimal ceHjZg = 0;

            // The same method serves two DataName values with opposite conditions on
            // RcjTzfs<Byte>("CLTC"): "JsCecl" yields nothing when it is 3, and "JsZscl" yields
            // nothing unless it is 3. Any other DataName skips both checks.
            if (this.DataName.Equals("JsCecl"))
            {
                if (_Gc?.RcjTzfs<Byte>("CLTC") == 3)
                    return resultList;

            }

            if (this.DataName.Equals("JsZscl"))
            {
                // With a null _Gc the ?. comparison is false, so "JsZscl" returns empty here,
                // while "JsCecl" goes on to the null check below.
                if (!(_Gc?.RcjTzfs<Byte>("CLTC") == 3))
                    return resultList;
            }

            if (_Gc == null)
            {
                return resultList;
            }
            int precision = _Gc.GetPrecision("PreZCXhj");
            var isJsfq = _Gc.IsJsfq();

            var IList = _Gc.GetJsshDwgcRcjhzMxList();
            if (IList == null)
            {
                return resultList;
            }
            Rcjhz ls1 = new Rcjhz();



            foreach (var item in IList)
            {

                #region 汇总
                // Only RcjLb 2 entries that have IsTc set, a Dw other than "%", no IsChaiFen,
                // acceptance by GetIsPrintCl and no IsZg reach the copy. Here IsHt() does not
                // override GetIsPrintCl as it does in the other two methods.
                if (item.GetJsDwgcCommon(_Gc).IsTc == false)
                {
                    continue;
                }
                if (item.RcjLb != 2)
                {
                    continue;
                }
                if (item.Dw == "%")
                {
                    continue;
                }
                if (item.IsChaiFen)
                {
                    continue;
                }
                if (item.Dw != "%")
                {
                    if (!GetIsPrintCl(item, _Gc))
                        continue;
                }
                if (item.IsZg)
                {
                    continue;
                }

                ls1 = item.AutoCopy<ZaoJia_Rcj, Rcjhz>();
                ls1.Sl = item.GetSl(_Gc);
                var mc1 = InterfaceAndModel.GlobalZaoJia.IOFunc.Decrypt(item.Mc2);
                ls1.Mc = mc1;
                ls1.Mc1 = mc1;

                //汇总信息
                ls1.XHj = ls1.Sl * ls1.Xxj; //绑定到：序号及名称列的_合价
                ls1.DeHj = ls1.Sl * ls1.Dej;
                ls1.Jchj = (ls1.Xxj - ls1.Dej) * ls1.Sl;

                //调整项目
                GetJsRcjxx(_Gc, isJsfq, item, ls1);
                #endregion

                if (!item.IsZg)
                {
                    ceHjCg += ls1.XHjCe;
                }

                if (item.IsZg)
                {
                    ceHjZg += ls1.XHjCe;
                }

                _gclist.Add(ls1);

            }

            Int32 xh = 1;
            // Rows are sorted by Bh and then numbered 1, 2, 3 in that order, so Xh here has no
            // gaps, unlike GetAllRcj.
            _gclist = _gclist.OrderBy(o => o.Bh).ToList();
            _gclist.ForEach(o =>
            {
                o.Xh = xh++.ToString();
            });
            return _gclist;
        }

        #endregion

    }
}
