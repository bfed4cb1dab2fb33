/*
 * Builds the row lists for several printed report sections from one project's resource and fee
 * records. Each public getter reads its source, either the project's detail list or the
 * DicGcSource dictionary keyed by EpDataType. It copies each accepted record into a print model,
 * fills the computed amounts and returns the list as object. GetZc and GetJgcl pass every row to a
 * virtual helper, GetJsRcjxx or GetJsZbclRcjxx, that fills the settlement fields one of two ways
 * depending on IsJsfq, so a subclass can override that step. The filtersId codes switch filtering
 * and extra rows on.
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
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.JsPrintData
{
    public partial class JsPrintData_STD
    {
        /// <summary>
        /// 造价_汇总
        /// </summary>
        /// <param name="_Gc"></param>
        /// <param name="filtersId"></param>
        /// <returns></returns>
        public object GetZc(ZaoJia_GcBase _Gc, string[] filtersId)
        {
            // An empty list, not null, is returned when either argument is null.
            var lstdata = new List<Rcjhz>();

            if (_Gc == null || filtersId == null)
            {
                return lstdata;
            }
            var isfq = _Gc.IsJsfq();
            var PreZcj = _Gc.GetPrecision("PreZCXhj");
            var lstrcj = _Gc.GetJsshDwgcRcjhzMxList();

            // 是否计算主材

            bool iscaculatezc = false;
            decimal zchj = default;
            decimal xhj = default;

            // WJBHFF is read from the first project tree node. Code "1" sets isjs only when it
            // equals "0", and code "2" sets isjg only when it is non-null and not "0", so at most
            // one of the two can be true.
            string wjbhff = GlobalZaoJia.ZaoJiaData[_Gc.ProjectGcGuid].LstXmTree[0].GetValue("XMGK", "WJBHFF");

            bool isjs = default;

            bool isjg = default;
            if (filtersId.Length > 0)
            {
                if (filtersId.Contains("1") && wjbhff != null && wjbhff == "0")
                {
                    isjs = true;
                }

                if (filtersId.Contains("2") && wjbhff != null && wjbhff != "0")
                {
                    isjg = true;
                }

                // Code "3" makes the loop accumulate the main material and consumption totals and
                // append a total row at the end.
                if (filtersId.Contains("3"))
                {
                    iscaculatezc = true;
                    zchj = 0;
                }
            }

            foreach (var rcj in lstrcj)
            {
                // Only records with RcjLb 2 and RcjLbMx 1 are considered; of these, rows with unit
                // "%" and split rows (IsChaiFen) are dropped.
                if (rcj.RcjLb == 2 && rcj.RcjLbMx == 1)
                {
                    Rcjhz rcjhz = rcj.AutoCopy<ZaoJia_Rcj, Rcjhz>();

                    if (rcj.Dw != "%" && rcj.IsChaiFen == false)
                    {
                        // When either isjs or isjg is set, only records with IsCetz pass; with
                        // neither set, every remaining record passes.
                        if (isjs == false || rcj.IsCetz == true)
                        {
                            if (isjg == false || rcj.IsCetz == true)
                            {
                                rcjhz.Mc1 = GlobalZaoJia.IOFunc.Decrypt(rcj.Mc2);
                                rcjhz.Mc = GlobalZaoJia.IOFunc.Decrypt(rcj.Mc2);
                                rcjhz.Sl = rcj.GetSl(_Gc);

                                // Differences are taken from the rounded amounts, e.g. Sl 10, Xxj
                                // 12.5, Dej 10 gives XHj 125, DeHj 100, Cjhj and Jchj 25, and Dwjc
                                // 2.5 per unit.
                                rcjhz.Dwjc = rcjhz.Xxj - rcjhz.Dej;
                                rcjhz.XHj = rcjhz.Sl * rcjhz.Xxj;
                                rcjhz.XHj = (rcjhz.Sl * rcjhz.Xxj).Round(PreZcj);
                                rcjhz.DeHj = (rcjhz.Sl * rcjhz.Dej).Round(PreZcj);
                                rcjhz.Cjhj = rcjhz.XHj - rcjhz.DeHj;
                                rcjhz.Jchj = rcjhz.XHj - rcjhz.DeHj;

                                // Settlement fields are filled before the mark and material
                                // amount, which read only fields copied from the record.
                                GetJsRcjxx(_Gc, isfq, rcj, rcjhz);

                                if (rcjhz.IsZg)
                                {
                                    rcjhz.ZgJgBz = "暂";
                                }

                                // IsJg is checked after IsZg, so a record flagged both gets the
                                // "甲" mark.
                                if (rcjhz.IsJg)
                                {
                                    rcjhz.ZgJgBz = "甲";
                                }

                                // ZcHj is not rounded, unlike XHj; the totals add up ZcHj and XHj
                                // of accepted rows only.
                                rcjhz.ZcHj = rcjhz.Sl * rcjhz.Zcf;
                                if (iscaculatezc == true)
                                {
                                    zchj += rcjhz.ZcHj;
                                    xhj += rcjhz.XHj;
                                }

                                lstdata.Add(rcjhz);
                            }
                        }
                    }
                }
            }

            // The list is sorted by Bh before the total row is appended, so the total always stays
            // last.
            var sortData = lstdata.OrderBy(o => o.Bh).ToList();
            lstdata = sortData;

            if (iscaculatezc == true)
            {
                // The total row carries only Mc1, ZcHj and XHj; every other field keeps its
                // default.
                Rcjhz zchjdata = new Rcjhz();
                zchjdata.Mc1 = "主材合计";
                zchjdata.ZcHj = zchj;
                zchjdata.XHj = xhj;
                lstdata.Add(zchjdata);
            }

            return lstdata;
        }

        /// <summary>
        /// 工程造价信息-甲供材料材料费
        /// </summary>
        /// <param name="_Gc"></param>
        /// <param name="filtersId"></param>
        /// <returns></returns>
        public virtual object GetJgcl(ZaoJia_GcBase _Gc, string[] filtersId)
        {
            var list = new List<Zbcl>();
            if (_Gc == null)
            {
                return list;
            }
            var isfq = _Gc.IsJsfq();
            // Materials come from the RCJZC source and are kept only when their LstRefGId contains
            // this project's GId.
            var datas = DicGcSource[EpDataType.RCJZC] as ListEx<ZaoJia_Rcj>;
            var rcjList = datas?.Where(o => o.LstRefGId?.Contains(_Gc.GId) == true).ToList();

            int xh = 1;
            foreach (var rcj in rcjList)
            {
                if (rcj.IsJsJg(_Gc))
                {
                    Zbcl data = new Zbcl();
                    data = rcj.CopyAttribute(data);
                    data.Xh = (xh++).ToString();

                    data.Dj = rcj.Xxj;
                    // Quantity is the sum of the DicRefSl values, zero when that dictionary is
                    // null.
                    data.Sl = rcj.DicRefSl?.Sum(o => o.Value) ?? decimal.Zero;

                    if (data.Sl != decimal.Zero || !_Gc.IsHt()) //合同清单则不显示不存在的工程量
                    {
                        data.Mc1 = data.Mc = GlobalZaoJia.IOFunc.Decrypt(rcj.Mc2);
                        // Amount uses the copied Xxj rounded to two places, e.g. Sl 4 and Xxj 2.5
                        // give 10.
                        data.XHj = (data.Sl * data.Xxj).Round(2);
                        GetJsZbclRcjxx(_Gc, isfq, rcj, data);
                        list.Add(data);
                    }
                }
            }

            // 重新生成序号
            xh = 1;
            // Numbers are assigned again after sorting, so Xh runs 1, 2, 3… in Bh order and the
            // numbers set in the loop are overwritten.
            list = list.OrderBy(o => o.Bh).ToList();
            list.ForEach(p =>
            {
                p.Xh = (xh++).ToString();
            });
            return list;
        }

        /// <summary>
        /// Returns the record's IsPrint flag, or false for a null record; _Gc is not read.
        /// </summary>
        public virtual bool GetIsPrintCl(ZaoJia_Rcj xmrcj, ZaoJia_GcBase _Gc)
        {
            if (xmrcj == null)
            {
                return false;
            }
            else
            {
                return xmrcj.IsPrint;
            }
        }

        /// <summary>
        /// With isfq set, values come from the record's own settlement getters and five fields are
        /// reset to default. Otherwise they come from the GetJsDwgcCommon entry and its DicFqData
        /// item with key 1, e.g. Sl 5 and Jsj 20 give JsHj 100, and JsSlHtj is Sl times the
        /// record's Xxj.
        /// </summary>
        public virtual void GetJsRcjxx(ZaoJia_GcBase _Gc, bool isfq, ZaoJia_Rcj xmrcj, Rcjhz rcjhz)
        {
            if (isfq)
            {
                rcjhz.JsSl = xmrcj.GetJsSl(_Gc);
                rcjhz.TcSl = xmrcj.GetJsTcSl(_Gc);
                rcjhz.JsHj = xmrcj.GetJsjHj(_Gc);
                rcjhz.JsSlHtj = xmrcj.GetJsSlXXj(_Gc);
                rcjhz.XHjCe = xmrcj.GetJsJcHj(_Gc);
                rcjhz.JsXxj = default;
                rcjhz.XxjCe = default;
                rcjhz.JbJ_F0 = default;
                rcjhz.Xxj_Ft = default;
                rcjhz.Fxxs = default;
            }
            if (!isfq)
            {
                rcjhz.JsSl = xmrcj.GetJsDwgcCommon(_Gc).Sl;
                rcjhz.TcSl = xmrcj.GetJsDwgcCommon(_Gc).TcSl;
                rcjhz.JsHj = xmrcj.GetJsDwgcCommon(_Gc).Sl * xmrcj.GetJsDwgcCommon(_Gc).DicFqData[1].Jsj;
                rcjhz.JsSlHtj = xmrcj.GetJsDwgcCommon(_Gc).Sl * xmrcj.Xxj;
                rcjhz.XHjCe = xmrcj.GetJsDwgcCommon(_Gc).DicFqData[1].JcHj;
                rcjhz.JsXxj = xmrcj.GetJsDwgcCommon(_Gc).DicFqData[1].Jsj;
                rcjhz.XxjCe = xmrcj.GetJsDwgcCommon(_Gc).DicFqData[1].Dwjc;
                rcjhz.JbJ_F0 = xmrcj.GetJsDwgcCommon(_Gc).DicFqData[1].JbJ_F0;
                rcjhz.Xxj_Ft = xmrcj.GetJsDwgcCommon(_Gc).DicFqData[1].Xxj_Ft;
                rcjhz.Fxxs = xmrcj.GetJsDwgcCommon(_Gc).DicFqData[1].Fd;
            }
            // These six fields are filled in both branches.
            rcjhz.Qz_B = xmrcj.GetJsDwgcCommon(_Gc).Qz_B;
            rcjhz.Jqj = xmrcj.GetJsDwgcCommon(_Gc).Jqj;
            rcjhz.Fxfdfw = xmrcj.GetJsDwgcCommon(_Gc).Fxfdfw;
            rcjhz.IsTc = xmrcj.GetJsDwgcCommon(_Gc).IsTc;
            rcjhz.Cytc = _Gc.GetJsExpand().Cytc;
            rcjhz.Bz = xmrcj.GetJsDwgcCommon(_Gc).Bz;
        }

        /// <summary>
        /// Same split as GetJsRcjxx. In the non-isfq branch JsXHj is JsSl times JsXxj, unrounded,
        /// e.g. 3 × 8 = 24.
        /// </summary>
        public virtual void GetJsZbclRcjxx(ZaoJia_GcBase _Gc, bool isfq, ZaoJia_Rcj xmrcj, Zbcl zbcl)
        {
            if (isfq)
            {
                zbcl.JsSl = xmrcj.GetJsSl(_Gc);
                zbcl.JsXHj = xmrcj.GetJsjHj(_Gc);
                zbcl.XHjCe = xmrcj.GetJsJcHj(_Gc);
            }
            else
            {
                zbcl.JsSl = xmrcj.GetJsDwgcCommon(_Gc).Sl;
                zbcl.JsXxj = xmrcj.GetJsDwgcCommon(_Gc).DicFqData[1].Jsj;
                zbcl.JsXHj = zbcl.JsSl * zbcl.JsXxj;
                zbcl.XxjCe = xmrcj.GetJsDwgcCommon(_Gc).DicFqData[1].Dwjc;
                zbcl.XHjCe = xmrcj.GetJsDwgcCommon(_Gc).DicFqData[1].JcHj;
            }
            // JsJgSl and Bz come from GetJsDwgcCommon whichever branch ran.
            zbcl.JsJgSl = xmrcj.GetJsDwgcCommon(_Gc).JgSl;
            zbcl.Bz = xmrcj.GetJsDwgcCommon(_Gc).Bz;
        }

        /// <summary>
        /// 专业工程暂估价
        /// </summary>
        /// <param name="_Gc"></param>
        /// <param name="filtersId"></param>
        /// <returns></returns>
        public object GetZygczgj(ZaoJia_GcBase _Gc, string[] filtersId)
        {
            var zygczgdatalist = new List<Zygczgj>();
            // Only rows with Cch above zero are printed, each with its settlement amount from
            // GetJsCommon.
            var zygczgSource = (DicGcSource[EpDataType.ZYGCZG] as IList<ZaoJia_GC_Zygczg>).Where(o => o.Cch > 0);
            foreach (var zygczg in zygczgSource)
            {
                var data = zygczg.AutoCopy<ZaoJia_GC_Zygczg, Zygczgj>();
                data.Jsje = zygczg.GetJsCommon().Je;
                zygczgdatalist.Add(data);
            }
            return zygczgdatalist;
        }

        /// <summary>
        /// 总承包服务费
        /// </summary>
        /// <param name="_Gc"></param>
        /// <param name="filtersId"></param>
        /// <returns></returns>
        public object GetZcbfwf(ZaoJia_GcBase _Gc, string[] filtersId)
        {
            if (_Gc == null)
            {
                // Unlike the other getters, this one returns null rather than an empty list when
                // _Gc is null.
                return null;
            }
            var cdatalist = new List<Zongcbfwf>();
            var datas = DicGcSource[(EpDataType.Zcbfwf)] as IList<ZaoJia_GC_Zcbfwf>;
            // Distinct Qfid values, in the order they first appear in the source.
            var lstQfid = datas.Select(o => o.Qfid).Distinct().ToList();

            int numQfid = 1;
            bool usegraphical = false;

            // A missing or non-numeric QtxmDqfMode leaves qfmode at 0.
            _ = int.TryParse(_Gc.Xm.GetValue("XMGK", "QtxmDqfMode"), out int qfmode);
            // Grouped mode needs code "1" and more than one distinct Qfid. In grouped mode rows
            // are filtered by Cch above zero only when qfmode is 0; outside grouped mode they are
            // always filtered.
            if (filtersId.Contains("1") && lstQfid.Count() > 1)
            {
                usegraphical = true;
                if (qfmode == 0)
                {
                    datas = datas.Where(o => o.Cch > 0).ToList();
                }
            }
            else
            {
                datas = datas.Where(o => o.Cch > 0).ToList();
            }

            foreach (var zcbfwf in datas)
            {
                // Grouped mode keeps only rows with a non-zero Qfid; otherwise only rows with Qfid
                // 0 are kept.
                if (usegraphical == true && zcbfwf.Qfid == 0)
                {
                    continue;
                }

                if (usegraphical == false && zcbfwf.Qfid != 0)
                {
                    continue;
                }

                // With qfmode 0, a heading row goes in before the row whose Qfid matches
                // lstQfid[numQfid]. Its name comes from the DicJjcx entry for the project's Jjff
                // with that Qfid, and its Je is the sum of that group's rows with Cch above zero.
                // The index starts at 1 and wraps to 0 after the last entry, e.g. for [0, 3, 5]
                // headings come for 3, then 5.
                if (usegraphical == true && zcbfwf.Qfid == lstQfid[numQfid] && qfmode == 0)
                {
                    Zongcbfwf qfdatalist = new Zongcbfwf();
                    var jjcxset = GlobalZaoJia.gSet.DeData.DicJjcx[_Gc.GetJjff().ToString()].FirstOrDefault(o => o.Qfid == lstQfid[numQfid]);
                    qfdatalist.Mc = jjcxset.Gclx;
                    qfdatalist.Je = datas.Sum(o => o.Qfid == lstQfid[numQfid] && o.Cch > 0 ? o.Je : 0);
                    cdatalist.Add(qfdatalist);

                    numQfid++;
                    if (numQfid >= lstQfid.Count())
                    {
                        numQfid = 0;
                    }
                }

                Zongcbfwf data = zcbfwf.AutoCopy<ZaoJia_GC_Zcbfwf, Zongcbfwf>();
                // Settlement amount, rate and base come from the fee's GetJsCommon result.
                data.Jsje = zcbfwf.GetJsCommon().Je;
                data.Jsfl = zcbfwf.GetJsCommon().Fl;
                data.JsXmjz = zcbfwf.GetJsCommon().Xmjz;
                cdatalist.Add(data);
            }

            return cdatalist;
        }
    }
}
