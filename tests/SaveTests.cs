/*
 * Tests the project conversions on copies of the example files. Each test runs ConvertCommand or
 * Program.Main with a kind such as ys2js, js2sh, sh2js, sh2ys, js2ss or djsh, then reopens the
 * output through JsshHost. Convert writes every result into a new folder, so each step of a chain
 * like budget to settlement to audit reads and writes separate files. ConvertCommand.LastEngine
 * holds the calculations requested by the latest conversion, so it is read right after the call it
 * checks. The last test uses IJsshSave directly to open a file, save it elsewhere, and look up an
 * audit's packed settlement.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Jssh.Example;
using Xunit;

namespace Jssh.Tests
{
    /// <summary>The conversions, run as the example's convert command runs them, on the example's projects.</summary>
    public class SaveTests
    {
        /// <summary>
        /// The output is named after the kind plus ".json". The exit code must be 0, or the test
        /// fails before the file is used.
        /// </summary>
        private static string Convert(string kind, string input)
        {
            string output = Path.Combine(TestProjects.NewDir(), kind + ".json");
            Assert.Equal(0, ConvertCommand.Run(new[] { "convert", kind, input, output }));
            return output;
        }

        private static ZaoJia_GcBase Node(GlobalZaoJia data, string gid) => data.LstXmTree.Single(g => g.GId == gid);

        /// <summary>
        /// Q1 is the first row of unit "3"'s ZaoJia_GC_Zhys table. The cast assumes GcData returns
        /// an IList of that type for this table.
        /// </summary>
        private static ZaoJia_GC_Zhys Q1(GlobalZaoJia data) => ((IList<ZaoJia_GC_Zhys>)Node(data, "3").GcData(EpDataType.ZaoJia_GC_Zhys)).First();

        /// <summary>
        /// Each call converts a fresh copy of the budget, so tests never share or reuse a
        /// settlement file.
        /// </summary>
        private static string Settlement() => Convert("ys2js", TestProjects.CopyExample("ys/budget.json"));

        [Fact]
        public void BudgetBecomesSettlement()
        {
            GlobalZaoJia js = JsshHost.Open(Settlement());
            // LastEngine holds the requests from the conversion done by Settlement. Unit 3's
            // GcGuid is mapped to "3" so that the single expected request, CalAdjust on that unit,
            // can be written as a literal.
            Assert.Equal(new[] { ("3", EnumCal.CalAdjust) }, ConvertCommand.LastEngine.Requests.Select(r => (Node(js, "3").GcGuid == r.GcGuid ? "3" : r.GcGuid, r.Cal)));
            Assert.All(js.LstXmTree, g => Assert.True(g.IsJs()));
            ZaoJia_GcBase unit = Node(js, "3");
            Assert.True(unit.IsHt());
            Assert.Contains("Ht", unit.GetBackup().DataDictionary.Keys);
            Assert.Equal((10m, 5m), (Q1(js).GetJsCommon().Sl, Q1(js).GetJsCommon().Dj));
            // The Lb 2 nodes that are not contract nodes are the added ones: 变更, 签证, 漏项, 索赔 and
            // 其他, in that order, with JsLx 1 to 5.
            var added = js.LstXmTree.Where(g => g.Lb == 2 && !g.IsHt()).ToList();
            Assert.Equal(new[] { "变更", "签证", "漏项", "索赔", "其他" }, added.Select(g => g.Mc));
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, added.Select(g => g.GetJsExpand().JsLx));
        }

        [Fact]
        public void ContractUnitsRowsAreInsideTheContract()
        {
            // canedit on row 1 of contract unit 3 prints the editable fields. On the budget side
            // only Bz is left, while Jss, Sl, Cysl and JsType stay editable on the settlement
            // side.
            string printed = TestProjects.Output(() => YssCommand.Run(new[] { "yss", Settlement(), Path.Combine(TestProjects.NewDir(), "out.json"), "canedit", "3", "1" }));
            Assert.Contains("budget [Bz] settlement [Jss, Sl, Cysl, JsType]", printed);
        }

        [Fact]
        public void ImportedBudgetKeepsItsColourMarks()
        {
            string path = TestProjects.CopyExample("ys/budget.json");
            // Marks the rcj 综合工日 with ZmColor "red" through text replacement. ys2js-import keeps
            // the mark, while plain ys2js on the same file does not.
            File.WriteAllText(path, File.ReadAllText(path).Replace("\"Mc\": \"综合工日\"", "\"Mc\": \"综合工日\", \"ZmColor\": \"red\""));
            GlobalZaoJia js = JsshHost.Open(Convert("ys2js-import", path));
            Assert.True(js.Project.IsJs());
            Assert.Equal("red", js.Project.GetXmRcjList().Single().ZmColor);
            Assert.Equal("", JsshHost.Open(Convert("ys2js", path)).Project.GetXmRcjList().Single().ZmColor);
        }

        [Fact]
        public void SettlementBecomesAuditWithItsSubmittedCopyOrOnlyOne()
        {
            string js = Settlement();
            string shPath = Convert("js2sh", js);
            GlobalZaoJia sh = JsshHost.Open(shPath);
            Assert.True(sh.Project.IsSh());
            Assert.Contains("Ss", Node(sh, "3").GetBackup().DataDictionary.Keys);
            Assert.Equal((10m, 10m), (Q1(sh).GetShCommon().Sl, Q1(sh).GetSsCommon().Sl));
            // js2sh also writes the settlement as js.EJS11 into the folder of the audit's
            // CachePath.
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(sh.Project.CachePath), "js.EJS11")));

            // ysdx2shdx on the budget gives GcState 0, 2, 0 for the three tree nodes, in tree
            // order.
            GlobalZaoJia dx = JsshHost.Open(Convert("ysdx2shdx", TestProjects.CopyExample("ys/budget.json")));
            Assert.Equal(new byte[] { 0, 2, 0 }, dx.LstXmTree.Select(g => g.GcState));

            // js2ss leaves the bill with only an Ss record and requests no calculation, so
            // LastEngine's list is empty.
            GlobalZaoJia ss = JsshHost.Open(Convert("js2ss", js));
            Assert.Equal(new[] { "Ss" }, Q1(ss).GetShExpand().DataDictionary.Keys);
            Assert.Empty(ConvertCommand.LastEngine.Requests);
        }

        [Fact]
        public void AuditBecomesSettlementDroppingRemovedRows()
        {
            // sh2js on sh/removed.json keeps unit 9 named 装饰 with Zzj 0, drops bill 010101002001
            // from unit 3, and gives the first bill Js Sl 8 and Dj 6.
            GlobalZaoJia js = JsshHost.Open(Convert("sh2js", TestProjects.CopyExample("sh/removed.json")));
            ZaoJia_GcBase removedUnit = Node(js, "9");
            Assert.Equal(("装饰", 0m), (removedUnit.Mc, removedUnit.Zzj));
            var rows = (IList<ZaoJia_GC_Zhys>)Node(js, "3").GcData(EpDataType.ZaoJia_GC_Zhys);
            Assert.DoesNotContain(rows, o => o.Bh == "010101002001");
            Assert.Equal((8m, 6m), (Q1(js).GetJsCommon().Sl, Q1(js).GetJsCommon().Dj));
            Assert.True(js.Project.IsJs());
        }

        [Fact]
        public void UnitTheCompareInsertedAsRemovedLosesItsMarkAndRows()
        {
            string compared = Path.Combine(TestProjects.NewDir(), "compared.json");
            // The compare's exit code is not checked. The test only needs sh2js of its output to
            // contain a unit whose name starts with 安装, is exactly 安装, and has no Fbfx rows.
            CompareCommand.Run(new[] { "compare", "project", TestProjects.CopyExample("dbsh/ss.json"), TestProjects.CopyExample("dbsh/sh.json"), compared });
            ZaoJia_GcBase az = JsshHost.Open(Convert("sh2js", compared)).LstXmTree.Single(g => g.Mc.StartsWith("安装"));
            Assert.Equal(("安装", 0), (az.Mc, az.GetFbfxList().Count));
        }

        [Fact]
        public void AuditBecomesBudgetWithItsRcjCloned()
        {
            GlobalZaoJia ys = JsshHost.Open(Convert("sh2ys", TestProjects.CopyExample("sh/removed.json")));
            // sh2ys gives the project GcState 0 and moves the bill's 8 and 6 into Yssl and Zhdj
            // with an empty ExpandModel. Rcj ids 1 and 2 stay in that order, and quota 2's
            // composition still points at rcj 2.
            Assert.Equal(0, ys.Project.GcState);
            Assert.Equal((8m, 6m), (Q1(ys).Yssl, Q1(ys).Zhdj));
            Assert.Empty(Q1(ys).ExpandModel.Keys);
            Assert.Equal(new[] { 1, 2 }, ys.Project.GetXmRcjList().Select(r => r.Id));
            Assert.Equal(2, Node(ys, "3").GetDezcDic()[2].Single().RcjId);

            // the clone takes the unit's audited price
            string priced = TestProjects.CopyExample("sh/removed.json"), json = File.ReadAllText(priced);
            // Finds the first "Jsj": 100.0 after the Sh rcj dictionary and overwrites those 12
            // characters with 120.0. If either text is missing, IndexOf returns -1 and Remove
            // throws.
            int at = json.IndexOf("\"Jsj\": 100.0", json.IndexOf("\"Sh\": {\n         \"DwgcRcjDictionary\""));
            File.WriteAllText(priced, json.Remove(at, 12).Insert(at, "\"Jsj\": 120.0"));
            Assert.Equal(120m, JsshHost.Open(Convert("sh2ys", priced)).Project.GetXmRcjList().Single(r => r.Id == 2).Xxj);
        }

        [Fact]
        public void SubmittedCopySavesAsSettlementOrBudgetWhenThereIsOne()
        {
            string shPath = Convert("js2sh", Settlement());
            string jsPath = Path.Combine(TestProjects.NewDir(), "ss.json");
            // ss2js turns the submitted copy inside the js2sh output into a settlement, and ss2ys
            // turns it into a budget with GcState 0.
            Assert.Equal(0, Program.Main(new[] { "convert", "ss2js", shPath, jsPath }));
            Assert.True(JsshHost.Open(jsPath).Project.IsJs());

            string ysPath = Path.Combine(TestProjects.NewDir(), "ys.json");
            Assert.Equal(0, Program.Main(new[] { "convert", "ss2ys", shPath, ysPath }));
            Assert.Equal(0, JsshHost.Open(ysPath).Project.GcState);

            // sh/removed.json has no submitted copy, so the same conversion exits with 1 instead
            // of 0.
            Assert.Equal(1, Program.Main(new[] { "convert", "ss2js", TestProjects.CopyExample("sh/removed.json"), jsPath }));
        }

        [Fact]
        public void NextAuditRoundMovesAuditedToSubmitted()
        {
            GlobalZaoJia before = JsshHost.Open(TestProjects.CopyExample("sh/removed.json"));
            // The audit starts with one SaveAsDjSh entry, and djsh adds a second.
            Assert.Equal(1, before.Project.GetShProjectOptions().SaveAsDjSh.Count);
            GlobalZaoJia next = JsshHost.Open(Convert("djsh", TestProjects.CopyExample("sh/removed.json")));
            var sh = Q1(next).GetShExpand().DataDictionary;
            // After djsh, Ss and Js1 both hold Sl 8, while Js holds 10.
            Assert.Equal((8m, 8m, 10m), (sh["Ss"].Sl, sh["Js1"].Sl, sh["Js"].Sl));
            Assert.Equal(2, next.Project.GetShProjectOptions().SaveAsDjSh.Count);
        }

        [Fact]
        public void NextAuditRoundSubmitsTheAuditedMeasures()
        {
            string path = TestProjects.CopyExample("sh/removed.json");
            GlobalZaoJia before = JsshHost.Open(path);
            // A measure with Sh Hj 450 is added to unit 3's Csxm table and saved over the file.
            // The save must come before Convert, which reads from disk. djsh must then carry the
            // 450 into Ss.
            var measure = new ZaoJia_GC_Zhys { Id = 99, ZhysLb = 1, Bh = "011702001001" };
            measure.GetShCommon().Hj = 450;
            ((IList<ZaoJia_GC_Zhys>)Node(before, "3").GcData(EpDataType.ZaoJia_GC_Csxm)).Add(measure);
            IOFunctions_STD.GetInstance().SaveFile(before.Project.GcGuid, path, false);
            var next = ((IList<ZaoJia_GC_Zhys>)Node(JsshHost.Open(Convert("djsh", path)), "3").GcData(EpDataType.ZaoJia_GC_Csxm)).Single();
            Assert.Equal(450m, next.GetSsCommon().Hj);
        }

        [Fact]
        public void NextAuditRoundKeepsTheSubmittedCopy()
        {
            // djsh on a js2sh output must leave a file that ss2js can still convert with exit code
            // 0.
            string next = Convert("djsh", Convert("js2sh", Settlement()));
            Assert.Equal(0, ConvertCommand.Run(new[] { "convert", "ss2js", next, Path.Combine(TestProjects.NewDir(), "js.json") }));
        }

        [Fact]
        public void ProjectFilesOpenFromATempCopyAndSaveBack()
        {
            // The host is started before the IJsshSave singleton is fetched.
            JsshHost.Start();
            var save = SingletonHelper.GetSingle<IJsshSave>();
            string path = TestProjects.CopyExample("ys/budget.json");
            // OpenFile works on a temporary copy, so project.FilePath differs from the path it was
            // given.
            ZaoJia_Project project = save.OpenFile(path, out _);
            Assert.NotEqual(path, project.FilePath);
            project.Mc = "改名";
            string saved = Path.Combine(TestProjects.NewDir(), "saved.json");
            // SaveAsFile with both flags true writes saved.json and removes the project from
            // ZaoJiaData. The renamed Mc is then read back from the saved file.
            Assert.True(save.SaveAsFile(project, saved, true, true));
            Assert.False(GlobalZaoJia.ZaoJiaData.ContainsKey(project.GcGuid));
            Assert.Equal("改名", JsshHost.Open(saved).Project.Mc);

            ZaoJia_Project sh = JsshHost.Open(Convert("js2sh", Settlement())).Project;
            // TryOpenJsFile finds the packed settlement of an audit made by js2sh and returns a
            // settlement project. It fails for sh/removed.json.
            Assert.True(save.TryOpenJsFile(sh, out ZaoJia_Project js));
            Assert.True(js.IsJs());
            Assert.False(save.TryOpenJsFile(JsshHost.Open(TestProjects.CopyExample("sh/removed.json")).Project, out _));
        }
    }
}
