// Stand-in for the host platform's frame functions (Alvorio.ZaoJia.NetCore.WPF.EpFrame): object creation and the frame's
// own services (those of the module are found through SingletonHelper).
using System;
using System.Collections.Generic;
using Alvorio.NetCore.Factory.Helpers.Singleton;

namespace Alvorio.ZaoJia.NetCore.WPF.EpFrame
{
    public class GlobalEpFrameFunctions
    {
        private static readonly GlobalEpFrameFunctions Instance = new GlobalEpFrameFunctions();

        public static GlobalEpFrameFunctions GetInstance() => Instance;

        /// <summary>Creates an object of a type (the host's may substitute a registered subclass) with constructor arguments.</summary>
        public static T CreateObjectWithParams<T>(Type type, params object[] args) => (T)Activator.CreateInstance(type, args);

        public GlobalEpFrameFunctions HandleEpFrame => this;

        public GlobalEpFrameFunctions GetSingletonFunctions() => this;

        private static readonly Dictionary<Type, object> FrameServices = new Dictionary<Type, object>
        {
            [typeof(InterfaceAndModel.Interface.ModuleInterface.IQtxmService)] = new InterfaceAndModel.Interface.ModuleInterface.QtxmService(),
            [typeof(InterfaceAndModel.Interface.ServiceInterface.ICoreService)] = new InterfaceAndModel.Interface.ServiceInterface.CoreService(),
        };

        public T GetSingle<T>() => FrameServices.TryGetValue(typeof(T), out object service) ? (T)service : SingletonHelper.GetSingle<T>();

        /// <summary>A module's service registered under a key.</summary>
        public T GetSingleByKey<T>(object key) => SingletonHelper.GetSingle<T>(key);
    }
}
