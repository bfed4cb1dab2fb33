using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh
{
    /// <summary>The module's state of a project node and its settings, kept in the node's information rows
    /// (in the namespace that encloses the module, so that every part of it sees them).</summary>
    public static class GcModelExtensions
    {
        /// <summary>The price-difference fee lines that a settlement adds to a unit's fee rates.</summary>
        public static readonly QfblConfig BlRgJc = new QfblConfig("RGJC", "人工价差");
        public static readonly QfblConfig BlClJc = new QfblConfig("CLJC", "材料价差");
        public static readonly QfblConfig BlZgclJc = new QfblConfig("ZGCLJC", "暂估材料价差");
        public static readonly QfblConfig BlJxJc = new QfblConfig("JXJC", "机械价差");

        public static readonly QfblConfig[] AddRcjBlConfgs = { BlRgJc, BlClJc, BlZgclJc, BlJxJc };

        /// <summary>Fee lines hidden in a settlement (shown again in an audit), and those hidden in a budget audit.</summary>
        public static readonly HashSet<string> HiddenBl = new HashSet<string> { BlZgclJc.FyBh };
        public static readonly HashSet<string> HiddenBlYssh = new HashSet<string> { BlRgJc.FyBh, BlClJc.FyBh, BlZgclJc.FyBh, BlJxJc.FyBh };

        /// <summary>A budget node (GcState 0).</summary>
        public static bool IsYs(this ZaoJia_GcBase gc) => gc.GcState == 0;

        public static void SetShGcState(this ZaoJia_GcBase gc, Common.Models.EnumShGcState state) => gc.GetShExpand().ShGcState = state;

        /// <summary>Recalculates the unit.</summary>
        public static void CalDwgc(this ZaoJia_GcBase gc) => gc.GetProject().Cal?.CalAll(gc.GcGuid, EnumCal.All);

        /// <summary>The key of a unit's own copy of a project rcj's backup.</summary>
        public static string GetDbShDwgcRcjBackupKey(this ZaoJia_GcBase gc, string key) => key + "|RCJBACKUP|" + gc.GId;

        /// <summary>Rows whose linked quota (GldeId) is gone lose the link.</summary>
        public static void ReSetGcGldeId(this ZaoJia_GcBase gc)
        {
            foreach (var list in new[] { gc.GetFbfxList(), gc.GetCsxmList() })
            {
                var ids = new HashSet<int>(list.Select(o => o.Id));
                foreach (ZaoJia_GC_Zhys zhys in list.Where(o => o.GldeId != 0 && !ids.Contains(o.GldeId))) zhys.GldeId = 0;
            }
        }

        /// <summary>A node inside the contract (合同内): it came from the budget, not added for changes.</summary>
        public static bool IsHt(this ZaoJia_GcBase gc) => gc.GetJsExpand().IsHtn;

        /// <summary>A unit's settlement settings: installments off where the unit has no settings of its own, and the rcj-tree tabs' settings.</summary>
        public static void SetGcxx(this ZaoJia_GcBase gc)
        {
            if (gc.GetValue("JSSH", "ISJSFQ") == null) gc.AddValue("JSSH", "ISJSFQ", "False", "结算是否分期");
            if (gc.GetValue("JSSH", "JSFQFS") == null) gc.AddValue("JSSH", "JSFQFS", "0", "结算分期方式");
            if (gc.GetValue("JSSH", "JSFQNUM") == null) gc.AddValue("JSSH", "JSFQNUM", "0", "结算分期数");
            SingletonHelper.GetSingle<IJsshRcj>().InitRcjTreegcxx(gc);
        }

        /// <summary>An audit unit's settings: the submitted (SS) and audited (SH) rcj-tree settings start as the settlement's.</summary>
        public static void SetShGcxx(this ZaoJia_GcBase gc, ZaoJia_GcBase fromGc)
        {
            gc.AddValue("JSSH", "SSFQNUM", fromGc.GetValue("JSSH", "JSFQNUM") ?? "0", "送审分期数");
            gc.AddValue("JSSH", "SHFQNUM", fromGc.GetValue("JSSH", "JSFQNUM") ?? "0", "审核分期数");
            foreach (string bm in SingletonHelper.GetSingle<IJsshRcj>().ReadRcjTreeBm())
            {
                foreach (string prefix in new[] { "SS", "SH" })
                {
                    foreach (string row in new[] { bm + "RCJTZFS", "IS" + bm + "JSFQ", bm + "JSFQDATA", "IS" + bm + "RCJTZ" })
                    {
                        string value = fromGc.GetValue(bm.GetRcjTreeKey(), row);
                        if (value != null) gc.AddValue((prefix + bm).GetRcjTreeKey(), row, value, row);
                    }
                }
            }
        }

        /// <summary>Makes the node a budget (GcState 0), settlement (1) or audit (2) node.</summary>
        public static void SetYsState(this ZaoJia_GcBase gc) => gc.GcState = 0;
        public static void SetJsState(this ZaoJia_GcBase gc) => gc.GcState = 1;
        public static void SetShState(this ZaoJia_GcBase gc) => gc.GcState = 2;

        public static Common.Models.ShExpand.EnumShProjectState GetShProjectState(this ZaoJia_Project project) => project.GetShProjectOptions().State;

        public static void SetShProjectState(this ZaoJia_Project project, Common.Models.ShExpand.EnumShProjectState state) => project.GetShProjectOptions().State = state;

        /// <summary>A project node that carries a unit's data itself: it has no unit projects under it.</summary>
        public static bool IsShowXmDwgcData(this ZaoJia_GcBase gc) => gc.Lb == 1 && !gc.GetProjectGcList().Exists(o => o.Lb == 3);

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

        /// <summary>The period count of the node's kind: settlement, else audit.</summary>
        public static int JsshfqNum(ZaoJia_GcBase gc) => gc.IsJs() ? gc.JsfqNum() : gc.ShfqNum();

        /// <summary>The property injection of the node's kind: the budget fields, and the summary rows' formulas, sent to its settlement or audited values.</summary>
        public static InterfaceAndModel.Helpers.PropertyInject.Interfaces.IPropertyConfig GetPropertyConfig(this ZaoJia_GcBase gc)
        {
            var helper = Alvorio.NetCore.Factory.Helpers.Singleton.SingletonHelper.GetSingle<Common.Helpers.PropertyHelper.PropertyInjectHelper>();
            var config = gc.IsJs() ? helper.GetJsPropertyConfig() : helper.GetShPropertyConfig();
            config.CreateDwhzPropertyChangeFunc = dwhz => new Common.Helpers.PropertyInject.DwhzPropertyInject(gc.IsJs() ? dwhz.GetJsCommon() : dwhz.GetShCommon());
            return config;
        }

        /// <summary>The rcj property a price load (载价) writes (JSSH/RCJZJPRONAME), and the periods it writes (JSSH/CURFQFW, e.g. "1" or "2-3").</summary>
        public static string GetRcjZjProName(ZaoJia_GcBase gc) => gc.GetValue("JSSH", "RCJZJPRONAME");

        public static string GetCurfqfw(ZaoJia_GcBase gc) => gc.GetValue("JSSH", "CURFQFW") ?? "1";

        /// <summary>The settlement (submitted, audited) quantities are split by periods (分期): more than one.</summary>
        public static bool IsJsfq(this ZaoJia_GcBase gc) => gc.JsfqNum() > 1;
        public static bool IsSsfq(this ZaoJia_GcBase gc) => gc.SsfqNum() > 1;
        public static bool IsShfq(this ZaoJia_GcBase gc) => gc.ShfqNum() > 1;

        /// <summary>The adjust mode of an rcj class (1 labour RGTC, 2 material CLTC, 3 machinery JXTC).</summary>
        public static Common.Enums.RcjTzfsEnum GetRcjTcFs(this ZaoJia_GcBase gc, int rcjLb)
            => (Common.Enums.RcjTzfsEnum)(byte.TryParse(gc.RcjTzfs<string>(rcjLb == 1 ? "RGTC" : rcjLb == 3 ? "JXTC" : "CLTC"), out byte tzfs) ? tzfs : 0);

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
