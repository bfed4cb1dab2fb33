// Stand-ins for the host platform's module interfaces (Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface
{
    /// <summary>The files and folders that travel with a project file, per module.</summary>
    public interface IIOService
    {
        List<string> FilePath_Expand(GlobalZaoJia zaojiaData);
        List<string> DirPath_Expand(GlobalZaoJia zaojiaData);
        int ShLevel(GlobalZaoJia zaojiaData);
    }

    /// <summary>A module's rules for the nodes of its kind (budget, settlement, audit).</summary>
    public interface IGcStateFun
    {
        /// <summary>Recalculates what follows from a quota that was added (the module's rule); whether anything changed.</summary>
        /// <summary>Whether the calculation prices this composition.</summary>
        bool IsCalThisDezc(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Dezc dezc);

        bool AutoCalCgjx(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GcBase gc, Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys zhys);

        /// <summary>Sets the module's values of a fee quota's composition the host made from a quota it covers.</summary>
        void InitFyDezcByBaseDe(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GcBase gc, Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Dezc dezc, Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys zhys);

        /// <summary>A quota's compositions / its conversions (标准换算) cannot be edited.</summary>
        bool IsDezcReadOnly(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GcBase gc, Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys zhys);
        bool IsBzhsReadOnly(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GcBase gc, Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys zhys);

        /// <summary>The fee quotas (installation fee, height surcharge) rebuilt from the quotas they cover; those dealt with.</summary>
        HashSet<Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys> ReCalFyDe_Azfy(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GcBase gc, IList<Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys> rows, bool needResetDezc = false);
        HashSet<Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys> ReCalFyDe_Cgjx(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GcBase gc, IList<Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys> rows);

        /// <summary>A row replaced by the quota of the code typed; what the view shows next.</summary>
        string ReplaceZhysByBh(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GcBase gc, Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys zhys, string oldBh);
    }

    /// <summary>The budget module's rules (gc kind 0), the host's own: a budget's quotas are open to edits.</summary>
    [Alvorio.NetCore.Factory.ServiceImplAttr(typeof(IGcStateFun), (byte)0)]
    public class YsGcStateFun : IGcStateFun
    {
        public bool IsCalThisDezc(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Dezc dezc) => true;
        public bool AutoCalCgjx(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GcBase gc, Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys zhys) => false;
        public void InitFyDezcByBaseDe(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GcBase gc, Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Dezc dezc, Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys zhys) { }
        public bool IsDezcReadOnly(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GcBase gc, Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys zhys) => false;
        public bool IsBzhsReadOnly(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GcBase gc, Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys zhys) => false;
        public HashSet<Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys> ReCalFyDe_Azfy(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GcBase gc, IList<Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys> rows, bool needResetDezc = false) => new HashSet<Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys>();
        public HashSet<Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys> ReCalFyDe_Cgjx(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GcBase gc, IList<Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys> rows) => new HashSet<Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys>();
        public string ReplaceZhysByBh(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GcBase gc, Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys zhys, string oldBh) => null;
    }

    /// <summary>The frame's other-items service: whether a formula is one the grid accepts.</summary>
    public interface IQtxmService
    {
        /// <summary>Checks a formula of numbers, + - * / and brackets, and the unit's fee variables (by code or name): whether its numbers,
        /// its syntax and its variables are sound, and whether it is accepted.</summary>
        bool DetermineByJsgs(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GcBase gc, string jsgs, short qfid, out bool isNumberOk, out bool isFormulaOk, out bool isVariableOk);
    }

    public class QtxmService : IQtxmService
    {
        public bool DetermineByJsgs(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GcBase gc, string jsgs, short qfid, out bool isNumberOk, out bool isFormulaOk, out bool isVariableOk)
        {
            var tokens = System.Text.RegularExpressions.Regex.Split(jsgs ?? "", @"[+\-*/()\s]+").Where(t => t.Length > 0).ToList();
            var qfbls = ((IEnumerable<Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Qfbl>)gc.GcData(Alvorio.NetCore.Factory.EpDataType.ZaoJia_GC_Qfbl)).ToList();
            isNumberOk = tokens.Where(t => char.IsDigit(t[0]) || t[0] == '.').All(t => decimal.TryParse(t, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out _));
            isVariableOk = tokens.Where(t => !char.IsDigit(t[0]) && t[0] != '.').All(t => qfbls.Any(q => q.FyBh == t || q.FyMc == t));
            try
            {
                string probe = System.Text.RegularExpressions.Regex.Replace(jsgs ?? "", @"[^\d.+\-*/()\s][^+\-*/()\s]*", "1");
                new System.Data.DataTable().Compute(probe, null);
                isFormulaOk = true;
            }
            catch (Exception)
            {
                isFormulaOk = false;
            }
            return isNumberOk && isFormulaOk && isVariableOk;
        }
    }
}
