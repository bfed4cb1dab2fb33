using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.Expand;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand.Options
{
    /// <summary>What an audit project records of its conversions.</summary>
    public class ShProjectOptions : IExpandModelInfo
    {
        /// <summary>Audit rounds (多级审核): one for a first audit.</summary>
        public SaveAsDjShOptions SaveAsDjSh { get; set; } = new SaveAsDjShOptions();

        public EnumShProjectState State { get; set; }

        /// <summary>Options of saving the submitted copy as a settlement.</summary>
        public SsSaveAsJsOptions SsSaveAsJs { get; set; } = new SsSaveAsJsOptions();
    }

    public class SaveAsDjShOptions
    {
        /// <summary>The number of audit rounds so far.</summary>
        public int Count { get; set; } = 1;

        /// <summary>One more audit round saved.</summary>
        public void SaveAsRecordCount() => Count++;
    }

    public class SsSaveAsJsOptions
    {
        /// <summary>Drop the basis files (依据文件) from the saved copy.</summary>
        public bool IsClearYjwj { get; set; }
    }

    public static class DjShKeyExtension
    {
        /// <summary>The copy key of an audit round's audited values: "Js1" for the first round, "Js2", ….</summary>
        public static string GetDjShKey(this int count) => "Js" + count;
    }
}
