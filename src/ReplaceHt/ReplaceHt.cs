/*
 * Routes each IReplaceHt request to a worker for one kind of item. Five kinds (Zlje, Zygczgj, Jrg,
 * Zcbfwf, Spxcqz) go to an AbsReplaceHtQtxm subclass. That subclass is created on first use, kept
 * in a field and given htGc and currentGc through Begin. The other three kinds (Qtxm, Zhys, Dwhz)
 * build a new match helper on each call. That helper gets htGc's list of that kind, plus a from
 * item and a to item.
 */
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.ReplaceHt;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh.Match;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.ReplaceHt
{
    public class ReplaceHt : IReplaceHt
    {
        /// <summary>
        /// Stays null until the Zlje property is first read. The four worker fields below work the
        /// same way, so one ReplaceHt reuses each worker for all of its calls.
        /// </summary>
        private ReplaceZlje _zlje;

        protected ReplaceZlje Zlje => _zlje = _zlje ?? new ReplaceZlje();

        private ReplaceZygczgj _zygczgj;

        protected ReplaceZygczgj Zygczgj => _zygczgj = _zygczgj ?? new ReplaceZygczgj();

        private ReplaceJrg _jrg;

        protected ReplaceJrg Jrg => _jrg = _jrg ?? new ReplaceJrg();

        private ReplaceZcbfwf _zcbfwf;

        protected ReplaceZcbfwf Zcbfwf => _zcbfwf = _zcbfwf ?? new ReplaceZcbfwf();

        private ReplaceSpxcqz _spxcqz;

        protected ReplaceSpxcqz Spxcqz => _spxcqz = _spxcqz ?? new ReplaceSpxcqz();

        private IJsshGc _jsshGcApi;

        /// <summary>
        /// Looked up through SingletonHelper on first read; if GetSingle returns null, the ??
        /// repeats the lookup on the next read.
        /// </summary>
        protected IJsshGc JsshGcApi => _jsshGcApi = _jsshGcApi ??
                                                   SingletonHelper
                                                     .GetSingle<IJsshGc>();

        public void ReplaceQtxm(ZaoJia_GcBase htGc, ZaoJia_GcBase currentGc, ZaoJia_GC_Qtxm qtxmFrom,
            ZaoJia_GC_Qtxm qtxmTo)
        {
            // The as cast gives null instead of throwing when GcData returns something that is not
            // an IList of ZaoJia_GC_Qtxm, and that null is passed on to the helper. The Zhys and
            // Dwhz methods below cast the same way.
            new ReplaceQtxmMatchHelper(htGc, currentGc)
                .HandleMatchSuccessed(htGc.GcData(EpDataType.ZaoJia_GC_Qtxm, false) as System.Collections.Generic.IList<ZaoJia_GC_Qtxm>,
                qtxmFrom, qtxmTo);
        }

        public void ReplaceZlje(ZaoJia_GcBase htGc, ZaoJia_GcBase currentGc)
        {
            Zlje.Begin(htGc, currentGc);
        }

        public void ReplaceZygczgj(ZaoJia_GcBase htGc, ZaoJia_GcBase currentGc)
        {
            Zygczgj.Begin(htGc, currentGc);
        }

        public void ReplaceJrg(ZaoJia_GcBase htGc, ZaoJia_GcBase currentGc)
        {
            Jrg.Begin(htGc, currentGc);
        }

        public void ReplaceZcbfwf(ZaoJia_GcBase htGc, ZaoJia_GcBase currentGc)
        {
            Zcbfwf.Begin(htGc, currentGc);
        }

        public void ReplaceSpxcqz(ZaoJia_GcBase htGc, ZaoJia_GcBase currentGc)
        {
            Spxcqz.Begin(htGc, currentGc);
        }
        
        public void ReplaceZjCs(ZaoJia_GcBase htGc, ZaoJia_GcBase currentGc,ZaoJia_GC_Zhys csxmFrom, ZaoJia_GC_Zhys csxmTo)
        {
            new ReplaceZjCsMatchHelper(htGc, currentGc)
                .HandleMatchSuccessed(htGc.GcData(EpDataType.ZaoJia_GC_Zhys, false) as System.Collections.Generic.IList<ZaoJia_GC_Zhys>,
                csxmFrom, csxmTo);
        }

        public void ReplaceDwhz(ZaoJia_GcBase htGc, ZaoJia_GcBase currentGc, ZaoJia_GC_Dwhz dwhzFrom, ZaoJia_GC_Dwhz dwhzTo)
        {
            new ReplaceDwhzMatchHelper(htGc, currentGc)
                .HandleMatchSuccessed(htGc.GcData(EpDataType.ZaoJia_GC_Dwhz, false) as System.Collections.Generic.IList<ZaoJia_GC_Dwhz>,
                dwhzFrom, dwhzTo);
        }
    }
}
