/*
 * Fills gc's Gcxx data through its SetGcxx extension and does nothing when gc is null; subclasses
 * can override SetGcData.
 */
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.YsToJs
{
    public class JsSetGcxx : IJsshSetGcData
    {
        private IJsshRcj _jsshRcjApi;
        /// <summary>
        /// Resolved from SingletonHelper on first access, then cached in _jsshRcjApi.
        /// </summary>
        protected IJsshRcj JsshRcjApi => _jsshRcjApi ?? (_jsshRcjApi = SingletonHelper.GetSingle<IJsshRcj>());

        public virtual void SetGcData(ZaoJia_GcBase gc)
        {
            gc?.SetGcxx();
        }
    }
}
