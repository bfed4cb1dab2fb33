/*
 * Runs the example's compare command on the submitted and audited example projects and checks the
 * match states, quantities and undo history written to the output. Compare fills in example copies
 * for null paths and appends any extra arguments, so each test names a mode such as project, unit,
 * pair, dezc or zcsb. Several tests chain runs, feeding one compare output back in as the audited
 * project for a later mode. Row finds bill rows by code, and skip reaches a later row that has the
 * same code.
 */
using System.IO;
using System.Linq;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;
using Jssh.Example;
using MonitoredUndo;
using Xunit;

namespace Jssh.Tests
{
    /// <summary>The compare audit of the example's submitted (dbsh/ss.json) and audited (dbsh/sh.json) projects, run as the
    /// example's compare command runs it. Unit 土建: Q1 010101001001 submitted 10 / audited 8, Q2 010101002001 submitted only,
    /// Q3 010101003001 audited only; unit 安装 submitted only, unit 装饰 audited only.</summary>
    public class CompareTests
    {
        /// <summary>
        /// args[0] is the mode, args[1] and args[2] are the submitted and audited paths (null means
        /// a fresh copy of the example), and everything from args[3] on comes after the output
        /// path.
        /// </summary>
        private static string Compare(params string[] args)
        {
            string output = Path.Combine(TestProjects.NewDir(), "out.json");
            string ss = args[1] ?? TestProjects.CopyExample("dbsh/ss.json");
            string sh = args[2] ?? TestProjects.CopyExample("dbsh/sh.json");
            Assert.Equal(0, CompareCommand.Run(new[] { "compare", args[0], ss, sh, output }.Concat(args.Skip(3)).ToArray()));
            return output;
        }

        private static ZaoJia_GcBase Unit(GlobalZaoJia data, string mc) => data.LstXmTree.Single(g => g.Mc == mc);

        /// <summary>
        /// Only bill rows are searched; skip selects the n-th row carrying this code, in list
        /// order.
        /// </summary>
        private static ZaoJia_GC_Zhys Row(ZaoJia_GcBase gc, string bh, int skip = 0) => gc.GetFbfxList().Where(o => o.Bh == bh).Skip(skip).First();

        [Fact]
        public void WholeProjectComparesPairedUnitsAndMarksTheRest()
        {
            // The fourth argument becomes the resulting project's name.
            GlobalZaoJia sh = JsshHost.Open(Compare("project", null, null, "项目A"));
            Assert.Equal("项目A", sh.Project.Mc);
            Assert.True(sh.Project.GetShProjectState().HasFlag(EnumShProjectState.WBD));
            ZaoJia_GcBase tj = Unit(sh, "土建");
            Assert.Equal(EnumDbShState.YSD, tj.GetShExpand().GetCurrentDbShState());
            Assert.Equal((EnumDbShState.Update, 10m, 8m), (Row(tj, "010101001001").GetShExpand().GetCurrentDbShState(), Row(tj, "010101001001").GetSsCommon().Sl, Row(tj, "010101001001").GetShCommon().Sl));
            Assert.Equal(EnumDbShState.Remove, Row(tj, "010101002001").GetShExpand().GetCurrentDbShState());
            Assert.Equal(EnumDbShState.Add, Row(tj, "010101003001").GetShExpand().GetCurrentDbShState());
            // A unit that only the submission has is added with the suffix (审减), the UseJsh state
            // and parent "2".
            Assert.Equal((EnumDbShState.UseJsh, "2"), (Unit(sh, "安装(审减)").GetShExpand().GetCurrentDbShState(), Unit(sh, "安装(审减)").ParentGId));
            // A unit that only the audit has is marked CGBC.
            Assert.Equal(EnumDbShState.CGBC, Unit(sh, "装饰").GetShExpand().GetCurrentDbShState());

            string ss = TestProjects.CopyExample("dbsh/ss.json");
            // Renaming the submitted units leaves no unit names in common, so nothing pairs.
            File.WriteAllText(ss, File.ReadAllText(ss).Replace("\"土建\"", "\"园林\"").Replace("\"安装\"", "\"电气\""));
            GlobalZaoJia none = JsshHost.Open(Compare("project", ss, null));
            Assert.All(new[] { "土建", "装饰" }, mc => Assert.Equal(EnumDbShState.CGBC, Unit(none, mc).GetShExpand().GetCurrentDbShState()));
            Assert.All(new[] { "园林(审减)", "电气(审减)" }, mc => Assert.Equal(EnumDbShState.UseJsh, Unit(none, mc).GetShExpand().GetCurrentDbShState()));
            ZaoJia_GcBase removed = Unit(none, "园林(审减)");
            var rcj = removed.GetXmRcjDic();
            // The removed unit keeps the compositions of its quota 1-1, in the order 综合工日 then 水.
            Assert.Equal(new[] { "综合工日", "水" }, removed.GetDezcDic()[Row(removed, "1-1").Id].Select(o => rcj[o.RcjId].Mc));
        }

        [Fact]
        public void OneUnitEndsMatchedAddedOrJoinedByARemovedRow()
        {
            string sh = TestProjects.CopyExample("dbsh/sh.json");
            // Adds a provisional sum with one child row to the audited project, a row the
            // submission does not have.
            File.WriteAllText(sh, File.ReadAllText(sh).Replace("\"ZaoJia_GC_Zlje\": []", "\"ZaoJia_GC_Zlje\": [{\"Id\": 1, \"Mc\": \"暂列金额\"}, {\"Id\": 2, \"ParentId\": 1, \"Cch\": 1, \"Mc\": \"暂列金额C\"}]"));
            ZaoJia_GcBase tj = Unit(JsshHost.Open(Compare("unit", null, sh, "3", "3")), "土建");
            Assert.Equal(EnumShGcState.MatchFinish, tj.GetShExpand().ShGcState);
            Assert.Equal((EnumDbShState.Update, 10m), (Row(tj, "1-1").GetShExpand().GetCurrentDbShState(), Row(tj, "1-1").GetSsCommon().Sl));
            Assert.Equal((EnumDbShState.Remove, 20m, 0m), (Row(tj, "010101002001").GetShExpand().GetCurrentDbShState(), Row(tj, "010101002001").GetSsCommon().Sl, Row(tj, "010101002001").GetShCommon().Sl));
            // The removed bill keeps its quota 1-2 with a submitted composition quantity of 0.08.
            Assert.Equal(0.08m, Assert.Single(tj.GetDezcDic()[Row(tj, "1-2").Id]).GetSsCommon().Sl);
            Assert.Equal(EnumDbShState.Add, Row(tj, "010101003001").GetShExpand().GetCurrentDbShState());
            // The child provisional-sum row is matched as an addition like the unmatched bill
            // rows.
            Assert.Equal(EnumDbShState.Add, tj.GetZljeList().Single(o => o.Mc == "暂列金额C").GetShExpand().GetCurrentDbShState());
        }

        [Fact]
        public void RowRepairedByHandTakesTheNewPartnerInOneUndoStep()
        {
            string compared = Compare("unit", null, null, "3", "3");
            // The number of history steps is recorded before the pair run, so that only the steps
            // added by that run are counted.
            int steps = UndoService.History.Count;
            // Pairs the submitted bill 010101002001 with audited row 010101001001 in the already
            // compared unit.
            ZaoJia_GcBase tj = Unit(JsshHost.Open(Compare("pair", null, compared, "3", "3", "010101002001", "010101001001")), "土建");
            Assert.Equal(20m, Row(tj, "010101001001").GetSsCommon().Sl);
            // The second row with that code is the old submitted partner, now inserted from the
            // submission with its original 10.
            ZaoJia_GC_Zhys oldPartner = Row(tj, "010101001001", 1);
            Assert.Equal((EnumDbShState.InsertFromSs, 10m), (oldPartner.GetShExpand().GetCurrentDbShState(), oldPartner.GetSsCommon().Sl));
            // Quota 1-2 moves under the repaired bill.
            Assert.Equal(Row(tj, "010101001001").Id, Row(tj, "1-2").ParentId);
            // The whole repair is recorded as a single undo step with this description.
            Assert.Equal("对比匹配替换", Assert.Single(UndoService.History.Skip(steps)).Description);
        }

        [Fact]
        public void QuotaCompositionsRematchByRcjThenByKey()
        {
            string compared = Compare("unit", null, null, "3", "3");
            // Rematches the compositions of quota 1-1 in the compared unit.
            ZaoJia_GcBase tj = Unit(JsshHost.Open(Compare("dezc", null, compared, "3", "3", "1-1")), "土建");
            var rcj = tj.GetXmRcjDic();
            var states = tj.GetDezcDic()[Row(tj, "1-1").Id].ToDictionary(o => rcj[o.RcjId].Mc, o => (o.GetShExpand().GetCurrentDbShState(), o.Sl));
            Assert.Equal((EnumDbShState.Update, 0.05m), states["综合工日"]);
            Assert.Equal((EnumDbShState.Add, 0.01m), states["钢筋"]);
            // A composition only on the submitted side is marked deleted with an audited quantity
            // of zero.
            Assert.Equal((EnumDbShState.Delete, 0m), states["水"]);
        }

        [Fact]
        public void MainMaterialRowsComeFromTheQuotasMaterials()
        {
            string sh = TestProjects.CopyExample("dbsh/sh.json");
            ZaoJia_GcBase tj = Unit(JsshHost.Open(Compare("zcsb", null, sh, "3", "3", "1-1")), "土建");
            // Main-material rows have category 5, and exactly one is created under quota 1-1.
            ZaoJia_GC_Zhys zc = Assert.Single(tj.GetFbfxList(), o => o.ZhysLb == 5);
            Assert.Equal(("C101", "主", "t"), (zc.Bh, zc.Zmlb, zc.Dw));
            Assert.Equal(Row(tj, "1-1").Id, zc.ParentId);

            string ss = TestProjects.CopyExample("dbsh/ss.json");
            // Changes the material detail type from 0 to 1 on the submitted side, so water becomes
            // a main material as well.
            File.WriteAllText(ss, File.ReadAllText(ss).Replace("\"RcjLb\": 2,\n     \"RcjLbMx\": 0", "\"RcjLb\": 2,\n     \"RcjLbMx\": 1"));
            // Compares the units first, then builds the main-material rows on that output.
            ZaoJia_GcBase compared = Unit(JsshHost.Open(Compare("zcsb", ss, Compare("unit", ss, null, "3", "3"), "3", "3", "1-1")), "土建");
            ZaoJia_GC_Zhys water = compared.GetFbfxList().Single(o => o.ZhysLb == 5 && o.Bh == "C001");
            // The water row takes its submitted quantity and unit price from the quota's material.
            Assert.Equal((0.3m, 5m), (water.GetSsCommon().Sl, water.GetSsCommon().Dj));
        }
    }
}
