/*
 * Moves a list of audited bill items (Zhys) into a transferred state and then recalculates the
 * project. With submitToAudit "0", DataTransferZhys deletes items that have no Ss data and passes
 * each remaining item to UpDataZhys. UpDataZhys marks the item New, points DbShSsId at its own Id
 * and restores its fields from the Ss and Ht backups. The caller then re-links quota entries
 * (Dezc) that belonged to a previously deleted item and reapplies quantities. With "1", it only
 * calls SetQdList. Either way, the gc's undo/redo history is cleared and the whole gc is
 * recalculated.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface.Yss;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.ModelExtension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.StandardFunctions.Container;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.EpFrame;
using Alvorio.ZaoJia.NetCore.Bizlogic.Service.Yss;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.DwgcDataShToSs;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using System.IO;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.PropertyInject;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Models;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Backup;
using System.Text.RegularExpressions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using CommonHelpers = Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.ModelExtension.CommonHelpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save
{
    public partial class JsshYss : YssService, IJsshYss, IYsExtension, IMethodCallbackRefresh
    {
        [MethodCallbackRefresh]
        public virtual void DataTransferZhys(ZaoJia_GcBase curGc, List<ZaoJia_GC_Zhys> listZhys, string submitToAudit)
        {
            string msg = null;
            if (submitToAudit == "0")
            {
                // Snapshot taken before any item is updated; it is used later to count Gl links
                // whose base item is still in the list.
                var list_gcl_gl = curGc.GetGclGlList().ToList();
                var propertyConfig = curGc.GetDefaultPropertyConfig();
                // Any property-inject object created while propertyConfig is active is a
                // ZhysPropertyInjectCore built with the item's Sh data and the flag true.
                propertyConfig.CreateZhysPropertyChangeFunc = (zhys =>
                {
                    return new ZhysPropertyInjectCore(curGc, zhys, zhys.GetShCommon(), true);
                });
                var notSS = new List<ZaoJia_GC_Zhys>();
                // The loop runs backwards so that RemoveAt(i) only shifts entries already visited.
                // For example, with 3 items where items 2 and 0 lack Ss data, both are removed
                // without skipping item 1.
                for (int i = listZhys.Count - 1; i >= 0; i--)
                {
                    if (listZhys[i].IsHasNoSsData())
                    {
                        notSS.Add(listZhys[i]);
                        listZhys.RemoveAt(i);
                    }
                }
                // The items without Ss data are deleted in one call, which runs even when notSS is
                // empty.
                YssStd.DeleteYss(curGc.GcGuid, notSS, true);
                using (curGc.UsingPropertyInjectConfig(propertyConfig))
                {
                    // Ids are taken after the removals, so only retained items count as valid link
                    // targets below.
                    var zhysIds = listZhys.Select(s => s.Id).ToList();

                    // The success flag is ignored; targetGc is passed to TargetGcCheckAndCopyJjcx
                    // after the loop either way.
                    ShToSsHelpers.TryOpenAndSearchSsGc(curGc, out var targetGc);

                    foreach (var zhys in listZhys)
                    {
                        List<ZaoJia_GC_Dezc> listDezc = null;

                        //调取该项目的原始清单ID
                        int dbShSsId_zhys = zhys.GetSsCommon().DbShSsId;
                        // Linked quota entries must be found before UpDataZhys runs, because it
                        // overwrites DbShSsId with zhys.Id and sets the state to New. After that
                        // call, neither the original id nor the Deleted state is available.
                        if (zhys.ZhysLb == 0 &&
                            zhys.GetShExpand().DbShState == EnumDbShState.Deleted)
                        {
                            listDezc = curGc.GetListDezc().Where(o => o.Ysid_Base == dbShSsId_zhys).ToList();
                        }

                        UpDataZhys(curGc, zhys, submitToAudit);

                        // listDezc is non-null only for items that were Deleted before the update.
                        // The New check confirms that UpDataZhys got past its early return.
                        if (listDezc != null && zhys.ZhysLb == 0 &&
                            zhys.GetShExpand().DbShState == EnumDbShState.New)
                        {
                            // Each distinct Ysid of a moved entry is recorded once, so its parent
                            // item can be revived below.
                            HashSet<int> fyDeId = new HashSet<int>();
                            foreach (var dezc in listDezc)
                            {
                                // The entry is re-pointed from the old Ss id to the item's own Id,
                                // and its quantities are taken from the SsHt backup and the Ss Hl.
                                dezc.Ysid_Base = zhys.Id;
                                dezc.Sl_De = dezc.GetSsHtBackup().Sl;
                                dezc.Sl = dezc.GetSsCommon().Hl;
                                dezc.GetShExpand().SetCurrentDbShState(EnumDbShState.New);
                                if (!fyDeId.Contains(dezc.Ysid))
                                {
                                    fyDeId.Add(dezc.Ysid);
                                }
                            }

                            var systemZhys = curGc.GetFbfxAndCsxmList().Where(o => fyDeId.Contains(o.Id));
                            if (systemZhys != null)
                            {
                                // Only parents still marked Deleted are revived, and their Sh
                                // quantity is reset to the Ss quantity.
                                systemZhys.ForEach(a =>
                                {
                                    if (a.GetShExpand().GetCurrentDbShState() == EnumDbShState.Deleted)
                                    {
                                        a.GetShExpand().SetCurrentDbShState(EnumDbShState.New);
                                        a.GetShCommon().Sl = a.GetSsCommon().Sl;
                                    }
                                });
                            }
                        }
                        if (zhys.ZhysLb == 0)
                        {
                            if (zhys.IsGl)
                            {
                                // Counts Gl rows that link this item to a base item that is still
                                // in the transfer list.
                                int count = list_gcl_gl.Count(s =>
                              s.GldeId == zhys.Id && zhysIds.Contains(s.BaseId));
                                bool whereClauseResult = false;

                                // whereClauseResult becomes true only when the item's GldeId is a
                                // retained item and is also a child of the same parent.
                                if (zhysIds.Contains(zhys.GldeId) &&
                                    zhys.Parent is ZaoJia_GC_Zhys parent)
                                {
                                    whereClauseResult = parent.GetZhysChildren().Select(s => s.Id).Contains(zhys.GldeId);
                                }
                                // If there is no retained link or no sibling match, Jss is set to
                                // the Sh quantity as text and Q is reapplied, so the item no
                                // longer depends on the link.
                                if (count == 0 || !whereClauseResult)
                                {
                                    var de = zhys.Q;
                                    zhys.GetShCommon().Jss = zhys.GetShCommon().Sl.ToString();
                                    YssStd.EditQ(curGc, zhys, de,
                                        zhys.GetShCommon().Jss);
                                    SetIsSpecialField(curGc, zhys.Parent as ZaoJia_GC_Zhys);
                                }

                            }
                            else
                            {
                                // Items that are not Gl get their quantity recomputed by
                                // EditSl_Glde.
                                YssStd.EditSl_Glde(curGc, zhys, true);
                            }
                        }
                    }
                    CommonHelpers.TargetGcCheckAndCopyJjcx(targetGc, curGc);
                }
                // Runs once after all items are processed, so the recalculation sees the final
                // quantities.
                CommonStd.ReCalFyDe_Azfy(curGc);
            }
            // This is a separate test, not an else. Any value other than "0" or "1" skips both
            // branches and only clears undo/redo and recalculates.
            if (submitToAudit == "1")
            {
                using (new SsReMatchHeplper(curGc))
                {
                    ShToSsHelpers.SetQdList(curGc, listZhys, ref msg);
                }
            }
            // The transfer edits are therefore not left in the gc's undo/redo stack.
            xmTree_STD.ClearGcUndoRedo(curGc.GcGuid);
            GlobalZaoJia.ZaoJiaData[curGc.ProjectGcGuid].Project.Cal.CalAll(curGc.GcGuid);
        }
        /// <summary>
        /// Items with ZhysLb 3 or 4, and null items, are skipped. Exceptions are logged and
        /// swallowed, so one failing item does not stop the caller's loop.
        /// </summary>
        protected virtual void UpDataZhys(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys zhys, string submitToAudit)
        {
            try
            {
                if (zhys == null || zhys.ZhysLb == 3 || zhys.ZhysLb == 4) return;
                zhys.GetShExpand().DbShState = EnumDbShState.New;
                zhys.GetSsCommon().DbShSsId = zhys.Id;

                if (submitToAudit == "0")
                {
                    // The old Cysl is captured so that EditJsSl later receives both the before and
                    // after values.
                    decimal cysl_ys = zhys.GetShCommon().Cysl;
                    // When the Ss data is empty, the method returns after setting the state and
                    // id, so the child updates at the end do not run either.
                    if (zhys.GetSsCommon().CheckIsEmptyData()) return;

                    // These Sh values are read before BackupCommonData and restored after it.
                    int glqdId = zhys.GetShCommon().GlQdId;
                    string zjsw = zhys.GetShCommon().ZjSm;
                    var jsType = zhys.GetShCommon().JsType;
                    var yjmd5 = zhys.GetShCommon().YjFileMd5;

                    zhys.GetShExpand().BackupCommonData("Ss", "Sh");
                    var zhysShbackup = zhys.GetBackup();
                    // The SsHt slot is copied into Ht when the item's backup dictionary has it;
                    // otherwise the Ss slot is used.
                    if (zhys.ExpandModel["JsshZhysBackup"] is JsshZhysBackup backup
                        && backup.DataDictionary.ContainsKey("SsHt"))
                    {
                        zhysShbackup.CopyBackup("SsHt", "Ht");
                    }
                    else
                    {
                        zhysShbackup.CopyBackup("Ss", "Ht");
                    }
                    var yjmd5_ss = zhys.GetShCommon().YjFileMd5;
                    // This applies only when the item had evidence-file hashes before the copy and
                    // has none after it. Each semicolon-separated entry names a folder under
                    // "依据文件", next to the project cache folder, and that folder is deleted
                    // recursively. For example, "a;b;" removes folders a and b.
                    if (!string.IsNullOrEmpty(yjmd5) && string.IsNullOrEmpty(yjmd5_ss))
                    {
                        var path = Path.Combine(Directory.GetParent(curGc.GetProject().CachePath)?.FullName, "依据文件");
                        //删除审查工程中被删除的依据文件！
                        foreach (var item in yjmd5.Split(";", StringSplitOptions.RemoveEmptyEntries))
                        {
                            if (Directory.Exists(Path.Combine(path, item)))
                            {
                                Directory.Delete(Path.Combine(path, item), true);
                            }
                        }
                    }
                    zhys.Bh = zhys.GetSsBackup().Bh;
                    zhys.Mc = zhys.GetSsBackup().Mc;
                    zhys.Qdtz = zhys.GetSsBackup().Qdtz;
                    // The current unit is kept so that EditDw gets the previous value after Dw is
                    // overwritten from the Ss backup.
                    var dw = zhys.Dw;
                    zhys.Dw = zhys.GetSsBackup().Dw;
                    zhys.Xh = zhys.GetSsBackup().Xh;
                    zhys.Qfid = zhys.GetSsBackup().Qfid;
                    YssFunctions_STD.GetInstance().EditDw(curGc.GcGuid, zhys, "Dw", dw, 1);
                    if (ShToSsHelpers.TryOpenAndSearchSsGc(curGc, out var ssGc))
                    {
                        var ssCommon = zhys.GetSsCommon();
                        // For DbSh gcs, the lookup uses DbShSsId, or 0 when the Ss data is empty.
                        // Other gcs look up by the item's own Id.
                        var searchId = curGc.IsDbSh()
                            ? (ssCommon.CheckIsEmptyData() ? 0 : zhys.GetSsCommon().DbShSsId)
                            : zhys.Id;
                        if (ssGc.TryGetZhysByYsId(searchId, out var ssZhys))
                        {
                            zhys.Bz = ssZhys.Bz;
                            // CsfyBj is copied only for ZhysLb 2 items.
                            if (zhys.ZhysLb == 2)
                            {
                                zhys.CsfyBj = ssZhys.CsfyBj;
                            }
                        }
                    }
                    zhys.GetShCommon().GlQdId = glqdId;
                    // JsType is restored only when the gc is not a JsSh gc.
                    if (!curGc.IsJsSh())
                    {
                        zhys.GetShCommon().JsType = jsType;
                    }
                    // ZjSm is replaced only when stripping the bracketed part leaves some text.
                    var sw = SetZjSm(zjsw);
                    if (!string.IsNullOrEmpty(sw))
                    {
                        zhys.GetShCommon().ZjSm = sw;
                    }
                    //更改的 单价、合价、工程量
                    zhys.SetZhdj(zhys.GetHtBackup().Zhdj);
                    zhys.SetZhhj(zhys.GetHtBackup().Zhhj);
                    zhys.SetYssl(zhys.GetHtBackup().Yssl);
                    (zhys.GetPropertyInject() as IZhysPropertyInject).RefreshCommon(zhys);
                    EditJsSl(curGc, zhys, "Cysl", cysl_ys, zhys.GetShCommon().Cysl);
                }

                // Type 0 items update their quota entries and Jjcx data, and type 1 items update
                // their quantity and split-quantity data.
                if (zhys.ZhysLb == 0)
                {
                    UpDataDezc(curGc, zhys, submitToAudit);
                    UpDataJjcx(curGc, zhys, submitToAudit);
                }
                else if (zhys.ZhysLb == 1)
                {
                    UpDataGclJss(curGc, zhys, submitToAudit);
                    UpDataFqGcl(curGc, zhys, submitToAudit);
                }
                // Cslb 0 items are matched through the Fbfx helper, and all others through the
                // Djcs helper.
                if (zhys.Cslb == 0)
                {
                    GlobalEpFrameFunctions.CreateObjectWithParams<DbShMatchedCallbackHelper>(typeof(DbShMatchedCallbackHelper), curGc.GetProject(), curGc.GetProject()).GetDwgcEditHelper(curGc, curGc).FbfxMatchHelper.DeMatchHelpers.SetZcSb(zhys);
                }
                else
                {
                    GlobalEpFrameFunctions.CreateObjectWithParams<DbShMatchedCallbackHelper>(typeof(DbShMatchedCallbackHelper), curGc.GetProject(), curGc.GetProject()).GetDwgcEditHelper(curGc, curGc).DjcsMatchHelper.DeMatchHelpers.SetZcSb(zhys);

                }


            }
            catch (Exception ex)
            {
                EpLog.Error("UpDataZhys", nameof(UpDataZhys), ex);
            }
        }
        /// <summary>
        /// Removes only the first bracketed segment, matched non-greedily. For example, "a[1]b[2]"
        /// gives "ab[2]" and "abc[x]def" gives "abcdef". "[x]" gives "", which the caller treats as
        /// no change.
        /// </summary>
        public string SetZjSm(string oldZjsm)
        {
            if (!string.IsNullOrEmpty(oldZjsm) && oldZjsm.Contains("[") && oldZjsm.Contains("]"))
            {
                var reg = @"\[(.*?)\]";
                var doubleBracketMatch = Regex.Match(oldZjsm, reg);
                int startIndex;
                int endIndex;

                if (doubleBracketMatch.Success)
                {

                    startIndex = doubleBracketMatch.Index;
                    endIndex = doubleBracketMatch.Index + doubleBracketMatch.Length;

                }
                else
                {
                    // This is reached when both brackets are present but not in "[...]" order, for
                    // example "]a[".
                    return "";
                }

                return oldZjsm.Substring(0, startIndex) + oldZjsm.Substring(endIndex);

            }
            // Null, empty, or text without both brackets gives "".
            return "";
        }
    }
}
