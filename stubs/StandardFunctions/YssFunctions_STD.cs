// Stand-in for the host platform's budget-sheet functions (Alvorio.ZaoJia.NetCore.StandardFunctions).
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

namespace Alvorio.ZaoJia.NetCore.StandardFunctions
{
    public class YssFunctions_STD
    {
        private static readonly YssFunctions_STD Instance = new YssFunctions_STD();

        public static YssFunctions_STD GetInstance() => Instance;

        private static ZaoJia_GcBase Gc(string gcGuid)
            => GlobalZaoJia.ZaoJiaData.Values.SelectMany(d => d.LstXmTree).First(g => g.GcGuid == gcGuid);

        /// <summary>Renumbers the bill items (清单序号) of a unit project: 1, 2, … in list order.</summary>
        public void SetQdxhAll(string gcGuid) => Renumber(Gc(gcGuid).GcData(EpDataType.ZaoJia_GC_Zhys) as IList<ZaoJia_GC_Zhys>);

        /// <summary>Renumbers the measure items (措施序号) of a unit project.</summary>
        public void SetCsxhAll(string gcGuid) => Renumber(Gc(gcGuid).GcData(EpDataType.ZaoJia_GC_Csxm) as IList<ZaoJia_GC_Zhys>);

        private static void Renumber(IList<ZaoJia_GC_Zhys> rows)
        {
            int xh = 0;
            foreach (ZaoJia_GC_Zhys qd in rows.Where(o => o.ZhysLb == 1)) qd.Xh = ++xh;
        }
    }
}
