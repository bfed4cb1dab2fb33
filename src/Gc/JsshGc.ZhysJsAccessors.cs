/*
 * Extends the settlement class with operations on Zhys items and their settlement data. Deletion
 * checks compare the selected items against the full Yss item list and its removal-adjusted copy.
 * Several edits hand off to shared YssFunctions_STD routines inside a property-inject scope, so
 * that changes made there go through Js-specific inject objects. The remaining members read and
 * write settlement fields stored on each item's JsCommon object; some go through the virtual
 * GetZhysJsCommon, while others call GetJsCommon directly and so bypass any override.
 */
using MonitoredUndo;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Models;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Core.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Enums;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc
{
    /// <summary>
    /// 结算书图形界面
    /// </summary>
    public partial class JsshGc : IJsshGc, IGcStateFun, IMethodCallbackRefresh
    {
        #region Zhys

        public virtual void YssStdPaste_ZhysExp(ZaoJia_GcBase SourceGc, ZaoJia_GcBase TargetGc, ZaoJia_GC_Zhys selZhys_target, ZaoJia_GC_Zhys selZhys_source)
        {
            // With no target item, nothing is written to the pasted target.
            if (selZhys_target != null)
            {
                JsshYssApi.SetYsField_ForPaste(TargetGc, selZhys_target);
            }
        }

        public virtual bool CanDeleteDirectly(string gcGuid, List<ZaoJia_GC_Zhys> selItems)
        {
            // An empty selection never qualifies for direct deletion.
            if (selItems.Count == 0)
            {
                return false;
            }
            var hzNodes = new List<ZaoJia_GC_Zhys>();
            foreach (var item in selItems)
            {
                var zhysList = item.Descendants<ZaoJia_GC_Zhys>(true);
                hzNodes.AddRange(zhysList);
            }
            // If the distinct descendants collected from all selected items number exactly as many
            // as the selection, direct deletion is refused.
            hzNodes = hzNodes.Distinct().ToList();
            if (hzNodes.Count == selItems.Count)
            {
                return false;
            }
            var gc = CommonFunctions_STD.GetInstance().Gc(gcGuid);
            var yss = YssFunctions_STD.GetInstance();
            var lstLocal = yss.GetYssItems(gcGuid, selItems[0].Cslb);
            //取得要删除项的起始范围
            var intStart = lstLocal.IndexOf(selItems.FirstOrDefault());
            var intEnd = lstLocal.IndexOf(selItems.LastOrDefault(), intStart);
            // After the selection is removed, the copy is [A,D,E], so the indices from intStart
            // onward now point at the items that followed the removed range.
            var lstCopy = new List<ZaoJia_GC_Zhys>(lstLocal);
            //删除掉本地列表中复制的项
            selItems.ForEach(o => lstCopy.Remove(o));
            //复制列表中可能为0时，范围起始值有可能为大于复制列表长度
            if (intEnd > lstCopy.Count)
            {
                intEnd = lstCopy.Count;
            }
            //建筑的起始范围项容许4级以上都能删除
            if (CommonFunctions_STD.GetInstance().IsDeJjff(gc.GetJjff()))
            {
                return true;
            }
            //删除措施项的时候只能删除一级项或者二级项
            for (var i = intStart; i < intEnd; i++)
            {
                //当此级为二级项时进行检查；一级项不进行检查
                if (lstCopy[i].ZhysLb == 0)
                {
                    if (!yss.IsDeInQd(lstCopy[i], lstCopy))
                    {
                        return false;
                    }
                }
            }
            //检查范围终止值以下是否属于清单序号
            //下一项不为一级分类时
            for (var i = intEnd; i < lstLocal.Count; i++)
            {
                //下一项不为一级分类时
                if (i < lstCopy.Count)
                {
                    // The scan stops at the first following item whose ZhysLb is not 0, so only
                    // the contiguous run of level-0 items after the range is checked.
                    if (lstCopy[i].ZhysLb != 0)
                    {

                        break;
                    }
                    if (!yss.IsDeInQd(lstCopy[i], lstCopy))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public virtual void DeleteHntDe(ZaoJia_GcBase gc, List<ZaoJia_GC_GclGl> lstGclGlOfHntDe)
        {
            var propConfig = gc.GetDefaultPropertyConfig();
            // Zhys changes made by the shared delete go through a JsZhysPropertyInject bound to
            // the item's JsCommon.
            propConfig.CreateZhysPropertyChangeFunc = zhys => new JsZhysPropertyInject(zhys, zhys.GetJsCommon());
            // The configuration covers only the using block and is disposed when the shared call
            // returns or throws.
            using (PropertyInjectHelpers.UsingPropertyInjectConfig(gc, propConfig, null))
            {
                YssFunctions_STD.GetInstance().DeleteHntDe_Common(gc, lstGclGlOfHntDe);
            }
        }

        public virtual void SetZcsb_Gcl_Zhdj(ZaoJia_GcBase gc, ZaoJia_GC_Zhys selZhys, ZaoJia_GC_Dezc dezc, ZaoJia_Rcj rcj, bool needCalSl_De)
        {
            var propConfig = gc.GetDefaultPropertyConfig();
            propConfig.CreateZhysPropertyChangeFunc = zhys => new JsZhysPropertyInject(zhys, zhys.GetJsCommon());
            // Both Zhys and Dezc changes are routed through Js-specific inject objects while
            // quantities and composite prices are set.
            propConfig.CreateDezcPropertyChangeFunc = e => new JsDezcPropertyInject(e, e.GetJsCommon());
            using (PropertyInjectHelpers.UsingPropertyInjectConfig(gc, propConfig, null))
            {
                YssFunctions_STD.GetInstance().SetZcsb_Gcl_Zhdj_Common(gc, selZhys, dezc,rcj, needCalSl_De);
            }
        }

        public virtual bool CanCopyYss(string gcGuid_source, System.Collections.Generic.List<int> selItems, out List<ZaoJia_GC_Zhys> selItemsZhys)
        {
            return YssFunctions_STD.GetInstance().CanCopyYss_Common(gcGuid_source, selItems, out selItemsZhys);
        }

        public void PlEditZhdj(IList<ZaoJia_GC_Zhys> lstzhys, List<decimal> lstzhdj, bool IsGCL, bool IsRcjHl, bool IsGlfLr,
            bool IsTzRg, bool IsTzZc, bool IsTzSb, bool IsTzFc, bool IsTzJx, bool IsTzGlf, bool IsTzLr,
            bool IsTzZg, bool IsTzJg, bool IsTzJp, bool IsTzCe, bool IsTzDwzs, bool IsTzDlf,
            ZaoJia_GcBase gc,ZaoJia_GcBase tempDwgc)
        {

            // The scope uses tempDwgc's own property config, not a default one with Js factories,
            // and every flag is forwarded unchanged.
            using (PropertyInjectHelpers.UsingPropertyInjectConfig(tempDwgc, tempDwgc.GetPropertyConfig(), null))
            {
                YssFunctions_STD.GetInstance().PlEditZhdjCommon(lstzhys, lstzhdj, IsGCL, IsRcjHl, IsGlfLr, IsTzRg, IsTzZc, IsTzSb,
                    IsTzFc, IsTzJx, IsTzGlf, IsTzLr, IsTzZg, IsTzJg, IsTzJp, IsTzCe, IsTzDwzs, IsTzDlf, gc,  tempDwgc);
            }
        }

        public bool IsZjbg(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zaoJia_GC_Zhys)
        {
            return zaoJia_GC_Zhys.IsZjbg(gc);
        }

        /// <summary>
        /// 对于模糊匹配模式
        /// 增加判断,不参与是否能合总，对于从招标模板拖过来的清单，允许合总变成工程量数据
        /// </summary>
        public virtual bool IsHuiZongQdGcl(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
        {
            // A null item never counts toward summarisation.
            if (zhys == null)
            {
                return false;
            }
            // An item for which IsZjbg holds counts only when its property inject is an
            // IZhysPropertyInject reporting IsFqInject; any other inject gives false.
            if (zhys.IsZjbg(gc))
            {
                return (zhys.GetPropertyInject() as IZhysPropertyInject)?.IsFqInject() ?? false;
            }
            // Every non-null item for which IsZjbg is false counts.
            return true;
        }
        #endregion
        #region 费用汇总

        public void SetZjf(ZaoJia_GC_Zhys zhys, System.Decimal zjf)
        {
            // Writes through GetJsCommon directly, not the virtual GetZhysJsCommon.
            ZhysJsshExtension.GetJsCommon(zhys).Zjf = zjf;
        }
        public void SetJsjc(ZaoJia_GC_Zhys zhys, string jsjc)
        {
            GetZhysJsCommon(zhys).Jsjc = jsjc;
        }

        public virtual void SetFl(ZaoJia_GC_Zhys zhys, System.Decimal fl)
        {
            this.GetZhysJsCommon(zhys).Fl = fl;
        }

        public virtual void SetQ_ForZhys(ZaoJia_GC_Zhys zhys, System.String q)
        {
            // The value q is stored in the Jss field, which GetZhysQ reads back.
            this.GetZhysJsCommon(zhys).Jss = q;
        }

        public virtual void SetCysl_ForZhys(ZaoJia_GC_Zhys zhys, decimal sl)
        {
            ZhysJsshExtension.GetJsCommon(zhys).Cysl = sl;
        }

        public virtual void SetYssl_ForZhys(ZaoJia_GC_Zhys zhys, decimal sl)
        {
            ZhysJsshExtension.GetJsCommon(zhys).Sl = sl;
        }

        /// <summary>
        /// Overriding this changes only the members that call it: SetJsjc, SetFl, SetQ_ForZhys and
        /// GetFl.
        /// </summary>
        protected virtual ZhysJsCommon GetZhysJsCommon(ZaoJia_GC_Zhys zhys)
        {
            return zhys.GetJsCommon();
        }

        public virtual System.Decimal GetZhysSl(ZaoJia_GC_Zhys zaoJia_GC_Zhys)
        {
            return zaoJia_GC_Zhys.GetJsCommon().Sl;
        }

        public virtual decimal GetZhysCysl(ZaoJia_GC_Zhys zhys)
        {
            return zhys.GetJsCommon().Cysl;
        }

        public virtual System.String GetZhysQ(ZaoJia_GC_Zhys zhys)
        {
            return zhys.GetJsCommon().Jss;
        }

        public System.Decimal GetFl(ZaoJia_GC_Zhys zhys)
        {
            return this.GetZhysJsCommon(zhys).Fl;
        }

        public virtual System.Boolean IsDelZhys(ZaoJia_GC_Zhys zhys)
        {
            // A null item reads as not deleted.
            return zhys?.IsDel ?? false;
        }

        public virtual bool CanEditQdtz(ZaoJia_GC_Zhys zhys)
        {
            // Only a non-null item whose Js expand data has IsHtn set is locked against editing.
            if (zhys != null && zhys.GetJsExpand().IsHtn)
            {
                return false;
            }
            return true;
        }
        #endregion
        #region 子目汇总定额调差
        private decimal os(object o)
        {
            // A quantity comes back only for a Tuple<object,object> holding a Rcjhz view and a
            // RcjFqCommon; any other input, including null or the pair in the wrong order, gives
            // 0.
            if (o is Tuple<object,object> tuple )
            {
                if (tuple.Item1 is ZaoJia_GC_Rcjhz_View RView && tuple.Item2 is RcjFqCommon RCommon)
                {
                    return this.GetFilterRcjSl(RView, RCommon);
                }
            }
            return 0;
        }
        #endregion
    }
}
