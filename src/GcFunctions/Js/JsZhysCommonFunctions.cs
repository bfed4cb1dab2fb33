/*
 * Supplies the steps that move quantities from a dezc into a qdDezc, each writing to the Ss and Sh
 * common parts when the current gc IsSh, or to the Js common part otherwise. The six-argument
 * SetQdDezcSl adds to the running Hl totals, and the two-argument form replaces them.
 * SetQdDezcSl_Zero sets every value to one number. Their order of calls comes from the base class.
 */
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.CommonAPI;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.GcFunctions.Js
{
    public class JsZhysCommonFunctions : ZhysCommonFunctions_STD
    {
        public JsZhysCommonFunctions(IGcFunctions_STD gcFunctions) : base(gcFunctions)
        {
        }

        protected override void SetQdDezcSlDe(ZaoJia_GC_Dezc qdDezc, ZaoJia_GC_Dezc dezc)
        {
            // SlDe and the mode's common Sl are added to, never replaced, so repeated calls sum
            // over several dezc entries; qdDezc.Sl itself is not changed here.
            qdDezc.SetSlDe(qdDezc.GetSlDe() + dezc.GetSlDe());

            if (CurrentGc.IsSh())
            {
                var ssQdDezc = qdDezc.GetSsCommon();
                ssQdDezc.Sl += dezc.GetSsCommon().Sl;

                var shQdDezc = qdDezc.GetShCommon();
                shQdDezc.Sl += dezc.GetShCommon().Sl;
            }
            else
            {
                qdDezc.GetJsCommon().Sl += dezc.GetJsCommon().Sl;
            }
        }

        protected override void SetQdDezcSl(ZaoJia_GC_Dezc qdDezc, ZaoJia_GC_Dezc dezc, ZaoJia_GC_Zhys de, ZaoJia_GC_Zhys qd, int preZcsl, int sjgcl_Qd_Precision)
        {
            // Any null argument leaves qdDezc unchanged.
            if (qdDezc == null || dezc == null || de == null || qd == null)
            {
                return;
            }

            // For IsBzj, qdDezc.Sl gains dezc.Sl times de.Yssl, and each Hl gains the dezc Hl
            // times de's own common Sl, each product rounded with preZcsl before it is added.
            if (qd.IsBzj)
            {
                qdDezc.Sl += MathExtension.Round(dezc.Sl * de.Yssl, preZcsl);

                if (CurrentGc.IsSh())
                {
                    var ssQdDezc = qdDezc.GetSsCommon();
                    ssQdDezc.Hl += MathExtension.Round(dezc.GetSsCommon().Hl * de.GetSsCommon().Sl, preZcsl);

                    var shQdDezc = qdDezc.GetShCommon();
                    shQdDezc.Hl += MathExtension.Round(dezc.GetShCommon().Hl * de.GetShCommon().Sl, preZcsl);
                }
                else
                {
                    qdDezc.GetJsCommon().Hl += MathExtension.Round(dezc.GetJsCommon().Hl * de.GetJsCommon().Sl, preZcsl);
                }
            }
            else
            {
                // Otherwise a ratio of de's Sl to qd's Sl is used, rounded with
                // sjgcl_Qd_Precision; a qd Sl of 0 is treated as 1, so the ratio becomes de's Sl.
                // For example, de Sl 3 and qd Sl 12 give 0.25, and dezc.Sl 8 then adds 2 to Hl.
                if (CurrentGc.IsSh())
                {
                    var deYfbl = MathExtension.Round(de.GetSsCommon().Sl / (qd.GetSsCommon().Sl == 0 ? 1 : qd.GetSsCommon().Sl), sjgcl_Qd_Precision);
                    var ssQdDezc = qdDezc.GetSsCommon();
                    ssQdDezc.Hl += MathExtension.Round(dezc.GetSsCommon().Hl * deYfbl, preZcsl);

                    var deShYfbl = MathExtension.Round(de.GetShCommon().Sl / (qd.GetShCommon().Sl == 0 ? 1 : qd.GetShCommon().Sl), sjgcl_Qd_Precision);
                    var shQdDezc = qdDezc.GetShCommon();
                    shQdDezc.Hl += MathExtension.Round(dezc.Sl * deShYfbl, preZcsl);

                    // Sl is overwritten with the accumulated Sh Hl rather than added to, so after
                    // each call it equals the running Sh total.
                    qdDezc.Sl = qdDezc.GetShCommon().Hl;
                }
                else
                {
                    var deYfbl = MathExtension.Round(de.GetJsCommon().Sl / (qd.GetJsCommon().Sl == 0 ? 1 : qd.GetJsCommon().Sl), sjgcl_Qd_Precision);

                    qdDezc.GetJsCommon().Hl += MathExtension.Round(dezc.Sl * deYfbl, preZcsl);
                    // Likewise Sl ends equal to the running Js Hl total.
                    qdDezc.Sl = qdDezc.GetJsCommon().Hl;
                }
            }
        }

        /// <summary>
        /// Replaces rather than adds: Sl and the mode's Hl values are copied from dezc; a null on
        /// either side does nothing.
        /// </summary>
        protected override void SetQdDezcSl(ZaoJia_GC_Dezc qdDezc, ZaoJia_GC_Dezc dezc)
        {
            if (qdDezc != null && dezc != null)
            {
                qdDezc.Sl = dezc.Sl;

                if (CurrentGc.IsSh())
                {
                    var ssQdDezc = qdDezc.GetSsCommon();
                    ssQdDezc.Hl = dezc.GetSsCommon().Hl;

                    var shQdDezc = qdDezc.GetShCommon();
                    shQdDezc.Hl = dezc.GetShCommon().Hl;
                }
                else
                {
                    qdDezc.GetJsCommon().Hl = dezc.GetJsCommon().Hl;
                }
            }
        }

        /// <summary>
        /// The same value goes into Sl and into each Hl of the current mode; a null qdDezc is
        /// ignored.
        /// </summary>
        protected override void SetQdDezcSl_Zero(ZaoJia_GC_Dezc qdDezc, decimal sl)
        {
            if (qdDezc != null)
            {
                qdDezc.Sl = sl;

                if (CurrentGc.IsSh())
                {
                    var ssQdDezc = qdDezc.GetSsCommon();
                    ssQdDezc.Hl = sl;

                    var shQdDezc = qdDezc.GetShCommon();
                    shQdDezc.Hl = sl;
                }
                else
                {
                    qdDezc.GetJsCommon().Hl = sl;
                }
            }
        }
    }
}
