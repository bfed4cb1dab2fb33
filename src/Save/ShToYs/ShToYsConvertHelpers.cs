/*
 * Copies values from the common model that each cost entity exposes through its Sh expand data
 * onto that entity's own fields, then clears the entity's expand keys. Each Convert overload
 * follows the same two steps. First it calls a virtual SetYsData, passing the one entity as both
 * source and target. Then it calls ClearExpandData with three keys built from the entity's short
 * name: a Js expand key, an Sh expand key and a Jssh backup key. Because every SetYsData is
 * virtual, a subclass can change what is copied for a given entity type while the clearing step
 * stays fixed.
 */
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.Expand;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using System;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.ShToYs
{
    /// <summary>
    /// C# picks the Convert overload at compile time from the argument's declared type, so an
    /// entity held in a variable of another declared type goes to that type's overload and gets
    /// that overload's copy and keys.
    /// </summary>
    public class ShToYsConvertHelpers
    {      
        #region 基础数据
        /// <summary>
        /// 转换GC类基础数据
        /// </summary>
        /// <param name="gc"></param>
        public void Convert(ZaoJia_GcBase gc)
        {
            // Source and target are the same object, so values are written onto the entity being
            // read. The copy runs before the clear so that it reads the expand data before those
            // keys are emptied.
            SetYsData(gc, gc);
            // The base SetYsData for ZaoJia_GcBase copies nothing, so unless a subclass overrides
            // it, this call only clears the three GcBase keys.
            ClearExpandData(gc, "GcJsExpand", "GcShExpand", "JsshGcBackup");
        }        
        /// <summary>
        /// 转换GC类基础数据
        /// </summary>
        /// <param name="fromGc"></param>
        /// <param name="toGc"></param>
        public virtual void SetYsData(ZaoJia_GcBase fromGc, ZaoJia_GcBase toGc)
        {
        }
        #endregion


        #region 智慧园所
        /// <summary>
        /// 转换智慧园所数据
        /// </summary>
        /// <param name="zhys"></param>
        public void Convert(ZaoJia_GC_Zhys zhys)
        {
            SetYsData(zhys, zhys);
            ClearExpandData(zhys, "ZhysJsExpand", "ZhysShExpand", "JsshZhysBackup");
        }

        /// <summary>
        /// 转换智慧园所数据
        /// </summary>
        /// <param name="fromZhys"></param>
        /// <param name="toZhys"></param>
        public virtual void SetYsData(ZaoJia_GC_Zhys fromZhys, ZaoJia_GC_Zhys toZhys)
        {
            // Unlike the other entity types, which call GetShCommon on the entity directly, this
            // one reaches GetShCommon through GetShExpand and passes false.
            var shModel = fromZhys.GetShExpand().GetShCommon(false);
            // An explicit cast: if the returned model is not a ZhysJsCommon it throws
            // InvalidCastException, and if it is null the property reads below throw
            // NullReferenceException.
            var jsModel = (ZhysJsCommon)shModel;
            // Target and source names differ here: Yssl takes Sl, Zhdj takes Dj and Q takes Jss,
            // while Cysl, Fl and Jsjc keep the same name on both sides.
            toZhys.Yssl = jsModel.Sl;
            toZhys.Cysl = jsModel.Cysl;
            toZhys.Zhdj = jsModel.Dj;
            toZhys.Q = jsModel.Jss;
            toZhys.Fl = jsModel.Fl;
            toZhys.Jsjc = jsModel.Jsjc;
        }
        #endregion


        #region 园区小品
        /// <summary>
        /// 转换园区小品数据
        /// </summary>
        /// <param name="qtxm"></param>
        public void Convert(ZaoJia_GC_Qtxm qtxm)
        {
            SetYsData(qtxm, qtxm);
            ClearExpandData(qtxm, "QtxmJsExpand", "QtxmShExpand", "JsshQtxmBackup");
        }

        /// <summary>
        /// 转换园区小品数据
        /// </summary>
        /// <param name="fromQtxm"></param>
        /// <param name="toQtxm"></param>
        public virtual void SetYsData(ZaoJia_GC_Qtxm fromQtxm, ZaoJia_GC_Qtxm toQtxm)
        {
            var shModel = fromQtxm.GetShCommon();
            // The cast has the same rule as the other types: the common model must be a
            // QtxmJsCommon, or the conversion stops with an exception before anything is cleared.
            var jsModel = (QtxmJsCommon)shModel;
            toQtxm.Je = jsModel.Je;
            toQtxm.Jsjc = jsModel.Jsjc;
        }
        #endregion


        #region 专利工程
        /// <summary>
        /// 转换专利工程数据
        /// </summary>
        /// <param name="zlje"></param>
        public void Convert(ZaoJia_GC_Zlje zlje)
        {
            SetYsData(zlje, zlje);
            ClearExpandData(zlje, "ZljeJsExpand", "ZljeShExpand", "JsshZljeBackup");
        }

        /// <summary>
        /// 转换专利工程数据
        /// </summary>
        /// <param name="fromZlje"></param>
        /// <param name="toZlje"></param>
        public virtual void SetYsData(ZaoJia_GC_Zlje fromZlje, ZaoJia_GC_Zlje toZlje)
        {
            var shModel = fromZlje.GetShCommon();
            // Only Je, Fl and Jsgs are copied. Any other target field keeps its current value,
            // because the target is the source entity itself.
            var jsModel = (ZljeJsCommon)shModel;
            toZlje.Je = jsModel.Je;
            toZlje.Fl = jsModel.Fl;
            toZlje.Jsgs = jsModel.Jsgs;
        }
        #endregion


        #region 自由工程
        /// <summary>
        /// 转换自由工程数据
        /// </summary>
        /// <param name="zygczgj"></param>
        public void Convert(ZaoJia_GC_Zygczg zygczgj)
        {
            SetYsData(zygczgj, zygczgj);
            ClearExpandData(zygczgj, "ZygczgjJsExpand", "ZygczgjShExpand", "JsshZygczgjBackup");
        }

        /// <summary>
        /// 转换自由工程数据
        /// </summary>
        /// <param name="fromZygczgj"></param>
        /// <param name="toZygczgj"></param>
        public virtual void SetYsData(ZaoJia_GC_Zygczg fromZygczgj, ZaoJia_GC_Zygczg toZygczgj)
        {
            var shModel = fromZygczgj.GetShCommon();
            // Only the amount Je and Jsgs are carried over for this entity type.
            var jsModel = (ZygczgjJsCommon)shModel;
            toZygczgj.Je = jsModel.Je;
            toZygczgj.Jsgs = jsModel.Jsgs;
        }
        #endregion


        #region 接入光
        /// <summary>
        /// 转换接入光数据
        /// </summary>
        /// <param name="jrg"></param>
        public void Convert(ZaoJia_GC_Jrg jrg)
        {
            SetYsData(jrg, jrg);
            ClearExpandData(jrg, "JrgJsExpand", "JrgShExpand", "JsshJrgBackup");
        }

        /// <summary>
        /// 转换接入光数据
        /// </summary>
        /// <param name="fromJrg"></param>
        /// <param name="toJrg"></param>
        public virtual void SetYsData(ZaoJia_GC_Jrg fromJrg, ZaoJia_GC_Jrg toJrg)
        {
            var shModel = fromJrg.GetShCommon();
            // Quantity Sl, unit price Dj and Jsgs keep their names from source to target for this
            // entity type.
            var jsModel = (JrgJsCommon)shModel;
            toJrg.Sl = jsModel.Sl;
            toJrg.Dj = jsModel.Dj;
            toJrg.Jsgs = jsModel.Jsgs;
        }
        #endregion


        #region 餐饮、超市、便利等费宛符
        /// <summary>
        /// 转换餐饮、超市、便利等数据
        /// </summary>
        /// <param name="zcbfwf"></param>
        public void Convert(ZaoJia_GC_Zcbfwf zcbfwf)
        {
            SetYsData(zcbfwf, zcbfwf);
            ClearExpandData(zcbfwf, "ZcbfwfJsExpand", "ZcbfwfShExpand", "JsshZcbfwfBackup");
        }

        /// <summary>
        /// 转换餐饮、超市、便利等数据
        /// </summary>
        /// <param name="fromZcbfwf"></param>
        /// <param name="toZcbfwf"></param>
        public virtual void SetYsData(ZaoJia_GC_Zcbfwf fromZcbfwf, ZaoJia_GC_Zcbfwf toZcbfwf)
        {
            var shModel = fromZcbfwf.GetShCommon();
            // Xmjz is copied here and by no other overload in this class.
            var jsModel = (ZcbfwfJsCommon)shModel;
            toZcbfwf.Je = jsModel.Je;
            toZcbfwf.Jsgs = jsModel.Jsgs;
            toZcbfwf.Xmjz = jsModel.Xmjz;
            toZcbfwf.Fl = jsModel.Fl;
        }
        #endregion


        #region 商铺、超市等装修及牌匾
        /// <summary>
        /// 转换商铺、超市等装修及牌匾数据
        /// </summary>
        /// <param name="spxcqz"></param>
        public void Convert(ZaoJia_GC_Spxcqz spxcqz)
        {
            SetYsData(spxcqz, spxcqz);
            ClearExpandData(spxcqz, "SpxcqzJsExpand", "SpxcqzShExpand", "JsshSpxcqzBackup");
        }

        /// <summary>
        /// 转换商铺、超市等装修及牌匾数据
        /// </summary>
        /// <param name="fromSpxcqz"></param>
        /// <param name="toSpxcqz"></param>
        public virtual void SetYsData(ZaoJia_GC_Spxcqz fromSpxcqz, ZaoJia_GC_Spxcqz toSpxcqz)
        {
            var shModel = fromSpxcqz.GetShCommon();
            // The cast requires a SpxcqzJsCommon, just as every overload requires its own matching
            // common type.
            var jsModel = (SpxcqzJsCommon)shModel;
            toSpxcqz.Sl = jsModel.Sl;
            toSpxcqz.Dj = jsModel.Dj;
            toSpxcqz.Sl = jsModel.Sl;
        }
        #endregion


        #region 店外灯箱
        /// <summary>
        /// 转换店外灯箱数据
        /// </summary>
        /// <param name="dwhz"></param>
        public void Convert(ZaoJia_GC_Dwhz dwhz)
        {
            SetYsData(dwhz, dwhz);
            ClearExpandData(dwhz, "DwhzJsExpand", "DwhzShExpand", "JsshDwhzBackup");
        }

        /// <summary>
        /// 转换店外灯箱数据
        /// </summary>
        /// <param name="fromDwhz"></param>
        /// <param name="toDwhz"></param>
        public virtual void SetYsData(ZaoJia_GC_Dwhz fromDwhz, ZaoJia_GC_Dwhz toDwhz)
        {
            var shModel = fromDwhz.GetShCommon();
            var jsModel = (DwhzJsCommon)shModel;
            toDwhz.Jsgs = jsModel.Jsgs;
            toDwhz.Fl = jsModel.Fl;
            // The target's Je is filled from the source's Hj. Every other overload that sets Je
            // reads a source field also named Je.
            toDwhz.Je = jsModel.Hj;
            toDwhz.Jsjs = jsModel.Jsjs;
        }
        #endregion


        #region 绿化工程
        /// <summary>
        /// 转换绿化工程数据
        /// </summary>
        /// <param name="rcj"></param>
        public void Convert(ZaoJia_Rcj rcj)
        {
            // The base SetYsData for ZaoJia_Rcj has an empty body, so without an override this
            // Convert only clears the three Rcj keys.
            SetYsData(rcj, rcj);
            ClearExpandData(rcj, "RcjJsExpand", "RcjShExpand", "JsshRcjBackup");
        }

        /// <summary>
        /// 转换绿化工程数据
        /// </summary>
        /// <param name="fromRcj"></param>
        /// <param name="toRcj"></param>
        public virtual void SetYsData(ZaoJia_Rcj fromRcj, ZaoJia_Rcj toRcj)
        {
        }
        #endregion


        /// <summary>
        /// 清空实体类的指定扩展表的指定键的数据
        /// </summary>
        /// <param name="expandModel"></param>
        protected void ClearExpandData(IExpandModel expandModel, params string[] keys)
        {
            // With no keys the loop does nothing. Both expandModel and its ExpandModel must be
            // non-null when keys are given, because each key is cleared through that member.
            foreach (var key in keys)
            {
                // Keys are cleared one at a time in the order given. If a ClearData call throws,
                // the keys before it have already been cleared and the keys after it are left
                // untouched.
                expandModel.ExpandModel.ClearData(key);
            }
        }
    }
}
