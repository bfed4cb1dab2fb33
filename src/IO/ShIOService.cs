/*
 * Extends the estimate IO service for the review module. It keeps the parent's file and folder
 * lookups and replaces only ShLevel.
 */
using System.Collections.Generic;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using StdList = System.Collections.Generic.List<Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys>;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.IO
{
    /// <summary>
    /// 审核模块Io业务层实现
    /// </summary>
    [Alvorio.NetCore.Factory.ServiceImplAttr(typeof(IIOService), 2, false)]
    public class ShIOService : JsIOService
    {
        /// <summary>
        /// The level is the number of entries in the project's SaveAsDjSh review options. Unlike
        /// the parent's path methods, this does not check zaojiaData for null.
        /// </summary>
        public override int ShLevel(GlobalZaoJia zaojiaData)
        {
            return XmModelExtensions.GetShProjectOptions(zaojiaData.Project).SaveAsDjSh.Count;
        }
    }
}
