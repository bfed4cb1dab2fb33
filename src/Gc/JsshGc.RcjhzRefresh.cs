/*
 * Computes totals for resource summary rows and hands them to the view through callback lists,
 * where each slot has a fixed meaning by index. Both refresh methods follow the same path. They
 * drop IsChaiFen rows, and also hidden rows unless IsHt is true and the selected category contains
 * "所有人材机". They then compute a total through GetHtnRcjJsjHj or GetHtwRcjJsjHj and a second value
 * through GetHtnRcjJchj or GetHtwRcjJchj, choosing by IsHt. The GetHtw variants get lambdas that
 * unwrap rows and read quantities. Two small predicates decide tree reset and grouping display.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Core.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc
{
    public partial class JsshGc : IJsshGc, IGcStateFun, IMethodCallbackRefresh
    {
        /// <summary>
        /// 是否重置人材机树
        /// </summary>
        /// <returns></returns>
        public virtual bool IsReSetRcjTree(ZaoJia_GcBase gc)
        {
            // Returns true when gc is null or when neither IsJs nor IsSh holds. A gc with IsJs
            // true gives false, so the tree is not reset.
            return !(gc != null && (gc.IsJs() || gc.IsSh()));
        }

        /// <summary>
        /// A null gc passes a null GcGuid to IsXmZbcl. When IsXmZbcl is true only IsShowCjzs
        /// counts, otherwise either flag is enough. Example: IsShowCjzs false and IsShowZbcl true
        /// shows only when IsXmZbcl is false.
        /// </summary>
        public bool IsShowRcjFz(ZaoJia_GcBase gc, bool IsShowCjzs, bool IsShowZbcl)
        {
            var common = CommonFunctions_STD.GetInstance();
            return common.IsXmZbcl(gc?.GcGuid) ? IsShowCjzs : (IsShowCjzs || IsShowZbcl);
        }

        /// <summary>
        /// Reports through SetHjAndHjJcValueActios by index: [0] the jsHj total, [1] cj, [2] the
        /// label text. Returns without invoking any callback when gc or sel is null.
        /// </summary>
        public virtual void RefreshRcjhzHj(ZaoJia_GcBase gc, List<ZaoJia_GC_Rcjhz_View> listRcj,
            RcjLeibie_View sel, IList<Action<string>> SetHjAndHjJcValueActios)
        {
            if (gc == null || sel == null)
            {
                return;
            }

            var hj = "结算价合计：";
            var jsHj = (decimal)0m;
            List<ZaoJia_Rcj> rcjList = null;
            // listRcj is reassigned, so every later projection sees only the filtered rows. Hidden
            // rows survive only on the IsHt branch when Leibie contains "所有人材机".
            if (gc.IsHt())
            {
                if (sel.BaseData.Leibie?.Contains("所有人材机") == true)
                {
                    listRcj = listRcj.FindAll(o => !o.BaseData.IsChaiFen);
                }
                else
                {
                    listRcj = listRcj.FindAll(o => !o.BaseData.IsChaiFen && o.Visible);
                }
            }
            else
            {
                listRcj = listRcj.FindAll(o => !o.BaseData.IsChaiFen && o.Visible);
            }

            // rcjList is used only by the IsHt branch of the cj calculation.
            rcjList = listRcj?.Select(o => o.BaseData).ToList();
            // changeToRcj lets the generic GetHtw helpers get the ZaoJia_Rcj behind a view row,
            // and gives null for any other object. obSl expects a Tuple of (view row,
            // RcjFqCommon), delegates to GetFilterRcjSl, and gives zero when the shape does not
            // match.
            Func<object, ZaoJia_Rcj> changeToRcj = o =>
            {
                if (o is ZaoJia_GC_Rcjhz_View rcjOb)
                {
                    return rcjOb.BaseData;
                }

                return null;
            };
            Func<object, decimal> obSl = o =>
            {
                if (o is Tuple<object, object> tuple)
                {
                    if (tuple.Item1 is ZaoJia_GC_Rcjhz_View rcjOb)
                    {
                        if (tuple.Item2 is RcjFqCommon jsrcj)
                        {
                            return GetFilterRcjSl(rcjOb, jsrcj);
                        }
                    }
                }

                return decimal.Zero;
            };
            // jsHj stays 0 when Bm ends with "TC" or "JC". A null Bm does not match either suffix,
            // so the total is still computed. Each row's price is its Xxj, or zero when missing.
            if (sel?.BaseData?.Bm?.EndsWith("TC") != true && sel?.BaseData?.Bm?.EndsWith("JC") != true)
            {
                jsHj = gc.IsHt()
                    ? GetHtnRcjJsjHj(gc, sel,
                        listRcj?.Select(o => new Tuple<ZaoJia_Rcj, decimal>(o.BaseData, o.BaseData?.Xxj ?? decimal.Zero))
                            .ToList())
                    : GetHtwRcjJsjHj(gc, sel,
                        listRcj?.Select(o => new Tuple<object, decimal>(o, o.BaseData?.Xxj ?? decimal.Zero)).ToList(),
                        changeToRcj,
                        obSl);
            }

            // cj is computed for every selection, including the TC and JC ones skipped above.
            var cj = gc.IsHt()
                ? GetHtnRcjJchj(gc, sel, rcjList)
                : GetHtwRcjJchj(gc, sel, listRcj?.Select(o => (object)o).ToList(), changeToRcj, obSl);
            // With fewer than three callbacks nothing is reported, and null entries are skipped.
            // Invariant culture keeps '.' as the decimal separator: 1234.5m becomes "1234.5".
            if (SetHjAndHjJcValueActios.Count >= 3)
            {
                SetHjAndHjJcValueActios[0]?.Invoke(jsHj.ToString(CultureInfo.InvariantCulture));
                SetHjAndHjJcValueActios[1]?.Invoke(cj.ToString(CultureInfo.InvariantCulture));
                SetHjAndHjJcValueActios[2]?.Invoke(hj);
            }
        }

        /// <summary>
        /// Mirrors RefreshRcjhzHj for project-level rows, with three differences. The price comes
        /// from the first SourceDataList entry's Xxj. The lambdas receive ZaoJia_Rcj objects rather
        /// than view rows. The total uses Sl while cj uses TcSl. Any exception is logged through
        /// EpLog.Error and not rethrown.
        /// </summary>
        public virtual void RefreshXmRcjHj(ZaoJia_GcBase gc, List<ZaoJia_GC_XmRcjHz_View> listRcj,
            RcjLeibie_View sel, IList<Action<object>> setHjAndHjJcValueActions)
        {
            try
            {
                if (gc == null || sel == null)
                {
                    return;
                }

                if (setHjAndHjJcValueActions != null && setHjAndHjJcValueActions.Count >= 5)
                {
                    // When gc is neither IsJs nor IsOnlyJssh, no totals are computed and only the
                    // flag slots are set to false.
                    if (gc.IsJs() || gc.IsOnlyJssh())
                    {
                        var hj = "结算价合计：";
                        var jsHj = (decimal)0m;
                        if (gc.IsHt())
                        {
                            if (sel.BaseData.Leibie?.Contains("所有人材机") == true)
                            {
                                listRcj = listRcj.FindAll(o => !o.BaseData.IsChaiFen);
                            }
                            else
                            {
                                listRcj = listRcj.FindAll(o => !o.BaseData.IsChaiFen && o.Visible);
                            }
                        }
                        else
                        {
                            listRcj = listRcj.FindAll(o => !o.BaseData.IsChaiFen && o.Visible);
                        }

                        // Tuples here are built from BaseData, so the object is already a
                        // ZaoJia_Rcj and is returned as is.
                        Func<object, ZaoJia_Rcj> changeToRcj = o =>
                        {
                            if (o is ZaoJia_Rcj rcjOb)
                            {
                                return rcjOb;
                            }

                            return null;
                        };
                        // obSl reads Sl for the total, and obTcSl reads TcSl for cj. Both give
                        // zero unless the tuple pairs a ZaoJia_Rcj with an RcjFqCommon.
                        Func<object, decimal> obSl = o =>
                        {
                            if (o is Tuple<object, object> tuple)
                            {
                                if (tuple.Item1 is ZaoJia_Rcj)
                                {
                                    if (tuple.Item2 is RcjFqCommon jsrcj)
                                    {
                                        return jsrcj.Sl;
                                    }
                                }
                            }

                            return decimal.Zero;
                        };
                        Func<object, decimal> obTcSl = o =>
                        {
                            if (o is Tuple<object, object> tuple)
                            {
                                if (tuple.Item1 is ZaoJia_Rcj)
                                {
                                    if (tuple.Item2 is RcjFqCommon jsrcj)
                                    {
                                        return jsrcj.TcSl;
                                    }
                                }
                            }

                            return decimal.Zero;
                        };
                        if (sel?.BaseData?.Bm?.EndsWith("TC") != true && sel?.BaseData?.Bm?.EndsWith("JC") != true)
                        {
                            // An IsHt gc gets plain (rcj, price) tuples. Otherwise prices are
                            // paired with BaseData as object so that changeToRcj and obSl can
                            // unwrap them.
                            jsHj = gc.IsHt()
                                ? GetHtnRcjJsjHj(gc, sel,
                                    listRcj.Select(o => new Tuple<ZaoJia_Rcj, decimal>(o.BaseData,
                                        o.SourceDataList?.FirstOrDefault()?.Xxj ?? decimal.Zero)).ToList())
                                : GetHtwRcjJsjHj(gc, sel,
                                    listRcj.Select(o => new Tuple<object, decimal>(o.BaseData,
                                        o.SourceDataList?.FirstOrDefault()?.Xxj ?? decimal.Zero)).ToList(),
                                    changeToRcj,
                                    obSl);
                        }

                        var cj = gc.IsHt()
                            ? GetHtnRcjJchj(gc, sel, listRcj?.Select(o => o.BaseData).ToList())
                            : GetHtwRcjJchj(gc, sel, listRcj?.Select(o => (object)o.BaseData).ToList(), changeToRcj,
                                obTcSl);

                        setHjAndHjJcValueActions[0]?.Invoke(jsHj.ToString(CultureInfo.InvariantCulture));
                        setHjAndHjJcValueActions[1]?.Invoke(cj.ToString(CultureInfo.InvariantCulture));
                        setHjAndHjJcValueActions[2]?.Invoke(hj);
                        // [3] is true only when Leibie contains "所有人材机". [4] is true unless Leibie
                        // contains "合同外", so a null Leibie gives false for [3] and true for [4].
                        // [5] is true on this branch.
                        setHjAndHjJcValueActions[3]?.Invoke(sel?.BaseData?.Leibie?.Contains("所有人材机") == true);
                        setHjAndHjJcValueActions[4]?.Invoke(sel?.BaseData?.Leibie?.Contains("合同外") != true);
                        setHjAndHjJcValueActions[5]?.Invoke(true);
                    }
                    else
                    {
                        // Same flag slots as the computing branch, all false, while slots [0] to
                        // [2] are left untouched.
                        setHjAndHjJcValueActions[3]?.Invoke(false);
                        setHjAndHjJcValueActions[4]?.Invoke(false);
                        setHjAndHjJcValueActions[5]?.Invoke(false);
                    }
                }
            }
            catch (Exception exception)
            {
                EpLog.Error("RefreshXmRcjHj", "RefreshXmRcjHj", exception);
            }
        }
    }
}
