/*
 * Tests the yss command on copies of the example/projects/yss files, with each job writing its
 * result to a new out.json. Yss returns the printed lines after the first one, together with that
 * output path. This lets chains such as fenqi, then fqbl, then fenqi again feed one job's file to
 * the next. Rows are found by the start of their printed line, the row id followed by its Bh. The
 * assertions compare the exact text the command prints, including the closing undo and calc line.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Jssh.Example;
using Xunit;

namespace Jssh.Tests
{
    /// <summary>The budget sheet in settlement and audit mode as the example's yss command runs it (example/projects/yss):
    /// each job prints the unit's rows (budget Yssl | settlement or audit values), the undo steps and the calculations requested.</summary>
    public class YssTests
    {
        private static (string[] Lines, string Output) Yss(string file, string job, string unit, params string[] args)
        {
            // A rooted path, such as a previous job's output or a rewritten copy, is used as
            // given. Any other name is copied from the yss examples folder.
            string input = Path.IsPathRooted(file) ? file : TestProjects.CopyExample("yss/" + file);
            string output = Path.Combine(TestProjects.NewDir(), "out.json");
            string printed = TestProjects.Output(() => Assert.Equal(0, YssCommand.Run(new[] { "yss", input, output, job, unit }.Concat(args).ToArray())));
            // Trim drops the trailing newline before the split, and the first printed line is
            // skipped, so Lines[0] is the job's first line of output.
            return (printed.Trim().Split(Environment.NewLine).Skip(1).ToArray(), output);
        }

        /// <summary>
        /// Single throws if no line or several lines start with the prefix. That is why prefixes
        /// carry a trailing space, so "1 " cannot match row 11.
        /// </summary>
        private static string Row(string[] lines, string start) => lines.Single(o => o.StartsWith(start));

        [Fact]
        public void EditabilityAndFormulaChecks()
        {
            // canedit lists the editable budget and settlement fields of row 1. jsgs rejects
            // "1+*2" and the unclosed "(1+2" with these messages. zjsm removes the bracketed 自动
            // from the note.
            Assert.Equal("budget [Bh, Mc, Qdtz, QdGznr, Dw, Cgdw, Bz] settlement [Dj, JsType]", Yss("edit.json", "canedit", "3", "1").Lines[0]);
            Assert.Equal("计算公式不符合规定，请检查后重新输入", Yss("edit.json", "jsgs", "3", "1+*2").Lines[0]);
            Assert.Equal("括号不匹配", Yss("edit.json", "jsgs", "3", "(1+2").Lines[0]);
            Assert.Equal("增加说明", Yss("edit.json", "zjsm", "3", "增加[自动]说明").Lines[0]);
        }

        [Fact]
        public void SettlementEditsLandInTheJsRecordAndLeaveTheBudget()
        {
            // hj from 50 to 60 keeps Sl 10 and Dj 5, sets Hj 60 with BreakHj True, and ends with
            // one undo step and the calc 定额规则开始. Entering 50 again leaves BreakHj False.
            var hj = Yss("edit.json", "hj", "3", "1", "50", "60").Lines;
            Assert.StartsWith("1 Q1 Yssl 10 | Sl 10 Dj 5 Hj 60 Fl 0 Jsjc  JsType 0 BreakHj True", Row(hj, "1 "));
            Assert.Equal("undo 修改结算合价(3) | calc 定额规则开始", hj.Last());
            Assert.Contains("BreakHj False", Row(Yss("edit.json", "hj", "3", "1", "50", "50").Lines, "1 "));
            // sl from 10 to 12 records the undo 修改预算书结算工程量(1) and requests JssJssh.
            var sl = Yss("edit.json", "sl", "3", "1", "10", "12").Lines;
            Assert.StartsWith("1 Q1 Yssl 10 | Sl 12 ", Row(sl, "1 "));
            Assert.Equal("undo 修改预算书结算工程量(1) | calc JssJssh", sl.Last());
            // split by differences (Fqfs 2) before any period has a share
            string noShares = TestProjects.CopyExample("yss/edit.json");
            // Rewrites row 1 to Fqfs 2 with a single period at share 0 and result 10. The sl edit
            // must still reach Sl 12.
            File.WriteAllText(noShares, File.ReadAllText(noShares).Replace("\"Hj\": 50, \"Fqfs\": 1 }", "\"Hj\": 50, \"Fqfs\": 2, \"LstFqGcl\": [{\"Fq\": 1, \"FqBl\": 0, \"FqResult\": 10}] }"));
            Assert.StartsWith("1 Q1 Yssl 10 | Sl 12 ", Row(Yss(noShares, "sl", "3", "1", "10", "12").Lines, "1 "));
            // dj from 5 to 6 gives Hj 60 at Sl 10. fl sets row 3's rate to 12.5 on base 10000, and
            // jsjc raises that base to 20000.
            Assert.StartsWith("1 Q1 Yssl 10 | Sl 10 Dj 6 Hj 60 ", Row(Yss("edit.json", "dj", "3", "1", "5", "6").Lines, "1 "));
            Assert.Contains("Fl 12.5 Jsjc 10000", Row(Yss("edit.json", "fl", "3", "3", "10", "12.5").Lines, "3 "));
            Assert.Contains("Jsjc 20000", Row(Yss("edit.json", "jsjc", "3", "3", "10000", "20000").Lines, "3 "));
            // priced by its base: the counted quantity goes back to the budget's 1 (the settlement one, 2, is kept aside)
            Assert.StartsWith("3 安全文明施工费 Yssl 1 | Sl 1 Dj 1000 Hj 1000 Fl 10 Jsjc 10000 JsType 1", Row(Yss("edit.json", "jstype", "3", "3", "0", "1").Lines, "3 "));
        }

        [Fact]
        public void InstallmentsSplitByShareAndMergeTheDroppedPeriods()
        {
            // fenqi 3 prints the periods of row 1 as number:share/result, with all 12 on period 1
            // at first.
            var (three, split) = Yss("periods.json", "fenqi", "3", "3");
            Assert.EndsWith("periods 1:100%/12,2:0%/0,3:0%/0", Row(three, "1 "));
            // Each run reads the previous output. Period 1 is set to 50% and then period 2 to 25%,
            // so period 3 takes the remaining 25%, and 12 splits into 6, 3 and 3.
            var half = Yss(split, "fqbl", "3", "1", "1", "50").Output;
            var quarter = Yss(half, "fqbl", "3", "1", "2", "25");
            Assert.EndsWith("periods 1:50%/6,2:25%/3,3:25%/3", Row(quarter.Lines, "1 "));
            // fenqi 2 drops period 3 and merges its 25% and 3 into period 2, giving 50%/6 for both
            // periods.
            Assert.EndsWith("periods 1:50%/6,2:50%/6", Row(Yss(quarter.Output, "fenqi", "3", "2").Lines, "1 "));
        }

        [Fact]
        public void ContractLinkReuseAndReplace()
        {
            // glht links row 1 to a contract row, printed as 单项A/装饰/011101001001. cancelglht on
            // its output leaves HtQdBh empty.
            var (linked, output) = Yss("periods.json", "glht", "3", "1", "4", "1");
            Assert.EndsWith("HtQdBh 单项A/装饰/011101001001", Row(linked, "1 "));
            Assert.EndsWith("HtQdBh ", Row(Yss(output, "cancelglht", "3", "1").Lines, "1 "));
            // the quantity over 115% of the budget: 30 - 20 x 1.15
            Assert.StartsWith("3 011101001001 Yssl 20 | Sl 7 ", Row(Yss("periods.json", "reuse", "3", "4", "1", "0").Lines, "3 "));

            // Builds an audit from ht/current.json with ys2sh. replaceht with the contract then
            // records one undo step and writes the Zlje rows in the same order that ReplaceTests
            // expects.
            string current = TestProjects.CopyExample("ht/current.json"), audit = Path.Combine(Path.GetDirectoryName(current), "audit.json");
            Assert.Equal(0, ConvertCommand.Run(new[] { "convert", "ys2sh", current, audit }));
            var (replaced, written) = Yss(audit, "replaceht", "3", TestProjects.CopyExample("ht/contract.json"));
            Assert.StartsWith("undo 替换合同(1)", replaced.Last());
            var zlje = ((IEnumerable)JsshHost.Open(written).LstXmTree.Single(g => g.Lb == 3).GcData(EpDataType.ZaoJia_GC_Zlje)).Cast<ZaoJia_GC_Zlje>();
            Assert.Equal(new[] { "暂列金额", "暂列金额1", "新增暂列", "暂列金额2" }, zlje.Select(o => o.Mc));
        }

        [Fact]
        public void SubmitToAuditAndDeleteZeroRows()
        {
            // "0": the audited rows take their submitted values back; the audit-added row (no submitted data) goes
            var back = Yss("submit/audit.json", "submit", "3", "0").Lines;
            // Each line is cut at " Fl", and the final line is left out. Rows 1 and 2 print Sl 10,
            // Dj 5 and Hj 50.
            Assert.Equal(new[] { "1 010101001001 Yssl 10 | Sl 10 Dj 5 Hj 50", "2 1-1 Yssl 10 | Sl 10 Dj 5 Hj 50" }, back.SkipLast(1).Select(o => o.Substring(0, o.IndexOf(" Fl"))));
            // "1": the audited values go to the submitted copy (js.EJS11) packed in the project
            string cache = Path.GetDirectoryName(JsshHost.Open(Yss("submit/audit.json", "submit", "3", "1").Output).Project.CachePath);
            var submitted = JsshHost.Open(Path.Combine(cache, "js.EJS11")).LstXmTree.Single(g => g.Lb == 3).GetFbfxList();
            Assert.Equal(new[] { 8m, 8m }, submitted.Select(o => o.GetJsCommon().Sl));
            // outside the contract the bill rows of quantity 0 go, with their quotas
            var kept = Yss("delete.json", "delzero", "4").Lines;
            Assert.Equal("Statu 1", kept[0]);
            Assert.Equal(new[] { "1 Q1 Yssl 10 | Sl 4" }, kept.Skip(1).SkipLast(1).Select(o => o.Substring(0, o.IndexOf(" Dj"))));
        }

        [Fact]
        public void BudgetAuditActualCalculationAndStage()
        {
            // actcal true on row 11 prints Jsjc as 10% with JsType 2. Running false on that output
            // returns it to 10000 with JsType 0.
            var on = Yss("yssh.json", "actcal", "3", "11", "true");
            Assert.StartsWith("11 M1 Yssl 10 | Sl 10 Dj 100 Hj 1000 Fl 0 Jsjc 10% JsType 2", Row(on.Lines, "11 "));
            Assert.StartsWith("11 M1 Yssl 10 | Sl 10 Dj 100 Hj 1000 Fl 0 Jsjc 10000 JsType 0", Row(Yss(on.Output, "actcal", "3", "11", "false").Lines, "11 "));
            // shjd true prints the stage YSShPch, after which row 11 shows Dj 80, Hj 800 and Jsjc
            // 8%.
            var stage = Yss("yssh.json", "shjd", "3", "true").Lines;
            Assert.Equal("stage YSShPch", stage[0]);
            Assert.StartsWith("11 M1 Yssl 10 | Sl 10 Dj 80 Hj 800 Fl 0 Jsjc 8% JsType 2", Row(stage, "11 "));
        }
    }
}
