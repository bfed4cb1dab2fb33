/*
 * Two configuration-loading contracts. IJsshIO serves the settlement/audit module and also exposes
 * DwhzFlag lists keyed by string, one of which GetLstDwhzFlag returns for a jjff. IYsshIO serves
 * the budget-audit module, and both of its reads return a bool.
 */
using System.Collections.Generic;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Settings;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces
{
    /// <summary>Loads the settlement/audit module's configuration.</summary>
    public interface IJsshIO
    {
        Dictionary<string, List<DwhzFlag>> LstDwhzFlags { get; set; }
        bool ReadUI_Col();
        void ReadGchz();
        List<DwhzFlag> GetLstDwhzFlag(string jjff);
        void ReadBasicInfoExpand();
        void ReadJjcxColumns();
        void ReadConfig();
    }
}

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.YsshInterfaces
{
    /// <summary>Loads the budget-audit module's configuration.</summary>
    public interface IYsshIO
    {
        bool ReadUI_Col();
        bool ReadConfig();
    }
}
