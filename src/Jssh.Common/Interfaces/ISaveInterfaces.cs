using System;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand.Options;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces
{
    /// <summary>One step of a unit project's conversion.</summary>
    public interface IJsshSetGcData
    {
        void SetGcData(ZaoJia_GcBase gc);
    }

    /// <summary>A settlement→audit step, told which copies to make.</summary>
    public interface IJsToShSetGcData
    {
        JsDataToShOptions SetDataOptions { get; set; }
    }

    /// <summary>One step of a budget-audit conversion.</summary>
    public interface IYsshSetGcData
    {
        void SetGcData(ZaoJia_GcBase gc);
    }

    /// <summary>An audit→settlement step that drops audit-removed rows, or keeps them zeroed.</summary>
    public interface ISetClearShRemoveData
    {
        void SetIsClearShRemoveData(bool isClearData);
    }

    /// <summary>Drops the rows of a unit project that a conversion leaves out.</summary>
    public interface IjsshRemoveData
    {
        void ZhysRemoveJsshData(ZaoJia_GcBase gc);
    }

    /// <summary>Settlement values made from a row's budget values.</summary>
    public interface IJsshSetYsData<in T>
    {
        void SetYsData(ZaoJia_GcBase gc, T model);
    }

    /// <summary>Audit/submitted values made from a row's settlement values.</summary>
    public interface IJsshSetJsData<in T>
    {
        void SetJsData(ZaoJia_GcBase gc, T model, JsDataToShOptions options);
    }

    /// <summary>Settlement values made from a row's audit values.</summary>
    public interface IJsshSetShData<in T>
    {
        void ShDataSetJs(ZaoJia_GcBase gc, T model);
    }

    /// <summary>Copies of a row's keyed values ("Js", "Sh", "Ss", "Ht", …).</summary>
    public interface IJsshBackupCommonData
    {
        void BackupCommonData(string fromKey, string toKey);
    }

    public interface IJsshExpandData
    {
        void ClearData(string key);
    }

    /// <summary>Re-pairs rows by hand in the contrast view, in one undo step.</summary>
    public interface IContrastMatchHelp
    {
        void ReplaceSsData(ZaoJia_GcBase curGc, Func<bool> action);
    }

    /// <summary>The module's file conversions and file services.</summary>
    public interface IJsshSave
    {
        ZaoJia_Project OpenFile(string filePath, out bool isNeedPassword);
        ZaoJia_Project YsSaveAsJs(ZaoJia_Project ysProject);
        ZaoJia_Project YsSaveAsSh(ZaoJia_Project ysProject, bool isLockDj, JsDataToShOptions options);
        ZaoJia_Project JsSaveAsSh(ZaoJia_Project jsProject);
        ZaoJia_Project JsSaveAsSs(ZaoJia_Project jsProject);
        ZaoJia_Project JsSaveAsShWithoutSs(ZaoJia_Project jsProject);
        ZaoJia_Project ShSaveAsJs(ZaoJia_Project shProject, bool isClearYjwj, bool isClearShRemoveData);
        ZaoJia_Project ShSaveAsYs(ZaoJia_Project shProject, bool isClearShRemoveData);
        bool SsSaveAsJs(ZaoJia_Project shProject, string saveFilePath);
        bool SsSaveAsYs(ZaoJia_Project shProject, string saveFilePath);
        ZaoJia_Project SaveAsDjSh(ZaoJia_Project shProject);
        bool SaveAsFile(ZaoJia_Project project, string filePath, bool isSaveAs, bool isDeleteTempData);
        string[] GetJsExpandKeys(Type type);
        string[] GetShExpandKeys(Type type);
        bool TryOpenJsFile(ZaoJia_Project shProject, out ZaoJia_Project jsProject);
        void SetCreateDbShDataSetHelpersFunc(Func<string, ZaoJia_Project, ZaoJia_Project, IDbShDataSetHelpers> createFunc);
        IDbShDataSetHelpers CreateDbShDataSetHelpers(string xmMc, ZaoJia_Project ssProject, ZaoJia_Project shProject);
        void YsDxToShDx(ZaoJia_GcBase gc);
    }
}

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.DbSh
{
    /// <summary>A row's compare-audit state.</summary>
    public interface IDbShState
    {
        EnumDbShState GetCurrentDbShState();
        void SetCurrentDbShState(EnumDbShState state);
    }

    /// <summary>Sets up the compare audit of a whole project: one unit pair at a time, then the tree.</summary>
    public interface IDbShDataSetHelpers
    {
        void SetData(string ssGcGId, string shGcGId, int gcIndex, IQdMatchHelper qdMatchHelper);
        void ResetProjectParentId(ZaoJia_Project project);
    }

    /// <summary>The key by which a submitted bill item is paired with an audited one.</summary>
    public interface IQdMatchHelper
    {
        string GetQdMatchKey(ZaoJia_GC_Zhys qd);
    }

    /// <summary>Pairs the submitted and audited rows of one table.</summary>
    public interface IDbShMatchHelper
    {
        void BeginMatch();
    }

    /// <summary>Compares one unit pair (or a unit on one side only).</summary>
    public interface IDbShDwgcDataSet
    {
        void SetData();
    }
}

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.Backup
{
    /// <summary>Keeps a copy of a row's values under a key.</summary>
    public interface ISetBackup
    {
        void SetBackup(ZaoJia_GcBase gc, string key, object instance);
    }

    public interface ICopyBackup
    {
        void CopyBackup(string fromKey, string toKey);
        void CutBackup(string fromKey, string toKey);
    }

    public interface IClearBackup
    {
        void ClearBackup(string key);
    }

    /// <summary>Backs up every row of one table of a unit project.</summary>
    public interface IGcSaveBackup
    {
        void SaveGcBackup(ZaoJia_GcBase gc, string key);
    }

    public interface IGcCopyBackup
    {
        void CopyGcBackup(ZaoJia_GcBase gc, string fromKey, string toKey);
        void CutGcBackup(ZaoJia_GcBase gc, string fromKey, string toKey);
    }

    public interface IGcClearBackup
    {
        void ClearGcBackup(ZaoJia_GcBase gc, string key);
    }
}
