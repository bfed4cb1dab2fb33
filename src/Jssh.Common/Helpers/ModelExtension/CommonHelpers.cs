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

        /// <summary>Cuts the rows' quantity links (GldeId) to other quotas, for the row and the rows under it.</summary>
        public static void BreakGcGldeId(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
        {
            foreach (ZaoJia_GC_Zhys row in zhys.Descendants<ZaoJia_GC_Zhys>(true)) row.GldeId = 0;
        }
    }

    /// <summary>Brings the pricing-program (计价程序) lines that brought-in rows use into the target unit.</summary>
    public static class CopyJjcxHelpers
    {
        /// <summary>When rows of some fee programs were brought in, the target unit takes the source's fee lines that it lacks (one fee table per unit).</summary>
        public static void InsertJjcx(ZaoJia_GcBase sourceGc, ZaoJia_GcBase targetGc, IEnumerable<short> qfids)
        {
            if (sourceGc != targetGc && qfids.Any()) CommonHelpers.TargetGcCheckAndCopyJjcx(sourceGc, targetGc);
        }
    }
}
