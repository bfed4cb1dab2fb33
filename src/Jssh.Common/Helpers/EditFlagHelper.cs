namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers
{
    /// <summary>Edit flags and change notes (增减说明) of audited rows.</summary>
    public class EditFlagHelper
    {
        /// <summary>The first line of a change note: the part the unit project wrote itself.</summary>
        public virtual string GetFirstContent(string zjsm) => (zjsm ?? "").Split('\n')[0];
    }
}
