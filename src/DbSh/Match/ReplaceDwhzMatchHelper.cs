/*
 * Pairs Dwhz rows of the ht and sh projects by project category plus fee name and copies each
 * matched ht row into its sh partner in ShOnly mode. Every row is let through the filter, and rows
 * order by Cch, highest first. Once a match pass ends, AfterMatch renumbers the sh project's rows
 * through the Dwhz API, reading each row's formula from its DwhzJsCommon.
 */
using System.Collections.Generic;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.CommonAPI;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand.Options;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh.Match;

/// <summary>
/// 项目划分类
/// </summary>
internal class ReplaceDwhzMatchHelper : AbsReplaceHtMatchHelper<ZaoJia_GC_Dwhz, string> {
    #region 构造方法

    public ReplaceDwhzMatchHelper(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc)
        : base(ssGc, shGc, EpDataType.GC_Dwhz) {

    }

    /// <summary>
    /// Backing field for mDwhzApi; it stays null until the first use.
    /// </summary>
    private IDwhzFunctions _mDwhzApi;

    /// <summary>
    /// The instance is fetched once on first read and then reused for later calls.
    /// </summary>
    protected IDwhzFunctions mDwhzApi => _mDwhzApi ?? (_mDwhzApi = DwhzFunctions.GetInstance());
    #endregion
    #region 匹配核心方法
    private const EpDataType CurType = EpDataType.GC_Dwhz;
    /// <summary>
    /// Joins two parts into one key. Xmlb "A" and FyMc "B" give "A|***|B".
    /// </summary>
    private const string KeyTemplate = "{0}|***|{1}";
    public override void MatchSuccessedCallback(ZaoJia_GC_Dwhz htData, ZaoJia_GC_Dwhz shData) {
        if (htData == null || shData == null) {
            return;
        }

        // Nothing is copied unless both rows exist.
        YsToShHelpers.CopyData(mHtGc, htData, mShGc, shData, JsDataToShOptions.ShOnly);
    }

    protected override void ClearHtData(ZaoJia_GC_Dwhz item) {
        item.ClearHtData();
    }

    protected override void ClearShData(ZaoJia_GC_Dwhz item) {
        item.ClearSdData();
    }

    protected override int Compare(ZaoJia_GC_Dwhz item1, ZaoJia_GC_Dwhz item2) {
        // A positive result places item1 after item2. For example, Cch 2 and 5 gives 3, so the row
        // with Cch 5 comes first.
        return item2.Cch - item1.Cch;
    }

    protected override bool DataFilter(ZaoJia_GC_Dwhz item) {
        // All rows take part in matching, so no Dwhz row is filtered out.
        return true;
    }

    protected override IDbShState GetDbShState(ZaoJia_GC_Dwhz item) {
        return item.GetShExpand();
    }

    protected override string GetKey(ZaoJia_GC_Dwhz item) {
        return string.Format(KeyTemplate, item.Xmlb, item.FyMc);
    }

    protected override void SetShData(ZaoJia_GC_Dwhz data) {
        YsToShHelpers.SetData(mShGc, data, JsDataToShOptions.ShOnly);
    }
    #endregion

    protected override void AfterMatch(IList<ZaoJia_GC_Dwhz> ssList, ZaoJia_GC_Dwhz shParent, IList<ZaoJia_GC_Dwhz> shList) {
        // Each row's Jsgs is read through a cast to DwhzJsCommon, so every sh common must be of
        // that type here.
        mDwhzApi.UpdateJsxh(mShGc, (o) => ((DwhzJsCommon)o.GetShCommon()).Jsgs);
    }
}
