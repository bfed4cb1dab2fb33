using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.Expand;
using Alvorio.ZaoJia.NetCore.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.Backup;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase
{
    /// <summary>A row's module values, kept by copy key: "Js" settlement, "Sh" audited, "Ss" submitted, "Ht" contract, and the audit rounds.</summary>
    public abstract class AbsJsshExpandBase<TCommon> : IExpandModelInfo, IJsshBackupCommonData, IJsshExpandData, IDbShState
        where TCommon : class, new()
    {
        /// <summary>
        /// Keyed by module copy key. Values are the callers' instances unless they were stored
        /// through SetCommon.
        /// </summary>
        public Dictionary<string, TCommon> DataDictionary { get; set; } = new Dictionary<string, TCommon>();

        /// <summary>The compare-audit state of the row.</summary>
        public EnumDbShState DbShState { get; set; }

        /// <summary>The copy under a key, made empty on first use.</summary>
        public TCommon GetCommon(string key)
        {
            // A miss stores an empty value, so reading a key adds it.
            if (!DataDictionary.TryGetValue(key, out TCommon common))
            {
                DataDictionary[key] = common = new TCommon();
            }
            return common;
        }

        /// <summary>Puts a copy of <paramref name="common"/> under a key.</summary>
        public void SetCommon(string key, TCommon common) => DataDictionary[key] = EntityHelper.DeepCopyWithSerialize(common);

        public void BackupCommonData(string fromKey, string toKey)
        {
            // A missing fromKey leaves toKey as it was.
            if (DataDictionary.TryGetValue(fromKey, out TCommon common)) SetCommon(toKey, common);
        }

        public void ClearData(string key) => DataDictionary.Remove(key);

        /// <summary>
        /// Stores the instance itself, not a copy, so later changes to it show here.
        /// </summary>
        public void AddData(string key, TCommon common) => DataDictionary[key] = common;

        /// <summary>Takes a copy of another row's values under a key (none when it has none).</summary>
        public void CopyDataFromKey(AbsJsshExpandBase<TCommon> other, string key)
        {
            // A key the other row lacks is removed, so this row mirrors it.
            if (other.DataDictionary.TryGetValue(key, out TCommon common)) SetCommon(key, common);
            else DataDictionary.Remove(key);
        }

        public EnumDbShState GetCurrentDbShState() => DbShState;

        public void SetCurrentDbShState(EnumDbShState state) => DbShState = state;
    }

    /// <summary>Copies of a row's own (budget) fields, kept by key.</summary>
    public abstract class JsshBackupBase : IExpandModelInfo, ISetBackup, ICopyBackup, IClearBackup
    {
        public BackupDictionary DataDictionary { get; set; } = new BackupDictionary();

        public void SetBackup(ZaoJia_GcBase gc, string key, object instance) => DataDictionary[key] = CreateData(gc, instance);

        /// <summary>The kept copy of a row's fields.</summary>
        protected virtual object CreateData(ZaoJia_GcBase gc, object instance) => CopyFields(instance);

        public void CopyBackup(string fromKey, string toKey)
        {
            // The source entry stays. A missing fromKey leaves toKey as it was.
            if (DataDictionary.TryGetValue(fromKey, out object data)) DataDictionary[toKey] = CopyData(data);
        }

        public void CutBackup(string fromKey, string toKey)
        {
            // Moves the same object without copying it.
            if (DataDictionary.Remove(fromKey, out object data)) DataDictionary[toKey] = data;
        }

        public void ClearBackup(string key) => DataDictionary.Remove(key);

        /// <summary>Takes copies of another row's backups under the given keys.</summary>
        public void CopyBackupFromKeys(JsshBackupBase other, params string[] keys)
        {
            foreach (string key in keys)
            {
                // Keys absent on the other row are removed here.
                if (other.DataDictionary.TryGetValue(key, out object data)) DataDictionary[key] = CopyData(data);
                else DataDictionary.Remove(key);
            }
        }

        /// <summary>A whole copy of a kept data object (with its lists); other kept copies by their plain fields.</summary>
        private static object CopyData(object data) => data is IBackupData
            ? EntityHelper.DeepCopyWithSerialize(data)
            : CopyFields(data);

        /// <summary>The kept copy under a key, or null.</summary>
        public T GetBackup<T>(string key) where T : class => DataDictionary.TryGetValue(key, out object data) ? data as T : null;

        /// <summary>A new object of the same class with the same plain fields (numbers, texts, flags); tree links and expand data left out.</summary>
        public static object CopyFields(object instance)
        {
            // The class needs a public parameterless constructor.
            object copy = Activator.CreateInstance(instance.GetType());
            CopyFieldsInto(instance, copy);
            return copy;
        }

        /// <summary>Copies the plain fields that two objects share by name.</summary>
        public static void CopyFieldsInto(object from, object to)
        {
            // Copies only public read-write, non-indexed properties. The source must have one of
            // the same name and exactly the same type, and that type must be a primitive, enum,
            // string or decimal, or a nullable of these. An int? is not copied into an int, and
            // DateTime is not copied.
            foreach (PropertyInfo property in to.GetType().GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                PropertyInfo source = from.GetType().GetProperty(property.Name);
                if (source != null && source.PropertyType == property.PropertyType
                    && (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)))
                {
                    property.SetValue(to, source.GetValue(from));
                }
            }
        }
    }

    /// <summary>The kept copies by key; a copy can be asked for as its class.</summary>
    public class BackupDictionary : Dictionary<string, object>
    {
        public bool TryGetValue<T>(string key, out T value) where T : class
        {
            // Also returns false when the key holds an object of another class.
            value = base.TryGetValue(key, out object data) ? data as T : null;
            return value != null;
        }
    }

    /// <summary>A kept copy of a row's fields, filled from the row.</summary>
    public interface IBackupData
    {
        void SetData(ZaoJia_GcBase gc, object row);
    }

    /// <summary>Backups whose copies are of one data class.</summary>
    public abstract class JsshBackupBase<TData> : JsshBackupBase where TData : class, IBackupData, new()
    {
        protected override object CreateData(ZaoJia_GcBase gc, object instance)
        {
            var data = new TData();
            data.SetData(gc, instance);
            return data;
        }

        /// <summary>The copy under a key, made empty on first use (a copy kept as the row's own class is taken over).</summary>
        public TData Get(string key)
        {
            // An entry of another class, such as a row copy made by CopyFields, is replaced by a
            // new TData filled from it with no project. A missing entry gets an empty TData.
            if (!(DataDictionary.TryGetValue(key, out object data) && data is TData result))
            {
                DataDictionary[key] = result = new TData();
                if (data != null) result.SetData(null, data);
            }
            return result;
        }
    }
}

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase
{
    /// <summary>A project rcj's module values; temp data is kept while a re-pairing is undone.</summary>
    public abstract class AbsJsshRcjExpand<T> : AbsJsshExpandBase<T>, IXmRcjExpand where T : class, new()
    {
        /// <summary>
        /// Not written by Json.NET.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsRemainTempData { get; set; }

        /// <summary>The rcj whose values these are.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public ZaoJia_Rcj CurRcj { get; private set; }

        public void SetBaseData(ZaoJia_Rcj rcj) => CurRcj = rcj;
    }

    /// <summary>Values of one class made from another's: the properties of the same name, deep-copied.</summary>
    public static class CommonCopy
    {
        public static T To<T>(object source) where T : new()
        {
            var target = new T();
            // A null source gives a plain new T that does not go through the deep copy.
            if (source == null) return target;
            foreach (PropertyInfo property in typeof(T).GetProperties().Where(p => p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                PropertyInfo from = source.GetType().GetProperty(property.Name);
                // Properties match by name and assignable type. Source properties marked
                // JsonIgnore are skipped.
                if (from != null && from.CanRead && property.PropertyType.IsAssignableFrom(from.PropertyType)
                    && !from.IsDefined(typeof(Newtonsoft.Json.JsonIgnoreAttribute), true))
                {
                    property.SetValue(target, from.GetValue(source));
                }
            }
            return EntityHelper.DeepCopyWithSerialize(target);
        }
    }
}
