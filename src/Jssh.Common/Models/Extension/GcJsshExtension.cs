/*
 * Gives a project node typed access to the settlement and audit module's state, which is held in
 * the node's ExpandModel as a settlement expand, an audit expand and a backup, each fetched by its
 * type. The common-value getters reach their values through those expands: settlement values come
 * from GcJsExpand, and both audited and submitted values come from GcShExpand. The node-kind tests
 * build on the GcState checks in GcModelExtensions. The path helper builds a property path from an
 * audit record's position in the list, so a record at index 2 with "Jd" gives
 * "ExpandModel[GcShExpand].ShProcessRecords[2].Jd".
 */
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Backup;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsExpand;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension
{
    /// <summary>The module's values and state on a project node.</summary>
    public static class GcJsshExtension
    {
        public static GcJsExpand GetJsExpand(this ZaoJia_GcBase gc) => gc.ExpandModel.Get<GcJsExpand>();
        public static GcShExpand GetShExpand(this ZaoJia_GcBase gc) => gc.ExpandModel.Get<GcShExpand>();
        public static JsshGcBackup GetBackup(this ZaoJia_GcBase gc) => gc.ExpandModel.Get<JsshGcBackup>();
        public static GcJsCommon GetJsCommon(this ZaoJia_GcBase gc) => gc.GetJsExpand().GetJsCommon();
        /// <summary>
        /// The flag is passed on unchanged to the audit expand, which also holds the submitted copy
        /// that GetSsCommon reads.
        /// </summary>
        public static GcShCommon GetShCommon(this ZaoJia_GcBase gc, bool isSs = false) => gc.GetShExpand().GetShCommon(isSs);
        public static GcShCommon GetSsCommon(this ZaoJia_GcBase gc, bool isHt = false) => gc.GetShExpand().GetSsCommon(isHt);

        /// <summary>A settlement or an audit node; an audit node inside the contract.</summary>
        public static bool IsJsOrSh(this ZaoJia_GcBase gc) => gc.IsJs() || gc.IsSh();
        /// <summary>
        /// This is the same test as IsJsOrSh, so it is true for GcState 1 or 2.
        /// </summary>
        public static bool IsJsSh(this ZaoJia_GcBase gc) => gc.IsJsOrSh();
        /// <summary>
        /// This reads IsHtn from the audit expand, while IsHt in GcModelExtensions reads it from
        /// the settlement expand.
        /// </summary>
        public static bool IsShHt(this ZaoJia_GcBase gc) => gc.GetShExpand().IsHtn;

        /// <summary>The settlement / audit module's service, whatever kind of node is open.</summary>
        public static T GetJsSingle<T>(this ZaoJia_GcBase gc) => Alvorio.NetCore.Factory.Helpers.Singleton.SingletonHelper.GetSingle<T>((byte)1, Alvorio.NetCore.Factory.EnumServiceGlobalSetting.Js, "jssh");
        /// <summary>
        /// The only differences from GetJsSingle are the byte key 2 and the Sh setting.
        /// </summary>
        public static T GetShSingle<T>(this ZaoJia_GcBase gc) => Alvorio.NetCore.Factory.Helpers.Singleton.SingletonHelper.GetSingle<T>((byte)2, Alvorio.NetCore.Factory.EnumServiceGlobalSetting.Sh, "jssh");

        /// <summary>The property path of an audit-process record's field on the node.</summary>
        public static string GetShPropertyName(this ZaoJia_GcBase gc, InterfaceAndModel.Communication.ShProcessRecordData record, string propertyName)
            => $"ExpandModel[GcShExpand].ShProcessRecords[{gc.GetShExpand().ShProcessRecords.IndexOf(record)}].{propertyName}";

    }
}
