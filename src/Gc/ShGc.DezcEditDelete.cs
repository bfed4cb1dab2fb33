/*
 * Overrides for the audit project type that relink Dezc items to their Rcj record when the record
 * is replaced, and that turn deletions of items carrying audit data into zero-quantity edits
 * instead of removals. DezcRcjEditEndedInvoke looks up the previous record in the project's Dwgc
 * summary list and then calls SetNewRcjBh, which rewrites each item's SsRcjId link. DeleteList and
 * DeleteDeZcList split a deletion set into two groups: items without audit data are really
 * removed, and the rest are kept and have top-level quantities set to 0. Every field change is
 * reported through ChangeFactory.OnChanging with its old and new value. DeleteList also writes
 * huansuan records when the functions object is the Dezc_HuanSuan_Decorator.
 */
using Alvorio.NetCore.Factory;
using static Alvorio.NetCore.Factory.GlobalData;
using Alvorio.NetCore.Factory.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Backup;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc;

/// <summary>
/// 审计汇总的造价工程方法实现
/// </summary>
public partial class ShGc : JsshGc, IShFun
{
    /// <summary>
    /// 为导入的定额子目设置上部结构
    /// </summary>
    /// <param name="gc">Gc.</param>
    /// <param name="listAllDezcs">List all dezcs.</param>
    /// <param name="listDeZcs">List de zcs.</param>
    /// <param name="oldRcj">Old rcj.</param>
    /// <param name="newRcj">New rcj.</param>
    /// <param name="isAllDeZc">If is all de zc.</param>
    /// <param name="isSetBh">If is set bh.</param>
    public override ZaoJia_Rcj SetNewRcjBh(ZaoJia_GcBase gc, IList<ZaoJia_GC_Dezc> listAllDezcs, IList<ZaoJia_GC_Dezc> listDeZcs, ZaoJia_Rcj oldRcj, ZaoJia_Rcj newRcj,
        bool isAllDeZc, bool isSetBh)
    {
        // The catch swallows any exception and returns newRcj as passed, so callers always get a
        // record back; links already rewritten before the exception stay rewritten.
        try
        {
            // Any missing input skips all relinking and returns newRcj unchanged.
            if (gc == null || listDeZcs == null || oldRcj == null || newRcj == null)
            {
                return newRcj;
            }

            var gcStd = CommonFunctions_STD.GetInstance().GetGcFunctions(gc);

            if (listDeZcs != null && listDeZcs.Count > 0)
            {
                //先处理隶属关系
                var lsRcj = isAllDeZc ? newRcj :
                    isSetBh ? gcStd.Rcj.SetNewRcjBh(newRcj, true) : newRcj;
                if (isAllDeZc && lsRcj != null && lsRcj.Id != newRcj.Id)
                {
                    if (!IsHasSsData(gc, lsRcj))
                    {
                        JsshRcjApi.CloneRcjDataByGcCommon(gc, lsRcj, lsRcj.GetSsCommon(), newRcj,
                            newRcj.GetSsCommon(), "Ss");
                        if (newRcj.GetBackup().DataDictionary?.Count > 0)
                        {
                            foreach (var item in newRcj.GetBackup().DataDictionary)
                            {
                                if (item.Key != null && item.Key.Contains(gc.GId) && item.Key.Contains("Ss|RCJBACKUP|"))
                                {
                                    lsRcj.GetBackup().DataDictionary[item.Key] = item.Value.DeepCopyWithSerialize();
                                }
                            }
                        }
                    }

                    newRcj = lsRcj;
                    //Dwgc修改后直接跳出本方法
                    if (newRcj.GetJsshDwgcCommon(gc).IsUse)
                    {
                        return lsRcj;
                    }
                }
            }

            //处理定额与上部结构的隶属关系
            if (isAllDeZc)
            {
                //当选择了导入全部定额时
                //那么当前sh rcj的关联，必须为以前关联相同当前rcj的构造物
                var list = listAllDezcs.Where(o => oldRcj.Id == o.GetSsCommon().SsRcjId).ToList();
                // The list holds every item in listAllDezcs linked to oldRcj through SsRcjId. For
                // example, three items linked to id 7 with newRcj id 9 all move to 9, and each
                // move produces its own change record.
                if (list.Count > 0)
                {
                    foreach (var dezc in list)
                    {
                        //如果关联的是以前的rcj，那么修改为下一页选择的新的rcj
                        var hsDzChsCommon = dezc.GetSsCommon();
                        if (hsDzChsCommon != null)
                        {
                            // The old id is kept so OnChanging receives both values; it is raised
                            // after the assignment, so handlers see the new id already set.
                            var odlId = hsDzChsCommon.SsRcjId;
                            hsDzChsCommon.SsRcjId = newRcj.Id;
                            ChangeFactory.OnChanging(gc, dezc, DezcJsshExtension.GetSsCommonProperty(nameof(DezcShCommon.SsRcjId)), odlId,
                                hsDzChsCommon.SsRcjId);
                        }
                    }
                }
            }
            else
            {
                //当选择的不是导入全部定额时
                //针对新的上部结构,那么只能是选择了单个，选择了单个定额的关联
                //了解到的情景是审计里批量导入1和1-1，将1分解了 1和1-1
                //因此就不能全部选择1-1，而应是选择1，那么关联就只能是下一页选择的除DWGC的上部结构
                if (newRcj.Id != oldRcj.Id)
                {
                    //在gc清单集合中删除当前的jsshRCJ
                    var jsshExpand = newRcj.GetSsCommon();
                    // Only a replacement record found in the project's Dwgc summary list is
                    // touched, and its entry for this project's GId is dropped from
                    // DwgcRcjDictionary.
                    if (jsshExpand != null && gc.GetJsshDwgcRcjhzMxList().FirstOrDefault(o => o.Id == newRcj.Id) != null)
                    {
                        jsshExpand.DwgcRcjDictionary?.Remove(gc.GId);
                        //只有非DWGC的上部结构需要处理关联
                        if (!gc.IsDbSh() && listDeZcs.Count > 0)
                        {
                            // Relinking runs only when the project is not DbSh, and it visits the
                            // selected items rather than listAllDezcs.
                            foreach (var dezc in listDeZcs)
                            {
                                //如果是以DWGC以外的新上部结构导入清单集合中的，那么默认关联没有上部结构的构造物
                                var dezcJsshExpand = dezc.GetSsCommon();
                                if (dezcJsshExpand != null)
                                {
                                    //必须是审计汇总构造物
                                    if (dezc.GetShExpand().IsJsData)
                                    {
                                        var oldRcjId = dezcJsshExpand.SsRcjId;
                                        // Only unlinked items (SsRcjId 0) with IsJsData set are
                                        // linked, and they receive oldRcj's id, not newRcj's.
                                        // Items already linked to any record keep their link.
                                        if (oldRcjId == 0)
                                        {
                                            dezcJsshExpand.SsRcjId = oldRcj.Id;
                                            ChangeFactory.OnChanging(gc, dezc,
                                                DezcJsshExtension.GetSsCommonProperty(nameof(DezcShCommon.SsRcjId)),
                                                oldRcjId,
                                                dezcJsshExpand.SsRcjId);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return newRcj;
        }
        catch (Exception ex)
        {
            return newRcj;
        }
    }

    /// <summary>
    /// 处理定额的删除事件(重写)
    /// </summary>
    /// <param name="gc">Gc.</param>
    /// <param name="listAllDezcs">List all dezcs.</param>
    /// <param name="listDeZcS">List de z c.</param>
    /// <param name="oldShRcjId">Old sh rcj identifier.</param>
    /// <param name="newRcj">New rcj.</param>
    public override ZaoJia_Rcj DezcRcjEditEndedInvoke(ZaoJia_GcBase gc, IList<ZaoJia_GC_Dezc> listAllDezcs,
        IList<ZaoJia_GC_Dezc> listDeZcS, int oldShRcjId, ZaoJia_Rcj newRcj)
    {
        try
        {
            // All inputs must be present and oldShRcjId must be positive; otherwise nothing is
            // relinked.
            if (gc == null || listDeZcS == null || oldShRcjId <= 0 || newRcj == null || listAllDezcs == null)
            {
                return newRcj;
            }

            // isSetBh is true when every item is selected, for example 4 of 4; with 3 of 4 it is
            // false. It is passed as SetNewRcjBh's isAllDeZc argument, while that method's own
            // isSetBh is always false from here.
            var isSetBh = listAllDezcs?.Count == listDeZcS.Count;
            //1，先找到老的上部结构,如果没有找到 直接for退出
            //判断是否为审计汇总生成的数据
            var oldRcj = gc.GetJsshDwgcRcjhzMxList().FirstOrDefault(o => o.Id == oldShRcjId);
            // An old id that is absent from the Dwgc summary list leaves all links unchanged.
            if (oldRcj == null)
            {
                return newRcj;
            }

            return SetNewRcjBh(gc, listAllDezcs, listDeZcS, oldRcj, newRcj, isSetBh, false);
        }
        catch (Exception ex)
        {
            return newRcj;
        }
    }

    /// <summary>
    /// 是否有审计数据
    /// </summary>
    /// <returns><c>true</c>, if input surface has ss data was ised, <c>false</c> otherwise.</returns>
    /// <param name="gc">Gc.</param>
    /// <param name="rcj">Rcj.</param>
    public override bool IsHasSsData(ZaoJia_GcBase gc, ZaoJia_Rcj rcj)
    {
        // Inverts the record's IsHasNoSsData, evaluated with this project's GId and DbSh flag.
        return !rcj.IsHasNoSsData(gc.GId, gc.IsDbSh());
    }

    /// <summary>
    /// 删除多个构造物
    /// </summary>
    /// <param name="dezcBaseFunctions">Dezc base functions.</param>
    /// <param name="ysId">原书MXID</param>
    /// <param name="dezcIdList">default</param>
    public override void DeleteList(IDezcBaseFunctions dezcBaseFunctions, int ysId, int[] dezcIdList, out List<ZaoJia_GC_Dezc> realDeleteList)
    {
        // realDeleteList is assigned first so it is an empty list on every early return and when
        // the functions object matches neither branch.
        realDeleteList = new List<ZaoJia_GC_Dezc>();
        //这是审计实现
        var gc = dezcBaseFunctions.CurrentGc;
        ListEx<ZaoJia_GC_Dezc> ysDezcList = null;
        // Nothing happens unless ids are given and the project holds a non-empty Dezc list under
        // ysId.
        if (dezcIdList != null && dezcIdList.Length > 0 &&
            gc?.TryGetDezcListByYsid(ysId, out ysDezcList) == true && ysDezcList?.Count > 0)
        {
            //构造物函算功能的影响
            if (dezcBaseFunctions is Dezc_HuanSuan_Decorator hsDz)
            {
                // The selected items and their quantities are captured before deletion so the
                // quantity from before DeleteListCommon can be written into the huansuan record.
                var childrenList = ysDezcList.Where(o => dezcIdList.Contains(o.Id)).ToList();
                var dezcSlDictionary = childrenList.Select(o => (o.Id, o.Sl)).ToList();
                hsDz.DeleteListCommon(ysId, dezcIdList, out realDeleteList);
                // Re-querying after the deletion and then removing realDeleteList leaves only the
                // selected items that DeleteListCommon kept.
                childrenList = ysDezcList.Where(o => dezcIdList.Contains(o.Id)).ToList();
                childrenList.RemoveRange(realDeleteList);
                // When every selected item was really deleted, no huansuan records are written.
                if (childrenList.Count <= 0)
                {
                    return;
                }

                //函算关系解除
                var rcjList = gc.GetXmRcjList();
                foreach (var dezc in childrenList)
                {
                    var tdezcRcj = rcjList.FirstOrDefault(o => o.Id == dezc.RcjId);
                    // A kept item whose Rcj is missing from the project's list ends the whole
                    // method, so any later kept items get no huansuan records.
                    if (tdezcRcj == null)
                    {
                        return;
                    }

                    var slOld = dezcSlDictionary.FirstOrDefault(o => o.Item1 == dezc.Id).Item2;
                    var huansuanRcjTitle = "删除：" + hsDz._hsFunc.GetHuanSuanRcjTitle(dezc, tdezcRcj);
                    // The parent huansuan record logs the Sl change from the captured value to the
                    // current one, with its title prefixed by 删除：.
                    var data = hsDz._hsFunc.EditDezc(dezc, tdezcRcj, nameof(ZaoJia_GC_Dezc.Sl), slOld, dezc.Sl);
                    data.HuansuanSm = huansuanRcjTitle;
                    // Each item returned by Descendants(true) is marked D in DbShState. A separate
                    // huansuan record for that change is attached to the parent record's ListGlHs,
                    // which is created on first use.
                    foreach (var dezcChild in dezc.Descendants(true))
                    {
                        //先修改状态为删除
                        var lastCz = dezcChild.GetShExpand().DbShState;
                        ChangeFactory.OnChanging(gc, dezcChild,
                            DezcJsshExtension.GetShExpandProperty(nameof(DezcShExpand.DbShState)),
                            lastCz, EnumDbShState.D);
                        //删除函算信息
                        var dhHuansuan = hsDz._hsFunc.CreateModelInstance(true);
                        var tdezcChildRcj = rcjList.FirstOrDefault(o => o.Id == dezcChild.RcjId);
                        hsDz._hsFunc.EditDezc(dhHuansuan, dezcChild, tdezcChildRcj, DezcJsshExtension.GetShExpandProperty(nameof(DezcShExpand.DbShState)),
                            lastCz, EnumDbShState.D);
                        //把删除的函算信息记录到父函算里面
                        data.ListGlHs ??= new List<ZaoJia_GC_HuanSuan>();
                        data.ListGlHs.Add(dhHuansuan);
                    }
                }
            }
            else if (dezcBaseFunctions is DezcFunctions_STD)
            {
                //标准api定额函算的函算影响，这是审计特有的，其他项目不做
                var childrenList = ysDezcList.Where(o => dezcIdList.Contains(o.Id)).ToList();
                // Only selected items with no audit data are passed to DeleteListCommon, so items
                // with audit data are never in realDeleteList here.
                var noSsDataDezcList = childrenList.Where(o => o.IsHasNoSsData()).ToList();
                ((DezcFunctions_STD)dezcBaseFunctions).DeleteListCommon(ysId, noSsDataDezcList?.Select(o => o.Id).ToArray(),
                    out realDeleteList);
                childrenList.RemoveRange(realDeleteList);
                // Of the kept items, only those without a parent get Sl set to 0 with the change
                // reported; child items keep their quantity. For example, a top-level item with Sl
                // 12 becomes 0, and OnChanging receives 12 and 0.
                if (childrenList.Count > 0)
                {
                    foreach (var o in childrenList)
                    {
                        if (o.Parent == null)
                        {
                            var slOld = o.Sl;
                            //设置其工程量为0
                            o.Sl = 0;
                            ChangeFactory.OnChanging(gc, o, nameof(ZaoJia_GC_Dezc.Sl), slOld,o.Sl);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// 删除主要审计的定额
    /// </summary>
    /// <param name="func">Func.</param>
    /// <param name="gc">工程</param>
    /// <param name="listZhysDeZc">附加的定额集合</param>
    /// <param name="lstDeleteDeZc">被删除的定额集合</param>
    public override void DeleteDeZcList(object func, ZaoJia_GcBase gc, IList<ZaoJia_GC_Dezc> listZhysDeZc,
        IList<ZaoJia_GC_Dezc> lstDeleteDeZc)
    {
        // A null argument skips everything, and an empty lstDeleteDeZc also changes nothing.
        if (gc == null || listZhysDeZc == null || lstDeleteDeZc == null)
        {
            return;
        }

        if (lstDeleteDeZc.Count > 0)
        {
            foreach (var item in lstDeleteDeZc)
            {
                // Items without audit data are removed from listZhysDeZc. This happens while
                // lstDeleteDeZc is being iterated, so the two must be separate lists.
                if (item.IsHasNoSsData())
                {
                    listZhysDeZc.Remove(item);
                    continue;
                }

                // Items with audit data stay in listZhysDeZc. Top-level ones are zeroed in the
                // same way as DeleteList's standard branch, and nested ones are left as they are.
                if (item.Parent == null)
                {
                    var slOld = item.Sl;
                    //设置其工程量为0
                    item.Sl = 0;
                    ChangeFactory.OnChanging(gc, item, nameof(ZaoJia_GC_Dezc.Sl), slOld, item.Sl);
                }
            }
        }
    }
}
