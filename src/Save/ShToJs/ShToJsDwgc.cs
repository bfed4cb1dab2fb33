/*
 * Resets a unit-level ZaoJia_GcBase by running an ordered list of IJsshSetGcData handlers over it.
 * The list is built on the first read of SetDataList by CreateDefaultSetList, and every later
 * SetData call on the same instance reuses it. For each handler, SetData first passes the clear
 * flag if the handler implements ISetClearShRemoveData, then calls SetGcData with the unit. Most
 * handlers get an EpDataType, accessor lambdas and one of the ConvertShRemove methods, which zero
 * amounts and blank formula strings on the entity and on the object its GetShCommon returns.
 */
using System.Collections.Generic;
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.Backup;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Backup;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.ShToJs
{
    /// <summary>
    /// 上海到结算，单位工程新增时，将本地化的数据清空
    /// </summary>
    public class ShToJsDwgc
    {
        /// <summary>
        /// Cached handler list; it stays null until SetDataList is first read.
        /// </summary>
        private IList<IJsshSetGcData> _setDataList;

        public IList<IJsshSetGcData> SetDataList
        {
            // The ?? assignment runs CreateDefaultSetList at most once per instance, so every
            // SetData call uses the same handler objects.
            get { return _setDataList ?? (_setDataList = CreateDefaultSetList()); }
        }

        /// <summary>
        /// 对数据的清空数量、单价、合价、金额、计算公式、计算基础、本地父节点位置，回填xxx_Js等字段进行回填
        /// </summary>
        /// <param name="gc">要回填的数据</param>
        public void SetData(ZaoJia_GcBase gc, bool isClearShRemoveData)
        {
            // Handlers run in list order, so the order of entries in CreateDefaultSetList is the
            // order they are applied to gc.
            foreach (var jsshSetGcData in SetDataList)
            {
                // Only handlers that implement ISetClearShRemoveData are given
                // isClearShRemoveData, and they get it before their SetGcData runs. This code does
                // not pass the flag to the other handlers.
                if (jsshSetGcData is ISetClearShRemoveData setClearShRemove)
                {
                    setClearShRemove.SetIsClearShRemoveData(isClearShRemoveData);
                }

                jsshSetGcData.SetGcData(gc);
            }
        }

        /// <summary>
        /// Virtual so that a subclass can supply a different set of handlers. It is reached only
        /// through SetDataList, so a subclass gets one call per instance.
        /// </summary>
        protected virtual IList<IJsshSetGcData> CreateDefaultSetList()
        {
            // The two ShToJsSetZhysData entries differ only in EpDataType (ShYzrdl and ShYzrfl)
            // and share ConvertShRemoveZhys. Each later entry pairs its EpDataType with a
            // ConvertShRemove method typed to the matching entity.
            return new List<IJsshSetGcData>
            {
                new ZhysRemoveDelData(
                    SingletonHelper.GetSingle<DwgcDataYsToJsHelpers>()
                ),
                new ShToJsSetZhysData(
                    EpDataType.ShYzrdl, 
                    o => o.GetShExpand(), 
                    o => o.GetBackup(), 
                    o => o.GetShExpand(), 
                    ConvertShRemoveZhys
                ),
                new ShToJsSetZhysData(
                    EpDataType.ShYzrfl,
                    o => o.GetShExpand(),
                    o => o.GetBackup(),
                    o => o.GetShExpand(),
                    ConvertShRemoveZhys
                ),
                new ShToJsSetDezcData(),
                
                
                new ShToJsSetQtxmData<ZaoJia_GC_Zlje>(EpDataType.ShGclje, o => o.GetShExpand(), o => o.GetBackup(), 
                    o => o.GetShExpand(), ConvertShRemoveZlje),
                new ShToJsSetQtxmData<ZaoJia_GC_Zygczg>(EpDataType.ShGczgj, o => o.GetShExpand(), o => o.GetBackup(), 
                    o => o.GetShExpand(), ConvertShRemoveZygczgj),
                new ShToJsSetQtxmData<ZaoJia_GC_Jrg>(EpDataType.ShGcjrg, o => o.GetShExpand(), o => o.GetBackup(), 
                    o => o.GetShExpand(), ConvertShRemoveJrg),
                new ShToJsSetQtxmData<ZaoJia_GC_Zcbfwf>(EpDataType.ShGczcbfwf, o => o.GetShExpand(), o => o.GetBackup(), 
                    o => o.GetShExpand(), ConvertShRemoveZcbfwf),
                new ShToJsSetQtxmData<ZaoJia_GC_Spxcqz>(EpDataType.ShGcspxcqz, o => o.GetShExpand(), o => o.GetBackup(), 
                    o => o.GetShExpand(), ConvertShRemoveSpxcqz),


                new ShToJsSetGcData_Sp<ZaoJia_GC_Qtxm>(EpDataType.ShGcqtxm, 
                    o => o.GetShExpand(), o => o.GetBackup(), 
                    o => o.GetShExpand(), ConvertShRemoveQtxm),
                
                //单位汇总
                new ShToJsSetGcData_Sp<ZaoJia_GC_Dwhz>(EpDataType.ShGcdwhz, 
                    o => o.GetShExpand(), o => o.GetBackup(), 
                    o => o.GetShExpand(), ConvertShRemoveDwhz),
            };
        }

        /// <summary>
        /// 转换成结算文件对应的值
        /// </summary>
        /// <param name="zhys"></param>
        protected virtual void ConvertShRemoveZhys(ZaoJia_GC_Zhys zhys)
        {
            // The entity's own quantity, rates, totals, Fl and Jsjc are reset first, whatever kind
            // of node it is.
            zhys.LockZhdj = false;
            zhys.Yssl = 0;
            zhys.Zhdj = 0;
            zhys.Zhhj = 0;
            zhys.Fl = 0;
            zhys.Jsjc = "";
            zhys.Zjf = 0;
            zhys.Zjfhj = 0;

            // Zjf and ZjfHj on the Sh common data are cleared for every node before the
            // kind-specific branches below.
            var shData = zhys.GetShCommon(false);
            shData.Zjf = 0;
            shData.ZjfHj = 0;
            // IsDe nodes clear only Sl and Jss and then return early, so shData.Hj is left
            // unchanged for them.
            if (zhys.IsDe())
            {
                shData.Sl = 0;
                shData.Jss = "";
                return;
            }

            shData.Hj = 0;

            // IsQd nodes also clear Cysl, in addition to Sl and Jss.
            if (zhys.IsQd())
            {
                shData.Sl = 0;
                shData.Cysl = 0;
                shData.Jss = "";
            }

            if (zhys.IsZjcs())
            {
                zhys.Zhdj = 0;
                zhys.Zhhj = 0;
            }
        }

        protected virtual void ConvertShRemoveQtxm(ZaoJia_GC_Qtxm qtxm)
        {
            qtxm.Je = 0;
            qtxm.Jsjc = "";

            // The explicit casts here and in the methods below throw InvalidCastException if
            // GetShCommon returns an object of another type.
            var shData = (QtxmJsCommon)qtxm.GetShCommon();
            shData.Je = 0;
            shData.Jsjc = "";
        }

        protected virtual void ConvertShRemoveZlje(ZaoJia_GC_Zlje zlje)
        {
            zlje.Je = 0;
            zlje.Jsgs = "";
            zlje.Fl = 0;

            var shData = (ZljeJsCommon)zlje.GetShCommon();
            shData.Je = 0;
            shData.Fl = 0;
            shData.Jsgs = "";
        }

        protected virtual void ConvertShRemoveZygczgj(ZaoJia_GC_Zygczg zygczgj)
        {
            zygczgj.Je = 0;
            zygczgj.Jsgs = "";

            var shData = (ZygczgjJsCommon)zygczgj.GetShCommon();
            shData.Je = 0;
            shData.Jsgs = "";
        }

        protected virtual void ConvertShRemoveJrg(ZaoJia_GC_Jrg jrg)
        {
            jrg.Dj = 0;
            jrg.Sl = 0;
            jrg.Hj = 0;
            jrg.Jsgs = "";

            // The price, quantity, total and formula are cleared on the entity and again on the Sh
            // data, so both hold the same zero state.
            var shData = (JrgJsCommon) jrg.GetShCommon();
            shData.Dj = 0;
            shData.Sl = 0;
            shData.Hj = 0;
            shData.Jsgs = "";
        }

        protected virtual void ConvertShRemoveZcbfwf(ZaoJia_GC_Zcbfwf zcbfwf)
        {
            zcbfwf.Je = 0;
            zcbfwf.Jsgs = "";
            zcbfwf.Jsjc = "";
            zcbfwf.Fl = 0;
            zcbfwf.Xmjz = 0;

            // Jsjc is blanked on the entity, but on the Sh data only Je, Xmjz, Fl and Jsgs are
            // reset.
            var shData = (ZcbfwfJsCommon) zcbfwf.GetShCommon();
            shData.Je = 0;
            shData.Xmjz = 0;
            shData.Fl = 0;
            shData.Jsgs = "";
        }

        protected virtual void ConvertShRemoveSpxcqz(ZaoJia_GC_Spxcqz spxcqz)
        {
            spxcqz.Dj = 0;
            spxcqz.Sl = 0;
            spxcqz.Hj = 0;

            // Only the three numeric values are reset for this type. No formula or basis string is
            // touched on either the entity or the Sh data.
            var shData = (SpxcqzJsCommon) spxcqz.GetShCommon();
            shData.Hj = 0;
            shData.Dj = 0;
            shData.Sl = 0;
        }

        protected virtual void ConvertShRemoveDwhz(ZaoJia_GC_Dwhz dwhz)
        {
            dwhz.Fl = 0;
            dwhz.Je = 0;
            dwhz.Jsyj = "";
            dwhz.Jsgs = "";

            // On the Sh data the amount is cleared through Hj, not Je, together with Fl, Jsgs and
            // Jsyj.
            var shData = (DwhzJsCommon)dwhz.GetShCommon();
            shData.Hj = 0;
            shData.Fl = 0;
            shData.Jsgs = "";
            shData.Jsyj = "";
        }
    }
}
