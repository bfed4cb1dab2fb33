/*
 * Extends YsToJsDwgc with a second, lazily built list of YsshSetGcData steps that run after every
 * base step. It also replaces the base removal helper with DwgcDataYsToShHelpers. The fields share
 * their names with the base class's private fields, but they are separate storage.
 */
using System.Collections.Generic;
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.EpFrame;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.YsToJs
{

    public class YsshYsToJsDwgc : YsToJsDwgc
    {
        /// <summary>
        /// Sets the data list.
        /// </summary>
        IList<IYsshSetGcData> _setDataList;
        /// <summary>
        /// Sets the data list.
        /// </summary>
        public IList<IYsshSetGcData> SetDataListYssh => _setDataList ?? (_setDataList = CreateDefaultSetListYssh());

        ISet<IYsshSetGcData> _addNewDataHelperSet;
        ISet<IYsshSetGcData> AddNewDataHelperSetYssh => _addNewDataHelperSet ?? (_addNewDataHelperSet = new HashSet<IYsshSetGcData>());

        public override void SetData(ZaoJia_GcBase gc, bool isAddNewData)
        {
            // The base steps run first and honour isAddNewData. The steps in this list then run
            // unconditionally.
            base.SetData(gc, isAddNewData);
            foreach (var item in SetDataListYssh)
            {
                item.SetGcData(gc);
            }
        }

        protected override IjsshRemoveData GetRemoveHelper()
        {
            return SingletonHelper.GetSingle<DwgcDataYsToShHelpers>();
        }

        /// <summary>
        /// 创建默认的设置行
        /// </summary>
        /// <returns></returns>
        protected virtual IList<IYsshSetGcData> CreateDefaultSetListYssh()
        {
            // Each step is created with its data type as the constructor parameter.
            // ZaoJia_GC_Spxcqz is not listed, so that overload is never reached from this list.
            return new List<IYsshSetGcData>
            {
                GlobalEpFrameFunctions.CreateObjectWithParams<YsshSetGcData>(typeof(YsshSetGcData), EpDataType.ZaoJia_GC_Zlje),
                GlobalEpFrameFunctions.CreateObjectWithParams<YsshSetGcData>(typeof(YsshSetGcData), EpDataType.ZaoJia_GC_Zygczg),
                GlobalEpFrameFunctions.CreateObjectWithParams<YsshSetGcData>(typeof(YsshSetGcData), EpDataType.ZaoJia_GC_Jrg),
                GlobalEpFrameFunctions.CreateObjectWithParams<YsshSetGcData>(typeof(YsshSetGcData), EpDataType.ZaoJia_GC_Zcbfwf)
            };
        }
    }
}
