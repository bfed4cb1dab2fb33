// Stand-ins for the host platform's project-state types (Alvorio.ZaoJia.NetCore.InterfaceAndModel…, …WPF.Core…): the module
// services the host resolves per project kind, the view models of its grids, and the rows of its auxiliary tables.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface
{
    /// <summary>The audit module's rules (an IGcStateFun of audit nodes).</summary>
    public interface IShFun : IGcStateFun
    {
    }

    /// <summary>Whether a view is shown for a node when the user switches to it.</summary>
    public interface ICheckViewVisibleWhenSwitchGc
    {
        bool IsShow(ZaoJia_GcBase gc, string viewName);
    }
}

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ModuleAbsClass
{
    /// <summary>The base of a module's view checks: on a node of its kind (GcState) the module decides; on a node of another
    /// kind only the views it lists for that kind are shown.</summary>
    public abstract class AbsCheckViewVisibleWhenSwitchGc : Interface.ModuleInterface.ICheckViewVisibleWhenSwitchGc
    {
        protected abstract byte BelongGcType { get; }

        protected abstract bool IsShowImplement(ZaoJia_GcBase gc, string viewTypeName);

        protected virtual IList<System.Tuple<byte, string[]>> GetOtherGcTypeShowArray() => new List<System.Tuple<byte, string[]>>();

        public bool IsShow(ZaoJia_GcBase gc, string viewName)
            => gc.GcState == BelongGcType ? IsShowImplement(gc, viewName)
                : System.Linq.Enumerable.Any(GetOtherGcTypeShowArray(), o => o.Item1 == gc.GcState && System.Array.IndexOf(o.Item2, viewName) >= 0);
    }
}

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ServiceInterface
{
    /// <summary>The host's core service.</summary>
    public interface ICoreService
    {
        /// <summary>Whether a ribbon button of a module is hidden (the ribbon's settings; none are hidden here).</summary>
        bool InitRibbonHiddenByName(string buttonName, string module);
    }

    public class CoreService : ICoreService
    {
        public bool InitRibbonHiddenByName(string buttonName, string module) => false;
    }
}

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel.Communication
{
    /// <summary>The result of a module function the host calls by name: a code and a message.</summary>
    public class ReturnInfo
    {
        public const int RightCode = 1;
        public const int ErrorCode = 0;

        public ReturnInfo()
        {
        }

        public ReturnInfo(int statu) => Statu = statu;

        public ReturnInfo(int statu, string msg) : this(statu) => Msg = msg;

        public int Statu { get; set; }
        public string Msg { get; set; }
    }

    /// <summary>A record of the audit process (审核过程记录): who, what, when.</summary>
    public class ShProcessRecordData
    {
        public string Person { get; set; }
        public string Content { get; set; }
        public System.DateTime? Time { get; set; }
        public string Bz { get; set; }
    }
}

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model
{
    /// <summary>Row traits.</summary>
    public interface IID { int Id { get; set; } }
    public interface IJsgs { string Jsgs { get; set; } }
    public interface IQfid { short Qfid { get; set; } }
    public interface IQtxmJe { decimal Je { get; set; } }
    /// <summary>A figure of a rcj summary line by periods (分期).</summary>
    public interface IRcjSl { decimal GetFqSl(); }

    public static class QtxmJeExtension
    {
        /// <summary>The amount of an other-items row.</summary>
        public static decimal GetQtxmJe(this IQtxmJe row) => row.Je;
    }
    public interface IXmZbcl
    {
        int Id { get; set; }
        /// <summary>The project material (indicator or difference/control-price) the row stands for.</summary>
        ZaoJia_Zbcl XmZbcl { get; }
    }

    /// <summary>A line of a quota's auxiliary pricing program (辅助计价程序).</summary>
    public class FuZhu_Jjcx : Expand.IExpandModel
    {
        public ExpandModel ExpandModel { get; set; } = new ExpandModel();
        /// <summary>The program line it shows, its rate at first, its price and amount.</summary>
        public ZaoJia_GC_JjcxMx Jjcx { get; set; }
        public decimal InitFl { get; set; }
        public decimal Dj { get; set; }
        public decimal Hj { get; set; }
    }

    /// <summary>A quantity link (工程量关联): a quota (GldeId) whose quantity follows a row (BaseId) by a factor.</summary>
    public class ZaoJia_GC_GclGl
    {
        public int GldeId { get; set; }
        public int BaseId { get; set; }
        public decimal Xs { get; set; }
    }

    /// <summary>A fee quota's rule (安装费用).</summary>
    public class ZaoJia_De_Azfy
    {
        /// <summary>The quota library of the rule and where its fee row goes (计取位置: 指定清单, 对应清单, 指定措施, …).</summary>
        public string DekID { get; set; }
        public string Jqwz { get; set; }
        /// <summary>The fee quota's code, the range of quota codes it covers (起始/终止定额, e.g. 4-1 to 4-99), and its rate (%) of their labour.</summary>
        public string Bh { get; set; }
        public string Qsbh { get; set; }
        public string Jsbh { get; set; }
        public decimal Fl { get; set; }
    }

    /// <summary>A machinery-unit rule (单位估价).</summary>
    public class ZaoJia_De_Dwgj
    {
    }

    /// <summary>A variable of a quantity formula.</summary>
    public class ZaoJia_GC_GcljssBl
    {
    }

    /// <summary>A conversion (换算) applied to a quota.</summary>
    public class ZaoJia_GC_HuanSuan
    {
        public List<ZaoJia_GC_HuanSuan> ListGlHs { get; set; }
        /// <summary>The kind of conversion (0 by hand), the property it changed and the value before.</summary>
        public byte HsLb { get; set; }
        public string BoundPropertyName { get; set; }
        public string oldValue { get; set; }
        /// <summary>The text of the conversion as the quota shows it.</summary>
        public string HuansuanSm { get; set; }
    }

    /// <summary>A unit's rcj summary row.</summary>
    public class ZaoJia_GC_Rcjhz
    {
        /// <summary>The project rcj and its quantity in the unit.</summary>
        public int RcjId { get; set; }
        public decimal Sl { get; set; }
    }

    /// <summary>A material-statistics detail row (材料统计).</summary>
    public class SclbMx : Expand.IExpandModel
    {
        public string Mc { get; set; }
        public string Dw { get; set; }
        public byte ScBj { get; set; }
        public ExpandModel ExpandModel { get; set; } = new ExpandModel();
    }

    /// <summary>A bill item of the bill library (清单项目).</summary>
    public class ZaoJia_Qd_Qdxm
    {
        public string Bh { get; set; }
        public string Mc { get; set; }
        public string Dw { get; set; }
    }
}

namespace Alvorio.ZaoJia.NetCore.WPF.Core
{
    /// <summary>The host's observable list.</summary>
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
    }

    /// <summary>A row of the quantity-source view (用表数据).</summary>
    public class YbsjModel
    {
        /// <summary>The bill row it shows, its level and parent row, its quantity, price and amount.</summary>
        public Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GC_Zhys BaseData { get; set; }
        public int Level { get; set; }
        public object Parent { get; set; }
        public decimal Sl { get; set; }
        public decimal Dj { get; set; }
        public decimal Hj { get; set; }
    }
}

namespace Alvorio.ZaoJia.NetCore.WPF.Core.Model
{
    /// <summary>The grids' view rows.</summary>
    /// <summary>A row of the compare view (对比): a row and the row it is compared with, and whether it is chosen.</summary>
    public class CompareZhysView
    {
        public ZaoJia_GC_Zhys BaseDataSource { get; set; }
        public CompareZhysView TagetView { get; set; }
        public bool State { get; set; }
    }

    public class ZaoJia_GC_Zhys_View
    {
        public ZaoJia_GC_Zhys BaseData { get; set; }
    }

    public class ZaoJia_GC_Dezc_View
    {
        public ZaoJia_GC_Dezc BaseData { get; set; }
    }

    public class ZaoJia_GC_Rcjhz_View
    {
        public ZaoJia_Rcj BaseData { get; set; }
        public bool Visible { get; set; } = true;
        public byte ShowMode { get; set; }
    }

    public class ZaoJia_GC_XmRcjHz_View
    {
        public ZaoJia_Rcj BaseData { get; set; }
        public bool Visible { get; set; } = true;
        public decimal Sl { get; set; }
        /// <summary>The unit rcj it gathers.</summary>
        public List<ZaoJia_Rcj> SourceDataList { get; set; }
    }

    /// <summary>A tab of the rcj tree (人材机类别): its setting, whether it is a period row, the periods selected.</summary>
    public class RcjLeibie_View
    {
        public RcjLeibie BaseData { get; set; }
        public bool IsFqRow { get; set; }
        public RcjFqRange SelRcjFq { get; set; }
    }

    public class RcjLeibie
    {
        public string Leibie { get; set; }
        public string Bm { get; set; }
    }

    public class RcjFqRange
    {
        public int StartQs { get; set; } = 1;
        public int EndQs { get; set; } = 1;
    }
}

namespace Alvorio.ZaoJia.NetCore.ControlFunctions.ViewFunctions
{
    /// <summary>A row of the large-machinery view (大型机械).</summary>
    public class DxjxViewItem
    {
        public decimal SL { get; set; }
    }
}

namespace Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions
{
    /// <summary>The composition base functions of a node.</summary>
    public interface IDezcBaseFunctions
    {
        InterfaceAndModel.Model.ZaoJia_GcBase CurrentGc { get; }

        /// <summary>Deletes compositions of a quota by Id; the ones really deleted.</summary>
        void DeleteListCommon(int ysId, int[] dezcIdList, ref List<InterfaceAndModel.Model.ZaoJia_GC_Dezc> realDeleteList);
    }
}

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model
{
    /// <summary>Row kinds (ZhysLb) and measure kinds (Cslb) by name.</summary>
    public enum ZhysLbType : byte { 定额行 = 0, 清单行 = 1, 遍号行 = 4 }
    public enum EnumZhysLb { 主材料 = 5, 主设备 = 6, 辅材料 = 7 }
    public enum CslbType : byte { 工程措施 = 1 }
    /// <summary>The purchase kind (采购类别, CgLb) of a quota.</summary>
    public enum CgLbType : byte { 主材 = 1 }
    public static class ZhysLb { public const byte 定额 = 0; public const byte DwgcSummary = 9; }
    public enum ZhysLx : byte { Adjust = 6 }
    public enum EnumZhMxLx : byte { YsGlzc = 1 }
    public static class ZbJsType { public const byte 盲段 = 3; }

    /// <summary>Node kinds (Lb) by name.</summary>
    public enum GcType : byte { XmGc = 1, DxGc = 2, ZhyGc = 3 }
    public enum EnumHtLb { Gc = 3, CustomVoucher = 5 }
    public static class EnumGclb { public const byte 单位工程 = 3; }
    public enum EpGsgcLb : byte { JzxxDwgc = 3 }
    public enum EnumGcState { XmCreateMode, 采购商 }

    /// <summary>Edit flags.</summary>
    public static class GcEditFlagType { public const int ReadOnly = 1; }
    public enum eEditFlag { 修改清单定额 = 1 }
    public static class FlagType { public const int Cut = 3; }

    /// <summary>An rcj's detail kind (RcjLbMx) of main materials and equipment; the supply mode (供货方式) of owner-supplied materials.</summary>
    public static class RcjLbMx { public const byte Zcsb = 1; }
    public enum GhfsEnum : byte { Jgcl = 1 }
    public enum RcjHzShowModeEnum { Fbfxhcsxm, Fbfx, Csxm }
    public enum EnumChangeType { Normal, UndoRedo }

    /// <summary>Member names the module's change records use.</summary>
    public static class ZaoJiaMember
    {
        public const string DwgcRcjDictionary = nameof(DwgcRcjDictionary);
        public const string IsTc = nameof(IsTc);
    }

    /// <summary>Tables by their old names.</summary>
    public static class ZaoJia_EpDataTypes
    {
        public const Alvorio.NetCore.Factory.EpDataType Qtxm = Alvorio.NetCore.Factory.EpDataType.ZaoJia_GC_Qtxm;
        public const Alvorio.NetCore.Factory.EpDataType Zlje = Alvorio.NetCore.Factory.EpDataType.ZaoJia_GC_Zlje;
        public const Alvorio.NetCore.Factory.EpDataType Zygczg = Alvorio.NetCore.Factory.EpDataType.ZaoJia_GC_Zygczg;
    }

    public static class DataStruct
    {
        public const Alvorio.NetCore.Factory.EpDataType Gc_Qfbl = Alvorio.NetCore.Factory.EpDataType.ZaoJia_GC_Qfbl;
    }
}
