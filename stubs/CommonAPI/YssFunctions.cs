// Stand-in for the host platform's bill numbering (Alvorio.ZaoJia.NetCore.CommonAPI).
using System.Collections.Generic;
using System.Linq;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

namespace Alvorio.ZaoJia.NetCore.CommonAPI
{
    public class YssFunctions
    {
        private static readonly YssFunctions Instance = new YssFunctions();

        public static YssFunctions GetInstance() => Instance;

        /// <summary>Numbers the bill items of a list from start + 1.</summary>
        public void SetQdxh(int start, IList<ZaoJia_GC_Zhys> rows)
        {
            foreach (ZaoJia_GC_Zhys qd in rows.Where(o => o.ZhysLb == (byte)EnumZhysType.Qd)) qd.Xh = (++start).ToString();
        }

        /// <summary>Numbers the measure items of a list.</summary>
        public void SetCsxh_13(IList<ZaoJia_GC_Zhys> rows)
        {
            int xh = 0;
            foreach (ZaoJia_GC_Zhys cs in rows.Where(o => o.ZhysLb != (byte)EnumZhysType.De)) cs.Xh = (++xh).ToString();
        }
    }
}
