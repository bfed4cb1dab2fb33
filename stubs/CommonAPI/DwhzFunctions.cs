// Stand-in for the host platform's unit-summary functions (Alvorio.ZaoJia.NetCore.CommonAPI).
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

namespace Alvorio.ZaoJia.NetCore.CommonAPI
{
    public interface IDwhzFunctions
    {
        void UpdateJsxh(ZaoJia_GcBase gc, Func<ZaoJia_GC_Dwhz, string> getJsgs);
        void RefreshJsxh<T>(int editIndex, IList<T> rows) where T : ZaoJia_GC_Dwhz;
        void RefreshXh_Dwhz<T>(int editIndex, IList<T> rows, bool isChinese) where T : ZaoJia_GC_Dwhz;
        void UpdateJsgsRowNum<T>(int editIndex, IList<T> rows) where T : ZaoJia_GC_Dwhz;
        string UpdateJsyjByJsgs<T>(IList<T> rows, IList<ZaoJia_GC_Qfbl> qfbls, string jsgs) where T : ZaoJia_GC_Dwhz;
    }

    public class DwhzFunctions : IDwhzFunctions
    {
        private static readonly DwhzFunctions Instance = new DwhzFunctions();

        public static DwhzFunctions GetInstance() => Instance;

        /// <summary>Renumbers a unit's summary lines (计算序号) 1, 2, … in list order.</summary>
        public void UpdateJsxh(ZaoJia_GcBase gc, Func<ZaoJia_GC_Dwhz, string> getJsgs)
        {
            short xh = 0;
            foreach (ZaoJia_GC_Dwhz dwhz in gc.GetDwhzList()) dwhz.Jsxh = ++xh;
        }

        /// <summary>The calculation order (计算序号): the rows in list order, 1, 2, ….</summary>
        public void RefreshJsxh<T>(int editIndex, IList<T> rows) where T : ZaoJia_GC_Dwhz
        {
            short jsxh = 0;
            foreach (T row in rows) row.Jsxh = ++jsxh;
        }

        /// <summary>The shown numbers (序号): 1, 2, … (or 一, 二, … when the list numbers in Chinese).</summary>
        public void RefreshXh_Dwhz<T>(int editIndex, IList<T> rows, bool isChinese) where T : ZaoJia_GC_Dwhz
        {
            string[] chinese = { "一", "二", "三", "四", "五", "六", "七", "八", "九", "十" };
            for (int i = 0; i < rows.Count; i++) rows[i].Xh = isChinese && i < chinese.Length ? chinese[i] : (i + 1).ToString();
        }

        /// <summary>Row references ([n]) in the formulas follow the rows' places: nothing to renumber when the formulas use codes.</summary>
        public void UpdateJsgsRowNum<T>(int editIndex, IList<T> rows) where T : ZaoJia_GC_Dwhz
        {
        }

        /// <summary>A formula's basis (计算依据): each code read as the row's or fee line's name.</summary>
        public string UpdateJsyjByJsgs<T>(IList<T> rows, IList<ZaoJia_GC_Qfbl> qfbls, string jsgs) where T : ZaoJia_GC_Dwhz
            => System.Text.RegularExpressions.Regex.Replace(jsgs ?? "", @"[^\d.+\-*/()\s][^+\-*/()\s]*",
                m => rows.FirstOrDefault(o => o.FyBh == m.Value)?.Mc ?? qfbls?.FirstOrDefault(o => o.FyBh == m.Value)?.FyMc ?? m.Value);
    }
}
