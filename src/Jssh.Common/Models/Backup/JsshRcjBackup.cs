using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Backup
{
    /// <summary>Copies of a project rcj's values kept by the conversions, by backup key.</summary>
    public class JsshRcjBackup : JsshBackupBase { }
}
