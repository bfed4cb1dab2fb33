/*
 * Part of JsshYss that keeps review fields on list rows (ZhysLb 1) and quota rows (ZhysLb 0)
 * consistent after edits. Each change is reported through GlobalData.ChangeFactory.OnChanging,
 * with a property path built from GetJsshPropertyName. SetIsSpecialField derives IsSpecial from
 * the bottom up: first for a row's kept children, then for the list that owns it. EditGlqd, which
 * EditGlqdForMainView wraps in an undo batch, stores the new link id and name. It then calls
 * SetParentGlQdFlag and ResetParentGlQdFlag to raise or clear GlQdFlag on the linked list rows.
 * The two NeedShow methods clear a list's unit price and return a code when quantities are zero.
 */
namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save;

using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.Bizlogic.Service.Yss;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.Container;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Enums.Yss;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;
using MonitoredUndo;

public partial class JsshYss : YssService, IJsshYss, IYsExtension, IMethodCallbackRefresh
{
    public void SetIsSpecialField(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys)
    {
        // Null inputs, or a project with no GclGl records, leave every flag untouched.
        if (curGc == null || selZhys == null)
        {
            return;
        }

        ListEx<ZaoJia_GC_GclGl> gclGlList = curGc.GetGclGlList();
        if (gclGlList == null)
        {
            return;
        }

        // The flag is cleared first so that a row evaluated again after its children change does
        // not keep a stale true.
        selZhys.GetJsshExpand(curGc).IsSpecial = false;

        // A list row is special only when every kept child is special or is in the "费" category.
        // With no kept children it stays false.
        if (selZhys.ZhysLb == 1)  //清单
        {
            var childrenList = selZhys.Children?.OfType<ZaoJia_GC_Zhys>()
                .Where(o => FilterDeForSpecialQd(o)).ToList() ?? new List<ZaoJia_GC_Zhys>();
            if (childrenList.Count == 0)
            {
                return;
            }

            // Children are computed first because the All check below reads their fresh values.
            foreach (ZaoJia_GC_Zhys zhys in childrenList)
            {
                SetIsSpecialField(curGc, zhys);
            }

            if (childrenList.All(o => o.GetJsshExpand(curGc).IsSpecial || "费".Equals(o.Zmlb)))
            {
                selZhys.GetJsshExpand(curGc).IsSpecial = true;
            }
        }
        else if (selZhys.ZhysLb == 0) //定额
        {
            if ("费".Equals(selZhys.Zmlb))
            {
                selZhys.GetJsshExpand(curGc).IsSpecial = true;
            }
            else
            {
                // A quota with a GclGl record is special when that record's BaseId names no child
                // of its owning list. With no record or no owning list, the flag stays false from
                // the reset above.
                ZaoJia_GC_GclGl gcl = gclGlList.FirstOrDefault(o => o.GldeId == selZhys.Id);
                if (gcl != null)
                {
                    ZaoJia_GC_Zhys parent = selZhys.GetBelongQd();
                    if (parent != null)
                    {
                        if (parent.ZhysLb == 1 && parent.Children != null)
                        {
                            if (!parent.Children.Select(o => o.Id).Contains(gcl.BaseId))
                            {
                                selZhys.GetJsshExpand(curGc).IsSpecial = true;
                            }
                            else
                            {
                                selZhys.GetJsshExpand(curGc).IsSpecial = false;
                            }
                        }
                    }
                }
            }

            // After a quota changes, its owning list is derived again from the stored flags of its
            // kept children. This does not recompute those flags and has no "费" exemption.
            ZaoJia_GC_Zhys qd = selZhys.GetBelongQd();
            if (qd != null && qd.ZhysLb == 1)
            {
                qd.GetJsshExpand(curGc).IsSpecial = false;
                var childrenList = qd.Children?.OfType<ZaoJia_GC_Zhys>()
                    .Where(o => FilterDeForSpecialQd(o)).ToList() ?? new List<ZaoJia_GC_Zhys>();
                if (childrenList.Count == 0)
                {
                    return;
                }

                if (childrenList.All(o => o.GetJsshExpand(curGc).IsSpecial))
                {
                    qd.GetJsshExpand(curGc).IsSpecial = true;
                }
            }
        }
    }

    [MethodCallbackRefresh]
    [AutoTestMethod]
    public virtual void EditShZjSmForMainView(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys, object oldValue, object newValue)
    {
        const string undoBatchName = "修改增减说明";
        // Both change records fall into one undo batch named by this constant.
        using (new UndoBatch(curGc, undoBatchName, null, EnumUndoRedoView.MainView))
        {
            var shCommon = selZhys?.GetShCommon();
            if (shCommon != null)
            {
                // A manual edit of the text clears IsNoAutoASetZjsm. That change is recorded
                // before the ZjSm change, so both land in the same batch.
                bool isNoAutoASetZjsm = shCommon.IsNoAutoASetZjsm;
                shCommon.IsNoAutoASetZjsm = false;
                GlobalData.ChangeFactory.OnChanging(curGc, selZhys, selZhys.GetJsshPropertyName(curGc) + ".IsNoAutoASetZjsm", isNoAutoASetZjsm, false);
            }
            // The change is only reported here. The method itself assigns no ZjSm value on the
            // row.
            GlobalData.ChangeFactory.OnChanging(curGc, selZhys, selZhys.GetJsshPropertyName(curGc) + ".ZjSm", oldValue, newValue);
        }
    }

    [MethodCallbackRefresh]
    [AutoTestMethod]
    public virtual void EditGlqdForMainView(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys, object oldValue, object newValue, Dictionary<int, string> DicGlQd, int GlqdMaxNum)
    {
        const string undoBatchName = "修改关联清单";
        using (new UndoBatch(curGc, undoBatchName, null, EnumUndoRedoView.MainView))
        {
            EditGlqd(curGc, selZhys, oldValue, newValue, DicGlQd, GlqdMaxNum);
        }
    }

    /// <summary>
    /// A GlQdId of -1 means clear and -2 means start a new link group; any other value is a key of
    /// DicGlQd.
    /// </summary>
    public void EditGlqd(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys, object oldValue, object newValue, Dictionary<int, string> DicGlQd, int GlqdMaxNum)
    {
        string fieldNameBefore = selZhys.GetJsshPropertyName(curGc) + ".";
        var shCommon = selZhys.GetShCommon();
        //记录修改前的值
        int.TryParse(oldValue.ToString(), out int oldGlQdId);
        int oldGlQdFlag = shCommon.GlQdFlag;
        string oldGlQdMc = shCommon.GlQdMc;
        //记录修改后的值
        shCommon.GlQdId = Convert.ToInt32(newValue);
        if (shCommon.GlQdId == -1) //如果是选择清空，则同步将GlQdMc字段值置空
        {
            shCommon.GlQdMc = "";
            // Leaving a new group (-2) unlinks every quota row that IsSame matches, setting its id
            // to 0 and its name to empty.
            if (oldGlQdId == -2)
            {
                foreach (var de in YssStd.GetYssItems(curGc.GcGuid).Where(o => o.IsSame(selZhys) && o.ZhysLb == 0).ToList())
                {
                    var shCommon2 = de.GetShCommon();
                    int oldGlQdId2 = shCommon2.GlQdId;
                    string oldGlQdMc2 = shCommon2.GlQdMc;
                    shCommon2.GlQdId = 0;
                    shCommon2.GlQdMc = "";
                    GlobalData.ChangeFactory.OnChanging(curGc, de, fieldNameBefore + "GlQdId", oldGlQdId2, shCommon2.GlQdId);
                    GlobalData.ChangeFactory.OnChanging(curGc, de, fieldNameBefore + "GlQdMc", oldGlQdMc2, shCommon2.GlQdMc);
                }
            }
            else
            {
                // This runs after GlQdId is overwritten, so selZhys no longer counts as a user of
                // the old list.
                ResetParentGlQdFlag(curGc, fieldNameBefore, oldGlQdId);
            }
        }
        else
        {
            // For -2 the name takes the next number after GlqdMaxNum; for example, GlqdMaxNum 3
            // gives "关联4". Any other id must be a key of DicGlQd, or the indexer throws
            // KeyNotFoundException.
            shCommon.GlQdMc = shCommon.GlQdId == -2 ? "关联" + (GlqdMaxNum + 1) : DicGlQd[shCommon.GlQdId];
            if (shCommon.GlQdId != -2)
            {
                // An empty old name means there was no previous link, so only the new target is
                // flagged. A changed id first releases the old target, then flags the new one.
                if (oldGlQdMc == "")
                {
                    this.SetParentGlQdFlag(curGc, selZhys, fieldNameBefore, shCommon.GlQdId);
                }
                else if (oldGlQdId != shCommon.GlQdId)
                {
                    ResetParentGlQdFlag(curGc, fieldNameBefore, oldGlQdId);
                    this.SetParentGlQdFlag(curGc, selZhys, fieldNameBefore, shCommon.GlQdId);
                }
            }
        }
        // All three fields are reported even when unchanged. The GlQdFlag of selZhys changes here
        // only if selZhys is itself one of the targeted list rows.
        GlobalData.ChangeFactory.OnChanging(curGc, selZhys, fieldNameBefore + "GlQdId", oldGlQdId, shCommon.GlQdId);
        GlobalData.ChangeFactory.OnChanging(curGc, selZhys, fieldNameBefore + "GlQdMc", oldGlQdMc, shCommon.GlQdMc);
        GlobalData.ChangeFactory.OnChanging(curGc, selZhys, fieldNameBefore + "GlQdFlag", oldGlQdFlag, shCommon.GlQdFlag);
    }

    private void SetParentGlQdFlag(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys, string fieldNameBefore, int glQdId)
    {
        // Every list row whose Id equals glQdId is updated. fieldNameBefore comes from the edited
        // row, so the same property path is used on the target.
        foreach (var jssh in YssStd.GetYssItems(curGc.GcGuid).Where(o => o.ZhysLb == 1 && o.Id == glQdId).ToList())
        {
            var shCommon = jssh.ExpandModel.Get<ZhysShExpand>().DataDictionary["Sh"];
            int oldGlQdFlag = shCommon.GlQdFlag;
            //见附表时，父级索条件允不允许填写自动刷新
            int newGlQdflag = selZhys.GetShCommon().EditFlag == EnumEditFlag.见附表.GetHashCode() ? 1 : 2;
            // Only flags that actually change are written and reported.
            if (newGlQdflag != oldGlQdFlag)
            {
                shCommon.GlQdFlag = newGlQdflag;
                GlobalData.ChangeFactory.OnChanging(curGc, jssh, fieldNameBefore + "GlQdFlag", oldGlQdFlag, shCommon.GlQdFlag);
            }
        }
    }

    private void ResetParentGlQdFlag(ZaoJia_GcBase curGc, string fieldNameBefore, int glQdId)
    {
        foreach (var qd in YssStd.GetYssItems(curGc.GcGuid).Where(o => o.ZhysLb == 1 && o.Id == glQdId).ToList())
        {
            // The flag drops to 0 only when no list row still points at this list through GlQdId.
            // Quota rows are not counted.
            if (YssStd.GetYssItems(curGc.GcGuid).Where(o => o.ZhysLb == 1 && o.GetShCommon().GlQdId == qd.Id).ToList().Count == 0)
            {
                var shCommon = qd.ExpandModel.Get<ZhysShExpand>().DataDictionary["Sh"];
                int oldGlQdFlag = shCommon.GlQdFlag;
                shCommon.GlQdFlag = 0;
                GlobalData.ChangeFactory.OnChanging(curGc, qd, fieldNameBefore + "GlQdFlag", oldGlQdFlag, shCommon.GlQdFlag);
            }
        }
    }

    /// <summary>
    /// Null, blank and deleted rows are left out of the special-flag checks. The method is virtual
    /// so a subclass can change the filter.
    /// </summary>
    protected virtual bool FilterDeForSpecialQd(ZaoJia_GC_Zhys de)
    {
        if (de == null)
        {
            return false;
        }
        return !de.IsBlank && !de.IsDel;
    }

    /// <summary>
    /// Returns 0 when nothing applies, 1 when the list's own quantity is 0, and 2 when its quantity
    /// is nonzero but every child's quantity is 0. Cases 1 and 2 also set the list's Dj to 0.
    /// </summary>
    public int NeedShowFillQdDeGcl(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys)
    {
        if (selZhys == null)
            return 0;
        if (selZhys.ZhysLb == 1)   //清单，且有下级子节点
        {
            if (selZhys.Children.Any(o => !(o as ZaoJia_GC_Zhys).IsBlank)) //可能有子清单被删除的情况
            {
                var shChild = selZhys.GetJsshCommon(curGc);
                if (shChild.Sl == 0)  //数量为0时也清空单价
                {
                    shChild.Dj = 0;
                    return 1;
                }

                // All runs over every child, including blank ones that the Any check above
                // ignored.
                if (selZhys.Children.All(o => (o as ZaoJia_GC_Zhys).GetJsshCommon(curGc).Sl == 0))
                {
                    shChild.Dj = 0;
                    return 2;
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Follows the same rules as NeedShowFillQdDeGcl, but reads the "Sh" entry of ZhysShExpand
    /// directly, so it needs no project argument.
    /// </summary>
    public int ShNeedShowFillQdDeGcl(ZaoJia_GC_Zhys selZhys)
    {
        if (selZhys == null)
            return 0;
        if (selZhys.ZhysLb == 1)   //清单，且有下级子节点
        {
            if (selZhys.Children.Any(o => !(o as ZaoJia_GC_Zhys).IsBlank)) //可能有子清单被删除的情况
            {
                var shChild = selZhys.ExpandModel.Get<ZhysShExpand>().DataDictionary["Sh"];
                if (shChild.Sl == 0)  //数量为0时也清空单价
                {
                    shChild.Dj = 0;
                    return 1;
                }

                if (selZhys.Children.All(o => (o as ZaoJia_GC_Zhys).ExpandModel.Get<ZhysShExpand>().DataDictionary["Sh"].Sl == 0))
                {
                    shChild.Dj = 0;
                    return 2;
                }
            }
        }
        return 0;
    }
}
