/*
 * Audit-mode overrides of the JsshGc hooks. They cover copying labour/material backup data between
 * projects, gating which windows and controls are available, and filling report totals. They also
 * handle soft-deleting quota items, checking a code replacement through a temporary row, and
 * cleaning pasted rows. Several methods hand off to YssStd or YssFunctions_STD. They either scope
 * that call inside a property-inject config so edits go through the Sh inject wrappers, or
 * post-process its result. Items marked 合同内 are treated throughout as protected: excluded from
 * calculation and copying, and counted as deletable.
 */
using static Alvorio.NetCore.Factory.GlobalData;
using Alvorio.NetCore.Factory.Helpers;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.ControlFunctions;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Interfaces;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Models;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.EpFrame;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel.ReportInfoModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Backup;


namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc
{
    /// <inheritdoc />
    /// <summary>
    /// 审核
    /// </summary>
    public partial class ShGc : JsshGc, IShFun
    {
        /// <summary>
        /// Copies backup entries for five fixed keys from sourceRcj to tagRcj. It also copies the
        /// per-target-project audit key derived from each of them, then adds missing Sh and Ss
        /// per-project dictionaries.
        /// </summary>
        public override void UpDateRcjBackUp(ZaoJia_GcBase sourceGc, ZaoJia_GcBase tagGc, ZaoJia_Rcj sourceRcj, ZaoJia_Rcj tagRcj)
        {
            try
            {
                // If any argument is null, nothing is copied.
                if (sourceGc == null || tagGc == null || sourceRcj == null || tagRcj == null)
                {
                    return;
                }

                List<string> dzs = new List<string>();
                dzs.Add("Ss");
                dzs.Add("SsHt");
                dzs.Add("Sh");
                dzs.Add("Ht");
                dzs.Add("Js");
                foreach (string dz in dzs)
                {
                    // A null DataDictionary makes the `?.` call yield null, so `== true` is false
                    // and the key is skipped rather than throwing.
                    if (sourceRcj.GetBackup().DataDictionary?.TryGetValue(dz, out JsshRcjBackupData rcjBackup_new) == true)
                    {
                        // The entry is deep-copied so the target does not share the source's
                        // object. UpdateGid runs after the dictionary assignment, but on the same
                        // reference, so the stored entry sees the rewritten GId.
                        var copyrcj = rcjBackup_new.DeepCopyWithSerialize();
                        tagRcj.GetBackup().DataDictionary[dz] = copyrcj;
                        copyrcj.UpdateGid(sourceGc.GId, tagGc.GId);
                    }

                    // The key is built from tagGc but looked up in the source's backup. Only
                    // entries already keyed for the target project are carried over.
                    string tagKey = RcjJsshExtension.GetDbShDwgcRcjBackupKey(tagGc, dz);
                    if (sourceRcj.GetBackup().DataDictionary?.TryGetValue(tagKey, out JsshRcjBackupData oldjssh_foraudit) == true)
                    {
                        var copyrcj = oldjssh_foraudit.DeepCopyWithSerialize();
                        tagRcj.GetBackup().DataDictionary[tagKey] = copyrcj;
                        copyrcj.UpdateGid(sourceGc.GId, tagGc.GId);
                    }
                }

                // An existing entry for tagGc.GId is left untouched; a copy of the source
                // project's Sh data is added only when the key is absent.
                if (!tagRcj.GetShCommon().DwgcRcjDictionary.TryGetValue(tagGc.GId, out var dw))
                {
                    tagRcj.GetShCommon().DwgcRcjDictionary.Add(tagGc.GId, sourceRcj.GetJsshDwgcCommon(sourceGc).DeepCopyWithSerialize());
                }
                RcjShCommon ssdwgcs = sourceRcj.GetSsDwgcCommon(sourceGc);
                if (!tagRcj.GetSsCommon().DwgcRcjDictionary.TryGetValue(tagGc.GId, out var ss))
                {
                    tagRcj.GetSsCommon().DwgcRcjDictionary.Add(tagGc.GId, ssdwgcs.DeepCopyWithSerialize());
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so entries copied before the failure stay
                // in tagRcj.
                EpLog.Error("UpDateRcjBackUp", "UpDateRcjBackUp", ex);
            }
        }

        public override bool CheckXmPageNeedHide(ZaoJia_GcBase currentGc_target)
        {
            // An unset or non-boolean value fails TryParse and leaves isshow false.
            bool.TryParse(currentGc_target.Xm.GetValue("JSSH", "ISSHOWFXBG"), out bool isshow);
            return isshow;
        }

        public override void GetGcInfoExtension(ZaoJia_GcBase _Gc, object info)
        {
           
            if (_Gc != null)
            {
                // An info of any other type than ReportInfo is ignored.
                ReportInfo reportInfo = info as ReportInfo;
                if (reportInfo != null)
                {                    
                    reportInfo.Ss_Jsj = _Gc.GetSsCommon().Zzj;
                    reportInfo.Sh_Jsj = _Gc.GetShCommon().Zzj;
                    // The total is first formatted with two decimals, e.g. 1234.5 becomes
                    // "1234.50", before conversion to Chinese text.
                    reportInfo.Sh_Jsj_Ucase = Alvorio.NetCore.Factory.MathExtension.ConvertToChinese(_Gc.GetShCommon().Zzj.ToString("0.00"));
                }
                
            }
        }

        public override bool JudgeIsCanOpenWindow(ZaoJia_GcBase gc)
        {
            // Only an Sh project that is not YsSh is refused.
            if (gc.IsSh() && !gc.IsYsSh())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The zhys argument plays no part in the decision; only the project's Sh and Ht flags are
        /// checked.
        /// </summary>
        public override bool JudgeIsCanOpenWindow(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
        {
            if (gc.IsSh() && gc.IsHt())
            {
                return false;
            }

            return true;
        }

        public override string GetDisplayToolTipOfDwgc(ZaoJia_GcBase gc)
        {
            string displaytooltip = "";
            if (gc == null)
            {
                return displaytooltip;
            }

            // The Sh-and-ShHt case is checked before IsDejj, so it wins when both hold.
            if (gc.IsSh() && gc.IsShHt())
            {
                displaytooltip = "辅助、项目特征全部显示";
            }
            else if (gc.IsDejj())
            {
                displaytooltip = "显示定额库、辅助";
            }
            else
            {
                displaytooltip = "显示清单定额树、辅助、项目特征全部显示";
            }
            return displaytooltip;
        }

        public override bool IsStbj_RbStatus_Show(ZaoJia_GcBase gc)
        {
            if (gc == null)
            {
                return false;
            }
            // Returns false for a null project or an Sh project in ShHt mode; true otherwise.
            if (gc.IsSh() && gc.IsShHt())
            {
                return false;
            }
            return true;
        }
        public override string GetFileExt()
        {
            return Alvorio.NetCore.Factory.Helpers.Singleton.SingletonHelper.GetSingle<CommonHelpers>().GetShXmFileExt();
        }

        public override decimal GetRcjFqSl(ZaoJia_GcBase gc, ZaoJia_Rcj oldRcj, int fq)
        {
            // Reads the TcSl of partition fq from oldRcj's Sh data for this project.
            return oldRcj.GetShCommon().GetRcjCommon(gc).DicFqData[fq].TcSl;
        }

        public override bool IsCalThisDezc(ZaoJia_GC_Dezc dezc)
        {
            // A null dezc returns false.
            if (dezc != null)
            {
                //判断定额标志不是合同内
                if (dezc.GetShExpand().DbShState != EnumDbShState.合同内)
                {
                    return true;
                }
                // A 合同内 item is excluded from calculation. Its quantity and every descendant quota
                // item's quantity are forced to 0 before returning false.
                dezc.GetShCommon().Sl = 0;
                dezc.Descendants<ZaoJia_GC_Dezc>(false)?.ForEach(o =>
                {
                    o.GetShCommon().Sl = 0;
                });
            }
            return false;
        }

        protected override bool CanDeleteDezc(ZaoJia_GC_Dezc dezc)
        {
            // Adds the requirement that the item holds no Ss data to the base check.
            return base.CanDeleteDezc(dezc) && dezc.IsHasNoSsData();
        }

        public override bool DeleteDezc(ZaoJia_GcBase curgc, ZaoJia_GC_Dezc dezc)
        {
            if (CanDeleteDezc(dezc))
            {
                return false;
            }

            // Old values are captured before the reset so each change notification carries both
            // the old and the new value.
            int oldysid = dezc.Ysid_Base;
            decimal oldSl = dezc.GetShCommon().Sl;
            var oldjsh = dezc.GetShExpand().DbShState;

            // Deletion is done by resetting the item to quantity 0, Ysid_Base 0 and state 合同内
            // rather than removing it.
            dezc.GetShCommon().Sl = 0;
            dezc.Ysid_Base = 0;
            dezc.GetShExpand().DbShState = EnumDbShState.合同内;
            
            ChangeFactory.OnChanging(curgc, dezc, nameof(dezc.Ysid_Base), oldysid, dezc.Ysid_Base);
            // Sh common and expand properties are reported under names built by DezcJsshExtension
            // rather than plain nameof.
            string propertyName1 = DezcJsshExtension.GetShCommonProperty("Sl");
            ChangeFactory.OnChanging(curgc, dezc, propertyName1, oldSl, dezc.GetShCommon().Sl);
            string propertyName2 = DezcJsshExtension.GetShExpandProperty("DbShState");
            ChangeFactory.OnChanging(curgc, dezc, propertyName2, oldjsh, dezc.GetShExpand().DbShState);

            return true;
        }

        public override string ReplaceZhysByBh(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, string oldBh)
        {
            // Inserts a blank sibling row at zhys's position in its list and gives it zhys's code.
            // The probe, not zhys, is validated with EditBh.
            ZaoJia_GC_Zhys zhys_copy_forcheck = YssStd.InsertBlank(gc, EnumInsertZhys.同级行, YssStd.GetYssItems(gc.GcGuid, zhys.Cslb).IndexOf(zhys), zhys.Cslb, 0, 0, true);
            zhys_copy_forcheck.Bh = zhys.Bh;

            byte result = YssStd.EditBh(gc, zhys_copy_forcheck, "", out string errorText);
            // zhys.Bh is restored to oldBh whatever EditBh returns.
            zhys.Bh = oldBh;
            // A result of 0 means the code was rejected. The probe is removed and the reply is
            // "0;" plus the error text.
            if (result == 0)
            {
                YssStd.DeleteYss(gc.GcGuid, new List<ZaoJia_GC_Zhys> { zhys_copy_forcheck }, true, false);
                return result + ";" + errorText;
            }
            // On success, the probe's matched list and quota data are applied to zhys before the
            // probe is deleted. The whole project is then recalculated at quota level.
            ReplaceForMatchQdDe(gc, zhys, gc, zhys_copy_forcheck, false);
            YssStd.DeleteYss(gc.GcGuid, new List<ZaoJia_GC_Zhys> { zhys_copy_forcheck }, true, false);

            GlobalZaoJia.ZaoJiaData[gc.ProjectGcGuid].Project.Cal.CalAll(gc.GcGuid, EnumCal.定额, false);
            return result + ";" + errorText;
        }

        public override void YssStdPaste_ZhysExp(ZaoJia_GcBase SourceGc, ZaoJia_GcBase TargetGc, ZaoJia_GC_Zhys selZhys_target, ZaoJia_GC_Zhys selZhys_source)
        {
            if (selZhys_target != null)
            {
                // After the shared paste field setup, the pasted row's list-association fields are
                // cleared. Its audit backup data is dropped so it does not inherit the source
                // row's audit state.
                JsshYssApi.SetYsField_ForPaste(TargetGc, selZhys_target);
                var shcomm = selZhys_target.GetShCommon(false);
                shcomm.GlQdFlag = 0;
                shcomm.GlQdId = 0;
                shcomm.GlQdMc = "";
                shcomm.IsNotPpBh = false;
                selZhys_target.ExpandModel.ClearData("JsshZhysBackup");
            }
        }

        public override bool CanDeleteDirectly(string gcGuid, List<ZaoJia_GC_Zhys> selItems)
        {
            return YssFunctions_STD.GetInstance().CanDeleteDirectly(gcGuid, selItems);
        }

        public override void DeleteHntDe(ZaoJia_GcBase gc, List<ZaoJia_GC_GclGl> lstGclGlOfHntDe)
        {
            DefaultPropertyInjectConfig config = gc.GetDefaultPropertyConfig();
            // For the length of the using block, zhys property changes made by the shared delete
            // routine go through ShZhysPropertyInject on the row's Sh data.
            config.CreateZhysPropertyChangeFunc = zhys => new ShZhysPropertyInject(zhys, zhys.GetShCommon(false));
            using (PropertyInjectHelpers.UsingPropertyInjectConfig(gc, config))
            {
                YssFunctions_STD.GetInstance().DeleteHntDe_Common(gc, lstGclGlOfHntDe);
            }
        }

        public override void SetZcsb_Gcl_Zhdj(ZaoJia_GcBase gc, ZaoJia_GC_Zhys selZhys, ZaoJia_GC_Dezc dezc, ZaoJia_Rcj rcj, bool needCalSl_De)
        {
            DefaultPropertyInjectConfig config = gc.GetDefaultPropertyConfig();
            config.CreateZhysPropertyChangeFunc = zhys => new ShZhysPropertyInject(zhys, zhys.GetShCommon(false));
            // Here both zhys and dezc changes are routed through the Sh inject wrappers while the
            // shared routine runs.
            config.CreateDezcPropertyChangeFunc = e => new ShDezcPropertyInject(e, e.GetShCommon());
            using (PropertyInjectHelpers.UsingPropertyInjectConfig(gc, config))
            {
                YssFunctions_STD.GetInstance().SetZcsb_Gcl_Zhdj_Common(gc, selZhys, dezc, rcj, needCalSl_De);
            }
        }

        public override bool CanCopyYss(string gcGuid_source, List<int> selItems, out List<ZaoJia_GC_Zhys> selItemsZhys)
        {
            // Only the output list is filtered. The returned result is the common check's, so it
            // can be true while the list ends up empty.
            bool result = YssFunctions_STD.GetInstance().CanCopyYss_Common(gcGuid_source, selItems, out selItemsZhys);
            if (selItemsZhys != null)
            {
                //不要合同内的综合单价项复制
                selItemsZhys = selItemsZhys.Where(o => o.GetShExpand().DbShState != EnumDbShState.合同内).ToList();
            }
            return result;
        }

        public override bool IsDelZhys(ZaoJia_GC_Zhys zhys)
        {
            // A row counts as deleted when the base check says so or, failing that, when it is in
            // state 合同内. A null zhys returns false.
            if (!base.IsDelZhys(zhys))
            {
                if (zhys == null)
                {
                    return false;
                }

                return zhys.GetShExpand().DbShState == EnumDbShState.合同内;
            }

            return true;
        }

        public override bool CanEditQdtz(ZaoJia_GC_Zhys zhys)
        {
            // Rows flagged IsHtn cannot have their list features edited; null and other rows can.
            if (zhys != null && zhys.GetShExpand().IsHtn)
            {
                return false;
            }

            return true;
        }
    }
}
