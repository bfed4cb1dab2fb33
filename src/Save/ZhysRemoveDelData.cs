/*
 * Gc data step for removing data: clears the LockQd and LockQtxm locks, hands the gc to the
 * injected IjsshRemoveData, and then calls SetQdxhAll and SetCsxhAll for the gc's guid.
 */
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save
{
    public class ZhysRemoveDelData:IJsshSetGcData
    {
        protected IjsshRemoveData jsshRemoveDataFun;

        public ZhysRemoveDelData(IjsshRemoveData ijsshRemoveData)
        {
            jsshRemoveDataFun = ijsshRemoveData;
        }

        #region Implementation of IJsshSetGcData

        public void SetGcData(ZaoJia_GcBase gc)
        {
            if (gc.LockQd)
            {
                gc.LockQd = false;
            }

            if (gc.LockQtxm)
            {
                gc.LockQtxm = false;
            }
            jsshRemoveDataFun.ZhysRemoveJsshData(gc);
            // Both whole-gc calls run after the removal, so they act on the gc's data as it is
            // after removal.
            YssFunctions_STD.GetInstance().SetQdxhAll(gc.GcGuid);
            YssFunctions_STD.GetInstance().SetCsxhAll(gc.GcGuid);
        }

        #endregion
    }
}
