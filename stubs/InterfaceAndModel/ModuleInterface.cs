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
}
