using System.Collections.Generic;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon
{
    /// <summary>The audit (or submitted) values of one project rcj in one unit project.</summary>
    public class RcjShCommon : RcjJsCommon
    {
        /// <summary>增减说明: the unit's own part and the part from the project rcj.</summary>
        public string Zjsm { get; set; }
        public string XmZjsm { get; set; }
        public bool IsNoAutoASetZjsm { get; set; }
        /// <summary>The rcj's price in this copy.</summary>
        public decimal Xxj { get; set; }

        /// <summary>The Ids of the submitted rcj paired with this audited one.</summary>
        public List<int> LstDbShSsId { get; set; } = new List<int>();

        /// <summary>The rcj is used by the audited / the submitted compositions of the unit (set by the calculation).</summary>
        public bool IsShxmUse { get; set; }
        public bool IsSsxmUse { get; set; }

        public EnumDbShState GetCurrentDbShState() => DbShState;

        public void SetCurrentDbShState(EnumDbShState state) => DbShState = state;

        /// <summary>Audit values made from (a copy of) settlement values.</summary>
        public static RcjShCommon From(RcjJsCommon js)
        {
            var sh = new RcjShCommon();
            foreach (var property in typeof(RcjJsCommon).GetProperties())
            {
                if (property.CanWrite && property.Name != nameof(CurRcj) && property.Name != nameof(CurXmRcjCommon))
                {
                    property.SetValue(sh, property.GetValue(js));
                }
            }
            return sh;
        }
    }

    /// <summary>The audit ("Sh") or submitted ("Ss") values of one project rcj, per unit project GId.</summary>
    public class XmRcjShCommon : XmRcjJsCommon
    {
        public override RcjJsCommon CreateDwgcRcjJsCommon(ZaoJia_GcBase gc) => Init(new RcjShCommon { Xxj = CurRcj.Xxj }, gc);
    }

    /// <summary>Where a project rcj keeps its audit ("Sh") and submitted ("Ss") values.</summary>
    public class RcjShExpand : Models.ExpandBase.AbsJsshRcjExpand<XmRcjShCommon>
    {
        public XmRcjShCommon GetSsCommon() => GetCommon("Ss");

        /// <summary>The submitted and/or audited values start as the settlement values.</summary>
        public void SetJsData(ZaoJia_Rcj rcj, Models.ShExpand.Options.JsDataToShOptions options)
        {
            var js = Alvorio.ZaoJia.NetCore.Model.EntityHelper.DeepCopyWithSerialize(rcj.GetJsCommon());
            foreach (string key in new[] { options.IsSs ? "Ss" : null, options.IsSh ? "Sh" : null })
            {
                if (key == null) continue;
                var copy = new XmRcjShCommon();
                foreach (var dwgc in js.DwgcRcjDictionary)
                {
                    var common = RcjShCommon.From(dwgc.Value);
                    common.Xxj = rcj.Xxj;
                    copy.DwgcRcjDictionary[dwgc.Key] = common;
                }
                DataDictionary[key] = copy;
            }
        }
    }
}
