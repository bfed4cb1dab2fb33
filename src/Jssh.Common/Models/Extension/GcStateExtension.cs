using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Backup;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsExpand;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension
{
    /// <summary>The module's values and state on a project node.</summary>
    public static class GcStateExtension
    {
        public static GcJsExpand GetJsExpand(this ZaoJia_GcBase gc) => gc.ExpandModel.Get<GcJsExpand>();
        public static GcShExpand GetShExpand(this ZaoJia_GcBase gc) => gc.ExpandModel.Get<GcShExpand>();
        public static JsshGcBackup GetBackup(this ZaoJia_GcBase gc) => gc.ExpandModel.Get<JsshGcBackup>();
        public static GcJsCommon GetJsCommon(this ZaoJia_GcBase gc) => gc.GetJsExpand().GetJsCommon();
        public static GcShCommon GetShCommon(this ZaoJia_GcBase gc, bool isSs = false) => gc.GetShExpand().GetShCommon(isSs);
        public static GcShCommon GetSsCommon(this ZaoJia_GcBase gc, bool isHt = false) => gc.GetShExpand().GetSsCommon(isHt);

    }
}
