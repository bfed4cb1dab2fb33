// Stand-ins for the host platform's calculation types (Alvorio.ZaoJia.NetCore.InterfaceAndModel): what an engine keeps of a
// unit project while it calculates it, the budget-side calculation configuration, and the indicator/difference material rows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Interfaces;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel
{
    /// <summary>What an engine keeps of a unit project while it calculates it: its rows, the fee variables (取费变量) and precisions.</summary>
    public class CalcCache
    {
        public CalcCache(ZaoJia_GcBase gc)
        {
            Gc = gc;
            lstFbfx = gc.GetFbfxList().ToList();
            lstCsxm = gc.GetCsxmList().ToList();
            dicZhys = lstFbfx.Concat(lstCsxm).ToDictionary(o => o.Id);
            gDicDezc = gc.GetDezcDic().ToDictionary(o => o.Key, o => (IList<ZaoJia_GC_Dezc>)o.Value);
            GcStateFun = StandardFunctions.GcFunctions.Extension.GcExtension.GetSingle<IGcStateFun>(gc);
        }

        public ZaoJia_GcBase Gc { get; }
        public List<ZaoJia_GC_Zhys> lstFbfx;
        public List<ZaoJia_GC_Zhys> lstCsxm;
        public Dictionary<int, ZaoJia_GC_Zhys> dicZhys;
        /// <summary>The compositions by quota Id.</summary>
        public Dictionary<int, IList<ZaoJia_GC_Dezc>> gDicDezc;
        public int preJe = 2;
        public int preZCSl = 6;
        public int preQzB = 4;
        /// <summary>The module's rules for the node's kind (which compositions the calculation prices).</summary>
        public IGcStateFun GcStateFun;
        /// <summary>The fee variables by name (分部分项工程费, 人工价差, …).</summary>
        public Dictionary<string, decimal> BlValues { get; } = new Dictionary<string, decimal>();

        /// <summary>A formula of fee variables and numbers (+ - * / and brackets), e.g. "分部分项工程费*0.1".</summary>
        public decimal CalQfblFormula(string formula)
            => Convert.ToDecimal(Alvorio.NetCore.Factory.GlobalData.CalcEngine.Evaluate(formula, name => BlValues.TryGetValue(name, out decimal v) ? v : 0m), CultureInfo.InvariantCulture);
    }

    /// <summary>The prices a quota gathers from its compositions while it is calculated.</summary>
    public class CalcData_Dezc
    {
        /// <summary>The quota's price gathered so far: its priced compositions' amounts per quota unit.</summary>
        public decimal Dj { get; set; }
    }
}

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Interfaces
{
    /// <summary>Where the budget-side calculation of a module reads and writes its values.</summary>
    public interface IYsCalculateConfig
    {
        IPropertyConfig PropertyConfig { get; }
        bool CheckIsHtn(ZaoJia_GC_Zhys zhys);
    }
}

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model
{
    /// <summary>A row that stands for an rcj (a composition, or the rcj itself).</summary>
    public interface IRcj
    {
    }

    /// <summary>A project indicator material (指标材料): the rcj it stands for by code, name, spec and unit.</summary>
    public class ZaoJia_Zbcl
    {
        /// <summary>The flag of the rcj it came from: provisional (暂估), owner-supplied (甲供), owner-named (甲评).</summary>
        public bool IsZg { get; set; }
        public bool IsJg { get; set; }
        public bool IsJp { get; set; }
        public int Id { get; set; }
        public string Bh { get; set; }
        public string Mc { get; set; }
        public string Gg { get; set; }
        public string Dw { get; set; }
    }

    /// <summary>A project difference/control-price material (差额/招审材料) with its reference prices.</summary>
    public class ZaoJia_Cecl : ZaoJia_Zbcl
    {
        public decimal TbDj { get; set; }
        public decimal Xxj_Ft { get; set; }
    }

    /// <summary>A unit's indicator material row: the project material (RcjId) and the quantities used.</summary>
    public class ZaoJia_GC_Zbcl : IData
    {
        public int Id { get; set; }
        public int RcjId { get; set; }
        public decimal Sl { get; set; }
        public decimal FbfxSl { get; set; }
        public decimal CsxmSl { get; set; }
        /// <summary>Added by hand (kept when unused).</summary>
        public bool IsManual { get; set; }
    }

    /// <summary>A unit's difference/control-price material row, with its share of the unit total (Qz_B).</summary>
    public class ZaoJia_GC_Cecl : ZaoJia_GC_Zbcl
    {
        public decimal Qz_B { get; set; }
    }

    /// <summary>A pricing program (计价程序) of a unit: its fee set (Qfid) and whether it is the default one (默认取费).</summary>
    public class ZaoJia_GC_Jjcx
    {
        public short Qfid { get; set; }
        public bool IsMrqf { get; set; }
        public string Mc { get; set; }
    }

    /// <summary>A fee line of a pricing program: its code, name, formula and rate.</summary>
    public class ZaoJia_GC_JjcxMx
    {
        public short Qfid { get; set; }
        public int Id { get; set; }
        public string FyBh { get; set; }
        public string FyMc { get; set; }
        public string Jsgs { get; set; }
        public decimal Fl { get; set; }
        /// <summary>The line's price and amount on a row (kept in a row's backup).</summary>
        public decimal Dj { get; set; }
        public decimal Hj { get; set; }
    }
}

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel
{
    /// <summary>Property access by name on a row, or on the redirect in use on it.</summary>
    public static class ConvertDelegate
    {
        /// <summary>The property of that name on the row's redirect if it has one (<paramref name="con"/> is then the redirect), else on the row.</summary>
        public static System.Reflection.PropertyInfo GetProperty<T>(T row, string name, ref object con)
        {
            object inject = row.GetType().GetMethod("GetPropertyInject")?.Invoke(row, null);
            var property = inject?.GetType().GetProperty(name);
            con = property != null ? inject : row;
            return property ?? row.GetType().GetProperty(name);
        }
    }
}
