/*
 * Decides which Qtxm-style items can be removed, writes Qtxm attributes into template XML, adds
 * copies of existing items under another Qfid, clears formulas, and locks a Gc while re-opening
 * some Qtxm for editing. CloneAddRcj copies an Rcj into a target Gc and rebuilds its Js data
 * according to the GcState and IsHt of the source and target. The YyCjzs methods run the
 * editability checks first and then send a price load either to RcjViewCommon or to
 * YyCjzsJsDataCore. JudgeRemove_Dqf is the kind of predicate that DelMode and DeleteBase accept.
 * The helper properties each create their helper once, on first access, and reuse it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Alvorio.NetCore.Factory;
using static Alvorio.NetCore.Factory.GlobalData;
using Alvorio.NetCore.Factory.Helpers;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.ModelExtension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsExpand;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc
{
    public partial class JsshGc : IJsshGc, IGcStateFun, IMethodCallbackRefresh
    {
        /// <summary>
        /// A type switch with one rule per type. For example, a Zlje with Cch 2 and Je 0 gives
        /// true, while Cch 1 or a nonzero Je gives false. A Qtxm gives the negation of IsJsHtn. Any
        /// type not listed goes to JudgeRemoveOther_Dqf.
        /// </summary>
        public virtual bool JudgeRemove_Dqf<T>(T Qtxm)
        {
            switch (Qtxm)
            {
                case ZaoJia_GC_Qtxm o:
                    return !QtxmJsshExtension.IsJsHtn(o);
                case ZaoJia_GC_Zlje o:
                    return (o.Cch == 2 || o.Cch == 3) && o.Je == 0;
                case ZaoJia_GC_Zygczg ygczg:
                    return ygczg.Cch != 0 && ygczg.Cch != 1 && ygczg.Je == 0;
                case ZaoJia_GC_Jrg jrg:
                    // True only when Xmlb is 1, 2 or 3 and Hj is zero.
                    return new[] { 1, 2, 3 }.Contains(jrg.Xmlb) && jrg.Hj == 0;
                case ZaoJia_GC_Zcbfwf fwf:
                    return fwf.Cch != 0 && fwf.Je == 0;
                case ZaoJia_GC_Spxcqz spxcqz:
                    return spxcqz.Cch != 0 && spxcqz.Cch != 1 && spxcqz.Hj == 0;
                default:return JudgeRemoveOther_Dqf(Qtxm);
            }
        }

        /// <summary>
        /// Returns 0 for a Gc where IsHt holds. If ComStd.Gc returns null, `?.` and `?? false` turn
        /// that into false, so the list is still checked. Otherwise the result is 1 as soon as any
        /// item fails _JudgeRemove. Predicates giving [true, false] return 1, and an empty list
        /// returns 0.
        /// </summary>
        public virtual int DelMode<T>(string gcGuid, List<T> lstDelete, Func<T, bool> _JudgeRemove)
        {
            if (ComStd.Gc(gcGuid)?.IsHt() ?? false) return 0;
            return lstDelete.Any(o => !_JudgeRemove(o)) ? 1 : 0;
        }

        public virtual void DeleteBase<T>(string gcGuid, List<T> lstDelete, Func<T, bool> _JudgeRemove) where T : IID, ICch, IQfid
        {
            //多取费相关
        }

        public virtual bool IsShowQtxmFzView(ZaoJia_GcBase curGc)
        {
            return false;
        }
        /// <summary>
        /// Jsjc and Je are not read from the item's own properties but from its Js expand data.
        /// Every other property is written with ToString().
        /// </summary>
        public virtual void QtxmSaveMuBan(XElement XItem, ZaoJia_GC_Qtxm item, System.Reflection.PropertyInfo pi)
        {
            var lstProperties = new HashSet<string>()
            {
                nameof(item.Jsjc),
                nameof(item.Je)
            };
            if (lstProperties.Contains(pi.Name))
            {
                var value = (object) item;
                // The path text becomes "ExpandModel[QtxmJsExpand].DataDictionary[Js].Je" for Je.
                // Split on '.', that gives three segments, and each segment is resolved against
                // the result of the previous one.
                foreach (var prop in $"{nameof(item.ExpandModel)}[{nameof(QtxmJsExpand)}].DataDictionary[Js].{pi.Name}".Split('.'))
                {
                    value = CommonStd.GetPropertyValue<object>(value, prop);
                }
                // XElement.SetAttributeValue removes the attribute when given null. So a missing
                // Js value drops the attribute, whereas the else branch below writes an empty
                // string.
                XItem.SetAttributeValue(pi.Name, value?.ToString());
            }
            else
            {
                var value = pi.GetValue(item, null);
                XItem.SetAttributeValue(pi.Name, value == null ? string.Empty : value.ToString());
            }
        }

        /// <summary>
        /// Each item of lstCopy goes through DeepCopyObj. The result gets type-specific fixes,
        /// jjcx.Qfid and a fresh data ID from gc, and is then appended to lst.
        /// </summary>
        public void AddQtxmDuoQuFeiMuBan<T>(ZaoJia_GcBase gc, ListEx<T> lst, ListEx<T> lstCopy, ZaoJia_GC_Jjcx jjcx) where T : IQfid, IData
        {
            //向取费项目中添加原先取费项目的副本
            foreach (var item in lstCopy)
            {
                var toinsert = item.DeepCopyObj();
                switch (toinsert)
                {
                    case ZaoJia_GC_Qtxm qtxm:
                        if (!string.IsNullOrEmpty(qtxm.Jsjc))
                        {
                            // A non-empty Jsjc gets the Jjcx name appended, so "A" with Mc "B"
                            // becomes "A_B". An empty Jsjc is left as it is.
                            qtxm.Jsjc = string.Join("_", qtxm.Jsjc, jjcx.Mc);
                        }
                        // The Jsjc of the Js common object is set to the item's final Jsjc, even
                        // when that is empty.
                        JsshQtxmApi
                        .GetQtxmCommon(gc.GcGuid, qtxm)
                        .Jsjc = qtxm.Jsjc;
                        break;
                    case ZaoJia_GC_Jrg jrg:
                        JsshJrgApi
                        .GetJrgCommon(gc.GcGuid, jrg)
                        .Jsgs = jrg.Jsgs;
                        break;
                    case ZaoJia_GC_Zcbfwf zcbfwf:
                        JsshZcbfwfApi
                        .GetZcbfwfCommon(gc.GcGuid, zcbfwf)
                        .Fl = zcbfwf.Fl;
                        break;
                }
                // This is set after the switch, so every copy gets the new Qfid, including types
                // the switch did not match.
                toinsert.Qfid = jjcx.Qfid;
                gc.SetDataID(toinsert);
                lst.Add(toinsert);
            }
        }

        /// <summary>
        /// Returns true only when a value was actually cleared, and each change is reported to
        /// ChangeFactory.OnChanging with its old and new values. For example, Cch 2, cch 2 and Jsgs
        /// "x" leave Jsgs empty and return true.
        /// </summary>
        public virtual bool ClearJsgs<T>(ZaoJia_GcBase currentGc, T qtxm, byte cch) where T : IJsgs, ICch
        {
            if (currentGc == null || qtxm == null) return false;
            if (qtxm is ZaoJia_GC_Zcbfwf zcbfwf)
            {
                using (currentGc.UsingPropertyInjectConfig(currentGc.GetPropertyConfig()))
                {
                    if (JsshZcbfwfApi.GetZcbfwfCommon(currentGc.GcGuid, zcbfwf).IsBreakHjRelation)
                    {
                        // For a Zcbfwf with IsBreakHjRelation, Je is cleared instead of Jsgs and
                        // the method returns here either way. Without that flag, the general
                        // branch below handles it.
                        if (zcbfwf.Cch != cch || zcbfwf.Je == 0) return false;
                        var old = zcbfwf.Je;
                        zcbfwf.Je = 0;
                        ChangeFactory.OnChanging(currentGc, zcbfwf, nameof(zcbfwf.Je), old, zcbfwf.Je);
                        return true;
                    }
                }
            }
            using (currentGc.UsingPropertyInjectConfig(currentGc.GetPropertyConfig()))
            {
                if (qtxm.Cch != cch || string.IsNullOrEmpty(qtxm.Jsgs)) return false;
                var old = qtxm.Jsgs;
                qtxm.Jsgs = string.Empty;
                ChangeFactory.OnChanging(currentGc, qtxm, nameof(qtxm.Jsgs), old, qtxm.Jsgs);
                return true;
            }
        }
        /// <summary>
        /// The `&amp;&amp;` short-circuits, so obj is cast to bool only for Gc types other than the
        /// two Wzqdzf ones. If obj is not a boxed bool, the cast throws InvalidCastException.
        /// </summary>
        public void LockQtxmAll(ZaoJia_GcBase currentGc,object obj)
        {
            // 判断是否启用新版温州清单算量模式
            if(!(currentGc is ZaoJia_GC_Wzqdzf_Fb || currentGc is ZaoJia_GC_Wzqdzf_Dw) && (bool)obj == true)
            {
                // 锁定整个工程
                LockGc(currentGc.GcGuid, true);
                // 解锁部分内容
                var toRefresh = new HashSet<ZaoJia_GcBase>();
                // The whole Gc is locked first. Each Qtxm that passes JudgeCch on Je, and is not
                // IsBreakSameRelation, then gets Cch 0 and, for a Jrg, an empty Jsgs.
                foreach (var qtxm in currentGc.GetQtxmListAll(true))
                {
                    using (currentGc.UsingPropertyInjectConfig(currentGc.GetPropertyConfig()))
                    {
                        if (!qtxm.JudgeCch(new QueryConfig(BaseModelSelector.Instance)
                        { FilterPropertyNames = new[] { nameof(qtxm.Je) } }))
                        {
                            // Items that fail JudgeCch are not changed, but their parent Gc is
                            // still queued for recalculation.
                            toRefresh.Add(qtxm.GetParentGc());
                            continue;
                        }
                        if (JsshQtxmApi.GetQtxmCommon(currentGc.GcGuid, qtxm).IsBreakSameRelation) continue;
                        toRefresh.Add(qtxm.GetParentGc());
                        qtxm.Cch = 0;
                        if ((object)qtxm is ZaoJia_GC_Jrg jrg)
                            JsshJrgApi.GetJrgCommon(currentGc.GcGuid, jrg).Jsgs = string.Empty;
                    }
                }
                // toRefresh is a HashSet, so GcAll runs once per distinct parent Gc, however many
                // of its Qtxm changed.
                foreach (var gc in toRefresh)
                {
                    ProCalc.Instance.GcAll(gc.GcGuid);
                }
            }
        }

        /// <summary>锁定/解锁工程：清单与其他项目</summary>
        public virtual void LockGc(string gcGuid, bool isLock)
        {
            var gc = ComStd.Gc(gcGuid);
            // LockQd and LockQtxm always take the same value.
            gc.LockQd = gc.LockQtxm = isLock;
        }

        public virtual decimal GetZljeFl(ZaoJia_GC_Zlje zlje)
        {
            // Gives 0 when zlje is null, when GetJsCommon returns null, or when the chain yields
            // no Fl.
            return zlje?.GetJsCommon()?.Fl ?? 0;
        }

        public ZaoJia_Rcj CloneAddRcj(ZaoJia_Rcj sourcercj, ZaoJia_Project _currentProject, List<ZaoJia_Rcj> LstXmRcj_target,
            ZaoJia_GcBase gcSource, ZaoJia_GcBase gcTarget)
        {
            //目标工程的值，在这里面都是已经赋值的
            var std = GlobalZaoJia.StdFactory.GetInstance<RcjhzFunctions_STD>(gcTarget.GcGuid);
            // After cloning, the project assigns a new data ID to the copy.
            var rcj = sourcercj.Clone() as ZaoJia_Rcj;
            //影响当前工程指标，重新获取rcjId
            _currentProject.SetDataID(rcj);
            // If any target Rcj already has the same Bh, SetNewRcjBh renumbers the copy so that it
            // does not clash with it.
            if (LstXmRcj_target.FirstOrDefault(o => o.Bh == rcj.Bh) != null)
            {
                std.SetNewRcjBh(rcj, gcTarget);
            }
            // The copy starts out referenced only by the target Gc, and any reference quantities
            // are dropped.
            rcj.LstRefGId = new List<string> { gcTarget.GId };
            rcj.DicRefSl = null;
            if (gcSource.GcState == gcTarget.GcState)
            {
                // If the ISJSFQ value does not parse as a bool, TryParse leaves isSourceJsfqGc
                // false, and the Gc is treated as not partitioned.
                bool.TryParse(gcSource.GetValue("JSSH", "ISJSFQ"), out var isSourceJsfqGc);
                //结算到概算
                if (gcSource.IsHt() && !gcTarget.IsHt())
                {
                    // IsTc is read before dealPasteRcj, which may return a different Rcj, and is
                    // written back onto the target's Js data at the end of this branch.
                    var isUserFlAgr = rcj.GetJsDwgcCommon(gcSource).IsTc;
                    rcj = dealPasteRcj(rcj, true);
                    if (isSourceJsfqGc)  //重置分区关系
                    {
                        // 不是合同是分区的
                        var rcjJsCommon = rcj.GetJsDwgcCloneCommon(gcSource);
                        // The partition data is rebuilt with the single key 1. Jqj and HsJqj come
                        // from Xxj and HsXxj.
                        rcjJsCommon.DicFqData = new Dictionary<int, RcjFqCommon>
                        { { 1, gcSource.InitFqDataByRcj(null) } };
                        rcjJsCommon.Jqj = rcj.Xxj;
                        rcjJsCommon.HsJqj = rcj.HsXxj;

                        // With only one entry, FirstOrDefault returns partition 1, which takes
                        // Tzxs, Xxj and HsXxj as JsjTzxs, Jsj and HsJsj.
                        rcjJsCommon.DicFqData.FirstOrDefault().Value.JsjTzxs = rcj.Tzxs;
                        rcjJsCommon.DicFqData.FirstOrDefault().Value.Jsj = rcj.Xxj;
                        rcjJsCommon.DicFqData.FirstOrDefault().Value.HsJsj = rcj.HsXxj;

                        // 清空结算末级
                        rcj.GetJsCommon().DwgcRcjDictionary.Clear();
                        // After Clear, the dictionary holds one entry, keyed by the target GId.
                        rcj.GetJsCommon().DwgcRcjDictionary.Add(gcTarget.GId, rcjJsCommon);
                    }
                    else  //未分区默认值
                    {
                        // 拷贝的概算工程分区过的 清空结算末级，直接拷贝到概算
                        var rcjJsCommon = rcj.GetJsDwgcCloneCommon(gcSource);
                        // 清空结算末级
                        rcj.GetJsCommon().DwgcRcjDictionary.Clear();
                        rcj.GetJsCommon().DwgcRcjDictionary.Add(gcTarget.GId, rcjJsCommon);
                    }
                    //因为目标工程可能是分区的，所以遵从目标是否籍材定额
                    rcj.GetJsDwgcCommon(gcTarget).IsTc = isUserFlAgr;
                }
                else if (!gcSource.IsHt() && gcTarget.IsHt())//概算到结算
                {
                    // ResetJsshCommon decides whether the source's Js data is reused or recreated.
                    rcj = dealPasteRcj(rcj, true, true);
                    var rcjJsCommon = ResetJsshCommon(gcSource, gcTarget, rcj, rcj.GetJsDwgcCloneCommon(gcSource), isSourceJsfqGc);
                    // 清空结算末级
                    rcj.GetJsCommon().DwgcRcjDictionary.Clear();
                    // 拷贝的概算工程 直接拷贝到结算
                    rcj.GetJsCommon().DwgcRcjDictionary.Add(gcTarget.GId, rcjJsCommon);
                }
                else if (gcSource.IsHt() && gcTarget.IsHt() && isSourceJsfqGc)
                {
                    // 清空结算末级
                    rcj.GetJsCommon().DwgcRcjDictionary.Clear();
                    rcj.GetJsDwgcCommon(gcTarget);
                }
            }//新增工程 概算转出结算
            else if (gcSource.GcState == 1 && gcTarget.GcState == 0)//新增工程主要是结算概算不相同
            {
                // Tzxs comes from partition 1 of the source. If that key is missing, the
                // dictionary indexer throws KeyNotFoundException.
                rcj = dealPasteRcj(rcj, true, true);
                rcj.Tzxs = rcj.GetJsDwgcCommon(gcSource).DicFqData[1].JsjTzxs;
                // The Js data of the clone is then cleared completely.
                rcj.ExpandModel.Get<RcjJsExpand>().DataDictionary.Clear();
            }
            else if (gcSource.GcState == 0 && gcTarget.GcState == 1) //新增工程 结算转出概算
            {
                rcj = dealPasteRcj(rcj, true, true);
                var dRcjJsCommon = rcj.GetJsDwgcCommon(gcSource);
            }

            // Every branch ends here. The clone is added both to the Gc's list and to
            // LstXmRcj_target, so a later Bh check against the same list sees it.
            SetRcjIsUser(gcTarget, rcj);
            gcTarget.GetXmRcjList().Add(rcj);
            LstXmRcj_target.Add(rcj);
            return rcj;
        }


        /// <summary>
        /// 获取以Js为开头的概算定额对象(10825调试)
        /// </summary>
        /// <param name="rcj">定额对象</param>
        /// <returns></returns>
        protected virtual RcjJsCommon ResetJsshCommon(ZaoJia_GcBase gcSource, ZaoJia_GcBase gcTarget, ZaoJia_Rcj rcj, RcjJsCommon rcjJsCommon, bool gcSourceIsFq)
        {
            // If any argument is null, rcjJsCommon is returned unchanged.
            try
            {
                if (gcSource == null || gcTarget == null || rcj == null || rcjJsCommon == null)
                {
                    return rcjJsCommon;
                }
                else
                {
                    if (gcSourceIsFq)
                    {
                        // For a partitioned source, new Js data is created from the source Gc
                        // instead of reusing the passed object.
                        return rcj.GetJsCommon().CreateDwgcRcjJsCommon(gcSource);
                    }
                    else
                    {
                        // Otherwise the passed object is reset in place, with Ghfs set to 0 and
                        // IsBreakJgSl cleared.
                        rcjJsCommon.Ghfs = 0;
                        rcjJsCommon.IsBreakJgSl = false;
                        return rcjJsCommon;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged, and the input object is returned unchanged.
                EpLog.Error("ResetJsshCommon", "ResetJsshCommon", ex);
                return rcjJsCommon;
            }
        }

        #region 成员变量获取

        public virtual RcjViewCommonFunctions RcjViewCommon
        {
            get
            {
                // The instance is fetched on first access and then kept.
                if (_rcjViewCommon == null)
                {
                    _rcjViewCommon = RcjViewCommonFunctions.GetInstance();
                }

                return _rcjViewCommon;
            }
        }

        protected CommonFunctions_STD CommonStd
        {
            get
            {
                if (_commonStd == null)
                {
                    _commonStd = CommonFunctions_STD.GetInstance();
                }

                return _commonStd;
            }
        }
        protected IJsshRcjViewHelpers JsshRcjViewHelpers
        {
            get
            {
                // `??` gives the same lazy caching in one expression.
                return _jsshRcjViewHelpers ?? (_jsshRcjViewHelpers = SingletonHelper.GetSingle<IJsshRcjViewHelpers>());
            }
        }
        #endregion

        /// <summary>
        /// The checks run in order, and the first failure returns false. A null gc, a failed
        /// CanRcjEdit and a failed GetIsJgcl all leave msg empty, so only the middle three checks
        /// report a message.
        /// </summary>
        public virtual bool YyCjzsDataBeforeCheck(ZaoJia_GcBase gc, ZaoJia_Rcj selectRcj, out string msg)
        {
            msg = string.Empty;
            if (gc == null)
            {
                return false;
            }

            if (selectRcj == null)
            {
                msg = "请选取一条要替换的材料";
                return false;
            }

            if (selectRcj.IsLockDj)
            {
                msg = "该材料为锁定状态，无法载价";
                return false;
            }

            // Dw is compared as exact text against "%" and "元".
            if (selectRcj.IsChaiFen || selectRcj.Dw == "%" || selectRcj.Dw == "元")
            {
                msg = "拆分材料、百分比材料、单位为元的材料不能修改材料价格";
                return false;
            }

            if (!CanRcjEdit(gc, selectRcj))
            {
                return false;
            }

            if (GetIsJgcl(selectRcj, gc))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Works at project level, and only the project's first Gc is checked and used. The args
        /// value counts only when it is a Dictionary&lt;string, string&gt;. The Rcj returned by
        /// either path is discarded.
        /// </summary>
        public virtual void YyCjzsDataCore(ZaoJia_Project project, ZaoJia_Rcj selRcj, decimal hsj, decimal csj, string jgly, string gys, string pp, int num = -1,
            decimal dwHsxs = 1, object args = null)
        {
            if (project == null || selRcj == null)
            {
                return;
            }
            var gc = project.GetProjectGcList()?.FirstOrDefault();
            if (gc == null)
            {
                return;
            }

            if (!CanRcjEdit(gc, selRcj))
            {
                return;
            }

            //仅结算书时，只能进行概算类的数据调整
            if (gc.IsYsSh()
                || (args is Dictionary<string, string> innerArgs
                    && innerArgs.TryGetValue("Leibie", out var leibie)
                    && "合同外所有人材机".Equals(leibie)))
            {
                // For a YsSh Gc, or when Leibie matches, the general view function handles the
                // load.
                RcjViewCommon.YyCjzsDataCore(project, selRcj, hsj, csj, jgly, gys, pp, num, dwHsxs);
                return;
            }

            YyCjzsJsDataCore(gc, selRcj, hsj, csj, jgly, gys, pp, num, dwHsxs);

        }

        /// <summary>
        /// 应用载价所有函数
        /// </summary>
        /// <param name="gc">当前工程</param>
        /// <param name="selRcj">选中的人材机</param>
        /// <param name="hsj">含稅價</param>
        /// <param name="csj">除稅價</param>
        /// <param name="jgly">价格来源</param>
        /// <param name="gys">供应商</param>
        /// <param name="pp">品牌</param>
        /// <param name="num">指定范围内有效数字</param>
        /// <param name="dwHsxs">单位含税系数</param>
        public virtual ZaoJia_Rcj YyCjzsDataCore(ZaoJia_GcBase gc, ZaoJia_Rcj selRcj, decimal hsj, decimal csj, string jgly, string gys, string pp, int num = -1, decimal dwHsxs = 1, Dictionary<string,string> args = null)
        {
            // Returns selRcj unchanged when gc or selRcj is null, or when the Rcj cannot be
            // edited.
            if (gc == null || selRcj == null)
            {
                return selRcj;
            }

            if (!CanRcjEdit(gc, selRcj))
            {
                return selRcj;
            }

            // The Js path is taken only for a non-YsSh Gc that is Ht, or is Js or Sh with Cytc,
            // and only when args has Leibie equal to "价差". For example, an Ht Gc with Leibie "价差"
            // goes to YyCjzsJsDataCore, while the same Gc with null args falls through to
            // RcjViewCommon.
            if (!gc.IsYsSh())
            {
                if ((gc.IsHt() ||
                     (gc.IsJs() && gc.GetJsExpand().Cytc) ||
                     (gc.IsSh() && gc.GetShExpand().Cytc)) &&
                    (args != null && args.TryGetValue("Leibie", out var leibie)) &&
                    "价差".Equals(leibie))
                {
                    return YyCjzsJsDataCore(gc, selRcj, hsj, csj, jgly, gys, pp, num, dwHsxs);
                }
            }
            return RcjViewCommon.YyCjzsDataCore(gc, selRcj, hsj, csj, jgly, gys, pp, num, dwHsxs);
        }
    }
}
