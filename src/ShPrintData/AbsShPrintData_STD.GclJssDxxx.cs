/*
 * Builds print rows for two reports from the project data cached in this partial class.
 * GetGclJsshuMx takes line items from two sources in DicGcSource and filters them by category and
 * filter ids. It turns each item into one Fbfx row per qualifying formula record from the GCLJS
 * dictionary, or into a single reviewed-quantity row when no formula qualifies. GetDxxxMx walks a
 * project node and its descendants and copies each one into a numbered Gcxx row. Each row carries
 * unit cost, submitted and reviewed totals, fees, and the change amount and percentage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel;


namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.ShPrintData
{
    public abstract partial class AbsShPrintData_STD
    {
        /// <summary>
        /// Returns a List of Fbfx typed as object; filter id "1" keeps ZhysLb 1 items, "2" keeps
        /// ZhysLb 0 items, and a null array keeps both.
        /// </summary>
        public virtual object GetGclJsshuMx(ZaoJia_GcBase _Gc, string[] filtersId)
        {
            List<Fbfx> lst = new List<Fbfx>();
            // Main items use Cslb 0 and equipment items from the separate source use Cslb 2, and
            // deleted items are dropped from both.
            List<ZaoJia_GC_Zhys> _lstGclmx = (DicGcSource[EpDataType.Zhxmtzb] as IList<ZaoJia_GC_Zhys>).Where(o => o.Cslb == 0 && (o.ZhysLb == 0||o.ZhysLb==1)&&!o.IsDel)
                .ToList();
            IList<ZaoJia_GC_Zhys> _lstGclmxsb = (DicGcSource[EpDataType.ZhxmtzbSb] as IList<ZaoJia_GC_Zhys>).Where(o => o.Cslb == 2 && (o.ZhysLb == 0||o.ZhysLb==1)&&!o.IsDel)
                .ToList();
            // The two checks are independent, so an array holding neither "1" nor "2" empties both
            // lists.
            if (filtersId!=null)
            {
                if (!filtersId.Contains("1"))
                {
                    _lstGclmx = _lstGclmx.Where(o => o.ZhysLb != 1).ToList();
                    _lstGclmxsb = _lstGclmxsb.Where(o => o.ZhysLb != 1).ToList();
                }
                if (!filtersId.Contains("2"))
                {
                    _lstGclmx = _lstGclmx.Where(o => o.ZhysLb != 0).ToList();
                    _lstGclmxsb = _lstGclmxsb.Where(o => o.ZhysLb != 0).ToList();
                }
            }

            DictionaryEx<int, ListEx<ZaoJia_GC_Gcljss>> GclJssource = DicGcSource[EpDataType.GCLJS] as DictionaryEx<int, ListEx<ZaoJia_GC_Gcljss>>;
            // Union skips items that compare equal to one already yielded, so an item present in
            // both lists gives rows only once.
            foreach (var item in _lstGclmx.Union(_lstGclmxsb))
            {
                // Id "3" only admits ZhysLb 0 items whose Cch is above zero, and "2" only admits
                // those whose Cch is 0.
                if (filtersId==null||(filtersId.Contains("2")&&item.ZhysLb==0&&item.Cch==0)||
                    (filtersId.Contains("1")&&item.ZhysLb==1)||
                    (filtersId.Contains("3")&&item.ZhysLb==0&&item.Cch>0))
                {
                    if (GclJssource.ContainsKey(item.Id) )
                    {
                        // When every formula record is blank or "0", the item falls back to one
                        // row built from its reviewed formula and quantity.
                        if (GclJssource[item.Id].Where(o=>!string.IsNullOrEmpty(o.Jss)&&o.Jss!="0").ToList().Count == 0)
                        {
                            var ll = PrintData_STD.AutoCopy<ZaoJia_GC_Zhys, Fbfx>(item);
                            ll.Jss = item.GetShCommon(false).Jss;
                            ll.Sl = item.GetShCommon(false).Cysl;
                            // The "工程量" remark marks rows that come from the item's own totals
                            // rather than from a formula record.
                            ll.Bz = "工程量";
                            GetFbfxToShZhys(item, ll);
                            lst.Add(ll);
                        }
                        else
                        {
                            // A record qualifies when it has a quantity, name, position or the
                            // IsZjj flag, a formula other than "" or "0", and a Cch other than
                            // 255.
                            foreach (ZaoJia_GC_Gcljss p in GclJssource[item.Id].Where(o =>
                                (o.Sl!=0||o.Mc!=""||o.Wz!=""||o.IsZjj)
                                 && o.Jss != "" && o.Jss != "0" && o.Cch != 255).ToList())
                            {
                                var ll = PrintData_STD.AutoCopy<ZaoJia_GC_Zhys, Fbfx>(item);
                                ll.Jss = p.Jss;
                                ll.Sl = p.Sl;
                                ll.Bz = "";
                                GetFbfxToShZhys(item, ll);
                                lst.Add(ll);
                            }
                        }
                    }
                    else
                    {
                        // Items with no formula records get the same reviewed-totals row as the
                        // fallback above.
                        var ll = PrintData_STD.AutoCopy<ZaoJia_GC_Zhys, Fbfx>(item);
                        ll.Jss = item.GetShCommon(false).Jss;
                        ll.Sl = item.GetShCommon(false).Cysl;
                        ll.Bz = "工程量";
                        GetFbfxToShZhys(item, ll);
                        lst.Add(ll);
                    }
                }
            }
            return lst;
        }

        public virtual object GetDxxxMx(ZaoJia_GcBase _Gc, string[] filtersId)
        {
            List<Gcxx> res = new List<Gcxx>();
            if (_Gc == null)
            {
                return res;
            }

            decimal xh = 0;
            List<ZaoJia_GcBase> _src = new List<ZaoJia_GcBase>();
            // If the project is not in ZaoJiaData, _src stays empty and the method returns an
            // empty list.
            if (GlobalZaoJia.ZaoJiaData.TryGetValue(_Gc.ProjectGcGuid, out GlobalZaoJia iislocal))
            {
                _src = _Gc.ThisWithAllChildren<ZaoJia_GcBase>(iislocal.LstXmTree).Where(p => p.Lb == 3)
                    .ToList();
            }

            // Filter id "1" also brings in Lb 2 nodes, which act as group headings for the
            // numbering below.
            if (iislocal != null && filtersId.Contains("1"))
            {
                _src = _Gc.ThisWithAllChildren<ZaoJia_GcBase>(iislocal.LstXmTree).Where(p => p.Lb == 3||p.Lb==2).ToList();
            }
            foreach (var item in _src)
            {
                var lll = PrintData_STD.AutoCopy<ZaoJia_GcBase, Gcxx>(item);
                // For the sequence Lb 2, 3, 3, 2, xh becomes 1, 1.1, 1.2 and then Floor(1.2)+1 =
                // 2, printed as "1", "1.1", "1.2", "2".
                if (lll.Lb == 2)
                {
                    xh = Math.Floor(xh) + 1;
                }
                else
                {
                    xh += 0.1M;
                }
                lll.Xh = xh.ToString("#.##");
                lll.Jzmj = lll.Xmmj;
                // A zero area leaves Dfzj unset instead of dividing by zero.
                if (lll.Jzmj != 0)
                {
                    lll.Dfzj = lll.Zzj / lll.Jzmj;
                }
                var _objdwxx = item.GcData( EpDataType.GCZZJ , false) as ListEx<ZaoJia_GC_Dwhz>;
                lll.SsZzj = item.GetSsCommon().Zzj;
                lll.SsGf =_objdwxx.FirstOrDefault(o => o.Xmlb == "4" ).GetSsCommon().Hj; //施工规费
                lll.SsGfJc =  _objdwxx.FirstOrDefault(o => o.Xmlb == "14" )?.GetSsCommon().Hj ?? 0m; //规费基础
                lll.SsAqwmsgf = item.GetSsCommon().Aqwmsgf;// 施工安全文明施工费
                // Reviewed totals and fees are only filled once the node's review state is not
                // Wsh.
                if (item.GetShExpand().GetCurrentDbShState() != EnumDbShState.Wsh)
                {
                    lll.ShZzj = item.GetShCommon().Zzj;
                    lll.ShGf = _objdwxx.FirstOrDefault(o => o.Xmlb == "4").GetShCommon().Hj; //施工规费
                    lll.ShGfJc =  _objdwxx.FirstOrDefault(o => o.Xmlb == "14" )?.GetShCommon().Hj ?? 0m; //规费基础
                    lll.ShAqwmsgf = item.GetShCommon().Aqwmsgf;// 施工安全文明施工费
                }
                lll.ZjJe = (lll.ShZzj - lll.SsZzj);
                // With SsZzj 200 and ShZzj 250, ZjJe is 50 and ZjBl is 25; a zero submitted total
                // gives 100 if anything was reviewed, else 0.
                lll.ZjBl = lll.SsZzj == 0 ? (lll.ShZzj == 0 ? 0 : 100) : (lll.ZjJe * 100M /lll.SsZzj) ;
                res.Add(lll);
            }

            return res;
        }
    }
}
