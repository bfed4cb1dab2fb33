/*
 * Writes loaded prices onto labour, material and machine records (ZaoJia_Rcj) and decides whether
 * those records may be edited or need their IsTc flag changed. The price-loading methods do not
 * set values directly. They build lists of RcjEditParams, usually a pair per record: one carries
 * the price under the property named by GcModelExtensions.GetRcjZjProName (default "Jsj"), the
 * other carries a source text under "JsjJgly" or "JqjJgly". Each list is submitted to
 * JsshRcjViewHelpers.JsshRcjJsCommonEdit. Non-contract and YsSh cases are handed to
 * YssStd.ZjInfoToRcj instead. SetRcjIsZycl collects (records, old, new) tuples and submits them
 * through the batch-edit helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.EditParams;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using System.Data;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Enums;
using Alvorio.ZaoJia.NetCore.WPF.Core.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc
{
    /// <summary>
    /// 接口 IGcStateFun
    /// </summary>
    public partial class JsshGc : IJsshGc, IGcStateFun, IMethodCallbackRefresh
    {
        #region JsshRcj

        /// <summary>
        /// 云测造价计算
        /// </summary>
        /// <param name="hsj">含税单价</param>
        /// <param name="csj">除税单价</param>
        /// <returns></returns>
        protected virtual ZaoJia_Rcj YyCjzsJsDataCore(ZaoJia_GcBase gc, ZaoJia_Rcj selRcj, decimal hsj, decimal csj, string jgly, string gys, string pp, int num = -1, decimal dwHsxs = 1)
        {
            try
            {
                // A null gc or selRcj returns selRcj untouched, so the result can be null when
                // selRcj is null.
                if (gc == null || selRcj == null)
                {
                    return selRcj;
                }
                // The value from GetJsfs picks which of the two prices is preferred: "1" prefers
                // csj, and any other value prefers hsj.
                string bh = gc.GetJsfs();
                var prop = GcModelExtensions.GetRcjZjProName(gc);
                if (string.IsNullOrEmpty(prop))
                {
                    prop = "Jsj";
                }
                decimal zjValue = 0;
                // A zero divisor is replaced by 1, so both divisions below can never divide by
                // zero. For example, hsj 113 with dwHsxs 0 gives 113.
                dwHsxs = dwHsxs == 0 ? 1 : dwHsxs;
                
                // When bh is "1" and csj is non-zero, csj/dwHsxs goes to prop. When csj is zero,
                // hsj/dwHsxs goes to "Hs" + prop instead, so "Jsj" becomes "HsJsj". For any other
                // bh, hsj is used unless it is zero. For example, bh "2", hsj 0, csj 100 and
                // dwHsxs 2 give 50 under prop.
                if (bh == "1")
                {
                    if (csj == 0)
                    {
                        prop = "Hs" + prop;
                        zjValue = hsj / dwHsxs;
                    }
                    else
                    {
                        zjValue = csj / dwHsxs;
                    }
                }
                else
                {
                    if (hsj == 0)
                    {
                        zjValue = csj / dwHsxs;
                    }
                    else
                    {
                        zjValue = hsj / dwHsxs;
                    }
                }
                // Contains rather than equality is used, so the prefixed "HsJsj" still pairs with
                // "JsjJgly". Every name without "Jsj" pairs with "JqjJgly".
                var csProp = prop.Contains("Jsj") ? "JsjJgly" : "JqjJgly";
                //计算规则
                string rcjqs = GcModelExtensions.GetCurfqfw(gc);
                // An empty range from GetCurfqfw falls back to "1-1", the same default used by the
                // other methods here.
                if (string.IsNullOrEmpty(rcjqs))
                {
                    rcjqs = "1-1";
                }
                List<RcjEditParams> needEditParams = new List<RcjEditParams>();
                // Only the common records returned for selRcj are edited. A null or empty list
                // leaves everything unchanged and still returns selRcj.
                List<RcjJsCommon> rcjJsCommonList = JsshRcjViewHelpers.GetEditRcjCommon(gc, selRcj, 0);
                if (rcjJsCommonList?.Count > 0)
                {
                    // Each common record gets two params: the computed price under prop, and jgly
                    // under csProp. Both use the same rcjqs range.
                    foreach (var item in rcjJsCommonList)
                    {
                        //修改计算
                        RcjEditParams param = new RcjEditParams()
                        {
                            Obj = item,
                            OldValue = 0,
                            NewValue = zjValue,
                            PropName = prop,
                            RcjQs = rcjqs,
                        };
                        needEditParams.Add(param);
                        RcjEditParams param2 = new RcjEditParams()
                        {
                            Obj = item,
                            OldValue = "",
                            NewValue = jgly,
                            PropName = csProp,
                            RcjQs = rcjqs,
                        };
                        needEditParams.Add(param2);
                        JsshRcjViewHelpers.JsshRcjJsCommonEdit(gc, needEditParams, "人材机载价", "", true);
                    }
                }
                return selRcj;
            }
            catch (Exception ex)
            {
                // Any exception is logged and selRcj is returned as on success, so callers cannot
                // tell a failed load from a completed one.
                EpLog.Error("YyCjzsJsDataCore", nameof(YyCjzsJsDataCore), ex);
                return selRcj;
            }
           
        }

        /// <summary>
        /// 是否可编辑
        /// </summary>
        /// <param name="gc">gc</param>
        /// <param name="rcj">rcj</param>
        /// <returns>是否可编辑</returns>
        protected virtual bool CanRcjEdit(ZaoJia_GcBase gc, ZaoJia_Rcj rcj)
        {
            try
            {
                // Missing gc or rcj means not editable.
                if (gc == null || rcj == null)
                {
                    return false;
                }
                // In YsSh mode this is the only rule applied. The record must not be IsLockDj, and
                // in IsTb mode IsZg or IsJg records are also blocked. The tree-code and
                // audit-state checks below are skipped.
                if (gc.IsYsSh())
                {
                    //预算审核 招标企业的人材机在计价软件中是异常的，出来以后不能再在计价模块编辑了，只能从审核软件中锁定调价标志
                    return rcj.IsLockDj == false && !(gc.IsTb() && (rcj.IsZg || rcj.IsJg));
                }
                // The tree code comes from the record's RcjLb. An empty code (any RcjLb other than
                // 1, 2 or 3) skips the RcjTzfs check entirely.
                string bm = GetRcjTreeBmByRcj(rcj);
                // An RcjTzfs value of 3 for that tree code blocks editing. Other values fall
                // through to the next check.
                if (!string.IsNullOrEmpty(bm) && gc.RcjTzfs<byte>(bm) == 3)
                {
                    return false;
                }
                // In IsSh mode a record whose audit state is EnumDbShState.Jhcx is locked. All
                // remaining cases are editable.
                if (gc.IsSh() && rcj.GetRcjDbShState(gc) == EnumDbShState.Jhcx)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and treated as not editable.
                EpLog.Error("CanRcjEdit", nameof(CanRcjEdit), ex);
                return false;
            }
        }

        /// <summary>
        /// 根据人材机来判断是挂接树的哪个叶子节点
        /// </summary>
        /// <param name="rcj"></param>
        /// <returns></returns>
        protected virtual string GetRcjTreeBmByRcj(ZaoJia_Rcj rcj)
        {
            try
            {
                if (rcj == null)
                {
                    return string.Empty;
                }
                string result = string.Empty;
                // RcjLb 1 maps to "RGTC" and 3 to "JXTC". RcjLb 2 maps to "ZGCLTC" when IsZg and
                // "CLTC" otherwise. Any other RcjLb returns an empty string.
                switch (rcj.RcjLb)
                {
                    case 1:
                        result = "RGTC";
                        break;
                    case 2:
                        result = rcj.IsZg ? "ZGCLTC" : "CLTC";
                        break;
                    case 3:
                        result = "JXTC";
                        break;
                }
                return result;
            }
            catch
            {
                // Any exception also yields an empty string rather than propagating.
                return string.Empty;
            }
        }
        /// <summary>
        /// 把造价时点信息载入材料
        /// </summary>
        /// <param name="gc">单位工程</param>
        /// <param name="rcjList">材料树</param>
        /// <param name="dicZjInfo"></param>
        /// <param name="FormatDateTime"></param>
        /// <param name="InterceptDateTime"></param>
        /// <param name="RcjTreeSelectedItem"></param>
        /// <param name="description">描述</param>
        public virtual void ZjInfoToRcj(ZaoJia_GcBase gc, List<ZaoJia_Rcj> rcjList, Dictionary<int, Tuple<decimal, decimal, string, string, string, string, string, Tuple<bool>>> dicZjInfo, Func<string, string> FormatDateTime, Func<string, string> InterceptDateTime, RcjLeibie_View RcjTreeSelectedItem, string description = "批量载价")
        {
            // Nothing is edited when gc or rcjList is null.
            if (gc == null || rcjList == null)
            {
                return;
            }
            // Outside contract mode, or in YsSh mode, the whole job goes to YssStd.ZjInfoToRcj
            // with the fixed text "批量载价". The rest of this method only runs for contract units not
            // in YsSh mode.
            if (!gc.IsHt() || gc.IsYsSh())
            {
                YssStd.ZjInfoToRcj(gc, rcjList, dicZjInfo, FormatDateTime, InterceptDateTime, "批量载价");
                return;
            }
            //需要修改是
            var needEditParams = new List<RcjEditParams>();
            // The project-level XMGK/JSFS setting chooses Item1 ("1", also the default when
            // absent) or Item2 of each price tuple.
            string jsfs = gc?.Xm.GetValue("XMGK", "JSFS") ?? "1";
            var allRcj = gc.GetXmRcjList();
            // All Dezc entries of the unit are read once before the loop. They are searched later
            // to find the parents of each priced record.
            var dicGcDezc = gc.GcData(EpDataType.Dezc, false) as DictionaryEx<int, ListEx<ZaoJia_GC_Dezc>>; //得获取到所有的单价组成信息
            // All params are collected across the loop and submitted once at the end, so the whole
            // batch goes through one edit call.
            foreach (var selRcj in rcjList)
            {
                // Locked records and, in IsTb mode, IsZg/IsJg records are skipped. This matches
                // the YsSh rule in CanRcjEdit, and skipped records get no params at all.
                if (selRcj.IsLockDj)
                {
                    //锁定调价，跳过
                    continue;
                }
                if (gc.IsTb() && (selRcj.IsZg || selRcj.IsJg))
                {
                    continue;
                }
                var dwgcCommon = selRcj.GetJsshDwgcCommon(gc);

                //计算规则
                string rcjqs = GcModelExtensions.GetCurfqfw(gc);
                if (string.IsNullOrEmpty(rcjqs))
                {
                    rcjqs = "1-1";
                }
                var zjProName = GcModelExtensions.GetRcjZjProName(gc);
                if (string.IsNullOrEmpty(zjProName))
                {
                    zjProName = "Jsj";
                }
                // Equality is used here, so only exactly "Jsj" pairs with "JsjJgly". Any other
                // name, including "HsJsj", pairs with "JqjJgly".
                var csProp = "Jsj".Equals(zjProName) ? "JsjJgly" : "JqjJgly";
                // A record with no entry in dicZjInfo keeps zjValue 0 and gys empty. Its two
                // params are still added, so its price becomes 0 and its source text empty.
                decimal zjValue = 0;
                string gys = "";
                if (dicZjInfo.TryGetValue(selRcj.Id, out var selZjInfo))
                {
                    if (jsfs == "1")
                    {
                        zjValue = selZjInfo.Item1;
                    }
                    else
                    {
                        zjValue = selZjInfo.Item2;
                    }
                    // Only Item3 (source code), Item5 (dh) and Item7 (zxj) feed the source text.
                    // The other tuple items are not read here.
                    var sjly = selZjInfo.Item3;
                    var dh = selZjInfo.Item5;
                    var zxj = selZjInfo.Item7;
                    if (!string.IsNullOrEmpty(sjly))
                    {
                        // The "Zxxj" source code short-circuits to the fixed text "自行询价", with no
                        // name or time part.
                        if (sjly == "Zxxj")
                        {
                            gys = "自行询价";
                        }
                        else
                        {
                            var flyName = "";
                            if (!string.IsNullOrEmpty(sjly))
                            {
                                // Only the last '-' segment of dh is kept. For example, "A-B-C"
                                // gives "C", and a dh without '-' is used whole.
                                if (dh.Contains("-"))
                                {
                                    flyName = dh.Split('-').Last();
                                }
                                else
                                {
                                    flyName = dh;
                                }
                            }
                            string timeStr = string.Empty;
                            if (zxj != null)
                            {
                                // A zxj containing "加权平均" has that marker removed and is wrapped
                                // in two spaces plus full-width brackets. Otherwise FormatDateTime
                                // formats it, and the result is wrapped only when non-empty. A
                                // null zxj leaves timeStr empty.
                                if (zxj.Contains("加权平均"))
                                {
                                    timeStr = "  （" + zxj.Replace("加权平均", "") + "）";
                                }
                                else
                                {
                                    timeStr = FormatDateTime(zxj);
                                    if (!string.IsNullOrEmpty(timeStr))
                                    {
                                        timeStr = "  （" + timeStr + "）";
                                    }
                                }
                            }
                            string dhlx = string.Empty;
                            // The five known source codes map to Chinese labels. Any other code
                            // leaves dhlx empty, so gys is built from the name and time only.
                            switch (sjly)
                            {
                                case "Grk": dhlx = "个人库"; break;
                                case "Qyk": dhlx = "企业库"; break;
                                case "Xxj": dhlx = "信息价"; break;
                                case "Scj": dhlx = "市场价"; break;
                                case "Cdj": dhlx = "测算价"; break;
                            }
                            // InterceptDateTime receives the already-wrapped string. Its result is
                            // appended in ASCII brackets only when non-empty. For example, name
                            // "C", code "Xxj" and an intercepted "T" give "C信息价(T)".
                            timeStr = InterceptDateTime(timeStr); //截取时间
                            gys = flyName + dhlx + (string.IsNullOrEmpty(timeStr) ? timeStr : "(" + timeStr + ")");
                        }
                        //如果循环遍历，构成材料取值
                        var tempRcjZc = allRcj.FirstOrDefault((itme) => { return itme.Id == selRcj.Id; });
                        if (tempRcjZc != null)
                        {
                            var dezcByRcjId = new List<ZaoJia_GC_Dezc>();
                            foreach (var contentByKind in dicGcDezc)
                            {
                                foreach (var gc_dezc in contentByKind.Value)
                                {
                                    if (gc_dezc.RcjId == tempRcjZc.Id)
                                    {
                                        dezcByRcjId.Add(gc_dezc);
                                    }
                                }
                            }
                            // For each gathered Dezc whose parent is also a Dezc with a known
                            // record, the parent's csProp is set to "自动汇总". A record used under
                            // several parents adds one such param per parent.
                            foreach (var gc_dezc in dezcByRcjId)
                            {
                                var dezcParent = gc_dezc.Parent as ZaoJia_GC_Dezc;
                                if (dezcParent != null)
                                {
                                    //找到父节点
                                    var parentRcj = allRcj.FirstOrDefault((itme) => { return itme.Id == dezcParent.RcjId; });
                                    if (parentRcj != null)
                                    {
                                        //如果当前的人材机是父节点的：修改父节点为自动汇总
                                        RcjEditParams param2 = new RcjEditParams()
                                        {
                                            Obj = parentRcj.GetJsshDwgcCommon(gc),
                                            OldValue = "",
                                            NewValue = "自动汇总",
                                            PropName = csProp,
                                            RcjQs = rcjqs,
                                        };
                                        needEditParams.Add(param2);
                                    }
                                }
                            }
                        }

                    }
                }

                // The record's own price and source params are appended after any parent params it
                // produced, and they use the same rcjqs.
                RcjEditParams param = new RcjEditParams()
                {
                    Obj = dwgcCommon,
                    OldValue = 0,
                    NewValue = zjValue,
                    PropName = zjProName,
                    RcjQs = rcjqs,
                };
                needEditParams.Add(param);
                RcjEditParams param2_cs = new RcjEditParams()
                {
                    Obj = dwgcCommon,
                    OldValue = "",
                    NewValue = gys,
                    PropName = csProp,
                    RcjQs = rcjqs,
                };
                needEditParams.Add(param2_cs);
            }
            // One batch edit applies every collected param under the "人材机批量载价" description. It is
            // called even when the list is empty.
            JsshRcjViewHelpers.JsshRcjJsCommonEdit(gc, needEditParams, "人材机批量载价", "", true);
        }

        /// <summary>
        /// 把造价时点信息载入材料
        /// </summary>
        /// <param name="project">项目</param>
        /// <param name="rcjList">材料树</param>
        /// <param name="dicZjInfo"></param>
        /// <param name="FormatDateTime"></param>
        /// <param name="InterceptDateTime"></param>
        /// <param name="RcjTreeSelectedItem"></param>
        public virtual List<ZaoJia_Rcj> ZjInfoToRcj(ZaoJia_Project project, List<ZaoJia_Rcj> rcjList, Dictionary<int, Tuple<decimal, decimal, string, string, string, string, string, Tuple<bool>>> dicZjInfo, Func<string, string> FormatDateTime, Func<string, string> InterceptDateTime, RcjLeibie_View RcjTreeSelectedItem)
        {
            // With a null project or rcjList, the input list is returned unchanged.
            if (project == null || rcjList == null)
            {
                return rcjList;
            }
            // The "合同外所有人材机" tree selection, or YsSh mode, returns YssStd's result instead of
            // editing here.
            if ((RcjTreeSelectedItem != null && RcjTreeSelectedItem.BaseData.Leibie == "合同外所有人材机") || project.IsYsSh())
            {
                return YssStd.ZjInfoToRcj(project, rcjList, dicZjInfo, FormatDateTime, InterceptDateTime);
            }
            //暂时随便找了第一个单位工程
            var gc = project.GetProjectGcList().FirstOrDefault();
            //需要修改是
            var needEditParams = new List<RcjEditParams>();
            string jsfs = gc?.Xm.GetValue("XMGK", "JSFS") ?? "1";
            // Unlike the unit overload, locked, IsZg and IsJg records are not skipped, and no
            // parent Dezc lookup is done.
            foreach (var selRcj in rcjList)
            {
                var dwgcCommon = selRcj.GetJsshDwgcCommon(gc);

                //计算规则
                var zjProName = GcModelExtensions.GetRcjZjProName(gc);
                if (string.IsNullOrEmpty(zjProName))
                {
                    zjProName = "Jsj";
                }
                var csProp = "Jsj".Equals(zjProName) ? "JsjJgly" : "JqjJgly";
                // The range is used as returned here, without the "1-1" fallback applied in the
                // unit overload.
                string rcjqs = GcModelExtensions.GetCurfqfw(gc);
                decimal zjValue = 0;
                string gys = "";
                // A missing dicZjInfo entry again writes a zero price and empty source text for
                // that record.
                if (dicZjInfo.TryGetValue(selRcj.Id, out var selZjInfo))
                {
                    if (jsfs == "1")
                    {
                        zjValue = selZjInfo.Item1;
                    }
                    else
                    {
                        zjValue = selZjInfo.Item2;
                    }
                    var sjly = selZjInfo.Item3;
                    var dh = selZjInfo.Item5;
                    var zxj = selZjInfo.Item7;

                    if (!string.IsNullOrEmpty(sjly))
                    {
                        if (sjly == "Zxxj")
                        {
                            gys = "自行询价";
                        }
                        else
                        {
                            var flyName = "";
                            if (!string.IsNullOrEmpty(sjly))
                            {
                                if (dh.Contains("-"))
                                {
                                    flyName = dh.Split('-').Last();
                                }
                                else
                                {
                                    flyName = dh;
                                }
                            }
                            string timeStr = string.Empty;
                            if (zxj != null)
                            {
                                if (zxj.Contains("加权平均"))
                                {
                                    timeStr = "  （" + zxj.Replace("加权平均", "") + "）";
                                }
                                else
                                {
                                    timeStr = FormatDateTime(zxj);
                                    if (!string.IsNullOrEmpty(timeStr))
                                    {
                                        timeStr = "  （" + timeStr + "）";
                                    }
                                }
                            }
                            string dhlx = string.Empty;
                            switch (sjly)
                            {
                                case "Grk": dhlx = "个人库"; break;
                                case "Qyk": dhlx = "企业库"; break;
                                case "Xxj": dhlx = "信息价"; break;
                                case "Scj": dhlx = "市场价"; break;
                                case "Cdj": dhlx = "测算价"; break;
                            }
                            timeStr = InterceptDateTime(timeStr); //截取时间
                            gys = flyName + dhlx + (string.IsNullOrEmpty(timeStr) ? timeStr : "(" + timeStr + ")");
                        }
                        //如果循环遍历 允许 自动汇总
                        if (selRcj.IsChaiFen)
                        {
                            if (selRcj.RcjLb == 2 || selRcj.RcjLb == 3)
                            {
                                gys = "自动汇总";
                            }
                        }
                    }
                }
                //修改计算
                RcjEditParams param = new RcjEditParams()
                {
                    Obj = dwgcCommon,
                    OldValue = 0,
                    NewValue = zjValue,
                    PropName = zjProName,
                    RcjQs = rcjqs,
                };
                needEditParams.Add(param);
                RcjEditParams param2 = new RcjEditParams()
                {
                    Obj = dwgcCommon,
                    OldValue = "",
                    NewValue = gys,
                    PropName = csProp,
                    RcjQs = rcjqs,
                };
                needEditParams.Add(param2);
            }
            // A single batch edit runs against the chosen unit. The same rcjList instance is
            // returned, whatever the edit did.
            JsshRcjViewHelpers.JsshRcjJsCommonEdit(gc, needEditParams, "人材机批量载价", "", true);
            return rcjList;
        }

        /// <summary>
        /// 自动设置材料是否调差
        /// </summary>
        /// <param name="CurGc">当前单位工程</param>
        /// <param name="isFromCal">是否从计算中调用</param>
        public virtual void SetRcjIsZycl(ZaoJia_GcBase CurGc, bool isFromCal = false)
        {
            // Without an AutoSetTcclType setting nothing happens. The numeric setting is converted
            // to TypeEnum below.
            var setType = CurGc.GetValue("JSSH", "AutoSetTcclType");
            if (setType == null)
            {
                return;
            }
            var innerType = (TypeEnum)Convert.ToInt32(setType);
            decimal stdazbz;
            // CLFZB and TOPCL are parsed leniently, and a value that does not parse leaves 0. Both
            // numbers are passed to NewEditBase.
            decimal.TryParse(CurGc.GetValue("JSSH", "CLFZB"), out stdazbz);
            decimal hxbz;
            decimal.TryParse(CurGc.GetValue("JSSH", "TOPCL"), out hxbz);
            //取消整饰性材料索引
            List<Tuple<List<ZaoJia_Rcj>, object, object>> allNeedEditZybAction = new List<Tuple<List<ZaoJia_Rcj>, object, object>>();
            //修改整饰性材料索引
            List<Tuple<List<ZaoJia_Rcj>, object, object>> allNeedEditZycAction = new List<Tuple<List<ZaoJia_Rcj>, object, object>>();
            // This id list is filled only through NewEditBase. It is then used to keep cancelled
            // ids out of the IsTc tuples.
            List<int> needCancelIdList = new List<int>();
            //需要修改是否调差索引
            List<Tuple<List<ZaoJia_Rcj>, object, object>> allNeedEditTcAction = new List<Tuple<List<ZaoJia_Rcj>, object, object>>();
            //已经处理的调差的Id,用于排除整饰性计算的
            List<int> dealTcRcjIdList = new List<int>();
            //计算规则
            string rcjqs = GcModelExtensions.GetCurfqfw(CurGc);
            if (string.IsNullOrEmpty(rcjqs))
            {
                rcjqs = "1-1";
            }
            // Only RcjLb 2 records from the unit's summary detail list are considered, and the
            // same list is passed to every NewEditBase call.
            var allCl = CurGc.GetJsshDwgcRcjhzMxList().Where((o) => { return o.RcjLb == 2; }).ToList();
            if (allCl != null)
            {
                foreach (var selRcj in allCl)
                {
                    if (selRcj != null && selRcj.RcjLb == 2)
                    {
                        var dwgcCommon = selRcj.GetJsshDwgcCommon(CurGc);
                        // Non-split, non-IsZg materials whose IsTc is currently true get a tuple
                        // from true to false. Their ids are remembered so that the tuples built
                        // below do not edit them a second time.
                        if (!selRcj.IsChaiFen && !selRcj.IsZg && dwgcCommon.IsTc)
                        {
                            allNeedEditTcAction.Add(new Tuple<List<ZaoJia_Rcj>, object, object>(new List<ZaoJia_Rcj> { selRcj }, dwgcCommon.IsTc, !dwgcCommon.IsTc));
                            dealTcRcjIdList.Add(selRcj.Id);
                        }
                    }
                }
                //自动设置整饰性材料 还是自动取消整饰性材料
                if (innerType == TypeEnum.ZdSetZyx)
                {
                    // The first pass, with flag false, uses a filter: Ghfs not 1, IsCetz set, not
                    // IsZg, not split, and unit not "%".
                    NewEditBase(CurGc, innerType, stdazbz, hxbz, needCancelIdList, allNeedEditZycAction, allCl, (o) =>
                    {
                        return o.GetJsshDwgcCommon(CurGc).Ghfs != 1 && o.IsCetz && !o.IsZg && !o.IsChaiFen && (o.Dw != "%");
                    }, false);
                    // Only when that pass added nothing is a second pass run with flag true. Its
                    // filter requires DicIsZycl to hold true for this unit's GId instead of
                    // IsCetz.
                    if (allNeedEditZycAction?.Count == 0)
                    {
                        //设置的没有则按照取消的
                        NewEditBase(CurGc, innerType, stdazbz, hxbz, needCancelIdList, allNeedEditZycAction, allCl, (o) =>
                        {
                            return o.GetJsshDwgcCommon(CurGc).Ghfs != 1 && o.DicIsZycl != null && o.DicIsZycl.TryGetValue(CurGc.GId, out var zycl) && zycl && !o.IsZg && !o.IsChaiFen && (o.Dw != "%");
                        }, true);
                    }
                }
                else
                {
                    // Every other TypeEnum value makes a single pass with the broader filter,
                    // which has no IsCetz or DicIsZycl condition.
                    NewEditBase(CurGc, innerType, stdazbz, hxbz, needCancelIdList, allNeedEditZycAction, allCl, (o) =>
                    {
                        return o.GetJsshDwgcCommon(CurGc).Ghfs != 1 && !o.IsZg && !o.IsChaiFen && (o.Dw != "%");
                    }, false);
                }
                // The IsTc tuples are merged into the final list unless their record id was
                // collected in needCancelIdList.
                if (allNeedEditTcAction?.Count > 0)
                {
                    foreach (var item in allNeedEditTcAction)
                    {
                        foreach (var rcjItem in item.Item1)
                        {
                            if (!needCancelIdList.Contains(rcjItem.Id))
                            {
                                allNeedEditZybAction.Add(item);
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                }
                // The tuples from NewEditBase are merged unless their record was already handled
                // by an IsTc tuple. A tuple is added once per record in it that passes this test.
                if (allNeedEditZycAction?.Count > 0)
                {
                    foreach (var item in allNeedEditZycAction)
                    {
                        foreach (var rcjItem in item.Item1)
                        {
                            if (!dealTcRcjIdList.Contains(rcjItem.Id))
                            {
                                allNeedEditZybAction.Add(item);
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                }
                // All merged tuples are applied to the IsTc property under the range rcjqs and the
                // "自动过滤调差材料" description.
                if (allNeedEditZybAction?.Count > 0)
                {
                    if (isFromCal) //从预览界面的调用
                    {
                        // This callback sets the property only when the target RcjJsCommon has
                        // IsAutoTc set. Other objects and other records are left as they are.
                        Action<object> setZybAction = new Action<object>((obj) =>
                        {
                            var editParams = obj as RcjEditParams;
                            if (editParams != null)
                            {
                                if (editParams.Obj is RcjJsCommon rcjJsCommon)
                                {
                                    if (rcjJsCommon.IsAutoTc)
                                    {
                                        CommonStd.SetPropertyValue(rcjJsCommon, editParams.PropName, editParams.NewValue);
                                    }
                                }
                            }
                        });
                        // When called from calculation, the edit goes through the variant without
                        // view-data refresh, using the callback above. Otherwise the edit-action
                        // variant is used.
                        JsshRcjViewHelpers.JsshRcjJsPlEditWithOutRefreshViewData(CurGc, allNeedEditZybAction, rcjqs, nameof(RcjJsCommon.IsTc), "自动过滤调差材料", true, setZybAction, false);
                    }
                    else
                    {
                        JsshRcjViewHelpers.JsshRcjJsPlEditWithEditAction(CurGc, allNeedEditZybAction, rcjqs, nameof(RcjJsCommon.IsTc), "自动过滤调差材料", true, true);
                    }
                }
            }
        }

        /// <summary>
        /// 当前单位是否存在指定人材机
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="rcj"></param>
        /// <returns></returns>
        public virtual bool IsCurGcExistRcj(ZaoJia_GcBase gc, ZaoJia_Rcj rcj)
        {
            try
            {
                // A null gc throws at gc.Lb, which the catch turns into false. For a unit with Lb
                // 3, a record without an entry for gc.GId in its DwgcRcjDictionary is reported
                // absent.
                if (gc.Lb == 3 && rcj != null)
                {
                    if (!rcj.GetJsCommon().DwgcRcjDictionary.TryGetValue(gc.GId, out _))
                    {
                        return false;
                    }
                }
                // Otherwise the record's IsUse flag for this unit decides. A null rcj or a missing
                // unit record returns false.
                if (gc != null)
                {
                    var dwgcCommon = rcj?.GetJsDwgcCommon(gc);
                    if (dwgcCommon != null)
                    {
                        return dwgcCommon.IsUse;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        #endregion
    }
}
