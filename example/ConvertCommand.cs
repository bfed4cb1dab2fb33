/*
 * Converts a project file from one kind to another, as chosen by args[1], and writes the result to
 * args[3]. "ss2js" and "ss2ys" open the input through JsshHost, hand it to the save service, and
 * return 0 or 1 depending on its boolean result. Every other kind opens the input through the save
 * service's OpenFile. It then attaches a fresh CalculateRecorder as the project's Cal and also
 * publishes it in LastEngine. After the conversion it prints the resulting tree with each row's
 * Js, Ss and Sh copies and the recorded calculations, then saves the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand.Options;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.YsToJs;

namespace Jssh.Example
{
    /// <summary>convert &lt;kind&gt; &lt;in.json&gt; &lt;out.json&gt;: a file conversion as the host's Save As menu runs it.</summary>
    public static class ConvertCommand
    {
        /// <summary>The engine of the last conversion: the calculations it requested.</summary>
        public static CalculateRecorder LastEngine { get; private set; }

        public static int Run(string[] args)
        {
            // Services must be registered before IJsshSave is resolved; Start does nothing on a
            // second call.
            JsshHost.Start();
            var save = SingletonHelper.GetSingle<IJsshSave>();
            string kind = args[1], input = args[2], output = args[3];
            if (kind == "ss2js" || kind == "ss2ys")
            {
                ZaoJia_Project sh = JsshHost.Open(input).Project;
                bool done = kind == "ss2js" ? save.SsSaveAsJs(sh, output) : save.SsSaveAsYs(sh, output);
                // A false result prints the second message and the command exits with 1 without
                // writing anything further.
                Console.WriteLine(done ? "saved " + output : "no submitted copy (js.EJS11) beside the project");
                return done ? 0 : 1;
            }
            ZaoJia_Project project = save.OpenFile(input, out _);
            // The recorder is attached before the conversion runs, so every calculation the
            // conversion requests through project.Cal is captured for the final listing.
            var engine = LastEngine = new CalculateRecorder();
            project.Cal = engine;
            // An unknown kind throws ArgumentException before anything is printed or saved.
            ZaoJia_Project result = kind switch
            {
                "ys2js" => save.YsSaveAsJs(project),
                "ys2js-import" => SingletonHelper.GetSingle<YsToJsProjectImport>().YsSaveAsJs(project, true, true),
                "ys2sh" => save.YsSaveAsSh(project, false, JsDataToShOptions.SsAndSh),
                "js2sh" => save.JsSaveAsSh(project),
                "js2ss" => save.JsSaveAsSs(project),
                "js2shonly" => save.JsSaveAsShWithoutSs(project),
                "sh2js" => save.ShSaveAsJs(project, false, true),
                "sh2ys" => save.ShSaveAsYs(project, true),
                "djsh" => save.SaveAsDjSh(project),
                "ysdx2shdx" => DxToSh(save, project),
                _ => throw new ArgumentException("unknown kind " + kind),
            };
            // The printed tree is the one registered under the result's GcGuid; for "ysdx2shdx"
            // the result is the input project itself.
            Print(GlobalZaoJia.ZaoJiaData[result.GcGuid], engine);
            save.SaveAsFile(result, output, true, true);
            return 0;
        }

        /// <summary>The budget's single projects (单项) each brought to audit.</summary>
        private static ZaoJia_Project DxToSh(IJsshSave save, ZaoJia_Project project)
        {
            // ToList snapshots the Lb 2 nodes before any conversion, so changes to the node list
            // during YsDxToShDx do not disturb the loop.
            foreach (ZaoJia_GcBase dx in project.GetProjectGcList().Where(g => g.Lb == 2).ToList()) save.YsDxToShDx(dx);
            return project;
        }

        private static void Print(GlobalZaoJia data, CalculateRecorder engine)
        {
            foreach (ZaoJia_GcBase gc in data.LstXmTree)
            {
                Console.WriteLine($"node {gc.GId} Lb {gc.Lb} {gc.Mc} GcState {gc.GcState}");
                foreach (var zhys in (IList<ZaoJia_GC_Zhys>)gc.GcData(EpDataType.ZaoJia_GC_Zhys))
                {
                    // A missing copy yields an empty string, so a row shows only the Js, Ss or Sh
                    // copies it actually has.
                    string Copy(string name, ZhysJsCommonView c) => c == null ? "" : $" {name} Sl {c.Sl} Dj {c.Dj}";
                    Console.WriteLine($"  {zhys.Bh} Yssl {zhys.Yssl} Zhdj {zhys.Zhdj}"
                        + Copy("Js", View(zhys, "ZhysJsExpand", "Js")) + Copy("Ss", View(zhys, "ZhysShExpand", "Ss")) + Copy("Sh", View(zhys, "ZhysShExpand", "Sh")));
                }
            }
            // Lists the Cal value of each recorded request, in the order the recorder holds them.
            Console.WriteLine("calculations: " + string.Join(", ", engine.Requests.Select(r => r.Cal)));
        }

        private record ZhysJsCommonView(decimal Sl, decimal Dj);

        private static ZhysJsCommonView View(ZaoJia_GC_Zhys zhys, string expandKey, string key)
        {
            // A row without the named expand returns null before its expand is read.
            if (!zhys.ExpandModel.ContainsKey(expandKey)) return null;
            // "ZhysJsExpand" reads the Js expand's dictionary and any other name reads the Sh
            // expand's. The key selects the copy, for example "Ss" or "Sh" in the audit expand.
            var common = expandKey == "ZhysJsExpand"
                ? (zhys.GetJsExpand().DataDictionary.TryGetValue(key, out var js) ? js : null)
                : (zhys.GetShExpand().DataDictionary.TryGetValue(key, out var sh) ? sh : null);
            return common == null ? null : new ZhysJsCommonView(common.Sl, common.Dj);
        }
    }
}
