/*
 * Adjusts the user-defined column list for a gc. Only a gc with state 1 on the `Zjxx` view is
 * affected. There, the `IsSet` of the `Zjxx_Htje` column is set to whether the gc `IsHt`. The same
 * list instance is changed in place and returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Settings;
using Alvorio.ZaoJia.NetCore.StandardFunctions.Container;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement
{
    public class JsshCommon : IJsshCommon, ICommonExtension, IMethodCallbackRefresh
    {
        private const byte JsGcType = 1;
        private const byte ShGcType = 2;

        public Action<string> MethodRefreshAction { get; set; }

        /// <summary>
        ///     获取灵活初始化的列
        /// </summary>
        /// <param name="curGc"></param>
        /// <param name="userDefListSxzbl"></param>
        /// <returns></returns>
        public List<ColSet> DoUserDefList(ZaoJia_GcBase curGc, List<ColSet> userDefListSxzbl, string jsfs,
            Dictionary<string, object> dic)
        {
            // Any gc whose state is not 1 gets the list back untouched.
            if (curGc.GcState != 1)
            {
                return userDefListSxzbl;
            }

            // The dictionary must contain a non-null `CurrentNode` entry, or the method throws.
            var viewStyle = dic["CurrentNode"].ToString();
            switch (viewStyle)
            {
                case "Zjxx":

                    //设置合同价不可编辑
                    if (curGc.IsHt())
                    {
                        // The list must contain a `Zjxx_Htje` column, since `FirstOrDefault` would
                        // give null and the assignment would throw. For example, a contract gc
                        // gets `IsSet` true and any other gc gets false.
                        userDefListSxzbl.FirstOrDefault(o => o.ColName == "Zjxx_Htje").IsSet = true;
                    }
                    else
                    {
                        userDefListSxzbl.FirstOrDefault(o => o.ColName == "Zjxx_Htje").IsSet = false;
                    }

                    break;
            }

            return userDefListSxzbl;
        }
    }
}
