using System;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.EditParams
{
    /// <summary>One rcj field edit: the values object edited, the property, its old and new value, the periods ("1", "2-3").</summary>
    public class RcjEditParams
    {
        public object Obj { get; set; }
        public object OldValue { get; set; }
        public object NewValue { get; set; }
        public string PropName { get; set; }
        public string RcjQs { get; set; }
        public ZaoJia_Rcj SourceRcj { get; set; }
        /// <summary>Done instead of the plain property set, where the edit allows it.</summary>
        public Action<object> EditAction { get; set; }
    }
}
