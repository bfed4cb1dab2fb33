// Stand-ins for the host platform's model rows (Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model): the budget values of each
// table row, in the host's own fields; the module's settlement/audit values hang on ExpandModel.
using System.Collections.Generic;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.Expand;
using Newtonsoft.Json;

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model
{
    /// <summary>A table row, known by its Id.</summary>
    public interface IData
    {
        int Id { get; }

        /// <summary>The table kind of the row (a node, a bill row, a measure row).</summary>
        Alvorio.NetCore.Factory.EpDataType epType => this switch
        {
            ZaoJia_GC_Zhys zhys => zhys.Cslb == 0 ? Alvorio.NetCore.Factory.EpDataType.工程量清单 : Alvorio.NetCore.Factory.EpDataType.措施项目,
            _ => Alvorio.NetCore.Factory.EpDataType.工程,
        };
    }

    /// <summary>A row of a tree table: its parent by ParentId, its children rebuilt from the list.</summary>
    public class ParentAndChildren : Alvorio.NetCore.Factory.ICch
    {
        /// <summary>The rows and the rows under them, each once.</summary>
        public static List<T> Descendants<T>(List<T> rows, bool includeSelf) where T : ParentAndChildren => ZhysExtension.Descendants(rows, includeSelf);

        /// <summary>The key of the submitted copy and of the submitted contract copy (名 of the data keys).</summary>
        public const string Ss = nameof(Ss);
        public const string SsHt = nameof(SsHt);
        public const string Ht = nameof(Ht);

        public int Id { get; set; }
        public int ParentId { get; set; }
        /// <summary>层次: the row's level in its tree, from 1.</summary>
        public int Cch { get; set; }

        [JsonIgnore]
        public ParentAndChildren Parent { get; set; }

        [JsonIgnore]
        public List<ParentAndChildren> Children { get; set; } = new List<ParentAndChildren>();
    }

    /// <summary>A bill item, quota, measure or main-material row (综合预算): ZhysLb 0 quota, 1 bill item, 2 measure, 4 division, 5 main material/equipment.</summary>
    public class ZaoJia_GC_Zhys : ParentAndChildren, IExpandModel, IData
    {
        /// <summary>The row's adjust mark ("锁": locked against batch edits), its note, the precision setting of amounts.</summary>
        public string Tzbz { get; set; }
        public string Bz { get; set; }
        [JsonIgnore]
        public int PreJe { get; set; }

        public int CountChildren() => Children.Count;

        /// <summary>Fee (费), estimate (估) and template (模) bill items, by the row's mark (Zmlb).</summary>
        public bool IsFyQd() => ZhysLb == 1 && Zmlb == "费";
        public bool IsGjQd() => ZhysLb == 1 && Zmlb == "估";
        public bool IsMbQd() => ZhysLb == 1 && Zmlb == "模";

        /// <summary>The same item: code, name and unit.</summary>
        public bool IsSame(ZaoJia_GC_Zhys other) => other != null && Bh == other.Bh && Mc == other.Mc && Dw == other.Dw;

        public int Ysid { get; set; }
        public byte ZhysLb { get; set; }
        public byte Cslb { get; set; }
        /// <summary>序号 of a bill item (text, as the report data reads it).</summary>
        public string Xh { get; set; }
        public string Bh { get; set; }
        public string Mc { get; set; }
        public string Dw { get; set; }
        /// <summary>The conversion factor from the quantity to the counted quantity (Cysl = Yssl × Zhxs).</summary>
        public decimal Zhxs { get; set; } = 1;
        public short Qfid { get; set; }
        private string _q;
        private decimal _yssl, _cysl, _zhdj, _zhhj, _fl, _zjf, _zjfhj;
        private string _jsjc;

        /// <summary>The redirect in use on the row (a module's values), if any: the budget fields below then read and write it.</summary>
        [JsonIgnore]
        public IZhysPropertyInject PropertyInject { get; set; }

        public object GetPropertyInject() => PropertyInject;

        /// <summary>The row's own values, whatever redirect is in use; the setters write them the same way.</summary>
        public decimal GetZhdj() => _zhdj;
        public decimal GetZhhj() => _zhhj;
        public decimal GetYssl() => _yssl;
        public decimal GetCysl() => _cysl;
        public string GetQ() => _q;
        public void SetZhdj(decimal value) => _zhdj = value;
        public void SetYssl(decimal value) => _yssl = value;
        public void SetCysl(decimal value) => _cysl = value;
        public void SetQ(string value) => _q = value;
        public void SetZhhj(decimal value) => _zhhj = value;
        public void SetFl(decimal value) => _fl = value;
        public void SetJsjc(string value) => _jsjc = value;

        /// <summary>Drops the redirect in use; hands the same kind of redirect to another row.</summary>
        public void ClearPropertyInjectConfig() => PropertyInject = null;
        public void ClonePropertyInjectHelper(ZaoJia_GC_Zhys target) => target.PropertyInject = PropertyInject == null ? null : (IZhysPropertyInject)PropertyInject.GetType().GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(PropertyInject, null);

        /// <summary>Host fields: purchase kind (采购类别), the quota library (DekID), the measure-fee mark, labour kind (用工类别), row kind (Zmlx),
        /// the linked-quantity flag (关联), the deleted state of a view, the locked price state, the bill's real quantity.</summary>
        public byte CgLb { get; set; }
        public string DekID { get; set; }
        public string CsfyBj { get; set; }
        public byte YgLb { get; set; }
        public byte Zmlx { get; set; }
        public bool IsGl { get; set; }
        [JsonIgnore]
        public bool IsDelState { get; set; }
        /// <summary>The price lock as the sheet's check box sets it: a value locks or unlocks the row (LockZhdj).</summary>
        [JsonIgnore]
        public bool? LockZhdjState { get => LockZhdj; set { if (value.HasValue) LockZhdj = value.Value; } }
        public decimal Sjgcl_Qd { get; set; }
        public decimal Jsjs { get; set; }

        /// <summary>The quota's price parts (人工, 材料, 机械 费; their base prices 基价; main material, equipment, auxiliary base prices).</summary>
        public decimal Rgf { get; set; }
        public decimal Clf { get; set; }
        public decimal Jxf { get; set; }
        public decimal Rgjj { get; set; }
        public decimal Jxjj { get; set; }
        public decimal Zcjj { get; set; }
        public decimal Sbjj { get; set; }
        public decimal Fcjj { get; set; }

        /// <summary>The quantity the row's price is worked on (实际工程量): its quantity.</summary>
        [JsonIgnore]
        public decimal Sjgcl => Yssl;

        public string Q { get => PropertyInject != null ? PropertyInject.Q : _q; set { if (PropertyInject != null) PropertyInject.Q = value; else _q = value; } }
        public decimal Yssl { get => PropertyInject?.Yssl ?? _yssl; set { if (PropertyInject != null) PropertyInject.Yssl = value; else _yssl = value; } }
        public decimal Cysl { get => PropertyInject?.Cysl ?? _cysl; set { if (PropertyInject != null) PropertyInject.Cysl = value; else _cysl = value; } }
        public decimal Zhdj { get => PropertyInject?.Zhdj ?? _zhdj; set { if (PropertyInject != null) PropertyInject.Zhdj = value; else _zhdj = value; } }
        public decimal Zhhj { get => PropertyInject?.Zhhj ?? _zhhj; set { if (PropertyInject != null) PropertyInject.Zhhj = value; else _zhhj = value; } }
        public decimal Fl { get => PropertyInject?.Fl ?? _fl; set { if (PropertyInject != null) PropertyInject.Fl = value; else _fl = value; } }
        public string Jsjc { get => PropertyInject != null ? PropertyInject.Jsjc : _jsjc; set { if (PropertyInject != null) PropertyInject.Jsjc = value; else _jsjc = value; } }
        public decimal Zjf { get => PropertyInject?.Zjf ?? _zjf; set { if (PropertyInject != null) PropertyInject.Zjf = value; else _zjf = value; } }
        public decimal Zjfhj { get => PropertyInject?.Zjfhj ?? _zjfhj; set { if (PropertyInject != null) PropertyInject.Zjfhj = value; else _zjfhj = value; } }
        public bool LockZhdj { get; set; }
        public bool IsDel { get; set; }
        public bool IsBzj { get; set; }
        /// <summary>The quota this row is linked to (关联定额), 0 for none.</summary>
        public int GldeId { get; set; }
        /// <summary>A blank row not filled in yet.</summary>
        public bool IsBlank { get; set; }
        /// <summary>项目特征, 采购单位, 主材类别 ("主"/"设"), 含量.</summary>
        public string Qdtz { get; set; }
        public string Cgdw { get; set; }
        public string Zmlb { get; set; }
        public decimal Hl { get; set; }
        public ExpandModel ExpandModel { get; set; } = new ExpandModel();
        /// <summary>The row's fee parts (管理费, 利润, 风险费, 规费, 税金, 安全文明施工费), provisional-material total (暂估合价), control price (控制价);
        /// a main bill item (主要清单).</summary>
        public decimal Glf { get; set; }
        public decimal Lr { get; set; }
        public decimal Fxf { get; set; }
        public decimal Gf { get; set; }
        public decimal Sj { get; set; }
        public decimal Aqwmsgf { get; set; }
        public decimal Zghj { get; set; }
        public decimal Kzj { get; set; }
        public bool IsZyqd { get; set; }
    }

    /// <summary>A composition row of a quota (定额组成): an rcj and its quantity.</summary>
    public class ZaoJia_GC_Dezc : ParentAndChildren, IExpandModel, IData, IRcj
    {
        /// <summary>Tells the views a value changed (no view here).</summary>
        public void OnPropertyChanged(string propertyName) { }

        /// <summary>The quota the composition was first made for, and whether its quantity is fixed by hand.</summary>
        public int Ysid_Base { get; set; }
        public bool IsLockSl_De { get; set; }
        /// <summary>The content (含量) as the grid shows it, a number written as text.</summary>
        public string Sl_Jss { get; set; } = "0";
        private decimal _sl;

        /// <summary>The redirect in use on the row (a module's values), if any: the quantity then reads and writes it.</summary>
        [JsonIgnore]
        public Helpers.PropertyInject.Interfaces.IDezcPropertyInject PropertyInject { get; set; }

        public object GetPropertyInject() => PropertyInject;

        public int RcjId { get; set; }
        public int Ysid { get; set; }
        public decimal Sl { get => PropertyInject?.Sl ?? _sl; set { if (PropertyInject != null) PropertyInject.Sl = value; else _sl = value; } }
        /// <summary>The quantity per quota unit, the composition's amount, and the main-material row made from it.</summary>
        public decimal Sl_De { get; set; }
        public decimal xhj { get; set; }
        public int GlzcsbId { get; set; }
        public bool IsDel { get; set; }
        public ExpandModel ExpandModel { get; set; } = new ExpandModel();
    }

    /// <summary>An other-items row (其他项目).</summary>
    public class ZaoJia_GC_Qtxm : ParentAndChildren, IExpandModel, IData, IQtxmJe
    {
        public short Qfid { get; set; }
        public string Xmlb { get; set; }
        public string Mc { get; set; }
        public string Jsjc { get; set; }
        public decimal Je { get; set; }
        public ExpandModel ExpandModel { get; set; } = new ExpandModel();
    }

    /// <summary>A provisional-sum row (暂列金额).</summary>
    public class ZaoJia_GC_Zlje : ParentAndChildren, IExpandModel, IData, IQtxmJe
    {
        public short Qfid { get; set; }
        public string Mc { get; set; }
        public int Xh { get; set; }
        public string Dw { get; set; }
        public string Bz { get; set; }
        public string Jsgs { get; set; }
        public decimal Fl { get; set; }
        public decimal Je { get; set; }
        public ExpandModel ExpandModel { get; set; } = new ExpandModel();
    }

    /// <summary>A specialist provisional-estimate row (专业工程暂估价).</summary>
    public class ZaoJia_GC_Zygczg : ParentAndChildren, IExpandModel, IData, IQtxmJe
    {
        public short Qfid { get; set; }
        public string Mc { get; set; }
        public int Xh { get; set; }
        /// <summary>The work it covers (工程内容).</summary>
        public string Gcnr { get; set; }
        public string Bz { get; set; }
        public string Jsgs { get; set; }
        public decimal Je { get; set; }
        public ExpandModel ExpandModel { get; set; } = new ExpandModel();
    }

    /// <summary>A day-work row (计日工).</summary>
    public class ZaoJia_GC_Jrg : ParentAndChildren, IExpandModel, IData
    {
        public short Qfid { get; set; }
        public short Xmlb { get; set; }
        public string Bh { get; set; }
        public string Mc { get; set; }
        public int Xh { get; set; }
        public string Bz { get; set; }
        public string Dw { get; set; }
        public string Jsgs { get; set; }
        public decimal Sl { get; set; }
        public decimal Dj { get; set; }
        public decimal Hj { get; set; }
        public decimal HsXxj { get; set; }
        public decimal Tzxs { get; set; }
        public ExpandModel ExpandModel { get; set; } = new ExpandModel();
    }

    /// <summary>A general-contractor service-fee row (总承包服务费).</summary>
    public class ZaoJia_GC_Zcbfwf : ParentAndChildren, IExpandModel, IData, IQtxmJe
    {
        public short Qfid { get; set; }
        public string Mc { get; set; }
        public int Xh { get; set; }
        /// <summary>The service it covers (服务内容).</summary>
        public string Fwnr { get; set; }
        public string Bz { get; set; }
        public string Jsgs { get; set; }
        public string Jsjc { get; set; }
        public decimal Xmjz { get; set; }
        public decimal Fl { get; set; }
        public decimal Je { get; set; }
        public ExpandModel ExpandModel { get; set; } = new ExpandModel();
    }

    /// <summary>A claim/site-visa row (索赔与现场签证).</summary>
    public class ZaoJia_GC_Spxcqz : ParentAndChildren, IExpandModel, IData
    {
        public short Qfid { get; set; }
        public string Mc { get; set; }
        public int Xh { get; set; }
        public string Dw { get; set; }
        public string Bz { get; set; }
        public decimal Sl { get; set; }
        public decimal Dj { get; set; }
        public decimal Hj { get; set; }
        public ExpandModel ExpandModel { get; set; } = new ExpandModel();
    }

    /// <summary>A unit-summary row (单位汇总): a cost line with its base, rate and amount.</summary>
    public class ZaoJia_GC_Dwhz : ParentAndChildren, IExpandModel, IData
    {
        /// <summary>计算序号.</summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>Tells the views a value changed.</summary>
        public void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));

        public short Qfid { get; set; }
        /// <summary>The shown number (序号, "1" or "一") and the calculation order (计算序号).</summary>
        public string Xh { get; set; }
        public short Jsxh { get; set; }
        public string Xmlb { get; set; }
        /// <summary>The fee code and name the line stands for.</summary>
        public string FyBh { get; set; }
        public string FyMc { get; set; }
        public string Mc { get; set; }
        private string _jsgs;

        /// <summary>The redirect in use on the row (a module's values), if any: the formula then reads and writes it.</summary>
        [JsonIgnore]
        public Helpers.PropertyInject.Interfaces.IDwhzPropertyInject PropertyInject { get; set; }

        public string Jsgs { get => PropertyInject != null ? PropertyInject.Jsgs : _jsgs; set { if (PropertyInject != null) PropertyInject.Jsgs = value; else _jsgs = value; } }
        public string Jsyj { get; set; }
        public decimal Jsjs { get; set; }
        public decimal Fl { get; set; }
        public decimal Je { get; set; }
        public ExpandModel ExpandModel { get; set; } = new ExpandModel();
    }

    /// <summary>A 换算 (conversion) entry applied to a quota.</summary>
    public class ZaoJia_GC_Hsxx
    {
        public int Id { get; set; }
        public string Mc { get; set; }
        public string Hsxx { get; set; }
    }

    /// <summary>A quantity-formula line (工程量计算式) of a row.</summary>
    public class ZaoJia_GC_Gcljss
    {
        /// <summary>The part (部位), the count (系数数量) and whether the line is a deduction (扣减).</summary>
        public string Wz { get; set; }
        public decimal Xtsl { get; set; }
        public bool IsZjj { get; set; }
        public int Id { get; set; }
        public string Bh { get; set; }
        public string Mc { get; set; }
        public string Jss { get; set; }
        public decimal Sl { get; set; }
        public bool IsDel { get; set; }
        /// <summary>The line's level.</summary>
        public int Cch { get; set; }
    }

    /// <summary>A report page (成果表) of a node; State tells which module's report it is.</summary>
    public class ZaoJia_GC_Report
    {
        public string Mc { get; set; }
        public byte State { get; set; }
    }

    /// <summary>A fee-rate row (取费比例).</summary>
    public class ZaoJia_GC_Qfbl : IData
    {
        /// <summary>The kind of fee line (BlLb) and its fee set (Qfid, 0 for all).</summary>
        public byte BlLb { get; set; }
        public short Qfid { get; set; }
        public int Id { get; set; }
        public string FyBh { get; set; }
        public string FyMc { get; set; }
        public decimal Bl { get; set; }
        /// <summary>The rate set by hand (比例设置).</summary>
        public decimal Blsz { get; set; }
        public bool IsHidden { get; set; }
    }
}
