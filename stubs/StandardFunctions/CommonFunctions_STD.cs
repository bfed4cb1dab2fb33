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
        /// <summary>A page of a node's table (from index, count rows; all when count is -1).</summary>
        public IList<T> GetSubData<T>(string gcGuid, EpDataType type, int index, int count)
        {
            var rows = ((IEnumerable<T>)Gc(gcGuid).GcData(type)).Skip(index);
            return (count < 0 ? rows : rows.Take(count)).ToList();
        }

        /// <summary>The node's installation-fee quotas rebuilt by the module that owns the node.</summary>
        public void ReCalFyDe_Azfy(ZaoJia_GcBase gc)
            => GcFunctions.Extension.GcExtension.GetSingle<InterfaceAndModel.Interface.ModuleInterface.IGcStateFun>(gc).ReCalFyDe_Azfy(gc, gc.GetFbfxAndCsxmList());

        public GcFunctions.IGcFunctions_STD GetGcFunctions(string gcGuid) => GetGcFunctions(Gc(gcGuid));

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

        /// <summary>A property value by name (null when there is none).</summary>
        public T GetPropertyValue<T>(object obj, string propertyName) => (T)obj?.GetType().GetProperty(propertyName)?.GetValue(obj);

        /// <summary>An open project; an open node by GcGuid or by GId (null when not open).</summary>
        public ZaoJia_Project Project(string projectGuid) => GlobalZaoJia.ZaoJiaData.TryGetValue(projectGuid ?? "", out var data) ? data.Project : null;
        public ZaoJia_GcBase TryGetGc(string gcGuid) => GlobalZaoJia.ZaoJiaData.Values.SelectMany(d => d.LstXmTree).FirstOrDefault(g => g.GcGuid == gcGuid);
        public ZaoJia_GcBase TryGetGcByGId(string gid) => GlobalZaoJia.ZaoJiaData.Values.SelectMany(d => d.LstXmTree).FirstOrDefault(g => g.GId == gid || g.GcGuid == gid);

        /// <summary>A pricing method (计价方法) that prices by quota (定额计价, "2").</summary>
        public bool IsDeJjff(string jjff) => jjff == "2";

        /// <summary>The top (first-level) row above a row; the nearest division (分部) above it.</summary>
        public ZaoJia_GC_Zhys GetFirstParent(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
        {
            var row = zhys;
            while (row?.Parent is ZaoJia_GC_Zhys parent) row = parent;
            return row;
        }

        public ZaoJia_GC_Zhys GetFirstFbParent(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
        {
            var row = zhys?.Parent as ZaoJia_GC_Zhys;
            while (row != null && row.ZhysLb != (byte)EnumZhysType.Fb) row = row.Parent as ZaoJia_GC_Zhys;
            return row;
        }

        /// <summary>The fee-quota rules (安装费用, 超高降效) of the quota library (GlobalZaoJia.DbEntrance, as the host loaded it):
        /// a fee quota (ZhysLb 3) of a rule's library and code; a height-surcharge fee quota (Zmlx 7) of a labour kind (YgLb) the project's library has a quota for.</summary>
        public string GetCgjxDekId(ZaoJia_GcBase gc) => gc.Xm.GetValue("XMGK", "DEKID");
        public GcMemory GetGcMemory(ZaoJia_GcBase gc) => null;
        public Dictionary<ZaoJia_GC_Zhys, ZaoJia_De_Azfy> GetFyDeDic_Azfy(ZaoJia_GcBase gc, IEnumerable<ZaoJia_GC_Zhys> rows)
            => rows.Where(o => o.ZhysLb == (byte)EnumZhysType.Fyde && !o.IsDel)
                .Select(o => (o, rule: GlobalZaoJia.DbEntrance.Azfy.FirstOrDefault(a => a.DekID == o.DekID && a.Bh == o.Bh))).Where(o => o.rule != null).ToDictionary(o => o.o, o => o.rule);
        public Dictionary<ZaoJia_GC_Zhys, Tuple<string, int>> GetFyDeDic_CgJx(ZaoJia_GcBase gc, IEnumerable<ZaoJia_GC_Zhys> rows)
        {
            var cgde = GlobalZaoJia.DbEntrance.GetCgde(GetCgjxDekId(gc)) ?? new Dictionary<int, GlobalZaoJia.LibraryDe>();
            return rows.Where(o => o.Zmlx == 7 && !o.IsDel && cgde.ContainsKey(o.YgLb)).ToDictionary(o => o, o => Tuple.Create(cgde[o.YgLb].Jqwz, (int)o.YgLb));
        }

        /// <summary>The quotas a fee quota's place (计取位置) covers: its bill item's quotas (对应清单), or the whole unit's.</summary>
        public List<ZaoJia_GC_Zhys> GetDealFydeByJqwz(string jqwz, ZaoJia_GC_Zhys fyde, ZaoJia_GcBase gc)
            => (fyde.Parent is ZaoJia_GC_Zhys qd && jqwz == "对应清单" ? qd.Children.OfType<ZaoJia_GC_Zhys>() : gc.GetFbfxList().Concat(gc.GetCsxmList()))
                .Where(o => o.ZhysLb == (byte)EnumZhysType.De && o != fyde).ToList();

        public bool CanDealAzfyZhys(ZaoJia_GC_Zhys zhys) => zhys.ZhysLb == (byte)EnumZhysType.De && !zhys.IsDel;

        /// <summary>The quota's code lies in the rule's range (codes compared part by part, numbers as numbers: 4-2 before 4-10).</summary>
        public bool JudgeAzfyRange(ZaoJia_De_Azfy azfy, ZaoJia_GC_Zhys row) => row != null && CompareBh(azfy.Qsbh, row.Bh) <= 0 && CompareBh(row.Bh, azfy.Jsbh) <= 0;

        private static int CompareBh(string a, string b)
        {
            string[] x = (a ?? "").Split('-'), y = (b ?? "").Split('-');
            for (int i = 0; i < Math.Min(x.Length, y.Length); i++)
            {
                int c = int.TryParse(x[i], out int m) && int.TryParse(y[i], out int n) ? m.CompareTo(n) : string.CompareOrdinal(x[i], y[i]);
                if (c != 0) return c;
            }
            return x.Length.CompareTo(y.Length);
        }

        /// <summary>A fee quota's compositions from a row it covers: the rule's rate of the row's labour.</summary>
        public void AppandAzfyRcjToZhysDezc(ZaoJia_GcBase gc, ZaoJia_GC_Zhys fyde, ZaoJia_GC_Zhys row, ZaoJia_De_Azfy azfy) => AppendFyDezc(gc, fyde, row, azfy.Fl, 1);

        /// <summary>Replaces a fee quota's compositions made from a row (Ysid_Base) by the rate (%) of the row's compositions of the rcj classes
        /// given (their quantities, the row's whole amounts); the node's module sets its values of each new composition (InitFyDezcByBaseDe).</summary>
        public void AppendFyDezc(ZaoJia_GcBase gc, ZaoJia_GC_Zhys fyde, ZaoJia_GC_Zhys row, decimal fl, params byte[] rcjLbs)
        {
            var dezcDic = gc.GetDezcDic();
            if (!dezcDic.TryGetValue(fyde.Id, out var list)) dezcDic[fyde.Id] = list = new ListEx<ZaoJia_GC_Dezc>();
            list.RemoveAll(o => o.Ysid_Base == row.Id);
            if (!dezcDic.TryGetValue(row.Id, out var rowDezc)) return;
            var rcjDic = gc.GetXmRcjDic();
            foreach (ZaoJia_GC_Dezc from in rowDezc.Where(o => !o.IsDel && rcjDic.TryGetValue(o.RcjId, out var rcj) && rcjLbs.Contains(rcj.RcjLb)).ToList())
            {
                var dezc = new ZaoJia_GC_Dezc { RcjId = from.RcjId, Ysid = fyde.Id, Ysid_Base = row.Id, Sl = from.Sl * fl / 100, Cch = 1 };
                gc.SetDataID(dezc);
                list.Add(dezc);
                GcFunctions.Extension.GcExtension.GetSingle<InterfaceAndModel.Interface.ModuleInterface.IGcStateFun>(gc).InitFyDezcByBaseDe(gc, dezc, row);
            }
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
        /// <summary>The summary marker (Xmlb) of a program line's code: the code itself.</summary>
        public string GetXmlbFromJjcx(string fyBh) => fyBh;

        /// <summary>A fee line's rate of one fee set of a unit: the unit's fee line of that code takes the new rate.</summary>
        public void SetQfszFl_OneDwgc_ForCall(ZaoJia_GcBase gc, object item, short qfid, decimal oldFl, decimal newFl, bool isTongbuDjgc)
        {
            if (item is ZaoJia_GC_Qfbl qfbl) qfbl.Bl = newFl;
        }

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

        /// <summary>The rows of a kind that a batch of changes was made on.</summary>
        public List<T> GetDataFromChanges<T>(IEnumerable<MonitoredUndo.IChange> changes) where T : class
            => changes.Select(GetDataFromChange<T>).Where(o => o != null).Distinct().ToList();
    }
}

namespace Alvorio.ZaoJia.NetCore.StandardFunctions
{
    /// <summary>A node's remembered settings (fee quotas at division level, …).</summary>
    public class GcMemory
    {
        public bool IsFbJq { get; set; }
    }
}
