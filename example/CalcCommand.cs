/*
 * Opens a project, calculates it with one engine and prints the per-node results. A fourth
 * argument of "ys" picks YsEngine, configured from the project's IsJs. Any other value, or none,
 * uses the host's engine from HostCalculate.Create. The engine is bound to the project first. Each
 * Lb 3 unit then gets CalAll, and SumXmTree runs once after every unit is done. Only then is each
 * tree node printed and the project saved to args[2], so the printed totals already include the
 * summed values.
 */
using System;
using System.Collections;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Calculate;

namespace Jssh.Example
{
    /// <summary>calc &lt;project.json&gt; &lt;out.json&gt; [ys]: each unit calculated by the project's composite engine as the host runs it
    /// (ys: by the budget-side engine alone, which prices only the contract-external rows), then the project tree summed.</summary>
    public static class CalcCommand
    {
        public static int Run(string[] args)
        {
            GlobalZaoJia data = JsshHost.Open(args[1]);
            // ElementAtOrDefault returns null when there is no fourth argument, so "calc a b"
            // falls through to the host engine instead of throwing.
            ICalculate cal = args.ElementAtOrDefault(3) == "ys" ? new YsEngine(data.Project.IsJs() ? new JsCalYsConfig() : new ShCalYsConfig()) : HostCalculate.Create(data);
            // The engine has to know the project before any unit is calculated, because CalAll
            // receives only a unit's GcGuid.
            cal.SetProjectData(data.Project.GcGuid);
            // Only Lb 3 nodes are calculated directly; higher nodes get their figures from
            // SumXmTree.
            foreach (ZaoJia_GcBase unit in data.LstXmTree.Where(g => g.Lb == 3)) cal.CalAll(unit.GcGuid);
            // This runs after the loop so every unit's fresh result is included in the sums.
            cal.SumXmTree();
            foreach (ZaoJia_GcBase gc in data.LstXmTree) Print(gc);
            IOFunctions_STD.GetInstance().SaveFile(data.Project.GcGuid, args[2], true);
            return 0;
        }

        /// <summary>
        /// Totals and Values both choose the Js or Sh common object by the node's IsJs, so a node's
        /// totals and rows always come from the same side.
        /// </summary>
        private static GcJsCommon Totals(ZaoJia_GcBase gc) => gc.IsJs() ? gc.GetJsCommon() : gc.GetShCommon();

        private static ZhysJsCommon Values(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys) => gc.IsJs() ? zhys.GetJsCommon() : zhys.GetShCommon();

        private static void Print(ZaoJia_GcBase gc)
        {
            var t = Totals(gc);
            Console.WriteLine($"{gc.GId} {gc.Mc} Zzj {t.Zzj} Fbfx {t.JeWithoutRcjTz.FbfxHj} Csxm {t.JeWithoutRcjTz.CsxmHj} Hj {t.JeWithoutRcjTz.Hj} gc.Zzj {gc.Zzj}");
            // Nodes other than Lb 3 print only their totals line; rows, materials and material
            // rows belong to units.
            if (gc.Lb != 3) return;
            foreach (ZaoJia_GC_Zhys zhys in gc.GetFbfxList().Concat(gc.GetCsxmList()))
            {
                var v = Values(gc, zhys);
                // Only rows with ZhysLb 1 that have an entry under their Id in the dezc dictionary
                // get a " content" suffix. For example, two dezc entries with Hl 1 and 0.5 give "
                // content 1,0.5". All other rows get an empty string.
                var hl = zhys.ZhysLb == 1 && gc.GetDezcDic().TryGetValue(zhys.Id, out var qdDezc) ? " content " + string.Join(",", qdDezc.Select(o => gc.IsJs() ? o.GetJsCommon().Hl : o.GetShCommon().Hl)) : "";
                Console.WriteLine($"  {zhys.Bh ?? zhys.Mc} Sl {v.Sl} Dj {v.Dj} Hj {v.Hj}{hl}");
            }
            // Materials are listed only if their common object holds an entry for this unit's GId
            // in DwgcRcjDictionary, so materials belonging to other units are skipped.
            foreach (ZaoJia_Rcj rcj in gc.GetXmRcjList().Where(o => (gc.IsJs() ? o.GetJsCommon() : o.GetShCommon()).DwgcRcjDictionary.ContainsKey(gc.GId)))
            {
                var r = gc.IsJs() ? rcj.GetJsDwgcCommon(gc) : rcj.GetShDwgcCommon(gc);
                Console.WriteLine($"  rcj {rcj.Mc} Sl {r.Sl} Fbfx {r.FbfxSl} Csxm {r.CsxmSl} use {r.IsUse}/{r.IsFbfxUse}/{r.IsCsxmUse} periods " + string.Join(",", r.DicFqData.Select(o => $"{o.Key}:{o.Value.Sl}")));
            }
            // GcData returns an untyped object, so both collections are cast to IEnumerable and
            // read as ZaoJia_GC_Zbcl, giving one sequence of Zbcl rows followed by Cecl rows.
            foreach (var row in ((IEnumerable)gc.GcData(EpDataType.GcZbcl)).Cast<ZaoJia_GC_Zbcl>().Concat(((IEnumerable)gc.GcData(EpDataType.GcCecl)).Cast<ZaoJia_GC_Zbcl>()))
            {
                // The two kinds are told apart by runtime type; only a ZaoJia_GC_Cecl row also
                // shows Qz_B.
                Console.WriteLine($"  {(row is ZaoJia_GC_Cecl c ? "cecl Qz_B " + c.Qz_B : "zbcl")} material {row.RcjId} Sl {row.Sl}");
            }
        }
    }
}
