/*
 * Converts a project in GlobalZaoJia from budget-review state to settlement state, working in
 * place. ShSaveAsJs marks the project unsaved-settlement and looks up its GlobalZaoJia entry by
 * GcGuid. ShDataToJs then sets project flags, handles removed nodes of LstXmTree and passes each
 * node to ShGcToJs. ShGcToJs applies common state changes and then dispatches on Lb to a per-kind
 * handler. It recalculates the node when SaveCommon reports that this is needed. Helper singletons
 * are fetched lazily and cached in fields, and each step is virtual so subclasses can replace it.
 */
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.ShToJs
{
    /// <summary>
    /// Handles the budget-to-settlement switch for a whole project and its node list.
    /// </summary>
    public class ShToJsProject
    {
        //保存公共类
        private SaveCommon _saveCommonHelper;

        /// <summary>
        /// The singleton is fetched on first access and reused afterwards.
        /// </summary>
        public SaveCommon SaveCommonHelper => _saveCommonHelper ?? (_saveCommonHelper = SingletonHelper.GetSingle<SaveCommon>());


        //电网工程<->结算映射
        private ShToJsDwgc _shToJsDwgcHelper;
        /// <summary>
        /// 电网工程预算信息映射帮助类
        /// </summary>
        protected ShToJsDwgc ShToJsDwgcHelper =>
            _shToJsDwgcHelper ?? (_shToJsDwgcHelper = SingletonHelper.GetSingle<ShToJsDwgc>());


        

        /// <summary>
        /// 项目帮助类
        /// </summary>
        private CommonHelpers _commonHelpers;
        /// <summary>
        /// Fetched lazily like the other helpers; it supplies HandleShRemoveData and ClearSsBackup.
        /// </summary>
        protected CommonHelpers CommonHelpers => _commonHelpers ?? (_commonHelpers = SingletonHelper.GetSingle<CommonHelpers>());



        /// <summary>
        /// 项目另存为结算
        /// </summary>
        /// <param name="project"></param>
        /// <param name="isClearShRemoveData"></param>
        /// <returns></returns>
        public virtual ZaoJia_Project ShSaveAsJs(ZaoJia_Project project, bool isClearShRemoveData)
        {
            //项目设置为结算状态未保存
            project.SetShProjectState(EnumShProjectState.Js_UnSave);
            //项目数据另存为结算数据
            var globalZaoJia = GlobalZaoJia.ZaoJiaData[project.GcGuid];

            // Mutates the global entry in place. The returned Project is the one held by that
            // entry.
            ShDataToJs(globalZaoJia, isClearShRemoveData);
            return globalZaoJia.Project;
        }

        /// <summary>
        /// 数据转换-预算切换结算
        /// </summary>
        /// <param name="globalZaoJia"></param>
        /// <param name="isClearShRemoveData"></param>
        protected virtual void ShDataToJs(GlobalZaoJia globalZaoJia, bool isClearShRemoveData)
        {
            //xm
            ShProjectToJs(globalZaoJia.Project);
            //gcTree
            //删除
            CommonHelpers.HandleShRemoveData(globalZaoJia.LstXmTree, o => o.GetShExpand(), false,
                o => o.GetShExpand(), o =>
                {
                    //去除“审减”
                    if (o.Mc.EndsWith("(审减)"))
                    {
                        // The suffix "(审减)" is four characters long, so a name like "配电工程(审减)" (8
                        // chars) becomes "配电工程".
                        o.SetGcMc(o.Mc.Substring(0,o.Mc.Length-4));
                    }

                    // Removed nodes keep their place in the tree but lose their amounts. The flag
                    // decides whether their settlement common data is wiped too.
                    ClearGcJe(o, isClearShRemoveData);
                });
            //递归处理
            foreach (var item in globalZaoJia.LstXmTree)
            {
                // Every item in LstXmTree goes through the full conversion, including items just
                // handled as removed.
                ShGcToJs(item, isClearShRemoveData);
            }
        }

        /// <summary>
        /// 清空工程的金额
        /// </summary>
        /// <param name="gc"></param>
        protected virtual void ClearGcJe(ZaoJia_GcBase gc, bool isClearShRemoveData)
        {
            // Twelve totals are zeroed: total cost, section and measure sums, other items,
            // provisional, fees, safety, statutory fees, tax, overhead and profit.
            gc.Zzj = 0;
            gc.FbfxHj = 0;
            gc.CsxmHj = 0;
            gc.DjCsxmHj = 0;
            gc.QtxmHj = 0;
            gc.Zgj = 0;
            gc.Jgf = 0;
            gc.Aqwm = 0;
            gc.GfHj = 0;
            gc.SjHj = 0;
            gc.Glf = 0;
            gc.Lr = 0;

            // The cast requires GetShCommon to return a GcJsCommon; any other type throws
            // InvalidCastException.
            if (isClearShRemoveData)
            {
                ((GcJsCommon)gc.GetShCommon()).ClearAll();
            }
        }

        /// <summary>
        /// 项目的预算转结算
        /// </summary>
        /// <param name="project"></param>
        protected virtual void ShProjectToJs(ZaoJia_Project project)
        {
            //项目js状态设置
            project.SetJsState();
            //项目为已修改
            project.IsModified = true;
        }

        /// <summary>
        /// 项目工程树的预算到结算转化处理
        /// </summary>
        protected virtual void ShGcToJs(ZaoJia_GcBase gc, bool isClearShRemoveData)
        {
            //通用处理
            ShGcToJsCommon(gc, isClearShRemoveData);

            //电网工程
            if (gc.Lb == 3)
            {
                // Lb 3 goes to the dwgc mapping, 2 to ShDxGcToJs and any other value to
                // ShXmGcToJs.
                ShDwGcToJs(gc, isClearShRemoveData);
            }
            else if (gc.Lb == 2)
            {
                // ShDxGcToJs has an empty body in this class, so here it does nothing unless a
                // subclass overrides it.
                ShDxGcToJs(gc, isClearShRemoveData);
            }
            else
            {
                // Every Lb other than 2 or 3 is treated as a project-level node.
                ShXmGcToJs(gc, isClearShRemoveData);
            }

            //工程进行重新计算操作
            if (SaveCommonHelper.IsNeedCal(gc))
            {
                // Runs after the per-kind conversion, so the recalculation (totals and
                // percentages) uses the converted data.
                gc.GetProject().Cal.CalAll(gc.GcGuid, EnumCal.Zj_And_Bfb);
            }
        }

        /// <summary>
        /// 预算到结算转换-通用处理
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="isClearShRemoveData">是否需要清空用于做修删项标记部分</param>
        protected virtual void ShGcToJsCommon(ZaoJia_GcBase gc, bool isClearShRemoveData)
        {
            #region 1工程设置js状态
            gc.SetJsState();

            // Only nodes whose current state is Add lose the four-character "(审增)" suffix. A node
            // in any other state keeps its name, even if the name carries that suffix.
            if (gc.GetShExpand().GetCurrentDbShState() == EnumDbShState.Add && gc.Mc.EndsWith("(审增)"))
            {
                gc.SetGcMc(gc.Mc.Substring(0,gc.Mc.Length-4));
            }
            #endregion

            gc.GetJsExpand().ShDataSetJs(gc);

            //强制设置工程IsCached为false
            gc.IsCached = false;
        }

        /// <summary>
        /// 项目树转结算工程
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="isClearShRemoveData"></param>
        protected virtual void ShXmGcToJs(ZaoJia_GcBase gc, bool isClearShRemoveData)
        {
            //项目人材机转结算
            SetXmRcj(gc);

            //项目-"GCXX"处理
            SetXmGcxx(gc);

            //固定单维护的对应展示工程工程
            if (gc.IsShowXmDwgcData())
            {
                // Project-level nodes that display dwgc data get the same mapping as Lb 3 nodes.
                ShToJsDwgcHelper.SetData(gc, isClearShRemoveData);
            }
        }

        /// <summary>
        /// 设置项目级预算-》结算
        /// </summary>
        protected virtual void SetXmRcj(ZaoJia_GcBase gc)
        {
            // Reads the project-level resource list.
            var data = gc.GetXmRcjList();
            // The null-conditional makes a null list compare as false, so both null and empty
            // lists are skipped.
            if (data?.Count > 0)
            {
                // Removed entries go through ConvertShRemoveXmRcj before the loop below resets
                // each entry's ShExpand state to UnChange and clears its backup.
                CommonHelpers.HandleShRemoveData(data, o => o.GetShExpand(), false,
                    o => o.GetShExpand(), ConvertShRemoveXmRcj);

                foreach (var rcj in data)
                {
                    //结算设置修改为无需保存
                    rcj.GetShExpand().SetCurrentDbShState(EnumDbShState.UnChange);

                    //备份清空
                    CommonHelpers.ClearSsBackup(rcj.GetBackup());

                    //预算->审减需保存数据转换
                    rcj.GetJsExpand().ShDataSetJs(gc, rcj);
                }
            }
        }

        /// <summary>
        /// 预算人材机设置结算-删除相关处理
        /// </summary>
        /// <param name="rcj"></param>
        protected virtual void ConvertShRemoveXmRcj(ZaoJia_Rcj rcj)
        {
            // The cast requires the common object to be an XmRcjJsCommon. Each KeyValuePair is
            // deconstructed and only the value is used.
            foreach (var (_, value) in ((XmRcjJsCommon)rcj.GetShCommon()).DwgcRcjDictionary)
            {
                //各工程设置为0
                value.Sl = 0;
                //对应附表也设置为0
                foreach (var (_, rcjFqCommon) in value.DicFqData)
                {
                    // All six quantity fields of every sub-table entry are zeroed, so the removed
                    // resource contributes nothing to any table.
                    rcjFqCommon.Sl = 0;
                    rcjFqCommon.FbfxSl = 0;
                    rcjFqCommon.CsxmSl = 0;
                    rcjFqCommon.TcSl = 0;
                    rcjFqCommon.FbfxTcSl = 0;
                    rcjFqCommon.CsxmTcSl = 0;
                }
            }
        }

        /// <summary>
        /// 项目工程设置-项目工程修改
        /// </summary>
        protected virtual void SetXmGcxx(ZaoJia_GcBase gc)
        {
            //结算“工程待审核”
            gc.CreateOrUpdateValue("XMGK", "CZZT", "1");
        }

        /// <summary>
        /// 电信线路工程转结算
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="isClearShRemoveData"></param>
        protected virtual void ShDxGcToJs(ZaoJia_GcBase gc, bool isClearShRemoveData)
        {
        }

        /// <summary>
        /// 电网工程转结算
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="isClearShRemoveData"></param>
        protected virtual void ShDwGcToJs(ZaoJia_GcBase gc, bool isClearShRemoveData)
        {
            //具体数据处理-维护表
            ShToJsDwgcHelper.SetData(gc, isClearShRemoveData);
        }
    }
}
