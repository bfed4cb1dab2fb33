/*
 * Builds the "分部小计" subtotal rows of the budget report from ZaoJia_GC_Zhys nodes. GetFbxj copies a
 * node's own totals into a new FbfxAndCsxm. SetFbxj subtracts one row's amounts from an existing
 * subtotal in place. SetFbxj_Sx rebuilds a subtotal by summing only descendants with ZhysLb 1 that
 * are also in a given list. Rows from GetFbxj and SetFbxj_Sx get ZhysLb 99 and ZjJe = ShZhhj −
 * SsZhhj.
 */
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.ShPrintData
{
    /// <summary>
    /// 预算书报表(公共)
    /// </summary>
    public abstract partial class AbsShPrintData_STD
    {
        #region 分部小计

        /// <summary>
        /// 获取分部小计
        /// </summary>
        public virtual FbfxAndCsxm GetFbxj(ZaoJia_GC_Zhys fb)
        {
            FbfxAndCsxm result = new FbfxAndCsxm();
            // A null node returns an empty row rather than null.
            if (fb == null)
                return result;
            result.Cch = fb.Cch;
            result.Mc = "分部小计(" + fb.Mc + ")";
            result.Zhhj = fb.Zhhj;
            result.Cslb = fb.Cslb;
            result.ZhysLb = 99;
            // Zgf is filled from Zghj, so both hold the same value.
            result.Zgf = fb.Zghj;
            result.Zghj = fb.Zghj;
            result.Rgf = fb.Rgf;
            result.Clf = fb.Clf;
            result.Jxf = fb.Jxf;
            result.Glf = fb.Glf;
            result.Lr = fb.Lr;
            result.Fxf = fb.Fxf;
            result.Gf = fb.Gf;
            result.Sj = fb.Sj;
            result.Zhdj = fb.Zhdj;
            result.SsZhhj = fb.GetSsCommon(false).Hj;
            result.ShZhhj = fb.GetShCommon(false).Hj;
            // For example, ShZhhj 120 and SsZhhj 100 give ZjJe 20.
            result.ZjJe = result.ShZhhj - result.SsZhhj;
            return result;
        }

        /// <summary>
        /// 设置分部小计
        /// </summary>
        public virtual void SetFbxj(FbfxAndCsxm Xj, FbfxAndCsxm Qd)
        {
            if (Qd == null)
                return;
            // Xj is changed in place, and ZjJe and Zhdj are left as they were.
            Xj.Zhhj -= Qd.Zhhj;
            Xj.Zgf -= Qd.Zgf;
            Xj.Zghj -= Qd.Zghj;
            Xj.Rgf -= Qd.Rgf;
            Xj.Clf -= Qd.Clf;
            Xj.Jxf -= Qd.Jxf;
            Xj.Glf -= Qd.Glf;
            Xj.Lr -= Qd.Lr;
            Xj.Fxf -= Qd.Fxf;
            Xj.Gf -= Qd.Gf;
            Xj.Sj -= Qd.Sj;
            Xj.SsZhhj -= Qd.SsZhhj;
            Xj.ShZhhj -= Qd.ShZhhj;
        }

        /// <summary>
        /// 设置生效分部小计
        /// </summary>
        public virtual FbfxAndCsxm SetFbxj_Sx(FbfxAndCsxm Xj, ZaoJia_GC_Zhys Fb, IList<ZaoJia_GC_Zhys> LstZhys)
        {
            //设置分部小计
            Xj = new FbfxAndCsxm();
            // Xj was replaced by a new object just above, so the caller's object is untouched and
            // only the return value carries the result.
            if (Fb == null)
                return Xj;
            Xj.Cch = Fb.Cch;
            Xj.Cslb = Fb.Cslb;
            Xj.ZhysLb = 99;
            Xj.Mc = "分部小计(" + Fb.Mc + ")";
            // Only descendants with ZhysLb 1 that are also in LstZhys are summed.
            foreach (var s in Fb.Descendants<ZaoJia_GC_Zhys>(false).Where(o => o.ZhysLb == 1 && LstZhys.Contains(o)))
            {
                Xj.Zhhj += s.Zhhj;
                Xj.Zgf += s.Zghj;
                Xj.Zghj += s.Zghj;
                Xj.Rgf += s.Rgf;
                Xj.Clf += s.Clf;
                Xj.Jxf += s.Jxf;
                Xj.Glf += s.Glf;
                Xj.Lr += s.Lr;
                Xj.Fxf += s.Fxf;
                Xj.Gf += s.Gf;
                Xj.Sj += s.Sj;
                // Zhdj is summed here, while GetFbxj copies it from the node.
                Xj.Zhdj += s.Zhdj;
                Xj.SsZhhj += s.GetSsCommon(false).Hj;
                Xj.ShZhhj += s.GetShCommon(false).Hj;
            }
            Xj.ZjJe = Xj.ShZhhj - Xj.SsZhhj;
            return Xj;
        }
        #endregion
    }
}
