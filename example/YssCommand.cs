/*
 * Runs one budget-sheet job of the settlement or audit module on one unit and reports what
 * changed. It resolves the IYss service by the key "YsSh" for a budget-audit project, else "jssh",
 * and casts it to JsshYss. Before the job it attaches a CalculateRecorder and notes the undo
 * history's length. After the job it prints every bill and measure row's values and periods. It
 * then prints the undo steps the job added, with their change counts, and the calculations it
 * requested, and saves to args[2]. An unknown job returns 2 and saves nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface.Yss;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.ReplaceHt;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Yss;
using MonitoredUndo;

namespace Jssh.Example
{
    /// <summary>yss &lt;project.json&gt; &lt;out.json&gt; &lt;job&gt; &lt;unit GId&gt; …: a cell edit or menu command of the budget sheet in settlement or audit
    /// mode, on the service the host resolves by key ("jssh", "YsSh" for a budget audit); the project is written back.</summary>
    public static class YssCommand
    {
        public static int Run(string[] args)
        {
            GlobalZaoJia data = JsshHost.Open(args[1]);
            var cal = new CalculateRecorder();
            data.Project.Cal = cal;
            // The cast throws InvalidCastException if the service resolved for the key is not a
            // JsshYss.
            var yss = (JsshYss)SingletonHelper.GetSingle<IYss>(data.Project.IsYsSh() ? "YsSh" : "jssh");
            ZaoJia_GcBase gc = data.LstXmTree.Single(g => g.GId == args[4]);
            // Parses args[i] as a row Id and finds it among the unit's bill and measure rows;
            // Single throws on no match.
            ZaoJia_GC_Zhys Row(int i) => gc.GetFbfxAndCsxmList().Single(o => o.Id == int.Parse(args[i]));
            // Numbers are parsed with the invariant culture, so "1.5" reads the same on any
            // machine locale.
            decimal Num(int i) => decimal.Parse(args[i], CultureInfo.InvariantCulture);
            // Undo steps already in the history are skipped in the final report, so only this
            // job's steps are printed.
            int steps = UndoService.History.Count;
            Console.WriteLine("service " + yss.GetType().Name);
            switch (args[3])
            {
                case "canedit":
                    // Prints the two field-name arrays the service gives back for the row.
                    yss.CanEditQd(gc, Row(5), out string[] ys, out string[] js);
                    Console.WriteLine($"budget [{string.Join(", ", ys)}] settlement [{string.Join(", ", js)}]");
                    break;
                case "jsgs":
                    Console.WriteLine(yss.IsJsgsRight(args[5]));
                    break;
                case "zjsm":
                    Console.WriteLine(yss.SetZjSm(args[5]));
                    break;
                case "hj":
                    yss.EditHjForMainView(gc, Row(5), Num(6), Num(7));
                    break;
                case "sl":
                    yss.EditJsSlForMainView(gc, Row(5), "Sl", Num(6), Num(7));
                    break;
                case "fl":
                    yss.EditFlForView(gc, Row(5), Num(6), Num(7));
                    break;
                case "dj":
                    yss.EditZhdj(gc, Row(5), "Zhdj", Num(6), Num(7));
                    break;
                case "jsjc":
                    yss.EditJsjc(gc, Row(5), args[6], args[7]);
                    break;
                case "jstype":
                    // The row's JsType is set to args[7] before the service call, which then gets
                    // args[6] and args[7] as bytes.
                    Row(5).GetJsshCommon(gc).JsType = byte.Parse(args[7]);
                    yss.EditJsTypeForMainView(gc, Row(5), byte.Parse(args[6]), byte.Parse(args[7]));
                    break;
                case "fenqi":
                    // args[5] is an integer count; the flag is true only when args[6] is "gcl",
                    // and a missing args[6] gives false.
                    yss.ChangeFenQi(gc, true, args.ElementAtOrDefault(6) == "gcl", int.Parse(args[5]));
                    break;
                case "fqbl":
                    // The period is picked by its number Fq equal to args[6]; Single throws if
                    // none or several match.
                    var period = Row(5).GetJsshCommon(gc).LstFqGcl.Single(o => o.Fq == int.Parse(args[6]));
                    // The old rate is kept before the period is changed in place, so the service
                    // receives both values.
                    decimal oldBl = period.FqBl;
                    period.FqBl = Num(7);
                    // The last argument is the period number plus one: for args[6] = 2 it gets 3.
                    yss.EditFqGclMxFqBl(gc, Row(5), period, oldBl, Num(7), int.Parse(args[6]) + 1);
                    break;
                case "glht":
                    var target = data.LstXmTree.Single(g => g.GId == args[6]);
                    // Links the row to bill row args[7] of the unit whose GId is args[6].
                    yss.SetGlHtQd(gc, target, Row(5), target.GetFbfxList().Single(o => o.Id == int.Parse(args[7])));
                    break;
                case "cancelglht":
                    yss.CancelGlHtQd(gc, new List<ZaoJia_GC_Zhys> { Row(5) });
                    break;
                case "reuse":
                    var source = data.LstXmTree.Single(g => g.GId == args[5]);
                    // Reuses one bill row (Id args[6]) of unit args[5] in this unit, passing true
                    // and the integer args[7].
                    yss.ReuseQd(gc, source, new List<ZaoJia_GC_Zhys> { source.GetFbfxList().Single(o => o.Id == int.Parse(args[6])) }, true, int.Parse(args[7]));
                    break;
                case "replaceht":
                    var contract = JsshHost.Open(args[5]).LstXmTree.First(g => g.Lb == 3);
                    // The global singleton keys are switched to those for this project's state
                    // before IReplaceHt is resolved in the callback, and they stay switched for
                    // the rest of the run.
                    SingletonHelper.Keys = JsshHost.KeysFor(data.Project.GcState);
                    // The callback ignores its two arguments, replaces the amount table of this
                    // unit from the contract unit and returns true.
                    yss.ReplaceHt(gc, (to, from) => { SingletonHelper.GetSingle<IReplaceHt>().ReplaceZlje(contract, gc); return true; }, null, contract, gc);
                    break;
                case "submit":
                    yss.DataTransferZhys(gc, gc.GetFbfxAndCsxmList().ToList(), args[5]);
                    break;
                case "delzero":
                    // A result that is not a ReturnInfo prints "Statu " with nothing after it.
                    Console.WriteLine("Statu " + (yss.Fun(gc, gc.GcGuid, "PlDeleteGclZero", true, (byte)1, true) as Alvorio.ZaoJia.NetCore.InterfaceAndModel.Communication.ReturnInfo)?.Statu);
                    break;
                // actcal and shjd cast to YsshYss and throw InvalidCastException under any other
                // service; args[6] is passed negated and as given.
                case "actcal":
                    ((YsshYss)yss).EditActCal(gc, Row(5), "ActCal", !bool.Parse(args[6]), bool.Parse(args[6]));
                    break;
                case "shjd":
                    ((YsshYss)yss).ChangeShjd(gc.GcGuid, bool.Parse(args[5]));
                    Console.WriteLine("stage " + data.Project.GetShProjectState());
                    break;
                // Returns before printing and saving, so an unknown job leaves the file untouched.
                default:
                    Console.Error.WriteLine("unknown job " + args[3]);
                    return 2;
            }
            foreach (ZaoJia_GC_Zhys zhys in gc.GetFbfxAndCsxmList())
            {
                var v = zhys.GetJsshCommon(gc);
                // Each period prints as number, rate and result, e.g. "2:50%/120"; a null or empty
                // list prints nothing.
                string periods = v.LstFqGcl?.Count > 0 ? " periods " + string.Join(",", v.LstFqGcl.Select(o => $"{o.Fq}:{o.FqBl:0.##}%/{o.FqResult:0.##}")) : "";
                // Rows with no code (Bh) are printed by name.
                Console.WriteLine($"{zhys.Id} {zhys.Bh ?? zhys.Mc} Yssl {zhys.Yssl:0.##} | Sl {v.Sl:0.##} Dj {v.Dj:0.##} Hj {v.Hj:0.##} Fl {v.Fl:0.##} Jsjc {v.Jsjc} JsType {v.JsType} "
                    + $"BreakHj {v.IsBreakHjRelation} HtQdBh {v.HtQdBh}{periods}");
            }
            // Each new undo step prints as its description and its count of changes.
            Console.WriteLine("undo " + string.Join("; ", UndoService.History.Skip(steps).Select(o => $"{o.Description}({o.Changes.Count})"))
                + " | calc " + string.Join(",", cal.Requests.Select(o => o.Cal)));
            // Saved to args[2], so the input file is left as it was.
            IOFunctions_STD.GetInstance().SaveFile(data.Project.GcGuid, args[2], true);
            return 0;
        }
    }
}
