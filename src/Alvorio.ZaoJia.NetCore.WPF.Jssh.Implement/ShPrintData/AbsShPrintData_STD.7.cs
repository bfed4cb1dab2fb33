using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.Expand;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel.Expand;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel.ReportEnum;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel.ReportSource;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel.SdDataSource;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.ShPrintData
{
    /// <summary>
    /// 审核用打印数据抽象类
    /// </summary>
    public abstract partial class AbsShPrintData_STD
    {
    }
}
