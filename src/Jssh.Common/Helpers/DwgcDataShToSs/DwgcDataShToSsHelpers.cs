using System.Linq;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;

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

        /// <summary>The audited rows' values become their submitted values: in the submitted copy (the settlement values of the row
        /// each was paired with, found as the audit finds it: by the pairing in a compare audit, else by Id) and in the audit's own
        /// submitted values of the row; rows without submitted data are left out. The copy is saved; msg tells how many rows were
        /// written, or why none.</summary>
        public virtual void SetQdList(ZaoJia_GcBase gc, System.Collections.Generic.List<ZaoJia_GC_Zhys> rows, ref string msg)
        {
            if (!TryOpenAndSearchSsGc(gc, out ZaoJia_GcBase ssGc))
            {
                msg = "没有送审文件";
                return;
            }
            int count = 0;
            foreach (ZaoJia_GC_Zhys row in rows)
            {
                if (row.IsHasNoSsData() || !ssGc.TryGetZhysByYsId(gc.IsDbSh() ? row.GetSsCommon().DbShSsId : row.Id, out ZaoJia_GC_Zhys ssRow)) continue;
                var sh = row.GetShCommon();
                var js = ssRow.GetJsCommon();
                var ss = row.GetSsCommon();
                (js.Sl, js.Cysl, js.Jss, js.Dj, js.Hj) = (sh.Sl, sh.Cysl, sh.Jss, sh.Dj, sh.Hj);
                (ss.Sl, ss.Cysl, ss.Jss, ss.Dj, ss.Hj) = (sh.Sl, sh.Cysl, sh.Jss, sh.Dj, sh.Hj);
                count++;
            }
            var project = GlobalZaoJia.ZaoJiaData[ssGc.ProjectGcGuid].Project;
            StandardFunctions.IOFunctions_STD.GetInstance().SaveFile(project.GcGuid, project.FilePath, false);
            msg = count.ToString();
        }
    }

    /// <summary>While the submitted copy is written, a unit's compare pairing is suspended; after it the unit waits to be compared again.</summary>
    public sealed class SsReMatchHeplper : System.IDisposable
    {
        private readonly ZaoJia_GcBase _gc;

        public SsReMatchHeplper(ZaoJia_GcBase gc) => _gc = gc;

        public void Dispose() => _gc.GetShExpand().DbShState = Models.EnumDbShState.待对比;
    }
}
