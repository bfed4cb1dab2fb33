// Stand-in for the host platform's file IO (Alvorio.ZaoJia.NetCore.StandardFunctions): projects are JSON files here,
// {"Project": {...}, "Gcs": [...], "DicInfo": {...}, "Library": {...}, "DeData": {...}}, so that inputs can be written by hand (Library, DeData:
// quota-library data and settings loaded into GlobalZaoJia.DbEntrance and gSet.DeData); an open project works in a
// cache folder of its own (DataDir/cache), as the host's does; like the host's packed project file, the file holds the
// project's companion files ("Files"), unpacked into that folder on open; column settings are read from XML.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System;
using Alvorio.NetCore.Factory.Helpers;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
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
            Converters = { new Newtonsoft.Json.Converters.StringEnumConverter() },
        };

        public static IOFunctions_STD GetInstance() => Instance;

        /// <summary>Names are stored in plain text in these project files.</summary>
        public string Decrypt(string text) => text;

        /// <summary>Loads a unit's tables for a moment if they are not loaded; true when it loaded them (the caller drops them after).
        /// A project's tables are always in memory here: nothing is loaded.</summary>
        public bool CacheDwgc(GlobalZaoJia data, ZaoJia_GcBase gc, string path) => false;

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
            /// <summary>Quota-library data the file brings for the host to load (fee rules, height-surcharge quotas); optional.</summary>
            public GlobalZaoJia.DbEntranceFunctions Library { get; set; }
            /// <summary>The quota library's settings the file brings (fee codes, material-statistics classes); optional.</summary>
            public InterfaceAndModel.Settings.DeDataSettings DeData { get; set; }
            /// <summary>The companion files and folders packed into the project file (ht.EYS11, js.EJS11, 依据文件/…), by path
            /// relative to the project ("name/" a folder); optional.</summary>
            public Dictionary<string, byte[]> Files { get; set; }
        }

        /// <summary>Opens a project file into a cache folder of its own, with the companion files and folders packed in
        /// it; returns the guids of the projects read.</summary>
        public List<string> ReadFile(string path, out bool isOpened, out bool isNeedPassword)
        {
            isNeedPassword = false;
            path = Path.GetFullPath(path);
            var file = JsonConvert.DeserializeObject<ProjectFile>(File.ReadAllText(path), JsonSettings);
            ZaoJia_Project project = file.Project;
            foreach (var cgde in file.Library?.Cgde ?? new Dictionary<string, Dictionary<int, GlobalZaoJia.LibraryDe>>()) GlobalZaoJia.DbEntrance.Cgde[cgde.Key] = cgde.Value;
            Load(GlobalZaoJia.DbEntrance.Azfy, file.Library?.Azfy, o => (o.DekID, o.Bh));
            Load(GlobalZaoJia.gSet.DeData.JjcxFydmList, file.DeData?.JjcxFydmList, o => o.Bh);
            Load(GlobalZaoJia.gSet.DeData.ScLbList, file.DeData?.ScLbList, o => o.Id);
            isOpened = GlobalZaoJia.ZaoJiaData.ContainsKey(project.GcGuid);
            var data = new GlobalZaoJia { DicInfo = file.DicInfo };
            data.LstXmTree.Add(project);
            data.LstXmTree.AddRange(file.Gcs);
            // a second copy of an open project is opened beside it: its nodes get guids of their own (GIds kept)
            if (isOpened) foreach (ZaoJia_GcBase gc in data.LstXmTree)
            {
                string old = gc.GcGuid;
                gc.GcGuid = Guid.NewGuid().ToString("N");
                if (data.DicInfo.Remove(old, out var info)) data.DicInfo[gc.GcGuid] = info;
            }
            foreach (ZaoJia_GcBase gc in data.LstXmTree)
            {
                gc.ProjectGcGuid = project.GcGuid;
                LinkTrees(gc);
            }
            GlobalZaoJia.ZaoJiaData[project.GcGuid] = data;
            project.FilePath = project.CachePath = path;
            string cacheDir = Path.Combine(DirHelper.DataDir, "cache", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(cacheDir);
            foreach (var packed in file.Files ?? new Dictionary<string, byte[]>())
            {
                string target = Path.Combine(cacheDir, packed.Key);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                if (!packed.Key.EndsWith("/")) File.WriteAllBytes(target, packed.Value);
            }
            project.CachePath = Path.Combine(cacheDir, Path.GetFileName(path));
            File.Copy(path, project.CachePath, true);
            return new List<string> { project.GcGuid };
        }

        /// <summary>Library data a file brings takes the place of the loaded entries of the same key.</summary>
        private static void Load<T, TKey>(List<T> loaded, List<T> brought, Func<T, TKey> key)
        {
            foreach (T item in brought ?? new List<T>())
            {
                loaded.RemoveAll(o => Equals(key(o), key(item)));
                loaded.Add(item);
            }
        }

        /// <summary>Rebuilds the tree links of a node's tables (Parent/Children from ParentId; compositions within their quota).</summary>
        private static void LinkTrees(ZaoJia_GcBase gc)
        {
            foreach (var table in gc.Datas.Values)
            {
                var lists = table is System.Collections.IDictionary dictionary ? dictionary.Values.Cast<System.Collections.IEnumerable>() : new[] { table };
                foreach (var list in lists)
                {
                    var rows = list.OfType<ParentAndChildren>().ToList();
                    if (rows.Count > 0) CommonAPI.CommonFunctions.GetInstance().ResetRelationShip(rows, false);
                }
            }
        }

        /// <summary>Writes an open project to a file, with its companion files and folders packed in it.</summary>
        public bool SaveFile(string gcGuid, string path, bool isSaveAs)
        {
            GlobalZaoJia data = GlobalZaoJia.ZaoJiaData[gcGuid];
            var file = new ProjectFile { Project = data.Project, Gcs = data.LstXmTree.Skip(1).ToList(), DicInfo = data.DicInfo, Files = Pack(data) };
            path = Path.GetFullPath(path);
            File.WriteAllText(path, JsonConvert.SerializeObject(file, JsonSettings));
            if (!isSaveAs) data.Project.FilePath = path;
            return true;
        }

        /// <summary>The companions that the module lists beside the project's cache file (IIOService), by relative path.</summary>
        private static Dictionary<string, byte[]> Pack(GlobalZaoJia data)
        {
            byte state = data.Project.GcState;
            if (state != 1 && state != 2) return null;
            var io = SingletonHelper.GetSingle<IIOService>(state);
            var files = new Dictionary<string, byte[]>();
            // the project's own cache file is not a companion of it (an opened js.EJS11 keeps its name there)
            foreach (string file in io.FilePath_Expand(data).Where(f => f != data.Project.CachePath))
            {
                files[Path.GetFileName(file)] = File.ReadAllBytes(file);
            }
            foreach (string dir in io.DirPath_Expand(data))
            {
                files[Path.GetFileName(dir) + "/"] = Array.Empty<byte>();
                foreach (string file in Directory.GetFiles(dir)) files[Path.GetFileName(dir) + "/" + Path.GetFileName(file)] = File.ReadAllBytes(file);
            }
            return files.Count == 0 ? null : files;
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
