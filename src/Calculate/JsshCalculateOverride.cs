/*
 * Runs a cost calculation in two layers: derived classes supply the core steps through the
 * abstract members, and this base wraps them in virtual "Override" methods that add Config-driven
 * filtering, per-phase (fq) handling and rcj quantity and price-difference totals. CalcOverride is
 * the entry point: inside a property-inject scope on the gc, BeforeCal sets _hasZsTcRcj, and
 * CheckAndCalFqZzj may run Calc once per phase to fill HtZjDictionary before the final Calc.
 * CalRcj rebuilds usage flags, adds dezc quantities per phase through DeSumRcj, then CalRcjHzBl
 * computes price differences per phase and writes totals as variables via SetBLvalue. _hasZsTcRcj
 * and _isCalFq are instance state that decide whether CalRcjHzOverride or CalDwhzDetailOverride
 * runs the rcj pass, so one instance should run one calculation at a time. SetHzzdHelpers and the
 * project-tree methods copy Dwhz amounts into the Config-held common objects and sum them up the
 * tree.
 */
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Settings;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Enums;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.RcjTcHelpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsExpand;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Calculate
{
    /// <summary> 结算审核计算功能实现，需支持适配外部功能计算 </summary>
    public abstract class JsshCalculateOverride
    {
        #region 属性字段

        /// <summary> 公共方法实例 </summary>
        private CommonFunctions_STD _commonFunctionsStd;

        /// <inheritdoc cref="_commonFunctionsStd"/>
        protected CommonFunctions_STD CommonFunctionStd =>
            _commonFunctionsStd ?? (_commonFunctionsStd = CommonFunctions_STD.GetInstance());

        /// <summary> 日志 </summary>
        private IEpLog _log;
        /// <summary> 日志 </summary>
        protected IEpLog Log => _log ?? (_log = new EpLog(GetType()));

        /// <summary> 计算配置 </summary>
        protected IJsshCalculateConfig Config { get; }

        /// <summary> 通过金额计算 </summary>
        protected Action<ZaoJia_GC_Zhys, decimal, int> calByJsjsAction;

        /// <summary> 是否有招审投标的人工材机单价。因为特殊特征导致重算需用到，减少数据库访问与循环等，进行计算优化 </summary>
        private bool _hasZsTcRcj;
        /// <summary> 是否处于计算独立费方法 </summary>
        private bool _isCalFq;
        /// <summary> 工程金额字典。招审投标重算系统的时候用到。key是费率属性 </summary>
        private Dictionary<int, decimal> _htZjDictionary;
        /// <summary> 工程金额字典。招审投标重算系统的时候用到。 </summary>
        private Dictionary<int, decimal> HtZjDictionary => _htZjDictionary ?? (_htZjDictionary = new Dictionary<int, decimal>());

        #endregion

        #region 抽象成员

        /// <summary> 设置清单定额实际工程量 </summary>
        public abstract Func<CalcCache, ZaoJia_GC_Zhys, decimal> SetQdDeSjgcl { get; set; }

        /// <summary> 造价数据 </summary>
        public abstract GlobalZaoJia zaoJiaData { get; set; }

        /// <summary> 取费变量规则 </summary>
        public abstract Dictionary<string, Func<CalcCache, decimal>> ruleQfbl { get; set; }

        /// <summary> 定额汇总到清单的规则 </summary>
        protected abstract Dictionary<string, Func<CalcCache, ZaoJia_GC_Zhys, decimal>> ruleDe2Qd { get; set; }

        /// <summary> 计算 </summary>
        public abstract bool Calc<T>(string gcGuid, List<T> delist, List<T> qdlist, EnumCal ecal, bool needCheck = false) where T : ZaoJia_GC_Zhys;

        /// <summary> 获取计算缓存 </summary>
        public abstract CalcCache GetCalcCache(string gcGuid);

        /// <summary> 设置变量值 </summary>
        public abstract void SetBLvalue(CalcCache cache, string key, decimal value, bool bAddUp = false);

        /// <summary> 获取人材机 </summary>
        protected abstract ZaoJia_Rcj GetRcj<T>(T item) where T : IRcj;

        /// <summary> 计算单条定额组成 </summary>
        protected abstract void CalSingleDezc(string gcGuid, ZaoJia_GC_Zhys de, ZaoJia_GC_Dezc dezc, CalcData_Dezc caldata, decimal sl_de);

        /// <summary> 计算单条定额组成（指定属性） </summary>
        protected abstract void CalSingleDezc_Per(string gcGuid, ZaoJia_GC_Zhys de, ZaoJia_GC_Dezc dezc, CalcData_Dezc caldata, decimal sl_de, HashSet<int> listper);

        /// <summary> 计算定额组成 </summary>
        public abstract void CalDeDezc<T>(string gcGuid, ZaoJia_GC_Zhys de, IList<T> listdezc, CalcData_Dezc caldata, byte cch, decimal slDe, HashSet<int> listper = null) where T : ParentAndChildren;

        /// <summary> 计算定额基价 </summary>
        public abstract void CalDeJjcxDj(string gcGuid, CalcCache cache, ZaoJia_GC_Zhys de, bool needCalDj);

        /// <summary> 获取过滤删除后的子项 </summary>
        public abstract List<ZaoJia_GC_Zhys> GetFilterDelZhysChildren(ZaoJia_GC_Zhys zhys);

        /// <summary> 计算单条清单 </summary>
        public abstract void CalQingD_Single<T>(string gcGuid, T qd) where T : ZaoJia_GC_Zhys;

        /// <summary> 计算清单合价 </summary>
        public abstract void CalQdZhhj<T>(T qd, CalcCache cache) where T : ZaoJia_GC_Zhys;

        /// <summary> 按计算基础计算措施项 </summary>
        public abstract void CalZjcsByJsjc<T>(string gcGuid, T zjcs) where T : ZaoJia_GC_Zhys;

        /// <summary> 获取参与计算的单位汇总列表 </summary>
        public abstract IList<ZaoJia_GC_Dwhz> GetCalDwhzList(ZaoJia_GcBase dwgc);

        /// <summary> 初始化取费变量 </summary>
        public abstract void InitialQfbl();

        /// <summary> 计算单位汇总详表 </summary>
        public abstract bool CalDwhzDetail(string gcGuid);

        /// <summary> 获取清单汇总到分部的规则 </summary>
        protected abstract Dictionary<string, Func<CalcCache, ZaoJia_GC_Zhys, decimal>> GetRuleQd2Fb();

        #endregion

        #region 构造方法

        /// <summary> 抽象类的构造方法 </summary>
        protected JsshCalculateOverride(IJsshCalculateConfig config)
        {
            // Config is read-only after construction; CalcOverride refuses to run when it is null,
            // and every Override method reads settings and common objects through it.
            Config = config;

            // Default way to price a measure item from its base amount. Derived classes may
            // replace this protected field, and CalZjcsByJsjcOverride calls it with the evaluated
            // base and cache.preJe.
            calByJsjsAction = (zjcs, jsjs, preJe) =>
            {
                // Unit price is base times rate percent, rounded to preJe. For example, base 12000
                // and Fl 3.5 with preJe 2 give 420.00, and Zhhj is then set to the same value.
                zjcs.Zhdj = (jsjs * zjcs.Fl / 100).Round(preJe);
                zjcs.Zhhj = zjcs.Zhdj;
            };
        }

        #endregion

        #region 实现方法虚方法

        /// <summary> 计算相关方法，重写时需主动调用基类方法 </summary>
        /// <param name="gcGuid">工程guid</param>
        /// <param name="delist">定额表guid</param>
        /// <param name="qdlist">清单表guid</param>
        /// <param name="ecal">计算模式</param>
        /// <param name="needCheck">是否需要逐行校验和计算直接费</param>
        /// <returns></returns>
        public virtual bool CalcOverride<T>(string gcGuid, List<T> delist, List<T> qdlist, EnumCal ecal, bool needCheck = false) where T : ZaoJia_GC_Zhys
        {
            // This check sits outside the try block, so a missing Config throws to the caller
            // instead of being logged and turned into false.
            if (Config == null)
            {
                throw new Exception("结算审核计算配置不允许为空！");
            }
            
            // gc is used to open the property scope here and is passed on to BeforeCal and the
            // phase check.
            var gc = CommonFunctionStd.Gc(gcGuid);

            // Opens a scope on gc with Config.PropertyConfig and passes AfterCal as the scope's
            // callback. AfterCal clears _hasZsTcRcj and _isCalFq and calls Config.AfterCalculate.
            using (gc.UsingPropertyInjectConfig(Config.PropertyConfig, () =>
            {
                // 计算结束
                AfterCal(gc);
            }))
            {
                // Any exception from BeforeCal, the phase loop or Calc is logged and reported as
                // false. BeforeCal must run first because CheckAndCalFqZzj reads the _hasZsTcRcj
                // flag it sets.
                try
                {
                    // 计算开始前
                    BeforeCal(gc);

                    // 检查并计算分期组装件
                    if (this.CheckAndCalFqZzj(gc, delist, qdlist, ecal, needCheck))
                    {
                        // Filtering to IsNeedCalZhys items happens only when no per-phase pass
                        // ran. After a per-phase pass, the final Calc gets the lists unchanged.
                        delist = delist.Where(IsNeedCalZhys).ToList();
                        qdlist = qdlist.Where(IsNeedCalZhys).ToList();
                    }


                    // The final Calc runs under the outer PropertyConfig scope. Its result is the
                    // method's result.
                    return Calc(gcGuid, delist, qdlist, ecal, needCheck);
                }
                catch (Exception ex)
                {
                    // Any failure is reported to the caller only as false. The details go to the
                    // log under this tag.
                    Log.Error("JsshCalculateOverride-CalcOverride", ex); return false;
                }
            }
        }

        /// <summary> 检查并计算工程有几个分期组装件。存在时循环调用计算方法与累加工程的人材机数据 </summary>
        protected virtual bool CheckAndCalFqZzj<T>(ZaoJia_GcBase gc,List<T> delist, List<T> qdlist, EnumCal ecal,
            bool needCheck) where T : ZaoJia_GC_Zhys
        {
            // This returns [1] when the gc is not phased, so the loop below needs at least two
            // phases.
            var fqs = GetFqArray(gc);

            // 初始化存储各分期费用的字典
            HtZjDictionary.Clear();

            // The per-phase pass runs only when a rate-category rcj is priced by Zsj (checked in
            // BeforeCal) and the gc has more than one phase. Otherwise HtZjDictionary stays empty
            // after the Clear above.
            if (_hasZsTcRcj && fqs.Length > 1)
            {
                // While this is true, CalRcjHzOverride returns early and CalDwhzDetailOverride
                // skips its second pass, so each phase run does only the base calculation.
                _isCalFq = true;

                // For phases [1,2,3], Calc runs three times and HtZjDictionary ends as {1: Hj1, 2:
                // Hj2, 3: Hj3}. Each value is the gc's JeWithoutRcjTz.Hj read right after that
                // phase's run.
                foreach (var fq in fqs)
                {
                    // 创建计算属性配置
                    var propertyConfig = Config.CreateFqPropertyConfig(fq);

                    // Each phase runs under its own property config from
                    // Config.CreateFqPropertyConfig. The scope closes before the next phase
                    // starts.
                    using (gc.UsingPropertyInjectConfig(propertyConfig))
                    {
                        // The bool result of each phase run is ignored. Only the stored Hj
                        // afterwards is used, by TrimZsHelper.
                        Calc(gc.GcGuid, delist, qdlist, ecal, needCheck);

                        // 获取该分期的费用
                        HtZjDictionary[fq] = Config.GetJsshCommon(gc).JeWithoutRcjTz.Hj;
                    }
                }

                // The flag is cleared before the final Calc, so that run does the rcj work skipped
                // during the phases.
                _isCalFq = false;

                // false tells CalcOverride not to filter the lists.
                return false;
            }

            // true means no per-phase pass ran, so the caller narrows the lists with
            // IsNeedCalZhys.
            return true;
        }

        /// <summary> 汇总项目树相关费用。 </summary>
        public virtual void SumXmTreeOverride()
        {
            // A set so that a parent shared by several Lb 3 items is summed only once as a
            // starting point.
            ISet<ZaoJia_GcBase> calXmGcSet = new HashSet<ZaoJia_GcBase>();

            // This walks the whole flat tree list once, starting from the leaves.
            foreach (var xmItem in zaoJiaData.LstXmTree)
            {
                // Lb 3 items are the starting points. Their parent is collected only when the
                // parent's Lb is 2.
                if ((xmItem.Lb == 3))
                {
                    var parent = xmItem.Parent<ZaoJia_GcBase>(zaoJiaData.LstXmTree);
                    if (parent?.Lb == 2)
                        calXmGcSet.Add(parent);
                }
                else
                {
                    // 非单项工程一定是空数据
                    var children = xmItem.Children<ZaoJia_GcBase>(zaoJiaData.LstXmTree);
                    // Any item other than Lb 3 that has no children gets its Config common data
                    // cleared. A childless Lb 2 item therefore ends with zero totals.
                    if (children?.Any() != true)
                    {
                        Config.GetJsshCommon(xmItem).ClearAll();
                    }
                }
            }

            foreach (ZaoJia_GcBase item in calXmGcSet)
            {
                // Each call walks from the collected item up to the root. Ancestors shared by
                // several collected items are re-summed each time from their children's current
                // values.
                CalXmTree(item);
            }
        }

        /// <inheritdoc cref="CalDeJjcxDjOverride"/>
        public virtual void CalDeJjcxDjOverride(string gcGuid, CalcCache cache, ZaoJia_GC_Zhys de)
        {
            // The base recalculation runs only when the de has dezc entries and at least one has a
            // Ysid_Base other than the de's Id. Whether unit prices are recalculated is left to
            // Config.NeedCalDjJjcx.
            if (cache.gDicDezc.TryGetValue(de.Id, out var lstDe) && lstDe.Any(o=>o.Ysid_Base != de.Id))
            {
                // 由于是采用反推的计算方式，只有de、dezc、rcj价格变化了才能带动de的金额变化，如果de、dezc、rcj扣除集内的集外个数都不变化则视为加全部集都无影响，不用重算
                CalDeJjcxDj(gcGuid, cache, de, Config.NeedCalDjJjcx(de));
            }
        }

        /// <inheritdoc cref="GetFilterDelZhysChildrenOverride"/>
        public virtual List<ZaoJia_GC_Zhys> GetFilterDelZhysChildrenOverride(ZaoJia_GC_Zhys zhys)
        {
            // Keeps only the children that Config.NeedCalDjJjcx accepts, in the order the base
            // list gives them.
            return GetFilterDelZhysChildren(zhys).Where(o => Config.NeedCalDjJjcx(o)).ToList() ?? new List<ZaoJia_GC_Zhys>();
        }

        /// <inheritdoc cref="CalDeJjcxHjOverride"/>
        public virtual void CalDeJjcxHjOverride(CalcCache cache, ZaoJia_GC_Zhys de)
        {
            // Total is unit price times Yssl, rounded to preJe. For example, 12.35 × 4 gives
            // 49.40.
            de.Zhhj = (de.Zhdj * de.Yssl).Round(cache.preJe);
        }

        /// <inheritdoc cref="CalSingleDezcOverride"/>
        public virtual void CalSingleDezcOverride(string gcGuid, ZaoJia_GC_Zhys de, ZaoJia_GC_Dezc dezc, CalcData_Dezc caldata, decimal sl_de)
        {
            // A dezc is skipped when the gc has no cache or the cache's state says not to
            // calculate it. A null dezc always goes through to the derived implementation.
            if (dezc != null && GetCalcCache(gcGuid)?.GcStateFun.IsCalThisDezc(dezc) != true)
            {
                return;
            }

            CalSingleDezc(gcGuid, de, dezc, caldata, sl_de);
        }

        /// <inheritdoc cref="CalSingleDezc_PerOverride"/>
        public virtual void CalSingleDezc_PerOverride(string gcGuid, ZaoJia_GC_Zhys de, ZaoJia_GC_Dezc dezc, CalcData_Dezc caldata, decimal sl_de, HashSet<int> listper)
        {
            // Same gate as CalSingleDezcOverride, applied before the per-property variant gets the
            // listper set.
            if (dezc != null && GetCalcCache(gcGuid)?.GcStateFun.IsCalThisDezc(dezc) != true)
            {
                return;
            }

            CalSingleDezc_Per(gcGuid, de, dezc, caldata, sl_de, listper);
        }

        /// <inheritdoc cref="CalFbSingleOverride"/>
        public virtual void CalFbSingleOverride<T>(CalcCache cache, T fenbu) where T : ZaoJia_GC_Zhys
        {
            // The total comes from the children's scaled totals, and the unit price is derived
            // from it. For example, Zhhj 1000 with Yssl 4 gives Zhdj 250 at the preJe precision.
            fenbu.Zhhj = CalFenBuJsHj(cache, fenbu);
            fenbu.Zhdj = (fenbu.Zhhj / fenbu.Yssl.TrimForDiv()).Round(cache.preJe);

            // con receives the object that owns each resolved property through the ref argument.
            // The value is then written to con, not straight to fenbu.
            object con = null;
            // The rule set comes from GetRuleQd2Fb on every call and is applied to the fb's other
            // properties.
            foreach (var kv in GetRuleQd2Fb())
            {
                // Zhhj and Zhdj were set just above. Skipping them keeps the rules from
                // overwriting those values.
                if (!"Zhhj".Equals(kv.Key) && !"Zhdj".Equals(kv.Key))
                {
                    var propertyInfo = ConvertDelegate.GetProperty<T>(fenbu, kv.Key, ref con);
                    // A rule whose key is not a property reachable from fenbu is ignored.
                    if (propertyInfo == null)
                    {
                        continue;
                    }

                    var value = kv.Value.Invoke(cache, fenbu);
                    propertyInfo.SetValue(con, value);
                }
            }
        }

        /// <inheritdoc cref="CalTopSingleOverride"/>
        public virtual void CalTopSingleOverride<T>(CalcCache cache, T fenbu) where T : ZaoJia_GC_Zhys
        {
            // The top-level total is the rounded sum of the direct Zhys children's Zhhj. Unit
            // price and other properties are left unchanged here.
            fenbu.Zhhj = fenbu.Children.OfType<ZaoJia_GC_Zhys>().Sum(ch => ch.Zhhj).Round(cache.preJe);
        }

        /// <inheritdoc cref="CalZjcsByJsjcOverride"/>
        public virtual void CalZjcsByJsjcOverride<T>(string gcGuid, T zjcs) where T : ZaoJia_GC_Zhys
        {
            var gc = CommonFunctionStd.Gc(gcGuid);
            var cache = GetCalcCache(gcGuid);

            // Both the calculation type and the stored MemoryHj and Jsjc come from the Config-held
            // common object, not from zjcs itself.
            var jsCommon = Config.GetJsshCommon(zjcs);
            var jsType = jsCommon.JsType;
            // When Config.CheckIsHtn rejects the gc, the stored type is replaced by HjFormula. The
            // item then either keeps MemoryHj or is priced from its base below.
            if (!Config.CheckIsHtn(gc))
            {
                jsType = (byte)EnumType.HjFormula;
            }
            
            switch (jsType)
            {
                // FormulaHj items take their unit price and total from the item's own GetZhdj and
                // GetZhhj.
                case (byte)EnumType.FormulaHj:
                    zjcs.Zhdj = zjcs.GetZhdj();
                    zjcs.Zhhj = zjcs.GetZhhj();
                    break;
                // HjFormula with the relation broken pins both unit price and total to the
                // remembered MemoryHj.
                case (byte)EnumType.HjFormula when jsCommon.IsBreakHjRelation:
                    zjcs.Zhdj = jsCommon.MemoryHj;
                    zjcs.Zhhj = jsCommon.MemoryHj;
                    break;
                // This branch covers HjFormula without a broken relation and every other type
                // value.
                default:
                {
                    // Types numbered above HjFormula are left exactly as they are.
                    if (jsType > (byte)EnumType.HjFormula)
                    {
                        break;
                    }

                    // 计算所有项
                    if (gc.IsSh())
                    {
                        // On Sh gcs the base formula stored in the common object is evaluated.
                        // Otherwise the item's own Jsjc is evaluated.
                        calByJsjsAction(zjcs, cache.CalQfblFormula(jsCommon.Jsjc), cache.preJe);
                    }
                    else
                    {
                        calByJsjsAction(zjcs, cache.CalQfblFormula(zjcs.Jsjc), cache.preJe);
                    }
                    break;
                }
            }
        }

        /// <inheritdoc cref="GetCalDwhzListOverride"/>
        public virtual IList<ZaoJia_GC_Dwhz> GetCalDwhzListOverride(ZaoJia_GcBase dwgc)
        {
            // The base list is produced first, and Config decides which entries stay.
            return Config.FilterDwhzList(GetCalDwhzList(dwgc));
        }

        /// <inheritdoc cref="InitialQfblOverride"/>
        public virtual void InitialQfblOverride()
        {
            // The base rules are built first and then these five names are removed. Removing a
            // name that is not present is a no-op.
            InitialQfbl();
            ruleQfbl.Remove("人工价差");
            ruleQfbl.Remove("材料价差");
            ruleQfbl.Remove("机械价差");
            ruleQfbl.Remove("甲供材料费");
            ruleQfbl.Remove("甲供设备费");
        }

        /// <inheritdoc cref="CalDwhzDetailOverride"/>
        public virtual bool CalDwhzDetailOverride(string gcGuid)
        {
            // The first pass always runs. A second pass follows only when Zsj pricing applies
            // outside the per-phase loop.
            var result = CalDwhzDetail(gcGuid);

            // 当存在生产厂家招审价人工和材机单价且启用了人材机主材计价单价弹性文件的特殊特征时，若有分期费用，需再重新计算一次。否则分期的人材机组价和税前价显示会很怪异
            if (_hasZsTcRcj && !_isCalFq)
            {
                // CalRcj runs here instead of in CalRcjHzOverride, which returns early whenever
                // _hasZsTcRcj is set.
                var gc = CommonFunctionStd.Gc(gcGuid);

                // 重算人材机单位工程属性
                CalRcj(gc);
                // The second pass runs only if the first succeeded, because && short-circuits. If
                // the first pass fails, the method returns false without recalculating.
                result = result && CalDwhzDetail(gcGuid);
            }

            // true only when every pass that ran returned true.
            return result;
        }

        /// <inheritdoc cref="GetGcZzjOverride"/>
        public virtual decimal GetGcZzjOverride(ZaoJia_GcBase gc)
        {
            // 作为组装件时的价格为税前价
            return Config.GetGcJsshZzj(gc, false);
        }

        /// <inheritdoc cref="InitGcHzzdOverride"/>
        public virtual void InitGcHzzdOverride(ZaoJia_GcBase gc, List<DwhzFlag> listDwhzFlag)
        {
            // The flag list is not used. Each initialization clears everything stored in the gc's
            // common data.
            Config.GetJsshCommon(gc).ClearAll();
        }

        /// <inheritdoc cref="SetGcHzzdOverride"/>
        public virtual void SetGcHzzdOverride(ZaoJia_GcBase gc, List<DwhzFlag> listDwhzFlag, ZaoJia_GC_Dwhz dwhz)
        {
            // The helper list is built on the first call and reused after that. An override of
            // CreateSetHzzdHelpers takes effect only if it runs before this first call.
            if (SetHzzdHelpers == null)
            {
                SetHzzdHelpers = CreateSetHzzdHelpers();
            }

            foreach (var helper in SetHzzdHelpers)
            {
                // Every helper is tried against the row. A row that passes several checks updates
                // several fields.
                helper.SetHzzd(gc, dwhz);
            }
        }
        
        /// <summary> 设置汇总字典赋值帮助器集合 </summary>
        protected IList<SetHzzdHelper> SetHzzdHelpers { get; set; }

        /// <summary> 创建设置汇总字典赋值帮助器集合 </summary>
        protected virtual IList<SetHzzdHelper> CreateSetHzzdHelpers()
        {
            // The CommonHelpers singleton's getters are bound as method groups. Each one decides
            // which Xmlb marks the row for its field.
            var helper = SingletonHelper.GetSingle<CommonHelpers>();

            // Six helpers match rows by Xmlb and fill JeWithoutRcjTz. Three match by data type
            // through Config.GetDataType and fill JeWithRcj. The last matches
            // Config.GetGcJsshZzjDwhzXmlb and stores the non-Sh gc price.
            return new List<SetHzzdHelper>()
            {
                new SetHzzdHelper(helper.GetDwhzXmlbFbfx, (gc, dwhz) =>
                {
                    // Each of these assignments copies dwhz.Je unchanged. Later matching rows
                    // overwrite earlier ones for the same field.
                    Config.GetJsshCommon(gc).JeWithoutRcjTz.FbfxHj = dwhz.Je;
                }),
                new SetHzzdHelper(helper.GetDwhzXmlbCsxm, (gc,dwhz)=>
                {
                    Config.GetJsshCommon(gc).JeWithoutRcjTz.CsxmHj = dwhz.Je;
                }),
                new SetHzzdHelper(helper.GetDwhzXmlbQtxm, (gc,dwhz)=>
                {
                    Config.GetJsshCommon(gc).JeWithoutRcjTz.QtxmHj = dwhz.Je;
                }),
                new SetHzzdHelper(helper.GetDwhzXmlbGf, (gc,dwhz)=>
                {
                    Config.GetJsshCommon(gc).JeWithoutRcjTz.GfHj = dwhz.Je;
                }),
                new SetHzzdHelper(helper.GetDwhzXmlbSj, (gc,dwhz)=>
                {
                    Config.GetJsshCommon(gc).JeWithoutRcjTz.SjHj = dwhz.Je;
                }),
                new SetHzzdHelper(helper.GetDwhzXmlbGczj, (gc,dwhz)=>
                {
                    // The Hj stored here is the value that CheckAndCalFqZzj saves per phase and
                    // that TrimZsHelper falls back to.
                    Config.GetJsshCommon(gc).JeWithoutRcjTz.Hj = dwhz.Je;
                }),
                new SetHzzdHelper(DwhzJsshDataTypeEnum.GcFbFxRcjJe, Config.GetDataType, (gc,dwhz)=>
                {
                    // Data-type matched rows fill the JeWithRcj totals instead of JeWithoutRcjTz.
                    Config.GetJsshCommon(gc).JeWithRcj.Hj = dwhz.Je;
                }),
                new SetHzzdHelper(DwhzJsshDataTypeEnum.GcFbFxRcjJc, Config.GetDataType, (gc,dwhz)=>
                {
                    Config.GetJsshCommon(gc).JeWithRcj.JcGf = dwhz.Je;
                }),
                new SetHzzdHelper(DwhzJsshDataTypeEnum.GcFbFxRcjSc, Config.GetDataType, (gc,dwhz)=>
                {
                    Config.GetJsshCommon(gc).JeWithRcj.JcSj = dwhz.Je;
                }),
                new SetHzzdHelper(Config.GetGcJsshZzjDwhzXmlb, (gc,dwhz)=> Config.SetGcJsshZzj(gc, dwhz.Je, false)),
            };
        }

        /// <summary> 设置工程其他汇总字典 </summary>
        public virtual void SetOtherGcHzzdOverride(ZaoJia_GcBase gc)
        {
            // The values come from evaluating named variable formulas in this gc's calculation
            // cache.
            var cache = GetCalcCache(gc.GcGuid);
            var gcCommon = Config.GetJsshCommon(gc);

            // These names are evaluated through the cache's formula evaluation, so they work even
            // though InitialQfblOverride removes some of them from ruleQfbl.
            gcCommon.JeWithRcj.RgTc = cache.CalQfblFormula("人工价差");
            gcCommon.JeWithRcj.ClTc = cache.CalQfblFormula("材料价差");
            gcCommon.JeWithRcj.ZgClTc = cache.CalQfblFormula(GcModelExtensions.BlZgclJc.FyMc);
            gcCommon.JeWithRcj.JxTc = cache.CalQfblFormula("机械价差");
            // Aqwmsgf is stored directly on the common object, not under JeWithRcj.
            gcCommon.Aqwmsgf = cache.CalQfblFormula("安全文明施工费");
        }

        /// <summary> 计算项目树 </summary>
        public virtual void CalXMTreeOverride(string gcGuid)
        {
            // Starts the upward sum at the gc itself, so its own totals are rebuilt from its
            // children before its ancestors.
            var gc = CommonFunctionStd.Gc(gcGuid);
            CalXmTree(gc);
        }

        /// <summary> 设置人材机汇总引用 </summary>
        public virtual void SetRcjhzRefOverride(ZaoJia_GcBase gc)
        {
        }

        /// <summary> 设置指标材料引用 </summary>
        public virtual void SetZbclRefOverride(ZaoJia_GcBase gc)
        {
        }

        /// <summary> 更新指标材料 </summary>
        public virtual void UpDateZbclOverride(ZaoJia_GcBase gc)
        {
        }

        /// <summary> 计算人材机汇总 </summary>
        public virtual void CalRcjHzOverride(string gcGuid, ZaoJia_GcBase gc)
        {
            // Skipped while Zsj pricing is active, because CalDwhzDetailOverride runs CalRcj after
            // the first detail pass. Also skipped during the per-phase loop.
            if (_hasZsTcRcj || _isCalFq)
            {
                return;
            }

            CalRcj(gc);
        }

        /// <summary> 计算单位工程人材机数量与价差 </summary>
        protected virtual void CalRcj(ZaoJia_GcBase gc)
        {
            // The cache provides dicZhys and gDicDezc for the sweep below.
            var cache = GetCalcCache(gc.GcGuid);
            // Usage and adjustment flags must be set before CalRcjHzBl, whose GetCalRcjList keeps
            // only rcjs marked used and adjusted.
            UpdateDwgcRcjCommonUsingState(gc, cache);

            // Each project rcj gets a helper keyed by Id with HasInitted false, so the first dezc
            // that touches it resets its quantities. Duplicate Ids would make ToDictionary throw.
            var rcjHelperDic = gc.GetXmRcjList().ToDictionary(o => o.Id, o => new SumRcjHelper(o, false));

            // Only items with ZhysLb 1 are swept. Each one brings its own phase ratios to all des
            // beneath it.
            foreach (var qd in cache.dicZhys.Values.Where(o => o.ZhysLb == 1))
            {
                var qdCommon = Config.GetJsshCommon(qd);
                // Includes every nested Zhys below the item, not only direct children.
                var deList = GetDeListFromQd(gc, qd);
                var qdFqBlDictionary = GetQdFqList(gc, qd, qdCommon);

                foreach (var de in deList)
                {
                    // des with no dezc list in the cache add nothing.
                    if (cache.gDicDezc.TryGetValue(de.Id, out var lstDezc))
                    {
                        // Level 1 is the top dezc level. The de's Cslb decides whether quantities
                        // count as Fbfx or Csxm.
                        DeSumRcj(cache, gc, rcjHelperDic, qdFqBlDictionary, lstDezc, 1, de.Cslb, qd, de);
                    }
                }
            }

            // Phase price differences and total variables are computed only after every quantity
            // has been added.
            CalRcjHzBl(gc);
        }

        /// <summary> 更新单位工程人材机的使用状态 </summary>
        protected virtual void UpdateDwgcRcjCommonUsingState(ZaoJia_GcBase gc, CalcCache cache)
        {
            ISet<int> usedRcjIds = new HashSet<int>();
            // A null list in the cache gives an empty id set, so none of its dezc are counted.
            ISet<int> fbfxZhysIds = cache.lstFbfx?.Select(o => o.Id).ToHashSet() ?? new HashSet<int>();
            ISet<int> csxmZhysIds = cache.lstCsxm?.Select(o => o.Id).ToHashSet() ?? new HashSet<int>();
            ISet<int> fbfxRcjIds = new HashSet<int>();
            ISet<int> csxmRcjIds = new HashSet<int>();
            ISet<int> shxmRcjIds = new HashSet<int>();
            ISet<int> ssxmRcjIds = new HashSet<int>();
            // Records, per rcj id, the set of comparison states of the dezc that reference it.
            var dicDeZcState = new Dictionary<int, ISet<EnumDbShState>>();

            var isNotHt = !gc.IsHt();
            // Cytc is read from the Js expand on Js gcs and from the Sh expand otherwise.
            var cytc = gc.IsJs() ? gc.GetJsExpand().Cytc : gc.GetShExpand().Cytc;

            // gDicDezc is keyed by owning Zhys id. The owner's list membership decides whether its
            // rcjs count as Fbfx or Csxm use.
            foreach (var kv in cache.gDicDezc)
            {
                ISet<int> targetRcjIds;
                if (fbfxZhysIds.Contains(kv.Key))
                {
                    targetRcjIds = fbfxRcjIds;
                }
                else if (csxmZhysIds.Contains(kv.Key))
                {
                    targetRcjIds = csxmRcjIds;
                }
                else
                {
                    // Dezc whose owner is in neither list are ignored completely, including for
                    // usage and state.
                    continue;
                }

                foreach (var dezc in kv.Value)
                {
                    // shxmRcjIds collects the rcj each dezc points to directly. ssxmRcjIds, below,
                    // collects substitute rcjs.
                    targetRcjIds.Add(dezc.RcjId);
                    usedRcjIds.Add(dezc.RcjId);
                    shxmRcjIds.Add(dezc.RcjId);
                    AddDicDeZcState(dezc.RcjId, dezc, dicDeZcState);

                    // A substitute rcj is counted as used in the same bucket and gets its own
                    // state entry.
                    if (Config.GetSsCommon(dezc) is DezcShCommon ssCommon && ssCommon.SsRcjId > 0)
                    {
                        targetRcjIds.Add(ssCommon.SsRcjId);
                        usedRcjIds.Add(ssCommon.SsRcjId);
                        ssxmRcjIds.Add(ssCommon.SsRcjId);
                        AddDicDeZcState(ssCommon.SsRcjId, dezc, dicDeZcState);
                    }
                }
            }

            var dicTzFs = GetTzFs(gc);

            // Passing usedRcjIds makes GetDwgcRcjList create per-gc entries for used rcjs that
            // have none yet. Unused rcjs without an entry are not returned.
            foreach (var rcjCommon in GetDwgcRcjList(gc, usedRcjIds))
            {
                var rcjId = rcjCommon.CurRcj.Id;
                // These flags are recomputed from scratch, so an rcj no longer referenced becomes
                // unused.
                rcjCommon.IsUse = usedRcjIds.Contains(rcjId);
                rcjCommon.IsFbfxUse = fbfxRcjIds.Contains(rcjId);
                rcjCommon.IsCsxmUse = csxmRcjIds.Contains(rcjId);

                // The Sh-only flags are set only when the common object is an RcjShCommon.
                if (rcjCommon is RcjShCommon rcjShCommon)
                {
                    rcjShCommon.IsShxmUse = shxmRcjIds.Contains(rcjId);
                    rcjShCommon.IsSsxmUse = ssxmRcjIds.Contains(rcjId);
                }

                SetTzFs(gc, rcjCommon.CurRcj, rcjCommon, dicTzFs);
                // For a non-Sh common object the "as" cast gives null, and SetRcjDbShState returns
                // without changes.
                SetRcjDbShState(gc, rcjCommon as RcjShCommon, dicDeZcState);

                // On a gc that is not Ht and has no Cytc, adjustment is switched off for every
                // rcj.
                if (isNotHt && !cytc && rcjCommon.IsTc)
                {
                    rcjCommon.IsTc = false;
                }
            }
        }

        /// <summary> 获取各人材机类别的调整方式 </summary>
        protected virtual Dictionary<int, byte> GetTzFs(ZaoJia_GcBase gc)
        {
            // Maps rate categories 1 to 3 to the gc's adjustment mode as a byte. A null gc gives
            // an empty map.
            var dicTzFs = new Dictionary<int, byte>();
            if (gc == null)
            {
                return dicTzFs;
            }

            foreach (var rcjLb in Enumerable.Range(1, 3))
            {
                dicTzFs.Add(rcjLb, (byte)gc.GetRcjTcFs(rcjLb));
            }

            return dicTzFs;
        }

        /// <summary> 设置人材机的调整方式 </summary>
        protected virtual void SetTzFs(ZaoJia_GcBase gc, ZaoJia_Rcj rcj, RcjJsCommon rcjJsCommon, Dictionary<int, byte> dicTzFs)
        {
            if (gc == null || rcj == null || rcjJsCommon == null || dicTzFs == null)
            {
                return;
            }

            // Only non-IsZg, adjusted rcjs in categories 1 to 3 take the category's mode.
            if (!rcj.IsZg && rcjJsCommon.IsTc && dicTzFs.TryGetValue(rcj.RcjLb, out var tzfs))
            {
                rcjJsCommon.Tzfs = tzfs;
                return;
            }

            // Every other case, such as IsZg, not adjusted, or another category, stores 0.
            rcjJsCommon.Tzfs = 0;
        }

        /// <summary> 根据定额组成的对比审核状态设置人材机的对比审核状态 </summary>
        protected virtual void SetRcjDbShState(ZaoJia_GcBase gc, RcjShCommon rcjJsCommon, Dictionary<int, ISet<EnumDbShState>> dicDeZcState)
        {
            if (gc == null || rcjJsCommon?.CurRcj == null || dicDeZcState == null)
            {
                return;
            }

            // An rcj that no counted dezc references gets None.
            if (!dicDeZcState.TryGetValue(rcjJsCommon.CurRcj.Id, out var states) || states.Count <= 0)
            {
                rcjJsCommon.SetCurrentDbShState(EnumDbShState.None);
                return;
            }

            // A single Ss or a set of only Ss gives Ss. Only Sh gives Sh.
            if (states.All(o => o == EnumDbShState.Ss))
            {
                rcjJsCommon.SetCurrentDbShState(EnumDbShState.Ss);
                return;
            }

            if (states.All(o => o == EnumDbShState.Sh))
            {
                rcjJsCommon.SetCurrentDbShState(EnumDbShState.Sh);
                return;
            }

            // Any mix, such as {Ss, Sh}, or any Js entry gives Js.
            rcjJsCommon.SetCurrentDbShState(EnumDbShState.Js);
        }

        /// <summary> 记录人材机对应定额组成的对比审核状态 </summary>
        protected virtual void AddDicDeZcState(int rcjId, ZaoJia_GC_Dezc dezc, Dictionary<int, ISet<EnumDbShState>> dicDeZcState)
        {
            // Non-positive ids, a null dezc or a null map record nothing.
            if (rcjId <= 0 || dezc == null || dicDeZcState == null)
            {
                return;
            }

            // Dezc without an Sh expand record no state.
            var shExpand = dezc.GetShExpand();
            if (shExpand == null)
            {
                return;
            }

            // An explicit DbShState wins. Otherwise IsJsData chooses Js, else Sh.
            var state = shExpand.DbShState != EnumDbShState.None
                ? shExpand.DbShState
                : shExpand.IsJsData ? EnumDbShState.Js : EnumDbShState.Sh;

            var ssCommon = dezc.GetSsCommon();
            // A Js dezc with a different positive substitute splits its state. With RcjId 10 and
            // SsRcjId 20, rcj 10 records Sh and rcj 20 records Ss.
            if (state == EnumDbShState.Js && ssCommon?.SsRcjId > 0 && ssCommon.SsRcjId != dezc.RcjId)
            {
                state = ssCommon.SsRcjId == rcjId ? EnumDbShState.Ss : EnumDbShState.Sh;
            }

            // A set keeps each state once per rcj, which is all SetRcjDbShState needs.
            if (dicDeZcState.TryGetValue(rcjId, out var states))
            {
                states.Add(state);
                return;
            }

            dicDeZcState.TryAdd(rcjId, new HashSet<EnumDbShState> { state });
        }

        /// <summary> 计算人材机汇总变量 </summary>
        protected virtual void CalRcjHzBl(ZaoJia_GcBase gc)
        {
            // The adjusted list holds only rcjs marked used and adjusted. Others have their phase
            // price differences cleared inside GetCalRcjList.
            GetCalRcjList(gc, out var dwgcRcjList, out var dwgcTcRcjList);
            var rcjTcHelpers = GetRcjTcHelperArray(gc);
            var sumRcjJeHelper = CreateSumRcjJeHelper(gc);
            // Variables are initialized once, before per-phase sums are added.
            sumRcjJeHelper.InitQfbl();

            foreach (var fq in GetFqArray(gc))
            {
                // TrimZsHelper must run before CalRcjHzJc so Zsj helpers read this phase's price.
                TrimZsHelper(gc, fq, rcjTcHelpers);
                CalRcjHzJc(gc, dwgcTcRcjList, fq, rcjTcHelpers);

                // Returns null for an rcj without data for this phase.
                Func<RcjJsCommon, RcjFqCommon> getFqData = o => o.DicFqData.GetValueOrDefault(fq);
                sumRcjJeHelper.SumRcjJc(dwgcTcRcjList, getFqData);
                sumRcjJeHelper.SumRcjHj(dwgcRcjList, getFqData);
            }

            // The final variable totals use only rcjs marked used, together with the adjusted
            // list.
            sumRcjJeHelper.SumRcjBl(dwgcRcjList?.Where(o => o.IsUse).ToList(), dwgcTcRcjList);
        }

        /// <summary> 创建人材机金额汇总帮助器 </summary>
        protected virtual SumRcjJeHelper CreateSumRcjJeHelper(ZaoJia_GcBase gc)
        {
            var cache = GetCalcCache(gc.GcGuid);
            // The helper writes variables into this gc's cache. The bool flag is passed as bAddUp,
            // to add to a value instead of replacing it.
            return new SumRcjJeHelper(gc, (mc, value, isAdd) => SetBLvalue(cache, mc, value, isAdd), cache);
        }

        /// <summary> 设置招审帮助器获取工程造价的方法 </summary>
        protected virtual void TrimZsHelper(ZaoJia_GcBase gc, int fq, ICeZsRcjTcHelper[] rcjTcHelpers)
        {
            Func<ZaoJia_GcBase, decimal> getGcZzjFunc;
            // HtZjDictionary has entries only after a per-phase pass in the current calculation,
            // because CheckAndCalFqZzj clears it each time.
            if (HtZjDictionary.Any())
            {
                // The lambda captures this fq, so each helper reads the Hj stored for that phase,
                // or 0 if none was stored.
                getGcZzjFunc = o => HtZjDictionary.GetValueOrDefault(fq);
            }
            else
            {
                // Without per-phase results, the gc's current JeWithoutRcjTz.Hj is used for every
                // phase.
                getGcZzjFunc = o => Config.GetJsshCommon(o).JeWithoutRcjTz.Hj;
            }

            foreach (var helper in rcjTcHelpers)
            {
                // Only ZsCe helpers receive the price function. The null at index 0 and other
                // helper types are left alone.
                if (helper is ZsCe zsCe)
                {
                    zsCe.GetGcZzjFunc = getGcZzjFunc;
                }
            }
        }

        /// <summary> 获取人材机调差帮助器数组，下标为人材机类别，最后一项为暂估 </summary>
        protected virtual ICeZsRcjTcHelper[] GetRcjTcHelperArray(ZaoJia_GcBase gc)
        {
            var helper = SingletonHelper.GetSingle<CommonHelpers>();

            // Index 0 is null so that categories 1 to 3 index the array directly. Index 4 is the
            // IsZg helper, matching CalRcjHzJc.
            return new ICeZsRcjTcHelper[]
            {
                null,
                helper.GetCalTcHelper(gc, 1),
                helper.GetCalTcHelper(gc, 2),
                helper.GetCalTcHelper(gc, 3),
                helper.GetZgTcHelper()
            };
        }

        /// <summary> 是否存在按招审价调差的人材机 </summary>
        protected virtual bool HasZsTcRcj(ZaoJia_GcBase gc)
        {
            IList<RcjJsCommon> tcRcjList = null;

            foreach (var rcjLb in Enumerable.Range(1, 3))
            {
                // Only categories whose adjustment mode is Zsj are checked.
                if (gc.GetRcjTcFs(rcjLb) != RcjTzfsEnum.Zsj)
                {
                    continue;
                }

                if (tcRcjList == null)
                {
                    // The rcj lists are built at most once, and only if some category uses Zsj.
                    GetCalRcjList(gc, out _, out tcRcjList);
                }

                // true as soon as an adjusted, used rcj of a Zsj category exists.
                if (tcRcjList.Any(o => o.CurRcj.RcjLb == rcjLb))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary> 获取单位工程人材机列表，不存在且在指定集合内的会创建 </summary>
        protected virtual IList<RcjJsCommon> GetDwgcRcjList(ZaoJia_GcBase gc, ICollection<int> lstRcjId = null)
        {
            IList<RcjJsCommon> rcjList = new List<RcjJsCommon>();

            foreach (var rcj in gc.GetXmRcjList())
            {
                var xmRcjCommon = Config.GetJsshCommon(rcj);
                // Per-gc entries are stored in the project rcj's dictionary under gc.GId and
                // reused.
                if (xmRcjCommon.DwgcRcjDictionary.TryGetValue(gc.GId, out var rcjCommon))
                {
                    rcjList.Add(rcjCommon);
                    // The back link is refreshed on every call, for existing and new entries
                    // alike.
                    rcjCommon.CurXmRcjCommon = xmRcjCommon;
                }
                else if (lstRcjId != null && lstRcjId.Count > 0 && lstRcjId.Contains(rcj.Id))
                {
                    // Entries are created only for ids in a non-empty lstRcjId. Called without a
                    // list, this returns only existing entries.
                    rcjCommon = xmRcjCommon.CreateDwgcRcjJsCommon(gc);
                    xmRcjCommon.DwgcRcjDictionary[gc.GId] = rcjCommon;
                    rcjList.Add(rcjCommon);
                    rcjCommon.CurXmRcjCommon = xmRcjCommon;
                }
            }

            return rcjList;
        }

        /// <summary> 获取参与计算的人材机列表与调差人材机列表，不调差的清除价差 </summary>
        protected virtual void GetCalRcjList(ZaoJia_GcBase gc, out IList<RcjJsCommon> dwgcRcjList, out IList<RcjJsCommon> dwgcTcRcjList)
        {
            dwgcRcjList = GetDwgcRcjList(gc);
            dwgcTcRcjList = new List<RcjJsCommon>();

            foreach (var rcjCommon in dwgcRcjList)
            {
                // Used and adjusted rcjs go on for price difference calculation.
                if (rcjCommon.IsUse && rcjCommon.IsTc)
                {
                    dwgcTcRcjList.Add(rcjCommon);
                }
                else if (rcjCommon.DicFqData?.Count > 0)
                {
                    // Every phase of a non-adjusted rcj has its price difference cleared, so stale
                    // values do not stay behind.
                    foreach (var fqCommon in rcjCommon.DicFqData.Values)
                    {
                        CalRcjTcHelper.ClearJcAndZdf(gc, new RcjTc(gc, rcjCommon, fqCommon));
                    }
                }
            }
        }

        /// <summary> 计算人材机分期价差 </summary>
        protected virtual void CalRcjHzJc(ZaoJia_GcBase gc, IList<RcjJsCommon> calList, int fq, ICeZsRcjTcHelper[] calJcHelpers)
        {
            foreach (var rcjCommon in calList)
            {
                // An rcj without data for this phase is skipped.
                if (!rcjCommon.DicFqData.TryGetValue(fq, out var fqCommon))
                {
                    continue;
                }

                // IsZg rcjs use helper 4, and others use their RcjLb. For example, RcjLb 2 uses
                // index 2.
                var helperIndex = rcjCommon.CurRcj.IsZg ? 4 : rcjCommon.CurRcj.RcjLb;
                calJcHelpers[helperIndex].CalRcjTc(gc, new RcjTc(gc, rcjCommon, fqCommon));
            }
        }

        /// <summary> 获取工程的分期数组 </summary>
        protected int[] GetFqArray(ZaoJia_GcBase gc)
        {
            if (!gc.IsJsfq())
            {
                // An unphased gc is treated as a single phase 1.
                return new[] { 1 };
            }

            // For example, JsfqNum 3 gives [1, 2, 3].
            return Enumerable.Range(1, gc.JsfqNum()).ToArray();
        }

        /// <summary> 获取清单下的所有定额 </summary>
        protected virtual IList<ZaoJia_GC_Zhys> GetDeListFromQd(ZaoJia_GcBase gc, ZaoJia_GC_Zhys qd)
        {
            var deList = new List<ZaoJia_GC_Zhys>();
            // Collects every Zhys descendant of the item at any depth.
            AddChildrenToList(gc, deList, qd.Children);
            return deList;
        }

        /// <summary> 递归添加子项 </summary>
        protected virtual void AddChildrenToList(ZaoJia_GcBase gc, IList<ZaoJia_GC_Zhys> addList, IList<ParentAndChildren> childrenList)
        {
            // Null or empty child lists end the recursion.
            if (childrenList?.Any() != true)
            {
                return;
            }

            // Children that are not Zhys are skipped along with their subtrees.
            var zhysList = childrenList.OfType<ZaoJia_GC_Zhys>().ToList();
            addList.AddRange(zhysList);

            foreach (var zhys in zhysList)
            {
                AddChildrenToList(gc, addList, zhys.Children);
            }
        }

        /// <summary> 获取清单各分期的比例 </summary>
        protected virtual Dictionary<int, decimal> GetQdFqList(ZaoJia_GcBase gc, ZaoJia_GC_Zhys qd, ZhysJsCommon common)
        {
            var qdFqBlDictionary = new Dictionary<int, decimal>();

            // Per-phase ratios are used only when phase quantities exist and Fqfs is non-zero.
            if (common.LstFqGcl?.Any() == true && common.Fqfs != 0)
            {
                foreach (var fqGcl in common.LstFqGcl)
                {
                    decimal bl;
                    if (common.Fqfs == 1)
                    {
                        // With Fqfs 1 the ratio is phase quantity over total. For example, 50 /
                        // 200 gives 0.25, and a zero total gives 0.
                        bl = common.Sl == 0 ? 0m : fqGcl.FqResult / common.Sl;
                    }
                    else
                    {
                        // Any other Fqfs treats FqBl as a percent. For example, 40 gives 0.4.
                        bl = fqGcl.FqBl / 100;
                    }

                    // A repeated Fq in LstFqGcl would make Add throw.
                    qdFqBlDictionary.Add(fqGcl.Fq, bl);
                }
            }
            else
            {
                // Without phase data, the whole quantity belongs to phase 1.
                qdFqBlDictionary.Add(1, 1m);
            }

            var fqNum = gc != null ? gc.JsfqNum() : 1;
            // Missing phases are filled with ratio 0. For example, 3 phases with only {1: 1}
            // become {1: 1, 2: 0, 3: 0}, which then counts as phased.
            if (fqNum > 1 && qdFqBlDictionary.Count < fqNum)
            {
                for (var fq = 1; fq <= fqNum; fq++)
                {
                    if (!qdFqBlDictionary.ContainsKey(fq))
                    {
                        qdFqBlDictionary.TryAdd(fq, 0m);
                    }
                }
            }

            return qdFqBlDictionary;
        }

        /// <summary> 汇总定额组成的人材机数量 </summary>
        protected virtual void DeSumRcj(CalcCache cache, ZaoJia_GcBase gc, Dictionary<int, SumRcjHelper> dwgcRcjHelperDic,
            Dictionary<int, decimal> qdFqBlDictionary, IList<ZaoJia_GC_Dezc> lstDezc, int cch, byte cslb,
            ZaoJia_GC_Zhys qd, ZaoJia_GC_Zhys de)
        {
            // Null inputs add nothing.
            if (dwgcRcjHelperDic == null || qdFqBlDictionary == null || lstDezc == null)
            {
                return;
            }

            foreach (var dezc in lstDezc)
            {
                // Only dezc at the requested level whose rcj has a helper are processed.
                if (dezc.Cch != cch || !dwgcRcjHelperDic.TryGetValue(dezc.RcjId, out var rcjHelper))
                {
                    continue;
                }

                // The first touch in a CalRcj run resets the rcj's totals and phase set.
                CheckAndInitRcjData(gc, rcjHelper, qdFqBlDictionary);

                // On Sh gcs the substitute rcj is also reset, but no quantity is added to it here.
                if (gc.IsSh())
                {
                    var ssCommon = dezc.GetSsCommon();
                    if (ssCommon != null && dwgcRcjHelperDic.TryGetValue(ssCommon.SsRcjId, out var ssRcjHelper))
                    {
                        CheckAndInitRcjData(gc, ssRcjHelper, qdFqBlDictionary);
                    }
                }

                var rcjCommon = Config.GetJsshRcjCommon(rcjHelper.CurRcj, gc);
                var dezcCommon = Config.GetJsshCommon(dezc);
                // The dezc quantity, or 0 if deleted, is added to the rcj's overall totals.
                AddRcjSl(gc, rcjCommon, cslb, GetDezcSl(dezc, dezcCommon), qd, gc.GcGuid);

                // More than one phase entry switches GetDezcFqSl to the phase-quantity formula.
                var isFq = qdFqBlDictionary.Count > 1;
                foreach (var kv in qdFqBlDictionary)
                {
                    // A phase is added only if InitRcjData created data for it.
                    if (rcjCommon.DicFqData.TryGetValue(kv.Key, out var fqCommon))
                    {
                        AddRcjSl(gc, fqCommon, cslb,
                            GetDezcFqSl(cache, qd, de, dezc, dezcCommon, rcjHelper.CurRcj, kv.Key, kv.Value, isFq), qd,
                            gc.GcGuid);
                    }
                }

                // Split rcjs recurse into their child dezc one level deeper, with the same item
                // and de.
                if (rcjHelper.CurRcj.IsChaiFen && dezc.Children.Count > 0)
                {
                    DeSumRcj(cache, gc, dwgcRcjHelperDic, qdFqBlDictionary,
                        dezc.Children.OfType<ZaoJia_GC_Dezc>().ToList(), cch + 1, cslb, qd, de);
                }
            }
        }

        /// <summary> 获取定额组成数量 </summary>
        protected virtual decimal GetDezcSl(ZaoJia_GC_Dezc dezc, DezcJsCommon dezcCommon)
        {
            // Deleted or null dezc add no quantity.
            if (dezc == null || dezc.IsDel)
            {
                return 0m;
            }

            return dezcCommon.Sl;
        }

        /// <summary> 获取定额组成的分期数量 </summary>
        protected virtual decimal GetDezcFqSl(CalcCache cache, ZaoJia_GC_Zhys qd, ZaoJia_GC_Zhys de, ZaoJia_GC_Dezc dezc,
            DezcJsCommon dezcCommon, ZaoJia_Rcj rcj, int fq, decimal bl, bool isFq)
        {
            // Any exception, including a failed parent cast, makes this phase add 0.
            try
            {
                if (qd == null || de == null || dezc == null || rcj == null || dezc.IsDel)
                {
                    return 0m;
                }

                // Unphased items, "%" units and dezc with locked quantity are split by the item's
                // ratio.
                if (!isFq || "%".Equals(rcj.Dw) || dezc.IsLockSl_De)
                {
                    return dezcCommon.Sl * bl;
                }

                // Without the de's own entry for this phase, the ratio split below applies.
                var deFqGcl = Config.GetJsshCommon(de).LstFqGcl?.FirstOrDefault(o => o.Fq == fq);
                if (deFqGcl != null)
                {
                    var bzjRate = 1m;
                    // FqResult values for this phase from every IsBzj ancestor are multiplied
                    // together. A missing value counts as 1.
                    for (var parent = (ZaoJia_GC_Zhys)de.Parent; parent != null; parent = (ZaoJia_GC_Zhys)parent.Parent)
                    {
                        if (parent.IsBzj)
                        {
                            bzjRate *= Config.GetJsshCommon(parent)?.LstFqGcl?.FirstOrDefault(o => o.Fq == fq)?.FqResult ?? 1m;
                        }
                    }

                    var parentZhys = (ZaoJia_GC_Zhys)de.Parent;

                    var chaiFenRate = 1m;
                    // Sl values of split parent dezc are multiplied in, skipping zeros.
                    for (var parentDezc = dezc.Parent as ZaoJia_GC_Dezc; parentDezc != null; parentDezc = parentDezc.Parent as ZaoJia_GC_Dezc)
                    {
                        if (GetRcj(parentDezc)?.IsChaiFen == true && parentDezc.Sl != 0)
                        {
                            chaiFenRate *= parentDezc.Sl;
                        }
                    }

                    // The phase formula needs the de's direct parent to have an entry for this
                    // phase. Otherwise the code falls through to the ratio split.
                    if (parentZhys != null)
                    {
                        var parentFqGcl = Config.GetJsshCommon(parentZhys)?.LstFqGcl?.FirstOrDefault(o => o.Fq == fq);
                        if (parentFqGcl != null)
                        {
                            // A zero result on the parent zeroes the whole phase quantity.
                            if (parentFqGcl.FqResult == 0)
                            {
                                bzjRate = 0m;
                            }

                            // For example, rate 1 × FqResult 10 × Sl 0.5 × split rate 2 gives 10,
                            // rounded to preZCSl, or 6 places without a cache.
                            return (bzjRate * deFqGcl.FqResult * dezc.Sl * chaiFenRate).Round(cache?.preZCSl ?? 6);
                        }
                    }
                }

                return dezcCommon.Sl * bl;
            }
            catch
            {
                return 0m;
            }
        }

        /// <summary> 检查并初始化人材机数据 </summary>
        protected virtual void CheckAndInitRcjData(ZaoJia_GcBase gc, SumRcjHelper rcjHelper, Dictionary<int, decimal> qdFqBlDictionary)
        {
            // Guarantees one reset per rcj per CalRcj run, even when many dezc reference it.
            if (rcjHelper.HasInitted)
            {
                return;
            }

            InitRcjData(gc, rcjHelper.CurRcj, qdFqBlDictionary);
            rcjHelper.HasInitted = true;
        }

        /// <summary> 初始化人材机及其分期数据 </summary>
        protected virtual void InitRcjData(ZaoJia_GcBase gc, ZaoJia_Rcj rcj, Dictionary<int, decimal> qdFqBlDictionary)
        {
            if (rcj == null)
            {
                return;
            }

            var rcjCommon = Config.GetJsshRcjCommon(rcj, gc);
            // Locking on the common object makes initialization of the same rcj run one at a time.
            lock (rcjCommon)
            {
                // Totals are zeroed before any quantity is added.
                InitRcjData(rcjCommon);

                if (rcjCommon.DicFqData == null)
                {
                    rcjCommon.DicFqData = new Dictionary<int, RcjFqCommon>();
                }

                // The phase keys come from the item that first touched this rcj. Existing phase
                // data is reused and zeroed.
                foreach (var fq in qdFqBlDictionary.Keys)
                {
                    if (!rcjCommon.DicFqData.TryGetValue(fq, out var fqCommon))
                    {
                        // Missing phases get fresh data built from the gc and rcj.
                        fqCommon = RcjJsshExtension.InitFqDataByRcj(gc, rcj);
                        rcjCommon.DicFqData[fq] = fqCommon;
                    }

                    InitRcjData(fqCommon);
                }

                // All item phases are present now, so equal counts mean no extra phases exist.
                if (rcjCommon.DicFqData.Count == qdFqBlDictionary.Count)
                {
                    return;
                }

                // Keys are copied with ToList so that phases unknown to the item can be removed
                // while looping.
                foreach (var fq in rcjCommon.DicFqData.Keys.ToList())
                {
                    if (!qdFqBlDictionary.ContainsKey(fq))
                    {
                        rcjCommon.DicFqData.Remove(fq);
                    }
                }
            }
        }

        /// <summary> 清空人材机数量 </summary>
        protected virtual void InitRcjData(IJsshRcjSl rcj)
        {
            // Resets all six counters. This overload serves both the rcj totals and each phase's
            // data.
            rcj.Sl = 0m;
            rcj.FbfxSl = 0m;
            rcj.CsxmSl = 0m;
            rcj.TcSl = 0m;
            rcj.FbfxTcSl = 0m;
            rcj.CsxmTcSl = 0m;
        }

        /// <summary> 累加人材机数量 </summary>
        protected virtual void AddRcjSl(ZaoJia_GcBase gc, IJsshRcjSl rcj, int cslb, decimal sl, ZaoJia_GC_Zhys zhys, string gcGuid)
        {
            rcj.Sl += sl;
            // Cslb 0 counts as Fbfx, and any other value as Csxm.
            if (cslb == 0)
            {
                rcj.FbfxSl += sl;
            }
            else
            {
                rcj.CsxmSl += sl;
            }

            // Adjusted quantities skip only items with non-zero Cslb and FormulaHj type. For such
            // an item, only Sl and the Fbfx or Csxm total grow.
            if (zhys.Cslb == 0 || Config.GetJsshCommon(zhys).JsType != (byte)EnumType.FormulaHj)
            {
                rcj.TcSl += sl;
                if (cslb == 0)
                {
                    rcj.FbfxTcSl += sl;
                }
                else
                {
                    rcj.CsxmTcSl += sl;
                }
            }
        }

        /// <summary> 计算开始前 </summary>
        protected virtual void BeforeCal(ZaoJia_GcBase gc)
        {
            // Computed once per CalcOverride. It controls the per-phase pass, the second detail
            // pass and when CalRcj runs.
            _hasZsTcRcj = HasZsTcRcj(gc);
        }

        /// <summary> 计算结束后 </summary>
        public virtual void AfterCal(ZaoJia_GcBase gc)
        {
            // Resetting here lets later Override calls outside a calculation run CalRcjHzOverride
            // normally.
            _hasZsTcRcj = false;
            _isCalFq = false;
            Config.AfterCalculate(gc);
        }

        /// <summary> 计算分部的结算合价 </summary>
        protected virtual decimal CalFenBuJsHj(CalcCache cache, ZaoJia_GC_Zhys fb)
        {
            var hj = 0m;
            // Deleted children are left out of the fb total.
            foreach (var child in fb.Children.OfType<ZaoJia_GC_Zhys>().Where(o => !o.IsDel))
            {
                // Each child adds Zhhj × Sjgcl / Yssl × fb.Yssl / fb.Sjgcl. For example, 100 × 8 /
                // 10 × 1 / 1 gives 80.
                hj += child.Zhhj * child.Sjgcl * fb.Yssl.TrimForDiv() / child.Yssl.TrimForDiv() / fb.Sjgcl.TrimForDiv();
            }

            return hj.Round(cache.preJe);
        }

        /// <summary> 向上汇总项目树费用 </summary>
        public virtual void CalXmTree(ZaoJia_GcBase gc)
        {
            // A null gc ends the upward recursion above the root.
            if (gc == null)
            {
                return;
            }

            var children = gc.Children<ZaoJia_GcBase>(zaoJiaData.LstXmTree);
            if (children?.Any() == true)
            {
                // Sh gcs also get the Sh side of the common data and zzj summed from their
                // children.
                if (gc.IsSh())
                {
                    var shZzj = children.Sum(o => Config.GetGcJsshZzj(o, true));
                    Config.GetJsshCommon(gc, true).SumChildren(children, true);
                    Config.SetGcJsshZzj(gc, shZzj, true);
                }

                // The non-Sh side is always summed. This replaces the gc's values only when it has
                // children.
                var zzj = children.Sum(o => Config.GetGcJsshZzj(o, false));
                Config.GetJsshCommon(gc, false).SumChildren(children, false);
                Config.SetGcJsshZzj(gc, zzj, false);
            }

            var parent = gc.Parent<ZaoJia_GcBase>(zaoJiaData.LstXmTree);
            // Recurses upward until the parent lookup returns null.
            CalXmTree(parent);
        }

        /// <summary> 是否需要计算该组价元素 </summary>
        protected bool IsNeedCalZhys(ZaoJia_GC_Zhys zhys)
        {
            // IsFyDe items are always calculated. Others depend on Config.CheckIsHtn.
            if (zhys.IsFyDe())
            {
                return true;
            }

            return Config.CheckIsHtn(zhys);
        }

        /// <summary> 设置汇总字典方法，在Dwhz详表赋值基本完毕的时候执行 </summary>
        protected struct SetHzzdHelper
        {
            /// <summary> 检查更新的Dwhz详表是否符合 </summary>
            private Func<ZaoJia_GcBase, ZaoJia_GC_Dwhz, bool> DwhzCheckFunc { get; set; }

            /// <summary> 更新的Dwhz详表的金额赋值方法 </summary>
            private Action<ZaoJia_GcBase, ZaoJia_GC_Dwhz> SetHzzdAction { get; set; }

            /// <summary>
            /// Both delegates are kept as given. SetHzzd treats a missing check as "no match".
            /// </summary>
            public SetHzzdHelper(Func<ZaoJia_GcBase, ZaoJia_GC_Dwhz, bool> checkFunc,
                Action<ZaoJia_GcBase, ZaoJia_GC_Dwhz> setAction)
            {
                DwhzCheckFunc = checkFunc;
                SetHzzdAction = setAction;
            }

            /// <summary>
            /// Matches rows whose Xmlb equals the string the getter returns for the gc.
            /// </summary>
            public SetHzzdHelper(Func<ZaoJia_GcBase, string> getXmlbFunc,
                Action<ZaoJia_GcBase, ZaoJia_GC_Dwhz> setAction) : this(GetXmlbCheckFunc(getXmlbFunc), setAction)
            {
            }

            /// <summary>
            /// Matches rows whose data type byte, read through getDataTypeFunc, equals the enum
            /// value.
            /// </summary>
            public SetHzzdHelper(DwhzJsshDataTypeEnum dataType, Func<ZaoJia_GC_Dwhz, byte> getDataTypeFunc,
                Action<ZaoJia_GcBase, ZaoJia_GC_Dwhz> setAction) : this(
                GetJsTypeCheckFunc(getDataTypeFunc, dataType), setAction)
            {
            }

            /// <summary> 获取根据Xmlb判断的检查函数 </summary>
            /// <param name="getXmlbFunc">获取工程Xmlb方法</param>
            public static Func<ZaoJia_GcBase, ZaoJia_GC_Dwhz, bool> GetXmlbCheckFunc(Func<ZaoJia_GcBase, string> getXmlbFunc)
            {
                // A null getter fails when the helper list is built, not later when rows are
                // processed.
                if (getXmlbFunc == null)
                {
                    throw new Exception("getXmlbFunc方法委托不允许为空");
                }

                // Uses string equality, so a null from the getter matches only rows with a null
                // Xmlb.
                return (gc, dwhz) => getXmlbFunc(gc) == dwhz.Xmlb;
            }

            /// <summary> 获取根据DataType判断的检查函数 </summary>
            /// <param name="getDataTypeFunc">dwhz.DataType检查函数</param>
            /// <param name="dataType">要检查的DataType</param>
            public static Func<ZaoJia_GcBase, ZaoJia_GC_Dwhz, bool> GetJsTypeCheckFunc(
                Func<ZaoJia_GC_Dwhz, byte> getDataTypeFunc, DwhzJsshDataTypeEnum dataType)
            {
                // The getter is called on each check. The gc argument is not used.
                return (gc, dwhz) => getDataTypeFunc(dwhz) == (byte)dataType;
            }
            
            /// <summary> 检查并处理设置工程分部分项属性汇总字典 </summary>
            public void SetHzzd(ZaoJia_GcBase gc, ZaoJia_GC_Dwhz dwhz)
            {
                // A default-constructed struct has no check and therefore never writes anything.
                if (DwhzCheckFunc?.Invoke(gc, dwhz) != true)
                {
                    return;
                }

                SetHzzdAction?.Invoke(gc, dwhz);
            }
        }

        /// <summary> 分部分项工程量汇总类 </summary>
        protected class SumRcjHelper
        {
            /// <summary> 当前人材机数据 </summary>
            public ZaoJia_Rcj CurRcj { get; set; }

            /// <summary> 是否已经初始化相关数据了 </summary>
            public bool HasInitted { get; set; }

            /// <summary>
            /// Pairs one rcj with its reset flag for one CalRcj run. CalRcj always starts with the
            /// flag false.
            /// </summary>
            public SumRcjHelper(ZaoJia_Rcj curRcj, bool hasInitted)
            {
                CurRcj = curRcj;
                HasInitted = hasInitted;
            }
        }

        #endregion
    }
}
