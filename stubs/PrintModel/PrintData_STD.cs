// Stand-in for the host platform's report engine (Alvorio.ZaoJia.NetCore.WPF.PrintModel.PrintData_STD): its data-set cache,
// the child bands of the open report (ListReportSources), and its lookup of a data set by name, which asks the print-data
// classes it was given (the module's settlement/audit classes) in turn; the host's own budget-side sets are not stood in for.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

namespace Alvorio.ZaoJia.NetCore.WPF.PrintModel
{
    public class PrintData_STD
    {
        /// <summary>The data sets read for the report being printed, by table kind (shared with the print-data classes).</summary>
        public ConcurrentDictionary<EpDataType, object> DicGcSource { get; } = new ConcurrentDictionary<EpDataType, object>();

        /// <summary>The child bands of the report: which data set fills a band under which.</summary>
        public List<RepSourceRelation> ListReportSources { get; set; } = new List<RepSourceRelation>();

        /// <summary>The print-data classes the engine asks, each by its GetData(object[] {gc, name, filters, parent row, engine}).</summary>
        public List<Func<object[], object>> Providers { get; } = new List<Func<object[], object>>();

        /// <summary>The node being printed (its function set, GcFunc).</summary>
        public ZaoJia_GcBase Gc { get; set; }

        /// <summary>A data set by name: the first answer of the print-data classes (null: none serves it).</summary>
        public object GetData(ZaoJia_GcBase gc, string dataName, string[] filters, object obj = null)
        {
            foreach (var provider in Providers)
            {
                object data = provider(new object[] { gc, dataName, filters, obj, this });
                if (data != null) return data;
            }
            return null;
        }

        /// <summary>The measure rows under a measure section (its rows below, quotas and main materials left out).</summary>
        public void GetCsxmMx(ZaoJia_GC_Zhys fb, string[] filters, ref IList<ZaoJia_GC_Zhys> list)
        {
            foreach (ZaoJia_GC_Zhys row in fb.Descendants<ZaoJia_GC_Zhys>(false).Where(o => o.ZhysLb != 0 && o.ZhysLb != 5 && !o.IsDel))
            {
                list.Add(row);
            }
        }

        /// <summary>The function set of the node being printed.</summary>
        public GcFunctions GcFunc => new GcFunctions(Gc);

        public class GcFunctions
        {
            public GcFunctions(ZaoJia_GcBase gc) => Zhys = new ZhysFunctions(gc);

            public ZhysFunctions Zhys { get; }
        }

        public class ZhysFunctions
        {
            private readonly ZaoJia_GcBase _gc;

            public ZhysFunctions(ZaoJia_GcBase gc) => _gc = gc;

            /// <summary>The compositions of the quotas under a bill item.</summary>
            public List<ZaoJia_GC_Dezc> QdRcj(ZaoJia_GC_Zhys qd)
                => qd.Descendants<ZaoJia_GC_Zhys>(false).Where(o => o.ZhysLb == 0)
                    .SelectMany(de => _gc.TryGetDezcListByYsid(de.Id, out var list) ? list : new ListEx<ZaoJia_GC_Dezc>()).ToList();
        }

        /// <summary>A print row made from a model row: the properties of <typeparamref name="TS"/> copied by name (shallow:
        /// references such as Children are shared).</summary>
        public static TD AutoCopy<TS, TD>(TS source) where TD : new()
        {
            var target = new TD();
            if (source == null) return target;
            foreach (var property in typeof(TS).GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                var to = typeof(TD).GetProperties().Where(p => p.Name == property.Name && p.CanWrite && p.GetIndexParameters().Length == 0)
                    .FirstOrDefault(p => p.PropertyType.IsAssignableFrom(property.PropertyType));
                to?.SetValue(target, property.GetValue(source));
            }
            return target;
        }

        /// <summary>A number in Chinese (一, 二, … 十一 …) for band headers.</summary>
        public static string Convert2Chinese(int number)
        {
            string[] digits = { "零", "一", "二", "三", "四", "五", "六", "七", "八", "九" };
            if (number < 10) return digits[number];
            if (number < 20) return "十" + (number % 10 == 0 ? "" : digits[number % 10]);
            return digits[number / 10] + "十" + (number % 10 == 0 ? "" : digits[number % 10]);
        }
    }

    /// <summary>A child band of a report: the data set (DataName) filling a band under another (ParentDataName), with its filters ("1;3").</summary>
    public class RepSourceRelation
    {
        public string ParentDataName { get; set; }
        public string DataName { get; set; }
        public string Filters { get; set; }
    }

    /// <summary>The host's object helpers of the report engine.</summary>
    public static class PrintModelExtension
    {
        /// <summary>A print row made from a model row (see PrintData_STD.AutoCopy).</summary>
        public static TD AutoCopy<TS, TD>(this TS source) where TD : new() => PrintData_STD.AutoCopy<TS, TD>(source);

        /// <summary>The first / last <paramref name="length"/> characters of a text (all of it when shorter), as the report data reaches
        /// the host's text helpers (the other files reach them in Alvorio.NetCore.Factory.Helpers).</summary>
        public static string Left(this string text, int length) => text.Length <= length ? text : text.Substring(0, length);

        public static string Right(this string text, int length) => text.Length <= length ? text : text.Substring(text.Length - length);
    }
}
