using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Backup;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsExpand;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension
{
    /// <summary>The module's values on a bill item, quota or measure.</summary>
    public static class ZhysJsshExtension
    {
        /// <summary>A bill item (ZhysLb 1), a quota (0), a measure priced as a whole (2).</summary>
        public static bool IsQd(this ZaoJia_GC_Zhys zhys) => zhys.ZhysLb == 1;
        public static bool IsDe(this ZaoJia_GC_Zhys zhys) => zhys.ZhysLb == 0;
        public static bool IsZjcs(this ZaoJia_GC_Zhys zhys) => zhys.ZhysLb == 2;

        public static ZhysJsExpand GetJsExpand(this ZaoJia_GC_Zhys model) => model.ExpandModel.Get<ZhysJsExpand>();
        public static ZhysShExpand GetShExpand(this ZaoJia_GC_Zhys model) => model.ExpandModel.Get<ZhysShExpand>();
        public static JsshZhysBackup GetBackup(this ZaoJia_GC_Zhys model) => model.ExpandModel.Get<JsshZhysBackup>();
        public static ZhysJsCommon GetJsCommon(this ZaoJia_GC_Zhys model) => model.GetJsExpand().GetJsCommon();
        public static ZhysJsCommon GetShCommon(this ZaoJia_GC_Zhys model, bool isSs = false) => model.GetShExpand().GetShCommon(isSs);
        public static ZhysJsCommon GetSsCommon(this ZaoJia_GC_Zhys model) => model.GetShExpand().GetShCommon(true);
    }

    /// <summary>The module's values on a other-items row.</summary>
    public static class QtxmJsshExtension
    {
        public static QtxmJsExpand GetJsExpand(this ZaoJia_GC_Qtxm model) => model.ExpandModel.Get<QtxmJsExpand>();
        public static QtxmShExpand GetShExpand(this ZaoJia_GC_Qtxm model) => model.ExpandModel.Get<QtxmShExpand>();
        public static JsshQtxmBackup GetBackup(this ZaoJia_GC_Qtxm model) => model.ExpandModel.Get<JsshQtxmBackup>();
        public static QtxmJsCommon GetJsCommon(this ZaoJia_GC_Qtxm model) => model.GetJsExpand().GetJsCommon();
        public static QtxmJsCommon GetShCommon(this ZaoJia_GC_Qtxm model, bool isSs = false) => model.GetShExpand().GetShCommon(isSs);
        public static QtxmJsCommon GetSsCommon(this ZaoJia_GC_Qtxm model) => model.GetShExpand().GetShCommon(true);
    }

    /// <summary>The module's values on a provisional-sum row.</summary>
    public static class ZljeJsshExtension
    {
        public static ZljeJsExpand GetJsExpand(this ZaoJia_GC_Zlje model) => model.ExpandModel.Get<ZljeJsExpand>();
        public static ZljeShExpand GetShExpand(this ZaoJia_GC_Zlje model) => model.ExpandModel.Get<ZljeShExpand>();
        public static JsshZljeBackup GetBackup(this ZaoJia_GC_Zlje model) => model.ExpandModel.Get<JsshZljeBackup>();
        public static ZljeJsCommon GetJsCommon(this ZaoJia_GC_Zlje model) => model.GetJsExpand().GetJsCommon();
        public static ZljeJsCommon GetShCommon(this ZaoJia_GC_Zlje model, bool isSs = false) => model.GetShExpand().GetShCommon(isSs);
        public static ZljeJsCommon GetSsCommon(this ZaoJia_GC_Zlje model) => model.GetShExpand().GetShCommon(true);
    }

    /// <summary>The module's values on a specialist provisional-estimate row.</summary>
    public static class ZygczgjJsshExtension
    {
        public static ZygczgjJsExpand GetJsExpand(this ZaoJia_GC_Zygczg model) => model.ExpandModel.Get<ZygczgjJsExpand>();
        public static ZygczgjShExpand GetShExpand(this ZaoJia_GC_Zygczg model) => model.ExpandModel.Get<ZygczgjShExpand>();
        public static JsshZygczgjBackup GetBackup(this ZaoJia_GC_Zygczg model) => model.ExpandModel.Get<JsshZygczgjBackup>();
        public static ZygczgjJsCommon GetJsCommon(this ZaoJia_GC_Zygczg model) => model.GetJsExpand().GetJsCommon();
        public static ZygczgjJsCommon GetShCommon(this ZaoJia_GC_Zygczg model, bool isSs = false) => model.GetShExpand().GetShCommon(isSs);
        public static ZygczgjJsCommon GetSsCommon(this ZaoJia_GC_Zygczg model) => model.GetShExpand().GetShCommon(true);
    }

    /// <summary>The module's values on a day-work row.</summary>
    public static class JrgJsshExtension
    {
        public static JrgJsExpand GetJsExpand(this ZaoJia_GC_Jrg model) => model.ExpandModel.Get<JrgJsExpand>();
        public static JrgShExpand GetShExpand(this ZaoJia_GC_Jrg model) => model.ExpandModel.Get<JrgShExpand>();
        public static JsshJrgBackup GetBackup(this ZaoJia_GC_Jrg model) => model.ExpandModel.Get<JsshJrgBackup>();
        public static JrgJsCommon GetJsCommon(this ZaoJia_GC_Jrg model) => model.GetJsExpand().GetJsCommon();
        public static JrgJsCommon GetShCommon(this ZaoJia_GC_Jrg model, bool isSs = false) => model.GetShExpand().GetShCommon(isSs);
        public static JrgJsCommon GetSsCommon(this ZaoJia_GC_Jrg model) => model.GetShExpand().GetShCommon(true);
    }

    /// <summary>The module's values on a service-fee row.</summary>
    public static class ZcbfwfJsshExtension
    {
        public static ZcbfwfJsExpand GetJsExpand(this ZaoJia_GC_Zcbfwf model) => model.ExpandModel.Get<ZcbfwfJsExpand>();
        public static ZcbfwfShExpand GetShExpand(this ZaoJia_GC_Zcbfwf model) => model.ExpandModel.Get<ZcbfwfShExpand>();
        public static JsshZcbfwfBackup GetBackup(this ZaoJia_GC_Zcbfwf model) => model.ExpandModel.Get<JsshZcbfwfBackup>();
        public static ZcbfwfJsCommon GetJsCommon(this ZaoJia_GC_Zcbfwf model) => model.GetJsExpand().GetJsCommon();
        public static ZcbfwfJsCommon GetShCommon(this ZaoJia_GC_Zcbfwf model, bool isSs = false) => model.GetShExpand().GetShCommon(isSs);
        public static ZcbfwfJsCommon GetSsCommon(this ZaoJia_GC_Zcbfwf model) => model.GetShExpand().GetShCommon(true);
    }

    /// <summary>The module's values on a claim/site-visa row.</summary>
    public static class SpxcqzJsshExtension
    {
        public static SpxcqzJsExpand GetJsExpand(this ZaoJia_GC_Spxcqz model) => model.ExpandModel.Get<SpxcqzJsExpand>();
        public static SpxcqzShExpand GetShExpand(this ZaoJia_GC_Spxcqz model) => model.ExpandModel.Get<SpxcqzShExpand>();
        public static JsshSpxcqzBackup GetBackup(this ZaoJia_GC_Spxcqz model) => model.ExpandModel.Get<JsshSpxcqzBackup>();
        public static SpxcqzJsCommon GetJsCommon(this ZaoJia_GC_Spxcqz model) => model.GetJsExpand().GetJsCommon();
        public static SpxcqzJsCommon GetShCommon(this ZaoJia_GC_Spxcqz model, bool isSs = false) => model.GetShExpand().GetShCommon(isSs);
        public static SpxcqzJsCommon GetSsCommon(this ZaoJia_GC_Spxcqz model) => model.GetShExpand().GetShCommon(true);
    }

    /// <summary>The module's values on a unit-summary row.</summary>
    public static class DwhzJsshExtension
    {
        public static DwhzJsExpand GetJsExpand(this ZaoJia_GC_Dwhz model) => model.ExpandModel.Get<DwhzJsExpand>();
        public static DwhzShExpand GetShExpand(this ZaoJia_GC_Dwhz model) => model.ExpandModel.Get<DwhzShExpand>();
        public static JsshDwhzBackup GetBackup(this ZaoJia_GC_Dwhz model) => model.ExpandModel.Get<JsshDwhzBackup>();
        public static DwhzJsCommon GetJsCommon(this ZaoJia_GC_Dwhz model) => model.GetJsExpand().GetJsCommon();
        public static DwhzJsCommon GetShCommon(this ZaoJia_GC_Dwhz model, bool isSs = false) => model.GetShExpand().GetShCommon(isSs);
        public static DwhzJsCommon GetSsCommon(this ZaoJia_GC_Dwhz model) => model.GetShExpand().GetShCommon(true);
    }

    /// <summary>The module's values on a quota composition.</summary>
    public static class DezcJsshExtension
    {
        public static DezcJsExpand GetJsExpand(this ZaoJia_GC_Dezc model) => model.ExpandModel.Get<DezcJsExpand>();
        public static DezcShExpand GetShExpand(this ZaoJia_GC_Dezc model) => model.ExpandModel.Get<DezcShExpand>();
        public static JsshDezcBackup GetBackup(this ZaoJia_GC_Dezc model) => model.ExpandModel.Get<JsshDezcBackup>();
        public static DezcJsCommon GetJsCommon(this ZaoJia_GC_Dezc model) => model.GetJsExpand().GetJsCommon();
        public static DezcJsCommon GetShCommon(this ZaoJia_GC_Dezc model, bool isSs = false) => model.GetShExpand().GetShCommon(isSs);
        public static DezcJsCommon GetSsCommon(this ZaoJia_GC_Dezc model) => model.GetShExpand().GetShCommon(true);
    }
}
