/*
 * Builds row lists of Gcxx objects for printed project reports by copying nodes from the project
 * tree cached in GlobalZaoJia.ZaoJiaData under ProjectGcGuid. Each row gets a sequence number, an
 * area-based unit price and fee totals read from the node's calculation results and its fee-ratio
 * list. Parent nodes with Lb 2 take their fee-ratio amounts summed from their Lb 3 children, which
 * GetQfblValue looks up by fee code. GetFbxQd is separate: it gathers Zhys items with ZhysLb 1
 * from a nested tree into a caller-supplied list.
 */
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.JsPrintData
{
    public partial class JsPrintData_STD
    {
        /// <summary>
        /// Walks Fb's children depth-first and appends every non-blank, non-deleted child with
        /// ZhysLb 1 to ListQd, recursing into children of any other category except 0. A child with
        /// ZhysLb 0 ends the scan of its own sibling level, but the caller's level continues with
        /// its next sibling.
        /// </summary>
        public void GetFbxQd(ZaoJia_GC_Zhys Fb, ref IList<ZaoJia_GC_Zhys> ListQd)
        {
            if (Fb == null || ListQd == null)
            {
                return;
            }
            foreach (var item in Fb.Children)
            {
                var tempItem = item as ZaoJia_GC_Zhys;
                if (tempItem.IsBlank || tempItem.IsDel)
                {
                    continue;
                }
                if (tempItem.ZhysLb == 1 && ListQd != null)
                {
                    ListQd.Add(tempItem);
                }
                else if (tempItem.ZhysLb == 0)
                {
                    // Returning here skips all remaining siblings at this level, not just this
                    // child.
                    return;
                }
                else
                {
                    GetFbxQd(tempItem, ref ListQd);
                }
            }
        }

        /// <summary>
        /// 获取工程信息
        /// </summary>
        /// <param name="_Gc"></param>
        /// <returns></returns>
        public virtual object GetGc_Children(ZaoJia_GcBase _Gc, string[] Filters)
        {
            // A null node gives null here, while the other row builders give an empty list.
            if (_Gc == null)
            {
                return null;
            }
            var result = new List<Gcxx>();
            // If the project is not in the cache, the method returns the empty list.
            if (GlobalZaoJia.ZaoJiaData.TryGetValue(_Gc.ProjectGcGuid, out var data))
            {
                // Too few tree nodes to hold children of this level, so no rows are produced.
                if (_Gc.Lb == 1 && data.LstXmTree.Count <= 1)
                {
                    return result;
                }
                if (_Gc.Lb == 2 && data.LstXmTree.Count <= 2)
                {
                    return result;
                }
                var no = 0;
                foreach (var item in _Gc.Children(data.LstXmTree))
                {
                    var tempGc = item.AutoCopy<ZaoJia_GcBase, Gcxx>();
                    // Rows are numbered "1", "2", … in the order Children returns them.
                    tempGc.Xh = (++no).ToString();
                    tempGc.RcjTzHj = item.GetJsCommon().JeWithRcj.Hj;
                    tempGc.Jzmj = tempGc.Xmmj;
                    // Unit price is total cost over area, with 0 when the area is 0 so the
                    // division never runs on a zero divisor.
                    tempGc.Dfzj = tempGc.Xmmj == 0 ? 0 : (tempGc.Zzj / tempGc.Xmmj);
                    tempGc.JsZzj = item.GetJsCommon().Zzj;
                    tempGc.GfHj = item.GetJsCommon().JeWithRcj.JcGf + item.GetJsCommon().JeWithoutRcjTz.GfHj;
                    // Lb 2 rows take fee amounts from their Lb 3 children instead of their own
                    // figures.
                    if (tempGc.Lb == 2)
                    {
                        var lstXmChild = GlobalZaoJia.ZaoJiaData[_Gc.ProjectGcGuid].LstXmTree.Where(p => p.Lb == 3 && p.ParentGId == item.GId).ToList();
                        tempGc.Clzgf = 0;
                        tempGc.Zgj = 0;
                        tempGc.ZljeHj = 0;
                        tempGc.ZygczgHj = 0;
                        tempGc.Aqwm = 0;
                        // GfHj is zeroed and only set back to this node's own value when at least
                        // one Lb 3 child exists, so a childless Lb 2 row reports 0.
                        tempGc.GfHj = 0;
                        foreach (var dxItem in lstXmChild)
                        {
                            var Qfbl = dxItem.GcData(EpDataType.工程_费用比例, false) as ListEx<ZaoJia_GC_Qfbl>;
                            tempGc.Clzgf += GetQfblValue(Qfbl, "CLZGJ");
                            // Zgj is the sum of the CLZGJ and ZYGCZG amounts, so it always equals
                            // Clzgf plus ZygczgHj.
                            tempGc.Zgj += GetQfblValue(Qfbl, "CLZGJ");
                            tempGc.Zgj += GetQfblValue(Qfbl, "ZYGCZG");
                            tempGc.ZljeHj += GetQfblValue(Qfbl, "ZLJE");
                            tempGc.ZygczgHj += GetQfblValue(Qfbl, "ZYGCZG");
                            tempGc.Aqwm += GetQfblValue(Qfbl, "AQWMSGF");
                            tempGc.GfHj = item.GetJsCommon().JeWithRcj.JcGf + item.GetJsCommon().JeWithoutRcjTz.GfHj;
                        }
                    }
                    result.Add(tempGc);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns Blsz of the first entry whose FyBh matches the code, or 0 when none matches.
        /// With duplicate codes only the first counts.
        /// </summary>
        public decimal GetQfblValue(ListEx<ZaoJia_GC_Qfbl> lstQfbl, string FyBh)
        {
            var data = lstQfbl.FirstOrDefault(o => o.FyBh == FyBh);
            if (data != null)
            {
                return data.Blsz;
            }
            return 0;
        }

        /// <summary>
        /// 获取单项详细名称
        /// </summary>
        /// <param name="_Gc"></param>
        /// <param name="filtersId"></param>
        /// <returns></returns>

        public virtual object GetDxxxMx(ZaoJia_GcBase _Gc, string[] filtersId)
        {
            var result = new List<Gcxx>();
            if (_Gc == null)
            {
                return result;
            }
            decimal no = 0;
            List<ZaoJia_GcBase> lstXmChild = new List<ZaoJia_GcBase>();
            var tmp_IsExistMajor = GlobalZaoJia.ZaoJiaData.TryGetValue(_Gc.ProjectGcGuid, out var data);
            if (tmp_IsExistMajor)
            {
                // By default only Lb 2 and Lb 3 nodes under _Gc, including _Gc itself, are listed.
                lstXmChild = _Gc.ThisWithAllChildren(data.LstXmTree).Where(a => a.Lb == 3 || a.Lb == 2).ToList();
            }
            if (tmp_IsExistMajor && filtersId.Contains("1"))
            {
                // Filter "1" replaces that list with every non-deleted node of any Lb.
                lstXmChild = _Gc.ThisWithAllChildren(data.LstXmTree).Where(a => a.IsDel == false).ToList();
            }
            foreach (var dxItem in lstXmChild)
            {
                var tempGc = dxItem.AutoCopy<ZaoJia_GcBase, Gcxx>();
                // Numbering is hierarchical: an Lb 2 node starts the next whole number and each
                // following node adds 0.1. For example, Lb 2, Lb 3, Lb 3, Lb 2 gives 1, 1.1, 1.2,
                // 2.
                if (tempGc.Lb == 2)
                {
                    no = Math.Floor(no) + 1;
                }
                else
                {
                    no += new decimal(0.1);
                }
                // "#.##" drops trailing zeros and a leading zero, so 1.0 prints "1" and a node
                // before any Lb 2 node prints ".1".
                tempGc.Xh = no.ToString("#.##");
                tempGc.Jzmj = tempGc.Xmmj;
                // When the area is 0, Dfzj keeps the value copied from the node.
                if (tempGc.Jzmj != 0)
                {
                    tempGc.Dfzj = tempGc.Zzj / tempGc.Jzmj;
                }
                tempGc.JsZzj = dxItem.GetJsCommon().Zzj;

                tempGc.Clzgf = 0;
                tempGc.Zgj = 0;
                tempGc.ZljeHj = 0;
                tempGc.ZygczgHj = 0;
                tempGc.Aqwm = 0;
                tempGc.GfHj = 0;
                // For an Lb 2 node, fees and GfHj are summed over its Lb 3 children in the same
                // project. Any other node uses its own fee ratios.
                if (tempGc.Lb == 2)
                {
                    foreach (var item in GlobalZaoJia.ZaoJiaData[_Gc.ProjectGcGuid].LstXmTree.Where(p => p.ProjectGcGuid == _Gc.ProjectGcGuid && p.Lb == 3 && p.ParentGId == dxItem.GId).ToList())
                    {
                        var Qfbl = item.GcData(EpDataType.工程_费用比例, false) as ListEx<ZaoJia_GC_Qfbl>;
                        var lstChild = (item.GcData(EpDataType.工程_单位换算, false) as IList<ZaoJia_GC_Dwhz>).ToList();
                        tempGc.Clzgf += GetQfblValue(Qfbl, "CLZGJ");
                        tempGc.Zgj += GetQfblValue(Qfbl, "CLZGJ");
                        tempGc.Zgj += GetQfblValue(Qfbl, "ZYGCZG");
                        tempGc.ZljeHj += GetQfblValue(Qfbl, "ZLJE");
                        tempGc.ZygczgHj += GetQfblValue(Qfbl, "ZYGCZG");
                        tempGc.Aqwm += GetQfblValue(Qfbl, "AQWMSGF");
                        // Unlike GetGc_Children, GfHj here accumulates across children rather than
                        // being overwritten.
                        tempGc.GfHj += item.GetJsCommon().JeWithRcj.JcGf + item.GetJsCommon().JeWithoutRcjTz.GfHj;
                    }
                }
                else
                {
                    var Qfbl1 = dxItem.GcData(EpDataType.工程_费用比例, false) as ListEx<ZaoJia_GC_Qfbl>;
                    var lstChild1 = (dxItem.GcData(EpDataType.工程_单位换算, false) as IList<ZaoJia_GC_Dwhz>).ToList();
                    tempGc.Clzgf += GetQfblValue(Qfbl1, "CLZGJ");
                    tempGc.Zgj += GetQfblValue(Qfbl1, "CLZGJ");
                    tempGc.Zgj += GetQfblValue(Qfbl1, "ZYGCZG");
                    tempGc.ZljeHj += GetQfblValue(Qfbl1, "ZLJE");
                    tempGc.ZygczgHj += GetQfblValue(Qfbl1, "ZYGCZG");
                    tempGc.Aqwm += GetQfblValue(Qfbl1, "AQWMSGF");
                    // GfHj is the node's own measure fee from JeWithRcj plus its fee total from
                    // JeWithoutRcjTz.
                    tempGc.GfHj = dxItem.GetJsCommon().JeWithRcj.JcGf + dxItem.GetJsCommon().JeWithoutRcjTz.GfHj;
                }
                result.Add(tempGc);
            }
            return result;
        }

        /// <summary>
        /// 获取项目单项信息
        /// </summary>
        /// <param name="_Gc"></param>
        /// <returns></returns>
        protected virtual object GetXmmxx(ZaoJia_GcBase _Gc, string[] filtersId)
        {
            var result = new List<Gcxx>();
            if (_Gc == null)
            {
                return result;
            }
            // Takes every Lb 2 node in the whole project tree, not only those under _Gc. The cache
            // is read by indexer, so the project must already be loaded.
            var lstXmChild = GlobalZaoJia.ZaoJiaData[_Gc.ProjectGcGuid].LstXmTree.Where(p => p.Lb == 2).ToList();

            foreach (var item in lstXmChild)
            {
                var tempGc = item.AutoCopy<ZaoJia_GcBase, Gcxx>();
                // A missing DicFy or key counts as 0.
                var item_clzgj = item.DicFy != null && item.DicFy.ContainsKey("CLZGJ") ? item.DicFy["CLZGJ"] : 0;
                var item_cxgcsg = item.DicFy != null && item.DicFy.ContainsKey("ZYGCZG") ? item.DicFy["ZYGCZG"] : 0;
                tempGc.Zgj = item_clzgj + item_cxgcsg;
                // Total cost is the sum of the totals with and without the Rcj adjustment.
                tempGc.JsZzj = item.GetJsCommon().JeWithRcj.Hj + item.GetJsCommon().JeWithoutRcjTz.Hj;
                tempGc.GfHj = item.GetJsCommon().JeWithoutRcjTz.GfHj + item.GetJsCommon().JeWithRcj.JcGf;

                var lstDxChild = GlobalZaoJia.ZaoJiaData[_Gc.ProjectGcGuid].LstXmTree.Where(p => p.Lb == 3 && p.ParentGId == item.GId).ToList();
                tempGc.Aqwm = 0;
                foreach (var dxItem in lstDxChild)
                {
                    var Qfbl = dxItem.GcData(EpDataType.工程_费用比例, false) as ListEx<ZaoJia_GC_Qfbl>;
                    // A child without a fee-ratio list or without an AQWMSGF entry adds 0.
                    tempGc.Aqwm += Qfbl?.FirstOrDefault(o => o.FyBh == "AQWMSGF")?.Blsz ?? 0;
                }
                result.Add(tempGc);
            }
            return result;
        }
    }
}
