/*
 * Converts a whole project from construction data back to original data. JsSaveAsYs marks the
 * project state, looks up its global data by GcGuid, updates the project, then walks LstXmTree in
 * order. Every node gets the common conversion, then a type-specific step chosen by Lb.
 * XmRcjHelper is shared state: it is built while a project-level node's materials are processed
 * and is later consumed by unit nodes. A node that builds it must therefore come before the unit
 * nodes in the tree.
 */
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;
using Alvorio.NetCore.Factory.Helpers.Singleton;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.JsToYs;

/// <summary>
/// 建设数据保存为原始数据-项目级
/// </summary>
public class JsToYsProject
{
    private JsToYsConvertHelpers _convertHelpers;

    protected JsToYsConvertHelpers ConvertHelpers =>
        _convertHelpers ??= SingletonHelper.GetSingle<JsToYsConvertHelpers>();

    private JsToYsDwgc _jsToYsDwgcHelper;

    protected JsToYsDwgc JsToYsDwgcHelper =>
        _jsToYsDwgcHelper ??= SingletonHelper.GetSingle<JsToYsDwgc>();

    /// <summary>
    /// Set only by SetXmRcj; it keeps its previous value when a node has no materials, and stays
    /// null if no node ever builds it.
    /// </summary>
    protected JsToYsXmRcjSetHelpers XmRcjHelper { get; private set; }

    /// <summary>
    /// 将建设项目及其工程数据转为原始数据项目对象。
    /// </summary>
    /// <param name="project"></param>
    /// <returns></returns>
    public virtual ZaoJia_Project JsSaveAsYs(ZaoJia_Project project)
    {
        // The project state is set to ZaojiaYs before any data is touched.
        project.SetShProjectState(EnumShProjectState.ZaojiaYs);
        var globalZaoJia = GlobalZaoJia.ZaoJiaData[project.GcGuid];
        JsDataToYs(globalZaoJia);
        return globalZaoJia.Project;
    }

    public void JsDataToYs(GlobalZaoJia globalZaoJia)
    {
        // Project-level flags are updated before the tree walk.
        JsProjectToYs(globalZaoJia.Project);
        
        foreach (var gc in globalZaoJia.LstXmTree)
        {
            JsGcToYs(gc);
        }
    }

    public void JsProjectToYs(ZaoJia_Project project)
    {
        project.SetYsState();
        project.IsModified = true;
    }

    public void JsGcToYs(ZaoJia_GcBase gc)
    {
        JsGcToYsCommon(gc);
        
        // Lb 2 gets no extra step, Lb 3 gets the unit conversion, and every other value, including
        // unexpected ones, is treated as project level.
        switch (gc.Lb)
        {
            case 2:
                JsDxGcToYs(gc);
                return;
            case 3:
                JsDwGcToYs(gc);
                return;
            default:
                JsXmGcToYs(gc);
                break;
        }
    }
    
    public void JsGcToYsCommon(ZaoJia_GcBase gc)
    {
        gc.SetYsState();
        gc.IsCached = false;
        ConvertHelpers.Convert(gc);
    }

    protected virtual void JsDwGcToYs(ZaoJia_GcBase gc)
    {
        JsToYsDwgcHelper.SetData(gc,XmRcjHelper,ConvertHelpers);
    }

    protected virtual void JsDxGcToYs(ZaoJia_GcBase gc)
    {
    }

    protected virtual void JsXmGcToYs(ZaoJia_GcBase gc)
    {
        SetXmRcj(gc);
    }
    
    protected virtual void SetXmRcj(ZaoJia_GcBase gc)
    {
        var rcjList = gc.GetXmRcjList();
        // True for both a null list and an empty one; in that case no helper is built and
        // XmRcjHelper keeps its prior value.
        if (!(rcjList?.Count > 0))
        {
            return;
        }

        // The helper is built before the materials are converted, so its copies and id mappings
        // exist before any unit node reaches SetDezc.
        XmRcjHelper = new JsToYsXmRcjSetHelpers(gc.GetProject());
        
        foreach (var rcj in rcjList)
        {
            ConvertHelpers.Convert(rcj);
        }
    }
}
