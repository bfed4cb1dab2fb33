/*
 * Paste and deletion handling for the ShGc class. When budget items (ZaoJia_GC_Zhys) and their
 * Dezc rows are pasted into a target, GetSameRcjId maps each source Rcj to a matching Rcj already
 * in the target, or adds a clone. DealPasteDezc clears audit state on a pasted Dezc, and
 * AfterPasteCheckDelete re-applies Jsjc/Fl or Sl on the top-level items found by FindParentZhys.
 * UpdateIsPpFlag recomputes three match flags and reports them through GlobalData.ChangeFactory,
 * LoadLstYbsj fills display figures, and DeleteYss and DeleteYssSl remove items or clear their
 * quantities. GetSameRcjId appends to the caller's LstXmRcj_target and dicNeedDealZcsb, so later
 * calls in the same paste see Rcj created by earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.CommonAPI;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Core;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc
{
    /// <summary>
    /// 审核工程户口本
    /// </summary>
    public partial class ShGc : JsshGc, IShFun
    {
        #region 造价审核


        /// <summary>
        /// 外购料标记=》是否匹配外购料
        /// </summary>
        public override void UpdateIsPpFlag(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, bool isOnChanging = true)
        {
            if (gc == null || zhys == null)
            {
                return;
            }
            //外购料匹配相关
            var gcShCommon = zhys.GetShCommon();
            if (gcShCommon != null)
            {
                // The three flags are read before UpdateYssIsMatch recomputes them, so each
                // notification below can carry the old and the new value. Reading them afterwards
                // would make old and new equal.
                var oldIsNotPpBh = gcShCommon.IsNotPpBh;
                var oldIsNotPpMc = gcShCommon.IsNotPpMc;
                var oldIsNotPpQdtz = gcShCommon.IsNotPpQdtz;
                SingletonHelper.GetSingle<IsMatchHelper>().UpdateYssIsMatch(gc, zhys);

                if (isOnChanging)
                {
                    // Each notified property path is the Jssh property name of zhys, a dot, and
                    // the flag name, so the three calls differ only in the suffix.
                    var pnfront = zhys.GetJsshPropertyName(gc) + ".";
                    GlobalData.ChangeFactory.OnChanging(gc, zhys, pnfront + nameof(ZhysShCommon.IsNotPpBh), oldIsNotPpBh, gcShCommon.IsNotPpBh);
                    GlobalData.ChangeFactory.OnChanging(gc, zhys, pnfront + nameof(ZhysShCommon.IsNotPpMc), oldIsNotPpMc, gcShCommon.IsNotPpMc);
                    GlobalData.ChangeFactory.OnChanging(gc, zhys, pnfront + nameof(ZhysShCommon.IsNotPpQdtz), oldIsNotPpQdtz, gcShCommon.IsNotPpQdtz);
                }
            }
        }

        #endregion

        /// <summary>
        /// 根据父工程换算同名人材机
        /// </summary>
        /// <param name="gcTarget">换算目标 和LstXmRcj_target 用于匹配取已有人材机Id</param>
        /// <param name="LstXmRcj_target"></param>
        /// <param name="rcj">源工程人材机 和 LstXmRcj_except 用于匹配取已有人材机Id</param>
        /// <param name="LstXmRcj_except"></param>
        /// <param name="isWgcXxj">选中项级是否外购工程选项 True是 False否 Null没有</param>
        /// <returns>Id</returns>
        public override int GetSameRcjId(ZaoJia_GcBase gcTarget, List<ZaoJia_Rcj> LstXmRcj_target, ZaoJia_Rcj rcj, List<ZaoJia_Rcj> LstXmRcj_except, bool? isWgcXxj, ref Dictionary<ZaoJia_GC_Dezc, byte> dicNeedDealZcsb)
        {
            var dezcAPI = DezcFunctions.GetInstance();
            var module = CommonFunctions_STD.GetInstance();
            var gcProject = module.Project(gcTarget.ProjectGcGuid);
            IGcFunctions_STD gcFunctions = module.GetGcFunctions(gcTarget);
            //引入的rcjhz信息还是按工程来
            var rcjhzFunctions = GlobalZaoJia.StdFactory.GetInstance<RcjhzFunctions_STD>(gcTarget.GcGuid);
            ZaoJia_Rcj samercj = null;
            // PasteType 0 compares RcjKBh of both Bh values. Any other PasteType requires the Bh
            // values to be exactly equal. Every branch also requires IsEqual at level 11.
            if (GlobalOther.PasteType == 0)//链接时必须是同费率取费才能替代这条数据;复制时可以套用不同的费率取费
            {
                // Both true and null take the strict match on Xxj, ScBj and Scxs as well. Only an
                // explicit false drops those three checks.
                if (isWgcXxj != false)
                {

                    //增加了匹配一个选项条件可以确保不把外购工程的外购料匹配成非外购工程的同编码材料
                    samercj = LstXmRcj_target.FirstOrDefault(o => o.IsEqual(rcj, 11) && o.Xxj == rcj.Xxj && o.ScBj == rcj.ScBj && o.Scxs == rcj.Scxs && dezcAPI.RcjKBh(o.Bh) == dezcAPI.RcjKBh(rcj.Bh));
                }
                else
                {
                    samercj = LstXmRcj_target.FirstOrDefault(o => o.IsEqual(rcj, 11) && dezcAPI.RcjKBh(o.Bh) == dezcAPI.RcjKBh(rcj.Bh));
                }


            }
            else
            {
                samercj = LstXmRcj_target.FirstOrDefault(o => o.IsEqual(rcj, 11) && o.Xxj == rcj.Xxj && o.ScBj == rcj.ScBj && o.Scxs == rcj.Scxs && o.Bh == rcj.Bh);
            }
            if (samercj == null)
            {
                // Fallback to the excluded list at the looser IsEqual level 10. A hit is thrown
                // away if the target already holds an Rcj with the same Bh, which sends control to
                // the creation branch.
                samercj = LstXmRcj_except.FirstOrDefault(o => o.IsEqual(rcj, 10));
                //有相同的就不要,不同的时候生成新的
                if (samercj != null)
                {
                    if (LstXmRcj_target.FirstOrDefault(o => o.Bh == samercj.Bh) != null)
                        samercj = null;
                }
            }
            //没有就新建
            if (samercj == null)
            {
                // Creation works on a clone of the source Rcj, and the target project's SetDataID
                // gives the clone its Id.
                rcj = rcj.Clone() as ZaoJia_Rcj;
                gcProject.SetDataID(rcj);
                //进度系统在导入市场价文件时需要保持编号一致
                if (GlobalOther.PasteType == 1)
                {
                    //根据编号匹配  一条编号匹配多个人材机的情况
                    var mrcjList = LstXmRcj_target.Where(o => o.Bh == rcj.Bh);
                    if (mrcjList != null && mrcjList.Count() > 0)
                    {
                        foreach (var otherRcj in mrcjList)
                        {
                            if (otherRcj != rcj)
                            {
                                var lstRl = gcFunctions.Dezc.GcData().Where(o => otherRcj.Id == o.RcjId).ToList();
                                if (lstRl?.Count > 0)
                                {
                                    //循环替换定额人材机为新的人材机
                                    foreach (var item in lstRl)
                                    {
                                        item.RcjId = rcj.Id;
                                        //查重中，在外部替换了人材机后，导致人材机类型查询为辅材，该操作需要在外部统计定额设备、主材的时候，进行计入主材设备
                                        if (rcj.RcjLb == 2 && rcj.RcjLbMx != otherRcj.RcjLbMx && !dicNeedDealZcsb.ContainsKey(item))
                                        {
                                            dicNeedDealZcsb.Add(item, Convert.ToByte(otherRcj.RcjLbMx));
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
                else
                {
                    // Other paste types keep the old Dezc links and give the clone a new Bh
                    // through SetNewRcjBh whenever its Bh already exists in the target.
                    if (LstXmRcj_target.FirstOrDefault(o => o.Bh == rcj.Bh) != null)
                        rcjhzFunctions.SetNewRcjBh(rcj, gcTarget);
                }
                // The clone is referenced only by the target GId, and its per-reference quantities
                // are dropped.
                rcj.LstRefGId = new List<string> { gcTarget.GId };
                rcj.DicRefSl = null;
                //设置为用户自定义的人材机
                SetRcjIsUser(gcTarget, rcj);
                gcTarget.GetXmRcjList().Add(rcj);
                //放到当前新增的list中，防止去除相同的人材机
                LstXmRcj_target.Add(rcj);
                return rcj.Id;
            }
            else
            {
                // An existing match was found. Any exception here is logged, and the match's Id is
                // still returned.
                try
                {
                    //一旦同编码的人材机都为自定义USER工程，且源分部人材机为自定义USER工程，都转为常用USER工程
                    var jsshSamercj = samercj.GetJsshXmRcjCommon(gcTarget);
                    if (jsshSamercj != null && jsshSamercj.DwgcRcjDictionary.Count > 0)
                    {
                        // Per-project data is filled in only when the target GId has no entry, or
                        // its entry is not IsUse. An entry already in use is left untouched.
                        if (!jsshSamercj.DwgcRcjDictionary.TryGetValue(gcTarget.GId, out var currentRcj) || !currentRcj.IsUse)
                        {
                            RcjJsCommon tcRcj = null;
                            Dictionary<string, RcjJsCommon> dicRcjJs = new Dictionary<string, RcjJsCommon>();
                            // Project projects that are not Jsfq are scanned. The first entry with
                            // IsTc wins and stops the scan. Otherwise a value from the entries
                            // collected is used.
                            foreach (var otherGc in gcTarget.GetProjectGcList())
                            {
                                if (!otherGc.IsJsfq() && jsshSamercj.DwgcRcjDictionary.TryGetValue(otherGc.GId, out var otherRcj))
                                {
                                    dicRcjJs.TryAdd(otherGc.GId, otherRcj);
                                    if (otherRcj.IsTc)
                                    {
                                        tcRcj = otherRcj;
                                        break;
                                    }
                                }
                            }
                            if (tcRcj == null)
                            {
                                tcRcj = dicRcjJs.Values?.FirstOrDefault();
                            }
                            if (tcRcj != null)
                            {
                                // The chosen entry is deep-copied, so the target's entry does not
                                // share an object with the project it came from.
                                var newRcj = EntityHelper.DeepCopyWithSerialize(tcRcj);
                                // IsTc is cleared unless the target is Ht or its ShExpand has Cytc
                                // set.
                                if (!gcTarget.IsHt() && !gcTarget.GetShExpand().Cytc)
                                {
                                    //常用tc的地方已设置的都是ht，如果目标不是ht，而且是枚举，则需要全部修改为非常用ht
                                    newRcj.IsTc = false;
                                }
                                jsshSamercj.DwgcRcjDictionary[gcTarget.GId] = newRcj;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    EpLog.Error("GetSameRcjId", nameof(GetSameRcjId), ex);
                }
            }
            return samercj.Id;
        }

        /// <summary>
        /// 这个概念已经替换成了AfterPasteCheckDelete
        /// </summary>
        /// <param name="curGc"></param>
        /// <param name="selZhys_source"></param>
        /// <returns></returns>
        public override bool CutAfterPasteCheckDelete(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys_source)
        {
            // True when the current project is Ht or the source item has no Ss data.
            return curGc.IsHt() || selZhys_source.IsHasNoSsData();
        }

        public override void AfterPasteCheckDelete(ZaoJia_GcBase curGc, List<ZaoJia_GC_Zhys> sourceZhysList)
        {
            // Only the top-level items of the pasted set are processed. Their children are not
            // visited here.
            var needDeleteZhysList = FindParentZhys(sourceZhysList);
            if (needDeleteZhysList.Any())
            {
                foreach (var zhys in needDeleteZhysList)
                {
                    if (!zhys.IsHasNoSdData())
                    {
                        // For ZhysLb 2 the current Jsjc and Fl are passed to the edit API as new
                        // values against an old value of "" and 0m. Other items get the same
                        // treatment for Sl against an old value of 0.
                        var flag = zhys.ZhysLb == 2;
                        if (flag)
                        {
                            object value = zhys.GetShCommon().Jsjc;
                            object oldValue = "";
                            JsshYssApi.EditJsjc(curGc, zhys, value, oldValue);
                            value = zhys.GetShCommon().Fl;
                            oldValue = 0m;
                            JsshYssApi.EditFl(curGc, zhys, value, oldValue);
                        }
                        else
                        {
                            var value = zhys.GetShCommon().Sl;
                            var zero = 0;
                            Dictionary<string, object> dicOther = null;
                            var index = -1;
                            // The extra arguments are null for dicOther and -1 for index.
                            JsshYssApi.EditJsSl(curGc, zhys, "Sl", (object)value, (object)zero, dicOther, index);
                        }
                    }
                }
            }
        }

        public override void DealPasteDezc(ZaoJia_GcBase curGc, ZaoJia_GC_Dezc dezc)
        {
            // After the base handling, the pasted Dezc is reset to a fresh audit state. IsJsData
            // and Hl are cleared, Ss and JsshZhysBackup data are removed, and DbShState returns to
            // init.
            base.DealPasteDezc(curGc, dezc);
            dezc.GetShExpand().IsJsData = false;
            dezc.GetSsCommon().Hl = 0;
            dezc.ExpandModel.Get<DezcShExpand>().ClearData(nameof(JsshGcExpand.Ss));
            dezc.ExpandModel.Get<DezcShExpand>().ClearData(nameof(JsshGcExpand.JsshZhysBackup));
            dezc.GetShExpand().DbShState = EnumDbShState.init;
        }
        /// <summary>
        /// 找到所有的父zhys
        /// </summary>
        private List<ZaoJia_GC_Zhys> FindParentZhys(List<ZaoJia_GC_Zhys> zhysList)
        {
            List<ZaoJia_GC_Zhys> result = new List<ZaoJia_GC_Zhys>();
            // ToDictionary throws if two items in zhysList share an Id.
            var zhysDic = zhysList.ToDictionary((ZaoJia_GC_Zhys node) => { return node.Id; });
            foreach (var node in zhysList)
            {
                // An item whose ParentId is not among the list's Ids is a root. For example, with
                // Ids 1, 2, 3 and ParentIds 0, 1, 9, the items with Ids 1 and 3 are returned, in
                // input order.
                if (!zhysDic.TryGetValue(node.ParentId, out _))
                {
                    result.Add(node);
                }
            }
            return result;
        }
        public override ObservableCollectionEx<YbsjModel> LoadLstYbsj(ObservableCollectionEx<YbsjModel> lstYbsj)
        {
            ObservableCollectionEx<YbsjModel> lstInfo = new ObservableCollectionEx<YbsjModel>();
            foreach (var item in lstYbsj)
            {
                // A level-4 row gets its Sl from its parent zhys's ShCommon.Sl times its own Yssl,
                // rounded to six places. For example, 3 × 0.3333333 = 0.9999999 becomes 1. Its Dj
                // and Hj are not touched.
                if (item.Level == 4)
                {
                    var sl = ((item.Parent as YbsjModel).BaseData as ZaoJia_GC_Zhys).GetShCommon().Sl * item.BaseData.Yssl;
                    item.Sl = sl == 0 ? 0 : MathExtension.Round(sl, 6);
                }
                else if (item.BaseData.ZhysLb == 5)
                {
                    // Items with ZhysLb 5 take their figures from the Yssl/Zhdj/Zhhj getters. All
                    // others take them from ShCommon.
                    item.Sl = item.BaseData.GetYssl();
                    item.Dj = item.BaseData.GetZhdj();
                    item.Hj = item.BaseData.GetZhhj();
                }
                else
                {
                    item.Sl = item.BaseData.GetShCommon().Sl;
                    item.Dj = item.BaseData.GetShCommon().Dj;
                    item.Hj = item.BaseData.GetShCommon().Hj;
                }
                // The returned collection holds the same item objects, now updated, so lstYbsj's
                // items change too.
                lstInfo.Add(item);
            }
            return lstInfo;
        }
        public override ZaoJia_GC_Zhys DeleteYss(string gcGuid, List<ZaoJia_GC_Zhys> lstDeleteItems, bool isDelChild = true, bool isNeedCheckDelete = false)
        {
            {
                try
                {
                    ZaoJia_GcBase curGc = CommonStd.Gc(gcGuid);
                    // A missing project or a null list returns null without deleting anything.
                    if (curGc == null || lstDeleteItems == null)
                        return null;
                    // Deletion runs inside the property-inject config of curGc. The using block
                    // ends that scope even when an exception is thrown.
                    using (PropertyInjectHelpers.UsingPropertyInjectConfig(curGc, curGc.GetPropertyConfig()))
                    {
                        // YssStd.DeleteYss receives isDelChild and a fixed true as its last
                        // argument.
                        return YssStd.DeleteYss(gcGuid, lstDeleteItems, isDelChild, true);
                    }
                }
                catch (Exception ex)
                {
                    EpLog.Error("DeleteYss", nameof(DeleteYss), ex);
                    // Failures are logged, and the method returns null, the same result as the
                    // guard above.
                    return null;
                }
            }
        }

        /// <summary>
        /// 造价这边删除预算数量
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="zhys"></param>
        [Obsolete("这个好像不够完善，还是用api去修改吧 wliu 2024-10-02")]
        public virtual void DeleteYssSl(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
        {
            try
            {
                if (gc == null || zhys == null)
                    return;
                // The old Q, Yssl and Cysl are kept so each change can be notified with its
                // previous value after the fields are cleared.
                string oldQ = zhys.Q;
                decimal oldYssl = zhys.Yssl;
                decimal oldcysl = zhys.Cysl;
                zhys.Q = string.Empty;
                zhys.Yssl = 0;
                zhys.Cysl = 0;
                GlobalData.ChangeFactory.OnChanging(gc, zhys, $"{nameof(zhys.Q)}", oldQ, zhys.Q);
                GlobalData.ChangeFactory.OnChanging(gc, zhys, $"{nameof(zhys.Yssl)}", oldYssl, zhys.Yssl);
                GlobalData.ChangeFactory.OnChanging(gc, zhys, $"{nameof(zhys.Cysl)}", oldcysl, zhys.Cysl);
                // Any Gcljss list keyed by this zhys's Id is removed from the project's Gcljss
                // dictionary.
                var gcljss = gc.GcData(EpDataType.C_GC_Gcljss, false) as DictionaryEx<int, ListEx<ZaoJia_GC_Gcljss>>;
                if (gcljss?.TryGetValue(zhys.Id, out ListEx<ZaoJia_GC_Gcljss> value) == true)
                {
                    gcljss.Remove(zhys.Id);
                    // After the removal, GetJss is called for the same Id on the project's
                    // FzExpandFunctions_STD instance.
                    FzExpandFunctions_STD.GetInstance(gc.GId).GetJss(zhys.Id);
                }
            }
            catch (Exception ex)
            {
                EpLog.Error("DeleteYssSl", nameof(DeleteYssSl), ex);
            }
        }
    }
}
