using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand.Options;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand
{
    /// <summary>Where a bill item, quota or measure keeps its audited ("Sh"), submitted ("Ss"), contract ("SsHt") and round copies.</summary>
    public class ZhysShExpand : AbsJsshExpandBase<ZhysShCommon>, IJsshSetJsData<ZaoJia_GC_Zhys>, Interfaces.IZhysJsshExpand
    {
        /// <summary>The row is inside the contract (合同内), and priced by a special rule (特殊项).</summary>
        public bool IsHtn { get; set; }
        public bool IsSpecial { get; set; }


        /// <summary>The row these values belong to (set when the row hands them out).</summary>
        [Newtonsoft.Json.JsonIgnore]
        public ZaoJia_GC_Zhys Owner { get; set; }

        public Backup.JsshZhysBackup GetBackup() => Owner.GetBackup();
        /// <summary>The audited values were taken from settlement values.</summary>
        public bool IsJsData { get; set; }

        public ZhysShCommon GetShCommon(bool isSs = false) => GetCommon(isSs ? "Ss" : "Sh");

        /// <summary>The submitted values, made when missing (<paramref name="isCreate"/>: they always are).</summary>
        public ZhysShCommon GetSsCommon(bool isCreate = false) => GetCommon("Ss");

        /// <summary>The submitted and/or audited values start as the settlement values; the submitted copy records the row it came from.</summary>
        public void SetJsData(ZaoJia_GcBase gc, ZaoJia_GC_Zhys model, JsDataToShOptions options)
        {
            ZhysJsCommon js = model.GetJsCommon();
            (IsHtn, IsSpecial) = (model.GetJsExpand().IsHtn, model.GetJsExpand().IsSpecial);
            if (options.IsSs)
            {
                var ss = CommonCopy.To<ZhysShCommon>(js);
                ss.DbShSsId = model.Id;
                DataDictionary["Ss"] = ss;
            }
            if (options.IsSh) DataDictionary["Sh"] = CommonCopy.To<ZhysShCommon>(js);
            // audited values without submitted ones: the row stands unmatched until a compare finds its submitted row
            if (!options.IsSs) DbShState = EnumDbShState.Redundant;
        }
    }

    /// <summary>Where a other-items row keeps its audited ("Sh"), submitted ("Ss"), contract ("SsHt") and round copies.</summary>
    public class QtxmShExpand : AbsJsshExpandBase<QtxmShCommon>, IJsshSetJsData<ZaoJia_GC_Qtxm>
    {

        /// <summary>The row these values belong to (set when the row hands them out).</summary>
        [Newtonsoft.Json.JsonIgnore]
        public ZaoJia_GC_Qtxm Owner { get; set; }

        public Backup.JsshQtxmBackup GetBackup() => Owner.GetBackup();
        /// <summary>The audited values were taken from settlement values.</summary>
        public bool IsJsData { get; set; }

        public QtxmShCommon GetShCommon(bool isSs = false) => GetCommon(isSs ? "Ss" : "Sh");

        public QtxmShCommon GetSsCommon(bool isHt = false) => GetCommon(isHt ? "SsHt" : "Ss");

        /// <summary>The submitted and/or audited values start as the settlement values; the submitted copy records the row it came from.</summary>
        public void SetJsData(ZaoJia_GcBase gc, ZaoJia_GC_Qtxm model, JsDataToShOptions options)
        {
            QtxmJsCommon js = model.GetJsCommon();
            if (options.IsSs)
            {
                var ss = CommonCopy.To<QtxmShCommon>(js);
                ss.DbShSsId = model.Id;
                DataDictionary["Ss"] = ss;
            }
            if (options.IsSh) DataDictionary["Sh"] = CommonCopy.To<QtxmShCommon>(js);
            if (!options.IsSs) DbShState = EnumDbShState.Redundant;
        }
    }

    /// <summary>Where a provisional-sum row keeps its audited ("Sh"), submitted ("Ss"), contract ("SsHt") and round copies.</summary>
    public class ZljeShExpand : AbsJsshExpandBase<ZljeShCommon>, IJsshSetJsData<ZaoJia_GC_Zlje>
    {

        /// <summary>The row these values belong to (set when the row hands them out).</summary>
        [Newtonsoft.Json.JsonIgnore]
        public ZaoJia_GC_Zlje Owner { get; set; }

        public Backup.JsshZljeBackup GetBackup() => Owner.GetBackup();
        /// <summary>The audited values were taken from settlement values.</summary>
        public bool IsJsData { get; set; }

        public ZljeShCommon GetShCommon(bool isSs = false) => GetCommon(isSs ? "Ss" : "Sh");

        public ZljeShCommon GetSsCommon(bool isHt = false) => GetCommon(isHt ? "SsHt" : "Ss");

        /// <summary>The submitted and/or audited values start as the settlement values; the submitted copy records the row it came from.</summary>
        public void SetJsData(ZaoJia_GcBase gc, ZaoJia_GC_Zlje model, JsDataToShOptions options)
        {
            ZljeJsCommon js = model.GetJsCommon();
            if (options.IsSs)
            {
                var ss = CommonCopy.To<ZljeShCommon>(js);
                ss.DbShSsId = model.Id;
                DataDictionary["Ss"] = ss;
            }
            if (options.IsSh) DataDictionary["Sh"] = CommonCopy.To<ZljeShCommon>(js);
            if (!options.IsSs) DbShState = EnumDbShState.Redundant;
        }
    }

    /// <summary>Where a specialist provisional-estimate row keeps its audited ("Sh"), submitted ("Ss"), contract ("SsHt") and round copies.</summary>
    public class ZygczgjShExpand : AbsJsshExpandBase<ZygczgjShCommon>, IJsshSetJsData<ZaoJia_GC_Zygczg>
    {

        /// <summary>The row these values belong to (set when the row hands them out).</summary>
        [Newtonsoft.Json.JsonIgnore]
        public ZaoJia_GC_Zygczg Owner { get; set; }

        public Backup.JsshZygczgjBackup GetBackup() => Owner.GetBackup();
        /// <summary>The audited values were taken from settlement values.</summary>
        public bool IsJsData { get; set; }

        public ZygczgjShCommon GetShCommon(bool isSs = false) => GetCommon(isSs ? "Ss" : "Sh");

        public ZygczgjShCommon GetSsCommon(bool isHt = false) => GetCommon(isHt ? "SsHt" : "Ss");

        /// <summary>The submitted and/or audited values start as the settlement values; the submitted copy records the row it came from.</summary>
        public void SetJsData(ZaoJia_GcBase gc, ZaoJia_GC_Zygczg model, JsDataToShOptions options)
        {
            ZygczgjJsCommon js = model.GetJsCommon();
            if (options.IsSs)
            {
                var ss = CommonCopy.To<ZygczgjShCommon>(js);
                ss.DbShSsId = model.Id;
                DataDictionary["Ss"] = ss;
            }
            if (options.IsSh) DataDictionary["Sh"] = CommonCopy.To<ZygczgjShCommon>(js);
            if (!options.IsSs) DbShState = EnumDbShState.Redundant;
        }
    }

    /// <summary>Where a day-work row keeps its audited ("Sh"), submitted ("Ss"), contract ("SsHt") and round copies.</summary>
    public class JrgShExpand : AbsJsshExpandBase<JrgShCommon>, IJsshSetJsData<ZaoJia_GC_Jrg>
    {

        /// <summary>The row these values belong to (set when the row hands them out).</summary>
        [Newtonsoft.Json.JsonIgnore]
        public ZaoJia_GC_Jrg Owner { get; set; }

        public Backup.JsshJrgBackup GetBackup() => Owner.GetBackup();
        /// <summary>The audited values were taken from settlement values.</summary>
        public bool IsJsData { get; set; }

        public JrgShCommon GetShCommon(bool isSs = false) => GetCommon(isSs ? "Ss" : "Sh");

        public JrgShCommon GetSsCommon(bool isHt = false) => GetCommon(isHt ? "SsHt" : "Ss");

        /// <summary>The submitted and/or audited values start as the settlement values; the submitted copy records the row it came from.</summary>
        public void SetJsData(ZaoJia_GcBase gc, ZaoJia_GC_Jrg model, JsDataToShOptions options)
        {
            JrgJsCommon js = model.GetJsCommon();
            if (options.IsSs)
            {
                var ss = CommonCopy.To<JrgShCommon>(js);
                ss.DbShSsId = model.Id;
                DataDictionary["Ss"] = ss;
            }
            if (options.IsSh) DataDictionary["Sh"] = CommonCopy.To<JrgShCommon>(js);
            if (!options.IsSs) DbShState = EnumDbShState.Redundant;
        }
    }

    /// <summary>Where a service-fee row keeps its audited ("Sh"), submitted ("Ss"), contract ("SsHt") and round copies.</summary>
    public class ZcbfwfShExpand : AbsJsshExpandBase<ZcbfwfShCommon>, IJsshSetJsData<ZaoJia_GC_Zcbfwf>
    {

        /// <summary>The row these values belong to (set when the row hands them out).</summary>
        [Newtonsoft.Json.JsonIgnore]
        public ZaoJia_GC_Zcbfwf Owner { get; set; }

        public Backup.JsshZcbfwfBackup GetBackup() => Owner.GetBackup();
        /// <summary>The audited values were taken from settlement values.</summary>
        public bool IsJsData { get; set; }

        public ZcbfwfShCommon GetShCommon(bool isSs = false) => GetCommon(isSs ? "Ss" : "Sh");

        public ZcbfwfShCommon GetSsCommon(bool isHt = false) => GetCommon(isHt ? "SsHt" : "Ss");

        /// <summary>The submitted and/or audited values start as the settlement values; the submitted copy records the row it came from.</summary>
        public void SetJsData(ZaoJia_GcBase gc, ZaoJia_GC_Zcbfwf model, JsDataToShOptions options)
        {
            ZcbfwfJsCommon js = model.GetJsCommon();
            if (options.IsSs)
            {
                var ss = CommonCopy.To<ZcbfwfShCommon>(js);
                ss.DbShSsId = model.Id;
                DataDictionary["Ss"] = ss;
            }
            if (options.IsSh) DataDictionary["Sh"] = CommonCopy.To<ZcbfwfShCommon>(js);
            if (!options.IsSs) DbShState = EnumDbShState.Redundant;
        }
    }

    /// <summary>Where a claim/site-visa row keeps its audited ("Sh"), submitted ("Ss"), contract ("SsHt") and round copies.</summary>
    public class SpxcqzShExpand : AbsJsshExpandBase<SpxcqzShCommon>, IJsshSetJsData<ZaoJia_GC_Spxcqz>
    {

        /// <summary>The row these values belong to (set when the row hands them out).</summary>
        [Newtonsoft.Json.JsonIgnore]
        public ZaoJia_GC_Spxcqz Owner { get; set; }

        public Backup.JsshSpxcqzBackup GetBackup() => Owner.GetBackup();
        /// <summary>The audited values were taken from settlement values.</summary>
        public bool IsJsData { get; set; }

        public SpxcqzShCommon GetShCommon(bool isSs = false) => GetCommon(isSs ? "Ss" : "Sh");

        public SpxcqzShCommon GetSsCommon(bool isHt = false) => GetCommon(isHt ? "SsHt" : "Ss");

        /// <summary>The submitted and/or audited values start as the settlement values; the submitted copy records the row it came from.</summary>
        public void SetJsData(ZaoJia_GcBase gc, ZaoJia_GC_Spxcqz model, JsDataToShOptions options)
        {
            SpxcqzJsCommon js = model.GetJsCommon();
            if (options.IsSs)
            {
                var ss = CommonCopy.To<SpxcqzShCommon>(js);
                ss.DbShSsId = model.Id;
                DataDictionary["Ss"] = ss;
            }
            if (options.IsSh) DataDictionary["Sh"] = CommonCopy.To<SpxcqzShCommon>(js);
            if (!options.IsSs) DbShState = EnumDbShState.Redundant;
        }
    }

    /// <summary>Where a unit-summary row keeps its audited ("Sh"), submitted ("Ss"), contract ("SsHt") and round copies.</summary>
    public class DwhzShExpand : AbsJsshExpandBase<DwhzShCommon>, IJsshSetJsData<ZaoJia_GC_Dwhz>
    {
        /// <summary>Which total with rcj adjustments the line carries (DwhzJsshDataTypeEnum), when it adjusts prices.</summary>
        public byte DataType { get; set; }


        /// <summary>The row these values belong to (set when the row hands them out).</summary>
        [Newtonsoft.Json.JsonIgnore]
        public ZaoJia_GC_Dwhz Owner { get; set; }

        public Backup.JsshDwhzBackup GetBackup() => Owner.GetBackup();
        /// <summary>The audited values were taken from settlement values.</summary>
        public bool IsJsData { get; set; }

        public DwhzShCommon GetShCommon(bool isSs = false) => GetCommon(isSs ? "Ss" : "Sh");

        public DwhzShCommon GetSsCommon(bool isHt = false) => GetCommon(isHt ? "SsHt" : "Ss");

        /// <summary>The submitted and/or audited values start as the settlement values; the submitted copy records the row it came from.</summary>
        public void SetJsData(ZaoJia_GcBase gc, ZaoJia_GC_Dwhz model, JsDataToShOptions options)
        {
            DwhzJsCommon js = model.GetJsCommon();
            if (options.IsSs)
            {
                var ss = CommonCopy.To<DwhzShCommon>(js);
                ss.DbShSsId = model.Id;
                DataDictionary["Ss"] = ss;
            }
            if (options.IsSh) DataDictionary["Sh"] = CommonCopy.To<DwhzShCommon>(js);
            if (!options.IsSs) DbShState = EnumDbShState.Redundant;
        }
    }

    /// <summary>Where a quota composition keeps its audited ("Sh"), submitted ("Ss"), contract ("SsHt") and round copies.</summary>
    public class DezcShExpand : AbsJsshExpandBase<DezcShCommon>, IJsshSetJsData<ZaoJia_GC_Dezc>
    {

        /// <summary>The row these values belong to (set when the row hands them out).</summary>
        [Newtonsoft.Json.JsonIgnore]
        public ZaoJia_GC_Dezc Owner { get; set; }

        public Backup.JsshDezcBackup GetBackup() => Owner.GetBackup();
        /// <summary>The audited values were taken from settlement values.</summary>
        public bool IsJsData { get; set; }

        public DezcShCommon GetShCommon(bool isSs = false) => GetCommon(isSs ? "Ss" : "Sh");

        public DezcShCommon GetSsCommon(bool isHt = false) => GetCommon(isHt ? "SsHt" : "Ss");

        /// <summary>The submitted and/or audited values start as the settlement values; the submitted copy records the row it came from.</summary>
        public void SetJsData(ZaoJia_GcBase gc, ZaoJia_GC_Dezc model, JsDataToShOptions options)
        {
            DezcJsCommon js = model.GetJsCommon();
            if (options.IsSs)
            {
                var ss = CommonCopy.To<DezcShCommon>(js);
                ss.DbShSsId = model.Id;
                DataDictionary["Ss"] = ss;
            }
            if (options.IsSh) DataDictionary["Sh"] = CommonCopy.To<DezcShCommon>(js);
        }
    }

    /// <summary>Where a material-statistics line keeps its audited ("Sh") values.</summary>
    public class SclbMxShExpand : AbsJsshExpandBase<SclbMxShCommon>
    {
        public SclbMxShExpand() => DataDictionary["Sh"] = new SclbMxShCommon();
    }

    /// <summary>Where a unit-price breakdown line keeps its submitted ("Ss") values and its compare-audit state.</summary>
    public class FuZhuJjcxShExpand : AbsJsshExpandBase<FuZhuJjcxShCommon>
    {
        public FuZhuJjcxShCommon GetSsCommon() => GetCommon("Ss");
    }
}
