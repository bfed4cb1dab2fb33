/*
 * Shared save and backup operations for a project: opening a project file through the IO
 * singleton, making a uniquely named temp copy of a file, stamping and saving a project, and
 * removing temp files and temp project data. Per-gc backups are written, copied, moved and cleared
 * first on the gc's own backup store and then on each helper from GetGcSaveBackupList that
 * implements the matching interface, all gated by IsNeedCal. The helper files ht.EYS11 and
 * js.EJS11 are found beside the project's cache file and read as text. Most steps are virtual, so
 * subclasses can swap the helper list, the gate or the temp location.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers;
using Alvorio.ZaoJia.NetCore.ControlFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.Backup;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save
{
    public class SaveCommon
    {
        private IOFunctions_STD _ioApi;
        private SetGcBackupHelper<ZaoJia_Rcj> _xmRcjBackupHelper;

        protected const string DefaultYjwjName = "依据文件";

        /// <summary>
        /// Fetches the IO singleton on first use and keeps it in _ioApi for later calls.
        /// </summary>
        protected IOFunctions_STD IoApi => _ioApi ?? (_ioApi = IOFunctions_STD.GetInstance());


        /// <summary>
        /// Built once on first access by the overridable CreateXmRcjBackupHelper and then kept,
        /// unlike the helpers from GetGcSaveBackupList, which are rebuilt on every call.
        /// </summary>
        public SetGcBackupHelper<ZaoJia_Rcj> XmRcjBackupHelper => _xmRcjBackupHelper ?? (_xmRcjBackupHelper = CreateXmRcjBackupHelper());

        public ZaoJia_Project OpenFile(string filePath, out bool isNeedPassword)
        {
            // ReadFile returns an array; its first element is used as the key into
            // GlobalZaoJia.ZaoJiaData, so the lookup assumes the read has made that entry present.
            var xmGuid = IoApi.ReadFile(filePath, out _, out isNeedPassword)[0];
            var project = GlobalZaoJia.ZaoJiaData[xmGuid].Project;
            return project;
        }

        /// <summary>
        /// Returns the path of a fresh copy under the data directory's tempdata folder and throws,
        /// through GetTempSavePath, if the source file does not exist.
        /// </summary>
        public string CopyFileToTempFile(string filePath)
        {
            var tempPath = GetTempSavePath(filePath);
            File.Copy(filePath, tempPath, true);
            return tempPath;
        }

        public bool SaveAsFile(ZaoJia_Project project, string filePath, bool isSaveAs)
        {
            // The creation time is stamped on every save and formatted with the current culture,
            // so the stored text depends on the machine's regional settings.
            project.CreateTime = DateTime.Now.ToString(System.Globalization.CultureInfo.CurrentCulture);
            return IoApi.SaveFile(project.GcGuid, filePath, isSaveAs);
        }

        public void DeleteTempFile(string filePath)
        {
            File.Delete(filePath);
        }

        /// <summary>
        /// The cast assumes XmPageView.GetInstance() returns an AbsXmPageView and throws otherwise.
        /// </summary>
        public void DeleteTempProjectData(ZaoJia_Project tempProject)
        {
            ((AbsXmPageView)XmPageView.GetInstance()).CloseProject(tempProject.GcGuid, true);
        }

        /// <summary>
        /// Stores the gc's own backup under backupKey, then lets every extra helper that implements
        /// IGcSaveBackup store its part. Gcs rejected by IsNeedCal are left untouched.
        /// </summary>
        public virtual void SaveGcBackup(ZaoJia_GcBase gc, string backupKey)
        {
            if (!IsNeedCal(gc))
            {
                return;
            }

            gc.GetBackup().SetBackup(gc, backupKey, gc);
            // OfType skips entries that do not implement the interface, so a helper takes part
            // only in the operations it implements.
            var backupList = GetGcSaveBackupList().OfType<IGcSaveBackup>();
            foreach (var backup in backupList)
            {
                backup.SaveGcBackup(gc, backupKey);
            }
        }
        public virtual void CopyGcBackup(ZaoJia_GcBase gc, string fromKey, string toKey)
        {
            if (!IsNeedCal(gc))
            {
                return;
            }

            // The gc's own store is handled before the extra helpers, the same order the other
            // backup methods use.
            gc.GetBackup().CopyBackup(fromKey, toKey);
            var backupList = GetGcSaveBackupList().OfType<IGcCopyBackup>();
            foreach (var backup in backupList)
            {
                backup.CopyGcBackup(gc, fromKey, toKey);
            }
        }

        public virtual void CutGcBackup(ZaoJia_GcBase gc, string fromKey, string toKey)
        {
            if (!IsNeedCal(gc))
            {
                return;
            }

            gc.GetBackup().CutBackup(fromKey, toKey);
            // Moves are also dispatched through IGcCopyBackup, so a helper needs that interface to
            // take part in cuts.
            var backupList = GetGcSaveBackupList().OfType<IGcCopyBackup>();
            foreach (var backup in backupList)
            {
                backup.CutGcBackup(gc, fromKey, toKey);
            }
        }

        /// <summary>
        /// Not virtual, unlike the other backup operations, so subclasses can change it only
        /// through IsNeedCal and GetGcSaveBackupList.
        /// </summary>
        public void ClearGcBackup(ZaoJia_GcBase gc, string key)
        {
            if (!IsNeedCal(gc))
            {
                return;
            }
            
            gc.GetBackup().ClearBackup(key);
            var backupList = GetGcSaveBackupList().OfType<IGcClearBackup>();
            foreach (var backup in backupList)
            {
                backup.ClearGcBackup(gc, key);
            }
        }


        protected virtual IList<object> GetGcSaveBackupList()
        {
            // A new list is built on every call, so no helper state carries over between
            // operations. The Gljd data type is handled with the Zhys model type.
            return new List<object>
                        {
                            new SetGcBackupHelper<ZaoJia_GC_Zhys>(EpDataType.ZaoJia_GC_Zhys,"JsshZhysBackup"),
                            new SetGcBackupHelper<ZaoJia_GC_Zhys>(EpDataType.ZaoJia_GC_Gljd,"JsshZhysBackup"),
                            new SetGcBackupHelper<ZaoJia_GC_Dezc>(EpDataType.ZaoJia_GC_Dezc,"JsshDezcBackup"),
                            new SetGcBackupHelper<ZaoJia_GC_Qtxm>(EpDataType.ZaoJia_GC_Qtxm,"JsshQtxmBackup"),
                            new SetGcBackupHelper<ZaoJia_GC_Zlje>(EpDataType.ZaoJia_GC_Zlje,"JsshZljeBackup"),
                            new SetGcBackupHelper<ZaoJia_GC_Zygczg>(EpDataType.ZaoJia_GC_Zygczg,"JsshZygczgjBackup"),
                            new SetGcBackupHelper<ZaoJia_GC_Jrg>(EpDataType.ZaoJia_GC_Jrg,"JsshJrgBackup"),
                            new SetGcBackupHelper<ZaoJia_GC_Zcbfwf>(EpDataType.ZaoJia_GC_Zcbfwf,"JsshZcbfwfBackup"),
                            new SetGcBackupHelper<ZaoJia_GC_Spxcqz>(EpDataType.ZaoJia_GC_Spxcqz,"JsshSpxcqzBackup"),
                            new SetGcBackupHelper<ZaoJia_GC_Dwhz>(EpDataType.ZaoJia_GC_Dwhz,"JsshDwhzBackup"),
                        };
        }

        public virtual bool IsNeedCal(ZaoJia_GcBase gc)
        {
            // Only gcs whose Lb equals 3 pass. The four backup methods are the only callers of
            // this gate in this class.
            return gc.Lb == 3;
        }

        public void CopyJsFileToCachePath(string xmGuid, string path)
        {            
            // The copy methods use the same fixed file names that ReadHtFile and ReadJsFile look
            // for.
            IoApi.CopyExpandFileToCachePath(xmGuid, path, "js.EJS11", false);
        }

        public void CopyHtFileToCachePath(string xmGuid, string path)
        {
            IoApi.CopyExpandFileToCachePath(xmGuid, path, "ht.EYS11", false);
        }

        public string ReadHtFile(string xmGuid)
        {
            return ReadHtJsFile(xmGuid, "ht.EYS11");
        }

        public string ReadJsFile(string xmGuid)
        {
            return ReadHtJsFile(xmGuid, "js.EJS11");
        }

        /// <summary>
        /// Resolves fileName in the directory that holds the project's cache file; for example,
        /// CachePath D:\cache\p1\data.db and fileName ht.EYS11 give D:\cache\p1\ht.EYS11. Returns
        /// false when the project is unknown, its cache file is missing or the resolved file does
        /// not exist, and in that last case filePath still holds the resolved path.
        /// </summary>
        public virtual bool TryGetHtJsFilePath(string xmGuid, string fileName, out string filePath)
        {
            filePath = string.Empty;
            if (!GlobalZaoJia.ZaoJiaData.TryGetValue(xmGuid, out var datum) ||
                string.IsNullOrEmpty(datum.Project.CachePath) || !File.Exists(datum.Project.CachePath))
            {
                return false;
            }

            var cacheFileInfo = new FileInfo(datum.Project.CachePath);
            var cachePath = cacheFileInfo.DirectoryName;
            if (cachePath != null)
            {
                filePath = Path.Combine(cachePath, fileName);
            }

            return !string.IsNullOrEmpty(filePath) && File.Exists(filePath);
        }

        protected virtual string ReadHtJsFile(string xmGuid, string fileName)
        {
            if (!TryGetHtJsFilePath(xmGuid, fileName, out var filePath))
            {
                // A missing file yields an empty string rather than an exception.
                return string.Empty;
            }

            // The first element of ReadFile's result is taken as the file's text.
            var content = IoApi.ReadFile(filePath, out _, out _)[0];
            return content;
        }

        /// <summary>
        /// Deletes the DefaultYjwjName folder beside the cache file and empties the recorded file
        /// list and MD5 in the Zhys and Gljd data of every gc. CachePath must be a non-empty path,
        /// because FileInfo is built from it unchecked; false is returned only when no directory
        /// can be derived.
        /// </summary>
        public virtual bool ClearJsYjwj(ZaoJia_Project project)
        {
            var info = new FileInfo(project.CachePath);

            var dir = info.Directory?.FullName;
            if (string.IsNullOrEmpty(dir))
            {
                return false;
            }
            var yjwjName = DefaultYjwjName;
            var path = Path.Combine(dir, yjwjName);

            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }

            foreach (var gc in project.GetProjectGcList())
            {
                gc.GcDataDoAction<ZaoJia_GC_Zhys>(EpDataType.ZaoJia_GC_Zhys, ClearGcYjwjData);
                gc.GcDataDoAction<ZaoJia_GC_Zhys>(EpDataType.ZaoJia_GC_Gljd, ClearGcYjwjData);
                // Both gc-level and project-level cached flags are cleared, and the project is
                // flagged modified, because the stored data no longer matches the deleted folder.
                gc.IsCached = false;
            }

            project.IsCached = false;
            project.IsModified = true;            
            return true;
        }

        protected virtual void ClearGcYjwjData(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
        {
            // Both the MD5 and the file list are emptied, so the Zhys data no longer refers to
            // files in the deleted folder.
            zhys.GetJsCommon().YjFileMd5 = string.Empty;
            zhys.GetJsCommon().YjFiles = string.Empty;
        }

        protected virtual string GetTempSavePath(string oldPath)
        {
            if (!File.Exists(oldPath))
            {
                throw new Exception("指定文件路径：" + oldPath + "文件不存在");
            }

            // The tempdata folder is created on demand. The new name is a fresh GUID plus the
            // source extension, so D:\a\p.abc becomes DataDir\tempdata\<guid>.abc.
            var dirPath = DirHelper.DataDir;
            //获取临时文件夹路径
            var tempDirPath = Path.Combine(dirPath, "tempdata");
            //判断文件夹是存在
            if (!Directory.Exists(tempDirPath))
            {
                //如果不存在则创建文件夹
                Directory.CreateDirectory(tempDirPath);
            }

            var fileInfo = new FileInfo(oldPath);
            var fileName = Guid.NewGuid() + fileInfo.Extension;

            return Path.Combine(tempDirPath, fileName);
        }

        /// <summary>
        /// Overridable factory behind the cached XmRcjBackupHelper property.
        /// </summary>
        protected virtual SetGcBackupHelper<ZaoJia_Rcj> CreateXmRcjBackupHelper()
        {
            return new SetGcBackupHelper<ZaoJia_Rcj>(EpDataType.ZaoJia_Rcj, "JsshRcjBackup");
        }
    }
}
