/*
 * Runs the example's edit commands on copies of qtxm/settlement.json and checks the saved 土建 unit.
 * Each command is the other-items, day-work, composition, summary or column handler named by its
 * first argument. Each call reads a fresh copy unless a project path is passed, so edits do not
 * carry from one call to the next except where an output is fed back in. Refusals and column
 * states are checked through captured console text. Undo entries are counted before an edit so
 * only the entries that edit added are examined.
 */
using System.IO;
using System.Linq;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Jssh.Example;
using MonitoredUndo;
using Xunit;

namespace Jssh.Tests
{
    /// <summary>The other-items, day-work, composition and column handlers as the example calls them on qtxm/settlement.json
    /// (unit 土建: provisional sum 暂列金额1 inside the contract at Fl 10, 木工 at Dj 50, a service fee at Fl 2, quota 4-1 of
    /// settlement Sl 10 whose 水泥 composition has settlement Sl 5).</summary>
    public class EditTests
    {
        /// <summary>
        /// Builds the EditCommand arguments as command, input, output, then the remaining
        /// arguments. A null input selects a new copy of the example. It asserts exit code 0,
        /// reopens the written file and returns its single Lb 3 node.
        /// </summary>
        private static ZaoJia_GcBase Run(params string[] args)
        {
            string output = Path.Combine(TestProjects.NewDir(), "out.json");
            var full = new[] { args[0], args[1] ?? TestProjects.CopyExample("qtxm/settlement.json"), output }.Concat(args.Skip(2)).ToArray();
            Assert.Equal(0, EditCommand.Run(full));
            // Single throws if the saved project holds no Lb 3 node or more than one, which
            // catches a save that lost or duplicated the unit.
            return JsshHost.Open(output).LstXmTree.Single(g => g.Lb == 3);
        }

        [Fact]
        public void EachOtherItemsEditRecomputesItsAmountInOneUndoStep()
        {
            // Counted before the edit so the Skip below sees only the entries added from here on.
            int steps = UndoService.History.Count;
            ZaoJia_GcBase gc = Run("edit", null, "zlje", "2", "Jsgs", "1000");
            // Row 2 is inside the contract at Fl 10, so Jsgs 1000 gives Je 1000 × 10% = 100.
            Assert.Equal(100m, gc.GetZljeList().Single(o => o.Id == 2).GetJsCommon().Je);
            // Assert.Single proves the whole edit, including the recomputation, was recorded as
            // exactly one undo step.
            Assert.Equal("编辑暂列金额", Assert.Single(UndoService.History.Skip(steps)).Description);

            // Je is rounded to two places (123.456 becomes 123.46), and Jsjc holds the same number
            // as text.
            var qtxm = Run("edit", null, "qtxm", "2", "Je", "123.456").GetQtxmList().Single(o => o.Id == 2).GetJsCommon();
            Assert.Equal((123.46m, "123.46"), (qtxm.Je, qtxm.Jsjc));
            // Day-work row 2 is 木工 at Dj 50, so Sl 3 gives Hj 3 × 50 = 150.
            Assert.Equal(150m, Run("edit", null, "jrg", "2", "Sl", "3").GetJrgList().Single(o => o.Id == 2).GetJsCommon().Hj);
            // The service fee is at Fl 2, so 200000 × 2% = 4000.
            Assert.Equal(4000m, Run("edit", null, "zcbfwf", "1", "Jsgs", "200000").GetZcbfwfList().Single().GetJsCommon().Je);
            // A formula made only of numbers is evaluated: 1000+500 = 1500.
            Assert.Equal(1500m, Run("edit", null, "zygczgj", "1", "Jsgs", "1000+500").GetZygczgList().Single().GetJsCommon().Je);
        }

        [Fact]
        public void ContractRowsLockTheirBudgetColumnsAndBadFormulasAreRefused()
        {
            // Output captures what both runs print. A refusal is printed, not returned as a
            // failing exit code, because Run still asserts 0.
            string text = TestProjects.Output(() =>
            {
                // ABC is not a fee variable, so this edit is refused with the message checked
                // below.
                Run("edit", null, "zlje", "2", "Jsgs", "1000+ABC");
                Run("edit", null, "zlje", "3", "Jsgs", "60");
            });
            // The two printed lock lists differ: one locks only Bz on the budget side, the other
            // also Xh, Mc and Dw.
            Assert.Contains("budget-bound Bz; settlement-bound Jsgs,Fl,Je", text);
            Assert.Contains("refused: 存在不正确的取费变量，请重新编辑\\OK", text);
            Assert.Contains("budget-bound Xh,Mc,Dw,Bz; settlement-bound Jsgs,Fl,Je", text);
        }

        [Fact]
        public void FeeVariablesInFormulasTakeTheUnitsFeeTotals()
        {
            string project = TestProjects.CopyExample("qtxm/settlement.json");
            // Injects DicFy with FBFX 20000 into the 土建 unit by text replacement on its Mc entry.
            File.WriteAllText(project, File.ReadAllText(project).Replace("\"Mc\": \"土建\",", "\"Mc\": \"土建\", \"DicFy\": {\"FBFX\": 20000},"));
            // FBFX*0.1 resolves to 20000 × 0.1 = 2000. This row has no rate applied.
            Assert.Equal(2000m, Run("edit", project, "zygczgj", "1", "Jsgs", "FBFX*0.1").GetZygczgList().Single().GetJsCommon().Je);
            // The Chinese name resolves to the same total: 20000 × 0.1 = 2000, then row 2's Fl 10
            // gives 200.
            Assert.Equal(200m, Run("edit", project, "zlje", "2", "Jsgs", "分部分项工程费*0.1").GetZljeList().Single(o => o.Id == 2).GetJsCommon().Je);
        }

        [Fact]
        public void AFormulaIsCheckedAfterTheGridWritesIt()
        {
            // a row 专业工程暂估价 whose formula refers to 暂列金额 (row 2)
            string json = File.ReadAllText(TestProjects.CopyExample("qtxm/settlement.json")).Replace("\"ZaoJia_GC_Qtxm\": [", "\"ZaoJia_GC_Qtxm\": [{\"Id\": 3, \"ParentId\": 1, \"Cch\": 1, \"Xmlb\": \"2\", \"Mc\": \"专业工程暂估价\", \"ExpandModel\": {\"QtxmJsExpand\": "
                + "{\"$type\": \"Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsExpand.QtxmJsExpand, Alvorio.ZaoJia.NetCore.WPF.Jssh.Common\", \"DataDictionary\": {\"Js\": {\"Jsjc\": \"暂列金额\"}}}}},");
            // Row 3's Jsjc already refers to 暂列金额. Pointing row 2 back at 专业工程暂估价 would close a
            // loop, so the edit is refused and Jsjc stays empty.
            string text = TestProjects.Output(() => Assert.Equal("", Run("edit", TestProjects.Write(TestProjects.NewDir(), json), "qtxm", "2", "Jsjc", "专业工程暂估价")
                .GetQtxmList().Single(o => o.Id == 2).GetJsCommon().Jsjc));
            Assert.Contains("refused: 循环引用!", text);

            // This project already holds the loop: row 2's empty Jsjc is replaced by 专业工程暂估价.
            string circular = TestProjects.Write(TestProjects.NewDir(), json.Replace("\"Jsjc\": \"\"", "\"Jsjc\": \"专业工程暂估价\""));
            // Only the newly written value is checked, so a plain numeric formula clears the
            // existing loop: 1000+200 gives Je 1200.
            Assert.Equal(1200m, Run("edit", circular, "qtxm", "2", "Jsjc", "1000+200").GetQtxmList().Single(o => o.Id == 2).GetJsCommon().Je);
        }

        [Fact]
        public void TemplateRowsReplaceTheFeeGroupsRows()
        {
            // Arguments are the fee group zlje, the template project and the index of the target
            // fee set, here 0.
            ZaoJia_GcBase gc = Run("template", null, "zlje", TestProjects.CopyExample("qtxm/template.json"), "0");
            Assert.Equal(new[] { "暂列金额", "暂列金额(模板)" }, gc.GetZljeList().Select(o => o.Mc));
            // The row added from the template carries its own Je of 500.
            Assert.Equal(500m, gc.GetZljeList()[1].GetJsCommon().Je);
            // a fee set with no rows yet gets the template's rows; the other set's settlement values stay
            var rows = Run("template", null, "zlje", TestProjects.CopyExample("qtxm/template.json"), "1").GetZljeList();
            Assert.Equal(new[] { "暂列金额", "暂列金额1", "暂列金额2", "暂列金额", "暂列金额(模板)" }, rows.Select(o => o.Mc));
            // The third row, from the other fee set, keeps its settlement formula "50" and Je 50.
            Assert.Equal(("50", 50m), (rows[2].GetJsCommon().Jsgs, rows[2].GetJsCommon().Je));
        }

        [Fact]
        public void ADayWorkTemplateOfTheOtherTaxModeIsConverted()
        {
            // Builds a DicInfo entry keyed by a GUID whose XMGK list holds a JSFS value, used to
            // give project and template different tax modes.
            string Jsfs(string guid, string value) => $"\"DicInfo\": {{\"{guid}\": {{\"XMGK\": [{{\"Lb\": \"XMGK\", \"Bm\": \"JSFS\", \"Value\": \"{value}\"}}]}}}}";
            string project = TestProjects.CopyExample("qtxm/settlement.json"), template = TestProjects.CopyExample("qtxm/template.json");
            // The project gets JSFS 2 and the template gets JSFS 1.
            File.WriteAllText(project, File.ReadAllText(project).Replace("\"DicInfo\": {}", Jsfs("qt-1", "2")));
            File.WriteAllText(template, File.ReadAllText(template).Replace("\"DicInfo\": {}", Jsfs("tp-1", "1"))
                .Replace("\"ZaoJia_GC_Zlje\": [", "\"ZaoJia_GC_Jrg\": [{\"Id\": 1, \"Cch\": 1, \"Xmlb\": 1, \"Mc\": \"钢筋工\", \"Sl\": 8, \"Dj\": 310, \"HsXxj\": 350}], \"ZaoJia_GC_Zlje\": ["));
            // The template's 钢筋工 row has Dj 310 and HsXxj 350. Converting between the modes makes
            // Dj 350, so Hj is 8 × 350 = 2800.
            var jrg = Run("template", project, "jrg", template, "0").GetJrgList().Single().GetJsCommon();
            Assert.Equal((350m, 2800m), (jrg.Dj, jrg.Hj));
        }

        [Fact]
        public void DayWorkRowsTakeAPickedRcj()
        {
            // Inserts rcj 1 at day-work row 2. The picked 水泥 P42.5 lands between 人工 and 木工 with Dj
            // 500.
            var inserted = Run("jrgrcj", null, "insert", "2", "1").GetJrgList();
            Assert.Equal(new[] { "人工", "水泥 P42.5", "木工" }, inserted.Select(o => o.Mc));
            Assert.Equal(500m, inserted[1].GetJsCommon().Dj);
            // Replacing row 2 with the same rcj leaves 水泥 P42.5 in the same position with the same
            // Dj.
            var replaced = Run("jrgrcj", null, "replace", "2", "1").GetJrgList();
            Assert.Equal(("水泥 P42.5", 500m), (replaced[1].Mc, replaced[1].GetJsCommon().Dj));
        }

        [Fact]
        public void EachDayWorkRowInsertedFromAnRcjGetsAnIdOfItsOwn()
        {
            string first = Path.Combine(TestProjects.NewDir(), "first.json");
            // The first insert is written to first.json, and the second insert runs on that
            // output.
            Assert.Equal(0, EditCommand.Run(new[] { "jrgrcj", TestProjects.CopyExample("qtxm/settlement.json"), first, "insert", "2", "1" }));
            var rows = Run("jrgrcj", first, "insert", "2", "1").GetJrgList();
            // Ids 1, 3, 4, 2 show that the two inserted rows get ids 3 and 4, new each time, while
            // the existing ids 1 and 2 keep their places.
            Assert.Equal(new[] { 1, 3, 4, 2 }, rows.Select(o => o.Id));
        }

        [Fact]
        public void ARcjPickedOnADayWorkHeaderGoesRightAfterItInItsClass()
        {
            string project = TestProjects.CopyExample("qtxm/settlement.json");
            // Renames the 人工 header to 材料 and changes Xmlb 4 to 5, so row 1 becomes the header of
            // a different class.
            File.WriteAllText(project, File.ReadAllText(project).Replace("\"Mc\": \"人工\"", "\"Mc\": \"材料\"").Replace("\"Xmlb\": 4", "\"Xmlb\": 5"));
            var rows = Run("jrgrcj", project, "insert", "1", "1").GetJrgList();
            // The picked rcj is placed directly after its header and takes Xmlb 2, ahead of 木工
            // (Xmlb 1).
            Assert.Equal(new[] { ("材料", (short)5), ("水泥 P42.5", (short)2), ("木工", (short)1) }, rows.Select(o => (o.Mc, o.Xmlb)));
        }

        [Fact]
        public void CompositionSettlementQuantityGivesItsContent()
        {
            // Quota 4-1 has settlement Sl 10. Giving its composition settlement quantity 8 sets Sl
            // 8 and content Sl_Jss 8 / 10 = 0.8.
            ZaoJia_GcBase gc = Run("fz", null, "1", "1", "8");
            var dezc = gc.GetDezcDic()[1].Single();
            Assert.Equal((8m, "0.8"), (dezc.GetJsCommon().Sl, dezc.Sl_Jss));
        }

        [Fact]
        public void ContractAmountColumnFollowsTheContractFlag()
        {
            string outside = TestProjects.CopyExample("qtxm/settlement.json");
            // Flips IsHtn, so this unit lies outside the contract.
            File.WriteAllText(outside, File.ReadAllText(outside).Replace("\"IsHtn\": true", "\"IsHtn\": false"));
            string text = TestProjects.Output(() =>
            {
                Run("cols", null);
                Run("cols", outside);
            });
            // Each run prints one Zjxx_Htje line: True for the contract copy, then False for the
            // outside one.
            Assert.Equal(new[] { "Zjxx_Htje set True", "Zjxx_Htje set False" }, text.Split('\n').Where(l => l.StartsWith("Zjxx")).Select(l => l.Trim()));
        }

        [Fact]
        public void SummaryFormulaEditsAreCheckedAndWriteTheSettlementValues()
        {
            int steps = UndoService.History.Count;
            // Jsyj spells out the formula with the row names, so A becomes 分部分项工程.
            var gczj = Run("gchz", null, "edit", "3", "Jsgs", "A*2").GetDwhzList().Single(o => o.Id == 3).GetJsCommon();
            Assert.Equal(("A*2", "分部分项工程*2"), (gczj.Jsgs, gczj.Jsyj));
            // The summary edit also records exactly one undo step.
            Assert.Equal("编辑工程汇总", Assert.Single(UndoService.History.Skip(steps)).Description);

            string text = TestProjects.Output(() =>
            {
                // The @ character is refused as special.
                Run("gchz", null, "edit", "3", "Jsgs", "A+@");
                // X is an unknown variable.
                Run("gchz", null, "edit", "3", "Jsgs", "A+X");
                // Setting row 1 (A) to C loops through C.
                Run("gchz", null, "edit", "1", "Jsgs", "C");
                // a row D = C: A = D closes a loop through C; a row with no formula yet refuses a bad one
                string json = File.ReadAllText(TestProjects.CopyExample("qtxm/settlement.json")).Replace("\"ZaoJia_GC_Dwhz\": [", "\"ZaoJia_GC_Dwhz\": [{\"Id\": 4, \"Xmlb\": \"X\", \"FyBh\": \"D\", \"Mc\": \"D\", \"ExpandModel\": {\"DwhzJsExpand\": "
                    + "{\"$type\": \"Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsExpand.DwhzJsExpand, Alvorio.ZaoJia.NetCore.WPF.Jssh.Common\", \"DataDictionary\": {\"Js\": {\"Jsgs\": \"C\"}}}}},");
                // The added row D equals C, so A = D loops indirectly.
                Run("gchz", TestProjects.Write(TestProjects.NewDir(), json), "edit", "1", "Jsgs", "D");
                // With row 4's formula removed, A+@ is still refused, so the check does not depend
                // on an earlier value.
                Run("gchz", TestProjects.Write(TestProjects.NewDir(), json.Replace("{\"Jsgs\": \"C\"}", "{}")), "edit", "4", "Jsgs", "A+@");
            });
            // The refusal messages appear in the same order as the five runs.
            Assert.Equal(new[] { "计算基数含有特殊字符!", "计算基数引用了不正确的变量!", "循环引用!", "循环引用!", "计算基数含有特殊字符!" },
                text.Split('\n').Where(l => l.StartsWith("refused: ")).Select(l => l.Substring(9).Trim()));
        }

        [Fact]
        public void AuditSummaryEditsDeletesAndTemplatesKeepTheSubmittedRows()
        {
            string audit = Path.Combine(TestProjects.NewDir(), "audit.json");
            // Converts the settlement into an audit project with submitted and audited records.
            Assert.Equal(0, ConvertCommand.Run(new[] { "convert", "js2sh", TestProjects.CopyExample("qtxm/settlement.json"), audit }));
            var edited = Run("gchz", audit, "edit", "3", "Jsgs", "A*2").GetDwhzList().Single(o => o.Id == 3);
            // The audited record takes A*2 while the submitted one keeps A+B.
            Assert.Equal(("A*2", "A+B"), (edited.GetShCommon().Jsgs, edited.GetSsCommon().Jsgs));

            var deleted = Run("gchz", audit, "delete", "2").GetDwhzList();
            // Deleting row 2 keeps all three rows and clears only its audited formula.
            Assert.Equal((3, ""), (deleted.Count, deleted.Single(o => o.Id == 2).GetShCommon().Jsgs));
            // Row 3's base formula stays A+B, while its audited formula has B replaced by 0.
            Assert.Equal(("A+B", "A+0"), (deleted.Single(o => o.Id == 3).Jsgs, deleted.Single(o => o.Id == 3).GetShCommon().Jsgs));

            var applied = Run("gchz", audit, "template", TestProjects.CopyExample("qtxm/template.json"), "0").GetDwhzList();
            Assert.Equal(new[] { "分部分项工程", "规费", "工程造价", "其他项目" }, applied.Select(o => o.Mc));
            // Each row that comes from the template gets a distinct id.
            Assert.Equal(applied.Count, applied.Select(o => o.Id).Distinct().Count());
            // The submitted row not in the template (其他项目) is kept and marked Remove.
            Assert.Equal(EnumDbShState.Remove, applied.Last().GetShExpand().GetCurrentDbShState());
        }

        [Fact]
        public void PriceAdjustmentRowIsAddedWhenTheUnitAdjusts()
        {
            string added = Path.Combine(TestProjects.NewDir(), "tc.json");
            // tc true appends the JC price-difference row to the summary.
            Assert.Equal(0, EditCommand.Run(new[] { "gchz", TestProjects.CopyExample("qtxm/settlement.json"), added, "tc", "true" }));
            var row = JsshHost.Open(added).LstXmTree.Single(g => g.Lb == 3).GetDwhzList().Last();
            Assert.Equal(("JC", "人材机价差", true), (row.Xmlb, row.Mc, row.GetJsCommon().IsTc));
            // tc false on that output removes the JC row again.
            Assert.DoesNotContain(Run("gchz", added, "tc", "false").GetDwhzList(), o => o.Xmlb == "JC");

            string audit = Path.Combine(TestProjects.NewDir(), "audit.json");
            Assert.Equal(0, ConvertCommand.Run(new[] { "convert", "js2shonly", TestProjects.CopyExample("qtxm/settlement.json"), audit }));
            var sh = Run("gchz", audit, "tc", "true").GetDwhzList().Last().GetShCommon();
            // In an audit-only project, the appended row's audited record gets the four
            // price-difference terms and IsTc.
            Assert.Equal(("人工价差+材料价差+暂估材料价差+机械价差", true), (sh.Jsgs, sh.IsTc));
        }

        [Fact]
        public void ACaughtErrorIsLoggedNotThrown()
        {
            GlobalZaoJia data = JsshHost.Open(TestProjects.CopyExample("qtxm/settlement.json"));
            string gcGuid = data.LstXmTree.Single(g => g.Lb == 3).GcGuid;
            // Counted first so the assertion below sees the one entry the failing call adds.
            int logged = Alvorio.NetCore.Factory.EpLog.Entries.Count;
            var zlje = Alvorio.NetCore.Factory.Helpers.Singleton.SingletonHelper.GetSingle<Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.IJsshZlje>();
            // Row 99 does not exist in the project. The handler returns string.Empty and logs the
            // error rather than throwing.
            Assert.Equal(string.Empty, zlje.JudgeMB_CellEditEnded_Zlje(gcGuid, 99, "Jsgs", "", "1"));
            Assert.Equal(logged + 1, Alvorio.NetCore.Factory.EpLog.Entries.Count);
        }
}
}
