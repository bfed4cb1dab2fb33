/*
 * Implements IJsshSetGcData by passing gc straight to DwhzAddJsshData on the shared
 * DwgcDataYsToJsHelpers instance.
 */
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.YsToJs
{
    public class JsAddDwhz : IJsshSetGcData
    {
        public void SetGcData(ZaoJia_GcBase gc)
        {
            // The helper is looked up through SingletonHelper on every call, not cached.
            SingletonHelper.GetSingle<DwgcDataYsToJsHelpers>().DwhzAddJsshData(gc);
        }
    }
}
