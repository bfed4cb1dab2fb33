/*
 * IsGcState holds when the inherited _Gc passes IsYsSh(); everything else comes from the shared
 * AbsShPrintData_STD base.
 */
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.YsshPrintData
{
    public class YsshPrintData_STD : ShPrintData.AbsShPrintData_STD
    {
        public static IEpLog log = new EpLog(typeof(YsshPrintData_STD));

        protected override bool IsGcState => _Gc.IsYsSh();
    }
}
