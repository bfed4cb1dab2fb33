/*
 * Registers one creator under both "Js" and "Sh" that builds this class for a gc passing IsJs or
 * IsSh. The class supplies its own Zhys and Dezc function objects. Because both keys share the
 * creator, the created functions check CurrentGc.IsSh() themselves to choose between the Sh and Js
 * data.
 */
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.CommonAPI;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.GcFunctions.Js
{
    public class JsGcFunctions : GcFunctions_STD
    {
        public static void Register()
        {
            GcFunctions_STD.GcFunctionsCreateCheckHelper.RegisterGcFunctions("Js", GcModelExtensions.IsJs, CreateJsGcFunction);
            GcFunctions_STD.GcFunctionsCreateCheckHelper.RegisterGcFunctions("Sh", GcModelExtensions.IsSh, CreateJsGcFunction);
        }

        private static IGcFunctions_STD CreateJsGcFunction(ZaoJia_GcBase gc)
        {
            return new JsGcFunctions(gc);
        }


        /// <summary>
        /// Protected internal, so instances come through the registered creator or from within this
        /// assembly.
        /// </summary>
        protected internal JsGcFunctions(ZaoJia_GcBase gc) : base(gc)
        {
        }

        protected override IZhysCommonFunctions_STD InitZhysFunctions()
        {
            return new JsZhysCommonFunctions(this);
        }
        protected override IDezcFunctions_STD InitDezcFunctions()
        {
            // The Js Dezc functions receive this instance and are wrapped in
            // Dezc_Zhys_GlZcSb_Decorator, so callers get the decorator, not the Js object
            // directly.
            return new Dezc_Zhys_GlZcSb_Decorator(new JsDezcGcFunctions(this));
        }
    }
}
