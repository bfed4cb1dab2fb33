using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using MonitoredUndo;
using Newtonsoft.Json;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon
{
    /// <summary>The settlement values of one project rcj in one unit project.</summary>
    public class RcjJsCommon : Interfaces.IJsshRcjSl
    {
        /// <summary>The unit uses the rcj (set by the calculation).</summary>
        public bool IsUse { get; set; }
        /// <summary>The rcj's information price (信息价) in the unit.</summary>
        public decimal Xxj { get; set; }
        /// <summary>The compare-audit state of the rcj in the unit.</summary>
        public EnumDbShState DbShState { get; set; }
        /// <summary>调差: the rcj's price difference is adjusted.</summary>
        public bool IsTc { get; set; }
        /// <summary>调差 was set by a rule, not by hand.</summary>
        public bool IsAutoTc { get; set; }
        /// <summary>取费 setting.</summary>
        public byte Qf { get; set; }
        /// <summary>风险幅度范围.</summary>
        public string Fxfdfw { get; set; }
        /// <summary>供货方式: 1 supplied by the owner (甲供).</summary>
        public byte Ghfs { get; set; }
        /// <summary>甲供数量 and whether it was set by hand.</summary>
        public decimal JgSl { get; set; }
        public bool IsBreakJgSl { get; set; }
        /// <summary>计取价 (tax excluded, tax included) and its price source.</summary>
        public decimal Jqj { get; set; }
        public decimal HsJqj { get; set; }
        public string JqjJgly { get; set; }
        public string Bz { get; set; }
        /// <summary>The unit's quantities (set by the calculation): all, in bill items, in measures, and those adjusted (调差); used in bill items / measures; the adjust mode (调整方式).</summary>
        public decimal Sl { get; set; }
        public decimal FbfxSl { get; set; }
        public decimal CsxmSl { get; set; }
        public decimal TcSl { get; set; }
        public decimal FbfxTcSl { get; set; }
        public decimal CsxmTcSl { get; set; }
        public bool IsFbfxUse { get; set; }
        public bool IsCsxmUse { get; set; }
        public byte Tzfs { get; set; }
        /// <summary>The rcj's weight (权重 B) in the unit's price adjustment by formula.</summary>
        public decimal Qz_B { get; set; }
        /// <summary>Period (分期) prices by period number, from 1.</summary>
        public Dictionary<int, RcjFqCommon> DicFqData { get; set; } = new Dictionary<int, RcjFqCommon>();

        /// <summary>
        /// Not serialized; GetRcjCommon sets it again on every lookup, so after loading it stays
        /// null until the values are fetched through GetRcjCommon.
        /// </summary>
        [JsonIgnore]
        public ZaoJia_Rcj CurRcj { get; set; }

        /// <summary>
        /// Not serialized; set together with CurRcj by GetRcjCommon and Init.
        /// </summary>
        [JsonIgnore]
        public XmRcjJsCommon CurXmRcjCommon { get; set; }

        /// <summary>Sets the supply mode; an owner-supplied rcj that is not 暂估 leaves 调差.</summary>
        public void SetGhfs(ZaoJia_Rcj rcj, byte ghfs)
        {
            Ghfs = ghfs;
            // Only supply mode 1 on an rcj that is not 暂估 clears 调差. Other modes leave IsTc and
            // IsAutoTc as they are, and switching back later does not restore them. rcj is read
            // only when ghfs is 1.
            if (ghfs == 1 && !rcj.IsZg)
            {
                IsTc = false;
                IsAutoTc = false;
            }
        }

        /// <summary>Same unit settings for merging rcj across units: the price (计取价, tax-included when asked), 调差 when asked, periods when asked.</summary>
        public bool IsEqual(RcjJsCommon other, bool isMatchJqj = true, bool isMatchTc = true, bool isMatchFq = true, bool isMatchHsJqj = false)
            => other != null && (!isMatchJqj || Jqj == other.Jqj) && (!isMatchHsJqj || HsJqj == other.HsJqj) && (!isMatchTc || IsTc == other.IsTc)
               && (!isMatchFq || DicFqData.Count == other.DicFqData.Count && DicFqData.All(p => other.DicFqData.TryGetValue(p.Key, out var o) && p.Value.IsEqual(o, isMatchHsJqj)));

        /// <summary>Same settlement price settings: 计取价 (and its tax-included form when asked), 调差, supply, fee and periods.</summary>
        public bool IsEquals(RcjJsCommon other, bool isMatchHsXxj = false)
            => Jqj == other.Jqj && (!isMatchHsXxj || HsJqj == other.HsJqj) && IsTc == other.IsTc && Ghfs == other.Ghfs
               && Qf == other.Qf && Fxfdfw == other.Fxfdfw && DicFqData.Count == other.DicFqData.Count
               && DicFqData.All(p => other.DicFqData.TryGetValue(p.Key, out var o) && p.Value.Jsj == o.Jsj && (!isMatchHsXxj || p.Value.HsJsj == o.HsJsj));

        /// <summary>Opens one undo step on the unit project for a batch of rcj edits; closing it recalculates the rcj when asked.</summary>
        public static IDisposable BeginEditRcjCommonWithUnReDo(ZaoJia_GcBase gc, string description, bool isRefresh = false,
            Action<IEnumerable<IChange>, object> RefreshViewUndoRedoCallBack = null, EnumUndoRedoView undoView = EnumUndoRedoView.UnitProjectRcjView)
            => new RcjEditScope(gc, new UndoBatch(gc, description, RefreshViewUndoRedoCallBack, undoView), isRefresh);

        /// <summary>
        /// Closes the undo batch and then recalculates the rcj of the unit. The recalculation runs
        /// only when isRefresh was set.
        /// </summary>
        private sealed class RcjEditScope : IDisposable
        {
            private readonly ZaoJia_GcBase _gc;
            private readonly UndoBatch _batch;
            private readonly bool _isRefresh;

            public RcjEditScope(ZaoJia_GcBase gc, UndoBatch batch, bool isRefresh)
            {
                _gc = gc; _batch = batch; _isRefresh = isRefresh;
            }

            public void Dispose()
            {
                _batch.Dispose();
                if (_isRefresh)
                {
                    // If the project has no calculator, no recalculation runs and no error is
                    // raised.
                    _gc.GetProject().Cal?.CalAll(_gc.GcGuid, EnumCal.RefreshRcj, false);
                }
            }
        }
    }

    /// <summary>The settlement price of one period (分期).</summary>
    public class RcjFqCommon : Interfaces.IJsshRcjSl
    {
        /// <summary>计算价 (tax excluded, tax included), its coefficient and price source.</summary>
        public decimal Jsj { get; set; }
        public decimal HsJsj { get; set; }
        public decimal JsjTzxs { get; set; }
        public string JsjJgly { get; set; }
        /// <summary>基准价 and 信息价 of the period.</summary>
        public decimal JbJ_F0 { get; set; }
        public decimal Xxj_Ft { get; set; }
        /// <summary>The period's quantities: all, in bill items, in measures, and those adjusted (调差).</summary>
        public decimal Sl { get; set; }
        public decimal FbfxSl { get; set; }
        public decimal CsxmSl { get; set; }
        public decimal TcSl { get; set; }
        public decimal FbfxTcSl { get; set; }
        public decimal CsxmTcSl { get; set; }
        /// <summary>Same period price (and its tax-included form when asked).</summary>
        public bool IsEqual(RcjFqCommon other, bool isMatchHsJsj) => other != null && Jsj == other.Jsj && (!isMatchHsJsj || HsJsj == other.HsJsj);

        /// <summary>The unit price difference (单位价差), its total (价差合计) and the rise (涨跌幅, %), set by the price adjustment.</summary>
        public decimal Dwjc { get; set; }
        public decimal JcHj { get; set; }
        public decimal Zdf { get; set; }
        /// <summary>The risk range (风险幅度, %) the period's difference was worked with.</summary>
        public decimal Fd { get; set; }
    }

    /// <summary>The settlement values of one project rcj, per unit project GId.</summary>
    public class XmRcjJsCommon
    {
        /// <summary>
        /// Keyed by unit project GId, with one entry per unit. This dictionary is serialized,
        /// unlike the back-references.
        /// </summary>
        public Dictionary<string, RcjJsCommon> DwgcRcjDictionary { get; set; } = new Dictionary<string, RcjJsCommon>();

        [JsonIgnore]
        public IXmRcjExpand CurRcjExpand { get; set; }

        [JsonIgnore]
        public ZaoJia_Rcj CurRcj { get; set; }

        /// <summary>The unit's quantity of the rcj; the units that use it.</summary>
        public decimal GetSl(ZaoJia_GcBase gc) => DwgcRcjDictionary.TryGetValue(gc.GId, out RcjJsCommon common) ? common.Sl : 0m;

        /// <summary>
        /// Each read builds a new list, so changing it does not change the dictionary.
        /// </summary>
        [JsonIgnore]
        public List<string> LstGid => DwgcRcjDictionary.Keys.ToList();

        /// <summary>No unit has values.</summary>
        public bool CheckIsEmptyData() => DwgcRcjDictionary.Count == 0;

        /// <summary>Drops the values of a unit.</summary>
        public void ClearDwgcData(ZaoJia_GcBase gc) => DwgcRcjDictionary.Remove(gc.GId);

        /// <summary>The values of the unit project, made from the rcj's prices when it has none.</summary>
        public RcjJsCommon GetRcjCommon(ZaoJia_GcBase gc, bool isSs = false)
        {
            // The first lookup for a unit creates and stores its entry. After that,
            // CheckIsEmptyData is false and LstGid holds the unit, even if nothing else was set.
            if (!DwgcRcjDictionary.TryGetValue(gc.GId, out RcjJsCommon common))
            {
                DwgcRcjDictionary[gc.GId] = common = CreateDwgcRcjJsCommon(gc);
            }
            // Rewritten on every call because the references are not serialized and would be null
            // after loading.
            common.CurRcj = CurRcj;
            common.CurXmRcjCommon = this;
            return common;
        }

        /// <summary>New unit values: 计取价 and the first period's price from the rcj's price.</summary>
        public virtual RcjJsCommon CreateDwgcRcjJsCommon(ZaoJia_GcBase gc) => Init(new RcjJsCommon(), gc);

        /// <summary>
        /// CurRcj must be set. Jqj comes from Xxj, HsJqj from HsXxj, and only period 1 is created.
        /// </summary>
        protected RcjJsCommon Init(RcjJsCommon common, ZaoJia_GcBase gc)
        {
            common.CurRcj = CurRcj;
            common.CurXmRcjCommon = this;
            common.Jqj = CurRcj.Xxj;
            common.HsJqj = CurRcj.HsXxj;
            common.JqjJgly = CurRcj.Jgly;
            // Period numbers start at 1, so a new unit has exactly one period.
            common.DicFqData[1] = Extension.RcjJsshExtension.InitFqDataByRcj(gc, CurRcj);
            return common;
        }
    }

    /// <summary>Where a project rcj keeps its settlement values ("Js").</summary>
    public class RcjJsExpand : ExpandBase.AbsJsshRcjExpand<XmRcjJsCommon>
    {
        /// <summary>The settlement values of the rcj set by SetBaseData.</summary>
        public XmRcjJsCommon GetJsCommon() => Extension.RcjJsshExtension.GetJsCommon(CurRcj);

        /// <summary>The settlement values become the audited values.</summary>
        public void ShDataSetJs(ZaoJia_GcBase gc, ZaoJia_Rcj rcj)
        {
            // Replaces any existing "Js" entry with one built from the rcj's "Sh" values.
            DataDictionary["Js"] = Alvorio.ZaoJia.NetCore.Model.EntityHelper.DeepCopyWithSerialize<XmRcjJsCommon>(rcj.GetShExpand().GetCommon("Sh"));
        }
    }
}
