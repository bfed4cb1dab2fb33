using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.Expand;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand.Options
{
    /// <summary>What an audit project records of its conversions.</summary>
    public class ShProjectOptions : IExpandModelInfo
    {
        /// <summary>Audit rounds (多级审核): one for a first audit.</summary>
        public SaveAsDjShOptions SaveAsDjSh { get; set; } = new SaveAsDjShOptions();

        public EnumShProjectState State { get; set; }
    }

    public class SaveAsDjShOptions
    {
        /// <summary>The number of audit rounds so far.</summary>
        public int Count { get; set; } = 1;
    }
}
