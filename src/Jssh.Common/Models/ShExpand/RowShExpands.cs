using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand.Options;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand
{
    /// <summary>Where a bill item, quota or measure keeps its audited ("Sh"), submitted ("Ss") and other copies.</summary>
    public class ZhysShExpand : JsshExpandBase<ZhysJsCommon>, IJsshSetJsData<ZaoJia_GC_Zhys>
    {
        public ZhysJsCommon GetShCommon(bool isSs = false) => GetCommon(isSs ? "Ss" : "Sh");

        /// <summary>The submitted and/or audited values start as the settlement values.</summary>
        public void SetJsData(ZaoJia_GcBase gc, ZaoJia_GC_Zhys model, JsDataToShOptions options)
        {
            ZhysJsCommon js = model.GetJsCommon();
            if (options.IsSs) SetCommon("Ss", js);
            if (options.IsSh) SetCommon("Sh", js);
        }
    }

    /// <summary>Where a other-items row keeps its audited ("Sh"), submitted ("Ss") and other copies.</summary>
    public class QtxmShExpand : JsshExpandBase<QtxmJsCommon>, IJsshSetJsData<ZaoJia_GC_Qtxm>
    {
        public QtxmJsCommon GetShCommon(bool isSs = false) => GetCommon(isSs ? "Ss" : "Sh");

        /// <summary>The submitted and/or audited values start as the settlement values.</summary>
        public void SetJsData(ZaoJia_GcBase gc, ZaoJia_GC_Qtxm model, JsDataToShOptions options)
        {
            QtxmJsCommon js = model.GetJsCommon();
            if (options.IsSs) SetCommon("Ss", js);
            if (options.IsSh) SetCommon("Sh", js);
        }
    }

    /// <summary>Where a provisional-sum row keeps its audited ("Sh"), submitted ("Ss") and other copies.</summary>
    public class ZljeShExpand : JsshExpandBase<ZljeJsCommon>, IJsshSetJsData<ZaoJia_GC_Zlje>
    {
        public ZljeJsCommon GetShCommon(bool isSs = false) => GetCommon(isSs ? "Ss" : "Sh");

        /// <summary>The submitted and/or audited values start as the settlement values.</summary>
        public void SetJsData(ZaoJia_GcBase gc, ZaoJia_GC_Zlje model, JsDataToShOptions options)
        {
            ZljeJsCommon js = model.GetJsCommon();
            if (options.IsSs) SetCommon("Ss", js);
            if (options.IsSh) SetCommon("Sh", js);
        }
    }

    /// <summary>Where a specialist provisional-estimate row keeps its audited ("Sh"), submitted ("Ss") and other copies.</summary>
    public class ZygczgjShExpand : JsshExpandBase<ZygczgjJsCommon>, IJsshSetJsData<ZaoJia_GC_Zygczg>
    {
        public ZygczgjJsCommon GetShCommon(bool isSs = false) => GetCommon(isSs ? "Ss" : "Sh");

        /// <summary>The submitted and/or audited values start as the settlement values.</summary>
        public void SetJsData(ZaoJia_GcBase gc, ZaoJia_GC_Zygczg model, JsDataToShOptions options)
        {
            ZygczgjJsCommon js = model.GetJsCommon();
            if (options.IsSs) SetCommon("Ss", js);
            if (options.IsSh) SetCommon("Sh", js);
        }
    }

    /// <summary>Where a day-work row keeps its audited ("Sh"), submitted ("Ss") and other copies.</summary>
    public class JrgShExpand : JsshExpandBase<JrgJsCommon>, IJsshSetJsData<ZaoJia_GC_Jrg>
    {
        public JrgJsCommon GetShCommon(bool isSs = false) => GetCommon(isSs ? "Ss" : "Sh");

        /// <summary>The submitted and/or audited values start as the settlement values.</summary>
        public void SetJsData(ZaoJia_GcBase gc, ZaoJia_GC_Jrg model, JsDataToShOptions options)
        {
            JrgJsCommon js = model.GetJsCommon();
            if (options.IsSs) SetCommon("Ss", js);
            if (options.IsSh) SetCommon("Sh", js);
        }
    }

    /// <summary>Where a service-fee row keeps its audited ("Sh"), submitted ("Ss") and other copies.</summary>
    public class ZcbfwfShExpand : JsshExpandBase<ZcbfwfJsCommon>, IJsshSetJsData<ZaoJia_GC_Zcbfwf>
    {
        public ZcbfwfJsCommon GetShCommon(bool isSs = false) => GetCommon(isSs ? "Ss" : "Sh");

        /// <summary>The submitted and/or audited values start as the settlement values.</summary>
        public void SetJsData(ZaoJia_GcBase gc, ZaoJia_GC_Zcbfwf model, JsDataToShOptions options)
        {
            ZcbfwfJsCommon js = model.GetJsCommon();
            if (options.IsSs) SetCommon("Ss", js);
            if (options.IsSh) SetCommon("Sh", js);
        }
    }

    /// <summary>Where a claim/site-visa row keeps its audited ("Sh"), submitted ("Ss") and other copies.</summary>
    public class SpxcqzShExpand : JsshExpandBase<SpxcqzJsCommon>, IJsshSetJsData<ZaoJia_GC_Spxcqz>
    {
        public SpxcqzJsCommon GetShCommon(bool isSs = false) => GetCommon(isSs ? "Ss" : "Sh");

        /// <summary>The submitted and/or audited values start as the settlement values.</summary>
        public void SetJsData(ZaoJia_GcBase gc, ZaoJia_GC_Spxcqz model, JsDataToShOptions options)
        {
            SpxcqzJsCommon js = model.GetJsCommon();
            if (options.IsSs) SetCommon("Ss", js);
            if (options.IsSh) SetCommon("Sh", js);
        }
    }

    /// <summary>Where a unit-summary row keeps its audited ("Sh"), submitted ("Ss") and other copies.</summary>
    public class DwhzShExpand : JsshExpandBase<DwhzJsCommon>, IJsshSetJsData<ZaoJia_GC_Dwhz>
    {
        public DwhzJsCommon GetShCommon(bool isSs = false) => GetCommon(isSs ? "Ss" : "Sh");

        /// <summary>The submitted and/or audited values start as the settlement values.</summary>
        public void SetJsData(ZaoJia_GcBase gc, ZaoJia_GC_Dwhz model, JsDataToShOptions options)
        {
            DwhzJsCommon js = model.GetJsCommon();
            if (options.IsSs) SetCommon("Ss", js);
            if (options.IsSh) SetCommon("Sh", js);
        }
    }

    /// <summary>Where a quota composition keeps its audited ("Sh"), submitted ("Ss") and other copies.</summary>
    public class DezcShExpand : JsshExpandBase<DezcJsCommon>, IJsshSetJsData<ZaoJia_GC_Dezc>
    {
        public DezcJsCommon GetShCommon(bool isSs = false) => GetCommon(isSs ? "Ss" : "Sh");

        /// <summary>The submitted and/or audited values start as the settlement values.</summary>
        public void SetJsData(ZaoJia_GcBase gc, ZaoJia_GC_Dezc model, JsDataToShOptions options)
        {
            DezcJsCommon js = model.GetJsCommon();
            if (options.IsSs) SetCommon("Ss", js);
            if (options.IsSh) SetCommon("Sh", js);
        }
    }
}
