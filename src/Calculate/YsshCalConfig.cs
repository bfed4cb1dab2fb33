/*
 * Reuses ShCalConfig unchanged under its own type name. It adds no members, so every config call,
 * the inherited static helper cache included, behaves exactly as it does in ShCalConfig.
 */
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Interfaces;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Models;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.PropertyHelper;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Calculate
{
    public class YsshCalConfig : ShCalConfig
    {
    }
}
