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
    public abstract class JsshExpandBase<TCommon> : IExpandModelInfo, IJsshBackupCommonData, IJsshExpandData, IDbShState
        where TCommon : class, new()
    {
        public Dictionary<string, TCommon> DataDictionary { get; set; } = new Dictionary<string, TCommon>();

        /// <summary>The compare-audit state of the row.</summary>
        public EnumDbShState DbShState { get; set; }

        /// <summary>The copy under a key, made empty on first use.</summary>
        public TCommon GetCommon(string key)
        {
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
            if (DataDictionary.TryGetValue(fromKey, out TCommon common)) SetCommon(toKey, common);
        }

        public void ClearData(string key) => DataDictionary.Remove(key);

        public EnumDbShState GetCurrentDbShState() => DbShState;

        public void SetCurrentDbShState(EnumDbShState state) => DbShState = state;
    }

    /// <summary>Copies of a row's own (budget) fields, kept by key.</summary>
    public abstract class JsshBackupBase : IExpandModelInfo, ISetBackup, ICopyBackup, IClearBackup
    {
        public Dictionary<string, object> DataDictionary { get; set; } = new Dictionary<string, object>();

        public void SetBackup(ZaoJia_GcBase gc, string key, object instance) => DataDictionary[key] = CopyFields(instance);

        public void CopyBackup(string fromKey, string toKey)
        {
            if (DataDictionary.TryGetValue(fromKey, out object data)) DataDictionary[toKey] = CopyFields(data);
        }

        public void CutBackup(string fromKey, string toKey)
        {
            if (DataDictionary.Remove(fromKey, out object data)) DataDictionary[toKey] = data;
        }

        public void ClearBackup(string key) => DataDictionary.Remove(key);

        /// <summary>The kept copy under a key, or null.</summary>
        public T GetBackup<T>(string key) where T : class => DataDictionary.TryGetValue(key, out object data) ? data as T : null;

        /// <summary>A new object of the same class with the same plain fields (numbers, texts, flags); tree links and expand data left out.</summary>
        public static object CopyFields(object instance)
        {
            object copy = Activator.CreateInstance(instance.GetType());
            foreach (PropertyInfo property in instance.GetType().GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal))
                {
                    property.SetValue(copy, property.GetValue(instance));
                }
            }
            return copy;
        }
    }
}
