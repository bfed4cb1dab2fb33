// Stand-ins for the host platform's data model (Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model): the project tree,
// each node's tables (GcData) and information rows, the model rows, and small host helpers around them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.Expand;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.InfoExtension;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel
{
    public enum EnumCal { All, Both, CalAdjust, CalXm, Delete, Gczjs, JssJssh, JsshReplace, RefreshRcj, SelfAndUp, Update, Ymnrg, Zhys, Zj_And_Bfb, 结算, 四算, 定额, 清单排序, 计算工作底表备份, 计算统筹表, 清单, 全部人工费调增部分, 重算, 定额规则开始 }
}

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model
{
    public class ListEx<T> : List<T>
    {
        public ListEx() { }

        public ListEx(IEnumerable<T> items) : base(items) { }
    }

    public class DictionaryEx<TKey, TValue> : Dictionary<TKey, TValue> { }

    /// <summary>The host's list helpers.</summary>
    public static class CollectionExtension
    {
        public static T DeepCopyWithSerialize<T>(this T value) => Alvorio.ZaoJia.NetCore.Model.EntityHelper.DeepCopyWithSerialize(value);

        /// <summary>A deep copy of a row (its expand data too).</summary>
        public static T DeepCopyObj<T>(this T value) => Alvorio.ZaoJia.NetCore.Model.EntityHelper.DeepCopyWithSerialize(value);

        public static void InsertRange<T>(this IList<T> list, int index, IEnumerable<T> items)
        {
            foreach (T item in items.Reverse()) list.Insert(index, item);
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items.ToList()) action(item);
        }

        public static int RemoveAll<T>(this IList<T> list, Func<T, bool> match)
        {
            var removed = list.Where(match).ToList();
            foreach (T item in removed) list.Remove(item);
            return removed.Count;
        }

        public static void AddRange<T>(this IList<T> list, IEnumerable<T> items)
        {
            foreach (T item in items.ToList()) list.Add(item);
        }
    }

    public enum GcModeEnum : byte { 预算 = 0, 合同结算 = 1, 额度审核结算 = 2 }

    public enum GcLbEnum : byte { 项目 = 1, 单项工程 = 2, 单位工程 = 3 }

    public enum GcCzztEnum : byte { 招标 = 1, 投标 = 2, 结算 = 3, 审核 = 4 }


    /// <summary>The node kinds (ZaoJia_GcBase.Lb) that the rcj views tell apart.</summary>
    public enum EnumHierarchy : byte { UNIT = 1, SH_PROJ = 2, JS = 3, SH_UNIT_COMP = 3 }

    public enum EvDataChangingMode { RefreshRcj, CancelTc, IsRefrehRcj, IsRefrehFq, RcjWkLdFt, DoingEdits }

    /// <summary>What a view is asked to do with a changed row.</summary>
    public enum MyDataState : byte { RecalcHz = 1 }

    /// <summary>What changed, for the views to refresh.</summary>
    public class DataEventArgs : EventArgs
    {
        public DataEventArgs(object data, EvDataChangingMode mode)
        {
            Data = data; Mode = mode;
        }

        /// <summary>A change of a row (kind 1: the row was replaced).</summary>
        public DataEventArgs(object data, EnumChangeType changeType) : this(data, EvDataChangingMode.RefreshRcj)
        {
        }

        public DataEventArgs(object data) : this(data, EvDataChangingMode.RefreshRcj)
        {
        }

        public DataEventArgs(object data, int kind, int index, int count) : this(data, kind)
        {
        }

        public DataEventArgs(object data, int kind) : this(data, EvDataChangingMode.RefreshRcj)
        {
        }

        public object Data { get; }
        public EvDataChangingMode Mode { get; }
    }

    /// <summary>The expand data that a module hangs on a project rcj.</summary>
    public interface IXmRcjExpand : Expand.IExpandModelInfo { }

    /// <summary>Extra data that modules hang on a row, by the name of its class; a missing entry whose class is known is made on first use.</summary>
    public class ExpandModel : Dictionary<string, IExpandModelInfo>
    {
        /// <summary>The known expand classes by name (the host registers the modules' classes).</summary>
        public static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();

        public new IExpandModelInfo this[string key]
        {
            get
            {
                if (!TryGetValue(key, out IExpandModelInfo value) && Types.TryGetValue(key, out Type type))
                {
                    base[key] = value = (IExpandModelInfo)Activator.CreateInstance(type);
                }
                return value;
            }
            set => base[key] = value;
        }

        public void AddData(string key, IExpandModelInfo value) => base[key] = value;

        public T Get<T>() where T : IExpandModelInfo => (T)this[typeof(T).Name];

        public void ClearData(string key) => Remove(key);

        /// <summary>Replaces this row's expand data with copies of another row's.</summary>
        public void CopyData(ExpandModel other)
        {
            Clear();
            foreach (var item in other) base[item.Key] = Alvorio.ZaoJia.NetCore.Model.EntityHelper.DeepCopyWithSerialize(item.Value);
        }
    }

    /// <summary>A node of the project tree: Lb 1 the project, 2 a single project (单项), 3 a unit project (单位).
    /// GcState 0 budget, 1 settlement, 2 audit.</summary>
    public class ZaoJia_GcBase : Expand.IExpandModel
    {
        /// <summary>The node's Id in its tree; drops the node's cached data once it is saved (nothing is cached here).</summary>
        public int Id { get; set; }
        public void SaveAndClearData() { }

        /// <summary>A bill or measure row by Id; all the quota compositions.</summary>
        public bool TryGetZhysByYsId(int id, out ZaoJia_GC_Zhys zhys) => (zhys = this.GetFbfxAndCsxmList().FirstOrDefault(o => o.Id == id)) != null;
        public List<ZaoJia_GC_Dezc> GetListDezc() => GetDezcDic().Values.SelectMany(o => o).ToList();

        /// <summary>The keys of the submitted copy and of the submitted contract copy.</summary>
        public const string Ss = nameof(Ss);
        public const string SsHt = nameof(SsHt);

        /// <summary>The row class of each table kind; the quota compositions are kept by quota Id.</summary>
        public static readonly Dictionary<EpDataType, Type> RowTypes = new Dictionary<EpDataType, Type>
        {
            [EpDataType.RCJ] = typeof(ZaoJia_Rcj),
            [EpDataType.ZaoJia_GC_Zhys] = typeof(ZaoJia_GC_Zhys),
            [EpDataType.ZaoJia_GC_Csxm] = typeof(ZaoJia_GC_Zhys),
            [EpDataType.ZaoJia_GC_Report] = typeof(ZaoJia_GC_Report),
            [EpDataType.ZaoJia_GC_Qtxm] = typeof(ZaoJia_GC_Qtxm),
            [EpDataType.ZaoJia_GC_Zlje] = typeof(ZaoJia_GC_Zlje),
            [EpDataType.ZaoJia_GC_Zygczg] = typeof(ZaoJia_GC_Zygczg),
            [EpDataType.ZaoJia_GC_Jrg] = typeof(ZaoJia_GC_Jrg),
            [EpDataType.ZaoJia_GC_Zcbfwf] = typeof(ZaoJia_GC_Zcbfwf),
            [EpDataType.ZaoJia_GC_Spxcqz] = typeof(ZaoJia_GC_Spxcqz),
            [EpDataType.ZaoJia_GC_Dwhz] = typeof(ZaoJia_GC_Dwhz),
            [EpDataType.ZaoJia_GC_Qfbl] = typeof(ZaoJia_GC_Qfbl),
            [EpDataType.ZaoJia_GC_Zbcl] = typeof(ZaoJia_GC_Zbcl),
            [EpDataType.ZaoJia_GC_Cecl] = typeof(ZaoJia_GC_Cecl),
            [EpDataType.XmZbcl] = typeof(ZaoJia_Zbcl),
            [EpDataType.XmCecl] = typeof(ZaoJia_Cecl),
            [EpDataType.ZaoJia_GC_Jjcx] = typeof(ZaoJia_GC_Jjcx),
            [EpDataType.ZaoJia_GC_GclGl] = typeof(ZaoJia_GC_GclGl),
            [EpDataType.Rcjhz] = typeof(ZaoJia_GC_Rcjhz),
        };

        public string GcGuid { get; set; }
        public string ProjectGcGuid { get; set; }
        public string GId { get; set; }
        public string ParentGId { get; set; }
        public byte Lb { get; set; }
        public string Mc { get; set; }
        public byte GcState { get; set; }
        /// <summary>The node's pricing mode (GcModeEnum).</summary>
        public byte GcMode { get; set; }
        /// <summary>The bill items / other items are locked against edits.</summary>
        public bool LockQd { get; set; }
        public bool LockQtxm { get; set; }
        public bool IsCached { get; set; }
        public ExpandModel ExpandModel { get; set; } = new ExpandModel();

        /// <summary>The node's totals (工程造价 and its parts), in the budget fields.</summary>
        public decimal Zzj { get; set; }
        public decimal FbfxHj { get; set; }
        public decimal CsxmHj { get; set; }
        public decimal DjCsxmHj { get; set; }
        public decimal QtxmHj { get; set; }
        public decimal Zgj { get; set; }
        public decimal Jgf { get; set; }
        public decimal Aqwm { get; set; }
        public decimal GfHj { get; set; }
        public decimal SjHj { get; set; }
        public decimal Glf { get; set; }
        public decimal Lr { get; set; }
        /// <summary>The node's area (项目面积), its fee totals by fee code, and whether it is deleted.</summary>
        public decimal Xmmj { get; set; }
        public Dictionary<string, decimal> DicFy { get; set; }
        public bool IsDel { get; set; }

        public void SetGcMc(string mc) => Mc = mc;

        [JsonConverter(typeof(GcDataConverter))]
        public Dictionary<EpDataType, IEnumerable> Datas { get; set; } = new Dictionary<EpDataType, IEnumerable>();

        /// <summary>The tables kept per quota Id (compositions, 换算 entries, quantity formulas); the others are lists.</summary>
        public static Type TableType(EpDataType type) => type switch
        {
            EpDataType.ZaoJia_GC_Dezc => typeof(DictionaryEx<int, ListEx<ZaoJia_GC_Dezc>>),
            EpDataType.ZaoJia_GC_Hsxx => typeof(DictionaryEx<int, ListEx<ZaoJia_GC_Hsxx>>),
            EpDataType.ZaoJia_GC_Gcljss => typeof(DictionaryEx<int, ListEx<ZaoJia_GC_Gcljss>>),
            EpDataType.ZaoJia_GC_Cfybl => typeof(DictionaryEx<int, ListEx<ZaoJia_GC_JjcxMx>>),
            _ => typeof(ListEx<>).MakeGenericType(RowTypes[type]),
        };

        /// <summary>One of the node's tables, created empty on first use.</summary>
        public IEnumerable GcData(EpDataType type, bool drop = true)
        {
            if (!Datas.TryGetValue(type, out IEnumerable list))
            {
                Datas[type] = list = (IEnumerable)Activator.CreateInstance(TableType(type));
            }
            return list;
        }

        public IEnumerable GcData(int type, bool drop = true) => GcData((EpDataType)type, drop);

        /// <summary>The 换算 entries of the quotas, by quota Id.</summary>
        public DictionaryEx<int, ListEx<ZaoJia_GC_Hsxx>> GetHuanSuanDic() => (DictionaryEx<int, ListEx<ZaoJia_GC_Hsxx>>)GcData(EpDataType.ZaoJia_GC_Hsxx);

        /// <summary>The quantity formulas (工程量计算式) of the rows, by row Id.</summary>
        public DictionaryEx<int, ListEx<ZaoJia_GC_Gcljss>> GetGclJssDic() => (DictionaryEx<int, ListEx<ZaoJia_GC_Gcljss>>)GcData(EpDataType.ZaoJia_GC_Gcljss);

        /// <summary>The quota compositions by quota Id.</summary>
        public DictionaryEx<int, ListEx<ZaoJia_GC_Dezc>> GetDezcDic() => (DictionaryEx<int, ListEx<ZaoJia_GC_Dezc>>)GcData(EpDataType.ZaoJia_GC_Dezc);

        [JsonIgnore]
        public ZaoJia_Project Xm => GlobalZaoJia.ZaoJiaData[ProjectGcGuid].Project;

        public ZaoJia_Project GetProject() => Xm;

        /// <summary>The project's rcj list (the live list).</summary>
        public ListEx<ZaoJia_Rcj> GetProjectRcj() => GetXmRcjList();

        /// <summary>Gives a new row the next free Id among the project's rows of its class.</summary>
        public void SetDataID(object row)
        {
            var idProperty = row.GetType().GetProperty("Id");
            int max = GetProjectGcList().SelectMany(g => g.Datas.Values)
                .SelectMany(t => t is IDictionary d ? d.Values.Cast<IEnumerable>().SelectMany(l => l.Cast<object>()) : t.Cast<object>())
                .Where(o => o.GetType() == row.GetType() && o != row).Select(o => (int)idProperty.GetValue(o)).DefaultIfEmpty().Max();
            var key = (ProjectGcGuid, row.GetType());
            int id = Math.Max(max, LastIds.TryGetValue(key, out int last) ? last : 0) + 1;
            LastIds[key] = id;
            idProperty.SetValue(row, id);
        }

        /// <summary>The last Id given per project and row class, so that rows not yet in a list get Ids of their own.</summary>
        private static readonly Dictionary<(string, Type), int> LastIds = new Dictionary<(string, Type), int>();

        public List<ZaoJia_GcBase> GetProjectGcList() => GlobalZaoJia.ZaoJiaData[ProjectGcGuid].LstXmTree;

        /// <summary>The node's stage (操作状态, XMGK/CZZT): GcCzztEnum.</summary>
        public byte GetCzzt() => byte.TryParse(GetValue("XMGK", "CZZT"), out byte czzt) ? czzt : (byte)0;

        /// <summary>The project's rcj (项目人材机), kept on the project node.</summary>
        public ListEx<ZaoJia_Rcj> GetXmRcjList() => (ListEx<ZaoJia_Rcj>)Xm.GcData(EpDataType.GC_XMRCJ_DATA);

        /// <summary>The project's tax mode (计税方式).</summary>
        public string GetJsfs() => Xm.GetValue("XMGK", "JSFS");

        /// <summary>A precision setting of the project (decimal places), 2 when unset.</summary>
        public int GetPrecision(string name) => int.TryParse(Xm.GetValue("JD", name), out int p) ? p : 2;

        private Dictionary<string, ListEx<InfoProperty>> Info
        {
            get
            {
                var dicInfo = GlobalZaoJia.ZaoJiaData[ProjectGcGuid].DicInfo;
                if (!dicInfo.TryGetValue(GcGuid, out var info)) dicInfo[GcGuid] = info = new Dictionary<string, ListEx<InfoProperty>>();
                return info;
            }
        }

        private InfoProperty FindInfo(string key, string bm)
            => Info.TryGetValue(key, out var rows) ? rows.FirstOrDefault(o => o.Bm == bm) : null;

        public string GetValue(string key, string bm) => FindInfo(key, bm)?.Value;

        /// <summary>Sets an information row; false when the node has no such row.</summary>
        public bool SetValue(string key, string bm, string value)
        {
            InfoProperty row = FindInfo(key, bm);
            if (row == null) return false;
            row.Value = value;
            return true;
        }

        public void CreateOrUpdateValue(string key, string bm, string value) => AddValue(key, bm, value, bm);

        /// <summary>Adds an information row, or sets it when the node has it.</summary>
        public void AddValue(string key, string bm, string value, string description)
        {
            if (SetValue(key, bm, value)) return;
            if (!Info.TryGetValue(key, out var rows)) Info[key] = rows = new ListEx<InfoProperty>();
            rows.Add(new InfoProperty { Bm = bm, Value = value, Lb = key, Mc = description });
        }
    }

    /// <summary>The project: the root of its tree (Lb 1).</summary>
    public class ZaoJia_Project : ZaoJia_GcBase
    {
        public string FilePath { get; set; }
        public string CachePath { get; set; }
        public string CreateTime { get; set; }
        public bool IsModified { get; set; }

        [JsonIgnore]
        public ICalculate Cal { get; set; }

        /// <summary>The project's rcj by Id (see GetXmRcjDic).</summary>
        [JsonIgnore]
        public Dictionary<int, ZaoJia_Rcj> XmRcjDic { get; } = new Dictionary<int, ZaoJia_Rcj>();

    }

    /// <summary>A labour, material or machine resource (人材机) of the project.</summary>
    public class ZaoJia_Rcj : Expand.IExpandModel, IRcj
    {
        /// <summary>Note, origin (产地), supplier (供应商) and the labour class (人工类别) of the rcj.</summary>
        public string Bz { get; set; }
        public string Cd { get; set; }
        public string Gys { get; set; }
        public byte PerLB { get; set; }
        /// <summary>The rcj's packing kind (配比类别: 6 a mix made of other rcj).</summary>
        public byte PbLb { get; set; }

        public int Id { get; set; }
        public string Bh { get; set; }
        public string Mc { get; set; }
        public string Mc2 { get; set; }
        public string Gg { get; set; }
        public string Dw { get; set; }
        /// <summary>1 labour, 2 material, 3 machine.</summary>
        public byte RcjLb { get; set; }
        public byte RcjLbMx { get; set; }
        public bool IsZg { get; set; }
        /// <summary>The rcj's quantity in the open view; whether it is a material, main material, equipment or other material (RcjLb 2).</summary>
        [JsonIgnore]
        public decimal Sl { get; set; }
        public bool IsLx_Clf_Zcl_Sb_Wjcl() => RcjLb == 2;
        /// <summary>Host fields: the kind of table entry (Db), its bill/fee/compare/single-price flags, the quota price (定额价), the locked content,
        /// the material-statistics mark and factor (市场 标记/系数), the manual main-material flags per unit.</summary>
        public byte Db { get; set; }
        public byte Fbfx { get; set; }
        public byte Gf { get; set; }
        public byte Isbj { get; set; }
        public byte Isdp { get; set; }
        public decimal Dej { get; set; }
        public bool IsLockHL { get; set; }
        public byte ScBj { get; set; }
        public decimal Scxs { get; set; } = 1;
        public Dictionary<string, bool> DicIsManualZycl { get; set; }

        /// <summary>A copy of the rcj.</summary>
        public object Clone() => Alvorio.ZaoJia.NetCore.Model.EntityHelper.DeepCopyWithSerialize(this);

        /// <summary>The same rcj: name, spec, unit and class (mode 10 also the code).</summary>
        public bool IsEqual(ZaoJia_Rcj other, byte mode)
            => other != null && Mc == other.Mc && Gg == other.Gg && Dw == other.Dw && RcjLb == other.RcjLb && (mode != 10 || Bh == other.Bh);

        /// <summary>The same material for the indicator table: code, name, spec, unit (and the price when asked).</summary>
        public bool IsEqualZbcl(ZaoJia_Rcj other, bool isMatchPrice, bool isMatchBh)
            => other != null && Mc == other.Mc && Gg == other.Gg && Dw == other.Dw && (!isMatchBh || Bh == other.Bh) && (!isMatchPrice || Xxj == other.Xxj);
        public bool IsJg { get; set; }
        public bool IsJp { get; set; }
        public bool IsCetz { get; set; }
        public bool IsZstz { get; set; }
        public bool IsChaiFen { get; set; }
        public bool IsBcRcj { get; set; }
        public bool IsLockDj { get; set; }
        public string ZmColor { get; set; }
        public decimal Xxj { get; set; }
        public decimal HsXxj { get; set; }
        public decimal Tzxs { get; set; }
        public string Jgly { get; set; }
        /// <summary>The unit projects (GId) that use the rcj.</summary>
        public List<string> LstRefGId { get; set; }
        /// <summary>The quantity used per unit project GId.</summary>
        public Dictionary<string, decimal> DicRefSl { get; set; }

        /// <summary>The rcj is no longer used by a unit project.</summary>
        public void RemoveGc(string gid)
        {
            LstRefGId?.Remove(gid);
            DicRefSl?.Remove(gid);
        }

        /// <summary>Main material flag per unit project GId.</summary>
        public Dictionary<string, bool> DicIsZycl { get; set; }
        public ExpandModel ExpandModel { get; set; } = new ExpandModel();
        /// <summary>Whether the rcj is printed (打印).</summary>
        public bool IsPrint { get; set; }
    }

    /// <summary>Reads a node's tables by kind: {"RCJ": [ {...}, ... ]}.</summary>
    public class GcDataConverter : JsonConverter<Dictionary<EpDataType, IEnumerable>>
    {
        public override Dictionary<EpDataType, IEnumerable> ReadJson(JsonReader reader, Type objectType, Dictionary<EpDataType, IEnumerable> existing, bool hasExisting, JsonSerializer serializer)
        {
            var result = new Dictionary<EpDataType, IEnumerable>();
            foreach (JProperty table in JObject.Load(reader).Properties())
            {
                var type = System.Enum.Parse<EpDataType>(table.Name);
                result[type] = (IEnumerable)table.Value.ToObject(ZaoJia_GcBase.TableType(type), serializer);
            }
            return result;
        }

        public override void WriteJson(JsonWriter writer, Dictionary<EpDataType, IEnumerable> value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            foreach (var table in value)
            {
                writer.WritePropertyName(typeof(EpDataType).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                    .First(f => (EpDataType)f.GetValue(null) == table.Key).Name);
                serializer.Serialize(writer, table.Value, table.Value.GetType());
            }
            writer.WriteEndObject();
        }
    }
}

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.InfoExtension
{
    /// <summary>An information row of a node (工程信息): group Lb, code Bm, value.</summary>
    public class InfoProperty
    {
        public string Lb { get; set; }
        public string Bm { get; set; }
        public string Mc { get; set; }
        public string Value { get; set; }
    }
}

namespace Alvorio.ZaoJia.NetCore.Model
{
    public static class EntityHelper
    {
        /// <summary>A deep copy through serialization (back references marked JsonIgnore are left unset).</summary>
        public static T DeepCopyObj<T>(T value) => DeepCopyWithSerialize(value);

        public static T DeepCopyWithSerialize<T>(T value)
            => (T)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(value, typeof(object), IOFunctions_STD.JsonSettings), typeof(object), IOFunctions_STD.JsonSettings);
    }
}

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.Expand
{
    /// <summary>Expand data of a row.</summary>
    public interface IExpandModelInfo { }

    /// <summary>A row that carries expand data.</summary>
    public interface IExpandModel
    {
        ExpandModel ExpandModel { get; }
    }
}
