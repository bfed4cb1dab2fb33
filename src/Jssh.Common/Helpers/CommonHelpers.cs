using System.IO;
using Alvorio.NetCore.Factory.Helpers;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers
{
    /// <summary>Helpers shared by the module's services.</summary>
    public class CommonHelpers
    {
        /// <summary>The module's quota-data configuration file (fee columns and the like).</summary>
        public virtual string GetJsshDedataConfigPath() => Path.Combine(DirHelper.DataDir, "Config", "JsshDedata.xml");
    }
}
