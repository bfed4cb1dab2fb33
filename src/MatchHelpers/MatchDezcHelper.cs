/*
 * Matches ss Dezc entries against sh Dezc entries level by level and writes ss data into the sh
 * tree. The public BeginMatch starts from the root entries of both lists and pairs them by RcjId.
 * Each matched pair copies ss fields into the sh entry, then recurses into the pair's children
 * with the sh entry as parent. ss entries left unmatched are compared again with the unmatched sh
 * entries by an rcj key from CommonHelpers. Whatever still has no partner is zeroed, marked Delete
 * and inserted into the flat sh list beside its siblings. Once matching ends, sh entries not in
 * Delete or Update state are marked Add, and subclasses supply the rcj lookups and the trimming of
 * copied lists.
 */
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.MatchHelpers;

public abstract class MatchDezcHelper
{
    private CommonHelpers? _commonHelpers;
    public CommonHelpers CommonHelpers
    {
        // Resolved from SingletonHelper on first read and cached in the field, so later reads skip
        // the lookup.
        get => _commonHelpers ??= SingletonHelper.GetSingle<CommonHelpers>();
    }

    /// <summary>
    /// 根据子目获取工料机
    /// </summary>
    /// <param name="dezc">子目</param>
    /// <param name="rcj">匹配的工料机</param>
    /// <returns></returns>
    protected delegate bool GetRcjByDezcDelegate(ZaoJia_GC_Dezc dezc, out ZaoJia_Rcj? rcj);

    #region 总入口

    /// <summary>
    /// 开始匹配
    /// </summary>
    /// <param name="ssList">生成概算的清单集合</param>
    /// <param name="shGc">审核工程</param>
    /// <param name="shDe">审核工程的子目</param>
    /// <param name="shList">审核工程的清单集合</param>
    public void BeginMatch(ListEx<ZaoJia_GC_Dezc>? ssList, ZaoJia_GcBase shGc, ZaoJia_GC_Zhys shDe, ListEx<ZaoJia_GC_Dezc> shList)
    {
        // A null or empty ss list returns here before any state is touched, so SetShAddData does
        // not run and sh entries keep their states.
        if (ssList?.Any() != true) return;

        // Only root entries start the match; children are reached through the recursion in
        // SetMatchedDezc.
        Func<ZaoJia_GC_Dezc, bool> filter = o => o.Parent == null;

        List<ZaoJia_GC_Dezc> ssSource = ssList.Where(filter).ToList();
        List<ZaoJia_GC_Dezc> shSource = shList.Where(filter).ToList();

        // shList goes in whole as the flat source that unmatched ss entries are inserted into,
        // while shSource holds only the roots to match against; SetShAddData runs after the whole
        // recursion has finished.
        BeginMatch(ssSource, shGc, shDe, shList, null, shSource);
        SetShAddData(shList);
    }

    /// <summary>
    /// The state left by matching decides each entry: Delete and Update are kept, and every other
    /// state is overwritten with Add.
    /// </summary>
    private static void SetShAddData(ListEx<ZaoJia_GC_Dezc> shList)
    {
        foreach (ZaoJia_GC_Dezc dezc in shList)
        {
            DezcShExpand shExpand = dezc.GetShExpand();
            EnumDbShState state = shExpand.GetCurrentDbShState();
            if (state is EnumDbShState.Delete or EnumDbShState.Update) continue;

            shExpand.SetCurrentDbShState(EnumDbShState.Add);
        }
    }

    /// <summary>
    /// 子目匹配入口
    /// </summary>
    /// <param name="ssDezcMatchList"></param>
    /// <param name="shGc"></param>
    /// <param name="shDe"></param>
    /// <param name="shSource"></param>
    /// <param name="shMatchParent"></param>
    /// <param name="shDezcMatchList"></param>
    protected void BeginMatch(IList<ZaoJia_GC_Dezc>? ssDezcMatchList,
        ZaoJia_GcBase shGc, ZaoJia_GC_Zhys shDe,
        IList<ZaoJia_GC_Dezc> shSource, ZaoJia_GC_Dezc? shMatchParent,
        IList<ZaoJia_GC_Dezc> shDezcMatchList)
    {
        // Each recursion level stops here when the ss side has no children.
        if (ssDezcMatchList?.Any() != true) return;

        // First pass pairs ss and sh entries whose integer RcjId is equal.
        MatchResult<ZaoJia_GC_Dezc> matchResult = new MatchDataHelper<ZaoJia_GC_Dezc, int>(ssDezcMatchList,
            shDezcMatchList, o => o.GetShExpand(), o => o.RcjId).BeginMatchAndGetResult();

        SetMatchedDezc(shGc, shDe, shSource, matchResult.MatchSuccessedResult);
        // Only ss entries left unmatched trigger the second pass, and they are compared only with
        // the sh entries the first pass also left unmatched (ShAddDataResult).
        if (matchResult.ShRemoveDataResult.Any())
        {
            ReMatchDezc(matchResult.ShRemoveDataResult, shGc, shDe, shSource, shMatchParent, matchResult.ShAddDataResult);
        }
    }

    /// <summary>
    /// 拷贝子目入口
    /// </summary>
    /// <param name="gc"></param>
    /// <param name="de"></param>
    /// <param name="copyDezcList"></param>
    /// <param name="state"></param>
    public virtual void CopyDezc(ZaoJia_GcBase gc, ZaoJia_GC_Zhys de, ListEx<ZaoJia_GC_Dezc> copyDezcList, EnumDbShState state)
    {
        // For a Delete copy every entry is first marked Delete and zeroed, then handed to the
        // subclass trim.
        if (state is EnumDbShState.Delete)
        {
            TrimSsRemoveDezcList(copyDezcList);
        }

        CopyDataTrimDezcData(gc, de, copyDezcList, state);
        gc.GetDezcDic().Add(de.Id, copyDezcList);

        //重设子目的工料分析定额guid.
        ZaoJia_Project? project = gc.GetProject();
        // Without a project the GUIDs are left as they are.
        if (project != null)
        {
            copyDezcList.SetGuid(project.GcGuid, gc.GcGuid);
        }
    }

    #endregion

    #region 概算文件拷贝或概算调整重新匹配审核

    /// <summary>
    /// Second pass: both sides are paired with their rcj through the subclass lookups and matched
    /// by CommonHelpers.GetRcjMatchKey, with a non-empty Bh predicate passed to the matcher.
    /// Entries whose lookup fails are dropped before matching, so an ss entry without an rcj is
    /// neither matched nor reinserted.
    /// </summary>
    private void ReMatchDezc(IList<ZaoJia_GC_Dezc> ssList,
        ZaoJia_GcBase shGc, ZaoJia_GC_Zhys shDe,
        IList<ZaoJia_GC_Dezc> shSource, ZaoJia_GC_Dezc? shMatchParent,
        IList<ZaoJia_GC_Dezc> shList)
    {
        //这里的ssList是从概算copy下来的,所以它的父子关系是完全一致的，可以按原始的层级、顺序来匹配.
        //注:由于匹配逻辑问题,添加删除的数据结果需要设置(例如结果为(cde ab)(aedb)则需要修改为(d abe)(c)),因而在不是概算文件拷贝来的数据,需要调用该方法

        MatchResult<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>> matchResult = new MatchDataHelper<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>, string>(GetDezcAndRcjList(ssList, TryGetSsRcjByDezc),
            GetDezcAndRcjList(shList, TryGetShRcjByDezc), o => o.Item1.GetShExpand(), o => CommonHelpers.GetRcjMatchKey(o.Item2),
            o => !string.IsNullOrEmpty(o.Item2.Bh)).BeginMatchAndGetResult();

        // Tuples are unwrapped back to Dezc pairs so matches take the same SetMatchedDezc path as
        // in the first pass, including recursion into children.
        SetMatchedDezc(shGc, shDe, shSource, matchResult.MatchSuccessedResult.Select(o => (o.Item1.Item1, o.Item2.Item1)).ToList());
        // ss entries still unmatched are inserted as deleted rows among the children of
        // shMatchParent.
        SetShRemoveDezcList(shGc, shDe, shSource, shMatchParent, matchResult.ShRemoveDataResult);
    }

    /// <summary>
    /// 根据Dezc获取rcj
    /// </summary>
    /// <param name="dezcList">dezc集合</param>
    /// <param name="getRcjByDezcDelegate">根据dezc获取rcj方法</param>
    /// <returns></returns>
    protected IList<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>> GetDezcAndRcjList(IList<ZaoJia_GC_Dezc> dezcList, GetRcjByDezcDelegate getRcjByDezcDelegate)
    {
        List<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>> list = [];
        foreach (ZaoJia_GC_Dezc dezc in dezcList)
        {
            // Entries for which the delegate returns false are left out, so the result can be
            // shorter than dezcList.
            if (!getRcjByDezcDelegate(dezc, out ZaoJia_Rcj? rcj)) continue;

            list.Add(new Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>(dezc, rcj!));
        }

        return list;
    }

    #endregion

    #region 设置匹配成功的数据

    /// <summary>
    /// 设置匹配成功的数据
    /// </summary>
    /// <param name="shGc">工程</param>
    /// <param name="shDe">审核的子目</param>
    /// <param name="shSource">原始集合</param>
    /// <param name="matchedResult">匹配成功的集合</param>
    protected virtual void SetMatchedDezc(ZaoJia_GcBase shGc, ZaoJia_GC_Zhys shDe, IList<ZaoJia_GC_Dezc> shSource, IList<(ZaoJia_GC_Dezc ssDezc, ZaoJia_GC_Dezc shDezc)> matchedResult)
    {
        foreach ((ZaoJia_GC_Dezc ssDezc, ZaoJia_GC_Dezc shDezc) in matchedResult)
        {
            SetMatchedDezc(ssDezc, shGc, shDe, shSource, shDezc);
        }
    }

    /// <summary>
    /// 设置匹配成功的数据
    /// </summary>
    /// <param name="ssDezc">概算的子目</param>
    /// <param name="shGc">工程</param>
    /// <param name="shDe">审核的子目</param>
    /// <param name="shSource">原始集合</param>
    /// <param name="shDezc">匹配成功的审核子目</param>
    protected virtual void SetMatchedDezc(ZaoJia_GC_Dezc ssDezc, ZaoJia_GcBase shGc, ZaoJia_GC_Zhys shDe, IList<ZaoJia_GC_Dezc> shSource, ZaoJia_GC_Dezc shDezc)
    {
        DezcShExpand shExpand = shDezc.GetShExpand();
        shExpand.CopyDataFromKey(ssDezc.GetShExpand(), "Ss"); //这里的字段直接从概算设置,其他地方不可设置(例如:不用拷贝概算，直接在任务包直接生成)

        // Backup values under the SsHt key are copied from the ss backup into the same key on the
        // sh side.
        shExpand.GetBackup().CopyBackupFromKeys(ssDezc.GetBackup(), "SsHt", "SsHt");

        // The sh entry records the ss RcjId and its own Id as DbShSsId, and IsJsData flags it as
        // matched.
        shExpand.GetSsCommon().SsRcjId = ssDezc.RcjId;
        shExpand.GetSsCommon().DbShSsId = shDezc.Id;
        shExpand.IsJsData = true;

        List<ZaoJia_GC_Dezc> ssDezcMatchList = ssDezc.Children.OfType<ZaoJia_GC_Dezc>().ToList();
        List<ZaoJia_GC_Dezc> shDezcMatchList = shDezc.Children.OfType<ZaoJia_GC_Dezc>().ToList();
        // Children run through the same two-pass match with shDezc as parent, so unmatched ss
        // children are inserted under this sh entry.
        BeginMatch(ssDezcMatchList, shGc, shDe, shSource, shDezc, shDezcMatchList);
    }

    #endregion

    #region 设置概算文件拷贝或概算调整重新匹配审核的删除数据

    /// <summary>
    /// 设置概算文件拷贝或概算调整重新匹配审核的删除数据
    /// </summary>
    /// <param name="gc">工程</param>
    /// <param name="de">审核的子目</param>
    /// <param name="source">原始集合</param>
    /// <param name="shMatchParent">匹配概算的父节点</param>
    /// <param name="shRemoveSsDezcList">删除的数据</param>
    protected virtual void SetShRemoveDezcList(ZaoJia_GcBase gc, ZaoJia_GC_Zhys de, IList<ZaoJia_GC_Dezc> source, ZaoJia_GC_Dezc? shMatchParent, IList<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>> shRemoveSsDezcList)
    {
        // Unmatched entries are inserted in three passes for RcjLb 1, 2 and 3; entries with any
        // other RcjLb are not inserted. Each pass finds its own position, so each group goes after
        // the last existing sibling of the same RcjLb where one exists.
        List<Func<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>, bool>> funcList =
        [
            o => o.Item2.RcjLb == 1,
            o => o.Item2.RcjLb == 2,
            o => o.Item2.RcjLb == 3
        ];

        foreach (Func<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>, bool> item in funcList)
        {
            SetShRemoveDezcList(gc, de, source, shMatchParent, shRemoveSsDezcList, item);
        }
    }


    /// <summary>
    /// 设置概算文件拷贝或概算调整重新匹配审核的删除数据
    /// </summary>
    /// <param name="gc">工程</param>
    /// <param name="de">审核的子目</param>
    /// <param name="source">原始集合</param>
    /// <param name="shMatchParent">匹配审核的父节点</param>
    /// <param name="shRemoveSsDezcList">删除的数据</param>
    /// <param name="filter">过滤器</param>
    protected virtual void SetShRemoveDezcList(ZaoJia_GcBase gc, ZaoJia_GC_Zhys de, IList<ZaoJia_GC_Dezc> source, ZaoJia_GC_Dezc? shMatchParent, IList<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>> shRemoveSsDezcList, Func<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>, bool> filter)
    {
        //定位
        int index = -1;
        // Scanning backwards finds the last sibling under shMatchParent whose rcj passes the
        // filter.
        for (int i = source.Count - 1; i >= 0; i--) //倒序
        {
            ZaoJia_GC_Dezc dezc = source[i];
            if (!TryGetShRcjByDezc(dezc, out ZaoJia_Rcj? rcj)) continue;
            //不同父级跳过
            if (dezc.Parent != shMatchParent) continue;
            //不满足条件的跳过
            if (!filter(new Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>(dezc, rcj!))) continue;

            index = i;
            // Adding CountDescendants() moves the position past the rows below that sibling.
            // Example: a sibling at 4 with 2 descendants gives 6, and after the increment below
            // the insert happens at 7.
            index += dezc.CountDescendants(); //有子集的话，添加到下级下面
            break;
        }

        // With no matching sibling the rows go right after the parent; at root level with no
        // sibling, index stays -1 and the rows go to position 0.
        if (index == -1 && shMatchParent != null)
        {
            index = source.IndexOf(shMatchParent); //无同类兄弟时，添加到父级下面
        }

        // Turns the last row to follow into the insertion position.
        index++;

        //找到要新增的数据(因该集合删除是修改状态，匹配原则不变)
        List<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>> list = shRemoveSsDezcList.Where(filter).ToList();

        //倒序 避免顺序问题:(cde ab)(aedb)
        for (int i = list.Count - 1; i >= 0; i--)
        {
            // Inserting from the last entry to the first at one fixed index keeps the original
            // order: with a and b at index 5, b's subtree goes in first, then a's lands in front
            // of it.
            ZaoJia_GC_Dezc dezc = list[i].Item1;

            // The returned end index is not needed, because each earlier entry goes in front of
            // the one just inserted.
            InsertSsRemoveDezcTree(gc, de, source, index, dezc);
        }
    }

    /// <summary>
    /// Inserts dezc, then its children depth-first right after it, and returns the position after
    /// the last inserted row. Example: a with leaf children c1 and c2 at 5 gives a at 5, c1 at 6,
    /// c2 at 7 and returns 8.
    /// </summary>
    private int InsertSsRemoveDezcTree(ZaoJia_GcBase gc, ZaoJia_GC_Zhys de, IList<ZaoJia_GC_Dezc> source, int insertIndex, ZaoJia_GC_Dezc dezc)
    {
        InsertSsRemoveDezc(gc, de, source, insertIndex++, dezc);
        foreach (ZaoJia_GC_Dezc child in dezc.Children.OfType<ZaoJia_GC_Dezc>())
        {
            insertIndex = InsertSsRemoveDezcTree(gc, de, source, insertIndex, child);
        }

        return insertIndex;
    }

    /// <summary>
    /// 插入ss删除的子目
    /// </summary>
    /// <param name="gc">工程</param>
    /// <param name="de">专业</param>
    /// <param name="source">原始集合</param>
    /// <param name="insertIndex">插入的索引</param>
    /// <param name="dezc">插入的子目</param>
    protected virtual void InsertSsRemoveDezc(ZaoJia_GcBase gc, ZaoJia_GC_Zhys de, IList<ZaoJia_GC_Dezc> source, int insertIndex, ZaoJia_GC_Dezc dezc)
    {
        // Each inserted row, including every child reached by InsertSsRemoveDezcTree, is marked
        // Delete and zeroed.
        TrimSsRemoveDezc(dezc);

        gc.SetDataID(dezc);
        // SsRcjId keeps the ss RcjId, and Ysid links the row to de.
        dezc.GetSsCommon().SsRcjId = dezc.RcjId;
        dezc.Ysid = de.Id;
        source.Insert(insertIndex, dezc);
    }

    #region 清一清删除数据中的状态信息

    /// <summary>
    /// 矫正ss清单
    /// </summary>
    /// <param name="dezcList"></param>
    protected virtual void TrimSsRemoveDezcList(ListEx<ZaoJia_GC_Dezc> dezcList)
    {
        foreach (ZaoJia_GC_Dezc item in dezcList)
        {
            TrimSsRemoveDezc(item);
        }
    }

    /// <summary>
    /// 清一清删除数据中的状态信息
    /// </summary>
    /// <param name="dezc"></param>
    protected virtual void TrimSsRemoveDezc(ZaoJia_GC_Dezc dezc)
    {
        // The Delete state also keeps SetShAddData from turning the row into Add.
        dezc.GetShExpand().SetCurrentDbShState(EnumDbShState.Delete);

        dezc.Sl = decimal.Zero;
        dezc.Sl_De = decimal.Zero;
        dezc.xhj = decimal.Zero;
        // Only root rows also get Hl zeroed on their sh common data, and only when that data
        // exists.
        if (dezc.Parent == null)//根节点
        {
            DezcShCommon? shCommon = dezc.GetShCommon();
            if (shCommon != null)
            {
                dezc.Sl = decimal.Zero;
                shCommon.Hl = decimal.Zero;
            }
        }
    }

    #endregion

    #endregion

    #region 抽象方法

    /// <summary>
    /// 拷贝子目
    /// </summary>
    /// <param name="gc"></param>
    /// <param name="de"></param>
    /// <param name="dezcList"></param>
    /// <param name="state"></param>
    protected abstract void CopyDataTrimDezcData(ZaoJia_GcBase gc, ZaoJia_GC_Zhys de, IList<ZaoJia_GC_Dezc> dezcList, EnumDbShState state);

    /// <summary>
    /// 尝试获取概算子目的工料分析定额
    /// </summary>
    /// <param name="dezc">子目</param>
    /// <param name="rcj">匹配的工料机</param>
    /// <returns></returns>
    protected abstract bool TryGetSsRcjByDezc(ZaoJia_GC_Dezc dezc, out ZaoJia_Rcj? rcj);

    /// <summary>
    /// 尝试获取审核子目的工料分析定额
    /// </summary>
    /// <param name="dezc">子目</param>
    /// <param name="rcj">匹配的工料机</param>
    /// <returns></returns>
    protected abstract bool TryGetShRcjByDezc(ZaoJia_GC_Dezc dezc, out ZaoJia_Rcj? rcj);

    #endregion
}
