/*
 * Supplies per-gc rules and data upkeep for ZaoJia_Rcj records across the Js, Sh and Ss stage
 * data: it builds row predicates keyed by a tree code, picks the stage-specific RcjJsCommon for a
 * gc, seeds gc settings from the Bm codes listed in Config/Rcj.xml, copies stage and backup data
 * between two Rcj objects, and runs a few equality and count checks. The predicate builder relies
 * on the three GetDefault*RcjCommon methods. ReadRcjTreeBm feeds both initialisers and the Ss/Sh
 * comparison. CloneRcjDataByGc runs CloneRcjDataByGcCommon for Js, Sh and Ss, then copies backups.
 * Most public methods catch their own exceptions, log them through EpLog and return a fallback
 * value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.CommonAPI;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Backup;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Rcj
{
    /// <summary>
    /// Besides the logger, the class holds only lazily fetched helpers and a callback property, so
    /// Rcj data always arrives through method arguments rather than instance state.
    /// </summary>
    [ServiceImplAttr(typeof(IJsshRcj), "jssh", true)]
    public class JsshRcj : IJsshRcj, IMethodCallbackRefresh
    {
        /// <summary>
        /// Created in the constructor from the runtime type, so a subclass logs under its own type
        /// name.
        /// </summary>
        protected IEpLog EpLog;
        /// <internal_note layer="[61064, internal]">系统公共服务</internal_note>
        private CommonFunctions_STD _commonStd;
        /// <internal_note layer="[61064, internal]">实现视图层公共辅助</internal_note>
        private IJsshRcjViewHelpers _jsshRcjViewHelpers;

        public Action<string> MethodRefreshAction { get; set; }

        /// <summary>
        /// Fetched on first access and cached in the field; later reads reuse the same instance.
        /// </summary>
        protected CommonFunctions_STD CommonStd => _commonStd ??= CommonFunctions_STD.GetInstance();
        /// <summary>
        /// Virtual so a subclass can supply its own helper; RcjJsDataEqual reaches IsEqualRcj
        /// through this property.
        /// </summary>
        protected virtual IJsshRcjViewHelpers JsshRcjViewHelpers => _jsshRcjViewHelpers ??= SingletonHelper.GetSingle<IJsshRcjViewHelpers>();

        /// <internal_note layer="[61064, internal]">系统标志辅助，适合高频繁调用，否则应该注入</internal_note>
        private static EditFlagHelper _editFlagHelper;

        /// <summary>
        /// Static, so every instance shares one helper; CloneRcjData uses it to keep the first
        /// content of Zjsm before appending XmZjsm.
        /// </summary>
        public static EditFlagHelper EtFlagHelper => _editFlagHelper ??= SingletonHelper.GetSingle<EditFlagHelper>();

        public JsshRcj()
        {
            EpLog = new EpLog(this.GetType());
        }

        /// <summary>
        /// <para>@Description:根据树节点 过滤 人材机是否合规</para>
        /// <para>@Param gc 当前标段分项对象</para>
        /// <para>@Param rcjTreeBm 人材机树节点</para>
        /// <para>@Return</para>
        /// </summary>
        public Func<ZaoJia_Rcj, bool> GetRcjFilterFunc(ZaoJia_GcBase gc, string rcjTreeBm, Func<ZaoJia_Rcj, bool> rcjFilterFunc)
        {
            // Only exceptions thrown while the predicate is being chosen land in the catch below;
            // exceptions raised later, when a caller runs the returned predicate, are not caught
            // here, and callers must handle a null return.
            try
            {
                // Chooses whose IsTc flag counts from the tree code: a code containing "SS" reads
                // the Ss common and drops UnCommitted rows; one containing "SH" reads the Sh
                // common and drops Passed rows; otherwise a Js gc reads the Js common with no
                // state check, and any other gc falls back to the Sh rule. For example, "SSCLTC"
                // takes the first branch, while plain "CLTC" on a Js gc takes the third. A null
                // code fails every Contains test and goes by the gc.
                Func<ZaoJia_Rcj, bool> isTc = rcj => rcjTreeBm?.Contains("SS") == true ? rcj?.GetRcjDbShState(gc) != EnumDbShState.UnCommitted && GetDefaultSsRcjCommon(gc, rcj)?.IsTc == true :
                    rcjTreeBm?.Contains("SH") == true ? rcj?.GetRcjDbShState(gc) != EnumDbShState.Passed && GetDefaultShRcjCommon(gc, rcj)?.IsTc == true :
                    gc?.IsJs() == true ? GetDefaultJsRcjCommon(gc, rcj)?.IsTc == true :
                    rcj?.GetRcjDbShState(gc) != EnumDbShState.Passed && GetDefaultShRcjCommon(gc, rcj)?.IsTc == true;

                // Used only by the "JC" case: a Js gc asks IsJsTc, an Sh gc asks IsShTc, and any
                // other gc also falls back to IsJsTc.
                Func<ZaoJia_Rcj, bool> isCytc = rcj => gc?.IsJs() == true ? rcj.IsJsTc(gc) :
                     gc?.IsSh() == true ? rcj.IsShTc(gc) :
                     rcj.IsJsTc(gc);

                // Matches the code exactly; the plain, SS and SH variants of a code share one
                // predicate because isTc already reads the prefix. A null code reaches the default
                // case.
                switch (rcjTreeBm)
                {
                    case "RGTC":
                        return o => o.RcjLb == 1 && isTc(o);
                    case "SSRGTC":
                        return o => o.RcjLb == 1 && isTc(o);
                    case "SHRGTC":
                        return o => o.RcjLb == 1 && isTc(o);

                    case "CLTC":
                    case "SSCLTC":
                    case "SHCLTC":
                        // Rows with RcjLb 2 are split by IsZg between this group and the ZGCLTC
                        // group below, so an RcjLb 2 row that passes isTc matches exactly one of
                        // the two.
                        return o => o.RcjLb == 2 && !o.IsZg && isTc(o);

                    case "ZGCLTC":
                    case "SSZGCLTC":
                    case "SHZGCLTC":
                        return o => o.RcjLb == 2 && o.IsZg && isTc(o);

                    case "JXTC":
                    case "SSJXTC":
                    case "SHJXTC":
                        return o => o.RcjLb == 3 && isTc(o);

                    case "JC":
                        // Ignores the caller's rcjFilterFunc and decides only by isCytc.
                        return o => isCytc(o);

                    case "JGCL":
                        // Three variants: an IsOnlyJssh gc keeps rows whose Js common has Ghfs 1
                        // and whose state is not Passed; otherwise an IsYsSh gc keeps IsJg rows
                        // that also pass the caller's filter and are not Passed; any other gc
                        // keeps rows with Ghfs 1 only.
                        return gc?.IsOnlyJssh() == true ? o => GetDefaultJsRcjCommon(gc, o)?.Ghfs == 1 &&
                            o?.GetRcjDbShState(gc) != EnumDbShState.Passed : gc?.IsYsSh() == true ?
                            o =>
                            {
                                // With a null rcjFilterFunc the comparison with true fails, so
                                // every row is rejected here.
                                if (o.IsJg && rcjFilterFunc?.Invoke(o) == true)
                                    return o?.GetRcjDbShState(gc) != EnumDbShState.Passed;
                                return false;
                            } : o => GetDefaultJsRcjCommon(gc, o)?.Ghfs == 1;

                    case "HtnAllRcj":
                    case "HtwAllRcj":
                        // Both contract codes accept every row and ignore the caller's filter.
                        return o => true;

                    case "ZYCL":
                        return o =>
                        {
                            // The flag is looked up per gc by gc.GId; a null dictionary or a
                            // missing key rejects the row, and a true flag still rejects Passed
                            // rows.
                            if (o.DicIsZycl != null && o.DicIsZycl.TryGetValue(gc.GId, out bool isZycl))
                            {
                                if (isZycl)
                                    return o?.GetRcjDbShState(gc) != EnumDbShState.Passed;
                            }
                            return false;
                        };

                    case "ZGCL":
                        return o =>
                        {
                            // Same pattern as JPCL and ZEZSCL below: the row needs its own flag,
                            // must pass the caller's filter (a null filter counts as false through
                            // ?? false) and must not be Passed.
                            if (o.IsZg && (rcjFilterFunc?.Invoke(o) ?? false))
                                return o?.GetRcjDbShState(gc) != EnumDbShState.Passed;

                            return false;
                        };

                    case "JPCL":
                        return o =>
                        {
                            if (o.IsJp && (rcjFilterFunc?.Invoke(o) ?? false))
                                return o?.GetRcjDbShState(gc) != EnumDbShState.Passed;
                            return false;
                        };

                    case "ZEZSCL":
                        return o =>
                        {
                            if (o.IsCetz && (rcjFilterFunc?.Invoke(o) ?? false))
                                return o?.GetRcjDbShState(gc) != EnumDbShState.Passed;
                            return false;
                        };

                    default:
                        // Unknown codes and a null code hand back the caller's filter unchanged,
                        // or an accept-all predicate when that filter is null too.
                        return rcjFilterFunc ?? (o => true);
                }
            }
            catch (Exception ex)
            {
                EpLog.Error("GetRcjFilterFunc", "leibie", ex);
                return null;
            }
        }

        /// <summary>
        /// <para>@Description:获取造价 施工预算阶段的 RcjCommon 数据</para>
        /// <para>@Param @gc 造价类型</para>
        /// <para>@Param rcj 材料对象 概预决算模式为 施工预算阶段对象</para>
        /// <para>@Return RcjCommon </para>
        /// </summary>
        public virtual RcjJsCommon GetDefaultJsRcjCommon(ZaoJia_GcBase gc, ZaoJia_Rcj rcj)
        {
            try
            {
                // A null gc or rcj skips every branch and the method returns null.
                if (gc != null && rcj != null)
                {
                    // For Lb 1 or 2 the entry is the first value the stage dictionary enumerates,
                    // whatever its key; for any other Lb the stage common is asked for the gc's
                    // own entry. An empty dictionary yields null through FirstOrDefault.
                    if (gc.Lb == 1 || gc?.Lb == 2)
                    {
                        #region 概算指标 预算定额
                        // A Js gc reads the Js common; an Sh gc reads the Sh common cast with as
                        // to XmRcjJsCommon; a gc that is neither falls through to return null.
                        if (gc.IsJs())
                            return rcj.GetJsCommon().DwgcRcjDictionary?.Values.FirstOrDefault();
                        else if (gc.IsSh())
                            return (rcj.GetShCommon() as XmRcjJsCommon).DwgcRcjDictionary?.Values.FirstOrDefault();

                        #endregion
                    }
                    else
                    {
                        #region 施工图预算 施工预算
                        if (gc.IsJs())
                            return rcj.GetJsCommon().GetRcjCommon(gc, false);
                        else if (gc.IsSh())
                            return (rcj.GetShCommon() as XmRcjJsCommon).GetRcjCommon(gc, false);
                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and the method falls through to return null.
                EpLog.Error("GetDefaultJsRcjCommon", "GetDefaultJsRcjCommon", ex);
            }
            return null;
        }
        /// <summary>
        /// <para>@Description:获取造价 施工预算阶段的 RcjCommon 数据</para>
        /// <para>@Param @gc 造价类型</para>
        /// <para>@Param rcj 材料对象 概预决算模式为 施工预算阶段对象</para>
        /// <para>@Return RcjCommon </para>
        /// </summary>
        public virtual RcjJsCommon GetDefaultSsRcjCommon(ZaoJia_GcBase gc, ZaoJia_Rcj rcj)
        {
            try
            {
                if (gc != null
                    && rcj != null)
                {
                    // Unlike the Js variant there is no IsJs or IsSh test: the Ss common is read
                    // for every gc type, and true is passed to GetRcjCommon where the Js and Sh
                    // variants pass false.
                    if (gc.Lb == 1 || gc?.Lb == 2)
                    {
                        #region 概算指标 预算定额
                        return (rcj.GetSsCommon() as XmRcjJsCommon).DwgcRcjDictionary?.Values.FirstOrDefault();
                        #endregion
                    }
                    else
                    {
                        #region 施工图预算 施工预算
                        return (rcj.GetSsCommon() as XmRcjJsCommon).GetRcjCommon(gc, true);
                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                EpLog.Error("GetDefaultSsRcjCommon", "GetDefaultSsRcjCommon", ex);
            }
            return null;
        }

        public virtual RcjJsCommon GetDefaultShRcjCommon(ZaoJia_GcBase gc, ZaoJia_Rcj rcj)
        {
            try
            {
                if (gc != null
                    && rcj != null
                    )
                {
                    // Reads the Sh common for every gc type; isTc in GetRcjFilterFunc also uses
                    // this method as its fallback.
                    if (gc.Lb == 1 || gc.Lb == 2)
                    {
                        #region 概算指标 预算定额
                        return (rcj.GetShCommon() as XmRcjJsCommon).DwgcRcjDictionary?.Values.FirstOrDefault();
                        #endregion
                    }
                    else
                    {
                        #region 施工图预算 施工预算
                        return (rcj.GetShCommon() as XmRcjJsCommon).GetRcjCommon(gc, false);
                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                EpLog.Error("GetDefaultShRcjCommon", "GetDefaultShRcjCommon", ex);
            }
            return null;
        }

        public List<string> ReadRcjTreeBm()
        {
            // Loads Config/Rcj.xml under DirHelper.DataDir, takes the Bm attribute of each child
            // of JsshRcjHzTree in file order and drops children whose Bm is missing or empty.
            // There is no try here; each caller in this class calls it inside its own try block.
            return new XmlHelper(Path.Combine(DirHelper.DataDir, "Config", "Rcj.xml"), 0)
            .XElement("JsshRcjHzTree")
            .Elements()
            .Select(o => o.Attribute("Bm")?.Value)
            .ToList()
            ?.Where(o => !string.IsNullOrEmpty(o))
            ?.ToList() ?? new List<string>();
        }

        /// <summary>
        /// <para>@Description:初始化 人材机分期数据</para>
        /// <para>@Param gc 造价对象</para>
        /// </summary>
        /// <param name="gc"></param>
        public virtual void InitGcRcjTzfs(ZaoJia_GcBase gc)
        {
            try
            {
                if (gc != null)
                {
                    var listRcjTreeBm = ReadRcjTreeBm();
                    if (listRcjTreeBm?.Count > 0)
                        foreach (var bm in listRcjTreeBm)
                        {
                            // "ZGCLTC" is skipped, and a code is touched only while its RcjTzfs
                            // value is empty, so values already set survive and a second run
                            // changes nothing. For example, an empty "RGTC" value is set to "0",
                            // and the next call sees "0" and skips it.
                            if (!string.IsNullOrEmpty(bm) && !"ZGCLTC".Equals(bm)
                                && string.IsNullOrEmpty(gc.RcjTzfs<string>(bm)))
                            {
                                // An Lb 3 gc gets an added value built from GetRcjTreeKey and
                                // GetRcjTreeBm with the "RCJTZFS" suffix; every other gc goes
                                // through SetRcjTzfs.
                                if (gc.Lb == 3)
                                    gc.AddValue(bm.GetRcjTreeKey(), bm.GetRcjTreeBm() + "RCJTZFS", "0", "结算人材机" + bm + "分期数据");
                                else gc.SetRcjTzfs(bm, "0");
                            }
                        }
                }
            }
            catch (Exception ex)
            {
                EpLog.Error("InitGcRcjTzfs", "InitGcRcjTzfs", ex);
            }
        }

        /// <summary>
        /// <para>@Description:初始化 人材机分期数据</para>
        /// <para>@Param gc 造价对象</para>
        /// </summary>
        /// <param name="gc"></param>
        public virtual void InitRcjTreegcxx(ZaoJia_GcBase gc)
        {
            try
            {
                if (gc != null)
                {
                    var listRcjTreeBm = ReadRcjTreeBm();
                    // Unlike InitGcRcjTzfs, this adds entries without first checking for existing
                    // values.
                    if (listRcjTreeBm?.Count > 0)
                        foreach (var bm in listRcjTreeBm)
                        {
                            // The if has no braces, so the ZGCLTC exclusion covers only this
                            // RCJTZFS line; the three AddValue calls below run for every code,
                            // ZGCLTC included.
                            if (!string.IsNullOrEmpty(bm) && !"ZGCLTC".Equals(bm))
                                gc.AddValue(bm.GetRcjTreeKey(), bm.GetRcjTreeBm() + "RCJTZFS", "0", "结算人材机" + bm + "分期数据");

                            // Each code gets a JSFQ switch defaulting to "false", a JSFQDATA
                            // string defaulting to empty and an RCJTZ switch defaulting to
                            // "false", all under the code's tree key.
                            gc?.AddValue(bm.GetRcjTreeKey(), "IS" + bm.GetRcjTreeBm() + "JSFQ", "false", "结算人工调差是否分期");

                            gc?.AddValue(bm.GetRcjTreeKey(), bm.GetRcjTreeBm() + "JSFQDATA", "", "结算人材机" + bm.GetRcjTreeBm() + "分期数据");

                            gc?.AddValue(bm.GetRcjTreeKey(), "IS" + bm.GetRcjTreeBm() + "RCJTZ", "false", "结算人材机" + bm.GetRcjTreeBm() + "是否调差");
                        }
                    // These three JSSH entries are added once per gc after the loop;
                    // SetRcjZjProname later overwrites RCJZJPRONAME.
                    gc.AddValue("JSSH", "RCJFQFW", "", "结算人材机当前分期范围");
                    gc.AddValue("JSSH", "ISRCJCYTCTZ", "false", "人材机是否参与调差是否修改");
                    gc.AddValue("JSSH", "RCJZJPRONAME", "", "结算人材机载价的属性");
                }
            }
            catch (Exception ex)
            {
                EpLog.Error("InitGcRcjTzfs", "InitGcRcjTzfs", ex);
            }
        }

        /// <summary>
        /// <para>@Description:根据 审核 改装状态 过滤 人材机是否合规</para>
        /// <para>@Param gc 当前标段分项对象</para>
        /// <para>@Return</para>
        /// </summary>
        public Func<ZaoJia_Rcj, bool> GetUnRemovedRcjFunc(ZaoJia_GcBase gc)
        {
            // Only for an IsDbSh gc: a row stays if it has no Sh expand or its state is not
            // Passed. Every other gc gets an accept-all predicate. There is no try here.
            if (gc.IsDbSh())
                return o => o.GetShExpand() == null || o.GetRcjDbShState(gc) != EnumDbShState.Passed;

            return o => true;
        }

        /// <summary>
        /// <para>@Description:复制材料</para>
        /// <para>@Param cloneRcj 键值对中原项目 材料信息</para>
        /// <para>@Param curRcj 键值对中当前 材料信息</para>
        /// </summary>
        public virtual void CloneRcjData(ZaoJia_Rcj cloneRcj, ZaoJia_Rcj curRcj)
        {
            try
            {
                // Comparing a record with itself would only copy its own data, so the method
                // returns early.
                if (cloneRcj == curRcj)
                    return;
                cloneRcj.CloneExpandModel(curRcj);
                // The Zjsm merge runs only while GlobalOther.IsYyXmRcjing is set.
                if (GlobalOther.IsYyXmRcjing)
                {
                    if ((cloneRcj.GetShCommon() as XmRcjJsCommon)?.DwgcRcjDictionary?.Count > 0)
                    {
                        foreach (var it in (cloneRcj.GetShCommon() as XmRcjJsCommon).DwgcRcjDictionary)
                        {
                            if (it.Value is RcjShCommon shCommon)
                            {
                                // Keeps the first content of Zjsm, appends XmZjsm, then empties
                                // XmZjsm, so a second pass has no XmZjsm text left to append.
                                shCommon.Zjsm = EtFlagHelper.GetFirstContent(shCommon.Zjsm) + shCommon.XmZjsm;
                                shCommon.XmZjsm = string.Empty;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EpLog.Error("CloneRcjData", "CloneRcjData", ex);
            }
        }

        public void CloneRcjDataByGc(ZaoJia_GcBase gc, ZaoJia_Rcj cloneRcj, ZaoJia_Rcj curRcj)
        {
            try
            {
                // Null arguments end the call quietly, as do a gc that is neither Js nor Sh and
                // identical source and target objects.
                if (gc == null || cloneRcj == null || curRcj == null)
                    return;


                if ((!gc.IsJs() && !gc.IsSh()) || cloneRcj == curRcj)
                    return;

                // Js, Sh and Ss are copied in this order, then backups. Each helper has its own
                // try, so a failure in one stage is logged and the later stages still run.
                CloneRcjDataByGcCommon(gc, cloneRcj, cloneRcj.GetJsCommon(), curRcj, curRcj.GetJsCommon(), "Js");
                CloneRcjDataByGcCommon(gc, cloneRcj, cloneRcj.GetShCommon(), curRcj, curRcj.GetShCommon(), "Sh");
                CloneRcjDataByGcCommon(gc, cloneRcj, cloneRcj.GetSsCommon(), curRcj, curRcj.GetSsCommon(), "Ss");
                CloneRcjBackUpDataByGc(gc, cloneRcj, curRcj);
            }
            catch (Exception ex)
            {
                EpLog.Error("CloneRcjDataByGc", "CloneRcjDataByGc", ex);
            }
        }

        /// <summary>
        /// <para>@Description:实体编辑后， 如果为是项目人材机，将概算 预算 数据进行过滤</para>
        /// <para>@Param gc 标段分项对象</para>
        /// <para>@Param rcj 材料实体对象</para>
        /// </summary>
        public virtual void AfterEditInsertRcj(ZaoJia_GcBase gc, ZaoJia_Rcj rcj)
        {
            try
            {
                if (gc != null && rcj != null)
                {
                    // Keeps only the entry keyed by gc.GId and drops the entries of every other
                    // gc; for example, keys A and B with gc.GId A leave only A.
                    var XmRcjJsCommon = rcj.GetJsshXmRcjCommon(gc);
                    if (XmRcjJsCommon != null)
                    {
                        if (XmRcjJsCommon.DwgcRcjDictionary?.Count > 0)
                        {
                            foreach (var id in XmRcjJsCommon.DwgcRcjDictionary.Select(o => o.Key))
                            {
                                if (id != gc.GId)
                                    XmRcjJsCommon.DwgcRcjDictionary.Remove(id);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EpLog.Error("AfterEditInsertRcj", "AfterEditInsertRcj", ex);
            }
        }

        /// <summary>
        /// <para>@Description:克隆人材机数据</para>
        /// <para>@Param cloneRcjDic 原项目克隆目的Common</para>
        /// <para>@Param curRcjDic 当前项目克隆源目的Common</para>
        /// <para>@Param expand 扩展类</para>
        /// </summary>
        public virtual void CloneRcjDataCommon(XmRcjJsCommon cloneRcjDic, XmRcjJsCommon curRcjDic, IXmRcjExpand expand)
        {
            try
            {
                if (cloneRcjDic != null
                    && curRcjDic != null && curRcjDic != null)
                {
                    // With an empty or null source dictionary the target is left as it was and is
                    // not cleared.
                    if (curRcjDic.DwgcRcjDictionary?.Count > 0)
                    {
                        if (cloneRcjDic.DwgcRcjDictionary?.Count > 0)
                            cloneRcjDic.DwgcRcjDictionary.Clear();
                        foreach (var it in curRcjDic.DwgcRcjDictionary)
                        {
                            // Each entry is deep-copied by serialization, so source and target
                            // share no entry objects. The copies then point back to cloneRcjDic
                            // through CurXmRcjCommon, and cloneRcjDic takes the given expand.
                            cloneRcjDic.DwgcRcjDictionary.TryAdd(it.Key, EntityHelper.DeepCopyWithSerialize(it.Value));
                            cloneRcjDic.CurRcjExpand = expand;
                            if (cloneRcjDic.DwgcRcjDictionary?.Count > 0)
                                foreach (var it2 in cloneRcjDic.DwgcRcjDictionary)
                                {
                                    it2.Value.CurXmRcjCommon = cloneRcjDic;
                                }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EpLog.Error("CloneRcjDataCommon", "CloneRcjDataCommon", ex);
            }
        }

        public virtual void CloneRcjBackUp(JsshRcjBackup cloneRcjDic, JsshRcjBackup curRcjDic, IXmRcjExpand expand)
        {
            try
            {
                if (cloneRcjDic != null && curRcjDic != null)
                {
                    // The target dictionary is emptied first, then refilled with serialized deep
                    // copies of every source entry, so the target ends as a detached copy of the
                    // source.
                    cloneRcjDic.DataDictionary?.Clear();
                    if (cloneRcjDic?.DataDictionary != null)
                        foreach (var kv in curRcjDic?.DataDictionary)
                        {
                            cloneRcjDic.DataDictionary.TryAdd(kv.Key, EntityHelper.DeepCopyWithSerialize(kv.Value));
                        }
                }
            }
            catch (Exception ex)
            {
                EpLog.Error("CloneRcjDataCommon", "CloneRcjDataCommon", ex);
            }
        }

        /// <summary>
        /// <para>@Description:根据是分部分项 克隆人材机数据</para>
        /// <para>@Param gc 当前标段分项</para>
        /// <para>@Param cloneRcjDic 原项目克隆目的Common</para>
        /// <para>@Param curRcjDic 当前项目克隆源目的Common</para>
        /// <para>@Param key Js Sh Ss</para>
        /// </summary>
        public virtual void CloneRcjDataByGcCommon(ZaoJia_GcBase gc, ZaoJia_Rcj cloneRcj, XmRcjJsCommon cloneRcjDic, ZaoJia_Rcj curRcj, XmRcjJsCommon curRcjDic, string key)
        {
            try
            {
                if (gc != null
                    && cloneRcj != null && curRcj != null
                    && cloneRcjDic != null && curRcjDic != null
                    && curRcjDic != null)
                {
                    if (curRcjDic.DwgcRcjDictionary?.Count > 0)
                    {
                        foreach (var it in curRcjDic.DwgcRcjDictionary)
                        {
                            // Only the entry keyed by gc.GId is copied, through the indexer, so it
                            // replaces or adds that key. For example, a source holding A and B
                            // with gc.GId A replaces A in the target and leaves the target's B
                            // untouched.
                            if (it.Key == gc.GId)
                            {
                                cloneRcjDic.DwgcRcjDictionary[it.Key] = EntityHelper.DeepCopyWithSerialize(it.Value);
                                break;
                            }
                        }

                        // The target stage common is then registered under the stage key in the
                        // clone's expand dictionary, but only when the source record's expand
                        // already holds that key; "Js" uses the Js expand, "Sh" and "Ss" the Sh
                        // expand.
                        if (key == "Js")
                        {
                            if (curRcj.GetJsExpand().DataDictionary.ContainsKey(key))
                            {
                                cloneRcj.GetJsExpand().DataDictionary[key] = cloneRcjDic;
                            }
                        }
                        else if (key == "Sh" || key == "Ss")
                        {
                            if (curRcj.GetShExpand().DataDictionary.ContainsKey(key))
                            {
                                cloneRcj.GetShExpand().DataDictionary[key] = cloneRcjDic as XmRcjShCommon;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EpLog.Error("CloneRcjDataByGcCommon", "CloneRcjDataByGcCommon", ex);
            }
        }

        public virtual void CloneRcjBackUpDataByGc(ZaoJia_GcBase gc, ZaoJia_Rcj cloneRcj, ZaoJia_Rcj curRcj)
        {
            try
            {
                if (gc != null
                    && cloneRcj != null && curRcj != null)
                {
                    if (curRcj.GetBackup().DataDictionary?.Count > 0 && cloneRcj != curRcj)
                    {
                        foreach (var it in curRcj.GetBackup().DataDictionary)
                        {
                            if (it.Key != null)
                            {
                                // Copies backup entries keyed to this gc, plus every entry without
                                // the "|RCJBACKUP|" marker. For example, with gc.GId G1,
                                // "X|RCJBACKUP|G1" and "ABC" are copied and "X|RCJBACKUP|G2" is
                                // skipped. Target entries absent from the source remain.
                                if (it.Key.Contains(gc.GId) || !it.Key.Contains("|RCJBACKUP|"))
                                {
                                    cloneRcj.GetBackup().DataDictionary[it.Key] = EntityHelper.DeepCopyWithSerialize(it.Value);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EpLog.Error("CloneRcjBackUpDataByGc", "CloneRcjBackUpDataByGc", ex);
            }
        }

        /// <summary>
        /// <para>@Description:判断 材料是否为0的数量</para>
        /// <para>@Param rcj 材料对象</para>
        /// <para>@Param gid </para>
        /// </summary>
        public bool IsZeroSl(ZaoJia_Rcj rcj, string gid)
        {
            try
            {
                RcjJsCommon rcjCommon = null;
                // True only when the Js common holds an entry for gid and its Sl is exactly zero;
                // a null rcj, an empty gid or a missing entry give false. Decimal equality ignores
                // scale, so an Sl of 0.00m counts as zero.
                if (rcj != null
                    &&
                    !string.IsNullOrEmpty(gid)
                    &&
                    rcj.GetJsCommon().DwgcRcjDictionary?.TryGetValue(gid, out rcjCommon) == true)
                {
                    return rcjCommon.Sl == decimal.Zero;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                EpLog.Error("IsZeroSl", "IsZeroSl", ex);
                return false;
            }
        }

        /// <summary>
        /// <para>@Description:判断 材料中的数据是否一致，并且弹出对比窗体</para>
        /// <para>@Param gc 标段分项</para>
        /// <para>@Param currcj 原始实体</para>
        /// <para>@Param otherrcj 其他实体</para>
        /// <para>@Param mode 100 概算指标 101 定额</para>
        /// </summary>
        public virtual bool RcjJsDataEqual(ZaoJia_GcBase gc, ZaoJia_Rcj currcj, ZaoJia_Rcj otherrcj, byte mode)
        {
            try
            {
                // Starts as true, so a null gc, a gc that is neither Js nor Sh, a null record or a
                // mode other than 100 or 101 all report equal.
                var bResult = true;
                if (gc != null)
                {
                    if (gc.IsJs() || gc.IsSh())
                    {
                        if (currcj != null
                            && otherrcj != null)
                        {
                            switch (mode)
                            {
                                case 100:
                                    // Mode 100 passes true to IsEqualRcj and mode 101 passes
                                    // false; the comparison itself is done in the view helper.
                                    bResult = JsshRcjViewHelpers.IsEqualRcj(gc, currcj, otherrcj, true);
                                    break;

                                case 101:
                                    bResult = JsshRcjViewHelpers.IsEqualRcj(gc, currcj, otherrcj, false);
                                    break;
                            }
                        }
                    }
                }
                return bResult;
            }
            catch (Exception ex)
            {
                EpLog.Error("RcjJsDataEqual", "RcjJsDataEqual", ex);
                // A failure during comparison is logged and also reported as equal.
                return true;
            }
        }

        /// <summary>
        /// <para>@Description:判断 审核分期数量是否合法</para>
        /// <para>@Param gc 结算数据</para>
        /// <para>@Return</para>
        /// </summary>
        public virtual bool IsShFqNumEqualSsFqNum(ZaoJia_GcBase gc)
        {
            try
            {
                if (gc != null)
                {
                    // True when the counts from SsfqNum and ShfqNum match; a null gc gives false.
                    return gc.SsfqNum() == gc.ShfqNum();
                }

                return false;
            }
            catch (Exception ex)
            {
                EpLog.Error("IsShFqNumEqualSsFqNum", "IsShFqNumEqualSsFqNum", ex);
                return false;
            }
        }

        /// <summary>
        /// <para>@Description:判断审核时 是否调差状态与施工预算阶段相同 </para>
        /// <para>@Param gc 结算实体</para>
        /// <para>@Return bool</para>
        /// </summary>
        public virtual bool IsShTcFqEqualSsTcFq(ZaoJia_GcBase gc)
        {
            try
            {
                if (gc != null)
                {
                    // Only codes for which gc.IsRcjTreeTcTab holds are compared.
                    List<string> listRcjTreeBm = ReadRcjTreeBm()
                       ?.Where(o => gc.IsRcjTreeTcTab(o))
                       ?.ToList();
                    if (listRcjTreeBm?.Count > 0)
                    {
                        foreach (var bm in listRcjTreeBm)
                        {
                            // Compares the stored data under "SS" plus the code with that under
                            // "SH" plus the code; for "RGTC" these are "SSRGTC" and "SHRGTC", the
                            // same prefixed forms GetRcjFilterFunc handles. The first mismatch
                            // returns false, and a gc with no qualifying codes counts as matching.
                            if (!gc.GetRcjFqData<string>("SS" + bm).EqualsString(gc.GetRcjFqData<string>("SH" + bm)))
                                return false;
                        }
                    }

                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                EpLog.Error("IsShTcFqEqualSsTcFq", "IsShTcFqEqualSsTcFq", ex);
                return false;
            }
        }

        [AutoTestMethod]
        public virtual void SetRcjZjProname(ZaoJia_GcBase gc, string proName)
        {
            // SetValue is tried first and AddValue is the fallback when it returns false, so this
            // works whether or not InitRcjTreegcxx has already created the entry. A null gc does
            // nothing.
            if (gc != null)
                if (!gc.SetValue("JSSH", "RCJZJPRONAME", proName))
                    gc.AddValue("JSSH", "RCJZJPRONAME", proName, "结算人材机载价的属性");
        }

        private void UndoRedoCallBack(IEnumerable<MonitoredUndo.IChange> changes, object obj)
        {
            // A null obj or one that is not a ZaoJia_GcBase is ignored.
            var gc = obj as ZaoJia_GcBase;

            if (gc != null)
                GlobalZaoJia.ZaoJiaData[gc.ProjectGcGuid].Project.Cal.CalAll(gc.GcGuid, EnumCal.JsshReplace, false);
        }
    }
}
