/*
 * Recalculates settlement quantities in a tree of ZaoJia_GC_Zhys items and exposes query,
 * batch-delete and filter entry points for one project. A linked sub-item takes its quantity from
 * the item it points to, times a factor. Its sampled quantity is then summed into a linked parent.
 * Category items with the 量差 mode spread their quantity over their stage rows, and the
 * largest-ratio row takes the remainder. Each value is written first and then reported through
 * GlobalData.ChangeFactory.OnChanging with its property path, old value and new value, so the old
 * values are read before the write.
 */
using Alvorio.NetCore.Factory;
using static Alvorio.NetCore.Factory.GlobalData;
using Alvorio.ZaoJia.NetCore.Bizlogic.Service.Yss;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Communication;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface.Yss;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.Container;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save
{
    public partial class JsshYss : YssService, IJsshYss, IYsExtension, IMethodCallbackRefresh
    {
        /// <summary>
        /// Walks down from selZhys: category nodes recurse into their children, and sub-items are
        /// recomputed from their links; both end with UpdateAfterEditJsSl. Item kinds other than
        /// category and sub-item skip the recompute but still reach UpdateAfterEditJsSl.
        /// </summary>
        private void SetJsSlMbQd(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys)
        {
            if (selZhys.ZhysLb == (byte)EnumZhysCbLb.分类)
            {
                foreach (var i in selZhys.Children)
                {
                    this.SetJsSlMbQd(curGc, i as ZaoJia_GC_Zhys);
                }
            }
            else if (selZhys.ZhysLb == (byte)EnumZhysCbLb.子项)
            {
                // pointcnt rounds the sampled quantity Cysl and the parent's Sl; the item's own Sl
                // uses the unit-based precision ws instead.
                int pointcnt = curGc.GetPrecision("PreGcl");
                var selJsAllZhys = YssStd.GetYssItems(curGc.GcGuid, 3);

                var glList = curGc.GetGclGlList();

                if (glList != null)
                {
                    // Every link whose GldeId is this item is applied in turn, so with several
                    // links the last one sets the final Sl, while each one reports its own change.
                    foreach (var item in glList.Where(o => o.GldeId == selZhys.Id).ToList())
                    {
                        var gltzys = selJsAllZhys.FirstOrDefault(o => o.Id == item.BaseId).GetJsshCommon(curGc);
                        // Old Sl, Cysl and Jss are taken before the overwrite so that OnChanging
                        // gets the previous values.
                        var glOldJsSl = selZhys.GetJsshCommon(curGc).Sl;
                        var glOldCysl = selZhys.GetJsshCommon(curGc).Cysl;
                        var glOldJss = selZhys.GetJsshCommon(curGc).Jss;
                        // Example: linked Sl 12.5 and Xs 2 give 25; with ws 2 and Zhxs 0.5 at
                        // pointcnt 3, Sl stays 25 and Cysl becomes 12.5.
                        var jss = gltzys.Sl * item.Xs;
                        selZhys.GetJsshCommon(curGc).Sl = Convert.ToDecimal(jss);

                        int ws = YssStd.GetGuiFanGclWs_De(curGc, selZhys.Dw);
                        decimal newSl = selZhys.GetJsshCommon(curGc).Sl.Round(ws);
                        // Sl is rounded to ws places and then stripped of trailing zeros, so 25.00
                        // is stored as 25.
                        selZhys.GetJsshCommon(curGc).Sl = newSl.RoundWithoutEndZero();
                        selZhys.GetJsshCommon(curGc).Cysl = (selZhys.GetJsshCommon(curGc).Sl * selZhys.Zhxs).Round(pointcnt);
                        // Jss holds Cysl as a "G0" string, so the text matches the sampled
                        // quantity, not Sl.
                        selZhys.GetJsshCommon(curGc).Jss = selZhys.GetJsshCommon(curGc).Cysl.ToString("G0");

                        GlobalData.ChangeFactory.OnChanging(curGc, selZhys, $"{selZhys.GetJsshPropertyName(curGc, "")}.Sl", glOldJsSl, selZhys.GetJsshCommon(curGc).Sl);
                        GlobalData.ChangeFactory.OnChanging(curGc, selZhys, $"{selZhys.GetJsshPropertyName(curGc, "")}.Cysl", glOldCysl, selZhys.GetJsshCommon(curGc).Cysl);
                        GlobalData.ChangeFactory.OnChanging(curGc, selZhys, $"{selZhys.GetJsshPropertyName(curGc, "")}.Jss", glOldJss, selZhys.GetJsshCommon(curGc).Jss);

                        var parentZhys = selZhys.Parent as ZaoJia_GC_Zhys;
                        // A parent is recomputed only when it is linked (IsGl) and its calculation
                        // mode is not 编号计算. Its values are then rebuilt from all of its children.
                        if (parentZhys != null && parentZhys.IsGl && parentZhys.GetJsshCommon(curGc).JsType != (byte)DictList_Zhjsfs.编号计算)
                        {
                            decimal newGcl = 0;
                            // Deleted children are left out of the sum; for example, live Cysl
                            // values of 12.5 and 7.5 give newGcl 20.
                            parentZhys.Children.Where(o => !(o as ZaoJia_GC_Zhys).IsDel)
                                .ForEach(o => newGcl += (o as ZaoJia_GC_Zhys).GetJsshCommon(curGc).Cysl);//抽样数量总和

                            var commonjs = parentZhys.GetJsshCommon(curGc);
                            var oldjssl = commonjs.Sl;
                            var oldjscysl = commonjs.Cysl;
                            var oldjss = commonjs.Jss;
                            // The summed value is normalised for the parent's Cgdw unit before Sl
                            // is derived from it.
                            commonjs.Cysl = YssStd.GetGuiFanGcl(curGc, newGcl, parentZhys.Cgdw);
                            // A zero Zhxs would divide by zero, so Sl then equals Cysl. Otherwise,
                            // for example, Cysl 20 with Zhxs 4 gives Sl 5.
                            if (parentZhys.Zhxs == decimal.Zero)
                            {
                                commonjs.Sl = commonjs.Cysl;
                            }
                            else
                            {
                                commonjs.Sl = (commonjs.Cysl / parentZhys.Zhxs).Round(pointcnt);
                            }
                            commonjs.Jss = commonjs.Cysl.ToString("G0");
                            GlobalData.ChangeFactory.OnChanging(curGc, parentZhys, $"{parentZhys.GetJsshPropertyName(curGc, "")}.Sl", oldjssl, commonjs.Sl);
                            GlobalData.ChangeFactory.OnChanging(curGc, parentZhys, $"{parentZhys.GetJsshPropertyName(curGc, "")}.Cysl", oldjscysl, commonjs.Cysl);
                            GlobalData.ChangeFactory.OnChanging(curGc, parentZhys, $"{parentZhys.GetJsshPropertyName(curGc, "")}.Jss", oldjss, commonjs.Jss);
                        }
                    }
                }
            }

            // Runs once for every node visited, including each category after its children have
            // been handled.
            this.UpdateAfterEditJsSl(curGc, selZhys);
        }

        [Obsolete("作废了，先不删除，量差设置移到了jscommon里面")]
        private void UpdateRelateFieldByEditJsSl(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys)
        {
            //关联属性刷新
            var currentModel = selZhys.GetJsshCommon(curGc);
            string propertyPath = $"ExpandModel[ZhysJsExpand].DataDictionary[Js].";
            var oldlc = currentModel.Lc;
            var oldlcbl = currentModel.Lcbl;
            // Lc is the difference between the settled and the budgeted quantity, and Lcbl is that
            // difference as a percentage.
            currentModel.Lc = currentModel.Sl - selZhys.Yssl;

            // A zero Yssl would divide by zero, so the percentage becomes 0. Example: Sl 110 and
            // Yssl 100 give Lc 10 and Lcbl 0.1 × 100 = 10.
            if (selZhys.Yssl == decimal.Zero)
                currentModel.Lcbl = decimal.Zero;
            else
                currentModel.Lcbl = (currentModel.Lc / selZhys.Yssl).Round(4) * 100;

            GlobalData.ChangeFactory.OnChanging(curGc, selZhys, propertyPath + @"Lc", oldlc, currentModel.Lc);
            GlobalData.ChangeFactory.OnChanging(curGc, selZhys, propertyPath + @"Lcbl", oldlcbl, currentModel.Lcbl);
        }

        private void UpdateFqGclMxForEditJsSl(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys item)
        {
            // Only category items in the 量差 mode that have at least one nonzero stage ratio are
            // redistributed.
            if (item.ZhysLb != (byte)EnumZhysCbLb.分类)
                return;
            //修改计算数量为找每日分期量的最大值
            if (item.GetJsshCommon(curGc).Fqfs != (byte)DictList_Fqfs.量差)
                return;
            var lstfq = item.GetJsshCommon(curGc).LstFqGcl;

            // This guard ensures that a nonzero maximum exists, so lastJl below cannot be null.
            if (lstfq == null || !lstfq.Any(o => o.FqBl != decimal.Zero))
                return;
            var maxbl = lstfq.Where(o => o.FqBl != decimal.Zero).Max(o => o.FqBl);
            // If ratios tie, the first row with the maximum takes the remainder.
            ZhysFqGclJsCommon lastJl = lstfq.FirstOrDefault(o => o.FqBl == maxbl);

            string path = "ExpandModel[ZhysJsExpand].DataDictionary[Js].LstFqGcl[{0}].FqResult";
            decimal oldcysl = decimal.Zero;
            decimal oldlastcysl = decimal.Zero;

            //重新计算非最大比率的
            foreach (var jzl in lstfq)
            {
                // Rows are matched by Fq, so any other row sharing lastJl's Fq is skipped as well
                // and keeps its old FqResult.
                if (jzl.Fq == lastJl?.Fq)
                    continue;
                oldlastcysl = jzl.FqResult;
                // FqBl is a percentage; rows with a zero ratio get 0. Example: Sl 100 with ratios
                // 30 and 20 gives 30 and 20, so oldcysl ends at 50.
                jzl.FqResult = item.GetJsshCommon(curGc).Sl * (jzl.FqBl / 100);
                oldcysl += jzl.FqResult;
                // The path's index comes from IndexOf, so it names the row's position in LstFqGcl.
                GlobalData.ChangeFactory.OnChanging(curGc, item, string.Format(path, lstfq.IndexOf(jzl)), oldlastcysl, jzl.FqResult);
            }

            oldlastcysl = lastJl.FqResult;

            // The largest row takes Sl minus the others' total, so the results add up exactly to
            // Sl whatever rounding the other rows carry; in the example it gets 100 − 50 = 50.
            lastJl.FqResult = item.GetJsshCommon(curGc).Sl - oldcysl;

            GlobalData.ChangeFactory.OnChanging(curGc, item, string.Format(path, lstfq.IndexOf(lastJl)), oldlastcysl, lastJl.FqResult);
        }

        /// <summary>
        /// Does the same redistribution as UpdateFqGclMxForEditJsSl, but on the Sh data cast to
        /// ZhysJsCommon and reported under the ZhysShExpand path.
        /// </summary>
        private void UpdateFqGclMxForEditShSl(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys item)
        {
            if (item.ZhysLb != (byte)EnumZhysCbLb.分类)
                return;
            //修改送审数量为最大值
            if (((ZhysJsCommon)item.GetShCommon(false)).Fqfs != (byte)DictList_Fqfs.量差)
                return;
            var lstfq = ((ZhysJsCommon)item.GetShCommon(false)).LstFqGcl;

            if (lstfq == null || !lstfq.Any(o => o.FqBl != decimal.Zero))
                return;
            var maxbl = lstfq.Where(o => o.FqBl != decimal.Zero).Max(o => o.FqBl);
            ZhysFqGclJsCommon lastJl = lstfq.FirstOrDefault(o => o.FqBl == maxbl);

            string path = "ExpandModel[ZhysShExpand].DataDictionary[Sh].LstFqGcl[{0}].FqResult";
            decimal oldcysl = decimal.Zero;
            decimal oldlastcysl = decimal.Zero;

            //重新计算非最大比率的
            foreach (var jzl in lstfq)
            {
                if (jzl.Fq == lastJl?.Fq)
                    continue;
                oldlastcysl = jzl.FqResult;
                jzl.FqResult = ((ZhysJsCommon)item.GetShCommon(false)).Sl * (jzl.FqBl / 100);
                oldcysl += jzl.FqResult;
                GlobalData.ChangeFactory.OnChanging(curGc, item, string.Format(path, lstfq.IndexOf(jzl)), oldlastcysl, jzl.FqResult);
            }

            oldlastcysl = lastJl.FqResult;

            lastJl.FqResult = ((ZhysJsCommon)item.GetShCommon(false)).Sl - oldcysl;

            GlobalData.ChangeFactory.OnChanging(curGc, item, string.Format(path, lstfq.IndexOf(lastJl)), oldlastcysl, lastJl.FqResult);
        }

        /// <summary>
        /// 获得需要处理清单
        /// </summary>
        /// <returns></returns>
        private List<ZaoJia_GC_Zhys> GetNeedDealQdListForFq(ZaoJia_GcBase curGc)
        {
            // Returns the non-deleted category and sub-item entries from the type-3 item list for
            // curGc's project.
            return YssStd.GetYssItems(curGc.GcGuid, 3).Where(o => (o.ZhysLb == (byte)EnumZhysCbLb.分类 || o.ZhysLb == (byte)EnumZhysCbLb.子项) && !o.IsDel).ToList();
        }

        /// <summary>
        /// Answers only for Js projects and returns null otherwise. The result is also null for an
        /// unknown dataType, a project GUID missing from ZaoJiaData, or a T that does not fit the
        /// built list, because "as" yields null.
        /// </summary>
        public IList<T> GetListByData<T>(ZaoJia_GcBase Curgc, string gcGuid, string dataType, int index = 0, int count = -1, int parentKey = -1)
        {
            if (Curgc.IsJs())
            {
                switch (dataType)
                {
                    case "CanDealGc":
                        if (GlobalZaoJia.ZaoJiaData.ContainsKey(gcGuid))
                        {
                            GlobalZaoJia EPG = GlobalZaoJia.ZaoJiaData[gcGuid];
                            List<ZaoJia_GcBase> tempZaoJiaTree = new List<ZaoJia_GcBase>();
                            var tempData = EPG.LstXmTree;
                            // count −1 means up to the end. Paging runs over raw positions, so
                            // index 2 with count 3 scans positions 2 to 4. Out-of-range positions
                            // and IsHt entries are dropped, so fewer than count items may come
                            // back.
                            int end = count == -1 ? tempData.Count : index + count;
                            for (int i = index; i < end; i++)
                            {
                                if (i >= 0 && i < tempData.Count && !tempData[i].IsHt())
                                {
                                    tempZaoJiaTree.Add(tempData[i]);
                                }
                            }
                            return tempZaoJiaTree as IList<T>;
                        }
                        break;
                    case "zhys":
                        // "zhys" and "csxm" both ask CommonStd for ZaoJia_GC_Zhys items and differ
                        // only in the EpDataType requested.
                        return this.CommonStd.GetSubData<ZaoJia_GC_Zhys>(gcGuid, EpDataType.ZaoJia_GC_Zhys, index, count) as IList<T>;
                    case "csxm":
                        return this.CommonStd.GetSubData<ZaoJia_GC_Zhys>(gcGuid, EpDataType.ZaoJia_GC_Csxm, index, count) as IList<T>;
                }
            }
            return null;
        }

        public ReturnInfo Fun(ZaoJia_GcBase Curgc, string gcGuid, string functionName, params object[] param)
        {
            // Only Js projects are handled, and only one call runs at a time: a call made while
            // isRunning is set gets null.
            ReturnInfo info = new ReturnInfo(1);
            if (Curgc.IsJs())
            {
                try
                {
                    if (isRunning)
                        return null;
                    isRunning = true;
                    // An unknown functionName does nothing but still returns status 1. A failing
                    // cast of param or a failing delete is caught and yields null.
                    switch (functionName)
                    {
                        case "PlDeleteIsDel"://批量删除是否删除
                            this.PlDeleteDelHtw(gcGuid, (bool)param[0]);
                            break;

                        case "PlDeleteGclZero"://批量删除数量为0的
                            this.PlDeleteGclZeroHtw(gcGuid, (bool)param[0], (byte)param[1], (bool)param[2]);
                            break;

                        case "PlDeleteJsGc"://批量删除计算工程的
                            this.PlDeleteJsGcHtw(gcGuid, (bool)param[0], (bool)param[1]);
                            break;
                    }

                    isRunning = false;
                    info.Statu = 1;
                    return info;
                }
                catch
                {
                    return null;
                }
                finally
                {
                    // Clears isRunning on every exit from the try block so that later calls are
                    // not blocked.
                    isRunning = false;
                }
            }
            return null;
        }

        public IList<ZaoJia_GC_Zhys> FilterOtherAzfy(IList<ZaoJia_GC_Zhys> lstZhy, ZaoJia_GcBase gc)
        {
            // Items from projects that are neither Js nor OnlyJssh are returned as the same list,
            // unfiltered.
            if (!gc.IsJs() && !gc.IsOnlyJssh())
                return lstZhy;

            // An item is kept when any item in its Descendants(true) set is a sub-item whose Jssh
            // expand data has IsHtn false, so a category with no such sub-item is dropped.
            return lstZhy.Where(o => o.Descendants<ZaoJia_GC_Zhys>(true).Any(p =>
            {
                if (p is ZaoJia_GC_Zhys zs && zs.ZhysLb == (byte)EnumZhysCbLb.子项)
                    return !zs.GetJsshExpand(gc).IsHtn;
                return false;
            })).ToList();
        }
    }
}
