// Stand-in for the host platform's global data (Alvorio.ZaoJia.NetCore.InterfaceAndModel): the open projects, the settings,
// and the views' refresh queue (recorded here, since no view runs).
using System.Collections.Generic;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.InfoExtension;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Settings;
using Newtonsoft.Json;

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel
{
    /// <summary>One open project: its tree (the project itself first) and its nodes' information rows.
    /// Also the holder of the host's global settings.</summary>
    public class GlobalZaoJia
    {
        public static Dictionary<string, GlobalZaoJia> ZaoJiaData { get; } = new Dictionary<string, GlobalZaoJia>();

        public static GlobalSettings gSet { get; set; } = new GlobalSettings();

        /// <summary>The node a copy was taken from.</summary>
        public static string SourceGcGuid { get; set; }

        /// <summary>The application state: isYL (the read-only preview mode, 预览).</summary>
        public static AppVar g_AppVar { get; } = new AppVar();

        public class AppVar
        {
            public bool isYL { get; set; }
        }

        /// <summary>The host's standard-function factory (per node).</summary>
        public static StdFactoryFunctions StdFactory { get; } = new StdFactoryFunctions();

        /// <summary>The host's file functions: names stored in rows (Mc2) are read through its Decrypt (stored plain here).</summary>
        public static StandardFunctions.IOFunctions_STD IOFunc => StandardFunctions.IOFunctions_STD.GetInstance();

        /// <summary>Drops a unit's tables that were loaded for a moment (CacheDwgc); the tables are always in memory here, so nothing is dropped.</summary>
        public void ClearGcData(string gcGuid) { }

        public class StdFactoryFunctions
        {
            public T GetInstance<T>(string gcGuid) => (T)System.Activator.CreateInstance(typeof(T), gcGuid);
        }

        /// <summary>The host's quota library (定额库): no library is installed here; the host loads what a project file brings (its "Library").</summary>
        public static DbEntranceFunctions DbEntrance { get; } = new DbEntranceFunctions();

        public class DbEntranceFunctions
        {
            /// <summary>The height-surcharge quotas (超高降效) of each library, by labour kind (用工类别).</summary>
            public Dictionary<string, Dictionary<int, LibraryDe>> Cgde { get; } = new Dictionary<string, Dictionary<int, LibraryDe>>();

            public Dictionary<int, LibraryDe> GetCgde(string dekId) => dekId != null && Cgde.TryGetValue(dekId, out var found) ? found : null;

            /// <summary>The fee-quota rules (安装费用) of the libraries.</summary>
            public List<ZaoJia_De_Azfy> Azfy { get; } = new List<ZaoJia_De_Azfy>();
        }

        /// <summary>A quota of a library: its Id and its library; a height-surcharge quota's place (计取位置) and rate (%) of the labour and machinery it covers.</summary>
        public class LibraryDe
        {
            public int DeID { get; set; }
            public string DekID { get; set; }
            public string Jqwz { get; set; }
            public decimal Fl { get; set; }
        }

        /// <summary>The refresh requests sent to the views: (project, node, what changed).</summary>
        public static List<(string ProjectGuid, string GcGuid, DataEventArgs Args)> DoneData { get; } = new List<(string, string, DataEventArgs)>();

        public static void AddDoneData(string projectGuid, string gcGuid, DataEventArgs args) => DoneData.Add((projectGuid, gcGuid, args));

        public ListEx<ZaoJia_GcBase> LstXmTree { get; set; } = new XmTree();

        /// <summary>A project's tree. A node of another project inserted into it (through IList, as the compare audit inserts a
        /// submitted unit) becomes this project's node: its ProjectGcGuid, and its information rows with it.</summary>
        public class XmTree : ListEx<ZaoJia_GcBase>, IList<ZaoJia_GcBase>
        {
            void IList<ZaoJia_GcBase>.Insert(int index, ZaoJia_GcBase gc)
            {
                string project = this[0].ProjectGcGuid;
                if (gc.ProjectGcGuid != project && ZaoJiaData.TryGetValue(gc.ProjectGcGuid, out var from) && from.DicInfo.Remove(gc.GcGuid, out var info))
                    ZaoJiaData[project].DicInfo[gc.GcGuid] = info;
                gc.ProjectGcGuid = project;
                Insert(index, gc);
            }
        }

        /// <summary>The pricing programs and their lines of each node, by GcGuid (kept while the project is open).</summary>
        public Dictionary<string, List<ZaoJia_GC_Jjcx>> DicJjcx { get; } = new Dictionary<string, List<ZaoJia_GC_Jjcx>>();
        public Dictionary<string, Dictionary<int, ListEx<ZaoJia_GC_JjcxMx>>> DicJjcxMx { get; } = new Dictionary<string, Dictionary<int, ListEx<ZaoJia_GC_JjcxMx>>>();

        /// <summary>The project prices several fee sets (多取费, XMGK/IsDuoQuFei).</summary>
        public bool IsDuoQuFei => Project.GetValue("XMGK", "IsDuoQuFei") == "true";

        /// <summary>The project's indicator (指标) and difference/control-price (差额/招审) materials, kept in the project node's tables.</summary>
        public List<ZaoJia_Zbcl> LstXmZbcl => (ListEx<ZaoJia_Zbcl>)Project.GcData(Alvorio.NetCore.Factory.EpDataType.XmZbcl);
        public List<ZaoJia_Cecl> LstXmCecl => (ListEx<ZaoJia_Cecl>)Project.GcData(Alvorio.NetCore.Factory.EpDataType.XmCecl);

        /// <summary>Information rows per node GcGuid, by group.</summary>
        public Dictionary<string, Dictionary<string, ListEx<InfoProperty>>> DicInfo { get; set; } = new Dictionary<string, Dictionary<string, ListEx<InfoProperty>>>();

        /// <summary>Report pages (成果表) per node GcGuid.</summary>
        public Dictionary<string, ListEx<ZaoJia_GC_Report>> DicReport { get; set; } = new Dictionary<string, ListEx<ZaoJia_GC_Report>>();

        [JsonIgnore]
        public ZaoJia_Project Project => (ZaoJia_Project)LstXmTree[0];
    }

    /// <summary>The host's calculation engine for one project.</summary>
    public interface ICalculate
    {
        GlobalZaoJia zaoJiaData { get; set; }
        void SetProjectData(string projectGuid);
        bool CalXm(EnumCal ecal = EnumCal.CalXm);
        bool CalAll(string gcGuid, EnumCal ecal = EnumCal.CalXm, bool needCheck = false);
        bool CalAll(string gcGuid, ZaoJia_GC_Zhys zhys);
        bool CalAll<T>(string gcGuid, List<T> lstZhys) where T : ZaoJia_GC_Zhys;
        void CheckFbfxZhhj(string gcGuid, bool needCheck);
        void YgzTzCalXxj(ZaoJia_Rcj rcj, ZaoJia_GcBase gc = null);
        void YgzXxjCalTz(ZaoJia_Rcj rcj, ZaoJia_GcBase gc = null);
        void ClearDwgcCache(string gcGuid);
        void CalForUpdate(ZaoJia_GcBase dwgc);
        void CalQdZhdj(string gcGuid, ZaoJia_GC_Zhys qd, EnumCal ecal = EnumCal.CalXm);
        void SetRcjRef(string gcGuid);
        void CalDwgcFy(string gcGuid);
        void SumXmTree();
        void CalZjcs(string gcGuid);
        bool CalDwhzDetail(string gcGuid);
        void CalRcjHz(string gcGuid, ZaoJia_GcBase gc);
        object GetCalcCacheToMudle(string gcGuid);
    }
}
