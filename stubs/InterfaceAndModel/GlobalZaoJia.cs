// Stand-in for the host platform's global data (Alvorio.ZaoJia.NetCore.InterfaceAndModel): the open projects and the settings.
using System.Collections.Generic;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Settings;
using Newtonsoft.Json;

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel
{
    /// <summary>One open project: its tree (the project itself first). Also the holder of the host's global settings.</summary>
    public class GlobalZaoJia
    {
        public static Dictionary<string, GlobalZaoJia> ZaoJiaData { get; } = new Dictionary<string, GlobalZaoJia>();

        public static GlobalSettings gSet { get; set; } = new GlobalSettings();

        public List<ZaoJia_GcBase> LstXmTree { get; set; } = new List<ZaoJia_GcBase>();

        [JsonIgnore]
        public ZaoJia_Project Project => (ZaoJia_Project)LstXmTree[0];
    }
}
