/*
 * IContrastMatch makes an IReplaceSsData for a submitted and an audited project. IReplaceSsData
 * has one callback for each kind of data paired in the compare audit: the unit, bill items and
 * quotas of the divisional and the measure tables, measures priced as a whole, the other tables
 * and the unit summary. Each callback takes the submitted unit and the audited unit first, then
 * the submitted row and the audited row.
 */
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Interfaces
{
    /// <summary>The compare audit of a submitted and an audited project: a unit pair compared whole, or rows re-paired by hand.</summary>
    public interface IReplaceSsData
    {
        /// <summary>
        /// The whole-unit pair also gets the helper that pairs their bill items.
        /// </summary>
        void GcMatchedCallback(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc, IQdMatchHelper qdMatchHelper);
        /// <summary>
        /// Besides the new audited bill item, the row-level Zhys callbacks also get the audited row
        /// named oldShQd (oldShDe, oldshCs).
        /// </summary>
        void FbfxQdMatchedCallback(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc, ZaoJia_GC_Zhys ssQd, ZaoJia_GC_Zhys shQd, ZaoJia_GC_Zhys oldShQd);
        void FbfxDeMatchedCallback(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc, ZaoJia_GC_Zhys ssDe, ZaoJia_GC_Zhys shDe, ZaoJia_GC_Zhys oldShDe);
        void DjcsQdMatchedCallback(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc, ZaoJia_GC_Zhys ssQd, ZaoJia_GC_Zhys shQd, ZaoJia_GC_Zhys oldShQd);
        void DjcsDeMatchedCallback(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc, ZaoJia_GC_Zhys ssDe, ZaoJia_GC_Zhys shDe, ZaoJia_GC_Zhys oldShDe);
        void ZjcsMatchedCallback(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc, ZaoJia_GC_Zhys ssCs, ZaoJia_GC_Zhys shCs, ZaoJia_GC_Zhys oldshCs);
        void QtxmMatchedCallback(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc, ZaoJia_GC_Qtxm ssQtxm, ZaoJia_GC_Qtxm shQtxm);
        void ZljeMatchedCallback(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc, ZaoJia_GC_Zlje ssZlje, ZaoJia_GC_Zlje shZlje);
        void ZygczgMatchedCallback(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc, ZaoJia_GC_Zygczg ssZygczgj, ZaoJia_GC_Zygczg shZygczgj);
        void JrgMatchedCallback(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc, ZaoJia_GC_Jrg ssJrg, ZaoJia_GC_Jrg shJrg);
        void ZcbfwfMatchedCallback(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc, ZaoJia_GC_Zcbfwf ssZcbfwf, ZaoJia_GC_Zcbfwf shZcbfwf);
        void SpxcqzMatchedCallback(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc, ZaoJia_GC_Spxcqz ssSpxcqz, ZaoJia_GC_Spxcqz shSpxcqz);
        void DwhzMatchedCallback(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc, ZaoJia_GC_Dwhz ssDwhz, ZaoJia_GC_Dwhz shDwhz);
        /// <summary>
        /// Gives the edit helper for one submitted and audited unit pair.
        /// </summary>
        DbShDwgcEditHelper GetDwgcEditHelper(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc);
    }

    /// <summary>Makes the compare-audit service for a submitted and an audited project.</summary>
    public interface IContrastMatch
    {
        /// <summary>
        /// The second project parameter is named sdXm; GetInstance binds both projects to the
        /// service it returns.
        /// </summary>
        IReplaceSsData GetInstance(ZaoJia_Project ssXm, ZaoJia_Project sdXm);
    }
}
