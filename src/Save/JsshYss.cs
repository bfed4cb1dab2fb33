/*
 * Decides which bound properties are locked for editing on budget rows, and applies edits to the
 * "Sl", "Cysl" and "Jss" values for the jssh service key. The CanEdit* methods choose locked name
 * sets from ZhysLb, Cslb, JsType, Fqfs, LockZhdj and the Htn and Jsfq checks, and always return
 * non-null arrays. IsDealEditGcl redirects "Sl" and "Cysl" edits to "Jss". For an edit,
 * EditJsSlForMainView opens one UndoBatch, optionally clears Jss, and calls EditJsSl. EditJsSl
 * runs EditJsSlCommon under a property-inject config chosen by IsJs or IsSh, then
 * ResetSpecialQdFqSl replays the values of each partition. Afterwards CalAll recalculates the
 * project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using static Alvorio.NetCore.Factory.GlobalData;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.Bizlogic.Service.Yss;
using Alvorio.ZaoJia.NetCore.CommonAPI;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Interfaces;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Models;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface.Yss;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ServiceInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.Container;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.EpFrame;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.DwgcDataShToSs;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.PropertyInject;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using MonitoredUndo;


namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save
{
    [ServiceImplAttr(typeof(IYss), "jssh", true)]
    public partial class JsshYss : YssService, IJsshYss, IYsExtension, IMethodCallbackRefresh
    {

        #region 字段

        /// <summary>
        /// Backing field for EpLog; nothing in this class assigns it.
        /// </summary>
        private IEpLog _epLog;

        /// <summary>
        /// While _epLog is null, each read builds a new EpLog for the runtime type and does not
        /// cache it.
        /// </summary>
        protected virtual IEpLog EpLog     => _epLog ?? new EpLog(this.GetType());

        private bool isRunning = false;

        /// <summary>
        /// Cached YssFunctions_STD; stays null until YssStd is first read.
        /// </summary>
        private YssFunctions_STD _yssStd;

        /// <summary>
        /// Lazy cache: the first read stores the GetInstance result, and later reads reuse it. The
        /// other helper properties below follow the same pattern.
        /// </summary>
        protected YssFunctions_STD YssStd => _yssStd ?? (_yssStd = YssFunctions_STD.GetInstance());
        
        private CommonFunctions_STD _commonStd;

        protected CommonFunctions_STD CommonStd => _commonStd ?? (_commonStd = CommonFunctions_STD.GetInstance());

        private IIOFunctions _IoFunc;

        protected IIOFunctions IoFunc => _IoFunc ?? (_IoFunc = IOFunctions.GetInstance());

        private IYss _YssService;

        /// <summary>
        /// The getter resolves the "jssh" IYss singleton from the frame on every read. The setter
        /// only writes _YssService.
        /// </summary>
        public IYss YssService { get => GlobalEpFrameFunctions.GetInstance().HandleEpFrame.GetSingletonFunctions().GetSingleByKey<IYss>("jssh"); set => _YssService = value; }


        private ICoreService _CoreService;

        /// <summary>
        /// Like YssService, the getter looks up the ICoreService singleton again on each read.
        /// </summary>
        public ICoreService CoreService { get => GlobalEpFrameFunctions.GetInstance().HandleEpFrame.GetSingletonFunctions().GetSingle<ICoreService>(); set => _CoreService = value; }

        private IJsshRcj _jsshRcjApi;

        /// <summary>
        /// 集成在线-Rcj接口单例
        /// </summary>
        protected IJsshRcj JsshRcjApi => _jsshRcjApi ?? (_jsshRcjApi = SingletonHelper.GetSingle<IJsshRcj>());

        private IJsshRcjViewHelpers _jsshRcjViewHelpers;

        /// <summary>
        /// Fetched from SingletonHelper once and then kept in _jsshRcjViewHelpers.
        /// </summary>
        protected IJsshRcjViewHelpers JsshRcjViewHelpers => _jsshRcjViewHelpers ?? (_jsshRcjViewHelpers = SingletonHelper.GetSingle<IJsshRcjViewHelpers>());

        private DwgcDataShToSsHelpers _shToSsHelpers;

        /// <summary>
        /// 设计文件向iBMS静态数据接口服务
        /// </summary>
        protected DwgcDataShToSsHelpers ShToSsHelpers => _shToSsHelpers ?? (_shToSsHelpers = SingletonHelper.GetSingle<DwgcDataShToSsHelpers>());

        private DwgcDataYsToShHelpers _ysToShHelpers;

        /// <summary>
        /// 预算书向审核单价文件同步服务
        /// </summary>
        protected DwgcDataYsToShHelpers YsToShHelpers => _ysToShHelpers ?? (_ysToShHelpers = SingletonHelper.GetSingle<DwgcDataYsToShHelpers>());

        #endregion


        #region 能否编辑

        /// <summary>
        /// 能否编辑 指标定价 预览度
        /// </summary>
        public bool CanEditZhdj_Jssh(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
        {
            // A missing project or row counts as not editable.
            if (gc is null || zhys is null) return false;
            // Any non-default Fqfs blocks editing. For example, Fqfs 1 returns false and Fqfs 0
            // returns true.
            if (zhys.GetJsshCommon(gc).Fqfs != default(int)) return false;
            return true;
        }

        /// <summary>
        /// true已处理 , false跟随处理
        /// </summary>
        public override bool IsDealEditGcl(ZaoJia_GcBase Gc, ZaoJia_GC_Zhys curZhysView, ref string boundPropName, ref object newValue, bool isEditQ, object oldValue = null)
        {
            // A null row returns false, so the caller takes the follow-up path.
            if (curZhysView is null) return false;

            // Fetched outside the try so that the finally block can clear the pending text fields
            // on every path.
            ZhysJsCommon jsCommon = curZhysView.GetJsshCommon(Gc);

            try
            {
                if (curZhysView != null)
                {
                    switch (boundPropName)
                    {
                        case "Sl":
                            if (isEditQ)
                            {
                                // oldSl is the caller's oldValue as text or, if that is null, the
                                // current Sl. For example, with oldValue null, Sl 12.5 and StrSl
                                // "12.5", the next line returns false.
                                string oldSl = (oldValue != null) ? oldValue.ToString() : jsCommon.Sl.ToString();

                                //未输入或已一致，不做任何操作
                                if (string.IsNullOrEmpty(jsCommon.StrSl) || oldSl.Equals(jsCommon.StrSl)) return false;

                                //同步到计算式
                                jsCommon.Jss = jsCommon.StrSl.ToString();
                            }

                            //重定向到 Jss
                            boundPropName = "Jss";
                            // The caller's ref arguments now point at "Jss" with its current
                            // value, so the caller applies the edit as a Jss edit. When isEditQ is
                            // false, no copy into Jss happens; only this redirect does.
                            newValue = jsCommon.Jss;
                            break;

                        case "StrCysl":
                        case "Cysl":
                            // "StrCysl" and "Cysl" share one path. The pending StrCysl text is
                            // compared with the current Cysl rather than with oldValue.
                            if (isEditQ)
                            {
                                //未输入或已一致，不做任何操作
                                if (string.IsNullOrEmpty(jsCommon.StrCysl) || jsCommon.StrCysl.Equals(jsCommon.Cysl.ToString())) return false;

                                //同步到计算式
                                jsCommon.Jss = jsCommon.StrCysl.ToString();

                            }
                            //重定向到 Jss
                            boundPropName = "Jss";
                            newValue = jsCommon.Jss;

                            break;
                    }

                    // Returns true for every property name, including names the switch does not
                    // handle, whose boundPropName and newValue stay unchanged.
                    return true;
                }
            }
            catch (Exception ex)
            {
                // After an exception is logged, control falls through to the final return false.
                EpLog.Error("IsDealEditGcl", "DealEdit", ex);
            }
            finally
            {
                // Clears both pending text fields on every exit, including the early returns. This
                // keeps the next edit from comparing against stale input.
                if (jsCommon != null)
                {
                    jsCommon.StrSl = string.Empty;
                    jsCommon.StrCysl = string.Empty;
                }
            }
            // Reached only after an exception.
            return false;

        }

        /// <summary>
        /// 能否编辑 清单
        /// 如果存在 , 表示不让编辑
        /// </summary>
        public void CanEditQd(ZaoJia_GcBase gc, ZaoJia_GC_Zhys curZhys, out string[] arrYsBoundName, out string[] arrJsBoundName)
        {

            // Names in the arrays are locked. Both outputs start null, and the checks at the end
            // turn any remaining null into an empty array, so callers never get null. curZhys must
            // not be null.
            arrYsBoundName = null;
            arrJsBoundName = null;

            ZhysJsCommon jsCommon = curZhys.GetJsshCommon(gc);
            //清单
            if (curZhys.ZhysLb == 1)
            {
                // Htn rows lock only "Bz" on the Ys side. The Js side depends on the row kind
                // below, and every branch assigns it before the return.
                if (curZhys.IsHtn(gc))
                {
                    arrYsBoundName = new[] { "Bz" };
                    // 常规清单
                    if (curZhys.Cslb == 2 && jsCommon.JsType == 0)
                    {
                        // Cslb 2 combined with JsType 0 locks only JsType.
                        arrJsBoundName = new[] { "JsType" };
                    }

                    //不可改清单
                    else if (curZhys.IsJsSpecialQd())
                    {
                        arrJsBoundName = new[] { "JsType" };
                    }

                    //分区分项计算
                    else if (jsCommon.Fqfs == 1)
                    {
                        arrJsBoundName = new[] { "JsType" };
                    }
                    else
                    {
                        // Any other Htn list row also locks the Jss, Sl and Cysl values.
                        arrJsBoundName = new[] { "Jss", "Sl", "Cysl", "JsType" };
                    }
                    return;
                }

                // Special rows lock the descriptive fields on the Ys side and only JsType on the
                // Js side.
                if (curZhys.IsJsSpecial())
                {
                    arrYsBoundName = new[] { "Mc", "Qdtz", "QdGznr", "Dw", "Cgdw", "Bz" };

                    //除数字类型, 其它类型不能编辑
                    arrJsBoundName = new[] { "JsType" };

                    // In a Jsfq project, this replaces the Ys set from the line above with "Bz"
                    // alone.
                    if (gc.IsJsfq())
                    {
                        arrYsBoundName = new[] { "Bz" };
                    }

                    return;
                }


                //不可编辑的变量 : bh,gczymc,zhysmc, gzms, gznr, dw, dj, hl, fhsy, sl, cysl, jsData, jss, dy, zdy, bz

                //清单停止编辑 其工作内容 , 以前是可以编辑的 gznr

                if (gc.IsJsfq())
                {
                    // Jsfq projects leave every Ys field except Bz editable. Other projects lock
                    // numbering and descriptive fields.
                    arrYsBoundName = new[] { "Bz" };
                }
                else
                {
                    arrYsBoundName = new[] { "Bh", "Mc", "Qdtz", "QdGznr", "Dw", "Cgdw", "Bz" };
                }

                //分区分项计算
                if (jsCommon.Fqfs == 1)
                {
                    // With Fqfs 1, only the Dj lock depends on LockZhdj. LockZhdj true gives
                    // ["JsType"], and false gives ["Dj", "JsType"].
                    if (curZhys.LockZhdj)
                    {
                        arrJsBoundName = new[] { "JsType" };
                    }
                    else
                    {
                        arrJsBoundName = new[] { "Dj", "JsType" };
                    }
                }
                else
                {
                    // With Fqfs not 1, Jss, Sl, Cysl and JsType are always locked. Dj is added
                    // only when LockZhdj is false.
                    if (curZhys.LockZhdj)
                    {
                        arrJsBoundName = new[] { "Jss", "Sl", "Cysl", "JsType" };
                    }
                    else
                    {
                        arrJsBoundName = new[] { "Jss", "Sl", "Cysl", "Dj", "JsType" };
                    }
                }
            }

            // Rows with ZhysLb other than 1 reach here with null and get empty arrays, so nothing
            // is locked.
            if (arrYsBoundName == null)
            {
                arrYsBoundName = new string[0];
            }

            if (arrJsBoundName == null)
            {
                arrJsBoundName = new string[0];
            }
        }

        /// <summary>
        /// 能否编辑 定额
        /// </summary>
        public void CanEditDe(ZaoJia_GcBase gc, ZaoJia_GC_Zhys curZhys, out string[] arrYsBoundName, out string[] arrJsBoundName)
        {

            // Same contract as CanEditQd, applied to rows with ZhysLb 0.
            arrYsBoundName = null;
            arrJsBoundName = null;

            ZhysJsCommon jsCommon = curZhys.GetJsshCommon(gc);

            //定额
            if (curZhys.ZhysLb == 0)
            {
                //定额

                if (curZhys.IsHtn(gc))
                {

                    // Htn rows lock only Bz and leave every Js-side field editable.
                    arrYsBoundName = new[] { "Bz" };
                    arrJsBoundName = new string[0];

                    return;
                }

                //除数字类型, 其它类型不能编辑
                if (curZhys.IsJsSpecialDe())
                {
                    // Special rows lock descriptive fields. In Jsfq projects the next check
                    // narrows this to Bz.
                    arrYsBoundName = new[] { "Mc", "Dw", "Cgdw", "Bz" };

                    arrJsBoundName = new string[0];

                    if (gc.IsJsfq())
                    {
                        arrYsBoundName = new[] { "Bz" };
                    }
                    return;
                }

                if (!gc.IsJsfq())
                {
                    arrYsBoundName = new[] { "Bh", "Mc", "Dw", "Cgdw", "Hl", "Bz" };

                    // When the parent list row has LockZhdj set, the Js-side fields stay editable.
                    // Otherwise Jss, Sl and Cysl are locked.
                    if (curZhys.ZhysLb == 0 && curZhys.Parent is ZaoJia_GC_Zhys qd && qd.LockZhdj)
                    {
                        arrJsBoundName = new string[0];
                    }
                    else
                    {
                        arrJsBoundName = new[] { "Jss", "Sl", "Cysl" };
                    }

                    //不可编辑的变量 : bh,gczymc,zhysmc, gzms, gznr, dw, dj, hl, fhsy, sl, cysl, jsData, jss, dy, zdy, bz

                    //定额 zhys mc hl

                }
                else
                {
                    // In Jsfq projects only Bz is locked, and the Js-side fields stay open.
                    arrYsBoundName = new[] { "Bz" };
                    arrJsBoundName = new string[0];
                }
            }

            if (arrYsBoundName == null)
            {
                arrYsBoundName = new string[0];
            }

            if (arrJsBoundName == null)
            {
                arrJsBoundName = new string[0];
            }

        }

        /// <summary>
        /// 能否编辑 子目材料设备
        /// </summary>
        public void CanEditZjcs(ZaoJia_GcBase gc, ZaoJia_GC_Zhys curZhys, out string[] arrYsBoundName, out string[] arrJsBoundName)
        {
            // Applies only when Cslb is 1 and ZhysLb is 2. Other rows, and JsType values other
            // than 0, 1 and 2, get empty arrays.
            arrYsBoundName = null;
            arrJsBoundName = null;

            ZhysJsCommon jsCommon = curZhys.GetJsshCommon(gc);

            //子目材料设备
            if (curZhys.Cslb == 1 && curZhys.ZhysLb == 2)
            {
                //常规子目材料设备
                if (jsCommon.JsType == 0)
                {
                    // JsType 0 locks Bz. When the row has children nothing on the Js side is
                    // locked; without children JsType is locked.
                    arrYsBoundName = new[] { "Bz" };

                    //见 加载Zjcs
                    if (curZhys.CountChildren() > 0)
                    {
                        arrJsBoundName = new string[0];
                    }
                    else
                    {
                        arrJsBoundName = new[] { "JsType" };
                    }
                }

                //主材不能编辑,变更为: 主材需要组装, 依据父级控制
                if (jsCommon.JsType == 1)
                {
                    // JsType 1 always locks Fl. JsType is added only when the row has no children.
                    arrYsBoundName = new[] { "Bz" };

                    if (curZhys.CountChildren() > 0)
                    {
                        arrJsBoundName = new[] { "Fl" };
                    }
                    else
                    {
                        arrJsBoundName = new[] { "JsType", "Fl" };
                    }
                }

                //设备不能编辑
                if (jsCommon.JsType == 2)
                {
                    // JsType 2 always locks Hj. JsType is added only when the row has no children.
                    arrYsBoundName = new[] { "Bz" };

                    if (curZhys.CountChildren() > 0)
                    {
                        arrJsBoundName = new[] { "Hj" };
                    }
                    else
                    {
                        arrJsBoundName = new[] { "JsType", "Hj" };
                    }
                }
            }


            if (arrYsBoundName == null)
            {
                arrYsBoundName = new string[0];
            }

            if (arrJsBoundName == null)
            {
                arrJsBoundName = new string[0];
            }
        }

        /// <summary>
        /// 能否编辑 主材设备
        /// </summary>
        public void CanEditZcsb(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys curZhys, out string[] arrYsBoundName, out string[] arrJsBoundName)
        {
            // Applies only to rows with ZhysLb 5.
            arrYsBoundName = null;
            arrJsBoundName = null;

            ZhysJsCommon jsCommon = curZhys.GetJsshCommon(curGc);

            //主材设备
            if (curZhys.ZhysLb == 5)
            {

                if (curZhys.IsHtn(curGc))
                {

                    // For Htn rows nothing is locked on either side.
                    arrYsBoundName = new string[0];
                    arrJsBoundName = new string[0];

                    return;
                }

                // Non-Htn rows lock numbering and descriptive fields, plus the Jss, Sl and Cysl
                // values.
                arrYsBoundName = new[] { "Bh", "Mc", "Dw", "Cgdw", "Hl" };
                arrJsBoundName = new[] { "Jss", "Sl", "Cysl" };
            }

            if (arrYsBoundName == null)
            {
                arrYsBoundName = new string[0];
            }

            if (arrJsBoundName == null)
            {
                arrJsBoundName = new string[0];
            }

        }

        /// <summary>
        /// 编辑 计算式 或 常规工程量数值
        /// </summary>
        [MethodCallbackRefresh]
        [AutoTestMethod]
        public virtual void EditJsSlForMainView(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys, string propNameValue, object oldValue, object newValue, Dictionary<string, object> args = null)
        {
            // The label shown in the undo text comes from IsJs. Any project that is not Js gets
            // the other label.
            string title = "";
            if (curGc.IsJs())
            {
                title = "结算";
            }
            else
            {
                title = "审核";
            }

            string undoText = "";

            // Property names other than "Sl", "Cysl" and "Jss" leave the undo text empty.
            switch (propNameValue)
            {
                case "Sl":
                    undoText = ($"修改预算书{title}工程量");
                    break;

                case "Cysl":
                    undoText = ($"修改预算书{title}常规工程量");
                    break;

                case "Jss":
                    undoText = ($"修改预算书{title}计算式");
                    break;
            }
            // Clearing, editing and the CalAll recalculation all run inside this batch, so one
            // undo step reverts them together.
            using (new UndoBatch(curGc, undoText, UndoRedoCallBack))
            {
                {
                    var deleteJss = 0;
                    // The optional "DeleteJss" entry goes through Convert.ToInt32, so 1 or "1"
                    // both clear Jss first. Any other value, or a missing entry, leaves Jss as it
                    // is.
                    if (args != null && args.ContainsKey("DeleteJss"))
                    {
                        deleteJss = Convert.ToInt32(args["DeleteJss"]);
                    }

                    if (deleteJss == 1)
                    {
                        // Clearing runs before EditJsSl, so the new value is applied to a row
                        // whose Jss has been emptied.
                        YssStd.ClearJssOfZhys(curGc.GcGuid, selZhys);
                    }
                    //编辑局部工程量
                    EditJsSl(curGc, selZhys, propNameValue, oldValue, newValue, args);

                    //再计算工程量
                    Alvorio.ZaoJia.NetCore.InterfaceAndModel.GlobalZaoJia.ZaoJiaData[curGc.ProjectGcGuid].Project.Cal
                        .CalAll(curGc.GcGuid, EnumCal.JssJssh);
                }
            }
        }

        /// <summary>
        /// 编辑 计算式 或 常规工程量数值
        /// </summary>
        public void EditJsSl(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys, string propNameValue, object oldValue, object newValue, Dictionary<string, object> args = null, int fq = -1)
        {

            // Only curGc is checked here; selZhys is passed on unchecked.
            if (curGc is null) return;

            // Each call gets a fresh default config. When the project is neither Js nor Sh, it is
            // used unchanged.
            DefaultPropertyInjectConfig propertyInjectConfig = curGc.GetDefaultPropertyConfig();
            if (curGc.IsJs())
            {
                // Js projects inject changes against GetJsCommon. Sh projects, on the next branch,
                // use GetShCommon cast to ZhysJsCommon.
                propertyInjectConfig.CreateZhysPropertyChangeFunc = (zhys) => new ZhysPropertyInjectCore(curGc, zhys, zhys.GetJsCommon(), true);
            }
            else if (curGc.IsSh())
            {
                propertyInjectConfig.CreateZhysPropertyChangeFunc = (zhys) => new ZhysPropertyInjectCore(curGc, zhys, zhys.GetShCommon() as ZhysJsCommon, true);
            }

            //更新组装价格构成，计算汇总
            using (PropertyInjectHelpers.UsingPropertyInjectConfig(curGc, propertyInjectConfig))
            {
                //编辑局部工程量
                EditJsSlCommon(curGc, selZhys, propNameValue, oldValue, newValue, args);

            }
            // Runs after the config scope above has been disposed, because ResetSpecialQdFqSl
            // opens its own scopes.
            ResetSpecialQdFqSl(curGc, selZhys);
        }

        /// <summary>
        /// Replays the value of each partition and then Jss through EditJsSlCommon for list rows in
        /// Jsfq projects, under matching inject configs.
        /// </summary>
        protected virtual void ResetSpecialQdFqSl(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys)
        {
            try
            {
                // A null selZhys gives null != 1, so it returns here too.
                if (curGc == null || !curGc.IsJsfq() || selZhys?.ZhysLb != 1)
                {
                    return;
                }
                // Both the old and the new value passed to OnChanging are the current Sl, under
                // the property path from GetJsshPropertyName.
                decimal val = selZhys.GetJsshCommon(curGc).Sl;

                ChangeFactory.OnChanging(curGc, selZhys, $"{selZhys.GetJsshPropertyName(curGc)}.Sl", val, val,null);

                // Partitions are numbered from 1 to JsfqNum inclusive. A count of 0 skips the
                // loop.
                var JsfqNum = GcModelExtensions.JsshfqNum(curGc);
                for (int i = 1; i <= JsfqNum; i++)
                {
                    // Each partition gets its own config, built with JsZhysFqPropertyInject or
                    // ShZhysFqPropertyInject for partition i.
                    DefaultPropertyInjectConfig propertyInjectConfig = curGc.GetDefaultPropertyConfig();
                    if (curGc.IsJs())
                    {
                        propertyInjectConfig.CreateZhysPropertyChangeFunc = (zhys) => new JsZhysFqPropertyInject(zhys, zhys.GetJsCommon(), i);
                    }
                    else if (curGc.IsSh())
                    {
                        propertyInjectConfig.CreateZhysPropertyChangeFunc = (zhys) => new ShZhysFqPropertyInject(zhys, zhys.GetShCommon(false), i);
                    }

                    //更新组装价格构成，计算汇总
                    using (PropertyInjectHelpers.UsingPropertyInjectConfig(curGc, propertyInjectConfig, null))
                    {
                        //编辑局部工程量
                        var val1 = selZhys.GetJsshCommon(curGc).LstFqGcl?.FirstOrDefault(o => o.Fq == i)?.FqResult ?? 0;
                        // The value is the FqResult of the LstFqGcl entry whose Fq equals i, or 0
                        // when the list is null or has no such entry. For example, entries Fq 1→3
                        // and Fq 2→5 with JsfqNum 3 replay 3, 5 and 0.
                        EditJsSlCommon(curGc, selZhys, "Sl", val1, val1, null);

                    }
                }

                // A final pass under the whole-row ZhysPropertyInjectCore config, matching
                // EditJsSl, replays Jss with equal old and new values.
                var propertyInjectConfig1 = curGc.GetDefaultPropertyConfig();
                if (curGc.IsJs())
                {
                    propertyInjectConfig1.CreateZhysPropertyChangeFunc = (zhys) => new ZhysPropertyInjectCore(curGc, zhys, zhys.GetJsCommon(), true);
                }
                else if (curGc.IsSh())
                {
                    propertyInjectConfig1.CreateZhysPropertyChangeFunc = (zhys) => new ZhysPropertyInjectCore(curGc, zhys, zhys.GetShCommon() as ZhysJsCommon, true);
                }

                //更新组装价格构成，计算汇总
                using (PropertyInjectHelpers.UsingPropertyInjectConfig(curGc, propertyInjectConfig1, null))
                {
                    //编辑局部工程量
                    var val1 = selZhys.GetJsshCommon(curGc).Jss;
                    EditJsSlCommon(curGc, selZhys, "Jss", val1, val1, null);

                }

            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so EditJsSl still returns normally.
                EpLog.Error("ResetSpecialQdFqSl", "ResetSpecialQdFqSl", ex);
            }
        }
        #endregion
    }
}
