/*
 * Applies user edits on a selected row (quantities, combined price, installment mode, item code)
 * by routing each to the standard calculation services, then records every changed property
 * through GlobalData.ChangeFactory.OnChanging so undo, redo and refresh can follow it. Several
 * edits are grouped into one UndoBatch, and some run inside a
 * PropertyInjectHelpers.UsingPropertyInjectConfig scope so recalculation reads the right Js or Sh
 * common data. EditJsSlCommon changes the shared global IsZimuAuto setting for the length of the
 * edit and puts it back before its after-action runs. EditHj keeps Hj, MemoryHj and
 * IsBreakHjRelation consistent with each other.
 */
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.Bizlogic.Service.Yss;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using static Alvorio.ZaoJia.NetCore.InterfaceAndModel.GlobalZaoJia;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Interfaces;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface.Yss;
using MonitoredUndo;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

#region
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Models;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.Container;
using System.Threading.Tasks;
using Alvorio.ZaoJia.NetCore.ControlFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Core;
using Alvorio.ZaoJia.NetCore.WPF.Core.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.PropertyInject;
#endregion
namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save;

/*
 * 审定,结算服务,PC端分组集中调用
 */
public partial class JsshYss : YssService, IJsshYss, IYsExtension, IMethodCallbackRefresh
{
    #region 结算工程量

    /// <summary>
    /// 修改结算工程量
    /// </summary>
    /// <param name="curGc"></param>
    /// <param name="selZhys"></param>
    /// <param name="propNameValue">Sl/CYSL</param>
    /// <param name="oldValue"></param>
    /// <param name="newValue"></param>
    public void EditJsSlCommon(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys, string propNameValue, object oldValue, object newValue,
        Dictionary<string, object> args = null)
    {
        //自动调整字母及序号
        var isZimuAuto = GlobalZaoJia.gSet.UserDef.Basic.IsZimuAuto;
        //是否需要关闭自动调整字母及序号，需要在后面恢复回去
        var isNeedHandle = false;
        // When curGc.IsHt() holds, the global IsZimuAuto flag is forced on for this edit, and
        // isNeedHandle records that the saved value must be put back at the end.
        if (curGc.IsHt())
        {
            GlobalZaoJia.gSet.UserDef.Basic.IsZimuAuto = true;
            isNeedHandle = true;
        }

        // This check runs after the IsHt one, so when both apply the LXTZ state wins and the flag
        // ends up false.
        if (ZhysJsshExtension.GetShExpand(selZhys).DbShState ==
            EnumDbShState.LXTZ) //当处于实时计算状态的时候，不需要根据[自动调整字母及序号的状态]判断重排子目序号
        {
            GlobalZaoJia.gSet.UserDef.Basic.IsZimuAuto = false;
            isNeedHandle = true;
        }


        // IsBreakGl defaults to Nothing. An "IsBreakGl" entry in args goes through Convert.ToInt32
        // before the cast, so both 1 and "1" select the same member. The value is then passed as
        // an int to whichever edit runs and to SetIsSpecial_ForBreakGl.
        var isBreakGl = EnumIsBreakGl.Nothing;
        if (args != null)
            if (args.Keys.Contains("IsBreakGl"))
                isBreakGl = (EnumIsBreakGl)Convert.ToInt32(args["IsBreakGl"]);

        // propNameValue is matched case-sensitively against "Sl", "Cysl" and "Jss". Any other
        // value skips the quantity edit but still runs the IsSpecial check, the flag restore and
        // EditSl_AfterAction.
        if ("Sl".Equals(propNameValue))
        {
            // Q stores the text form, and its old text is kept for EditQ. Yssl is updated only
            // when the new text parses as a decimal. Otherwise Q takes the text and Yssl keeps its
            // previous number.
            var oldQ = selZhys.Q;
            selZhys.Q = newValue.ToString();

            if (decimal.TryParse(newValue.ToString(), out var decNum))
                selZhys.Yssl = decNum;

            //标记修改为工料机信息Q
            GlobalData.ChangeFactory.OnChanging(curGc, selZhys, ZhysJsshExtension.GetJsshPropertyName(selZhys, curGc) + ".Sl",
                oldValue, ZhysJsshExtension.GetJsshCommon(selZhys, curGc).Sl);

            // The change record above is logged before EditQ runs, so its new value is whatever
            // GetJsshCommon(...).Sl holds at that moment.
            YssStd.EditQ(curGc, selZhys, oldQ, selZhys.Q, (int)isBreakGl);
        }
        else if ("Cysl".Equals(propNameValue))
        {
            // Both values go through Convert.ToDecimal here, so they must be numeric or
            // convertible.
            YssFunctions_STD.GetInstance().EditYssSl(curGc, selZhys, Convert.ToDecimal(oldValue), Convert.ToDecimal(newValue), false, (int)isBreakGl);
        }
        else if ("Jss".Equals(propNameValue))
        {
            // Unlike the Cysl branch, this branch passes both values on as strings.
            YssFunctions_STD.GetInstance().EditQ(curGc, selZhys, Convert.ToString(oldValue), Convert.ToString(newValue), (int)isBreakGl);
        }


        //金额是否拆分变动了
        var oldJssIsSpecial = curGc?.IsJs() == true ? ZhysJsshExtension.GetJsExpand(selZhys).IsSpecial : ZhysJsshExtension.GetShExpand(selZhys).IsSpecial;

        // IsSpecial is read from the Js expand when curGc.IsJs() is true and from the Sh expand
        // otherwise, including when curGc is null. It is read before and after this call, and a
        // change record is written only when the flag flips.
        SetIsSpecial_ForBreakGl(curGc, selZhys, (int)isBreakGl);

        var newJssIsSpecial = curGc?.IsJs() == true ? ZhysJsshExtension.GetJsExpand(selZhys).IsSpecial : ZhysJsshExtension.GetShExpand(selZhys).IsSpecial;
        //拆分属性修改了
        if (oldJssIsSpecial != newJssIsSpecial)
        {
            //标记修改为扩展属性[IsSpecial]
            GlobalData.ChangeFactory.OnChanging(curGc, selZhys,
                curGc?.IsJs() == true ? "ExpandModel[ZhysJsExpand].IsSpecial" : "ExpandModel[ZhysShExpand].IsSpecial", oldJssIsSpecial,
                newJssIsSpecial);
        }

        // Puts back the value captured at entry, and only when one of the two overrides above was
        // applied.
        if (isNeedHandle)
        {
            //还原自动调整字母及序号
            GlobalZaoJia.gSet.UserDef.Basic.IsZimuAuto = isZimuAuto;
        }

        // Runs after the restore, so it sees the user's own IsZimuAuto setting.
        EditSl_AfterAction(curGc, selZhys);
    }


    /// <summary>
    /// 修改结算工程量之后
    /// </summary>
    /// <param name="curGc"></param>
    /// <param name="selZhys"></param>
    public void AfterEditJsSl(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys)
    {
        // The chain runs AfterEditJsSl, then UpdateAfterEditJsSl, then UpdateFqGclMxForEditJsSl.
        UpdateAfterEditJsSl(curGc, selZhys);
    }

    /// <summary>
    /// 更新修改结算工程量之后的其他数据
    /// </summary>
    /// <param name="curGc"></param>
    /// <param name="selZhys"></param>
    private void UpdateAfterEditJsSl(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys)
    {
        UpdateFqGclMxForEditJsSl(curGc, selZhys);
    }

    /// <summary>
    /// Lc and Lcbl are recomputed before the installment detail update, so that update sees the new
    /// values.
    /// </summary>
    private void UpdateAfterEditShSl(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys)
    {
        UpdateRelateFieldByEditShSl(curGc, selZhys);
        UpdateFqGclMxForEditShSl(curGc, selZhys);
    }

    private void UpdateRelateFieldByEditShSl(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys)
    {
        var ShCommon = selZhys.ExpandModel.Get<ZhysShExpand>().DataDictionary["Sh"];
        var propParentName = "ExpandModel[ZhysShExpand].DataDictionary[Sh].";
        var oldLc = ShCommon.Lc;
        var oldLcbl = ShCommon.Lcbl;

        // Lc is Sl minus Yssl. Lcbl is Lc divided by Yssl, rounded to 4 places and multiplied by
        // 100. Example: Sl 4 and Yssl 3 give Lc 1, ratio 0.3333, Lcbl 33.33. A zero Yssl sets Lcbl
        // to 0 instead of dividing.
        ShCommon.Lc = ShCommon.Sl - selZhys.Yssl;
        if (selZhys.Yssl == 0)
            ShCommon.Lcbl = 0;
        else
            ShCommon.Lcbl = (ShCommon.Lc / selZhys.Yssl).Round(4) * 100;

        // Both records use the path under ExpandModel[ZhysShExpand].DataDictionary[Sh] with the
        // values captured before the update.
        GlobalData.ChangeFactory.OnChanging(curGc, selZhys, propParentName + nameof(ShCommon.Lc), oldLc,
            ShCommon.Lc);
        GlobalData.ChangeFactory.OnChanging(curGc, selZhys, propParentName + nameof(ShCommon.Lcbl), oldLcbl,
            ShCommon.Lcbl);
    }

    #endregion

    #region 编辑定额

    /// <summary>
    /// 修改定价标志
    /// </summary>
    /// <param name="curGc"></param>
    /// <param name="selZhys"></param>
    /// <param name="oldValue"></param>
    /// <param name="newValue"></param>
    [MethodCallbackRefresh]
    [AutoTestMethod]
    public virtual void EditZhdj(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys, string propName,object oldValue, object newValue)
    {
        try
        {
            // The gc's property config is active only while YssStd.EditZhdj runs. Any exception is
            // logged and swallowed, so the caller is not told of a failure.
            var propertyConfig = curGc.GetPropertyConfig();
            using (PropertyInjectHelpers.UsingPropertyInjectConfig(curGc, propertyConfig))
            {
                YssStd.EditZhdj(curGc, selZhys, propName, oldValue, newValue);
            }
        }
        catch (Exception ex)
        {
            EpLog.Error("EditZhdj", $"EditZhdj", ex);
        }
    }
    #endregion

    #region 编辑合计值

    [MethodCallbackRefresh]
    [AutoTestMethod]
    public virtual void EditHjForMainView(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys, object oldValue, object newValue)
    {
        
        var undoTitle = "修改结算合价";

        // The Hj edit and the full recalculation form one undo step, and UndoRedoCallBack runs on
        // undo and redo.
        using (new UndoBatch(curGc, undoTitle, UndoRedoCallBack))
        {
            EditHj(curGc, selZhys, oldValue, newValue);
            //修改合价之后需要重排费率
            var project = curGc.GetProject();

            // Recalculation starts from EnumCal.定额规则开始 and is skipped when GetProject returns
            // null.
            project?.Cal.CalAll(curGc.GcGuid, EnumCal.定额规则开始);
        }
    }

    public void EditHj(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys, object oldValue,  object newValue)
    {
        // newValue must be a boxed decimal, or the cast throws. It is rounded to the precision
        // configured for PreJe, so with precision 2 it keeps two decimals.
        var precCount = curGc.Xm.GetPrecision(nameof(selZhys.PreJe));
        newValue = ((decimal)newValue).Round(precCount);

        // The flag is captured before any change and serves as the old value in the final change
        // record.
        var isBreakHjRelation = ZhysJsshExtension.GetJsshCommon(selZhys, curGc).IsBreakHjRelation;

        //修改结算合价定额编号
        //1、当前合价，1合价N元且脱离合价钉住关系，任一指标拆分不做处理，这样就没有合价钉住关系了
        //2、当前合价，1合价N元未脱离合价钉住关系，实时计算 处理：拆分和非拆分处理拆分属性不会被修改，这样就有合价钉住关系了
            //此处如果本身拆分属性为true，解除钉住的情况不变；有钉住拆分属性为false，会变为true
        if (isBreakHjRelation)
        {
            //先取消脱离标记，触发重新计算
            ZhysJsshExtension.GetJsshCommon(selZhys, curGc).IsBreakHjRelation = false;
            // When the relation was broken, the flag is cleared first so recalculation applies.
            // The default config is given a row factory bound to JsCommon or ShCommon depending on
            // the gc type. After recalculation, the flag is set again only if the computed Hj
            // differs from newValue.
            var propInject = curGc.GetDefaultPropertyConfig();
            if (curGc.IsJs())
                propInject.CreateZhysPropertyChangeFunc =
                    zhys => new ZhysPropertyInjectCore(curGc, zhys, zhys.GetJsCommon());
            else if (curGc.IsSh())
                propInject.CreateZhysPropertyChangeFunc =
                    zhys => new ZhysPropertyInjectCore(curGc, zhys, zhys.GetShCommon());

            using (PropertyInjectHelpers.UsingPropertyInjectConfig(curGc, propInject))
            {
                // Title rows recalculate the whole gc through CalZjcs. Other rows recalculate only
                // this row through CalQdZhdj.
                if (selZhys.Cslb == (int)EnumZhysCtrlLb.定额标题)
                {
                    //重排子目金额拆分
                    var project = GlobalZaoJia.ZaoJiaData[curGc.ProjectGcGuid].Project;
                    project.Cal.CalZjcs(curGc.GcGuid);
                }
                else
                {
                    //结算对应审定的逻辑
                    var project = GlobalZaoJia.ZaoJiaData[curGc.ProjectGcGuid].Project;
                    project.Cal.CalQdZhdj(curGc.GcGuid, selZhys);
                }
            }

            //如果值不变，则应该取消不钉住属性
            if (ZhysJsshExtension.GetJsshCommon(selZhys, curGc).Hj != (decimal)newValue) ZhysJsshExtension.GetJsshCommon(selZhys, curGc).IsBreakHjRelation = true;
        }
        else
        {
            // With the relation intact, any real change breaks it. For example, an old value of
            // 100 and a new value of 100.00 compare equal, so the flag stays false.
            if (Convert.ToDecimal(oldValue) != (decimal)newValue)
            {
                ZhysJsshExtension.GetJsshCommon(selZhys, curGc).IsBreakHjRelation = true;
            }
        }


        // Hj and MemoryHj are set to the rounded newValue in both branches, which overwrites
        // whatever the recalculation produced. The Hj record uses the caller's oldValue, and the
        // other two records use values captured in this method.
        var oldMemoryHj = ZhysJsshExtension.GetJsshCommon(selZhys, curGc).MemoryHj;
        ZhysJsshExtension.GetJsshCommon(selZhys, curGc).MemoryHj = (decimal)newValue;
        ZhysJsshExtension.GetJsshCommon(selZhys, curGc).Hj = (decimal)newValue;
        GlobalData.ChangeFactory.OnChanging(curGc, selZhys, ZhysJsshExtension.GetJsshPropertyName(selZhys, curGc) + ".Hj", oldValue, newValue);
        GlobalData.ChangeFactory.OnChanging(curGc, selZhys, ZhysJsshExtension.GetJsshPropertyName(selZhys, curGc) + ".MemoryHj", oldMemoryHj, newValue);
        GlobalData.ChangeFactory.OnChanging(curGc, selZhys, ZhysJsshExtension.GetJsshPropertyName(selZhys, curGc) + ".IsBreakHjRelation", isBreakHjRelation,
            ZhysJsshExtension.GetJsshCommon(selZhys, curGc).IsBreakHjRelation);
    }

    #endregion

    #region 修改分期方式

    [MethodCallbackRefresh]
    [AutoTestMethod]
    public virtual void ChangeQdFqFs(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys curZhys, object oldCellValueParam,
        object newCellValueParam)
    {
        // Nothing happens when the gc or row is null or when both values print the same text, so 1
        // and "1" count as unchanged.
        if (curGc != null && curZhys != null)
        {
            if (oldCellValueParam?.ToString() != newCellValueParam?.ToString())
            {
                using (new UndoBatch(curGc, "修改分期方式"))
                {
                    // Convert.ToByte requires the new value to fit in 0 to 255.
                    ZhysJsshExtension.GetJsshCommon(curZhys, curGc).Fqfs = Convert.ToByte(newCellValueParam);
                    var propParentName = ZhysJsshExtension.GetJsshPropertyName(curZhys, curGc) + ".";

                    GlobalData.ChangeFactory.OnChanging(curGc, curZhys, propParentName + "Fqfs",
                        oldCellValueParam,
                        newCellValueParam);
                }
            }
        }
    }

    #endregion


    #region 替换子目

    [MethodCallbackRefresh]
    public virtual async Task EditBhForReplace(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys_View? curZhysView,
        ZaoJia_GC_Zhys selZhys, string oldCellValue, object fzVm,
        Func<string, ZaoJia_GC_Zhys_View, ZaoJia_GC_Zhys, object, object, Task<bool>> OpenWindowForEndEdit_BH,
        Func<string, ZaoJia_GC_Zhys, string, object, string, object, Task> RefreshViewForEndEdit)
    {
        // Blank rows are ignored, and CanEditForEndEdit can refuse the edit before any work is
        // done.
        if (selZhys.IsBlank)
            //忽略空行
            return;
        var boundPropName = nameof(selZhys.Bh);

        // The value is "0" for rows whose Cslb is 0 and "1" otherwise, and it is passed to both
        // callbacks.
        var parameter = selZhys.Cslb == 0 ? "0" : "1";

        if (!YssService.CanEditForEndEdit(curGc, selZhys, boundPropName, oldCellValue))
            return;

        // Bh already holds the edited text on entry, while oldCellValue holds the text from before
        // the edit.
        var newCellValue = selZhys.Bh;
        //修改定额编号
        if (newCellValue.Equals(oldCellValue))
            //值未改变
            return;

        //考虑外部替换选择框选择的内容
        var chuliDeBh = await YssService.ChuliDeBh(curGc, selZhys, boundPropName);
        // A non-empty result from ChuliDeBh replaces the typed code.
        if (!string.IsNullOrEmpty(chuliDeBh))
            newCellValue = chuliDeBh;

        //替换选择的当前行定额编号 来为替换做准备
        selZhys.Bh = newCellValue;
        // The window callback sees the row carrying the new code. Returning false stops the edit
        // here.
        if (!await OpenWindowForEndEdit_BH.Invoke(parameter, curZhysView, selZhys, oldCellValue, fzVm))
            return;

        // On undo and redo, the batch callback also queues a DataEventArgs for this row through
        // AddDoneData.
        using (new UndoBatch(curGc, "修改定额编号",
                   (arg1, arg2) =>
                   {
                       UndoRedoCallBack(arg1, arg2);
                       GlobalZaoJia.AddDoneData(curGc.ProjectGcGuid, curGc.GcGuid, new DataEventArgs(selZhys, 1));
                   }))
        {
            // The replacement runs through the gc's IGcStateFun. Its result is handed to the
            // refresh callback inside the same undo batch.
            var gcState = curGc.GetSingle<IGcStateFun>();
            //调用接口进行替换
            var sxVm = gcState.ReplaceZhysByBh(curGc, selZhys, oldCellValue);
            await RefreshViewForEndEdit.Invoke(parameter, selZhys, boundPropName, newCellValue, sxVm, fzVm);
        }
    }

    #endregion

}
