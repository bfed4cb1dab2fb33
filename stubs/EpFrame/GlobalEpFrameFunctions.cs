// Stand-in for the host platform's frame functions (Alvorio.ZaoJia.NetCore.WPF.EpFrame): object creation.
using System;

namespace Alvorio.ZaoJia.NetCore.WPF.EpFrame
{
    public static class GlobalEpFrameFunctions
    {
        /// <summary>Creates an object of a type (the host's may substitute a registered subclass) with constructor arguments.</summary>
        public static T CreateObjectWithParams<T>(Type type, params object[] args) => (T)Activator.CreateInstance(type, args);
    }
}
