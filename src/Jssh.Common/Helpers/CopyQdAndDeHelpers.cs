using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers
{
    /// <summary>Copies a bill item or quota with the rows under it, their compositions, 换算 entries and quantity formulas
    /// from one unit into another, with new Ids; each composition's rcj is found in the target project (by code, name, spec
    /// and unit) or copied into it, and handed to the callback (the found one as the old rcj).</summary>
    public class CopyQdAndDeHelpers
    {
        private readonly ZaoJia_GcBase _sourceGc;
        private readonly ZaoJia_GC_Zhys _source;
        private readonly ZaoJia_GcBase _targetGc;
        private readonly Action<ZaoJia_GC_Dezc, ZaoJia_Rcj, ZaoJia_Rcj> _rcjCallback;
        private readonly Dictionary<ZaoJia_GC_Zhys, ZaoJia_GC_Zhys> _sourceOfCopy = new Dictionary<ZaoJia_GC_Zhys, ZaoJia_GC_Zhys>();
        private readonly Dictionary<ZaoJia_GC_Zhys, ListEx<ZaoJia_GC_Dezc>> _dezc = new Dictionary<ZaoJia_GC_Zhys, ListEx<ZaoJia_GC_Dezc>>();
        private ZaoJia_GC_Zhys _copy;
        private List<ZaoJia_GC_Zhys> _descendants = new List<ZaoJia_GC_Zhys>();

        public CopyQdAndDeHelpers(ZaoJia_GcBase sourceGc, ZaoJia_GC_Zhys source, ZaoJia_GcBase targetGc,
            Action<ZaoJia_GC_Dezc, ZaoJia_Rcj, ZaoJia_Rcj> rcjCallback = null)
        {
            _sourceGc = sourceGc;
            _source = source;
            _targetGc = targetGc;
            _rcjCallback = rcjCallback;
        }

        public void BeginCopy()
        {
            _copy = CopyRow(_source, null);
            _descendants = _copy.Descendants<ZaoJia_GC_Zhys>(false);
        }

        private ZaoJia_GC_Zhys CopyRow(ZaoJia_GC_Zhys source, ZaoJia_GC_Zhys parent)
        {
            ZaoJia_GC_Zhys copy = source.DeepCopyWithSerialize();
            copy.Children = new List<ParentAndChildren>();
            _targetGc.SetDataID(copy);
            _sourceOfCopy[copy] = source;
            if (parent != null)
            {
                copy.Parent = parent;
                copy.ParentId = parent.Id;
                parent.Children.Add(copy);
            }
            if (_sourceGc.GetDezcDic().TryGetValue(source.Id, out var dezcs)) _dezc[copy] = CopyDezc(dezcs, copy.Id);
            foreach (ZaoJia_GC_Zhys child in source.GetZhysChildren()) CopyRow(child, copy);
            return copy;
        }

        private ListEx<ZaoJia_GC_Dezc> CopyDezc(ListEx<ZaoJia_GC_Dezc> source, int ysid)
        {
            var sourceRcj = _sourceGc.GetXmRcjDic();
            var targetRcj = _targetGc.GetXmRcjList();
            var copies = new ListEx<ZaoJia_GC_Dezc>();
            foreach (ZaoJia_GC_Dezc dezc in source)
            {
                ZaoJia_GC_Dezc copy = dezc.DeepCopyWithSerialize();
                copy.Ysid = ysid;
                if (sourceRcj.TryGetValue(dezc.RcjId, out ZaoJia_Rcj rcj))
                {
                    ZaoJia_Rcj found = ReferenceEquals(_sourceGc.Xm, _targetGc.Xm)
                        ? rcj
                        : targetRcj.FirstOrDefault(o => o.Bh == rcj.Bh && o.Mc == rcj.Mc && o.Gg == rcj.Gg && o.Dw == rcj.Dw);
                    ZaoJia_Rcj target = found;
                    if (target == null)
                    {
                        target = rcj.DeepCopyWithSerialize();
                        target.Id = targetRcj.Select(o => o.Id).DefaultIfEmpty().Max() + 1;
                        targetRcj.Add(target);
                    }
                    copy.RcjId = target.Id;
                    _rcjCallback?.Invoke(copy, found, target);
                }
                copies.Add(copy);
            }
            foreach (ZaoJia_GC_Dezc copy in copies) _targetGc.SetDataID(copy);
            return copies;
        }

        /// <summary>The copy of the row that was copied.</summary>
        public ZaoJia_GC_Zhys GetCopyQdOrDeParent() => _copy;

        /// <summary>The copies of the rows under it, in order.</summary>
        public List<ZaoJia_GC_Zhys> GetCopyDeDescendantList() => _descendants;

        /// <summary>The copied compositions of a copied row, put into the target unit under the row's Id.</summary>
        public bool TryGetAndInsertCopyDezcDictionary(ZaoJia_GC_Zhys copy, out ListEx<ZaoJia_GC_Dezc> list)
            => TryGetAndInsertCopyDezcDictionary(copy, copy.Id, out list);

        /// <summary>The copied compositions of a copied row, put into the target unit under another quota's Id.</summary>
        public bool TryGetAndInsertCopyDezcDictionary(ZaoJia_GC_Zhys copy, int ysId, out ListEx<ZaoJia_GC_Dezc> list)
        {
            if (!_dezc.TryGetValue(copy, out list)) return false;
            foreach (ZaoJia_GC_Dezc dezc in list) dezc.Ysid = ysId;
            _targetGc.GetDezcDic()[ysId] = list;
            return true;
        }

        /// <summary>Copies of the source row's 换算 entries.</summary>
        public bool TryGetCopyHsxxDictionary(ZaoJia_GC_Zhys copy, out ListEx<ZaoJia_GC_Hsxx> list)
        {
            list = _sourceOfCopy.TryGetValue(copy, out var source) && _sourceGc.GetHuanSuanDic().TryGetValue(source.Id, out var hsxx) ? hsxx.DeepCopyWithSerialize() : null;
            return list != null;
        }

        /// <summary>Copies of the source row's quantity formulas.</summary>
        public bool TryGetCopyJssDictionary(ZaoJia_GC_Zhys copy, out ListEx<ZaoJia_GC_Gcljss> list)
        {
            list = _sourceOfCopy.TryGetValue(copy, out var source) && _sourceGc.GetGclJssDic().TryGetValue(source.Id, out var jss) ? jss.DeepCopyWithSerialize() : null;
            return list != null;
        }
    }

    /// <summary>Replaces an audited row by another row of the project (a quota within its unit; a bill item with its quotas, or its price only), as the contract replacement does.</summary>
    public class DwgcHtDataSetHelpers
    {
        private readonly ZaoJia_GcBase _sourceGc;
        private readonly ZaoJia_GcBase _targetGc;

        public DwgcHtDataSetHelpers(ZaoJia_GcBase sourceGc, ZaoJia_GcBase targetGc)
        {
            _sourceGc = sourceGc;
            _targetGc = targetGc;
        }

        private static Interfaces.ReplaceHt.IReplaceHtQdDe Replace => Alvorio.NetCore.Factory.Helpers.Singleton.SingletonHelper.GetSingle<Interfaces.ReplaceHt.IReplaceHtQdDe>();

        public void ReplaceDeForSameGc(ZaoJia_GC_Zhys from, ZaoJia_GC_Zhys to) => Replace.ReplaceDeForSameGc(_targetGc, from, to);

        public void ReplaceQd(ZaoJia_GC_Zhys from, ZaoJia_GC_Zhys to, bool isOnlyReplaceZj) => Replace.ReplaceQd(_sourceGc, from, _targetGc, to, isOnlyReplaceZj);
    }
}
