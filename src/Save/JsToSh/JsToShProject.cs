/*
 * Converts a project and every gc in its tree to the sh state. JsSaveAsSh may mark the project as
 * needing a reset, then JsDataToSh converts the project node and walks LstXmTree. Each gc first
 * goes through JsGcToShCommon, which handles backups, state and expand data. It then takes a step
 * chosen by Lb, and afterwards gets SetShGcxx and, under SsAndSh, a possible full recalculation.
 * Helper singletons are fetched lazily on first use; EtFlagHelper is static, so all instances
 * share it.
 */
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand.Options;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.YsToJs;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.JsToSh;

public class JsToShProject
{
    /// <inheritdoc cref="SaveCommon"/>
    private SaveCommon? _saveCommonHelper;
    /// <inheritdoc cref="SaveCommon"/>
    public SaveCommon SaveCommonHelper => _saveCommonHelper ?? (_saveCommonHelper = SingletonHelper.GetSingle<SaveCommon>());

    /// <inheritdoc cref="JsToShDwgc"/>
    private JsToShDwgc? _jsToShDwgcHelper;
    /// <inheritdoc cref="JsToShDwgc"/>
    protected JsToShDwgc JsToShDwgcHelper =>
        _jsToShDwgcHelper ?? (_jsToShDwgcHelper = SingletonHelper.GetSingle<JsToShDwgc>());

    /// <inheritdoc cref="Common.Helpers.EditFlagHelper"/>
    private static Common.Helpers.EditFlagHelper? _editFlagHelper;
    /// <inheritdoc cref="Common.Helpers.EditFlagHelper"/>
    public static Common.Helpers.EditFlagHelper EtFlagHelper =>
        _editFlagHelper ?? (_editFlagHelper = SingletonHelper.GetSingle<Common.Helpers.EditFlagHelper>());

    /// <summary>
    /// 将计算项目转换为结算项目
    /// </summary>
    /// <param name="jsProject"></param>
    /// <param name="options">当为<see cref="JsDataToShOptions.SsOnly"/>时，简化处理<br/>
    /// 当为<see cref="JsDataToShOptions.JsAndSh"/>,原工程处理为结算状态，原数据会转为设审 并 处理结构树<br/>
    /// 当为<see cref="JsDataToShOptions.SsAndSh"/>,原工程处理为设审状态，原数据会转为结算 并 处理结构树<br/>
    /// 当为<see cref="JsDataToShOptions.ShOnly"/>时，简化处理 
    /// </param>
    /// <param name="isYssh">是否审图转换</param>
    /// <returns></returns>
    public ZaoJia_Project JsSaveAsSh(ZaoJia_Project jsProject, JsDataToShOptions options, bool isYssh = false)
    {
        // Only a project whose sh state is still None is moved to Need. SsOnly never changes it,
        // and any state other than None is kept.
        if (options != JsDataToShOptions.SsOnly
            && jsProject.GetShProjectState() is Common.Models.ShExpand.EnumShProjectState.None)
        {
            //需要重置数据，则设置
            jsProject.SetShProjectState(Common.Models.ShExpand.EnumShProjectState.Need);
        }


        // The GlobalZaoJia entry is read by the project's GcGuid. Conversion works on that entry,
        // and its Project is what gets returned.
        var globalZaoJia = GlobalZaoJia.ZaoJiaData[jsProject.GcGuid];
        JsDataToSh(globalZaoJia, options, isYssh);

        // Adds the entry back under its project's GcGuid only if that key is absent after
        // conversion. An existing entry is left as it is.
        if (!GlobalZaoJia.ZaoJiaData.TryGetValue(globalZaoJia.Project.GcGuid, out _))
        {
            GlobalZaoJia.ZaoJiaData.TryAdd(globalZaoJia.Project.GcGuid, globalZaoJia);
        }
        return globalZaoJia.Project;
    }

    /// <summary>
    /// 将计算数据转换为结算数据
    /// </summary>
    /// <param name="globalZaoJia"></param>
    /// <param name="options"></param>
    /// <param name="isYssh"></param>
    public virtual void JsDataToSh(GlobalZaoJia globalZaoJia, JsDataToShOptions options, bool isYssh = false)
    {
        // The project node is converted before any gc in the tree.
        JsProjectToSh(globalZaoJia.Project);

        foreach (ZaoJia_GcBase leaf in globalZaoJia.LstXmTree)
        {
            JsGcToSh(leaf, options, isYssh);
        }
    }

    /// <summary>
    /// 项目节点转结算
    /// </summary>
    /// <param name="project"></param>
    protected virtual void JsProjectToSh(ZaoJia_Project project)
    {
        // IsModified is set after the state change so the project is flagged as changed.
        project.SetShState();

        project.IsModified = true;
    }

    /// <summary>
    /// 国测节点转换
    /// </summary>
    /// <param name="gc"><inheritdoc cref="ZaoJia_GcBase"/></param>
    /// <param name="options"><inheritdoc cref="JsDataToShOptions"/></param>
    /// <param name="isYssh"></param>
    public virtual void JsGcToSh(ZaoJia_GcBase gc, JsDataToShOptions options, bool isYssh = false)
    {
        // The common step runs first for every gc, so backups are taken before any change that
        // depends on Lb.
        JsGcToShCommon(gc, options);
        // Lb 2 goes to JsDxGcToSh, which does nothing, and 3 goes to JsDwGcToSh. Any other value,
        // e.g. 1, goes to the xm conversion, the only branch that uses isYssh.
        switch (gc.Lb)
        {
            case 2:
                JsDxGcToSh(gc, options);
                break;
            case 3:
                JsDwGcToSh(gc, options);
                break;
            default:
                JsXmGcToSh(gc, options, isYssh);
                break;
        }

        //设置结构数据
        gc.SetShGcxx(gc);
        
        // Recalculation runs only under SsAndSh and only when SaveCommon reports that the gc needs
        // it. It covers EnumCal.All for this gc's guid.
        if (options == JsDataToShOptions.SsAndSh && SaveCommonHelper.IsNeedCal(gc))
        {
            //计算
            gc.GetProject().Cal.CalAll(gc.GcGuid, EnumCal.All);
        }
    }

    /// <inheritdoc cref="JsGcToSh(ZaoJia_GcBase,JsDataToShOptions,bool)"/>
    /// <remarks>国测节点的通用转换</remarks>
    public virtual void JsGcToShCommon(ZaoJia_GcBase gc, JsDataToShOptions options)
    {
        // Every option except ShOnly saves the gc backup under Ss.
        if (options != JsDataToShOptions.ShOnly)
        {
            //处理 同项删除的问题
            //记录gc的备份数据
            //记录造价数据的Backup 数据(Ss)
            SaveCommonHelper.SaveGcBackup(gc, "Ss");
        }
        
        // Under SsOnly an ht gc also has its Ht backup cut into SsHt, after the Ss backup above.
        if (options == JsDataToShOptions.SsOnly && gc.IsHt())
        {
            //处理删除节点
            //检查造价数据的Backup 数据(SsHT)
            //有source =>Cut 到SsHT 数据
            SaveCommonHelper.CutGcBackup(gc, "Ht", "SsHt");
        }
        
        //设置节点状态
        gc.SetShState();
        //设置造价xx数据
        gc.GetShExpand().SetJsData(gc, options);
        //设置IsCached=false 避免数据不保存
        gc.IsCached = false;
    }

    /// <inheritdoc cref="JsGcToSh(ZaoJia_GcBase,JsDataToShOptions,bool)"/>
    /// <remarks>项目返回项目的通用转换</remarks>
    protected virtual void JsXmGcToSh(ZaoJia_GcBase gc, JsDataToShOptions options, bool isYssh = false)
    {
        //处理人材机数据
        SetXmRcj(gc, options);

        //处理项目节点的 造价项目 => 送审项目
        SetXmGcxx(gc, options, isYssh);
    }

    /// <summary>
    /// 处理人材机数据
    /// </summary>
    /// <param name="gc"></param>
    /// <returns></returns>
    protected virtual void SetXmRcj(ZaoJia_GcBase gc, JsDataToShOptions options)
    {
        // Nothing is backed up or converted when the rcj list is null or empty.
        if (gc.GetXmRcjList() is { Count: > 0 } items)
        {
            // Follows the same backup rules as the gc, but the Ht-to-SsHt cut for SsOnly below is
            // done without checking IsHt.
            if (options != JsDataToShOptions.ShOnly)
            {
                //处理 同项删除的问题
                //记录人材机的备份数据
                SaveCommonHelper.XmRcjBackupHelper.SaveGcBackup(gc, "Ss");
            }

            if (options == JsDataToShOptions.SsOnly)
            {
                //处理删除节点，将Ht 数据 移到SsHt
                SaveCommonHelper.XmRcjBackupHelper.CutGcBackup(gc, "Ht", "SsHt");
            }

            // Each rcj sets its js data from itself, while Dezc items also receive the gc.
            foreach (var item in items)
            {
                //设置审价数据梳理
                item.GetShExpand().SetJsData(item, options);
            }
        }
    }

    /// <summary>
    /// 处理项目节点的 造价项目 => 送审项目
    /// </summary>
    /// <param name="gc"></param>
    /// <param name="options"></param>
    /// <param name="isYssh"></param>
    protected virtual void SetXmGcxx(ZaoJia_GcBase gc, JsDataToShOptions options, bool isYssh = false)
    {
        // A normal conversion writes CZZT "4". Under isYssh CZZT becomes "0" and its previous
        // value is kept under YsCZZT.
        if (!isYssh)
        {
            gc.CreateOrUpdateValue("XMGK", "CZZT", "4");
        }
        else
        {
            // Read before it is overwritten so the old value can be copied to YsCZZT.
            var ysCzzt = gc.GetValue("XMGK", "CZZT");
            gc.CreateOrUpdateValue("XMGK", "CZZT", "0");
            gc.CreateOrUpdateValue("XMGK", "YsCZZT", ysCzzt);
        }
    }

    /// <summary>
    /// 单项工程节点转换
    /// </summary>
    /// <param name="gc"><inheritdoc cref="ZaoJia_GcBase"/></param>
    /// <param name="options"><inheritdoc cref="JsDataToShOptions"/></param>
    protected virtual void JsDxGcToSh(ZaoJia_GcBase gc, JsDataToShOptions options)
    {
        //nothing to do
    }

    /// <summary>
    /// 单位工程节点转换
    /// </summary>
    /// <param name="gc"><inheritdoc cref="ZaoJia_GcBase"/></param>
    /// <param name="options"><inheritdoc cref="JsDataToShOptions"/></param>
    protected virtual void JsDwGcToSh(ZaoJia_GcBase gc, JsDataToShOptions options)
    {
        // Dw conversion is handed to the lazily fetched JsToShDwgc singleton.
        JsToShDwgcHelper.SetData(gc, options);
    }
}
