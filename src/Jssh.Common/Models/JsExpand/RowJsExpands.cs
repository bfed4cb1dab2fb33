using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsExpand
{
    /// <summary>Where a bill item, quota or measure keeps its settlement values ("Js").</summary>
    public class ZhysJsExpand : AbsJsshExpandBase<ZhysJsCommon>, IJsshSetYsData<ZaoJia_GC_Zhys>, IJsshSetShData<ZaoJia_GC_Zhys>, Interfaces.IZhysJsshExpand
    {
        /// <summary>The row is inside the contract (合同内).</summary>
        public bool IsHtn { get; set; }

        /// <summary>The row is priced by a special rule (特殊项, kept out of the ordinary price roll-up).</summary>
        public bool IsSpecial { get; set; }

        public ZhysJsCommon GetJsCommon() => GetCommon("Js");

        /// <summary>The settlement values start as the budget values; a row of a contract unit is inside the contract.</summary>
        public void SetYsData(ZaoJia_GcBase gc, ZaoJia_GC_Zhys model)
        {
            IsHtn = gc.IsHt();
            ZhysJsCommon common = GetJsCommon();
            common.Sl = model.Yssl;
            common.Cysl = model.Cysl;
            common.Jss = model.Q;
            common.Dj = model.Zhdj;
            common.Hj = model.Zhhj;
            common.Fl = model.Fl;
            common.Jsjc = model.Jsjc;
            common.Zjf = model.Zjf;
            common.ZjfHj = model.Zjfhj;
        }

        /// <summary>The settlement values become the audited values.</summary>
        public void ShDataSetJs(ZaoJia_GcBase gc, ZaoJia_GC_Zhys model) => DataDictionary["Js"] = CommonCopy.To<ZhysJsCommon>(model.GetShCommon());
    }

    /// <summary>Where a other-items row keeps its settlement values ("Js").</summary>
    public class QtxmJsExpand : AbsJsshExpandBase<QtxmJsCommon>, IJsshSetYsData<ZaoJia_GC_Qtxm>, IJsshSetShData<ZaoJia_GC_Qtxm>
    {
        public QtxmJsCommon GetJsCommon() => GetCommon("Js");

        /// <summary>The settlement values start as the budget values.</summary>
        public void SetYsData(ZaoJia_GcBase gc, ZaoJia_GC_Qtxm model)
        {
            QtxmJsCommon common = GetJsCommon();
            common.Je = model.Je;
            common.Jsjc = model.Jsjc;
        }

        /// <summary>The settlement values become the audited values.</summary>
        public void ShDataSetJs(ZaoJia_GcBase gc, ZaoJia_GC_Qtxm model) => DataDictionary["Js"] = CommonCopy.To<QtxmJsCommon>(model.GetShCommon());
    }

    /// <summary>Where a provisional-sum row keeps its settlement values ("Js").</summary>
    public class ZljeJsExpand : AbsJsshExpandBase<ZljeJsCommon>, IJsshSetYsData<ZaoJia_GC_Zlje>, IJsshSetShData<ZaoJia_GC_Zlje>
    {
        public ZljeJsCommon GetJsCommon() => GetCommon("Js");

        /// <summary>The settlement values start as the budget values.</summary>
        public void SetYsData(ZaoJia_GcBase gc, ZaoJia_GC_Zlje model)
        {
            ZljeJsCommon common = GetJsCommon();
            common.Je = model.Je;
            common.Fl = model.Fl;
            common.Jsgs = model.Jsgs;
        }

        /// <summary>The settlement values become the audited values.</summary>
        public void ShDataSetJs(ZaoJia_GcBase gc, ZaoJia_GC_Zlje model) => DataDictionary["Js"] = CommonCopy.To<ZljeJsCommon>(model.GetShCommon());
    }

    /// <summary>Where a specialist provisional-estimate row keeps its settlement values ("Js").</summary>
    public class ZygczgjJsExpand : AbsJsshExpandBase<ZygczgjJsCommon>, IJsshSetYsData<ZaoJia_GC_Zygczg>, IJsshSetShData<ZaoJia_GC_Zygczg>
    {
        public ZygczgjJsCommon GetJsCommon() => GetCommon("Js");

        /// <summary>The settlement values start as the budget values.</summary>
        public void SetYsData(ZaoJia_GcBase gc, ZaoJia_GC_Zygczg model)
        {
            ZygczgjJsCommon common = GetJsCommon();
            common.Je = model.Je;
            common.Jsgs = model.Jsgs;
        }

        /// <summary>The settlement values become the audited values.</summary>
        public void ShDataSetJs(ZaoJia_GcBase gc, ZaoJia_GC_Zygczg model) => DataDictionary["Js"] = CommonCopy.To<ZygczgjJsCommon>(model.GetShCommon());
    }

    /// <summary>Where a day-work row keeps its settlement values ("Js").</summary>
    public class JrgJsExpand : AbsJsshExpandBase<JrgJsCommon>, IJsshSetYsData<ZaoJia_GC_Jrg>, IJsshSetShData<ZaoJia_GC_Jrg>
    {
        public JrgJsCommon GetJsCommon() => GetCommon("Js");

        /// <summary>The settlement values start as the budget values.</summary>
        public void SetYsData(ZaoJia_GcBase gc, ZaoJia_GC_Jrg model)
        {
            JrgJsCommon common = GetJsCommon();
            common.Sl = model.Sl;
            common.Dj = model.Dj;
            common.Hj = model.Hj;
            common.Jsgs = model.Jsgs;
        }

        /// <summary>The settlement values become the audited values.</summary>
        public void ShDataSetJs(ZaoJia_GcBase gc, ZaoJia_GC_Jrg model) => DataDictionary["Js"] = CommonCopy.To<JrgJsCommon>(model.GetShCommon());
    }

    /// <summary>Where a service-fee row keeps its settlement values ("Js").</summary>
    public class ZcbfwfJsExpand : AbsJsshExpandBase<ZcbfwfJsCommon>, IJsshSetYsData<ZaoJia_GC_Zcbfwf>, IJsshSetShData<ZaoJia_GC_Zcbfwf>
    {
        public ZcbfwfJsCommon GetJsCommon() => GetCommon("Js");

        /// <summary>The settlement values start as the budget values.</summary>
        public void SetYsData(ZaoJia_GcBase gc, ZaoJia_GC_Zcbfwf model)
        {
            ZcbfwfJsCommon common = GetJsCommon();
            common.Je = model.Je;
            common.Jsgs = model.Jsgs;
            common.Jsjc = model.Jsjc;
            common.Xmjz = model.Xmjz;
            common.Fl = model.Fl;
        }

        /// <summary>The settlement values become the audited values.</summary>
        public void ShDataSetJs(ZaoJia_GcBase gc, ZaoJia_GC_Zcbfwf model) => DataDictionary["Js"] = CommonCopy.To<ZcbfwfJsCommon>(model.GetShCommon());
    }

    /// <summary>Where a claim/site-visa row keeps its settlement values ("Js").</summary>
    public class SpxcqzJsExpand : AbsJsshExpandBase<SpxcqzJsCommon>, IJsshSetYsData<ZaoJia_GC_Spxcqz>, IJsshSetShData<ZaoJia_GC_Spxcqz>
    {
        public SpxcqzJsCommon GetJsCommon() => GetCommon("Js");

        /// <summary>The settlement values start as the budget values.</summary>
        public void SetYsData(ZaoJia_GcBase gc, ZaoJia_GC_Spxcqz model)
        {
            SpxcqzJsCommon common = GetJsCommon();
            common.Sl = model.Sl;
            common.Dj = model.Dj;
            common.Hj = model.Hj;
        }

        /// <summary>The settlement values become the audited values.</summary>
        public void ShDataSetJs(ZaoJia_GcBase gc, ZaoJia_GC_Spxcqz model) => DataDictionary["Js"] = CommonCopy.To<SpxcqzJsCommon>(model.GetShCommon());
    }

    /// <summary>Where a unit-summary row keeps its settlement values ("Js").</summary>
    public class DwhzJsExpand : AbsJsshExpandBase<DwhzJsCommon>, IJsshSetYsData<ZaoJia_GC_Dwhz>, IJsshSetShData<ZaoJia_GC_Dwhz>
    {
        /// <summary>Which total with rcj adjustments the line carries (DwhzJsshDataTypeEnum), when it adjusts prices.</summary>
        public byte DataType { get; set; }

        public DwhzJsCommon GetJsCommon() => GetCommon("Js");

        /// <summary>The settlement values start as the budget values.</summary>
        public void SetYsData(ZaoJia_GcBase gc, ZaoJia_GC_Dwhz model)
        {
            DwhzJsCommon common = GetJsCommon();
            common.Jsgs = model.Jsgs;
            common.Jsyj = model.Jsyj;
            common.Jsjs = model.Jsjs;
            common.Fl = model.Fl;
            common.Hj = model.Je;
        }

        /// <summary>The settlement values become the audited values.</summary>
        public void ShDataSetJs(ZaoJia_GcBase gc, ZaoJia_GC_Dwhz model) => DataDictionary["Js"] = CommonCopy.To<DwhzJsCommon>(model.GetShCommon());
    }

    /// <summary>Where a quota composition keeps its settlement values ("Js").</summary>
    public class DezcJsExpand : AbsJsshExpandBase<DezcJsCommon>, IJsshSetYsData<ZaoJia_GC_Dezc>, IJsshSetShData<ZaoJia_GC_Dezc>
    {
        public DezcJsCommon GetJsCommon() => GetCommon("Js");

        /// <summary>The settlement values start as the budget values.</summary>
        public void SetYsData(ZaoJia_GcBase gc, ZaoJia_GC_Dezc model)
        {
            DezcJsCommon common = GetJsCommon();
            common.Sl = model.Sl;
            common.Hl = model.Sl;
        }

        /// <summary>The settlement values become the audited values.</summary>
        public void ShDataSetJs(ZaoJia_GcBase gc, ZaoJia_GC_Dezc model) => DataDictionary["Js"] = CommonCopy.To<DezcJsCommon>(model.GetShCommon());
    }
}
