using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand.Options;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand
{
    /// <summary>Where a project node keeps its audited ("Sh") and submitted ("Ss") values.</summary>
    public class GcShExpand : AbsJsshExpandBase<GcShCommon>
    {
        public int JsLx { get; set; }
        public bool IsHtn { get; set; }
        public bool Cytc { get; set; }

        /// <summary>Where the compare audit of the unit stands.</summary>
        public EnumShGcState ShGcState { get; set; }

        /// <summary>The node whose values these are (the submitted node, while comparing).</summary>
        [Newtonsoft.Json.JsonIgnore]
        public ZaoJia_GcBase CurrentGc { get; set; }

        public GcShCommon GetShCommon(bool isSs = false) => GetCommon(isSs ? "Ss" : "Sh");

        /// <summary>The audit process records (审核过程记录) of the node.</summary>
        public System.Collections.Generic.List<InterfaceAndModel.Communication.ShProcessRecordData> ShProcessRecords { get; set; } = new System.Collections.Generic.List<InterfaceAndModel.Communication.ShProcessRecordData>();

        public GcShCommon GetSsCommon(bool isHt = false) => GetCommon(isHt ? "SsHt" : "Ss");

        /// <summary>The submitted and/or audited values start as the settlement values, with the node's contract settings.</summary>
        public void SetJsData(ZaoJia_GcBase gc, JsDataToShOptions options)
        {
            (JsLx, IsHtn, Cytc) = (gc.GetJsExpand().JsLx, gc.GetJsExpand().IsHtn, gc.GetJsExpand().Cytc);
            GcJsCommon js = gc.GetJsCommon();
            if (options.IsSs) DataDictionary["Ss"] = CommonCopy.To<GcShCommon>(js);
            if (options.IsSh) DataDictionary["Sh"] = CommonCopy.To<GcShCommon>(js);
        }
    }

    /// <summary>The names of a row's module data: its submitted values ("Ss") and its backup.</summary>
    public static class JsshGcExpand
    {
        public const string Ss = nameof(Ss);
        public const string JsshZhysBackup = nameof(JsshZhysBackup);
    }
}
