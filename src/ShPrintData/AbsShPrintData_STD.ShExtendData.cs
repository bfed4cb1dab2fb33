/*
 * Fills the print rows of a settlement review report by copying submitted (Ss) and reviewed (Sh)
 * figures from bill items and resource records onto printable models, then deriving each
 * difference as reviewed minus submitted. FbxmQdSort rebuilds two shared dictionaries that map the
 * ids of bill items and measure items to running sequence numbers. It clears them before
 * refilling, so it must run for a project before anything reads them. GetCsxmQdToShZhys and
 * GetFbfxToShZhys copy per-item quantities, prices and totals. GetShRcjxx does the same for one
 * resource record, branching on whether period data is wanted.
 */
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Enums;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.ShPrintData
{
    /// <summary>
    /// 结算收件数据打印 基类
    /// </summary>
    public abstract partial class AbsShPrintData_STD
    {
        /// <summary>
        /// 分部分项子目顺序 数据处理
        /// </summary>
        public void FbxmQdSort(ZaoJia_GcBase _Gc)
        {
            // Clearing both maps first keeps numbers from a previously processed project out of
            // this one.
            DicGcQdXhSource.Clear();
            DicGcCsXhSource.Clear();
            // 工程清单计算处理
            var QdzhysList = (_Gc?.GcData(EpDataType.工程清单) as IList<ZaoJia_GC_Zhys>)?.
                            Where(o => !o.IsBlank
                                && !o.IsDel
                                && o.ZhysLb == (int)EnumZhysType.定额子目).ToList();
            // Numbering starts at 1 and advances only for kept items, so an item with an empty Xh
            // gets no entry and leaves no gap: kept, skipped, kept gives 1 and 2.
            int qdxh = 1;
            foreach (var item in QdzhysList)
            {
                if (string.IsNullOrEmpty(item.Xh))
                {
                    continue;
                }
                // TryAdd keeps the first number for a repeated Id, but qdxh still advances, so a
                // duplicate uses up a number.
                DicGcQdXhSource.TryAdd(item.Id, qdxh.ToString());
                qdxh++;
            }
            var CszhysList = (_Gc?.GcData(EpDataType.工程措施) as IList<ZaoJia_GC_Zhys>)?.
                            Where(o => !o.IsBlank
                                && !o.IsDel
                                && o.ZhysLb == (int)EnumZhysType.定额子目).ToList();
            // Measure items get their own sequence, restarting at 1 independently of the bill item
            // numbering.
            qdxh = 1;
            foreach (var item in CszhysList)
            {
                if (string.IsNullOrEmpty(item.Xh))
                {
                    continue;
                }
                DicGcCsXhSource.TryAdd(item.Id, qdxh.ToString());
                qdxh++;
            }
        }

        /// <summary>
        /// 获取措施项目清单Model  额外的扩展数据
        /// </summary>
        /// <param name="zhysobj">工程量清单</param>
        /// <param name="csxmobj">措施项目清单Model</param>
        /// <returns></returns>
        public virtual void GetCsxmQdToShZhys(ZaoJia_GC_Zhys zhysobj, CsxmQd csxmobj)
        {
            // 获取 送审 额外数据
            if (!zhysobj.IsHasNoSsData())
            {
                // The change quantity is the submitted quantity minus the item's own Yssl, e.g. Sl
                // 12 and Yssl 10 give 2.
                csxmobj.SsYssl = zhysobj.GetSsCommon().Sl;
                csxmobj.SsZhdj = zhysobj.GetSsCommon().Dj;
                csxmobj.SsZhhj = zhysobj.GetSsCommon().Hj;
                csxmobj.SshtLc = zhysobj.GetSsCommon().Sl - zhysobj.Yssl;
                csxmobj.SshtLcBl = zhysobj.GetSsCommon().Lcbl;
                csxmobj.SsJsjc = zhysobj.GetSsCommon().Jsjc;
                csxmobj.SsFl = zhysobj.GetSsCommon().Fl;
            }
            // 获取 送审对比额外数据
            if (!zhysobj.IsHasNoSdData())
            {
                // The reviewed side mirrors the submitted block, reading from GetShCommon and
                // subtracting the same Yssl.
                csxmobj.ShYssl = zhysobj.GetShCommon().Sl;
                csxmobj.ShZhdj = zhysobj.GetShCommon().Dj;
                csxmobj.ShZhhj = zhysobj.GetShCommon().Hj;
                csxmobj.ShhtLc = zhysobj.GetShCommon().Sl - zhysobj.Yssl;
                csxmobj.ShhtLcBl = zhysobj.GetShCommon().Lcbl;
                csxmobj.ShJsjc = zhysobj.GetShCommon().Jsjc;
                csxmobj.ShFl = zhysobj.GetShCommon().Fl;
            }
            // Computed even when a block above was skipped, so the difference then uses whatever
            // total the model already held for that side; reviewed 950 against submitted 1000
            // gives -50.
            csxmobj.ZjJe = csxmobj.ShZhhj - csxmobj.SsZhhj;
            // The explanation is read from the reviewed data without the IsHasNoSdData check.
            csxmobj.ZjSm = zhysobj.GetShCommon().ZjSm;
        }
        /// <summary>
        /// 获取分部分项Model  额外的扩展数据
        /// </summary>
        /// <param name="zhysobj">工程量清单</param>
        /// <param name="csxmobj">分部分项Model</param>
        /// <returns></returns>
        public virtual void GetFbfxToShZhys(ZaoJia_GC_Zhys zhysobj, Fbfx csxmobj)
        {
            // 获取 送审 额外数据
            if (!zhysobj.IsHasNoSsData())
            {
                // Same shape as the measure method, but Jsjc and Fl are not copied for these rows.
                csxmobj.SsYssl = zhysobj.GetSsCommon().Sl;
                csxmobj.SsZhdj = zhysobj.GetSsCommon().Dj;
                csxmobj.SsZhhj = zhysobj.GetSsCommon().Hj;
                csxmobj.SshtLc = zhysobj.GetSsCommon().Sl - zhysobj.Yssl;
                csxmobj.SshtLcBl = zhysobj.GetSsCommon().Lcbl;
            }
            // 获取 送审对比额外数据
            if (!zhysobj.IsHasNoSdData())
            {
                csxmobj.ShYssl = zhysobj.GetShCommon().Sl;
                csxmobj.ShZhdj = zhysobj.GetShCommon().Dj;
                csxmobj.ShZhhj = zhysobj.GetShCommon().Hj;
                csxmobj.ShhtLc = zhysobj.GetShCommon().Sl - zhysobj.Yssl;
                csxmobj.ShhtLcBl = zhysobj.GetShCommon().Lcbl;
            }
            // Reviewed total minus submitted total, taken after both optional blocks.
            csxmobj.ZjJe = csxmobj.ShZhhj - csxmobj.SsZhhj;
            csxmobj.ZjSm = zhysobj.GetShCommon().ZjSm;
        }
        /// <summary>
        /// 获取分部分项 人材机 Model
        /// </summary>
        /// <param name="_Gc">当前工程</param>
        /// <param name="isfq">true 分期人材机</param>
        /// <param name="xmrcj">项目人材机</param>
        /// <returns></returns>
        public virtual void GetShRcjxx(ZaoJia_GcBase _Gc, 
            bool isfq, 
            ZaoJia_Rcj xmrcj, 
            Rcjhz rcjhz)
        {
            // This precision is used for rounding every total computed below.
            int numPrecision = _Gc.GetPrecision("PreZCXhj");
            // 分期取值
            if (isfq)
            {
                // The period branch takes quantities and amounts from the resource's period
                // getters and rounds only the two totals.
                rcjhz.SsSl = xmrcj.GetSsSl(_Gc);  // 送审工程量
                rcjhz.ShSl = xmrcj.GetShSl(_Gc);  // 审核工程量
                rcjhz.SsXHj = MathExtension.Round(xmrcj.GetSsJsjHj(_Gc), numPrecision);    // 送审金额
                rcjhz.ShXHj = MathExtension.Round(xmrcj.GetShJsjHj(_Gc), numPrecision);    // 审核金额
                rcjhz.SsXHjCe = xmrcj.GetSsJcHj(_Gc);    // 送审差价
                rcjhz.ShXHjCe = xmrcj.GetShJcHj(_Gc);    // 审核差价
                                                         // 页面空白数据重置
                rcjhz.SsXxj = 0;
                // The unit prices and their price differences are zeroed in the period branch, so
                // only totals appear on the page.
                rcjhz.ShXxj = 0;
                rcjhz.SsXxjCe = 0;
                rcjhz.ShXxjCe = 0;
            }
            // 获取价格 分期前的 送审 送审对比 额外数据
            if (!isfq)
            {
                // The submitted side is filled unless the state is 定额组价; its total is unit price
                // times quantity, rounded, e.g. 3.456 × 10 at precision 2 gives 34.56.
                // Price-difference figures come from the DicFqData entry with key 1.
                if (!(xmrcj.GetRcjDbShState(_Gc.GId, _Gc.IsDbSh()) == EnumDbShState.定额组价))
                {
                    // 工程量
                    rcjhz.SsSl = xmrcj.GetSsDwgcCommon(_Gc).Sl;
                    // 不含税综合单价
                    rcjhz.SsXxj = xmrcj.GetSsBackup().Xxj;
                    // 不含税综合合价
                    rcjhz.SsXHj = MathExtension.Round(rcjhz.SsXxj * rcjhz.SsSl, numPrecision);
                    // 不含税价差单价
                    rcjhz.SsXxjCe = xmrcj.GetSsDwgcCommon(_Gc).DicFqData[1].Dwjc;
                    // 不含税价差合价
                    rcjhz.SsXHjCe = xmrcj.GetSsDwgcCommon(_Gc).DicFqData[1].JcHj;
                    // 含税单价
                    rcjhz.SsDej = xmrcj.GetSsBackup().Dej;
                    // 不含税价差含税单价
                    rcjhz.SsJsj = xmrcj.GetSsDwgcCommon(_Gc).DicFqData[1].Jsj;
                }
                // The reviewed side is filled unless the state is 无需审核, using the resource's own
                // Xxj and Dej rather than a backup copy.
                if (!(xmrcj.GetRcjDbShState(_Gc.GId, _Gc.IsDbSh()) == EnumDbShState.无需审核))
                {
                    rcjhz.ShSl = xmrcj.GetShDwgcCommon(_Gc).Sl;             // 工程量
                    rcjhz.ShXxj = xmrcj.GetRcjDbShState(_Gc.GId, _Gc.IsDbSh()) == EnumDbShState.无需审核 ? 0 : xmrcj.Xxj;         // 不含税综合单价
                    // Rounded with the same precision as the submitted total, e.g. Xxj 2.5 × ShSl
                    // 4 gives 10.
                    rcjhz.ShXHj = MathExtension.Round(xmrcj.Xxj * rcjhz.ShSl, numPrecision);         // 不含税综合合价
                    rcjhz.ShXxjCe = xmrcj.GetShDwgcCommon(_Gc).DicFqData[1].Dwjc;       // 不含税价差单价
                    rcjhz.ShXHjCe = xmrcj.GetShDwgcCommon(_Gc).DicFqData[1].JcHj;       // 不含税价差合价
                    rcjhz.ShDej = xmrcj.Dej;             // 含税单价
                    rcjhz.ShJsj = xmrcj.GetShDwgcCommon(_Gc).DicFqData[1].Jsj;             // 不含税价差含税单价
                }
            }
            // 获取扩展数据
            rcjhz.Zjbj = (int)xmrcj.GetRcjDbShState(_Gc.GId, _Gc.IsDbSh());
            // These fields are set in both branches, from the submitted and reviewed unit-project
            // records.
            rcjhz.SsFxfdfw = xmrcj.GetSsDwgcCommon(_Gc).Fxfdfw;
            rcjhz.ShFxfdfw = xmrcj.GetShDwgcCommon(_Gc).Fxfdfw;
            rcjhz.ZjSm = xmrcj.GetShDwgcCommon(_Gc).Zjsm;
            // Differences use the totals set above; in the non-period branch a skipped side keeps
            // its earlier value, e.g. ShXHj 120 and SsXHj 100 give 20.
            rcjhz.ZjJe = rcjhz.ShXHj - rcjhz.SsXHj;
            rcjhz.ZjJc = rcjhz.ShXHjCe - rcjhz.SsXHjCe;
            rcjhz.IsTc = xmrcj.GetShDwgcCommon(_Gc).IsTc;
            rcjhz.Cytc = _Gc.GetShExpand().Cytc;
            // Enum.GetName turns the stored Qf number into its JcqfszEnum member name, or null if
            // no member has that value.
            rcjhz.SsQf = Enum.GetName(typeof(JcqfszEnum), xmrcj.GetSsDwgcCommon(_Gc).Qf);
            rcjhz.ShQf = Enum.GetName(typeof(JcqfszEnum), xmrcj.GetShDwgcCommon(_Gc).Qf);
            ((ZaoJia_Rcj)rcjhz).Bz = xmrcj.GetShDwgcCommon(_Gc).Bz;
            rcjhz.Jqj = xmrcj.GetShDwgcCommon(_Gc).Jqj;
            // Contract unit prices come from the submitted and reviewed contract backups whatever
            // isfq is.
            rcjhz.SsHtDj = xmrcj.GetSsHtBackup().Xxj;
            rcjhz.ShHtDj = xmrcj.GetHtBackup().Xxj;
        }
    }
}
