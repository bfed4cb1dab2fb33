using Alvorio.NetCore.Factory;
using static Alvorio.NetCore.Factory.GlobalData;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Interfaces;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Core;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;
using System;
using System.Collections.Generic;
using System.Linq;
using ViewFunctions = Alvorio.ZaoJia.NetCore.ControlFunctions.ViewFunctions;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc
{
    public partial class JsshGc : IJsshGc, IGcStateFun, IMethodCallbackRefresh
    {
        /// <summary>
        /// 将mode=2的空白数据加到where后的prec记录里
        /// </summary>
        /// <param name="currentGc"></param>
        /// <param name="selZhys"></param>
        /// <param name="cslb"></param>
        /// <param name="lstZhys"></param>
        /// <returns></returns>
        public ZaoJia_GC_Zhys AddBlankToWhere_Sp(ZaoJia_GcBase currentGc, ZaoJia_GC_Zhys selZhys, byte cslb,
            ListEx<ZaoJia_GC_Zhys> lstZhys)
        {
            // The using declaration keeps the project's property-inject configuration active until
            // the method returns, so the delegated call below runs with it in place.
            using var usingPropertyInjectConfig =
                PropertyInjectHelpers.UsingPropertyInjectConfig(currentGc,
                    currentGc.GetPropertyConfig()); //预算书参数一定不为null

            // Only the inject scope is added here; the blank-row placement itself is done by
            // YssStd.AddBlankToWhere_Sp with the same arguments.
            return YssStd.AddBlankToWhere_Sp(currentGc, selZhys,
                cslb, lstZhys);
        }

        /// <summary>
        /// 调差保存时不能只保存显示的数据需要将包含调差细目一层的原、概数据找出按照 计算公式*当前细目的预算数量 算出细目调差，然后在源目数据上执行调差，最后进行回填显示结算数据
        /// </summary>
        /// <param name="lstYbsj">显示的数据</param>
        /// <returns></returns>
        public virtual ObservableCollectionEx<YbsjModel> LoadLstYbsj(ObservableCollectionEx<YbsjModel> lstYbsj)
        {
            //最终返回值
            var retList = new ObservableCollectionEx<YbsjModel>();
            // Each row is changed in place and then added to a new collection, so the result holds
            // the same row objects, in the same order, as the input.
            foreach (var yb in lstYbsj)
            {
                // Level-4 rows take their quantity from the parent row: the parent's settlement
                // quantity times this row's budget quantity. For example, a parent Sl of 2.5 and a
                // Yssl of 0.4 give 1.0. Only Sl is set for these rows; Dj and Hj keep whatever
                // they held. The parent is cast with as, so a level-4 row needs a YbsjModel
                // parent.
                if (yb.Level == 4)
                {
                    //VT转换
                    var sl = ((yb.Parent as YbsjModel).BaseData).GetJsCommon().Sl * yb.BaseData.Yssl;
                    // A zero product stays exactly 0; any other value is rounded to 6 decimal
                    // places.
                    yb.Sl = sl == 0 ? 0 : MathExtension.Round(sl, 6);
                }
                else
                {
                    // Rows of the Adjust kind take quantity, unit price and total from the base
                    // data's own getters. Every other row that is not level 4 copies them from its
                    // settlement common block.
                    if (yb.BaseData.ZhysLb == (byte)ZhysLx.Adjust)
                    {
                        yb.Sl = yb.BaseData.GetYssl();
                        yb.Dj = yb.BaseData.GetZhdj();
                        yb.Hj = yb.BaseData.GetZhhj();
                    }
                    else
                    {
                        yb.Sl = yb.BaseData.GetJsCommon().Sl;
                        yb.Dj = yb.BaseData.GetJsCommon().Dj;
                        yb.Hj = yb.BaseData.GetJsCommon().Hj;
                    }
                }

                retList.Add(yb);
            }

            return retList;
        }

        /// <summary>
        /// Keeps every item whose Id equals Glid. Settlement items pass only when their quantity in
        /// gc is above zero; non-settlement items pass whatever their quantity.
        /// </summary>
        public List<ZaoJia_GC_Zhys> GetMbgjGlde(ZaoJia_GcBase gc, IList<ZaoJia_GC_Zhys> listZhys, int Glid)
        {
            return listZhys.Where(o =>
                    ((o.IsJsData() && o.GetJsshCommon(gc).Sl > 0) || !o.IsJsData()) && o.Id == Glid)
                .ToList();
        }

        /// <summary>
        /// 过滤出可编辑的工程量绑定细目的数据
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="gclGlList"></param>
        /// <param name="baseDe"></param>
        public List<ZaoJia_GC_GclGl> FilterGclGl(ZaoJia_GcBase gc, ListEx<ZaoJia_GC_GclGl> gclGlList,
            ZaoJia_GC_Zhys baseDe)
        {
            // The lookup list comes from the shared YssFunctions_STD instance for this project.
            // Each binding's GldeId is matched against it by Id.
            YssFunctions_STD Ys_Std = YssFunctions_STD.GetInstance();
            var LstZhys = Ys_Std.GetYssItems(gc.GcGuid, 3);
            // A binding is kept when its BaseId equals baseDe.Id and its linked item's edit flag
            // is not ReadOnly. When no item matches GldeId, GetShEditFlag receives null.
            return gclGlList.FindAll(o => o.BaseId == baseDe.Id &&
                                          (GetShEditFlag(gc, LstZhys.FirstOrDefault(p => p.Id == o.GldeId)) != GcEditFlagType.ReadOnly));
        }

        /// <summary>
        /// 计算分期结果
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="zhys"></param>
        public virtual void SetDeSlForFqGcl(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, int ws)
        {
            // Any exception is logged and swallowed, so a failure partway through can leave some
            // periods updated and others not.
            try
            {
                // Work is done only for phased-settlement projects, for items whose ZhysLb is 0
                // and whose own period list is not empty.
                if (gc != null && gc.IsJsfq())
                {
                    if (zhys?.ZhysLb == 0)
                    {
                        //JsCommon
                        var ownCommon = zhys.GetJsshCommon(gc);
                        var fqList = ownCommon?.LstFqGcl;
                        if (fqList?.Count>0)
                        {
                            //父级
                            var parentZhys = zhys.Parent as ZaoJia_GC_Zhys;
                            if (parentZhys != null)
                            {
                                var zhysCommon = parentZhys.GetJsshCommon(gc);
                                // The parent must have exactly as many periods as the item,
                                // because the proportional branch below indexes both lists by the
                                // same position.
                                if(zhysCommon!=null && zhysCommon?.LstFqGcl?.Count== fqList?.Count)
                                {
                                    // With an active period inject, only the one period named by
                                    // the inject is rewritten. Without one, every period is
                                    // derived from the parent's periods.
                                    if (zhys.GetPropertyInject() is IZhysPropertyInject propertyInject &&
                                        propertyInject.IsFqInject())
                                    {
                                        // In single-period mode only linked (IsGlde) items are
                                        // updated. The proportional branch skips linked items, so
                                        // each item takes just one of the two paths.
                                        if (!zhys.IsGlde(gc))
                                        {
                                            return;
                                        }
                                        else
                                        {
                                            // The period number is read from the settlement or the
                                            // audit inject type, depending on the project. A
                                            // missing inject or Fq becomes -1, which skips the
                                            // update.
                                            int? fqValue = gc.IsJs()
                                                ? (zhys.GetPropertyInject() as JsZhysFqPropertyInject)?.Fq
                                                : (zhys.GetPropertyInject() as ShZhysFqPropertyInject)?.Fq;
                                            var fqIndex = fqValue ?? -1;
                                            if (fqIndex >= 0)
                                            {
                                                decimal oldValue;
                                                var outZhysFq = fqList.FirstOrDefault(o => o.Fq == fqIndex);
                                                if (outZhysFq != null)
                                                {
                                                    oldValue = outZhysFq.FqResult;
                                                    // The new result is the item's own settlement Sl
                                                    // when IsFqSameZhys holds; otherwise it is the
                                                    // budget quantity rounded to ws decimals.
                                                    var newResult =
                                                        zhys.IsFqSameZhys(gc) ? ownCommon.Sl : zhys.Yssl.Round(ws);
                                                    outZhysFq.FqResult = newResult;
                                                    // ChangeFactory.OnChanging receives the old and new
                                                    // values under the property path for this exact
                                                    // period entry. The percentage below is reported the
                                                    // same way.
                                                    ChangeFactory.OnChanging(gc, zhys,
                                                        zhys.GetJsshFqPropertyName(gc, outZhysFq,
                                                            nameof(outZhysFq.FqResult)), oldValue, outZhysFq.FqResult);

                                                    var oldBl = outZhysFq.FqBl;
                                                    // The percentage is the share of the item's total
                                                    // quantity, or 0 when that total is 0. For example,
                                                    // a result of 30 against an Sl of 120 gives 25.
                                                    outZhysFq.FqBl = (ownCommon.Sl == 0
                                                                         ? 0
                                                                         : (outZhysFq.FqResult / ownCommon.Sl)) * 100;
                                                    ChangeFactory.OnChanging(gc, zhys,
                                                        zhys.GetJsshFqPropertyName(gc, outZhysFq,
                                                            nameof(outZhysFq.FqBl)), oldBl, outZhysFq.FqBl);
                                                }
                                             
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (zhys.IsGlde(gc))
                                        {
                                            return;
                                        }

                                        // Holds the running sum of the percentages of every period
                                        // except the last.
                                        decimal sumBl = 0;
                                        for (int i = 0; i < fqList.Count; i++)
                                        {
                                            var outZhysFq = fqList[i];
                                            var oldValue = outZhysFq.FqResult;
                                            // Each period's result is the parent's result for the
                                            // same period scaled by zhys.Hl and rounded to ws. For
                                            // example, a parent result of 40 with an Hl of 0.5
                                            // gives 20.
                                            outZhysFq.FqResult =
                                                (zhysCommon.LstFqGcl[i].FqResult * zhys.Hl).Round(ws);
                                            ChangeFactory.OnChanging(gc, zhys,
                                                zhys.GetJsshFqPropertyName(gc, outZhysFq,
                                                    nameof(outZhysFq.FqResult)), oldValue, outZhysFq.FqResult);

                                            var oldBl = outZhysFq.FqBl;
                                            // The last period gets 100 minus the earlier
                                            // percentages, so the total is exactly 100 despite
                                            // rounding. For example, 33.33 and 33.33 leave 33.34.
                                            // When the total quantity is 0, the earlier periods
                                            // are 0 and the last one gets 100.
                                            if (i == fqList.Count - 1)
                                            {
                                                outZhysFq.FqBl = 100 - sumBl;
                                            }
                                            else
                                            {
                                                outZhysFq.FqBl = (ownCommon.Sl == 0
                                                                      ? 0
                                                                      : (outZhysFq.FqResult / ownCommon.Sl)) * 100;
                                                sumBl += outZhysFq.FqBl;
                                            }
                                            ChangeFactory.OnChanging(gc, zhys,
                                                zhys.GetJsshFqPropertyName(gc, outZhysFq,
                                                    nameof(outZhysFq.FqBl)), oldBl, outZhysFq.FqBl);
                                        }
                                    }
                                }                                
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is only logged; callers get no signal that the update stopped.
                EpLog.Error("SetDeSlForFqGcl", nameof(SetDeSlForFqGcl), ex);
            }
        }

        public virtual void InsertCgJxDwgj(ZaoJia_GC_Zhys mainDe, ZaoJia_De_Dwgj dwgj, int insertMode,
            ZaoJia_GC_Zhys zhysForInsert, ref ZaoJia_GC_Zhys blankDe, ZaoJia_GcBase CurrentGc,
            DictionaryEx<int, ListEx<ZaoJia_GC_Dezc>> DicDezc, int nStart)
        {
            using var usingPropertyInjectConfig =
                PropertyInjectHelpers.UsingPropertyInjectConfig(CurrentGc,
                    CurrentGc.GetPropertyConfig()); //预算书参数一定不为null

            // blankDe is passed by ref, so a blank row the view assigns reaches the caller.
            ViewFunctions.YssView.GetInstance()
                .InsertCgJxDwgj(mainDe, dwgj, insertMode, zhysForInsert, ref blankDe, CurrentGc, DicDezc, nStart);
        }


        public virtual bool Deal2014QzsbAzfy(string gcGuid, ListEx<ZaoJia_GC_Zhys> lstMatchZhys, ZaoJia_De_Azfy azfy_gc,object wz, bool Isfenbu)
        {
            // The project is looked up by guid first so its property configuration can open the
            // inject scope before delegating.
            var gc = ComStd.Gc(gcGuid);

            using var usingPropertyInjectConfig =
                PropertyInjectHelpers.UsingPropertyInjectConfig(gc, gc.GetPropertyConfig());
       return ViewFunctions.YssView.GetInstance().Deal2014QzsbAzfy( gcGuid,  lstMatchZhys,  azfy_gc, wz,  Isfenbu);
        }


        public virtual ZaoJia_GC_Zhys DeleteYss(string gcGuid, List<ZaoJia_GC_Zhys> lstDeleteItems,
            bool isDelChild = true, bool isNeedCheckDelete = false)
        {
            // Deletion, and the optional removal of children and pre-delete check, are all left to
            // YssStd.DeleteYss.
            return YssStd.DeleteYss(gcGuid, lstDeleteItems, isDelChild, isNeedCheckDelete);
        }


        /// <summary>
        /// 结算书中有引入过来数据，需要取材料功能对材料重新取数
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="zhys"></param>
        /// <returns></returns>
        public virtual bool DealCgJxSameZhys(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
        {
            // Returns true without doing anything; derived classes can override it.
            return true;
        }

        public void DeleteDezc(string gcGuid, ZaoJia_GC_Zhys selZhys, int[] dezcIdList,
            out List<ZaoJia_GC_Dezc> realDeleteList)
        {
            var gc = ComStd.Gc(gcGuid);
            var funGc = CommonStd.GetGcFunctions(gcGuid);
            var deFn = funGc.Dezc;

            // In audit (IsSh) projects, a material that still holds data is not removed. Its
            // quantity is edited through IJsshFz with 0m as the last argument, and only entries
            // whose data is empty are deleted one by one. Other projects delete all requested ids
            // in a single call.
            if (gc.IsSh())
            {
                var changeClf = SingletonHelper.GetSingle<IJsshFz>();
                var zhysZc = selZhys.GetShCommon();
                // The out list is assigned before the early return, so a selection without
                // materials yields an empty list.
                realDeleteList = new List<ZaoJia_GC_Dezc>();
                var listDezcRcj = funGc.Dezc.GetDezcAndRcjList(selZhys.Id, out var lstDezc, true);
                if (lstDezc == null)
                {
                    return;
                }

                // ToList takes a snapshot of the matches before any deletion changes the source
                // list.
                foreach (var dezc in lstDezc.Where(o => dezcIdList.Contains(o.Id)).ToList())
                {
                    if (!dezc.GetSsCommon().CheckIsEmptyData())
                    {
                        // Pairs the material with its resource entry whose type passes
                        // IsLx_Clf_Zcl_Sb_Wjcl.
                        var dezcRcj =
                            listDezcRcj.FirstOrDefault(o => o.Item1 == dezc && o.Item2.IsLx_Clf_Zcl_Sb_Wjcl());

                        changeClf.EditDezcSdSl(gc, zhysZc.Sl, dezc, dezcRcj.Item2, dezc.GetShCommon().Sl,0m);
                    }
                    else
                    {
                        deFn.DeleteList(selZhys.Id, new[] { dezc.Id }, out var deletedItems);
                        if (deletedItems != null)
                        {
                            // Only entries that deleted individually are collected; edited entries
                            // never appear in the out list.
                            realDeleteList.AddRange(deletedItems);
                        }
                    }
                }
            }
            else
            {
                deFn.DeleteList(selZhys.Id, dezcIdList, out realDeleteList);
            }

        }

        /// <summary>
        /// 汇总清单工程量
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="dinge"></param>
        public virtual void HuiZongQdGcl(ZaoJia_GcBase gc,ZaoJia_GC_Zhys dinge,decimal sl = 0)
        {
            // The shared aggregation runs first. After it, the period result of the bill item that
            // owns dinge is brought in line.
            YssStd.HuiZongQdGclCommon(gc, dinge, sl);
            var belongZhys = dinge.GetBelongQd();
            if (belongZhys != null)
            {
                // This step runs only when the owning item carries a settlement period inject. The
                // period entry is picked by that inject's Fq.
                if (belongZhys.GetPropertyInject() is JsZhysFqPropertyInject propertyInject)
                {
                    var outZhysFq = belongZhys.GetJsCommon().LstFqGcl?.FirstOrDefault(o => o.Fq == propertyInject.Fq);
                    if (outZhysFq != null)
                    {
                        // The {0} placeholder is replaced by the entry's index in LstFqGcl, so the
                        // change record points at the exact period.
                        var tagertProperty = "ExpandModel[ZhysJsExpand].DataDictionary[Js].LstFqGcl[{0}].FqResult";
                        var oldValue = outZhysFq.FqResult;
                        
                        //特殊数据
                        if (belongZhys.GetJsExpand().IsSpecial)
                        {
                            // Only special items get FqResult set to their budget quantity. For
                            // the others, the value read after HuiZongQdGclCommon is compared with
                            // itself, so no change is reported.
                            outZhysFq.FqResult = belongZhys.Yssl;
                        }
                        // A change is reported only when the period result actually differs from
                        // its old value.
                        if (belongZhys.GetJsCommon()?.LstFqGcl?.Count > 0 && oldValue != outZhysFq.FqResult)
                        {
                            ChangeFactory.OnChanging(gc, belongZhys,
                                string.Format(tagertProperty, belongZhys.GetJsCommon().LstFqGcl?.IndexOf(outZhysFq) ?? 0), oldValue,
                                outZhysFq.FqResult);
                        }
                    }
                }
            }

        }

        public virtual bool IsJsData(ZaoJia_GC_Zhys zhys)
        {
            // A null item, or one without a settlement extension, counts as not settlement data.
            return zhys?.GetJsExpand()?.IsHtn ?? false;
        }

        /// <summary>
        /// Each read of the property creates a new list of the eleven condition keys and stores it
        /// in _listExtendConditio before returning it.
        /// </summary>
        public virtual List<string> ListExtendCondition =>
            _listExtendConditio = new List<string>()
                {"SSTXTZHHJ", "SSTXTZHDJ", "SSTXTSL", "SHTXTZHHJ", "SHTXTZHDJ", "SHTXTSL", "DIFFTXTZJJE", "DIFFTXTZJBL", "DIFFTXTLCBL", "DIFFTXTGCLC", "DIFFTXTDWJC"};


    }
}
