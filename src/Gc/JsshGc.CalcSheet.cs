/*
 * Implements the calculation-sheet part of the settlement unit-project class: extension-condition
 * checks, rate and name updates on operation rows, calculation-sheet editing, material-row
 * filtering and read-only rules. Extension conditions are strings stored on the project under the
 * "JSSH" section and keyed by ListExtendCondition; ClearExtendCondition blanks them so
 * GetExtendCondition then reports false. Every calculation-sheet edit, delete, paste, variable and
 * replace method follows one pattern: it takes the project's default property-inject config, makes
 * operation-row changes go through a ZhysPropertyInject built on the row's GetJsshCommon(gc) data,
 * and runs the matching GcljssView singleton method inside that config's using scope. The
 * read-only checks build on each other, with IsDezcReadOnly starting from IsBzhsReadOnly.
 */
using Castle.Core.Internal;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.ControlFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Core;
using Alvorio.ZaoJia.NetCore.WPF.Core.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models_View.Dezc;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.PropertyInject;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc;

/// <summary>
/// 竣工结算单位工程管理
/// </summary>
public partial class JsshGc : IJsshGc
{
    #region 计算各栏指标

    /// <summary>
    /// 获取工程扩展状态
    /// </summary>
    /// <param name="gc">当前工程</param>
    /// <param name="qdlb">清单类别</param>
    /// <returns>扩展判断条件返回true</returns>
    public virtual bool GetExtendCondition(ZaoJia_GcBase gc, byte qdlb)
    {
        // Any exception from reading project values is logged and turned into false, so callers
        // cannot tell a failure from "no extension condition".
        try
        {
            // Only list category 0 can have an extension condition; a null project or any other
            // category returns false before any value is read.
            if (gc == null || qdlb != 0)
            {
                return false;
            }
            // Projects for which IsSh() is false skip the loop and fall through to false.
            if (gc.IsSh())
            {
                foreach (string item in ListExtendCondition)
                {
                    // Each key in ListExtendCondition is looked up in the project's "JSSH"
                    // section; an empty or missing value is skipped.
                    string value = gc.GetValue("JSSH", item);
                    if (!string.IsNullOrEmpty(value))
                    {
                        // The value is split on "==" with empty parts kept: "a==b" gives ["a","b"]
                        // and counts, "a==" gives ["a",""] and does not, and "a" gives a single
                        // part and does not.
                        string[] array = value.Split(new string[1] { "==" }, StringSplitOptions.None);
                        if (array.Length > 1 && !string.IsNullOrEmpty(array[1]))
                        {
                            // The first key whose value has a non-empty part after "==" ends the
                            // search.
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        catch (Exception ex)
        {
            // Logged under the method name; the false return means extension stays off.
            EpLog.Error("GetExtendCondition", "GetExtendCondition", ex);
            return false;
        }
    }

    /// <summary>
    /// 清理当前工程扩展判断状态记录
    /// </summary>
    public virtual void ClearExtendCondition(ZaoJia_GcBase gc, byte qdlb)
    {
        try
        {
            // A null project is ignored rather than thrown on.
            if (gc != null)
            {
                foreach (string item in ListExtendCondition)
                {
                    // Writing an empty string fails GetExtendCondition's IsNullOrEmpty test, so
                    // the project reads as having no extension condition afterwards.
                    gc.SetValue("JSSH", item, string.Empty);
                }
            }
        }
        catch (Exception ex)
        {
            // Errors are only logged, so some keys may already be cleared when a later write
            // fails.
            EpLog.Error("ClearExtendCondition", "ClearExtendCondition", ex);
        }
    }

    /// <summary>
    /// 更新操作栏费率，工资单价，临时价格，主要甲供材料汇总
    /// </summary>
    /// <param name="zhys">操作栏</param>
    /// <param name="fl">费率</param>
    public virtual void UpdateCsxmFl(ZaoJia_GC_Zhys zhys, decimal fl)
    {
        // Only the row's JsCommon rate is set; unlike FyckUpdateCsxmFl, no view recalculation is
        // triggered here.
        zhys.GetJsCommon().Fl = fl;
    }

    /// <summary>
    /// 更新结算竣工决算措施中的费用
    /// </summary>
    /// <param name="gc">当前工程</param>
    /// <param name="zhys">操作栏</param>
    /// <param name="fl">费率</param>
    public virtual void FyckUpdateCsxmFl(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, decimal fl)
    {
        // The old rate is read before it is overwritten so that EditFlForView receives both the
        // previous and the new rate.
        decimal value = zhys.GetJsshCommon(gc).Fl;
        zhys.GetJsshCommon(gc).Fl = fl;
        // Called after the assignment, so the view sees the row already holding the new rate.
        JsshYssApi.EditFlForView(gc, zhys, value, fl);
    }

    /// <summary>
    /// 更新结算费用措施名称
    /// </summary>
    /// <param name="zhys">操作栏</param>
    /// <param name="jsjc">费用名称</param>
    public virtual void UpdateCsxmJsjc(ZaoJia_GC_Zhys zhys, string jsjc)
    {
        // Writes the name straight to the row's JsCommon data with no further update.
        zhys.GetJsCommon().Jsjc = jsjc;
    }

    /// <summary>
    /// 等同于是否结算(已审查)
    /// </summary>
    /// <param name="gc">当前工程</param>
    /// <returns>已审查返回True</returns>
    public virtual bool IsJs(ZaoJia_GcBase gc)
    {
        // Returns true for any project, including null.
        return true;
    }

    /// <summary>
    /// 操作栏锁定与指导价决策
    /// </summary>
    /// <param name="gc">当前工程</param>
    /// <param name="zhys">操作栏</param>
    public virtual void EditLockZhdj(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
    {
        // Delegates the lock and guide-price decision entirely to the YssView singleton.
        YssView.GetInstance().EditYssLockZhdj_View(gc, zhys);
    }

    /// <summary>
    /// 获取操作栏结算费率
    /// </summary>
    /// <param name="zhys">操作栏</param>
    /// <returns>结算费率</returns>
    public virtual decimal GetZhysFl(ZaoJia_GC_Zhys zhys)
    {
        // A null row or a null JsCommon gives a null rate, which GetValueOrDefault turns into 0.
        decimal? num = zhys?.GetJsCommon()?.Fl;
        return num.GetValueOrDefault();
    }
    #endregion

    #region 计算书操作
    /// <summary>
    /// 获取计算书备份数量
    /// </summary>
    /// <param name="gc">当前工程</param>
    /// <param name="zhys">操作栏</param>
    /// <returns>备份数量</returns>
    public virtual int GetJssBackUpCount(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
    {
        // Reports no backups for any project and row.
        return 0;
    }

    /// <summary>
    /// 修改计算书的通用接口
    /// </summary>
    /// <param name="gc">当前工程</param>
    /// <param name="selJssId">计算书Id</param>
    /// <param name="zhysId">操作栏ID</param>
    /// <param name="propertyName">要修改的属性，SS_Jssmx中不存在的属性会修改为DataModel的属性</param>
    /// <param name="oldValue">旧的属性值，用于处理部分属性修改可能需要附加修改的属性功能，如 Msf 和Jg</param>
    /// <param name="newValue">新的属性值</param>
    /// <param name="isReplace">是否替换，true:进行撤销恢复操作，false:进行保存操作</param>
    /// <param name="isFirstTime">是否为第一次创建，即创建时不需要添加撤销记录</param>
    /// <param name="args">动态参数，目前支持gljMsf，用于解除锁定界面特殊修改管理费/利润问题，仅供内部方法使用</param>
    public virtual bool EditJssCommon(ZaoJia_GcBase gc, int selJssId, int zhysId, string propertyName, object oldValue, object newValue, bool isReplace, bool isFirstTime, Dictionary<string, object> args = null)
    {
        // Starts from the project's default config and swaps only the row-change factory, so each
        // row touched during the edit is wrapped with its GetJsshCommon(gc) data and the flag
        // true.
        var config = gc.GetDefaultPropertyConfig();
        config.CreateZhysPropertyChangeFunc = zhys => new ZhysPropertyInject(gc, zhys, zhys.GetJsshCommon(gc), true);
        // The using scope limits the swapped config to the view call below; it is disposed whether
        // that call returns or throws.
        using (gc.UsingPropertyInjectConfig(config))
        {
            // The view's result is returned unchanged.
            return GcljssView.GetInstance().EditJssCommon(gc, selJssId, zhysId, propertyName, oldValue, newValue, isReplace, isFirstTime, args);
        }
    }

    /// <summary>
    /// 删除计算书通用方法
    /// </summary>
    /// <param name="gc">当前工程</param>
    /// <param name="lstSelId">计算书id</param>
    /// <param name="delChildren">是否删除子项</param>
    /// <param name="zhysId">操作栏Id</param>
    /// <param name="isReplace">是否为替换操作</param>
    /// <param name="isFirstTime">是否为第一次操作</param>
    /// <returns></returns>
    public virtual int DeleteJssCommon(ZaoJia_GcBase gc, List<int> lstSelId, bool delChildren, int zhysId, bool isReplace, bool isFirstTime)
    {
        // Same scoped row-change config as EditJssCommon, so deletions write into the settlement
        // data of the rows they affect.
        var config = gc.GetDefaultPropertyConfig();
        config.CreateZhysPropertyChangeFunc = zhys => new ZhysPropertyInject(gc, zhys, zhys.GetJsshCommon(gc), true);
        using (gc.UsingPropertyInjectConfig(config))
        {
            // Returns the view's count as is.
            return GcljssView.GetInstance().DeleteJssCommon(gc, lstSelId, delChildren,
                zhysId, isReplace, isFirstTime);
        }
    }

    /// <summary>
    /// 粘贴计算书通用方法
    /// </summary>
    /// <param name="gc">工程</param>
    /// <param name="selId">计算书id</param>
    /// <param name="zhysId">操作栏id</param>
    /// <param name="mode">粘贴方式</param>
    /// <param name="errorFlag">出现错误标志</param>
    /// <returns></returns>
    public virtual int PasteJssCommon(ZaoJia_GcBase gc, int selId, int zhysId, int mode, out bool errorFlag)
    {
        // Same scoped config as the other calculation-sheet operations, applied while pasting.
        var config = gc.GetDefaultPropertyConfig();
        config.CreateZhysPropertyChangeFunc = zhys => new ZhysPropertyInject(gc, zhys, zhys.GetJsshCommon(gc), true);
        using (gc.UsingPropertyInjectConfig(config))
        {
            // errorFlag is set only by the view call; this method adds no error handling of its
            // own.
            return GcljssView.GetInstance().PasteJssCommon(gc, selId, zhysId, mode, out errorFlag);
        }
    }

    /// <summary>
    /// 粘贴excel和word数据通用方法
    /// </summary>
    /// <param name="gc">工程</param>
    /// <param name="selId">计算书id</param>
    /// <param name="zhysId">操作栏</param>
    /// <param name="vals">excel或Word内容</param>
    /// <param name="mode">粘贴方式</param>
    /// <param name="mc">项目名称</param>
    /// <returns></returns>
    public virtual int PasteExcelJssCommon(ZaoJia_GcBase gc, int selId, int zhysId, string[,] vals, int mode, string mc)
    {
        // The Excel or Word cell grid goes to the view unchanged, with the same scoped row-change
        // config.
        var config = gc.GetDefaultPropertyConfig();
        config.CreateZhysPropertyChangeFunc = zhys => new ZhysPropertyInject(gc, zhys, zhys.GetJsshCommon(gc), true);
        using (gc.UsingPropertyInjectConfig(config))
        {
            return GcljssView.GetInstance().PasteExcelJssCommon(gc, selId, zhysId, vals, mode, mc);
        }
    }

    /// <summary>
    /// 通用添加材料价格变量到计算书的方法
    /// </summary>
    /// <param name="gc">当前工程</param>
    /// <param name="bl">材料Id bl</param>
    /// <param name="jssId">计算书Id</param>
    /// <param name="zhysId">操作栏Id</param>
    /// <param name="isReplace">当前调用是否是为替换操作</param>
    /// <param name="isFirstTime">是否是第一次设置，用于生成本次修改的操作对象</param>
    /// <param name="args">参数类型字典</param>
    /// <returns></returns>
    public virtual bool AddBlToJssCommon(ZaoJia_GcBase gc, string bl, int jssId, int zhysId, bool isReplace, bool isFirstTime, Dictionary<string, object> args)
    {
        // Adding a material-price variable uses the same scoped config so that price-driven row
        // changes land in the settlement data.
        var config = gc.GetDefaultPropertyConfig();
        config.CreateZhysPropertyChangeFunc = zhys => new ZhysPropertyInject(gc, zhys, zhys.GetJsshCommon(gc), true);
        using (gc.UsingPropertyInjectConfig(config))
        {
            return GcljssView.GetInstance().AddBlToJssCommon(gc, bl, jssId, zhysId,
                isReplace, isFirstTime, args);
        }
    }


    /// <summary>
    /// 修改计算书变量项的方法
    /// </summary>
    /// <param name="gc">当前工程</param>
    /// <param name="id">变量项Id</param>
    /// <param name="blYsid">变量Id</param>
    /// <param name="zhysId">操作栏Id</param>
    /// <param name="propertyName">变量中要修改的属性</param>
    /// <param name="oldValue">旧值</param>
    /// <param name="newValue">新值</param>
    /// <param name="msg">返回值说明</param>
    /// <returns></returns>
    public virtual bool EditJssBlCommon(ZaoJia_GcBase gc, int id, int blYsid, int zhysId, string propertyName, object oldValue, object newValue, out string msg)
    {
        // Editing a variable item uses the same scoped config; msg comes back from the view.
        var config = gc.GetDefaultPropertyConfig();
        config.CreateZhysPropertyChangeFunc = zhys => new ZhysPropertyInject(gc, zhys, zhys.GetJsshCommon(gc), true);
        using (gc.UsingPropertyInjectConfig(config))
        {
            return GcljssView.GetInstance().EditJssBlCommon(gc, id, blYsid, zhysId,
                propertyName, oldValue, newValue, out msg);
        }
    }

    /// <summary>
    /// 替换计算书值
    /// </summary>
    /// <param name="gc">工程</param>
    /// <param name="listselId">替换计算书列表</param>
    /// <param name="zhysId">zhysId</param>
    /// <param name="searchValue">查询值</param>
    /// <param name="replaceValue">替换值</param>
    /// <param name="proName">属性名称</param>
    /// <returns></returns>
    public virtual int JssReplaceCommon(ZaoJia_GcBase gc, object listselId, int zhysId, string searchValue, string replaceValue, string proName)
    {
        // listselId is passed on untyped, so its expected shape is whatever
        // GcljssView.JssReplaceCommon accepts.
        var config = gc.GetDefaultPropertyConfig();
        config.CreateZhysPropertyChangeFunc = zhys => new ZhysPropertyInject(gc, zhys, zhys.GetJsshCommon(gc), true);
        using (gc.UsingPropertyInjectConfig(config))
        {
            return GcljssView.GetInstance().JssReplaceCommon(gc, listselId, zhysId, searchValue,
                replaceValue, proName);
        }
    }
    #endregion
    #region 定额措施处理


    /// <summary>
    /// 定额措施是否可删除，合同状态下不可删除
    /// </summary>
    /// <param name="gc"></param>
    /// <param name="zhys"></param>
    /// <returns></returns>
    public virtual bool CanDezcIsDel(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
    {
        // Projects in contract state forbid deleting quota measures; every other state allows it.
        if (gc.IsHt())
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// 获取操作栏信息(实体化完整的操作，针对的是自动带出来的操作栏,物价从综合单价拆分)
    /// </summary>
    /// <param name="zhys"></param>
    /// <returns></returns>
    public virtual ZaoJia_GC_Zhys getDezcZhys(ZaoJia_GC_Zhys zhys)
    {
        // Returns the same row instance without filling in any data.
        return zhys;
    }
    /// <summary>
    /// 创建计算书View实例
    /// </summary>
    /// <param name="gc"></param>
    /// <param name="baseData"></param>
    /// <param name="baseDataRcj"></param>
    /// <param name="zhys"></param>
    /// <returns></returns>
    public virtual ZaoJia_GC_Dezc_View CreateDezc(ZaoJia_GcBase gc, ZaoJia_GC_Dezc baseData, ZaoJia_Rcj baseDataRcj, ZaoJia_GC_Zhys zhys)
    {
        // The returned object is a JsDezcView, which is where settlement-specific quota-measure
        // behaviour comes from.
        return new JsDezcView(gc, baseData, baseDataRcj, zhys);
    }

    #endregion
    #region 材料计算表错误后的 组件的 有用参数
    //获取数值总和

    /// <summary>
    /// 汇总各明细数据
    /// </summary>
    /// <param name="dezclist">计算书明细</param>
    /// <returns>合计</returns>
    public virtual decimal SumSl(List<ZaoJia_GC_Dezc> dezclist)
    {
        // Adds the JsCommon quantity of each non-null item; a null list gives 0, and quantities
        // 2.5, null item, 1.5 give 4.0.
        decimal sl = 0;
        dezclist?.ForEach(delegate (ZaoJia_GC_Dezc o)
        {
            if (o != null)
            {
                sl += o.GetJsCommon().Sl;
            }
        });
        return sl;
    }
    #endregion

    #region 人材机通用规则处理

    /// <summary>
    /// 获取人材机视图
    /// </summary>
    /// <param name="gc">当前工程</param>
    /// <param name="isContainsOnlySs">是否仅过滤过滤手输人材机</param>
    /// <returns>人材机列表</returns>
    public virtual IList<ZaoJia_Rcj> GetCurGcRcj(ZaoJia_GcBase gc, bool isContainsOnlySs = true)
    {
        // A null project yields an empty list instead of null.
        if (gc == null)
        {
            return new ListEx<ZaoJia_Rcj>();
        }
        // Taken for settlement projects or when isContainsOnlySs is true, which is its default
        // value.
        if (gc.IsJs() || isContainsOnlySs)
        {
            // Keeps items whose Db is neither 3 nor 128, plus Db 128 items with Fbfx 1; for
            // example Db 3 is dropped and Db 128 with Fbfx 0 is dropped.
            return gc.GetJsshDwgcRcjhzMxList()?.Where((ZaoJia_Rcj item) => (item.Db != 3 && item.Db != 128) || (item.Db == 128 && item.Fbfx == 1))?.ToList() ?? new List<ZaoJia_Rcj>();
        }
        // Same filter, but Db 128 items must also have Gf, Isbj and Isdp all different from 1; a
        // null source list gives an empty List.
        return gc.GetJsshDwgcRcjhzMxList()?.Where((ZaoJia_Rcj item) => (item.Db != 3 && item.Db != 128) || (item.Db == 128 && item.Fbfx == 1 && item.Gf != 1 && item.Isbj != 1 && item.Isdp != 1))?.ToList() ?? new List<ZaoJia_Rcj>();
    }

    /// <summary>
    /// 当实体机械费用计算可以回收的情况下，判断是否找到了对应的机械费实体
    /// </summary>
    /// <param name="gc">当前工程</param>
    /// <param name="SelRcj">机械费用SelRcj</param>
    /// <returns>验证结果返回True</returns>
    public bool IsActualExist(ZaoJia_GcBase gc, ZaoJia_Rcj SelRcj)
    {
        // Only IsSh projects are checked; every other project passes with true.
        if (gc.IsSh())
        {
            // A null or empty dictionary on the row means no entry can match, so the check fails.
            if (SelRcj.GetShCommon().DwgcRcjDictionary.IsNullOrEmpty())
            {
                return false;
            }
            // The dictionary is keyed by project GId, so the row passes only if it has an entry
            // for this project.
            return SelRcj.GetShCommon().DwgcRcjDictionary.ContainsKey(gc.GId);
        }
        return true;
    }

    #endregion


    #region 计算书页面只读状态统一操作
    /// <summary>
    /// 当前读取的定额费用是否可以修改
    /// </summary>
    /// <param name="gc">当前工程</param>
    /// <param name="zhys">操作栏</param>
    /// <returns>只读返回True</returns>
    public virtual bool IsDezcReadOnly(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
    {
        // Starts editable and flips to read-only if any condition below holds.
        bool result = false;

        // 费用也与定额规则一致
        if (IsBzhsReadOnly(gc, zhys) || zhys.ZhysLb != ZhysLb.定额 || zhys.IsBlank)
        {
            result = true;
        }

        return result;
    }

    /// <summary>
    /// 补充定额和辅耗主界面是否只读
    /// </summary>
    /// <param name="gc">当前工程</param>
    /// <param name="zhys">操作栏</param>
    /// <returns>返回结果是否只读</returns>
    public virtual bool IsBzhsReadOnly(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
    {
        // Starts editable; any one condition below makes it read-only.
        bool result = false;
        // Read-only under the global isYL flag, for a deleted row, when the project's guide-price
        // lock is on, when the row's IsHtn(gc) holds, or when JsfqNum() is non-zero.
        if (GlobalZaoJia.g_AppVar.isYL || zhys.IsDel || gc?.GetLockZhdj() == true || zhys.IsHtn(gc) || gc.JsfqNum() != 0)
        {
            result = true;
        }

        return result;
    }

    /// <summary>
    /// 结算界面是否可见
    /// </summary>
    /// <param name="gc">当前工程</param>
    /// <param name="zhys">操作栏</param>
    /// <returns>验证结果可见返回True</returns>
    public virtual bool GclJssTabIsEnable(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
    {
        // The tab is reported as enabled for every project and row.
        return true;
    }
    #endregion
}
