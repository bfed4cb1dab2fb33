using System.Collections.Generic;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.Expand;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Backup
{
    /// <summary>Copies of a project rcj's values kept by the conversions, by backup key.</summary>
    public class JsshRcjBackup : IExpandModelInfo
    {
        public Dictionary<string, object> DataDictionary { get; set; } = new Dictionary<string, object>();
    }
}
