// Stand-ins for the host platform's module interfaces (Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface).
using System.Collections.Generic;

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface
{
    /// <summary>The files and folders that travel with a project file, per module.</summary>
    public interface IIOService
    {
        List<string> FilePath_Expand(GlobalZaoJia zaojiaData);
        List<string> DirPath_Expand(GlobalZaoJia zaojiaData);
        int ShLevel(GlobalZaoJia zaojiaData);
    }

    /// <summary>A module's rules for the nodes of its kind (budget, settlement, audit).</summary>
    public interface IGcStateFun
    {
        /// <summary>Recalculates what follows from a quota that was added (the module's rule); whether anything changed.</summary>
        /// <summary>Whether the calculation prices this composition.</summary>
        bool IsCalThisDezc(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Dezc dezc);

        bool AutoCalCgjx(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GcBase gc, Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys zhys);
    }
}
