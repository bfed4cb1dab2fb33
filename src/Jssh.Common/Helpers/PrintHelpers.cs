using System;
using System.Linq;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Backup;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Enums.Yss
{
    /// <summary>How an audited bill row was edited (its EditFlag): modified (1, as the edit checks flag a changed row), added by the audit,
    /// given by an attached table (见附表).</summary>
    public enum EnumEditFlag { 修改 = 1, 新增 = 2, 见附表 = 3 }
}

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Enums
{
    /// <summary>Which fees a unit's rcj price difference bears (its Qf): tax only, or fees (规费) and tax.</summary>
    public enum JcqfszEnum : byte { 计取税金 = 0, 计取规费和税金 = 1 }
}

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension
{
    /// <summary>The quantities and amounts of a project rcj in one unit project, as the reports show them: the budget quantity, and the
    /// settlement (Js), submitted (Ss) and audited (Sh) quantity, amount at the settled price and price difference summed over the unit's periods (分期).</summary>
    public static class RcjPrintExtension
    {
        private static decimal SumFq(RcjJsCommon common, Func<RcjFqCommon, decimal> value) => common?.DicFqData.Values.Sum(value) ?? 0m;

        /// <summary>The rcj's quantity in the unit (the quantity the unit uses, DicRefSl).</summary>
        public static decimal GetSl(this ZaoJia_Rcj rcj, ZaoJia_GcBase gc) => rcj.DicRefSl != null && rcj.DicRefSl.TryGetValue(gc.GId, out decimal sl) ? sl : 0m;

        public static decimal GetJsSl(this ZaoJia_Rcj rcj, ZaoJia_GcBase gc) => SumFq(rcj.GetJsDwgcCommon(gc), fq => fq.Sl);
        public static decimal GetJsTcSl(this ZaoJia_Rcj rcj, ZaoJia_GcBase gc) => SumFq(rcj.GetJsDwgcCommon(gc), fq => fq.TcSl);
        public static decimal GetJsjHj(this ZaoJia_Rcj rcj, ZaoJia_GcBase gc) => SumFq(rcj.GetJsDwgcCommon(gc), fq => fq.Sl * fq.Jsj);
        public static decimal GetJsJcHj(this ZaoJia_Rcj rcj, ZaoJia_GcBase gc) => SumFq(rcj.GetJsDwgcCommon(gc), fq => fq.JcHj);

        /// <summary>The settlement quantity at the rcj's (contract) price.</summary>
        public static decimal GetJsSlXXj(this ZaoJia_Rcj rcj, ZaoJia_GcBase gc) => rcj.GetJsSl(gc) * rcj.Xxj;

        /// <summary>The rcj is supplied by the owner (甲供, Ghfs 1) in the unit's settlement.</summary>
        public static bool IsJsJg(this ZaoJia_Rcj rcj, ZaoJia_GcBase gc) => rcj.GetJsDwgcCommon(gc).Ghfs == 1;

        public static decimal GetSsSl(this ZaoJia_Rcj rcj, ZaoJia_GcBase gc) => SumFq(rcj.GetSsDwgcCommon(gc), fq => fq.Sl);
        public static decimal GetSsJsjHj(this ZaoJia_Rcj rcj, ZaoJia_GcBase gc) => SumFq(rcj.GetSsDwgcCommon(gc), fq => fq.Sl * fq.Jsj);
        public static decimal GetSsJcHj(this ZaoJia_Rcj rcj, ZaoJia_GcBase gc) => SumFq(rcj.GetSsDwgcCommon(gc), fq => fq.JcHj);
        public static decimal GetShSl(this ZaoJia_Rcj rcj, ZaoJia_GcBase gc) => SumFq(rcj.GetShDwgcCommon(gc), fq => fq.Sl);
        public static decimal GetShJsjHj(this ZaoJia_Rcj rcj, ZaoJia_GcBase gc) => SumFq(rcj.GetShDwgcCommon(gc), fq => fq.Sl * fq.Jsj);
        public static decimal GetShJcHj(this ZaoJia_Rcj rcj, ZaoJia_GcBase gc) => SumFq(rcj.GetShDwgcCommon(gc), fq => fq.JcHj);

        /// <summary>The rcj's submitted copy and submitted contract copy (project level).</summary>
        public static JsshRcjBackupData GetSsBackup(this ZaoJia_Rcj rcj) => rcj.GetBackup().Get("Ss");
        public static JsshRcjBackupData GetSsHtBackup(this ZaoJia_Rcj rcj) => rcj.GetBackup().Get("SsHt");

        /// <summary>The compare-audit state of the rcj in the unit project of that GId.</summary>
        public static EnumDbShState GetRcjDbShState(this ZaoJia_Rcj rcj, string gid, bool isDbSh) => rcj.GetRcjDbShState(null, gid);
    }

    public static class ZhysPrintExtension
    {
        /// <summary>The audit's change of the row's amount: audited minus submitted.</summary>
        public static decimal ShZjJe(this ZaoJia_GC_Zhys zhys) => zhys.GetShCommon().Hj - zhys.GetSsCommon().Hj;
    }
}
