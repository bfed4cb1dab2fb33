/*
 * Builds an ordered list of IJsshSetGcData steps and runs each against one ZaoJia_GcBase when
 * SetData is called. The list is built on first access to SetDataList. Building it also records
 * the JsAddDwhz step in AddNewDataHelperSet, and SetData skips the steps in that set unless
 * isAddNewData is true. Subclasses change the behaviour by overriding CreateDefaultSetList or
 * GetRemoveHelper. YsToJsDwgcImport keeps the base list but replaces SetDataAction on its
 * ZaoJia_GC_Zhys setters.
 */
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.Expand;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.Import;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.YsToJs
{

    public class YsToJsDwgc
    {
        /// <summary>
        /// Sets the data list.
        /// </summary>
        IList<IJsshSetGcData> _setDataList;
        /// <summary>
        /// Sets the data list.
        /// </summary>
        public IList<IJsshSetGcData> SetDataList => _setDataList ?? (_setDataList = CreateDefaultSetList());

        /// <summary>
        /// Gets the add new data helper set.
        /// </summary>
        /// <value>The add new data helper set.</value>
        protected ISet<IJsshSetGcData> AddNewDataHelperSet => _addNewDataHelperSet ?? (_addNewDataHelperSet = new HashSet<IJsshSetGcData>());

        /// <summary>
        /// Filled only inside CreateDefaultSetList. An override that does not call the base method
        /// leaves it empty, and then every step runs regardless of isAddNewData.
        /// </summary>
        ISet<IJsshSetGcData> _addNewDataHelperSet;

        public virtual void SetData(ZaoJia_GcBase gc, bool isAddNewData)
        {
            // Enumerating SetDataList first triggers CreateDefaultSetList, which fills
            // AddNewDataHelperSet before the Contains test below is evaluated.
            foreach (var item in SetDataList)
            {
                // With isAddNewData false the JsAddDwhz step is skipped. With true, every step in
                // the list runs.
                if (isAddNewData || !AddNewDataHelperSet.Contains(item))
                {
                    item.SetGcData(gc);
                }
            }
        }

        /// <summary>
        /// 创建默认的设置行
        /// </summary>
        /// <returns></returns>
        protected virtual IList<IJsshSetGcData> CreateDefaultSetList()
        {
            var _addAdjustHelper = new JsAddDwhz();
            // The same instance is added to the set and placed in the list below, which is what
            // lets the Contains test in SetData match it.
            AddNewDataHelperSet.Add(_addAdjustHelper);
            // SetData runs the steps in this order, so the removal step comes before the setters.
            // The two ZaoJia_GC_Csxm entries use ZaoJia_GC_Zhys records, filtered first by Cslb ==
            // 2 and then by Cslb == 1.
            return new List<IJsshSetGcData>
            {
                new ZhysRemoveDelData(GetRemoveHelper()),  //移除数据
                new JsSetGcData<ZaoJia_GC_Zhys>(EpDataType.ZaoJia_GC_Zhys),
                new JsSetGcData<ZaoJia_GC_Zhys>(EpDataType.ZaoJia_GC_Csxm, o => o.Cslb == 2),
                new JsSetGcData<ZaoJia_GC_Zhys>(EpDataType.ZaoJia_GC_Csxm, o => o.Cslb == 1),
                new YsToJsSetDezcData(),
                new JsSetGcData<ZaoJia_GC_Zlje>(EpDataType.ZaoJia_GC_Zlje),
                new JsSetGcData<ZaoJia_GC_Zygczg>(EpDataType.ZaoJia_GC_Zygczg),
                new JsSetGcData<ZaoJia_GC_Jrg>(EpDataType.ZaoJia_GC_Jrg),
                new JsSetGcData<ZaoJia_GC_Zcbfwf>(EpDataType.ZaoJia_GC_Zcbfwf),
                new JsSetGcData<ZaoJia_GC_Spxcqz>(EpDataType.ZaoJia_GC_Spxcqz),
                new JsSetGcData<ZaoJia_GC_Qtxm>(EpDataType.ZaoJia_GC_Qtxm),
                new JsSetGcData<ZaoJia_GC_Dwhz>(EpDataType.ZaoJia_GC_Dwhz),
                _addAdjustHelper,
                new JsSetGcxx(),
                new JsSetQfblb()
            };
        }

        /// <summary>
        /// Called once, when the list is built. YsshYsToJsDwgc overrides it to supply
        /// DwgcDataYsToShHelpers instead.
        /// </summary>
        protected virtual IjsshRemoveData GetRemoveHelper()
        {
            return SingletonHelper.GetSingle<DwgcDataYsToJsHelpers>();
        }
    }


    public class YsToJsDwgcImport : YsToJsDwgc
    {
        protected override IList<IJsshSetGcData> CreateDefaultSetList()
        {
            var listHelper = base.CreateDefaultSetList();
            // OfType matches all three JsSetGcData<ZaoJia_GC_Zhys> steps: the plain Zhys one and
            // both Csxm ones.
            foreach (var item in listHelper.OfType<JsSetGcData<ZaoJia_GC_Zhys>>())
            {
                // The third argument is ignored. The import helper receives the record together
                // with its GetJsExpand result.
                item.SetDataAction = (gc, zhys, _) =>
                {
                    SingletonHelper.GetSingle<DwgcDataYsToJsImportHelpers>().SetData(gc, zhys, zhys.GetJsExpand());
                };
            }
            return listHelper;
        }
    }
}
