using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.RcjTcHelpers
{
    /// <summary>One period of one rcj of a unit, as a price adjustment (调差) sees it.</summary>
    public class RcjTc
    {
        public RcjTc(ZaoJia_GcBase gc, RcjJsCommon rcjCommon, RcjFqCommon fqCommon)
        {
            Gc = gc;
            RcjCommon = rcjCommon;
            FqCommon = fqCommon;
        }

        public ZaoJia_GcBase Gc { get; }
        public RcjJsCommon RcjCommon { get; }
        public RcjFqCommon FqCommon { get; }
    }

    /// <summary>Works out the price difference (价差) of one period of an rcj.</summary>
    public interface ICeZsRcjTcHelper
    {
        void CalRcjTc(ZaoJia_GcBase gc, RcjTc rcjTc);
    }

    /// <summary>The price difference against the base price (计取价): the rise (涨跌幅, %) of the settlement price; beyond the risk range
    /// (风险幅度, the rcj's Fxfdfw in %, or a fixed one) the part outside it is the unit difference (Jc).</summary>
    public class CalRcjTcHelper : ICeZsRcjTcHelper
    {
        private readonly decimal? _fxfd;

        public CalRcjTcHelper(decimal? fxfd = null) => _fxfd = fxfd;

        public virtual void CalRcjTc(ZaoJia_GcBase gc, RcjTc rcjTc)
        {
            decimal basePrice = GetBasePrice(rcjTc);
            RcjFqCommon fq = rcjTc.FqCommon;
            fq.Zdf = basePrice == 0 ? 0 : ((fq.Jsj - basePrice) / basePrice * 100).Round(2);
            decimal fxfd = _fxfd ?? (decimal.TryParse(rcjTc.RcjCommon.Fxfdfw, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal f) ? Math.Abs(f) : 0m);
            fq.Dwjc = Math.Abs(fq.Zdf) <= fxfd ? 0 : (fq.Jsj - basePrice * (1 + Math.Sign(fq.Zdf) * fxfd / 100)).Round(2);
            fq.JcHj = (fq.Dwjc * fq.TcSl).Round(2);
        }

        protected virtual decimal GetBasePrice(RcjTc rcjTc) => rcjTc.RcjCommon.Jqj;

        /// <summary>No difference and no rise: the rcj does not adjust its price.</summary>
        public static void ClearJcAndZdf(ZaoJia_GcBase gc, RcjTc rcjTc)
        {
            rcjTc.FqCommon.Dwjc = 0;
            rcjTc.FqCommon.JcHj = 0;
            rcjTc.FqCommon.Zdf = 0;
        }
    }

    /// <summary>The price difference against the control price (招审价, the period's Xxj_Ft when set); the rise is then
    /// the difference's share of the unit total (GetGcZzjFunc), in %.</summary>
    public class ZsCe : CalRcjTcHelper
    {
        public Func<ZaoJia_GcBase, decimal> GetGcZzjFunc { get; set; }

        public override void CalRcjTc(ZaoJia_GcBase gc, RcjTc rcjTc)
        {
            RcjFqCommon fq = rcjTc.FqCommon;
            fq.Dwjc = (fq.Jsj - GetBasePrice(rcjTc)).Round(2);
            fq.JcHj = (fq.Dwjc * fq.TcSl).Round(2);
            decimal zzj = GetGcZzjFunc?.Invoke(gc) ?? 0m;
            fq.Zdf = zzj == 0 ? 0 : (fq.Dwjc * fq.TcSl / zzj * 100).Round(2);
        }

        protected override decimal GetBasePrice(RcjTc rcjTc) => rcjTc.FqCommon.Xxj_Ft != 0 ? rcjTc.FqCommon.Xxj_Ft : rcjTc.RcjCommon.Jqj;
    }

    /// <summary>Sends a unit's rcj price differences and supplied-material amounts to the calculation's fee variables
    /// (人工价差, 材料价差, 暂估材料价差, 机械价差, 甲供材料费, 甲供设备费, 人材机价差).</summary>
    public class SumRcjJeHelper
    {
        private readonly ZaoJia_GcBase _gc;
        private readonly Action<string, decimal, bool> _setBl;
        private readonly CalcCache _cache;

        public SumRcjJeHelper(ZaoJia_GcBase gc, Action<string, decimal, bool> setBl, CalcCache cache)
        {
            _gc = gc;
            _setBl = setBl;
            _cache = cache;
        }

        public const string JgClf = "甲供材料费";
        public const string JgSbf = "甲供设备费";
        public const string RcjJc = "人材机价差";

        private static IEnumerable<string> JcNames => GcModelExtensions.AddRcjBlConfgs.Select(o => o.FyMc);

        /// <summary>The variables start at 0.</summary>
        public void InitQfbl()
        {
            foreach (string name in JcNames.Concat(new[] { JgClf, JgSbf, RcjJc })) _setBl(name, 0m, false);
        }

        private static string JcName(ZaoJia_Rcj rcj) => (rcj.IsZg ? GcModelExtensions.BlZgclJc
            : rcj.RcjLb == 1 ? GcModelExtensions.BlRgJc : rcj.RcjLb == 3 ? GcModelExtensions.BlJxJc : GcModelExtensions.BlClJc).FyMc;

        /// <summary>Adds each adjusted rcj's difference of the period (Jc × adjusted quantity) to its class's variable.</summary>
        public void SumRcjJc(IList<RcjJsCommon> tcList, Func<RcjJsCommon, RcjFqCommon> getFqData)
        {
            foreach (RcjJsCommon rcj in tcList ?? new List<RcjJsCommon>())
            {
                RcjFqCommon fq = getFqData(rcj);
                if (fq != null) _setBl(JcName(rcj.CurRcj), (fq.Dwjc * fq.TcSl).Round(_cache.preJe), true);
            }
        }

        /// <summary>Adds the period's amount of the supplied (甲供) materials and equipment (计取价 × quantity).</summary>
        public void SumRcjHj(IList<RcjJsCommon> list, Func<RcjJsCommon, RcjFqCommon> getFqData)
        {
            foreach (RcjJsCommon rcj in (list ?? new List<RcjJsCommon>()).Where(o => o.IsUse && o.CurRcj.IsJg))
            {
                RcjFqCommon fq = getFqData(rcj);
                if (fq != null) _setBl(rcj.CurRcj.RcjLbMx == 2 ? JgSbf : JgClf, (rcj.Jqj * fq.Sl).Round(_cache.preJe), true);
            }
        }

        /// <summary>The whole price difference of the unit, all classes and periods.</summary>
        public void SumRcjBl(IList<RcjJsCommon> useList, IList<RcjJsCommon> tcList)
        {
            decimal sum = (tcList ?? new List<RcjJsCommon>()).SelectMany(o => o.DicFqData.Values).Sum(o => (o.Dwjc * o.TcSl).Round(_cache.preJe));
            _setBl(RcjJc, sum, false);
        }
    }
}
