/*
 * Implements the settlement-review side of a project's fee summary, quota deletion and conversion,
 * and other-item handling, mostly as virtual hooks that subclasses can override. InitFuZhuJjcx
 * builds FuZhu_Jjcx rows for a summary node through InitJjcxMx, which reads the project's JjcxMx
 * rows by Qfid and, during review, merges them with backup rows. The quota members either forward
 * to a supplied function object or run a shared conversion, and ReplaceDezcMx swallows exceptions.
 * The JudgeDel and JudgeRemove members decide per row type whether an other-item row is removed,
 * returning true to remove it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Castle.Core.Internal;
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Settings;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Core.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Backup;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.ControlFunctions.ViewFunctions;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc;

/// <summary>
/// 结算审核集成审计实现
/// </summary>
[ServiceImplAttr(typeof(IGcStateFun),global::Alvorio.NetCore.Factory.ImplLevel.Child)]
public partial class JsshGc:IJsshGc
{
    /// <summary>
        /// 获取副主决结存费用
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="zhys"></param>
        /// <param name="lstDjzc"></param>
    public void InitFuZhuJjcx(ZaoJia_GcBase gc, ZaoJia_GC_Zhys_View zhys, List<FuZhu_Jjcx> lstDjzc)
    {
        if(gc == null || zhys == null || lstDjzc == null)
            return;
        // The gc property inject config applies only inside this block, so both the grouped path
        // and the single-node path build rows under it.
        using (gc.UsingPropertyInjectConfig(gc.GetPropertyConfig(),null))
        {
            //如果时审核，独立单位工程超预算汇总，取单位工程的内容
            if (zhys.BaseData.Cslb == 0 && zhys.BaseData.ZhysLb == (int)ZhysLb.DwgcSummary && zhys.BaseData.Parent == null &&
                zhys.BaseData.Children != null && zhys.BaseData.Children.Count > 0)
            {
                // Child rows are collected here rather than in lstDjzc so that rows sharing a FyBh
                // across children can be merged before they are added.
                List<FuZhu_Jjcx> jjcxRows = new List<FuZhu_Jjcx>();
                foreach (ParentAndChildren child in zhys.BaseData.Children)
                {
                    InitJjcxMx(gc, child as ZaoJia_GC_Zhys, jjcxRows);
                }

                lstDjzc.AddRange(
                    jjcxRows.GroupBy(a => a.Jjcx.FyBh).Select(group =>
                {
                    // The first row of each group is changed in place and kept. For example, two
                    // children with FyBh "A" and Hj 10 and 5 give one row whose Dj and Hj are both
                    // 15.
                    var first = group.First();
                    first.Dj = group.Sum(a => a.Hj);
                    first.Hj = group.Sum(a => a.Hj);
                    return first;
                }).ToList());
                // Returning here skips the single-node call below, so a summary node with children
                // never reads its own rows.
                return;
            }
            InitJjcxMx(gc, zhys.BaseData, lstDjzc);
        }
    }

    private void InitJjcxMx(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, List<FuZhu_Jjcx> lstDjzc)
    {
        // The basic-data table is a dictionary keyed by Qfid. A missing table or a missing key
        // means the node adds no rows.
        DictionaryEx<int, ListEx<ZaoJia_GC_JjcxMx>> mDic = gc.GcData(EpDataType.基础数据表,false) as DictionaryEx<int, ListEx<ZaoJia_GC_JjcxMx>>;
        if(mDic == null)
            return;
        if(!mDic.ContainsKey(zhys.Qfid))
            return;
        var jsshJjcxMx = mDic[zhys.Qfid];

        IList<ZaoJia_GC_JjcxMx> jjcxMx = new List<ZaoJia_GC_JjcxMx>();
        IList<ZaoJia_GC_JjcxMx> shBackupJjcxList = new List<ZaoJia_GC_JjcxMx>();

        // In review mode the rows come from the current table, the backup list, or both. Outside
        // review only the current table is used.
        if (gc.IsSh())
        {
            var backupJjcxList = (zhys as ZaoJia_GC_Zhys)?.GetSsBackup()?.JjcxList;
            if (backupJjcxList != null)
            {
                foreach (var item in backupJjcxList)
                {
                    // Backup items are rebuilt as new JjcxMx models, and only FyBh, FyMc, Jsgs and
                    // Fl are carried over.
                    var model = CommonStd.CreateModelInstance<ZaoJia_GC_JjcxMx>(EpDataType.基础数据表);
                    model.FyBh = item.FyBh;
                    model.FyMc = item.FyMc;
                    model.Jsgs = item.Jsgs;
                    model.Fl = item.Fl;
                    shBackupJjcxList.Add(model);
                }
            }

            // In the DqfShAndResult state only the backup rows are used.
            if (zhys.GetShExpand().DbShState == EnumDbShState.DqfShAndResult)
            {
                jjcxMx.AddRange(shBackupJjcxList);
            }
            else
            {
                // Backup rows are appended only when their FyBh is absent from the current rows.
                // For example, current {A,B} and backup {B,C} give A, B, C.
                jjcxMx.AddRange(jsshJjcxMx.Concat(shBackupJjcxList.Where(x =>
                    jsshJjcxMx.All(y => y.FyBh != x.FyBh))).ToList());
                var zhdjRows = jjcxMx.Where(x => x.FyBh == "ZHDJ").ToList();
                if (!zhdjRows.IsNullOrEmpty())
                {
                    // Rows with FyBh "ZHDJ" are moved to the end and otherwise keep their order.
                    jjcxMx = jjcxMx.Where(x => x.FyBh != "ZHDJ").ToList().Concat(zhdjRows).ToList();
                }
            }
        }
        else
        {
            jjcxMx.AddRange(jsshJjcxMx);
        }

        if (jjcxMx == null || jjcxMx.Count == 0)
            return;
        // The rates read from the node by DjzcView are keyed by FyBh and may replace a row's Fl
        // below.
        Dictionary<string, decimal> flDic =Alvorio.ZaoJia.NetCore.ControlFunctions.ViewFunctions.ViewFunction_Fz.DjzcView.GetInstance().GetFlFromZhys(zhys);
        foreach (ZaoJia_GC_JjcxMx mx in jjcxMx)
        {
            // Rows without a FyBh are skipped and produce no FuZhu_Jjcx.
            if (string.IsNullOrEmpty(mx.FyBh))
                continue;

            // Every later change, including the Qfid and any new rate, is made on the value
            // returned by DeepCopyObj, not on mx.
            var model = mx.DeepCopyObj<ZaoJia_GC_JjcxMx>();
            FuZhu_Jjcx fzModel = new FuZhu_Jjcx();
            fzModel.Jjcx = model;
            // InitFl records the rate before any replacement from flDic, so the row keeps both
            // values.
            fzModel.InitFl = model.Fl;
            fzModel.Jjcx.Qfid = zhys.Qfid;

            //修改结算差异汇总表改变税前分部工程的总价，税金计算不对应的问题
            GetDjgc(gc, model.FyBh, zhys, fzModel);

            //硬编码， model.Id = -1的情况, 审定投资
            if (zhys.GetShExpand().DbShState != EnumDbShState.DqfShAndResult && model?.Id > 0 && zhys.Qfid != 9998 &&
                zhys.Qfid != 9999 && flDic.TryGetValue(fzModel.Jjcx.FyBh, out var newFl))
            {
                //从另一个地方获取费率
                model.Fl = newFl;
            }

            // A row is added even when no new rate was found for it.
            lstDjzc.Add(fzModel);
        }
    }

    public virtual void DeleteList(IDezcBaseFunctions dezcBaseFunctions, int ysId, int[] dezcIdList,
        out List<ZaoJia_GC_Dezc> realDeleteList)
    {
        // realDeleteList is set to an empty list first, so the caller gets a non-null list even
        // when dezcBaseFunctions is null.
        realDeleteList = new List<ZaoJia_GC_Dezc>();
        dezcBaseFunctions?.DeleteListCommon(ysId,dezcIdList, ref realDeleteList);
    }

    /// <summary>
   ///  子类需要在此方法实现对特殊的定额项目删除控制
   /// </summary>
   /// <param name="func"></param>
   /// <param name="gc"></param>
   /// <param name="listZhysDeZc"></param>
   /// <param name="lstDeleteDeZc"></param>
    public virtual void DeleteDeZcList(object func, ZaoJia_GcBase gc, IList<ZaoJia_GC_Dezc> listZhysDeZc, IList<ZaoJia_GC_Dezc> lstDeleteDeZc)
    {
        // This base version ignores func and removes every row listed in lstDeleteDeZc from
        // listZhysDeZc.
        if(gc == null || listZhysDeZc == null || lstDeleteDeZc == null)
            return;
    

        listZhysDeZc.RemoveRange(lstDeleteDeZc);
    }

    /// <summary>
        /// 子类需要重写定额换算及定额相应项目价格避免受基价影响
        /// </summary>
        /// <param name="dezcView"></param>
        /// <param name="gc"></param>
        /// <param name="ysId"></param>
        /// <param name="cslb"></param>
        /// <param name="dezcId"></param>
        /// <param name="dezcIdList"></param>
        /// <param name="lstDezcMx"></param>
        public virtual object ReplaceDezcMx(object dezcView, ZaoJia_GcBase gc, int ysId, byte cslb, int dezcId, int[] dezcIdList, IList<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>> lstDezcMx,
       decimal dwhsxs)
    {
        try
        {
            // The call is chosen by the runtime type of dezcView, and the decorator form does not
            // receive gc or dwhsxs. Any other type falls through and returns null.
            switch (dezcView)
            {
                case DezcView view:
                    return view.ReplaceDezcMxCommon(gc, ysId, cslb, dezcId,dezcIdList, lstDezcMx,dwhsxs);
                case Dezc_HuanSuan_Decorator decorator:
                    return decorator.ReplaceDezcMxCommon(ysId, cslb, dezcId, dezcIdList, lstDezcMx);
            }
        }
        catch
        {
            // ignored
        }

        // Null is returned both when the type is not matched and when either call throws.
        return null;
    }
        
        /// <summary>
        /// 子类需要在此方法实现对特殊的人材机换算
        /// </summary>
        /// <param name="func"></param>
        /// <param name="gc"></param>
        /// <param name="dezcRcj"></param>
        /// <param name="lstDezcMx"></param>
        /// <param name="args"></param>
    public virtual void AddDezcRcjReplaceHs(object func, ZaoJia_GcBase gc, object dezcRcj, IList<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>> lstDezcMx, object args)
    {
        if(gc == null ||  lstDezcMx == null)
            return;

        // Nothing happens unless func implements IGcFunctions_STD.
        if (func is IGcFunctions_STD gcFunc)
        {
            ZaoJia_GC_Dezc dezc = null;
            ZaoJia_Rcj rcj = null;
            switch (dezcRcj)
            {
                // An index pair is resolved through the Dezc indexer of gcFunc, while a ready
                // tuple is used as it is. Any other value leaves dezc and rcj null.
                case Tuple<int, int> index:
                {
                    var tmp = gcFunc.Dezc[index.Item1, index.Item2];
                    dezc = tmp.Item1;
                    rcj = tmp.Item2;
                    break;
                }
                case Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj> dezcAndRcj:
                    dezc = dezcAndRcj.Item1;
                    rcj = dezcAndRcj.Item2;
                    break;
            }

            // Only the first entry of lstDezcMx is used as the replacement. An empty list passes
            // nulls to RcjHs.
            var replace = lstDezcMx.FirstOrDefault();
            gcFunc.HuanSuan.RcjHs(dezc, rcj, replace?.Item1, replace?.Item2);
        }
    }

    public virtual void AfterCopyDezc(ZaoJia_GcBase gc, Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj> copyTuple)
    {
        
    }
    
    /// <summary>
    /// 换算重做
    /// </summary>
    /// <param name="absHuanSuanXxView"></param>
    /// <param name="gc"></param>
    /// <param name="hs"></param>
    /// <param name="dezc"></param>
    /// <param name="rcj"></param>
    /// <returns></returns>
    public virtual bool Redo(object absHuanSuanXxView, ZaoJia_GcBase gc, ZaoJia_GC_HuanSuan hs, ZaoJia_GC_Dezc dezc, ZaoJia_Rcj rcj)
    {
        //换算要覆盖掉 各个项目对应的税率等字段
        //如果相应子模块有相应的做法, 要复写该方法
        return true;
    }

    public string GetQtxmTree(ZaoJia_GcBase curGc)
    {
        // curGc is not used, and the path is always the QtxmJssh.xml file under the Config folder
        // of DirHelper.DataDir.
        return Path.Combine(DirHelper.DataDir, "Config", "QtxmJssh.xml");
    }

    public Dictionary<string, List<QtxmFlag>> GetQtxmXmlb()
    {
        // This returns the shared global settings object itself, so changes to it are seen by
        // every caller.
        return GlobalZaoJia.gSet.Ztb.QtxmBj;
    }
    public virtual void GetDefaultZlje(ZaoJia_GcBase gc, ZaoJia_GC_Zlje zlje)
    {
        //添加默认值  费率默认100%
        zlje.Fl = 100;
        // The rate is set on the row and on the object that GetJsCommon returns, so both start at
        // 100.
        zlje.GetJsCommon().Fl = 100;
    }

    public virtual void GetDefaultZcbfwf(ZaoJia_GcBase gc, ZaoJia_GC_Zcbfwf Zcbfwf)
    {
        //添加默认值  费率默认100%
        Zcbfwf.Fl = 100;
        // As with Zlje, both the row and its GetJsCommon object get a rate of 100.
        Zcbfwf.GetJsCommon().Fl = 100;
    }

    public virtual void GetDefaultQtxm(ZaoJia_GcBase gc, ZaoJia_GC_Qtxm qtxm)
    {
    }

    public virtual void GetDefaultZygczgj(ZaoJia_GcBase gc, ZaoJia_GC_Zygczg zygczg)
    {
        //当前费率需要手动输入。
    }

    public virtual void GetDefaultJrg(ZaoJia_GcBase gc, ZaoJia_GC_Jrg jrg)
    {
        //当前费率需要手动输入。
    }

    public virtual void GetDefaultSpxcqz(ZaoJia_GcBase gc, ZaoJia_GC_Spxcqz spxcqz)
    {
        //当前费率需要手动输入。
    }

    public virtual void JudgeDel<T>(string gcGuid, bool IsDqfHb, ref Func<T, bool> _JudgeRemove)
    {
        // The delegate is replaced only when the project is a Ht project, and IsDqfHb chooses the
        // variant. Otherwise the caller's delegate is left unchanged.
        if (ComStd.Gc(gcGuid)?.IsHt() == true)
        {
            if (IsDqfHb)
            {
                _JudgeRemove = JudgeRemove_Dqf;
            }
            else
            {
                _JudgeRemove = JudgeRemove;
            }
        }
    }

    public virtual bool JudgeDel<T>(ZaoJia_GcBase gc, T Qtxm, bool IsDqfHb) where T : IQtxmJe
    {
        // A null gc means the row is removable.
        if (gc == null)
            return true;
        QtxmFunctions_STD qtxmFun = QtxmFunctions_STD.GetInstance(gc.GcGuid);
        // Qtxm rows are judged only by IsJsHtn. Every other type must be a non-fixed row with a
        // zero amount to be removed.
        if (Qtxm is ZaoJia_GC_Qtxm mx)
        {
            return mx.IsJsHtn() == false;
        }

        return qtxmFun.IsFixedRow(Qtxm, IsDqfHb) == false &&
               Qtxm.GetQtxmJe() == decimal.Zero;
    }

    /// <summary>
    /// 需要删除其它合计的话子类重写此方法
    /// </summary>
    /// <param name="Qtxm"></param>
    /// <returns></returns>
    public virtual bool JudgeRemoveOther<T>(T Qtxm)
    {
        // By default any type not matched in JudgeRemove is removed.
        return true;
    }
    //返回判定结果，需要删除返回true
    public virtual bool JudgeRemove<T>(T Qtxm)
    {
        // The checks are tried in order and the first matching type decides the result. For
        // example, a Jrg row with Xmlb 2 and Hj 0 returns true, but with Xmlb 4 it returns false
        // and never reaches JudgeRemoveOther.
        if (Qtxm is ZaoJia_GC_Qtxm qtxm)
        {
            return qtxm.IsJsHtn() == false;
        }

        if (Qtxm is ZaoJia_GC_Zlje zlje)
        {
            // Zlje rows are removed only when Cch is 1 or 2 and Je is zero.
            return (zlje.Cch == 1 || zlje.Cch == 2) && zlje.Je == decimal.Zero;
        }

        if (Qtxm is ZaoJia_GC_Zygczg Zygczg)
        {
            return Zygczg.Cch != 0 && Zygczg.Je == decimal.Zero;
        }

        if (Qtxm is ZaoJia_GC_Jrg Jrg)
        {
            // Jrg rows use Xmlb 1 to 3 and test Hj, unlike the Cch and Je tests used for the other
            // types.
            return (new int[]{ 1, 2, 3}).Contains(Jrg.Xmlb) && Jrg.Hj == decimal.Zero;
        }

        if (Qtxm is ZaoJia_GC_Zcbfwf Zcbfwf)
        {
            return Zcbfwf.Cch != 0 && Zcbfwf.Je == decimal.Zero;
        }

        if (Qtxm is ZaoJia_GC_Spxcqz spxcqz)
        {
            return spxcqz.Cch != 0 && spxcqz.Hj == decimal.Zero;
        }
        return JudgeRemoveOther(Qtxm);
    }

    //返回判定结果，需要删除返回true
    public virtual bool JudgeRemoveOther_Dqf<T>(T Qtxm)
    {
        // The Dqf fallback also removes unmatched types by default.
        return true;
    }
}
