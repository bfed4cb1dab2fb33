// Stand-in for the host platform's unit-summary view helper (Alvorio.ZaoJia.NetCore.ControlFunctions.ViewFunctions.DwhzView):
// the summary rows of a node, their formulas and their recalculation.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.CommonAPI;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

namespace Alvorio.ZaoJia.NetCore.ControlFunctions.ViewFunctions
{
    public class DwhzView
    {
        private static readonly DwhzView Instance = new DwhzView();

        public static DwhzView GetInstance() => Instance;

        public IFzExpandFunctions FzExApi => FzExpandFunctions.GetInstance();

        public IDwhzFunctions _dwhzApi => DwhzFunctions.GetInstance();

        /// <summary>Characters a summary formula may not hold: anything but letters, digits, CJK, operators, brackets and dots.</summary>
        public string UnUsualChar => @"[^A-Za-z0-9\u4e00-\u9fa5+\-*/().\[\]]";

        public ListEx<ZaoJia_GC_Dwhz> LstDwhz(ZaoJia_GcBase gc) => gc.GetDwhzList();

        public void DeleteDwhzRow(ZaoJia_GcBase gc, ZaoJia_GC_Dwhz dwhz) => gc.GetDwhzList().Remove(dwhz);

        public void CalAll(ZaoJia_GcBase gc) => GlobalZaoJia.ZaoJiaData[gc.ProjectGcGuid].Project.Cal.CalAll(gc.GcGuid);

        /// <summary>A template's rows take the place of the fee set's rows (copies, with new Ids), and the node is recalculated.</summary>
        public void ApplyDwhz(string gcGuid, IList<ZaoJia_GC_Dwhz> gchz, short qfid)
        {
            ZaoJia_GcBase gc = GlobalZaoJia.ZaoJiaData.Values.SelectMany(d => d.LstXmTree).First(g => g.GcGuid == gcGuid);
            var rows = gc.GetDwhzList();
            int index = rows.FindIndex(o => o.Qfid == qfid);
            rows.RemoveAll(o => o.Qfid == qfid);
            if (index < 0) index = rows.Count;
            foreach (ZaoJia_GC_Dwhz row in gchz)
            {
                var copy = row.DeepCopyWithSerialize();
                copy.Qfid = qfid;
                gc.SetDataID(copy);
                rows.Insert(index++, copy);
            }
            CalAll(gc);
        }

        /// <summary>The fee code (费用编号) of the fee line a summary row's marker stands for: the marker itself.</summary>
        public string GetFyBhFromDwhz(string xmlb, string jjff, string fcbfs) => xmlb;

        /// <summary>Whether a formula's syntax is sound: an error message, else empty.</summary>
        public string IsJsgsRight(string jsgs)
        {
            try
            {
                new System.Data.DataTable().Compute(Regex.Replace(jsgs ?? "", @"[^\d.+\-*/()\s][^+\-*/()\s]*", "1"), null);
                return string.Empty;
            }
            catch (System.Exception)
            {
                return "计算基数含有不正确的计算式!";
            }
        }

        /// <summary>A formula's basis (计算依据): its codes read as the rows' and fee lines' names.</summary>
        public string GetTbJsyj(ZaoJia_GcBase gc, string jsgs)
            => _dwhzApi.UpdateJsyjByJsgs(gc.GetDwhzList(), (IList<ZaoJia_GC_Qfbl>)gc.GcData(EpDataType.ZaoJia_GC_Qfbl), jsgs);

        /// <summary>The marker of the total row (工程造价).</summary>
        public string ZzjXmlb(ZaoJia_GcBase gc) => "GCZJ";

        /// <summary>The node prices several fee sets (多取费, project info XMGK/IsDuoQuFei).</summary>
        public bool IsDuoQuFei(ZaoJia_GcBase gc) => gc.Xm.GetValue("XMGK", "IsDuoQuFei") == "true";

        /// <summary>The rows a formula refers to by their codes.</summary>
        public List<ZaoJia_GC_Dwhz> GetDwhzFromJsgs(ZaoJia_GcBase gc, string jsgs)
            => gc.GetDwhzList().Where(o => !string.IsNullOrEmpty(o.FyBh) && FzExApi.ContainBl(jsgs, o.FyBh)).ToList();
    }
}
