// Stand-ins for the host platform's data model (Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model): the project tree.
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model
{
    /// <summary>Extra data that modules hang on a row, by key.</summary>
    public class ExpandModel : Dictionary<string, object>
    {
        public void AddData(string key, object value) => this[key] = value;

        public T Get<T>() => Values.OfType<T>().FirstOrDefault();
    }

    /// <summary>A node of the project tree: Lb 1 the project, 2 a single project (单项), 3 a unit project (单位).</summary>
    public class ZaoJia_GcBase
    {
        public string GcGuid { get; set; }
        public string ProjectGcGuid { get; set; }
        public int GId { get; set; }
        public int ParentGId { get; set; }
        public byte Lb { get; set; }
        public string Mc { get; set; }
        public byte GcState { get; set; }
        public bool IsCached { get; set; }
        public ExpandModel ExpandModel { get; set; } = new ExpandModel();
    }

    /// <summary>The project: the root of its tree (Lb 1).</summary>
    public class ZaoJia_Project : ZaoJia_GcBase
    {
        public string FilePath { get; set; }
        public string CachePath { get; set; }
        public string CreateTime { get; set; }
        public bool IsModified { get; set; }

        public List<ZaoJia_GcBase> GetProjectGcList() => GlobalZaoJia.ZaoJiaData[GcGuid].LstXmTree;
    }

    public class ZaoJia_GC_Zhys
    {
        public int Id { get; set; }
        public string Mc { get; set; }
    }
}
