/*
 * Supplies the calculation settings used for construction-edition projects. It builds a
 * property-inject configuration lazily, once per instance, from a helper that is fetched once and
 * shared by all instances. Most other methods read flags or calculation data from the extension
 * objects attached to a project, zhys, dezc, dwhz or rcj. The `isSs` parameter has no effect on
 * `GetJsshCommon(gc)`, `GetGcJsshZzj` or `SetGcJsshZzj`, so all three act on the same data.
 * `GetSsCommon`, `AfterCalculate`, `FilterDwhzList` and `NeedCalDjJjcx` return fixed results or
 * pass their input straight through.
 */
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Interfaces;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.PropertyHelper;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsExpand;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Calculate
{
    /// <summary>
    /// 建设版计算扩展配置
    /// </summary>
    public class JsCalConfig : IJsshCalculateConfig
    {
        /// <summary>
        /// Static cache shared by every instance, filled from `SingletonHelper` the first time
        /// `ProInHelper` is read.
        /// </summary>
        private static PropertyInjectHelper _proInHelper;
        /// <summary>
        /// Per-instance cache that `PropertyConfig` fills on first read.
        /// </summary>
        private IPropertyConfig _propertyConfig;

        /// <summary>
        ///     建设版属性注入配置帮助类
        /// </summary>
        public static PropertyInjectHelper ProInHelper =>
            _proInHelper ?? (_proInHelper = SingletonHelper.GetSingle<PropertyInjectHelper>());

        /// <summary>
        /// `CreatePropertyConfig` runs only on the first read, so a subclass override takes effect
        /// only if it is in place before that read. It runs again only if it returned null.
        /// </summary>
        public IPropertyConfig PropertyConfig => _propertyConfig ?? (_propertyConfig = CreatePropertyConfig());

        /// <summary>
        ///     创建属性注入配置
        /// </summary>
        /// <returns></returns>
        protected virtual IPropertyConfig CreatePropertyConfig()
        {
            return ProInHelper.GetJsPropertyConfig();
        }

        /// <summary>
        /// The `fq` value is captured by the zhys factory below, so every zhys inject object made
        /// through this config carries that same `fq`.
        /// </summary>
        public virtual IPropertyConfig CreateFqPropertyConfig(int fq)
        {
            // This goes through `CreatePropertyConfig` rather than the cached `PropertyConfig`, so
            // `_propertyConfig` is neither read nor set here. The result must be a
            // `JsPropertyInjectConfig`, or the cast throws `InvalidCastException`.
            var config = (JsPropertyInjectConfig)CreatePropertyConfig();
            config.CreateZhysPropertyChangeFunc = o => new JsZhysFqPropertyInject(o, o.GetJsCommon(), fq);
            return config;
        }

        /// <summary>
        ///     判断是否是合同内
        /// </summary>
        /// <param name="gc"></param>
        /// <returns></returns>
        public bool CheckIsHtn(ZaoJia_GcBase gc)
        {
            var jsExpand = gc.GetJsExpand();
            return jsExpand.IsHtn;
        }

        public bool CheckIsHtn(ZaoJia_GC_Zhys zhys)
        {
            var zhysJsExpand = zhys.GetJsExpand();
            return zhysJsExpand.IsHtn;
        }

        public GcJsCommon GetJsshCommon(ZaoJia_GcBase gc, bool isSs = false)
        {
            return gc.GetJsCommon();
        }

        public decimal GetGcJsshZzj(ZaoJia_GcBase gc, bool isSs = false)
        {
            return gc.GetJsCommon().Zzj;
        }

        /// <summary>
        ///     获取工程的专业汇总合计行对应的Xmlb
        /// </summary>
        /// <param name="gc"></param>
        /// <returns></returns>
        public string GetGcJsshZzjDwhzXmlb(ZaoJia_GcBase gc)
        {
            // Looks up the xmlb of the overall summary row first, then checks whether that row
            // exists.
            var tchXmlb = SingletonHelper.GetSingle<CommonHelpers>().GetDwhzXmlbGczjTch(gc); //统筹汇总行的xmlb
            // Falls back when no dwhz row carries the summary xmlb. For example, if the list holds
            // only rows with other xmlb values, the gczj xmlb is returned instead.
            if (!gc.GetDwhzList().Any(o => o.Xmlb == tchXmlb))
            {
                return SingletonHelper.GetSingle<CommonHelpers>().GetDwhzXmlbGczj(gc);
            }

            return tchXmlb;
        }

        public void SetGcJsshZzj(ZaoJia_GcBase gc, decimal zzj, bool isSs = false)
        {
            gc.GetJsCommon().Zzj = zzj;
        }

        public ZhysJsCommon GetJsshCommon(ZaoJia_GC_Zhys zhys)
        {
            return zhys.GetJsCommon();
        }

        public bool CheckIsSpecial(ZaoJia_GC_Zhys zhys)
        {
            var jsExpand = zhys.GetJsExpand();
            return jsExpand.IsSpecial;
        }

        public DezcJsCommon GetJsshCommon(ZaoJia_GC_Dezc dezc)
        {
            return dezc.GetJsCommon();
        }

        /// <summary>
        /// This always returns null, so callers must handle a missing result.
        /// </summary>
        public DezcJsCommon GetSsCommon(ZaoJia_GC_Dezc dezc)
        {
            return null;
        }

        /// <summary>
        /// Returns 255 for any dwhz row whose common data has `IsTc` false. For other rows it
        /// returns the stored `DataType`, so a real `DataType` of 255 looks the same as a
        /// non-`IsTc` row.
        /// </summary>
        public byte GetDataType(ZaoJia_GC_Dwhz dwhz)
        {
            var dwhzTypeExpand = dwhz.GetJsExpand();

            if (!dwhzTypeExpand.GetJsCommon().IsTc)
            {
                return 255;
            }

            return dwhzTypeExpand.DataType;
        }

        /// <summary>
        ///     获取建设版Rcj计算通用内容(计算相关只支持建设版的数据)
        /// </summary>
        /// <param name="rcj"></param>
        /// <returns></returns>
        public XmRcjJsCommon GetJsshCommon(ZaoJia_Rcj rcj)
        {
            // `SetBaseData` is called before `GetJsCommon`, so the expand is loaded from this rcj
            // before its common data is read.
            var jsRcjExpand = rcj.GetJsExpand();
            jsRcjExpand.SetBaseData(rcj);
            var cal = jsRcjExpand.GetJsCommon();
            // Stores a back-reference so that later calculations on the returned common data can
            // reach the expand it came from.
            cal.CurRcjExpand = jsRcjExpand;
            return cal;
        }

        /// <summary>
        ///     获取建设版单位工程Rcj计算表的通用内容
        /// </summary>
        /// <param name="rcj"></param>
        /// <param name="gc"></param>
        /// <returns></returns>
        public RcjJsCommon GetJsshRcjCommon(ZaoJia_Rcj rcj, ZaoJia_GcBase gc)
        {
            return rcj.GetJsDwgcCommon(gc);
        }

        public void AfterCalculate(ZaoJia_GcBase gc)
        {
        }

        public IList<ZaoJia_GC_Dwhz> FilterDwhzList(IList<ZaoJia_GC_Dwhz> dwhzList)
        {
            return dwhzList;
        }

        public bool IsHtwGcTc(ZaoJia_GcBase gc)
        {
            // Returns false when either `gc` or its expand is null, so this never throws on a
            // missing project.
            return gc?.GetJsExpand()?.Cytc ?? false;
        }

        public bool NeedCalDjJjcx(ZaoJia_GC_Zhys zhys)
        {
            return true;
        }
    }
}
