namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon
{
    /// <summary>The settlement (or audited, submitted) totals of a project node.</summary>
    public class GcJsCommon
    {
        /// <summary>工程造价: the node's total.</summary>
        public decimal Zzj { get; set; }

        /// <summary>Zeroes the totals.</summary>
        public void ClearAll() => Zzj = 0;
    }
}
