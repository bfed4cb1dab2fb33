/*
 * Builds print data for two cost report tables of one unit project. GetJrgb reads the project's
 * computed labour/material/machinery summary from DicGcSource and returns rows grouped by
 * category, each group followed by a subtotal row, then a management-fee-and-profit row.
 * GetJsJrgxx turns each source summary row into a print row that carries both the base and the
 * settlement amounts. GetRcjhzBt returns one header row per resource category, sets its category
 * codes from the filter flags and fills it through GetAllRcj for every matching report source.
 */
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.JsPrintData
{
    /// <summary>
    /// 实体类数据源
    /// </summary>
    public partial class JsPrintData_STD
    {
        /// <summary>
        /// 建设工程单位工程取费汇总表
        /// </summary>
        /// <param name="_Gc"></param>
        /// <param name="filtersId">多个id可传0,1,2</param>
        /// <returns></returns>
        public virtual object GetJrgb(ZaoJia_GcBase _Gc, string[] filtersId)
        {
            List<Jrg> jrgData = new List<Jrg>();//人材机汇总信息
            //先拿出来人材机汇总（只要人工，材料，机械，小计,管理费和利润）
            var zjrch = DicGcSource[EpDataType.单位工程级_计算后的人材机汇总数据].GetData<IList<ZaoJia_GC_Jrg>>().Where(o => o.Xmlb != JrgXmlb.Hjje).ToList();
            // hj and jshj are reused for every subtotal: the base amount and the settlement
            // amount.
            decimal hj;
            decimal jshj;
            foreach (var item in zjrch)
            {
                // Only the two labour row types are listed. Any other Xmlb value is only output
                // through a subtotal or the fee row.
                if (item.Xmlb == JrgXmlb.Rgjrgf || item.Xmlb == JrgXmlb.Rgbxf)//人工
                {
                    jrgData.Add(GetJsJrgxx(_Gc, item));
                }
            }
            var RGXJ = zjrch.FirstOrDefault(o => o.Xmlb == JrgXmlb.Rgxj);
            // If a stored Rgxj subtotal exists its Hj is used. Otherwise only Rgjrgf rows are
            // summed and Rgbxf rows are left out. For example, Rgjrgf rows of 100 and 50 with no
            // Rgxj row give 150.
            hj = RGXJ == null ? zjrch.Where(o => o.Xmlb == JrgXmlb.Rgjrgf).Sum(p => p.Hj) : RGXJ.Hj;
            var RGXJjj = zjrch.FirstOrDefault(o => o.Xmlb == JrgXmlb.Rgxj);
            jshj = RGXJjj == null ? zjrch.Where(o => o.Xmlb == JrgXmlb.Rgjrgf).Sum(p => p.GetJsCommon().Hj) : RGXJjj.GetJsCommon().Hj;
            // Zdhj mirrors Hj, as in GetJsJrgxx, so subtotal rows and detail rows expose the same
            // columns.
            Jrg cl = new Jrg() { Xmlb = JrgXmlb.Rgxj, Mc = "人工小计", Hj = hj, Zdhj = hj, JsHj = jshj };
            jrgData.Add(cl);

            foreach (var item in zjrch)
            {
                if (item.Xmlb == JrgXmlb.Cljrgf || item.Xmlb == JrgXmlb.Clbxf)//材料
                {
                    jrgData.Add(GetJsJrgxx(_Gc, item));
                }
            }
            // Same fallback as for labour: Clxj if present, else the sum of Cljrgf rows only.
            var CLXJ = zjrch.FirstOrDefault(o => o.Xmlb == JrgXmlb.Clxj);
            hj = CLXJ == null ? zjrch.Where(o => o.Xmlb == JrgXmlb.Cljrgf).Sum(p => p.Hj) : CLXJ.Hj;
            var CLXJjj = zjrch.FirstOrDefault(o => o.Xmlb == JrgXmlb.Clxj);
            jshj = CLXJjj == null ? zjrch.Where(o => o.Xmlb == JrgXmlb.Cljrgf).Sum(p => p.GetJsCommon().Hj) : CLXJjj.GetJsCommon().Hj;
            cl = new Jrg() { Xmlb = JrgXmlb.Clxj, Mc = "材料小计", Hj = hj, Zdhj = hj, JsHj = jshj };
            jrgData.Add(cl);

            foreach (var item in zjrch)
            {
                if (item.Xmlb == JrgXmlb.Jxjrgf || item.Xmlb == JrgXmlb.Jxbxf)//机械
                {
                    jrgData.Add(GetJsJrgxx(_Gc, item));
                }
            }
            // Same fallback for machinery, with Jxxj or the sum of Jxjrgf rows.
            var JXXJ = zjrch.FirstOrDefault(o => o.Xmlb == JrgXmlb.Jxxj);
            hj = JXXJ == null ? zjrch.Where(o => o.Xmlb == JrgXmlb.Jxjrgf).Sum(p => p.Hj) : JXXJ.Hj;
            var JXXJjj = zjrch.FirstOrDefault(o => o.Xmlb == JrgXmlb.Jxxj);
            jshj = JXXJjj == null ? zjrch.Where(o => o.Xmlb == JrgXmlb.Jxjrgf).Sum(p => p.GetJsCommon().Hj) : JXXJjj.GetJsCommon().Hj;
            cl = new Jrg() { Xmlb = JrgXmlb.Jxxj, Mc = "施工机械小计", Hj = hj, Zdhj = hj, JsHj = jshj };
            jrgData.Add(cl);

            //获取四企业管理费和利润
            hj = zjrch.Where(o => o.Xmlb == 11 || o.Xmlb == 12).Sum(p => p.Hj);
            // The fee-and-profit row sums the rows with Xmlb 11 or 12, for both the base and the
            // settlement amounts.
            jshj = zjrch.Where(o => o.Xmlb == 11 || o.Xmlb == 12).Sum(p => p.GetJsCommon().Hj);
            cl = new Jrg() { Xmlb = 11, Xh = "四", Mc = "四、企业管理费和利润", Hj = hj, Zdhj = hj, JsHj = jshj };
            jrgData.Add(cl);
            // Only this last row gets JrgHj. It is taken from the Hjje row, and is 0 when that row
            // is absent.
            cl.JrgHj = (DicGcSource[EpDataType.单位工程级_计算后的人材机汇总数据].GetData<IList<ZaoJia_GC_Jrg>>()).FirstOrDefault(o => o.Xmlb == JrgXmlb.Hjje)?.Hj ?? 0;
            return jrgData;
        }
        /// <summary>
        /// 将基础人材机汇总赋值给新的打印类型
        /// </summary>
        /// <param name="_Gc"></param>
        /// <param name="rcj"></param>
        /// <returns></returns>
        public virtual Jrg GetJsJrgxx(ZaoJia_GcBase _Gc, ZaoJia_GC_Jrg rcj)
        {
            var jrg = rcj.AutoCopy<ZaoJia_GC_Jrg, Jrg>();
            // The cast reads Hj as declared on ZaoJia_GC_Jrg, so Zdhj starts equal to the copied
            // base total.
            jrg.Zdhj = ((ZaoJia_GC_Jrg)jrg).Hj;
            //结算部分
            jrg.JsSl = rcj.GetJsCommon().Sl;
            jrg.JsDj = rcj.GetJsCommon().Dj;
            jrg.JsHj = rcj.GetJsCommon().Hj;
            return jrg;
        }
        /// <summary>
        /// 工程建设人材机汇总表
        /// </summary>
        /// <param name="_Gc"></param>
        /// <param name="filtersId"></param>
        /// <returns></returns>
        public virtual object GetRcjhzBt(ZaoJia_GcBase _Gc, string[] filtersId)
        {
            List<Rcjhz> rcjList = new List<Rcjhz>();
            // By default there are three categories, so three rows come back.
            List<string> rcjType = new List<string> { "人工", "材料", "机械" };
            //使用本地
            bool _IsLocal = false;
            //结算汇总
            bool _IsHzjs = false;
            if (filtersId != null && filtersId.Any())
            {
                // Flag "1" adds main materials and equipment, giving five categories, and switches
                // to the second code table below.
                if (filtersId.Contains("1"))
                {
                    rcjType = new List<string> { "人工", "材料", "机械", "主材", "设备" };
                    _IsLocal = true;
                }
                // Flag "2" inserts a 小计 row after each category. With flags {"1","2"} the result
                // has 10 rows.
                if (filtersId.Contains("2"))
                {
                    _IsHzjs = true;
                }
            }
            for (int i = 0; i < rcjType.Count; i++)
            {
                Rcjhz rcj = new Rcjhz();
                // When flag "1" is not set, every category gets RcjLbMx 127 with RcjLb 1, 2 or 3.
                if (i == 0 && !_IsLocal)
                {
                    rcj.Xh = "一";
                    ((ZaoJia_Rcj)rcj).RcjLb = 1;
                    ((ZaoJia_Rcj)rcj).RcjLbMx = 127;
                }
                if (i == 1 && !_IsLocal)
                {
                    rcj.Xh = "二";
                    ((ZaoJia_Rcj)rcj).RcjLb = 2;
                    ((ZaoJia_Rcj)rcj).RcjLbMx = 127;
                }
                if (i == 2 && !_IsLocal)
                {
                    rcj.Xh = "三";
                    ((ZaoJia_Rcj)rcj).RcjLb = 3;
                    ((ZaoJia_Rcj)rcj).RcjLbMx = 127;
                }

                // When flag "1" is set, labour and material use RcjLbMx 0 and machinery keeps 127.
                if (i == 0 & _IsLocal)
                {
                    rcj.Xh = "一";
                    ((ZaoJia_Rcj)rcj).RcjLb = 1;
                    ((ZaoJia_Rcj)rcj).RcjLbMx = 0;
                }
                if (i == 1 & _IsLocal)
                {
                    rcj.Xh = "二";
                    ((ZaoJia_Rcj)rcj).RcjLb = 2;
                    ((ZaoJia_Rcj)rcj).RcjLbMx = 0;
                }
                if (i == 2 & _IsLocal)
                {
                    rcj.Xh = "三";
                    ((ZaoJia_Rcj)rcj).RcjLb = 3;
                    ((ZaoJia_Rcj)rcj).RcjLbMx = 127;
                }
                // Main materials and equipment both use RcjLb 2 (material) and are told apart by
                // RcjLbMx 1 or 2.
                if (i == 3 & _IsLocal)
                {
                    rcj.Xh = "四";
                    ((ZaoJia_Rcj)rcj).RcjLb = 2;
                    ((ZaoJia_Rcj)rcj).RcjLbMx = 1;
                }
                if (i == 4 & _IsLocal)
                {
                    rcj.Xh = "五";
                    ((ZaoJia_Rcj)rcj).RcjLb = 2;
                    ((ZaoJia_Rcj)rcj).RcjLbMx = 2;
                }

                // Mc1 and Leibie take the category text at the same index, so their order must
                // match the code blocks above.
                rcj.Mc1 = rcjType[i];
                rcj.Leibie = rcjType[i];
                ((ZaoJia_Rcj)rcj).Bz = "";
                // Only report sources whose parent is RcjhzBt are considered.
                var dataList = ListReportSources.Where(o => o.ParentDataName == "RcjhzBt");
                foreach (var item in dataList)
                {
                    // A null Filters value becomes an empty array. Otherwise the value is split on
                    // ';' and passed to GetAllRcj.
                    string[] filters = item.Filters == null ? new string[] { } : item.Filters.Split(';');

                    // If more than one AllRcj source matches, each call overwrites AllRcj and the
                    // last one wins.
                    if (item.DataName == "AllRcj")
                    {
                        rcj.AllRcj = GetAllRcj(_Gc, filters, rcj);
                    }
                }
                rcjList.Add(rcj);
                if (_IsHzjs)
                {
                    Rcjhz rcj2 = new Rcjhz();
                    rcj2.Mc1 = "小计";
                    rcj2.Leibie = "小计";
                    // The subtotal copies XHj after the AllRcj step. It carries no detail rows.
                    rcj2.XHj = rcj.XHj;
                    rcj2.AllRcj = null;
                    rcjList.Add(rcj2);
                }
            }
            return rcjList;
        }



    }
}
