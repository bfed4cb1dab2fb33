// Stand-in for the host platform's file IO (Alvorio.ZaoJia.NetCore.StandardFunctions): projects are JSON files here,
// {"Project": {...}, "Gcs": [...], "DicInfo": {...}}, so that inputs can be written by hand; column settings are read from XML.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Alvorio.NetCore.Factory.Helpers;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.InfoExtension;
using Newtonsoft.Json;

namespace Alvorio.ZaoJia.NetCore.StandardFunctions
{
    public class IOFunctions_STD
    {
        private static readonly IOFunctions_STD Instance = new IOFunctions_STD();

        public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            Formatting = Formatting.Indented,
        };

        public static IOFunctions_STD GetInstance() => Instance;

        /// <summary>The report page templates per node kind (Lb).</summary>
        public static Dictionary<byte, ListEx<ZaoJia_GC_Report>> ReportMbList { get; } = new Dictionary<byte, ListEx<ZaoJia_GC_Report>>();

        /// <summary>Loads the report page templates: one empty list per node kind here.</summary>
        public void ReadReportTree()
        {
            foreach (byte lb in new byte[] { 1, 2, 3 }) ReportMbList[lb] = new ListEx<ZaoJia_GC_Report>();
        }

        /// <summary>Makes a single-project node (单项) of a project from a template; the caller places it in the tree.</summary>
        public ZaoJia_GcBase CreateDxgc(string projectGuid, string mbName, string bh, string mc)
        {
            var tree = GlobalZaoJia.ZaoJiaData[projectGuid].LstXmTree;
            int gid = tree.Select(g => int.TryParse(g.GId, out int n) ? n : 0).DefaultIfEmpty().Max() + 1;
            return new ZaoJia_GcBase { GcGuid = System.Guid.NewGuid().ToString("N"), GId = gid.ToString(), Lb = 2, Mc = mc, ProjectGcGuid = projectGuid };
        }

        /// <summary>Copies a companion file (js.EJS11, ht.EYS11) beside the project's cache file.</summary>
        public void CopyExpandFileToCachePath(string projectGuid, string path, string fileName, bool isOverwrite)
        {
            string dir = Path.GetDirectoryName(GlobalZaoJia.ZaoJiaData[projectGuid].Project.CachePath);
            File.Copy(path, Path.Combine(dir, fileName), true);
        }

        private class ProjectFile
        {
            public ZaoJia_Project Project { get; set; }
            public List<ZaoJia_GcBase> Gcs { get; set; } = new List<ZaoJia_GcBase>();
            public Dictionary<string, Dictionary<string, ListEx<InfoProperty>>> DicInfo { get; set; } = new Dictionary<string, Dictionary<string, ListEx<InfoProperty>>>();
        }

        /// <summary>Opens a project file; returns the guids of the projects read.</summary>
        public List<string> ReadFile(string path, out bool isOpened, out bool isNeedPassword)
        {
            isNeedPassword = false;
            var file = JsonConvert.DeserializeObject<ProjectFile>(File.ReadAllText(path), JsonSettings);
            ZaoJia_Project project = file.Project;
            isOpened = GlobalZaoJia.ZaoJiaData.ContainsKey(project.GcGuid);
            project.FilePath = project.CachePath = Path.GetFullPath(path);
            var data = new GlobalZaoJia { DicInfo = file.DicInfo };
            data.LstXmTree.Add(project);
            data.LstXmTree.AddRange(file.Gcs);
            foreach (ZaoJia_GcBase gc in data.LstXmTree)
            {
                gc.ProjectGcGuid = project.GcGuid;
            }
            GlobalZaoJia.ZaoJiaData[project.GcGuid] = data;
            return new List<string> { project.GcGuid };
        }

        /// <summary>Writes an open project to a file.</summary>
        public bool SaveFile(string gcGuid, string path, bool isSaveAs)
        {
            GlobalZaoJia data = GlobalZaoJia.ZaoJiaData[gcGuid];
            var file = new ProjectFile { Project = data.Project, Gcs = data.LstXmTree.Skip(1).ToList(), DicInfo = data.DicInfo };
            File.WriteAllText(path, JsonConvert.SerializeObject(file, JsonSettings));
            if (!isSaveAs) data.Project.FilePath = path;
            return true;
        }

        /// <summary>Reads the hidden columns of the named grids from the node <paramref name="nodeName"/>: one element a grid,
        /// one Col child a hidden column. The base file sets every grid; a later file replaces the grids it names.</summary>
        public void ReadColSet(XmlHelper xmlHelper, string nodeName, string uiName, string[] gridNames, bool isBase)
        {
            var settings = GlobalZaoJia.gSet.UI.HiddenCols;
            if (!settings.TryGetValue(uiName, out var grids) || isBase)
            {
                settings[uiName] = grids = new Dictionary<string, List<string>>();
            }
            XElement node = xmlHelper.XElement(nodeName);
            foreach (string grid in gridNames)
            {
                XElement gridNode = node?.Element(grid);
                if (gridNode != null || isBase)
                {
                    grids[grid] = gridNode?.Elements("Col").Select(c => c.Attribute("Name").Value).ToList() ?? new List<string>();
                }
            }
        }
    }
}
