/*
 * Builds print rows for a project's measures items, other items and provisional-price materials,
 * plus a subtotal row for a section. Each method reads its source collection from DicGcSource by
 * EpDataType and copies entity records into print models (FbfxAndCsxm, Qtxm, Zbcl). It then fills
 * in settlement values from each record's expansion data. GetQtxmMx can also insert group rows
 * between other-item rows when the items fall into several Qfid groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Settings;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.JsPrintData
{
    using Qtxm = Alvorio.ZaoJia.NetCore.WPF.PrintModel.Qtxm;
    public partial class JsPrintData_STD
    {
        #region 公用方法

        /// <summary>
        /// 获取工程分部分项
        /// </summary>
        /// <param name="fb"></param>
        public virtual FbfxAndCsxm GetFbxj(ZaoJia_GC_Zhys fb)
        {
            // A null section yields an empty FbfxAndCsxm, not null, so callers can always add the
            // result.
            FbfxAndCsxm fbfx = new FbfxAndCsxm();
            if (fb == null)
            {
                return fbfx;
            }
            fbfx.Cch = fb.Cch;
            fbfx.Mc = "分部小计";
            fbfx.Zhhj = fb.Zhhj;
            fbfx.ZhysLb = 99;
            // Both Zgf and Zghj are filled from the source's Zghj.
            fbfx.Zgf = fb.Zghj;
            fbfx.Zghj = fb.Zghj;
            fbfx.Rgf = fb.Rgf;
            fbfx.Clf = fb.Clf;
            fbfx.Jxf = fb.Jxf;
            fbfx.Glf = fb.Glf;
            fbfx.Lr = fb.Lr;
            fbfx.Fxf = fb.Fxf;
            fbfx.Gf = fb.Gf;
            fbfx.Sj = fb.Sj;
            fbfx.Zhdj = fb.Zhdj;
            return fbfx;
        }
        /// <summary>
        /// 获取措施项目
        /// </summary>
        /// <param name="_Gc">当前工程</param>
        /// <param name="filtersId"></param>
        /// <param name="Fb"></param>
        /// <returns></returns>
        public virtual object GetZjcsMx(ZaoJia_GcBase _Gc, string[] filtersId, ZaoJia_GC_Zhys Fb = null)
        {
            List<FbfxAndCsxm> _lstFb = new List<FbfxAndCsxm>();
            IList<ZaoJia_GC_Zhys> IEnumZjcs = new List<ZaoJia_GC_Zhys>();
            // With a parent, GetCsxmMx fills IEnumZjcs through ref using filtersId. Otherwise the
            // list holds undeleted gcbase_zhys rows with Cslb 1 that are either ZhysLb 2, or
            // ZhysLb 4 with Cch above 0.
            if (Fb != null)
            {
                basePrintData_Std.GetCsxmMx(Fb, filtersId, ref IEnumZjcs);
            }
            else
            {
                //获取第一级措施项目
                IEnumZjcs = (DicGcSource[EpDataType.gcbase_zhys] as IList<ZaoJia_GC_Zhys>).Where(o => o.Cslb == 1 && ((o.ZhysLb == 4 && o.Cch > 0) || o.ZhysLb == 2) && !o.IsDel).ToList();
            }
            foreach (ZaoJia_GC_Zhys itemCs in IEnumZjcs)
            {
                FbfxAndCsxm fbfx = itemCs.AutoCopy<ZaoJia_GC_Zhys, FbfxAndCsxm>();
                // JsZhhj and JsFl are read from the "Js" entry of each record's expansion
                // dictionary.
                fbfx.JsZhhj = itemCs.GetJsExpand().DataDictionary["Js"].Hj;
                fbfx.JsFl = itemCs.GetJsExpand().DataDictionary["Js"].Fl;
                if (itemCs.ZhysLb == 4)
                {
                    fbfx.Xh = "";
                }
                // When filtersId is given, every row is kept. When it is null, only rows with Cch
                // 0 are kept.
                if (filtersId != null)
                    _lstFb.Add(fbfx);
                if (filtersId == null && fbfx.Cch == 0)
                {
                    _lstFb.Add(fbfx);
                }
            }
            return _lstFb;
        }
        /// <summary>
        /// 其他项目明细
        /// </summary>
        public virtual object GetQtxmMx(ZaoJia_GcBase _Gc, string[] filtersId)
        {
            if (_Gc == null) { return null; }
            List<Qtxm> lstQtxm = new List<Qtxm>();
            // Rows whose Xmlb is "5" are excluded.
            IList<ZaoJia_GC_Qtxm> IEnumQtxm = (DicGcSource[EpDataType.GcBaseQTxm] as IList<ZaoJia_GC_Qtxm>).Where(o => o.Xmlb != "5").ToList();
            // TryParse leaves Dqfalgorithm at 0 when the setting is missing or not numeric, which
            // enables group rows below.
            Int32.TryParse(_Gc.Xm.GetValue("XMGK", "QtxmDqfMode"), out int Dqfalgorithm);
            //获取区分的类型
            IList<short> lstQfid = IEnumQtxm.Select(o => o.Qfid).Distinct().ToList();
            int numQfid = 1;
            bool _isshowClf = false;
            // Grouped mode needs filter "1" and more than one distinct Qfid; Distinct keeps
            // first-appearance order.
            if (filtersId.Contains("1") && lstQfid.Count() > 1)
            {
                _isshowClf = true;
            }
            foreach (ZaoJia_GC_Qtxm itemQtxm in IEnumQtxm)
            {
                // Grouped mode skips Qfid 0 rows; ungrouped mode keeps only Qfid 0 rows.
                if (_isshowClf && itemQtxm.Qfid == 0)
                {
                    continue;
                }
                if (!_isshowClf && itemQtxm.Qfid != 0)
                {
                    continue;
                }
                // A group row is emitted before the first row of the expected group. For example,
                // with lstQfid = [0, 3, 5], the first Qfid 3 row inserts a row for 3 and numQfid
                // becomes 2. The first Qfid 5 row then inserts a row for 5, and numQfid reaches 3
                // and wraps to 0.
                if (_isshowClf && itemQtxm.Qfid == lstQfid[numQfid]
                    && Dqfalgorithm == 0)
                {
                    Qtxm itemqft = new Qtxm();
                    Jjcx jjcxPt = GlobalZaoJia.gSet.DeData.DicJjcx[_Gc.GetJjff().ToString()].FirstOrDefault(o => o.Qfid == lstQfid[numQfid]);
                    itemqft.Mc = jjcxPt.Gclx;
                    // The group total sums Je only over that group's Cch 1 rows.
                    itemqft.Je = IEnumQtxm.Sum(o => o.Qfid == lstQfid[numQfid] && o.Cch == 1 ? o.Je : 0);
                    lstQtxm.Add(itemqft);
                    numQfid++;
                    if (numQfid >= lstQfid.Count())
                    {
                        numQfid = 0;
                    }
                }
                Qtxm _qfxm = itemQtxm.AutoCopy<ZaoJia_GC_Qtxm, Qtxm>();
                _qfxm.Jsje = itemQtxm.GetJsCommon().Je;
                // Xmlb 2.1, 2.2, 3 and 4 get a Bz2 note pointing to the matching detail table.
                if (_qfxm.Xmlb == "2.1")
                {
                    _qfxm.Bz2 = "明细详见材料暂估价表";
                }
                if (_qfxm.Xmlb == "2.2")
                {
                    _qfxm.Bz2 = "明细详见专业工程暂估价表";
                }
                if (_qfxm.Xmlb == "3")
                {
                    _qfxm.Bz2 = "明细详见计日工表";
                }
                if (_qfxm.Xmlb == "4")
                {
                    _qfxm.Bz2 = "明细详见总承包服务费计价表";
                }
                lstQtxm.Add(_qfxm);
            }
            return lstQtxm;
        }
        /// <summary>
        /// 自采材料汇总表
        /// </summary>
        public object GetClZgj(ZaoJia_GcBase _Gc, string[] filtersId)
        {
            var lstGclzj = new List<Zbcl>();
            // A null project or missing summary list returns the empty list.
            if (_Gc == null) { return lstGclzj; }
            //人材机汇总表
            var IEnumRcjhz = DicGcSource[EpDataType.GcBaseRcjhz] as IList<ZaoJia_GC_Rcjhz>;
            var DicGcSource501 = DicGcSource[EpDataType.gc501Rcj] as Dictionary<int, ZaoJia_Rcj>;
            if (IEnumRcjhz == null)
        {
                return lstGclzj;
        }
            foreach (ZaoJia_GC_Rcjhz itemRcjhz in IEnumRcjhz)
            {
                bool isJs = _Gc.IsJsfq();
                // Summary rows without a matching gc501Rcj entry by RcjId are skipped.
                if (DicGcSource501.ContainsKey(itemRcjhz.RcjId))
                {
                    Zbcl _zbcl = new Zbcl();
                    ZaoJia_Rcj itemRcj = DicGcSource501[itemRcjhz.RcjId];
                    _zbcl = itemRcj.CopyAttribute(_zbcl);
                    _zbcl.Dj = itemRcj.Xxj;
                    _zbcl.Sl = itemRcjhz.Sl;
                    // Mc and Mc1 both take the decrypted Mc2.
                    _zbcl.Mc1 = _zbcl.Mc = GlobalZaoJia.IOFunc.Decrypt(itemRcj.Mc2);
                    // For example, Sl 12.5 and Xxj 3.333 give 41.6625, stored as 41.66.
                    _zbcl.XHj = (_zbcl.Sl * _zbcl.Xxj).Round(2);
                    // Only provisional-priced materials are enriched with settlement data and
                    // added.
                    if (itemRcj.IsZg == true)
                    {
                        GetJsZbclRcjxx(_Gc, isJs, itemRcj, _zbcl);
                        lstGclzj.Add(_zbcl);
                    }
                }
            }
            // The result is ordered by Id regardless of the summary list's order.
            lstGclzj= lstGclzj.OrderBy(o => o.Id).ToList();
            return lstGclzj;
        }
        #endregion
    }
}
