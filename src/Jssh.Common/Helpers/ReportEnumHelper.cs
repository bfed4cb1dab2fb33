namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers
{
    /// <summary>Which module a report page (成果表) belongs to, by its State: 0 budget, 1 settlement inside the contract, 2 settlement outside it, 3 audit.</summary>
    public class ReportEnumHelper
    {
        private static readonly ReportEnumHelper Instance = new ReportEnumHelper();

        public static ReportEnumHelper GetInstance() => Instance;

        public bool IsYsReport(byte state) => state == 0;

        public bool IsJsHtnReport(byte state) => state == 1;
    }
}
