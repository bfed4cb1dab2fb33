/*
 * Copies the Js values of each supported item type onto that same item's own fields, then clears
 * the listed expand entries for that type. Each public Convert overload calls the matching virtual
 * SetYsData with the item as both source and target, and then calls ClearExpandData with that
 * type's keys. The SetYsData overloads for ZaoJia_GcBase and ZaoJia_Rcj are empty, so for those
 * types Convert only clears unless a subclass overrides them.
 */
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.Expand;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.JsToYs
{
    public class JsToYsConvertHelpers
    {
        /// <summary>
        /// SetYsData runs before ClearExpandData, so values are read through the Js accessors
        /// before the keyed expand entries are cleared.
        /// </summary>
        public void Convert(ZaoJia_GcBase gc)
        {
            SetYsData(gc, gc);
            ClearExpandData(gc, "GcJsExpand", "JsshGcBackup");
        }

        /// <summary>
        /// Virtual and empty, so the base behaviour for a ZaoJia_GcBase copies nothing.
        /// </summary>
        public virtual void SetYsData(ZaoJia_GcBase fromGc, ZaoJia_GcBase toGc)
        {
        }


        public void Convert(ZaoJia_GC_Zhys zhys)
        {
            SetYsData(zhys, zhys);
            ClearExpandData(zhys, "ZhysJsExpand", "ZhysShExpand", "JsshZhysBackup");
        }

        /// <summary>
        /// Separate from and to parameters let a subclass copy into another object, while Convert
        /// passes the same instance for both.
        /// </summary>
        public virtual void SetYsData(ZaoJia_GC_Zhys fromZhys, ZaoJia_GC_Zhys toZhys)
        {

            var jsExpand = fromZhys.GetJsExpand();

            var jsCommon = jsExpand.GetJsCommon();


            // LockZhdj takes IsHtn from the Js expand itself, and every other field comes from the
            // common block read through it.
            toZhys.LockZhdj = fromZhys.GetJsExpand().IsHtn;
            toZhys.Yssl = jsCommon.Sl;
            toZhys.Cysl = jsCommon.Cysl;
            toZhys.Zhdj = jsCommon.Dj;
            // The target property Q is filled from Jss, so the source and target names differ
            // here.
            toZhys.Q = jsCommon.Jss;
            toZhys.Fl = jsCommon.Fl;
            toZhys.Jsjc = jsCommon.Jsjc;
        }


        public void Convert(ZaoJia_GC_Qtxm qtxm)
        {
            SetYsData(qtxm, qtxm);
            ClearExpandData(qtxm, "QtxmJsExpand", "QtxmShExpand", "JsshQtxmBackup");
        }

        public virtual void SetYsData(ZaoJia_GC_Qtxm fromQtxm, ZaoJia_GC_Qtxm toQtxm)
        {
            // Qtxm reads its common block straight from the item rather than through GetJsExpand
            // as Zhys does.
            var jsCommon = fromQtxm.GetJsCommon();
            toQtxm.Je = jsCommon.Je;
            toQtxm.Jsjc = jsCommon.Jsjc;
        }


        public void Convert(ZaoJia_GC_Zlje zlje)
        {
            SetYsData(zlje, zlje);
            ClearExpandData(zlje, "ZljeJsExpand", "ZljeShExpand", "JsshZljeBackup");
        }

        public virtual void SetYsData(ZaoJia_GC_Zlje fromZlje, ZaoJia_GC_Zlje toZlje)
        {
            var jsCommon = fromZlje.GetJsCommon();
            toZlje.Je = jsCommon.Je;
            toZlje.Fl = jsCommon.Fl;
            toZlje.Jsgs = jsCommon.Jsgs;
        }


        public void Convert(ZaoJia_GC_Zygczg zygczgj)
        {
            SetYsData(zygczgj, zygczgj);
            ClearExpandData(zygczgj, "ZygczgjJsExpand", "ZygczgjShExpand", "JsshZygczgjBackup");
        }

        public virtual void SetYsData(ZaoJia_GC_Zygczg fromZygczgj, ZaoJia_GC_Zygczg toZygczgj)
        {
            var jsCommon = fromZygczgj.GetJsCommon();
            toZygczgj.Je = jsCommon.Je;
            toZygczgj.Jsgs = jsCommon.Jsgs;
        }


        public void Convert(ZaoJia_GC_Jrg jrg)
        {
            SetYsData(jrg, jrg);
            ClearExpandData(jrg, "JrgJsExpand", "JrgShExpand", "JsshJrgBackup");
        }

        public virtual void SetYsData(ZaoJia_GC_Jrg fromJrg, ZaoJia_GC_Jrg toJrg)
        {
            var jsCommon = fromJrg.GetJsCommon();
            toJrg.Sl = jsCommon.Sl;
            toJrg.Dj = jsCommon.Dj;
            toJrg.Sl = jsCommon.Sl;
            toJrg.Jsgs = jsCommon.Jsgs;
        }


        public void Convert(ZaoJia_GC_Zcbfwf zcbfwf)
        {
            SetYsData(zcbfwf, zcbfwf);
            ClearExpandData(zcbfwf, "ZcbfwfJsExpand", "ZcbfwfShExpand", "JsshZcbfwfBackup");
        }

        public virtual void SetYsData(ZaoJia_GC_Zcbfwf fromZcbfwf, ZaoJia_GC_Zcbfwf toZcbfwf)
        {
            var jsCommon = fromZcbfwf.GetJsCommon();
            toZcbfwf.Je = jsCommon.Je;
            toZcbfwf.Jsgs = jsCommon.Jsgs;
            toZcbfwf.Xmjz = jsCommon.Xmjz;
            toZcbfwf.Fl = jsCommon.Fl;
        }

        public void Convert(ZaoJia_GC_Spxcqz spxcqz)
        {
            SetYsData(spxcqz, spxcqz);
            ClearExpandData(spxcqz, "SpxcqzJsExpand", "SpxcqzShExpand", "JsshSpxcqzBackup");
        }

        public virtual void SetYsData(ZaoJia_GC_Spxcqz fromSpxcqz, ZaoJia_GC_Spxcqz toSpxcqz)
        {
            var jsCommon = fromSpxcqz.GetJsCommon();
            toSpxcqz.Sl = jsCommon.Sl;
            toSpxcqz.Dj = jsCommon.Dj;
            toSpxcqz.Sl = jsCommon.Sl;
        }


        public void Convert(ZaoJia_GC_Dwhz dwhz)
        {
            SetYsData(dwhz, dwhz);
            ClearExpandData(dwhz, "DwhzJsExpand", "DwhzShExpand", "JsshDwhzBackup");
        }

        public virtual void SetYsData(ZaoJia_GC_Dwhz fromDwhz, ZaoJia_GC_Dwhz toDwhz)
        {
            var jsCommon = fromDwhz.GetJsCommon();
            toDwhz.Jsgs = jsCommon.Jsgs;
            toDwhz.Fl = jsCommon.Fl;
            // Je is filled from Hj, not from a Je value on the common block.
            toDwhz.Je = jsCommon.Hj;
            toDwhz.Jsjs = jsCommon.Jsjs;
        }

        public void Convert(ZaoJia_Rcj rcj)
        {
            SetYsData(rcj, rcj);

            ClearExpandData(rcj, "RcjJsExpand", "RcjShExpand", "JsshRcjBackup");
        }

        /// <summary>
        /// Empty, so converting a ZaoJia_Rcj only clears its expand keys unless a subclass
        /// overrides this.
        /// </summary>
        public virtual void SetYsData(ZaoJia_Rcj fromRcj, ZaoJia_Rcj toRcj)
        {

        }

        /// <summary>
        /// Calls ClearData on the model's ExpandModel once for each key, in order; an empty key
        /// array clears nothing.
        /// </summary>
        protected void ClearExpandData(IExpandModel expandModel, params string[] keys)
        {
            foreach (var key in keys)
                expandModel.ExpandModel.ClearData(key);
        }
    }
}
