/*
 * Holds the JsshGc hooks used when a row's Rcj is edited. It matches an Rcj against per-GId
 * entries in DwgcRcjDictionary, computes row totals, and carries dictionary entries over to cloned
 * Rcj objects. It also picks a price column header and attaches refresh listeners to a Zhys view's
 * Sh common object, tracking them in one static weak table. GetDjgc computes Dj and Hj for a
 * FuZhu_Jjcx from its fee code. In Sh mode it also compares the result with the Ss backup to set
 * DbShState and EditFlag. Several virtual members are defaults that return their input or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers;
using Alvorio.ZaoJia.NetCore.ControlFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Settings;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Core.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc
{
    public partial class JsshGc
        : IJsshGc, IGcStateFun, IMethodCallbackRefresh
    {
        public virtual bool IsEqualRcj(ZaoJia_GcBase gc, ZaoJia_Rcj rcj, byte rcjequalmode, bool isDwGc, ref ZaoJia_Rcj htnRcj)
        {
            if (isDwGc)
            {
                // In DwGc mode only gc's own list is searched. If GetJsshDwgcCommon returns null,
                // htnRcj keeps the value the caller passed in, and a non-null incoming value still
                // makes this return true.
                if (rcj.GetJsshDwgcCommon(gc) != null)
                {
                    htnRcj = gc.GetJsshDwgcRcjhzMxList().FirstOrDefault(o => o.IsEqual(rcj, rcjequalmode));
                }

                if (htnRcj != null)
                {
                    return true;
                }
            }
            else
            {
                // Project items for which IsHt() is true are searched first, and the rest are
                // searched only if none of them qualifies. A match counts only if its dictionary
                // holds an entry under that item's own GId. That entry's DeepCopyWithSerialize
                // result is then stored under gc.GId on the matched Rcj.
                foreach (var item in gc.GetProjectGcList().Where(o => o.IsHt()))
                {
                    htnRcj = item.GetJsshDwgcRcjhzMxList().FirstOrDefault(o => o.IsEqual(rcj, rcjequalmode));
                    if (htnRcj != null && htnRcj.GetJsCommon().DwgcRcjDictionary.TryGetValue(item.GId, out var htnRcjData))
                    {
                        htnRcj.GetJsCommon().DwgcRcjDictionary[gc.GId] = htnRcjData.DeepCopyWithSerialize();
                        return true;
                    }
                }
                foreach (var item in gc.GetProjectGcList().Where(o => !o.IsHt()))
                {
                    htnRcj = item.GetJsshDwgcRcjhzMxList().FirstOrDefault(o => o.IsEqual(rcj, rcjequalmode));
                    if (htnRcj != null && htnRcj.GetJsCommon().DwgcRcjDictionary.TryGetValue(item.GId, out var naxgcRcjData))
                    {
                        htnRcj.GetJsCommon().DwgcRcjDictionary[gc.GId] = naxgcRcjData.DeepCopyWithSerialize();
                        return true;
                    }
                }
            }
            // Reaching here means no item qualified. htnRcj still holds the result of the last
            // FirstOrDefault call, which can be non-null when a match lacked the item's GId entry.
            return false;
        }

        public virtual decimal GetHj(decimal dj, ZaoJia_GC_Dezc dezc, ZaoJia_Rcj rcj, ZaoJia_GC_Zhys zhys, int precision)
        {
            decimal temphj;
            // For a "%" unit, dj is ignored: the total is the js-common Sl divided by Sjgcl, with
            // a zero Sjgcl treated as 1. For example, Sl 5 with Sjgcl 0 gives 5, and Sl 5 with
            // Sjgcl 2 gives 2.5.
            if ("%".Equals(rcj.Dw))
            {
                temphj = dezc.GetJsCommon().Sl / (zhys.GetJsCommon().Sjgcl == 0 ? 1 : zhys.GetJsCommon().Sjgcl);
            }
            else
            {
                // Any other unit uses the row Sl times dj. For example, 2.5 × 4 gives 10, which is
                // then rounded to the given precision.
                temphj = dezc.Sl * dj;
            }
            return MathExtension.Round(temphj, precision);
        }

        public virtual ZaoJia_Rcj GetCloneRcj(ZaoJia_GcBase gc, ZaoJia_Rcj rcj, ZaoJia_Rcj cloneRcj)
        {
            // gc.GId is added to LstRefGId at most once, so repeated calls do not create
            // duplicates.
            if (!cloneRcj.LstRefGId.Contains(gc.GId))
            {
                cloneRcj.LstRefGId.Add(gc.GId);
            }
            // cloneRcj gets rcj's entry for gc.GId only when rcj has one; otherwise cloneRcj's
            // existing entry, if any, is left as it was. The same cloneRcj instance is returned.
            if (rcj.GetJsCommon().DwgcRcjDictionary.TryGetValue(gc.GId, out var rcjJsData))
            {
                cloneRcj.GetJsCommon().DwgcRcjDictionary[gc.GId] = rcjJsData.DeepCopyWithSerialize();
            }
            return cloneRcj;
        }

        public virtual bool IsRcjJsshSame(ZaoJia_GcBase gc, ZaoJia_Rcj rcj, ZaoJia_Rcj cloneRcj)
        {
            try
            {
                // The result is true only when both Rcj objects have an entry under gc.GId and
                // IsEquals(…, true) holds. A missing entry on either side, or any exception, gives
                // false.
                if (rcj.GetJsCommon().DwgcRcjDictionary.TryGetValue(gc.GId, out var djsOldCommon)
                && cloneRcj.GetJsCommon().DwgcRcjDictionary.TryGetValue(gc.GId, out var djsNewCommon))
                {
                    return djsNewCommon.IsEquals(djsOldCommon, true);
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 同步修改ssRcjId 为最新的rcjId
        /// </summary>
        /// <param name="dezc"></param>
        public void ResetDezcSsId(ZaoJia_GC_Dezc dezc)
        {
            dezc.GetSsCommon().SsRcjId = dezc.RcjId;
        }

        public virtual ZaoJia_Rcj SetNewRcjBh(ZaoJia_GcBase gc, IList<ZaoJia_GC_Dezc> listAllDezcs, IList<ZaoJia_GC_Dezc> listDeZcS, ZaoJia_Rcj oldRcj, ZaoJia_Rcj newRcj, bool isAllDeZc, bool isSetBh)
        {
            try
            {
                var gcFunctions = CommonFunctions_STD.GetInstance().GetGcFunctions(gc);
                // Renumbering happens only for a non-empty listDeZcS when isAllDeZc is false.
                // Every path, including a caught exception, returns the same newRcj.
                if (listDeZcS != null && listDeZcS.Count > 0 && !isAllDeZc)
                {
                    //单条设置价格时，价格编号原有规则有设置的话，继续生效
                    gcFunctions.Rcj.SetNewRcjBh(newRcj, true);
                    return newRcj;
                }

                return newRcj;
            }
            catch (Exception)
            {
                return newRcj;
            }
        }

        public virtual ZaoJia_Rcj DezcRcjEditEndedInvoke(ZaoJia_GcBase gc, IList<ZaoJia_GC_Dezc> listAllDezcs,
            IList<ZaoJia_GC_Dezc> listDeZcS, int oldRcjId, ZaoJia_Rcj newRcj)
        {
            // The default returns newRcj untouched; overrides may substitute another Rcj.
            return newRcj;
        }

        public virtual bool IsHasSsData(ZaoJia_GcBase gc, ZaoJia_Rcj rcj)
        {
            return false;
        }

        public virtual bool IsDelDezc(ZaoJia_GC_Dezc dezc)
        {
            // A null dezc counts as not deleted.
            return dezc?.IsDel ?? false;
        }

        public virtual string XxjColumnHeader(string jsfs)
        {
            // "1" gives the first contract header and "0" or "2" the second. Null, empty or any
            // other value falls through to the plain header.
            if (!string.IsNullOrEmpty(jsfs))
            {
                if ("1".Equals(jsfs))
                {
                    return "合同/确认除税价";
                }
                else if (new string[] { "0", "2" }.Contains(jsfs))
                {
                    return "合同/确认含税价";
                }
            }

            return "除税价";
        }

        public virtual bool IsDezcUseRcj(ZaoJia_GcBase gc, ZaoJia_GC_Dezc dezc, ZaoJia_Rcj rcj)
        {
            // This compares with lifted nulls. If both are null the result is true; if only one is
            // null it is false.
            return dezc?.RcjId == rcj?.Id;
        }

        public virtual string DezcCellEditEndedCommon(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, ZaoJia_GC_Dezc dezc, ZaoJia_Rcj rcj, string propName, object oldValue, object newValue)
        {
            // The shared view routine runs inside the property-inject scope built from
            // gc.GetPropertyConfig(), and the using block ends that scope after the call returns.
            using (gc.UsingPropertyInjectConfig(gc.GetPropertyConfig()))
            {
                return ((AbsDezcView)DezcView.GetInstance()).DezcCellEditEndedCommon(gc, zhys, dezc, rcj, propName, oldValue, newValue);
            }
        }

        /// <summary>
        /// Maps each Sh common object to the single handler currently attached to it, so a later
        /// call can detach it. The weak keys let entries go once the model object is collected.
        /// </summary>
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ModelBase, System.ComponentModel.PropertyChangedEventHandler> _zhysCommonHandlers
            = new System.Runtime.CompilerServices.ConditionalWeakTable<ModelBase, System.ComponentModel.PropertyChangedEventHandler>();

        /// <summary>
        /// 处理综合预估价【前端编辑影响综合预估价的属性,触发后端刷新事件】
        /// </summary>
        /// <param name="zhys"></param>
        /// <param name="qdlb"></param>
        /// <param name="changeNeedRefreshAction"></param>
        /// <param name="isDel"></param>
        public void DealZhysExpandPropertyChangedListener(int qdlb, ZaoJia_GcBase gc, ZaoJia_GC_Zhys_View zhys, Action<int, bool> changeNeedRefreshAction, bool isDel = false)
        {
            // Only Sh-mode gc attaches or detaches listeners; for any other gc the call does
            // nothing, even with isDel set.
            if (!gc.IsSh()) return;

            // Captures qdlb and the callback. Only changes to Sl, Hj or Dj request a refresh,
            // always with true.
            void ZhysCommonPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if ("Sl".Equals(e?.PropertyName)
                || "Hj".Equals(e?.PropertyName)
                || "Dj".Equals(e?.PropertyName))
                {
                    changeNeedRefreshAction(qdlb, true);
                }
            }
            var shCommon = (ModelBase)zhys.BaseData.GetShCommon();
            // The old handler is detached before a new one is added. This stops repeated calls
            // from stacking handlers, and it is also needed because ConditionalWeakTable.Add
            // throws when the key is already present.
            if (_zhysCommonHandlers.TryGetValue(shCommon, out var oldHandler))
            {
                shCommon.PropertyChanged -= oldHandler;
                _zhysCommonHandlers.Remove(shCommon);
            }
            // With isDel set, the call only detaches and registers nothing.
            if (!isDel)
            {
                System.ComponentModel.PropertyChangedEventHandler handler = ZhysCommonPropertyChanged;
                shCommon.PropertyChanged += handler;
                _zhysCommonHandlers.Add(shCommon, handler);
            }
        }

        public FuZhu_Jjcx GetDjgc(ZaoJia_GcBase gc, string FyBh, ZaoJia_GC_Zhys zhys, FuZhu_Jjcx djgc)
        {
            string fyBh = FyBh;

            // If no JjcxFydm matches FyBh exactly, or it has no FyProperty, djgc is returned
            // unchanged.
            JjcxFydm jjcxFydm = GlobalZaoJia.gSet.DeData.JjcxFydmList.FirstOrDefault(o => o.Bh == FyBh);

            if (jjcxFydm == null)
            {
                return djgc;
            }
            var fyProperty = jjcxFydm.FyProperty;

            if (fyProperty == null)
            {
                return djgc;
            }
            // FyBh itself is used as the regex pattern; its first match is later replaced in the
            // formula text.
            var regex = new System.Text.RegularExpressions.Regex(FyBh);

            var dj = decimal.Zero;
            var hj = decimal.Zero;
            // "zhdj" and "zjf" are matched case-insensitively and read from the js common. Any
            // other code is resolved through the Zhys property named by FyProperty, and an absent
            // property gives 0.
            if (gc.IsJs())
            {
                //解析公式，计算单价
                if ("zhdj".Equals(fyBh.ToLower()))
                {
                    fyBh = zhys.GetJsCommon().Dj.ToString();
                }
                else if ("zjf".Equals(fyBh.ToLower()))
                {
                    fyBh = zhys.GetJsCommon().Zjf.ToString();
                }
                else if (zhys?.GetType().GetProperty(fyProperty) != null)
                {
                    // fyBh starts as FyBh, so this replaces its first match with the property's
                    // text for Convert.ToDecimal to parse. For example, a value of 12.5 gives dj
                    // 12.5, and with Sl 4 the total is 50, rounded to the "PreDejs" precision.
                    fyBh = regex.Replace(fyBh, zhys.GetType().GetProperty(fyProperty).GetValue(zhys, null).ToString(), 1);
                }
                else
                {
                    fyBh = "0";
                }
                dj = Convert.ToDecimal(fyBh);
                hj = MathExtension.Round(dj * zhys.GetJsCommon().Sl, gc.GetPrecision("PreDejs"));

                djgc.Dj = dj;
                djgc.Hj = hj;
            }
            else if (gc.IsSh())
            {
                // In Sh mode values are computed only for a Jjcx Id above 0. An Id of 0 zeroes Fl
                // and marks the item deleted, and a null Jjcx does neither.
                if (djgc.Jjcx?.Id > 0)
                {
                    //解析公式，计算单价
                    if ("zhdj".Equals(fyBh.ToLower()))
                    {
                        fyBh = ((ZhysJsCommon)zhys.GetShCommon()).Dj.ToString();
                    }
                    else if ("zjf".Equals(fyBh.ToLower()))
                    {
                        fyBh = ((ZhysJsCommon)zhys.GetShCommon()).Zjf.ToString();
                    }
                    else if (zhys?.GetType().GetProperty(fyProperty) != null)
                    {
                        fyBh = regex.Replace(fyBh, zhys.GetType().GetProperty(fyProperty).GetValue(zhys, null).ToString(), 1);
                    }
                    else
                    {
                        fyBh = "0";
                    }
                    dj = Convert.ToDecimal(fyBh);
                    hj = MathExtension.Round(dj * ((ZhysJsCommon)zhys.GetShCommon()).Sl, gc.GetPrecision("PreDejs"));

                    djgc.Dj = dj;
                    djgc.Hj = hj;
                }
                else if (djgc.Jjcx?.Id == 0)
                {
                    djgc.Jjcx.Fl = 0;
                    djgc.GetShExpand().DbShState = EnumDbShState.取费项被删除;
                }

                // The backup match uses the upper-cased FyBh. A hit copies Dj, Hj, Fl and Jsgs
                // into the Ss common and sets the normal state unless Id is 0. A miss, a null
                // backup list or an empty FyBh sets the new-item state, which overrides a deleted
                // state set above.
                var djgcSs = djgc.GetSsCommon();
                var listDjgcBackup = zhys?.GetSsBackup()?.JjcxList;
                if (listDjgcBackup != null && !string.IsNullOrEmpty(djgc?.Jjcx?.FyBh))
                {
                    var currentDbDjgc = listDjgcBackup.FirstOrDefault(o => o.FyBh == djgc.Jjcx.FyBh.ToUpper());
                    if (currentDbDjgc != null)
                    {
                        djgcSs.Dj = currentDbDjgc.Dj;//未调整前的单价
                        djgcSs.Hj = currentDbDjgc.Hj;//未调整前的合价
                        djgcSs.Fl = currentDbDjgc.Fl;
                        djgcSs.Jsgs = currentDbDjgc.Jsgs;
                        if (djgc.Jjcx.Id != 0)
                        {
                            djgc.GetShExpand().DbShState = EnumDbShState.正常;
                        }
                    }
                    else
                    {
                        djgc.GetShExpand().DbShState = EnumDbShState.新增取费项;
                    }
                }
                else
                    djgc.GetShExpand().DbShState = EnumDbShState.新增取费项;

                //editFlag 0不调整 1调增 2调减 3涨跌
                if (zhys.ZhysLb == 0 || zhys.ZhysLb == 1)
                {
                    // The flag compares the backed-up Dj with the current one. For example, 10→0
                    // gives 2, 0→5 gives 1, 10→12 gives 3, and equal values or both zero give 0.
                    // When no backup matched, djgcSs.Dj keeps whatever it held before.
                    if (djgcSs.Dj != decimal.Zero && djgc.Dj == decimal.Zero)
                    {
                        djgcSs.EditFlag = 2;
                    }
                    else if (djgcSs.Dj == decimal.Zero && djgc.Dj != decimal.Zero)
                    {
                        djgcSs.EditFlag = 1;
                    }
                    else if (djgcSs.Dj != djgc.Dj && djgcSs.Dj != decimal.Zero && djgc.Dj != decimal.Zero)
                    {
                        djgcSs.EditFlag = 3;
                    }
                    else
                    {
                        djgcSs.EditFlag = 0;
                    }
                    //基于以上调整,格式化判断综合预估价EditFlag
                    if (zhys.GetShExpand().DbShState == EnumDbShState.取费项被删除
                        || zhys.GetShCommon().EditFlag == 2) //调减
                    {
                        djgcSs.EditFlag = 2;
                    }
                }//服务费不需要涨跌判断
            }
            // The same djgc instance is returned after being updated in place.
            return djgc;
        }
    }
}
