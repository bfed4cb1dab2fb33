/*
 * IsGcState holds when the inherited _Gc passes IsOnlyJssh(); all other print-data behaviour is
 * inherited from AbsShPrintData_STD unchanged.
 */
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.ShPrintData
{
    public class ShPrintData_STD : AbsShPrintData_STD
    {
        public static IEpLog log = new EpLog(typeof(ShPrintData_STD));

        protected override bool IsGcState => _Gc.IsOnlyJssh();
    }
}
