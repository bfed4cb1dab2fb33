/*
 * Runs one compare-audit step between a submitted project (args[2]) and an audited project
 * (args[3]). args[1] chooses the step: project-wide unit pairing, re-matching one unit, pairing
 * two bill rows, re-matching a row's dezc, or setting a row's ZcSb. Every step then prints each
 * audited Lb 3 unit with its state and each bill row's audited and submitted quantities, and saves
 * the audited project to args[4]. The contrast object is created once over both projects and
 * shared by the unit, pair and zcsb steps. Unit GIds come from args[5] (submitted) and args[6]
 * (audited); bill codes start at args[7].
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Interfaces;

namespace Jssh.Example
{
    /// <summary>compare project|unit|pair|dezc|zcsb &lt;ss.json&gt; &lt;sh.json&gt; &lt;out.json&gt; …: the compare audit (对比审核) of a submitted
    /// and an audited project, as the host's wizard and contrast view run it; the audited project is saved as out.json.</summary>
    public static class CompareCommand
    {
        private static void PrintDezc(ZaoJia_GcBase gc, string deBh)
        {
            // First throws if no fbfx row has this bill code. The dezc list is looked up under
            // that row's Id, and each material name under the dezc's RcjId.
            var de = gc.GetFbfxList().First(o => o.Bh == deBh);
            var rcj = gc.GetXmRcjDic();
            foreach (ZaoJia_GC_Dezc dezc in gc.GetDezcDic()[de.Id])
            {
                Console.WriteLine($"  dezc {rcj[dezc.RcjId].Mc} Sl {dezc.Sl} {dezc.GetShExpand().GetCurrentDbShState()}");
            }
        }

        /// <summary>The host's bill-item key: the bill code.</summary>
        public class BhQdMatchHelper : IQdMatchHelper
        {
            /// <summary>
            /// Rows are matched by bill code alone; a null row gives a null key.
            /// </summary>
            public string GetQdMatchKey(ZaoJia_GC_Zhys qd) => qd?.Bh;
        }

        public static int Run(string[] args)
        {
            // The audited project is opened second, so SingletonHelper.Keys end up set for the
            // audited project's GcState, and every service resolved below follows that kind.
            ZaoJia_Project ss = JsshHost.Open(args[2]).Project;
            GlobalZaoJia shData = JsshHost.Open(args[3]);
            ZaoJia_Project sh = shData.Project;
            // Single requires exactly one node with the GId, while Row takes the first fbfx row
            // with the bill code, so duplicate codes resolve to the earliest row.
            ZaoJia_GcBase Unit(ZaoJia_Project p, string gid) => p.GetProjectGcList().Single(g => g.GId == gid);
            ZaoJia_GC_Zhys Row(ZaoJia_GcBase gc, string bh) => gc.GetFbfxList().First(o => o.Bh == bh);
            var qdKey = new BhQdMatchHelper();
            IReplaceSsData contrast = SingletonHelper.GetSingle<IContrastMatch>().GetInstance(ss, sh);
            switch (args[1])
            {
                case "project":
                    // args[5] is optional here; when absent, null is passed as the first argument
                    // to the data-set helper factory.
                    var helper = SingletonHelper.GetSingle<IJsshSave>().CreateDbShDataSetHelpers(args.ElementAtOrDefault(5), ss, sh);
                    var ssUnits = ss.GetProjectGcList().Where(g => g.Lb == 3).ToList();
                    var shUnits = sh.GetProjectGcList().Where(g => g.Lb == 3).ToList();
                    foreach (ZaoJia_GcBase shUnit in shUnits)
                    {
                        // Units are paired by name (Mc). An audited unit with no same-named
                        // submitted unit is passed a null submitted GId and position 0.
                        helper.SetData(ssUnits.FirstOrDefault(g => g.Mc == shUnit.Mc)?.GId, shUnit.GId, 0, qdKey);
                    }
                    foreach (ZaoJia_GcBase ssUnit in ssUnits.Where(g => shUnits.All(s => s.Mc != g.Mc)))
                    {
                        // Submitted units with no same-named audited unit are passed a null
                        // audited GId and their position in the submitted project's node list.
                        helper.SetData(ssUnit.GId, null, ss.GetProjectGcList().IndexOf(ssUnit), qdKey);
                    }
                    // Parent ids are reset only after every pairing has been set.
                    helper.ResetProjectParentId(sh);
                    break;
                case "unit":
                    contrast.GcMatchedCallback(Unit(ss, args[5]), Unit(sh, args[6]), qdKey);
                    break;
                case "pair":
                    ZaoJia_GcBase ssGc = Unit(ss, args[5]), shGc = Unit(sh, args[6]);
                    ZaoJia_GC_Zhys shQd = Row(shGc, args[8]), ssQd = Row(ssGc, args[7]);
                    // This finds another audited row, not shQd itself, whose DbShSsId already
                    // points at the submitted row; it is null when there is none. The callback
                    // receives it as a separate argument alongside the new pair.
                    var old = shGc.GetFbfxList().FirstOrDefault(o => o != shQd && o.GetSsCommon().DbShSsId == ssQd.Id);
                    // The match callback runs inside ReplaceSsData for the audited unit; its true
                    // return is what the wrapper receives.
                    SingletonHelper.GetSingle<IContrastMatchHelp>().ReplaceSsData(shGc, () =>
                    {
                        contrast.FbfxQdMatchedCallback(ssGc, shGc, ssQd, shQd, old);
                        return true;
                    });
                    break;
                case "dezc":
                    // The row is looked up by code in the submitted unit, and PrintDezc then looks
                    // up the same code in the audited unit.
                    new DbShCommonHelpers(ss, sh).ReMatchDezc(Unit(ss, args[5]), Unit(sh, args[6]), Row(Unit(ss, args[5]), args[7]));
                    PrintDezc(Unit(sh, args[6]), args[7]);
                    break;
                case "zcsb":
                    // ZcSb is set on the audited unit's row with code args[7], through the edit
                    // helper built for this pair of units.
                    contrast.GetDwgcEditHelper(Unit(ss, args[5]), Unit(sh, args[6])).FbfxMatchHelper.DeMatchHelpers.SetZcSb(Row(Unit(sh, args[6]), args[7]));
                    break;
            }
            foreach (ZaoJia_GcBase gc in sh.GetProjectGcList().Where(g => g.Lb == 3))
            {
                Console.WriteLine($"unit {gc.GId} {gc.Mc} {gc.GetShExpand().GetCurrentDbShState()}");
                foreach (ZaoJia_GC_Zhys zhys in gc.GetFbfxList())
                {
                    Console.WriteLine($"  {zhys.Bh} {zhys.GetShExpand().GetCurrentDbShState()} Sh {zhys.GetShCommon().Sl} Ss {zhys.GetSsCommon().Sl}");
                }
            }
            IOFunctions_STD.GetInstance().SaveFile(sh.GcGuid, args[4], true);
            return 0;
        }
    }
}
