/*
 * Supplies the calculation engine with each project, item, quota, summary row and resource's Sh
 * calculation data, taken from GetShCommon/GetShExpand, or with the Ss data when isSs is set. The
 * property-injection config is built on first use from a PropertyInjectHelper singleton that all
 * instances share, and is then reused. CreateFqPropertyConfig instead builds a config whose items
 * get a period-bound injector. Rows whose current state is TcDel are dropped before summary and
 * price-component work. AfterCalculate refreshes match flags and then edit flags.
 */
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Interfaces;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Models;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.PropertyHelper;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Calculate
{
    public class ShCalConfig : IJsshCalculateConfig
    {
        /// <summary>
        /// Static, so one cached helper serves every instance, subclasses included. It is filled
        /// the first time ProInHelper is read.
        /// </summary>
        private static PropertyInjectHelper _proInHelper;

        public static PropertyInjectHelper ProInHelper => _proInHelper ?? (_proInHelper = SingletonHelper.GetSingle<PropertyInjectHelper>());

        private IPropertyConfig _propertyConfig;

        /// <summary>
        /// Built on the first read and kept for the instance's lifetime. A CreatePropertyConfig
        /// override only matters if it runs before that first read.
        /// </summary>
        public IPropertyConfig PropertyConfig => _propertyConfig ?? (_propertyConfig = CreatePropertyConfig());

        protected virtual IPropertyConfig CreatePropertyConfig()
        {
            return ProInHelper.GetShPropertyConfig();
        }

        /// <summary>
        /// Skips the cached PropertyConfig. The cast means an override of CreatePropertyConfig that
        /// returns anything other than ShPropertyInjectConfig throws InvalidCastException here.
        /// Each item's injector captures fq, so every item in this config uses the same value.
        /// </summary>
        public virtual IPropertyConfig CreateFqPropertyConfig(int fq)
        {
            var config = (ShPropertyInjectConfig)this.CreatePropertyConfig();
            config.CreateZhysPropertyChangeFunc = zhys => new ShZhysFqPropertyInject(zhys, zhys.GetShCommon(), fq);
            return config;
        }
        public bool CheckIsHtn(ZaoJia_GcBase gc) => gc.GetShExpand().IsHtn;
        public bool CheckIsHtn(ZaoJia_GC_Zhys zhys) => zhys.GetShExpand().IsHtn;

        public GcJsCommon GetJsshCommon(ZaoJia_GcBase gc, bool isSs = false)
        {
            // The cast gives both branches of the conditional a common type.
            return isSs ? (GcJsCommon)gc.GetSsCommon() : gc.GetShCommon();
        }

        public decimal GetGcJsshZzj(ZaoJia_GcBase gc, bool isSs = false)
        {
            // Picks the same source as GetJsshCommon for the same isSs. Reads and writes must pass
            // matching flags to touch the same Zzj.
            return isSs ? gc.GetSsCommon().Zzj : gc.GetShCommon().Zzj;
        }

        public string GetGcJsshZzjDwhzXmlb(ZaoJia_GcBase gc)
        {
            // IsYsSh decides which of the two CommonHelpers lookups builds the item category.
            return gc.IsYsSh()
                ? SingletonHelper.GetSingle<CommonHelpers>().GetDwhzXmlbGczj(gc)
                : SingletonHelper.GetSingle<CommonHelpers>().GetDwhzXmlbGczjTch(gc);
        }

        public void SetGcJsshZzj(ZaoJia_GcBase gc, decimal zzj, bool isSs = false)
        {
            (isSs ? (GcJsCommon)gc.GetSsCommon() : gc.GetShCommon()).Zzj = zzj;
        }

        public ZhysJsCommon GetJsshCommon(ZaoJia_GC_Zhys zhys)
        {
            return zhys.GetShCommon();
        }

        public bool CheckIsSpecial(ZaoJia_GC_Zhys zhys) => zhys.GetShExpand().IsSpecial;

        #region 定额

        public DezcJsCommon GetJsshCommon(ZaoJia_GC_Dezc dezc)
        {
            return dezc.GetShCommon();
        }

        public DezcJsCommon GetSsCommon(ZaoJia_GC_Dezc dezc)
        {
            return dezc.GetSsCommon();
        }

        #endregion

        #region 单位汇总表

        /// <summary>
        /// Returns 0xff when the Sh common's IsTc is false. Only when IsTc is true is the stored
        /// DataType used.
        /// </summary>
        public byte GetDataType(ZaoJia_GC_Dwhz dwhz)
        {
            var shExpand = dwhz.GetShExpand();
            if (!shExpand.GetShCommon().IsTc)
            {
                return 0xff;
            }

            return shExpand.DataType;
        }

        #endregion

        #region 人材机

        public XmRcjJsCommon GetJsshCommon(ZaoJia_Rcj rcj)
        {
            var rcjShExpand = rcj.GetShExpand();
            // SetBaseData refreshes the expansion from rcj before it is attached. The returned
            // common therefore always carries an expansion synced to this resource.
            rcjShExpand.SetBaseData(rcj);
            var common = rcj.GetShCommon();
            common.CurRcjExpand = rcjShExpand;
            return common;
        }

        public RcjJsCommon GetJsshRcjCommon(ZaoJia_Rcj rcj, ZaoJia_GcBase gc)
        {
            return rcj.GetShDwgcCommon(gc);
        }

        #endregion

        #region 其他

        /// <summary>
        /// 重新计算单位工程之后的处理
        /// </summary>
        public void AfterCalculate(ZaoJia_GcBase gc)
        {
            // Match flags are updated before the edit flags and notes for the project.
            SingletonHelper.GetSingle<IsMatchHelper>().UpdateYssIsMatch(gc);
            SingletonHelper.GetSingle<EditFlagHelper>().UpdateEditFlagAndZjSm(gc);
        }

        public IList<ZaoJia_GC_Dwhz> FilterDwhzList(IList<ZaoJia_GC_Dwhz> dwhzList)
        {
            // Returns a new list, leaving the input untouched. For example, three rows with one in
            // TcDel state give a two-row list.
            return dwhzList.Where(o => o.GetShExpand().GetCurrentDbShState() != EnumDbShState.TcDel).ToList();
        }

        #endregion

        public bool IsHtwGcTc(ZaoJia_GcBase gc)
        {
            // A null gc, a null expansion or a null Cytc all yield false.
            return gc?.GetShExpand()?.Cytc == true;
        }

        public bool NeedCalDjJjcx(ZaoJia_GC_Zhys zhys)
        {
            // A null item counts as needing calculation. A null expansion also gives true, because
            // a null state is not equal to TcDel.
            if (zhys == null)
                return true;
            var state = zhys.GetShExpand()?.GetCurrentDbShState();
            return state != EnumDbShState.TcDel;
        }

    }
}
