using System.Collections.Generic;
namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon
{
    /// <summary>The quantity and its formula of a row's settlement (or audit) values.</summary>
    public abstract class JsCommonBase : InterfaceAndModel.Model.ModelBase
    {
        public decimal Sl { get; set; }
        public string Jss { get; set; }
    }

    /// <summary>The settlement (or contract) values of a bill item, quota or measure.</summary>
    public class ZhysJsCommon : JsCommonBase
    {
        public decimal Cysl { get; set; }
        public decimal Dj { get; set; }
        public decimal Hj { get; set; }
        public decimal MemoryHj { get; set; }
        public bool IsBreakHjRelation { get; set; }
        public decimal Fl { get; set; }
        public string Jsjc { get; set; }
        public decimal Zjf { get; set; }
        public decimal ZjfHj { get; set; }
        public string YjFiles { get; set; }
        public string YjFileMd5 { get; set; }
        public byte EditFlag { get; set; }
        public string ZjSm { get; set; }
        public bool IsNoAutoASetZjsm { get; set; }
        /// <summary>How the row is settled (结算方式): 0 by quantity and price.</summary>
        public byte JsType { get; set; }
        /// <summary>The linked bill item (关联清单): name, Id and flag.</summary>
        public string GlQdMc { get; set; }
        public int GlQdId { get; set; }
        public int GlQdFlag { get; set; }
        /// <summary>The quantity per period (分期工程量) and how it is given: 1 by quantity, 2 by share (%).</summary>
        public List<ZhysFqGclJsCommon> LstFqGcl { get; set; }
        /// <summary>The row is recalculated (not kept by hand); the real quantity (实际工程量) the price is worked on.</summary>
        public bool ActCal { get; set; } = true;
        public decimal Sjgcl { get; set; }
        public byte Fqfs { get; set; }

        /// <summary>The quantity difference to the budget (量差) and its share (%); the quantity and counted quantity as typed.</summary>
        public decimal Lc { get; set; }
        public decimal Lcbl { get; set; }
        public string StrSl { get; set; }
        public string StrCysl { get; set; }
        /// <summary>The counted quantity kept while the measure is priced by its base (计算基础).</summary>
        public decimal SjFsSlBak { get; set; }
        /// <summary>The contract bill item the row is linked to: its path "single/unit/code" and (unit GId, row Id).</summary>
        public string HtQdBh { get; set; }
        public System.Tuple<string, int> DicHtQdId { get; set; }

        /// <summary>No quantity, price or total.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsEmptyData => Sl == 0 && Dj == 0 && Hj == 0 && string.IsNullOrEmpty(Jss);

        public bool CheckIsEmptyData() => IsEmptyData;
    }

    /// <summary>Whether a row's copy of values holds nothing (none at all when it is missing).</summary>
    public static class UseEmptyDataExtensions
    {
        public static bool CheckIsEmptyData(ZhysJsCommon common) => common == null || common.IsEmptyData;
        public static bool CheckIsEmptyData(DezcJsCommon common) => common == null || common.IsEmptyData;
    }

    /// <summary>The settlement (or contract) values of a other-items row.</summary>
    public class QtxmJsCommon
    {
        public decimal Je { get; set; }
        public string Jsjc { get; set; }
        public bool IsBreakSameRelation { get; set; }
    }

    /// <summary>The settlement (or contract) values of a provisional-sum row.</summary>
    public class ZljeJsCommon
    {
        public decimal Je { get; set; }
        public decimal Fl { get; set; }
        public string Jsgs { get; set; }
    }

    /// <summary>The settlement (or contract) values of a specialist provisional-estimate row.</summary>
    public class ZygczgjJsCommon
    {
        public decimal Je { get; set; }
        public string Jsgs { get; set; }
    }

    /// <summary>The settlement (or contract) values of a day-work row.</summary>
    public class JrgJsCommon
    {
        public decimal Sl { get; set; }
        public decimal Dj { get; set; }
        public decimal Hj { get; set; }
        public string Jsgs { get; set; }
    }

    /// <summary>The settlement (or contract) values of a service-fee row.</summary>
    public class ZcbfwfJsCommon
    {
        public decimal Je { get; set; }
        public string Jsgs { get; set; }
        public string Jsjc { get; set; }
        public decimal Xmjz { get; set; }
        public decimal Fl { get; set; }
        public bool IsBreakHjRelation { get; set; }
    }

    /// <summary>The settlement (or contract) values of a claim/site-visa row.</summary>
    public class SpxcqzJsCommon
    {
        public decimal Sl { get; set; }
        public decimal Dj { get; set; }
        public decimal Hj { get; set; }
    }

    /// <summary>The settlement (or contract) values of a unit-summary row.</summary>
    public class DwhzJsCommon
    {

        public string Jsgs { get; set; }
        public string Jsyj { get; set; }
        public decimal Jsjs { get; set; }
        public decimal Fl { get; set; }
        public decimal Hj { get; set; }
        public bool IsTc { get; set; }
        /// <summary>How the row was edited in the audit (1 changed, 2 emptied), and that it holds no values of its own.</summary>
        public int EditFlag { get; set; }
        public bool IsEmptyData { get; set; }
    }

    /// <summary>The settlement (or contract) values of a quota composition.</summary>
    public class DezcJsCommon
    {
        public decimal Sl { get; set; }
        public decimal Hl { get; set; }

        /// <summary>No quantity or content.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsEmptyData => Sl == 0 && Hl == 0;

        public bool CheckIsEmptyData() => IsEmptyData;
    }

    /// <summary>A row's quantity in one period: the quantity (FqResult) or the share (FqBl, %).</summary>
    public class ZhysFqGclJsCommon
    {
        public int Fq { get; set; }
        public decimal FqResult { get; set; }
        public decimal FqBl { get; set; }
        /// <summary>The period's note.</summary>
        public string FqBz { get; set; }
    }
}
