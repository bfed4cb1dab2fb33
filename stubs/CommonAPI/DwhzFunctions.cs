// Stand-in for the host platform's unit-summary functions (Alvorio.ZaoJia.NetCore.CommonAPI).
using System;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

namespace Alvorio.ZaoJia.NetCore.CommonAPI
{
    public interface IDwhzFunctions
    {
        void UpdateJsxh(ZaoJia_GcBase gc, Func<ZaoJia_GC_Dwhz, string> getJsgs);
    }

    public class DwhzFunctions : IDwhzFunctions
    {
        private static readonly DwhzFunctions Instance = new DwhzFunctions();

        public static DwhzFunctions GetInstance() => Instance;

        /// <summary>Renumbers a unit's summary lines (计算序号) 1, 2, … in list order.</summary>
        public void UpdateJsxh(ZaoJia_GcBase gc, Func<ZaoJia_GC_Dwhz, string> getJsgs)
        {
            int xh = 0;
            foreach (ZaoJia_GC_Dwhz dwhz in gc.GetDwhzList()) dwhz.Xh = ++xh;
        }
    }
}
