/*
 * Opens a project file, finds one unit by its GId and runs one rcj job on it: list the rows of a
 * tab, edit one field, set periods, or cancel price adjustment. A CalculateRecorder is attached to
 * the project first, so that the calculations each job requests can be counted. Every job except
 * "tab" then prints each rcj of the unit's summary with its settlement values and per-period
 * prices. It prints the count of recorded calculations and saves the project back to its own file
 * path. An unknown job falls through to the same printing and saving.
 */
using System;
using System.Linq;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;

namespace Jssh.Example
{
    /// <summary>rcj &lt;project.json&gt; &lt;unit GId&gt; tab &lt;bm&gt; | edit &lt;rcj Id&gt; &lt;property&gt; &lt;value&gt; [periods] | fq &lt;count&gt; &lt;rcj Id&gt;… | canceltc &lt;rcj Id&gt;…</summary>
    public static class RcjCommand
    {
        public static int Run(string[] args)
        {
            // args[1] is the project file and args[2] the unit's GId; Single throws unless exactly
            // one tree node has that GId.
            GlobalZaoJia data = JsshHost.Open(args[1]);
            var cal = new CalculateRecorder();
            data.Project.Cal = cal;
            ZaoJia_GcBase unit = data.LstXmTree.Single(g => g.GId == args[2]);
            var rules = SingletonHelper.GetSingle<IJsshRcj>();
            var edits = SingletonHelper.GetSingle<IJsshRcjViewHelpers>();
            // Looks an rcj up by the text form of its Id among the unit's rcj; Single throws when
            // the id matches none or several.
            ZaoJia_Rcj Rcj(string id) => unit.GetXmRcjList().Single(r => r.Id.ToString() == id);
            switch (args[3])
            {
                case "tab":
                    // the tree's base filter: the rcj of the unit's summary
                    var rows = unit.GetJsshDwgcRcjhzMxList();
                    var filter = rules.GetRcjFilterFunc(unit, args[4], rows.Contains);
                    // The tab job only lists rows and returns here, so nothing is printed after it
                    // or saved.
                    foreach (ZaoJia_Rcj rcj in rows.Where(filter)) Console.WriteLine($"{rcj.Id} {rcj.Mc}");
                    return 0;
                case "edit":
                    ZaoJia_Rcj edited = Rcj(args[4]);
                    // The new value keeps the narrowest type that parses: "true" becomes a bool,
                    // "12.5" a decimal (current culture), and anything else stays a string.
                    object value = bool.TryParse(args[6], out bool b) ? b : decimal.TryParse(args[6], out decimal d) ? d : args[6];
                    var common = edits.GetEditRcjCommon(unit, edited).First();
                    // The old value is read by reflection from the first values object of the rcj;
                    // an unknown property name gives null instead of throwing.
                    object old = common.GetType().GetProperty(args[5])?.GetValue(common);
                    // With no args[7] the edit applies to period "1"; the undo text is "编辑" plus
                    // the property name.
                    edits.JsshRcjJsEdit(unit, edited, args.ElementAtOrDefault(7) ?? "1", args[5], old, value, "编辑" + args[5]);
                    break;
                case "fq":
                    // args[4] is the period count and every argument after it is an rcj Id.
                    edits.SetRcjFq(unit, args.Skip(5).Select(Rcj).ToList(), int.Parse(args[4]));
                    break;
                case "canceltc":
                    edits.CancelTc(unit, args.Skip(4).Select(Rcj).ToList());
                    break;
            }
            foreach (ZaoJia_Rcj rcj in unit.GetJsshDwgcRcjhzMxList())
            {
                var c = rcj.GetJsshDwgcCommon(unit);
                Console.WriteLine($"{rcj.Id} {rcj.Mc}: Jqj {c.Jqj} HsJqj {c.HsJqj} {c.JqjJgly} IsTc {c.IsTc} periods "
                    + string.Join(" ", c.DicFqData.Select(p => $"{p.Key}:{p.Value.Jsj}/{p.Value.HsJsj}")));
            }
            Console.WriteLine($"calculations {cal.Requests.Count}");
            // The project is written over its own FilePath.
            IOFunctions_STD.GetInstance().SaveFile(data.Project.GcGuid, data.Project.FilePath, false);
            return 0;
        }
    }
}
