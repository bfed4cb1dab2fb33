/*
 * Implements the SH-mode variant of the project calculation service, registered for two service
 * interfaces. Most members read or write SH-specific data that entities expose through
 * GetShCommon, GetShExpand or GetCurRcjShCommon, rather than their own base fields. The larger
 * paths are as follows. GetTongJiJxfDezcRcj totals resource usage from dezc rows into cloned
 * resources. The paste members copy expand models and quantities between line items.
 * ReplaceForMatchQdDe wraps replacement in undo snapshots. SaveZjcsMb writes a measure template as
 * XML and then overwrites that file with its encrypted text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Encrypt;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.ControlFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Core.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Enums;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Backup;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand.Options;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc;
using MonitoredUndo;
using System.Xml.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc
{
    [ServiceImplAttr(typeof(IGcStateFun), ImplType.Shj)]
    [ServiceImplAttr(typeof(IShFun), ImplType.Shj)]
    public partial class ShGc : JsshGc, IShFun
    {
        /// <summary>
        /// Both helpers start null and are filled on first access through the properties below, so
        /// code should go through the properties and never read these fields directly.
        /// </summary>
        private CommonDataJsToSh _jsToShHelpers;
        private IJsshRcj _jsshRcjApi;
        private CommonDataJsToSh JsToShHelpers => _jsToShHelpers ??= SingletonHelper.GetSingle<CommonDataJsToSh>();
        /// <summary>
        /// Virtual so a subclass can supply a different resource API; the default is fetched lazily
        /// from SingletonHelper and cached.
        /// </summary>
        protected virtual IJsshRcj JsshRcjApi => _jsshRcjApi ??= SingletonHelper.GetSingle<IJsshRcj>();

        /// <summary>
        /// The SH implementation never reports the Yssh mode; overriding types may return true.
        /// </summary>
        public virtual bool IsYssh(ZaoJia_GcBase Gc) => false;

        /// <summary>
        /// Sums the dezc usage of every resource attached to the given item, then returns clones of
        /// those resources with Sl set to the total, in first-seen order.
        /// </summary>
        public override List<ZaoJia_Rcj> GetTongJiJxfDezcRcj(ZaoJia_GcBase gc, ZaoJia_Rcj currentJx)
        {
            // A custom property-inject config makes dezc property changes use
            // ShDezcPropertyInject; it stays active only inside the using block below.
            var di = gc.GetDefaultPropertyConfig();
            di.CreateDezcPropertyChangeFunc = o => new ShDezcPropertyInject(o, o.GetShCommon());
            using (gc.UsingPropertyInjectConfig(di))
            {
                // slDic holds the running quantity per resource id, and rcjOrder remembers each
                // id's first appearance so the output order is stable.
                Dictionary<int, decimal> slDic = new Dictionary<int, decimal>();
                List<int> rcjOrder = new List<int>();

                //依次处理dezc表 中符合要求的dezc数据，为计算总量每个人材机及对应的用量计算，
                RcjViewCommonFunctions rcjView = RcjViewCommonFunctions.GetInstance();
                List<ZaoJia_GC_Dezc> lst;

                // Lb 3 takes the dezc list from the gc itself; every other Lb value takes the
                // project-wide list.
                if (3 == gc.Lb)
                {
                    lst = rcjView.GetGcDezcList(gc);
                }
                else
                {
                    lst = rcjView.GetProjectDezcList(gc);
                }

                // Only rows that are not deleted and that belong to currentJx are used; their
                // children carry the per-resource quantities.
                foreach (var desc in lst.Where(o => !o.IsDel && o.RcjId == currentJx.Id))
                {
                    foreach (var dezc in desc.Children.OfType<ZaoJia_GC_Dezc>())
                    {
                        int rcjId = dezc.RcjId;
                        // Quantities for a repeated id add up. For example, children A 2, B 1, A 3
                        // give A 5 and B 1, in the order A, B.
                        if (slDic.ContainsKey(rcjId))
                        {
                            slDic[rcjId] += dezc.Sl_De;
                        }
                        else
                        {
                            slDic.Add(rcjId, dezc.Sl_De);
                            rcjOrder.Add(rcjId);
                        }
                    }
                }

                Dictionary<int, ZaoJia_Rcj> xmRcjDic = gc.GetXmRcjDic();

                List<ZaoJia_Rcj> returnLst = new List<ZaoJia_Rcj>();

                foreach (var rcjId in rcjOrder)
                {
                    // Ids missing from the item-resource dictionary are dropped silently.
                    if (xmRcjDic.TryGetValue(rcjId, out var rcj) && slDic.TryGetValue(rcjId, out var sl))
                    {
                        // The clone gets the summed quantity, so the shared resource in xmRcjDic
                        // keeps its own Sl.
                        var clonerRcj = rcjView.CloneRcj(rcj);
                        clonerRcj.Sl = sl;
                        returnLst.Add(clonerRcj);
                    }
                }

                return returnLst;
            }
        }

        // 根据此时的实体返回是否启用
        public override bool IsCurGcExistRcj(ZaoJia_GcBase gc, ZaoJia_Rcj rcj)
        {
            // A null gc, a null rcj, missing SH data or any exception all give false; only an
            // existing entry's IsUse can give true.
            try
            {
                if (gc != null)
                {
                    var xmrcj = rcj?.GetShDwgcCommon(gc);
                    if (xmrcj != null)
                    {
                        return xmrcj.IsUse;
                    }
                }
                return false;

            }
            catch (Exception e)
            {
                return false;
            }
        }
        public override bool GetIsJgcl(ZaoJia_Rcj rcj, ZaoJia_GcBase gc)
        {
            // Ghfs equal to 1 is what marks a resource as Jgcl here.
            return rcj.GetCurRcjShCommon(gc).Ghfs
                == 1;
        }

        public override void SetRcjIsUser(ZaoJia_GcBase gc, ZaoJia_Rcj rcj)
        {
            if (gc == null || rcj == null)
            {
                return;
            }

            // Sets IsUse to true only on the dictionary entry whose key equals gc.GId; every other
            // entry is set to false.
            foreach (var jsshCommon in rcj.GetShCommon().DwgcRcjDictionary)
            {
                jsshCommon.Value.IsUse = gc.GId.Equals(jsshCommon.Key);
            }
        }

        public override void CreateNewGc() 
            => GlobalData.SendMessage("main", "CreateHomeJsshNewXm", EnumGcState.采购商);

        protected override ZhysJsCommon GetZhysJsCommon(ZaoJia_GC_Zhys zhys) => zhys.GetShCommon();

        public override decimal GetZhysSl(ZaoJia_GC_Zhys zaoJia_GC_Zhys) => zaoJia_GC_Zhys.GetShCommon().Sl;
        public override decimal GetZhysCysl(ZaoJia_GC_Zhys zhys) => zhys.GetShCommon().Cysl;
        public override string GetZhysQ(ZaoJia_GC_Zhys zhys) => zhys.GetShCommon().Jss;
        /// <summary>
        /// Goes through GetZhysJsCommon, which returns the same SH common object the neighbouring
        /// setters use.
        /// </summary>
        public override void SetQ_ForZhys(ZaoJia_GC_Zhys zhys, string q) => GetZhysJsCommon(zhys).Jss = q;
        public override void SetCysl_ForZhys(ZaoJia_GC_Zhys zhys, decimal sl) => zhys.GetShCommon().Cysl = sl;
        public override void SetYssl_ForZhys(ZaoJia_GC_Zhys zhys, decimal sl) => zhys.GetShCommon().Sl = sl;

        /// <summary>
        /// Resets both the entity's own quantities and its SH copies to 1.
        /// </summary>
        public override void SetGcl_ForGcState(ZaoJia_GC_Zhys zhys)
        {
            if (zhys == null)
            {
                return;
            }

            zhys.Yssl = 1M;
            zhys.Cysl = 1M;
            // Q is built after Cysl is assigned, so it becomes the text "1"; the same order holds
            // for Jss below.
            zhys.Q = zhys.Cysl.ToString("G0");

            var com = GetZhysJsCommon(zhys);
            com.Sl = 1M;
            com.Cysl = 1M;
            com.Jss = com.Cysl.ToString("G0");
        }

        #region 订制上SH换算的撤销重做回调
        /// <summary>
        /// Undo/redo callback: when the state object is a gc, the whole gc is recalculated with
        /// list ordering, so totals match the restored values.
        /// </summary>
        public void UndoRedoCallBack(IEnumerable<IChange> arg1, object arg2)
        {
            if (arg2 is ZaoJia_GcBase gc)
            {
                GlobalZaoJia.ZaoJiaData[gc.ProjectGcGuid].Project.Cal.CalAll(gc.GcGuid, EnumCal.清单排序,
                    false); //撤销重做后重算
            }
        }
        #endregion

        /// <summary>
        /// A qdlb of 0 picks the fbfx column; any other value picks the Csxm column.
        /// </summary>
        public override string GetColumnName_ForEnterKey(byte qdlb) => qdlb==0? "fbfx_SdSl" : "Csxm_SdSl";
        /// <summary>
        /// Both names share the base-data prefix from StaticVar and differ only by the Sl or Cysl
        /// suffix.
        /// </summary>
        public override string GetSlOrCysl_BoundPropertyName_ForEnterKey(bool isDw)
            => isDw
                ? StaticVar.GetJsshFieldNameBefore_WithBaseData() + "Sl"
                : StaticVar.GetJsshFieldNameBefore_WithBaseData() + "Cysl";

        public override bool GetZhysIsHtwUnmatched(ZaoJia_GC_Zhys zaoJia_GC_Zhys) =>
            zaoJia_GC_Zhys.IsHasNoSsData();

        public override bool Paste_Yss(string gcGuid_target, int selZhysId_target, bool IsPasteQd, bool isCut, out List<ZaoJia_GC_Zhys> lstPaste) 
            => YssView.GetInstance().Paste_YssCommon(gcGuid_target, selZhysId_target, IsPasteQd, isCut, out lstPaste);

        public override void SetYssExpandModel_ForPasteEx(ZaoJia_GcBase currentGc_target, ZaoJia_GC_Zhys tagZhys, ZaoJia_GC_Zhys sourceZhys, ZaoJia_GcBase sourceGc)
        {
            // Within one gc state, the expand data is copied and the Ss and JsshZhysBackup entries
            // are then cleared, so pasted items carry no review data or backup.
            if (currentGc_target.GcState == sourceGc.GcState)
            {
                tagZhys.ExpandModel.CopyData(sourceZhys.ExpandModel);
                tagZhys.ExpandModel.Get<ZhysShExpand>().ClearData("Ss");
                tagZhys.ExpandModel.Get<ZhysShExpand>().ClearData("JsshZhysBackup");
            }
            else
            {
                // Across states, the copied data is rebuilt as SH-only data from its Js values,
                // and an Ss backup is recorded for the target.
                tagZhys.ExpandModel.CopyData(sourceZhys.ExpandModel);
                tagZhys.GetShExpand().SetJsData(currentGc_target, tagZhys, JsDataToShOptions.ShOnly);
                tagZhys.GetBackup().SetBackup(currentGc_target, "Ss", tagZhys);
            }

            // For an SH target, the Js-data flag, the non-conformity flag and DbShState are reset,
            // whatever branch ran above.
            if (currentGc_target.IsSh())
            {
                tagZhys.GetShExpand().IsJsData = false;
                tagZhys.GetShCommon().IsNotConform = false;
                // 符合性审查字段粘贴默认清除
                tagZhys.GetShExpand().DbShState = EnumDbShState.None;
            }
        }

        public override void SetYssSlAndQ_ForPaste(ZaoJia_GcBase currentGc_target, ZaoJia_GC_Zhys selZhys_target, ZaoJia_GC_Zhys selZhys_source)
        {
            // Pastes the SH quantities of the source (Sl, Cysl, Jss) rather than its base fields.
            var di = selZhys_source.GetShCommon();
            YssFunctions_STD.GetInstance().SetYssSlAndQ_ForPaste(
                currentGc_target,
                selZhys_target, di.Sl,di.Cysl, di.Jss);
        }

        public override bool ReplaceForMatchQdDe(ZaoJia_GcBase currentGc_target, ZaoJia_GC_Zhys selZhys_target, ZaoJia_GcBase currentGc_tsource, ZaoJia_GC_Zhys selZhys_source, bool isOnlyReplaceZj = false)
        {
            // Snapshot bracket: the target is saved to the stack before the replacement and the
            // current state after it, so one undo step covers the whole change.
            var undoHelpers = new UndoHelpers(currentGc_target);
            // Passes two actions, one setting and one clearing IsRemainTempData on the rcj handed
            // to them.
            undoHelpers.SaveStateActionForRcj(o => { (o as ZaoJia_Rcj).GetShExpand().IsRemainTempData = true; }, o => { (o as ZaoJia_Rcj).GetShExpand().IsRemainTempData = false; });
            JsshYssApi.EditJsSl(currentGc_target, selZhys_source, "Sl", selZhys_target.GetShCommon().Sl, selZhys_target.GetShCommon().Sl);
            undoHelpers.SaveInStack(selZhys_target);
            // ZhysLb 0 items are replaced as a dezc within the same gc; all other kinds are
            // replaced as a bill item, with isOnlyReplaceZj passed through.
            if (selZhys_target.ZhysLb == 0)
            {
                new DwgcHtDataSetHelpers(currentGc_tsource, currentGc_target).ReplaceDeForSameGc(selZhys_source, selZhys_target);
            }
            else
            {
                new DwgcHtDataSetHelpers(currentGc_tsource, currentGc_target).ReplaceQd(selZhys_source, selZhys_target, isOnlyReplaceZj);
            }
            undoHelpers.SaveCurState();
            // Always reports success; failures surface only as exceptions.
            return true;
        }

        #region 订制保存措施模板
        public override void SaveZjcsMb(string filePath, IList<ZaoJia_GC_Zhys> allcsxm, ZaoJia_GcBase CurGc)
        {
            #region ZJCS节点属性
            // Whitelist of exported attributes; the filter below keeps the reflection order of the
            // properties, not the order of this list.
            string[] arrColumns = "ParentId,Id,Xh,QdDeId,Bh,Mc,Dw,Cgdw,Yssl,Cysl,Qfid,Jsjc,Jsgs,ZhysLb,Cch,Cslb,Fl,CsfyBj,Bz".Split(',');
            var props = typeof(ZaoJia_GC_Zhys).GetProperties().Where(o => arrColumns.Contains(o.Name));
            #endregion

            #region ZJCS节点 XML创建
            XElement elementCSMB = new XElement("Zjcs");
            // Root attributes store the pricing settings of the current gc and the project's
            // multi-fee flag as "1" or "0".
            elementCSMB.SetAttributeValue("JJFF", CurGc.GetJjff());
            elementCSMB.SetAttributeValue("DejjMode", CurGc.DejjMode());
            elementCSMB.SetAttributeValue("IsDuoQuFei", GlobalZaoJia.ZaoJiaData[CurGc.ProjectGcGuid].IsDuoQuFei ? "1" : "0");
            elementCSMB.SetAttributeValue("DuoQuFeiMode", CurGc.DuoQuFeiMode());

            // Only Cslb 1 rows whose ZhysLb is one of the three listed kinds are exported as
            // ZjcsMx.
            foreach (var dr in allcsxm.Where(o => o.Cslb == 1 && ((EnumZhysLb)o.ZhysLb == EnumZhysLb.主材料 || o.ZhysLb == (int)EnumZhysLb.辅材料 || o.ZhysLb == (int)EnumZhysLb.主设备)))
            {
                XElement child = new XElement("ZjcsMx");
                foreach (var prop in props)
                {
                    object propValue;
                    // Yssl, Fl and Jsjc are taken from the SH common data instead of the entity,
                    // so the template reflects the SH values; null values become empty strings.
                    if ("Yssl".Equals(prop.Name))
                    {
                        propValue = dr.GetShCommon().Sl;
                    }
                    else if ("Fl".Equals(prop.Name))
                    {
                        propValue = dr.GetShCommon().Fl;
                    }
                    else if ("Jsjc".Equals((prop.Name)))
                    {
                        propValue = dr.GetShCommon().Jsjc;
                    }
                    else
                    {
                        propValue = prop.GetValue(dr);
                    }

                    child.SetAttributeValue(prop.Name, propValue == null ? "" : Convert.ToString(propValue));
                }
                elementCSMB.Add(child);
            }

            // 单价措施
            if (GlobalZaoJia.gSet.SoftInfo.BasicInfo.IsGetSetDjcxMb == 1)
            {
                // Single-price measures are added only when the IsGetSetDjcxMb setting is 1, and
                // they export raw property values without the SH substitution.
                foreach (var dr in allcsxm.Where(o => o.Cslb == 2 && (o.ZhysLb == (int)EnumZhysLb.主材料 || o.ZhysLb == (int)EnumZhysLb.主设备)))
                {
                    XElement child = new XElement("DjcsMx");
                    foreach (var prop in props)
                    {
                        object propValue = prop.GetValue(dr);
                        child.SetAttributeValue(prop.Name, propValue == null ? "" : propValue.ToString());
                    }
                    elementCSMB.Add(child);
                }
            }

            XDocument xDocument = new XDocument();
            xDocument.Add(elementCSMB);

            // The plain XML is written first, and the block below then replaces the file's whole
            // content with the encrypted string.
            xDocument.Save(filePath);
            #endregion

            #region 加密存储
            // The whole document text is encrypted as UTF-8 with SM4Utils.Encrypt_ECB; the writer
            // opens with append false, so the file is overwritten.
            string encryptStr = new SM4Utils().Encrypt_ECB(xDocument.ToString(), Encoding.UTF8);
            using StreamWriter outputFile = new StreamWriter(filePath, false);
            // 写入新内容
            outputFile.Write(encryptStr);
            outputFile.Close();
            #endregion
        }
        #endregion

        #region 设置上社模板
        // 已经重写
        public override void SetSsShMoban(ZaoJia_GC_Zhys zjcs, ZaoJia_GC_Zhys selZhys)
        {
            // Copies base, rate and both quantities from the template row into the SH data. Sl
            // takes the template's Yssl, and Jss is fixed to "1".
            var di = selZhys.GetShCommon();
            di.Jsjc = zjcs.Jsjc;
            di.Fl = zjcs.Fl;
            di.Sl = zjcs.Yssl;
            di.Cysl = zjcs.Cysl;
            di.Jss = "1";
        }
        #endregion

        /// <summary>
        /// The bill-dezc tree is shown for every gc except HT ones.
        /// </summary>
        public override bool IsShowQddetree(ZaoJia_GcBase curGc) => !curGc.IsHt();
    }
}
