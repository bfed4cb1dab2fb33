/*
 * Sets settlement data for a node's adjustment entries. SetGcData walks every list in the
 * dictionary from GetDezcDic and hands each item, with its settlement extension, to the
 * DwgcDataYsToJsHelpers singleton. Keys are ignored, and an empty dictionary does nothing.
 */
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsExpand;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.YsToJs
{
    /// <summary>
    /// 预算转做结算时设置调增调差数据
    /// </summary>
    public class YsToJsSetDezcData: IJsshSetGcData
    {
        private DwgcDataYsToJsHelpers _dwgcDataYsToJsHelpers;
        /// <summary>
        /// Fetched on first use and then reused for every entry.
        /// </summary>
        protected DwgcDataYsToJsHelpers DwgcDataYsToJsHelpers => _dwgcDataYsToJsHelpers ?? (_dwgcDataYsToJsHelpers = SingletonHelper.GetSingle<DwgcDataYsToJsHelpers>());
        /// <summary>
        /// 设置单位工程数据
        /// </summary>
        /// <param name="gc"></param>
        public void SetGcData(ZaoJia_GcBase gc)
        {
            // The dictionary key is deconstructed but not used; only the list contents are
            // processed, in enumeration order.
            foreach (var (id, listEx) in gc.GetDezcDic())
            {
                foreach (var dezc in listEx)
                    DwgcDataYsToJsHelpers.SetData(gc, dezc, dezc.GetJsExpand());
            }
        }
    }
}
