/*
 * Keeps the per-period quantity split (LstFqGcl) of an item consistent with the item's total
 * quantity Sl when period ratios, remarks or the full-period choice change. Ratios become results
 * as Sl * FqBl / 100, and one chosen period takes the remainder so the parts add up to Sl. Each
 * assignment is paired with a GlobalData.ChangeFactory.OnChanging call that carries the old and
 * new value. The public edit methods wrap their work in a MonitoredUndo.UndoBatch, so one cell
 * edit is one undo step. After the periods change, ResetSpecialQdFqSl runs on the affected item.
 */
namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save;

using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.Bizlogic.Service.Yss;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.Container;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.EpFrame;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class JsshYss : YssService, IJsshYss, IYsExtension, IMethodCallbackRefresh
{
    #region 分期

    /// <summary>
    /// Recomputes every period result of selZhys from its ratio FqBl and the item quantity Sl. It
    /// opens no undo batch itself.
    /// </summary>
    private void UpdateFqResultByFqBl(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys)
    {
        var curJsshCommon = selZhys.GetJsshCommon(curGc);
        // A period at 100 percent must equal Sl exactly, so it is set and reported only when it
        // differs.
        var curFqGclJsCommon = curJsshCommon.LstFqGcl.FirstOrDefault(o => o.FqBl == 100);
        if (curFqGclJsCommon is not null && curFqGclJsCommon.FqResult != curJsshCommon.Sl)
        {
            var oldFqResult = curFqGclJsCommon.FqResult;
            curFqGclJsCommon.FqResult = curJsshCommon.Sl;
            var newFqResult = curFqGclJsCommon.FqResult;
            GlobalData.ChangeFactory.OnChanging(curGc, selZhys, selZhys.GetJsshFqPropertyName(curGc, curFqGclJsCommon, nameof(curFqGclJsCommon.FqResult)), oldFqResult, newFqResult);
        }

        // 等于0的直接为0
        curJsshCommon.LstFqGcl.Where(o => o.FqBl == 0).ForEach(o =>
        {
            // Only a nonzero value is changed, so periods that are already zero add no change
            // record.
            if (o.FqResult != 0)
            {
                var oldFqResult = o.FqResult;
                o.FqResult = 0;
                var newFqResult = o.FqResult;
                GlobalData.ChangeFactory.OnChanging(curGc, selZhys, selZhys.GetJsshFqPropertyName(curGc, o, nameof(o.FqResult)), oldFqResult, newFqResult);
            }
        });

        // The remaining periods share Sl. The last one in list order is held back to absorb
        // rounding.
        var lstFqList = curJsshCommon.LstFqGcl.Where(o => o.FqBl != 0).ToList();
        var lastFq = lstFqList.LastOrDefault();
        var otherFqTotal = 0m;
        foreach (var item in lstFqList)
        {
            if (item != lastFq)
            {
                var oldFqResult = item.FqResult;
                // Example: Sl 10 with ratios 33, 33, 34 gives 3.3 and 3.3 here. The last period
                // then gets 10 - 6.6 = 3.4 below, so the sum matches Sl.
                item.FqResult = curJsshCommon.Sl * item.FqBl / 100;
                var newFqResult = item.FqResult;
                GlobalData.ChangeFactory.OnChanging(curGc, selZhys, selZhys.GetJsshFqPropertyName(curGc, item, nameof(item.FqResult)), oldFqResult, newFqResult);

                otherFqTotal += item.FqResult;
            }
        }

        // lastFq is null only when no period has a nonzero ratio, and then nothing is distributed.
        if (lastFq is not null)
        {
            var oldFqResult = lastFq.FqResult;
            lastFq.FqResult = curJsshCommon.Sl - otherFqTotal;
            var newFqResult = lastFq.FqResult;
            GlobalData.ChangeFactory.OnChanging(curGc, selZhys, selZhys.GetJsshFqPropertyName(curGc, lastFq, nameof(lastFq.FqResult)), oldFqResult, newFqResult);
        }
    }

    /// <summary>
    /// Handles an edit that gives the edited period the whole quantity. That period takes Sl as its
    /// result, and every other period drops to ratio 0 and result 0, all inside one undo batch.
    /// </summary>
    [MethodCallbackRefresh]
    public virtual void EditFqGclMxFqBlFull(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys,
        ZhysFqGclJsCommon zhysFqGclJsCommon, decimal oldCellValue, decimal newCellValueParam)
    {
        var curJsshCommon = selZhys.GetJsshCommon(curGc);
        using (new MonitoredUndo.UndoBatch(curGc, "修改分期工程量明细", UndoRedoCallBack))
        {
            var oldFqResult = zhysFqGclJsCommon.FqResult;
            zhysFqGclJsCommon.FqResult = curJsshCommon.Sl;
            GlobalData.ChangeFactory.OnChanging(curGc, selZhys, selZhys.GetJsshFqPropertyName(curGc, zhysFqGclJsCommon, nameof(zhysFqGclJsCommon.FqResult)), oldFqResult, zhysFqGclJsCommon.FqResult);
            curJsshCommon.LstFqGcl.Where(o => !ReferenceEquals(o, zhysFqGclJsCommon)).ForEach(p =>
            {
                var value = p.FqBl;
                p.FqBl = 0;
                GlobalData.ChangeFactory.OnChanging(curGc, selZhys, selZhys.GetJsshFqPropertyName(curGc, p, nameof(p.FqBl)), value, p.FqBl);

                var value2 = p.FqResult;
                p.FqResult = 0;
                GlobalData.ChangeFactory.OnChanging(curGc, selZhys, selZhys.GetJsshFqPropertyName(curGc, p, nameof(p.FqResult)), value2, p.FqResult);
            });

            // FqBl of the edited period is not assigned here. Only its change from oldCellValue to
            // newCellValueParam is reported, after the other periods' changes.
            GlobalData.ChangeFactory.OnChanging(curGc, selZhys, selZhys.GetJsshFqPropertyName(curGc, zhysFqGclJsCommon, nameof(zhysFqGclJsCommon.FqBl)), oldCellValue, newCellValueParam);

            // Runs after all period values are final, so ResetSpecialQdFqSl sees the new split.
            this.ResetSpecialQdFqSl(curGc, selZhys);

            // Recalculates curGc through the project's Cal, looked up by ProjectGcGuid, before the
            // undo batch is disposed.
            GlobalZaoJia.ZaoJiaData[curGc.ProjectGcGuid].Project.Cal.CalAll(curGc.GcGuid, EnumCal.重算, false);
        }
    }

    /// <summary>
    /// A remark edit changes no quantities. It only reports the FqBz change and reruns
    /// ResetSpecialQdFqSl, inside its own undo batch.
    /// </summary>
    [MethodCallbackRefresh]
    public virtual void EditFqGclMxFqBz(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys curZhys, ZhysFqGclJsCommon selFqGclMx, object oldCellValueParam, object newCellValueParam)
    {
        using (new MonitoredUndo.UndoBatch(curGc, "修改分期工程量明细", UndoRedoCallBack))
        {
            GlobalData.ChangeFactory.OnChanging(curGc, curZhys, curZhys.GetJsshFqPropertyName(curGc, selFqGclMx, nameof(selFqGclMx.FqBz)), oldCellValueParam, newCellValueParam);

            this.ResetSpecialQdFqSl(curGc, curZhys);
        }
    }

    #region 执行分期变更

    /// <summary>
    /// 非固定比分期根据参与其他分期计算方式获取需要处理的工程量清单
    /// </summary>
    /// <param name="curGc"></param>
    /// <param name="selZhys"></param>
    /// <param name="yYCur">是否计算当前项</param>
    /// <returns></returns>
    public List<ZaoJia_GC_Zhys> GetNeedDealQdLstForFqBlYyOther(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys, bool yYCur)
    {
        var needDealQdLst = new List<ZaoJia_GC_Zhys>();
        // The two modes pick candidates differently: either the siblings under the parent, or
        // every undeleted item with ZhysLb 1 in the same Cslb from YssStd.GetYssItems. selZhys
        // itself is excluded in both.
        if (yYCur)
        {
            // 一般子目比
            var curQd = selZhys.Parent as ZaoJia_GC_Zhys;
            // A null parent, or a parent with any other ZhysLb, leaves the list empty in this
            // mode.
            if (curQd?.ZhysLb == 3)
            {
                // 遍历其他子目记录
                foreach (var item in curQd.Children.Cast<ZaoJia_GC_Zhys>())
                {
                    if (item == selZhys)
                    {
                        continue;
                    }

                    needDealQdLst.Add(item);
                }
            }
        }
        else
        {
            // 非固定比及分期算法
            needDealQdLst.AddRange(YssStd.GetYssItems(curGc.GcGuid, selZhys.Cslb).Where(o => o.ZhysLb == 1 && !o.IsDel && o != selZhys));
        }

        // Both modes then keep only items whose Fqfs is 2 and that are not IsJsSpecial. When Cslb
        // is 2, the item's JsType must also be nonzero. The result may be empty.
        needDealQdLst = needDealQdLst.Where(o => o.GetJsshCommon(curGc).Fqfs == 2 && !o.IsJsSpecial() && (o.Cslb != 2 || o.GetJsshCommon(curGc).JsType != 0)).ToList();

        return needDealQdLst;
    }

    /// <summary>
    /// 固定比及分期算法下，明细分期占比处理【传进来的是所有的明细分期或者固定比下的明细分期】
    /// </summary>
    /// <param name="curGc"></param>
    /// <param name="item"></param>
    /// <param name="selZhys"></param>
    /// <param name="fq">待处理的分期</param>
    public void DealFqGclMx(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys item, ZaoJia_GC_Zhys selZhys, int fq)
    {
        // 【待处理项】与【当前项】工程量明细记录数不同，处理不了
        if (item.GetJsshCommon(curGc).LstFqGcl.Count != selZhys.GetJsshCommon(curGc).LstFqGcl.Count)
        {
            // Periods are paired by index, so lists of different length cannot be matched, and
            // item is left unchanged.
            return;
        }

        // 【待处理项】的每个分期，copy【当前项】的每个分期信息
        for (var i = 0; i < selZhys.GetJsshCommon(curGc).LstFqGcl.Count; i++)
        {
            var curFqGclMx = item.GetJsshCommon(curGc).LstFqGcl[i]; //【待处理项】当前周期循环到的明细分期
            var copyFromFqGclMx = selZhys.GetJsshCommon(curGc).LstFqGcl[i]; //【被复制的项】当前周期循环到的明细分期

            // Fq is copied before the check below, so the comparison with fq uses the source's
            // period numbers.
            curFqGclMx.Fq = copyFromFqGclMx.Fq; //【待处理项】明细分期的分期
            var oldFqBl = curFqGclMx.FqBl; // 添加原始值，避免只能撤销FqSl而不能撤销FqBl
            curFqGclMx.FqBl = copyFromFqGclMx.FqBl; //【待处理项】明细分期的分期比例
            GlobalData.ChangeFactory.OnChanging(curGc, item, item.GetJsshFqPropertyName(curGc, curFqGclMx, nameof(curFqGclMx.FqBl)), oldFqBl, curFqGclMx.FqBl);

            if (curFqGclMx.Fq != fq)
            {
                // 【必须计算】分期不等于重算的分期，那就重新计算分期结果
                var oldFqResult = curFqGclMx.FqResult; // 添加原始值，避免只能撤销FqBl而不能撤销FqResult
                // Every period except fq gets item's own Sl times the copied ratio. For example,
                // Sl 200 with ratio 30 gives 60.
                curFqGclMx.FqResult = item.GetJsshCommon(curGc).Sl * (curFqGclMx.FqBl / 100);
                GlobalData.ChangeFactory.OnChanging(curGc, item, item.GetJsshFqPropertyName(curGc, curFqGclMx, nameof(curFqGclMx.FqResult)), oldFqResult, curFqGclMx.FqResult);
            }

            var oldFqBz = curFqGclMx.FqBz; // 添加原始值，避免只能撤销FqResult而不能撤销FqBz
            curFqGclMx.FqBz = copyFromFqGclMx.FqBz; //【待处理项】明细分期的分期备注
            GlobalData.ChangeFactory.OnChanging(curGc, item, item.GetJsshFqPropertyName(curGc, curFqGclMx, nameof(curFqGclMx.FqBz)), oldFqBz, curFqGclMx.FqBz);
        }

        // Period fq takes the remainder. With Sl 200 and the other periods summing to 60, it
        // becomes 140, so rounding in the ratios does not break the total.
        var otherTotal = item.GetJsshCommon(curGc).LstFqGcl.Where(o => o.Fq != fq).Sum(o => o.FqResult);
        // A period whose Fq equals fq must exist after the copy, because its FqResult is read
        // directly from the FirstOrDefault result.
        var oldResult = item.GetJsshCommon(curGc).LstFqGcl.FirstOrDefault(o => o.Fq == fq).FqResult;
        item.GetJsshCommon(curGc).LstFqGcl.FirstOrDefault(o => o.Fq == fq).FqResult = item.GetJsshCommon(curGc).Sl - otherTotal;
        var newResult = item.GetJsshCommon(curGc).LstFqGcl.FirstOrDefault(o => o.Fq == fq).FqResult; //【待处理项】明细分期的分期结果
        GlobalData.ChangeFactory.OnChanging(curGc, item, item.GetJsshFqPropertyName(curGc, item.GetJsshCommon(curGc).LstFqGcl.FirstOrDefault(o => o.Fq == fq), nameof(ZhysFqGclJsCommon.FqResult)), oldResult, newResult);

        // Runs on item, not selZhys, once all of item's periods are settled.
        this.ResetSpecialQdFqSl(curGc, item);
    }

    /// <summary>
    /// 判断能否编辑竣决册，存在返回false
    /// </summary>
    /// <param name="curGc"></param>
    /// <param name="selZhys"></param>
    /// <returns></returns>
    public virtual bool CanEditJjcx(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys)
    {
        // The checks run in order, and the first match returns false. They are: an only-Jssh curGc
        // that IsHt, an item that IsJsHtn or IsShHtn, or an only-Jssh curGc whose item
        // IsHasNoSdData.
        if (curGc.IsOnlyJssh() && curGc.IsHt())
        {
            return false;
        }

        if (selZhys.IsJsHtn() || selZhys.IsShHtn())
        {
            return false;
        }

        if (curGc.IsOnlyJssh() && selZhys.IsHasNoSdData())
        {
            return false;
        }

        // Editing is allowed when none of the three checks applies.
        return true;
    }
    #endregion
    #endregion
}
