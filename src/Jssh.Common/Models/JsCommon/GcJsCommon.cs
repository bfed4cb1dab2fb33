using System.Collections.Generic;
using System.Linq;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using System.Reflection;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon
{
    /// <summary>The settlement (or audited, submitted) totals of a project node.</summary>
    public class GcJsCommon
    {
        /// <summary>工程造价: the node's total.</summary>
        public decimal Zzj { get; set; }
        /// <summary>The area (面积) kept for indicators.</summary>
        public decimal MemoryXmmj { get; set; }
        /// <summary>The totals without, and those of, the rcj price adjustments.</summary>
        public GcJeWithoutRcjTz JeWithoutRcjTz { get; set; } = new GcJeWithoutRcjTz();
        public GcJeWithRcj JeWithRcj { get; set; } = new GcJeWithRcj();

        /// <summary>安全文明施工费 of the node.</summary>
        public decimal Aqwmsgf { get; set; }

        /// <summary>The totals of a parent node: the sums of its children's (their audited, or with isSs their submitted, totals).</summary>
        public void SumChildren(IEnumerable<ZaoJia_GcBase> children, bool isSs = false)
        {
            ClearAll();
            foreach (ZaoJia_GcBase child in children)
            {
                GcJsCommon common = child.IsJs() ? child.GetJsCommon() : isSs ? child.GetSsCommon() : child.GetShCommon();
                Zzj += common.Zzj;
                Aqwmsgf += common.Aqwmsgf;
                JeWithoutRcjTz.SumChildren(common.JeWithoutRcjTz);
                JeWithRcj.SumChildren(common.JeWithRcj);
            }
        }

        /// <summary>Zeroes the totals.</summary>
        public void ClearAll()
        {
            Zzj = 0;
            Aqwmsgf = 0;
            JeWithoutRcjTz.Clear();
            JeWithRcj.Clear();
        }

        /// <summary>No totals at all.</summary>
        public bool CheckIsEmptyData() => Zzj == 0 && JeWithoutRcjTz.IsEmpty() && JeWithRcj.IsEmpty();
    }

    /// <summary>Money fields that add up over a tree.</summary>
    public abstract class GcJeBase
    {
        private decimal[] Values() => GetType().GetProperties().Where(p => p.PropertyType == typeof(decimal)).Select(p => (decimal)p.GetValue(this)).ToArray();

        public void Clear()
        {
            foreach (PropertyInfo p in GetType().GetProperties().Where(p => p.PropertyType == typeof(decimal))) p.SetValue(this, 0m);
        }

        public bool IsEmpty() => Values().All(v => v == 0);

        /// <summary>Adds a child's fields to these.</summary>
        public void SumChildren(GcJeBase child)
        {
            if (child == null) return;
            foreach (PropertyInfo p in GetType().GetProperties().Where(p => p.PropertyType == typeof(decimal)))
            {
                p.SetValue(this, (decimal)p.GetValue(this) + (decimal)p.GetValue(child));
            }
        }
    }

    public class GcJeWithoutRcjTz : GcJeBase
    {
        public decimal FbfxHj { get; set; }
        public decimal CsxmHj { get; set; }
        public decimal QtxmHj { get; set; }
        public decimal GfHj { get; set; }
        public decimal SjHj { get; set; }
        public decimal Hj { get; set; }
    }

    public class GcJeWithRcj : GcJeBase
    {
        public decimal Hj { get; set; }
        public decimal JcGf { get; set; }
        public decimal JcSj { get; set; }
        public decimal RgTc { get; set; }
        public decimal ClTc { get; set; }
        public decimal ZgClTc { get; set; }
        public decimal JxTc { get; set; }
    }
}

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon
{
    /// <summary>The audited (or submitted) totals of a project node, and the submitted node it was compared with.</summary>
    public class GcShCommon : JsCommon.GcJsCommon
    {
        public string SsGcGId { get; set; }
    }
}
