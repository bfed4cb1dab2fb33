/*
 * Indexes two projects' structure items, the Ss one and the Sh one, as ordered lists plus GId
 * lookups, and flags the Sh project's state. SetData takes a pair of GIds and picks a handler.
 * Both sides resolving gives an edit handler, only the Ss side a remove handler, and only the Sh
 * side an add handler. That handler's SetData then runs. The lookups are built once in the
 * constructor. ResetProjectParentId separately rebuilds parent links from list order and levels.
 */
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.EpFrame;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh;

public class DbShDataSetHelpers : IDbShDataSetHelpers
{
    #region Properties

    /// <summary>
    /// Filled from ssProject in the constructor; SsGcDictionary maps each item's GId to these same
    /// objects, and the Sh pair works the same way for shProject.
    /// </summary>
    public IList<ZaoJia_GcBase> SsGcList { get; }
    public Dictionary<string, ZaoJia_GcBase> SsGcDictionary { get; }
    public IList<ZaoJia_GcBase> ShGcList { get; }
    public Dictionary<string, ZaoJia_GcBase> ShGcDictionary { get; }
    public DbShCommonHelpers DbShCommonHelpers
    {
        get;
        private set;
    }
    #endregion

    /// <summary>
    /// Order matters: both lookups are built before SetXmData reads ShGcList[0], so shProject must
    /// yield at least one item.
    /// </summary>
    public DbShDataSetHelpers(string xmMc, ZaoJia_Project ssProject, ZaoJia_Project shProject)
    {
        (SsGcList, SsGcDictionary) = GetGcListAndGIdDictionary(ssProject);
        (ShGcList, ShGcDictionary) = GetGcListAndGIdDictionary(shProject);
        SetXmData(xmMc, ssProject, shProject);
    }
    #region init
    /// <summary>
    /// 设置项目数据
    /// </summary>
    /// <param name="xmMc"></param>
    /// <param name="ssProject"></param>
    /// <param name="shProject"></param>
    private void SetXmData(string xmMc, ZaoJia_Project ssProject, ZaoJia_Project shProject)
    {
        SetXmMc(ShGcList[0], xmMc);
        SetDbShState(shProject);
        DbShCommonHelpers = CreateDbShCommonHelpers(ssProject, shProject);
    }

    private void SetDbShState(ZaoJia_Project shProject)
    {
        // Bitwise OR adds the WBD flag and keeps any flags already set, so applying it twice
        // leaves the state as it was after the first call.
        shProject.SetShProjectState(shProject.GetShProjectState() | EnumShProjectState.WBD);
    }

    private void SetXmMc(ZaoJia_GcBase xmGc, string xmMc)
    {
        if (string.IsNullOrEmpty(xmMc))
            return;
        xmGc.SetGcMc(xmMc);
    }

    /// <summary>
    /// 创建<see cref="DbShCommonHelpers"/>对象
    /// </summary>
    /// <param name="ssProject"></param>
    /// <param name="shProject"></param>
    /// <returns></returns>
    protected virtual DbShCommonHelpers CreateDbShCommonHelpers(ZaoJia_Project ssProject, ZaoJia_Project shProject)
        => new(ssProject, shProject);

    /// <summary>
    /// 获取工程结构列表
    /// </summary>
    /// <param name="project"></param>
    /// <returns>工程结构列表</returns>
    private (IList<ZaoJia_GcBase>, Dictionary<string, ZaoJia_GcBase>) GetGcListAndGIdDictionary(ZaoJia_Project project)
    {
        var gcList = project.GetProjectGcList();
        var dic = new Dictionary<string, ZaoJia_GcBase>();
        foreach (var gc in gcList)
        {
            // Indexer assignment instead of Add: with duplicate GIds the later item takes the
            // dictionary slot, while the list still holds both.
            dic[gc.GId] = gc;
        }
        return (gcList, dic);
    }
    #endregion
    #region TryGetDwgcDataSet

    /// <summary>
    /// 获取单位工程数据集
    /// </summary>
    /// <param name="ssGcGId">送审工程结构GID</param>
    /// <param name="shGcGId">审定工程结构GID</param>
    /// <param name="gcIndex">在ShGcList中的索引</param>
    /// <param name="qdMatchHelper"></param>
    /// <param name="dwgcDataSetHelper"></param>
    /// <returns></returns>
    protected virtual bool TryGetDwgcDataSet(string ssGcGId, string shGcGId, int gcIndex,
        IQdMatchHelper qdMatchHelper,
        out IDbShDwgcDataSet dwgcDataSetHelper)
    {
        ZaoJia_GcBase ssGc = null;
        ZaoJia_GcBase shGc = null;
        // A null or empty GId short-circuits before the lookup and counts as not found.
        var hasSs = !string.IsNullOrEmpty(ssGcGId) && SsGcDictionary.TryGetValue(ssGcGId, out ssGc);
        var hasSh = !string.IsNullOrEmpty(shGcGId) && ShGcDictionary.TryGetValue(shGcGId, out shGc);
        // Example: both GIds resolve → edit helper sharing DbShCommonHelpers; only ssGcGId
        // resolves → remove helper given this and gcIndex; only shGcGId resolves → add helper
        // given this; neither → false with a null out value.
        if (hasSs && hasSh)
        {
            dwgcDataSetHelper =
                GlobalEpFrameFunctions.CreateObjectWithParams<DbShDwgcEditHelper>(typeof(DbShDwgcEditHelper),
                    DbShCommonHelpers, ssGc, shGc, qdMatchHelper);
            return true;
        }
        else if (hasSs) //从审定项目中移除该工程
        {
            dwgcDataSetHelper =
                GlobalEpFrameFunctions.CreateObjectWithParams<DbShDwgcRemoveHelper>(typeof(DbShDwgcRemoveHelper),
                    this, gcIndex,
                    ssGc);
            return true;
        }
        else if (hasSh)
        {
            dwgcDataSetHelper =
                GlobalEpFrameFunctions.CreateObjectWithParams<DbShDwgcAddHelper>(typeof(DbShDwgcAddHelper), this,
                    shGc);
            return true;
        }
        dwgcDataSetHelper = null;
        return false;
    }

    #endregion
    /// <summary>
    /// 单个工程点击审定时调用
    /// </summary>
    /// <param name="ssGcGId"></param>
    /// <param name="shGcGId"></param>
    /// <param name="gcIndex"></param>
    /// <param name="qdMatchHelper"></param>
    public void SetData(string ssGcGId, string shGcGId, int gcIndex, IQdMatchHelper qdMatchHelper)
    {
        // When neither GId resolves, nothing is changed.
        if (!TryGetDwgcDataSet(ssGcGId, shGcGId, gcIndex,qdMatchHelper, out var dataSet))
            return;
        dataSet.SetData();
    }

    /// <summary>
    /// 重置项目结构父节点
    /// </summary>
    /// <param name="project"></param>
    public void ResetProjectParentId(ZaoJia_Project project)
    {
        var gcList = project.GetProjectGcList();
        var stack = new Stack<ZaoJia_GcBase>();
        foreach (var gc in gcList)
        {
            // Pops each stacked item against which CompareGcLevel does not return -1, leaving on
            // top the nearest earlier item that gc compares as -1 against.
            while (stack.Any() && gc.CompareGcLevel(stack.Peek()) != -1)
            {
                stack.Pop();
            }
            // Example: for A, B, C, D where B vs A and C vs B give -1 but D gives -1 only against
            // A, B gets parent A and C gets B, then C and B are popped and D gets A. An item
            // meeting an empty stack, such as the first, keeps its existing ParentGId.
            if (stack.Any())
                gc.ParentGId = stack.Peek().GId;
            stack.Push(gc);
        }
    }
}
