/*
 * Runs the example's calc command on copies of the example projects and checks the priced rows,
 * unit totals, project roll-up and material quantities in the saved output. Calc writes each run
 * to a fresh directory and reopens the result, so each assertion reads data that went through a
 * save and load. Several tests first convert the settlement with the convert command or edit the
 * JSON text. They then calculate the audit side, or select the budget engine with the extra "ys"
 * argument. Unit and Row pick rows by name or code so the checks can compare them with worked
 * figures.
 */
using System.Collections;
using System.IO;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.GcFunctions.Js;
using Jssh.Example;
using Xunit;

namespace Jssh.Tests
{
    /// <summary>The calculation as the example's calc command runs it on calc/settlement.json: unit 土建 with bill 010101001001
    /// (Js Sl 10, periods 4 and 6) over quota 1-1 (Sl 5, composition 综合工日 Sl 2, content 0.4, at 100), a contract-external bill 010101002001
    /// over 1-2 (Sl 1, composition Sl 1), a measure item on base 10000 at 10%, summary rows FBFX, CSXM, GCZJ = F1+F2 and
    /// GCZJTCH = F3; unit 安装 with a GCZJ/GCZJTCH row of 1234.</summary>
    public class CalcTests
    {
        /// <summary>
        /// Runs calc from project into a new out.json and loads that file; extra, when given, is
        /// passed as a fourth argument after the output path.
        /// </summary>
        private static GlobalZaoJia Calc(string project, string extra = null)
        {
            string output = Path.Combine(TestProjects.NewDir(), "out.json");
            // A non-zero exit code fails the test here, before any value is read.
            Assert.Equal(0, CalcCommand.Run(extra == null ? new[] { "calc", project, output } : new[] { "calc", project, output, extra }));
            return JsshHost.Open(output);
        }

        /// <summary>
        /// Single throws unless exactly one tree node has this name, so a duplicated or missing
        /// unit fails loudly.
        /// </summary>
        private static ZaoJia_GcBase Unit(GlobalZaoJia data, string mc) => data.LstXmTree.Single(g => g.Mc == mc);

        /// <summary>
        /// Measure items are matched by Mc when they have no Bh; bill rows are searched before
        /// measure rows, and the first match wins.
        /// </summary>
        private static ZaoJia_GC_Zhys Row(ZaoJia_GcBase gc, string bh) => gc.GetFbfxList().Concat(gc.GetCsxmList()).First(o => (o.Bh ?? o.Mc) == bh);

        [Fact]
        public void SettlementPricesRowsTotalsTheUnitsAndRollsThemUp()
        {
            GlobalZaoJia data = Calc(TestProjects.CopyExample("calc/settlement.json"));
            ZaoJia_GcBase tj = Unit(data, "土建");
            // The measure item prices at its base times its rate: 10000 × 10% = 1000, with
            // quantity one, so Dj and Hj agree.
            Assert.Equal((1000m, 1000m), (Row(tj, "安全文明施工费").GetJsCommon().Dj, Row(tj, "安全文明施工费").GetJsCommon().Hj));
            // Quota 1-1 is priced from its composition: content 0.4 × price 100 = 40, and quantity
            // 5 × 40 = 200, which is also the bill's total because 1-1 is its only quota.
            Assert.Equal((40m, 200m, 200m), (Row(tj, "1-1").GetJsCommon().Dj, Row(tj, "1-1").GetJsCommon().Hj, Row(tj, "010101001001").GetJsCommon().Hj));
            var t = tj.GetJsCommon();
            // Bill rows give 200 + 100 from the external bill = 300, measures give 1000, and 300 +
            // 1000 = 1300 is both the unit total and its grand total.
            Assert.Equal((300m, 1000m, 1300m, 1300m), (t.JeWithoutRcjTz.FbfxHj, t.JeWithoutRcjTz.CsxmHj, t.JeWithoutRcjTz.Hj, t.Zzj));
            Assert.Equal((1234m, 1234m), (Unit(data, "安装").GetJsCommon().JeWithoutRcjTz.Hj, Unit(data, "安装").GetJsCommon().Zzj));
            // The parent unit and the project both get 1300 + 1234 = 2534.
            Assert.Equal((2534m, 2534m), (Unit(data, "主楼").GetJsCommon().Zzj, data.Project.GetJsCommon().Zzj));

            // The project has a single labour material, read here with the 土建 unit's figures.
            var rcj = data.Project.GetXmRcjList().Single().GetJsDwgcCommon(tj);
            // The total is 5 × 0.4 = 2 from quota 1-1 plus 1 from quota 1-2, which is 3. All of it
            // comes from bill rows, so the measure quantity is 0 and the measure-use flag is
            // false.
            Assert.Equal((3m, 3m, 0m, true, true, false), (rcj.Sl, rcj.FbfxSl, rcj.CsxmSl, rcj.IsUse, rcj.IsFbfxUse, rcj.IsCsxmUse));
            // The two period quantities together make up the total of 3.
            Assert.Equal((1.8m, 1.2m), (rcj.DicFqData[1].Sl, rcj.DicFqData[2].Sl));

            // A project with no rows still calculates and totals zero.
            Assert.Equal(0m, Calc(TestProjects.CopyExample("calc/empty.json")).Project.GetJsCommon().Zzj);
        }

        [Fact]
        public void AuditCalculatesTheAuditedValuesAndTakesTheOverallPlanningTotal()
        {
            // The converted audit project is written beside the test's own new directory.
            string dir = TestProjects.NewDir(), audit = Path.Combine(dir, "audit.json");
            Assert.Equal(0, ConvertCommand.Run(new[] { "convert", "js2sh", TestProjects.CopyExample("calc/settlement.json"), audit }));
            GlobalZaoJia data = Calc(audit);
            ZaoJia_GcBase tj = Unit(data, "土建");
            // The audited side repeats the settlement figures because the conversion starts the
            // audit from the settled values.
            Assert.Equal((1000m, 200m), (Row(tj, "安全文明施工费").GetShCommon().Hj, Row(tj, "010101001001").GetShCommon().Hj));
            Assert.Equal((1300m, 2534m), (tj.GetShCommon().Zzj, data.Project.GetShCommon().Zzj));
            // The bill-level composition content is quota content 0.4 × quota quantity 5 / bill
            // quantity 10 = 0.2.
            Assert.Equal(0.2m, tj.GetDezcDic()[Row(tj, "010101001001").Id].Single().GetShCommon().Hl);
        }

        [Fact]
        public void BudgetSideEnginePricesOnlyTheContractExternalRows()
        {
            // The "ys" argument makes calc run the budget-side engine.
            ZaoJia_GcBase tj = Unit(Calc(TestProjects.CopyExample("calc/settlement.json"), "ys"), "土建");
            // External quota 1-2 prices at composition quantity 1 × 100 = 100, and its bill takes
            // the same 100.
            Assert.Equal((100m, 100m), (Row(tj, "1-2").GetJsCommon().Dj, Row(tj, "010101002001").GetJsCommon().Hj));
            // Rows inside the contract and the measure item are left at zero by this engine.
            Assert.Equal((0m, 0m), (Row(tj, "1-1").GetJsCommon().Dj, Row(tj, "安全文明施工费").GetJsCommon().Hj));

            // on an audit the rows brought into the contract by the audit are left to the audit engine
            string audit = Path.Combine(TestProjects.NewDir(), "audit.json");
            Assert.Equal(0, ConvertCommand.Run(new[] { "convert", "js2sh", TestProjects.CopyExample("calc/settlement.json"), audit }));
            GlobalZaoJia data = JsshHost.Open(audit);
            tj = Unit(data, "土建");
            // Both the bill and its quota are marked as brought into the contract, and the project
            // is then saved over the audit file so that calc reads the change.
            Row(tj, "010101002001").GetShExpand().IsHtn = Row(tj, "1-2").GetShExpand().IsHtn = true;
            IOFunctions_STD.GetInstance().SaveFile(data.Project.GcGuid, audit, true);
            // Once marked, quota 1-2 gets no audited price from the budget engine.
            Assert.Equal(0m, Row(Unit(Calc(audit, "ys"), "土建"), "1-2").GetShCommon().Dj);
        }

        [Fact]
        public void BudgetAuditRefreshesIndicatorAndDifferenceMaterials()
        {
            // The budget-audit example has indicator and difference materials that calc refills.
            GlobalZaoJia data = Calc(TestProjects.CopyExample("calc/yssh.json"));
            ZaoJia_GcBase tj = Unit(data, "土建");
            // GcData returns an untyped collection, so it is enumerated and cast to the row type.
            var zbcl = ((IEnumerable)tj.GcData(EpDataType.GcZbcl)).Cast<ZaoJia_GC_Zbcl>().ToList();
            Assert.Equal((1, 2m), (zbcl.Single().RcjId, zbcl.Single().Sl));
            var cecl = ((IEnumerable)tj.GcData(EpDataType.GcCecl)).Cast<ZaoJia_GC_Cecl>().Single();
            // The single difference material points to the project material named 水泥.
            Assert.Equal("水泥", data.LstXmCecl.Single(o => o.Id == cecl.RcjId).Mc);
            Assert.Equal((9500m, 10000m), (tj.Zzj, data.Project.Zzj));

            // calculated again, the indicator row's quantities are summed afresh
            string again = Path.Combine(TestProjects.NewDir(), "again.json");
            // The calculated data is saved unchanged and then calculated a second time.
            IOFunctions_STD.GetInstance().SaveFile(data.Project.GcGuid, again, true);
            var zbclAgain = ((IEnumerable)Unit(Calc(again), "土建").GcData(EpDataType.GcZbcl)).Cast<ZaoJia_GC_Zbcl>().Single();
            // A second run gives 2 again rather than adding to the stored quantity, and all of it
            // counts as bill quantity.
            Assert.Equal((2m, 2m), (zbclAgain.Sl, zbclAgain.FbfxSl));
        }

        [Fact]
        public void SettlementUnitsRollQuotaCompositionsUpToTheBill()
        {
            GlobalZaoJia data = Calc(TestProjects.CopyExample("calc/settlement.json"));
            ZaoJia_GcBase tj = Unit(data, "土建");
            // A settlement unit is handled by the settlement function set.
            Assert.IsType<JsGcFunctions>(CommonFunctions_STD.GetInstance().GetGcFunctions(tj));
            var qdDezc = tj.GetDezcDic()[Row(tj, "010101001001").Id].Single();
            // Both the content and the quantity of the bill-level composition come out as 0.4 × 5
            // / 10 = 0.2.
            Assert.Equal((0.2m, 0.2m), (qdDezc.GetJsCommon().Hl, qdDezc.Sl));
        }

        [Fact]
        public void QuotasInPeriodsGiveTheirCompositionsPeriodQuantitiesByContent()
        {
            string project = TestProjects.CopyExample("calc/settlement.json");
            // Gives quota 1-1 its own period quantities of 1 and 4, which then take precedence
            // over the bill's periods.
            File.WriteAllText(project, File.ReadAllText(project).Replace("\"Sl\": 5", "\"Sl\": 5, \"LstFqGcl\": [{ \"Fq\": 1, \"FqResult\": 1 }, { \"Fq\": 2, \"FqResult\": 4 }]"));
            ZaoJia_GcBase tj = Unit(Calc(project), "土建");
            var rcj = tj.GetXmRcjList().Single().GetJsDwgcCommon(tj);
            // Period 2 gets content 0.4 × 4 = 1.6, and period 1 holds the rest of the total 3,
            // which is 1.4.
            Assert.Equal((3m, 1.4m, 1.6m), (rcj.Sl, rcj.DicFqData[1].Sl, rcj.DicFqData[2].Sl));
        }

        [Fact]
        public void AuditOfASettlementKeepsTheUnitsContractAndPeriods()
        {
            string settlement = TestProjects.CopyExample("calc/settlement.json"), audit = Path.Combine(TestProjects.NewDir(), "audit.json");
            // Sets the measure item's settlement type to 1 and gives it a fixed unit price and
            // total of 300 before converting.
            File.WriteAllText(settlement, File.ReadAllText(settlement).Replace("\"Jsjc\": \"10000\",", "\"Jsjc\": \"10000\", \"JsType\": 1,")
                .Replace("\"Mc\": \"安全文明施工费\",", "\"Mc\": \"安全文明施工费\", \"Zhdj\": 300, \"Zhhj\": 300,"));
            Assert.Equal(0, ConvertCommand.Run(new[] { "convert", "js2sh", settlement, audit }));
            ZaoJia_GcBase tj = Unit(Calc(audit), "土建");
            // The audit keeps 300 instead of recomputing 1000, and both the submitted and the
            // audited side keep the settlement's two periods.
            Assert.Equal((300m, 2, 2), (Row(tj, "安全文明施工费").GetShCommon().Hj, tj.SsfqNum(), tj.ShfqNum()));
        }

        [Fact]
        public void AuditPricesTheCompositionsItsRulesLetItAndTakesTheAuditedOtherItems()
        {
            string audit = Path.Combine(TestProjects.NewDir(), "audit.json");
            Assert.Equal(0, ConvertCommand.Run(new[] { "convert", "js2sh", TestProjects.CopyExample("calc/settlement.json"), audit }));
            GlobalZaoJia data = JsshHost.Open(audit);
            ZaoJia_GcBase tj = Unit(data, "土建");
            // Marks the audit composition of 1-1 as inside the contract, so the audit rules leave
            // it unpriced.
            tj.GetDezcDic()[Row(tj, "1-1").Id].Single().GetShExpand().DbShState = EnumDbShState.合同内;
            var qtxm = new ZaoJia_GC_Qtxm { Id = 1, Cch = 1, Je = 100 };
            // The other item carries 100 on the settled side and 500 on the audited side.
            qtxm.GetShCommon().Je = 500;
            tj.GetQtxmList().Add(qtxm);
            // Moves the measure item's audited base onto the other-items total.
            Row(tj, "安全文明施工费").GetShCommon().Jsjc = "其他项目费";
            IOFunctions_STD.GetInstance().SaveFile(data.Project.GcGuid, audit, true);
            tj = Unit(Calc(audit), "土建");
            // The audited fee is 500 × 10% = 50, taken from the audited other-item amount rather
            // than the settled 100.
            Assert.Equal((0m, 50m), (Row(tj, "1-1").GetShCommon().Dj, Row(tj, "安全文明施工费").GetShCommon().Hj));
        }
    }
}
