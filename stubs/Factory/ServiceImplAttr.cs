// Stand-in for the host platform's Alvorio.NetCore.Factory service attribute (not rebuilt here).
using System;
using System.Collections.Generic;

namespace Alvorio.NetCore.Factory
{
    public enum EnumServiceGlobalSetting { None, Js, Sh }

    public enum ImplType { None, Shj }

    public enum ImplLevel { Base, Child }

    /// <summary>Marks a class as the implementation of a service, for the keys it names (module, gc kind, setting).</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class ServiceImplAttr : Attribute
    {
        public Type ServiceType { get; }
        public IReadOnlyList<object> Keys { get; }
        public bool IsSingle { get; }

        public ServiceImplAttr(Type serviceType, bool isSingle) : this(serviceType, null, isSingle) { }

        public ServiceImplAttr(Type serviceType, object key = null, bool isSingle = true, bool isCover = false,
            EnumServiceGlobalSetting globalSetting = EnumServiceGlobalSetting.None)
        {
            ServiceType = serviceType;
            IsSingle = isSingle;
            var keys = new List<object>();
            if (key is object[] many) keys.AddRange(many);
            else if (key != null) keys.Add(key);
            if (globalSetting != EnumServiceGlobalSetting.None) keys.Add(globalSetting);
            Keys = keys;
        }
    }
}
