/*
 * Builds the rows of a single-item summary print table from a project's Dwhz rows, as a list of
 * Dwhz copies or null when no project is given. GetGchz reads the project's Dwhz and Zhys data,
 * decides from two project settings and the filter ids whether to print one zone or several, and
 * skips rows that do not fit that mode. It adds each remaining row only when a filter id selects
 * its Xmlb code. It then fills in per-row totals and indented sub-rows under row "1", and finally
 * writes a "+"-joined formula of row numbers into the first row.
 */
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.StandardFunctions;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.JsPrintData
{
    /// <summary>
    /// 结算书打印数据（标准版）
    /// </summary>
    public partial class JsPrintData_STD
    {
        /// <summary>
        /// 获取单项汇总数据集合
        /// </summary>
        /// <param name="_Gc"></param>
        /// <param name="filtersId"></param>
        /// <returns></returns>
        public virtual object GetGchz(ZaoJia_GcBase _Gc, string[] filtersId)
        {
            // A null project gives null, while a null filter array gives an empty list; an empty
            // filter array also ends with an empty list, since all the work sits inside the Length
            // > 0 branch.
            if (_Gc is null)
            {
                return null;
            }
            var dw = new List<Dwhz>();
            if (filtersId is null)
            {
                return dw;
            }
            // Zhys rows that are blank or deleted are dropped up front, so every later filter
            // works only on live rows.
            var m_Lstdwhz = (_Gc.GcData(EpDataType._Dwhz) as IList<ZaoJia_GC_Dwhz>).ToList();
            var m_LstZhys = (_Gc.GcData(EpDataType._Zhys) as IList<ZaoJia_GC_Zhys>).Where(o => !o.IsBlank && !o.IsDel).ToList();
            // Distinct Qfid values in order of first appearance. When zones are printed, this list
            // drives the num_qfid cursor used below.
            var lstQfid = m_Lstdwhz.Select(o => o.Qfid).Distinct().ToList();
            int num_qfid = 1;
            var isduoqu = false;
            // qfMode is true when the first project tree node has XMGK/DwhzDqfMode set to "1".
            // duoquMode is true when this project's DWGC/DuoQuFeiMode is "0".
            var qfMode = GlobalZaoJia.ZaoJiaData[_Gc.ProjectGcGuid].LstXmTree[0].GetValue("XMGK", "DwhzDqfMode") == "1";
            var duoquMode = _Gc.GetValue("DWGC", "DuoQuFeiMode") == "0";
            var lstDlf = new List<ZaoJia_GC_Dwhz>();
            // In qfMode, rows with a negative Qfid and Xmlb "6" or empty are kept aside in lstDlf.
            // The negative ids are removed from lstQfid, so the zone cursor only steps through
            // zero and positive zones.
            if (qfMode)
            {
                lstDlf = m_Lstdwhz.Where(o => (o.Xmlb == "6" || string.IsNullOrEmpty(o.Xmlb)) && o.Qfid < 0).ToList();
                lstQfid = lstQfid.Where(o => o >= 0).ToList();
            }
            if (filtersId.Length > 0)
            {
                // Filter "2" is applied after "1" and narrows the same list further to Cch == 1.
                // Filter "32" without either of them sets the list to null, which later suppresses
                // every sub-row under row "1".
                if (filtersId.Contains("1"))
                {
                    m_LstZhys = m_LstZhys.Where(o => o.Cslb == 0 && o.ZhysLb == 3 && !o.IsDel).ToList();
                }
                if (filtersId.Contains("2"))
                {
                    m_LstZhys = m_LstZhys.Where(o => o.Cslb == 0 && o.ZhysLb == 3 && o.Cch == 1 && !o.IsDel).ToList();
                }
                if (filtersId.Contains("32") && (!filtersId.Contains("1") && !filtersId.Contains("2")))
                {
                    m_LstZhys = null;
                }

                // Multi-zone printing needs filter "33" and more than one zone id left after the
                // qfMode trim. This keeps lstQfid[1] in range when the cursor starts at 1.
                if (filtersId.Contains("33"))
                {
                    if (lstQfid.Count() > 1)
                    {
                        isduoqu = true;
                    }
                }

                var lstDlfDwhz = m_Lstdwhz.FirstOrDefault(o => o.Xmlb == "6");
                var xBuilder = new StringBuilder();
                var pBuilder = new StringBuilder();
                // When the single-zone path applies and duoquMode, qfMode and a non-empty lstDlf
                // all hold, the result is only the lstDlf copies in their stored order. Every
                // other filter and the formula step are skipped.
                if (!isduoqu && duoquMode && qfMode && lstDlf.Any()) // 区分费模式（有别于区分区模式）下的专业行降费项目，直接拼装，不然通过单区排序会导致降费项目丢失
                {
                    foreach (var item in lstDlf)
                    {
                        Dwhz row = PrintData_STD.AutoCopy<ZaoJia_GC_Dwhz, Dwhz>(item);
                        dw.Add(row);
                    }

                    return dw;
                }

                foreach (var item in m_Lstdwhz)
                {
                    // && binds tighter than ||. A Qfid 0 row is skipped in multi-zone printing
                    // when duoquMode holds. A non-zero row is skipped in single-zone printing when
                    // duoquMode is false.
                    if (isduoqu && duoquMode && item.Qfid == 0 || !isduoqu && !duoquMode && item.Qfid != 0) // 由单区模式和多区模式切换后前端将qfid传0，需兼容不破坏原数据的情况下前后端共同判定是否为单区默认模式
                    {
                        continue;
                    }

                    if (qfMode && isduoqu && duoquMode && item.Qfid <= 0) // 前提 区分区且多区模式下 只取大于0的区分区数据
                    {
                        continue;
                    }

                    if (qfMode && isduoqu && !duoquMode && item.Qfid > 0) // 前提 区分区不是多区下 只取等于0的区分区数据
                    {
                        continue;
                    }

                    // Rows with a negative Qfid never print as normal rows. In qfMode they only
                    // show up through the abs-match copy below.
                    if (item.Qfid < 0) // 过滤区分费行
                    {
                        continue;
                    }

                    // The cursor num_qfid points at the next zone id due. Take lstQfid [0, 2, 5]:
                    // the first row with Qfid 2 inserts a heading for zone 2 and moves the cursor
                    // to 5. The first row with Qfid 5 then moves it past the end, back to index 0.
                    // The cursor moves only when DicJjcx has an entry for that Qfid.
                    if (isduoqu && duoquMode && item.Qfid == lstQfid[num_qfid] && !qfMode) // 忽略区分区模式，添加多区费用
                    {
                        Dwhz qffFy = new Dwhz();
                        // The heading name comes from DicJjcx, keyed by the project's GetJjff
                        // value. The amount is taken from the Xmlb "6" row of the same zone, and
                        // stays at the default when there is no such row.
                        var qfFyFy = GlobalZaoJia.gSet.DeData.DicJjcx[_Gc.GetJjff().ToString()].FirstOrDefault(o => o.Qfid == lstQfid[num_qfid]);
                        if (qfFyFy != null)
                        {
                            qffFy.FyMc = qfFyFy.Gclx;
                            qffFy.Xh = num_qfid.ToString();
                            qffFy.Jsyj = qfFyFy.Gclx;
                            qffFy.Je = m_Lstdwhz.FirstOrDefault(o => o.Xmlb == "6" && o.Qfid == lstQfid[num_qfid])?.Je ?? qffFy.Je;
                            dw.Add(qffFy);
                            num_qfid++;
                            if (num_qfid >= lstQfid.Count())
                            {
                                num_qfid = 0;
                            }
                        }
                    }
                    else if (isduoqu && duoquMode && item.Qfid == lstQfid[num_qfid] && qfMode) // 启用区分区模式，添加与区分费对应的其余各区费用
                    {
                        // In qfMode the inserted row is a copy of the first row whose absolute
                        // Qfid equals this zone's id, with Fl cleared to 0. If nothing matches,
                        // the current row is skipped, and the cursor stays where it is.
                        var drwhz = m_Lstdwhz.FirstOrDefault(o => Math.Abs(o.Qfid) == item.Qfid);
                        if (drwhz is null)
                        {
                            continue;
                        }

                        Dwhz fy = PrintData_STD.AutoCopy<ZaoJia_GC_Dwhz, Dwhz>(drwhz);
                        fy.Fl = 0;
                        dw.Add(fy);
                        num_qfid++;
                        if (num_qfid >= lstQfid.Count())
                        {
                            num_qfid = 0;
                        }
                    }


                    Dwhz row = PrintData_STD.AutoCopy<ZaoJia_GC_Dwhz, Dwhz>(item);

                    // JsJe is filled from the "Js" entry of the row's DwhzJsExpand data. The copy
                    // is built for every surviving row, but it is added only when a filter id
                    // matches its Xmlb.
                    row.JsJe = (item.ExpandModel.Get<Common.Models.JsExpand.DwhzJsExpand>()).DataDictionary["Js"].Hj;
                    if (!filtersId.Any())
                    {
                        dw.Add(row);
                    }
                    else
                    {
                        // Each filter id selects one or more Xmlb codes. At most one code can
                        // match a given row, so the if/else-if chains add each row at most once.
                        if (filtersId.Contains("3") && item.Xmlb == "1")
                        {
                            dw.Add(row);
                        }

                        if (filtersId.Contains("34") && item.Xmlb == "1.1")
                        {
                            dw.Add(row);
                        }

                        if (filtersId.Contains("35") && item.Xmlb == "1.2")
                        {
                            dw.Add(row);
                        }

                        if (filtersId.Contains("36") && item.Xmlb == "1.3")
                        {
                            dw.Add(row);
                        }
                        else if (filtersId.Contains("4") && item.Xmlb == "2")
                        {
                            dw.Add(row);
                        }
                        else if (filtersId.Contains("5") && item.Xmlb == "2.2")
                        {
                            dw.Add(row);
                        }
                        else if (filtersId.Contains("6") && item.Xmlb == "2.2.1")
                        {
                            dw.Add(row);
                            // Rows with Xmlb "2.2.1" leave the loop here, so they keep their
                            // copied Hjmc, Zzj and Zgj values.
                            continue;
                        }
                        else if (filtersId.Contains("40"))
                        {
                            if (item.Xmlb == "2.2.2" || item.Xmlb == "2.2.2.1" || item.Xmlb == "2.2.2.2" || item.Xmlb == "2.2.2.3"
                                        || item.Xmlb == "2.2.2.4")
                            {
                                dw.Add(row);
                            }
                        }

                        if (filtersId.Contains("7") && item.Xmlb == "2.1")
                        {
                            dw.Add(row);
                        }

                        if (filtersId.Contains("37") && item.Xmlb == "2.1.1")
                        {
                            dw.Add(row);
                        }

                        if (filtersId.Contains("38") && item.Xmlb == "2.1.2")
                        {
                            dw.Add(row);
                        }

                        if (filtersId.Contains("39") && item.Xmlb == "2.1.3")
                        {
                            dw.Add(row);
                        }
                        else if (filtersId.Contains("8") && item.Xmlb == "3")
                        {
                            dw.Add(row);
                        }
                        else if (filtersId.Contains("10") && item.Xmlb == "3.1")
                        {
                            dw.Add(row);
                        }
                        else if (filtersId.Contains("11") && item.Xmlb == "3.5")
                        {
                            dw.Add(row);
                        }
                        else if (filtersId.Contains("23") && item.Xmlb == "3.2")
                        {
                            dw.Add(row);
                        }
                        else if (filtersId.Contains("24") && item.Xmlb == "3.6")
                        {
                            dw.Add(row);
                        }
                        else if (filtersId.Contains("12") && item.Xmlb == "3.3")
                        {
                            dw.Add(row);
                        }
                        else if (filtersId.Contains("41") && item.Xmlb == "9")
                        {
                            dw.Add(row);
                        }
                        else if (filtersId.Contains("14") && item.Xmlb == "4")
                        {
                            dw.Add(row);
                        }
                        else
                        {
                            if (filtersId.Contains("15")
                                    && (item.Xmlb == "4.1" || item.Xmlb == "4.1.1" || item.Xmlb == "4.1.2" || item.Xmlb == "4.1.3"
                                        || item.Xmlb == "4.1.4" || item.Xmlb == "4.1.5" || item.Xmlb == "4.3"))
                            {
                                dw.Add(row);
                            }
                            else if (filtersId.Contains("16") && item.Xmlb == "6")
                            {
                                dw.Add(row);
                            }
                            else if (filtersId.Contains("17") && item.Xmlb == "5")
                            {
                                dw.Add(row);
                            }
                            else if (filtersId.Contains("20") && item.Xmlb == "4.5")
                            {
                                dw.Add(row);
                            }
                            else if (filtersId.Contains("21") && item.Xmlb == "4.2")
                            {
                                dw.Add(row);
                            }
                            else if (filtersId.Contains("22") && item.Xmlb == "4.4")
                            {
                                dw.Add(row);
                            }
                            else
                            {
                                // Filters "9" and "44" add their rows only for a contract project
                                // or when the settlement expand has Cytc set. Filter "46" adds
                                // Xmlb "10" rows with no such condition.
                                if (filtersId.Contains("9") && item.Xmlb == "10"
                                        && (_Gc.IsHt() || _Gc.GetJsExpand().Cytc))
                                {
                                    dw.Add(row);
                                }
                                else if (filtersId.Contains("44") && item.Xmlb == Helpers.GetDwhzXmlbGczjTch(_Gc)
                                        && (_Gc.IsHt() || _Gc.GetJsExpand().Cytc))
                                {
                                    dw.Add(row);
                                }
                                else if (filtersId.Contains("46") && item.Xmlb == "10")
                                {
                                    dw.Add(row);
                                }
                                else if (filtersId.Contains("47") && item.Xmlb == "11")
                                {
                                    dw.Add(row);
                                }
                                else if (filtersId.Contains("48") && item.Xmlb == "12")
                                {
                                    dw.Add(row);
                                }
                                else if (filtersId.Contains("49") && item.Xmlb == "13")
                                {
                                    dw.Add(row);
                                }
                                else if (filtersId.Contains("50") && item.Xmlb == "14")
                                {
                                    dw.Add(row);
                                }
                                else if (filtersId.Contains("51") && item.Xmlb.StartsWith("14."))
                                {
                                    dw.Add(row);
                                }
                                else if (filtersId.Contains("52") && item.Xmlb == "15")
                                {
                                    dw.Add(row);
                                }
                                else if (filtersId.Contains("45") && item.Xmlb == "7")
                                {
                                    dw.Add(row);
                                }
                                else if (filtersId.Contains("53") && item.Xmlb == "8")
                                {
                                    dw.Add(row);
                                }
                            }
                        }


                        // This runs for every row that reached the filter block, whether or not it
                        // was added. Changing the copy affects output only when that copy is in
                        // dw.
                        row.Hjmc = "";
                        row.PrintHjmc = "";
                        row.Zzj = _Gc.Zzj;
                        if (row.Xmlb == "1") //建筑分部分项工程费
                        {
                            // Zgj comes from the project's DicFy entry FBFX_ZGCLF, and is 0 when
                            // DicFy is null or has no such key.
                            row.Zgj = _Gc.DicFy != null && _Gc.DicFy.ContainsKey("FBFX_ZGCLF") ? _Gc.DicFy["FBFX_ZGCLF"] : 0;
                            var indexChild = 1;
                            if (m_LstZhys is null)
                            {
                                continue;
                            }

                            // One sub-row is added per remaining Zhys row, numbered from the
                            // parent: parent Xh "1" gives "1.1", "1.2" and so on. They go in after
                            // the parent whenever the source row has Xmlb "1", even if filter "3"
                            // did not add the parent.
                            foreach (var item1 in m_LstZhys)
                            {
                                Dwhz dwhz = new Dwhz();
                                dwhz.Cch = 1;
                                dwhz.Xh = row.Xh + "." + indexChild.ToString();
                                indexChild++;
                                dwhz.FyMc = "  " + item1.Mc;
                                dwhz.Jsgs = item1.Mc;
                                dwhz.Zzj = item1.Kzj;
                                dwhz.Zgj = item1.Zghj;
                                dwhz.Je = item1.Zhhj;
                                dwhz.JsJe = item1.Zhhj;
                                // For a contract project JsJe keeps the Zhys total Zhhj. Otherwise
                                // it comes from the Zhys row's own "Js" settlement total.
                                if (!_Gc.IsHt())
                                {
                                    dwhz.JsJe = item1.GetJsExpand()
                                            .DataDictionary["Js"].Hj;
                                }

                                dw.Add(dwhz);
                            }
                        }

                        if (row.Xmlb == "2") //措施项目费
                        {
                            // Measures rows take Zgj from DicFy key DJCS_ZGCLF, with the same 0
                            // default.
                            row.Zgj = _Gc.DicFy != null && _Gc.DicFy.ContainsKey("DJCS_ZGCLF") ? _Gc.DicFy["DJCS_ZGCLF"] : 0;
                        }


                        row.HjZgj = row.Zgj;
                    }
                }

                //附加合计行
                if (filtersId.Contains("43") && isduoqu && duoquMode)
                {
                    // The grand total row is numbered with the zone count and carries the
                    // project-level Zzj.
                    dw.Add(new Dwhz { Xh = lstQfid.Count().ToString(), FyMc = "工程造价", Jsyj = "专业造价总合计", Je = _Gc.Xm.Zzj });
                }

                // A row joins the formula when its FyBh is a substring of the Jsgs text of the
                // first Xmlb "6" row. For example, matching rows with Xh "1" and "2" give "1+2".
                foreach (var item in dw)
                {
                    if (item.FyBh != null && lstDlfDwhz != null && lstDlfDwhz.Jsgs.Contains(item.FyBh))
                    {
                        xBuilder.Append(item.Xh);
                        xBuilder.Append("+");

                        pBuilder.Append(item.PrintXh);
                        pBuilder.Append("+");
                    }
                }

                var xStr = xBuilder.ToString();
                var pStr = pBuilder.ToString();
                // Both builders are appended in step, so when xStr ends with "+" pStr does too.
                // One trailing character is cut from each.
                if (xStr.EndsWith("+"))
                {
                    xStr = xStr.Remove(xStr.Length - 1);
                    pStr = pStr.Remove(pStr.Length - 1);
                }

                if (dw.Count > 0)
                {
                    // Only the first output row carries the joined formula; all other rows had
                    // Hjmc cleared earlier.
                    dw[0].Hjmc = xStr;
                    dw[0].PrintHjmc = pStr;
                }
            }

            return dw;
        }
    }
}
