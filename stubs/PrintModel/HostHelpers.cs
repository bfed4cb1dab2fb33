// Stand-ins for the host platform's helpers and constants that the report-data classes use: object helpers
// (Alvorio.NetCore.Factory), the project tree below a node, the row-kind enums and constants, the pricing-program fee sets
// (Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model); plain.
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

namespace Alvorio.NetCore.Factory
{
    public static class ObjectHelperExtension
    {
        /// <summary>The object as <typeparamref name="T"/> (null when it is not one).</summary>
        public static T As<T>(this object value) where T : class => value as T;

        /// <summary>A cached data set as <typeparamref name="T"/>.</summary>
        public static T GetData<T>(this object value) where T : class => value as T;

        /// <summary>Copies the properties of <paramref name="source"/> into <paramref name="target"/> by name; returns the target.</summary>
        public static TD CopyAttribute<TS, TD>(this TS source, TD target)
        {
            foreach (var property in typeof(TS).GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                var to = typeof(TD).GetProperties().Where(p => p.Name == property.Name && p.CanWrite && p.GetIndexParameters().Length == 0)
                    .FirstOrDefault(p => p.PropertyType.IsAssignableFrom(property.PropertyType));
                to?.SetValue(target, property.GetValue(source));
            }
            return target;
        }
    }
}

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model
{
    public static class GcTreePrintExtension
    {
        /// <summary>The node and every node below it in the project tree, in tree order.</summary>
        public static List<T> ThisWithAllChildren<T>(this T gc, IEnumerable<T> tree) where T : ZaoJia_GcBase
        {
            var result = new List<T> { gc };
            foreach (T child in gc.Children(tree)) result.AddRange(child.ThisWithAllChildren(tree));
            return result;
        }

        /// <summary>The rows under a row, depth first, the row itself first.</summary>
        public static List<T> Descendants<T>(this ParentAndChildren row) where T : ParentAndChildren => row.Descendants<T>(true);
    }

    /// <summary>The kinds of bill rows (ZhysLb) as the report data names them: quota, bill item, division (with its levels Cch 0–3),
    /// measure heading, main material/equipment.</summary>
    public enum ZhysLbEnum : byte { dxm = 0, jcsgf = 1, dbbd = 3, cj = 4, cscs = 5 }

    /// <summary>The kinds of measure rows (Cslb): bill items (分部分项) 0, measures priced by unit (单价措施) 2.</summary>
    public enum CslbEnum : byte { fbfx = 0, dj = 2 }

    /// <summary>The rcj classes (RcjLb).</summary>
    public enum RcjLb : byte { 人工 = 1, 材料 = 2, 机械 = 3 }

    /// <summary>The specialty of a unit project (DWGC/ZY).</summary>
    public enum EnumZYLB { 建筑 = 1, 装饰 = 2, 安装 = 3, 市政 = 4, 园林 = 5 }

    /// <summary>The day-work row kinds (ZaoJia_GC_Jrg.Xmlb): labour, material, machinery rows and their insurance rows, their subtotals, the total.</summary>
    public static class JrgXmlb
    {
        public const short Rgjrgf = 1, Cljrgf = 2, Jxjrgf = 3, Rgbxf = 4, Clbxf = 5, Jxbxf = 6, Rgxj = 7, Clxj = 8, Jxxj = 9, Hjje = 10;
    }

    /// <summary>A fee set (区分) of a pricing method: its Qfid and the kind of work it prices (工程类型).</summary>
    public class Jjcx
    {
        public short Qfid { get; set; }
        public string Gclx { get; set; }
    }
}
