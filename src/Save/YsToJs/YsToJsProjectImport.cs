/*
 * Variant of the budget-to-settlement conversion used on the import path. It swaps in the
 * YsToJsDwgcImport singleton for unit-level nodes. It also overrides per-material setup so the
 * colour mark is kept, while the price lock and IsTc are set as in the base class.
 */
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.YsToJs
{
    /// <summary>
    /// 用于给结算转导入的过程中，实现预算将人材机设置为结算导入数据
    /// </summary>
    public class YsToJsProjectImport: YsToJsProject
    {
        private YsToJsDwgcImport _ysToJsDwgcHelper;
        /// <summary>
        /// The override has its own backing field, so the base class's unit-level step gets the
        /// import helper through this property.
        /// </summary>
        protected override YsToJsDwgc YsToJsDwgcHelper => _ysToJsDwgcHelper ?? (_ysToJsDwgcHelper = SingletonHelper.GetSingle<YsToJsDwgcImport>());
        
        /// <summary>
        /// 转做结算时，设置单项工程下的人材机数据
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="rcj"></param>
        /// <returns></returns>
        protected override RcjJsCommon SetXmRcj(ZaoJia_GcBase gc, ZaoJia_Rcj rcj)
        {
            //导入时候不设置颜色标识
            rcj.IsLockDj = false;

            // Same as the base class apart from ZmColor, which is left unchanged here.
            var result = rcj.GetJsDwgcCommon(gc);
            // 根据类型判断是否需要替换
            result.IsTc = CheckRcjIsNeedTc(rcj);

            return result;
        }
    }
}
