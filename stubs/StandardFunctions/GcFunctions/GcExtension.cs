// Stand-in for the host platform's gc extensions (Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension).
using System;
using System.Collections;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

namespace Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension
{
    public static class GcExtension
    {
        public static System.Collections.Generic.Dictionary<int, ZaoJia_Rcj> GetXmRcjDic(ZaoJia_GcBase gc) => GcTableExtension.GetXmRcjDic(gc);
        public static DictionaryEx<int, ListEx<ZaoJia_GC_Dezc>> GetDezcDic(ZaoJia_GcBase gc) => gc.GetDezcDic();

        public static System.Collections.Generic.HashSet<TKey> ToHashSet<T, TKey>(this System.Collections.Generic.IEnumerable<T> source, Func<T, TKey> key) => new System.Collections.Generic.HashSet<TKey>(source.Select(key));

        /// <summary>The project is a tender (招投标) / an electronic tender (电子投标), per project info XMGK/ISTB, XMGK/ISDZTB.</summary>
        public static bool IsTb(this ZaoJia_GcBase gc) => gc.Xm.GetValue("XMGK", "ISTB") == "true";
        public static bool IsDzTb(this ZaoJia_GcBase gc) => gc.Xm.GetValue("XMGK", "ISDZTB") == "true";

        /// <summary>How difference/control-price materials are adjusted (XMGK/CEZSTZFS): "0" by the reference price (参考价), else by the floating price.</summary>
        public static string GetCeZsTzfs(this ZaoJia_GcBase gc) => gc.Xm.GetValue("XMGK", "CEZSTZFS") ?? "0";

        /// <summary>The module's service for the node's kind (GcState 0 budget, 1 settlement, 2 audit; "YsSh" first for an audit whose
        /// project is marked JSSH/ISYSSH, a budget audit), else the current one.</summary>
        public static T GetSingle<T>(this ZaoJia_GcBase gc) => Alvorio.NetCore.Factory.Helpers.Singleton.SingletonHelper.GetSingle<T>(
            (gc.GcState == 2 && gc.Xm.GetValue("JSSH", "ISYSSH") == "true" ? new object[] { "YsSh", gc.GcState } : new object[] { gc.GcState })
            .Concat(Alvorio.NetCore.Factory.Helpers.Singleton.SingletonHelper.Keys).ToArray());

        /// <summary>Runs an action on each row of one of the node's tables (the quota compositions: on each composition).</summary>
        public static void GcDataDoAction<T>(this ZaoJia_GcBase gc, EpDataType type, Action<ZaoJia_GcBase, T> action)
        {
            IEnumerable data = gc.GcData(type);
            var rows = data is IDictionary dictionary ? dictionary.Values.Cast<IEnumerable>().SelectMany(l => l.Cast<object>()) : data.Cast<object>();
            foreach (T row in rows.OfType<T>().ToList()) action(gc, row);
        }
    }
}
