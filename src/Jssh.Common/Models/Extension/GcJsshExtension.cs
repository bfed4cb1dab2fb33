using System;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension
{
    /// <summary>The module's state of a project node and its rcj-tree settings, kept in the node's information rows.</summary>
    public static class GcJsshExtension
    {
        /// <summary>A settlement node (GcState 1).</summary>
        public static bool IsJs(this ZaoJia_GcBase gc) => gc.GcState == 1;

        /// <summary>An audit node (GcState 2), of a settlement audit or of a budget audit.</summary>
        public static bool IsSh(this ZaoJia_GcBase gc) => gc.GcState == 2;

        /// <summary>A budget-audit (预算审核) node: an audit whose project is marked JSSH/ISYSSH.</summary>
        public static bool IsYsSh(this ZaoJia_GcBase gc) => gc.IsSh() && gc.Xm.GetValue("JSSH", "ISYSSH") == "true";

        /// <summary>A settlement-audit node, not a budget audit.</summary>
        public static bool IsOnlyJssh(this ZaoJia_GcBase gc) => gc.IsSh() && !gc.IsYsSh();

        /// <summary>A compare-audit (对比审核) node: an audit whose project is marked JSSH/ISDBSH.</summary>
        public static bool IsDbSh(this ZaoJia_GcBase gc) => gc.IsSh() && gc.Xm.GetValue("JSSH", "ISDBSH") == "true";

        private static int Count(ZaoJia_GcBase gc, string bm) => int.TryParse(gc.GetValue("JSSH", bm), out int n) ? n : 0;

        /// <summary>Period (分期) counts of the settlement, submitted and audited quantities.</summary>
        public static int JsfqNum(this ZaoJia_GcBase gc) => Count(gc, "JSFQNUM");

        public static int SsfqNum(this ZaoJia_GcBase gc) => Count(gc, "SSFQNUM");

        public static int ShfqNum(this ZaoJia_GcBase gc) => Count(gc, "SHFQNUM");

        private static T Convert<T>(string value) => string.IsNullOrEmpty(value) ? default : (T)System.Convert.ChangeType(value, typeof(T));

        private static void Set(ZaoJia_GcBase gc, string rcjTreeBm, string bm, string value, string description)
            => gc.AddValue(rcjTreeBm.GetRcjTreeKey(), bm, value, description);

        /// <summary>The adjust mode (调整方式) of an rcj-tree tab.</summary>
        public static T RcjTzfs<T>(this ZaoJia_GcBase gc, string rcjTreeBm)
            => Convert<T>(gc.GetValue(rcjTreeBm.GetRcjTreeKey(), rcjTreeBm.GetRcjTreeBm() + "RCJTZFS"));

        public static void SetRcjTzfs(this ZaoJia_GcBase gc, string rcjTreeBm, string tzfs) => Set(gc, rcjTreeBm, rcjTreeBm.GetRcjTreeBm() + "RCJTZFS", tzfs, "结算人材机" + rcjTreeBm + "分期数据");

        /// <summary>The periods (分期) of an rcj-tree tab.</summary>
        public static T GetRcjFqData<T>(this ZaoJia_GcBase gc, string rcjTreeBm)
            => Convert<T>(gc.GetValue(rcjTreeBm.GetRcjTreeKey(), rcjTreeBm.GetRcjTreeBm() + "JSFQDATA"));

        public static void SetRcjFqData(this ZaoJia_GcBase gc, string rcjTreeBm, string fqData) => Set(gc, rcjTreeBm, rcjTreeBm.GetRcjTreeBm() + "JSFQDATA", fqData, "结算人材机" + rcjTreeBm.GetRcjTreeBm() + "分期数据");

        public static void SetIsRcjTreeJsFq(this ZaoJia_GcBase gc, string rcjTreeBm, string isFq) => Set(gc, rcjTreeBm, "IS" + rcjTreeBm.GetRcjTreeBm() + "JSFQ", isFq, "结算人工调差是否分期");

        /// <summary>Whether an rcj-tree tab adjusts prices (是否调差).</summary>
        public static bool IsRcjTreeTcTab(this ZaoJia_GcBase gc, string rcjTreeBm)
            => string.Equals(gc.GetValue(rcjTreeBm.GetRcjTreeKey(), "IS" + rcjTreeBm.GetRcjTreeBm() + "RCJTZ"), "true", StringComparison.OrdinalIgnoreCase);
    }

    public static class StringJsshExtension
    {
        private static string Prefix(string rcjTreeBm)
            => rcjTreeBm != null && rcjTreeBm.Length > 2 && (rcjTreeBm.StartsWith("SS") || rcjTreeBm.StartsWith("SH")) ? rcjTreeBm.Substring(0, 2) : "";

        /// <summary>The information group of an rcj-tree tab: "JSSH", or "SSJSSH"/"SHJSSH" for the submitted/audited tabs.</summary>
        public static string GetRcjTreeKey(this string rcjTreeBm) => Prefix(rcjTreeBm) + "JSSH";

        /// <summary>The tab's code without its SS/SH prefix.</summary>
        public static string GetRcjTreeBm(this string rcjTreeBm) => rcjTreeBm.Substring(Prefix(rcjTreeBm).Length);

        /// <summary>Reads a period range: "2" is 2 to 2, "2-4" is 2 to 4.</summary>
        public static bool SplitFq(this string fq, ref int start, ref int end)
        {
            string[] parts = (fq ?? "").Split('-');
            if (parts.Length > 2 || !int.TryParse(parts[0], out start)) return false;
            if (parts.Length == 1)
            {
                end = start;
                return true;
            }
            return int.TryParse(parts[1], out end);
        }

        /// <summary>Equal texts, an empty text equal to none.</summary>
        public static bool EqualsString(this string a, string b) => string.Equals(a ?? "", b ?? "");
    }
}
