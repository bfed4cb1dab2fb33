/*
 * Recalculates fee-quota rows of a project and manages the Dezc entries linked to them.
 * ReCalFyDe_Cgjx and ReCalFyDe_Azfy share a two-pass shape. The first pass removes deletable Dezc
 * entries from the project's Dezc dictionary for each fee item and records the Ysid_Base of the
 * entries that remain. The second pass walks the targets found by each item's Jqwz position and
 * applies or appends quota data. CanDeleteDezc is the common test used by every removal here.
 * SetDeSl applies a temporary property-inject configuration around a shared quantity setter.
 */
using static Alvorio.NetCore.Factory.GlobalData;
using Alvorio.ZaoJia.NetCore.ControlFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Models;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.ModelExtension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.PropertyInject;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc
{
    public partial class JsshGc : IJsshGc, IGcStateFun, IMethodCallbackRefresh
    {
        #region 计算费用逻辑

        /// <summary>
        /// Returns the fee items that either lost Dezc entries in the first pass or were reached in
        /// the second pass. It returns an empty set when no item maps to a position or when GetCgde
        /// yields null.
        /// </summary>
        public virtual HashSet<ZaoJia_GC_Zhys> ReCalFyDe_Cgjx(ZaoJia_GcBase currentGc, IList<ZaoJia_GC_Zhys> FyDe)
        {
            HashSet<ZaoJia_GC_Zhys> htDealed = new HashSet<ZaoJia_GC_Zhys>();

            // Keyed by item Id; the lists in it are edited in place by RemoveAll below, so
            // removals persist beyond this call.
            DictionaryEx<int, ListEx<ZaoJia_GC_Dezc>> dezcDic = currentGc.GetDezcDic();

            // Item1 of each value is the position string for GetDealFydeByJqwz. Item2 is the
            // category used both to filter targets by YgLb and to index dicDeWg.
            Dictionary<ZaoJia_GC_Zhys, Tuple<string, int>> mapFydeJqwz = CommonStd.GetFyDeDic_CgJx(currentGc, FyDe);

            if (mapFydeJqwz.Count == 0)
            {
                return htDealed;
            }

            string strDekId = CommonFunctions_STD.GetInstance().GetCgjxDekId(currentGc);


            var dicDeWg = GlobalZaoJia.DbEntrance.GetCgde(strDekId);

            // This check comes before the deletion pass, so nothing is removed when no quota data
            // is found.
            if (dicDeWg == null)
            {
                return htDealed;
            }

            // Ids of targets that are already referenced as Ysid_Base by a kept Dezc entry; such
            // targets are skipped in the second pass.
            HashSet<int> htDezcBaseId = new HashSet<int>();

            foreach (ZaoJia_GC_Zhys item in mapFydeJqwz.Keys)
            {

                int deleteCount = 0;
                // lstDezc stays null when the item has no key, and the null-conditional ForEach
                // then does nothing.
                if (dezcDic.TryGetValue(item.Id, out ListEx<ZaoJia_GC_Dezc> lstDezc))
                {
                    // Only entries without HtData are removed. For example, a list of three with
                    // one HtData entry gives deleteCount 2, and the surviving entry's Ysid_Base is
                    // recorded.
                    deleteCount = lstDezc.RemoveAll(o => CanDeleteDezc(o));
                }

                lstDezc?.ForEach(o =>
                {
                    // A zero Ysid_Base means no base link and is not recorded.
                    if (o.Ysid_Base != 0 && !htDezcBaseId.Contains(o.Ysid_Base))
                    {
                        htDezcBaseId.Add(o.Ysid_Base);
                    }
                });


                // An item with deletions stays marked even if the second pass later skips it.
                if (deleteCount > 0 && !htDealed.Contains(item))
                {
                    htDealed.Add(item);
                }


            }

            foreach (KeyValuePair<ZaoJia_GC_Zhys, Tuple<string, int>> item in mapFydeJqwz)
            {

                string strJqwz = item.Value.Item1;
                var curZhys = item.Key;
                int CGLB = item.Value.Item2;
                // Items with Cslb 2 are processed only when their parent is a ZaoJia_GC_Zhys whose
                // JsshCommon has JsType 1. Otherwise they keep only the first-pass deletions.
                if (curZhys.Cslb == 2)
                {
                    var parent = curZhys.Parent as ZaoJia_GC_Zhys;

                    if (parent == null)
                    {
                        continue;
                    }

                    var parentJsshCommon = parent.GetJsshCommon(currentGc);
                    if (parentJsshCommon.JsType != 1)
                    {
                        continue;
                    }
                }

                // Targets must have CgLb 1 and a YgLb equal to this item's category.
                var lstDealedZhys = CommonStd.GetDealFydeByJqwz(strJqwz, curZhys, currentGc).Where(o => o.CgLb == 1 && o.YgLb == CGLB).ToList() ?? new List<ZaoJia_GC_Zhys>();
                foreach (var children in lstDealedZhys)
                {
                    if (htDezcBaseId.Contains(children.Id))
                    {
                        continue;
                    }

                    // Targets in the ShTg state are left untouched.
                    var shState = children.GetShExpand().GetCurrentDbShState();
                    if (shState != EnumDbShState.ShTg)
                    {
                        // The DeID and DekID of the quota entry for this category are handed to
                        // the view for the update.
                        int YgID = dicDeWg[CGLB].DeID;
                        string YgCODE = dicDeWg[CGLB].DekID;
                        ((AbsYssView)ControlFunctions.ViewFunctions.YssView.GetInstance()).DealSameCgjxZhys(currentGc, children, curZhys, YgCODE, YgID);
                    }
                }

                // Added whether or not any target was actually handled.
                htDealed.Add(curZhys);

            }

            return htDealed;
        }

        /// <summary>
        /// Same two-pass shape as ReCalFyDe_Cgjx, but the second pass appends Azfy data. An item is
        /// reported only if it had deletions or at least one append.
        /// </summary>
        public virtual HashSet<ZaoJia_GC_Zhys> ReCalFyDe_Azfy(ZaoJia_GcBase currentGc, IList<ZaoJia_GC_Zhys> FyDe, bool needResetDezc = false)
        {
            HashSet<ZaoJia_GC_Zhys> htDealed = new HashSet<ZaoJia_GC_Zhys>();

            // This set is filled before the deletion pass. Ysid_Base values from lists of
            // IsJqZmFyDe items therefore still exclude targets even if those entries are removed
            // below.
            HashSet<int> ignoreBaseDeId = new HashSet<int>();
            var jqwzzdcs = FyDe?.Where(o => o.IsJqZmFyDe())?.ToList();

            var dezcDic = currentGc.GetDezcDic();

            jqwzzdcs?.ForEach(o =>
            {
                if (dezcDic.TryGetValue(o.Id, out var lstGcDezc))
                {
                    lstGcDezc.ForEach(dezc =>
                    {
                        if (dezc.Ysid_Base != 0 && !ignoreBaseDeId.Contains(dezc.Ysid_Base))
                        {
                            ignoreBaseDeId.Add(dezc.Ysid_Base);
                        }
                    });
                }
            });

            // Each value supplies the Jqwz position and the range rules for JudgeAzfyRange.
            Dictionary<ZaoJia_GC_Zhys, ZaoJia_De_Azfy> mapFydeJqwz = CommonStd.GetFyDeDic_Azfy(currentGc, FyDe);

            if (mapFydeJqwz.Count == 0)
            {
                return htDealed;
            }

            HashSet<int> htDezcBaseId = new HashSet<int>();

            foreach (ZaoJia_GC_Zhys item in mapFydeJqwz.Keys)
            {

                int deleteCount = 0;
                if (dezcDic.TryGetValue(item.Id, out ListEx<ZaoJia_GC_Dezc> lstDezc))
                {
                    deleteCount = lstDezc.RemoveAll(o => CanDeleteDezc(o));
                }

                lstDezc?.ForEach(o =>
                {
                    if (o.Ysid_Base != 0 && !htDezcBaseId.Contains(o.Ysid_Base))
                    {
                        htDezcBaseId.Add(o.Ysid_Base);
                    }
                });


                if (deleteCount > 0 && !htDealed.Contains(item))
                {
                    htDealed.Add(item);
                }


            }

            foreach (KeyValuePair<ZaoJia_GC_Zhys, ZaoJia_De_Azfy> item in mapFydeJqwz)
            {
                int dealCount = 0;
                // With this Jqwz literal, the parent must be a ZaoJia_GC_Zhys with JsType 1, as
                // for Cslb 2 in the Cgjx path.
                if (item.Value.Jqwz == "指定措施")
                {
                    var parent = item.Key.Parent as ZaoJia_GC_Zhys;

                    if (parent == null)
                    {
                        continue;
                    }

                    var parentJsshCommon = parent.GetJsshCommon(currentGc);
                    if (parentJsshCommon.JsType != 1)
                    {
                        continue;
                    }
                }
                // Targets are dropped when their Id is in the ignore set or when CanDealAzfyZhys
                // rejects them.
                var lstZhys = CommonStd.GetDealFydeByJqwz(item.Value.Jqwz, item.Key, currentGc).Where(o => !ignoreBaseDeId.Contains(o.Id) && CommonStd.CanDealAzfyZhys(o)).ToList() ?? new List<ZaoJia_GC_Zhys>();
                foreach (var children in lstZhys)
                {


                    if (htDezcBaseId.Contains(children.Id))
                    {
                        continue;
                    }

                    var shState = children.GetShExpand().GetCurrentDbShState();
                    if (shState == EnumDbShState.ShTg)
                    {
                        continue;
                    }

                    // Children outside the rule's range are skipped without counting.
                    if (!CommonStd.JudgeAzfyRange(item.Value, children))
                    {
                        continue;
                    }

                    // Appends data from the current fee item's rule to the child; dealCount counts
                    // these appends.
                    CommonStd.AppandAzfyRcjToZhysDezc(currentGc, item.Key, children, item.Value);

                    dealCount++;

                }

                if (dealCount > 0 && !htDealed.Contains(item.Key))
                {
                    htDealed.Add(item.Key);
                }
            }

            return htDealed;
        }

        /// <summary>
        /// Resolved from the singleton helper on every access.
        /// </summary>
        protected DwgcDataYsToJsHelpers YsToJsHelpers => Alvorio.NetCore.Factory.Helpers.Singleton.SingletonHelper.GetSingle<DwgcDataYsToJsHelpers>();

        public virtual void InitFyDezcByBaseDe(ZaoJia_GcBase curGc, ZaoJia_GC_Dezc dezc, ZaoJia_GC_Zhys zhys)
        {
            // Copies base data into the Dezc entry's JsExpand.
            YsToJsHelpers.SetData(curGc, dezc, dezc.GetJsExpand());
        }
        #endregion
        #region 工料
        public void DeleteGlDezc(ZaoJia_GcBase currentGc, IList<ZaoJia_GC_Zhys> lstDelZhys)
        {
            // Ids of the items being deleted. The method returns early when there are no Ids or no
            // Dezc lists.
            var mainDeMap = lstDelZhys?.ToHashSet(o => o.Id);
            var dezcDic = currentGc.GetDezcDic();
            if (mainDeMap == null || mainDeMap.Count == 0 || dezcDic == null || dezcDic.Count == 0)
            {
                return;
            }
            foreach (var item in dezcDic)
            {
                // Every list is scanned, and only deletable entries whose Ysid_Base is one of
                // these Ids are removed.
                item.Value.RemoveAll(o => mainDeMap.Contains(o.Ysid_Base) && CanDeleteDezc(o));
            }
        }
        protected virtual bool CanDeleteDezc(ZaoJia_GC_Dezc dezc)
        {
            return !dezc.HasHtData();
        }
        /// <summary>
        /// Removes deletable Dezc entries linked to the given main items, but only from lists of
        /// items with Zmlx 7. It does nothing when either argument is null.
        /// </summary>
        public void DeleteCallDezc_Cgjx(ZaoJia_GcBase curGc, IList<ZaoJia_GC_Zhys> MainDe)
        {
            if (MainDe == null || curGc == null)
            {
                return;
            }
            var mainDeMap = MainDe.ToHashSet(o => o.Id);
            var jlFzList = curGc.GetFbfxAndCsxmList().Where(o => o.Zmlx == 7);

            var dezcDic = curGc.GetDezcDic();
            foreach (var fz in jlFzList)
            {
                if (dezcDic.TryGetValue(fz.Id, out var lstGcDezc))
                {
                    lstGcDezc.RemoveAll(o => CanDeleteDezc(o) && mainDeMap.Contains(o.Ysid_Base));
                }
            }
        }

        /// <summary>
        /// When CanDeleteDezc is true the entry is left as is and false is returned. Otherwise its
        /// Sl is zeroed, Ysid_Base is cleared, both changes are reported, and true is returned.
        /// </summary>
        public virtual bool DeleteDezc(ZaoJia_GcBase curgc, ZaoJia_GC_Dezc dezc)
        {
            if (CanDeleteDezc(dezc))
            {
                return false;
            }

            // The old values are captured before the reset so that OnChanging receives both the
            // old and the new value.
            var oldYsid = dezc.Ysid_Base;
            var oldValue = dezc.GetJsCommon().Sl;
            dezc.GetJsCommon().Sl = 0;


            dezc.Ysid_Base = 0;

            // Sl lives on JsCommon, so the change is reported under the mapped property name
            // instead of plain "Sl".
            string property = DezcJsshExtension.GetJsCommonProperty("Sl");
            ChangeFactory.OnChanging(curgc, dezc, property, oldValue, dezc!.GetJsCommon().Sl, null);
            ChangeFactory.OnChanging(curgc, dezc, "Ysid_Base", oldYsid, dezc.Ysid_Base, null);
            return true;
        }
        #endregion
        #region 人材机

        public virtual decimal GetRcjFqSl(ZaoJia_GcBase gc, ZaoJia_Rcj oldRcj, int fq)
        {
            // Reads TcSl from the section keyed by fq; fq has to be present in DicFqData.
            return oldRcj.GetJsCommon().GetRcjCommon(gc, false).DicFqData[fq].TcSl;
        }

        public virtual bool IsCalThisDezc(ZaoJia_GC_Dezc dezc)
        {
            // Every entry is counted here; overrides can narrow this.
            return true;
        }

        public virtual string ReplaceZhysByBh(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, string oldBh)
        {
            // Delegates the edit to the shared function and always returns an empty string.
            YssFunctions_STD.GetInstance().EditBh(gc, zhys, oldBh);
            return "";
        }
        #endregion
        #region

        public decimal SetDeSl(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, decimal Sl, decimal Xs, bool IsYssl = true, bool IsChange = true)
        {
            // For Js projects the Zhys factory binds to JsCommon, and for Sh projects to ShCommon
            // cast to ZhysJsCommon. Any other project uses the configuration unchanged.
            DefaultPropertyInjectConfig confg = gc.GetDefaultPropertyConfig();
            if (gc.IsJs())
            {
                confg.CreateZhysPropertyChangeFunc = o => new ZhysPropertyInjectCore(gc, o, o.GetJsCommon(), true);
            }
            else if (gc.IsSh())
            {
                confg.CreateZhysPropertyChangeFunc = o => new ZhysPropertyInjectCore(gc, o, (ZhysJsCommon)o.GetShCommon(false), true);
            }


            decimal dePest = 0;

          
            // The configuration applies only inside this scope, so the shared SetDeSl runs with it
            // and later calls are unaffected.
            using (gc.UsingPropertyInjectConfig(confg))
            {
                 dePest = YssFunctions_STD.GetInstance().SetDeSl(
                    gc, zhys, Sl, Xs, IsYssl, IsChange);
            }

            return dePest;
        }

        #endregion
    }
}
