/*
 * Makes a copy of a Dezc through the base Clone and then sets the copy's SlDe, Sl and Hl values
 * from the source. Which values are copied depends on the current gc: in Sh mode the Ss and Sh
 * common parts and the "DezcShExpand" data are copied. Otherwise only the Js common part is
 * copied.
 */
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.CommonAPI;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.GcFunctions.Js
{
    public class JsDezcGcFunctions : DezcFunctions_STD
    {
        public JsDezcGcFunctions(IGcFunctions_STD gcFunctions) : base(gcFunctions)
        {
        }

        public override ZaoJia_GC_Dezc Clone(ZaoJia_GC_Dezc oldDezc)
        {
            var dezc = base.Clone(oldDezc);

            // SlDe is copied in both modes, before the branch.
            dezc.SetSlDe(oldDezc.GetSlDe());

            if (CurrentGc.IsSh())
            {
                // The expand data is deep-copied by serialization, so later edits to the copy do
                // not change the source's object.
                dezc.ExpandModel.AddData("DezcShExpand",
                   IOFunctions.GetInstance().DeepCopyWithSerialize(oldDezc.ExpandModel["DezcShExpand"]));

                dezc.GetSsCommon().Sl = oldDezc.GetSsCommon().Sl;
                dezc.GetShCommon().Sl = oldDezc.GetShCommon().Sl;

                dezc.GetSsCommon().Hl = oldDezc.GetSsCommon().Hl;
                dezc.GetShCommon().Hl = oldDezc.GetShCommon().Hl;
            }
            else
            {
                dezc.GetJsCommon().Sl = oldDezc.GetJsCommon().Sl;
                dezc.GetJsCommon().Hl = oldDezc.GetJsCommon().Hl;
            }

            return dezc;
        }
    }
}
