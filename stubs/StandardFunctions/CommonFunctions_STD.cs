// Stand-in for the host platform's common functions (Alvorio.ZaoJia.NetCore.StandardFunctions): model creation,
// property setting with undo, and the price rules (tax-included/excluded prices, price precision).
using System;
using System.ComponentModel;
using System.Linq;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

namespace Alvorio.ZaoJia.NetCore.StandardFunctions
{
    public class CommonFunctions_STD
    {
        private static readonly CommonFunctions_STD Instance = new CommonFunctions_STD();

        public static CommonFunctions_STD GetInstance() => Instance;

        public T CreateModelInstance<T>(EpDataType type) where T : new() => new T();

        public GcFunctions.IGcFunctions_STD GetGcFunctions(ZaoJia_GcBase gc) => GcFunctions.GcFunctions_STD.GcFunctionsCreateCheckHelper.Create(gc);

        /// <summary>The project is an electronic tender table (电子标, project info XMGK/ISDZB).</summary>
        public bool GetDianZiBiao(string projectGuid) => GlobalZaoJia.ZaoJiaData[projectGuid].Project.GetValue("XMGK", "ISDZB") == "true";

        public void SetPropertyValue<T>(T obj, string propertyName, object value) => SetPropertyValue((object)obj, propertyName, value);

        /// <summary>The open node of a GcGuid.</summary>
        public ZaoJia_GcBase Gc(string gcGuid) => GlobalZaoJia.ZaoJiaData.Values.SelectMany(d => d.LstXmTree).First(g => g.GcGuid == gcGuid);

        /// <summary>The indicator materials are the project's (项目指标材料, project info XMGK/ISXMZBCL).</summary>
        public bool IsXmZbcl(string gcGuid) => Gc(gcGuid).Xm.GetValue("XMGK", "ISXMZBCL") == "true";

        /// <summary>Sets a property by name, converting the value to its type, and records the change for undo.</summary>
        public void SetPropertyValue(object obj, string propertyName, object value)
        {
            var property = obj.GetType().GetProperty(propertyName);
            if (property == null) return;
            object old = property.GetValue(obj);
            Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            object converted = value == null || type.IsInstanceOfType(value) ? value
                : type.IsEnum ? Enum.Parse(type, value.ToString())
                : TypeDescriptor.GetConverter(type).ConvertFrom(null, System.Globalization.CultureInfo.InvariantCulture, value.ToString());
            property.SetValue(obj, converted);
            GlobalData.ChangeFactory.OnChanging(obj, obj, propertyName, old, converted);
        }

        /// <summary>Tax-included price from the tax-excluded one: csj ÷ (1 − tzxs%), rounded (csfs "1" cuts instead).</summary>
        public decimal GetHsj(decimal csj, decimal tzxs, string csfs, int pre)
            => tzxs >= 100 ? csj : Cut(csj / (1 - tzxs / 100m), csfs, pre);

        /// <summary>Tax-excluded price from the tax-included one: hsj × (1 − tzxs%), rounded (csfs "1" cuts instead).</summary>
        public decimal GetCsj(decimal hsj, decimal tzxs, string csfs, int pre) => Cut(hsj * (1 - tzxs / 100m), csfs, pre);

        private static decimal Cut(decimal value, string csfs, int pre)
            => csfs == "1" ? Math.Truncate(value * Pow10(pre)) / Pow10(pre) : value.Round(pre);

        private static decimal Pow10(int pre)
        {
            decimal p = 1;
            for (int i = 0; i < pre; i++) p *= 10;
            return p;
        }

        /// <summary>Decimal places of a resource price: the node's PreClDj setting.</summary>
        public int GetRcjDjPrecision(ZaoJia_GcBase gc, ZaoJia_Rcj rcj, bool isJs) => gc.GetPrecision("PreClDj");

        public decimal RoundRcjXxj(ZaoJia_GcBase gc, ZaoJia_Rcj rcj, decimal value) => value.Round(gc.GetPrecision("PreClDj"));
    }
}

namespace Alvorio.ZaoJia.NetCore.StandardFunctions.Container
{
    /// <summary>What a module may change in the host's views: the columns of a view for a node.</summary>
    public interface ICommonExtension
    {
        System.Collections.Generic.List<InterfaceAndModel.Settings.ColSet> DoUserDefList(ZaoJia_GcBase curGc, System.Collections.Generic.List<InterfaceAndModel.Settings.ColSet> userDefListSxzbl,
            string jsfs, System.Collections.Generic.Dictionary<string, object> dic);
    }
}
