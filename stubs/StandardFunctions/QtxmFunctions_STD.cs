// Stand-in for the host platform's other-items functions (Alvorio.ZaoJia.NetCore.StandardFunctions), per unit project.
using System.Linq;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

namespace Alvorio.ZaoJia.NetCore.StandardFunctions
{
    public class QtxmFunctions_STD
    {
        private readonly ZaoJia_GcBase _gc;

        private QtxmFunctions_STD(ZaoJia_GcBase gc) => _gc = gc;

        public static QtxmFunctions_STD GetInstance(string gcGuid)
        {
            ZaoJia_GcBase gc = GlobalZaoJia.ZaoJiaData.Values.SelectMany(d => d.LstXmTree).FirstOrDefault(g => g.GcGuid == gcGuid);
            if (gc == null) return null;
            var functions = new QtxmFunctions_STD(gc);
            // the formula engine evaluates in the unit whose other items are worked on
            Alvorio.NetCore.Factory.GlobalData.CalcEngine.Variables = functions.Variable;
            return functions;
        }

        /// <summary>多取费合并: the unit merges the other items of several fee sets (XMGK/IsDuoQuFei "1").</summary>
        public bool IsDqfHb() => _gc.GetValue("XMGK", "IsDuoQuFei") == "1";

        /// <summary>An amount from a formula cell: a number, or a formula of numbers and the unit's fee variables and summary codes
        /// with + - * / and brackets; anything else is 0.</summary>
        public decimal GetJe(string jsgs)
        {
            if (string.IsNullOrWhiteSpace(jsgs)) return 0m;
            try
            {
                return System.Convert.ToDecimal(Alvorio.NetCore.Factory.GlobalData.CalcEngine.Evaluate(jsgs, Variable), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (System.Exception)
            {
                return 0m;
            }
        }

        /// <summary>A variable's current amount in the unit: a fee variable (its fee line's code or name) at the unit's fee total of
        /// that code (DicFy), a summary row's code at the row's amount; null for any other name.</summary>
        private decimal? Variable(string name)
        {
            var qfbl = ((System.Collections.Generic.IEnumerable<ZaoJia_GC_Qfbl>)_gc.GcData(Alvorio.NetCore.Factory.EpDataType.ZaoJia_GC_Qfbl)).FirstOrDefault(q => q.FyBh == name || q.FyMc == name);
            if (qfbl != null) return _gc.DicFy != null && _gc.DicFy.TryGetValue(qfbl.FyBh, out decimal amount) ? amount : 0m;
            return _gc.GetDwhzList().FirstOrDefault(o => !string.IsNullOrEmpty(o.FyBh) && o.FyBh == name)?.Je;
        }

        /// <summary>The fee variables the formulas use are among the unit's fee lines (by code or name).</summary>
        public bool QfblAvailable(System.Collections.Generic.List<string> jsgsValues, short qfid, System.Collections.Generic.IList<ZaoJia_GC_Qfbl> qfbls)
            => jsgsValues.Where(o => !string.IsNullOrEmpty(o))
                .SelectMany(o => System.Text.RegularExpressions.Regex.Split(o, @"[+\-*/()\s]+"))
                .Where(t => t.Length > 0 && !char.IsDigit(t[0]) && t[0] != '.')
                .All(t => qfbls != null && qfbls.Any(q => q.FyBh == t || q.FyMc == t));

        /// <summary>The host's own fields of a template row brought into the unit; the model here has none to set.</summary>
        public void SetQtxmOtherPropertyInfo(string gcGuid, object row)
        {
        }

        /// <summary>A day-work row's class (1 labour, 2 material, 3 machinery) from its Xmlb, a header row (4, 5, 6) standing for its
        /// class; the classes rows may be added to.</summary>
        public short GetXmlb(short xmlb) => xmlb >= 4 && xmlb <= 6 ? (short)(xmlb - 3) : xmlb;

        public System.Collections.Generic.List<short> GetJrgXmlb() => new System.Collections.Generic.List<short> { 1, 2, 3 };

        /// <summary>A blank day-work row of a class, with the next free Id.</summary>
        public ZaoJia_GC_Jrg GetDefaultJrg(short xmlb, bool isDqfHb)
        {
            var row = new ZaoJia_GC_Jrg { Xmlb = xmlb, Cch = 1 };
            _gc.SetDataID(row);
            return row;
        }

        /// <summary>A fixed row of an other-items table: a top-level (header) row, which a user cannot delete.</summary>
        public bool IsFixedRow(object row, bool isDqfHb) => row is ParentAndChildren node && node.ParentId == 0;
    }
}
