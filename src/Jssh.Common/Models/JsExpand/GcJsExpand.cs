using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsExpand
{
    /// <summary>Where a project node keeps its settlement values.</summary>
    public class GcJsExpand : AbsJsshExpandBase<GcJsCommon>
    {
        /// <summary>The node is inside the contract (合同内).</summary>
        public bool IsHtn { get; set; }

        /// <summary>The settlement kind of a node added for changes: 1 变更, 2 签证, 3 漏项, 4 索赔, 5 其他.</summary>
        public int JsLx { get; set; }

        /// <summary>参与调差: the node's rcj take part in price adjustment.</summary>
        public bool Cytc { get; set; }

        public GcJsCommon GetJsCommon() => GetCommon("Js");

        /// <summary>The settlement values become the audited values.</summary>
        public void ShDataSetJs(ZaoJia_GcBase gc) => DataDictionary["Js"] = CommonCopy.To<GcJsCommon>(gc.GetShCommon());
    }
}
