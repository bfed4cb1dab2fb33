/*
 * Builds the row lists for cost-estimate print reports from per-project data that must already be
 * loaded into DicGcSource under the matching EpDataType before any getter runs. Each getter casts
 * its list out of that dictionary, filters it by string filter codes such as "1" to "5", copies
 * each kept item into a print model with PrintData_STD.AutoCopy, and then fills the settlement
 * columns from GetJsCommon or GetJsExpand. GetSpyxcqz inserts group subtotal rows, GetGfsj assigns
 * dotted sequence numbers, and GetDe nests main-material rows through ListReportSources and
 * GetYsData.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.JsPrintData
{
    /// <summary>
    /// 造价工具打印数据标准实现类
    /// </summary>
    public partial class JsPrintData_STD
    {
        public static IEpLog log = new EpLog(typeof(JsPrintData_STD));
        public CommonFunctions_STD commonstd = CommonFunctions_STD.GetInstance();
        #region 基本信息
        public string DataName = "";
        public string[] Filters = new string[] { };
        /// <summary>
        /// Looking up a key that was never added throws KeyNotFoundException, so the loader must
        /// fill every type a getter reads.
        /// </summary>
        public ConcurrentDictionary<EpDataType, Object> DicGcSource = new ConcurrentDictionary<EpDataType, Object>();

        public ConcurrentDictionary<Object, string> DicGcQdXhSource = new ConcurrentDictionary<Object, string>();
        public ConcurrentDictionary<Object, string> DicGcCsXhSource = new ConcurrentDictionary<Object, string>();
        #endregion

        /// <summary>
        /// Returns the rows as a list of Suopxcqz, or null when no project is given.
        /// </summary>
        public Object GetSpyxcqz(ZaoJia_GcBase _Gc, string[] filtersId)
        {
            if (_Gc == null)
            {
                return null;
            }
            List<Suopxcqz> sys = new List<Suopxcqz>();
            var lstAll = DicGcSource[EpDataType.t_ZaoJia_Gc_Spxcqz] as IList<ZaoJia_GC_Spxcqz>;
            var lstMb = lstAll.ToList();
            // Distinct Qfid values are taken from the unfiltered list in order of first
            // appearance, so the positions used by numQfid below are stable.
            var lstQfid = lstMb.Select(o => o.Qfid).Distinct().ToList();
            int numQfid = 1; //循环是哪个区分段
            bool blQfShow = false;
            // TryParse leaves dqfMode at 0 when the setting is missing or not numeric, which
            // selects the default mode.
            int.TryParse(_Gc.Xm.GetValue("XMGK", "QtxmDqfMode"),out var dqfMode);
            // Group view is used only when filter "1" is requested and there is more than one
            // distinct Qfid.
            if (filtersId.Contains("1") && lstQfid.Count() > 1)
            { //"工程量清单、计价表"表头
                blQfShow = true;
            }

            // Mode 1 drops rows with Cch equal to 1, while every other mode keeps only rows with
            // Cch above 0.
            if (dqfMode == 1)
            {
                lstMb = lstMb.Where(o => o.Cch != 1).ToList();
            }

            else
            {
                lstMb = lstMb.Where(o => o.Cch > 0).ToList();
            }
            // In group view rows with Qfid 0 are left out; otherwise only Qfid 0 rows are printed.
            foreach (var o in lstMb)
            {
                //工程量清单、计价表
                if (blQfShow && o.Qfid == 0)
                {
                    continue;
                }
                //技术标
                if (!blQfShow && o.Qfid != 0)
                {
                    continue;
                }
                // A subtotal row is emitted before the first row of each group, only in mode 0.
                // Example: distinct Qfid [0,3,5] starts at index 1, so the first Qfid 3 row adds a
                // header and moves to index 2, and the first Qfid 5 row adds a header and wraps to
                // 0; Qfid 0 rows are already skipped, so no further header is added.
                if (blQfShow && o.Qfid == lstQfid[numQfid] && dqfMode == 0)
                {
                    Suopxcqz suopxcqz_lb = new Suopxcqz();
                    // The header text is the Gclx of the pricing-method entry whose Qfid matches
                    // the current group.
                    suopxcqz_lb.Mc = GlobalZaoJia.gSet.DeData.DicJjcx[_Gc.GetJjff().ToString()].FirstOrDefault(o => o.Qfid == lstQfid[numQfid]).Gclx;
                    // The subtotal sums Hj over the already filtered rows of that group.
                    suopxcqz_lb.Hj = lstMb.Sum(o => o.Qfid == lstQfid[numQfid] ? o.Hj : 0);
                    sys.Add(suopxcqz_lb);
                    numQfid++;
                    if (numQfid >= lstQfid.Count())
                    {
                        numQfid = 0;
                    }
                }
                var xmlbXmgk = PrintData_STD.AutoCopy<ZaoJia_GC_Spxcqz, Suopxcqz>(o);
                xmlbXmgk.JsSl = o.GetJsCommon().Sl;
                xmlbXmgk.JsDj = o.GetJsCommon().Dj;
                xmlbXmgk.JsHj = o.GetJsCommon().Hj;
                sys.Add(xmlbXmgk);
            }
            return sys;
        }

        /// <summary>
        /// Keeps rows whose Xmlb is "4" or "5" or starts with "4."; filter "1" also admits "14",
        /// "15" and "14." rows.
        /// </summary>
        public virtual Object GetGfsj(ZaoJia_GcBase _Gc, string[] filtersId)
        {
            int numindex = 1;
            List<Dwhz> sys = new List<Dwhz>();
            var lstAll = DicGcSource[EpDataType.t_ZaoJia_Gc_Dwhz] as IList<ZaoJia_GC_Dwhz>;
            var lstMb = lstAll.Where(o => o.Xmlb.Left(2) == "4." || o.Xmlb == "4" || o.Xmlb == "5").ToList();
            if (filtersId != null && filtersId.Contains("1"))
            {
                lstMb = lstAll.Where(o => o.Xmlb.Left(2) == "4." || o.Xmlb == "4" || o.Xmlb == "5" || o.Xmlb.Left(3) == "14." || o.Xmlb == "14" || o.Xmlb == "15").ToList();
            }
            foreach (var o in lstMb)
            {
                var x = PrintData_STD.AutoCopy<ZaoJia_GC_Dwhz, Dwhz>(o);
                // Left(2) == "14" also matches "14.x" rows, so the whole material price-difference
                // block is skipped when the project is not a contract and Cytc is off.
                if (!_Gc.IsHt() && _Gc.GetJsExpand().Cytc == false && (o.Xmlb.Left(2) == "14" || o.Xmlb == "15"))
                { //材料调差：非合同且未勾选【材料调差】时不显示
                    continue;
                }
                x.JsJsjs = o.GetJsCommon().Jsjs;
                x.JsJsgs = o.GetJsCommon().Jsgs;
                x.JsFl = o.GetJsCommon().Fl;
                x.JsJe = o.GetJsCommon().Hj;
                // Top-level rows take a running number, and dotted rows reuse the last top-level
                // number before their suffix. Example: "4" gives "1" and advances numindex to 2;
                // "4.1" keeps ".1" and becomes "1.1"; "5" gives "2".
                if (x.Xmlb.Contains("."))
                {
                    x.Xh = x.Xmlb.Right(x.Xmlb.Length - x.Xmlb.IndexOf("."));
                    x.Xh = x.Xh.Insert(0, (numindex - 1).ToString());
                }
                else
                {
                    x.Xh = numindex.ToString();
                    numindex++;
                }
                sys.Add(x);
            }
            return sys;
        }

        /// <summary>
        /// objQd is the parent item; when it is a ZaoJia_GC_Zhys, rows come from under it,
        /// otherwise from the whole Zhys list.
        /// </summary>
        public virtual Object GetDe(ZaoJia_GcBase _Gc, string[] filtersId, Object objQd)
        {
            IList<ZaoJia_GC_Zhys> lstqds = new List<ZaoJia_GC_Zhys>();
            List<Fbfx> sys = new List<Fbfx>();
            int numindexZH = 1; //序号
            ZaoJia_GC_Zhys Qd = objQd as ZaoJia_GC_Zhys;
            if (Qd != null)
            {
                // Filter "5" takes descendants at every depth, while without it only direct
                // children are used.
                if (filtersId != null && filtersId.Contains("5"))
                {
                    lstqds = Qd.Descendants<ZaoJia_GC_Zhys>().Where(o => o.ZhysLb == 0 && o.IsDel == false).ToList();
                }
                else
                {
                    lstqds = Qd.Children.OfType<ZaoJia_GC_Zhys>().Where(o => o.ZhysLb == 0 && o.IsDel == false).ToList();//必须加children条件，要不会加错。
                }

            }
            else
            {
                if (filtersId != null && filtersId.Contains("5"))
                {
                    lstqds = (DicGcSource[EpDataType.t_ZaoJia_Gc_Zhys] as IList<ZaoJia_GC_Zhys>).Where(o => o.Cslb == 0 && o.ZhysLb == 0 && o.IsDel == false).ToList();
                }
                else
                {
                    // Without filter "5" only top-level rows (Cch 0) are kept.
                    lstqds = (DicGcSource[EpDataType.t_ZaoJia_Gc_Zhys] as IList<ZaoJia_GC_Zhys>).Where(o => o.Cslb == 0 && o.ZhysLb == 0 && o.Cch == 0 && o.IsDel == false).ToList();
                }
            }

            // Codes "2", "3" and "4" opt in the 简, 独 and 换 rows; each absent code removes its
            // kind. A null or empty filter array keeps all of them.
            if (filtersId != null && filtersId.Length > 0)
            {
                if (!filtersId.Contains("2"))
                {
                    lstqds = lstqds.Where(o => o.ZhysLb == 0 && o.Zmlb != "简").ToList();
                }
                if (!filtersId.Contains("3"))
                {
                    lstqds = lstqds.Where(o => o.ZhysLb == 0 && o.Zmlb != "独").ToList();
                }
                if (!filtersId.Contains("4"))
                {
                    lstqds = lstqds.Where(o => o.ZhysLb == 0 && o.Zmlb != "换").ToList();
                }
                // Filter "1" places each row's direct children right after it, and those children
                // may have a ZhysLb other than 0.
                if (filtersId.Contains("1"))
                {
                    List<ZaoJia_GC_Zhys> gclSource = new List<ZaoJia_GC_Zhys>();
                    foreach (ZaoJia_GC_Zhys item in lstqds)
                    {
                        gclSource.Add(item);
                        if (item.Children?.Count > 0)
                        {
                            foreach (ZaoJia_GC_Zhys children in item.Children)
                            {
                                gclSource.Add(children);
                            }
                        }
                    }
                    lstqds = new List<ZaoJia_GC_Zhys>();
                    lstqds = gclSource;
                }
            }

            foreach (var o in lstqds)
            {
                // Rows with an empty Mc are dropped without using up a sequence number.
                if (!string.IsNullOrEmpty(o.Mc))
                {
                    Fbfx yssl_item = PrintData_STD.AutoCopy<ZaoJia_GC_Zhys, Fbfx>(o);
                    yssl_item.DeAwf = yssl_item.Aqwmf;
                    yssl_item.Aqwm = yssl_item.Aqwmf;

                    // Each sub-source whose parent is "De" and whose name is "DeZycl" fills DeZycl
                    // for this row through GetYsData, with its filter string split on ';'.
                    if (ListReportSources != null)
                    {
                        if (ListReportSources.Any(o => o.ParentDataName == "De")) //取对应的数据源
                        {
                            foreach (RepSourceRelation data in ListReportSources.Where(o => o.ParentDataName == "De")) //取gc对应的子数据集
                            {
                                string[] filter = data.Filters == null ? new string[] { } : data.Filters.Split(';');
                                switch (data.DataName)
                                {
                                    case "DeZycl": //主要材料
                                        yssl_item.DeZycl = GetYsData(_Gc, "DeZycl", filter, o);
                                        break;
                                }
                            }
                        }
                    }
                    if (objQd != null)
                    {
                        // Per-unit quantity is the row quantity divided by the parent quantity,
                        // falling back to the raw quantity when the parent's is 0. Example: 20
                        // over 4 gives 5; the settlement figures from the "Js" entry follow the
                        // same rule.
                        yssl_item.QdGcl = Qd.Yssl == 0 ? yssl_item.Yssl : yssl_item.Yssl / Qd.Yssl;
                        var qdCz = Qd.GetJsExpand().DataDictionary["Js"].Sl;
                        yssl_item.JsYssl = o.GetJsExpand().DataDictionary["Js"].Sl;
                        yssl_item.JsQdGcl = qdCz == 0 ? yssl_item.JsYssl : yssl_item.JsYssl / qdCz;
                    }

                    // Only category 0 rows are numbered, so child rows added by filter "1" stay
                    // unnumbered unless they are category 0.
                    if (yssl_item.ZhysLb == 0)
                    {
                        yssl_item.Xh = numindexZH.ToString();
                        numindexZH++;
                    }
                    // Category 5 rows put Zhhj into a separate main-material or equipment total
                    // and label Bh, so that the two can be summed apart.
                    if (yssl_item.ZhysLb == 5) //主材与设备要分别统计总价
                    {
                        if (yssl_item.Zmlb == "主")
                        {
                            yssl_item.Zchj = yssl_item.Zhhj;
                            yssl_item.Bh = "主材";
                        }
                        if (yssl_item.Zmlb == "设")
                        {
                            yssl_item.Sbhj = yssl_item.Zhhj;
                            yssl_item.Bh = "设备";
                        }
                    }
                    sys.Add(yssl_item);
                }
            }
            return sys;
        }

        /// <summary>
        /// 取得人材机设备
        /// </summary>
        /// <param name="_Gc"></param>
        /// <param name="Qd"></param>
        /// <returns></returns>
        public virtual List<ZaoJia_GC_Dezc> GetQdrcj(ZaoJia_GcBase _Gc, ZaoJia_GC_Zhys Qd)
        {
            // Returns the labour, material and equipment list that QdRcj builds for the given
            // item.
            return basePrintData_Std.GcFunc.Zhys.QdRcj(Qd);
        }
    }
}
