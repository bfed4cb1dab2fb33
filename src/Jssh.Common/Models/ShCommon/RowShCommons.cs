using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon
{
    /// <summary>The audited (or submitted) values of a bill item, quota or measure: the settlement values and the pairing of the compare audit.</summary>
    public class ZhysShCommon : ZhysJsCommon
    {
        /// <summary>The audited row does not conform (不符) to the submitted one.</summary>
        public bool IsNotConform { get; set; }
        /// <summary>The audited code, name or description (项目特征) differs from the submitted one (不匹配).</summary>
        public bool IsNotPpBh { get; set; }
        public bool IsNotPpMc { get; set; }
        public bool IsNotPpQdtz { get; set; }
        /// <summary>The Id of the submitted row this audited row is paired with.</summary>
        public int DbShSsId { get; set; }
        /// <summary>The quantity difference against the contract in % (量差比例).</summary>
        public decimal Lcbl { get; set; }
    }

    /// <summary>The audited (or submitted) values of a other-items row: the settlement values and the pairing of the compare audit.</summary>
    public class QtxmShCommon : QtxmJsCommon
    {
        /// <summary>The Id of the submitted row this audited row is paired with.</summary>
        public int DbShSsId { get; set; }
        /// <summary>The note on the change (增减说明).</summary>
        public string ZjSm { get; set; }
    }

    /// <summary>The audited (or submitted) values of a provisional-sum row: the settlement values and the pairing of the compare audit.</summary>
    public class ZljeShCommon : ZljeJsCommon
    {
        /// <summary>The Id of the submitted row this audited row is paired with.</summary>
        public int DbShSsId { get; set; }
    }

    /// <summary>The audited (or submitted) values of a specialist provisional-estimate row: the settlement values and the pairing of the compare audit.</summary>
    public class ZygczgjShCommon : ZygczgjJsCommon
    {
        /// <summary>The Id of the submitted row this audited row is paired with.</summary>
        public int DbShSsId { get; set; }
    }

    /// <summary>The audited (or submitted) values of a day-work row: the settlement values and the pairing of the compare audit.</summary>
    public class JrgShCommon : JrgJsCommon
    {
        /// <summary>The Id of the submitted row this audited row is paired with.</summary>
        public int DbShSsId { get; set; }
        /// <summary>The note on the change (增减说明).</summary>
        public string ZjSm { get; set; }
    }

    /// <summary>The audited (or submitted) values of a service-fee row: the settlement values and the pairing of the compare audit.</summary>
    public class ZcbfwfShCommon : ZcbfwfJsCommon
    {
        /// <summary>The Id of the submitted row this audited row is paired with.</summary>
        public int DbShSsId { get; set; }
    }

    /// <summary>The audited (or submitted) values of a claim/site-visa row: the settlement values and the pairing of the compare audit.</summary>
    public class SpxcqzShCommon : SpxcqzJsCommon
    {
        /// <summary>The Id of the submitted row this audited row is paired with.</summary>
        public int DbShSsId { get; set; }
    }

    /// <summary>The audited (or submitted) values of a unit-summary row: the settlement values and the pairing of the compare audit.</summary>
    public class DwhzShCommon : DwhzJsCommon
    {
        /// <summary>The Id of the submitted row this audited row is paired with.</summary>
        public int DbShSsId { get; set; }
    }

    /// <summary>The audited (or submitted) values of a quota composition: the settlement values and the pairing of the compare audit.</summary>
    public class DezcShCommon : DezcJsCommon
    {
        /// <summary>The Id of the submitted row this audited row is paired with.</summary>
        public int DbShSsId { get; set; }
        public int SsRcjId { get; set; }
    }

    /// <summary>A material-statistics line: the submitted, audited quantities and their difference.</summary>
    public class SclbMxShCommon
    {
        public decimal SsSl { get; set; }
        public decimal SdSl { get; set; }
        public decimal ZjSl { get; set; }
    }

    /// <summary>The submitted (or audited) values of a unit-price breakdown line (单价构成): price, amount, rate, formula, and how it moved (1 up, 2 down, 3 changed).</summary>
    public class FuZhuJjcxShCommon
    {
        public decimal Dj { get; set; }
        public decimal Hj { get; set; }
        public decimal Fl { get; set; }
        public string Jsgs { get; set; }
        public int EditFlag { get; set; }
    }
}
