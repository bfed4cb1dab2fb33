/*
 * Opens an audit project and a contract project, takes the first unit with Lb 3 from each, and
 * runs one 替换合同 job. Table jobs go through IReplaceHt and row jobs (bill items and quotas) through
 * IReplaceHtQdDe. Afterwards it prints the audit unit's rows of the table touched, each with its
 * compare-audit state. The audit project is saved to the output path, so the input files stay
 * unchanged.
 */
using System;
using System.Collections;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.ReplaceHt;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;

namespace Jssh.Example
{
    /// <summary>replace zlje|zygczgj|jrg|zcbfwf|spxcqz|qtxm|qd|qdzj|de|samede &lt;audit.json&gt; &lt;contract.json&gt; &lt;out.json&gt; [bh [bh]]:
    /// the first unit of an audit project takes a table, a bill item or a quota from the first unit of a contract (替换合同), as the host's menu runs it.</summary>
    public static class ReplaceCommand
    {
        /// <summary>
        /// Casts the unit's table for the given type to a plain IEnumerable and each row to T; a
        /// type that does not match T throws InvalidCastException. The show function maps a row to
        /// its name, its amount and the expand that holds its state, and each printed line is
        /// level, name, state and amount.
        /// </summary>
        private static void Print<T>(ZaoJia_GcBase gc, EpDataType type, Func<T, (string Mc, decimal Je, IDbShState State)> show) where T : ICch
        {
            foreach (T row in (IEnumerable)gc.GcData(type))
            {
                var (mc, je, state) = show(row);
                Console.WriteLine($"{row.Cch} {mc} {state.GetCurrentDbShState()} Je {je}");
            }
        }

        public static int Run(string[] args)
        {
            // args[3] is the contract file and args[2] the audit file; both stay open for the
            // whole job.
            GlobalZaoJia contract = JsshHost.Open(args[3]);
            GlobalZaoJia data = JsshHost.Open(args[2]);
            // First throws when the project has no unit with Lb 3.
            ZaoJia_GcBase cur = data.Project.GetProjectGcList().First(g => g.Lb == 3);
            ZaoJia_GcBase ht = contract.Project.GetProjectGcList().First(g => g.Lb == 3);
            // Finds a row of the bill list by code (Bh); when codes repeat, the first match is
            // taken.
            ZaoJia_GC_Zhys Row(ZaoJia_GcBase gc, string bh) => gc.GetFbfxList().First(o => o.Bh == bh);
            var replace = SingletonHelper.GetSingle<IReplaceHt>();
            var qdDe = SingletonHelper.GetSingle<IReplaceHtQdDe>();
            switch (args[1])
            {
                case "zlje": replace.ReplaceZlje(ht, cur); break;
                case "qtxm":
                    // The qtxm job picks the other-items row named by args[5], and a row of that
                    // name must exist in both units.
                    ZaoJia_GC_Qtxm Qtxm(ZaoJia_GcBase gc) => ((IEnumerable)gc.GcData(EpDataType.ZaoJia_GC_Qtxm)).Cast<ZaoJia_GC_Qtxm>().First(o => o.Mc == args[5]);
                    replace.ReplaceQtxm(ht, cur, Qtxm(ht), Qtxm(cur));
                    break;
                case "zygczgj": replace.ReplaceZygczgj(ht, cur); break;
                case "jrg": replace.ReplaceJrg(ht, cur); break;
                case "zcbfwf": replace.ReplaceZcbfwf(ht, cur); break;
                case "spxcqz": replace.ReplaceSpxcqz(ht, cur); break;
                // qd and qdzj run the same replacement, and only qdzj sets the last flag to true.
                case "qd": case "qdzj": qdDe.ReplaceQd(ht, Row(ht, args[5]), cur, Row(cur, args[5]), args[1] == "qdzj"); break;
                case "de": qdDe.ReplaceDe(ht, Row(ht, args[5]), cur, Row(cur, args[5])); break;
                // samede works inside the audit unit alone, on its rows coded args[5] and args[6];
                // the contract is not used.
                case "samede": qdDe.ReplaceDeForSameGc(cur, Row(cur, args[5]), Row(cur, args[6])); break;
            }
            // For row jobs every bill row is printed with its state, its audited (Sh) and
            // submitted (Ss) quantities, and the quantities of its dezc entries when the unit's
            // dezc dictionary holds its Id.
            if (args[1] is "qd" or "qdzj" or "de" or "samede")
            {
                foreach (ZaoJia_GC_Zhys zhys in cur.GetFbfxList())
                {
                    var dezc = cur.GetDezcDic().TryGetValue(zhys.Id, out var list) ? " dezc " + string.Join(",", list.Cast<ZaoJia_GC_Dezc>().Select(o => o.Sl)) : "";
                    Console.WriteLine($"{zhys.Cch} {zhys.Bh} {zhys.Mc} {zhys.GetShExpand().GetCurrentDbShState()} Sh {zhys.GetShCommon().Sl} Ss {zhys.GetSsCommon().Sl}{dezc}");
                }
            }
            else if (args[1] == "zlje") Print(cur, EpDataType.ZaoJia_GC_Zlje, (ZaoJia_GC_Zlje o) => (o.Mc, o.Je, o.GetShExpand()));
            else if (args[1] == "zygczgj") Print(cur, EpDataType.ZaoJia_GC_Zygczg, (ZaoJia_GC_Zygczg o) => (o.Mc, o.Je, o.GetShExpand()));
            else if (args[1] == "jrg") Print(cur, EpDataType.ZaoJia_GC_Jrg, (ZaoJia_GC_Jrg o) => (o.Mc, o.Hj, o.GetShExpand()));
            else if (args[1] == "zcbfwf") Print(cur, EpDataType.ZaoJia_GC_Zcbfwf, (ZaoJia_GC_Zcbfwf o) => (o.Mc, o.Je, o.GetShExpand()));
            else if (args[1] == "qtxm") Print(cur, EpDataType.ZaoJia_GC_Qtxm, (ZaoJia_GC_Qtxm o) => (o.Mc, o.Je, o.GetShExpand()));
            else Print(cur, EpDataType.ZaoJia_GC_Spxcqz, (ZaoJia_GC_Spxcqz o) => (o.Mc, o.Hj, o.GetShExpand()));
            // Saved to args[4] rather than over the input file.
            IOFunctions_STD.GetInstance().SaveFile(data.Project.GcGuid, args[4], true);
            return 0;
        }
    }
}
