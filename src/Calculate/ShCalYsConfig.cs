/*
 * Budget calculation config that starts from the default property-injection config. It swaps in Sh
 * injectors for items and quotas, each bound to that object's own Sh common. The helper cache here
 * is this class's own static and is not shared with ShCalConfig's. The resulting config is built
 * once per instance on first access. CheckIsHtn reads the item's IsHtn flag.
 */
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Interfaces;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Models;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.PropertyHelper;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Calculate
{
    public class ShCalYsConfig : IYsCalculateConfig
    {
        private static PropertyInjectHelper _proInHelper;

        public static PropertyInjectHelper ProInHelper => _proInHelper ?? (_proInHelper = SingletonHelper.GetSingle<PropertyInjectHelper>());

        private IPropertyConfig _propertyConfig;

        public IPropertyConfig PropertyConfig => _propertyConfig ?? (_propertyConfig = CreatePropertyConfig());

        protected virtual IPropertyConfig CreatePropertyConfig()
        {
            // The cast requires the default config to be a DefaultPropertyInjectConfig. Otherwise
            // InvalidCastException is thrown on the first read of PropertyConfig.
            var config = (DefaultPropertyInjectConfig)ProInHelper.GetDefaultPropertyConfig();
            config.CreateZhysPropertyChangeFunc = zhys => new ShZhysPropertyInject(zhys, zhys.GetShCommon());
            config.CreateDezcPropertyChangeFunc = dezc => new ShDezcPropertyInject(dezc, dezc.GetShCommon());
            return config;
        }
        public bool CheckIsHtn(ZaoJia_GC_Zhys zhys) => zhys.GetShExpand().IsHtn;
    }
}
