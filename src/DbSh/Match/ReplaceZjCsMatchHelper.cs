/*
 * Replaces ht data for added-measure Zhys rows, pairing rows by Mc and copying each ht row onto
 * its sh partner in ShOnly mode. The copy would overwrite parts of the sh row's ZhysJsCommon, so
 * JsType and, in one case, the hj values are read first and written back afterwards. Rows are
 * ordered by level and have their levels rebuilt from the Zhys parent relation.
 */
using System.Collections.Generic;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Backup;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand.Options;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh.Match;

/// <summary>
/// 增加措施调整matchheper
/// </summary>
public class ReplaceZjCsMatchHelper : AbsReplaceHtMatchHelper<ZaoJia_GC_Zhys, string> {
    #region 构造方法

    public ReplaceZjCsMatchHelper(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc)
        : base(ssGc, shGc, EpDataType.GC_Zhys) {

    }

    #endregion
    #region 匹配核心方法
    private const EpDataType CurType = EpDataType.GC_Zhys;

    public override void MatchSuccessedCallback(ZaoJia_GC_Zhys htData, ZaoJia_GC_Zhys shData) {
        if (htData == null || shData == null) {
            return;
        }

        // These three values are read before CopyData so they can be restored once the copy has
        // run.
        byte jsType = ((ZhysJsCommon)shData.GetShCommon(false)).JsType;

        var isBreakHjRelation = ((ZhysJsCommon)shData.GetShCommon(false)).IsBreakHjRelation;
        var memoryHj = ((ZhysJsCommon)shData.GetShCommon(false)).MemoryHj;

        YsToShHelpers.CopyData(mHtGc, htData, mShGc, shData, JsDataToShOptions.ShOnly);

        ((ZhysJsCommon)shData.GetShCommon(false)).JsType = jsType;
        // Links the sh row to the ht row it came from through that row's Id.
        shData.GetSsCommon(false).DbShSsId = htData.Id;

        // The saved hj settings return only for rows that have JsType 2, are added measures and
        // have ZhysLb 2. Every other row keeps the values copied from the ht row.
        if (jsType == 2 && shData.IsZjcs() && shData.ZhysLb == 2) {
            ((ZhysJsCommon)shData.GetShCommon(false)).IsBreakHjRelation = isBreakHjRelation;
            ((ZhysJsCommon)shData.GetShCommon(false)).MemoryHj = memoryHj;
        }
      

    }

    protected override void ClearHtData(ZaoJia_GC_Zhys item) {
        item.ClearHtData();
    }

    protected override void ClearShData(ZaoJia_GC_Zhys item) {
        item.ClearSdData();
    }

    protected override int Compare(ZaoJia_GC_Zhys item1, ZaoJia_GC_Zhys item2) {
        // A null level comparison means the items are equal (0). False puts item1 first (-1), and
        // true puts it last (1).
        var compareResult = item1.CompareLevel(item2);
        if (compareResult == null)
            return 0;

        if ((bool)compareResult == false)
            return -1;
        else
            return 1;
    }

    protected override string GetKey(ZaoJia_GC_Zhys item) {
        return item.Mc;
    }

    protected override bool DataFilter(ZaoJia_GC_Zhys item) {
        // Only added-measure rows take part. The top row of the Zhys list and blank rows are left
        // out.
        return item.IsZjcs() && !item.IsZhysListTop() && !item.IsBlank;
    }

    protected override void ResetRelationShip(ZaoJia_GC_Zhys currentZhys, IList<ZaoJia_GC_Zhys> source) {
        // The current row's level is rebuilt from its Zhys parent, looked up within the given
        // source list.
        currentZhys.RebuildLevelByZhysParent(source);
    }

    protected override IDbShState GetDbShState(ZaoJia_GC_Zhys item) {
        return item.GetShExpand();
    }

    protected override void SetShData(ZaoJia_GC_Zhys data) {
        YsToShHelpers.SetData(mShGc, data, JsDataToShOptions.ShOnly);
    }
    #endregion

}
