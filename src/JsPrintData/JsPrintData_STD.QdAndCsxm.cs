/*
 * Builds the flat row list for the QdAndCsxm print source by turning each selected ZaoJia_GC_Zhys
 * entry into a FbfxAndCsxm row. Rows come either from the subtree of the passed objFb (through
 * GetFbxQd) or from two whole-project lists in DicGcSource, and then pass through the filter ids.
 * Each row copies its fields, takes values from the "Js" entry of its Js expansion and gets a
 * sequence number. It then fills one nested child data set per ListReportSources entry whose
 * parent is "QdAndCsxm", through GetYsData. The first list is processed fully before the second,
 * and both share one numbering counter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel;


namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.JsPrintData
{
    using Rcj = Alvorio.ZaoJia.NetCore.WPF.PrintModel.Rcj;
    public partial class JsPrintData_STD 
    {


        /// <summary>
        /// Returns a List&lt;FbfxAndCsxm&gt; typed as object; filtersId may be null, which turns
        /// off both the filtering and the renumbering below.
        /// </summary>
        public virtual object GetQdAndCsxm(ZaoJia_GcBase _Gc, string[] filtersId, object objFb) {
            List<FbfxAndCsxm> lResult = new List<FbfxAndCsxm>();
            try {
                // A null project gives an empty list rather than an exception.
                if (_Gc == null) return lResult;
                IList<ZaoJia_GC_Zhys> qdinfo = new List<ZaoJia_GC_Zhys>();
                IList<ZaoJia_GC_Zhys> dejlazjx = new List<ZaoJia_GC_Zhys>();
                // A ZaoJia_GC_Zhys with Cslb 0 fills only qdinfo from its subtree, and one with
                // any other Cslb fills only dejlazjx, so the other list stays empty; any other
                // objFb, null included, takes the whole-project branch.
                if (objFb is ZaoJia_GC_Zhys jfbqd && jfbqd.Cslb == 0) {
                    GetFbxQd(jfbqd, ref qdinfo);
                } else if (objFb is ZaoJia_GC_Zhys jfbdj && jfbdj.Cslb != 0) {
                    GetFbxQd(jfbdj, ref dejlazjx);
                } else {
                    // Only entries with ZhysLb 1 that are not deleted are kept; if either key is
                    // missing, or its value is not an IList<ZaoJia_GC_Zhys>, the resulting
                    // exception is caught below and the list is returned empty.
                    qdinfo = (DicGcSource[EpDataType.标准图集目录] as IList<ZaoJia_GC_Zhys>).Where(o => o.ZhysLb == 1 && !o.IsDel).ToList();
                    dejlazjx = (DicGcSource[EpDataType.定额节临安子集项] as IList<ZaoJia_GC_Zhys>).Where(o => o.ZhysLb == 1 && !o.IsDel).ToList();
                }
                // One counter shared by both loops, so with 3 rows kept from qdinfo the first
                // dejlazjx row is numbered 4.
                int i = 1;
                #region 筛选条件
                // Each filter branch also requires ZhysLb 1 and not deleted, so for the GetFbxQd
                // branches these conditions apply only when filter "1" or "3" is present.
                if (filtersId != null) {
                    // "1" and "3" together keep rows matching either condition (IsZyqd, or a Bh
                    // containing "b" in any case), while either one alone keeps only rows matching
                    // that condition.
                    if (filtersId.Contains("1") && filtersId.Contains("3"))
                    {
                        qdinfo = qdinfo.Where(o => { return o.ZhysLb == 1 && (o.IsZyqd || o.Bh.ToLower().Contains("b")) && !o.IsDel; }).ToList();
                        dejlazjx = dejlazjx.Where(o => { return o.ZhysLb == 1 && (o.IsZyqd || o.Bh.ToLower().Contains("b")) && !o.IsDel; }).ToList();
                    } else if (filtersId.Contains("1")) {
                        qdinfo = qdinfo.Where(o => { return o.ZhysLb == 1 && o.IsZyqd && !o.IsDel; }).ToList();
                        dejlazjx = dejlazjx.Where(o => { return o.ZhysLb == 1 && o.IsZyqd && !o.IsDel; }).ToList();
                    } else if (filtersId.Contains("3")) {
                        qdinfo = qdinfo.Where(o => { return o.ZhysLb == 1 && o.Bh.ToLower().Contains("b") && !o.IsDel; }).ToList();
                        dejlazjx = dejlazjx.Where(o => { return o.ZhysLb == 1 && o.Bh.ToLower().Contains("b") && !o.IsDel; }).ToList();
                    }
                }
                #endregion
                // Rows from qdinfo are added before any row from dejlazjx, so this loop order sets
                // the print order.
                foreach (var item in qdinfo) {
                    // Entries with an empty or null Mc are skipped before numbering, so they use
                    // up no sequence number.
                    if (string.IsNullOrEmpty(item.Mc)) continue;
                    FbfxAndCsxm fbfx = PrintData_STD.AutoCopy<ZaoJia_GC_Zhys, FbfxAndCsxm>(item);
                    if (item.ZhysLb == 1 && DicGcQdXhSource.ContainsKey(item.Id)) {
                        fbfx.Xh = DicGcQdXhSource[item.Id];
                    }
                    // These four values come from the "Js" entry of the row's Js expansion, which
                    // is looked up again on each line.
                    fbfx.JsYssl = item.GetJsExpand().DataDictionary["Js"].Sl;
                    fbfx.JsZhhj = item.GetJsExpand().DataDictionary["Js"].Hj;
                    fbfx.JsZhdj = item.GetJsExpand().DataDictionary["Js"].Dj;
                    fbfx.HtQdBh = item.GetJsExpand().DataDictionary["Js"].HtQdBh;
                    // JsLc and JsLcbl are set only when IsHtn is true; otherwise they keep
                    // whatever AutoCopy gave them.
                    if (item.GetJsExpand().IsHtn) {
                        fbfx.JsLc = fbfx.JsYssl - fbfx.Yssl;
                        // The difference is taken as a percentage of Yssl, for example Yssl 2 and
                        // JsYssl 4 give JsLc 2 and JsLcbl 100; a Yssl of 0 gives 0 instead of
                        // dividing.
                        fbfx.JsLcbl = fbfx.Yssl == 0 ? 0 : (fbfx.JsYssl - fbfx.Yssl) / fbfx.Yssl * 100;
                    }
                    // Both fields copy Aqwmf, so they hold the same value.
                    fbfx.DeAwf = fbfx.Aqwmf;
                    fbfx.Aqwm = fbfx.Aqwmf;
                    // Filter "4" keeps the numbers from DicGcQdXhSource or AutoCopy; without it,
                    // kept rows are renumbered 1, 2, 3 in output order.
                    if (filtersId != null && !filtersId.Contains("4")) {
                        fbfx.Xh = i.ToString();
                        i++;
                    }
                    // ListReportSources is scanned again for every row; a row gets no nested data
                    // when no source names "QdAndCsxm" as its parent.
                    if (ListReportSources.Any(o => o.ParentDataName == "QdAndCsxm")) {
                        foreach (var child in ListReportSources.Where(o => o.ParentDataName == "QdAndCsxm")) {
                            // Filters are split on ';' with empty parts kept, so "a;;b" gives
                            // three entries; a null Filters gives an empty array.
                            string[] childFilters = child.Filters == null ? new string[] { } : child.Filters.Split(";".ToCharArray(), StringSplitOptions.None);
                            // Each matching source fills the one property named by its DataName,
                            // using this entry as context; any DataName not listed here is
                            // ignored.
                            switch (child.DataName) {
                                case "Qdgznr":
                                    fbfx.Qdgznr = GetYsData(_Gc, "Qdgznr", childFilters, item);
                                    break;
                                case "QdGcljss":
                                    fbfx.QdGcljss = GetYsData(_Gc, "QdGcljss", childFilters, item);
                                    break;
                                case "QdRcj":
                                    fbfx.QdRcj = GetYsData(_Gc, "QdRcj", childFilters, item);

                                    // ZyClf is the sum of Sl times Xxj over rows with IsZycl set
                                    // and IsZg not set, and only when the result is a List<Rcj>.
                                    // When several of QdRcj, QdZycl and QdCl are configured, the
                                    // one processed last sets ZyClf.
                                    if (fbfx.QdRcj is List<Rcj> qdrcj) {
                                        fbfx.ZyClf = qdrcj.Where(o => o.IsZycl && !o.IsZg).Sum(o => o.Sl * o.Xxj);
                                    }

                                    break;
                                case "QdRgWjjcl":
                                    fbfx.QdRgWjjcl = GetYsData(_Gc, "QdRgWjjcl", childFilters, item);
                                    break;
                                case "QdZgcl":
                                    fbfx.QdZgcl = GetYsData(_Gc, "QdZgcl", childFilters, item);
                                    break;
                                case "QdJgcl":
                                    fbfx.QdJgcl = GetYsData(_Gc, "QdJgcl", childFilters, item);
                                    break;
                                case "QdZycl":
                                    fbfx.QdZycl = GetYsData(_Gc, "QdZycl", childFilters, item);

                                    if (fbfx.QdZycl is List<Rcj> qdzycl) {
                                        fbfx.ZyClf = qdzycl.Where(o => o.IsZycl && !o.IsZg).Sum(o => o.Sl * o.Xxj);
                                    }

                                    break;
                                case "QdCecl":
                                    fbfx.QdCecl = GetYsData(_Gc, "QdCecl", childFilters, item);
                                    break;
                                case "QdZscl":
                                    fbfx.QdZscl = GetYsData(_Gc, "QdZscl", childFilters, item);
                                    break;
                                case "QdDjzc":
                                    fbfx.QdDjzc = GetYsData(_Gc, "QdDjzc", childFilters, item);
                                    break;
                                case "De":
                                    fbfx.De = GetYsData(_Gc, "De", childFilters, item);
                                    break;
                                case "QdRg":
                                    fbfx.QdRg = GetYsData(_Gc, "QdRg", childFilters, item);
                                    break;
                                case "QdCl":
                                    fbfx.QdCl = GetYsData(_Gc, "QdCl", childFilters, item);

                                    if (fbfx.QdCl is List<Rcj> qdcl) {
                                        // Unlike QdRcj and QdZycl, this total selects rows by
                                        // IsPrint instead of IsZycl; IsZg rows are still left out.
                                        fbfx.ZyClf = qdcl.Where(o => o.IsPrint && !o.IsZg).Sum(o => o.Sl * o.Xxj);
                                    }

                                    break;
                                case "QdJx":
                                    fbfx.QdJx = GetYsData(_Gc, "QdJx", childFilters, item);
                                    break;
                                case "QdAndCsxmDe":
                                    fbfx.QdAndCsxmDe = GetYsData(_Gc, "QdAndCsxmDe", childFilters, item);
                                    break;
                            }
                        }

                    }
                    lResult.Add(fbfx);
                }
                // This loop repeats the steps of the first loop for dejlazjx rows, and it
                // continues the same numbering.
                foreach (var dej in dejlazjx) {
                    if (filtersId != null && filtersId.Contains("1") && !dej.IsZyqd) continue;
                    if (filtersId != null && filtersId.Contains("3") && !dej.Bh.ToLower().Contains("b")) continue;
                    if (string.IsNullOrEmpty(dej.Mc)) continue;
                    FbfxAndCsxm fbfx = PrintData_STD.AutoCopy<ZaoJia_GC_Zhys, FbfxAndCsxm>(dej);
                    if (dej.ZhysLb == 1 && DicGcQdXhSource.ContainsKey(dej.Id)) {
                        fbfx.Xh = DicGcQdXhSource[dej.Id];
                    }
                    fbfx.JsYssl = dej.GetJsExpand().DataDictionary["Js"].Sl;
                    fbfx.JsZhhj = dej.GetJsExpand().DataDictionary["Js"].Hj;
                    fbfx.JsZhdj = dej.GetJsExpand().DataDictionary["Js"].Dj;
                    fbfx.HtQdBh = dej.GetJsExpand().DataDictionary["Js"].HtQdBh;
                    if (dej.GetJsExpand().IsHtn) {
                        fbfx.JsLc = fbfx.JsYssl - fbfx.Yssl;
                        fbfx.JsLcbl = fbfx.Yssl == 0 ? 0 : (fbfx.JsYssl - fbfx.Yssl) / fbfx.Yssl * 100;
                    }
                    fbfx.DeAwf = fbfx.Aqwmf;
                    fbfx.Aqwm = fbfx.Aqwmf;
                    // The counter keeps running from where the first loop stopped, so the numbers
                    // run on across the two lists.
                    if (filtersId != null && !filtersId.Contains("4")) {
                        fbfx.Xh = i.ToString();
                        i++;
                    }
                    // Child data sets here are fetched with the dejlazjx entry as context, and
                    // their handling, including the ZyClf totals, matches the first loop.
                    if (ListReportSources.Any(o => o.ParentDataName == "QdAndCsxm")) {
                        foreach (var child in ListReportSources.Where(o => o.ParentDataName == "QdAndCsxm")) {
                            string[] childFilters = child.Filters == null ? new string[] { } : child.Filters.Split(";".ToCharArray(), StringSplitOptions.None);
                            switch (child.DataName) {
                                case "Qdgznr":
                                    fbfx.Qdgznr = GetYsData(_Gc, "Qdgznr", childFilters, dej);
                                    break;
                                case "QdGcljss":
                                    fbfx.QdGcljss = GetYsData(_Gc, "QdGcljss", childFilters, dej);
                                    break;
                                case "QdRcj":
                                    fbfx.QdRcj = GetYsData(_Gc, "QdRcj", childFilters, dej);

                                    if (fbfx.QdRcj is List<Rcj> qdrcj) {
                                        fbfx.ZyClf = qdrcj.Where(o => o.IsZycl && !o.IsZg).Sum(o => o.Sl * o.Xxj);
                                    }

                                    break;
                                case "QdRgWjjcl":
                                    fbfx.QdRgWjjcl = GetYsData(_Gc, "QdRgWjjcl", childFilters, dej);
                                    break;
                                case "QdZgcl":
                                    fbfx.QdZgcl = GetYsData(_Gc, "QdZgcl", childFilters, dej);
                                    break;
                                case "QdJgcl":
                                    fbfx.QdJgcl = GetYsData(_Gc, "QdJgcl", childFilters, dej);
                                    break;
                                case "QdZycl":
                                    fbfx.QdZycl = GetYsData(_Gc, "QdZycl", childFilters, dej);

                                    if (fbfx.QdZycl is List<Rcj> qdzycl) {
                                        fbfx.ZyClf = qdzycl.Where(o => o.IsZycl && !o.IsZg).Sum(o => o.Sl * o.Xxj);
                                    }

                                    break;
                                case "QdCecl":
                                    fbfx.QdCecl = GetYsData(_Gc, "QdCecl", childFilters, dej);
                                    break;
                                case "QdZscl":
                                    fbfx.QdZscl = GetYsData(_Gc, "QdZscl", childFilters, dej);
                                    break;
                                case "QdDjzc":
                                    fbfx.QdDjzc = GetYsData(_Gc, "QdDjzc", childFilters, dej);
                                    break;
                                case "De":
                                    fbfx.De = GetYsData(_Gc, "De", childFilters, dej);
                                    break;
                                case "QdRg":
                                    fbfx.QdRg = GetYsData(_Gc, "QdRg", childFilters, dej);
                                    break;
                                case "QdCl":
                                    fbfx.QdCl = GetYsData(_Gc, "QdCl", childFilters, dej);

                                    if (fbfx.QdCl is List<Rcj> qdcl) {
                                        fbfx.ZyClf = qdcl.Where(o => o.IsPrint && !o.IsZg).Sum(o => o.Sl * o.Xxj);
                                    }

                                    break;
                                case "QdJx":
                                    fbfx.QdJx = GetYsData(_Gc, "QdJx", childFilters, dej);
                                    break;
                                case "QdAndCsxmDe":
                                    fbfx.QdAndCsxmDe = GetYsData(_Gc, "QdAndCsxmDe", childFilters, dej);
                                    break;
                            }
                        }

                    }
                    lResult.Add(fbfx);
                }
            } catch (Exception ex) { log.Error("GetQdAndCsxm", "PrintData_STD:GetQdAndCsxm", ex); }

            // Any exception is logged and the rows built up to that point are returned, so a
            // failure part-way gives a partial list rather than an error.
            return lResult;
        }


    }
}
