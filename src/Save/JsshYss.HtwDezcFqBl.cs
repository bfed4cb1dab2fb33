/*
 * Handles edits in the jssh settlement view. It re-points quota rows to a cloned material record
 * when a material property is edited, zeroes row quantities and keeps period (Fq) quantities and
 * percentages consistent for a Zhys item. EditHtwDezc picks the rows that share the edited row's
 * RcjId, drops those whose Zhys carries the IsHtn flag, clones the material and moves the kept
 * rows onto the clone. The period edits run inside an UndoBatch, report each changed field through
 * ChangeFactory.OnChanging and end with CalAll over the Zhys data. UpdateOtherNodeFqBl and
 * DealOtherFqBl pass a remaining percentage difference by ref, so an increase on one period is
 * taken from the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.Bizlogic.Service.Yss;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface.Yss;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.Container;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using MonitoredUndo;
using static Alvorio.NetCore.Factory.GlobalData;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save;

[ServiceImplAttr(typeof(IYss), "jssh", true)]
public partial class JsshYss : YssService, IJsshYss, IYsExtension, IMethodCallbackRefresh
{

    /// <summary>
    /// Reads the IsHtn flag from the item's Js expand data; GetZhysExistHtn calls this for every
    /// item it visits.
    /// </summary>
    public bool GetZhysIsHtn(ZaoJia_GC_Zhys zaoJia_GC_Zhys)
    {
        return zaoJia_GC_Zhys.GetJsExpand().IsHtn;
    }

    public virtual bool GetCurGcIsHtn(ZaoJia_GcBase curGc)
    {
        // True only when the project is Ht and not YsSh; CanEditFromLb below tests the negation of
        // this same pair.
        return curGc.IsHt() && !curGc.IsYsSh();
    }

    /// <summary>
    /// 获取是否存在合同暂估、按实结算
    /// </summary>
    public bool GetZhysExistHtn(ZaoJia_GcBase curGc, List<int> lstSelYss)
    {
        // Keeps only the project's items whose Ysid is in lstSelYss; an empty selection yields
        // false.
        var selYss = YssFunctions_STD.GetInstance().GetYssItems(curGc.GcGuid)
            .Where(o => lstSelYss.Contains(o.Ysid))
            .ToList();
        // Returns on the first flagged item found while walking what Descendants(true) yields for
        // the selected items.
        foreach (ZaoJia_GC_Zhys zaoJia_GC_Zhys in selYss.Descendants(true))
        {
            if (GetZhysIsHtn(zaoJia_GC_Zhys) is true)
            {
                return true;
            }
        }

        return false;
    }

    public void EditHtwDezc(EditEndedArgs args, bool IsReSetRcjBh, bool IsEditBh, bool IsMatchHsXxj)
    {
        object[] objArr;
        // With no current row nothing is edited.
        if (!args.GetCurrentItem(out objArr))
        {
            return;
        }

        // The current item is expected to hold the quota row at index 0 and its material at index
        // 1.
        ZaoJia_GC_Dezc selDezc = objArr[0] as ZaoJia_GC_Dezc;
        ZaoJia_Rcj selRcj = objArr[1] as ZaoJia_Rcj;
        // The original material id is kept so selDezc can be restored and each change notification
        // can carry the old value.
        int rcjId = selDezc.RcjId;
        var needNewRcjBh = false;
        List<ZaoJia_GC_Dezc> editDezcs = new List<ZaoJia_GC_Dezc>();
        var isEditAll = true;
        // In a non-Tb project all sharing rows are edited when the property is Tb-editable, the
        // material is Zbcl or IsCetz is set; in a Tb project only the property check counts.
        if (!args.GcFunc.Gc.IsTb())
        {
            if (!args.GcFunc.Dezc.IsTbXgDezc(args.PropertyName) && !RcjViewCommonFunctions.GetInstance().IsZbcl(selRcj) &&
                !selRcj.IsCetz)
            {
                isEditAll = false;
            }
            else
            {
                isEditAll = true;
            }
        }
        else if (!args.GcFunc.Dezc.IsTbXgDezc(args.PropertyName))
        {
            isEditAll = false;
        }
        else
        {
            isEditAll = true;
        }

        // Whatever was decided above, only RcjLbMx and Xxj edits can reach more than the selected
        // row.
        if (!"RcjLbMx".Equals(args.PropertyName) && !"Xxj".Equals(args.PropertyName))
        {
            isEditAll = false;
        }

        if (!isEditAll)
        {
            editDezcs = new List<ZaoJia_GC_Dezc>
            {
                selDezc
            };
        }
        else
        {
            // Top-level rows are always kept; child rows go through FilterDezc, keyed by the
            // parent's RcjId (-100 when there is no parent) and using a PbLb == 6 test.
            if ("RcjLbMx".Equals(args.PropertyName))
            {
                List<ZaoJia_GC_Dezc> sameRcjDezcs = GetEditList(args.GcFunc, selDezc);
                List<ZaoJia_GC_Dezc> topDezcs = new List<ZaoJia_GC_Dezc>();
                List<ZaoJia_GC_Dezc> childDezcs = new List<ZaoJia_GC_Dezc>();
                if (sameRcjDezcs != null)
                {
                    foreach (ZaoJia_GC_Dezc item in sameRcjDezcs)
                    {
                        if (item.Parent == null)
                        {
                            topDezcs.Add(item);
                        }
                        else
                        {
                            childDezcs.Add(item);
                        }
                    }
                }

                var matchedDezcs = topDezcs.Union(args.GcFunc.Rcj.FilterDezc(childDezcs,
                    (ZaoJia_GC_Dezc o) => (o.Parent as ZaoJia_GC_Dezc)?.RcjId ?? -100,
                    rcj => rcj.PbLb == 6));
                editDezcs = matchedDezcs?.ToList();
                if (editDezcs == null)
                {
                    editDezcs = new List<ZaoJia_GC_Dezc>();
                }

                // If filtering left out some rows, those rows keep the old material, so the clone
                // needs its own Bh. Example: 5 rows share the id, 3 are kept, and needNewRcjBh
                // becomes true.
                if (sameRcjDezcs?.Count != editDezcs?.Count)
                {
                    needNewRcjBh = true;
                }
            }
            else
            {
                editDezcs = GetEditList(args.GcFunc, selDezc);
            }

            var htwDezcs = new List<ZaoJia_GC_Dezc>();
            // Rows whose Zhys has IsHtn set are left on the old material; if any are dropped,
            // IsReSetRcjBh is forced to true for the clone below.
            foreach (ZaoJia_GC_Dezc item in editDezcs)
            {
                if (!args.GcFunc.Zhys.GetZhys(item.Ysid).GetJsExpand().IsHtn)
                {
                    htwDezcs.Add(item);
                }
            }

            if (editDezcs.Count != htwDezcs.Count)
            {
                IsReSetRcjBh = true;
            }

            editDezcs = htwDezcs;
        }

        if ("Xxj".Equals(args.PropertyName))
        {
            args.GcFunc.Project.YgzXxjCalTz(selRcj);
        }

        JsshRcjViewHelpers.EditDezcRcj(args);
        foreach (ZaoJia_GC_Dezc item in editDezcs)
        {
            item.RcjId = 0;
        }

        // Only the current project's entry in DwgcRcjDictionary stays marked IsUse before cloning.
        foreach (RcjJsCommon rcjCommon in selRcj.GetJsCommon().DwgcRcjDictionary.Values)
        {
            rcjCommon.IsUse = false;
        }

        if (selRcj.GetJsCommon().DwgcRcjDictionary.TryGetValue(args.GcFunc.Gc.GId, out RcjJsCommon value))
        {
            value.IsUse = true;
        }

        // From here on, selRcj refers to the record returned by InsertCloneRcjIntoList, not the
        // edited one.
        selRcj = args.GcFunc.Rcj.InsertCloneRcjIntoList(selRcj, IsReSetRcjBh, IsEditBh,
            IsMatchHsXxj, args.GcFunc.Gc, null, true);
        if (needNewRcjBh)
        {
            // The new-Bh record is adopted only when it is non-null and differs from the clone.
            ZaoJia_Rcj newBhRcj = args.GcFunc.Rcj.SetNewRcjBh(selRcj, true);
            if (newBhRcj != null && selRcj != newBhRcj)
            {
                selRcj = newBhRcj;
            }
        }

        selDezc.RcjId = rcjId;
        // Every moved row shares rcjId, because GetEditList selects by it, so each notification
        // reports rcjId to the clone's id.
        foreach (ZaoJia_GC_Dezc item in editDezcs)
        {
            item.RcjId = selRcj.Id;
            args.GcFunc.OnChanging(item, "RcjId", rcjId, selRcj.Id);
        }
    }

    protected List<ZaoJia_GC_Dezc> GetEditList(IGcFunctions_STD gcFunc, ZaoJia_GC_Dezc dezc)
    {
        // Includes dezc itself, since it matches its own RcjId.
        return gcFunc.Dezc.GcData().Where(o => dezc.RcjId == o.RcjId).ToList();
    }

    /// <summary>
    /// Sets Sl_De to zero on each tuple's row; the material in Item2 is not read.
    /// </summary>
    public void SetRcjHtsl(List<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>> tuples)
    {
        foreach (Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj> tuple in tuples)
        {
            tuple.Item1.Sl_De = 0m;
        }
    }

    protected override bool CanEditFromLb(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys curZhys, string boundPropName)
    {
        // Editing from Lb is refused in an Ht project unless it is also YsSh, and otherwise falls
        // back to the base rule.
        return (!curGc.IsHt() || curGc.IsYsSh()) && base.CanEditFromLb(curGc, curZhys, boundPropName);
    }

    [MethodCallbackRefresh]
    public virtual void EditFqGclMxFqResult(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys curZhys,
        ZhysFqGclJsCommon selFqGclMx, object oldCellValueParam, object newCellValueParam)
    {
        ZhysJsCommon zhysJsCommon = curZhys.GetJsshCommon(curGc);
        // The old Sl, Cysl and Jss are captured before EditJsSl so the notifications below carry
        // before and after values.
        decimal oldSl = zhysJsCommon.Sl;
        decimal oldCysl = zhysJsCommon.Cysl;
        string oldJss = zhysJsCommon.Jss;
        string selZhysPerFix = curZhys.GetJsshPropertyName(curGc) + ".";
        using (new UndoBatch(curGc, "修改分期工程量明细", UndoRedoCallBack))
        {
            // The total quantity becomes the sum of all period results.
            zhysJsCommon.Sl = zhysJsCommon.LstFqGcl.Sum(o => o.FqResult);
            this.EditJsSl(curGc, curZhys, "Sl", oldSl, zhysJsCommon.Sl, null, selFqGclMx.Fq);
            ChangeFactory.OnChanging(curGc, curZhys, $"{selZhysPerFix}Sl", oldSl, zhysJsCommon.Sl);
            ChangeFactory.OnChanging(curGc, curZhys, $"{selZhysPerFix}Cysl", oldCysl, zhysJsCommon.Cysl);
            ChangeFactory.OnChanging(curGc, curZhys, $"{selZhysPerFix}Jss", oldJss, zhysJsCommon.Jss);
            // When the total is zero, the period percentages are left unchanged.
            if (zhysJsCommon.Sl != 0)
            {
                decimal totalFqBl = 0m;
                decimal sum = zhysJsCommon.LstFqGcl.Sum(o => o.FqResult);
                for (var i = 0; i < zhysJsCommon.LstFqGcl.Count; i++)
                {
                    var item = zhysJsCommon.LstFqGcl[i];
                    if (i != zhysJsCommon.LstFqGcl.Count - 1)
                    {
                        var oldFqBl = item.FqBl;
                        // Every period except the last gets its share, rounded to 4 places and
                        // then scaled to a percentage. Example: results 1, 1, 1 give 33.33 and
                        // 33.33, and the last period gets 100 - 66.66 = 33.34, so the percentages
                        // always total 100.
                        item.FqBl = MathExtension.Round(item.FqResult / (sum == 0 ? 1 : sum), 4) * 100;
                        item.FqBl = MathExtension.RoundWithoutEndZero(item.FqBl);
                        ChangeFactory.OnChanging(curGc, curZhys,
                            curZhys.GetJsshFqPropertyName(curGc, item, "FqBl"), oldFqBl,
                            item.FqBl);
                        totalFqBl += item.FqBl;
                    }
                    else
                    {
                        var oldFqBl = item.FqBl;
                        item.FqBl = 100 - totalFqBl;
                        ChangeFactory.OnChanging(curGc, curZhys,
                            curZhys.GetJsshFqPropertyName(curGc, item, "FqBl"), oldFqBl,
                            item.FqBl);
                    }
                }
            }

            // The cell edit itself is reported with the caller's values after the derived changes.
            ChangeFactory.OnChanging(curGc, curZhys, curZhys.GetJsshFqPropertyName(curGc, selFqGclMx, "FqResult"),
                oldCellValueParam, newCellValueParam);
            // Recalculation runs inside the batch, so undo covers its results too.
            GlobalZaoJia.ZaoJiaData[curGc.ProjectGcGuid].Project.Cal.CalAll(curGc.GcGuid, EnumCal.Zhys, false);
        }
    }

    /// <summary>
    /// 修改工程量明细占挂账比例
    /// </summary>
    [MethodCallbackRefresh]
    public virtual void EditFqGclMxFqBl(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys,
        ZhysFqGclJsCommon zhysFqGclJsCommon, decimal oldCellValue, decimal newCellValueParam, int fqNum)
    {
        using (new UndoBatch(curGc, "修改分期工程量明细", UndoRedoCallBack))
        {
            // Order matters here: the other periods are rebalanced first, then each period's
            // FqResult is recomputed from the new percentages, then the special Qd quantities are
            // reset and everything is recalculated.
            UpdateOtherNodeFqBl(curGc, selZhys, zhysFqGclJsCommon, oldCellValue, fqNum);
            //修改每期结算量
            this.UpdateFqResultByFqBl(curGc, selZhys);
            ChangeFactory.OnChanging(curGc, selZhys,
                selZhys.GetJsshFqPropertyName(curGc, zhysFqGclJsCommon, "FqBl"), oldCellValue,
                newCellValueParam);
            ResetSpecialQdFqSl(curGc, selZhys);
            GlobalZaoJia.ZaoJiaData[curGc.ProjectGcGuid].Project.Cal.CalAll(curGc.GcGuid, EnumCal.Zhys, false);
        }
    }

    /// <summary>
    /// 更新其他节点的分期比例
    /// 只针对修改工程量明细分期比例
    /// </summary>
    private void UpdateOtherNodeFqBl(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys, ZhysFqGclJsCommon zhysFqGclJsCommon,
        decimal oldCellValue, int fqNum)
    {
        ZhysJsCommon zhysJsCommon = selZhys.GetJsshCommon(curGc);
        // The edited percentage is rounded to 2 places; cz is the rounded increase, and it is
        // negative for a decrease.
        zhysFqGclJsCommon.FqBl = MathExtension.Round(zhysFqGclJsCommon.FqBl, 2);
        decimal cz = zhysFqGclJsCommon.FqBl - oldCellValue;
        // With one period or none, or fqNum beyond the list, only the rounding above is applied.
        if (zhysJsCommon.LstFqGcl.Count <= 1)
        {
            return;
        }

        if (zhysJsCommon.LstFqGcl.Count < fqNum)
        {
            return;
        }

        // fqNum is 1-based; this period absorbs the difference first.
        ZhysFqGclJsCommon info = zhysJsCommon.LstFqGcl[fqNum - 1];
        // A negative cz always passes this test, so a decrease is added back to this period.
        // Example: 20 raised to 30 gives cz 10; if this period holds 5, it drops to 0 and 5
        // remains.
        if (info.FqBl >= cz)
        {
            var oldFqBl = info.FqBl;
            info.FqBl = MathExtension.Round(info.FqBl - cz, 2);
            info.FqBl = MathExtension.RoundWithoutEndZero(info.FqBl);
            cz = 0;
            ChangeFactory.OnChanging(curGc, selZhys, selZhys.GetJsshFqPropertyName(curGc, info, "FqBl"), oldFqBl,
                info.FqBl);
        }
        else
        {
            cz -= info.FqBl;
            var oldFqBl = info.FqBl;
            info.FqBl = 0;
            ChangeFactory.OnChanging(curGc, selZhys, selZhys.GetJsshFqPropertyName(curGc, info, "FqBl"), oldFqBl,
                info.FqBl);
        }

        // The remainder is taken from periods from fqNum onward, then from earlier ones, skipping
        // this period and the edited one; any amount that none can cover is left untaken.
        if (cz > 0)
        {
            //优先调整从选中项后的分期行占比
            for (int index = fqNum - 1; index < zhysJsCommon.LstFqGcl.Count; index++)
            {
                var item = zhysJsCommon.LstFqGcl[index];
                if (item != info && item != zhysFqGclJsCommon)
                {
                    if (cz == 0)
                    {
                        break;
                    }

                    DealOtherFqBl(curGc, selZhys, item, ref cz);
                }
            }

            for (var index = 0; index < fqNum - 1; index++)
            {
                var item = zhysJsCommon.LstFqGcl[index];
                if (item != info && item != zhysFqGclJsCommon)
                {
                    if (cz == 0)
                    {
                        break;
                    }

                    DealOtherFqBl(curGc, selZhys, item, ref cz);
                }
            }
        }
    }

    /// <summary>
    /// Takes as much of cz as the item holds. It sets cz to 0 when the item covers it; otherwise it
    /// zeroes the item and lowers cz by the item's old value.
    /// </summary>
    private void DealOtherFqBl(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys, ZhysFqGclJsCommon item, ref decimal cz)
    {
        if (item.FqBl >= cz)
        {
            var oldFqBl = item.FqBl;
            item.FqBl = MathExtension.Round(item.FqBl - cz, 2);
            item.FqBl = MathExtension.RoundWithoutEndZero(item.FqBl);
            ChangeFactory.OnChanging(curGc, selZhys, selZhys.GetJsshFqPropertyName(curGc, item, "FqBl"), oldFqBl,
                item.FqBl);
            cz = 0;
        }
        else
        {
            cz -= item.FqBl;
            var oldFqBl = item.FqBl;
            item.FqBl = 0;
            ChangeFactory.OnChanging(curGc, selZhys, selZhys.GetJsshFqPropertyName(curGc, item, "FqBl"), oldFqBl,
                item.FqBl);
        }
    }
}
