/*
 * Compares one structure item present in both the Ss and Sh projects. SetData first links the
 * pair: YSD state, copied expand and backup data, and the Ss GId recorded on the Sh side. It stops
 * there unless the Sh item's Lb is 3. Otherwise it calls DwgcRcjMatch, runs BeginMatch on ten
 * category match helpers in a fixed order, and ends with TargetGcCheckAndCopyJjcx on the pair.
 * Helpers are built lazily through virtual factory methods and cached, so a subclass can replace
 * any one or extend the list.
 */
using System;
using System.Collections.Generic;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsExpand;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh.Match;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh;

/// <summary>
/// 送审工程单项点击处理帮助类
/// </summary>
public class DbShDwgcEditHelper : IDbShDwgcDataSet
{
    #region 构造

    /// <summary>
    /// 送审工程单项点击处理帮助类
    /// </summary>
    /// <param name="dbShCommonHelpers"></param>
    /// <param name="ssGc">送审工程结构</param>
    /// <param name="shGc">审定工程结构</param>
    /// <param name="qdMatchHelper"></param>
    public DbShDwgcEditHelper(DbShCommonHelpers dbShCommonHelpers, ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc,IQdMatchHelper qdMatchHelper)
    {
        DbShCommonHelpers = dbShCommonHelpers;
        SsGc = ssGc;
        ShGc = shGc;
        // Without a qdMatchHelper the key function stays null, and that null is handed on to the
        // Fbfx and Djcs match helpers.
        if(qdMatchHelper!=null)
            this.GetQdMatchKeyFunc = qdMatchHelper.GetQdMatchKey;
    }
    #endregion
    #region Properties

    public DbShCommonHelpers DbShCommonHelpers { get; }
    public ZaoJia_GcBase SsGc { get; }
    public ZaoJia_GcBase ShGc { get; }

    public Func<ZaoJia_GC_Zhys, string> GetQdMatchKeyFunc { get; }

    #region MatchHelper

    /// <summary>
    /// Each helper is created on first read and reused afterwards, so repeated SetData calls on
    /// this instance share the same helper objects and whatever state they hold.
    /// </summary>
    public DbShYssMatchHelper FbfxMatchHelper => _fbfxMatchHelper ??= CreateFbfxMatchHelper();
    public DbShYssMatchHelper DjcsMatchHelper => _djcsMatchHelper ??= CreateDjcsMatchHelper();
    public DbShZjcsMatchHelper ZjcsMatchHelper => _zjcsMatchHelper ??= CreateZjcsMatchHelper();
    public DbShQtxmMatchHelper QtxmMatchHelper => _qtxmMatchHelper ??= CreateQtxmMatchHelper();
    public DbShZljeMatchHelper ZljeMatchHelper => _zljeMatchHelper ??= CreateZljeMatchHelper();
    public DbShZygczgjMatchHelper ZygczgjMatchHelper => _zygczgjMatchHelper ??= CreateZygczgjMatchHelper();
    public DbShJrgMatchHelper JrgMatchHelper => _jrgMatchHelper ??= CreateJrgMatchHelper();
    public DbShZcbfwfMatchHelper ZcbfwfMatchHelper => _zcbfwfMatchHelper ??= CreateZcbfwfMatchHelper();
    public DbShSpxcqzMatchHelper SpxcqzMatchHelper => _spxcqzMatchHelper ??= CreateSpxcqzMatchHelper();
    public DbShDwhzMatchHelper DwhzMatchHelper => _dwhzMatchHelper ??= CreateDwhzMatchHelper();
    #endregion
    #endregion
    /// <summary>
    /// Backing fields for the helper properties; each stays null until its property is first read.
    /// </summary>
    private DbShYssMatchHelper _fbfxMatchHelper;
    private DbShYssMatchHelper _djcsMatchHelper;
    private DbShZjcsMatchHelper _zjcsMatchHelper;
    private DbShQtxmMatchHelper _qtxmMatchHelper;
    private DbShZljeMatchHelper _zljeMatchHelper;
    private DbShZygczgjMatchHelper _zygczgjMatchHelper;
    private DbShJrgMatchHelper _jrgMatchHelper;
    private DbShZcbfwfMatchHelper _zcbfwfMatchHelper;
    private DbShSpxcqzMatchHelper _spxcqzMatchHelper;
    private DbShDwhzMatchHelper _dwhzMatchHelper;

    /// <summary>
    /// 设置审定数据
    /// </summary>
    public void SetData()
    {
        // SetMatchGc runs before the Lb check, so a pair whose Sh item is not Lb 3 still gets its
        // state, copied data and links, but no item-level matching.
        SetMatchGc();
        if (!IsMatch()) return;
        SetMatchRcj();
        // Order follows GetMatchHelperList, and reading the helper properties there is what
        // creates them.
        foreach (var matchHelper in GetMatchHelperList())
        {
            matchHelper.BeginMatch();
        }

        Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.ModelExtension.CommonHelpers
            .TargetGcCheckAndCopyJjcx(SsGc, ShGc);
    }

    #region 保存与设置状态
    #region CreateMatchHelper

    protected virtual DbShYssMatchHelper CreateFbfxMatchHelper()
        => new(SsGc, ShGc, gc => gc.GetFbfxList(), GetQdMatchKeyFunc, obj => true, DbShCommonHelpers);

    protected virtual DbShYssMatchHelper CreateDjcsMatchHelper()
        => new(SsGc, ShGc, gc => gc.GetCsxmList(), GetQdMatchKeyFunc, ZhysExtension.IsDjcs, DbShCommonHelpers);

    protected virtual DbShZjcsMatchHelper CreateZjcsMatchHelper()
        => new(DbShCommonHelpers, SsGc, ShGc);

    protected virtual DbShQtxmMatchHelper CreateQtxmMatchHelper()
        => new(SsGc, ShGc);

    protected virtual DbShZljeMatchHelper CreateZljeMatchHelper()
        => new(SsGc, ShGc);

    protected virtual DbShZygczgjMatchHelper CreateZygczgjMatchHelper()
        => new(SsGc, ShGc);

    protected virtual DbShJrgMatchHelper CreateJrgMatchHelper()
        => new(SsGc, ShGc);

    protected virtual DbShZcbfwfMatchHelper CreateZcbfwfMatchHelper()
        => new(SsGc, ShGc);

    protected virtual DbShSpxcqzMatchHelper CreateSpxcqzMatchHelper()
        => new(SsGc, ShGc);

    protected virtual DbShDwhzMatchHelper CreateDwhzMatchHelper()
        => new(SsGc, ShGc);
    #endregion
    #endregion
    #region Match

    /// <summary>
    /// 送审审定工程是否匹配
    /// </summary>
    /// <returns></returns>
    protected virtual bool IsMatch()
    {
        return this.ShGc.Lb == 3;
    }

    /// <summary>
    /// 匹配项目工程
    /// </summary>
    protected virtual void SetMatchGc()
    {
        //设置审定gc状态
        var shExpand = ShGc.GetShExpand();
        shExpand.SetCurrentDbShState(EnumDbShState.YSD);
        // Copies the entries under key Ss from the Ss item's expand; SetExpand then fills the Ss
        // item's own expand from its js expand, not the Sh item's.
        shExpand.CopyDataFromKey(SsGc.GetShExpand(), nameof(ZaoJia_GcBase.Ss));
        SetExpand(SsGc, SsGc.GetJsExpand(), SsGc.GetShExpand());
        shExpand.GetSsCommon().SsGcGId = SsGc.GId;
        // Backup entries keyed SsHt and Ss are copied from the Ss item into the Sh item's backup.
        ShGc.GetBackup().CopyBackupFromKeys(SsGc.GetBackup(), nameof(ZaoJia_GcBase.SsHt), nameof(ZaoJia_GcBase.Ss));
        SsGc.SetShGcxx(ShGc);
    }

    /// <summary>
    /// 设置送审工程专用js表达式
    /// </summary>
    /// <param name="gc"></param>
    private void SetExpand(ZaoJia_GcBase gc, GcJsExpand jsExpand, GcShExpand shExpand)
    {
        shExpand.CurrentGc = gc;
        shExpand.IsHtn = jsExpand.IsHtn;
        shExpand.JsLx = jsExpand.JsLx;
        shExpand.Cytc = jsExpand.Cytc;
    }

    /// <summary>
    /// 设置人工费
    /// </summary>
    public virtual void SetMatchRcj()
    {
        // Passes null for the last two arguments; being virtual, this step can be replaced by a
        // subclass.
        DbShCommonHelpers.DwgcRcjMatch(SsGc, ShGc, null, null);
    }
    /// <summary>
    /// 子类重写该方法可以获取其他非项目MatchHelper
    /// </summary>
    /// <returns></returns>
    protected virtual IList<IDbShMatchHelper> GetMatchHelperList()
    {
        // A new list on each call, holding the cached helper instances; an override can add or
        // drop helpers, and the order here is the order BeginMatch runs in.
        return new List<IDbShMatchHelper>()
        {
            FbfxMatchHelper,
            DjcsMatchHelper,
            ZjcsMatchHelper, QtxmMatchHelper, ZljeMatchHelper, ZygczgjMatchHelper,
            JrgMatchHelper,
            ZcbfwfMatchHelper,
            SpxcqzMatchHelper,
            DwhzMatchHelper
        };
    }
    #endregion
}
