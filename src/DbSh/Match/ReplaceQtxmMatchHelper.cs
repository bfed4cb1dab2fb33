/*
 * Replaces ht data for other-project rows, pairing ht and sh rows by category and name and copying
 * each matched ht row onto its sh partner in ShOnly mode. Rows with Cch 0 are kept out of
 * matching, and the remaining rows order by Cch, highest first.
 */
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand.Options;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh.Match;

/// <summary>
/// 其他项目类型替换方法
/// </summary>
public class ReplaceQtxmMatchHelper : AbsReplaceHtMatchHelper<ZaoJia_GC_Qtxm, string> {
    #region 构造方法

    public ReplaceQtxmMatchHelper(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc)
        : base(ssGc, shGc, EpDataType.GC_Qtxm) {

    }


    #endregion
    #region 匹配核心方法
    private const EpDataType CurType = EpDataType.GC_Qtxm;
    /// <summary>
    /// Gives keys in the form category, separator, name. Xmlb "A" and Mc "B" give "A|***|B".
    /// </summary>
    private const string KeyTemplate = "{0}|***|{1}";

    protected override string GetKey(ZaoJia_GC_Qtxm item) {
        return string.Format(KeyTemplate, item.Xmlb, item.Mc);
    }

    protected override IDbShState GetDbShState(ZaoJia_GC_Qtxm item) {
        return item.GetShExpand();
    }

    protected override void ClearHtData(ZaoJia_GC_Qtxm item) {
        item.ClearHtData();
    }

    protected override void ClearShData(ZaoJia_GC_Qtxm item) {
        item.ClearSdData();
    }

    public override void MatchSuccessedCallback(ZaoJia_GC_Qtxm htData, ZaoJia_GC_Qtxm shData) {
        if (htData == null || shData == null) {
            return;
        }

        // Runs only when both rows are present; otherwise the pair is skipped.
        YsToShHelpers.CopyData(mHtGc, htData, mShGc, shData, JsDataToShOptions.ShOnly);
    }

    protected override bool DataFilter(ZaoJia_GC_Qtxm item) {
        // Rows whose Cch is 0 never take part in matching.
        return item.Cch != 0;
    }

    protected override int Compare(ZaoJia_GC_Qtxm item1, ZaoJia_GC_Qtxm item2) {
        // Returns a positive value when item2 has the larger Cch. For example, Cch 1 and 4 gives
        // 3, placing the row with Cch 4 first.
        return item2.Cch - item1.Cch;
    }

    protected override void SetShData(ZaoJia_GC_Qtxm data) {
        YsToShHelpers.SetData(mShGc, data, JsDataToShOptions.ShOnly);
    }
    #endregion

}
