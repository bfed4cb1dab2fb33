using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Interfaces;
using System.Linq;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.PropertyInject
{
    /// <summary>Sends a bill row's budget fields to settlement or audit values: Yssl→Sl, Cysl, Q→Jss, Zhdj→Dj, Zhhj→Hj, Fl, Jsjc, Zjf, Zjfhj→ZjfHj.</summary>
    public class ZhysPropertyInjectCore : IZhysPropertyInject
    {
        public ZhysPropertyInjectCore(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, ZhysJsCommon common, bool isSh = false)
        {
            Gc = gc;
            Zhys = zhys;
            Common = common;
            IsSh = isSh;
        }

        public ZaoJia_GcBase Gc { get; }
        public ZaoJia_GC_Zhys Zhys { get; }
        public ZhysJsCommon Common { get; protected set; }
        /// <summary>The values are audit values.</summary>
        public bool IsSh { get; }

        public virtual decimal Yssl { get => Common.Sl; set => Common.Sl = value; }
        public decimal Cysl { get => Common.Cysl; set => Common.Cysl = value; }
        public virtual string Q { get => Common.Jss; set => Common.Jss = value; }
        public decimal Zhdj { get => Common.Dj; set => Common.Dj = value; }
        public decimal Zhhj { get => Common.Hj; set => Common.Hj = value; }
        public decimal Fl { get => Common.Fl; set => Common.Fl = value; }
        public string Jsjc { get => Common.Jsjc; set => Common.Jsjc = value; }
        public decimal Zjf { get => Common.Zjf; set => Common.Zjf = value; }
        public decimal Zjfhj { get => Common.ZjfHj; set => Common.ZjfHj = value; }

        /// <summary>Re-reads the row's values after they were replaced: those of the node's kind, else the audit ones when IsSh.</summary>
        public virtual void RefreshCommon(ZaoJia_GC_Zhys zhys) => Common = Gc != null ? zhys.GetJsshCommon(Gc) : IsSh ? zhys.GetShCommon() : zhys.GetJsCommon();
    }

    /// <summary>A bill row's budget fields sent to the node's values (its settlement or audit values).</summary>
    public class ZhysPropertyInject : ZhysPropertyInjectCore
    {
        public ZhysPropertyInject(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, ZhysJsCommon common, bool isSh = false) : base(gc, zhys, common, isSh) { }
    }
}

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.PropertyInject
{
    /// <summary>A bill row's budget fields sent to its settlement values.</summary>
    public class JsZhysPropertyInject : Common.PropertyInject.ZhysPropertyInjectCore
    {
        public JsZhysPropertyInject(ZaoJia_GC_Zhys zhys, ZhysJsCommon common) : base(null, zhys, common) { }
    }

    /// <summary>A bill row's budget fields sent to its audit values.</summary>
    public class ShZhysPropertyInject : Common.PropertyInject.ZhysPropertyInjectCore
    {
        public ShZhysPropertyInject(ZaoJia_GC_Zhys zhys, ZhysJsCommon common) : base(null, zhys, common, true) { }
    }

    /// <summary>A composition's quantity sent to its settlement values.</summary>
    public class JsDezcPropertyInject : IDezcPropertyInject
    {
        private DezcJsCommon _common;

        public JsDezcPropertyInject(ZaoJia_GC_Dezc dezc, DezcJsCommon common) => _common = common;

        public decimal Sl { get => _common.Hl; set => _common.Hl = value; }

        public void RefreshCommon(ZaoJia_GC_Dezc dezc) => _common = dezc.GetJsCommon();
    }

    /// <summary>A bill row's budget fields sent to one period (分期) of its settlement values: the quantity is the period's.</summary>
    public class JsZhysFqPropertyInject : Common.PropertyInject.ZhysPropertyInjectCore
    {
        public JsZhysFqPropertyInject(ZaoJia_GC_Zhys zhys, ZhysJsCommon common, int fq, bool isSh = false) : base(null, zhys, common, isSh) => Fq = fq;

        /// <summary>The period the values are sent to.</summary>
        public int Fq { get; }

        private ZhysFqGclJsCommon Period => Common.LstFqGcl?.FirstOrDefault(o => o.Fq == Fq);

        public override decimal Yssl
        {
            get => Period?.FqResult ?? Common.Sl;
            set { if (Period != null) Period.FqResult = value; else Common.Sl = value; }
        }

        /// <summary>A period has no formula of its own: its quantity stands for it, and the row's formula is left alone.</summary>
        public override string Q
        {
            get => Period?.FqResult.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? Common.Jss;
            set { if (Period == null) Common.Jss = value; }
        }
    }

    /// <summary>A bill row's budget fields sent to one period of its audit values.</summary>
    public class ShZhysFqPropertyInject : JsZhysFqPropertyInject
    {
        public ShZhysFqPropertyInject(ZaoJia_GC_Zhys zhys, ZhysJsCommon common, int fq) : base(zhys, common, fq, true) { }
    }

    /// <summary>A composition's quantity sent to its audit values.</summary>
    public class ShDezcPropertyInject : IDezcPropertyInject
    {
        private DezcJsCommon _common;

        public ShDezcPropertyInject(ZaoJia_GC_Dezc dezc, DezcJsCommon common) => _common = common;

        public decimal Sl { get => _common.Hl; set => _common.Hl = value; }

        public void RefreshCommon(ZaoJia_GC_Dezc dezc) => _common = dezc.GetShCommon();
    }

    /// <summary>The property-injection configuration of a settlement calculation.</summary>
    public class JsPropertyInjectConfig : Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Models.DefaultPropertyInjectConfig { }

    /// <summary>The property-injection configuration of an audit calculation.</summary>
    public class ShPropertyInjectConfig : Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Models.DefaultPropertyInjectConfig { }

    /// <summary>A summary row's formula sent to its settlement or audit values.</summary>
    public class DwhzPropertyInject : IDwhzPropertyInject
    {
        private readonly DwhzJsCommon _common;

        public DwhzPropertyInject(DwhzJsCommon common) => _common = common;

        public string Jsgs { get => _common.Jsgs; set => _common.Jsgs = value; }
    }
}
