using System.IO;
using System.Linq;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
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
        private static ZaoJia_GcBase Run(params string[] args)
        {
            string output = Path.Combine(TestProjects.NewDir(), "out.json");
            var full = new[] { args[0], args[1] ?? TestProjects.CopyExample("qtxm/settlement.json"), output }.Concat(args.Skip(2)).ToArray();
            Assert.Equal(0, EditCommand.Run(full));
            return JsshHost.Open(output).LstXmTree.Single(g => g.Lb == 3);
        }

        [Fact]
        public void EachOtherItemsEditRecomputesItsAmountInOneUndoStep()
        {
            int steps = UndoService.History.Count;
            ZaoJia_GcBase gc = Run("edit", null, "zlje", "2", "Jsgs", "1000");
            Assert.Equal(100m, gc.GetZljeList().Single(o => o.Id == 2).GetJsCommon().Je);
            Assert.Equal("编辑暂列金额", Assert.Single(UndoService.History.Skip(steps)).Description);

            var qtxm = Run("edit", null, "qtxm", "2", "Je", "123.456").GetQtxmList().Single(o => o.Id == 2).GetJsCommon();
            Assert.Equal((123.46m, "123.46"), (qtxm.Je, qtxm.Jsjc));
            Assert.Equal(150m, Run("edit", null, "jrg", "2", "Sl", "3").GetJrgList().Single(o => o.Id == 2).GetJsCommon().Hj);
            Assert.Equal(4000m, Run("edit", null, "zcbfwf", "1", "Jsgs", "200000").GetZcbfwfList().Single().GetJsCommon().Je);
            Assert.Equal(1500m, Run("edit", null, "zygczgj", "1", "Jsgs", "1000+500").GetZygczgList().Single().GetJsCommon().Je);
        }

        [Fact]
        public void ContractRowsLockTheirBudgetColumnsAndBadFormulasAreRefused()
        {
            var output = new StringWriter();
            var stdout = System.Console.Out;
            System.Console.SetOut(output);
            try
            {
                Run("edit", null, "zlje", "2", "Jsgs", "1000+ABC");
                Run("edit", null, "zlje", "3", "Jsgs", "60");
            }
            finally
            {
                System.Console.SetOut(stdout);
            }
            string text = output.ToString();
            Assert.Contains("budget-bound Bz; settlement-bound Jsgs,Fl,Je", text);
            Assert.Contains("refused: 存在不正确的取费变量，请重新编辑\\OK", text);
            Assert.Contains("budget-bound Xh,Mc,Dw,Bz; settlement-bound Jsgs,Fl,Je", text);
        }

        [Fact]
        public void TemplateRowsReplaceTheFeeGroupsRows()
        {
            ZaoJia_GcBase gc = Run("template", null, "zlje", TestProjects.CopyExample("qtxm/template.json"), "0");
            Assert.Equal(new[] { "暂列金额", "暂列金额(模板)" }, gc.GetZljeList().Select(o => o.Mc));
            Assert.Equal(500m, gc.GetZljeList()[1].GetJsCommon().Je);
        }

        [Fact]
        public void DayWorkRowsTakeAPickedRcj()
        {
            var inserted = Run("jrgrcj", null, "insert", "2", "1").GetJrgList();
            Assert.Equal(new[] { "人工", "水泥 P42.5", "木工" }, inserted.Select(o => o.Mc));
            Assert.Equal(500m, inserted[1].GetJsCommon().Dj);
            var replaced = Run("jrgrcj", null, "replace", "2", "1").GetJrgList();
            Assert.Equal(("水泥 P42.5", 500m), (replaced[1].Mc, replaced[1].GetJsCommon().Dj));
        }

        [Fact]
        public void CompositionSettlementQuantityGivesItsContent()
        {
            ZaoJia_GcBase gc = Run("fz", null, "1", "1", "8");
            var dezc = gc.GetDezcDic()[1].Single();
            Assert.Equal((8m, "0.8"), (dezc.GetJsCommon().Sl, dezc.Sl_Jss));
        }

        [Fact]
        public void ContractAmountColumnFollowsTheContractFlag()
        {
            var output = new StringWriter();
            var stdout = System.Console.Out;
            System.Console.SetOut(output);
            try
            {
                Run("cols", null);
                string outside = TestProjects.CopyExample("qtxm/settlement.json");
                File.WriteAllText(outside, File.ReadAllText(outside).Replace("\"IsHtn\": true", "\"IsHtn\": false"));
                Run("cols", outside);
            }
            finally
            {
                System.Console.SetOut(stdout);
            }
            Assert.Equal(new[] { "Zjxx_Htje set True", "Zjxx_Htje set False" }, output.ToString().Split('\n').Where(l => l.StartsWith("Zjxx")).Select(l => l.Trim()));
        }
    }
}
