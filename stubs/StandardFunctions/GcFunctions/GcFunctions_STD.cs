// Stand-in for the host platform's per-node functions (Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions): a node's
// function set (the module registers its own for the node kinds it owns), rcj copies, the roll-up of quota compositions into
// the bill item's compositions, and the indicator/difference material rows an rcj flag brings.
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

namespace Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions
{
    /// <summary>The functions of one project node.</summary>
    public interface IGcFunctions_STD : ZaoJia_GCFunctions
    {
        /// <summary>Recalculates the node.</summary>
        void CalDwgc();

        ZaoJia_GcBase CurrentGc { get; }
        IRcjFunctions_STD Rcj { get; }
        IZhysCommonFunctions_STD Zhys { get; }
        IDezcFunctions_STD Dezc { get; }

        /// <summary>A copy of an rcj, not yet in any list.</summary>
        ZaoJia_Rcj Clone(ZaoJia_Rcj rcj);

        /// <summary>The node; its conversion (换算) functions.</summary>
        ZaoJia_GcBase Gc { get; }
        IHuanSuanFunctions_STD HuanSuan { get; }

        /// <summary>Records a change of a row of the node into the open undo step.</summary>
        void OnChanging(object target, string propertyName, object oldValue, object newValue);
    }

    public interface IRcjFunctions_STD
    {
        /// <summary>Gives an rcj a code of its own in the project (its code with the next free suffix); returns it.</summary>
        ZaoJia_Rcj SetNewRcjBh(ZaoJia_Rcj rcj, bool isRefresh);

        /// <summary>Adds an rcj to the project's rcj with a new Id; returns it.</summary>
        ZaoJia_Rcj InsertCloneRcjIntoList(ZaoJia_Rcj rcj, bool isCheckSame, bool isRefresh);
        ZaoJia_Rcj InsertCloneRcjIntoList(ZaoJia_Rcj rcj, bool isReSetBh, bool isEditBh, bool isMatchHsXxj, ZaoJia_GcBase gc, object args, bool isRefresh);

        /// <summary>Compositions whose key rcj passes a test (by the project's rcj).</summary>
        List<ZaoJia_GC_Dezc> FilterDezc(IEnumerable<ZaoJia_GC_Dezc> dezcs, Func<ZaoJia_GC_Dezc, int> rcjId, Func<ZaoJia_Rcj, bool> test);

        /// <summary>Adds (isAdd) the indicator material row of an rcj whose flag (IsZg, IsJg, IsJp) is set, or removes it.</summary>
        void AddOrDelZbcl(ZaoJia_Rcj rcj, string flag, bool isAdd);

        /// <summary>Adds the difference/control-price material row of an rcj.</summary>
        void AddCecl(ZaoJia_Rcj rcj);
    }

    /// <summary>A node's bill-row functions: the bill item's compositions gathered from its quotas' (工料机含量).</summary>
    public interface IZhysCommonFunctions_STD
    {
        void SumQdDezc(ZaoJia_GC_Zhys qd);

        /// <summary>A bill or measure row by Id.</summary>
        ZaoJia_GC_Zhys GetZhys(int id);
    }

    /// <summary>A node's composition functions.</summary>
    public interface IDezcFunctions_STD
    {
        ZaoJia_GC_Dezc Clone(ZaoJia_GC_Dezc oldDezc);

        /// <summary>All the compositions of the node.</summary>
        List<ZaoJia_GC_Dezc> GcData();

        /// <summary>A quota's compositions with their rcj.</summary>
        List<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>> GetDezcAndRcjList(int ysId, out ListEx<ZaoJia_GC_Dezc> list, bool isAll);

        /// <summary>Deletes compositions of a quota by Id; the ones deleted.</summary>
        void DeleteList(int ysId, int[] dezcIdList, out List<ZaoJia_GC_Dezc> deleted);

        /// <summary>A composition edit's follow-up (the quota's price is the calculation's).</summary>
        void EditEnded(Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj> dezcRcj, string propertyName, object oldValue, object newValue);

        /// <summary>Replaces compositions of a quota by new ones; the quota's number text.</summary>
        string ReplaceDezcMx(int ysId, byte cslb, int dezcId, int[] dezcIdList, IList<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>> newDezc);

        /// <summary>A composition of a quota, with its rcj.</summary>
        Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj> this[int ysId, int dezcId] { get; }

        /// <summary>An edit of this property of a composition reaches the quota's other compositions (同步修改): none here.</summary>
        bool IsTbXgDezc(string propertyName) => false;
    }

    /// <summary>A node's conversion (换算) functions.</summary>
    public interface IHuanSuanFunctions_STD
    {
        /// <summary>The conversion record (换算) of a composition's rcj replaced by another.</summary>
        ZaoJia_GC_HuanSuan RcjHs(ZaoJia_GC_Dezc dezc, ZaoJia_Rcj rcj, ZaoJia_GC_Dezc newDezc, ZaoJia_Rcj newRcj);

        /// <summary>A new conversion record; one recording a composition's property edit (filled in, or new).</summary>
        ZaoJia_GC_HuanSuan CreateModelInstance(bool isAdd);
        void EditDezc(ZaoJia_GC_HuanSuan hs, ZaoJia_GC_Dezc dezc, ZaoJia_Rcj rcj, string propertyName, object oldValue, object newValue);
        ZaoJia_GC_HuanSuan EditDezc(ZaoJia_GC_Dezc dezc, ZaoJia_Rcj rcj, string propertyName, object oldValue, object newValue);

        /// <summary>Records a conversion on the composition it was made for; the title of an rcj in a record.</summary>
        void AddDezc(ZaoJia_GC_HuanSuan hs, ZaoJia_GC_Dezc dezc, ZaoJia_Rcj rcj);
        string GetHuanSuanRcjTitle(ZaoJia_GC_Dezc dezc, ZaoJia_Rcj rcj);
    }

    public class GcFunctions_STD : IGcFunctions_STD, IRcjFunctions_STD
    {
        /// <summary>The function sets modules register for the nodes they own.</summary>
        public static class GcFunctionsCreateCheckHelper
        {
            internal static readonly Dictionary<string, (Func<ZaoJia_GcBase, bool> Check, Func<ZaoJia_GcBase, IGcFunctions_STD> Create)> Sets
                = new Dictionary<string, (Func<ZaoJia_GcBase, bool>, Func<ZaoJia_GcBase, IGcFunctions_STD>)>();

            public static void RegisterGcFunctions(string name, Func<ZaoJia_GcBase, bool> check, Func<ZaoJia_GcBase, IGcFunctions_STD> create)
                => Sets[name] = (check, create);

            /// <summary>The registered set whose check takes the node, else the standard set.</summary>
            public static IGcFunctions_STD Create(ZaoJia_GcBase gc)
                => Sets.Values.Where(o => o.Check(gc)).Select(o => o.Create(gc)).FirstOrDefault() ?? new GcFunctions_STD(gc);
        }

        public GcFunctions_STD(ZaoJia_GcBase gc) => CurrentGc = gc;

        public ZaoJia_GcBase CurrentGc { get; }

        public IRcjFunctions_STD Rcj => this;

        public ZaoJia_GcBase Gc => CurrentGc;

        public IHuanSuanFunctions_STD HuanSuan => new HuanSuanFunctions_STD();

        private class HuanSuanFunctions_STD : IHuanSuanFunctions_STD
        {
            public ZaoJia_GC_HuanSuan RcjHs(ZaoJia_GC_Dezc dezc, ZaoJia_Rcj rcj, ZaoJia_GC_Dezc newDezc, ZaoJia_Rcj newRcj)
                => EditDezc(dezc, rcj, nameof(ZaoJia_GC_Dezc.RcjId), rcj?.Id, newRcj?.Id);

            public ZaoJia_GC_HuanSuan CreateModelInstance(bool isAdd) => new ZaoJia_GC_HuanSuan();

            public void EditDezc(ZaoJia_GC_HuanSuan hs, ZaoJia_GC_Dezc dezc, ZaoJia_Rcj rcj, string propertyName, object oldValue, object newValue)
                => (hs.BoundPropertyName, hs.oldValue, hs.HuansuanSm) = (propertyName, oldValue?.ToString(), GetHuanSuanRcjTitle(dezc, rcj));

            public ZaoJia_GC_HuanSuan EditDezc(ZaoJia_GC_Dezc dezc, ZaoJia_Rcj rcj, string propertyName, object oldValue, object newValue)
            {
                var hs = CreateModelInstance(true);
                EditDezc(hs, dezc, rcj, propertyName, oldValue, newValue);
                return hs;
            }

            /// <summary>The records feed the host's conversion screen, which is not here.</summary>
            public void AddDezc(ZaoJia_GC_HuanSuan hs, ZaoJia_GC_Dezc dezc, ZaoJia_Rcj rcj) { }

            public string GetHuanSuanRcjTitle(ZaoJia_GC_Dezc dezc, ZaoJia_Rcj rcj) => rcj == null ? string.Empty : $"{rcj.Bh} {rcj.Mc}";
        }

        private IZhysCommonFunctions_STD _zhys;
        private IDezcFunctions_STD _dezc;

        public IZhysCommonFunctions_STD Zhys => _zhys ??= InitZhysFunctions();
        public IDezcFunctions_STD Dezc => _dezc ??= InitDezcFunctions();

        protected virtual IZhysCommonFunctions_STD InitZhysFunctions() => new ZhysCommonFunctions_STD(this);
        protected virtual IDezcFunctions_STD InitDezcFunctions() => new DezcFunctions_STD(this);

        public ZaoJia_Rcj SetNewRcjBh(ZaoJia_Rcj rcj, bool isRefresh)
        {
            var codes = new HashSet<string>(CurrentGc.GetXmRcjList().Where(o => o != rcj).Select(o => o.Bh));
            string bh = rcj.Bh;
            for (int i = 1; codes.Contains(bh); i++) bh = rcj.Bh + "@" + i;
            rcj.Bh = bh;
            return rcj;
        }

        public void AddOrDelZbcl(ZaoJia_Rcj rcj, string flag, bool isAdd)
        {
            var data = GlobalZaoJia.ZaoJiaData[CurrentGc.ProjectGcGuid];
            var rows = (IList<ZaoJia_GC_Zbcl>)CurrentGc.GcData(EpDataType.GcZbcl);
            ZaoJia_Zbcl zbcl = Find(data.LstXmZbcl, rcj);
            if (!isAdd)
            {
                if (zbcl != null) ((List<ZaoJia_GC_Zbcl>)rows).RemoveAll(o => o.RcjId == zbcl.Id);
                return;
            }
            zbcl ??= Add(data.LstXmZbcl, new ZaoJia_Zbcl(), rcj);
            if (rows.All(o => o.RcjId != zbcl.Id)) rows.Add(new ZaoJia_GC_Zbcl { Id = rows.Select(o => o.Id).DefaultIfEmpty().Max() + 1, RcjId = zbcl.Id });
        }

        public void AddCecl(ZaoJia_Rcj rcj)
        {
            var data = GlobalZaoJia.ZaoJiaData[CurrentGc.ProjectGcGuid];
            var rows = (IList<ZaoJia_GC_Cecl>)CurrentGc.GcData(EpDataType.GcCecl);
            ZaoJia_Cecl cecl = (ZaoJia_Cecl)Find(data.LstXmCecl, rcj) ?? Add(data.LstXmCecl, new ZaoJia_Cecl { TbDj = rcj.Xxj }, rcj);
            if (rows.All(o => o.RcjId != cecl.Id)) rows.Add(new ZaoJia_GC_Cecl { Id = rows.Select(o => o.Id).DefaultIfEmpty().Max() + 1, RcjId = cecl.Id });
        }

        /// <summary>The project material that stands for an rcj: same code, name, spec and unit.</summary>
        public static ZaoJia_Zbcl Find<T>(IEnumerable<T> list, ZaoJia_Rcj rcj) where T : ZaoJia_Zbcl
            => list.FirstOrDefault(o => o.Bh == rcj.Bh && o.Mc == rcj.Mc && o.Gg == rcj.Gg && o.Dw == rcj.Dw);

        private static T Add<T>(List<T> list, T zbcl, ZaoJia_Rcj rcj) where T : ZaoJia_Zbcl
        {
            zbcl.Id = list.Select(o => o.Id).DefaultIfEmpty().Max() + 1;
            (zbcl.Bh, zbcl.Mc, zbcl.Gg, zbcl.Dw) = (rcj.Bh, rcj.Mc, rcj.Gg, rcj.Dw);
            list.Add(zbcl);
            return zbcl;
        }

        public ZaoJia_Rcj Clone(ZaoJia_Rcj rcj) => rcj.DeepCopyWithSerialize();

        public void CalDwgc() => GlobalZaoJia.ZaoJiaData[CurrentGc.ProjectGcGuid].Project.Cal.CalAll(CurrentGc.GcGuid);

        public void OnChanging(object target, string propertyName, object oldValue, object newValue)
            => GlobalData.ChangeFactory.OnChanging(CurrentGc, target, propertyName, oldValue, newValue);

        public ZaoJia_Rcj InsertCloneRcjIntoList(ZaoJia_Rcj rcj, bool isReSetBh, bool isEditBh, bool isMatchHsXxj, ZaoJia_GcBase gc, object args, bool isRefresh)
            => InsertCloneRcjIntoList(isReSetBh ? SetNewRcjBh(rcj, false) : rcj, false, isRefresh);

        public List<ZaoJia_GC_Dezc> FilterDezc(IEnumerable<ZaoJia_GC_Dezc> dezcs, Func<ZaoJia_GC_Dezc, int> rcjId, Func<ZaoJia_Rcj, bool> test)
        {
            var rcj = CurrentGc.GetXmRcjDic();
            return dezcs.Where(o => rcj.TryGetValue(rcjId(o), out var r) && test(r)).ToList();
        }

        public ZaoJia_Rcj InsertCloneRcjIntoList(ZaoJia_Rcj rcj, bool isCheckSame, bool isRefresh)
        {
            var list = CurrentGc.GetXmRcjList();
            rcj.Id = list.Select(o => o.Id).DefaultIfEmpty().Max() + 1;
            list.Add(rcj);
            CurrentGc.Xm.XmRcjDic[rcj.Id] = rcj;
            return rcj;
        }
    }

    /// <summary>A node's bill-row functions: a bill item's compositions are the sum of its quotas' compositions per rcj,
    /// each as content per bill unit (含量 = composition quantity × quota quantity ÷ bill quantity).</summary>
    public class ZhysCommonFunctions_STD : IZhysCommonFunctions_STD
    {
        public ZhysCommonFunctions_STD(IGcFunctions_STD gcFunctions) => GcFunctions = gcFunctions;

        public IGcFunctions_STD GcFunctions { get; }
        public ZaoJia_GcBase CurrentGc => GcFunctions.CurrentGc;

        public ZaoJia_GC_Zhys GetZhys(int id) => CurrentGc.GetFbfxAndCsxmList().FirstOrDefault(o => o.Id == id);

        public void SumQdDezc(ZaoJia_GC_Zhys qd)
        {
            var dic = CurrentGc.GetDezcDic();
            var qdList = new ListEx<ZaoJia_GC_Dezc>();
            foreach (ZaoJia_GC_Zhys de in qd.Children.OfType<ZaoJia_GC_Zhys>().Where(o => o.ZhysLb == (byte)EnumZhysType.De))
            {
                if (!dic.TryGetValue(de.Id, out var list)) continue;
                foreach (ZaoJia_GC_Dezc dezc in list.Where(o => !o.IsDel))
                {
                    var qdDezc = qdList.FirstOrDefault(o => o.RcjId == dezc.RcjId);
                    if (qdDezc == null)
                    {
                        qdList.Add(qdDezc = new ZaoJia_GC_Dezc { Id = qdList.Count + 1, RcjId = dezc.RcjId });
                        SetQdDezcSl_Zero(qdDezc, 0m);
                    }
                    SetQdDezcSlDe(qdDezc, dezc);
                    SetQdDezcSl(qdDezc, dezc, de, qd, 6, 6);
                }
            }
            dic[qd.Id] = qdList;
        }

        protected virtual void SetQdDezcSlDe(ZaoJia_GC_Dezc qdDezc, ZaoJia_GC_Dezc dezc) => qdDezc.Sl_De += dezc.Sl_De;

        protected virtual void SetQdDezcSl(ZaoJia_GC_Dezc qdDezc, ZaoJia_GC_Dezc dezc, ZaoJia_GC_Zhys de, ZaoJia_GC_Zhys qd, int preZcsl, int sjgcl_Qd_Precision)
            => qdDezc.Sl += (dezc.Sl * (de.Yssl / qd.Yssl.TrimForDiv()).Round(sjgcl_Qd_Precision)).Round(preZcsl);

        protected virtual void SetQdDezcSl(ZaoJia_GC_Dezc qdDezc, ZaoJia_GC_Dezc dezc) => qdDezc.Sl = dezc.Sl;

        protected virtual void SetQdDezcSl_Zero(ZaoJia_GC_Dezc qdDezc, decimal sl) => qdDezc.Sl = sl;
    }

    /// <summary>A node's composition functions: a copy of a composition, not yet in any list.</summary>
    public class DezcFunctions_STD : IDezcFunctions_STD, IDezcBaseFunctions
    {
        public List<ZaoJia_GC_Dezc> GcData() => CurrentGc.GetDezcDic().Values.SelectMany(o => o).ToList();

        public List<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>> GetDezcAndRcjList(int ysId, out ListEx<ZaoJia_GC_Dezc> list, bool isAll)
        {
            list = CurrentGc.GetDezcDic().TryGetValue(ysId, out var found) ? found : new ListEx<ZaoJia_GC_Dezc>();
            var rcj = CurrentGc.GetXmRcjDic();
            return list.Select(o => Tuple.Create(o, rcj.TryGetValue(o.RcjId, out var r) ? r : null)).ToList();
        }

        public void DeleteList(int ysId, int[] dezcIdList, out List<ZaoJia_GC_Dezc> deleted) => DeleteListCommon(ysId, dezcIdList, out deleted);

        void IDezcBaseFunctions.DeleteListCommon(int ysId, int[] dezcIdList, ref List<ZaoJia_GC_Dezc> realDeleteList)
        {
            DeleteListCommon(ysId, dezcIdList, out var deleted);
            realDeleteList.AddRange(deleted);
        }

        public void DeleteListCommon(int ysId, int[] dezcIdList, out List<ZaoJia_GC_Dezc> realDeleteList)
        {
            realDeleteList = new List<ZaoJia_GC_Dezc>();
            if (!CurrentGc.GetDezcDic().TryGetValue(ysId, out var list)) return;
            foreach (var dezc in list.Where(o => dezcIdList.Contains(o.Id)).ToList())
            {
                list.Remove(dezc);
                realDeleteList.Add(dezc);
            }
        }

        public void EditEnded(Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj> dezcRcj, string propertyName, object oldValue, object newValue)
        {
        }

        public string ReplaceDezcMx(int ysId, byte cslb, int dezcId, int[] dezcIdList, IList<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>> newDezc)
        {
            DeleteListCommon(ysId, dezcIdList, out _);
            var list = CurrentGc.GetDezcDic().TryGetValue(ysId, out var found) ? found : CurrentGc.GetDezcDic()[ysId] = new ListEx<ZaoJia_GC_Dezc>();
            foreach (var (dezc, rcj) in newDezc)
            {
                dezc.RcjId = rcj?.Id ?? dezc.RcjId;
                list.Add(dezc);
            }
            return string.Empty;
        }

        public Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj> this[int ysId, int dezcId] => GetDezcAndRcjList(ysId, out _, true).FirstOrDefault(o => o.Item1.Id == dezcId);

        public DezcFunctions_STD(IGcFunctions_STD gcFunctions) => GcFunctions = gcFunctions;

        public IGcFunctions_STD GcFunctions { get; }
        public ZaoJia_GcBase CurrentGc => GcFunctions.CurrentGc;

        public virtual ZaoJia_GC_Dezc Clone(ZaoJia_GC_Dezc oldDezc)
            => new ZaoJia_GC_Dezc { RcjId = oldDezc.RcjId, Ysid = oldDezc.Ysid, Sl = oldDezc.Sl, Sl_De = oldDezc.Sl_De };
    }

    /// <summary>The composition functions with the main-material/equipment rows (主材/设备) kept in step: a clone is a plain clone.</summary>
    public class Dezc_Zhys_GlZcSb_Decorator : IDezcFunctions_STD
    {
        protected readonly IDezcFunctions_STD _inner;

        public Dezc_Zhys_GlZcSb_Decorator(IDezcFunctions_STD inner) => _inner = inner;

        public ZaoJia_GC_Dezc Clone(ZaoJia_GC_Dezc oldDezc) => _inner.Clone(oldDezc);
        public List<ZaoJia_GC_Dezc> GcData() => _inner.GcData();
        public List<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>> GetDezcAndRcjList(int ysId, out ListEx<ZaoJia_GC_Dezc> list, bool isAll) => _inner.GetDezcAndRcjList(ysId, out list, isAll);
        public void DeleteList(int ysId, int[] dezcIdList, out List<ZaoJia_GC_Dezc> deleted) => _inner.DeleteList(ysId, dezcIdList, out deleted);
        public void EditEnded(Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj> dezcRcj, string propertyName, object oldValue, object newValue) => _inner.EditEnded(dezcRcj, propertyName, oldValue, newValue);
        public string ReplaceDezcMx(int ysId, byte cslb, int dezcId, int[] dezcIdList, IList<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>> newDezc) => _inner.ReplaceDezcMx(ysId, cslb, dezcId, dezcIdList, newDezc);
        public Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj> this[int ysId, int dezcId] => _inner[ysId, dezcId];
    }

    /// <summary>The composition functions with conversions (换算) kept in step: the replaced compositions keep their conversions.</summary>
    public class Dezc_HuanSuan_Decorator : Dezc_Zhys_GlZcSb_Decorator, IDezcBaseFunctions
    {
        public Dezc_HuanSuan_Decorator(IDezcFunctions_STD inner) : base(inner) { }

        public IGcFunctions_STD GcFunctions => (_inner as DezcFunctions_STD)?.GcFunctions;
        public IHuanSuanFunctions_STD _hsFunc => GcFunctions?.HuanSuan;
        public ZaoJia_GcBase CurrentGc => GcFunctions?.CurrentGc;

        public string ReplaceDezcBase(int ysId, byte cslb, int dezcId, int[] dezcIdList, IList<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>> newDezc)
            => ReplaceDezcMx(ysId, cslb, dezcId, dezcIdList, newDezc);

        public object ReplaceDezcMxCommon(int ysId, byte cslb, int dezcId, int[] dezcIdList, IList<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>> newDezc)
            => ReplaceDezcMx(ysId, cslb, dezcId, dezcIdList, newDezc);

        void IDezcBaseFunctions.DeleteListCommon(int ysId, int[] dezcIdList, ref List<ZaoJia_GC_Dezc> realDeleteList)
        {
            DeleteList(ysId, dezcIdList, out var deleted);
            realDeleteList.AddRange(deleted);
        }

        public void DeleteListCommon(int ysId, int[] dezcIdList, out List<ZaoJia_GC_Dezc> realDeleteList) => DeleteList(ysId, dezcIdList, out realDeleteList);
    }
}
