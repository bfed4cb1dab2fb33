using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsExpand;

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

        /// <summary>Adds the unit summary's price-difference line (人材机价差), summing the price-difference fee lines.</summary>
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
        }

        /// <summary>The Xmlb of the unit summary's price-difference line.</summary>
        public const string JcXmlb = "JC";

        /// <summary>A fee-rate line from a configuration, at 100%.</summary>
        public virtual ZaoJia_GC_Qfbl CreateQfblb(QfblConfig config, ZaoJia_GcBase gc)
            => new ZaoJia_GC_Qfbl { FyBh = config.FyBh, Mc = config.FyMc, Bl = 100 };
    }
}

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers
{
    /// <summary>The unit-project work of a settlement→audit conversion: the same rows are left out.</summary>
    public class DwgcDataJsToShHelpers : DwgcDataYsToJsHelpers { }

    /// <summary>The unit-project work of a budget→audit conversion: the same rows are left out.</summary>
    public class DwgcDataYsToShHelpers : DwgcDataYsToJsHelpers { }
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
