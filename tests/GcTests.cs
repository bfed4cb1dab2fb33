/*
 * Runs the example's gc command on copies of the projects in gc and checks the printed lines and
 * the saved unit. The command resolves the project-state service for the project's kind. Each
 * job's output is everything after the first printed line. Some tests also reopen the written
 * project, or run a job again on it, to see that a change was saved.
 */
using System;
using System.IO;
using System.Linq;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Jssh.Example;
using Xunit;

namespace Jssh.Tests
{
    /// <summary>The project-state services as the example's gc command resolves them for the project's kind (JsshGc, ShGc, YsshGc),
    /// on the projects of example/projects/gc.</summary>
    public class GcTests
    {
        /// <summary>Runs a job on a copy of a project (or on a project written before); the lines it printed (after the service's name),
        /// the unit of the project it wrote and that project's path.</summary>
        private static (string[] Lines, ZaoJia_GcBase Unit, string Output) Gc(string file, string job, string unit, params string[] args)
        {
            // A rooted path is used as it is, so a test can pass a project it already wrote.
            // Otherwise a fresh copy of the example is taken.
            string input = Path.IsPathRooted(file) ? file : TestProjects.CopyExample("gc/" + file);
            string output = Path.Combine(TestProjects.NewDir(), "out.json");
            string printed = TestProjects.Output(() => Assert.Equal(0, GcCommand.Run(new[] { "gc", input, output, job, unit }.Concat(args).ToArray())));
            var saved = JsshHost.Open(output).LstXmTree;
            // Skip(1) drops the service-name line. The unit is the node whose GId equals the
            // argument, or else the first node.
            return (printed.Trim().Split(Environment.NewLine).Skip(1).ToArray(), saved.FirstOrDefault(g => g.GId == unit) ?? saved[0], output);
        }

        /// <summary>
        /// Asserts the job printed exactly one line after the service name.
        /// </summary>
        private static string Line(string file, string job, string unit, params string[] args) => Assert.Single(Gc(file, job, unit, args).Lines);

        [Fact]
        public void GridLayoutFollowsTheUnitsContractStateAndAdjustMode()
        {
            // Adjust mode 1 gives the Yb layout and mode 2 gives Jy. Both use 材料调差 and CLTC.
            Assert.Equal("YbXmRcjCltcJsjtz", Line("settlement.json", "grid", "3", "XmRcj", "1", "材料调差", "CLTC"));
            Assert.Equal("JyXmRcjCltcJsjtz", Line("settlement.json", "grid", "3", "XmRcj", "2", "材料调差", "CLTC"));
            // Unit 4 gets the Htw-prefixed layout and unit 3 the plain one.
            Assert.Equal("HtwQdxm", Line("settlement.json", "grid", "4", "Qdxm", "1"));
            Assert.Equal("Qdxm", Line("settlement.json", "grid", "3", "Qdxm", "1"));
        }

        [Fact]
        public void SettlementEditLandsInTheJsRecordAndLeavesTheBudget()
        {
            // Quota 2 settled at 30 with factor 0.6 gives Sl 18, while the budget Yssl stays 5.
            var de = Gc("settlement.json", "desl", "3", "2", "30", "0.6").Unit.GetFbfxList().Single(o => o.Id == 2);
            Assert.Equal((18m, 5m), (de.GetJsCommon().Sl, de.Yssl));
        }

        [Fact]
        public void QuotaPeriodsFollowTheBillItemsByContent()
        {
            var de = Gc("settlement.json", "fq", "3", "2", "2").Unit.GetFbfxList().Single(o => o.Id == 2);
            // Two periods on quota 2 give period results 5 and 10.
            Assert.Equal(new[] { 5m, 10m }, de.GetJsCommon().LstFqGcl.Select(o => o.FqResult));
        }

        [Fact]
        public void FeeQuotasAreRebuiltFromTheQuotasTheyCover()
        {
            // 4-1 (labour 3) at 5%; 4-10 keeps its contract composition; 5-1 lies outside the rule's range.
            Assert.Equal("BM47: rcj 1 of 3 Sl 0.08, rcj 1 of 2 Sl 0.15", Line("fee-rows.json", "azfy", "3"));
            // the height surcharge takes 10% of the labour and machinery of the main-material quotas (CgLb 1) only.
            var lines = Gc("fee-rows.json", "cgjx", "4", "5").Lines;
            // The first line confirms AutoCalCgjx. The second lists the rcj the CG-1 quota was
            // rebuilt from.
            Assert.Equal(new[] { "AutoCalCgjx True", "CG-1: rcj 1 of 2 Sl 2, rcj 3 of 2 Sl 0.2, rcj 1 of 5 Sl 1" }, lines);
        }

        [Fact]
        public void CopiedRcjMatchesAnEqualOneOrComesInUnderANewCode()
        {
            string source = TestProjects.CopyExample("gc/source.json");
            var (lines, unit, _) = Gc("target.json", "samercj", "5", source, "3");
            // R001 matches the target's existing rcj 7. C001 has no equal and comes in as rcj 9
            // under the new code C001@1.
            Assert.Equal(new[] { "1 R001 -> 7 R001", "2 C001 -> 9 C001@1" }, lines);
            // The new rcj keeps the source's Xxj of 4000.
            Assert.Equal(4000m, unit.GetXmRcjList().Single(o => o.Id == 9).Xxj);
        }

        [Fact]
        public void PriceLoadAdjustmentAndTotals()
        {
            // Loads a price of 100 (113 with tax) into Xxj from the named region and period, and
            // reports it with its source.
            Assert.Equal("Jsj 100 朝阳信息价(（2024-05）)", Line("load.json", "zj", "1", "2", "100", "113", "Xxj", "北京-朝阳", "2024-05"));

            var (lines, htw, written) = Gc("prices.json", "cytc", "4", "true");
            // The first cytc run changes the unit and reports 操作成功.
            Assert.Equal("操作成功", Assert.Single(lines));
            Assert.Equal(new[] { true, false, true }, htw.GetXmRcjList().Select(o => o.GetJsDwgcCommon(htw).IsTc));
            // Running cytc again on the written project finds nothing to change.
            Assert.Equal("工程无需修改", Line(written, "cytc", "4", "true"));

            // Totals of all rcj in the RCJHZ view, printed as two figures and the label.
            Assert.Equal("150 | 12 | 结算价合计：", Line("prices.json", "rcjhj", "3", "所有人材机", "RCJHZ", "1", "2"));
            // the two dearest materials (水泥 100, 钢筋 50) are adjusted, the rest not.
            Assert.Equal(new[] { "钢筋 IsTc True Zycl -", "水泥 IsTc True Zycl -", "砂 IsTc False Zycl -" }, Gc("prices.json", "zycl", "3").Lines);
        }

        [Fact]
        public void FeeRatesOtherItemsMovesAndUnitPriceBreakdown()
        {
            // Rate row 2 yields its fee codes joined by a comma.
            Assert.Equal("AQWMSGF,FBFXHJ", Line("fees.json", "qfbl", "3", "2"));
            Assert.Equal("True", Line("fees.json", "remove", "3", "2"));
            // Row 1 cannot be removed, while row 2 can.
            Assert.Equal("False", Line("fees.json", "remove", "3", "1"));
            Assert.Equal("False 合同：分部、清单、措施不能上移下移", Line("fees.json", "move", "3", "1"));
            Assert.Equal("ZHDJ 综合单价 Dj 12.5 Hj 50.0", Line("fees.json", "djgc", "3", "1"));
        }

        [Fact]
        public void ConvertCreateAndExportUnits()
        {
            var (lines, unit, _) = Gc("convert.json", "tojs", "3");
            // Converting sets GcState 1 and marks the unit as contract.
            Assert.Equal("GcState 1 IsHt True", lines[0]);
            Assert.Equal(2m, unit.GetFbfxList().Single(o => o.Id == 1).GetJsCommon().Sl);
            // Adds unit 5 named 变更 under the given parents. The printed tree shows it placed after
            // 2.
            Assert.Equal("5 变更 JsLx 1; tree 1,2,5,3,4", Line("convert.json", "dx", "1", "变更", "1", "2"));
            string export = Path.Combine(TestProjects.NewDir(), "export.json");
            // Exports units 1, 2 and 4 to a new file, which is reopened below to check its GIds.
            Assert.Equal("exported True", Line("convert.json", "export", "1", export, "1", "2", "4"));
            Assert.Equal(new[] { "1", "2", "4" }, JsshHost.Open(export).LstXmTree.Select(g => g.GId));
            var sh = Gc("convert-sh.json", "tosh", "3").Unit;
            // Converting to audit sets GcState 2 and copies Sl 2 into both the audited and the
            // submitted records.
            Assert.Equal((2, 2m, 2m), (sh.GcState, sh.GetFbfxList()[0].GetShCommon().Sl, sh.GetFbfxList()[0].GetSsCommon().Sl));
        }

        [Fact]
        public void AuditVariants()
        {
            // Audited quantity 12.5 is written to the audit record, and Yssl stays 10.
            var q = Gc("audit.json", "shyssl", "3", "1", "12.5").Unit.GetFbfxList().Single(o => o.Id == 1);
            Assert.Equal((12.5m, 10m), (q.GetShCommon().Sl, q.Yssl));
            // Deleting composition 1 of quota 2 keeps it at Sl 0 as 合同内, while composition 2 is
            // removed outright.
            Assert.Equal("kept True Sl 0 合同内", Line("audit.json", "deldezc", "3", "2", "1"));
            Assert.Equal("kept False Sl 40 None", Line("audit.json", "deldezc", "3", "2", "2"));
            Assert.Equal("40 | 4 | 结算价合计：", Line("audit.json", "rcjhj", "3", "所有人材机", "CL"));
            Assert.Equal("40 | 4 | 市场价合计：", Line("yssh.json", "rcjhj", "3", "所有人材机", "CL", "1", "2"));
            Assert.Equal("石材 IsTc False Zycl True", Gc("yssh.json", "zycl", "3").Lines[2]);
            // by main materials and equipment (the default): 石材 only, not every other material
            string zcsb = TestProjects.CopyExample("gc/yssh.json");
            // Sets the ISZCSB value from 0 to 1 so the main-material choice goes by main materials
            // and equipment.
            File.WriteAllText(zcsb, File.ReadAllText(zcsb).Replace("\"Mc\": \"ISZCSB\",\n     \"Value\": \"0\"", "\"Mc\": \"ISZCSB\",\n     \"Value\": \"1\""));
            Assert.Equal(new[] { "钢筋 IsTc False Zycl -", "水泥 IsTc False Zycl -", "石材 IsTc False Zycl True" }, Gc(zcsb, "zycl", "3").Lines);
            // Zj is the audited minus the submitted quantity: 2 − 1.5 = 0.5 and 4 − 4 = 0.
            Assert.Equal(new[] { "钢材 t Ss 1.5 Sd 2 Zj 0.5", "水泥 t Ss 4 Sd 4 Zj 0" }, Gc("yssh.json", "sclb", "3").Lines);
        }

        [Fact]
        public void ViewsShownWhenSwitchingProject()
        {
            // columns: the settlement, audit and budget-audit checks
            Assert.Equal(new[] { "ShGchzFzView False True False", "GchzFyblbGridView False True False" }, Gc("audit.json", "views", "3", "ShGchzFzView", "GchzFyblbGridView").Lines);
            Assert.Equal(new[] { "ShGchzFzView False True True", "RibbonUpdateSs False True False" }, Gc("yssh.json", "views", "3", "ShGchzFzView", "RibbonUpdateSs").Lines);
            // A settlement project shows the fee-rate grid but not the audit views.
            Assert.Equal(new[] { "GchzFyblbGridView True False False", "ShGchzFzView False False False" }, Gc("convert.json", "views", "3", "GchzFyblbGridView", "ShGchzFzView").Lines);
        }
    }
}
