/*
 * Runs one command on a project file and saves it: opens args[1], installs a CalculateRecorder as
 * the project's calculator, works on the first tree node with Lb 3, dispatches on args[0], then
 * prints the touched rows, the new undo steps and the calculation requests, and writes the project
 * to args[2]. Grid edits replay the grid's sequence through services found by reflection: CanEdit_
 * reports the bound columns, the cell is written, a check may refuse and roll back, and only
 * accepted values reach the edit-ended handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Settings;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.Container;
using Alvorio.ZaoJia.NetCore.WPF.Jssh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using MonitoredUndo;

namespace Jssh.Example
{
    /// <summary>The grids of other items, day work, quota compositions and columns, as the host's grid calls their handlers, on the first unit:
    /// edit &lt;project&gt; &lt;out&gt; zlje|qtxm|jrg|zcbfwf|zygczgj|spxcqz &lt;row Id&gt; &lt;property&gt; &lt;value&gt;;
    /// template &lt;project&gt; &lt;out&gt; zlje|qtxm|jrg|zcbfwf|zygczgj|spxcqz &lt;template project&gt; &lt;qfid&gt;;
    /// jrgrcj &lt;project&gt; &lt;out&gt; insert|replace &lt;day-work row Id&gt; &lt;rcj Id&gt;; fz &lt;project&gt; &lt;out&gt; &lt;quota Id&gt; &lt;composition Id&gt; &lt;settlement quantity&gt;;
    /// gchz &lt;project&gt; &lt;out&gt; edit &lt;row Id&gt; &lt;property&gt; &lt;value&gt; | delete &lt;row Id&gt;… | template &lt;template project&gt; &lt;qfid&gt; | tc true|false; cols &lt;project&gt; &lt;out&gt;.</summary>
    public static class EditCommand
    {
        /// <summary>
        /// Maps the table word in args[3] to three things: the service interface searched by method
        /// name, the EpDataType that gc.GcData lists rows for, and the prefix Common builds expand
        /// keys from. An unknown word throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, (Type Service, EpDataType Table, string Name)> Tables = new Dictionary<string, (Type, EpDataType, string)>
        {
            ["qtxm"] = (typeof(IJsshQtxm), EpDataType.ZaoJia_GC_Qtxm, "Qtxm"),
            ["zlje"] = (typeof(IJsshZlje), EpDataType.ZaoJia_GC_Zlje, "Zlje"),
            ["zygczgj"] = (typeof(IJsshZygczgj), EpDataType.ZaoJia_GC_Zygczg, "Zygczgj"),
            ["jrg"] = (typeof(IJsshJrg), EpDataType.ZaoJia_GC_Jrg, "Jrg"),
            ["zcbfwf"] = (typeof(IJsshZcbfwf), EpDataType.ZaoJia_GC_Zcbfwf, "Zcbfwf"),
            ["spxcqz"] = (typeof(IJsshSpxcqz), EpDataType.ZaoJia_GC_Spxcqz, "Spxcqz"),
        };

        /// <summary>A row's settlement (or audited) values: its module expand's Js (or Sh) copy.</summary>
        public static object Common(ZaoJia_GcBase gc, object row, string name)
        {
            // For name Qtxm, a Js unit reads QtxmJsExpand under key Js, and any other unit reads
            // QtxmShExpand under key Sh.
            var expand = ((Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.Expand.IExpandModel)row).ExpandModel[name + (gc.IsJs() ? "JsExpand" : "ShExpand")];
            var dictionary = (IDictionary)expand.GetType().GetProperty("DataDictionary").GetValue(expand);
            string key = gc.IsJs() ? "Js" : "Sh";
            // A missing entry is created from the expand base type's first generic argument and
            // stored, so a caller's later SetValue lands in the dictionary.
            if (!dictionary.Contains(key)) dictionary[key] = Activator.CreateInstance(expand.GetType().BaseType.GetGenericArguments()[0]);
            return dictionary[key];
        }

        /// <summary>
        /// Resolves the implementation under the current SingletonHelper.Keys and invokes the named
        /// method on it by reflection.
        /// </summary>
        private static object Call(Type service, string method, params object[] args)
        {
            var impl = SingletonHelper.GetSingle(service, SingletonHelper.Keys);
            return service.GetMethod(method).Invoke(impl, args);
        }

        public static int Run(string[] args)
        {
            GlobalZaoJia data = JsshHost.Open(args[1]);
            // Requests made through the project's Cal are counted in cal.Requests and printed at
            // the end.
            var cal = new CalculateRecorder();
            data.Project.Cal = cal;
            // First throws when no tree node has Lb 3.
            ZaoJia_GcBase gc = data.LstXmTree.First(g => g.Lb == 3);
            // Snapshot, so the printed undo count covers only the steps this command adds.
            int steps = UndoService.History.Count;
            switch (args[0])
            {
                case "edit":
                {
                    var (service, table, name) = Tables[args[3]];
                    // First throws when no row of the table has that Id.
                    object row = ((IEnumerable)gc.GcData(table)).Cast<IData>().First(o => o.Id == int.Parse(args[4]));
                    string prop = args[5];
                    object common = Common(gc, row, name);
                    var property = common.GetType().GetProperty(prop);
                    object oldValue = property.GetValue(common);
                    // Non-string values are converted with the invariant culture, so 12.5 parses
                    // the same on any machine culture.
                    object newValue = property.PropertyType == typeof(string) ? args[6] : Convert.ChangeType(args[6], property.PropertyType, CultureInfo.InvariantCulture);
                    var canEdit = service.GetMethods().First(m => m.Name.StartsWith("CanEdit_"));
                    // The two null slots receive CanEdit_'s output parameters; reflection copies
                    // them back into this array, which is why they are read from it after the
                    // call.
                    var bound = new object[] { gc.GcGuid, row, null, null };
                    canEdit.Invoke(SingletonHelper.GetSingle(service, SingletonHelper.Keys), bound);
                    Console.WriteLine($"budget-bound {string.Join(",", (string[])bound[2])}; settlement-bound {string.Join(",", (string[])bound[3])}");
                    // the grid writes the cell into the row, then asks the check; a refused edit leaves the old value
                    property.SetValue(common, newValue);
                    // The check name is the CanEdit_ suffix (after its 8 characters) with Zygczg
                    // widened to Zygczgj. When the service has no such method, check is null, the
                    // message is null and the edit is accepted.
                    var check = service.GetMethod("JudgeMB_CellEditEnded_" + canEdit.Name.Substring(8).Replace("Zygczg", "Zygczgj"));
                    string message = (string)check?.Invoke(SingletonHelper.GetSingle(service, SingletonHelper.Keys), new object[] { gc.GcGuid, new[] { ((IData)row).Id, prop, oldValue, newValue } });
                    if (!string.IsNullOrEmpty(message))
                    {
                        // Restores the old value. The break leaves this case, so the row listing
                        // after the switch still runs.
                        property.SetValue(common, oldValue);
                        Console.WriteLine("refused: " + message);
                        break;
                    }
                    var ended = service.GetMethods().First(m => m.Name.StartsWith("CellEditEnded_"));
                    Console.WriteLine("result: " + ended.Invoke(SingletonHelper.GetSingle(service, SingletonHelper.Keys), new object[] { gc.GcGuid, new[] { ((IData)row).Id, prop, oldValue, newValue } }));
                    break;
                }
                case "template":
                {
                    var (service, table, name) = Tables[args[3]];
                    // The template is another file's first Lb 3 node. Keys are then set from the
                    // target's GcState so that Apply is resolved for the target.
                    ZaoJia_GcBase source = JsshHost.Open(args[4]).LstXmTree.First(g => g.Lb == 3);
                    SingletonHelper.Keys = JsshHost.KeysFor(data.Project.GcState);
                    var rows = ((IEnumerable)source.GcData(table)).Cast<object>().ToList();
                    // Apply takes a typed list, so the rows are copied into a List of the table's
                    // row type from ZaoJia_GcBase.RowTypes.
                    var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(ZaoJia_GcBase.RowTypes[table]));
                    rows.ForEach(o => list.Add(o));
                    var apply = service.GetMethods().First(m => m.Name.StartsWith("Apply"));
                    var applyArgs = new List<object> { gc.GcGuid, list, short.Parse(args[5]) };
                    // Four-parameter Apply methods also get the template's XMGK/JSFS value.
                    if (apply.GetParameters().Length == 4) applyArgs.Add(source.Xm.GetValue("XMGK", "JSFS"));
                    Console.WriteLine("result: " + apply.Invoke(SingletonHelper.GetSingle(service, SingletonHelper.Keys), applyArgs.ToArray()));
                    break;
                }
                case "jrgrcj":
                {
                    // One pair with no composition and the project rcj whose Id is args[5]; an
                    // absent Id throws.
                    var rcj = new List<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>> { Tuple.Create((ZaoJia_GC_Dezc)null, gc.GetXmRcjDic()[int.Parse(args[5])]) };
                    var jrg = SingletonHelper.GetSingle<IJsshJrg>();
                    // Any word but insert replaces; args[4] is the day-work row Id.
                    Console.WriteLine("result: " + (args[3] == "insert" ? jrg.InsertRcjToJrg(gc.GcGuid, int.Parse(args[4]), rcj) : jrg.ReplaceRcjToJrg(gc.GcGuid, int.Parse(args[4]), rcj)));
                    break;
                }
                case "fz":
                {
                    // The quota Id may come from either the fbfx list or the csxm list.
                    ZaoJia_GC_Zhys de = gc.GetFbfxList().Concat(gc.GetCsxmList()).First(o => o.Id == int.Parse(args[3]));
                    ZaoJia_GC_Dezc dezc = gc.GetDezcDic()[de.Id].First(o => o.Id == int.Parse(args[4]));
                    decimal old = dezc.GetJsCommon().Sl, value = decimal.Parse(args[5], CultureInfo.InvariantCulture);
                    // The service gets the quota's Js quantity and the composition's rcj along
                    // with the old and new values. The print shows what it left in Js Sl, Sl_Jss
                    // and Sl.
                    SingletonHelper.GetSingle<IJsshFz>().EditDezcJsSl(gc, de.GetJsCommon().Sl, dezc, gc.GetXmRcjDic()[dezc.RcjId], old, value);
                    Console.WriteLine($"composition Js Sl {dezc.GetJsCommon().Sl} content {dezc.Sl_Jss} Sl {dezc.Sl}");
                    break;
                }
                case "gchz":
                {
                    var gchz = SingletonHelper.GetSingle<IJsshGchz>();
                    var rows = gc.GetDwhzList();
                    switch (args[3])
                    {
                        case "edit":
                            var row = rows.First(o => o.Id == int.Parse(args[4]));
                            var common = gc.IsJs() ? (object)row.GetJsCommon() : row.GetShCommon();
                            // The property is sought on the Js or Sh common first, then on the row
                            // itself. target follows the same choice, so get and set act on the
                            // object that owns the property.
                            var property = common.GetType().GetProperty(args[5]) ?? row.GetType().GetProperty(args[5]);
                            var target = common.GetType().GetProperty(args[5]) != null ? common : row;
                            object oldValue = property.GetValue(target);
                            object newValue = property.PropertyType == typeof(string) ? args[6] : Convert.ChangeType(args[6], property.PropertyType, CultureInfo.InvariantCulture);
                            property.SetValue(target, newValue);
                            // As in the grid, the check runs after the write; a message restores
                            // the old value and skips CellEditEnding.
                            string message = gchz.JudgeCanEditEnd_Jsgs(gc, row, args[5], oldValue, newValue);
                            if (!string.IsNullOrEmpty(message))
                            {
                                property.SetValue(target, oldValue);
                                Console.WriteLine("refused: " + message);
                                // Leaves only the inner switch, so the summary listing still
                                // prints after a refusal.
                                break;
                            }
                            gchz.CellEditEnding(gc, row, args[5], oldValue, newValue);
                            break;
                        case "delete":
                            // Every argument from args[4] on is a row Id, and all of them are
                            // parsed before the delete starts.
                            gchz.DeleteDwhz_Sh(gc, args.Skip(4).Select(int.Parse).ToList());
                            break;
                        case "template":
                            ZaoJia_GcBase source = JsshHost.Open(args[4]).LstXmTree.First(g => g.Lb == 3);
                            SingletonHelper.Keys = JsshHost.KeysFor(data.Project.GcState);
                            gchz.ApplyDwhz(gc, source.GetDwhzList().ToList(), short.Parse(args[5]));
                            break;
                        case "tc":
                            gchz.DealJcDwhz(gc, bool.Parse(args[4]));
                            break;
                    }
                    // Lists all summary rows after any gchz action; non-Js units also show each
                    // row's current Sh state.
                    foreach (ZaoJia_GC_Dwhz dwhz in gc.GetDwhzList())
                    {
                        var v = gc.IsJs() ? (Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon.DwhzJsCommon)dwhz.GetJsCommon() : dwhz.GetShCommon();
                        Console.WriteLine($"  {dwhz.Id} {dwhz.Xmlb} {dwhz.FyBh} {dwhz.Mc}: Jsgs {v.Jsgs} Jsyj {v.Jsyj} Fl {v.Fl} tc {v.IsTc} {(gc.IsJs() ? "" : dwhz.GetShExpand().GetCurrentDbShState().ToString())}");
                    }
                    break;
                }
                case "cols":
                {
                    var cols = new List<ColSet> { new ColSet { ColName = "Zjxx_Htje" } };
                    // Evaluates one user-defined column with current node Zjxx and the unit's
                    // XMGK/JSFS value. Single throws unless exactly one column comes back.
                    var result = SingletonHelper.GetSingle<ICommonExtension>().DoUserDefList(gc, cols, gc.Xm.GetValue("XMGK", "JSFS"), new Dictionary<string, object> { ["CurrentNode"] = "Zjxx" });
                    Console.WriteLine($"Zjxx_Htje set {result.Single().IsSet}");
                    break;
                }
            }
            // Lists the table named by args[3] for edit and template, the jrg table for jrgrcj,
            // and no table for any other command.
            foreach (var (key, (service, table, name)) in Tables.Where(t => args[0] == "edit" || args[0] == "template" ? t.Key == args[3] : t.Key == "jrg" && args[0] == "jrgrcj"))
            {
                foreach (object row in (IEnumerable)gc.GcData(table))
                {
                    var common = Common(gc, row, name);
                    // Each row shows its Id, its Mc, and whichever of Jsgs, Jsjc, Fl, Je, Sl, Dj
                    // and Hj its common has as non-indexed properties.
                    Console.WriteLine($"  {((IData)row).Id} {row.GetType().GetProperty("Mc").GetValue(row)}: " + string.Join(" ", common.GetType().GetProperties()
                        .Where(p => p.GetIndexParameters().Length == 0 && new[] { "Jsgs", "Jsjc", "Fl", "Je", "Sl", "Dj", "Hj" }.Contains(p.Name)).Select(p => $"{p.Name} {p.GetValue(common)}")));
                }
            }
            Console.WriteLine($"undo steps {UndoService.History.Count - steps}, calculations {cal.Requests.Count}");
            IOFunctions_STD.GetInstance().SaveFile(data.Project.GcGuid, args[2], true);
            return 0;
        }
    }
}
