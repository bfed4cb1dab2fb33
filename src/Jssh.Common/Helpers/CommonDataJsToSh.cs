namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers
{
    /// <summary>Copies a row's settlement values into its audited or submitted values.</summary>
    public class CommonDataJsToSh
    {
    }
}
