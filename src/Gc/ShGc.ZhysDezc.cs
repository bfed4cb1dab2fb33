/*
 * Supplies the quantity, total, comparison and read-only rules that the `ShGc` partial class plugs
 * into the `JsshGc` hooks it overrides, and it is registered under both `IGcStateFun` and
 * `IShFun`. Most methods read or write the per-item data returned by `GetShCommon` and
 * `GetShExpand`, and some report edits through `GlobalData.ChangeFactory.OnChanging` with the old
 * and new values. Resource items are matched across the project's `gc` list, and a match's entry
 * is copied into the current `gc`'s dictionary slot. Read-only and tab checks depend on `IsHt` and
 * on `DbShState`.
 */
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers;
using Alvorio.ZaoJia.NetCore.CommonAPI;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Interfaces;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Core.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models_View.Dezc;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.PropertyInject;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc
{
    [ServiceImplAttr(typeof(IGcStateFun), 2, false)]
    [ServiceImplAttr(typeof(IShFun), 2, false, false)]
    public partial class ShGc : JsshGc, IShFun
    {
        public override bool DealCgJxSameZhys(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
        {
            try
            {
                // A null argument returns at once, before the property-inject configuration is
                // touched.
                if (gc == null || zhys == null)
                {
                    return false;
                }

                var defaultProperty = gc.GetDefaultPropertyConfig();
                // Every property-change object created inside the `using` scope below becomes a
                // `ZhysPropertyInjectCore` bound to this `gc` and to the item's Sh common data, so
                // the assignments further down go through it.
                defaultProperty.CreateZhysPropertyChangeFunc = (o) => new ZhysPropertyInjectCore(gc, o, o.GetShCommon(), true);

                using (gc.UsingPropertyInjectConfig(defaultProperty))
                {
                    // 处理暂估与采购时 清单同步数量时将其他类型修改暂估却不改数量问题
                    if (zhys.Yssl != 1 && ((zhys.Dw?.IndexOf("%") ?? -1) != -1 || zhys.Dw == "项" || zhys.Dw == "元"))
                    {
                        // The old values are kept so that each notification below carries both the
                        // old and the new value. For example, `Yssl` 3 with `Dw` "元" becomes `Q`
                        // "1", `Yssl` 1 and `Cysl` 1, and three notifications are sent.
                        var oriQ = zhys.Q;
                        var oriYssl = zhys.Yssl;
                        var oriCysl = zhys.Cysl;
                        
                        zhys.Q = "1";
                        zhys.Yssl = 1;
                        zhys.Cysl = 1;
                        
                        GlobalData.ChangeFactory.OnChanging(gc, zhys, nameof(zhys.Q), oriQ, zhys.Q);
                        GlobalData.ChangeFactory.OnChanging(gc, zhys, nameof(zhys.Yssl), oriYssl, zhys.Yssl);
                        GlobalData.ChangeFactory.OnChanging(gc, zhys, nameof(zhys.Cysl), oriCysl, zhys.Cysl);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed. Whatever happens, the method returns false.
                EpLog.Error(nameof(DealCgJxSameZhys), nameof(DealCgJxSameZhys), ex);
            }

            return false;
        }
        public override string MsgContentForDeleteQd(ZaoJia_GcBase curGc)
        {
            // The same prompt text is returned for every `curGc`.
            return "是否删除清单和下级定额\\YesNo";
        }

        public override void HuiZongQdGcl(ZaoJia_GcBase gc, ZaoJia_GC_Zhys dinge, decimal sl = 0)
        {
            // The shared summary runs first, and the code below only adjusts the result for the
            // list item that owns this `dinge`.
            YssStd.HuiZongQdGclCommon(gc, dinge, sl);
            var qdzhys = dinge.GetBelongQd();
            if (qdzhys != null)
            {
                var qdProp = qdzhys.GetPropertyInject();
                // Only a list item whose inject object is `ShZhysFqPropertyInject` continues, and
                // that object's `Fq` picks the matching `LstFqGcl` entry.
                if(qdProp is ShZhysFqPropertyInject qdFqpi)
                {
                    var fq = qdzhys.GetShCommon().LstFqGcl?.FirstOrDefault(o => o.Fq == qdFqpi.Fq);
                    if (fq != null)
                    {
                        // The placeholder takes the entry's index in `LstFqGcl`, so the change
                        // record points at that exact `FqResult`.
                        var keyPath = @"ExpandModel[ZhysShExpand].DataDictionary[Sh].LstFqGcl[{0}].FqResult";
                        // 处理特殊定额
                        var old = fq.FqResult;
                        // For a special item, `FqResult` is replaced by the item's own `Yssl`.
                        if (qdzhys.GetShExpand().IsSpecial)
                        {
                            fq.FqResult = qdzhys.Yssl;
                        }

                        // A notification is sent only when the value really changed, so unchanged
                        // results add no change records.
                        if (qdzhys.GetShCommon()?.LstFqGcl?.Count > 0 && old != fq.FqResult)
                        {
                            GlobalData.ChangeFactory.OnChanging(gc, qdzhys, string.Format(keyPath, qdzhys.GetShCommon()?.LstFqGcl?.IndexOf(fq) ?? 0), old, fq.FqResult);
                        }
                    }
                }
            }
        }

        public override bool IsJsData(ZaoJia_GC_Zhys zhys)
        {
            return zhys?.GetShExpand()?.IsJsData ?? false;
        }

        public override void UpdateCsxmFl(ZaoJia_GC_Zhys zhys, decimal fl)
        {
            zhys.GetShCommon().Fl = fl;
        }

        public override void UpdateCsxmJsjc(ZaoJia_GC_Zhys zhys, string jsjc)
        {
            zhys.GetShCommon().Jsjc = jsjc;
        }

        public override decimal GetZhysFl(ZaoJia_GC_Zhys zhys)
        {
            return zhys?.GetShCommon()?.Fl ?? 0;
        }

        public override int GetJssBackUpCount(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
        {
            if (zhys == null)
            {
                return 0;
            }

            var gclJssBackup = zhys.GetSsBackup().GclJssList;
            // The count starts at 2. A null list gives 2, and a list of 3 gives 5.
            return gclJssBackup == null ? 2 : gclJssBackup.Count + 2;
        }
        public override ZaoJia_GC_Zhys getDezcZhys(ZaoJia_GC_Zhys zhys)
        {
            // A missing Sh common object gives a null `editflag`, which fails the comparison, so
            // the original item is returned.
            int? editflag = zhys.GetShCommon(false)?.EditFlag;
            if (editflag == (int)eEditFlag.修改清单定额)
            {
                // 清空人材机带入的费用
                var curdezc = IOFunctions.GetInstance().DeepCopyWithSerialize(zhys);
                // The serialized copy is linked back to the original parent and children, so it
                // sits in the same tree. The cost fields are then zeroed on the copy only, and the
                // original keeps its values.
                curdezc.Children = zhys.Children;
                curdezc.Parent = zhys.Parent;
                curdezc.Rgjj = 0;
                curdezc.Rgf = 0;
                curdezc.Fcjj = 0;
                curdezc.Zcjj = 0;
                curdezc.Sbjj = 0;
                curdezc.Clf = 0;
                curdezc.Jxjj = 0;
                curdezc.Jxf = 0;
                return curdezc;
            }
            return zhys;
        }
        public override ZaoJia_GC_Dezc_View CreateDezc(ZaoJia_GcBase gc, ZaoJia_GC_Dezc baseData, ZaoJia_Rcj baseDataRcj, ZaoJia_GC_Zhys zhys)
        {
            return new ShDezcView(gc, baseData, baseDataRcj, zhys);
        }

        public override decimal SumSl(List<ZaoJia_GC_Dezc> dezclist)
        {
            // A null list or null entries add nothing, so an empty input sums to 0.
            decimal Sl = 0;
            dezclist?.ForEach(o =>
            {
                if(o != null)
                {
                    Sl += o.GetShCommon().Sl;
                }
            });
            return Sl;
        }

        public override bool IsDezcReadOnly(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
        {
            // 发包类型的单位工程或者工料机退出型的单位工程，提交项目经理审核之后不允许修改
            return base.IsDezcReadOnly(gc, zhys) || gc.IsHt() || zhys.GetShExpand().DbShState == EnumDbShState.项目经理审核;
        }

        public override bool IsBzhsReadOnly(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
        {
            // This uses the same three conditions as `IsDezcReadOnly`.
            return base.IsBzhsReadOnly(gc, zhys) || gc.IsHt() || zhys.GetShExpand().DbShState == EnumDbShState.项目经理审核;
        }

        public override bool GclJssTabIsEnable(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
        {
            // The tab is disabled only in the review state that also makes the item read-only
            // above.
            return !(zhys.GetShExpand().DbShState == EnumDbShState.项目经理审核);
        }

        public override bool IsEqualRcj(ZaoJia_GcBase gc, ZaoJia_Rcj rcj, byte rcjequalmode, bool isDwGc, ref ZaoJia_Rcj htnRcj)
        {
            if (isDwGc)
            {
                // For a `gc` whose `isDwGc` flag is set, only its own summary list is searched,
                // and any match counts.
                htnRcj = gc.GetJsshDwgcRcjhzMxList().FirstOrDefault(o => o.IsEqual(rcj, rcjequalmode));
                if(htnRcj != null)
                {
                    return true;
                }
            }
            else
            {
                // 是否有合同或者补充合同的人材机 存在 且在此人材机中存在人材机信息(实物工程量人材机)
                foreach (var prjgc in gc.GetProjectGcList().Where(o => o.IsHt()))
                {
                    htnRcj = prjgc.GetJsshDwgcRcjhzMxList().FirstOrDefault(o => o.IsEqual(rcj, rcjequalmode));
                    if (htnRcj != null && htnRcj.GetShCommon().DwgcRcjDictionary.TryGetValue(prjgc.GId, out var htRcj))
                    {
                        htnRcj.GetShCommon().DwgcRcjDictionary[gc.GId] = htRcj.DeepCopyWithSerialize();
                        return true;
                    }
                }
                foreach (var prjgc in gc.GetProjectGcList().Where(o => !o.IsHt()))
                {
                    htnRcj = prjgc.GetJsshDwgcRcjhzMxList().FirstOrDefault(o => o.IsEqual(rcj, rcjequalmode));
                    if (htnRcj != null && htnRcj.GetShCommon().DwgcRcjDictionary.TryGetValue(prjgc.GId, out var htRcj))
                    {
                        htnRcj.GetShCommon().DwgcRcjDictionary[gc.GId] = htRcj.DeepCopyWithSerialize();
                        return true;
                    }
                }
            }
            // If no search succeeds, `htnRcj` still holds the last lookup's result, which may be a
            // match that had no dictionary entry.
            return false;
        }

        public override decimal GetHj(decimal dj, ZaoJia_GC_Dezc dezc, ZaoJia_Rcj rcj, ZaoJia_GC_Zhys zhys, int precision)
        {
            decimal hj = 0;
            //%的类型合计为工料机合计除以序列号工程量
            if ("%".Equals(rcj.Dw))
            {
                // For a percent unit, the total is the Sh quantity divided by `Sjgcl`, using 1
                // when `Sjgcl` is 0. For example, `Sl` 5 gives 2.5 with `Sjgcl` 2 and 5 with
                // `Sjgcl` 0.
                hj = dezc.GetShCommon().Sl / (zhys.GetShCommon().Sjgcl == 0 ? 1 : zhys.GetShCommon().Sjgcl);
            }
            else
            {
                // Any other unit multiplies quantity by unit price, so 2.5 × 40 = 100 before
                // rounding to `precision`.
                hj = dezc.Sl * dj;
            }
            return hj.Round(precision);
        }

        public override ZaoJia_Rcj GetCloneRcj(ZaoJia_GcBase gc, ZaoJia_Rcj rcj, ZaoJia_Rcj cloneRcj)
        {
            // The copy is filled in place, and the same `cloneRcj` instance is returned.
            cloneRcj.CloneRcjDataByGc(gc, cloneRcj, rcj);
            return cloneRcj;
        }

        public override bool IsRcjJsshSame(ZaoJia_GcBase gc, ZaoJia_Rcj rcj, ZaoJia_Rcj cloneRcj)
        {
            try
            {
                // 是否从实物工程量界面分项
                if (rcj.GetShCommon().DwgcRcjDictionary.TryGetValue(gc.GId, out var dwgcRcjJs) && cloneRcj.GetShCommon().DwgcRcjDictionary.TryGetValue(gc.GId, out var cloneDwgcRcjJs))
                {
                    return cloneDwgcRcjJs.IsEquals(dwgcRcjJs);
                }
                else
                {
                    // The Ss dictionaries are compared only when either Sh dictionary lacks an
                    // entry for this `gc`.
                    if (rcj.GetSsCommon().DwgcRcjDictionary.TryGetValue(gc.GId, out var ssRcj) && cloneRcj.GetSsCommon().DwgcRcjDictionary.TryGetValue(gc.GId, out var cloneSsRcj))
                    {
                        return ssRcj.IsEquals(cloneSsRcj);
                    }
                }
            }
            catch { }
            // If neither pair of dictionaries has entries for this `gc`, or any exception is
            // thrown, the result is false.
            return false;
        }
    }
}
