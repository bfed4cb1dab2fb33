/*
 * Finds extra files and a folder that sit beside a project's cache file, and reports a review
 * level that is fixed at zero here. Both path methods start from the directory of
 * zaojiaData.Project.CachePath and add only entries that exist on disk. Both return an empty list
 * when zaojiaData is null.
 */
using System.Collections.Generic;
using System.IO;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.IO
{
    /// <summary>
    /// 建设项目概预算书模块Io业务层
    /// </summary>
    [Alvorio.NetCore.Factory.ServiceImplAttr(typeof(IIOService), 1, false)]
    public class JsIOService : IIOService
    {
        /// <summary>
        /// Returns up to two paths, ht before js. A missing file is skipped, so the list may be
        /// empty.
        /// </summary>
        public List<string> FilePath_Expand(GlobalZaoJia zaojiaData)
        {
            List<string> ListFilePath = new List<string>();

            if (zaojiaData != null)
            {
                // CachePath is used only to find its folder, and Project must be non-null here.
                FileInfo fileInfo = new FileInfo(zaojiaData.Project.CachePath);

                string dir = fileInfo.DirectoryName;

                string htPath = Path.Combine(dir, "ht.EYS11");

                if (File.Exists(htPath))
                {
                    ListFilePath.Add(htPath);
                }

                string jsPath = Path.Combine(dir, "js.EJS11");

                if (File.Exists(jsPath))
                {
                    ListFilePath.Add(jsPath);
                }


            }

            return ListFilePath;
        }


        public List<string> DirPath_Expand(GlobalZaoJia zaojiaData)
        {
            List<string> ListFilePath = new List<string>();

            if (zaojiaData != null)
            {
                FileInfo fileInfo = new FileInfo(zaojiaData.Project.CachePath);

                // The list holds at most this one subfolder, named "依据文件", next to the cache file.
                string dir = Path.Combine(fileInfo.DirectoryName, "依据文件");

                if (Directory.Exists(dir))
                {
                    ListFilePath.Add(dir);
                }
            }

            return ListFilePath;
        }

        /// <summary>
        /// Subclasses override this level; the base always returns 0.
        /// </summary>
        public virtual int ShLevel(GlobalZaoJia zaojiaData)
        {
            return 0;
        }
    }
}
