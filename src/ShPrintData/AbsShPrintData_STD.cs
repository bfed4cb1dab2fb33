/*
 * Fills one row of a two-sided resource summary in place. For the given resource item it sums
 * quantities over its unit-project entries on the Ss side and the Sh side, pairs each sum with a
 * unit price, and writes totals and their differences into rcjhz.
 */
using System.Collections.Concurrent;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.ShPrintData
{
    public abstract partial class AbsShPrintData_STD
    {

        public string DataName = "";
        public string[] Filters = new string[0];
        public ConcurrentDictionary<EpDataType, object> DicGcSource = new ConcurrentDictionary<EpDataType, object>();
        public ConcurrentDictionary<object, string> DicGcQdXhSource = new ConcurrentDictionary<object, string>();
        public ConcurrentDictionary<object,string> DicGcCsXhSource = new ConcurrentDictionary<object, string>();
        public static IEpLog log = new EpLog((typeof(AbsShPrintData_STD)));
      
        protected AbsShPrintData_STD()
        {
        }
        
        public virtual void GetXmShRcjxx(ZaoJia_GcBase _Gc, ZaoJia_Rcj xmrcj,Rcjhz rcjhz)
        {
            // Every rounding below uses this one precision.
            var precision = _Gc.GetPrecision("PreZCXhj");

            // A null dictionary gives quantity 0, and a null backup on the next line gives unit
            // price 0.
            rcjhz.SsSl = xmrcj.GetSsCommon().DwgcRcjDictionary?.Values.Sum(o => o.Sl) ?? 0;
            rcjhz.SsXxj = xmrcj.GetSsBackup()?.Xxj ?? 0;
            rcjhz.SsXHj = rcjhz.SsSl * rcjhz.SsXxj;

            rcjhz.ShSl = xmrcj.GetShCommon().DwgcRcjDictionary?.Values.Sum(o => o.Sl) ?? 0;
            rcjhz.ShXxj = xmrcj.Xxj;
            // Only the Sh total is rounded here; the Ss total above is not.
            rcjhz.ShXHj = (rcjhz.ShSl * rcjhz.ShXxj).Round(precision);

            foreach (var common in xmrcj.GetSsCommon().DwgcRcjDictionary.Values)
            {
                foreach (var rcjFqCommon in common.DicFqData)
                {
                    // Each product is rounded before it is summed. Each product is also added onto
                    // the value SsXHjCe already holds, so these fields need to start at zero.
                    rcjhz.SsXHjCe += (rcjFqCommon.Value.Dwjc * rcjFqCommon.Value.TcSl).Round(precision);
                }
            }
            foreach (var common in xmrcj.GetShCommon().DwgcRcjDictionary.Values)
            {
                foreach (var rcjFqCommon in common.DicFqData)
                {
                    rcjhz.ShXHjCe += (rcjFqCommon.Value.Dwjc * rcjFqCommon.Value.TcSl).Round(precision);
                }
            }

            // Zjsm is taken only from the first Sh entry, and it is null unless that entry is an
            // RcjShCommon.
            rcjhz.ZjSm = (xmrcj.GetShCommon()?.DwgcRcjDictionary?.Values.FirstOrDefault() as RcjShCommon)?.Zjsm;
            // Both products are rounded before the subtraction. For example, with precision 2, Sh
            // 2 × 1.005 = 2.01 and Ss 1 × 1 = 1, which gives 1.01.
            rcjhz.ZjJe = (rcjhz.ShSl * rcjhz.ShXxj).Round(precision) - (rcjhz.SsSl * rcjhz.SsXxj).Round(precision);
            rcjhz.ZjJc = rcjhz.ShXHjCe - rcjhz.SsXHjCe;
        }

    }
}
