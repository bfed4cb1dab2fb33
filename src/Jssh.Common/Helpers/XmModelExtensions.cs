using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand.Options;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers
{
    /// <summary>The module's data kept on the project node.</summary>
    public static class XmModelExtensions
    {
        public const string ShProjectOptionsKey = "ShProjectOptions";

        /// <summary>The audit project's options, created on first use.</summary>
        public static ShProjectOptions GetShProjectOptions(this ZaoJia_Project project)
        {
            if (!(project.ExpandModel.TryGetValue(ShProjectOptionsKey, out var value) && value is ShProjectOptions options))
            {
                project.ExpandModel[ShProjectOptionsKey] = options = new ShProjectOptions();
            }
            return options;
        }
    }
}
