using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.ModelExtension
{
    /// <summary>Model helpers of the compare audit.</summary>
    public static class CommonHelpers
    {
        /// <summary>The target unit takes the fee lines (取费比例) of the source unit that it lacks.</summary>
        public static void TargetGcCheckAndCopyJjcx(ZaoJia_GcBase sourceGc, ZaoJia_GcBase targetGc)
        {
            var source = (IList<ZaoJia_GC_Qfbl>)sourceGc.GcData(EpDataType.ZaoJia_GC_Qfbl);
            var target = (IList<ZaoJia_GC_Qfbl>)targetGc.GcData(EpDataType.ZaoJia_GC_Qfbl);
            foreach (ZaoJia_GC_Qfbl qfbl in source.Where(o => target.All(t => t.FyBh != o.FyBh)).ToList())
            {
                target.Add(qfbl.DeepCopyWithSerialize());
            }
        }
    }
}
