using System.Collections.Generic;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon
{
    /// <summary>The audit (or submitted) values of one project rcj in one unit project.</summary>
    public class RcjShCommon : RcjJsCommon
    {
        /// <summary>增减说明: the unit's own part and the part from the project rcj.</summary>
        public string Zjsm { get; set; }
        public string XmZjsm { get; set; }
        public bool IsNoAutoASetZjsm { get; set; }
        public EnumDbShState CurrentDbShState { get; set; }

        public EnumDbShState GetCurrentDbShState() => CurrentDbShState;

        public void SetCurrentDbShState(EnumDbShState state) => CurrentDbShState = state;
    }

    /// <summary>The audit ("Sh") or submitted ("Ss") values of one project rcj, per unit project GId.</summary>
    public class XmRcjShCommon : XmRcjJsCommon
    {
        public override RcjJsCommon CreateDwgcRcjJsCommon(ZaoJia_GcBase gc) => Init(new RcjShCommon(), gc);
    }

    /// <summary>Where a project rcj keeps its audit ("Sh") and submitted ("Ss") values.</summary>
    public class RcjShExpand : IXmRcjExpand
    {
        public Dictionary<string, XmRcjShCommon> DataDictionary { get; set; } = new Dictionary<string, XmRcjShCommon>();
    }
}
