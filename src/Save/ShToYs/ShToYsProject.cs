/*
 * Converts a project held in staged or audit form back into ordinary budget form. ShSaveAsYs marks
 * the project state, then looks up the project's GlobalZaoJia entry by GcGuid. It then switches
 * the project and each engineering node in LstXmTree over to budget state, after first letting
 * CommonHelpers strip audit-removal suffixes and optionally zero amounts. Project-level nodes
 * build an XmRcjHelper that the per-unit conversion later reads, and each node is recalculated
 * last when SaveCommonHelper reports it needs it.
 */
using System;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.ShToYs
{
    /// <summary>
    /// 暂存、审核数据转预算方式<see cref="EnumShProjectState.YsZc"/>、<see cref="EnumShProjectState.YsSc"/>
    /// </summary>
    public class ShToYsProject
    {
        /// <summary>
        /// Each helper below is fetched from SingletonHelper on first access and cached in its
        /// backing field, so later calls reuse the same instance.
        /// </summary>
        private SaveCommon _saveCommonHelper = null;

        public SaveCommon SaveCommonHelper =>
            _saveCommonHelper ?? (_saveCommonHelper = SingletonHelper.GetSingle<SaveCommon>());

        private ShToYsDwgc _shToYsDwgcHelper = null;

        protected ShToYsDwgc ShToYsDwgcHelper =>
            _shToYsDwgcHelper ?? (_shToYsDwgcHelper = SingletonHelper.GetSingle<ShToYsDwgc>());


        private CommonHelpers _commonHelpers = null;

        protected CommonHelpers CommonHelpers =>
            _commonHelpers ?? (_commonHelpers = SingletonHelper.GetSingle<CommonHelpers>());

        /// <summary>
        /// Assigned only in SetXmRcj when the node has project-level rcj. ShDwGcToYs passes
        /// whatever value the most recent SetXmRcj left here, or null if none has run.
        /// </summary>
        protected ShToYsXmRcjSetHelpers XmRcjHelper { get; private set; }

        private ShToYsConvertHelpers _convertHelpers = null;

        protected ShToYsConvertHelpers ConvertHelpers =>
            _convertHelpers ?? (_convertHelpers = SingletonHelper.GetSingle<ShToYsConvertHelpers>());

        /// <summary>
        /// 暂存、审核数据转预算方式<see cref="EnumShProjectState.YsZc"/>、<see cref="EnumShProjectState.YsSc"/>
        /// </summary>
        /// <param name="project">传入历史数据项目对象</param>
        /// <param name="isClearShRemoveData">清除删除的数据</param>
        /// <returns></returns>
        public virtual ZaoJia_Project ShSaveAsYs(ZaoJia_Project project, bool isClearShRemoveData)
        {
            // The state is set before any conversion, so the helpers called below see the project
            // as YsZc.
            project.SetShProjectState(EnumShProjectState.YsZc);

            // Everything below works on the registered GlobalZaoJia entry, and the returned
            // project is taken from it rather than from the argument.
            var globalZaoJia = GlobalZaoJia.ZaoJiaData[project.GcGuid];
            //开始转换数据
            ShDataToYs(globalZaoJia, isClearShRemoveData);


            return globalZaoJia.Project;
        }

        /// <summary>
        /// 转换数据
        /// 标准差异、预算增加、预算删除 数据转换为正常的数据
        /// </summary>
        /// <param name="globalZaoJia"></param>
        /// <param name="isClearShRemoveData"></param>
        protected virtual void ShDataToYs(GlobalZaoJia globalZaoJia, bool isClearShRemoveData)
        {
            ////数据标记为修改状态，某些数据只有改动才回去回写数据库
            ShProjectToYs(globalZaoJia.Project);

            //单位工程数据
            CommonHelpers.HandleShRemoveData(globalZaoJia.LstXmTree, o=>o.GetShExpand(), false, null, o =>
            {
                //去除名称末尾的(审减)
                if (o.Mc.EndsWith("(审减)"))
                {
                    // "(审减)" is four characters, so for example "土建(审减)" (length 6) becomes
                    // Substring(0, 2) = "土建".
                    o.SetGcMc(o.Mc.Substring(0,o.Mc.Length - 4));
                }

                // Amounts are zeroed only on request, so the node's name is cleaned either way but
                // its totals survive when the flag is false.
                if (isClearShRemoveData)
                {
                    ClearGcJe(o);
                }
                

            });

            //工程数据
            foreach (var gc in globalZaoJia.LstXmTree)
            {
                // Every node in the tree goes through the full conversion, including those the
                // callback above just renamed or cleared.
                ShGcToYs(gc, isClearShRemoveData);
            }
        }


        /// <summary>
        /// 清楚工程金额
        /// </summary>
        /// <param name="gc"></param>
        protected virtual void ClearGcJe(ZaoJia_GcBase gc)
        {
            // Every total on the node is reset to zero. Recalculation happens later, in ShGcToYs,
            // and only when IsNeedCal allows it.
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
        }







        //-------------------项目数据---------------------------------
        #region 项目数据

        /// <summary>
        /// 预算方式数据转换
        /// </summary>
        /// <param name="project"></param>
        protected virtual void ShProjectToYs(ZaoJia_Project project)
        {
            // Marking the project modified ensures it is written back, since some data is only
            // saved when it has changed.
            project.SetYsState();

            project.IsModified = true;
        }

        #endregion


//-------------------工程数据---------------------------------
        #region 工程数据

        /// <summary>
        /// 工程转联网预算数据态
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="isClearShRemoveData"></param>
        protected virtual void ShGcToYs(ZaoJia_GcBase gc, bool isClearShRemoveData)
        {
            //公共
            ShGcToYsCommon(gc, isClearShRemoveData);
            // Lb selects the extra handling. 1 and any unknown value use the project-level path, 2
            // does nothing beyond the common step, and 3 uses the unit path.
            switch (gc.Lb)
            {
                //建项工程
                case 1:
                {
                    ShXmGcToYs(gc, isClearShRemoveData);
                }
                    break;
                //单项工程
                case 2:
                {
                    ShDxGcToYs(gc, isClearShRemoveData);
                }
                    break;
                //单位工程
                case 3:
                {
                    ShDwGcToYs(gc, isClearShRemoveData);
                }
                    break;
                default:
                    ShXmGcToYs(gc, isClearShRemoveData);
                    break;
            }

            //最后做计算
            if (SaveCommonHelper.IsNeedCal(gc))
            {
                // Calculation runs after all conversion steps so that it uses the converted data.
                gc.GetProject().Cal.CalAll(gc.GcGuid);
            }
        }

        /// <summary>
        /// Shared first step for every node type: it sets the budget state, strips the audit
        /// suffix, drops the cache flag and converts the node.
        /// </summary>
        protected virtual void ShGcToYsCommon(ZaoJia_GcBase gc, bool isClearShRemoveData)
        {
            gc.SetYsState();

            // The "(审增)" suffix is removed only when the node's current db state is ShZeng. A
            // matching name in any other state keeps the suffix.
            if (gc.GetShExpand().GetCurrentDbShState() == EnumDbShState.ShZeng && gc.Mc.EndsWith("(审增)"))
            {
                //去除末尾的某些字符(审增)
                gc.SetGcMc(gc.Mc.Substring(0, gc.Mc.Length - 4));
            }

            // Clearing IsCached before conversion means the converted node is not treated as
            // holding cached data.
            gc.IsCached = false;

            ConvertHelpers.Convert(gc);
        }

        #region 建项工程的预算方式处理

        /// <summary>
        /// 建项工程转预算方式数据
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="isClearShRemoveData"></param>
        protected virtual void ShXmGcToYs(ZaoJia_GcBase gc, bool isClearShRemoveData)
        {
            // Must run before SetData below, because SetData receives the XmRcjHelper that this
            // call creates.
            SetXmRcj(gc);

            SetXmGcxx(gc);

            //如果项目需要进行单位工程的比较
            if (gc.IsShowXmDwgcData())
            {
                // Unit-level data is only converted at project level when the project is set to
                // show unit data.
                ShToYsDwgcHelper.SetData(gc, isClearShRemoveData, XmRcjHelper, ConvertHelpers);
            }
        }

        protected virtual void SetXmRcj(ZaoJia_GcBase gc)
        {
            // The `?.Count > 0` test skips both a null list and an empty one. In either case
            // XmRcjHelper keeps its earlier value.
            var xmRcjList = gc.GetXmRcjList();
            //需要添加项目级别人材机
            if (xmRcjList?.Count > 0)
            {
                // A new helper is built per project-level node. Its constructor immediately
                // creates the deduplicated rcj copies.
                XmRcjHelper = new ShToYsXmRcjSetHelpers(gc.GetProject());
                foreach (var rcj in xmRcjList)
                {
                    ConvertHelpers.Convert(rcj);
                }
            }
        }
        
        protected virtual void SetXmGcxx(ZaoJia_GcBase gc)
        {
            // CZZT is overwritten from YsCZZT only when YsCZZT is non-empty. Otherwise the
            // existing CZZT stays.
            if (!string.IsNullOrEmpty(gc.GetValue("XMGK", "YsCZZT")))
            {
                gc.SetValue("XMGK", "CZZT", gc.GetValue("XMGK", "YsCZZT"));
            }
        }
       

        #endregion


        /// <summary>
        /// 单项工程数据处理
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="isClearShRemoveData"></param>
        protected virtual void ShDxGcToYs(ZaoJia_GcBase gc, bool isClearShRemoveData)
        {
        }

        /// <summary>
        /// 单位工程数据转预算方式
        /// 1、先把完整的工程数据，变为预算方式数据。
        /// 预算方式修改数据则出现相应的报表和指标数据。
        /// 2、从暂存、审核开始，往回退一个状态，同步标准数据和老数据的差异，指标变化会产生相应的增、删、替换三种情况，续订情况报表指标、合计部分报表指标随着变化
        /// 3、建设单位概况表有不变指标的修改
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="isClearShRemoveData"></param>
        protected virtual void ShDwGcToYs(ZaoJia_GcBase gc, bool isClearShRemoveData)
        {
            // Uses the XmRcjHelper left by the last project-level node, which may be null.
            ShToYsDwgcHelper.SetData(gc, isClearShRemoveData, XmRcjHelper, ConvertHelpers);
        }

        #endregion


    }
}
