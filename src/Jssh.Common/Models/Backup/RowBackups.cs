using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Backup
{
    /// <summary>The keys of a bill row's backups: the submitted fields (Ss) and the submitted contract fields (SsHt).</summary>
    public class JsshZhysBackupData
    {
        public object Ss { get; set; }
        public object SsHt { get; set; }
    }

    /// <summary>Copies of a project node's own fields.</summary>
    public class JsshGcBackup : JsshBackupBase { }

    /// <summary>Copies of a bill item, quota or measure's own fields.</summary>
    public class JsshZhysBackup : JsshBackupBase { }

    /// <summary>Copies of a other-items row's own fields.</summary>
    public class JsshQtxmBackup : JsshBackupBase { }

    /// <summary>Copies of a provisional-sum row's own fields.</summary>
    public class JsshZljeBackup : JsshBackupBase { }

    /// <summary>Copies of a specialist provisional-estimate row's own fields.</summary>
    public class JsshZygczgjBackup : JsshBackupBase { }

    /// <summary>Copies of a day-work row's own fields.</summary>
    public class JsshJrgBackup : JsshBackupBase { }

    /// <summary>Copies of a service-fee row's own fields.</summary>
    public class JsshZcbfwfBackup : JsshBackupBase { }

    /// <summary>Copies of a claim/site-visa row's own fields.</summary>
    public class JsshSpxcqzBackup : JsshBackupBase { }

    /// <summary>Copies of a unit-summary row's own fields.</summary>
    public class JsshDwhzBackup : JsshBackupBase { }

    /// <summary>Copies of a quota composition's own fields.</summary>
    public class JsshDezcBackup : JsshBackupBase { }
}
