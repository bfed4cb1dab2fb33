// Stand-ins for the host platform's Alvorio.NetCore.Factory basics: data kinds, rounding, undo views, change recording.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Generic;
using MonitoredUndo;

namespace Alvorio.NetCore.Factory
{
    /// <summary>The kinds of data a project node holds (its tables) or a model row is. Several names denote one table.</summary>
    public enum EpDataType
    {
        GC_XMRCJ_DATA = 1, RCJ = 1, Rcj = 1, ZaoJia_Rcj = 1, 人材机 = 1, XmDlm = 1,
        ZaoJia_GC_Report = 2, Report = 2,
        ZaoJia_GC_Zhys = 10, ZaoJia_GC_QDQD = 10, ShYzrdl = 10, MaterialZcj11 = 10, ZaoJia_GC_Fbfx = 10, GcZhys = 10, GcFbfx = 10, Zhys = 10, Fbfx = 10, GC_Zhys = 10, 工程量清单 = 10,
        ZaoJia_GC_Csxm = 11, ZaoJia_GC_BGSJ = 11, DbShZjcs = 11, ShYzrfl = 11, MaterialZc = 11, ZaoJia_GC_Zhys_Csxm = 11, Csxm = 11, GC_ZHYS_CS = 11, 措施项目 = 11, ZaoJia_GC_Gljd = 11, GcBwys = 11,
        ZaoJia_GC_Dezc = 12, GcDezc = 12, Dezc = 12,
        ZaoJia_GC_Hsxx = 14,
        ZaoJia_GC_Gcljss = 15, C_GC_Gcljss = 15, GCLJS = 15,
        ZaoJia_GC_Qtxm = 20, ShGcqtxm = 20, MaterialQtf = 20, ZaoJia_Gc_Qtxm = 20, GcQtxm = 20, Qtxm = 20, eQtxm = 20, EpGc_Qtxm = 20, GC_QTXM = 20, GC_Qtxm = 20, 其他项目 = 20,
        ZaoJia_GC_Zlje = 21, DbShZlje = 21, ShGclje = 21, MaterialZcf1 = 21, GcZlje = 21, Zlje = 21, GC_ZLJE = 21, GC_Zlje = 21,
        ZaoJia_GC_Zygczg = 22, DbShSypz = 22, ShGczgj = 22, MaterialZcf2 = 22, ZaoJia_GC_Zygczgj = 22, GcZygczgj = 22, Zygczgj = 22, GC_Zygczg = 22, GC_Zygczgj = 22,
        ZaoJia_GC_Jrg = 23, JRG = 23, XmJrgLeafs = 23, ShGcjrg = 23, MaterialZcf3 = 23, ZaoJia_Gc_Jrg = 23, GcJrg = 23, Jrg = 23, eJrg = 23, GC_Jrg = 23,
        ZaoJia_GC_Zcbfwf = 24, DbShZcbfwf = 24, 工程_政策处理措施 = 24, ShGczcbfwf = 24, MaterialZcf4 = 24, GcZcbfwf = 24, Zcbfwf = 24, EpGc_Zcbfwf = 24, GC_zcbfwf = 24,
        ZaoJia_GC_Spxcqz = 25, ShGcspxcqz = 25, MaterialZcf5 = 25, GcSpxcqz = 25, Spxcqz = 25, GC_Spxcqz = 25, 现场签证 = 25,
        ZaoJia_GC_Dwhz = 30, Gchz = 30, 单位工程汇总 = 30, DBShDWHZ = 30, ShGcdwhz = 30, GcDwhz = 30, Dwhz = 30, DwHz = 30, GC_Dwhz = 30,
        ZaoJia_GC_Qfbl = 40, Zgk = 40, Qfbl = 40, EpGc_Qfbl = 40, 工程_费用比例 = 40,
        ZaoJia_GC_Zbcl = 50, GcZbcl = 50,
        ZaoJia_GC_Cecl = 51, GcCecl = 51,
        XmZbcl = 52, XmCecl = 53,
        ZaoJia_GC_Jjcx = 54, Jjcx = 54,
        ZaoJia_GC_Cfybl = 55, Cfybl = 55,
        Rcjhz = 56, GcBaseRcjhz = 56, ZaoJia_GC_GclGl = 66, GclGl = 66,
        Gc = 57, 工程 = 57, EpDT_Jssh_YSS = 10, ZaoJia_GC_Zhys_FL = 10, EpDT_Jssh_ZCB = 11, ZaoJia_GC_Zhys_ZHTZ = 11, ZaoJia_GC_JjcxMx = 55, XmDwhz = 58, ZaoJia_GC_HisZhys = 59, 基础数据表 = 55, 日初阶_基本费 = 61, 暂估价预算 = 62, 机构成分 = 63, 机构成分明细 = 64, 机补差单位工程 = 65,
        // The names the report-data classes cache and read the same tables under.
        GC_ZHYS_QD = 10, 标准图集目录 = 10, t_ZaoJia_Gc_Zhys = 10, _Zhys = 10, HXDX_ZHYSB = 10, 工程清单 = 10, ljgczhys = 10, 标段分析 = 10, Zhxmtzb = 10,
        定额节临安子集项 = 11, gcbase_zhys = 11, GczjZhys = 11, ljgccsxm = 11, 测算项目 = 11, ZhxmtzbSb = 11, 工程措施 = 11, ZaoJia_GC_LQJZ = 11,
        GC_JSXMJF = 15, Gcf = 15, ljgcgclgl = 15,
        GC_JSQTXM = 20, GcBaseQTxm = 20, QtxmMx = 20,
        GC_JSZYGJ = 22, ZYGCZG = 22,
        GC_RCGCL_DATA = 23, 单位工程级_计算后的人材机汇总数据 = 23, Jrgb = 23,
        GC_JSZCBFWF = 24, GC_JSSPGNFY = 25, t_ZaoJia_Gc_Spxcqz = 25,
        GC_JSQTJGXM = 30, t_ZaoJia_Gc_Dwhz = 30, _Dwhz = 30, DWGC_DWHZB = 30, GCZZJ = 30, 工程_单位换算 = 30,
        GCQFBLB = 40, gc501Rcj = 1, RCJZC = 1, ShGcRcj = 1, GC_CLKZ = 56, GcRcjBt = 56,
    }

    /// <summary>A row of a tree table: its Id and level (层次).</summary>
    public interface ICch
    {
        int Id { get; }
        int Cch { get; }
    }

    /// <summary>The view an undo step belongs to.</summary>
    public enum EnumUndoRedoView { All, To, Gc, Gchz, Qtxm, MainView, JsRcjJsfs, UnitProjectRcjView, 任务中心 }

    public static class MathExtension
    {
        /// <summary>Rounds half away from zero to <paramref name="digits"/> places.</summary>
        public static decimal Round(this decimal value, int digits = 2) => Math.Round(value, digits, MidpointRounding.AwayFromZero);

        /// <summary>A divisor that is never 0 (0 becomes 1).</summary>
        public static decimal TrimForDiv(this decimal value) => value == 0 ? 1 : value;

        /// <summary>An amount in Chinese capitals (大写), e.g. 壹佰贰拾叁元肆角伍分.</summary>
        public static string ConvertToChinese(string amount)
        {
            string[] digits = { "零", "壹", "贰", "叁", "肆", "伍", "陆", "柒", "捌", "玖" };
            string[] units = { "", "拾", "佰", "仟", "万", "拾", "佰", "仟", "亿" };
            decimal value = decimal.Parse(amount, System.Globalization.CultureInfo.InvariantCulture);
            long yuan = (long)Math.Truncate(Math.Abs(value));
            int fen = (int)Math.Round((Math.Abs(value) - yuan) * 100);
            var text = new System.Text.StringBuilder(value < 0 ? "负" : "");
            string integer = yuan.ToString();
            for (int i = 0; i < integer.Length; i++)
            {
                int d = integer[i] - '0', u = integer.Length - 1 - i;
                if (d != 0) text.Append(digits[d]).Append(units[u]);
                else if (u == 4 || u == 8) text.Append(units[u]);
                else if (i + 1 < integer.Length && integer[i + 1] != '0') text.Append(digits[0]);
            }
            text.Append("元");
            if (fen == 0) return text.Append("整").ToString();
            if (fen / 10 != 0) text.Append(digits[fen / 10]).Append("角");
            if (fen % 10 != 0) text.Append(digits[fen % 10]).Append("分");
            return text.ToString();
        }

        public static decimal RoundWithoutEndZero(this decimal value) => value / 1.000000000000000000000000000000000m;
    }

    /// <summary>The host's list and object helpers.</summary>
    public static class CollectionExtension
    {
        public static bool GetEnumByValue<T>(this string text, out T value) where T : struct, Enum => Enum.TryParse(text, out value);

        public static void RemoveRange<T>(this IList<T> list, IEnumerable<T> items)
        {
            foreach (T item in items.ToList()) list.Remove(item);
        }

        /// <summary>A property's value by name.</summary>
        public static T GetPropertyValue<T>(this object obj, string propertyName) => (T)obj?.GetType().GetProperty(propertyName)?.GetValue(obj);

    }

    /// <summary>The host's global services.</summary>
    public static class GlobalData
    {
        public static IEpGcChange ChangeFactory { get; } = new EpGcChange();

        /// <summary>Sends a message to a window of the host (no window here: the messages are kept).</summary>
        public static List<(string Window, string Message, object Data)> Messages { get; } = new List<(string, string, object)>();

        public static void SendMessage<T>(string window, string message, T data) => Messages.Add((window, message, data));

        /// <summary>The host's formula evaluator.</summary>
        public static CalcEngine CalcEngine { get; } = new CalcEngine();
    }

    /// <summary>Evaluates a formula of numbers, + - * / and brackets, and the fee variables and summary codes of the unit whose
    /// other items are worked on (QtxmFunctions_STD.GetInstance) at their current amounts.</summary>
    public class CalcEngine
    {
        private Dictionary<string, object> _dwhzBl = new Dictionary<string, object>();

        /// <summary>The operands of a formula (variables and numbers), upper-cased.</summary>
        public List<string> BlFromExpression(string expression)
            => System.Text.RegularExpressions.Regex.Split(expression ?? "", @"[+\-*/()\s]+").Where(t => t.Length > 0).Select(t => t.ToUpper()).ToList();

        /// <summary>The variable values (or replacements) the next ReplaceExpressionBlForDwhz applies.</summary>
        public void ReSetBlValueForDwhz(Dictionary<string, object> values) => _dwhzBl = values;

        /// <summary>A formula with its variables replaced by the values set (whole operands only).</summary>
        public string ReplaceExpressionBlForDwhz(string expression, bool isKeepUnknown)
            => System.Text.RegularExpressions.Regex.Replace(expression ?? "", @"[^+\-*/()\s]+", m => _dwhzBl.TryGetValue(m.Value, out object v) ? v?.ToString() : isKeepUnknown ? m.Value : "0");

        /// <summary>The current amounts of the variables of the unit being worked on (null for a name that is none of them).</summary>
        internal Func<string, decimal?> Variables { get; set; }

        public object Evaluate(string expression) => Evaluate(expression, Variables);

        /// <summary>A formula's value, its variables (operands that are not numbers) at the amounts given; an unknown variable fails.</summary>
        internal object Evaluate(string expression, Func<string, decimal?> variables)
            => string.IsNullOrWhiteSpace(expression) ? 0m : Convert.ToDecimal(new System.Data.DataTable().Compute(System.Text.RegularExpressions.Regex.Replace(expression, @"[^\d.+\-*/()\s][^+\-*/()\s]*",
                m => variables?.Invoke(m.Value) is decimal v ? "(" + v.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")" : m.Value), null), System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>A grid cell's text back to a number.</summary>
    public static class Validator
    {
        public static bool ConvertBack(string text, out decimal value)
            => decimal.TryParse(text, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out value);
    }

    /// <summary>Records a property change into the open undo batch of its root.</summary>
    public interface IEpGcChange
    {
        void OnChanging(object root, object target, string propertyName, object oldValue, object newValue, object root2 = null, int index = 0);
    }

    public class EpGcChange : IEpGcChange
    {
        public void OnChanging(object root, object target, string propertyName, object oldValue, object newValue, object root2 = null, int index = 0)
            => UndoService.Record(new PropertyChange(target, propertyName, oldValue, newValue));
    }
}
