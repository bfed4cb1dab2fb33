using System.Linq;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Backup;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsExpand;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension
{
    /// <summary>The module's values on a bill item, quota or measure.</summary>
    public static class ZhysJsshExtension
    {
        /// <summary>The row's values of the node's kind: settlement (Js) or audited (Sh); their expand and property paths.</summary>
        public static ZhysJsCommon GetJsshCommon(this ZaoJia_GC_Zhys zhys, ZaoJia_GcBase gc) => gc.IsJs() ? zhys.GetJsCommon() : zhys.GetShCommon();
        public static Interfaces.IZhysJsshExpand GetJsshExpand(this ZaoJia_GC_Zhys zhys, ZaoJia_GcBase gc) => gc.IsJs() ? zhys.GetJsExpand() : zhys.GetShExpand();
        public static string GetJsshExpandPropertyName(this ZaoJia_GC_Zhys zhys, ZaoJia_GcBase gc) => gc.IsJs() ? "ExpandModel[ZhysJsExpand]." : "ExpandModel[ZhysShExpand].";
        public static string GetJsshPropertyName(this ZaoJia_GC_Zhys zhys, ZaoJia_GcBase gc, string key = null)
            => gc.IsJs() ? "ExpandModel[ZhysJsExpand].DataDictionary[Js]" : $"ExpandModel[ZhysShExpand].DataDictionary[{key ?? "Sh"}]";

        /// <summary>The bill item a row belongs to (itself when it is one).</summary>
        public static ZaoJia_GC_Zhys GetBelongQd(this ZaoJia_GC_Zhys zhys)
        {
            var row = zhys;
            while (row != null && row.ZhysLb != 1) row = row.Parent as ZaoJia_GC_Zhys;
            return row;
        }

        /// <summary>Inside the contract; a settlement-special row; a quota whose quantity follows a link (GldeId);
        /// it carries contract values ("Ht"); it has no audited (审定, "Sh") values; its values came from a settlement; a change order (增加变更).</summary>
        public static bool IsHtn(this ZaoJia_GC_Zhys zhys, ZaoJia_GcBase gc) => gc.IsJs() ? zhys.GetJsExpand().IsHtn : zhys.GetShExpand().IsHtn;
        public static bool IsJsSpecial(this ZaoJia_GC_Zhys zhys) => zhys.GetJsExpand().IsSpecial;
        public static bool IsShSpecial(this ZaoJia_GC_Zhys zhys) => zhys.GetShExpand().IsSpecial;
        public static bool IsJsSpecialQd(this ZaoJia_GC_Zhys zhys) => zhys.ZhysLb == 1 && zhys.IsJsSpecial();
        public static bool IsJsSpecialDe(this ZaoJia_GC_Zhys zhys) => zhys.ZhysLb == 0 && zhys.IsJsSpecial();

        /// <summary>A special row (特殊项: its values are not its quotas'), of the node's kind; a special bill item.</summary>
        public static bool IsSpecial(this ZaoJia_GC_Zhys zhys, ZaoJia_GcBase gc) => zhys.GetJsshExpand(gc).IsSpecial;
        public static void SetIsSpecial(this ZaoJia_GC_Zhys zhys, ZaoJia_GcBase gc, bool value) => zhys.GetJsshExpand(gc).IsSpecial = value;
        public static bool IsSpecialQd(this ZaoJia_GC_Zhys zhys, ZaoJia_GcBase gc) => zhys.ZhysLb == 1 && zhys.IsSpecial(gc);
        public static void SetIsHtn(this ZaoJia_GC_Zhys zhys, ZaoJia_GcBase gc, bool value) => zhys.GetJsshExpand(gc).IsHtn = value;

        /// <summary>A quota whose quantity follows a row outside its bill item.</summary>
        public static bool IsGlOtherde(this ZaoJia_GC_Zhys zhys, ZaoJia_GcBase gc)
            => gc.GetGclGlList().Any(o => o.GldeId == zhys.Id && !(zhys.Parent?.Children.Any(c => c.Id == o.BaseId) ?? false));

        /// <summary>The row's settlement values (isJs), else its audit values.</summary>
        public static ZhysJsCommon GetJsshCommon(this ZaoJia_GC_Zhys zhys, bool isJs) => isJs ? zhys.GetJsCommon() : zhys.GetShCommon();

        /// <summary>The property path of an audit-expand field of a row.</summary>
        public static string GetShExpandProperty(string name) => "ExpandModel[ZhysShExpand]." + name;
        public static bool IsGlde(this ZaoJia_GC_Zhys zhys, ZaoJia_GcBase gc) => zhys.GldeId > 0;
        public static bool IsHasHtData(this ZaoJia_GC_Zhys zhys) => zhys.GetBackup().DataDictionary.ContainsKey("Ht");
        public static bool IsHasNoSdData(this ZaoJia_GC_Zhys zhys) => !zhys.GetShExpand().DataDictionary.ContainsKey("Sh");
        public static bool IsJsData(this ZaoJia_GC_Zhys zhys) => zhys.GetShExpand().IsJsData;
        public static bool IsZjbg(this ZaoJia_GC_Zhys zhys, ZaoJia_GcBase gc) => !zhys.IsHtn(gc);

        /// <summary>A fee quota placed by a rule (计取位置), not by hand.</summary>
        public static bool IsJqZmFyDe(this ZaoJia_GC_Zhys zhys) => zhys.ZhysLb == 3 && zhys.Zmlx != 0;

        /// <summary>The row takes its whole quantity in every period (a special row: not split by period).</summary>
        public static bool IsFqSameZhys(this ZaoJia_GC_Zhys zhys, ZaoJia_GcBase gc) => zhys.IsSpecial(gc);

        /// <summary>The property path of one period's quantity of the row.</summary>
        public static string GetJsshFqPropertyName(this ZaoJia_GC_Zhys zhys, ZaoJia_GcBase gc, ZhysFqGclJsCommon fq, string name)
            => $"{zhys.GetJsshPropertyName(gc)}.LstFqGcl[{zhys.GetJsshCommon(gc).LstFqGcl.IndexOf(fq)}].{name}";

        /// <summary>A bill item (ZhysLb 1), a quota (0), a measure priced as a whole (2).</summary>
        public static bool IsQd(this ZaoJia_GC_Zhys zhys) => zhys.ZhysLb == 1;
        public static bool IsDe(this ZaoJia_GC_Zhys zhys) => zhys.ZhysLb == 0;
        public static bool IsZjcs(this ZaoJia_GC_Zhys zhys) => zhys.Cslb == 2;

        /// <summary>The row has no submitted values.</summary>
        public static bool IsHasNoSsData(this ZaoJia_GC_Zhys zhys) => !zhys.GetShExpand().DataDictionary.ContainsKey("Ss");

        /// <summary>The quota's compositions with their submitted and audited rcj.</summary>
        public static System.Collections.Generic.List<System.Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj, ZaoJia_Rcj>> GetDeSsAndShRcj(this ZaoJia_GC_Zhys de, ZaoJia_GcBase gc)
        {
            var rcj = gc.GetXmRcjDic();
            var result = new System.Collections.Generic.List<System.Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj, ZaoJia_Rcj>>();
            if (!gc.GetDezcDic().TryGetValue(de.Id, out var dezcs)) return result;
            foreach (ZaoJia_GC_Dezc dezc in dezcs)
            {
                rcj.TryGetValue(dezc.GetSsCommon().SsRcjId, out ZaoJia_Rcj ssRcj);
                rcj.TryGetValue(dezc.RcjId, out ZaoJia_Rcj shRcj);
                result.Add(System.Tuple.Create(dezc, ssRcj, shRcj));
            }
            return result;
        }

        /// <summary>The audited quantity formula (计算式) goes back to the quantity itself.</summary>
        public static void ClearZhysJssData(this ZaoJia_GC_Zhys zhys, ZaoJia_GcBase gc)
        {
            var sh = zhys.GetShCommon();
            sh.Jss = sh.Sl.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>The audited row is priced the ordinary way (JsType 0).</summary>
        public static void SetDefaultJsType(this ZaoJia_GC_Zhys zhys, ZaoJia_GcBase gc) => zhys.GetShCommon().JsType = 0;

        public static ZhysJsExpand GetJsExpand(this ZaoJia_GC_Zhys model) => model.ExpandModel.Get<ZhysJsExpand>();
        public static ZhysShExpand GetShExpand(this ZaoJia_GC_Zhys model)
        {
            var expand = model.ExpandModel.Get<ZhysShExpand>();
            expand.Owner = model;
            return expand;
        }

        public static JsshZhysBackup GetBackup(this ZaoJia_GC_Zhys model) => model.ExpandModel.Get<JsshZhysBackup>();
        public static ZhysJsCommon GetJsCommon(this ZaoJia_GC_Zhys model) => model.GetJsExpand().GetJsCommon();
        public static ZhysShCommon GetShCommon(this ZaoJia_GC_Zhys model, bool isSs = false) => model.GetShExpand().GetShCommon(isSs);
        public static ZhysShCommon GetSsCommon(this ZaoJia_GC_Zhys model, bool isCreate = false) => model.GetShExpand().GetSsCommon(isCreate);
        /// <summary>The backup of the row's submitted ("Ss") and contract ("Ht") fields.</summary>
        public static JsshZhysBackupData GetSsBackup(this ZaoJia_GC_Zhys model) => model.GetBackup().Get("Ss");
        public static JsshZhysBackupData GetHtBackup(this ZaoJia_GC_Zhys model) => model.GetBackup().Get("Ht");
        /// <summary>Drops the row's contract copies (its "Ht"/"SsHt" backups and values).</summary>
        public static void ClearHtData(this ZaoJia_GC_Zhys model)
        {
            model.GetBackup().ClearBackup("Ht");
            model.GetBackup().ClearBackup("SsHt");
            model.GetShExpand().ClearData("SsHt");
        }

        /// <summary>Drops the row's audited (审定) values.</summary>
        public static void ClearSdData(this ZaoJia_GC_Zhys model) => model.GetShExpand().ClearData("Sh");
    }

    /// <summary>The module's values on a other-items row.</summary>
    public static class QtxmJsshExtension
    {
        public static QtxmJsExpand GetJsExpand(this ZaoJia_GC_Qtxm model) => model.ExpandModel.Get<QtxmJsExpand>();
        public static QtxmShExpand GetShExpand(this ZaoJia_GC_Qtxm model)
        {
            var expand = model.ExpandModel.Get<QtxmShExpand>();
            expand.Owner = model;
            return expand;
        }

        public static JsshQtxmBackup GetBackup(this ZaoJia_GC_Qtxm model) => model.ExpandModel.Get<JsshQtxmBackup>();
        public static QtxmJsCommon GetJsCommon(this ZaoJia_GC_Qtxm model) => model.GetJsExpand().GetJsCommon();
        public static bool IsJsHtn(this ZaoJia_GC_Qtxm model) => RowHtnExtension.IsJsHtn(model);
        public static QtxmShCommon GetShCommon(this ZaoJia_GC_Qtxm model, bool isSs = false) => model.GetShExpand().GetShCommon(isSs);
        public static QtxmShCommon GetSsCommon(this ZaoJia_GC_Qtxm model, bool isHt = false) => model.GetShExpand().GetSsCommon(isHt);
        /// <summary>The backup of the row's submitted ("Ss") and contract ("Ht") fields.</summary>
        public static JsshQtxmBackupData GetSsBackup(this ZaoJia_GC_Qtxm model) => model.GetBackup().Get("Ss");
        public static JsshQtxmBackupData GetHtBackup(this ZaoJia_GC_Qtxm model) => model.GetBackup().Get("Ht");
        /// <summary>Drops the row's contract copies (its "Ht"/"SsHt" backups and values).</summary>
        public static void ClearHtData(this ZaoJia_GC_Qtxm model)
        {
            model.GetBackup().ClearBackup("Ht");
            model.GetBackup().ClearBackup("SsHt");
            model.GetShExpand().ClearData("SsHt");
        }

        /// <summary>Drops the row's audited (审定) values.</summary>
        public static void ClearSdData(this ZaoJia_GC_Qtxm model) => model.GetShExpand().ClearData("Sh");
        public static bool IsJsData(this ZaoJia_GC_Qtxm model) => model.GetShExpand().IsJsData;
    }

    /// <summary>The module's values on a provisional-sum row.</summary>
    public static class ZljeJsshExtension
    {
        public static ZljeJsExpand GetJsExpand(this ZaoJia_GC_Zlje model) => model.ExpandModel.Get<ZljeJsExpand>();
        public static ZljeShExpand GetShExpand(this ZaoJia_GC_Zlje model)
        {
            var expand = model.ExpandModel.Get<ZljeShExpand>();
            expand.Owner = model;
            return expand;
        }

        public static JsshZljeBackup GetBackup(this ZaoJia_GC_Zlje model) => model.ExpandModel.Get<JsshZljeBackup>();
        public static ZljeJsCommon GetJsCommon(this ZaoJia_GC_Zlje model) => model.GetJsExpand().GetJsCommon();
        public static ZljeShCommon GetShCommon(this ZaoJia_GC_Zlje model, bool isSs = false) => model.GetShExpand().GetShCommon(isSs);
        public static ZljeShCommon GetSsCommon(this ZaoJia_GC_Zlje model, bool isHt = false) => model.GetShExpand().GetSsCommon(isHt);
        /// <summary>The backup of the row's submitted ("Ss") and contract ("Ht") fields.</summary>
        public static JsshZljeBackupData GetSsBackup(this ZaoJia_GC_Zlje model) => model.GetBackup().Get("Ss");
        public static JsshZljeBackupData GetHtBackup(this ZaoJia_GC_Zlje model) => model.GetBackup().Get("Ht");
        /// <summary>Drops the row's contract copies (its "Ht"/"SsHt" backups and values).</summary>
        public static void ClearHtData(this ZaoJia_GC_Zlje model)
        {
            model.GetBackup().ClearBackup("Ht");
            model.GetBackup().ClearBackup("SsHt");
            model.GetShExpand().ClearData("SsHt");
        }

        /// <summary>Drops the row's audited (审定) values.</summary>
        public static void ClearSdData(this ZaoJia_GC_Zlje model) => model.GetShExpand().ClearData("Sh");
        public static bool IsJsData(this ZaoJia_GC_Zlje model) => model.GetShExpand().IsJsData;
        public static bool IsHasNoSsData(this ZaoJia_GC_Zlje model) => !model.GetShExpand().DataDictionary.ContainsKey("Ss");
    }

    /// <summary>The module's values on a specialist provisional-estimate row.</summary>
    public static class ZygczgjJsshExtension
    {
        public static ZygczgjJsExpand GetJsExpand(this ZaoJia_GC_Zygczg model) => model.ExpandModel.Get<ZygczgjJsExpand>();
        public static ZygczgjShExpand GetShExpand(this ZaoJia_GC_Zygczg model)
        {
            var expand = model.ExpandModel.Get<ZygczgjShExpand>();
            expand.Owner = model;
            return expand;
        }

        public static JsshZygczgjBackup GetBackup(this ZaoJia_GC_Zygczg model) => model.ExpandModel.Get<JsshZygczgjBackup>();
        public static ZygczgjJsCommon GetJsCommon(this ZaoJia_GC_Zygczg model) => model.GetJsExpand().GetJsCommon();
        public static ZygczgjShCommon GetShCommon(this ZaoJia_GC_Zygczg model, bool isSs = false) => model.GetShExpand().GetShCommon(isSs);
        public static ZygczgjShCommon GetSsCommon(this ZaoJia_GC_Zygczg model, bool isHt = false) => model.GetShExpand().GetSsCommon(isHt);
        /// <summary>The backup of the row's submitted ("Ss") and contract ("Ht") fields.</summary>
        public static JsshZygczgjBackupData GetSsBackup(this ZaoJia_GC_Zygczg model) => model.GetBackup().Get("Ss");
        public static JsshZygczgjBackupData GetHtBackup(this ZaoJia_GC_Zygczg model) => model.GetBackup().Get("Ht");
        /// <summary>Drops the row's contract copies (its "Ht"/"SsHt" backups and values).</summary>
        public static void ClearHtData(this ZaoJia_GC_Zygczg model)
        {
            model.GetBackup().ClearBackup("Ht");
            model.GetBackup().ClearBackup("SsHt");
            model.GetShExpand().ClearData("SsHt");
        }

        /// <summary>Drops the row's audited (审定) values.</summary>
        public static void ClearSdData(this ZaoJia_GC_Zygczg model) => model.GetShExpand().ClearData("Sh");
        public static bool IsJsData(this ZaoJia_GC_Zygczg model) => model.GetShExpand().IsJsData;
        public static bool IsHasNoSsData(this ZaoJia_GC_Zygczg model) => !model.GetShExpand().DataDictionary.ContainsKey("Ss");
    }

    /// <summary>The module's values on a day-work row.</summary>
    public static class JrgJsshExtension
    {
        public static JrgJsExpand GetJsExpand(this ZaoJia_GC_Jrg model) => model.ExpandModel.Get<JrgJsExpand>();
        public static JrgShExpand GetShExpand(this ZaoJia_GC_Jrg model)
        {
            var expand = model.ExpandModel.Get<JrgShExpand>();
            expand.Owner = model;
            return expand;
        }

        public static JsshJrgBackup GetBackup(this ZaoJia_GC_Jrg model) => model.ExpandModel.Get<JsshJrgBackup>();
        public static JrgJsCommon GetJsCommon(this ZaoJia_GC_Jrg model) => model.GetJsExpand().GetJsCommon();
        public static JrgShCommon GetShCommon(this ZaoJia_GC_Jrg model, bool isSs = false) => model.GetShExpand().GetShCommon(isSs);
        public static JrgShCommon GetSsCommon(this ZaoJia_GC_Jrg model, bool isHt = false) => model.GetShExpand().GetSsCommon(isHt);
        /// <summary>The backup of the row's submitted ("Ss") and contract ("Ht") fields.</summary>
        public static JsshJrgBackupData GetSsBackup(this ZaoJia_GC_Jrg model) => model.GetBackup().Get("Ss");
        public static JsshJrgBackupData GetHtBackup(this ZaoJia_GC_Jrg model) => model.GetBackup().Get("Ht");
        /// <summary>Drops the row's contract copies (its "Ht"/"SsHt" backups and values).</summary>
        public static void ClearHtData(this ZaoJia_GC_Jrg model)
        {
            model.GetBackup().ClearBackup("Ht");
            model.GetBackup().ClearBackup("SsHt");
            model.GetShExpand().ClearData("SsHt");
        }

        /// <summary>Drops the row's audited (审定) values.</summary>
        public static void ClearSdData(this ZaoJia_GC_Jrg model) => model.GetShExpand().ClearData("Sh");
        public static bool IsJsData(this ZaoJia_GC_Jrg model) => model.GetShExpand().IsJsData;
    }

    /// <summary>The module's values on a service-fee row.</summary>
    public static class ZcbfwfJsshExtension
    {
        public static ZcbfwfJsExpand GetJsExpand(this ZaoJia_GC_Zcbfwf model) => model.ExpandModel.Get<ZcbfwfJsExpand>();
        public static ZcbfwfShExpand GetShExpand(this ZaoJia_GC_Zcbfwf model)
        {
            var expand = model.ExpandModel.Get<ZcbfwfShExpand>();
            expand.Owner = model;
            return expand;
        }

        public static JsshZcbfwfBackup GetBackup(this ZaoJia_GC_Zcbfwf model) => model.ExpandModel.Get<JsshZcbfwfBackup>();
        public static ZcbfwfJsCommon GetJsCommon(this ZaoJia_GC_Zcbfwf model) => model.GetJsExpand().GetJsCommon();
        public static ZcbfwfShCommon GetShCommon(this ZaoJia_GC_Zcbfwf model, bool isSs = false) => model.GetShExpand().GetShCommon(isSs);
        public static ZcbfwfShCommon GetSsCommon(this ZaoJia_GC_Zcbfwf model, bool isHt = false) => model.GetShExpand().GetSsCommon(isHt);
        /// <summary>The backup of the row's submitted ("Ss") and contract ("Ht") fields.</summary>
        public static JsshZcbfwfBackupData GetSsBackup(this ZaoJia_GC_Zcbfwf model) => model.GetBackup().Get("Ss");
        public static JsshZcbfwfBackupData GetHtBackup(this ZaoJia_GC_Zcbfwf model) => model.GetBackup().Get("Ht");
        /// <summary>Drops the row's contract copies (its "Ht"/"SsHt" backups and values).</summary>
        public static void ClearHtData(this ZaoJia_GC_Zcbfwf model)
        {
            model.GetBackup().ClearBackup("Ht");
            model.GetBackup().ClearBackup("SsHt");
            model.GetShExpand().ClearData("SsHt");
        }

        /// <summary>Drops the row's audited (审定) values.</summary>
        public static void ClearSdData(this ZaoJia_GC_Zcbfwf model) => model.GetShExpand().ClearData("Sh");
        public static bool IsJsData(this ZaoJia_GC_Zcbfwf model) => model.GetShExpand().IsJsData;
        public static bool IsHasNoSsData(this ZaoJia_GC_Zcbfwf model) => !model.GetShExpand().DataDictionary.ContainsKey("Ss");
    }

    /// <summary>The module's values on a claim/site-visa row.</summary>
    public static class SpxcqzJsshExtension
    {
        public static SpxcqzJsExpand GetJsExpand(this ZaoJia_GC_Spxcqz model) => model.ExpandModel.Get<SpxcqzJsExpand>();
        public static SpxcqzShExpand GetShExpand(this ZaoJia_GC_Spxcqz model)
        {
            var expand = model.ExpandModel.Get<SpxcqzShExpand>();
            expand.Owner = model;
            return expand;
        }

        public static JsshSpxcqzBackup GetBackup(this ZaoJia_GC_Spxcqz model) => model.ExpandModel.Get<JsshSpxcqzBackup>();
        public static SpxcqzJsCommon GetJsCommon(this ZaoJia_GC_Spxcqz model) => model.GetJsExpand().GetJsCommon();
        public static SpxcqzShCommon GetShCommon(this ZaoJia_GC_Spxcqz model, bool isSs = false) => model.GetShExpand().GetShCommon(isSs);
        public static SpxcqzShCommon GetSsCommon(this ZaoJia_GC_Spxcqz model, bool isHt = false) => model.GetShExpand().GetSsCommon(isHt);
        /// <summary>The backup of the row's submitted ("Ss") and contract ("Ht") fields.</summary>
        public static JsshSpxcqzBackupData GetSsBackup(this ZaoJia_GC_Spxcqz model) => model.GetBackup().Get("Ss");
        public static JsshSpxcqzBackupData GetHtBackup(this ZaoJia_GC_Spxcqz model) => model.GetBackup().Get("Ht");
        /// <summary>Drops the row's contract copies (its "Ht"/"SsHt" backups and values).</summary>
        public static void ClearHtData(this ZaoJia_GC_Spxcqz model)
        {
            model.GetBackup().ClearBackup("Ht");
            model.GetBackup().ClearBackup("SsHt");
            model.GetShExpand().ClearData("SsHt");
        }

        /// <summary>Drops the row's audited (审定) values.</summary>
        public static void ClearSdData(this ZaoJia_GC_Spxcqz model) => model.GetShExpand().ClearData("Sh");
        public static bool IsJsData(this ZaoJia_GC_Spxcqz model) => model.GetShExpand().IsJsData;
        public static bool IsHasNoSsData(this ZaoJia_GC_Spxcqz model) => !model.GetShExpand().DataDictionary.ContainsKey("Ss");
    }

    /// <summary>The module's values on a unit-summary row.</summary>
    public static class DwhzJsshExtension
    {
        public static DwhzJsExpand GetJsExpand(this ZaoJia_GC_Dwhz model) => model.ExpandModel.Get<DwhzJsExpand>();
        public static DwhzShExpand GetShExpand(this ZaoJia_GC_Dwhz model)
        {
            var expand = model.ExpandModel.Get<DwhzShExpand>();
            expand.Owner = model;
            return expand;
        }

        public static JsshDwhzBackup GetBackup(this ZaoJia_GC_Dwhz model) => model.ExpandModel.Get<JsshDwhzBackup>();
        public static DwhzJsCommon GetJsCommon(this ZaoJia_GC_Dwhz model) => model.GetJsExpand().GetJsCommon();
        public static DwhzShCommon GetShCommon(this ZaoJia_GC_Dwhz model, bool isSs = false) => model.GetShExpand().GetShCommon(isSs);
        public static DwhzShCommon GetSsCommon(this ZaoJia_GC_Dwhz model, bool isHt = false) => model.GetShExpand().GetSsCommon(isHt);
        /// <summary>The backup of the row's submitted ("Ss") and contract ("Ht") fields.</summary>
        public static JsshDwhzBackupData GetSsBackup(this ZaoJia_GC_Dwhz model) => model.GetBackup().Get("Ss");
        public static JsshDwhzBackupData GetHtBackup(this ZaoJia_GC_Dwhz model) => model.GetBackup().Get("Ht");
        /// <summary>Drops the row's contract copies (its "Ht"/"SsHt" backups and values).</summary>
        public static void ClearHtData(this ZaoJia_GC_Dwhz model)
        {
            model.GetBackup().ClearBackup("Ht");
            model.GetBackup().ClearBackup("SsHt");
            model.GetShExpand().ClearData("SsHt");
        }

        /// <summary>Drops the row's audited (审定) values.</summary>
        public static void ClearSdData(this ZaoJia_GC_Dwhz model) => model.GetShExpand().ClearData("Sh");
    }

    /// <summary>The module's values on a quota composition.</summary>
    public static class DezcJsshExtension
    {
        /// <summary>The property paths of a composition's module values, as its change records name them.</summary>
        public static string GetJsCommonProperty(string name) => "ExpandModel[DezcJsExpand].DataDictionary[Js]." + name;
        public static string GetShCommonProperty(string name) => "ExpandModel[DezcShExpand].DataDictionary[Sh]." + name;
        public static string GetSsCommonProperty(string name) => "ExpandModel[DezcShExpand].DataDictionary[Ss]." + name;
        public static string GetShExpandProperty(string name) => "ExpandModel[DezcShExpand]." + name;

        /// <summary>The composition's quantity per quota (Sl_De), apart from any redirect.</summary>
        public static decimal GetSlDe(this ZaoJia_GC_Dezc dezc) => dezc.Sl_De;
        public static void SetSlDe(this ZaoJia_GC_Dezc dezc, decimal slDe) => dezc.Sl_De = slDe;

        /// <summary>The composition has no submitted values; it keeps a contract copy.</summary>
        public static bool IsHasNoSsData(this ZaoJia_GC_Dezc dezc) => !dezc.GetShExpand().DataDictionary.ContainsKey("Ss");
        public static bool HasHtData(this ZaoJia_GC_Dezc dezc) => dezc.GetBackup().DataDictionary.ContainsKey("Ht");

        public static DezcJsExpand GetJsExpand(this ZaoJia_GC_Dezc model) => model.ExpandModel.Get<DezcJsExpand>();
        public static DezcShExpand GetShExpand(this ZaoJia_GC_Dezc model)
        {
            var expand = model.ExpandModel.Get<DezcShExpand>();
            expand.Owner = model;
            return expand;
        }

        public static JsshDezcBackup GetBackup(this ZaoJia_GC_Dezc model) => model.ExpandModel.Get<JsshDezcBackup>();
        public static DezcJsCommon GetJsCommon(this ZaoJia_GC_Dezc model) => model.GetJsExpand().GetJsCommon();
        public static DezcShCommon GetShCommon(this ZaoJia_GC_Dezc model, bool isSs = false) => model.GetShExpand().GetShCommon(isSs);
        public static DezcShCommon GetSsCommon(this ZaoJia_GC_Dezc model, bool isHt = false) => model.GetShExpand().GetSsCommon(isHt);
        /// <summary>The backup of the row's submitted ("Ss") and contract ("Ht") fields.</summary>
        public static JsshDezcBackupData GetSsBackup(this ZaoJia_GC_Dezc model) => model.GetBackup().Get("Ss");
        public static JsshDezcBackupData GetSsHtBackup(this ZaoJia_GC_Dezc model) => model.GetBackup().Get("SsHt");
        public static JsshDezcBackupData GetHtBackup(this ZaoJia_GC_Dezc model) => model.GetBackup().Get("Ht");
        /// <summary>Drops the row's contract copies (its "Ht"/"SsHt" backups and values).</summary>
        public static void ClearHtData(this ZaoJia_GC_Dezc model)
        {
            model.GetBackup().ClearBackup("Ht");
            model.GetBackup().ClearBackup("SsHt");
            model.GetShExpand().ClearData("SsHt");
        }

        /// <summary>Drops the row's audited (审定) values.</summary>
        public static void ClearSdData(this ZaoJia_GC_Dezc model) => model.GetShExpand().ClearData("Sh");
    }

    /// <summary>Whether a row lies inside the contract (合同内): it keeps a contract copy ("Ht"; in an audit also the submitted contract copy "SsHt").</summary>
    public static class RowHtnExtension
    {
        private static bool HasBackup(InterfaceAndModel.Model.Expand.IExpandModel row, params string[] keys)
            => row.ExpandModel.Values.OfType<JsshBackupBase>().Any(b => keys.Any(b.DataDictionary.ContainsKey));

        public static bool IsJsHtn(this InterfaceAndModel.Model.Expand.IExpandModel row) => HasBackup(row, "Ht");

        public static bool IsShHtn(this InterfaceAndModel.Model.Expand.IExpandModel row) => HasBackup(row, "Ht", "SsHt");

        /// <summary>The row has no submitted values (its audit expand keeps no "Ss" copy).</summary>
        public static bool IsHasNoSsData(this ZaoJia_GC_Qtxm row) => !row.GetShExpand().DataDictionary.ContainsKey("Ss");

        public static bool IsHasNoSsData(this ZaoJia_GC_Jrg row) => !row.GetShExpand().DataDictionary.ContainsKey("Ss");

        public static bool IsHasNoSsData(this ZaoJia_GC_Dwhz row) => !row.GetShExpand().DataDictionary.ContainsKey("Ss");
    }

    /// <summary>The module's values on a unit-price breakdown line.</summary>
    public static class FuZhuJjcxJsshExtension
    {
        public static FuZhuJjcxShExpand GetShExpand(this FuZhu_Jjcx model) => model.ExpandModel.Get<FuZhuJjcxShExpand>();
        public static FuZhuJjcxShCommon GetSsCommon(this FuZhu_Jjcx model) => model.GetShExpand().GetSsCommon();
    }
}
