using System.Linq;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.Expand;
using Alvorio.ZaoJia.NetCore.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Backup;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension
{
    /// <summary>The module's values on a project rcj: settlement ("Js"), audit ("Sh"), submitted ("Ss"), per unit project.</summary>
    public static class RcjJsshExtension
    {
        public const string RcjJsExpandKey = "RcjJsExpand";
        public const string RcjShExpandKey = "RcjShExpand";
        public const string RcjBackupKey = "JsshRcjBackup";

        private static T GetOrAdd<T>(ZaoJia_Rcj rcj, string key) where T : class, IExpandModelInfo, new()
        {
            if (!(rcj.ExpandModel.TryGetValue(key, out var value) && value is T result))
            {
                rcj.ExpandModel[key] = result = new T();
            }
            return result;
        }

        public static RcjJsExpand GetJsExpand(this ZaoJia_Rcj rcj) => GetOrAdd<RcjJsExpand>(rcj, RcjJsExpandKey);

        public static RcjShExpand GetShExpand(this ZaoJia_Rcj rcj) => GetOrAdd<RcjShExpand>(rcj, RcjShExpandKey);

        public static JsshRcjBackup GetBackup(this ZaoJia_Rcj rcj) => GetOrAdd<JsshRcjBackup>(rcj, RcjBackupKey);

        private static T Attach<T>(ZaoJia_Rcj rcj, IXmRcjExpand expand, T common) where T : XmRcjJsCommon
        {
            common.CurRcj = rcj;
            common.CurRcjExpand = expand;
            foreach (RcjJsCommon dwgc in common.DwgcRcjDictionary.Values)
            {
                dwgc.CurRcj = rcj;
                dwgc.CurXmRcjCommon = common;
            }
            return common;
        }

        public static XmRcjJsCommon GetJsCommon(this ZaoJia_Rcj rcj)
        {
            RcjJsExpand expand = rcj.GetJsExpand();
            if (!expand.DataDictionary.TryGetValue("Js", out XmRcjJsCommon common))
            {
                expand.DataDictionary["Js"] = common = new XmRcjJsCommon();
            }
            return Attach(rcj, expand, common);
        }

        private static XmRcjShCommon GetShCommon(ZaoJia_Rcj rcj, string key)
        {
            RcjShExpand expand = rcj.GetShExpand();
            if (!expand.DataDictionary.TryGetValue(key, out XmRcjShCommon common))
            {
                expand.DataDictionary[key] = common = new XmRcjShCommon();
            }
            return Attach(rcj, expand, common);
        }

        public static XmRcjShCommon GetShCommon(this ZaoJia_Rcj rcj) => GetShCommon(rcj, "Sh");

        public static XmRcjShCommon GetSsCommon(this ZaoJia_Rcj rcj) => GetShCommon(rcj, "Ss");

        /// <summary>The settlement or audit values of the rcj as the node's kind has them.</summary>
        public static XmRcjJsCommon GetJsshXmRcjCommon(this ZaoJia_Rcj rcj, ZaoJia_GcBase gc)
            => gc.IsJs() ? rcj.GetJsCommon() : rcj.GetShCommon();

        /// <summary>The rcj's unit values of the node's kind (settlement or audited); the submitted ones; the contract backup of the unit;
        /// a copy of the unit's settlement values.</summary>
        public static RcjJsCommon GetCurRcjJsshCommon(this ZaoJia_Rcj rcj, ZaoJia_GcBase gc) => gc.IsJs() ? rcj.GetJsDwgcCommon(gc) : rcj.GetShDwgcCommon(gc);
        public static RcjJsCommon GetCurRcjSsCommon(this ZaoJia_Rcj rcj, ZaoJia_GcBase gc) => rcj.GetSsCommon().GetRcjCommon(gc, true);
        public static JsshRcjBackupData GetHtBackupByGc(this ZaoJia_Rcj rcj, ZaoJia_GcBase gc) => rcj.GetSsBackupByGc(gc, true);
        public static RcjJsCommon GetJsDwgcCloneCommon(this ZaoJia_Rcj rcj, ZaoJia_GcBase gc) => Alvorio.ZaoJia.NetCore.Model.EntityHelper.DeepCopyWithSerialize(rcj.GetJsDwgcCommon(gc));

        /// <summary>The rcj module's copy of one unit's rcj values onto a clone.</summary>
        public static void CloneRcjDataByGc(this ZaoJia_Rcj rcj, ZaoJia_GcBase gc, ZaoJia_Rcj cloneRcj, ZaoJia_Rcj curRcj)
            => Alvorio.NetCore.Factory.Helpers.Singleton.SingletonHelper.GetSingle<Interfaces.IJsshRcj>().CloneRcjDataByGc(gc, cloneRcj, curRcj);

        public static RcjJsCommon GetJsDwgcCommon(this ZaoJia_Rcj rcj, ZaoJia_GcBase gc) => rcj.GetJsCommon().GetRcjCommon(gc, false);

        public static RcjShCommon GetShDwgcCommon(this ZaoJia_Rcj rcj, ZaoJia_GcBase gc) => (RcjShCommon)rcj.GetShCommon().GetRcjCommon(gc, false);

        /// <summary>The unit's settlement or audit values as the node's kind has them; <paramref name="key"/> names another copy ("Ss").</summary>
        public static RcjJsCommon GetJsshDwgcCommon(this ZaoJia_Rcj rcj, ZaoJia_GcBase gc, string key = null)
            => key == "Ss" ? rcj.GetSsCommon().GetRcjCommon(gc, true) : gc.IsJs() ? rcj.GetJsDwgcCommon(gc) : rcj.GetShDwgcCommon(gc);

        /// <summary>The unit's submitted values of the rcj, if it has them.</summary>
        public static RcjShCommon GetSsDwgcCommon(this ZaoJia_Rcj rcj, ZaoJia_GcBase gc)
            => rcj.GetSsCommon().DwgcRcjDictionary.TryGetValue(gc.GId, out RcjJsCommon common) ? common as RcjShCommon : null;

        /// <summary>The unit's own copy of the rcj's submitted backup.</summary>
        public static JsshRcjBackupData GetSsBackupByGc(this ZaoJia_Rcj rcj, ZaoJia_GcBase gc, bool isHt = false)
            => rcj.GetBackup().Get(gc.GetDbShDwgcRcjBackupKey(isHt ? "SsHt" : "Ss"));

        /// <summary>The key of a unit's own copy of a backup.</summary>
        public static string GetDbShDwgcRcjBackupKey(ZaoJia_GcBase gc, string key) => gc.GetDbShDwgcRcjBackupKey(key);

        /// <summary>The rcj has no submitted values in the unit.</summary>
        public static bool IsHasNoSsData(this ZaoJia_Rcj rcj, string gid, bool isDbSh) => !rcj.GetSsCommon().DwgcRcjDictionary.ContainsKey(gid);

        /// <summary>The rcj's contract copy.</summary>
        public static JsshRcjBackupData GetHtBackup(this ZaoJia_Rcj rcj) => rcj.GetBackup().Get("Ht");

        /// <summary>The unit's audit values of the rcj.</summary>
        public static RcjShCommon GetCurRcjShCommon(this ZaoJia_Rcj rcj, ZaoJia_GcBase gc) => (RcjShCommon)rcj.GetShDwgcCommon(gc);

        public static bool IsJsTc(this ZaoJia_Rcj rcj, ZaoJia_GcBase gc) => rcj.GetJsDwgcCommon(gc).IsTc;

        public static bool IsShTc(this ZaoJia_Rcj rcj, ZaoJia_GcBase gc) => rcj.GetShDwgcCommon(gc).IsTc;

        /// <summary>The compare-audit state of the rcj in the unit project; None where it has no audit values.</summary>
        public static EnumDbShState GetRcjDbShState(this ZaoJia_Rcj rcj, ZaoJia_GcBase gc, string gid = null)
            => rcj.ExpandModel.TryGetValue(RcjShExpandKey, out var value) && value is RcjShExpand expand
               && expand.DataDictionary.TryGetValue("Sh", out XmRcjShCommon common)
               && common.DwgcRcjDictionary.TryGetValue(gid ?? gc.GId, out RcjJsCommon dwgc) && dwgc is RcjShCommon sh
                ? sh.GetCurrentDbShState() : EnumDbShState.None;

        /// <summary>Copies the module's values of another rcj onto this one.</summary>
        public static void CloneExpandModel(this ZaoJia_Rcj rcj, ZaoJia_Rcj other)
        {
            foreach (string key in new[] { RcjJsExpandKey, RcjShExpandKey, RcjBackupKey })
            {
                if (other.ExpandModel.TryGetValue(key, out var value)) rcj.ExpandModel[key] = EntityHelper.DeepCopyWithSerialize(value);
            }
        }

        /// <summary>A period's price made from the rcj's price.</summary>
        public static RcjFqCommon InitFqDataByRcj(this ZaoJia_GcBase gc, ZaoJia_Rcj rcj)
            => new RcjFqCommon { Jsj = rcj.Xxj, HsJsj = rcj.HsXxj, JsjTzxs = rcj.Tzxs, JsjJgly = rcj.Jgly };

        /// <summary>The unit project's rcj: the project rcj that have settlement or audit values for it.</summary>
        public static ListEx<ZaoJia_Rcj> GetJsshDwgcRcjhzMxList(this ZaoJia_GcBase gc)
            => new ListEx<ZaoJia_Rcj>(gc.GetXmRcjList().Where(rcj => rcj.ExpandModel.TryGetValue(gc.IsJs() ? RcjJsExpandKey : RcjShExpandKey, out _)
                && rcj.GetJsshXmRcjCommon(gc).DwgcRcjDictionary.ContainsKey(gc.GId)));
    }
}
