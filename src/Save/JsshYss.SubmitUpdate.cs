/*
 * Copies submitted data from the Ss side of a budget item (zhys) into its working and Sh data, and
 * helps prepare and total items that are inserted into Js or Sh projects. The four UpData methods
 * act only when submitToAudit is "0", except that UpDataGclJss resets unmatched formulas whatever
 * the flag. UpDataDezc rebuilds each quota row's Rcj from Ss data through InitRcjBySsData, and
 * UpDataJjcx writes fee rates through reflection, using Str to build the property name.
 * JudgeIsCanDataTrasfer decides whether an item may be transferred at all. InitFieldForInsert and
 * TongJiSlAndHjData prepare inserted items and sum their quantities and totals.
 */
using System;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Interfaces;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface.Yss;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.Container;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Backup;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using System.Linq;
using System.Text.RegularExpressions;
using MonitoredUndo;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.NetCore.Factory.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using System.Collections.Generic;
using Alvorio.ZaoJia.NetCore.Bizlogic.Service.Yss;
using System.Reflection;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save
{
    /// <summary>
    /// 预算书的交互显示 继承项目对接中的预算书实现层
    /// </summary>
    public partial class JsshYss : YssService, Common.Interfaces.IJsshYss, IYsExtension, IMethodCallbackRefresh
    {
        #region 更新预算数据到定额层
        [MethodCallbackRefresh]
        public virtual void UpDataDezc(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys zhys, string submitToAudit)
        {
            // Quota rows are grouped by zhys Id, so only the rows under this item are touched.
            var dezcList = curGc.GcData(EpDataType.ZaoJia_GC_Dezc) as DictionaryEx<int, ListEx<ZaoJia_GC_Dezc>>;
            var gcFun = CommonStd.GetGcFunctions(curGc.GcGuid);
            if (dezcList.TryGetValue(zhys.Id, out var lsDezc))
            {
                foreach (var item in lsDezc)
                {
                    // The flag is the same for every row, so for any value other than "0" the loop
                    // skips them all and nothing changes.
                    if (submitToAudit != "0")
                    {
                        continue;
                    }
                    var ss = item.GetSsCommon();
                    // A row whose Ss data counts as empty is deleted rather than updated, and the
                    // rest of the loop is skipped for it.
                    if (UseEmptyDataExtensions.CheckIsEmptyData(ss))
                    {
                        gcFun.Dezc.DeleteList(zhys.Id, new[] { item.Id }, out _);
                        continue;
                    }

                    item.GetShExpand().DbShState = EnumDbShState.修改;
                    // An SsRcjId of 0 means the Ss side never picked its own Rcj, so the row's
                    // current RcjId is used as the source.
                    if (ss.SsRcjId == 0)
                    {
                        ss.SsRcjId = item.RcjId;
                    }
                    // The source must be in the project Rcj dictionary. A new Rcj is then built
                    // from its Ss data and inserted as a clone, and the row is pointed at the
                    // inserted Rcj's Id.
                    if (ss.SsRcjId > 0 && curGc.GetXmRcjDic().TryGetValue(ss.SsRcjId, out var rcj))
                    {
                        var inRcj = InitRcjBySsData(curGc, rcj);
                        var newRcj = gcFun.Rcj.InsertCloneRcjIntoList(inRcj, false, true);
                        item.RcjId = newRcj.Id;
                        item.OnPropertyChanged(nameof(ZaoJia_GC_Dezc.Id));
                    }
                    // The backups are copied before RefreshCommon and before the quantity lines
                    // below, which read the Ht backup.
                    item.GetShExpand().BackupCommonData(nameof(Jssh.Common.Enum.EnumSsOrSh.Ss), nameof(Jssh.Common.Enum.EnumSsOrSh.Sh));
                    item.GetBackup().CopyBackup(nameof(JsshDezcBackupData.SsHt), nameof(JsshDezcBackupData.Ht));
                    (item.GetPropertyInject() as IDezcPropertyInject)?.RefreshCommon(item);
                    // For Htn items the quantity comes from the Ht backup's Hl, or zero when there
                    // is no backup. Otherwise it comes from the Ss common Hl.
                    if (zhys.IsHtn(curGc))
                    {
                        item.Sl = item.GetHtBackup()?.Hl ?? decimal.Zero;
                    }
                    else
                    {
                        item.Sl = ss.Hl;
                    }
                    item.SetSlDe(item.GetHtBackup()?.Sl ?? decimal.Zero);
                }
            }
        }
        /// <summary>
        /// 通过商务中的清单设置Rcj
        /// </summary>
        protected virtual ZaoJia_Rcj InitRcjBySsData(ZaoJia_GcBase curGc, ZaoJia_Rcj ssRcj)
        {
            // Bz comes from the Ss common data, and most other fields come from the Ss backup.
            var ssRcjCommon = ssRcj.GetSsDwgcCommon(curGc);
            var ssRcjBackup = ssRcj.GetSsBackupByGc(curGc, false);
            //重新new一个
            var newRcj = CommonStd.CreateModelInstance<ZaoJia_Rcj>(EpDataType.ZaoJia_Rcj);
            newRcj.Bh = ssRcjBackup.Bh;
            newRcj.Mc = ssRcjBackup.Mc;
            newRcj.Gg = ssRcjBackup.Gg;
            newRcj.Dw = ssRcjBackup.Dw;
            newRcj.Dej = ssRcjBackup.Dej;
            newRcj.Xxj = ssRcjBackup.Xxj;
            newRcj.IsZg = ssRcjBackup.IsZg;
            newRcj.IsJg = ssRcjBackup.IsJg;
            // The flags IsJp, IsCetz, IsZstz and IsLockDj, like IsChaiFen and PerLB further down,
            // are read from the source Rcj itself, not from its Ss backup.
            newRcj.IsJp = ssRcj.IsJp;
            newRcj.IsCetz = ssRcj.IsCetz;
            newRcj.IsZstz = ssRcj.IsZstz;
            newRcj.IsLockDj = ssRcj.IsLockDj;
            newRcj.Gys = ssRcjBackup.Gys;
            newRcj.Cd = ssRcjBackup.Cd;
            newRcj.ScBj = ssRcjBackup.ScBj;
            newRcj.Scxs = ssRcjBackup.Scxs;
            newRcj.Bz = ssRcjCommon.Bz;
            newRcj.RcjLb = ssRcjBackup.RcjLb;
            newRcj.RcjLbMx = ssRcjBackup.RcjLbMx;
            newRcj.IsChaiFen = ssRcj.IsChaiFen;
            newRcj.Tzxs = ssRcjBackup.Tzxs;
            newRcj.HsXxj = ssRcjBackup.HsXxj;
            newRcj.PerLB = ssRcj.PerLB;
            // No Id is copied, so UpDataDezc takes the Id from the object that
            // InsertCloneRcjIntoList returns.
            return newRcj;
        }
        #endregion

        #region 费用项目更新数据
        /// <summary>
        /// 更新jjcx数据到主体
        /// </summary>
        [MethodCallbackRefresh]
        public virtual void UpDataJjcx(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys zhys, string submitToAudit)
        {
            var stateJjcxList = zhys.GetSsBackup().JjcxList;
            var jjcxList = curGc.GcData(EpDataType.ZaoJia_GC_JjcxMx) as DictionaryEx<int, ListEx<ZaoJia_GC_JjcxMx>>;
            // The indexer throws if there is no fee list under the item's Qfid, so that entry must
            // exist.
            var lstJjcx = jjcxList[(int)zhys.Qfid];
            foreach (var p in lstJjcx)
            {
                // Fee rows are matched to Ss backup rows by FyBh, and the first match wins.
                var state = stateJjcxList.FirstOrDefault(o => o.FyBh == p.FyBh);
                if (state != null && submitToAudit == "0")
                {
                    // The property name is Str(FyBh) followed by "fl". For example, FyBh "AqWm"
                    // gives "Aqwmfl". The zhys type must have a property of that name whose type
                    // accepts state.Fl, or the call throws.
                    zhys.GetType().GetProperty(Str(p.FyBh) + "fl").SetValue(zhys, state.Fl);
                }
            }
        }

        /// <summary>
        /// 除首字母外的大写字母转小写
        /// </summary>
        /// <param name="strs"></param>
        /// <returns></returns>
        protected string Str(string strs)
        {
            try
            {
                // Null, whitespace and one-character input all give an empty string, so a
                // one-letter FyBh would produce the property name "fl".
                if (string.IsNullOrWhiteSpace(strs))
                {
                    return "";
                }
                if (strs.Length <= 1)
                {
                    return "";
                }
                var str = strs;
                // The first character is kept as it is, and only the characters after it are
                // lowercased. For example, "ABcD" becomes "A", then "b", "c", "d", giving "Abcd".
                var chars = str.Substring(1).ToCharArray();
                // The pattern only matches ASCII capitals, so other characters pass through
                // unchanged.
                Regex r = new Regex("[A-Z]");
                str = strs.Substring(0, 1);
                foreach (var ch in chars)
                {
                    if (r.IsMatch(ch.ToString()))
                    {
                        str += ch.ToString().ToLower();
                    }
                    else
                    {
                        str += ch.ToString();
                    }
                }
                return str;
            }
            catch (Exception ex)
            {
                // Any exception is logged, and the caller receives an empty string.
                EpLog.Error(nameof(Str), nameof(Str), ex);
                return string.Empty;
            }
        }
        #endregion

        #region 工程量计算式单表
        [MethodCallbackRefresh]
        public virtual void UpDataGclJss(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys zhys, string submitToAudit)
        {
            var stateGclJssList = zhys.GetSsBackup().GclJssList;
            var gclJssLit = GetGclJssFromZhys(curGc, zhys.Id);
            // A missing formula list is treated as empty.
            foreach (var item in gclJssLit?.ToList() ?? new List<ZaoJia_GC_Gcljss>())
            {
                // Formulas are matched to the Ss backup by Id. If that backup list is null, every
                // formula is reset.
                var state = stateGclJssList?.FirstOrDefault(o => o.Id == item.Id);
                if (state != null)
                {
                    //更新数据
                    if (submitToAudit == "0")
                    {
                        SetGclJss(item, state);
                    }
                    continue;
                }
                // A formula with no Ss counterpart is reset to defaults even when submitToAudit is
                // not "0".
                HfGclJss(item);
            }
        }
        /// <summary>
        /// 获取主体内的计算式列表
        /// </summary>
        [MethodCallbackRefresh]
        public ListEx<ZaoJia_GC_Gcljss> GetGclJssFromZhys(ZaoJia_GcBase curGc, int zhysId)
        {
            // This returns null when the data is missing or holds nothing for the item, so callers
            // must handle null.
            var gclJssList = curGc.GcData(EpDataType.ZaoJia_GC_Gcljss) as DictionaryEx<int, ListEx<ZaoJia_GC_Gcljss>>;
            if (gclJssList != null && gclJssList.ContainsKey(zhysId))
            {
                return gclJssList[zhysId];
            }
            return null;
        }
        /// <summary>
        /// 设置计算式
        /// </summary>
        [MethodCallbackRefresh]
        public virtual void SetGclJss(ZaoJia_GC_Gcljss upDataJss, ZaoJia_GC_Gcljss jss)
        {
            // Only these eight fields are copied. The Id and the rest of the target stay as they
            // were.
            upDataJss.Bh = jss.Bh;
            upDataJss.Wz = jss.Wz;
            upDataJss.IsDel = jss.IsDel;
            upDataJss.Mc = jss.Mc;
            upDataJss.Jss = jss.Jss;
            upDataJss.Xtsl = jss.Xtsl;
            upDataJss.Sl = jss.Sl;
            upDataJss.IsZjj = jss.IsZjj;
        }

        /// <summary>
        /// 恢复计算式
        /// </summary>
        /// <param name="jssBt"></param>
        [MethodCallbackRefresh]
        public virtual void HfGclJss(ZaoJia_GC_Gcljss jssBt)
        {
            jssBt.Bh = string.Empty;
            jssBt.Wz = string.Empty;
            jssBt.IsDel = false;
            jssBt.Mc = string.Empty;
            // The reset state is multiplier 1, quantity 0 and formula "0", with the name fields
            // blanked and the delete and Zjj flags cleared.
            jssBt.Xtsl = 1;
            jssBt.Sl = 0;
            jssBt.Jss = "0";
            jssBt.IsZjj = false;
        }
        #endregion

        #region 分期工程量
        /// <summary>
        /// 提交审核更新分期工程量
        /// </summary>
        [MethodCallbackRefresh]
        public virtual void UpDataFqGcl(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys zhys, string submitToAudit)
        {
            if (submitToAudit == "0")
            {
                // The Sh common list is replaced by a DeepCopyWithSerialize result of the Ss list,
                // not by the Ss list itself.
                zhys.GetShCommon().LstFqGcl = zhys.GetSsCommon().LstFqGcl.DeepCopyWithSerialize();
            }
        }
        #endregion
        /// <summary>
        /// 全部设置增减说明和手动计量
        /// </summary>
        [MethodCallbackRefresh, AutoTestMethod]
        public virtual void UpdateEditFlagAndZjSm(ZaoJia_GcBase curGc, bool flag)
        {
            // UndoBatch groups everything the helper changes into one undo step, which is closed
            // when the using block ends.
            var editFlagHelper = SingletonHelper.GetSingle<EditFlagHelper>();
            using (new UndoBatch(curGc, "批量生成增减说明"))
            {
                editFlagHelper.UpdateEditFlagAndZjSm(curGc, flag);
            }
        }
        /// <summary>
        /// 全部删除增减说明和手动计量
        /// </summary>
        [MethodCallbackRefresh, AutoTestMethod]
        public virtual void DelEditFlagAndZjSm(ZaoJia_GcBase curGc)
        {
            // The deletions are grouped into a single undo step in the same way.
            var editFlagHelper = SingletonHelper.GetSingle<EditFlagHelper>();
            using (new UndoBatch(curGc, "批量删除增减说明"))
            {
                editFlagHelper.DelEditFlagAndZjSm(curGc);
            }
        }

        /// <summary>
        /// The checks run in order and the first one that decides wins. For example, ZhysLb 3
        /// returns true before the IsShSpecial check is reached.
        /// </summary>
        public virtual bool JudgeIsCanDataTrasfer(bool isHtn, ZaoJia_GC_Zhys zhys, bool isSsToSd)
        {
            if (zhys == null)
                return false;
            if (zhys.ZhysLb == 3)
                return true;

            // For isSsToSd the only extra check is whether Ss data exists. Otherwise the item's
            // own DbShState and a ZhysLb 1 parent's DbShState can block the transfer.
            if (isSsToSd)
            {
                //商务转定额 如果没有草案的数据 则不需要更新数据
                if (zhys.IsHasNoSsData())
                    return false;
            }
            else
            {
                if (zhys.GetShExpand().DbShState == EnumDbShState.材料单价表团体标准表独有)
                    return false;

                var parentZhys = zhys.Parent as ZaoJia_GC_Zhys;
                if (parentZhys != null && parentZhys.ZhysLb == 1 && parentZhys.GetShExpand().DbShState == EnumDbShState.独有)
                    return false;
            }
            //如果是统筹的后面不能自动更新
            if (zhys.ZhysLb == 0 & isHtn)
                return false;
            //如果是费用 人材机不能再次转换
            if (zhys.IsShSpecial())
                return false;
            // An item passes when it is not ZhysLb 0 on an Htn project and not IsShSpecial.
            return true;
        }

        /// <summary>
        /// Moves the values the user typed on the item (Zhdj, Yssl, Cysl, Q) into the Js/Sh common
        /// data, then clears them on the item. Only Js or Sh projects are processed.
        /// </summary>
        public void InitFieldForInsert(ZaoJia_GcBase gc, ZaoJia_GC_Zhys selZhys, bool needDealXs = true)
        {
            if (!gc.IsJs() && !gc.IsSh())
            {
                return;
            }

            var jsshCommon = selZhys.GetJsshCommon(gc);
            //将用户输入回退给计算书字段
            jsshCommon.Dj = selZhys.Zhdj;
            jsshCommon.Sl = selZhys.Yssl;
            jsshCommon.Cysl = selZhys.Cysl;
            // The old formula is saved before it is overwritten so that EditJsSl receives both the
            // old and the new value.
            var oldJss = jsshCommon.Jss;
            //此处计算式需要手动转换 防止在灌入数量加载事件时被执行
            jsshCommon.Jss = selZhys.Q;
            if (needDealXs)
            {
                EditJsSl(gc, selZhys, nameof(JsCommonBase.Jss), oldJss, jsshCommon.Jss);
            }
            //设置合价
            jsshCommon.Hj = decimal.Zero;


            if (selZhys.ZhysLb == 0)
            {
                SetIsSpecialField(gc, selZhys);
            }


            //设置用户输入的数据
            selZhys.SetYssl(decimal.Zero);
            // Clearing happens only after the values were copied above, otherwise the input would
            // be lost.
            selZhys.SetCysl(decimal.Zero);
            selZhys.SetQ("");
            //如果是分部的 则不灌入用户输入数量进去
            if (selZhys.ZhysLb == 1)
            {
                // ZhysLb 1 items have their quantity forced to 1 through EditJsSl, with the copied
                // quantity passed as the old value.
                var backSl = jsshCommon.Sl;
                jsshCommon.Sl = decimal.One;
                EditJsSl(gc, selZhys, nameof(JsCommonBase.Sl), backSl, jsshCommon.Sl);
            }
            if (selZhys.ZhysLb == 3)
            {
                // ZhysLb 3 items get quantity and Cysl of 1, set directly without EditJsSl.
                jsshCommon.Sl = decimal.One;
                jsshCommon.Cysl = decimal.One;
            }
            //设置用户输入数据
            selZhys.SetZhdj(decimal.Zero);
            selZhys.SetZhhj(decimal.Zero);
        }

        /// <summary>
        /// 给定额参数转换单子目的东西  JsTypeId字段 区别在于 开工日期类型和其他类型的，所以开工类型单独给
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="selZhys"></param>
        public void SetJsTypeForInsertDjcs(ZaoJia_GcBase gc, ZaoJia_GC_Zhys selZhys)
        {
            // Only Js or Sh projects get a default JsType.
            if (!gc.IsJs() && !gc.IsSh())
            {
                return;
            }
            var jsshCommon = selZhys.GetJsshCommon(gc);
            selZhys.SetDefaultJsType(gc);
        }

        /// <summary>
        /// 灌完数据之后需要刷新总数量和合计 以yss的值为准添加，防止引入空行数据影响数量
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="lstSelYss"></param>
        /// <param name="slHj"></param>
        /// <param name="hjHj"></param>
        public void TongJiSlAndHjData(ZaoJia_GcBase gc, List<ZaoJia_GC_Zhys> lstSelYss, out decimal slHj, out decimal hjHj)
        {
            // The outputs are zero for null or empty input.
            slHj = default;
            hjHj = default;
            if (gc == null || lstSelYss == null)
            {
                return;
            }
            if (lstSelYss.Count == 0)
            {
                return;
            }
            //统筹通过cslb处理 0统筹1自定义
            var cslb = (byte)(lstSelYss[0].Cslb != 0 ? 1 : 0);
            // The totals are built in locals because C# does not allow out parameters to be used
            // inside the lambdas below.
            decimal slHjTmp = default, hjHjTmp = default;

            // isJs selects which common data GetJsshCommon returns for the quantities and totals.
            var isJs = gc.IsJs();
            if (cslb == 0)
            {
                // With cslb 0, all undeleted ZhysLb 1 rows are summed. For example, rows (ZhysLb
                // 1, Sl 2, Hj 10), (ZhysLb 1 deleted, Sl 5) and (ZhysLb 0, Sl 3) give Sl 2 and Hj
                // 10.
                lstSelYss?.Where(p => p.ZhysLb == 1 && !p.IsDel).ToList().ForEach(s => slHjTmp += s.GetJsshCommon(isJs).Sl);
                lstSelYss?.Where(p => p.ZhysLb == 1 && !p.IsDel).ToList().ForEach(s => hjHjTmp += s.GetJsshCommon(isJs).Hj);
            }
            else
            {
                // When the first row's Cslb is nonzero, only ZhysLb 1 rows with Cslb 2 count.
                lstSelYss?.Where(p => p.ZhysLb == 1 && p.Cslb == 2 && !p.IsDel).ToList().ForEach(s => slHjTmp += s.GetJsshCommon(isJs).Sl);
                lstSelYss?.Where(p => p.ZhysLb == 1 && p.Cslb == 2 && !p.IsDel).ToList().ForEach(s => hjHjTmp += s.GetJsshCommon(isJs).Hj);
            }
            slHj = slHjTmp;
            hjHj = hjHjTmp;
        }
    }
}
