/*
 * Each Convert overload turns one kind of settlement values object into its audited counterpart
 * with CommonCopy.To. The overload is chosen at compile time by the argument's declared type, so
 * callers need the concrete Js type.
 */
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers
{
    /// <summary>Audited/submitted values made from (a copy of) settlement values.</summary>
    public class CommonDataJsToSh
    {
        /// <summary>
        /// The unit-level values; the row, table and summary overloads below follow the same
        /// pattern.
        /// </summary>
        public GcShCommon Convert(GcJsCommon js) => CommonCopy.To<GcShCommon>(js);
        public ZhysShCommon Convert(ZhysJsCommon js) => CommonCopy.To<ZhysShCommon>(js);
        public QtxmShCommon Convert(QtxmJsCommon js) => CommonCopy.To<QtxmShCommon>(js);
        public ZljeShCommon Convert(ZljeJsCommon js) => CommonCopy.To<ZljeShCommon>(js);
        public ZygczgjShCommon Convert(ZygczgjJsCommon js) => CommonCopy.To<ZygczgjShCommon>(js);
        public JrgShCommon Convert(JrgJsCommon js) => CommonCopy.To<JrgShCommon>(js);
        public ZcbfwfShCommon Convert(ZcbfwfJsCommon js) => CommonCopy.To<ZcbfwfShCommon>(js);
        public SpxcqzShCommon Convert(SpxcqzJsCommon js) => CommonCopy.To<SpxcqzShCommon>(js);
        public DwhzShCommon Convert(DwhzJsCommon js) => CommonCopy.To<DwhzShCommon>(js);
        public DezcShCommon Convert(DezcJsCommon js) => CommonCopy.To<DezcShCommon>(js);
    }
}
