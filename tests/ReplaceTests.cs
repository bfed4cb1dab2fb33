/*
 * Tests replacing parts of an audit from a contract file, the same way the example's replace
 * command does it. Each case copies ht/current.json and converts it with ys2sh into audit.json
 * beside the copy. It then runs ReplaceCommand with a job name and its arguments and opens the
 * written out.json to read the unit whose Lb is 3. The cases cover a whole table (zlje), one row
 * with its sub-rows (qtxm), a bill with its quotas (qd) or only their composition (qdzj), and
 * single quotas (de, samede). For each case they check the Sh and Ss values and the row states
 * that result.
 */
using System.Collections;
using System.IO;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Jssh.Example;
using Xunit;

namespace Jssh.Tests
{
    /// <summary>Replace from the contract, run as the example's replace command runs it, on the audit made from ht/current.json
    /// (ys2sh) against ht/contract.json: Zlje [header, 暂列金额1 100, 暂列金额2 50] against [header, 暂列金额1 120, 新增暂列 30];
    /// bill 010101001001 10 (quota 1-1, composition 0.05) against 5 (1-1, 0.06); bill 010101002001 20 with quota 1-2 (0.08).</summary>
    public class ReplaceTests
    {
        /// <summary>
        /// args[0] is the job and the remaining args follow the file paths. A null contract means a
        /// fresh copy of ht/contract.json.
        /// </summary>
        private static ZaoJia_GcBase Replace(string contract, params string[] args) => Replace(TestProjects.CopyExample("ht/current.json"), contract, args);

        private static ZaoJia_GcBase Replace(string current, string contract, string[] args)
        {
            // audit.json and out.json go into the folder of the current file, which CopyExample
            // created new for this call, so separate calls never overwrite each other's files.
            string audit = Path.Combine(Path.GetDirectoryName(current), "audit.json"), output = Path.Combine(Path.GetDirectoryName(current), "out.json");
            Assert.Equal(0, ConvertCommand.Run(new[] { "convert", "ys2sh", current, audit }));
            // The arguments go in the order job, audit, contract, output, then the job's own
            // values, for example "replace qdzj audit.json contract.json out.json 010101001001". A
            // nonzero exit code fails the test before the output is opened.
            Assert.Equal(0, ReplaceCommand.Run(new[] { "replace", args[0], audit, contract ?? TestProjects.CopyExample("ht/contract.json"), output }.Concat(args.Skip(1)).ToArray()));
            // Single requires exactly one tree node with Lb 3, and that unit is what every
            // assertion reads.
            return JsshHost.Open(output).LstXmTree.Single(g => g.Lb == 3);
        }

        /// <summary>
        /// GcData returns an untyped table, so its rows are cast one by one. Cast throws if any row
        /// is not a T.
        /// </summary>
        private static T[] Rows<T>(ZaoJia_GcBase gc, EpDataType type) => ((IEnumerable)gc.GcData(type)).Cast<T>().ToArray();

        /// <summary>
        /// skip picks a later row when several rows share a Bh. First throws if no row is left.
        /// </summary>
        private static ZaoJia_GC_Zhys Row(ZaoJia_GcBase gc, string bh, int skip = 0) => gc.GetFbfxList().Where(o => o.Bh == bh).Skip(skip).First();

        [Fact]
        public void TableTakesTheContractRowsMatchedAddedOrRemoved()
        {
            // The expected order is: the contract header; 暂列金额1 as Equal with Sh 120 and Ss 100;
            // the contract's new row as Add with 30; and finally the audit-only 暂列金额2, placed last
            // as Remove with Je 0 and its Ss 50 kept.
            var rows = Rows<ZaoJia_GC_Zlje>(Replace(null, "zlje"), EpDataType.ZaoJia_GC_Zlje);
            Assert.Equal(new[] { "暂列金额", "暂列金额1", "新增暂列", "暂列金额2" }, rows.Select(o => o.Mc));
            Assert.Equal((EnumDbShState.Equal, 120m, 100m), (rows[1].GetShExpand().GetCurrentDbShState(), rows[1].GetShCommon().Je, rows[1].GetSsCommon().Je));
            Assert.Equal((EnumDbShState.Add, 30m), (rows[2].GetShExpand().GetCurrentDbShState(), rows[2].GetShCommon().Je));
            Assert.Equal((EnumDbShState.Remove, 0m, 50m), (rows[3].GetShExpand().GetCurrentDbShState(), rows[3].Je, rows[3].GetSsCommon().Je));

            // With ys/budget.json as the contract, the result has no header row and keeps only the
            // two audit rows, both Remove with Je 0.
            var none = Rows<ZaoJia_GC_Zlje>(Replace(TestProjects.CopyExample("ys/budget.json"), "zlje"), EpDataType.ZaoJia_GC_Zlje);
            Assert.Equal(new[] { "暂列金额1", "暂列金额2" }, none.Select(o => o.Mc));
            Assert.All(none, o => Assert.Equal((EnumDbShState.Remove, 0m), (o.GetShExpand().GetCurrentDbShState(), o.Je)));
        }

        [Fact]
        public void OneRowTakesTheContractRowAndItsSubRows()
        {
            // Only the row named 总承包服务费 is replaced. It takes Sh 80 and keeps Ss 60. Its sub-rows
            // come out as a, c, then b. a takes Sh 50. c is Remove and loses its Sh record
            // entirely. b is Add with 30.
            var rows = Rows<ZaoJia_GC_Qtxm>(Replace(null, "qtxm", "总承包服务费"), EpDataType.ZaoJia_GC_Qtxm);
            Assert.Equal(new[] { "其他项目", "总承包服务费", "a", "c", "b" }, rows.Select(o => o.Mc));
            Assert.Equal((80m, 60m), (rows[1].GetShCommon().Je, rows[1].GetSsCommon().Je));
            Assert.Equal(50m, rows[2].GetShCommon().Je);
            Assert.Equal(EnumDbShState.Remove, rows[3].GetShExpand().GetCurrentDbShState());
            Assert.False(rows[3].GetShExpand().DataDictionary.ContainsKey("Sh"));
            Assert.Equal((EnumDbShState.Add, 30m), (rows[4].GetShExpand().GetCurrentDbShState(), rows[4].GetShCommon().Je));
        }

        [Fact]
        public void BillItemTakesTheContractChildrenScaledByItsQuantity()
        {
            // qdzj leaves the bill's Sh Sl at 10. Quota 1-1 becomes Update with Sl 10, and its
            // composition row takes the contract's 0.06.
            ZaoJia_GcBase onlyZj = Replace(null, "qdzj", "010101001001");
            Assert.Equal(10m, Row(onlyZj, "010101001001").GetShCommon().Sl);
            Assert.Equal((EnumDbShState.Update, 10m), (Row(onlyZj, "1-1").GetShExpand().GetCurrentDbShState(), Row(onlyZj, "1-1").GetShCommon().Sl));
            Assert.Equal(0.06m, onlyZj.GetDezcDic()[Row(onlyZj, "1-1").Id].Single().Sl);

            string contract = TestProjects.CopyExample("ht/contract.json");
            // Inserts a second quota, 1-12 with Yssl 5, under the contract's bill. This is plain
            // text replacement, so the match depends on the file's exact indentation and "\n" line
            // ends.
            File.WriteAllText(contract, File.ReadAllText(contract).Replace("\"Hl\": 1\n     }", "\"Hl\": 1\n     }, {\"Id\": 3, \"ParentId\": 1, \"ZhysLb\": 0, \"Bh\": \"1-12\", \"Yssl\": 5, \"Cch\": 2, \"Hl\": 1}"));
            // qd takes the whole bill. Its children follow in contract order (1-1, then the added
            // 1-12), its Sh Sl becomes the contract's 5 while its Ss Sl stays 10, and quota 1-1
            // follows with Sh Sl 5.
            ZaoJia_GcBase whole = Replace(contract, "qd", "010101001001");
            Assert.Equal(new[] { "010101001001", "1-1", "1-12" }, whole.GetFbfxList().Take(3).Select(o => o.Bh));
            Assert.Equal((5m, 10m), (Row(whole, "010101001001").GetShCommon().Sl, Row(whole, "010101001001").GetSsCommon().Sl));
            Assert.Equal(5m, Row(whole, "1-1").GetShCommon().Sl);
        }

        [Fact]
        public void QuotaTakesTheContractQuotaScaledByItsBill()
        {
            // de on quota 1-1 keeps Sh and Ss Sl at 10, in line with its bill's 10. Its
            // composition takes the contract's 0.06.
            ZaoJia_GcBase gc = Replace(null, "de", "1-1");
            Assert.Equal((10m, 10m), (Row(gc, "1-1").GetShCommon().Sl, Row(gc, "1-1").GetSsCommon().Sl));
            Assert.Equal(0.06m, gc.GetDezcDic()[Row(gc, "1-1").Id].Single().Sl);

            // samede replaces quota 1-2 with the contract's 1-1. The target keeps Bh 1-2 and
            // ParentId 1, reads Mc 人工挖土方 with Sh Sl 20 and Ss Sl 10, and its composition still
            // shows 0.08.
            ZaoJia_GcBase same = Replace(null, "samede", "1-2", "1-1");
            ZaoJia_GC_Zhys to = Row(same, "1-2");
            Assert.Equal((1, "人工挖土方", 20m, 10m), (to.ParentId, to.Mc, to.GetShCommon().Sl, to.GetSsCommon().Sl));
            Assert.Equal(0.08m, same.GetDezcDic()[to.Id].Single().Sl);

            // the unit's count of an rcj it has: 1.3 less the old 1-1's 0.5, plus the contract 1-1's 0.6
            string current = TestProjects.CopyExample("ht/current.json"), contract = TestProjects.CopyExample("ht/contract.json");
            // Gives rcj R001 a unit count of 1.3 under key "3". Each composition row gets an
            // Sl_De: 0.5 for 1-1 and 0.8 for 1-2 in the audit, and 0.6 for 1-1 in the contract.
            File.WriteAllText(current, File.ReadAllText(current).Replace("\"Bh\": \"R001\",", "\"Bh\": \"R001\", \"DicRefSl\": {\"3\": 1.3},")
                .Replace("\"Sl\": 0.05", "\"Sl\": 0.05, \"Sl_De\": 0.5").Replace("\"Sl\": 0.08", "\"Sl\": 0.08, \"Sl_De\": 0.8"));
            File.WriteAllText(contract, File.ReadAllText(contract).Replace("\"Sl\": 0.06", "\"Sl\": 0.06, \"Sl_De\": 0.6"));
            // 1.3 - 0.5 + 0.6 = 1.4. Only the replaced quota's share changes, and the 0.8 of quota
            // 1-2 stays in the count.
            Assert.Equal(1.4m, Replace(current, contract, new[] { "de", "1-1" }).GetXmRcjList().Single().DicRefSl["3"]);
        }
    }
}
