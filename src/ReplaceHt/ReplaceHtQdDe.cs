/*
 * Replaces a budget item (清单) or quota (定额) in the current budget project with one taken from a
 * source project, changing only the audit-side data. ReplaceQd and ReplaceDe share one sequence:
 * cut the direct GclId/GldeId links, copy the audit data, delete the old quota sub-items and their
 * material references, copy the incoming children and sub-items, and scale quantities by the ratio
 * of current to incoming quantity. The same link cut runs again at the end. ReplaceZhys does the
 * subtree part: it deletes the current descendants, turns them back into audit-backup data,
 * inserts the copied ones and runs the match rules between old and new. Material reference counts
 * are kept in each ZaoJia_Rcj.DicRefSl, keyed by the project GId. Deletion lowers them through
 * RemoveDezcResetRcjSl, and the copy callback SetDezcRcjData raises them.
 */
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.ModelExtension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.ReplaceHt;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand.Options;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.PropertyInject;
using System;
using System.Collections.Generic;
using System.Linq;
using static Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension.GcExtension;
using static Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension.DezcJsshExtension;
using static Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension.RcjJsshExtension;
using static Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension.ZhysJsshExtension;
using DbShState = Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.EnumDbShState;
using CommonHelpers = Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.ModelExtension.CommonHelpers;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.ReplaceHt;

/// <summary>
/// 合同清单、定额替换实现。
/// </summary>
public class ReplaceHtQdDe : IReplaceHtQdDe
{
    /// <summary>
    /// Backing fields for the lazily created helpers below; each is filled on first access through
    /// its property and reused after that.
    /// </summary>
    private DwgcDataYsToShHelpers? _ysToShHelpers;
    private CommonFunctions_STD? _commonFunctionsStd;
    private YssFunctions_STD? _yssFunctionsStd;
    private IJsshYss? _jsshYssApi;

    /// <summary>
    /// 添加预算数据至审计单位。
    /// </summary>
    protected DwgcDataYsToShHelpers YsToShHelpers =>
        _ysToShHelpers ??= SingletonHelper.GetSingle<DwgcDataYsToShHelpers>();

    /// <summary>
    /// 公共函数。
    /// </summary>
    protected CommonFunctions_STD CommonFunctionsStd =>
        _commonFunctionsStd ??= CommonFunctions_STD.GetInstance();

    /// <summary>
    /// 预算书功能_标准(已存在则不再创建)。
    /// </summary>
    protected YssFunctions_STD YssFunctionsStd =>
        _yssFunctionsStd ??= YssFunctions_STD.GetInstance();

    /// <summary>
    /// 工程预算书_概算、预算相关外部API对象(已存在则不再创建)。
    /// </summary>
    protected virtual IJsshYss JsshYssApi =>
        _jsshYssApi ??= SingletonHelper.GetSingle<IJsshYss>();

    /// <summary>
    /// 替换分部分项数据。
    /// </summary>
    /// <param name="htGc">换入实例预算项目</param>
    /// <param name="htQd">换入预算数据</param>
    /// <param name="currentGc">当前预算项目</param>
    /// <param name="currentQd">当前清单书数据</param>
    /// <param name="isOnlyReplaceZj">是否仅替换造价字段。</param>
    public void ReplaceQd(ZaoJia_GcBase htGc, ZaoJia_GC_Zhys htQd, ZaoJia_GcBase currentGc, ZaoJia_GC_Zhys currentQd, bool isOnlyReplaceZj)
    {
        // 切断当前预算项目与当前清单项目下的工料机的GclId、GldeId的直属关系。
        if (currentGc != htGc)
            CommonHelpers.BreakGcGldeId(currentGc, currentQd);

        // When only cost fields are replaced, the audit copy and name/Id/flag restoration are
        // skipped, but quantity scaling, subtree replacement and measure insertion still run.
        if (!isOnlyReplaceZj)
        {
            // 9.8支持规则中添加相应清单，被替换的清单是预算的清单，需要保留清单名称、Id、Flag
            var currentQdName = currentQd.GetShCommon().GlQdMc;
            // These values are read before CopyQdData because the copy overwrites the shared audit
            // object; they are written back right after it.
            var currentQdId = currentQd.GetShCommon().GlQdId;
            var currentQdFlag = currentQd.GetShCommon().GlQdFlag;
            var currentQdJsType = currentQd.GetShCommon().JsType;
            var currentQdIsBreakHjRelation = currentQd.GetShCommon().IsBreakHjRelation;
            var currentMemoryHj = currentQd.GetShCommon().MemoryHj;

            // 只复制审计数据。
            YsToShHelpers.CopyQdData(htGc, htQd, currentGc, currentQd, JsDataToShOptions.ShOnly);
            // JsType is always restored. The hj-relation flag and memorised hj come back only for
            // a type-2 item that passes IsDjcs and has ZhysLb 1; otherwise they keep the copied
            // values.
            currentQd.GetShCommon().JsType = currentQdJsType;
            if (currentQdJsType == 2)
            {
                if (currentQd.IsDjcs() && currentQd.ZhysLb == 1)
                {
                    currentQd.GetShCommon().IsBreakHjRelation = currentQdIsBreakHjRelation;
                    currentQd.GetShCommon().MemoryHj = currentMemoryHj;
                }
            }
            // Name, Id and flag are restored after the copy, so the current item keeps its own
            // identity while taking the incoming audit data.
            currentQd.GetShCommon().GlQdMc = currentQdName;
            currentQd.GetShCommon().GlQdId = currentQdId;
            currentQd.GetShCommon().GlQdFlag = currentQdFlag;

            // 添加审计数据后，时间戳会被写入联动类中替换掉，这里将最新的时间戳写回原始类中
            if (currentQd.GetShExpand().GetCurrentDbShState() == DbShState.Insert)
            {
                // A record still marked Insert after the copy already exists in storage, so it is
                // switched to Update; other states are left as they are.
                currentQd.GetShExpand().SetCurrentDbShState(DbShState.Update);
            }
        }

        // Ratio of the current audited quantity to the incoming budget quantity, used to scale the
        // copied children. Example: current Sl 25 and incoming Yssl 10 give 2.5. A zero Yssl gives
        // 1, which avoids a division by zero and keeps quantities unchanged.
        var slBl = htQd.Yssl == 0M ? 1M : currentQd.GetShCommon().Sl / htQd.Yssl;

        // 按工程量比例替换下级分部分项。
        ReplaceZhys(htGc, htQd, currentGc, currentQd, slBl);

        // 插入换入项的措施项目数据。
        CopyJjcxHelpers.InsertJjcx(htGc, currentGc, currentQd.Children.OfType<ZaoJia_GC_Zhys>().Select(o => o.Qfid));

        // 切断当前预算项目与当前清单项目下的工料机的GclId、GldeId的直属关系。（再一次）
        if (currentGc != htGc)
            CommonHelpers.BreakGcGldeId(currentGc, currentQd);
    }

    /// <summary>
    /// 替换定额数据。
    /// </summary>
    /// <param name="htGc">换入预算项目</param>
    /// <param name="htDe">换入定额数据</param>
    /// <param name="currentGc">当前预算项目</param>
    /// <param name="currentDe">当前定额数据</param>
    public void ReplaceDe(ZaoJia_GcBase htGc, ZaoJia_GC_Zhys htDe, ZaoJia_GcBase currentGc, ZaoJia_GC_Zhys currentDe)
    {
        // 切断当前预算项目与当前定额项目下的工料机的GclId、GldeId的直属关系。
        CommonHelpers.BreakGcGldeId(currentGc, currentDe);

        // 只复制审计数据。
        YsToShHelpers.CopyData(htGc, htDe, currentGc, currentDe, JsDataToShOptions.ShOnly);

        // 获取目标工程的人材机构造字典。
        var targetRcjDictionary = currentGc.GetXmRcjDic();

        // 获取目标工程的定额子目构造字典。
        var targetSourceDictionary = currentGc.GetDezcDic();

        // 添加审计数据后，时间戳会被写入联动类中替换掉，这里将最新的时间戳写回原始类中
        if (currentDe.GetShExpand().GetCurrentDbShState() == DbShState.Insert)
        {
            // Same Insert-to-Update switch as in ReplaceQd, done before the old sub-items are
            // deleted.
            currentDe.GetShExpand().SetCurrentDbShState(DbShState.Update);
        }

        // 删除替换定额子目，并返回被删除的定额子目列表。 当ysId不存在时返回空的集合。
        var deleteDezcList = DeleteDezcByYsId(currentGc, targetRcjDictionary, targetSourceDictionary, currentDe.Id);

        // 复制换入定额的定额子目及人材机数据。
        var copyHelpers = new CopyQdAndDeHelpers(htGc, htDe, currentGc,
            (dezc, o, n) => { SetDezcRcjData(currentGc, dezc, o, n); });

        // The callback passed to the constructor adds reference quantities to materials through
        // SetDezcRcjData as sub-items are copied.
        copyHelpers.BeginCopy();

        // With no copied sub-item list for this quota, the method returns here. Matching, quantity
        // scaling, subtree replacement, measure insertion and the second link cut are all skipped
        // on this path.
        if (!copyHelpers.TryGetAndInsertCopyDezcDictionary(copyHelpers.GetCopyQdOrDeParent(),
                currentDe.Id, out var targetDezcList))
            return;

        // The copied sub-items take the current quota's Id, because they were requested with
        // currentDe.Id above.
        InsertHtDezcList(htGc, targetRcjDictionary, targetDezcList);

        // 匹配被删除的定额子目与换入的定额子目。
        CreateReplaceHtMatchDezcHelper(targetRcjDictionary).BeginMatch(
            new ListEx<ZaoJia_GC_Dezc>(deleteDezcList.Where(o => !o.IsHasNoSsData()).ToList()), currentGc, currentDe, targetDezcList);

        // 插入换入定额子目的换算和计算式数据。
        InsertHtFzDataList(copyHelpers, currentGc, copyHelpers.GetCopyQdOrDeParent(), currentDe.Id);

        // 按上级工程量比例计算工程量
        decimal slBl;
        // The quota's own scaling ratio comes from its parents: current parent audited Sl over
        // incoming parent Yssl. If either quota has no ZaoJia_GC_Zhys parent, the ratio is 1.
        if (htDe.Parent is ZaoJia_GC_Zhys htParent
            && currentDe.Parent is ZaoJia_GC_Zhys currentParent)
        {
            // Example: incoming parent Yssl 4 and current parent Sl 6 give 1.5; an incoming Yssl
            // of 0 gives 1.
            slBl = htParent.Yssl == 0M ? 1M : currentParent.GetShCommon().Sl / htParent.Yssl;
        }
        else
        {
            slBl = 1M;
        }

        // 设置规则替换部分的工程量
        var shCommon = currentDe.GetShCommon();
        // Scales the audited quantity and rounds it to the standard number of decimal places for
        // the quota's unit. Example: Sl 4 at ratio 1.5 gives 6. Cysl is then Sl times Zhxs, and
        // Jss stores Cysl as text.
        shCommon.Sl = (shCommon.Sl * slBl).Round(YssFunctionsStd.GetGuiFanGclWs_De(currentGc, currentDe.Dw));
        shCommon.Cysl = shCommon.Sl * currentDe.Zhxs;
        shCommon.Jss = shCommon.Cysl.ToString("G0");

        // 替换下级分部分项。
        ReplaceZhys(htGc, htDe, currentGc, currentDe, slBl);

        // 调整换入的定额的子目的审查情况的字段至与当前子目一致。
        CreateReplaceHtMatchDeHelper(currentGc, GetSource(currentGc, currentDe), null, null, null).SetZcSb(currentDe);

        // 插入换入定额子目的措施项目数据。
        CopyJjcxHelpers.InsertJjcx(htGc, currentGc, new List<short> { currentDe.Qfid });

        // 切断当前预算项目与当前定额项目下的工料机的GclId、GldeId的直属关系。（再一次）
        CommonHelpers.BreakGcGldeId(currentGc, currentDe);
    }

    /// <summary>
    /// 在同一预算项目内替换定额数据。
    /// </summary>
    /// <param name="currentGc">当前预算项目</param>
    /// <param name="fromData">换入定额</param>
    /// <param name="toData">被替换的当前定额</param>
    public void ReplaceDeForSameGc(ZaoJia_GcBase currentGc, ZaoJia_GC_Zhys fromData, ZaoJia_GC_Zhys toData)
    {
        // 切断当前预算项目与当前定额项目下的工料机的GclId、GldeId的直属关系。
        CommonHelpers.BreakGcGldeId(currentGc, toData);

        // 复制换入定额的预算及审计数据
        YsToShHelpers.CopyYsData(fromData, toData);
        // The audit-side data is copied from the expand object under the "Sh" key, after the
        // budget data copy on the line above.
        toData.GetShExpand().CopyDataFromKey(fromData.GetShExpand(), "Sh");

        // 获取目标工程的人材机构造字典。
        var targetRcjDictionary = currentGc.GetXmRcjDic();

        // 获取目标工程的定额子目构造字典。
        var targetSourceDictionary = currentGc.GetDezcDic();

        // 添加审计数据后，时间戳会被写入联动类中替换掉，这里将最新的时间戳写回原始类中
        if (toData.GetShExpand().GetCurrentDbShState() == DbShState.Insert)
        {
            // Insert-to-Update switch, as in ReplaceDe.
            toData.GetShExpand().SetCurrentDbShState(DbShState.Update);
        }

        // 删除替换定额子目，并返回被删除的定额子目列表。
        var deleteDezcList = DeleteDezcByYsId(currentGc, targetRcjDictionary, targetSourceDictionary, toData.Id);

        // 复制换入定额的定额子目数据。
        var copyHelpers = new CopyQdAndDeHelpers(currentGc, fromData, currentGc);
        // No material callback is given here, so reference counts are not raised during the copy.
        // The AddDezcResetRcj loop below is the only material step for the new sub-items.
        copyHelpers.BeginCopy();

        // Returns early when no sub-items were copied for toData.Id, which skips matching, subtree
        // replacement and the final link cut.
        if (!copyHelpers.TryGetAndInsertCopyDezcDictionary(copyHelpers.GetCopyQdOrDeParent(),
                toData.Id, out var targetDezcList))
            return;

        // Unlike ReplaceDe, InsertHtDezcList is not used here, so sub-items with empty or
        // zero-quantity audit data are not filled from budget data before the rebuild.
        foreach (var dezc in targetDezcList)
        {
            // 重构定额子目引用的人材机数据
            AddDezcResetRcj(currentGc, targetRcjDictionary, dezc);
        }

        // 匹配被删除的定额子目与换入的定额子目。
        CreateReplaceHtMatchDezcHelper(targetRcjDictionary).BeginMatch(
            new ListEx<ZaoJia_GC_Dezc>(deleteDezcList.Where(o => !o.IsHasNoSsData()).ToList()), currentGc, toData, targetDezcList);

        // Same parent-based ratio as in ReplaceDe: toParent Sl over fromParent Yssl, 1 on zero
        // Yssl or when either has no parent. Here it feeds only the children; toData's own
        // quantity is not rescaled.
        decimal slBl;

        // 子目重算
        if (fromData.Parent is ZaoJia_GC_Zhys fromParent
            && toData.Parent is ZaoJia_GC_Zhys toParent)
        {
            slBl = fromParent.Yssl == 0M ? 1M : toParent.GetShCommon().Sl / fromParent.Yssl;
        }
        else
        {
            slBl = 1M;
        }

        // Source and target project are the same object here, so ReplaceZhys copies within one
        // budget.
        ReplaceZhys(currentGc, fromData, currentGc, toData, slBl);

        // 调整换入的定额的子目的审查情况的字段至与当前子目一致。
        CreateReplaceHtMatchDeHelper(currentGc, GetSource(currentGc, toData), null, null, null).SetZcSb(toData);

        // 切断当前预算项目与当前定额项目下的工料机的GclId、GldeId的直属关系。（再一次）
        CommonHelpers.BreakGcGldeId(currentGc, toData);
    }

    /// <summary>
    /// 替换分部分项数据。
    /// </summary>
    /// <param name="htGc">换入预算项目</param>
    /// <param name="htZhys">换入分部分项数据</param>
    /// <param name="currentGc">当前预算项目</param>
    /// <param name="currentZhys">当前分部分项数据</param>
    /// <param name="childSlBl">二次计算分部分项子目工程量的系数。</param>
    protected virtual void ReplaceZhys(ZaoJia_GcBase htGc, ZaoJia_GC_Zhys htZhys, ZaoJia_GcBase currentGc, ZaoJia_GC_Zhys currentZhys, decimal childSlBl)
    {
        // Nothing to replace when both sides have no children, so the lookup, delete and match
        // work is skipped.
        if (!htZhys.Children.Any() && !currentZhys.Children.Any())
            return;

        // 获取目标工程的人材机构造字典。
        var targetRcjDictionary = currentGc.GetXmRcjDic();

        // 替换换入分部分项
        var targetSource = GetSource(currentGc, currentZhys);

        // 删除当前分部分项的下级数据
        var deleteChildrenData = DeleteCurrentZhysDescendants(currentGc, targetRcjDictionary, targetSource, currentZhys);
        // Deleted items without audit data are dropped here, and the rest are restored from their
        // audit backup. Only real audit records reach the match rules.
        deleteChildrenData = ConvertDataToSs(deleteChildrenData);

        // 替换换入分部分项到当前预算中
        var deDictionary = AddHtZhysDescendants(htGc, htZhys, currentGc, targetRcjDictionary, targetSource, currentZhys);

        // 二次计算工程量
        TrimNewDeSl(currentGc, deDictionary, childSlBl);

        // Only direct children of currentZhys are passed as rule inputs: the restored old ones on
        // one side and the newly inserted ones on the other. Deeper descendants are reached
        // through the two dictionaries.
        var addSlcsData = deleteChildrenData.Keys.Select(o => o).Where(o => o.Parent == currentZhys).ToList();
        var addJhjjFylData = deDictionary.Keys.Select(o => o).Where(o => o.Parent == currentZhys).ToList();
        // 执行规则
        CreateReplaceHtMatchDeHelper(currentGc, targetSource, deleteChildrenData, deDictionary, targetRcjDictionary
            ).BeginMatch(addSlcsData, currentZhys, addJhjjFylData);

        // 重建清单级次
        currentZhys.RebuildLevelByZhysParent(targetSource);

        // 刷新未替换的子目的工程量。
        var config = currentGc.GetDefaultPropertyConfig();
        // Each budget line created while the config is active gets a ZhysPropertyInjectCore that
        // is bound to its audit-side common data.
        config.CreateZhysPropertyChangeFunc = (zhys) => new ZhysPropertyInjectCore(currentGc, zhys, zhys.GetShCommon(), true);

        // The ticket is disposed when the block ends, so the quantity edits below run only while
        // this config is applied to currentGc.
        using (var ticket = PropertyInjectHelpers.UsingPropertyInjectConfig(currentGc, config, null))
        {
            // Recomputes quantities for every descendant with ZhysLb 0 that is not marked for
            // deletion, including the ones just inserted.
            foreach (var item in currentZhys.Descendants<ZaoJia_GC_Zhys>(false)
                         .Where(o => o.ZhysLb == 0 && o.GetShExpand().DbShState != DbShState.Delete))
            {
                YssFunctionsStd.EditSl_Glde(currentGc, item, true);
            }
        }

        // 复制子目的措施项目
        CommonHelpers.TargetGcCheckAndCopyJjcx(htGc, currentGc);
    }

    /// <summary>
    /// 删除当前分部分项的所有下级分部分项及其定额子目。
    /// </summary>
    /// <param name="gc">预算项目</param>
    /// <param name="xmRcjDictionary">预算项目人材机构造字典</param>
    /// <param name="source">分部分项数据源</param>
    /// <param name="parent">当前分部分项数据</param>
    /// <returns>被删除的数据集合</returns>
    protected virtual Dictionary<ZaoJia_GC_Zhys, ListEx<ZaoJia_GC_Dezc>> DeleteCurrentZhysDescendants(ZaoJia_GcBase gc,
        Dictionary<int, ZaoJia_Rcj> xmRcjDictionary, IList<ZaoJia_GC_Zhys> source, ZaoJia_GC_Zhys parent)
    {
        // The descendants are snapshotted before Children.Clear. Once the tree link is cut,
        // Descendants would no longer find them in the flat source list.
        var deleteZhysesHashSet = new HashSet<ZaoJia_GC_Zhys>(parent.Descendants<ZaoJia_GC_Zhys>(false));
        parent.Children.Clear();

        var deleteChildrenList = new Dictionary<ZaoJia_GC_Zhys, ListEx<ZaoJia_GC_Dezc>>();
        var dezcDictionary = gc.GetDezcDic();
        // The list is walked backwards so RemoveAt does not shift entries that are still to be
        // checked.
        for (var i = source.Count - 1; i >= 0; i--)
        {
            var zhys = source[i];
            if (!deleteZhysesHashSet.Contains(zhys))
                continue;

            source.RemoveAt(i);
            // The sub-items are looked up in the project's own dezc dictionary from
            // gc.GetDezcDic(), not in a passed-in one. Each removed line maps to its deleted
            // sub-items, which is an empty list when it had none.
            deleteChildrenList[zhys] = DeleteDezcByYsId(gc, xmRcjDictionary, dezcDictionary, zhys.Id);
        }

        return deleteChildrenList;
    }

    /// <summary>
    /// 将数据转为审计数据。
    /// </summary>
    /// <param name="source">源数据</param>
    protected Dictionary<ZaoJia_GC_Zhys, ListEx<ZaoJia_GC_Dezc>> ConvertDataToSs(Dictionary<ZaoJia_GC_Zhys, ListEx<ZaoJia_GC_Dezc>> source)
    {
        var result = new Dictionary<ZaoJia_GC_Zhys, ListEx<ZaoJia_GC_Dezc>>();
        // Entries that TryConvertDataToSs rejects, those without audit data, are left out, so the
        // result can be smaller than the input.
        foreach (var (de, dezcList) in source)
        {
            if (TryConvertDataToSs(de, dezcList, out var ssDe, out var ssDezcList))
            {
                result[ssDe] = ssDezcList;
            }
        }
        return result;
    }

    /// <summary>
    /// 尝试将数据转为审计数据。
    /// </summary>
    /// <param name="de">分部分项数据</param>
    /// <param name="dezcList">定额子目构造列表</param>
    /// <param name="ssDe">已转为审计的分部分项数据</param>
    /// <param name="ssDezcList">已转为审计的定额子目构造列表</param>
    /// <returns>是否转换</returns>
    protected bool TryConvertDataToSs(ZaoJia_GC_Zhys de, ListEx<ZaoJia_GC_Dezc> dezcList,
        out ZaoJia_GC_Zhys ssDe, out ListEx<ZaoJia_GC_Dezc> ssDezcList)
    {
        // The outputs are the same references as the inputs; the conversion changes the objects in
        // place.
        ssDe = de;
        ssDezcList = dezcList;

        var shExpand = de.GetShExpand();
        // Lines without audit data are rejected and their sub-items are left untouched.
        if (de.IsHasNoSsData())
        {
            return false;
        }
        else
        {
            // The visible budget fields are overwritten from the audit backup. The state is then
            // reset to None so it is treated as unchanged, and its Sd data is cleared.
            ConvertZhysDataFromSsBackup(de);
            shExpand.DbShState = DbShState.None;
            ssDe.ClearSdData();
        }
        // The sub-item list is filtered in place, so callers holding ssDezcList see the removals.
        DezcConvertDataToSs(dezcList);

        return true;
    }

    /// <summary>
    /// 一般数据项转化审计数据。
    /// </summary>
    /// <param name="dezcList">定额子目</param>
    private void DezcConvertDataToSs(ListEx<ZaoJia_GC_Dezc> dezcList)
    {
        // Backward loop so RemoveAt keeps the remaining indices valid.
        for (var i = dezcList.Count - 1; i >= 0; i--)
        {
            var dezc = dezcList[i];
            var shExpand = dezc.GetShExpand();
            // Sub-items already marked Delete are dropped from the list instead of being
            // converted.
            if (shExpand.DbShState == DbShState.Delete)
            {
                dezcList.RemoveAt(i);
                continue;
            }
            else
            {
                shExpand.DbShState = DbShState.None;
                dezc.ClearSdData();
                // The remaining sub-items have state None, cleared Sd data, and their backup entry
                // cut from the "Ht" key to "SsHt".
                dezc.GetBackup().CutBackup("Ht", "SsHt");
            }
        }
    }

    /// <summary>
    ///  获取字段值是审计值的字段，将非审计字段替换为审计字段。
    /// </summary>
    /// <param name="zhys">当前预算中的分部分项</param>
    protected virtual void ConvertZhysDataFromSsBackup(ZaoJia_GC_Zhys zhys)
    {
        // Copies seven budget fields from the audit backup onto the line: code, name, unit,
        // features, serial, quantity and unit price.
        var data = zhys.GetSsBackup();
        zhys.Bh = data.Bh;
        zhys.Mc = data.Mc;
        zhys.Dw = data.Dw;
        zhys.Qdtz = data.Qdtz;
        zhys.Xh = data.Xh;
        zhys.Yssl = data.Yssl;
        zhys.Zhdj = data.Zhdj;
    }

    /// <summary>
    /// 将换入定额中的附属于当前定额中的子目的数据赋值到当前预算中。
    /// </summary>
    /// <param name="htGc">换入定额中的预算项目</param>
    /// <param name="htZhys">换入定额中的附属于当前定额中的子目</param>
    /// <param name="currentGc">当前定额中的预算项目</param>
    /// <param name="xmRcjDictionary">当前预算中的人材机构造</param>
    /// <param name="currentSource">分部分项数据所属的数据源引用</param>
    /// <param name="currentZhys">在当前预算中的附属于当前定额中的子目</param>
    /// <returns>新插入的分部分项及其定额子目</returns>
    protected virtual Dictionary<ZaoJia_GC_Zhys, ListEx<ZaoJia_GC_Dezc>> AddHtZhysDescendants(ZaoJia_GcBase htGc,
        ZaoJia_GC_Zhys htZhys,
        ZaoJia_GcBase currentGc,
        Dictionary<int, ZaoJia_Rcj> xmRcjDictionary,
        IList<ZaoJia_GC_Zhys> currentSource,
        ZaoJia_GC_Zhys currentZhys)
    {
        // Only copied lines that own sub-items end up in this result; lines without them are
        // inserted but skipped at the continue below.
        var deDictionary = new Dictionary<ZaoJia_GC_Zhys, ListEx<ZaoJia_GC_Dezc>>();

        // 复制换入数据，并一并生成人材机数据副本。
        var copyHelpers = new CopyQdAndDeHelpers(htGc, htZhys, currentGc,
            (dezc, o, n) => { SetDezcRcjData(currentGc, dezc, o, n); });

        copyHelpers.BeginCopy();

        var copyDeList = copyHelpers.GetCopyDeDescendantList();
        // Every copied line is inserted at the same index, just after currentZhys. Walking the
        // copy list backwards keeps its order. Example: for [A,B,C], C goes in first, then B in
        // front of it, then A, giving A,B,C.
        var insertDeIndex = currentSource.IndexOf(currentZhys) + 1;
        for (var i = copyDeList.Count - 1; i >= 0; i--)
        {
            var de = copyDeList[i];
            // Only lines whose parent is the copy root are re-attached to currentZhys; deeper
            // lines keep the parents set by the copy.
            if (de.Parent == copyHelpers.GetCopyQdOrDeParent())
            {
                currentZhys.Children.Add(de);
                de.Parent = currentZhys;
                de.ParentId = currentZhys.Id;
            }

            // Inserted before the sub-item lookup, so lines without sub-items still appear in the
            // source list.
            InsertHtDe(currentGc, currentSource, de, insertDeIndex);
            if (!copyHelpers.TryGetAndInsertCopyDezcDictionary(de, out var dezcList))
                continue;

            InsertHtDezcList(currentGc, xmRcjDictionary, dezcList);

            // 插入换入定额子目的换算和计算式数据。
            InsertHtFzDataList(copyHelpers, currentGc, de, de.Id);
            // The sub-items are stored under the copied line's own Id, because InsertHtFzDataList
            // is given de.Id.
            deDictionary[de] = dezcList;
        }

        return deDictionary;
    }

    /// <summary>
    /// 设置定额的工料机数据
    /// </summary>
    /// <param name="curGc">预算项目</param>
    /// <param name="dezc">定额子目</param>
    /// <param name="oldRcj">明确已被某定额子目引用的人材机构造数据。</param>
    /// <param name="newRcj">定额子目所引用的人材机构造数据。</param>
    private void SetDezcRcjData(ZaoJia_GcBase curGc, ZaoJia_GC_Dezc dezc, ZaoJia_Rcj? oldRcj,
        ZaoJia_Rcj? newRcj)
    {
        // 设置定额子目被引用列表
        newRcj.LstRefGId ??= new();
        // Adds the project GId to the material's reference list once; duplicates are not added.
        if (!newRcj.LstRefGId.Contains(curGc.GId))
            newRcj.LstRefGId.Add(curGc.GId);

        // 变量对象初始化
        newRcj.DicRefSl ??= new();
        var deSl = 0M;
        // When the sub-item already pointed at this same material, the quantity is added to the
        // existing tally for this project. Otherwise the tally is overwritten with this sub-item's
        // quantity alone. Example: tally 5 and Sl_De 2 give 7 in the first case and 2 in the
        // second.
        if (ReferenceEquals(oldRcj, newRcj))
        {
            newRcj.DicRefSl.TryGetValue(curGc.GId, out deSl);
            deSl += dezc.Sl_De;

            // In the shared-material case, the audit data is refilled from the budget data and the
            // material's audit state for this project is set to Delete.
            YsToShHelpers.SetData(curGc, newRcj, JsDataToShOptions.ShOnly);
            newRcj.GetCurRcjShCommon(curGc).DbShState = DbShState.Delete;
        }
        else
        {
            deSl += dezc.Sl_De;
        }

        // The tally is written for this project's GId, and mirrored into the Ht backup's DicRefSl
        // only when that backup has one.
        newRcj.DicRefSl[curGc.GId] = deSl;

        var targetDicRefSl = newRcj.GetHtBackup().DicRefSl;
        if (targetDicRefSl != null)
        {
            targetDicRefSl[curGc.GId] = deSl;
        }
    }

    /// <summary>
    /// 插入换入的定额数据至当前预算对应的定额数据列表中。
    /// </summary>
    /// <param name="currentGc">当前预算项目</param>
    /// <param name="currentSource">定额数据列表</param>
    /// <param name="de">换入的定额数据</param>
    /// <param name="insertIndex">插入位置</param>
    protected virtual void InsertHtDe(ZaoJia_GcBase currentGc, IList<ZaoJia_GC_Zhys> currentSource, ZaoJia_GC_Zhys de, int insertIndex)
    {
        currentSource.Insert(insertIndex, de);
        // A copied line with empty audit data or zero audited quantity gets its audit data filled
        // from budget data, so it does not enter the budget with nothing.
        if (de.GetShCommon().IsEmptyData || de.GetShCommon().Sl == 0M)
            YsToShHelpers.SetData(currentGc, de, JsDataToShOptions.ShOnly);
    }

    /// <summary>
    /// 插入换入的定额子目数据列表至当前预算的定额子目列表中。
    /// </summary>
    /// <param name="currentGc">当前预算项目</param>
    /// <param name="currentRcjDictionary">当前预算项目的人材机构造数据字典</param>
    /// <param name="dezcList">换入的定额子目数据列表</param>
    protected virtual void InsertHtDezcList(ZaoJia_GcBase currentGc, Dictionary<int, ZaoJia_Rcj> currentRcjDictionary, ListEx<ZaoJia_GC_Dezc> dezcList)
    {
        foreach (var dezc in dezcList)
        {
            // Same empty-or-zero fill as InsertHtDe, applied to each sub-item before its material
            // data is rebuilt.
            if (dezc.GetShCommon().IsEmptyData || dezc.GetShCommon().Sl == 0M)
                YsToShHelpers.SetData(currentGc, dezc, JsDataToShOptions.ShOnly);
            // In this class AddDezcResetRcj has an empty body, so this call has effect only when a
            // derived class overrides it.
            AddDezcResetRcj(currentGc, currentRcjDictionary, dezc);
        }
    }

    /// <summary>
    /// 重构关于人材机的数据。
    /// </summary>
    /// <param name="currentGc">当前操作工程</param>
    /// <param name="currentRcjDictionary">当前工程人材机构造</param>
    /// <param name="dezc">定额子目</param>
    protected virtual void AddDezcResetRcj(ZaoJia_GcBase currentGc, Dictionary<int, ZaoJia_Rcj> currentRcjDictionary, ZaoJia_GC_Dezc dezc)
    {

    }

    /// <summary>
    /// 插入换入的定额的换算信息及工程量计算式数据。
    /// </summary>
    /// <param name="copyHelpers">复制定额与定额子目的构造方法</param>
    /// <param name="currentGc">当前预算项目</param>
    /// <param name="newDe">新插入的定额数据</param>
    /// <param name="ysId">定额Id</param>
    protected virtual void InsertHtFzDataList(CopyQdAndDeHelpers copyHelpers, ZaoJia_GcBase currentGc, ZaoJia_GC_Zhys newDe, int ysId)
    {
        // The conversion data is inserted first and the quantity-expression data second; both are
        // keyed by ysId.
        InsertHtHsxxList(copyHelpers, currentGc, newDe, ysId);

        InsertHtJssList(copyHelpers, currentGc, newDe, ysId);
    }

    /// <summary>
    /// 插入换入的定额的换算信息数据。
    /// </summary>
    /// <param name="copyHelpers">复制定额与定额子目的构造方法</param>
    /// <param name="currentGc">当前预算项目</param>
    /// <param name="newDe">新插入的定额数据</param>
    /// <param name="ysId">定额Id</param>
    protected virtual void InsertHtHsxxList(CopyQdAndDeHelpers copyHelpers, ZaoJia_GcBase currentGc, ZaoJia_GC_Zhys newDe, int ysId)
    {
        // Returns when the copy holds no conversion list for newDe. Otherwise the list replaces
        // any entry for ysId, but only when the project has a conversion dictionary.
        if (!copyHelpers.TryGetCopyHsxxDictionary(newDe, out var htSourceList))
            return;

        var huanSuanDic = currentGc.GetHuanSuanDic();
        if (huanSuanDic != null)
        {
            huanSuanDic[ysId] = htSourceList;
        }
    }

    /// <summary>
    /// 插入换入的定额的工程量计算式数据。
    /// </summary>
    /// <param name="copyHelpers">复制定额与定额子目的构造方法</param>
    /// <param name="currentGc">当前预算项目</param>
    /// <param name="newDe">新插入的定额数据</param>
    /// <param name="ysId">定额Id</param>
    protected virtual void InsertHtJssList(CopyQdAndDeHelpers copyHelpers, ZaoJia_GcBase currentGc, ZaoJia_GC_Zhys newDe, int ysId)
    {
        // Same pattern for quantity expressions: skipped when there is nothing copied or the
        // project dictionary is null, and any existing entry for ysId is overwritten.
        if (!copyHelpers.TryGetCopyJssDictionary(newDe, out var htSourceList))
            return;

        var jiSuanDic = currentGc.GetGclJssDic();
        if (jiSuanDic != null)
        {
            jiSuanDic[ysId] = htSourceList;
        }
    }

    /// <summary>
    /// 按比例调整换入的分部分项的工程量。
    /// </summary>
    /// <param name="currentGc">当前预算项目</param>
    /// <param name="deDic">当前新替换进来的分部分项列表</param>
    /// <param name="bl">变更比例</param>
    private void TrimNewDeSl(ZaoJia_GcBase currentGc, Dictionary<ZaoJia_GC_Zhys, ListEx<ZaoJia_GC_Dezc>> deDic, decimal bl)
    {
        // Only lines that own sub-items are scaled, because deDic leaves out lines with none.
        foreach (var (de, _) in deDic)
        {
            var shCommon = de.GetShCommon();
            // Same rounding as in ReplaceDe. Example: Sl 3 at ratio 2.5 gives 7.5 before rounding
            // to the unit's decimal places. Cysl is then Sl times Zhxs, and Jss holds Cysl as
            // text.
            shCommon.Sl = (shCommon.Sl * bl).Round(YssFunctionsStd.GetGuiFanGclWs_De(currentGc, de.Dw));
            shCommon.Cysl = shCommon.Sl * de.Zhxs;
            shCommon.Jss = shCommon.Cysl.ToString("G0");
        }
    }

    /// <summary>
    /// 获取分部分项数据所属的数据源。
    /// </summary>
    /// <param name="gc">预算项目类实例</param>
    /// <param name="zhys">当前分部分项数据</param>
    /// <returns>措施项目列表或分部分项列表</returns>
    protected IList<ZaoJia_GC_Zhys> GetSource(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
    {
        // Any nonzero Cslb puts the line in the measure item list; zero puts it in the sub-item
        // list.
        if (zhys.Cslb != 0)
            return gc.GetCsxmList();

        return gc.GetFbfxList();
    }

    /// <summary>
    /// 删除定额子目，并依据定额子目的工程量重构引用数量。
    /// </summary>
    /// <param name="gc">当前预算项目</param>
    /// <param name="xmRcjDictionary">当前预算项目的人材机构造字典。</param>
    /// <param name="dezcDictionary">当前预算项目的定额子目列表集合</param>
    /// <param name="ysId">定额Id</param>
    protected ListEx<ZaoJia_GC_Dezc> DeleteDezcByYsId(ZaoJia_GcBase gc,
        Dictionary<int, ZaoJia_Rcj> xmRcjDictionary,
        DictionaryEx<int, ListEx<ZaoJia_GC_Dezc>> dezcDictionary,
        int ysId)
    {
        // The lock makes sure the remove-and-adjust sequence on the shared dictionary is not
        // interleaved with another caller using the same lock.
        lock (dezcDictionary)
        {
            // The whole sub-item list for ysId is removed; when there is none, a new empty list is
            // returned, so callers never receive null.
            dezcDictionary.Remove(ysId, out var deleteDeZcList);
            if (deleteDeZcList == null)
                return new ListEx<ZaoJia_GC_Dezc>();

            for (var i = deleteDeZcList.Count - 1; i >= 0; i--)
            {
                var dezc = deleteDeZcList[i];
                // Sub-items whose material is not in the project dictionary are dropped from the
                // returned list without any count adjustment. The rest have their quantity
                // subtracted from the material tally.
                if (!xmRcjDictionary.TryGetValue(dezc.RcjId, out var rcj))
                {
                    deleteDeZcList.RemoveAt(i);
                    continue;
                }

                RemoveDezcResetRcjSl(gc, dezc, rcj);
            }

            return deleteDeZcList;
        }
    }

    /// <summary>
    /// 删除定额子目，并依据定额子目的工程量重构引用数量。
    /// </summary>
    /// <param name="gc">当前预算项目</param>
    /// <param name="dezc">当前的定额子目数据</param>
    /// <param name="rcj">定额子目引用的人材机构造</param>
    private static void RemoveDezcResetRcjSl(ZaoJia_GcBase gc, ZaoJia_GC_Dezc dezc, ZaoJia_Rcj rcj)
    {
        var totalCurrentRcjSl = 0M;
        // Nothing changes when the material has no tally map or no entry for this project.
        if (!(rcj.DicRefSl?.TryGetValue(gc.GId, out totalCurrentRcjSl) ?? false))
            return;

        // Example: a tally of 12 and a sub-item Sl_De of 3 leave 9. The result is written back
        // even when it is zero or negative.
        totalCurrentRcjSl -= dezc.Sl_De;
        rcj.DicRefSl[gc.GId] = totalCurrentRcjSl;
    }

    /// <summary>
    /// 替换定额匹配操作类的工厂方法。
    /// </summary>
    /// <param name="shGc">审计预算项目</param>
    /// <param name="shSource">审计预算项目分部分项数据源</param>
    /// <param name="ssDictionary">审计数据被替换的分部分项</param>
    /// <param name="shDictioanry">审计预算中新替换进来的分部分项</param>
    /// <param name="xmRcjDictioanry">审计预算的人材机构造数据字典</param>
    protected virtual ReplaceHtMatchDe CreateReplaceHtMatchDeHelper(ZaoJia_GcBase shGc,
        IList<ZaoJia_GC_Zhys> shSource,
        Dictionary<ZaoJia_GC_Zhys, ListEx<ZaoJia_GC_Dezc>>? ssDictionary,
        Dictionary<ZaoJia_GC_Zhys, ListEx<ZaoJia_GC_Dezc>>? shDictioanry,
        Dictionary<int, ZaoJia_Rcj>? xmRcjDictioanry)
    {
        // The match helper receives a sub-item matcher built through
        // CreateReplaceHtMatchDezcHelper, so overriding that factory changes both kinds of
        // matching.
        return new(shGc, shSource, ssDictionary, shDictioanry, CreateReplaceHtMatchDezcHelper(xmRcjDictioanry));
    }

    /// <summary>
    /// 替换定额匹配子目操作类的工厂方法。
    /// </summary>
    /// <param name="xmRcjDictionary">审计预算的人材机构造数据字典</param>
    protected virtual ReplaceHtMatchDezc CreateReplaceHtMatchDezcHelper(
        Dictionary<int, ZaoJia_Rcj>? xmRcjDictionary)
    {
        // The dictionary may be null, as it is in the calls that pass null from ReplaceDe and
        // ReplaceDeForSameGc.
        return new(xmRcjDictionary);
    }
}
