using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh.Match;
using System.Collections.Generic;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.ReplaceHt;

/// <summary>
/// 同项替换
/// </summary>
/// <inheritdoc cref="ICch"/>
public abstract class AbsReplaceHtQtxm<T> where T :  class, ICch,IData
{
    /// <summary>
    /// 支持做ht 替换的 数据类型
    /// </summary>
    protected abstract EpDataType DataType { get; }

    /// <summary>
    /// 获取匹配算法
    /// </summary>
    /// <param name="gc"></param>
    /// <param name="ssSource"></param>
    /// <param name="shSource"></param>
    /// <returns></returns>
    protected abstract AbsDbShCchDataMatchHelper<T, string> GetMatchHelper(ZaoJia_GcBase gc,
        IList<T> ssSource, IList<T> shSource);

    /// <summary>
    /// 获取数据的设审状态
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    protected abstract IDbShState GetDbShState(T item);

    /// <summary>
    /// 获取 expand
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    protected abstract IJsshExpandData GetExpand(T item);

    /// <summary>
    /// 从Ss Backup恢复备份的数据
    /// </summary>
    /// <param name="item"></param>
    protected abstract void ConvertDataFromSsBackup(T item);

    /// <summary>
    /// 将项转换为送审数据
    /// </summary>
    /// <param name="item"></param>
    protected abstract void ConvertHtToSh(ZaoJia_GcBase gc, T item);

    /// <inheritdoc cref="DwgcDataYsToShHelpers"/>
    private DwgcDataYsToShHelpers? _ysToShHelpers;
    /// <inheritdoc cref="DwgcDataYsToShHelpers"/>
    protected DwgcDataYsToShHelpers YsToShHelpers =>
        _ysToShHelpers ?? (_ysToShHelpers = SingletonHelper.GetSingle<DwgcDataYsToShHelpers>());

    /// <summary>
    /// 进行qtxm数据替换<br/>
    /// 在设审操作之前
    /// </summary>
    /// <param name="htGc">支持被替换项</param>
    /// <param name="curGc">当前gc节点</param>
    public void Begin(ZaoJia_GcBase htGc, ZaoJia_GcBase curGc)
    {
        //备份 被替换及以下数据（原），当前（已经被保存到了设审数据中了）
        var cjXmGljSource = GetSource(curGc);
        //替换
        var ssSource = new List<T>(cjXmGljSource);
        // The copy keeps the old items of curGc; clearing empties the live list so it can take
        // htGc's items. If GetSource returns null, the copy throws.
        cjXmGljSource.Clear();

        ConvertSsSource(ssSource);

        //移动数据
        var htSource = GetSource(htGc);
        // The same htGc objects now sit in curGc's list, so the conversion below changes curGc's
        // data.
        cjXmGljSource.AddRange(htSource);

        //ht转为设审
        ConvertHtSourceToSh(curGc, htSource);
        // Matching pairs the restored ss items with the ht items that were just turned into sh.
        var matchHelper = GetMatchHelper(curGc, ssSource, cjXmGljSource);
        matchHelper.BeginMatch();
    }

    /// <summary>
    /// 处理 ssSource，移除状态为ht的数据，保留 self的remove,新增，修改，判断不是新增
    /// </summary>
    protected virtual void ConvertSsSource(IList<T> ssSource)
    {
        // Walk backwards so RemoveAt does not shift items that are still to be visited.
        for (var i = ssSource.Count - 1; i >= 0; i--)
        {
            var item = ssSource[i];
            // Ht items are dropped from the ss side. Every other item is restored as ss.
            if (GetDbShState(item).GetCurrentDbShState() is EnumDbShState.Ht)
            {
                //移除
                ssSource.RemoveAt(i);
            }
            else
            {
                ConvertSs(item);
            }
        }
    }
    /// <summary>
    /// 转换计算数据
    /// </summary>
    /// <param name="item"></param>
    protected virtual void ConvertSs(T item)
    {
        // Restore from the backup first, then mark the item Ss, then clear its "Sh" expand data.
        ConvertDataFromSsBackup(item);
        GetDbShState(item).SetCurrentDbShState(EnumDbShState.Ss);
        GetExpand(item).ClearData("Sh");
    }


    /// <summary>
    /// 将同项工程的HT数据转换为送审状态
    /// </summary>
    /// <param name="gc"></param>
    /// <param name="source"></param>
    private void ConvertHtSourceToSh(ZaoJia_GcBase gc, IList<T> source)
    {
        foreach (var item in source)
        {
            ConvertHtToSh(gc, item);
        }
    }

    /// <summary>
    /// Null when the gc data for DataType is not an IList&lt;T&gt;.
    /// </summary>
    protected IList<T>? GetSource(ZaoJia_GcBase gc)
    {
        return gc.GcData(DataType) as IList<T>;
    }
}
