/*
 * Copies chosen fields from each record of one gc data list onto the object that record's
 * GetJsCommon returns. The data type is fixed in the constructor. SetGcData(gc) fetches the list
 * with gc.GcData(DataType, false), casts it with as to the matching ListEx type, and hands it to
 * the typed overload. Each overload copies a different set of fields, for example only Sl for
 * ZaoJia_GC_Jrg and Dj, Sl and Hj for ZaoJia_GC_Spxcqz.
 */
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.YsToJs
{
    public class YsshSetGcData : IYsshSetGcData
    {
        protected EpDataType DataType { get; }

        public YsshSetGcData(EpDataType dataType)
        {
            DataType = dataType;
        }

        public virtual void SetGcData(ZaoJia_GcBase gc)
        {
            // Any DataType not listed here falls through and does nothing.
            switch (DataType)
            {
                case EpDataType.ZaoJia_GC_Zlje:
                    // The static type of the as cast decides which overload is called at compile
                    // time.
                    SetGcData(gc.GcData(DataType, false) as ListEx<ZaoJia_GC_Zlje>);
                    break;
                case EpDataType.ZaoJia_GC_Zygczg:
                    SetGcData(gc.GcData(DataType, false) as ListEx<ZaoJia_GC_Zygczg>);
                    break;
                case EpDataType.ZaoJia_GC_Jrg:
                    SetGcData(gc.GcData(DataType, false) as ListEx<ZaoJia_GC_Jrg>);
                    break;
                case EpDataType.ZaoJia_GC_Zcbfwf:
                    SetGcData(gc.GcData(DataType, false) as ListEx<ZaoJia_GC_Zcbfwf>);
                    break;
                case EpDataType.ZaoJia_GC_Spxcqz:
                    SetGcData(gc.GcData(DataType, false) as ListEx<ZaoJia_GC_Spxcqz>);
                    break;
            }
        }

        /// <param name="ListZlje"></param>
        public void SetGcData(ListEx<ZaoJia_GC_Zlje> ListZlje)
        {
            // For each record, Fl and Jsgs are copied onto its GetJsCommon object.
            foreach (var item in ListZlje)
            {
                var zlje = item.GetJsCommon();
                zlje.Fl = item.Fl;
                zlje.Jsgs = item.Jsgs;
            }
        }

        /// <param name="ListZygczg"></param>
        public void SetGcData(ListEx<ZaoJia_GC_Zygczg> ListZygczg)
        {
            foreach (var item in ListZygczg)
            {
                var zlje = item.GetJsCommon();
                zlje.Jsgs = item.Jsgs;
            }
        }

        /// <param name="ListJrg"></param>
        public void SetGcData(ListEx<ZaoJia_GC_Jrg> ListJrg)
        {
            foreach (var item in ListJrg)
            {
                var jrg = item.GetJsCommon();
                jrg.Sl = item.Sl;
            }
        }

        /// <param name="ListZcbfwf"></param>
        public void SetGcData(ListEx<ZaoJia_GC_Zcbfwf> ListZcbfwf)
        {
            foreach (var item in ListZcbfwf)
            {
                var jrg = item.GetJsCommon();
                jrg.Jsgs = item.Jsgs;
                // The Jsgs copy is followed by resetting IsBreakHjRelation to false on the target
                // object.
                jrg.IsBreakHjRelation = false;
            }
        }


        /// <param name="ListSpxcqz"></param>
        public void SetGcData(ListEx<ZaoJia_GC_Spxcqz> ListSpxcqz)
        {
            foreach (var item in ListSpxcqz)
            {
                var spxcqz = item.GetJsCommon();
                // Dj, Sl and Hj are all copied as they stand; Hj is not recalculated from Dj and
                // Sl here.
                spxcqz.Dj = item.Dj;
                spxcqz.Sl = item.Sl;
                spxcqz.Hj = item.Hj;
            }
        }
    }
}
