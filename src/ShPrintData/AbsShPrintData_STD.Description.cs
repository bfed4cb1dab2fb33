using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.Expand;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.ShPrintData
{
    /// <summary>
    /// 审核用打印数据抽象类
    /// </summary>
    public abstract partial class AbsShPrintData_STD
    {
    }
}
