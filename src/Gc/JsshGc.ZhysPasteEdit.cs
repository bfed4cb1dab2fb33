/*
 * Holds the paste, quantity-reset and editability rules of the JsshGc partial class, plus an
 * export of measure items to a template file. The virtual members return fixed defaults or do
 * nothing, so a subclass can change paste behaviour. ClearQ, ResetDeQ and
 * InsertBcDeWhenSelectDe_ForGcState share one pattern: they copy the gc's default property config
 * and set CreateZhysPropertyChangeFunc to build a ZhysPropertyInjectCore over the Js or Sh common
 * data. They then run the edit, or the YssStd call, inside UsingPropertyInjectConfig. SetQdSpecial
 * derives a parent section's IsSpecial flag from its children and raises ChangeFactory.OnChanging
 * only when the flag really changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Encrypt;
using static Alvorio.NetCore.Factory.GlobalData;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Interfaces;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Models;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.PropertyInject;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc
{
    public partial class JsshGc : IJsshGc, IGcStateFun, IMethodCallbackRefresh
    {
        /***********清单对应定额替换  前景：粘贴操作等 替换的时候 判断 对应定额关系***************/
        /// <summary>
        /// 粘贴替换时判断 定额是否需要进行删除
        /// </summary>
        /// <param name="curGc"></param>
        /// <param name="sourceZhysList"></param>
        public virtual void AfterPasteCheckDelete(ZaoJia_GcBase curGc, List<ZaoJia_GC_Zhys> sourceZhysList)
        {
        }

        /// <summary>
        /// Base behaviour calls SetSlDe(decimal.Zero) on every pasted quota item, so it arrives
        /// with a zero quota quantity unless a subclass overrides this.
        /// </summary>
        public virtual void DealPasteDezc(ZaoJia_GcBase curGc, ZaoJia_GC_Dezc dezc)
        {
            dezc.SetSlDe(decimal.Zero);
        }

        public virtual void SetYssSlAndQ_ForPaste(ZaoJia_GcBase currentGc_target, ZaoJia_GC_Zhys selZhys_target, ZaoJia_GC_Zhys selZhys_source)
        {
            // The source values are always read through GetJsCommon, even for an Sh gc, and the
            // target's Sl, Cysl and Jss are set from them by YssFunctions_STD.
            var sourceZhysJsCommon = selZhys_source.GetJsCommon();
            YssFunctions_STD.GetInstance().SetYssSlAndQ_ForPaste(currentGc_target, selZhys_target, sourceZhysJsCommon.Sl, sourceZhysJsCommon.Cysl, sourceZhysJsCommon.Jss);
        }

        public virtual bool ReplaceForMatchQdDe(ZaoJia_GcBase currentGc_target, ZaoJia_GC_Zhys selZhys_target, ZaoJia_GcBase currentGc_tsource, ZaoJia_GC_Zhys selZhys_source, bool isOnlyReplaceZj = false)
        {
            // Base returns false for every input and isOnlyReplaceZj is ignored; subclasses decide
            // matching replacement.
            return false;
        }

        public virtual void YssStdPaste_DealCutQdBh(ZaoJia_GC_Zhys selZhys_target, ZaoJia_GC_Zhys selZhys_source)
        {
            // A source marked with FlagType.Cut keeps the target's own Bh. For any other EditFlag
            // the target takes the source Bh, e.g. source "010101" copies onto the target.
            if (selZhys_source.GetShCommon(false).EditFlag == FlagType.Cut)
            {
                return;
            }
            selZhys_target.Bh = selZhys_source.Bh;
        }

        /// <summary>
        /// 清空工程量计算式
        /// </summary>
        /// <param name="Gc"></param>
        /// <param name="zhys"></param>
        public void ClearQ(ZaoJia_GcBase Gc, ZaoJia_GC_Zhys zhys)
        {
            var gbConfig = Gc.GetDefaultPropertyConfig();//带上定额属性注入
            // A Js gc injects over GetJsCommon and an Sh gc over GetShCommon(false). A gc that is
            // neither keeps whatever factory GetDefaultPropertyConfig supplied.
            if (Gc.IsJs())
                gbConfig.CreateZhysPropertyChangeFunc = (o) => new ZhysPropertyInjectCore(Gc, o, o.GetJsCommon(), true);
            else if (Gc.IsSh())
                gbConfig.CreateZhysPropertyChangeFunc = (o) => new ZhysPropertyInjectCore(Gc, o, o.GetShCommon(false), true);
            // The config only applies inside this using block, so the Q assignment must stay
            // inside it for the injected property change logic to see it.
            using (Gc.UsingPropertyInjectConfig(gbConfig))
            {
                zhys.Q = "";//这里注意触发重算工程量
            }
        }

        /// <summary>
        /// 子类重写 替换定额信息
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="oldDezc"></param>
        /// <param name="newDezc"></param>
        public virtual void ReplaceDezcForCloneHasDezc(ZaoJia_GcBase gc, ZaoJia_GC_Dezc oldDezc, ZaoJia_GC_Dezc newDezc)
        {
            // Base implementation does nothing; overrides decide how oldDezc is replaced by
            // newDezc.
            return;
        }

        /// <summary>
        /// 清空清单下套定额工程量及换算系数
        /// </summary>
        /// <param name="gcGuid"></param>
        /// <param name="SelZhys"></param>
        /// <param name="pQd"></param>
        /// <param name="dwHsxs"></param>
        public void ResetDeQ(string gcGuid, ZaoJia_GC_Zhys SelZhys, ZaoJia_GC_Zhys pQd, decimal dwHsxs)
        {
            var CommonFunction_Std = CommonFunctions_STD.GetInstance();
            // The gc is resolved from gcGuid through CommonFunctions_STD, and ResetDeQ runs
            // against that instance rather than a passed object.
            var curGc = CommonFunction_Std.Gc(gcGuid);
            var gbConfig = curGc.GetDefaultPropertyConfig();//带上定额属性注入
            // Unlike ClearQ, the choice is made inside the lambda for each item: IsJs picks the Js
            // common, and every other gc falls through to GetShCommon(false).
            gbConfig.CreateZhysPropertyChangeFunc = (zhys) => curGc.IsJs() ? (new ZhysPropertyInjectCore(curGc, zhys, zhys.GetJsCommon(), true) as IZhysPropertyInject) : new ZhysPropertyInjectCore(curGc, zhys, zhys.GetShCommon(false), true) as IZhysPropertyInject;
            using (curGc.UsingPropertyInjectConfig(gbConfig))
            {
                YssStd.ResetDeQ(gcGuid, SelZhys, pQd, dwHsxs);
            }
        }

        public ZaoJia_GC_Zhys InsertBcDeWhenSelectDe_ForGcState(ZaoJia_GcBase gc, ZaoJia_GC_Zhys selZhys, string Bh, string Mc, string Dw, bool _IsDlf, List<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>> dlfdezcRcj, string oldBh, bool isFromEditBh = false)
        {
            var gbConfig = gc.GetDefaultPropertyConfig();//带上定额属性注入
            // Same injection pattern as ResetDeQ. It returns selZhys, the same object passed in,
            // after YssStd has inserted the supplementary quota relative to it.
            gbConfig.CreateZhysPropertyChangeFunc = zhys => gc.IsJs() ? new ZhysPropertyInjectCore(gc, zhys, zhys.GetJsCommon(), true) : new ZhysPropertyInjectCore(gc, zhys, zhys.GetShCommon(false), true);
            using (gc.UsingPropertyInjectConfig(gbConfig))
            {
                YssStd.InsertBcDeWhenSelectDe_ForCall(gc, selZhys, Bh, Mc, Dw, _IsDlf, dlfdezcRcj, oldBh, isFromEditBh);
                return selZhys;
            }
        }

        /// <summary>
        /// 取得非正常数据操作打开句柄之前 进行交互确认的UI提示信息
        /// </summary>
        /// <returns></returns>
        public string GetConfirmMsg_BeforeOpenWin()
        {
            // Returns a fixed confirmation prompt to show before the window opens; callers decide
            // what to do with the answer.
            return "分部整理后原有分部的依据会被清空，是否确定执行分部整理？";
        }

        /// <summary>
        /// 获取子类实现 编辑柜是否进行合同外赋值显示
        /// </summary>
        /// <param name="zaoJia_GC_Zhys"></param>
        /// <returns></returns>
        public virtual bool GetZhysIsHtwUnmatched(ZaoJia_GC_Zhys zaoJia_GC_Zhys)
        {
            // Base returns true for every item; subclasses narrow when the out-of-contract value
            // is shown.
            return true;
        }

        /// <summary>
        /// 判断定额选择 是否是 盲项
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="enumZhys"></param>
        /// <param name="index"></param>
        /// <param name="cslb"></param>
        /// <param name="zhyslb"></param>
        /// <param name="cch"></param>
        /// <returns></returns>
        public bool CheckInsetBlankZhys(ZaoJia_GcBase gc, EnumInsertZhys enumZhys, int index, byte cslb, byte zhyslb = 0, byte cch = 0)
        {
            // The result is false only when cslb is 1 and the gc is Ht. For example, cslb 1 on an
            // Ht gc gives false, while cslb 1 on a non-Ht gc or cslb 2 on any gc gives true.
            return
                cslb == 1 && !gc.IsHt()//项目措施
                ||
                cslb != 1
                ;
        }

        public bool GetZhysIsSpecial(ZaoJia_GC_Zhys zaoJia_GC_Zhys)
        {
            return zaoJia_GC_Zhys.IsJsSpecial();
        }

        /// <summary>
        /// 手工盲项定额是否能 编辑工程量
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="zhys"></param>
        public bool CanEditSl_De(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
        {
            // The extra permission applies only to a Js, Ht gc with Cslb 2. The item's Sl must
            // differ from its Yssl, it must have an owning list item, and either that item's
            // JsType is 盲段 or the item's injector reports IsFqInject.
            bool result = false;//盲项扩定额
            if (gc.IsJs() && gc.IsHt() && zhys.Cslb == 2)
            {
                var PZhys = zhys.GetBelongQd();//盲项扩定额是可以编辑的
                result = zhys.GetJsshCommon(gc).Sl != zhys.GetYssl() && PZhys != null
                && (PZhys.GetJsshCommon(gc).JsType == ZbJsType.盲段 || (zhys.GetPropertyInject() as IZhysPropertyInject)?.IsFqInject() == true);
            }
            // The non-short-circuit | evaluates JsshYssApi.CanEditSl_De as well and grants editing
            // when either check is true.
            return JsshYssApi.CanEditSl_De(gc, zhys) | result;
        }

        /// <summary>
        /// 是否可以修改 甲供材料设备 定额 工程量
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="zhys"></param>
        /// <returns></returns>
        public bool CanEditSl_DjcsGclGlDe(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
        {
            // On a Js or Sh Ht gc with Cslb 2, a ZhysLb 1 group is editable when not IsGl. A
            // ZhysLb 0 item is editable when it has an owning list item that is not IsZjbg or the
            // item is under Fq injection. Any other ZhysLb gives false.
            if (gc.IsJsOrSh() && gc.IsHt() && zhys.Cslb == 2)
            {
                var result = false;
                if (zhys.ZhysLb == 1)
                {
                    //指引组
                    result = !zhys.IsGl;
                }
                else
                if (zhys.ZhysLb == 0)
                {
                    var pqd = zhys.GetBelongQd();
                    result = pqd != null && (!pqd.IsZjbg(gc)
                        || (zhys?.GetPropertyInject() as IZhysPropertyInject)?.IsFqInject() == true);
                }
                return result;
            }
            else
            {
                // Outside that case only ZhysLb 0 items are editable.
                if (zhys.ZhysLb == 0) return true;
                return false;
            }
        }

        /// <summary>
        /// 规约设计插入分部
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="zhys"></param>
        public void YssInserFb(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
        {
            //合同外数据 清空
            if (!zhys.IsHtn(gc))
            {
                // Items that are not inside the contract lose their stored quantities and formula
                // before defaults are set.
                zhys.Yssl = decimal.Zero;
                zhys.Cysl = decimal.Zero;
                zhys.Q = string.Empty;
            }
            //默认赋值
            zhys.GetJsshCommon(gc).Sl = decimal.One;
            // Every inserted section, in or out of contract, gets Sl 1, Cysl 1 and Jss "1" on its
            // Jssh common data.
            zhys.GetJsshCommon(gc).Cysl = decimal.One;
            zhys.GetJsshCommon(gc).Jss = "1";
        }

        public virtual void SaveZjcsMb(string filePath, IList<ZaoJia_GC_Zhys> allcsxm, ZaoJia_GcBase CurGc)
        {
            // Only properties of ZaoJia_GC_Zhys whose names appear here are exported. Attribute
            // order follows GetProperties, not this list, and names with no matching property are
            // skipped.
            string[] arrColumns = "ParentId,Id,Xh,QdDeId,Bh,Mc,Dw,Cgdw,Yssl,Cysl,Qfid,Jsjc,Jsgs,ZhysLb,Cch,Cslb,Fl,CsfyBj,Bz".Split(',');
            var infos = typeof(ZaoJia_GC_Zhys).GetProperties().Where(o => arrColumns.Contains(o.Name));
            var root = new XElement("Zjcs");
            // The root records the pricing method, quota mode and multi-fee settings so a loader
            // can compare them with the target project.
            root.SetAttributeValue("JJFF", CurGc.GetJjff());
            root.SetAttributeValue("DejjMode", CurGc.DejjMode());
            root.SetAttributeValue("IsDuoQuFei", GlobalZaoJia.ZaoJiaData[CurGc.ProjectGcGuid].IsDuoQuFei ? "1" : "0");
            root.SetAttributeValue("DuoQuFeiMode", CurGc.DuoQuFeiMode());
            //项目措施
            foreach (var item in allcsxm.Where(o => o.Cslb == 1 && (o.ZhysLb == 1 || o.ZhysLb == 2 || o.ZhysLb == 3)))
            {
                var xmcs = new XElement("ZjcsMx");
                foreach (var info in infos)
                {
                    object value;
                    // Yssl, Fl and Jsjc are taken from the Jssh common data, so the template
                    // carries the Js or Sh side values under the stored property names.
                    if ("Yssl".Equals(info.Name))
                        value = item.GetJsshCommon(CurGc).Sl;
                    else
                        if ("Fl".Equals(info.Name))
                        value = item.GetJsshCommon(CurGc).Fl;
                    else
                        if ("Jsjc".Equals(info.Name))
                        value = item.GetJsshCommon(CurGc).Jsjc;
                    else
                        value = info.GetValue(item, null);
                    // Null values become empty attributes instead of being omitted.
                    xmcs.SetAttributeValue(info.Name, value == null ? "" : Convert.ToString(value));
                }
                root.Add(xmcs);
            }
            //单价措施
            if (GlobalZaoJia.gSet.SoftInfo.BasicInfo.IsGetSetDjcxMb == 1)
            {
                // Unit-price measures are written only when IsGetSetDjcxMb is 1, only for ZhysLb 1
                // or 3, and with raw property values without the Jssh substitution.
                foreach (var item in allcsxm.Where(o => o.Cslb == 2 && (o.ZhysLb == 1 || o.ZhysLb == 3)))
                {
                    var djcs = new XElement("DjcsMx");
                    foreach (var info in infos)
                    {
                        var value = info.GetValue(item, null);
                        djcs.SetAttributeValue(info.Name, value == null ? "" : value.ToString());
                    }
                    root.Add(djcs);
                }
            }
            var xml = new XDocument();
            xml.Add(root);
            // The file is written twice. The plain XML save is overwritten below by the output of
            // SM4Utils.Encrypt_ECB on the same XML text.
            xml.Save(filePath);//先保存明文型

            var content = new SM4Utils().Encrypt_ECB(xml.ToString(), Encoding.UTF8);//再保存成加密型
            using (var sw = new System.IO.StreamWriter(filePath, false))
            {
                sw.Write(content);
                sw.Close();
            }
        }
        /// <summary>
        /// 设置特殊
        /// </summary>
        /// <param name="curGc"></param>
        /// <param name="lstSelYss"></param>
        public void SetQdSpecial(ZaoJia_GcBase curGc, List<ZaoJia_GC_Zhys> lstSelYss)
        {
            // Parent sections are looked up in the items GetYssItems returns for this gc with
            // argument 3; a parent not in that list is skipped.
            var qdList = YssFunctions_STD.GetInstance().GetYssItems(curGc.GcGuid, 3);

            // Holds ids of parent sections already recomputed, so several selected quota items
            // under one section update it only once.
            var lstZhys = new List<int>();
            //获取清单下分部信息
            foreach (var selZhys in lstSelYss.Where(o => o.ZhysLb == 0).ToList())
            {
                //判断清单下是否有分部
                ZaoJia_GC_Zhys fbItem = qdList.FirstOrDefault(o => o.Id == selZhys.ParentId && o.ZhysLb == 1);
                if (fbItem == null)
                {
                    continue;
                }

                // The old flag is kept so that a change event fires only when recomputation really
                // alters it.
                var old = fbItem.GetJsshExpand(curGc).IsSpecial;

                if (lstZhys.Contains(fbItem.Id))
                {
                    continue;
                }
                lstZhys.Add(fbItem.Id);
                //判断有没有下一层
                if (fbItem.Children.Count == 0)
                {
                    // A section without children is never special.
                    fbItem.GetJsshExpand(curGc).IsSpecial = false;
                }
                else
                {
                    //如果下面全都是特殊分部定额 则上层也设置为特殊分部定额
                    var isSpe = fbItem.Children.All(o => (o as ZaoJia_GC_Zhys).GetJsshExpand(curGc).IsSpecial);
                    // The section becomes special only when all children are. For example, two
                    // special children give true, and one non-special child gives false. Each
                    // child is cast to ZaoJia_GC_Zhys.
                    if (isSpe)
                    {
                        fbItem.GetJsshExpand(curGc).IsSpecial = true;
                    }
                    else
                    {
                        fbItem.GetJsshExpand(curGc).IsSpecial = false;
                    }
                }
                if (old != fbItem.GetJsshExpand(curGc).IsSpecial)
                {
                    // The property name passed is the Jssh expand property name followed by
                    // IsSpecial. Only the immediate parent is updated, not higher ancestors.
                    ChangeFactory.OnChanging(curGc, fbItem,
                   $"{fbItem.GetJsshExpandPropertyName(curGc)}IsSpecial",
                   old,
                   fbItem.GetJsshExpand(curGc).IsSpecial, null, 0);
                }
            }
        }

        public bool GetCurGcHt(ZaoJia_GcBase curGc)
        {
            // Exposes the gc's IsHt result to callers that hold only the gc.
            return curGc.IsHt();
        }
    }

}
