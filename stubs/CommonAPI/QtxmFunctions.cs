// Stand-ins for the host platform's other-items and formula functions (Alvorio.ZaoJia.NetCore.CommonAPI): row numbering,
// whether a formula uses a fee variable.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

namespace Alvorio.ZaoJia.NetCore.CommonAPI
{
    public interface IFzExpandFunctions
    {
        bool ContainBl(string gs, string bl);
    }

    public class FzExpandFunctions : IFzExpandFunctions
    {
        private static readonly FzExpandFunctions Instance = new FzExpandFunctions();

        public static FzExpandFunctions GetInstance() => Instance;

        /// <summary>A formula uses a variable (a whole token between operators).</summary>
        public bool ContainBl(string gs, string bl)
            => !string.IsNullOrEmpty(gs) && !string.IsNullOrEmpty(bl) && Regex.Split(gs, @"[+\-*/()\s]+").Contains(bl);
    }

    public interface IQtxmFunctions
    {
        void ResetXh<T>(IList<T> rows, bool isRefresh, int mode);
        void ResetXh_Jrg(IList<ZaoJia_GC_Jrg> rows);
    }

    public class QtxmFunctions : IQtxmFunctions
    {
        private static readonly QtxmFunctions Instance = new QtxmFunctions();

        public static QtxmFunctions GetInstance() => Instance;

        /// <summary>Numbers the rows under each header (Cch 1 rows 1, 2, …; a header keeps its own).</summary>
        public void ResetXh<T>(IList<T> rows, bool isRefresh, int mode)
        {
            int xh = 0;
            foreach (dynamic row in rows.Cast<object>())
            {
                if (row.Cch == 0) xh = 0;
                else row.Xh = ++xh;
            }
        }

        public void ResetXh_Jrg(IList<ZaoJia_GC_Jrg> rows) => ResetXh(rows, false, 1);
    }

    public interface ICommonFunctions
    {
        void ResetRelationShip<T>(IList<T> list, bool isRecursion = false) where T : ParentAndChildren;
    }
}
