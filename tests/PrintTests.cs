/*
 * Checks the data sets that the example's print command returns for three example projects:
 * settlement, audit and budget audit. Rows asks for one set for one unit, passed as "@gid", and
 * returns the only answer that carries data. That answer's By names the class that served it.
 * WithMeasures and the text replacement in the first test edit the project JSON on disk before
 * asking, and the edited path is then passed to Rows as is.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel;
using Jssh.Example;
using Xunit;
using static Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.ShReportInfoModel;

namespace Jssh.Tests
{
    /// <summary>The report data as the example's print command asks for it. print/settlement.json: single 主楼 (Zzj 1000, area 100, settled 950)
    /// over unit 土建 (fee rows A 780, B 90, Z = A+B 870 settled; bill 010101001001 Yssl 10 settled 12 / 600 over quota 1-1; day work 100/90,
    /// 50/45, 30/30, fee 20/18, total 180; labour 5 × 120 and material 100 × 10). print/audit.json: the same with submitted 1000 and audited 950,
    /// fee rows 800/780, 100/90, 900/870, the bill 12 / 600 submitted and 11 / 550 audited, other items 100/90 and 180/170, rcj 6/5 and 110/100.
    /// print/yssh.json: that audit as a budget audit (JSSH/ISYSSH).</summary>
    public class PrintTests
    {
        /// <summary>
        /// A rooted path is used unchanged, so edited files can be passed in; any other name goes
        /// through CopyExample first. The Single call fails unless exactly one class answers with
        /// data, so every call also checks that only one class serves the set.
        /// </summary>
        private static List<T> Rows<T>(string project, string gid, string dataName, params string[] args)
            => ((IEnumerable<T>)PrintCommand.Ask(Path.IsPathRooted(project) ? project : TestProjects.CopyExample(project), dataName, args.Append("@" + gid).ToArray()).Single(a => a.Data != null).Data).ToList();

        /// <summary>A copy of a print project whose unit "3" also has measures: a section 单价措施 (level 0, shown as "Bh Mc") over 脚手架, both copies of its bill;
        /// <paramref name="settled"/> false leaves 脚手架 without its settlement entry.</summary>
        private static string WithMeasures(string project, bool settled = true)
        {
            string path = TestProjects.CopyExample(project);
            JsonNode root = JsonNode.Parse(File.ReadAllText(path));
            // The unit must exist exactly once in the project, or Single throws.
            JsonNode datas = root["Gcs"].AsArray().Single(g => (string)g["GId"] == "3")["Datas"];
            JsonNode Row(int id, int zhysLb, int cch, string mc)
            {
                // Each new row is a deep clone of the unit's first bill, so it keeps that bill's
                // quantities and settlement data. Only the id, kind, level and name are
                // overwritten, and the measure class is set to 2.
                JsonNode row = datas["ZaoJia_GC_Zhys"][0].DeepClone();
                row["Id"] = id;
                row["ZhysLb"] = zhysLb;
                row["Cch"] = cch;
                row["Mc"] = mc;
                row["Cslb"] = 2;
                return row;
            }
            JsonNode bill = Row(11, 1, 1, "脚手架");
            // Without the "Js" entry the settlement reader cannot read the bill row, which is the
            // case tested at the end of the settlement test.
            if (!settled) bill["ExpandModel"]["ZhysJsExpand"]["DataDictionary"].AsObject().Remove("Js");
            // The section row comes before its bill so the level-0 row heads the level-1 row; any
            // measure list already in the unit is replaced.
            datas["ZaoJia_GC_Csxm"] = new JsonArray(Row(10, 3, 0, "单价措施"), bill);
            File.WriteAllText(path, root.ToJsonString());
            return path;
        }

        [Fact]
        public void SettlementOverviewSummaryBillsDayWorkAndRcjTables()
        {
            Gcxx single = Rows<Gcxx>("print/settlement.json", "1", "Gc_Children").Single();
            Assert.Equal(("1", 950m, 10m, 15m, 3m), (single.Xh, single.JsZzj, single.Dfzj, single.Zgj, single.Aqwm));

            // The arguments after the set name pass straight to the command; rows come back as A,
            // B and the total Z.
            var fees = Rows<Dwhz>("print/settlement.json", "3", "Gchz", "1", "3", "4", "16");
            Assert.Equal(new[] { 780m, 90m, 870m }, fees.Select(o => o.JsJe));
            Assert.Equal("1+2", fees[0].Hjmc);

            FbfxAndCsxm bill = Rows<FbfxAndCsxm>("print/settlement.json", "3", "QdAndCsxm", "4", "QdAndCsxm>De").Single();
            // The difference 2 is 12 settled minus 10 Yssl, and the rate 20 is 2 / 10 as a
            // percentage.
            Assert.Equal((12m, 600m, 2m, 20m), (bill.JsYssl, bill.JsZhhj, bill.JsLc, bill.JsLcbl));
            Fbfx quota = ((List<Fbfx>)bill.De).Single();
            Assert.Equal(("1-1", 1m, 1m), (quota.Bh, quota.QdGcl, quota.JsQdGcl));

            // Each category is followed by its subtotal row, then the fee row. Index 1 is the
            // labour subtotal (100/90) and index 6 the fee row, which also carries the total 180.
            var jrg = Rows<Jrg>("print/settlement.json", "3", "Jrgb");
            Assert.Equal(new[] { "木工", "人工小计", "水泥", "材料小计", "搅拌机", "施工机械小计", "四、企业管理费和利润" }, jrg.Select(o => o.Mc));
            Assert.Equal((100m, 90m, 18m, 180m), (jrg[1].Hj, jrg[1].JsHj, jrg[6].JsHj, jrg[6].JrgHj));

            var rcj = Rows<Rcjhz>("print/settlement.json", "3", "RcjhzBt", "RcjhzBt>AllRcj");
            // The labour total 600 is 5 × 120, material 1000 is 100 × 10, and machinery has no
            // rows, so it is 0.
            Assert.Equal(new[] { 600m, 1000m, 0m }, rcj.Select(o => o.XHj));
            Assert.Equal((6m, 750m), (((List<Rcjhz>)rcj[0].AllRcj).Single().JsSl, rcj[0].JsHj));

            // a unit without the day-work total row, the category 6 summary row or a safety-fee rate still gets its report
            string bare = TestProjects.CopyExample("print/settlement.json");
            // The replacements match the exact spacing of the example JSON. If the file is
            // reformatted they change nothing, and the assertions below would fail.
            File.WriteAllText(bare, File.ReadAllText(bare).Replace("\"Xmlb\": 10,", "\"Xmlb\": 9,").Replace("\"Xmlb\": \"6\",", "\"Xmlb\": \"5\",").Replace("\"FyBh\": \"AQWMSGF\",", "\"FyBh\": \"X\","));
            Assert.Equal(0m, Rows<Jrg>(bare, "3", "Jrgb").Last().JrgHj);
            Assert.Equal(new[] { "A", "B" }, Rows<Dwhz>(bare, "3", "Gchz", "1", "3", "4", "16").Select(o => o.FyBh));
            Assert.Equal(0m, Rows<Gcxx>(bare, "3", "XmxxMx").Single().Aqwm);

            // the bill table's filter 13 keeps the measure sections that filter 1 or 2 chose; a row it cannot read fails the table instead of cutting it short
            Assert.Equal(new[] { "平整场地", "单价措施", "脚手架" }, Rows<FbfxAndCsxm>(WithMeasures("print/settlement.json"), "3", "FbfxAndCsxmQdjjb", "2", "13").Select(o => o.Mc.Split(' ').Last()));
            Assert.All(PrintCommand.Ask(WithMeasures("print/settlement.json", settled: false), "FbfxAndCsxmQdjjb", "2", "@3"), a => Assert.Null(a.Data));
        }

        [Fact]
        public void AuditOverviewSummaryBillComparisonRelationOtherItemsAndRcj()
        {
            var tree = Rows<Gcxx>("print/audit.json", "1", "Gc_AllChildren");
            // The change -50 is 950 audited minus 1000 submitted, and -5 is -50 / 1000 as a
            // percentage.
            Assert.Equal(new[] { ("1", -50m, -5m), ("1.1", -50m, -5m) }, tree.Select(o => (o.Xh, o.ZjJe, o.ZjBl)));

            var fees = Rows<Dwhz>("print/audit.json", "3", "Gchz", "1", "3", "4", "16");
            // Each change is audited minus submitted, for example 780 - 800 = -20.
            Assert.Equal(new[] { (800m, 780m, -20m), (100m, 90m, -10m), (900m, 870m, -30m) }, fees.Select(o => (o.SsJsJe, o.ShJsJe, o.ZjJe)));

            FbfxAndCsxm bill = Rows<FbfxAndCsxm>("print/audit.json", "3", "FbfxAndCsxmQdjjb", "5").Single();
            // The quantity difference -1 is 11 - 12, and the change -50 is 550 - 600.
            Assert.Equal((10m, 12m, 11m, -1m, -50m), (bill.Yssl, bill.SsYssl, bill.ShYssl, bill.JsLc, bill.ZjJe));
            Assert.Equal(new[] { "平整场地", "单价措施", "脚手架" }, Rows<FbfxAndCsxm>(WithMeasures("print/audit.json"), "3", "FbfxAndCsxmQdjjb", "1", "13").Select(o => o.Mc.Split(' ').Last()));

            QdDb pair = Rows<QdDb>("print/audit.json", "3", "FbfxGlQd").Single();
            // The pair links the submitted and audited copies of the same bill by their ids.
            Assert.Equal(("1", "1", "1", 12m, 11m, -50m), (pair.SameId, pair.SsId, pair.ShId, pair.SsSl, pair.ShSl, pair.ZjJe));

            // The changes are 90 - 100 and 170 - 180.
            Assert.Equal(new[] { -10m, -10m }, Rows<Qtxm>("print/audit.json", "3", "QtxmMx").Select(o => o.ZjJe));

            var rcj = Rows<Rcjhz>("print/audit.json", "3", "RcjhzBt", "RcjhzBt>AllRcj");
            // Submitted labour is 720 = 6 × 120 against 600 = 5 × 120, and material is 1100 = 110
            // × 10 against 1000.
            Assert.Equal(new[] { (720m, 600m, -120m), (1100m, 1000m, -100m) }, rcj.Take(2).Select(o => (o.SsXHj, o.ShXHj, o.ZjJe)));
        }

        [Fact]
        public void BudgetAuditIsServedByTheBudgetAuditClass()
        {
            var answers = PrintCommand.Ask(TestProjects.CopyExample("print/yssh.json"), "Gc_AllChildren", "@1");
            // By names the class that produced the data, so this shows the budget audit is not
            // served by the audit class.
            Assert.Equal("YsshPrintData_STD", answers.Single(a => a.Data != null).By);
            Assert.Equal(new[] { -50m, -50m }, ((List<Gcxx>)answers.Single(a => a.Data != null).Data).Select(o => o.ZjJe));
            Assert.Equal(-50m, Rows<QdDb>("print/yssh.json", "3", "FbfxGlQd").Single().ZjJe);
            Assert.Equal(new[] { -20m, -10m, -30m }, Rows<Dwhz>("print/yssh.json", "3", "Gchz", "1", "3", "4", "16").Select(o => o.ZjJe));
        }

        [Fact]
        public void EachClassServesItsOwnKindOfProjectAndItsOwnSets()
        {
            // Each kind of project must be answered by its own class and no other.
            foreach (var (project, by) in new[] { ("print/settlement.json", "JsPrintData_STD"), ("print/audit.json", "ShPrintData_STD"), ("print/yssh.json", "YsshPrintData_STD") })
            {
                var answers = PrintCommand.Ask(TestProjects.CopyExample(project), "Gchz", "1", "3", "4", "16", "@3");
                Assert.Equal(new[] { by }, answers.Where(a => a.Data != null).Select(a => a.By));
            }
            // settlement-only and audit-only sets; a name no class serves
            Assert.All(PrintCommand.Ask(TestProjects.CopyExample("print/audit.json"), "Gc_Children"), a => Assert.Null(a.Data));
            Assert.All(PrintCommand.Ask(TestProjects.CopyExample("print/settlement.json"), "FbfxGlQd"), a => Assert.Null(a.Data));
            // An unknown set name makes Run return 1.
            Assert.Equal(1, PrintCommand.Run(new[] { "print", TestProjects.CopyExample("print/settlement.json"), "Nope" }));
        }

        [Fact]
        public void HeaderTotalsComeFromTheChildBandTheReportDeclares()
        {
            // Without the AllRcj child band, header rows keep zero totals and no children, since
            // totals come only from a declared band.
            var headers = Rows<Rcjhz>("print/settlement.json", "3", "RcjhzBt");
            Assert.Equal(new[] { "人工", "材料", "机械" }, headers.Select(o => o.Mc1));
            Assert.All(headers, o => { Assert.Equal(0m, o.XHj); Assert.Null(o.AllRcj); });
        }
    }
}
