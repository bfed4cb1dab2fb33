namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.ModelExtension
{
    /// <summary>Model helpers of the compare audit.</summary>
    public static class CommonHelpers
    {
    }
}
