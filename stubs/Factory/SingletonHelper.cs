// Stand-in for the host platform's service locator (Alvorio.NetCore.Factory.Helpers.Singleton): the host scans the
// module's assembly for [ServiceImplAttr] and resolves a service for the keys of the project kind that is open;
// it also learns the module's expand-data classes by name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Alvorio.NetCore.Factory.Helpers.Singleton
{
    public static class SingletonHelper
    {
        private static readonly List<(ServiceImplAttr Attr, Type Impl)> Services = new List<(ServiceImplAttr, Type)>();
        private static readonly List<Type> Types = new List<Type>();
        private static readonly Dictionary<Type, object> Singles = new Dictionary<Type, object>();

        /// <summary>The keys of the open project kind, most specific first ("jssh", the gc kind 1/2, "YsSh", …).</summary>
        public static object[] Keys { get; set; } = Array.Empty<object>();

        /// <summary>The host's own services (those of other modules it stands in for) are there from the start.</summary>
        static SingletonHelper()
        {
            foreach (Type type in typeof(SingletonHelper).Assembly.GetTypes())
            {
                foreach (ServiceImplAttr attr in type.GetCustomAttributes<ServiceImplAttr>()) Services.Add((attr, type));
            }
        }

        public static void Register(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract))
            {
                Types.Add(type);
                if (typeof(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.Expand.IExpandModelInfo).IsAssignableFrom(type))
                {
                    Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ExpandModel.Types[type.Name] = type;
                }
                foreach (ServiceImplAttr attr in type.GetCustomAttributes<ServiceImplAttr>())
                {
                    Services.Add((attr, type));
                }
            }
        }

        public static T GetSingle<T>() => (T)GetSingle(typeof(T), Keys);

        public static T GetSingle<T>(params object[] keys) => (T)GetSingle(typeof(T), keys);

        public static object GetSingle(Type type, object[] keys)
        {
            var found = Services.Where(s => s.Attr.ServiceType == type).ToList();
            (ServiceImplAttr Attr, Type Impl) chosen = default;
            foreach (object key in keys)
            {
                chosen = found.FirstOrDefault(s => s.Attr.Keys.Any(k => SameKey(k, key)));
                if (chosen.Impl != null) break;
            }
            if (chosen.Impl == null) chosen = found.FirstOrDefault(s => s.Attr.Keys.Count == 0);
            if (chosen.Impl == null)
            {
                Type impl = type.IsClass && !type.IsAbstract ? type : Types.SingleOrDefault(type.IsAssignableFrom)
                    ?? throw new InvalidOperationException("No implementation registered for " + type.FullName);
                chosen = (null, impl);
            }
            if (chosen.Attr?.IsSingle == false) return Activator.CreateInstance(chosen.Impl);
            lock (Singles)
            {
                if (!Singles.TryGetValue(chosen.Impl, out object single))
                {
                    Singles[chosen.Impl] = single = Activator.CreateInstance(chosen.Impl);
                }
                return single;
            }
        }

        private static bool SameKey(object a, object b)
        {
            if (a is string sa && b is string sb) return string.Equals(sa, sb, StringComparison.OrdinalIgnoreCase);
            if (a is Enum || b is Enum) return Equals(a, b);
            if (a is IConvertible && b is IConvertible && !(a is string) && !(b is string))
            {
                return Convert.ToInt64(a) == Convert.ToInt64(b);
            }
            return Equals(a, b);
        }
    }
}
