using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.JsPrintData;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.ShPrintData;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.YsshPrintData;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel;

namespace Jssh.Example
{
    /// <summary>print &lt;project.json&gt; &lt;data-set name&gt; [filters…]: the report engine's part. For each node of the project it asks the
    /// module's print-data classes (settlement, audit, budget audit) for the named data set through their GetData, as the report engine
    /// does, and prints the rows' key fields. A filter "Parent&gt;Child[:f1;f2]" declares a child band of the report (e.g. RcjhzBt&gt;AllRcj);
    /// "@GId" asks that node only.</summary>
    public static class PrintCommand
    {
        /// <summary>One class's answer for one node: null means the set is not served (not its kind of project, or not its set).</summary>
        public record Answer(ZaoJia_GcBase Gc, string By, object Data);

        public static int Run(string[] args)
        {
            List<Answer> answers = Ask(args[1], args[2], args.Skip(3).ToArray());
            foreach (Answer answer in answers.Where(a => a.Data != null))
            {
                Console.WriteLine($"{answer.Gc.GId} {answer.Gc.Mc} ({answer.By}):");
                foreach (object row in answer.Data as IEnumerable ?? new[] { answer.Data }) Print(row, "  ");
            }
            if (answers.All(a => a.Data == null))
            {
                Console.WriteLine($"null: no print-data class serves {args[2]} for this project");
                return 1;
            }
            return 0;
        }

        /// <summary>Opens the project, builds the report engine with its child bands and asks each class for the set, node by node.</summary>
        public static List<Answer> Ask(string path, string dataName, params string[] args)
        {
            GlobalZaoJia data = JsshHost.Open(path);
            var engine = new PrintData_STD();
            foreach (string band in args.Where(a => a.Contains('>')))
            {
                string[] parts = band.Split('>', ':');
                engine.ListReportSources.Add(new RepSourceRelation { ParentDataName = parts[0], DataName = parts[1], Filters = parts.ElementAtOrDefault(2) });
            }
            string[] filters = args.Where(a => !a.Contains('>') && !a.StartsWith('@')).ToArray();
            string node = args.FirstOrDefault(a => a.StartsWith('@'))?.Substring(1);
            var classes = new (string Name, Func<object[], object> GetData)[]
            {
                (nameof(JsPrintData_STD), new JsPrintData_STD().GetData),
                (nameof(ShPrintData_STD), new ShPrintData_STD().GetData),
                (nameof(YsshPrintData_STD), new YsshPrintData_STD().GetData),
            };
            engine.Providers.AddRange(classes.Select(c => c.GetData));
            var answers = new List<Answer>();
            foreach (ZaoJia_GcBase gc in data.LstXmTree.Where(g => node == null || g.GId == node))
            {
                engine.Gc = gc;
                engine.DicGcSource.Clear();
                foreach (var c in classes) answers.Add(new Answer(gc, c.Name, c.GetData(new object[] { gc, dataName, filters, null, engine })));
            }
            return answers;
        }

        private static readonly string[] Keys =
        {
            "Xh", "SameId", "SsId", "ShId", "Xmlb", "Bh", "SsBh", "ShBh", "FyBh", "Mc1", "Mc", "FyMc", "Zzj", "Yssl", "Sl", "Xxj", "Je", "Zhhj", "Hj", "XHj", "XHjCe",
            "Jsje", "JsJe", "JsZzj", "JsYssl", "JsSl", "JsZhhj", "JsHj", "JsLc", "JsLcbl", "QdGcl", "JsQdGcl", "RcjTzHj", "Dfzj", "Clzgf", "Zgj", "ZljeHj", "ZygczgHj", "Aqwm",
            "SsZzj", "ShZzj", "SsYssl", "ShYssl", "SsSl", "ShSl", "SsZhhj", "ShZhhj", "SsHj", "ShHj", "SsJsJe", "ShJsJe", "SsXHj", "ShXHj", "ZjJe", "ZjBl", "ZjSm",
            "Hjmc", "Bz2", "JrgHj",
        };

        /// <summary>A row's key fields that are set, and the rows of its child bands below it.</summary>
        private static void Print(object row, string indent)
        {
            var properties = row.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0).GroupBy(p => p.Name).Select(g => g.First()).ToList();
            var fields = Keys.Select(k => properties.FirstOrDefault(p => p.Name == k)).Where(p => p != null)
                .Select(p => (p.Name, Value: p.GetValue(row))).Where(f => f.Value != null && !(f.Value is string s && s.Length == 0) && !(f.Value is decimal d && d == 0))
                .Select(f => $"{f.Name}={(f.Value is decimal d ? d.ToString("0.####") : f.Value)}");
            Console.WriteLine(indent + string.Join(" ", fields));
            foreach (var band in properties.Where(p => p.PropertyType == typeof(object)))
            {
                if (band.GetValue(row) is IEnumerable rows and not string)
                {
                    Console.WriteLine($"{indent}  {band.Name}:");
                    foreach (object child in rows) Print(child, indent + "    ");
                }
            }
        }
    }
}
