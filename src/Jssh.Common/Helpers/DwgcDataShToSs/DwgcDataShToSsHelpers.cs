using System.Linq;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.DwgcDataShToSs
{
    /// <summary>The audit→submitted side of a unit: the submitted copy it was made from.</summary>
    public class DwgcDataShToSsHelpers
    {
        /// <summary>The unit of the submitted copy (js.EJS11 beside the audit) with the audit unit's GId, opened.</summary>
        public virtual bool TryOpenAndSearchSsGc(ZaoJia_GcBase gc, out ZaoJia_GcBase ssGc)
        {
            ssGc = null;
            if (!SingletonHelper.GetSingle<IJsshSave>().TryOpenJsFile(gc.Xm, out ZaoJia_Project js)) return false;
            ssGc = GlobalZaoJia.ZaoJiaData[js.GcGuid].LstXmTree.FirstOrDefault(o => o.GId == gc.GId);
            return ssGc != null;
        }
    }
}
