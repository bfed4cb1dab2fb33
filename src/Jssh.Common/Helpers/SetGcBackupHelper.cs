/*
 * For one data type of a unit project, the helper gathers that type's rows and passes a save,
 * copy, cut or clear for a key on to each row's own backup object. That object is stored in the
 * row's ExpandModel under BackupKey. All four operations share Rows and Backup, and each call
 * reads the rows again from the unit. Only rows of type T take part.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.Expand;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.Backup;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers
{
    /// <summary>Backs up, copies, moves or clears the own fields of every row of one table of a unit project.</summary>
    public class SetGcBackupHelper<T> : IGcSaveBackup, IGcCopyBackup, IGcClearBackup where T : IExpandModel
    {
        public SetGcBackupHelper(EpDataType dataType, string backupKey)
        {
            DataType = dataType;
            BackupKey = backupKey;
        }

        public EpDataType DataType { get; }

        /// <summary>The expand key of the rows' backup (JsshZhysBackup, …).</summary>
        public string BackupKey { get; }

        protected virtual IEnumerable<T> Rows(ZaoJia_GcBase gc)
        {
            IEnumerable data = gc.GcData(DataType);
            // Keyed data is flattened: each dictionary value must itself be an IEnumerable, or
            // Cast throws. For example, a dictionary holding lists of 3 and 2 rows yields 5
            // objects. Data that is not a dictionary is enumerated directly.
            var rows = data is IDictionary dictionary ? dictionary.Values.Cast<IEnumerable>().SelectMany(l => l.Cast<object>()) : data.Cast<object>();
            // OfType drops objects of other types and nulls. ToList fixes the set of rows before
            // any backup call runs.
            return rows.OfType<T>().ToList();
        }

        /// <summary>
        /// A value under BackupKey that is not a JsshBackupBase makes this cast throw. A null value
        /// there makes the caller's next member call fail.
        /// </summary>
        protected JsshBackupBase Backup(T row) => (JsshBackupBase)row.ExpandModel[BackupKey];

        public virtual void SaveGcBackup(ZaoJia_GcBase gc, string key)
        {
            // The row itself is passed as the instance whose values are kept under key.
            foreach (T row in Rows(gc)) Backup(row).SetBackup(gc, key, row);
        }

        public virtual void CopyGcBackup(ZaoJia_GcBase gc, string fromKey, string toKey)
        {
            foreach (T row in Rows(gc)) Backup(row).CopyBackup(fromKey, toKey);
        }

        public virtual void CutGcBackup(ZaoJia_GcBase gc, string fromKey, string toKey)
        {
            foreach (T row in Rows(gc)) Backup(row).CutBackup(fromKey, toKey);
        }

        public virtual void ClearGcBackup(ZaoJia_GcBase gc, string key)
        {
            foreach (T row in Rows(gc)) Backup(row).ClearBackup(key);
        }
    }
}
