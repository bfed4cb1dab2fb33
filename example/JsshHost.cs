using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.GcFunctions.Js;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.IO;

namespace Jssh.Example
{
    /// <summary>The host's part: registers the module's services as the host finds them and opens projects.</summary>
    public static class JsshHost
    {
        private static bool _started;

        public static void Start()
        {
            if (_started) return;
            _started = true;
            SingletonHelper.Register(typeof(JsIOService).Assembly);
            SingletonHelper.Register(typeof(CommonHelpers).Assembly);
            // The host hands the module's compare-audit set-up to its save service.
            SingletonHelper.GetSingle<IJsshSave>().SetCreateDbShDataSetHelpersFunc((xmMc, ss, sh) => new DbShDataSetHelpers(xmMc, ss, sh));
            // The module's start-up: its settlement and audit nodes get its own gc functions.
            JsGcFunctions.Register();
        }

        /// <summary>Opens a project file and makes its kind (GcState 1 settlement, 2 audit) the one services resolve for.</summary>
        public static GlobalZaoJia Open(string path)
        {
            Start();
            string guid = IOFunctions_STD.GetInstance().ReadFile(path, out _, out _).First();
            GlobalZaoJia data = GlobalZaoJia.ZaoJiaData[guid];
            SingletonHelper.Keys = KeysFor(data.Project.GcState);
            return data;
        }

        public static object[] KeysFor(byte gcState) => gcState switch
        {
            2 => new object[] { 2, ImplType.Shj, EnumServiceGlobalSetting.Sh, "jssh" },
            _ => new object[] { 1, EnumServiceGlobalSetting.Js, "jssh" },
        };
    }
}
