namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.JsPrintData
{
    /// <summary>
    /// 建设项目概预算书-标准版
    /// </summary>
    public partial class JsPrintData_STD
    {
    }
}
