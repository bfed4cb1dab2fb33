using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsExpand;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand.Options;
using Alvorio.ZaoJia.NetCore.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers
{
    /// <summary>The unit-project work of a budget→settlement conversion.</summary>
    public class DwgcDataYsToJsHelpers : IjsshRemoveData
    {
        /// <summary>Drops the deleted (IsDel) bill, quota and measure rows and their compositions.</summary>
        public virtual void ZhysRemoveJsshData(ZaoJia_GcBase gc)
        {
            var dezcDic = gc.GetDezcDic();
            foreach (EpDataType type in new[] { EpDataType.ZaoJia_GC_Zhys, EpDataType.ZaoJia_GC_Csxm })
            {
                var rows = (IList<ZaoJia_GC_Zhys>)gc.GcData(type);
                foreach (ZaoJia_GC_Zhys zhys in rows.Where(o => o.IsDel).ToList())
                {
                    dezcDic.Remove(zhys.Id);
                    rows.Remove(zhys);
                }
            }
        }

        /// <summary>A composition's settlement values start as its budget values.</summary>
        public virtual void SetData(ZaoJia_GcBase gc, ZaoJia_GC_Dezc dezc, DezcJsExpand expand) => expand.SetYsData(gc, dezc);

        /// <summary>A row's settlement values start as its budget values.</summary>
        public virtual void SetData(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, ZhysJsExpand expand) => expand.SetYsData(gc, zhys);

        /// <summary>Adds the unit summary's price-difference line (人材机价差), summing the price-difference fee lines: a price-adjustment
        /// row (IsTc) of the unit's values, its settlement values or, on an audit, its audited values.</summary>
        public virtual void DwhzAddJsshData(ZaoJia_GcBase gc)
        {
            var rows = (IList<ZaoJia_GC_Dwhz>)gc.GcData(EpDataType.ZaoJia_GC_Dwhz);
            if (rows.Any(o => o.Xmlb == JcXmlb)) return;
            var dwhz = new ZaoJia_GC_Dwhz
            {
                Id = rows.Select(o => o.Id).DefaultIfEmpty().Max() + 1,
                Xmlb = JcXmlb,
                Mc = "人材机价差",
                Jsgs = string.Join("+", GcModelExtensions.AddRcjBlConfgs.Select(o => o.FyMc)),
                Fl = 100,
            };
            rows.Add(dwhz);
            dwhz.GetJsExpand().SetYsData(gc, dwhz);
            dwhz.GetJsCommon().IsTc = true;
            if (!gc.IsJs()) dwhz.GetShExpand().SetJsData(gc, dwhz, JsDataToShOptions.ShOnly);
        }

        /// <summary>The Xmlb of the unit summary's price-difference line.</summary>
        public const string JcXmlb = "JC";

        /// <summary>A fee-rate line from a configuration, at 100%.</summary>
        public virtual ZaoJia_GC_Qfbl CreateQfblb(QfblConfig config, ZaoJia_GcBase gc)
            => new ZaoJia_GC_Qfbl { FyBh = config.FyBh, FyMc = config.FyMc, Bl = 100 };
    }
}

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers
{
    /// <summary>The unit-project work of a settlement→audit conversion: the same rows are left out.</summary>
    public class DwgcDataJsToShHelpers : DwgcDataYsToJsHelpers { }

    /// <summary>The unit-project work of a budget→audit conversion: the same rows are left out;
    /// a row brought in from a contract (budget) gets its values as settlement and then as submitted and/or audited values.</summary>
    public class DwgcDataYsToShHelpers : DwgcDataYsToJsHelpers
    {
        private static void SetData<T>(ZaoJia_GcBase gc, T model, IJsshSetYsData<T> js, IJsshSetJsData<T> sh, JsDataToShOptions options)
        {
            js.SetYsData(gc, model);
            sh.SetJsData(gc, model, options);
            // audited values without submitted ones: the row stands unmatched until a compare finds its submitted row
            if (!options.IsSs && sh is Interfaces.DbSh.IDbShState state) state.SetCurrentDbShState(Models.EnumDbShState.Redundant);
        }

        public virtual void SetData(ZaoJia_GcBase gc, ZaoJia_GC_Zhys model, JsDataToShOptions options) => SetData(gc, model, model.GetJsExpand(), model.GetShExpand(), options);
        public virtual void SetData(ZaoJia_GcBase gc, ZaoJia_GC_Dezc model, JsDataToShOptions options) => SetData(gc, model, model.GetJsExpand(), model.GetShExpand(), options);
        public virtual void SetData(ZaoJia_GcBase gc, ZaoJia_GC_Dwhz model, JsDataToShOptions options) => SetData(gc, model, model.GetJsExpand(), model.GetShExpand(), options);
        public virtual void SetData(ZaoJia_GcBase gc, ZaoJia_GC_Qtxm model, JsDataToShOptions options) => SetData(gc, model, model.GetJsExpand(), model.GetShExpand(), options);
        public virtual void SetData(ZaoJia_GcBase gc, ZaoJia_GC_Zlje model, JsDataToShOptions options) => SetData(gc, model, model.GetJsExpand(), model.GetShExpand(), options);
        public virtual void SetData(ZaoJia_GcBase gc, ZaoJia_GC_Zygczg model, JsDataToShOptions options) => SetData(gc, model, model.GetJsExpand(), model.GetShExpand(), options);
        public virtual void SetData(ZaoJia_GcBase gc, ZaoJia_GC_Jrg model, JsDataToShOptions options) => SetData(gc, model, model.GetJsExpand(), model.GetShExpand(), options);
        public virtual void SetData(ZaoJia_GcBase gc, ZaoJia_GC_Zcbfwf model, JsDataToShOptions options) => SetData(gc, model, model.GetJsExpand(), model.GetShExpand(), options);
        public virtual void SetData(ZaoJia_GcBase gc, ZaoJia_GC_Spxcqz model, JsDataToShOptions options) => SetData(gc, model, model.GetJsExpand(), model.GetShExpand(), options);

        /// <summary>The rcj's unit values start over from its prices.</summary>
        public virtual void SetData(ZaoJia_GcBase gc, ZaoJia_Rcj rcj, JsDataToShOptions options)
        {
            if (options.IsSs) { rcj.GetSsCommon().ClearDwgcData(gc); rcj.GetSsCommon().GetRcjCommon(gc, true); }
            if (options.IsSh) { rcj.GetShCommon().ClearDwgcData(gc); rcj.GetShCommon().GetRcjCommon(gc, false); }
        }

        private static void CopyData<T, TCommon>(T from, Action<T> setData, T to, Func<T, AbsJsshExpandBase<TCommon>> getShExpand, JsDataToShOptions options)
            where TCommon : class, new()
        {
            var copy = EntityHelper.DeepCopyWithSerialize(from);
            setData(copy);
            foreach (string key in new[] { options.IsSs ? "Ss" : null, options.IsSh ? "Sh" : null })
                if (key != null) getShExpand(to).CopyDataFromKey(getShExpand(copy), key);
        }

        /// <summary>The target row's submitted and/or audited values become the source (contract) row's values; the source row is left as it is.</summary>
        public virtual void CopyData(ZaoJia_GcBase fromGc, ZaoJia_GC_Zhys from, ZaoJia_GcBase toGc, ZaoJia_GC_Zhys to, JsDataToShOptions options)
            => CopyData(from, o => SetData(fromGc, o, options), to, o => o.GetShExpand(), options);

        /// <inheritdoc cref="CopyData(ZaoJia_GcBase, ZaoJia_GC_Zhys, ZaoJia_GcBase, ZaoJia_GC_Zhys, JsDataToShOptions)"/>
        public virtual void CopyData(ZaoJia_GcBase fromGc, ZaoJia_GC_Dwhz from, ZaoJia_GcBase toGc, ZaoJia_GC_Dwhz to, JsDataToShOptions options)
            => CopyData(from, o => SetData(fromGc, o, options), to, o => o.GetShExpand(), options);

        /// <inheritdoc cref="CopyData(ZaoJia_GcBase, ZaoJia_GC_Zhys, ZaoJia_GcBase, ZaoJia_GC_Zhys, JsDataToShOptions)"/>
        public virtual void CopyData(ZaoJia_GcBase fromGc, ZaoJia_GC_Qtxm from, ZaoJia_GcBase toGc, ZaoJia_GC_Qtxm to, JsDataToShOptions options)
            => CopyData(from, o => SetData(fromGc, o, options), to, o => o.GetShExpand(), options);

        /// <summary>A bill item's audited values from the contract's bill item.</summary>
        public virtual void CopyQdData(ZaoJia_GcBase fromGc, ZaoJia_GC_Zhys from, ZaoJia_GcBase toGc, ZaoJia_GC_Zhys to, JsDataToShOptions options)
            => CopyData(fromGc, from, toGc, to, options);

        /// <summary>The target row takes the source row's own (budget) fields, keeping its place in the tree.</summary>
        public virtual void CopyYsData(ZaoJia_GC_Zhys from, ZaoJia_GC_Zhys to)
        {
            var (id, parentId, cch) = (to.Id, to.ParentId, to.Cch);
            JsshBackupBase.CopyFieldsInto(from, to);
            (to.Id, to.ParentId, to.Cch) = (id, parentId, cch);
        }
    }
}

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.Import
{
    /// <summary>The import variant: an imported settlement keeps the settlement values it brings, else starts from the budget.</summary>
    public class DwgcDataYsToJsImportHelpers : DwgcDataYsToJsHelpers
    {
        public override void SetData(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, ZhysJsExpand expand)
        {
            if (!expand.DataDictionary.ContainsKey("Js")) base.SetData(gc, zhys, expand);
        }
    }
}
