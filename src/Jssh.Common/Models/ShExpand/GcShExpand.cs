using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand.Options;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand
{
    /// <summary>Where a project node keeps its audited ("Sh") and submitted ("Ss") values.</summary>
    public class GcShExpand : JsshExpandBase<GcJsCommon>
    {
        public int JsLx { get; set; }

        public GcJsCommon GetShCommon(bool isSs = false) => GetCommon(isSs ? "Ss" : "Sh");

        /// <summary>The submitted and/or audited values start as the settlement values.</summary>
        public void SetJsData(ZaoJia_GcBase gc, JsDataToShOptions options)
        {
            JsLx = gc.GetJsExpand().JsLx;
            GcJsCommon js = gc.GetJsCommon();
            if (options.IsSs) SetCommon("Ss", js);
            if (options.IsSh) SetCommon("Sh", js);
        }
    }
}
