/*
 * Builds the printable unit summary rows for a project: it reads the unit summary rows and
 * composite price rows from the project, trims and filters them according to the project settings
 * and the filter codes in filtersId, and returns them as a list of Dwhz. Each accepted summary row
 * is copied, and its submitted and audited basis, formula, rate and amount are filled in along
 * with their difference. Fee-group header rows are inserted where the multi-fee-group options
 * apply, and material sub rows are added under category "1" rows. The first output row finally
 * receives a "+"-joined list of the sequence numbers that the total row's formula refers to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.ShPrintData
{
    /// <summary>
    /// 实现预结算打印数据的数据转换.
    /// </summary>
    public abstract partial class AbsShPrintData_STD
    {
        /// <summary>
        /// 根据指定的过滤方式获取单位汇总表打印结果.
        /// </summary>
        /// <param name="_Gc">工程对象.</param>
        /// <param name="filtersId">用户参数.</param>
        /// <returns>List[Dwhz].</returns>
        public virtual object GetGchz(ZaoJia_GcBase _Gc, string[] filtersId)
        {
            // A missing project yields null, while a null filter array yields an empty list, so
            // callers can tell the two cases apart.
            if (_Gc == null)
            {
                return null;
            }

            var lstdw = new List<Dwhz>();
            // When the filter array is empty rather than null, the block below is skipped entirely
            // and the empty list is returned as well.
            if (filtersId == null)
            {
                return lstdw;
            }

            var dwhz = _Gc.GcData(EpDataType.DWGC_DWHZB).As<IList<ZaoJia_GC_Dwhz>>().ToList();
            // Unless the project is a contract or the audit extension has Cytc set, rows are
            // removed from the end back to the last row with Xmlb "6", which is kept; if no such
            // row exists, every row is removed.
            if (!_Gc.IsHt() && !_Gc.GetShExpand().Cytc)
            {
                for (int i = dwhz.Count - 1; i >= 0; i--)
                {
                    if (dwhz[i].Xmlb == "6")
                    {
                        break;
                    }

                    dwhz.Remove(dwhz[i]);
                }
            }

            // Only composite price rows that are neither blank nor deleted become candidates for
            // the material sub rows added under category "1" rows.
            var lstZhys = _Gc.GcData(EpDataType.HXDX_ZHYSB).As<IList<ZaoJia_GC_Zhys>>().Where(o => !o.IsBlank && !o.IsDel).ToList();
            // Fee-group ids keep their first-seen order in the summary, so lstQfid[n] follows the
            // order in which the groups appear.
            var lstQfid = dwhz.Select(o => o.Qfid).Distinct().ToList();

            int numQfid = 1;
            bool isChiYin = false;
            // The multi-fee-group layout is read from the first node of the project tree, while
            // the mode flag on the next line comes from this unit's own settings.
            bool isDqf = GlobalZaoJia.ZaoJiaData[_Gc.ProjectGcGuid].LstXmTree[0].GetValue("XMGK", "DwhzDqfMode") == "1";
            bool isDqfModel = _Gc.GetValue("DWGC", "DuoQuFeiMode") == "0";
            var lstNoQfid = new List<ZaoJia_GC_Dwhz>();
            // In the multi-fee-group layout, rows with a negative Qfid whose Xmlb is "6" or empty
            // are set aside, and negative ids are dropped from the fee-group list.
            if (isDqf)
            {
                lstNoQfid = dwhz.Where(o => (o.Xmlb == "6" || string.IsNullOrEmpty(o.Xmlb)) && o.Qfid < 0).ToList();
                lstQfid = lstQfid.Where(o => o >= 0).ToList();
            }

            if (filtersId.Length != 0)
            {
                // Filter "1" narrows the materials to rows with Cslb 0 and ZhysLb 3; filter "2"
                // additionally requires Cch 1, and because it runs on the result of "1", both
                // together still narrow in turn.
                if (filtersId.Contains("1"))
                {
                    lstZhys = lstZhys.Where(o => o.Cslb == 0 && o.ZhysLb == 3 && !o.IsDel).ToList();
                }

                if (filtersId.Contains("2"))
                {
                    lstZhys = lstZhys.Where(o => o.Cslb == 0 && o.ZhysLb == 3 && o.Cch == 1 && !o.IsDel).ToList();
                }

                // Filter "32" on its own sets the list to null, which later makes category "1"
                // rows skip their material sub rows.
                if (filtersId.Contains("32") && !filtersId.Contains("1") && !filtersId.Contains("2"))
                {
                    lstZhys = null;
                }

                // Filter "33" turns on per-group printing only when there are at least two fee
                // groups, which also makes lstQfid[1] a valid index for the cursor below.
                if (filtersId.Contains("33"))
                {
                    if (lstQfid.Count() > 1)
                    {
                        isChiYin = true;
                    }
                }

                // The first total row (Xmlb "6") supplies the Jsgs formula that is used to build
                // the joined sequence list at the end.
                var hj = dwhz.FirstOrDefault(o => o.Xmlb == "6");

                var sbnum = new StringBuilder();
                var sbPnt = new StringBuilder();

                // With the multi-fee-group layout and mode flag "0" but no per-group printing, the
                // output is just plain copies of the set-aside negative-id rows, and no further
                // processing happens.
                if (!isChiYin && isDqfModel && isDqf && lstNoQfid.Any())
                {
                    foreach (var dqf in lstNoQfid)
                    {
                        var cwx = dqf.AutoCopy<ZaoJia_GC_Dwhz, Dwhz>();
                        lstdw.Add(cwx);
                    }

                    return lstdw;
                }

                foreach (var zz in dwhz)
                {
                    // The skips below combine the flags; the net effect is that per-group printing
                    // drops group 0 in mode "0", while otherwise only group 0 is kept outside mode
                    // "0". In every case, negative-id rows are skipped.
                    if (isChiYin && isDqfModel && zz.Qfid == 0)
                    {
                        continue;
                    }
                    else if (!isChiYin && !isDqfModel && zz.Qfid != 0)
                    {
                        continue;
                    }

                    if (isDqf && isChiYin && isDqfModel && zz.Qfid <= 0)
                    {
                        continue;
                    }
                    else if (isDqf && isChiYin && !isDqfModel && zz.Qfid != 0)
                    {
                        continue;
                    }

                    if (zz.Qfid <= -1)
                    {
                        continue;
                    }

                    // numQfid is a cursor into lstQfid that starts at 1 and moves on only when a
                    // header is added, so each group gets one header before its first row; after
                    // the last group it returns to 0.
                    if (isChiYin && isDqfModel && zz.Qfid == lstQfid[numQfid] && !isDqf)
                    {
                        var dwhz4 = new Dwhz();
                        // The header takes its project type from the pricing table for the unit's
                        // pricing method, and its amount from the group's total row, or stays at
                        // its default if that row is missing. If no table entry matches, no header
                        // is added and the cursor does not move.
                        var dj = GlobalZaoJia.gSet.DeData.DicJjcx[_Gc.GetJjff().ToString()].FirstOrDefault(o => o.Qfid == lstQfid[numQfid]);
                        if (dj != null)
                        {
                            dwhz4.FyMc = dj.Gclx;
                            dwhz4.Xh = numQfid.ToString();
                            dwhz4.Jsyj = dj.Gclx;
                            dwhz4.Je = dwhz.FirstOrDefault(o => o.Xmlb == "6" && o.Qfid == lstQfid[numQfid])?.Je ?? dwhz4.Je;
                            lstdw.Add(dwhz4);
                            numQfid++;
                            if (numQfid >= lstQfid.Count())
                            {
                                numQfid = 0;
                            }
                        }
                    }
                    else if (isChiYin && isDqfModel && zz.Qfid == lstQfid[numQfid] && isDqf)
                    {
                        // In the multi-fee-group layout, the header is a copy of the first row
                        // whose absolute Qfid equals this group, which may be its negative-id
                        // counterpart, with the rate cleared.
                        var dwdqf = dwhz.FirstOrDefault(o => Math.Abs(o.Qfid) == zz.Qfid);
                        if (dwdqf != null)
                        {
                            var dwhz2 = dwdqf.AutoCopy<ZaoJia_GC_Dwhz, Dwhz>();
                            dwhz2.Fl = 0;
                            lstdw.Add(dwhz2);
                            numQfid++;
                            if (numQfid >= lstQfid.Count())
                            {
                                numQfid = 0;
                            }
                        }
                    }

                    // The submitted (Ss) and audited (Sh) values come from the two common
                    // extensions; for example, audited 1200 and submitted 1000 give ZjJe 200.
                    var item = zz.AutoCopy<ZaoJia_GC_Dwhz, Dwhz>();
                    item.SsJsjc = zz.GetSsCommon().Jsyj;
                    item.ShJsjc = zz.GetShCommon().Jsyj;
                    item.SsJsjs = zz.GetSsCommon().Jsgs;
                    item.ShJsjs = zz.GetShCommon().Jsgs;
                    item.SsFl = zz.GetSsCommon().Fl;
                    item.ShFl = zz.GetShCommon().Fl;
                    item.SsJsJe = zz.GetSsCommon().Hj;
                    item.ShJsJe = zz.GetShCommon().Hj;
                    item.ZjJe = item.ShJsJe - item.SsJsJe;
                    if (!filtersId.Any())
                    {
                        lstdw.Add(item);
                    }
                    else
                    {
                        // Each filter code admits one Xmlb category or a set of categories, and a
                        // row whose category is not selected is left out of the output, although
                        // its sub rows may still be added.
                        if (filtersId.Contains("3") && zz.Xmlb == "1")
                        {
                            lstdw.Add(item);
                        }
                        else if (filtersId.Contains("4") && zz.Xmlb == "2")
                        {
                            lstdw.Add(item);
                        }
                        else if (filtersId.Contains("5") && zz.Xmlb == "2.2")
                        {
                            lstdw.Add(item);
                        }
                        else if (filtersId.Contains("7") && zz.Xmlb == "2.1")
                        {
                            lstdw.Add(item);
                        }
                        else if (filtersId.Contains("8") && zz.Xmlb == "3")
                        {
                            lstdw.Add(item);
                        }

                        else if (filtersId.Contains("14") && zz.Xmlb == "4")
                        {
                            lstdw.Add(item);
                        }
                        else if ((filtersId.Contains("15")) && (zz.Xmlb == "4.1" || zz.Xmlb == "4.1.1" || zz.Xmlb == "4.1.2" || zz.Xmlb == "4.1.3" || zz.Xmlb == "4.1.4" || zz.Xmlb == "4.1.5" || zz.Xmlb == "4.3"))
                        {
                            lstdw.Add(item);
                        }
                        else if (filtersId.Contains("21") && zz.Xmlb == "4.2")
                        {
                            lstdw.Add(item);
                        }
                        else if (filtersId.Contains("17") && zz.Xmlb == "5")
                        {
                            lstdw.Add(item);
                        }
                        else if (filtersId.Contains("16") && zz.Xmlb == "6")
                        {
                            lstdw.Add(item);
                        }
                        else if (filtersId.Contains("46") && zz.Xmlb == "10")
                        {
                            lstdw.Add(item);
                        }
                        else if (filtersId.Contains("47") && zz.Xmlb == "11")
                        {
                            lstdw.Add(item);
                        }
                        else if (filtersId.Contains("48") && zz.Xmlb == "12")
                        {
                            lstdw.Add(item);
                        }
                        else if (filtersId.Contains("49") && zz.Xmlb == "13")
                        {
                            lstdw.Add(item);
                        }
                        else if (filtersId.Contains("50") && zz.Xmlb == "14")
                        {
                            lstdw.Add(item);
                        }
                        else if (filtersId.Contains("51") && zz.Xmlb.StartsWith("14."))
                        {
                            lstdw.Add(item);
                        }
                        else if (filtersId.Contains("52") && zz.Xmlb == "15")
                        {
                            lstdw.Add(item);
                        }
                        else if (filtersId.Contains("44") && zz.Xmlb == "20")
                        {
                            lstdw.Add(item);
                        }
                        else if (filtersId.Contains("45") && zz.Xmlb == "7")
                        {
                            lstdw.Add(item);
                        }
                        else if (filtersId.Contains("53") && zz.Xmlb == "8")
                        {
                            lstdw.Add(item);
                        }
                    }

                    // Dwhz is a reference type, so these changes, made after Add, still reach the
                    // row in the list.
                    item.Hjmc = string.Empty;
                    item.PrintHjmc = string.Empty;
                    item.Zzj = _Gc.Zzj;
                    // Category "1" material sub rows are added whenever materials remain, even if
                    // filter "3" left out the parent row.
                    if (item.Xmlb == "1")
                    {
                        item.Zgj = _Gc.DicFy != null && _Gc.DicFy.ContainsKey("FBFX_ZGCLF") ? _Gc.DicFy["FBFX_ZGCLF"] : 0M;
                        int idxmxmc = 1;
                        // 查找次材料.
                        if (lstZhys == null)
                        {
                            // This continue also skips the HjZgj copy at the end of the loop for
                            // this row.
                            continue;
                        }

                        foreach (var ccl in lstZhys)
                        {
                            var dwhzccl = new Dwhz();
                            dwhzccl.Cch = 1;
                            // Sub rows are numbered from the parent, e.g. parent "1" gives "1.1",
                            // "1.2" and so on, and their names are indented by two spaces.
                            dwhzccl.Xh = item.Xh + "." + idxmxmc.ToString();
                            idxmxmc++;
                            dwhzccl.FyMc = "  " + ccl.Mc;
                            dwhzccl.Jsgs = ccl.Mc;
                            dwhzccl.Zzj = ccl.Kzj;
                            dwhzccl.Zgj = ccl.Zghj;
                            dwhzccl.Je = ccl.Zhhj;
                            dwhzccl.JsJe = ccl.Zhhj;
                            // For non-contract projects, the settlement amount is replaced by the
                            // Hj of the "Js" entry in the material's settlement extension.
                            if (!_Gc.IsHt())
                            {
                                dwhzccl.JsJe = ccl.GetJsExpand().DataDictionary["Js"].Hj;
                            }

                            lstdw.Add(dwhzccl);
                        }
                    }

                    if (item.Xmlb == "2")
                    {
                        item.Zgj = _Gc.DicFy != null && _Gc.DicFy.ContainsKey("DJCS_ZGCLF") ? _Gc.DicFy["DJCS_ZGCLF"] : 0M;
                    }

                    // HjZgj mirrors Zgj, which is set only for categories "1" and "2"; for other
                    // rows it keeps the value copied from the source row.
                    item.HjZgj = item.Zgj;
                }

                // Filter "43" with per-group printing and mode "0" appends a grand total row whose
                // Xh is the number of fee groups and whose amount is the project total.
                if (filtersId.Contains("43") && isChiYin && isDqfModel)
                {
                    lstdw.Add(new Dwhz
                    {
                        Xh = lstQfid.Count().ToString(),
                        FyMc = "工程造价",
                        Jsyj = "专业造价总合计",
                        Je = _Gc.Xm.Zzj,
                    });
                }

                // A row counts toward the total when its FyBh appears as a substring of the total
                // row's Jsgs, so rows with Xh "1", "2" and "3" give "1+2+3".
                foreach (var item in lstdw)
                {
                    if (item.FyBh != null && hj != null && hj.Jsgs.Contains(item.FyBh))
                    {
                        sbnum.Append(item.Xh);
                        sbnum.Append("+");

                        sbPnt.Append(item.PrintXh);
                        sbPnt.Append("+");
                    }
                }

                var xhs = sbnum.ToString();
                var printXhs = sbPnt.ToString();
                // Both builders get a "+" together, so trimming one trailing character from each
                // keeps the two strings in step.
                if (xhs.EndsWith("+"))
                {
                    xhs = xhs.Remove(xhs.Length - 1);
                    printXhs = printXhs.Remove(printXhs.Length - 1);
                }

                // Only the first output row carries the joined lists, since every row's Hjmc was
                // cleared inside the loop.
                if (lstdw.Count > 0)
                {
                    lstdw[0].Hjmc = xhs;
                    lstdw[0].PrintHjmc = printXhs;
                }
            }

            return lstdw;
        }
    }
}
