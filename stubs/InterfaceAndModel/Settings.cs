// Stand-ins for the host platform's settings (Alvorio.ZaoJia.NetCore.InterfaceAndModel.Settings) that the module's configuration fills.
using System.Collections.Generic;

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel.Settings
{
    public enum EnumUI { Ys, Jssh, Yssh, YsSh, 结算 }

    public class GlobalSettings
    {
        public SoftInfo SoftInfo { get; } = new SoftInfo();
        public UISettings UI { get; } = new UISettings();
        public ZtbSettings Ztb { get; } = new ZtbSettings();
        public DeDataSettings DeData { get; } = new DeDataSettings();
        public UserDefSettings UserDef { get; } = new UserDefSettings();
    }

    /// <summary>The user's own settings: a quota's sub-items (子目) are added automatically.</summary>
    public class UserDefSettings
    {
        public BasicUserDef Basic { get; } = new BasicUserDef();

        public class BasicUserDef
        {
            public bool IsZimuAuto { get; set; }
        }
    }

    /// <summary>The quota library's settings: fee codes of the pricing programs, material-statistics classes.</summary>
    public class DeDataSettings
    {
        public System.Collections.Generic.List<JjcxFydm> JjcxFydmList { get; } = new System.Collections.Generic.List<JjcxFydm>();
        /// <summary>The fee sets (区分) of each pricing method (计价方法).</summary>
        public System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<Model.Jjcx>> DicJjcx { get; } = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<Model.Jjcx>>();
        public System.Collections.Generic.List<ScLb> ScLbList { get; } = new System.Collections.Generic.List<ScLb>();
    }

    /// <summary>A fee code (费用代码) of the pricing programs.</summary>
    public class JjcxFydm
    {
        public string Bh { get; set; }
        public string Mc { get; set; }
        /// <summary>The bill row's property the code reads (e.g. Zhdj).</summary>
        public string FyProperty { get; set; }
    }

    /// <summary>A material-statistics class (材料统计类别): its rcj marks (ExtraIds), name and unit.</summary>
    public class ScLb
    {
        public int Id { get; set; }
        public string Mc { get; set; }
        public string Dw { get; set; }
        public System.Collections.Generic.List<int> ExtraIds { get; set; } = new System.Collections.Generic.List<int>();
    }

    /// <summary>The tender (招投标) settings: the other-items markers of each pricing method (计价方法).</summary>
    public class ZtbSettings
    {
        public QtxmBjDictionary QtxmBj { get; } = new QtxmBjDictionary();
    }

    /// <summary>Markers by pricing method; a method without markers has none.</summary>
    public class QtxmBjDictionary : System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<QtxmFlag>>
    {
        public new System.Collections.Generic.List<QtxmFlag> this[string key]
        {
            get => key != null && TryGetValue(key, out var list) ? list : new System.Collections.Generic.List<QtxmFlag>();
            set => base[key] = value;
        }
    }

    /// <summary>An other-items marker (其他项目标记): its name and the Xmlb it marks.</summary>
    public class QtxmFlag
    {
        public string Name { get; set; }
        public string Markup { get; set; }
    }

    public class SoftInfo
    {
        public BasicInfo BasicInfo { get; } = new BasicInfo();
        public BasicInfoExpand BasicInfoExpand { get; } = new BasicInfoExpand();
    }

    public class BasicInfo
    {
        /// <summary>1: a new unit takes the measure-item template (单价措施模板) by itself.</summary>
        public int IsGetSetDjcxMb { get; set; }

        /// <summary>Editing a coefficient keeps the tax-excluded price and recomputes the tax-included one.</summary>
        public bool XgClsl { get; set; }

        /// <summary>How report pages follow conversions: 0 not at all, 1 per unit project, 2 per project.</summary>
        public int ReportMode { get; set; }
    }

    public class BasicInfoExpand : Dictionary<string, string>
    {
        public void AppendSoftInfo(string name, string value) => this[name] = value;
    }

    public class UISettings
    {
        /// <summary>Hidden columns: UI name → grid name → column names.</summary>
        public Dictionary<string, Dictionary<string, List<string>>> HiddenCols { get; } = new Dictionary<string, Dictionary<string, List<string>>>();
    }

    /// <summary>The module's share of the settings.</summary>
    public class GlobalZaoJia_Expand
    {
        public static GlobalZaoJia_Expand gSet { get; set; } = new GlobalZaoJia_Expand();

        public ExpandUI UI { get; } = new ExpandUI();
        public List<JjcxColumns> JjcxColumnsList { get; set; } = new List<JjcxColumns>();
    }

    public class ExpandUI
    {
        public Dictionary<string, List<GcxxItem>> DicGcxxItem_UI_Js { get; } = new Dictionary<string, List<GcxxItem>>();
        public Dictionary<string, List<GcxxItem>> DicGcxxItem_UI_Jssh { get; } = new Dictionary<string, List<GcxxItem>>();
        public Dictionary<string, List<GcxxItem>> DicGcxxItem_UI_Yssh { get; } = new Dictionary<string, List<GcxxItem>>();
    }

    public class GcxxItem
    {
        public string PropertyName { get; set; }
        public string DisPlayName { get; set; }
        public string Description { get; set; }
        public bool ReadOnly { get; set; }
    }

    public class JjcxColumns
    {
        public string Mc { get; set; }
        public string Bm { get; set; }
        public bool IsFltz { get; set; }
    }

    public class DwhzFlag
    {
        public string Name { get; set; }
        public bool Dwhz { get; set; }
        public bool Gfsj { get; set; }
        public string Markup { get; set; }
        public string Hzzd { get; set; }
        public bool DefaultItem { get; set; }
    }

    /// <summary>A grid column of a view: its name and whether it is set (read-only) for the node.</summary>
    public class ColSet
    {
        public string ColName { get; set; }
        public bool IsSet { get; set; }
    }
}
