/*
 * Runs one job of the project's gc-state service against a single node and saves the project back
 * to args[2]. The project is opened and its calculation engine is set up first. The service is
 * then resolved through the project and used as JsshGc, and the node is taken by the GId in
 * args[4]. args[3] names the job; each job reads its own arguments from args[5] on, either as row
 * Ids, numbers in invariant culture or plain strings, and prints what the service returns or the
 * data it changed. An unknown job returns 2 without saving.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Core.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc;

namespace Jssh.Example
{
    /// <summary>gc &lt;project.json&gt; &lt;out.json&gt; &lt;job&gt; &lt;unit GId&gt; …: a menu or grid action of the project-state service the host resolves
    /// for the project's kind (JsshGc settlement, ShGc audit, YsshGc budget audit), on one unit; the project is written back.</summary>
    public static class GcCommand
    {
        public static int Run(string[] args)
        {
            GlobalZaoJia data = JsshHost.Open(args[1]);
            // The engine is set up for the project before any job runs; the returned engine itself
            // is not kept here.
            HostCalculate.Create(data);
            // Every job calls through the JsshGc type, so the service resolved for this project's
            // kind must be a JsshGc.
            var fun = (JsshGc)data.Project.GetSingle<IGcStateFun>();
            string job = args[3];
            // With no args[4], or a GId not in the tree, the project node itself is the target.
            ZaoJia_GcBase gc = data.LstXmTree.FirstOrDefault(g => g.GId == args.ElementAtOrDefault(4)) ?? data.Project;
            // Rows are found by integer Id among the node's fbfx and csxm rows combined; Single
            // needs exactly one match.
            ZaoJia_GC_Zhys Row(int i) => gc.GetFbfxAndCsxmList().Single(o => o.Id == int.Parse(args[i]));
            // Numbers are parsed in invariant culture, so "1.5" always means one and a half
            // whatever the machine's locale.
            decimal Num(int i) => decimal.Parse(args[i], CultureInfo.InvariantCulture);
            Console.WriteLine("service " + fun.GetType().Name);
            switch (job)
            {
                case "grid":
                    // Category and code are optional; a missing argument is stored as null.
                    var dic = new Dictionary<string, object> { ["leibie"] = args.ElementAtOrDefault(7), ["bm"] = args.ElementAtOrDefault(8) };
                    Console.WriteLine(fun.GetDataGridPz(gc, args[5], args[6], dic));
                    break;
                case "desl":
                    fun.SetDeSl(gc, Row(5), Num(6), Num(7));
                    break;
                case "fq":
                    fun.SetDeSlForFqGcl(gc, Row(5), int.Parse(args[6]));
                    break;
                case "azfy":
                    // The recalculation returns the fee rows it touched, and each is printed with
                    // its dezc entries.
                    PrintDezc(gc, fun.ReCalFyDe_Azfy(gc, gc.GetFbfxAndCsxmList()));
                    break;
                case "cgjx":
                    Console.WriteLine("AutoCalCgjx " + fun.AutoCalCgjx(gc, Row(5)));
                    PrintDezc(gc, fun.ReCalFyDe_Cgjx(gc, gc.GetFbfxAndCsxmList()));
                    break;
                case "samercj":
                    // Opening the source project resets SingletonHelper.Keys to the source's kind,
                    // so the next line restores the keys for the target project's GcState.
                    var source = JsshHost.Open(args[5]).LstXmTree.Single(g => g.GId == args[6]);
                    SingletonHelper.Keys = JsshHost.KeysFor(data.Project.GcState);
                    GlobalZaoJia.SourceGcGuid = source.GcGuid;
                    // needDeal is passed by ref to every call, so entries added for one material
                    // are still there when the next is matched.
                    var needDeal = new Dictionary<ZaoJia_GC_Dezc, byte>();
                    foreach (ZaoJia_Rcj rcj in source.GetXmRcjList().ToList())
                    {
                        // The returned Id is looked up with Single in the target unit's material
                        // list, so it must name exactly one existing material.
                        int id = fun.GetSameRcjId(gc, gc.GetXmRcjList().ToList(), rcj, new List<ZaoJia_Rcj>(), null, ref needDeal);
                        Console.WriteLine($"{rcj.Id} {rcj.Bh} -> {id} {gc.GetXmRcjList().Single(o => o.Id == id).Bh}");
                    }
                    break;
                case "zj":
                    // This job works on the project's own material list, not the selected node's.
                    var zjRcj = data.Project.GetXmRcjList().Single(o => o.Id == int.Parse(args[5]));
                    // Two numbers come from args[6] and args[7], and three strings from args[8] to
                    // args[10]. The fourth and sixth slots are empty, and the nested flag is
                    // false.
                    var info = new Tuple<decimal, decimal, string, string, string, string, string, Tuple<bool>>(Num(6), Num(7), args[8], "", args[9], "", args[10], Tuple.Create(false));
                    // The two string transforms pass text unchanged and trimmed, respectively.
                    fun.ZjInfoToRcj(data.Project, new List<ZaoJia_Rcj> { zjRcj }, new Dictionary<int, Tuple<decimal, decimal, string, string, string, string, string, Tuple<bool>>> { [zjRcj.Id] = info }, s => s, s => s.Trim(), null);
                    // The printed result is period 1 of the material's project-level common data.
                    var period = zjRcj.GetJsDwgcCommon(data.Project).DicFqData[1];
                    Console.WriteLine($"Jsj {period.Jsj} {period.JsjJgly}");
                    break;
                case "cytc":
                    Console.WriteLine(fun.CytcEditEnding(gc, bool.Parse(args[5])).Msg);
                    break;
                case "rcjhj":
                    // Ids start at args[7]; with none, every summary row counts as visible.
                    var ids = args.Skip(7).Select(int.Parse).ToList();
                    var views = gc.GetJsshDwgcRcjhzMxList().Select(o => new ZaoJia_GC_Rcjhz_View { BaseData = o, Visible = ids.Count == 0 || ids.Contains(o.Id) })
                        .Where(o => o.Visible || gc.IsYsSh()).ToList();
                    var sums = new string[3];
                    // The three callbacks fill slots 0 to 2; a slot the service never sets stays
                    // null and prints as empty.
                    fun.RefreshRcjhzHj(gc, views, new RcjLeibie_View { BaseData = new RcjLeibie { Leibie = args[5], Bm = args[6] } },
                        new List<Action<string>> { s => sums[0] = s, s => sums[1] = s, s => sums[2] = s });
                    Console.WriteLine(string.Join(" | ", sums));
                    break;
                case "zycl":
                    fun.SetRcjIsZycl(gc);
                    foreach (ZaoJia_Rcj rcj in gc.GetJsshDwgcRcjhzMxList())
                        Console.WriteLine($"{rcj.Mc} IsTc {rcj.GetJsshDwgcCommon(gc).IsTc} Zycl {(rcj.DicIsZycl != null && rcj.DicIsZycl.TryGetValue(gc.GId, out bool zycl) ? zycl : "-")}");
                    break;
                case "qfbl":
                    // The Qfbl rows come from the node's untyped GcData and are passed with the
                    // project's IsDuoQuFei.
                    Console.WriteLine(string.Join(",", fun.GetQfbl(int.Parse(args[5]), ((IEnumerable<ZaoJia_GC_Qfbl>)gc.GcData(Alvorio.NetCore.Factory.EpDataType.ZaoJia_GC_Qfbl)).ToList(), data.IsDuoQuFei).Select(o => o.FyBh)));
                    break;
                case "remove":
                    Console.WriteLine(fun.JudgeRemove(gc.GetZljeList().Single(o => o.Id == int.Parse(args[5]))));
                    break;
                case "move":
                    // Every argument from args[5] on is a row Id; the index i maps each one to
                    // Row(5 + i).
                    bool canMove = fun.CanMoveYss(gc, args.Skip(5).Select((_, i) => Row(5 + i)).ToList(), "", out string moveMsg);
                    Console.WriteLine($"{canMove} {moveMsg}");
                    break;
                case "djgc":
                    var lines = new List<FuZhu_Jjcx>();
                    // The service appends the price-composition lines to the list passed in, and
                    // they are printed afterwards.
                    fun.InitFuZhuJjcx(gc, new ZaoJia_GC_Zhys_View { BaseData = Row(5) }, lines);
                    foreach (FuZhu_Jjcx line in lines) Console.WriteLine($"{line.Jjcx.FyBh} {line.Jjcx.FyMc} Dj {line.Dj} Hj {line.Hj}");
                    break;
                case "tojs":
                    fun.ChangeGcToJs(gc);
                    PrintRows(gc);
                    break;
                case "tosh":
                    fun.ChangeGcToSh(gc);
                    PrintRows(gc);
                    break;
                case "dx":
                    var dx = fun.CreateJsDxGc(data.Project.GcGuid, args[5], int.Parse(args[6]), int.Parse(args[7]));
                    // The tree listing after creation shows where the new node was placed.
                    Console.WriteLine($"{dx.GId} {dx.Mc} JsLx {dx.GetJsExpand().JsLx}; tree " + string.Join(",", data.LstXmTree.Select(g => g.GId)));
                    break;
                case "export":
                    // Nodes are chosen by the GIds from args[6] on and passed by GcGuid; args[5]
                    // goes to the export unchanged.
                    var chosen = data.LstXmTree.Where(g => args.Skip(6).Contains(g.GId)).Select(g => g.GcGuid).ToList();
                    Console.WriteLine("exported " + fun.ExportGcPl(data.Project.GcGuid, chosen, args[5]));
                    break;
                case "shyssl":
                    fun.SetYssl_ForZhys(Row(5), Num(6));
                    break;
                case "deldezc":
                    // The dezc is found under row Id args[5] by its own Id args[6], and stays held
                    // here so its quantity and state can be printed after the delete call.
                    var dezc = gc.GetDezcDic()[int.Parse(args[5])].Single(o => o.Id == int.Parse(args[6]));
                    Console.WriteLine($"kept {fun.DeleteDezc(gc, dezc)} Sl {dezc.GetShCommon().Sl} {dezc.GetShExpand().DbShState}");
                    break;
                case "sclb":
                    foreach (SclbMx mx in fun.LoadSclbMx(gc, gc.GetXmRcjList(), new List<string> { gc.GcGuid }))
                    {
                        // Each detail row is read from the "Sh" entry of its audit expand.
                        var sl = mx.ExpandModel.Get<Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand.SclbMxShExpand>().DataDictionary["Sh"];
                        Console.WriteLine($"{mx.Mc} {mx.Dw} Ss {sl.SsSl} Sd {sl.SdSl} Zj {sl.ZjSl}");
                    }
                    break;
                case "views":
                    foreach (string view in args.Skip(5))
                        Console.WriteLine(view + " " + string.Join(" ", new object[] { (byte)1, (byte)2, "YsSh" }.Select(k => SingletonHelper.GetSingle<ICheckViewVisibleWhenSwitchGc>(k).IsShow(gc, view))));
                    break;
                default:
                    Console.Error.WriteLine("unknown job " + job);
                    return 2;
            }
            // Saving happens only after a known job has run.
            IOFunctions_STD.GetInstance().SaveFile(data.Project.GcGuid, args[2], true);
            return 0;
        }

        private static void PrintDezc(ZaoJia_GcBase gc, IEnumerable<ZaoJia_GC_Zhys> feeRows)
        {
            foreach (ZaoJia_GC_Zhys fee in feeRows)
                Console.WriteLine(fee.Bh + ": " + string.Join(", ", gc.GetDezcDic()[fee.Id].Select(o => $"rcj {o.RcjId} of {o.Ysid_Base} Sl {o.Sl}")));
        }

        private static void PrintRows(ZaoJia_GcBase gc)
        {
            // Used after tojs and tosh, so the node's new GcState and the rows' converted
            // quantities and prices show together.
            Console.WriteLine($"GcState {gc.GcState} IsHt {gc.IsHt()}");
            foreach (ZaoJia_GC_Zhys zhys in gc.GetFbfxAndCsxmList())
                Console.WriteLine($"{zhys.Bh} Yssl {zhys.Yssl} Sl {zhys.GetJsshCommon(gc).Sl} Dj {zhys.GetJsshCommon(gc).Dj}");
        }
    }
}
