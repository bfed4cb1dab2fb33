// Stand-in for the host platform's common functions (Alvorio.ZaoJia.NetCore.StandardFunctions): model creation,
// property setting with undo, and the price rules (tax-included/excluded prices, price precision).
using System;
using System.ComponentModel;
using System.Collections.Generic;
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

        /// <summary>The rows under a row by ParentId, all levels.</summary>
        public List<T> GetAllDescendants<T>(T row, IEnumerable<T> rows) where T : ParentAndChildren
        {
            var result = new List<T>();
            foreach (T child in rows.Where(o => o.ParentId == row.Id && !ReferenceEquals(o, row)))
            {
                result.Add(child);
                result.AddRange(GetAllDescendants(child, rows));
            }
            return result;
        }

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

namespace Alvorio.ZaoJia.NetCore.StandardFunctions
{
    using System.Collections.Generic;
    using System.Linq;
    using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

    /// <summary>A unit's summary-row functions: formula rewrites and code checks.</summary>
    public class DwhzFunctions_STD
    {
        private readonly string _gcGuid;

        private DwhzFunctions_STD(string gcGuid) => _gcGuid = gcGuid;

        public static DwhzFunctions_STD GetInstance(string gcGuid) => new DwhzFunctions_STD(gcGuid);

        /// <summary>A row's formula (the budget one) with a code replaced by another (whole operands only).</summary>
        public void ReplaceJsgs(IList<ZaoJia_GC_Dwhz> rows, ZaoJia_GC_Dwhz row, string oldBl, string newBl)
            => row.Jsgs = System.Text.RegularExpressions.Regex.Replace(row.Jsgs ?? "", @"[^+\-*/()\s]+", m => m.Value == oldBl ? newBl : m.Value);

        /// <summary>A new code is free in the row's fee set.</summary>
        public bool CanEditFyBh_EndEdit(ZaoJia_GcBase gc, ZaoJia_GC_Dwhz row, string oldFyBh, string newFyBh, out string error)
        {
            bool taken = !string.IsNullOrEmpty(newFyBh) && gc.GetDwhzList().Any(o => o != row && o.Qfid == row.Qfid && o.FyBh == newFyBh);
            error = taken ? "费用代号已存在!" : string.Empty;
            return !taken;
        }
    }

    /// <summary>A unit's pricing-program functions.</summary>
    public class JjcxFunctions_STD
    {
        private JjcxFunctions_STD() { }

        public static JjcxFunctions_STD GetInstance(string gcGuid) => new JjcxFunctions_STD();

        /// <summary>Brings a fee set's program lines in step with its fee rates: the unit's fee lines take the program lines' rates by code.</summary>
        public void TongbuJjcxMxFl(ZaoJia_GcBase gc, short qfid, bool isRefresh, bool isUndo)
        {
            var mx = (Dictionary<int, ListEx<ZaoJia_GC_JjcxMx>>)gc.GcData(Alvorio.NetCore.Factory.EpDataType.ZaoJia_GC_Cfybl);
            if (!mx.TryGetValue(qfid, out var lines)) return;
            foreach (ZaoJia_GC_Qfbl qfbl in (IList<ZaoJia_GC_Qfbl>)gc.GcData(Alvorio.NetCore.Factory.EpDataType.ZaoJia_GC_Qfbl))
            {
                var line = lines.FirstOrDefault(o => o.FyBh == qfbl.FyBh);
                if (line != null) qfbl.Bl = line.Fl;
            }
        }
    }

    /// <summary>What the undo history's changes were made on.</summary>
    public class UndoRedoHelper
    {
        public static UndoRedoHelper Instance { get; } = new UndoRedoHelper();

        public T GetDataFromChange<T>(MonitoredUndo.IChange change) where T : class => (change as MonitoredUndo.PropertyChange)?.Target as T;
    }
}
