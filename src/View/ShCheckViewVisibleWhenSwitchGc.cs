/*
 * Audit-mode visibility check registered for project type 2. Five fixed audit views follow
 * gc.IsSh(). The data-transfer ribbon also needs a comparison state other than 不参与对比, and every
 * other view follows gc.IsOnlyJssh().
 */
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ModuleAbsClass;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.View
{
    [ServiceImplAttr(typeof(ICheckViewVisibleWhenSwitchGc), (byte)2, false)]
    public class ShCheckViewVisibleWhenSwitchGc : AbsCheckViewVisibleWhenSwitchGc
    {
        protected override byte BelongGcType => 2;

        /// <summary>
        /// 审核 建设
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="viewTypeName"></param>
        /// <returns></returns>
        protected override bool IsShowImplement(ZaoJia_GcBase gc, string viewTypeName)
        {
            switch (viewTypeName)
            {
                case "RibbonUpdateSs":
                case "ShGclJssAndBlGrid":
                case "GetGcCzzt":
                case "RibbonContrastMatchView":
                case "ShGchzFzView":
                    return gc.IsSh();

                case "RibbonDataTra":
                    // The two branches differ only in IsHt(), so the result reduces to IsSh() with
                    // DbShState not 不参与对比, whatever IsHt() returns.
                    return (gc.IsHt() && gc.IsSh() &&
                            gc.GetShExpand().DbShState != EnumDbShState.不参与对比) ||
                           (!gc.IsHt() && gc.IsSh() && gc.GetShExpand().DbShState != EnumDbShState.不参与对比);

                default:
                    // Any view name not listed above, including null, falls through to here.
                    return gc.IsOnlyJssh();
            }
        }
    }
}
