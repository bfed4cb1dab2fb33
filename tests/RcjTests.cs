/*
 * Tests the rcj rules and view helpers against a fresh copy of the example settlement. Every check
 * goes through unit "3" and its rcj rows, reached by the Unit and Rcj helpers. The first test
 * calls the IJsshRcj singleton directly. The second drives RcjCommand and reads what it prints.
 * The third edits prices through IJsshRcjViewHelpers and counts the undo steps each edit adds.
 * xUnit builds a new instance for each test, so _data is reopened every time and each test starts
 * from an unchanged copy of the file.
 */
using System.Linq;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Jssh.Example;
using MonitoredUndo;
using Xunit;

namespace Jssh.Tests
{
    /// <summary>The example's settlement: unit "3" with labour 1, material 2 (调差 on) and 暂估 material 3 (quantity 0).</summary>
    public class RcjTests
    {
        private readonly GlobalZaoJia _data = JsshHost.Open(TestProjects.CopyExample("rcj/settlement.json"));
        private ZaoJia_GcBase Unit => _data.LstXmTree.Single(g => g.GId == "3");
        /// <summary>
        /// Single throws if unit 3 lists no rcj with that Id, or more than one, so a missing or
        /// doubled row fails the test at once.
        /// </summary>
        private ZaoJia_Rcj Rcj(int id) => Unit.GetXmRcjList().Single(r => r.Id == id);

        [Fact]
        public void RulesFilterTabsKeepSettingsAndCopyTheUnitsValues()
        {
            var rules = SingletonHelper.GetSingle<IJsshRcj>();
            // Tab applies the filter that the rules build for a tab code to the unit's summary
            // rows and keeps only the ids. So CLTC shows material 2, ZGCLTC shows the 暂估 material
            // 3, and RGTC shows labour 1.
            int[] Tab(string bm) => Unit.GetJsshDwgcRcjhzMxList().Where(rules.GetRcjFilterFunc(Unit, bm)).Select(r => r.Id).ToArray();
            Assert.Equal(new[] { 2 }, Tab("CLTC"));
            Assert.Equal(new[] { 3 }, Tab("ZGCLTC"));
            Assert.Equal(new[] { 1 }, Tab("RGTC"));

            rules.SetRcjZjProname(Unit, "Xxj");
            Assert.Equal("Xxj", Unit.GetValue("JSSH", "RCJZJPRONAME"));

            // IsZeroSl holds for rcj 3, whose quantity in the example is 0, and fails for rcj 2.
            Assert.True(rules.IsZeroSl(Rcj(3), "3"));
            Assert.False(rules.IsZeroSl(Rcj(2), "3"));

            var copy = new ZaoJia_Rcj { Id = 9 };
            // The Sh price is set on the source first, so the check after cloning shows that Sh
            // values are carried over as well as the Js quantity 2.5.
            Rcj(2).GetShDwgcCommon(Unit).Jqj = 3900;
            rules.CloneRcjDataByGc(Unit, copy, Rcj(2));
            Assert.Equal(2.5m, copy.GetJsDwgcCommon(Unit).Sl);
            Assert.Equal(3900, copy.GetShDwgcCommon(Unit).Jqj);
            // NotSame shows that the copy got its own Js record instead of sharing the source's
            // object.
            Assert.NotSame(Rcj(2).GetJsDwgcCommon(Unit), copy.GetJsDwgcCommon(Unit));
        }

        [Fact]
        public void TabsKeepTheTreesRowsAndEditsRequestARecalculation()
        {
            string project = TestProjects.CopyExample("rcj/settlement.json");
            // Output captures what both runs print. The text must begin with row 3 from the ZGCL
            // tab and report one requested calculation.
            string text = TestProjects.Output(() =>
            {
                Assert.Equal(0, RcjCommand.Run(new[] { "rcj", project, "3", "tab", "ZGCL" }));
                Assert.Equal(0, RcjCommand.Run(new[] { "rcj", project, "3", "canceltc", "2" }));
            });
            Assert.StartsWith("3 石材(暂估)", text);
            Assert.Contains("calculations 1", text);
        }

        [Fact]
        public void FieldEditsConvertPricesByTaxModeInOneUndoStep()
        {
            var edits = SingletonHelper.GetSingle<IJsshRcjViewHelpers>();
            // With JSFS "2", the edit writes its new value 100 into both Jqj and HsJqj and sets
            // the price source to 自行询价.
            _data.Project.SetValue("XMGK", "JSFS", "2");
            // The history count is taken before the edit, so Skip(steps) sees only the steps the
            // edit added, and Assert.Single requires exactly one with the edit's description.
            int steps = UndoService.History.Count;
            edits.JsshRcjJsEdit(Unit, Rcj(2), "1", "Jqj", 4000m, 100m, "编辑计取价");
            var common = Rcj(2).GetJsDwgcCommon(Unit);
            Assert.Equal((100m, 100m, "自行询价"), (common.Jqj, common.HsJqj, common.JqjJgly));
            Assert.Equal("编辑计取价", Assert.Single(UndoService.History.Skip(steps)).Description);

            // Splitting rcj 2 into 3 periods gives keys 1, 2 and 3, and each period starts with
            // Jsj 4000.
            edits.SetRcjFq(Unit, new() { Rcj(2) }, 3);
            Assert.Equal(new[] { 1, 2, 3 }, common.DicFqData.Keys);
            Assert.All(common.DicFqData.Values, p => Assert.Equal(4000m, p.Jsj));
            Assert.Equal(4000m, common.Jqj);

            // JSFS is switched to "1", then Jsj is edited for the range "2-3". Period 1 keeps
            // HsJsj 4520, while periods 2 and 3 both read 4000, so the range covers both of its
            // ends.
            _data.Project.SetValue("XMGK", "JSFS", "1");
            edits.JsshRcjJsEdit(Unit, Rcj(2), "2-3", "Jsj", 4000m, 3540m, "编辑计算价");
            Assert.Equal(new[] { 4520m, 4000m, 4000m }, common.DicFqData.Values.Select(p => p.HsJsj));

            // CancelTc on rcj 2, which had 调差 on, leaves IsTc false.
            edits.CancelTc(Unit, new() { Rcj(2) });
            Assert.False(common.IsTc);
        }
    }
}
