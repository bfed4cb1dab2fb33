/*
 * Turns a loaded budget-stage project into a settlement-stage project in place, working on the
 * GlobalZaoJia entry keyed by the project's GcGuid. YsDataToJs marks the project and then passes
 * each node of LstXmTree through YsGcToJs. That method sets the node mode, runs the shared step
 * (optional "Ht" backup, state flags, report templates) and then dispatches on the node kind to
 * item-level, single-item or unit-level handling. Nodes that SaveCommon reports as needing it are
 * then recalculated. On request, default single-item nodes are appended after the walk. Helpers
 * are singletons fetched on first use, and almost every step is virtual so a subclass can replace
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using IOFunctions = Alvorio.ZaoJia.NetCore.CommonAPI.IOFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsExpand;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.YsToJs
{
    public class YsToJsProject
    {
        /// <summary>
        /// Backing fields for the properties below, each filled on first access and then reused.
        /// </summary>
        private Alvorio.NetCore.Factory.IEpLog _log;
        private ReportEnumHelper _reportEnumHelper;
        private SaveCommon _saveCommonHelper;
        private IOFunctions_STD _ioApi;
        private YsToJsDwgc _ysToJsDwgcHelper;
        private YsshYsToJsDwgc _ysshYsToJsDwgcHelper;

        public ReportEnumHelper ReportEnumHelper => _reportEnumHelper ??= ReportEnumHelper.GetInstance();
        protected Alvorio.NetCore.Factory.IEpLog Log => _log ??= new Alvorio.NetCore.Factory.EpLog(GetType());

        public SaveCommon SaveCommonHelper => _saveCommonHelper ??= SingletonHelper.GetSingle<SaveCommon>();
        protected IOFunctions_STD IoApi => _ioApi ??= IOFunctions_STD.GetInstance();
        /// <summary>
        /// Virtual so a subclass can supply a different unit-level helper; YsDwGcToJs always reads
        /// it through this property.
        /// </summary>
        protected virtual YsToJsDwgc YsToJsDwgcHelper => _ysToJsDwgcHelper ??= SingletonHelper.GetSingle<YsToJsDwgc>();
        public YsshYsToJsDwgc YsshToJsDwgcHelper => _ysshYsToJsDwgcHelper ??= SingletonHelper.GetSingle<YsshYsToJsDwgc>();


        /// <summary>
        /// 预算另存为结算，返回结算
        /// </summary>
        /// <param name="ysProject"></param>
        /// <returns></returns>
        public ZaoJia_Project YsSaveAsJs(ZaoJia_Project ysProject, bool isAddNewData, bool isHtn, bool isYssh = false)
        {
            // The project must already be loaded in ZaoJiaData, because the conversion edits that
            // loaded data rather than the argument.
            var jsGlobalZaoJia = GlobalZaoJia.ZaoJiaData[ysProject.GcGuid];
            YsDataToJs(jsGlobalZaoJia, isAddNewData, isHtn, isYssh);
            // Returns the project held by the global entry after conversion, not the ysProject
            // reference that was passed in.
            return jsGlobalZaoJia.Project;
        }


        /// <summary>
        /// 预算数据转做结算
        /// </summary>
        /// <param name="globalZaoJia"></param>
        /// <param name="isAddNewData">是否需要增加单项，按费用分摊</param>
        /// <returns></returns>
        public virtual void YsDataToJs(GlobalZaoJia globalZaoJia, bool isAddNewData, bool isHtn, bool isYssh = false)
        {
            //项目文件信息
            YsProjectToJs(globalZaoJia.Project);

            //遍历所有节点
            foreach (var gc in globalZaoJia.LstXmTree)
            {
                // Every node is converted with the same flags, in list order.
                YsGcToJs(gc, isAddNewData, isHtn, isYssh);
            }

            //增加默认单项
            if (isAddNewData)
            {
                // Runs after the loop, so the new nodes are not walked by YsGcToJs; adding them
                // inside the foreach would change the list while it is being enumerated.
                JsAddDx(globalZaoJia);
            }
        }

        #region 预算转做结算


        /// <summary>
        /// 预算项目转做结算项目
        /// </summary>
        /// <param name="project"></param>
        protected virtual void YsProjectToJs(ZaoJia_Project project)
        {
            project.SetJsState();

            // Set after the state switch so the project counts as changed.
            project.IsModified = true;
        }

        /// <summary>
        /// 工程造价文件节点转做结算
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="isAddNewData"></param>
        /// <param name="isHtn"></param>
        /// <param name="isYssh">是否转额度审核结算</param>
        public virtual void YsGcToJs(ZaoJia_GcBase gc, bool isAddNewData, bool isHtn, bool isYssh = false)
        {
            // Only isYssh picks the mode, so isHtn alone still gives 合同结算.
            gc.GcMode = isYssh ? (byte)GcModeEnum.额度审核结算 : (byte)GcModeEnum.合同结算;

            // Passing isHtn || isYssh means a Yssh conversion always takes the "Ht" backup and
            // sets IsHtn true, even when isHtn is false.
            YsGcToJsCommon(gc, isHtn || isYssh);

            // 单项工程 goes to YsDxGcToJs, whose body is empty in this class. 单位工程 goes to YsDwGcToJs,
            // and any other Lb value goes to YsXmGcToJs.
            switch (gc.Lb)
            {
                case (byte)GcLbEnum.单项工程:
                    YsDxGcToJs(gc, isAddNewData, isYssh);
                    break;
                case (byte)GcLbEnum.单位工程:
                    YsDwGcToJs(gc, isAddNewData, isYssh);
                    break;
                default:
                    YsXmGcToJs(gc, isAddNewData, isYssh);
                    break;
            }

            // Recalculation with CalAdjust runs after the kind-specific step, so it sees the
            // converted data; nodes SaveCommon rejects are not recalculated.
            if (SaveCommonHelper.IsNeedCal(gc))
            {
                gc.GetProject().Cal.CalAll(gc.GcGuid, EnumCal.CalAdjust);
            }
        }


        /// <summary>
        /// 项目、单项、单位工程通用转做结算部分
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="isHtn"></param>
        protected virtual void YsGcToJsCommon(ZaoJia_GcBase gc, bool isHtn)
        {
            if (isHtn)
            {
                // The backup is taken before any state changes, so the "Ht" copy holds the
                // budget-stage data.
                SaveCommonHelper.SaveGcBackup(gc, "Ht");
            }

            gc.SetJsState();

            // IsHtn is written on every call, so a false value overwrites an earlier true one.
            gc.GetJsExpand().IsHtn = isHtn;

            gc.IsCached = false;

            // 以下为数据处理
            if (gc.Lb != 1)
            {
                // Every node whose Lb is not 1 gets CZZT in group XMGK overwritten with "3"; nodes
                // with Lb 1 keep their value at this point.
                gc.CreateOrUpdateValue("XMGK", "CZZT", "3");
            }

            gc.LockQtxm = false;

            // Reports are synced last, after the node is already in settlement state.
            UpdateReport(gc);
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="gc"></param>
        protected virtual void UpdateReport(ZaoJia_GcBase gc)
        {
            if (gc == null) return;

            // Mode 0 adds nothing. Mode 1 keys report lists by the node's own GcGuid, and any
            // other mode keys them by gc.Xm.GcGuid.
            if (GlobalZaoJia.gSet.SoftInfo.BasicInfo.ReportMode == 0) return; //检测用户选择的成果表同步模式 ：未确认同步，单位工程同步，项目同步

            // Asks for the node's report data before DicReport is read below.
            gc.GcData(Alvorio.NetCore.Factory.EpDataType.Report);

            var dicReport = GlobalZaoJia.ZaoJiaData[gc.ProjectGcGuid].DicReport;
            var ioApi = Alvorio.ZaoJia.NetCore.CommonAPI.IOFunctions.GetInstance();
            var ioFunctions = IOFunctions_STD.GetInstance();
            // The template list is read once, then reused, and is read again only if it is null or
            // empty.
            if (IOFunctions_STD.ReportMbList == null || IOFunctions_STD.ReportMbList.Count == 0)
            {
                ioFunctions.ReadReportTree();
            }

            if (GlobalZaoJia.gSet.SoftInfo.BasicInfo.ReportMode == 1)
            {
                //检测此工程已经编辑过成果表--单位工程工程同步
                if (dicReport.Count != 0 && dicReport.ContainsKey(gc.GcGuid) && dicReport[gc.GcGuid].Any(o => ReportEnumHelper.IsJsHtnReport(o.State)))
                {
                    // If this node already has a report that passes IsJsHtnReport, nothing is
                    // added, so repeated conversions do not duplicate templates.
                    return;
                }

                //把成果表的合同部分加进来
                if (dicReport.Count == 0 || !dicReport.ContainsKey(gc.GcGuid))
                {
                    // When there is no entry, all templates for this Lb are stored, budget ones
                    // included, as the list DeepCopyWithSerialize returns rather than the template
                    // list itself.
                    var mbList = ioApi.DeepCopyWithSerialize(IOFunctions_STD.ReportMbList[gc.Lb]);
                    dicReport.Add(gc.GcGuid, mbList);
                }
                else
                {
                    // An existing entry keeps its budget reports and only non-budget templates are
                    // appended; for example, with templates {budget A, settlement B} and an entry
                    // {A}, the entry becomes {A, B}.
                    var lst = IOFunctions_STD.ReportMbList[gc.Lb].Where(o => !ReportEnumHelper.IsYsReport(o.State)).ToList();

                    var mbList = ioApi.DeepCopyWithSerialize(lst);
                    if (dicReport.ContainsKey(gc.GcGuid))
                    {
                        dicReport[gc.GcGuid].AddRange(mbList);
                    }
                }
            }
            else
            {   //检测此工程已经编辑过成果表--项目同步
                // At project level one entry is shared by all nodes of the project, so once an
                // earlier node has added a report that passes IsJsHtnReport, later nodes return
                // here.
                if (dicReport.Count != 0 && dicReport.ContainsKey(gc.Xm.GcGuid) && dicReport[gc.Xm.GcGuid].Any(o => ReportEnumHelper.IsJsHtnReport(o.State)))
                {
                    return;
                }

                if (dicReport.Count == 0 || !dicReport.ContainsKey(gc.Xm.GcGuid))
                {
                    var lst = new ListEx<ZaoJia_GC_Report>();
                    // The templates of every Lb are merged into one list for the project entry.
                    IOFunctions_STD.ReportMbList.Values.ForEach(o =>
                    {
                        lst.AddRange(ioApi.DeepCopyWithSerialize(o));
                    });

                    dicReport.Add(gc.Xm.GcGuid, lst);
                }
                else
                {
                    var lst = new ListEx<ZaoJia_GC_Report>();
                    IOFunctions_STD.ReportMbList.Values.ForEach(o =>
                    {
                        // Same as the branch above, but every Lb is filtered so only non-budget
                        // templates are appended.
                        lst.AddRange(ioApi.DeepCopyWithSerialize(o.Where(p => !ReportEnumHelper.IsYsReport(p.State)).ToList()));
                    });
                    if (dicReport.ContainsKey(gc.Xm.GcGuid))
                    {
                        dicReport[gc.Xm.GcGuid].AddRange(lst);
                    }
                }
            }
        }


        /// <summary>
        /// 预算项目文件节点转做结算
        /// </summary>
        protected virtual void YsXmGcToJs(ZaoJia_GcBase gc, bool isAddNewData, bool isYssh)
        {
            // Material settlement data is set before the project information is changed.
            SetXmRcj(gc);
            SetXmGcxx(gc, isYssh);
        }

        /// <summary>
        /// 转做结算计算材料价差使用
        /// </summary>
        /// <param name="gc"></param>
        /// <returns></returns>
        protected virtual void SetXmRcj(ZaoJia_GcBase gc)
        {
            var gcProjectRcjList = gc.GetXmRcjList();
            // With no project materials this returns early, and the "Ht" material backup below is
            // skipped as well.
            if (gcProjectRcjList == null || gcProjectRcjList.Count <= 0)
            {
                return;
            }

            // Only nodes that SaveCommon says need calculation get material settings.
            var calGcList = gc.GetProjectGcList().Where(SaveCommonHelper.IsNeedCal);
            foreach (var calGc in calGcList)
            {
                // A material belongs to a node when its LstRefGId holds that node's GId; a null
                // LstRefGId gives null, which fails == true and so excludes the material.
                var dwgcRcjList = gcProjectRcjList.Where(o => o.LstRefGId?.Contains(calGc.GId) == true).ToList();
                SetXmRcjByDwgc(calGc, dwgcRcjList);
            }

            // 保存一份yjsht的数据
            SaveCommonHelper.XmRcjBackupHelper.SaveGcBackup(gc, "Ht");
        }

        /// <summary>
        /// 预算项目文件节点转做结算
        /// 设置工程信息专业等内容
        /// </summary>
        protected virtual void SetXmGcxx(ZaoJia_GcBase gc, bool isYssh = false)
        {
            // The state is read here, before CZZT can be overwritten with "3" further down.
            var czzt = gc.GetCzzt();
            var gcModeValueKey = string.Empty;
            switch (czzt)
            {
                case (byte)GcCzztEnum.招标:
                    gcModeValueKey = "ZSM_Zb";
                    break;
                case (byte)GcCzztEnum.投标:
                    gcModeValueKey = "ZSM_Tb";
                    break;
                default:
                    break;
            }
            // Any state other than 招标 or 投标 leaves the node untouched.
            if (string.IsNullOrEmpty(gcModeValueKey))
                return;
            // 额度审核转结算前，需要保存之前为额度审核时的工程状态，此时无法获取到之前的工程状态
            if (!isYssh)
                gc.CreateOrUpdateValue("XMGK", "CZZT", "3");

            gc.SetGcxx();
            // Copies the value of the chosen key into ZSM_Js; for example, a 投标 node gets the
            // value of ZSM_Tb.
            gc.SetValue("XMGK", "ZSM_Js", gc.GetValue("XMGK", gcModeValueKey));
        }

        #region 单项工程节点

        /// <summary>
        /// 设置需要变更 等 单项工程的人材机数据
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="dwgcRcjList"></param>
        protected virtual void SetXmRcjByDwgc(ZaoJia_GcBase gc, IList<ZaoJia_Rcj> dwgcRcjList)
        {
            // Each material first gets its colour, lock and IsTc reset through the per-material
            // overload.
            foreach (var rcj in dwgcRcjList)
            {
                SetXmRcj(gc, rcj);
            }

            SetDwgcZyclRcj(gc, dwgcRcjList);
        }

        /// <summary>
        /// 单位工程主要材料
        /// </summary>
        protected virtual void SetDwgcZyclRcj(ZaoJia_GcBase gc, IList<ZaoJia_Rcj> dwgcRcjList)
        {
            // If any material in this node's list has IsCetz or IsZstz set, the main-material
            // marking below is skipped for the whole list.
            if (dwgcRcjList.Any(o => o.IsCetz || o.IsZstz))
            {
                return;
            }

            foreach (var rcj in dwgcRcjList)
            {
                // Materials with unit "%" are never marked.
                if ("%".Equals(rcj.Dw))
                {
                    continue;
                }

                var jsDwgcCommon = rcj.GetJsDwgcCommon(gc);
                // Entries whose Ghfs is 1 are left as they are.
                if (jsDwgcCommon.Ghfs == 1)
                {
                    continue;
                }

                // This step can only turn IsTc on; it never clears what SetXmRcj already set.
                if (CheckIsZycl(gc, rcj))
                {
                    jsDwgcCommon.IsTc = true;
                }
            }
        }

        /// <summary>
        /// 检测是否价格变动的材料
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="rcj"></param>
        /// <returns></returns>
        protected virtual bool CheckIsZycl(ZaoJia_GcBase gc, ZaoJia_Rcj rcj)
        {
            // True only when the dictionary exists, holds this node's GId and maps it to true; a
            // missing dictionary or key gives false.
            return rcj.DicIsZycl != null
                && rcj.DicIsZycl.TryGetValue(gc.GId, out var val)
                && val == true;
        }

        /// <summary>
        /// 转做结算时，设置单项工程下的人材机数据
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="rcj"></param>
        /// <returns></returns>
        protected virtual RcjJsCommon SetXmRcj(ZaoJia_GcBase gc, ZaoJia_Rcj rcj)
        {
            //设置颜色标识为无色
            rcj.ZmColor = string.Empty;
            // Clears the colour mark and the price lock on the shared material object before the
            // per-node entry is set.
            rcj.IsLockDj = false;

            // The per-node settlement entry has its IsTc overwritten on every call, not merged
            // with the old value.
            var result = rcj.GetJsDwgcCommon(gc);
            // 根据类型判断是否需要替换
            result.IsTc = CheckRcjIsNeedTc(rcj);

            return result;
        }

        /// <summary>
        /// 根据判断是否需要替换当前 人材机
        /// </summary>
        /// <param name="rcj"></param>
        /// <returns></returns>
        protected virtual bool CheckRcjIsNeedTc(ZaoJia_Rcj rcj)
        {
            // Labour is checked first and the material check runs only when labour gives false.
            var result = CheckRgIsNeedTc(rcj) || CheckCbrClIsNeedTc(rcj);
            return result;
        }

        /// <summary>
        /// 检查人工是否需要替换
        /// </summary>
        /// <param name="rcj"></param>
        /// <returns></returns>
        protected virtual bool CheckRgIsNeedTc(ZaoJia_Rcj rcj)
        {
            // Labour is marked only when RcjLb is 1 and the unit is not "%".
            return rcj.RcjLb == 1 && !"%".Equals(rcj.Dw);
        }

        /// <summary>
        /// 检查材料、设备、机械、仪器仪表、铁路零星轧料、铁路零星运费是否需要替换
        /// </summary>
        /// <param name="rcj"></param>
        /// <returns></returns>
        protected virtual bool CheckCbrClIsNeedTc(ZaoJia_Rcj rcj)
        {
            // Example: a material with IsZg set and unit "%" gives false, because the unit check
            // comes first.
            return !"%".Equals(rcj.Dw) && (rcj.IsCetz || rcj.IsZstz || rcj.IsZg);
        }

        #endregion 单项工程节点

        #region 单项工程转做结算

        /// <summary>
        /// 不补单项工程时添加单项
        /// </summary>
        /// <param name="globalZaoJia"></param>
        protected virtual void JsAddDx(GlobalZaoJia globalZaoJia)
        {
            // Each name and JsLx pair becomes a new node, added in array order.
            var lstName = GetNewDxNameAndLxList();
            foreach (var (name, jsLx) in lstName)
            {
                JsAddDx(globalZaoJia, name, jsLx);
            }
        }

        /// <summary>
        /// 获取成果表中默认单项工程
        /// </summary>
        /// <returns></returns>
        protected virtual (string, int)[] GetNewDxNameAndLxList()
        {
            // Five default nodes, with JsLx values 1 to 5.
            var lstName = new[]
            {
                ("变更", 1),
                ("签证", 2),
                ("漏项", 3),
                ("索赔", 4),
                ("其他", 5),
            };
            return lstName;
        }

        /// <summary>
        /// 结算转预算添加指定名称的单项
        /// </summary>
        /// <param name="globalZaoJia"></param>
        /// <param name="name"></param>
        /// <param name="jsLx"></param>
        protected virtual void JsAddDx(GlobalZaoJia globalZaoJia, string name, int jsLx)
        {
            // The node is fully set up before it is appended to the tree.
            var jsDxGc = CreateDxgcByName(globalZaoJia, name, jsLx);
            // 添加到项目
            JsAddDx(globalZaoJia, jsDxGc);
        }

        /// <summary>
        /// 添加单项到工程
        /// </summary>
        /// <param name="globalZaoJia"></param>
        /// <param name="dxGc"></param>
        protected virtual void JsAddDx(GlobalZaoJia globalZaoJia, ZaoJia_GcBase dxGc)
        {
            // Appended at the end of LstXmTree, after every existing node.
            globalZaoJia.LstXmTree.Add(dxGc);
        }

        /// <summary>
        /// 创建指定名称的单项工程在结算工程中
        /// </summary>
        /// <param name="globalZaoJia"></param>
        /// <param name="name"></param>
        /// <param name="jsLx"></param>
        /// <returns></returns>
        public virtual ZaoJia_GcBase CreateDxgcByName(GlobalZaoJia globalZaoJia, string name, int jsLx)
        {
            // Built from the template returned by GetDxgcMbName, with an empty string as the third
            // argument and the given display name.
            var dxGc = IoApi.CreateDxgc(globalZaoJia.Project.GcGuid, GetDxgcMbName(), "", name);
            // 设置父节点为项目根节点
            dxGc.ParentGId = globalZaoJia.LstXmTree[0].GId;
            var jsExpand = dxGc.GetJsExpand();
            jsExpand.JsLx = jsLx;
            // New nodes never pass through YsGcToJs, so JsLx, IsHtn and the settlement state are
            // set here instead.
            jsExpand.IsHtn = false;
            dxGc.SetJsState();
            return dxGc;
        }

        /// <summary>
        /// 获取转结算需要添加的单项工程名称
        /// </summary>
        /// <returns></returns>
        protected virtual string GetDxgcMbName()
        {
            return "单项工程.xml";
        }


        /// <summary>
        /// 结算转预算添加单项 ，
        /// 可重写此方法添加不同类型单项
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="isAddNewData"></param>
        protected virtual void YsDxGcToJs(ZaoJia_GcBase gc, bool isAddNewData, bool isYssh)
        {
        }

        #endregion 单项工程转做结算

        #region 单位工程转做结算
        /// <summary>
        /// 预算转做结算时进行处理
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="isAddNewData"></param>
        protected virtual void YsDwGcToJs(ZaoJia_GcBase gc, bool isAddNewData)
        {
            // The helper is read through the virtual property, so a subclass that overrides it
            // changes the unit-level conversion here.
            YsToJsDwgcHelper.SetData(gc, isAddNewData);
        }
        
        /// <summary>
        /// 预算数据转做结算
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="isAddNewData"></param>
        /// <param name="isYssh">是否为额度审核结算转换</param>
        protected virtual void YsDwGcToJs(ZaoJia_GcBase gc, bool isAddNewData, bool isYssh)
        {
            // isYssh picks the Yssh helper instead of the ordinary one.
            if (isYssh)
            {
                YsshGcToJs(gc, isAddNewData);
            }
            else
            {
                YsDwGcToJs(gc, isAddNewData);
            }
        }
        
        /// <summary>
        /// 预算转额度审核结算
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="isAddNewData"></param>
        protected virtual void YsshGcToJs(ZaoJia_GcBase gc, bool isAddNewData)
        {
            // Unlike YsToJsDwgcHelper, this property is not virtual, so the Yssh path always uses
            // the YsshYsToJsDwgc singleton.
            YsshToJsDwgcHelper.SetData(gc, isAddNewData);
        }
        #endregion
        #endregion 工程转做结算

    }
}
