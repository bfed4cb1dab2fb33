/*
 * Supplies the budget-calculation settings. On first use of `PropertyConfig`, it takes the default
 * property-inject configuration and installs factories for zhys and dezc. Each object then gets a
 * construction-edition inject bound to its own js common data. `CheckIsHtn` reports the
 * contract-internal flag stored on a zhys's js expand.
 */
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Interfaces;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.PropertyHelper;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Calculate
{
    /// <summary>
    /// 建设版预算计算扩展配置
    /// </summary>
    public class JsCalYsConfig : IYsCalculateConfig
    {
        private static PropertyInjectHelper _proInHelper;
        private IPropertyConfig _propertyConfig;

        /// <summary>
        ///     建设版属性注入配置帮助类
        /// </summary>
        public static PropertyInjectHelper ProInHelper =>
            _proInHelper ?? (_proInHelper = SingletonHelper.GetSingle<PropertyInjectHelper>());

        /// <summary>
        /// `CreatePropertyConfig` runs only on the first read, and its result is reused for the
        /// life of the instance.
        /// </summary>
        public IPropertyConfig PropertyConfig => _propertyConfig ?? (_propertyConfig = CreatePropertyConfig());

        /// <summary>
        ///     创建属性注入配置
        /// </summary>
        /// <returns></returns>
        protected virtual IPropertyConfig CreatePropertyConfig()
        {
            // The default configuration must be a `DefaultPropertyInjectConfig`, or the cast
            // throws. The two factories are then set on the object that was returned.
            var config = (DefaultPropertyInjectConfig)ProInHelper.GetDefaultPropertyConfig();
            config.CreateZhysPropertyChangeFunc =
                zhys => new JsZhysPropertyInject(zhys, zhys.GetJsCommon());
            config.CreateDezcPropertyChangeFunc = dezc =>
                new JsDezcPropertyInject(dezc, dezc.GetJsCommon());
            return config;
        }

        /// <summary>
        ///     判断是否是合同内
        /// </summary>
        /// <param name="zhys"></param>
        /// <returns></returns>
        public bool CheckIsHtn(ZaoJia_GC_Zhys zhys)
        {
            var zhysJsExpand = zhys.GetJsExpand();
            return zhysJsExpand.IsHtn;
        }
    }
}
