using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers
{
    /// <summary>Edit flags and change notes (增减说明) of audited rows.</summary>
    public class EditFlagHelper
    {
        /// <summary>The first line of a change note: the part the unit project wrote itself.</summary>
        public virtual string GetFirstContent(string zjsm) => (zjsm ?? "").Split('\n')[0];

        /// <summary>Flags the audited bill and measure rows of a unit whose audited total differs from the submitted one
        /// (EditFlag 1, else 0) and writes their change note (审增/审减 and the amount), unless it was written by hand.</summary>
        public virtual void UpdateEditFlagAndZjSm(ZaoJia_GcBase gc, bool flag = false) => UpdateEditFlagAndZjSm(gc, null, flag);

        /// <summary>The same for the bill and measure rows only.</summary>
        public virtual void UpdateEditFlagAndZjSmWithoutRcj(ZaoJia_GcBase gc, IList<ZaoJia_GC_Zhys> rows) => UpdateEditFlagAndZjSm(gc, rows, false);

        /// <summary>An audited rcj's change note: 审增/审减 and the price difference against the submitted one.</summary>
        public virtual void UpdateRcjEditFlagAndZjSm(ZaoJia_GcBase gc, ZaoJia_Rcj rcj, object rows, bool flag)
        {
            if (!(rcj.GetSsDwgcCommon(gc) is Models.ShCommon.RcjShCommon ss)) return;
            if (!(rcj.GetShCommon().DwgcRcjDictionary.TryGetValue(gc.GId, out var common) && common is Models.ShCommon.RcjShCommon sh)) return;
            if (sh.IsNoAutoASetZjsm) return;
            decimal diff = sh.Jqj - ss.Jqj;
            sh.Zjsm = diff == 0 ? string.Empty : (diff > 0 ? "审增" : "审减") + System.Math.Abs(diff).ToString("0.##");
        }

        /// <summary>Clears the edit flags and the change notes of a unit's audited bill and measure rows (recorded for undo).</summary>
        public virtual void DelEditFlagAndZjSm(ZaoJia_GcBase gc)
        {
            foreach (ZaoJia_GC_Zhys zhys in ((IList<ZaoJia_GC_Zhys>)gc.GcData(EpDataType.ZaoJia_GC_Zhys)).Concat((IList<ZaoJia_GC_Zhys>)gc.GcData(EpDataType.ZaoJia_GC_Csxm)))
            {
                var sh = zhys.GetShCommon();
                GlobalData.ChangeFactory.OnChanging(gc, zhys, zhys.GetJsshPropertyName(gc) + ".ZjSm", sh.ZjSm, string.Empty);
                GlobalData.ChangeFactory.OnChanging(gc, zhys, zhys.GetJsshPropertyName(gc) + ".EditFlag", sh.EditFlag, (byte)0);
                (sh.ZjSm, sh.EditFlag) = (string.Empty, 0);
            }
        }

        public virtual void UpdateEditFlagAndZjSm(ZaoJia_GcBase gc, IList<ZaoJia_GC_Zhys> rows, bool flag)
        {
            rows ??= ((IList<ZaoJia_GC_Zhys>)gc.GcData(EpDataType.ZaoJia_GC_Zhys)).Concat((IList<ZaoJia_GC_Zhys>)gc.GcData(EpDataType.ZaoJia_GC_Csxm)).ToList();
            foreach (ZaoJia_GC_Zhys zhys in rows)
            {
                var sh = zhys.GetShCommon();
                decimal diff = sh.Hj - zhys.GetSsCommon().Hj;
                sh.EditFlag = (byte)(diff == 0 ? 0 : 1);
                if (!sh.IsNoAutoASetZjsm)
                {
                    sh.ZjSm = diff == 0 ? string.Empty : (diff > 0 ? "审增" : "审减") + System.Math.Abs(diff).ToString("0.##");
                }
            }
        }
    }
}
