using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Core.Model;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models_View.Dezc
{
    /// <summary>A quota composition row of a settlement grid.</summary>
    public class JsDezcView : ZaoJia_GC_Dezc_View
    {
        /// <summary>
        /// Sets only BaseData, from baseData.
        /// </summary>
        public JsDezcView(ZaoJia_GcBase gc, ZaoJia_GC_Dezc baseData, ZaoJia_Rcj baseDataRcj, ZaoJia_GC_Zhys zhys) => BaseData = baseData;
    }

    /// <summary>A quota composition row of an audit grid.</summary>
    public class ShDezcView : ZaoJia_GC_Dezc_View
    {
        /// <summary>
        /// Sets only BaseData, from baseData.
        /// </summary>
        public ShDezcView(ZaoJia_GcBase gc, ZaoJia_GC_Dezc baseData, ZaoJia_Rcj baseDataRcj, ZaoJia_GC_Zhys zhys) => BaseData = baseData;
    }
}
