/*
 * Provides the totals and state checks that a JsshGc project uses for its Rcj rows. Four Get…Hj
 * methods walk a list of Rcj and call JsshRcjViewHelpers.GetEditRcjCommon for each one's
 * calculation entries. They skip entries whose IsUse is false and add up values from each entry's
 * per-period DicFqData, rounding each subtotal and then the grand total. Any exception is logged
 * through EpLog and makes the total 0. The Htw variants take untyped rows plus a converter and a
 * quantity selector, which GetFilterRcjSl and the two get…SlFunc factories can supply. The other
 * members read state from the project (Js, Sh or YsSh status, Ghfs, Gid lists, summary rows) or
 * are overridable defaults.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using static Alvorio.ZaoJia.NetCore.InterfaceAndModel.GlobalZaoJia;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Core.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Enums;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using DwhzJsshExtension = Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension.DwhzJsshExtension;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;

#endregion

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc
{
    /// <summary>
    ///     算法区分cs的工程状态控制接口
    /// </summary>
    public partial class JsshGc : IJsshGc, IGcStateFun, IMethodCallbackRefresh
    {
        #region 计算后回调

        /// <summary>
        /// For each (Rcj, factor) pair, adds factor × period Sl over every used entry in NormalEdit
        /// mode. Example: factor 2 with periods {1: Sl 3.333, 2: Sl 1.5} gives 6.666 + 3.0 = 9.666
        /// for that entry before its Round(). If sel is a period row with range 2..2, only period 2
        /// counts, giving 3.0.
        /// </summary>
        protected virtual decimal GetHtnRcjJsjHj(ZaoJia_GcBase gc, RcjLeibie_View sel,
            List<Tuple<ZaoJia_Rcj, decimal>> listRcj)
        {
            try
            {
                // A null project or null selection yields 0 without calling the helper.
                if (gc == null)
                {
                    return 0;
                }

                if (sel == null)
                {
                    return 0;
                }

                var hj = 0M;
                // A null list leaves hj at 0, so the method returns 0.
                listRcj?.ForEach(o =>
                {
                    var lst = JsshRcjViewHelpers.GetEditRcjCommon(gc, o.Item1, (byte) EditFqEnum.NormalEdit);
                    if (lst?.Count > 0)
                    {
                        foreach (var sqCommon in lst)
                        {
                            if (sqCommon.IsUse)
                            {
                                var jsr = o.Item2;
                                if (sel.IsFqRow)
                                {
                                    // The defaults 1 and 0 send a missing SelRcjFq into the sqEnd
                                    // == 0 branch, which takes every period. An EndQs lower than
                                    // StartQs matches none of the branches and adds nothing.
                                    var sqStart = sel?.SelRcjFq?.StartQs ?? 1;
                                    var sqEnd = sel?.SelRcjFq?.EndQs ?? 0;
                                    var jsCsHj = 0M;
                                    if (sqEnd == 0)
                                    {
                                        // EndQs 0 means no upper bound, so every period record of
                                        // the entry is summed.
                                        sqCommon.DicFqData?.Values.ForEach(n =>
                                        {
                                            jsCsHj += n.Sl * jsr;
                                        });
                                    }
                                    else if (sqEnd == sqStart)
                                    {
                                        // A period number absent from DicFqData is skipped, so
                                        // gaps add nothing rather than failing.
                                        if (sqCommon.DicFqData.TryGetValue(sqStart, out var a))
                                        {
                                            jsCsHj += a.Sl * jsr;
                                        }
                                    }
                                    else if (sqEnd > sqStart)
                                    {
                                        // The range is inclusive at both ends. For example,
                                        // StartQs 2 and EndQs 4 reads keys 2, 3 and 4.
                                        for (int i = sqStart; i <= sqEnd; i++)
                                        {
                                            if (sqCommon.DicFqData.TryGetValue(i, out var a))
                                            {
                                                jsCsHj += a.Sl * jsr;
                                            }
                                        }
                                    }

                                    // Each entry's subtotal is rounded before it joins hj, and hj
                                    // is rounded again on return. The result can therefore differ
                                    // from a single rounding of the raw sum.
                                    hj += jsCsHj.Round();
                                }
                                else
                                {
                                    // Outside a period row the selection range is ignored and
                                    // every period of the entry counts.
                                    var totalSl = 0M;
                                    foreach (var fqCommon in sqCommon.DicFqData)
                                    {
                                        totalSl += jsr * fqCommon.Value.Sl;
                                    }

                                    hj += totalSl.Round();
                                }
                            }
                        }
                    }
                });
                // The final rounding keeps the returned total at the same precision as the
                // per-entry parts.
                return hj.Round();
            }
            catch (Exception ex)
            {
                // Any exception inside the loop discards the partial total; it is logged and 0 is
                // returned.
                EpLog.Error(nameof(GetHtnRcjJsjHj), nameof(GetHtnRcjJsjHj), ex);
                return 0;
            }
        }

        /// <summary>
        /// Works like GetHtnRcjJsjHj but with no period-range filter. getRcj turns each row into a
        /// ZaoJia_Rcj for the helper. Each period's quantity comes from GetFilterRcjSlFunc, so the
        /// caller decides which quantity column applies to each row. sel is only checked for null.
        /// </summary>
        protected virtual decimal GetHtwRcjJsjHj(ZaoJia_GcBase gc, RcjLeibie_View sel, List<Tuple<object, decimal>> listRcj, Func<object, ZaoJia_Rcj> getRcj,Func<object,decimal> GetFilterRcjSlFunc)
        {
            try
            {
                if (gc == null)
                {
                    return 0;
                }

                if (sel == null)
                {
                    return 0;
                }

                var hj = 0M;
                // Item1 is the untyped row and Item2 the factor that multiplies each selected
                // quantity.
                listRcj?.ForEach(o =>
                {
                    var lst = JsshRcjViewHelpers.GetEditRcjCommon(gc, getRcj(o.Item1), (byte)EditFqEnum.NormalEdit);
                    if (lst?.Count > 0)
                    {
                        foreach (var sqCommon in lst)
                        {
                            if (sqCommon.IsUse)
                            {
                                var jsr = o.Item2;
                                var totalSl = 0M;
                                foreach (var fqCommon in sqCommon.DicFqData)
                                {
                                    // The selector gets the row and the period record together as
                                    // a Tuple<object, object> and must unpack it itself. A
                                    // selector built on GetFilterRcjSl would pick FbfxSl, CsxmSl
                                    // or Sl by the row's ShowMode.
                                    totalSl += jsr * GetFilterRcjSlFunc(new Tuple<object, object>(o.Item1, fqCommon.Value));
                                }

                                // As in the Htn variant, rounding happens per entry and again on
                                // the final total.
                                hj += totalSl.Round();
                            }
                        }
                    }
                });
                return hj.Round();
            }
            catch (Exception ex)
            {
                EpLog.Error(nameof(GetHtwRcjJsjHj), nameof(GetHtwRcjJsjHj), ex);
                return 0;
            }
        }

        /// <summary>
        /// Sums the JcHj values already stored on the period records of the used entries, with no
        /// extra factor. When sel.IsFqRow, the StartQs..EndQs rules are the same as in
        /// GetHtnRcjJsjHj.
        /// </summary>
        protected virtual decimal GetHtnRcjJchj(ZaoJia_GcBase gc, RcjLeibie_View sel, List<ZaoJia_Rcj> listRcj)
        {
            try
            {
                if (gc == null)
                {
                    return 0;
                }

                if (sel == null)
                {
                    return 0;
                }

                var hj = 0M;
                // getJc maps a null entry or null period record to 0, so such records count as
                // zero.
                Func<RcjJsCommon, RcjFqCommon, decimal> getJc = (jsCommon, fqCommon) =>
                {
                    if (jsCommon == null || fqCommon == null)
                    {
                        return 0;
                    }

                    return fqCommon.JcHj;
                };
                listRcj?.ForEach(o =>
                {
                    // A selection whose BaseData.Bm starts with "SS" reads entries in RcjshHtnMx
                    // mode. Any other selection, including one with no BaseData or Bm, uses
                    // NormalEdit.
                    var lstCommmon = JsshRcjViewHelpers.GetEditRcjCommon(gc, o,
                        sel.BaseData?.Bm?.StartsWith("SS") ?? false
                            ? (int) EditFqEnum.RcjshHtnMx
                            : (int) EditFqEnum.NormalEdit);
                    if (lstCommmon?.Count > 0)
                    {
                        foreach (var item in lstCommmon)
                        {
                            if (item.IsUse)
                            {
                                if (sel.IsFqRow)
                                {
                                    var sqStart = sel?.SelRcjFq?.StartQs ?? 1;
                                    var sqEnd = sel?.SelRcjFq?.EndQs ?? 0;
                                    var jcHj = 0M;
                                    if (sqEnd == 0)
                                    {
                                        // With no upper bound, every period's JcHj for this entry
                                        // goes into one subtotal, rounded once below.
                                        item.DicFqData?.Values?.ForEach(e => { jcHj += getJc(item, e); });
                                    }
                                    else if (sqEnd == sqStart)
                                    {
                                        if (item.DicFqData.TryGetValue(sqStart, out var a))
                                        {
                                            jcHj += getJc(item, a);
                                        }
                                    }
                                    else if (sqEnd > sqStart)
                                    {
                                        for (int i = sqStart; i <= sqEnd; i++)
                                        {
                                            if (item.DicFqData.TryGetValue(i, out var a))
                                            {
                                                jcHj += getJc(item, a);
                                            }
                                        }
                                    }

                                    hj += jcHj.Round();
                                }
                                else
                                {
                                    // Here each period's JcHj is rounded on its own before it is
                                    // added. GetHtnRcjJsjHj instead rounds once per entry.
                                    foreach (var fQ in item.DicFqData)
                                    {
                                        hj += getJc(item, fQ.Value).Round();
                                    }
                                }
                            }
                        }
                    }
                });
                return hj.Round();
            }
            catch (Exception ex)
            {
                EpLog.Error(nameof(GetHtnRcjJchj), nameof(GetHtnRcjJchj), ex);
                return 0;
            }
        }

        /// <summary>
        /// Returns the sum of Dwjc × quantity over every period of every used entry, taking the
        /// quantity from GetFilterRcjSlFunc as in GetHtwRcjJsjHj. Each product is rounded before it
        /// is added. Example: Dwjc 1.25 with quantity 3 in two periods gives 3.75 + 3.75 = 7.5.
        /// </summary>
        protected virtual decimal GetHtwRcjJchj(ZaoJia_GcBase gc, RcjLeibie_View sel, List<object> listRcj, Func<object, ZaoJia_Rcj> getRcj, Func<object, decimal> GetFilterRcjSlFunc)
        {
            try
            {
                if (gc == null)
                {
                    return 0;
                }

                if (sel == null)
                {
                    return 0;
                }

                // A null or empty list returns 0 at once, before any helper call.
                if (listRcj == null || listRcj.Count == 0)
                {
                    return 0;
                }
                var hj = 0M;
               
                listRcj?.ForEach(o =>
                {
                    // If getRcj is null, the helper receives a null Rcj for every row.
                    var lstCommmon = JsshRcjViewHelpers.GetEditRcjCommon(gc, getRcj?.Invoke(o), (int)EditFqEnum.NormalEdit);
                    if (lstCommmon?.Count > 0)
                    {
                        foreach (var item in lstCommmon)
                        {
                            if (item.IsUse)
                            {
                                foreach (var fq in item.DicFqData)
                                {
                                    // The selector gets the same (row, period record) tuple shape
                                    // as in GetHtwRcjJsjHj, so one selector can serve both
                                    // methods.
                                    hj += (fq.Value.Dwjc * GetFilterRcjSlFunc(new Tuple<object, object>(o, fq.Value))).Round();
                                }
                            }
                        }
                    }
                });
                return hj.Round();
            }
            catch (Exception ex)
            {
                EpLog.Error(nameof(GetHtwRcjJchj), nameof(GetHtwRcjJchj), ex);
                return 0;
            }
        }


        /// <summary>
        /// Picks the quantity column of a period record that fits the summary row's ShowMode. A
        /// null row or null record gives 0.
        /// </summary>
        protected decimal GetFilterRcjSl( ZaoJia_GC_Rcjhz_View rcj, RcjFqCommon rcjFqCommon)
        {
            try
            {
                if (rcj == null)
                {
                    return 0;
                }
                if (rcjFqCommon == null)
                {
                    return 0;
                }
                // Fbfxhcsxm reads FbfxSl and Csxm reads CsxmSl. Every other mode falls back to the
                // plain Sl.
                switch (rcj.ShowMode)
                {
                    case (byte)RcjHzShowModeEnum.Fbfxhcsxm:
                        {
                            return rcjFqCommon.FbfxSl;
                        }
                    case (byte)RcjHzShowModeEnum.Csxm:
                        {
                            return rcjFqCommon.CsxmSl;
                        }
                    default:
                        {
                            return rcjFqCommon.Sl;
                        }
                }
            }
            catch (Exception ex)
            {
                EpLog.Error(nameof(GetFilterRcjSl), nameof(GetFilterRcjSl), ex);
                return 0;
            }
        }

        /// <summary>
        /// Returns a selector that reads a row's quantity through IRcjSl.GetFqSl.
        /// </summary>
        public Func<ZaoJia_GC_XmRcjHz_View, decimal> getXmRcjSlFunc()
        {
            return o =>
            {

                // The as-cast gives null for a null row or for one that does not implement IRcjSl,
                // and such rows give 0.
                var xmRcjHz = o as IRcjSl;
                return xmRcjHz?.GetFqSl()??0;
            };
        }

        /// <summary>
        /// Same selector as getXmRcjSlFunc, typed for ZaoJia_GC_Rcjhz_View rows.
        /// </summary>
        public Func<ZaoJia_GC_Rcjhz_View, decimal> getRcjSlFunc()
        {
            return o =>
            {
                var xmRcjHz = o as IRcjSl;
                return xmRcjHz?.GetFqSl()??0;
            };
        }
        #endregion

        #region  石油数据处理
        /// <summary>
        /// Uses the Js common when gc.IsJs() and the Sh common in every other state. It then
        /// resolves that common for gc and checks whether its Ghfs equals Jgcl.
        /// </summary>
        public bool IsJg(ZaoJia_GcBase gc, ZaoJia_Rcj rcj)
        {
            XmRcjJsCommon common;
            if (gc.IsJs())
            {
                common = rcj.GetJsCommon();
            }
            else
            {
                common =rcj.GetShCommon();
            }
            // Ghfs is compared with the hash code of GhfsEnum.Jgcl.
            return common.GetRcjCommon(gc).Ghfs == GhfsEnum.Jgcl.GetHashCode();
        }

        /// <summary>
        /// Quantity of the Rcj as gc currently sees it, read from its Jssh project common.
        /// </summary>
        public decimal GetRcjSl(ZaoJia_GcBase gc, ZaoJia_Rcj Rcj)
        {
            return Rcj.GetJsshXmRcjCommon(gc).GetSl(gc);
        }
        #endregion

        #region 石油数据处理 新版本
        /// <summary>
        /// 获取数量 获取页面显示用
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="rcj"></param>
        /// <returns></returns>
        public decimal GetRcjSlByGc(ZaoJia_GcBase gc, ZaoJia_Rcj rcj)
        {
            // Same computation as GetRcjSl, kept as a separate entry point for display.
            return rcj.GetJsshXmRcjCommon(gc).GetSl(gc);
        }
        /// <summary>
        /// 生产化验记一条人材机自带的GetIsJg方法是获取原始数据，而不是用来获取工程当前状态的 
        /// </summary>
        /// <param name="rcj"></param>
        /// <param name="gc"></param>
        /// <returns></returns>
        public virtual bool GetIsJgcl(ZaoJia_Rcj rcj, ZaoJia_GcBase gc)
        {
            if (rcj == null || gc == null)
            {
                return false;
            }

            // In YsSh state the stored IsJg flag of the row is returned unchanged.
            if (gc.IsYsSh())
            {
                return rcj.IsJg;
            }

            var ghfs = rcj.GetCurRcjJsshCommon(gc)?.Ghfs;
            // In other states the current common's Ghfs decides. A missing common or null Ghfs
            // becomes 0 through GetValueOrDefault and is compared as 0.
            return ghfs.GetValueOrDefault() == (int) GhfsEnum.Jgcl;
        }
        #endregion

        /// <summary>
        /// 料机动态调整，判断是否是 界面修改后进行
        /// </summary>
        /// <param name="curGc"></param>
        /// <returns></returns>
        public virtual bool IsShowExtRcjFzWindow(ZaoJia_GcBase curGc)
        {
            // 当前界面的修改后，再弹出窗口修改
            return true;
        }

        /// <summary>
        /// Builds a new list of the Rcj whose Dwgc common for curGc has a Ghfs other than 1. Input
        /// order is kept, and listrcj itself is not modified.
        /// </summary>
        public IList<ZaoJia_Rcj> GetLstRcjMrsl(ZaoJia_GcBase curGc, IList<ZaoJia_Rcj> listrcj)
        {
            IList<ZaoJia_Rcj> LstRcj = new List<ZaoJia_Rcj>();
            foreach (var item in listrcj)
            {
                RcjJsshCommon jsshDwgcCommon = item.GetJsDwgcCommon(curGc);
                if (jsshDwgcCommon.Ghfs != 1)
                {
                    LstRcj.Add(item);
                }
            }
            return LstRcj;
        }

        /// <summary>
        /// Overridable hook whose base returns the requested visibility unchanged.
        /// </summary>
        public virtual bool SetXmRcjVisble(ZaoJia_GC_XmRcjHz_View xmRcj, bool visble)
        {
            return visble;
        }
        /// <summary>
        /// 装配式的直接算，算法控制了，样式控制了
        /// </summary>
        /// <param name="Gc"></param>
        /// <param name="zbcl"></param>
        /// <returns></returns>
        public virtual decimal GetZbclSl(ZaoJia_GcBase Gc, IXmZbcl zbcl)
        {
            IList<ZaoJia_Rcj> rcjList;
            // JzxxDwgc projects take their rows from the Dwgc detail summary. Other projects use
            // the project's Rcjhz data, which is null if GcData does not hold an
            // IList<ZaoJia_Rcj>.
            if (Gc.Lb == (byte)EpGsgcLb.JzxxDwgc)
            {
                rcjList = Gc.GetDwgcRcjhzMxList();
            }
            else
            {
                rcjList = Gc.GcData((int)EpDataType.Rcjhz) as IList<ZaoJia_Rcj>;
            }
            var xmzbcl = zbcl.XmZbcl;

            if (xmzbcl is ZaoJia_Zbcl zbzbcl)
            {
                // A ZaoJia_Zbcl matches the first row with the same IsZg, IsJg and IsJp flags and
                // equal Bh, Gg and Dw. The name is compared using the value IOFunc.Decrypt returns
                // for the row's Mc2.
                var rcj = rcjList.FirstOrDefault(o => o.IsZg == zbzbcl.IsZg && o.IsJg == zbzbcl.IsJg &&
                                                      o.IsJp == zbzbcl.IsJp && o.Bh.EqualsString(zbzbcl.Bh) &&
                                                      IOFunc.Decrypt(o.Mc2).EqualsString(zbzbcl.Mc) &&
                                                      o.Gg.EqualsString(zbzbcl.Gg) &&
                                                      o.Dw.EqualsString(zbzbcl.Dw));
                if (rcj != null)
                {
                    // The quantity comes from the matched row's Dwgc common for Gc, not from the
                    // Zbcl record itself.
                    return rcj.GetJsshDwgcCommon(Gc).Sl;
                }
            }
            else if (xmzbcl is ZaoJia_Cecl cecl)
            {
                // A ZaoJia_Cecl ignores those three flags and instead requires IsCetz, with the
                // same text comparisons.
                var rcj = rcjList.FirstOrDefault(o =>
                    o.IsCetz && o.Bh.EqualsString(cecl.Bh) && IOFunc.Decrypt(o.Mc2).EqualsString(cecl.Mc) &&
                    o.Gg.EqualsString(cecl.Gg) && o.Dw.EqualsString(cecl.Dw));
                if (rcj != null)
                {
                    return rcj.GetJsshDwgcCommon(Gc).Sl;
                }
            }
            // No match, or any other XmZbcl type, gives 0.
            return 0;
        }

        /// <summary>
        /// The base implementation marks no Rcj for deletion.
        /// </summary>
        public virtual bool IsDelRcj(ZaoJia_GcBase curGc, ZaoJia_Rcj rcj)
        {
            return false;
        }

        /// <summary>
        /// 获取需要过滤的GID
        /// </summary>
        /// <param name="project"></param>
        /// <param name="beforeRcj"></param>
        /// <param name="afterRcj"></param>
        /// <param name="lstGid"></param>
        /// <returns></returns>
        public virtual List<string> YyXmRcjFilterGid(ZaoJia_Project project, ZaoJia_Rcj beforeRcj,
            ZaoJia_Rcj afterRcj, List<string> lstGid)
        {
            // Keeps the Gids from afterRcj's Js common LstGid that also appear in lstGid, in
            // afterRcj's order. It then narrows them to that common's Dwgc keys through the
            // protected overload. A null afterRcj leaves the list empty.
            var afterRcjJs = afterRcj?.GetJsCommon();
            List<string> compareLstGid = new List<string>();
            List<string> bynNewLstGid = afterRcj?.GetJsCommon()?.LstGid;
            if (bynNewLstGid != null)
            {
                foreach (var gid in bynNewLstGid)
                {
                    // Contains is a linear scan, so the cost grows with both list lengths.
                    if (lstGid.Contains(gid))
                    {
                        compareLstGid.Add(gid);
                    }
                }
            }
            return YyXmRcjFilterGid(project, afterRcjJs, compareLstGid);
        }

        /// <summary>
        /// Returns the keys of DwgcRcjDictionary that occur in lstGid, in the dictionary's key
        /// order.
        /// </summary>
        protected List<string> YyXmRcjFilterGid(ZaoJia_Project project, XmRcjJsCommon xmrcjJsCommon, List<string> lstGid)
        {
            try
            {
                // A null project returns the given list itself, unfiltered, rather than a copy.
                if (project == null)
                {
                    return lstGid;
                }
                var filterData = new List<string>();
                // A null common, an empty Gid list or an empty dictionary each produce a new empty
                // list.
                if (lstGid?.Count>0&&xmrcjJsCommon!=null)
                {
                    if (xmrcjJsCommon.DwgcRcjDictionary?.Count > 0)
                    {
                        foreach (var gid in xmrcjJsCommon.DwgcRcjDictionary.Keys)
                        {
                            if (lstGid.Contains(gid))
                            {
                                filterData.Add(gid);
                            }
                        }
                    }
                }
                return filterData;
            }
            catch (Exception ex)
            {
                // Errors are logged and produce an empty list instead of the input.
                EpLog.Error(nameof(YyXmRcjFilterGid),nameof(YyXmRcjFilterGid),ex);
                return new List<string>();
            }
        }

        public virtual string GetGczjXml(ZaoJia_GcBase curGc)
        {
            // The path is relative, so .NET file APIs resolve it against the process's current
            // directory.
            return System.IO.Path.Combine("Config", "Gczj.xml");
        }

        public virtual string GetDwhzZzjXmlb(ZaoJia_GcBase gc, ZaoJia_GC_Dwhz selDwhz)
        {
            // Starts from "6". A Tc summary row in the matching Js or Sh state takes the value
            // from CommonHelpers instead.
            var zzjXmlb = "6";
            if (gc.IsJs() && selDwhz.GetJsCommon().IsTc)
            {
                zzjXmlb = SingletonHelper.GetSingle<CommonHelpers>().GetDwhzXmlbGczjTch(gc);
            }
            else if (gc.IsSh() && selDwhz.GetShCommon().IsTc)
            {
                zzjXmlb = SingletonHelper.GetSingle<CommonHelpers>().GetDwhzXmlbGczjTch(gc);
            }

            // A GetFcbfs() result of "1" returns "7", overriding both earlier choices.
            if ("1".Equals(gc?.GetFcbfs()))
            {
                return "7";
            }

            return zzjXmlb;
        }

        public virtual void LoadDwhzJcData(ZaoJia_GcBase gc)
        {
            // 计算前移除透出数据，去掉料的信息，因为走新增方法是可以重复的,工程聚合可能造成透出数据重复
            var dwhz = gc.GcData((int) EpDataType.XmDwhz) as IList<ZaoJia_GC_Dwhz>;
            if (dwhz != null)
            {
                // Looks for the first summary row whose Js common IsTc. That row and every row
                // after it are treated as generated rows to drop.
                var index = dwhz.IndexOf(dwhz.FirstOrDefault(s => s.GetJsCommon().IsTc));
                // An index of -1 means no IsTc row exists, and the list is left as it is.
                if (index != -1)
                {
                    // The loop runs backwards from the end so that removals do not shift the
                    // indices still to be visited.
                    for (int i = dwhz.Count - 1; i >= index; i--)
                    {
                        dwhz.Remove(dwhz[i]);
                    }
                }

                // This runs even when nothing was removed, so DwhzAddJsshData rebuilds rows for gc
                // on every load.
                SingletonHelper.GetSingle<DwgcDataYsToJsHelpers>().DwhzAddJsshData(gc);
            }
        }

        /// <summary>
        /// 新增了自动的数据，对计算后的透出项进行默认赋值，进行统一处理,插件用
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="newDwhz"></param>
        public virtual void GetDefaultGchz(ZaoJia_GcBase gc, ZaoJia_GC_Dwhz newDwhz)
        {
        }
    }
}
