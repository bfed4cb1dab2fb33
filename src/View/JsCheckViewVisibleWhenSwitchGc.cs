/*
 * Supplies two view-visibility checks used when switching projects. JsCheckViewVisibleWhenSwitchGc
 * is registered for type 1. It shows every view whenever gc.IsJs() holds, and it declares
 * GchzFyblbGridView as belonging to type 0. YsshCheckViewVisibleWhenSwitchGc is registered under
 * "YsSh" and extends the audit check. It shows a view only if the view is named in an XML config
 * file and gc.IsYsSh() holds. That config is read once, on first use, and cached in a set for the
 * life of the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ModuleAbsClass;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.View
{
    [ServiceImplAttr(typeof(ICheckViewVisibleWhenSwitchGc), (byte)1, false)]
    public class JsCheckViewVisibleWhenSwitchGc : AbsCheckViewVisibleWhenSwitchGc
    {
        protected override byte BelongGcType => 1;

        /// <summary>
        /// 造价 或 建设工程
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="viewTypeName"></param>
        /// <returns></returns>
        protected override bool IsShowImplement(ZaoJia_GcBase gc, string viewTypeName)
        {
            // Every view name gets the same answer, since viewTypeName is not consulted here.
            return gc.IsJs();
        }

        /// <summary>
        /// 返回 不属于当前对象类型的界面列表
        /// </summary>
        /// <returns></returns>
        protected override IList<Tuple<byte, string[]>> GetOtherGcTypeShowArray()
        {
            IList<Tuple<byte, string[]>> list = new List<Tuple<byte, string[]>>();
            // Lists GchzFyblbGridView under type 0, the one view this class reports as owned by
            // another project type.
            list.Add(new Tuple<byte, string[]>((byte)0, new[] { "GchzFyblbGridView" }));
            return list;
        }
    }

    /// <summary>
    /// 预算审核
    /// </summary>
    [ServiceImplAttr(typeof(ICheckViewVisibleWhenSwitchGc), "YsSh")]
    public class YsshCheckViewVisibleWhenSwitchGc : ShCheckViewVisibleWhenSwitchGc
    {
        IEpLog log = new EpLog(typeof(YsshCheckViewVisibleWhenSwitchGc));

        private Common.Helpers.CommonHelpers _helpers;
        private HashSet<string> _ViewTypeMap;

        protected Common.Helpers.CommonHelpers Helpers
        {
            get
            {
                // Resolved once through the singleton helper, then reused.
                return _helpers ??
                       (_helpers = Alvorio.NetCore.Factory.Helpers.Singleton.SingletonHelper.GetSingle<Common.Helpers.CommonHelpers>());
            }
        }
        /// <summary>
        /// 需要显示的视图
        /// </summary>
        protected HashSet<string> ViewTypeMap
        {
            // Built on first access only; if loading fails the empty set is cached, so later calls
            // never retry and every view stays hidden.
            get { return _ViewTypeMap ?? (_ViewTypeMap = GetVisibleViewType()); }
        }

        protected override bool IsShowImplement(ZaoJia_GcBase gc, string viewTypeName)
        {
            //配置文件中需要显示的视图
            return ViewTypeMap.Contains(viewTypeName) && gc.IsYsSh();
        }

        private HashSet<string> GetVisibleViewType()
        {
            HashSet<string> keyValuePairs = new HashSet<string>();

            try
            {
                var xdocument = new Alvorio.NetCore.Factory.Helpers.XmlHelper(Helpers.GetYsshViewConfigPath()).ToXDocument();
                // Expects a root ViewVisible element; each child's Name attribute is one visible
                // view name, and duplicates collapse in the set.
                var descendants = xdocument.Element("ViewVisible").Elements();
                foreach (var descendant in descendants)
                {
                    keyValuePairs.Add(descendant.Attribute("Name").Value);
                }

                return keyValuePairs;
            }
            catch (Exception e)
            {
                // Any exception, such as a missing root or Name attribute, is logged and the names
                // collected before the failure are returned.
                log.Error("获取配置文件异常", e);
                return keyValuePairs;
            }

        }


    }

}
