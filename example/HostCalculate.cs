/*
 * Provides host-side calculation for settlement and audit projects. PlainCalc holds the arithmetic
 * the engines share, and three engines subclass the module's override bases while also
 * implementing ICalculate. HostCalculate.Create picks two engines by project kind and hands them
 * to JsshCalculate as the project's Cal. PlainCalc.Run, used by the settlement and budget-audit
 * engines' Calc on a fresh per-unit CalcCache, prices quotas from compositions, then bill items,
 * divisions, fee variables, total-price measures, rcj and summary rows; the summary formulas read
 * fee variables from the cache's BlValues. SetProjectData must come before any call that reads
 * zaoJiaData.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Calculate;

namespace Jssh.Example
{
    /// <summary>What the host's calculation engine does on a unit, as plainly as the module's hooks need it: a quota's price
    /// from its compositions, a bill item's from its quotas, the fee variables from the lists, a summary row from its formula.</summary>
    public static class PlainCalc
    {
        /// <summary>
        /// Resolves a unit by GcGuid through CommonFunctions_STD; every engine method that receives
        /// only a guid reaches its unit here.
        /// </summary>
        public static ZaoJia_GcBase Gc(string gcGuid) => CommonFunctions_STD.GetInstance().Gc(gcGuid);

        /// <summary>The rcj a composition (or the rcj itself) stands for.</summary>
        public static ZaoJia_Rcj Rcj(ZaoJia_GcBase gc, IRcj item)
            => item as ZaoJia_Rcj ?? (gc.GetXmRcjDic().TryGetValue(((ZaoJia_GC_Dezc)item).RcjId, out var rcj) ? rcj : null);

        /// <summary>A quota's price: its compositions, each priced by the engine's hook (<paramref name="price"/>, which adds what it
        /// brings to <paramref name="caldata"/>); a quota without compositions keeps its price.</summary>
        public static void QuotaPrice<T>(ZaoJia_GC_Zhys de, IList<T> dezcs, CalcData_Dezc caldata, int preJe, Action<ZaoJia_GC_Dezc> price) where T : ParentAndChildren
        {
            // Only live compositions count: rows that are not ZaoJia_GC_Dezc, or that are marked
            // IsDel, are skipped.
            var list = dezcs.OfType<ZaoJia_GC_Dezc>().Where(o => !o.IsDel).ToList();
            list.ForEach(price);
            // The hooks add unrounded amounts into caldata.Dj, which is rounded once here to preJe
            // places. For example, compositions adding 12.34 and 7.5 give Zhdj 19.84. With no live
            // composition, Zhdj is left as it was.
            if (list.Count > 0) de.Zhdj = caldata.Dj.Round(preJe);
        }

        /// <summary>A composition priced through the module's hook: the periods' one when periods are given.</summary>
        public static Action<ZaoJia_GC_Dezc> CompositionHook(JsshCalculateOverride engine, string gcGuid, ZaoJia_GC_Zhys de, CalcData_Dezc caldata, decimal slDe, HashSet<int> listper)
            => dezc =>
            {
                // A null period set selects the plain composition hook; any set, even an empty
                // one, selects the per-period hook.
                if (listper == null) engine.CalSingleDezcOverride(gcGuid, de, dezc, caldata, slDe);
                else engine.CalSingleDezc_PerOverride(gcGuid, de, dezc, caldata, slDe, listper);
            };

        /// <summary>A composition's amount per quota unit: its content (含量) at its rcj's price, added to the quota's price.</summary>
        public static void CompositionPrice(ZaoJia_GcBase gc, ZaoJia_GC_Dezc dezc, CalcData_Dezc caldata, int preJe)
        {
            // The amount per quota unit is content Sl times the rcj's Xxj, and a missing rcj
            // counts as 0: Sl 0.5 at Xxj 120 gives 60.
            decimal je = dezc.Sl * (Rcj(gc, dezc)?.Xxj ?? 0);
            dezc.xhj = je.Round(preJe);
            // The unrounded amount goes into the quota's running price, so rounding happens once
            // on the sum while xhj keeps the rounded figure.
            caldata.Dj += je;
        }

        /// <summary>A bill item's amount: its quotas' amounts (else its price times its quantity), and its price from that.</summary>
        public static void BillPrice(ZaoJia_GC_Zhys qd, int preJe)
        {
            // Children are the live Zhys rows under the bill item. With any, Zhhj is their summed
            // Zhhj and Zhdj is worked back through Yssl: children 100 and 50 with Yssl 3 give Zhhj
            // 150 and Zhdj 50. Without children, Zhhj is Zhdj times Yssl and Zhdj stays as it is.
            var children = qd.Children.OfType<ZaoJia_GC_Zhys>().Where(o => !o.IsDel).ToList();
            qd.Zhhj = children.Count > 0 ? children.Sum(o => o.Zhhj).Round(preJe) : (qd.Zhdj * qd.Yssl).Round(preJe);
            if (children.Count > 0) qd.Zhdj = (qd.Zhhj / qd.Yssl.TrimForDiv()).Round(preJe);
        }

        /// <summary>The fee variables the lists give: 分部分项工程费 (the bill items), 单价/总价措施项目费 and 措施项目费 (the measures), 其他项目费
        /// (the other items' settlement or audited amounts, by the node's kind).</summary>
        public static Dictionary<string, Func<CalcCache, decimal>> FeeRules() => new Dictionary<string, Func<CalcCache, decimal>>
        {
            ["分部分项工程费"] = c => c.lstFbfx.Where(o => o.ZhysLb == (byte)EnumZhysType.Qd).Sum(o => o.Zhhj),
            ["单价措施项目费"] = c => c.lstCsxm.Where(o => o.Cslb == 1 && o.ZhysLb == (byte)EnumZhysType.Qd).Sum(o => o.Zhhj),
            ["总价措施项目费"] = c => c.lstCsxm.Where(o => o.Cslb == 2 && o.ZhysLb != (byte)EnumZhysType.Fb && o.ZhysLb != (byte)EnumZhysType.De).Sum(o => o.Zhhj),
            ["措施项目费"] = c => c.BlValues.GetValueOrDefault("单价措施项目费") + c.BlValues.GetValueOrDefault("总价措施项目费"),
            ["其他项目费"] = c => c.Gc.GetQtxmList().Where(o => o.Cch == 1).Sum(o => c.Gc.IsJs() ? o.GetJsCommon().Je : o.GetShCommon().Je),
            ["人工价差"] = c => 0m,
            ["材料价差"] = c => 0m,
            ["机械价差"] = c => 0m,
            ["甲供材料费"] = c => 0m,
            ["甲供设备费"] = c => 0m,
        };

        /// <summary>A summary row's amount: its formula (of fee variables and earlier rows' codes) at its rate (100 when none); a row without a formula keeps its amount.</summary>
        public static void DwhzRow(CalcCache cache, ZaoJia_GC_Dwhz dwhz)
        {
            // Je is the formula value times the rate over 100, with rate 0 taken as 100: a formula
            // worth 2000 at Fl 3 gives Je 60. Rows with a blank Jsgs keep their Je.
            if (!string.IsNullOrWhiteSpace(dwhz.Jsgs)) dwhz.Je = (cache.CalQfblFormula(dwhz.Jsgs) * (dwhz.Fl == 0 ? 100 : dwhz.Fl) / 100).Round(cache.preJe);
            // A row with a fee code publishes its Je under that code in BlValues, so only rows
            // after it in list order can use that code in their formulas.
            if (!string.IsNullOrEmpty(dwhz.FyBh)) cache.BlValues[dwhz.FyBh] = dwhz.Je;
        }

        /// <summary>The unit's quotas and its other rows, in list order.</summary>
        public static (List<ZaoJia_GC_Zhys> De, List<ZaoJia_GC_Zhys> Qd) Rows(ZaoJia_GcBase gc)
        {
            // Rows come from the fbfx list and then the csxm list. Quotas go to De, and every
            // other kind, bill items and divisions included, goes to Qd.
            var all = gc.GetFbfxList().Concat(gc.GetCsxmList()).ToList();
            return (all.Where(o => o.ZhysLb == (byte)EnumZhysType.De).ToList(), all.Where(o => o.ZhysLb != (byte)EnumZhysType.De).ToList());
        }

        /// <summary>The steps of a unit's calculation, calling the module's hooks where the host engine does: a quota's price and amount
        /// (its compositions priced one by one), the bill items, the divisions (the top ones apart), the fees, the measures, rcj, summary.</summary>
        public static bool Run<T>(JsshCalculateOverride engine, CalcCache cache, List<T> delist, List<T> qdlist) where T : ZaoJia_GC_Zhys
        {
            string gcGuid = cache.Gc.GcGuid;
            // Each quota first gets its price from its compositions and then its amount, before
            // any bill item is summed.
            foreach (T de in delist)
            {
                engine.CalDeJjcxDjOverride(gcGuid, cache, de);
                engine.CalDeJjcxHjOverride(cache, de);
            }
            // Bill items are priced from quotas already worked out above.
            foreach (T qd in qdlist.Where(o => o.ZhysLb == (byte)EnumZhysType.Qd)) engine.CalQingD_Single(gcGuid, qd);
            // Divisions run in descending Cch, so the Cch 1 ones, which take the top-level hook,
            // come after all others.
            foreach (T fb in qdlist.Where(o => o.ZhysLb == (byte)EnumZhysType.Fb).OrderByDescending(o => o.Cch))
            {
                if (fb.Cch == 1) engine.CalTopSingleOverride(cache, fb);
                else engine.CalFbSingleOverride(cache, fb);
            }
            // Fee variables are set before the total-price measures and set again after them. This
            // second pass makes 总价措施项目费 and 措施项目费 include the amounts those measures now hold.
            SetFees(engine, cache);
            // Total-price measures are the Cslb 2 rows that are not divisions.
            foreach (T zjcs in qdlist.Where(o => o.Cslb == 2 && o.ZhysLb != (byte)EnumZhysType.Fb)) engine.CalZjcsByJsjcOverride(gcGuid, zjcs);
            SetFees(engine, cache);
            // The rcj summary and the Zbcl update run after all row amounts are known; the summary
            // rows' result is what Run returns.
            engine.CalRcjHzOverride(gcGuid, cache.Gc);
            engine.UpDateZbclOverride(cache.Gc);
            return engine.CalDwhzDetailOverride(gcGuid);
        }

        private static void SetFees(JsshCalculateOverride engine, CalcCache cache)
        {
            // Each rule is evaluated against the cache and stored with add-up off, so it replaces
            // the previous value. 措施项目费 reads 单价措施项目费 and 总价措施项目费 from BlValues, so it depends on
            // those keys holding this pass's values when it is reached.
            foreach (var rule in engine.ruleQfbl) engine.SetBLvalue(cache, rule.Key, rule.Value(cache));
        }

        /// <summary>The summary rows worked out in order, then handed to the module's total hooks.</summary>
        public static bool Dwhz(JsshCalculateOverride engine, CalcCache cache)
        {
            // Rows are worked in list order, so a formula can only use codes from rows above it.
            // The totals hooks then start from InitGcHzzdOverride and take each row in the same
            // order. The method always returns true.
            var rows = engine.GetCalDwhzListOverride(cache.Gc);
            foreach (ZaoJia_GC_Dwhz dwhz in rows) DwhzRow(cache, dwhz);
            engine.InitGcHzzdOverride(cache.Gc, null);
            foreach (ZaoJia_GC_Dwhz dwhz in rows) engine.SetGcHzzdOverride(cache.Gc, null, dwhz);
            engine.SetOtherGcHzzdOverride(cache.Gc);
            return true;
        }
    }

    /// <summary>The host engine's calculation of settlement and audit units, through the module's hooks (JsshCalculateOverride).</summary>
    public class JsshEngine : JsshCalculateOverride, ICalculate
    {
        /// <summary>
        /// Holds one CalcCache per unit GcGuid. Calc replaces the entry on every run, and
        /// GetCalcCache creates one when none exists, so hooks called outside a run still get a
        /// cache.
        /// </summary>
        private readonly Dictionary<string, CalcCache> _caches = new Dictionary<string, CalcCache>();

        /// <summary>
        /// InitialQfblOverride runs at construction, before any run enumerates ruleQfbl in SetFees.
        /// </summary>
        public JsshEngine(Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.IJsshCalculateConfig config) : base(config) => InitialQfblOverride();

        public override Func<CalcCache, ZaoJia_GC_Zhys, decimal> SetQdDeSjgcl { get; set; }
        public override GlobalZaoJia zaoJiaData { get; set; }
        public override Dictionary<string, Func<CalcCache, decimal>> ruleQfbl { get; set; }
        protected override Dictionary<string, Func<CalcCache, ZaoJia_GC_Zhys, decimal>> ruleDe2Qd { get; set; } = new Dictionary<string, Func<CalcCache, ZaoJia_GC_Zhys, decimal>>();

        /// <summary>
        /// ecal and needCheck are not used. Each call builds a new cache for the unit, so nothing
        /// from a previous run carries over.
        /// </summary>
        public override bool Calc<T>(string gcGuid, List<T> delist, List<T> qdlist, EnumCal ecal, bool needCheck = false)
            => PlainCalc.Run(this, _caches[gcGuid] = new CalcCache(PlainCalc.Gc(gcGuid)), delist, qdlist);

        public override CalcCache GetCalcCache(string gcGuid) => _caches.TryGetValue(gcGuid, out var cache) ? cache : _caches[gcGuid] = new CalcCache(PlainCalc.Gc(gcGuid));

        /// <summary>
        /// With bAddUp, the value is added to what the key holds, a missing key counting as 0;
        /// otherwise it replaces. For example, 100 plus 20 gives 120 when added up, and 20
        /// otherwise.
        /// </summary>
        public override void SetBLvalue(CalcCache cache, string key, decimal value, bool bAddUp = false)
            => cache.BlValues[key] = (bAddUp ? cache.BlValues.GetValueOrDefault(key) : 0m) + value;

        /// <summary>
        /// Composition rcj are looked up in the project's rcj dictionary through zaoJiaData, which
        /// SetProjectData sets.
        /// </summary>
        protected override ZaoJia_Rcj GetRcj<T>(T item) => PlainCalc.Rcj(zaoJiaData.Project, item);

        /// <summary>
        /// The quota quantity sl_de is not used, because a composition's amount here is per quota
        /// unit.
        /// </summary>
        protected override void CalSingleDezc(string gcGuid, ZaoJia_GC_Zhys de, ZaoJia_GC_Dezc dezc, CalcData_Dezc caldata, decimal sl_de)
            => PlainCalc.CompositionPrice(zaoJiaData.Project, dezc, caldata, GetCalcCache(gcGuid).preJe);

        /// <summary>
        /// Periods make no difference here; the per-period hook prices the same way as the plain
        /// one.
        /// </summary>
        protected override void CalSingleDezc_Per(string gcGuid, ZaoJia_GC_Zhys de, ZaoJia_GC_Dezc dezc, CalcData_Dezc caldata, decimal sl_de, HashSet<int> listper)
            => CalSingleDezc(gcGuid, de, dezc, caldata, sl_de);

        /// <summary>
        /// cch is not used; the period set decides which composition hook runs.
        /// </summary>
        public override void CalDeDezc<T>(string gcGuid, ZaoJia_GC_Zhys de, IList<T> listdezc, CalcData_Dezc caldata, byte cch, decimal slDe, HashSet<int> listper = null)
            => PlainCalc.QuotaPrice(de, listdezc, caldata, GetCalcCache(gcGuid).preJe, PlainCalc.CompositionHook(this, gcGuid, de, caldata, slDe, listper));

        /// <summary>
        /// Nothing happens unless needCalDj is set. Compositions come from the cache's gDicDezc for
        /// the quota Id; an absent entry gives an empty list, which leaves Zhdj unchanged. A new
        /// CalcData_Dezc per quota keeps one quota's sum from leaking into the next.
        /// </summary>
        public override void CalDeJjcxDj(string gcGuid, CalcCache cache, ZaoJia_GC_Zhys de, bool needCalDj)
        {
            if (needCalDj) CalDeDezc(gcGuid, de, cache.gDicDezc.GetValueOrDefault(de.Id) ?? new List<ZaoJia_GC_Dezc>(), new CalcData_Dezc(), 1, de.Yssl);
        }

        /// <summary>
        /// The children counted in sums are the live Zhys rows.
        /// </summary>
        public override List<ZaoJia_GC_Zhys> GetFilterDelZhysChildren(ZaoJia_GC_Zhys zhys) => zhys.Children.OfType<ZaoJia_GC_Zhys>().Where(o => !o.IsDel).ToList();

        public override void CalQingD_Single<T>(string gcGuid, T qd)
        {
            PlainCalc.BillPrice(qd, GetCalcCache(gcGuid).preJe);
            // After the bill item's own price and amount are set, the unit's Zhys functions run
            // SumQdDezc on it.
            CommonFunctions_STD.GetInstance().GetGcFunctions(PlainCalc.Gc(gcGuid)).Zhys.SumQdDezc(qd);
        }

        /// <summary>
        /// A bill item's amount computed straight from price times quantity, rounded to preJe
        /// places.
        /// </summary>
        public override void CalQdZhhj<T>(T qd, CalcCache cache) => qd.Zhhj = (qd.Zhdj * qd.Yssl).Round(cache.preJe);

        /// <summary>
        /// Forwards the hook to the base's CalZjcsByJsjcOverride.
        /// </summary>
        public override void CalZjcsByJsjc<T>(string gcGuid, T zjcs) => CalZjcsByJsjcOverride(gcGuid, zjcs);

        public override IList<ZaoJia_GC_Dwhz> GetCalDwhzList(ZaoJia_GcBase dwgc) => dwgc.GetDwhzList();

        /// <summary>
        /// The fee rules are the plain ones from PlainCalc.FeeRules.
        /// </summary>
        public override void InitialQfbl() => ruleQfbl = PlainCalc.FeeRules();

        /// <summary>
        /// Summary rows go through PlainCalc.Dwhz with this unit's cache, the one the last run
        /// filled.
        /// </summary>
        public override bool CalDwhzDetail(string gcGuid) => PlainCalc.Dwhz(this, GetCalcCache(gcGuid));

        /// <summary>
        /// A division's Zjfhj is the sum of its live children's Zjfhj.
        /// </summary>
        protected override Dictionary<string, Func<CalcCache, ZaoJia_GC_Zhys, decimal>> GetRuleQd2Fb() => new Dictionary<string, Func<CalcCache, ZaoJia_GC_Zhys, decimal>>
        {
            ["Zjfhj"] = (c, fb) => fb.Children.OfType<ZaoJia_GC_Zhys>().Where(o => !o.IsDel).Sum(o => o.Zjfhj),
        };

        /// <summary>
        /// Must be called before any calculation, because GetRcj and CalXm read zaoJiaData; the
        /// indexer throws for an unknown project guid.
        /// </summary>
        public void SetProjectData(string projectGuid) => zaoJiaData = GlobalZaoJia.ZaoJiaData[projectGuid];
        /// <summary>
        /// Every Lb 3 node is calculated. Putting the call before &amp;&amp; r keeps later units
        /// running after one fails, and the result is true only if all of them succeed.
        /// </summary>
        public bool CalXm(EnumCal ecal = EnumCal.CalXm) => zaoJiaData.LstXmTree.Where(g => g.Lb == 3).Aggregate(true, (r, g) => CalAll(g.GcGuid, ecal) && r);

        public bool CalAll(string gcGuid, EnumCal ecal = EnumCal.CalXm, bool needCheck = false)
        {
            var (de, qd) = PlainCalc.Rows(PlainCalc.Gc(gcGuid));
            bool result = CalcOverride(gcGuid, de, qd, ecal, needCheck);
            // After the unit is calculated, the project tree's totals are rolled up again.
            SumXmTreeOverride();
            return result;
        }

        /// <summary>
        /// These narrower entry points recalculate the whole unit, whatever row or list they are
        /// given.
        /// </summary>
        public bool CalAll(string gcGuid, ZaoJia_GC_Zhys zhys) => CalAll(gcGuid);
        public bool CalAll<T>(string gcGuid, List<T> lstZhys) where T : ZaoJia_GC_Zhys => CalAll(gcGuid);
        /// <summary>
        /// These members have empty bodies and do nothing.
        /// </summary>
        public void CheckFbfxZhhj(string gcGuid, bool needCheck) { }
        public void YgzTzCalXxj(ZaoJia_Rcj rcj, ZaoJia_GcBase gc = null) { }
        public void YgzXxjCalTz(ZaoJia_Rcj rcj, ZaoJia_GcBase gc = null) { }
        /// <summary>
        /// Dropping the cache makes the next GetCalcCache rebuild it from the unit.
        /// </summary>
        public void ClearDwgcCache(string gcGuid) => _caches.Remove(gcGuid);
        public void CalForUpdate(ZaoJia_GcBase dwgc) => CalAll(dwgc.GcGuid);
        public void CalQdZhdj(string gcGuid, ZaoJia_GC_Zhys qd, EnumCal ecal = EnumCal.CalXm) => CalQingD_Single(gcGuid, qd);
        public void SetRcjRef(string gcGuid) { }
        public void CalDwgcFy(string gcGuid) => CalAll(gcGuid);
        public void SumXmTree() => SumXmTreeOverride();
        /// <summary>
        /// Runs the total-price measure hook on every Cslb 2 non-quota row of the unit. Divisions
        /// are included here, though Run leaves them out.
        /// </summary>
        public void CalZjcs(string gcGuid) => PlainCalc.Rows(PlainCalc.Gc(gcGuid)).Qd.Where(o => o.Cslb == 2).ToList().ForEach(o => CalZjcsByJsjcOverride(gcGuid, o));
        public void CalRcjHz(string gcGuid, ZaoJia_GcBase gc) => CalRcjHzOverride(gcGuid, gc);
        public object GetCalcCacheToMudle(string gcGuid) => GetCalcCache(gcGuid);
        /// <summary>
        /// The explicit ICalculate member goes through the base's CalDwhzDetailOverride, while the
        /// public override above is the hook that calls PlainCalc.Dwhz.
        /// </summary>
        bool ICalculate.CalDwhzDetail(string gcGuid) => CalDwhzDetailOverride(gcGuid);
    }

    /// <summary>The host engine's calculation of budget-audit units, through the module's hooks (YsshCalculateOverride); its
    /// other members are the settlement engine's.</summary>
    public class YsshEngine : YsshCalculateOverride, ICalculate
    {
        /// <summary>
        /// As in JsshEngine, InitialQfblOverride runs at construction.
        /// </summary>
        public YsshEngine(YsshCalConfig config) : base(config) => InitialQfblOverride();

        /// <summary>
        /// Project rcj, Zbcl and Cecl keyed by Id, filled by SetProjectData.
        /// </summary>
        protected override Dictionary<int, ZaoJia_Rcj> dicxmRcj { get; set; }
        protected override Dictionary<int, ZaoJia_Zbcl> dicxmZbcl { get; set; }
        protected override Dictionary<int, ZaoJia_Cecl> dicxmCecl { get; set; }
        /// <summary>
        /// Per-unit caches: GetCalcCache adds entries with GetOrAdd, Calc overwrites them and
        /// ClearDwgcCache removes them.
        /// </summary>
        protected override ConcurrentDictionary<string, CalcCache> dicDwgcCache { get; set; } = new ConcurrentDictionary<string, CalcCache>();

        /// <summary>The project materials that the unit's rows stand for.</summary>
        public override List<ZaoJia_Zbcl> DyZbcl(Dictionary<int, ZaoJia_GC_Zbcl> dicGcZbcl, Dictionary<int, ZaoJia_Zbcl> dicXmZbcl)
            => dicGcZbcl.Keys.Where(k => dicXmZbcl?.ContainsKey(k) == true).Select(k => dicXmZbcl[k]).ToList();

        /// <summary>
        /// Works like DyZbcl: returns the project entries whose Ids appear among the unit's keys,
        /// in the unit's key order. A null project map gives an empty list.
        /// </summary>
        public override List<ZaoJia_Cecl> DyCeZsCl(Dictionary<int, ZaoJia_GC_Cecl> dicGcCeZscl, Dictionary<int, ZaoJia_Cecl> dicXmCeZscl)
            => dicGcCeZscl.Keys.Where(k => dicXmCeZscl?.ContainsKey(k) == true).Select(k => dicXmCeZscl[k]).ToList();

        /// <summary>
        /// A top division's amount is the rounded sum of its live children's amounts.
        /// </summary>
        protected override void CalTopSingle<T>(CalcCache cache, T fenbu) => fenbu.Zhhj = fenbu.Children.OfType<ZaoJia_GC_Zhys>().Where(o => !o.IsDel).Sum(o => o.Zhhj).Round(cache.preJe);
        /// <summary>
        /// A quota's amount is its price times its quantity, rounded to preJe places.
        /// </summary>
        protected override void CalDeJjcxHj(CalcCache cache, ZaoJia_GC_Zhys de) => de.Zhhj = (de.Zhdj * de.Yssl).Round(cache.preJe);

        public override Func<CalcCache, ZaoJia_GC_Zhys, decimal> SetQdDeSjgcl { get; set; }
        public override GlobalZaoJia zaoJiaData { get; set; }
        public override Dictionary<string, Func<CalcCache, decimal>> ruleQfbl { get; set; }
        protected override Dictionary<string, Func<CalcCache, ZaoJia_GC_Zhys, decimal>> ruleDe2Qd { get; set; } = new Dictionary<string, Func<CalcCache, ZaoJia_GC_Zhys, decimal>>();

        /// <summary>
        /// As in JsshEngine, each run replaces the unit's cache and ignores ecal and needCheck.
        /// </summary>
        public override bool Calc<T>(string gcGuid, List<T> delist, List<T> qdlist, EnumCal ecal, bool needCheck = false)
            => PlainCalc.Run(this, dicDwgcCache[gcGuid] = new CalcCache(PlainCalc.Gc(gcGuid)), delist, qdlist);

        public override CalcCache GetCalcCache(string gcGuid) => dicDwgcCache.GetOrAdd(gcGuid, g => new CalcCache(PlainCalc.Gc(g)));
        public override void SetBLvalue(CalcCache cache, string key, decimal value, bool bAddUp = false)
            => cache.BlValues[key] = (bAddUp ? cache.BlValues.GetValueOrDefault(key) : 0m) + value;
        protected override ZaoJia_Rcj GetRcj<T>(T item) => PlainCalc.Rcj(zaoJiaData.Project, item);
        protected override void CalSingleDezc(string gcGuid, ZaoJia_GC_Zhys de, ZaoJia_GC_Dezc dezc, CalcData_Dezc caldata, decimal sl_de)
            => PlainCalc.CompositionPrice(zaoJiaData.Project, dezc, caldata, GetCalcCache(gcGuid).preJe);
        protected override void CalSingleDezc_Per(string gcGuid, ZaoJia_GC_Zhys de, ZaoJia_GC_Dezc dezc, CalcData_Dezc caldata, decimal sl_de, HashSet<int> listper)
            => CalSingleDezc(gcGuid, de, dezc, caldata, sl_de);
        public override void CalDeDezc<T>(string gcGuid, ZaoJia_GC_Zhys de, IList<T> listdezc, CalcData_Dezc caldata, byte cch, decimal slDe, HashSet<int> listper = null)
            => PlainCalc.QuotaPrice(de, listdezc, caldata, GetCalcCache(gcGuid).preJe, PlainCalc.CompositionHook(this, gcGuid, de, caldata, slDe, listper));
        public override void CalDeJjcxDj(string gcGuid, CalcCache cache, ZaoJia_GC_Zhys de, bool needCalDj)
        {
            if (needCalDj) CalDeDezc(gcGuid, de, cache.gDicDezc.GetValueOrDefault(de.Id) ?? new List<ZaoJia_GC_Dezc>(), new CalcData_Dezc(), 1, de.Yssl);
        }
        public override List<ZaoJia_GC_Zhys> GetFilterDelZhysChildren(ZaoJia_GC_Zhys zhys) => zhys.Children.OfType<ZaoJia_GC_Zhys>().Where(o => !o.IsDel).ToList();
        /// <summary>
        /// Unlike JsshEngine, only PlainCalc.BillPrice runs here; SumQdDezc is not called.
        /// </summary>
        public override void CalQingD_Single<T>(string gcGuid, T qd) => PlainCalc.BillPrice(qd, GetCalcCache(gcGuid).preJe);
        public override void CalQdZhhj<T>(T qd, CalcCache cache) => qd.Zhhj = (qd.Zhdj * qd.Yssl).Round(cache.preJe);
        public override void CalZjcsByJsjc<T>(string gcGuid, T zjcs) => CalZjcsByJsjcOverride(gcGuid, zjcs);
        public override IList<ZaoJia_GC_Dwhz> GetCalDwhzList(ZaoJia_GcBase dwgc) => dwgc.GetDwhzList();
        public override void InitialQfbl() => ruleQfbl = PlainCalc.FeeRules();
        public override bool CalDwhzDetail(string gcGuid) => PlainCalc.Dwhz(this, GetCalcCache(gcGuid));
        /// <summary>
        /// There are no division rules from bill items in this engine.
        /// </summary>
        protected override Dictionary<string, Func<CalcCache, ZaoJia_GC_Zhys, decimal>> GetRuleQd2Fb() => new Dictionary<string, Func<CalcCache, ZaoJia_GC_Zhys, decimal>>();

        public void SetProjectData(string projectGuid)
        {
            zaoJiaData = GlobalZaoJia.ZaoJiaData[projectGuid];
            // Besides setting zaoJiaData, this builds the project's rcj, Zbcl and Cecl maps by Id.
            // ToDictionary throws if two Zbcl or two Cecl rows share an Id.
            dicxmRcj = zaoJiaData.Project.GetXmRcjDic();
            dicxmZbcl = zaoJiaData.LstXmZbcl.ToDictionary(o => o.Id);
            dicxmCecl = zaoJiaData.LstXmCecl.ToDictionary(o => o.Id);
        }

        public bool CalXm(EnumCal ecal = EnumCal.CalXm) => zaoJiaData.LstXmTree.Where(g => g.Lb == 3).Aggregate(true, (r, g) => CalAll(g.GcGuid, ecal) && r);

        public bool CalAll(string gcGuid, EnumCal ecal = EnumCal.CalXm, bool needCheck = false)
        {
            var (de, qd) = PlainCalc.Rows(PlainCalc.Gc(gcGuid));
            bool result = CalcOverride(gcGuid, de, qd, ecal, needCheck);
            SumXmTreeOverride();
            return result;
        }

        public bool CalAll(string gcGuid, ZaoJia_GC_Zhys zhys) => CalAll(gcGuid);
        public bool CalAll<T>(string gcGuid, List<T> lstZhys) where T : ZaoJia_GC_Zhys => CalAll(gcGuid);
        public void CheckFbfxZhhj(string gcGuid, bool needCheck) { }
        public void YgzTzCalXxj(ZaoJia_Rcj rcj, ZaoJia_GcBase gc = null) { }
        public void YgzXxjCalTz(ZaoJia_Rcj rcj, ZaoJia_GcBase gc = null) { }
        /// <summary>
        /// TryRemove makes clearing an absent unit do nothing.
        /// </summary>
        public void ClearDwgcCache(string gcGuid) => dicDwgcCache.TryRemove(gcGuid, out _);
        public void CalForUpdate(ZaoJia_GcBase dwgc) => CalAll(dwgc.GcGuid);
        public void CalQdZhdj(string gcGuid, ZaoJia_GC_Zhys qd, EnumCal ecal = EnumCal.CalXm) => CalQingD_Single(gcGuid, qd);
        public void SetRcjRef(string gcGuid) { }
        public void CalDwgcFy(string gcGuid) => CalAll(gcGuid);
        public void SumXmTree() => SumXmTreeOverride();
        public void CalZjcs(string gcGuid) => PlainCalc.Rows(PlainCalc.Gc(gcGuid)).Qd.Where(o => o.Cslb == 2).ToList().ForEach(o => CalZjcsByJsjcOverride(gcGuid, o));
        public void CalRcjHz(string gcGuid, ZaoJia_GcBase gc) => CalRcjHzOverride(gcGuid, gc);
        public object GetCalcCacheToMudle(string gcGuid) => GetCalcCache(gcGuid);
        bool ICalculate.CalDwhzDetail(string gcGuid) => CalDwhzDetailOverride(gcGuid);
    }

    /// <summary>The host engine's budget calculation of the contract-external rows of settlement and audit units, through the module's hooks (YsCalculateOverride).</summary>
    public class YsEngine : YsCalculateOverride, ICalculate
    {
        /// <summary>
        /// Unit caches: Calc replaces an entry, and GetCalcCache creates one when it is absent.
        /// </summary>
        private readonly Dictionary<string, CalcCache> _caches = new Dictionary<string, CalcCache>();

        public YsEngine(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Interfaces.IYsCalculateConfig config) : base(config) => InitialQfblOverride();

        public override Dictionary<string, Func<CalcCache, decimal>> ruleQfbl { get; set; }

        public override bool Calc<T>(string gcGuid, List<T> delist, List<T> qdlist, EnumCal ecal, bool needCheck = false)
        {
            // ecal and needCheck are not used, and each run starts a fresh cache for the unit.
            var cache = _caches[gcGuid] = new CalcCache(PlainCalc.Gc(gcGuid));
            foreach (T de in delist)
            {
                // Each quota gets its own CalcData_Dezc and is priced through
                // CalSingleDezcOverride with its quantity. Its amount is then price times
                // quantity, rounded.
                var caldata = new CalcData_Dezc();
                PlainCalc.QuotaPrice(de, cache.gDicDezc.GetValueOrDefault(de.Id) ?? new List<ZaoJia_GC_Dezc>(), caldata, cache.preJe, dezc => CalSingleDezcOverride(gcGuid, de, dezc, caldata, de.Yssl));
                de.Zhhj = (de.Zhdj * de.Yssl).Round(cache.preJe);
            }
            // Bill items are priced after all quotas. Divisions then go in descending Cch to the
            // base's list hook.
            foreach (T qd in qdlist.Where(o => o.ZhysLb == (byte)EnumZhysType.Qd)) PlainCalc.BillPrice(qd, cache.preJe);
            CalFenBu_ListOverride(gcGuid, qdlist.Where(o => o.ZhysLb == (byte)EnumZhysType.Fb).OrderByDescending(o => o.Cch).ToList());
            // The result is whatever CalAllQtxmOverride returns.
            return CalAllQtxmOverride(gcGuid);
        }

        public override CalcCache GetCalcCache(string gcGuid) => _caches.TryGetValue(gcGuid, out var cache) ? cache : _caches[gcGuid] = new CalcCache(PlainCalc.Gc(gcGuid));

        /// <summary>
        /// Unlike the other two engines, rcj are looked up in the unit's own dictionary rather than
        /// the project's.
        /// </summary>
        protected override void CalSingleDezc(string gcGuid, ZaoJia_GC_Zhys de, ZaoJia_GC_Dezc dezc, CalcData_Dezc caldata, decimal sl_de)
            => PlainCalc.CompositionPrice(PlainCalc.Gc(gcGuid), dezc, caldata, GetCalcCache(gcGuid).preJe);

        protected override void CalSingleDezc_Per(string gcGuid, ZaoJia_GC_Zhys de, ZaoJia_GC_Dezc dezc, CalcData_Dezc caldata, decimal sl_de, HashSet<int> listper)
            => CalSingleDezc(gcGuid, de, dezc, caldata, sl_de);

        /// <summary>A division's amount: its rows'.</summary>
        public override void CalFenBu_List<T>(string gcGuid, List<T> fenbulist)
        {
            // Sums the live children's Zhhj without rounding, unlike YsshEngine's top division.
            foreach (T fb in fenbulist) fb.Zhhj = fb.Children.OfType<ZaoJia_GC_Zhys>().Where(o => !o.IsDel).Sum(o => o.Zhhj);
        }

        /// <summary>
        /// Top divisions are summed like any other division.
        /// </summary>
        public override void CalTop_List<T>(string gcGuid, List<T> fenbulist) => CalFenBu_List(gcGuid, fenbulist);

        /// <summary>
        /// Reports success without touching the other items.
        /// </summary>
        public override bool CalAllQtxm(string gcGuid) => true;

        /// <summary>
        /// zaoJiaData is this class's own property, set by SetProjectData and read by CalXm.
        /// </summary>
        public GlobalZaoJia zaoJiaData { get; set; }
        public void SetProjectData(string projectGuid) => zaoJiaData = GlobalZaoJia.ZaoJiaData[projectGuid];
        public bool CalXm(EnumCal ecal = EnumCal.CalXm) => zaoJiaData.LstXmTree.Where(g => g.Lb == 3).Aggregate(true, (r, g) => CalAll(g.GcGuid, ecal) && r);

        /// <summary>
        /// Unlike the other engines, CalAll does not roll up the project tree afterwards, and
        /// SumXmTree and CalZjcs are empty here.
        /// </summary>
        public bool CalAll(string gcGuid, EnumCal ecal = EnumCal.CalXm, bool needCheck = false)
        {
            var (de, qd) = PlainCalc.Rows(PlainCalc.Gc(gcGuid));
            return CalcOverride(gcGuid, de, qd, ecal, needCheck);
        }

        public bool CalAll(string gcGuid, ZaoJia_GC_Zhys zhys) => CalAll(gcGuid);
        public bool CalAll<T>(string gcGuid, List<T> lstZhys) where T : ZaoJia_GC_Zhys => CalAll(gcGuid);
        public void CheckFbfxZhhj(string gcGuid, bool needCheck) { }
        public void YgzTzCalXxj(ZaoJia_Rcj rcj, ZaoJia_GcBase gc = null) { }
        public void YgzXxjCalTz(ZaoJia_Rcj rcj, ZaoJia_GcBase gc = null) { }
        public void ClearDwgcCache(string gcGuid) => _caches.Remove(gcGuid);
        public void CalForUpdate(ZaoJia_GcBase dwgc) => CalAll(dwgc.GcGuid);
        /// <summary>
        /// A bill item's price goes straight through PlainCalc.BillPrice.
        /// </summary>
        public void CalQdZhdj(string gcGuid, ZaoJia_GC_Zhys qd, EnumCal ecal = EnumCal.CalXm) => PlainCalc.BillPrice(qd, GetCalcCache(gcGuid).preJe);
        public void SetRcjRef(string gcGuid) { }
        public void CalDwgcFy(string gcGuid) => CalAll(gcGuid);
        public void SumXmTree() { }
        public void CalZjcs(string gcGuid) { }
        public bool CalDwhzDetail(string gcGuid) => CalDwhzDetailOverride(gcGuid);
        public void CalRcjHz(string gcGuid, ZaoJia_GcBase gc) => CalRcjHzOverride(gcGuid, gc);
        public object GetCalcCacheToMudle(string gcGuid) => GetCalcCache(gcGuid);
    }

    /// <summary>The host's part: a project's calculation is the module's composite of the engines for its kind, the contract-external rows first.</summary>
    public static class HostCalculate
    {
        public static JsshCalculate Create(GlobalZaoJia data)
        {
            ZaoJia_GcBase root = data.Project;
            // Js projects get the Js configurations, IsYsSh projects get the budget-audit engine,
            // and all other projects get the Sh configuration of the settlement engine. YsEngine
            // is always listed first.
            var engines = root.IsJs() ? new List<ICalculate> { new YsEngine(new JsCalYsConfig()), new JsshEngine(new JsCalConfig()) }
                : root.IsYsSh() ? new List<ICalculate> { new YsEngine(new ShCalYsConfig()), new YsshEngine(new YsshCalConfig()) }
                : new List<ICalculate> { new YsEngine(new ShCalYsConfig()), new JsshEngine(new ShCalConfig()) };
            var cal = new JsshCalculate(engines);
            // The composite is bound to the project by its GcGuid and installed as the project's
            // Cal, replacing any calculator set before.
            cal.SetProjectData(data.Project.GcGuid);
            data.Project.Cal = cal;
            return cal;
        }
    }
}
