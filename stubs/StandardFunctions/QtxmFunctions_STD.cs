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
            return gc == null ? null : new QtxmFunctions_STD(gc);
        }

        /// <summary>多取费合并: the unit merges the other items of several fee sets (XMGK/IsDuoQuFei "1").</summary>
        public bool IsDqfHb() => _gc.GetValue("XMGK", "IsDuoQuFei") == "1";

        /// <summary>A fixed row of an other-items table: a top-level (header) row, which a user cannot delete.</summary>
        public bool IsFixedRow(object row, bool isDqfHb) => row is ParentAndChildren node && node.ParentId == 0;
    }
}
