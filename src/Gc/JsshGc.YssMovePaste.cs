/*
 * Hooks that JsshGc uses when Zhys items are moved, pasted or copied between Gc objects. The
 * Can…/JudgePaste methods decide whether an operation may go ahead, and some also return a message
 * explaining why it cannot. The remaining methods carry data from a source item to a target item:
 * expand data, property-inject configuration, Jss rows and Jjcx rates. SetDwhzFl copies Fl values
 * from Jjcx detail rows onto Dwhz rows, and the quantity methods fill Sl/Cysl/Jss on the JsCommon
 * models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.CommonAPI;
using Alvorio.ZaoJia.NetCore.ControlFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Enums;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc
{
    public partial class JsshGc : IJsshGc
    {
        /// <summary>
        /// Each Dwhz row takes the Fl of the first detail row in lstJjcxMx whose FyBh maps, through
        /// GetXmlbFromJjcx, to the same Xmlb as the row. Detail rows are looked up by Qfid.
        /// </summary>
        private void SetDwhzFl(ZaoJia_GcBase tagGc,DictionaryEx<int, ListEx<ZaoJia_GC_JjcxMx>> lstJjcxMx)
        {
            // Per-row Qfid lookup is used when the project is flagged IsDuoQuFei or when the
            // DWGC/DuoQuFeiMode value is exactly "0".
            var isDqf = GlobalZaoJia.ZaoJiaData[tagGc.ProjectGcGuid].IsDuoQuFei || "0".Equals(tagGc.GetValue("DWGC", "DuoQuFeiMode"));

            var jjcxFun = JjcxFunctions_STD.GetInstance(tagGc.GcGuid);

            // A null Dwhz list, or one of another type, leaves the method with nothing changed.
            if (!(tagGc.GcData(EpDataType.Dwhz, false) is ListEx<ZaoJia_GC_Dwhz> lstDwhz)) return;

            if (isDqf)
            {
                lstDwhz.ForEach(o =>
                {
                    // Rows whose Qfid has no entry in lstJjcxMx keep their current Fl.
                    if (lstJjcxMx.ContainsKey(o.Qfid))
                    {
                        // Only the first match is taken, so if two detail rows map to one Xmlb,
                        // the earlier one supplies the rate.
                        var tagMxs = lstJjcxMx[o.Qfid].FirstOrDefault(a => jjcxFun.GetXmlbFromJjcx(a.FyBh) == o.Xmlb);
                        if (tagMxs != null)
                        {
                            o.GetJsCommon().Fl = tagMxs.Fl;
                        }
                    }
                });
            }
            else
            {
                var lstJjcx = tagGc.GcData(EpDataType.Jjcx, false) as ListEx<ZaoJia_GC_Jjcx>;
                // Every Dwhz row uses this single Qfid, that of the first Jjcx flagged IsMrqf,
                // whatever its own Qfid is.
                var mrqf = lstJjcx.FirstOrDefault(o => o.IsMrqf);
                // If that Qfid has no detail rows, no Fl is changed.
                if (!lstJjcxMx.ContainsKey(mrqf.Qfid))
                {
                    return;
                }
                lstDwhz.ForEach(o =>
                {
                    ZaoJia_GC_JjcxMx tagMxs = lstJjcxMx[mrqf.Qfid].FirstOrDefault(a => jjcxFun.GetXmlbFromJjcx(a.FyBh) == o.Xmlb);
                    if (tagMxs != null)
                    {
                        o.GetJsCommon().Fl = tagMxs.Fl;
                    }
                });
            }
        }

        /// <summary>
        /// The Gc's property-inject configuration is in effect only inside the using block, which
        /// covers the SetGcMrJjcx call. That call's int result is passed back.
        /// </summary>
        public int SetDefaultJjcx(string GcGuid, int seljjcxId)
        {
            ZaoJia_GcBase gc = CommonFunctions_STD.GetInstance().Gc(GcGuid);
            using (gc.UsingPropertyInjectConfig(gc.GetPropertyConfig()))
            {
                return JjcxView.GetInstance().SetGcMrJjcx(GcGuid, seljjcxId);
            }
        }

        public void ReplaceBlackZhysToQd(ZaoJia_GcBase gc, ZaoJia_Qd_Qdxm qdxm, ZaoJia_GC_Zhys SelZhys)
        {
            // Items with ZhysLb 0 get a new blank sibling that is filled from qdxm. All other
            // items are filled in place.
            if (SelZhys.ZhysLb == 0)
            {
                // Walks up the Parent chain to the first ancestor whose Cch is 0, stopping at
                // null.
                ZaoJia_GC_Zhys father = SelZhys.Parent as ZaoJia_GC_Zhys;
                while (true)
                {
                    if (father == null)
                    {
                        break;
                    }
                    if (father.Cch == 0)
                    {
                        break;
                    }
                    father = father.Parent as ZaoJia_GC_Zhys;
                }

                // If no such ancestor exists, nothing is inserted.
                if (father != null)
                {
                    // Cslb 0 selects list 0, anything else selects list 1. The insert index is the
                    // position of the ancestor's parent plus that parent's descendant count. For
                    // example, position 5 with 3 descendants gives index 8, so the blank lands
                    // after that parent's subtree.
                    int index = (SelZhys.Cslb == 0 ? YssStd.GetItems(gc, 0) : YssStd.GetItems(gc, 1)).IndexOf((father.Parent as ZaoJia_GC_Zhys)) + father.Parent.Descendants<ZaoJia_GC_Zhys>(false).Count;
                    ZaoJia_GC_Zhys newZhys = YssStd.InsertBlank(gc, EnumInsertZhys.SiblingNext, index, SelZhys.Cslb);
                    YssStd.ThZhysUseQdxm(gc, newZhys, qdxm);
                }
            }
            else
            {
                bool changeTreeData = false;
                // Tree data is flagged for change only when the selected item is itself blank.
                if (SelZhys.IsBlank)
                {
                    changeTreeData = true;
                }
                YssStd.ThZhysUseQdxm(gc, SelZhys, qdxm, 0, changeTreeData);
            }


        }

        /// <summary>
        /// Sets both the item and its JsCommon model to a quantity of 1, with Q and Jss holding the
        /// text "1" from the G0 format. A null item is ignored.
        /// </summary>
        public virtual void SetGcl_ForGcState(ZaoJia_GC_Zhys zhys)
        {
            if (zhys == null) return;
            zhys.Yssl = 1;
            zhys.Cysl = 1;
            zhys.Q = zhys.Cysl.ToString("G0");
            ZhysJsCommon zhysModel = GetZhysJsCommon(zhys);
            zhysModel.Sl = 1;
            zhysModel.Cysl = 1;
            zhysModel.Jss = zhysModel.Cysl.ToString("G0");
        }

        /// <summary>
        /// Copies the item's Yssl, Cysl and Q, read through its getters, into the Jssh model
        /// obtained for gc.
        /// </summary>
        public virtual void InitialSlAndJss(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
        {
            var zhysModel = zhys.GetJsshCommon(gc);
            zhysModel.Sl = zhys.GetYssl();
            zhysModel.Cysl = zhys.GetCysl();
            zhysModel.Jss = zhys.GetQ();
        }

        public virtual string GetColumnName_ForEnterKey(byte qdlb)
        {
            // Only qdlb 0 gives the fbfx column; every other value gives the Csxm column.
            if (qdlb == 0)
            {
                return "fbfx_JsSl";
            }
            else
            {
                return "Csxm_JsSl";
            }
        }

        public virtual string GetSlOrCysl_BoundPropertyName_ForEnterKey(bool isDw)
        {
            if (isDw)
            {
                // The property name is the StaticVar prefix followed by Sl or Cysl.
                return StaticVar.GetJsshFieldNameBefore_WithBaseData(true) + "Sl";
            }
            else
            {
                return StaticVar.GetJsshFieldNameBefore_WithBaseData(true) + "Cysl";
            }

        }

        /// <summary>
        /// Restrictions apply only when gc is Js or Sh and is either Sh or a Js contract project.
        /// Every other case returns true with an empty message.
        /// </summary>
        public bool CanMoveYss(ZaoJia_GcBase gc, List<ZaoJia_GC_Zhys> lstSelYss, string moveMsg, out string msgContent)
        {
            msgContent = "";
            if (gc.IsJsOrSh())
            {
                if (gc.IsSh() || (gc.IsJs() && gc.IsHt()))
                {
                    // An empty moveMsg is treated as a reorder within place. Any moveMsg other
                    // than "", "2" or "3" is allowed.
                    if (moveMsg == "")
                    {
                        byte[] arr = new byte[] { 1, 2, 3 };
                        // ZhysLb 1, 2 or 3 items inside the contract cannot be reordered in a
                        // contract project that is only Jssh or is Js.
                        if (lstSelYss.Any(o => arr.Contains(o.ZhysLb) && o.IsHtn(gc)) && gc.IsHt())
                        {
                            if (gc.IsOnlyJssh() || gc.IsJs())
                            {
                                msgContent = "合同：分部、清单、措施不能上移下移";
                                return false;
                            }
                        }
                        // ZhysLb 0 items inside the contract are blocked unless the gc is YsSh.
                        if (!gc.IsYsSh() && lstSelYss.Any(o => o.ZhysLb == 0 && o.IsHtn(gc)))
                        {
                            msgContent = "合同内的定额不允许移动";
                            return false;
                        }
                    }
                    else if (moveMsg == "2" || moveMsg == "3")
                    {
                        // Moves "2" and "3" are always refused. The message is chosen in order: Sh
                        // stage first, then any item outside the contract, then the contract
                        // message.
                        if (gc.IsSh())
                        {
                            msgContent = "审核阶段，定额不允许移出当前清单";
                        }
                        else if (lstSelYss.Any(o => !o.IsHtn(gc)))
                        {
                            msgContent = "结算阶段，定额不允许移出当前清单";
                        }
                        else
                        {
                            msgContent = "合同内的定额不允许移动";
                        }
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
            return true;
        }

        public bool CanMoveFbfx(ZaoJia_GcBase gc, List<ZaoJia_GC_Zhys> lstSelYss, int dropIndex, out string msgContent)
        {
            msgContent = "";
            // Any drag in a contract project is refused.
            if (gc.IsHt())
            {
                msgContent = "合同工程内限制拖动";
                return false;
            }
            return true;
        }

        public bool SetSourcePropertyInject(ZaoJia_GcBase currentGc_target, ZaoJia_GC_Zhys sourceZhys, ZaoJia_GC_Zhys tagZhys, ZaoJia_GcBase sourceGc)
        {
            // The clone happens only when both Gc objects share a GcState. The result reports
            // whether it happened.
            if (sourceGc.GcState == currentGc_target.GcState)
            {
                sourceZhys.ClonePropertyInjectHelper(tagZhys);
                return true;
            }
            return false;
        }

        public void ClearSourcePropertyInject(ZaoJia_GcBase currentGc_target, ZaoJia_GC_Zhys sourceZhys)
        {
            sourceZhys.ClearPropertyInjectConfig();
        }

        public virtual void SetYssExpandModel_ForPasteEx(ZaoJia_GcBase currentGc_target, ZaoJia_GC_Zhys tagZhys, ZaoJia_GC_Zhys sourceZhys, ZaoJia_GcBase sourceGc)
        {
            try
            {
                if (tagZhys == null || sourceZhys == null)
                    return;
                // Backup records are cleared after the copy, so the pasted item does not carry the
                // source's JsshZhysBackup data.
                tagZhys.ExpandModel.CopyData(sourceZhys.ExpandModel);
                //粘贴铺助记录清除
                tagZhys.ExpandModel.Get<Common.Models.ShExpand.ZhysShExpand>().ClearData("JsshZhysBackup");
            }
            catch (Exception e)
            {
                // Failures are logged and not rethrown, so the paste goes on without the expand
                // data.
                this.EpLog.Error("SetYssExpandModel_ForPasteEx", "", e);
            }
        }

        public bool JudgePaste(ZaoJia_GcBase gcSource, ZaoJia_GcBase gcTarget)
        {
            // A missing or unparseable ISJSFQ value leaves IsJsFq false, which allows cross-Gc
            // pasting. A value such as "True" enables the restriction.
            bool.TryParse(gcTarget.GetValue("JSSH", "ISJSFQ"), out var IsJsFq);
            //如果是结算分区，就不允许跨分区粘贴
            if (IsJsFq)
            {
                if (gcSource.GcGuid != gcTarget.GcGuid)
                {

                    return false;
                }
            }
            return true;
        }

        public void InsertGclJssForCopy(Dictionary<int, IList<ZaoJia_GC_Gcljss>> DicJssCopy, Dictionary<int, IList<ZaoJia_GC_GcljssBl>> DicJssBlCopy, string gcGuid_Paste, ZaoJia_GC_Zhys selZhys, ZaoJia_GC_Zhys selZhys_src, ZaoJia_GcBase CurrentGc_copy, ZaoJia_GcBase CurrentGc_target)
        {
            var yssStd = YssFunctions_STD.GetInstance();

            // The flag is read from the copy source, not from the paste target.
            bool.TryParse(CurrentGc_copy.GetValue("JSSH", "ISJSFQ"), out var IsJsFq);
            //结算阶段定额粘贴到合同工程，只粘贴定额信息，就不需要粘贴结算模型的数据
            if (CurrentGc_copy.IsHt() && IsJsFq && !CurrentGc_target.IsHt())
            {
                yssStd.ClearJssOfZhys(gcGuid_Paste, selZhys);
                return;
            }
            yssStd.YsInsertGclJss_ForCopy(DicJssCopy, DicJssBlCopy, gcGuid_Paste, selZhys, selZhys_src);
        }

        public void SetJjcxFl_Zhys4Paste(ZaoJia_GcBase gc, ZaoJia_GC_Zhys selZhys_target, ZaoJia_GC_Zhys selZhys_source)
        {
            var yssStd = YssFunctions_STD.GetInstance();
            // Each of the four rate types, CL, RG, JX and ZC, is copied separately from source to
            // target.
            yssStd.SetJjcxFl_Zhys(selZhys_target, selZhys_source, EnumFlType.CL_FL);
            yssStd.SetJjcxFl_Zhys(selZhys_target, selZhys_source, EnumFlType.RG_FL);
            yssStd.SetJjcxFl_Zhys(selZhys_target, selZhys_source, EnumFlType.JX_FL);
            yssStd.SetJjcxFl_Zhys(selZhys_target, selZhys_source, EnumFlType.ZC_FL);
        }

        public virtual void SetRcjIsUser(ZaoJia_GcBase gc, ZaoJia_Rcj rcj)
        {
            if (gc == null || rcj == null) return;

            foreach (var item in rcj.GetJsCommon().DwgcRcjDictionary)
            {
                // Only the dictionary entry whose key equals gc.GId is marked IsUse. Every other
                // entry is set to false.
                item.Value.IsUse = gc.GId.Equals(item.Key);
            }
        }
    }
}
