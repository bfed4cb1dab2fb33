/*
 * Dispatches the command line. Services are registered once up front, and the first argument picks
 * a command. "io" and "config" are handled here directly. Every other known name is handed to its
 * command class with the full argument array, including the command name; six names share
 * EditCommand, which tells them apart by args[0]. A missing or unknown command prints the usage
 * line to standard error and returns 2.
 */
using System;
using System.Linq;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Settings;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.YsshInterfaces;

namespace Jssh.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            JsshHost.Start();
            // FirstOrDefault gives null for an empty command line, which falls to the usage
            // branch.
            switch (args.FirstOrDefault())
            {
                case "io":
                    GlobalZaoJia data = JsshHost.Open(args[1]);
                    // The IO service is resolved with the project's GcState as key, so settlement
                    // and audit files each get their own service.
                    IIOService io = SingletonHelper.GetSingle<IIOService>(data.Project.GcState);
                    Console.WriteLine("files: " + string.Join(", ", io.FilePath_Expand(data)));
                    Console.WriteLine("dirs: " + string.Join(", ", io.DirPath_Expand(data)));
                    Console.WriteLine("ShLevel: " + io.ShLevel(data));
                    return 0;
                case "config":
                    var jssh = SingletonHelper.GetSingle<IJsshIO>();
                    var yssh = SingletonHelper.GetSingle<IYsshIO>();
                    // All reads run before the listings below, which print from the global
                    // settings and from jssh.LstDwhzFlags.
                    jssh.ReadUI_Col(); jssh.ReadGchz(); jssh.ReadBasicInfoExpand(); jssh.ReadJjcxColumns(); jssh.ReadConfig();
                    yssh.ReadUI_Col(); yssh.ReadConfig();
                    foreach (var ui in GlobalZaoJia.gSet.UI.HiddenCols)
                        Console.WriteLine($"hidden {ui.Key}: " + string.Join("; ", ui.Value.Where(g => g.Value.Count > 0).Select(g => g.Key + "=" + string.Join(",", g.Value))));
                    foreach (var flags in jssh.LstDwhzFlags)
                        Console.WriteLine($"summary {flags.Key}: " + string.Join(", ", flags.Value.Select(f => f.Markup + "→" + f.Hzzd)));
                    foreach (var info in GlobalZaoJia.gSet.SoftInfo.BasicInfoExpand) Console.WriteLine($"info {info.Key}={info.Value}");
                    Console.WriteLine("jjcx columns: " + string.Join(", ", GlobalZaoJia_Expand.gSet.JjcxColumnsList.Select(c => c.Bm)));
                    var ex = GlobalZaoJia_Expand.gSet.UI;
                    // Only the sizes of the three item dictionaries are printed, one per project
                    // kind.
                    Console.WriteLine($"gcxx Js {ex.DicGcxxItem_UI_Js.Count}, Jssh {ex.DicGcxxItem_UI_Jssh.Count}, Yssh {ex.DicGcxxItem_UI_Yssh.Count}");
                    return 0;
                case "rcj":
                    return RcjCommand.Run(args);
                case "convert":
                    return ConvertCommand.Run(args);
                case "compare":
                    return CompareCommand.Run(args);
                case "replace":
                    return ReplaceCommand.Run(args);
                case "calc":
                    return CalcCommand.Run(args);
                case "gc":
                    return GcCommand.Run(args);
                case "print":
                    return PrintCommand.Run(args);
                case "yss":
                    return YssCommand.Run(args);
                case "edit":
                case "template":
                case "jrgrcj":
                case "fz":
                case "cols":
                case "gchz":
                    // The command name stays in args[0], so EditCommand receives the same array
                    // and can branch on it.
                    return EditCommand.Run(args);
                default:
                    // Usage goes to standard error and the process returns 2, the same code
                    // GcCommand uses for an unknown job.
                    Console.Error.WriteLine("usage: io <project.json> | config | rcj <project.json> <unit GId> tab|edit|fq|canceltc … | convert <kind> <in.json> <out.json> | compare project|unit|pair|dezc <ss.json> <sh.json> <out.json> … | replace zlje|zygczgj|jrg|zcbfwf|spxcqz|qtxm|qd|qdzj|de|samede <audit.json> <contract.json> <out.json> [bh [bh]] | calc <project.json> <out.json> [ys] | gc <project.json> <out.json> <job> <unit GId> … | print <project.json> <data-set> [filters…] | yss <project.json> <out.json> <job> <unit GId> … | edit|template|jrgrcj|fz|gchz|cols <project.json> <out.json> …");
                    return 2;
            }
        }
    }
}
