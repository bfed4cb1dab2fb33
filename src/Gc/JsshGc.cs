/*
 * Supplies settlement-side project logic for a gc and its project. Helpers and APIs are fetched
 * lazily on first access and kept in the backing fields. Work that depends on property injection
 * runs inside a using scope, so the chosen config applies only while that block executes. The rest
 * filters gc and resource lists, picks a state label, exports selected gcs to a new file by
 * writing and re-reading the project, totals child resource quantities for one machine resource,
 * and re-applies a budget quantity.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Interfaces;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Models;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ServiceInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Settings;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.PropertyInject;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.JsToSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.YsToJs;
using Alvorio.ZaoJia.NetCore.WPF.EpFrame.Windows.Controls.StandardControls;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel;
using Alvorio.ZaoJia.NetCore.ControlFunctions.ViewFunctions;

#endregion

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc
{
    /// <summary>
    ///     结算工程有关的 业务于逻辑
    /// </summary>
    [ServiceImplAttr(typeof(IGcStateFun), globalSetting: EnumServiceGlobalSetting.Js)]
    public partial class JsshGc : IJsshGc, IGcStateFun, IMethodCallbackRefresh
    {
        #region 字段

        private IEpLog _epLog;
        private CommonFunctions_STD _comStd;
        private YssFunctions_STD _yssStd;
        private IOFunctions_STD _ioFuncStd;
        private XmPageView _xmPgView;
        private YsToJsProject _ysToJsProjectHelper;
        private JsToShProject _JsToShProjectHelper;
        private YsToJsProject _ImportProjectHelper;
        private IJsshYss _jsshYssApi;
        private IJsshQtxm _jsshQtxmApi;
        private IJsshZlje _jsshZljeApi;
        private IJsshZygczgj _jsshZygczgjApi;
        private IJsshJrg _jsshJrgApi;
        private IJsshZcbfwf _jsshZcbfwfApi;
        private IJsshSpxcqz _jsshSpxcqzApi;
        private ICoreService _CoreService;
        private List<string> _listExtendConditio;
        private RcjViewCommonFunctions _rcjViewCommon;
        private CommonFunctions_STD _commonStd;
        private IJsshRcjViewHelpers _jsshRcjViewHelpers;

        #endregion

        #region 属性

        /// <summary>
        /// Unlike the properties below, this does not cache: while _epLog is null, each access
        /// builds a new EpLog for the runtime type.
        /// </summary>
        protected virtual IEpLog EpLog => _epLog ?? new EpLog(GetType());


        /// <summary>
        /// Each of these lazy properties fills its field from the shared instance on first access
        /// and returns the stored value afterwards.
        /// </summary>
        protected CommonFunctions_STD ComStd => _comStd ?? (_comStd = CommonFunctions_STD.GetInstance());
        protected YssFunctions_STD YssStd => _yssStd ?? (_yssStd = YssFunctions_STD.GetInstance());
        protected IOFunctions_STD IoFuncStd => _ioFuncStd ?? (_ioFuncStd = IOFunctions_STD.GetInstance());

        protected XmPageView XmPgView => _xmPgView ?? (_xmPgView = XmPageView.GetInstance());

        private YsToJsProject YsToJsProjectHelper => _ysToJsProjectHelper ??
                                                     (_ysToJsProjectHelper = SingletonHelper.GetSingle<YsToJsProject>());


        private JsToShProject JsToShProjectHelper => _JsToShProjectHelper ??
                                                     (_JsToShProjectHelper = SingletonHelper.GetSingle<JsToShProject>());


        /// <summary>
        /// Declared as YsToJsProject but filled with the YsToJsProjectImport singleton, so that
        /// type must be assignable to YsToJsProject.
        /// </summary>
        private YsToJsProject ImportProjectHelper => _ImportProjectHelper ??
                                                     (_ImportProjectHelper =
                                                         SingletonHelper.GetSingle<YsToJsProjectImport>());

        protected IJsshYss JsshYssApi =>
            _jsshYssApi ?? (_jsshYssApi = SingletonHelper.GetSingle<IJsshYss>());

        protected IJsshQtxm JsshQtxmApi =>
            _jsshQtxmApi ?? (_jsshQtxmApi = SingletonHelper.GetSingle<IJsshQtxm>());

        protected IJsshZlje JsshZljeApi =>
            _jsshZljeApi ?? (_jsshZljeApi = SingletonHelper.GetSingle<IJsshZlje>());

        protected IJsshZygczgj JsshZygczgjApi =>
            _jsshZygczgjApi ?? (_jsshZygczgjApi = SingletonHelper.GetSingle<IJsshZygczgj>());

        public IJsshJrg JsshJrgApi =>
            _jsshJrgApi ?? (_jsshJrgApi = SingletonHelper.GetSingle<IJsshJrg>());

        protected IJsshZcbfwf JsshZcbfwfApi =>
            _jsshZcbfwfApi ?? (_jsshZcbfwfApi = SingletonHelper.GetSingle<IJsshZcbfwf>());

        protected IJsshSpxcqz JsshSpxcqzApi =>
            _jsshSpxcqzApi ?? (_jsshSpxcqzApi = SingletonHelper.GetSingle<IJsshSpxcqz>());

        public ICoreService CoreService =>
            _CoreService ?? (_CoreService = SingletonHelper.GetSingle<ICoreService>());

        #endregion

        /// <summary>
        /// Runs the callback with the gc's own property config active; the using block ends that
        /// scope even if the callback throws.
        /// </summary>
        public void InvokeZhysFuncByGcState(ZaoJia_GcBase curGc, Action func) {
            using (PropertyInjectHelpers.UsingPropertyInjectConfig(curGc, curGc.GetPropertyConfig())) {

                func();
            }
        }

        public IList<ZaoJia_GcBase> GetGzyCzDealGcList(ZaoJia_GcBase curGc) {
            // Keeps every gc of the project that is not Ht, plus Ht gcs whose Lb is CustomVoucher.
            return curGc.GetProjectGcList().Where(o => !o.IsHt() || o.Lb == (int)EnumHtLb.CustomVoucher)?.ToList() ??
                   new List<ZaoJia_GcBase>();
        }

        /// <summary>
        /// The settlement check runs first, so a gc visible to both the settlement and audit checks
        /// reports "结算". The audit branch then separates budget audit from settlement audit. If
        /// neither check passes, the result is an empty string.
        /// </summary>
        public string GetGcCzzt(ZaoJia_GcBase curGc) {
            if (curGc.GetJsSingle<ICheckViewVisibleWhenSwitchGc>().IsShow(curGc, nameof(GetGcCzzt))) {
                return "结算";
            }

            if (curGc.GetShSingle<ICheckViewVisibleWhenSwitchGc>().IsShow(curGc, nameof(GetGcCzzt))) {
                if (curGc.IsYsSh()) {
                    return "预算审核";
                }

                return "结算审核";
            }

            return "";
        }

        public virtual bool IsHtn(ZaoJia_GcBase curGc) {
            return curGc.IsHt();
        }

        public virtual bool IsHtn_Zhys(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys zhys) {
            return zhys.IsHtn(curGc);
        }

        /// <summary>
        /// Always returns the name of the 结算 enum member, whatever gc is passed.
        /// </summary>
        public virtual string GetUILb(ZaoJia_GcBase CurGc) {
            return EnumUI.结算.ToString();
        }

        #region 清单

        /// <summary>
        ///     根据项目资源 获取工程资源
        /// </summary>
        /// <param name="curGc"></param>
        /// <param name="rcjhz">工程资源汇总(实体)[基础]</param>
        /// <param name="xmrcj">需要保存的项目资源</param>
        /// <param name="lstdezc">表中资源</param>
        /// <returns></returns>
        public IList<ZaoJia_Rcj> GetDwgcRcjByXmrcjList(ZaoJia_GcBase curGc, IList<ZaoJia_GC_Rcjhz> rcjhz,
            IList<ZaoJia_Rcj> xmrcj, List<ZaoJia_GC_Dezc> lstdezc) {
            // A project resource is kept only when its dwgc common entry has IsUse set and at
            // least one row in lstdezc has that resource's Id. Input order is preserved. For
            // example, with xmrcj ids 5 and 7 and a single dezc row with RcjId 7, the result is at
            // most [7].
            var r = new List<ZaoJia_Rcj>();
            foreach (var rcj in xmrcj) {
                var zc = rcj.GetJsshDwgcCommon(curGc, null);
                if (zc.IsUse && lstdezc.Where(o => o.RcjId == rcj.Id).Count() > 0) {
                    r.Add(rcj);
                }
            }

            return r;
        }

        public virtual ListEx<ZaoJia_Rcj> GetDwgcRcjList(ZaoJia_GcBase curGc, bool isContainsRemove = true) {
            // A null gc yields an empty list instead of throwing.
            ListEx<ZaoJia_Rcj> r = curGc?.GetJsshDwgcRcjhzMxList() ?? new ListEx<ZaoJia_Rcj>();
            // Removed resources are filtered out only for audit gcs and only when the caller
            // passes false. In every other case the full list is returned.
            if (curGc?.IsSh() == true && !isContainsRemove) {
                var lstNoRemoveRcj = new ListEx<ZaoJia_Rcj>();

                r?.Where(o => o.GetRcjDbShState(curGc, curGc.GId) != EnumDbShState.Remove)
                    .ForEach(p => { lstNoRemoveRcj.Add(p); });
                return lstNoRemoveRcj;
            }

            return r;
        }

        #endregion

        /// <summary>
        ///     更新工程拓展
        /// </summary>
        public void UpDateGcExpandSource(ZaoJia_GcBase sourceGc, ZaoJia_GcBase targetGc) {
            targetGc.ExpandModel.CopyData(sourceGc.ExpandModel);
        }

        #region 导出与导入计算项目

        /// <summary>
        ///     批量导出工程
        /// </summary>
        /// <param name="projectGcGuid"></param>
        /// <param name="gcguids"></param>
        /// <param name="path"></param>
        public virtual bool ExportGcPl(string projectGcGuid, List<string> gcguids, string path) {
            // A null selection returns before the try block, so the progress bar is never started
            // or ended.
            if (gcguids == null) {
                return false;
            }

            try {
                WinProgressBar.Start("正在导出", false, true);
                // Writes the project to the target path and reads the file back. The first
                // returned entry serves as the key of the newly loaded project data, which is then
                // trimmed to the selection.
                if (IoFuncStd.SaveFile(projectGcGuid, path, true)) {
                    WinProgressBar.AddValue(30);
                    {
                        bool here, notthefirstTime;
                        var datas = IoFuncStd.ReadFile(path, out here, out notthefirstTime);
                        if (datas != null && datas.Count > 0) {
                            var key = datas[0];
                            if (GlobalZaoJia.ZaoJiaData.TryGetValue(projectGcGuid,
                                    out var curZaoJiaData)
                                && GlobalZaoJia.ZaoJiaData.TryGetValue(key, out var newZaoJiaData)
                            ) {
                                // Selected gcs are given as GcGuids, but the re-read copy is
                                // matched by GId, so the GIds are collected from the current
                                // project's tree.
                                var lstGId = new List<string>();
                                foreach (var p in curZaoJiaData.LstXmTree) {
                                    if (gcguids.Contains(p.GcGuid)) {
                                        lstGId.Add(p.GId);
                                    }
                                }

                                // Collects the positions of copy nodes whose GId is not selected.
                                // For example, with tree GIds A, B, C and only B selected, the
                                // positions are 0 and 2.
                                var lstDelIndex = newZaoJiaData.LstXmTree.Where(o => !lstGId.Contains(o.GId))
                                    .Select(p => newZaoJiaData.LstXmTree.IndexOf(p)).ToList();
                                if (lstDelIndex.Count > 0) {
                                    XmPgView.DeleteGc(key, lstDelIndex);
                                }

                                // Returns true only when the trimmed copy closes and saves. Every
                                // other path, including a caught exception, returns false, and the
                                // finally block ends the progress bar.
                                if (XmPgView.CloseAndSaveProject(key, true, true)) {
                                    return true;
                                }
                            }
                        }
                    }
                }

                return false;
            } catch (Exception ex) {
                EpLog.Error(nameof(ExportGcPl), "ExportGc：",
                    ex);
                return false;
            } finally {
                WinProgressBar.End("");
            }
        }

        #endregion

        public virtual List<ZaoJia_Rcj> GetTongJiJxfDezcRcj(ZaoJia_GcBase gc, ZaoJia_Rcj currentJx) {
            // Dezc properties are injected through JsDezcPropertyInject while the quantities below
            // are read.
            DefaultPropertyInjectConfig pCfg = gc.GetDefaultPropertyConfig();
            pCfg.CreateDezcPropertyChangeFunc = (o) => new JsDezcPropertyInject(o, o.GetJsCommon());
            using (PropertyInjectHelpers.UsingPropertyInjectConfig(gc, pCfg)) {
                var dicRcjSl = new Dictionary<int, decimal>();
                var lstRcjId = new List<int>();
                var rcjroot = RcjViewCommonFunctions.GetInstance();
                var lstDezc = new List<ZaoJia_GC_Dezc> {};
                {
                    // A gc of Lb Gc reads its own dezc list; any other Lb reads the project-wide
                    // list.
                    if (gc.Lb == (int)EnumHtLb.Gc) {
                        lstDezc = rcjroot.GetGcDezcList(gc);
                    } else {
                        lstDezc = rcjroot.GetProjectDezcList(gc);
                    }
                }

                // For each non-deleted dezc that uses currentJx, child quantities are summed per
                // child RcjId. For example, children (3, 1.5) and (4, 2) under one parent and (3,
                // 0.5) under another give 3→2.0 and 4→2. lstRcjId keeps first-seen order, here 3
                // then 4.
                foreach (var item in lstDezc.Where(o => !o.IsDel && o.RcjId == currentJx.Id)) {
                    foreach (var dezc in item.Children.OfType<ZaoJia_GC_Dezc>()) {
                        var rcjid = dezc.RcjId;
                        if (dicRcjSl.ContainsKey(rcjid)) {
                            dicRcjSl[rcjid] += dezc.Sl_De;
                        } else {
                            dicRcjSl.Add(rcjid, dezc.Sl_De);
                            lstRcjId.Add(rcjid);
                        }
                    }
                }

                //工程中资源
                var dicRcj = GcExtension.GetXmRcjDic(gc);
                var lstRcj = new List<ZaoJia_Rcj>();
                foreach (int rcjid in lstRcjId) {
                    var rcj = default(ZaoJia_Rcj);
                    var sl = default(decimal);
                    if (dicRcj.TryGetValue(rcjid, out rcj) && dicRcjSl.TryGetValue(rcjid, out sl)) {
                        var r = rcjroot.CloneRcj(rcj);
                        r.Sl = sl;
                        lstRcj.Add(r);
                    }
                }

                return lstRcj;
            }
        }

        public void ResetJsSl(ZaoJia_GcBase CurGc, ZaoJia_GC_Zhys selZhys) {
            var pCfg = CurGc.GetDefaultPropertyConfig();
            // Settlement gcs use their settlement common data. Otherwise the audit common data is
            // cast to ZhysJsCommon, and that cast throws if the object is of another type.
            pCfg.CreateZhysPropertyChangeFunc = zhys => CurGc.IsJs()
                ? new ZhysPropertyInjectCore(CurGc, zhys, zhys.GetJsCommon())
                : new ZhysPropertyInjectCore(CurGc, zhys, (ZhysJsCommon)zhys.GetShCommon());

            using (PropertyInjectHelpers.UsingPropertyInjectConfig(CurGc, pCfg)) {
                // Passes the item's current Yssl back into EditYssSl with a factor of one, so the
                // quantity is re-applied under the injected config.
                decimal Yssl = selZhys.Yssl;
                decimal ysET = Decimal.One;
                YssStd.EditYssSl(CurGc, selZhys, Yssl, ysET, true, 2, true, true, null);
            }
        }
    }
}
