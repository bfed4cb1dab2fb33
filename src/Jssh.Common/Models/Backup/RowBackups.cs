using System.Collections.Generic;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Backup
{
    /// <summary>Copies of a ZaoJia_GC_Zhys's own fields, by key ("Ht" contract, "Ss" submitted, …).</summary>
    public class JsshZhysBackup : JsshBackupBase<JsshZhysBackupData> { }

    /// <summary>One kept copy of a ZaoJia_GC_Zhys's own fields.</summary>
    public class JsshZhysBackupData : ZaoJia_GC_Zhys, IBackupData
    {
        public void SetData(ZaoJia_GcBase gc, object row) => JsshBackupBase.CopyFieldsInto(row, this);

        /// <summary>The row's quantity formula lines and pricing-program lines as they were.</summary>
        public List<ZaoJia_GC_Gcljss> GclJssList { get; set; }
        public List<ZaoJia_GC_JjcxMx> JjcxList { get; set; }
    }

    /// <summary>Copies of a ZaoJia_GC_Qtxm's own fields, by key ("Ht" contract, "Ss" submitted, …).</summary>
    public class JsshQtxmBackup : JsshBackupBase<JsshQtxmBackupData> { }

    /// <summary>One kept copy of a ZaoJia_GC_Qtxm's own fields.</summary>
    public class JsshQtxmBackupData : ZaoJia_GC_Qtxm, IBackupData
    {
        public void SetData(ZaoJia_GcBase gc, object row) => JsshBackupBase.CopyFieldsInto(row, this);
    }

    /// <summary>Copies of a ZaoJia_GC_Zlje's own fields, by key ("Ht" contract, "Ss" submitted, …).</summary>
    public class JsshZljeBackup : JsshBackupBase<JsshZljeBackupData> { }

    /// <summary>One kept copy of a ZaoJia_GC_Zlje's own fields.</summary>
    public class JsshZljeBackupData : ZaoJia_GC_Zlje, IBackupData
    {
        public void SetData(ZaoJia_GcBase gc, object row) => JsshBackupBase.CopyFieldsInto(row, this);
    }

    /// <summary>Copies of a ZaoJia_GC_Zygczg's own fields, by key ("Ht" contract, "Ss" submitted, …).</summary>
    public class JsshZygczgjBackup : JsshBackupBase<JsshZygczgjBackupData> { }

    /// <summary>One kept copy of a ZaoJia_GC_Zygczg's own fields.</summary>
    public class JsshZygczgjBackupData : ZaoJia_GC_Zygczg, IBackupData
    {
        public void SetData(ZaoJia_GcBase gc, object row) => JsshBackupBase.CopyFieldsInto(row, this);
    }

    /// <summary>Copies of a ZaoJia_GC_Jrg's own fields, by key ("Ht" contract, "Ss" submitted, …).</summary>
    public class JsshJrgBackup : JsshBackupBase<JsshJrgBackupData> { }

    /// <summary>One kept copy of a ZaoJia_GC_Jrg's own fields.</summary>
    public class JsshJrgBackupData : ZaoJia_GC_Jrg, IBackupData
    {
        public void SetData(ZaoJia_GcBase gc, object row) => JsshBackupBase.CopyFieldsInto(row, this);
    }

    /// <summary>Copies of a ZaoJia_GC_Zcbfwf's own fields, by key ("Ht" contract, "Ss" submitted, …).</summary>
    public class JsshZcbfwfBackup : JsshBackupBase<JsshZcbfwfBackupData> { }

    /// <summary>One kept copy of a ZaoJia_GC_Zcbfwf's own fields.</summary>
    public class JsshZcbfwfBackupData : ZaoJia_GC_Zcbfwf, IBackupData
    {
        public void SetData(ZaoJia_GcBase gc, object row) => JsshBackupBase.CopyFieldsInto(row, this);
    }

    /// <summary>Copies of a ZaoJia_GC_Spxcqz's own fields, by key ("Ht" contract, "Ss" submitted, …).</summary>
    public class JsshSpxcqzBackup : JsshBackupBase<JsshSpxcqzBackupData> { }

    /// <summary>One kept copy of a ZaoJia_GC_Spxcqz's own fields.</summary>
    public class JsshSpxcqzBackupData : ZaoJia_GC_Spxcqz, IBackupData
    {
        public void SetData(ZaoJia_GcBase gc, object row) => JsshBackupBase.CopyFieldsInto(row, this);
    }

    /// <summary>Copies of a ZaoJia_GC_Dwhz's own fields, by key ("Ht" contract, "Ss" submitted, …).</summary>
    public class JsshDwhzBackup : JsshBackupBase<JsshDwhzBackupData> { }

    /// <summary>One kept copy of a ZaoJia_GC_Dwhz's own fields.</summary>
    public class JsshDwhzBackupData : ZaoJia_GC_Dwhz, IBackupData
    {
        public void SetData(ZaoJia_GcBase gc, object row) => JsshBackupBase.CopyFieldsInto(row, this);
    }

    /// <summary>Copies of a ZaoJia_GC_Dezc's own fields, by key ("Ht" contract, "Ss" submitted, …).</summary>
    public class JsshDezcBackup : JsshBackupBase<JsshDezcBackupData> { }

    /// <summary>One kept copy of a ZaoJia_GC_Dezc's own fields.</summary>
    public class JsshDezcBackupData : ZaoJia_GC_Dezc, IBackupData
    {
        /// <summary>The composition's content (含量) when it was kept.</summary>
        public decimal Hl { get; set; }

        public void SetData(ZaoJia_GcBase gc, object row) => JsshBackupBase.CopyFieldsInto(row, this);
    }

    /// <summary>Copies of a ZaoJia_GcBase's own fields, by key ("Ht" contract, "Ss" submitted, …).</summary>
    public class JsshGcBackup : JsshBackupBase<JsshGcBackupData> { }

    /// <summary>One kept copy of a ZaoJia_GcBase's own fields.</summary>
    public class JsshGcBackupData : ZaoJia_GcBase, IBackupData
    {
        public void SetData(ZaoJia_GcBase gc, object row) => JsshBackupBase.CopyFieldsInto(row, this);
    }

    /// <summary>Copies of a ZaoJia_Rcj's own fields, by key ("Ht" contract, "Ss" submitted, …).</summary>
    public class JsshRcjBackup : JsshBackupBase<JsshRcjBackupData> { }

    /// <summary>One kept copy of a ZaoJia_Rcj's own fields.</summary>
    public class JsshRcjBackupData : ZaoJia_Rcj, IBackupData
    {
        public void SetData(ZaoJia_GcBase gc, object row) => JsshBackupBase.CopyFieldsInto(row, this);

        /// <summary>The copy follows a unit that got a new GId: its references and quantities by unit.</summary>
        public void UpdateGid(string oldGid, string newGid)
        {
            if (LstRefGId != null && LstRefGId.Remove(oldGid)) LstRefGId.Add(newGid);
            if (DicRefSl != null && DicRefSl.Remove(oldGid, out decimal sl)) DicRefSl[newGid] = sl;
        }
    }
}
