/*
 * Builds the print rows for an adjustment report from a project's resource summary list, and looks
 * up a project's child tree. GetTccl first walks the list from GetJsshDwgcRcjhzMxList. It keeps
 * entries that IsPrintTccl and GetIsPrintCl accept, copies each into an Rcjhz, fills it through
 * GetShRcjxx and totals XHjCe per category. It then emits, in a fixed order, a header row,
 * numbered detail rows and an optional subtotal row for each category switched on by filter ids
 * "1" to "4"; ids "5", "6" and "7" change which rows appear. GetGc_AllChildren reads the project
 * tree from GlobalZaoJia.ZaoJiaData and passes it to CopyGc.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.ShPrintData
{
    public abstract partial class AbsShPrintData_STD
    {
        /// <summary>
        /// Adjustment mode that switches a whole category off: wherever RcjTzfs for "RGTC", "CLTC"
        /// or "JXTC" equals this value, IsPrintTccl rejects that category's entries and GetTccl
        /// prints no section for it.
        /// </summary>
        private const byte TzfsYT = 3;

        /// <summary>
        /// 特调取费专业。筛选清单内容
        /// </summary>
        public object GetTccl(ZaoJia_GcBase _Gc, string[] filtersId)
        {
            // Output list handed back to the caller; it is returned empty, not null, when the
            // project or its resource list is missing, and it stays empty when filtersId is null
            // because every section below is gated on a filter id.
            List<Rcjhz> lst_deHzList = new List<Rcjhz>();
            // Detail rows that passed every check, in source order; each section below selects
            // from this list by RcjLb and IsZg and overwrites the Xh of the rows it lists.
            List<Rcjhz> lst_Rcj = new List<Rcjhz>();
            // Running XHjCe totals per category, each copied into the XHjCe of that category's
            // header row; material totals are split by IsZg so that filter "6" can merge them.
            decimal de_RgXhj = 0;
            decimal de_CltzXChj = 0;
            decimal de_ZjcltzZGHj = 0;
            decimal de_JxtzXhj = 0;
            if (_Gc == null)
            {
                return lst_deHzList;
            }
            int AccuracyXXj = _Gc.GetPrecision("PreZCXhj");//保留小数位数
            bool bo_IsJsfq = _Gc.IsJsfq();      //判断是否为结算阶段
            // Set by filter "5": rows with zero XHjCe are dropped, and header captions use the
            // form without "价差".
            bool bo_IsSb = false;
            // Cleared by filter "6", which folds IsZg materials into the material section and
            // suppresses the separate 暂估材料 section.
            bool bo_ZgclDl = true;
            // Cleared by filter "7" to omit every subtotal row.
            bool bo_ShowXj = true;
            IList<ZaoJia_Rcj> lst_childRcj = _Gc.GetJsshDwgcRcjhzMxList();
            if (lst_childRcj == null)
            {
                return lst_deHzList;
            }
         
            Rcjhz rcjHzModel = new Rcjhz(); //执行数据模型
            if (filtersId != null)
            {
                if (filtersId.Contains("5"))
                {
                    bo_IsSb = true;
                }
                if (filtersId.Contains("6"))
                {
                    bo_ZgclDl = false;
                }
                if (filtersId.Contains("7"))
                {
                    bo_ShowXj = false;
                }
            }
            foreach (ZaoJia_Rcj m in lst_childRcj)
            {
                //是否符合清单描述选择
                if (IsPrintTccl(_Gc, m))
                {
                    // Split materials (IsChaiFen) are skipped entirely.
                    if (m.RcjLb == (byte)RcjLb.材料 && m.IsChaiFen)
                        continue;

                    // An entry that GetIsPrintCl rejects is still kept when the project IsHt.
                    if (GetIsPrintCl(m, _Gc) == false && !_Gc.IsHt())
                        continue;
                    // Converts the entry to an Rcjhz row; the Xh numbering below is applied to
                    // this row.
                    rcjHzModel = m.AutoCopy<ZaoJia_Rcj, Rcjhz>();
                    // The display name comes from decrypting Mc2 and is written to both Mc and
                    // Mc1.
                    string strmc = GlobalZaoJia.IOFunc.Decrypt(m.Mc2);
                    rcjHzModel.Mc = strmc;
                    rcjHzModel.Mc1 = strmc;


                    // Plain totals from quantity and prices, e.g. Sl 2, Xxj 15, Dej 10 gives XHj
                    // 30, DeHj 20 and Jchj (15 − 10) × 2 = 10.
                    rcjHzModel.XHj = rcjHzModel.Sl * rcjHzModel.Xxj;
                    rcjHzModel.DeHj = rcjHzModel.Sl * rcjHzModel.Dej;
                    rcjHzModel.Jchj = (rcjHzModel.Xxj - rcjHzModel.Dej) * rcjHzModel.Sl;


                    // GetShRcjxx runs before the XHjCe checks below, which read the row after this
                    // call.
                    GetShRcjxx(_Gc, bo_IsJsfq, m, rcjHzModel);

                    // With filter "5", a row whose XHjCe is zero is dropped before it reaches any
                    // total or section.
                    if (bo_IsSb && rcjHzModel.XHjCe == 0)
                    {
                        continue;
                    }
                    // A material goes to one of two totals by IsZg; entries outside the three
                    // categories are not totalled, and IsPrintTccl already rejects them.
                    if (m.RcjLb == (byte)RcjLb.人工)
                    {
                        de_RgXhj += rcjHzModel.XHjCe;
                    }
                    if (m.RcjLb == (byte)RcjLb.材料 && !m.IsZg)
                    {
                        de_CltzXChj += rcjHzModel.XHjCe;
                    }
                    if (m.RcjLb == (byte)RcjLb.材料 && m.IsZg)
                    {
                        de_ZjcltzZGHj += rcjHzModel.XHjCe;
                    }
                    if (m.RcjLb == (byte)RcjLb.机械)
                    {
                        de_JxtzXhj += rcjHzModel.XHjCe;
                    }
                    lst_Rcj.Add(rcjHzModel);

                } //end if IsPrintTccl
            } //end foreach

            // Detail numbering restarts at 1 in each section, so after a section's loop Num > 1
            // means that section listed at least one row.
            int Num = 1;
            // These flags record which sections were emitted so that later headers get the next
            // Chinese ordinal.
            bool bo_Rgtz = false;  //是否存在人工调整
            bool bo_Cltz = false;  //是否存在材料调整
          
            if (filtersId != null)
            {
                // Labour section: a header, then numbered labour rows, then an optional subtotal;
                // it comes first, so its ordinal is always "一".
                if (filtersId.Contains("1") && _Gc?.RcjTzfs<byte>("RGTC") != TzfsYT) //人工
                {
                    bo_Rgtz = true;
                    rcjHzModel = new Rcjhz();
                    rcjHzModel.Xh = bo_IsSb == true ? "一" : "一";
                    rcjHzModel.Mc1 = bo_IsSb == true ? "人工" : "人工价差";
                    // RcjLb 99 marks a header row and 100 a subtotal row, set apart from the real
                    // category values.
                    rcjHzModel.RcjLb = (byte)99;    //为了标题类型
                    // The header carries the category's XHjCe total, while the subtotal sums
                    // SsXHjCe, ShXHjCe, ShXxj and ZjJe of the listed rows.
                    rcjHzModel.XHjCe = de_RgXhj;                 
                    lst_deHzList.Add(rcjHzModel);
                    Num = 1;
                    Rcjhz rcjhzrgHz = new Rcjhz();
                    rcjhzrgHz.Mc1 = "人工调整小计";
                    rcjhzrgHz.RcjLb = (byte)100; ;
                    foreach (Rcjhz m in lst_Rcj)
                    {
                        if (m.RcjLb == (byte)RcjLb.人工)
                        {
                            m.Xh = Num.ToString();
                            Num++;
                            lst_deHzList.Add(m);

                            rcjhzrgHz.SsXHjCe += m.SsXHjCe;
                            rcjhzrgHz.ShXHjCe += m.ShXHjCe;
                            rcjhzrgHz.ShXxj += m.ShXxj;
                            rcjhzrgHz.ZjJe += m.ZjJe;

                        }
                    }

                    // The subtotal is added only when filter "7" is absent and the section listed
                    // something.
                    if (bo_ShowXj
                            && Num > 1)
                    {
                        lst_deHzList.Add(rcjhzrgHz);
                    }
                }

                // Material section, numbered "二" after a labour section and "一" otherwise.
                if (filtersId.Contains("2") && _Gc?.RcjTzfs<byte>("CLTC") != TzfsYT)  //材料
                {
                    bo_Cltz = true;
                    rcjHzModel = new Rcjhz();
                    rcjHzModel.Xh = bo_Rgtz == true ? "二" : "一";
                    rcjHzModel.Mc1 = bo_IsSb == true ? "材料" : "材料价差";
                    rcjHzModel.RcjLb = (byte)99;
                    // With "6", IsZg materials join this section's rows and its header total.
                    if (filtersId.Contains("6"))
                    {
                        rcjHzModel.XHjCe = de_CltzXChj + de_ZjcltzZGHj;
                    }
                    else
                    {
                        rcjHzModel.XHjCe = de_CltzXChj;
                    }
                    lst_deHzList.Add(rcjHzModel);
                    Num = 1;
                    Rcjhz rcjhzclHz = new Rcjhz();
                    rcjhzclHz.Mc1 = "材料调整小计";
                    rcjhzclHz.RcjLb = (byte)100;
                    foreach (Rcjhz m in lst_Rcj.Where(x => x.RcjLb == (byte)RcjLb.材料 && (!x.IsZg || filtersId.Contains("6"))))
                    {
                        m.Xh = Num.ToString();
                        Num++;
                        lst_deHzList.Add(m);

                        rcjhzclHz.SsXHjCe += m.SsXHjCe;
                        rcjhzclHz.ShXHjCe += m.ShXHjCe;
                        rcjhzclHz.ShXxj += m.ShXxj;
                        rcjhzclHz.ZjJe += m.ZjJe;

                    }

                    if (bo_ShowXj
                       && Num > 1)
                    {
                        lst_deHzList.Add(rcjhzclHz);
                    }
                    }

                // Separate IsZg material section, built only when "6" is absent and the CLTC mode
                // does not switch materials off.
                if (filtersId.Contains("3") && bo_ZgclDl  //暂估材料
                    && _Gc?.RcjTzfs<byte>("CLTC") != TzfsYT)
                {
                    rcjHzModel = new Rcjhz();
                    // The ordinal counts the earlier sections: with both labour and material
                    // sections it is "三", with one of them "二", with neither "一".
                    if (bo_Cltz == true)
                    {
                        if (bo_Rgtz == true)
                        {
                            rcjHzModel.Xh = bo_IsSb == true ? "三" : "三";
                        }
                        else
                        {
                            rcjHzModel.Xh = bo_IsSb == true ? "二" : "二";
                        }
                    }
                    else
                    {
                        if (bo_Rgtz == true)
                        {
                            rcjHzModel.Xh = bo_IsSb == true ? "二" : "二";
                        }
                        else
                        {
                            rcjHzModel.Xh = bo_IsSb == true ? "一" : "一";
                        }
                    }

                    // Marks that a material-type section exists, so the machinery numbering counts
                    // it.
                    bo_Cltz = true;
                    rcjHzModel.Mc1 = bo_IsSb == true ? "暂估材料" : "暂估材料价差";
                    rcjHzModel.RcjLb = (byte)99;    //为了标题类型
                    rcjHzModel.XHjCe = de_ZjcltzZGHj;
                    lst_deHzList.Add(rcjHzModel);
                    Num = 1;
                    Rcjhz rcjhzzgcl_caigou_zhijiafangHz = new Rcjhz();
                    rcjhzzgcl_caigou_zhijiafangHz.Mc1 = "暂估材料调整小计";
                    rcjhzzgcl_caigou_zhijiafangHz.RcjLb = (byte)100;
                    foreach (Rcjhz m in lst_Rcj.Where(x => x.RcjLb == (byte)RcjLb.材料 && x.IsZg))
                    {
                        m.Xh = Num.ToString();
                        Num++;
                        lst_deHzList.Add(m);               

                        rcjhzzgcl_caigou_zhijiafangHz.SsXHjCe += m.SsXHjCe;
                        rcjhzzgcl_caigou_zhijiafangHz.ShXHjCe += m.ShXHjCe;
                        rcjhzzgcl_caigou_zhijiafangHz.ShXxj += m.ShXxj;
                        rcjhzzgcl_caigou_zhijiafangHz.ZjJe += m.ZjJe;

                    }

                    if (bo_ShowXj
                       && Num > 1)
                    {
                        lst_deHzList.Add(rcjhzzgcl_caigou_zhijiafangHz);                       
                    }

                }

                // Machinery section, built the same way from rows whose RcjLb is 机械.
                if (filtersId.Contains("4")
                    && _Gc?.RcjTzfs<byte>("JXTC") != TzfsYT)  //机械
                {

                    rcjHzModel = new Rcjhz();
                    // The ordinal is chosen from bo_Cltz, bo_Rgtz and bo_ZgclDl: e.g. filters
                    // 1,2,3,4 give "四", filters 1,2,4,6 give "三", and with no labour or material
                    // section it is "一".
                    if (bo_Cltz == true)
                    {
                        if (bo_Rgtz == true)
                        {
                            if (bo_ZgclDl)
                            {
                                rcjHzModel.Xh = bo_IsSb == true ? "四" : "四";
                            }
                            else
                            {
                                rcjHzModel.Xh = bo_IsSb == true ? "三" : "三";
                            }

                        }
                        else
                        {
                            if (bo_ZgclDl)
                            {
                                rcjHzModel.Xh = bo_IsSb == true ? "三" : "三";
                            }
                            else
                            {
                                rcjHzModel.Xh = bo_IsSb == true ? "二" : "二";
                            }

                        }
                    }
                    else
                    {
                        if (bo_Rgtz == true)
                        {
                            rcjHzModel.Xh = bo_IsSb == true ? "二" : "二";
                        }
                        else
                        {
                            rcjHzModel.Xh = bo_IsSb == true ? "一" : "一";
                        }

                    }

                    rcjHzModel.Mc1 = bo_IsSb == true ? "机械" : "机械价差";
                    rcjHzModel.RcjLb = (byte)99;    //为了标题类型
                    rcjHzModel.XHjCe = de_JxtzXhj;
                  
                    lst_deHzList.Add(rcjHzModel);
                    Num = 1;
                    Rcjhz rcjhzclHz = new Rcjhz();
                    rcjhzclHz.Mc1 = "机械调整小计";
                    rcjhzclHz.RcjLb = (byte)100;
                    foreach (Rcjhz m in lst_Rcj.Where(x => x.RcjLb == (byte)RcjLb.机械))
                    {
                        m.Xh = Num.ToString();
                        Num++;
                        lst_deHzList.Add(m);

                        rcjhzclHz.SsXHjCe += m.SsXHjCe;
                        rcjhzclHz.ShXHjCe += m.ShXHjCe;
                        rcjhzclHz.ShXxj += m.ShXxj;
                        rcjhzclHz.ZjJe += m.ZjJe;

                    }

                    if (bo_ShowXj
                       && Num > 1)
                    {
                        lst_deHzList.Add(rcjhzclHz);
                    }


                }
            }

            // Rows are in section order: header, numbered details, then the subtotal if one was
            // added.
            return lst_deHzList;
        }

        /// <summary>
        /// 判断要筛选出的内容
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="rcj"></param>
        /// <returns></returns>
        public bool IsPrintTccl(ZaoJia_GcBase gc, ZaoJia_Rcj rcj)
        {
            // An entry is selected only when its category's adjustment mode read from _Gc is not
            // TzfsYT and IsShTc(gc) holds; any other RcjLb value returns false.
            switch (rcj.RcjLb)
            {
                case (byte)RcjLb.人工:
                    if (_Gc?.RcjTzfs<byte>("RGTC") != TzfsYT && rcj.IsShTc(gc))
                    {
                        return true;
                    }
                    return false;
                case (byte)RcjLb.材料:
                    if (_Gc?.RcjTzfs<byte>("CLTC") != TzfsYT && rcj.IsShTc(gc))
                    {
                        return true;
                    }
                    return false;
                case (byte)RcjLb.机械:
                    if (_Gc?.RcjTzfs<byte>("JXTC") != TzfsYT && rcj.IsShTc(gc))
                    {
                        return true;
                    }
                    return false;
                default:
                    return false;
            }
        }

      
        /// <summary>
        /// 获取工程全部子节点信息
        /// </summary>
        /// <param name="_Gc">当前工程</param>
        /// <param name="Filters">筛选条件</param>
        /// <returns></returns>
        public virtual object GetGc_AllChildren(ZaoJia_GcBase _Gc, string[] Filters)
        {
            // Unlike GetTccl, a null project yields null rather than an empty list.
            if (_Gc == null)
            {
                return null;
            }
            List<Gcxx> lst = new List<Gcxx>();
            ProjectModel pModel;//项目模块
            // Project data is looked up by ProjectGcGuid; when no entry is found the result is an
            // empty list.
            if (GlobalZaoJia.ZaoJiaData.TryGetValue(_Gc.ProjectGcGuid, out pModel))
            {
                // CopyGc receives the project's LstXmTree, the current project and an empty
                // string.
                lst = CopyGc(pModel.LstXmTree, _Gc,"");
            }
            return lst;
        }
    }
}
