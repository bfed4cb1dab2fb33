/*
 * Handles a structure item found only in the Sh project. SetData marks it with the CGBC state
 * through the CommonHelpers singleton, then calls SetShGcxx with the item as both receiver and
 * argument. The edit handler, by contrast, passes the Sh item to the Ss one.
 */
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Backup;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh;

/// <summary>
/// 送审补充工程处理帮助类
/// </summary>
public class DbShDwgcAddHelper : IDbShDwgcDataSet
{
    #region 构造

    /// <summary>
    /// 工程处理帮助类
    /// </summary>
    /// <param name="dataSetHelpers"></param>
    /// <param name="shGc"></param>
    public DbShDwgcAddHelper(DbShDataSetHelpers dataSetHelpers, ZaoJia_GcBase shGc)
    {
        this.DataSetHelpers = dataSetHelpers;
        this.ShGc = shGc;
    }

    protected readonly DbShDataSetHelpers DataSetHelpers;
    protected readonly ZaoJia_GcBase ShGc;

    #endregion

    /// <summary>
    /// 设置送审补充工程数据
    /// </summary>
    public void SetData()
    {
        SingletonHelper.GetSingle<CommonHelpers>().GcSetDbShState(ShGc, EnumDbShState.CGBC);
        ShGc.SetShGcxx(ShGc);
    }
}
