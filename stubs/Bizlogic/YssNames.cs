// Stand-ins for the host platform's budget-sheet names (Alvorio.ZaoJia.NetCore.Bizlogic.Service.Yss, …ControlFunctions.YssFunctions.Name,
// …InterfaceAndModel.Model): the values of the row kinds, installment methods, calculation types and refresh kinds the sheet uses.
namespace Alvorio.ZaoJia.NetCore.Bizlogic.Service.Yss
{
    /// <summary>Installment method (分期方式): by quantities, by ratios.</summary>
    public enum EnumKs_fs : byte { FileGCL = 1, Ratio = 2 }

    /// <summary>Which rows of a unit: bills, measures, all.</summary>
    public enum YssXmLb : byte { Fbfx = 0, Csxm = 1, JsGc = 3 }
}

namespace Alvorio.ZaoJia.NetCore.ControlFunctions.YssFunctions.Name
{
    public static class YssSl
    {
        /// <summary>A measure row's calculation type: by its quotas, by its base (not yet dealt with).</summary>
        public enum JsTypeEnum { 定额名称 = 0, 计算基础未处理 = 1 }

        /// <summary>The measure table of rows priced by a base (Cslb).</summary>
        public enum CsType { 计算基础 = 2 }
    }
}

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model
{
    /// <summary>Row kinds of the cost sheet: a quota (子项), a bill item (分类).</summary>
    public enum EnumZhysCbLb : byte { 子项 = 0, 分类 = 1 }

    /// <summary>Installment method: by ratios (量差, the periods follow the quantity).</summary>
    public enum DictList_Fqfs : byte { 量差 = 2 }

    /// <summary>A measure's calculation type: by code.</summary>
    public enum DictList_Zhjsfs : byte { 编号计算 = 1 }

    /// <summary>Whether an edit breaks the quantity link of a row.</summary>
    public enum EnumIsBreakGl { Nothing = 0 }

    /// <summary>Row tables (Cslb): the total-price measures (定额标题).</summary>
    public enum EnumZhysCtrlLb { 定额标题 = 2 }

    /// <summary>What a view refresh does; what an rcj refresh is for.</summary>
    public enum EnumOpType { SimpleSet, ReLoad }
    public enum RcjRefreshEnum { 更新人材机数据, 替换合同 }
}
