using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Interfaces;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Models;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers
{
    /// <summary>Where a settlement or audit calculation reads and writes its values: the settlement (Js) or the audited (Sh) and submitted (Ss) data.</summary>
    public interface IJsshCalculateConfig
    {
        IPropertyConfig PropertyConfig { get; }
        IPropertyConfig CreateFqPropertyConfig(int fq);
        bool CheckIsHtn(ZaoJia_GcBase gc);
        bool CheckIsHtn(ZaoJia_GC_Zhys zhys);
        GcJsCommon GetJsshCommon(ZaoJia_GcBase gc, bool isSs = false);
        decimal GetGcJsshZzj(ZaoJia_GcBase gc, bool isSs = false);
        string GetGcJsshZzjDwhzXmlb(ZaoJia_GcBase gc);
        void SetGcJsshZzj(ZaoJia_GcBase gc, decimal zzj, bool isSs = false);
        ZhysJsCommon GetJsshCommon(ZaoJia_GC_Zhys zhys);
        bool CheckIsSpecial(ZaoJia_GC_Zhys zhys);
        DezcJsCommon GetJsshCommon(ZaoJia_GC_Dezc dezc);
        DezcJsCommon GetSsCommon(ZaoJia_GC_Dezc dezc);
        byte GetDataType(ZaoJia_GC_Dwhz dwhz);
        XmRcjJsCommon GetJsshCommon(ZaoJia_Rcj rcj);
        RcjJsCommon GetJsshRcjCommon(ZaoJia_Rcj rcj, ZaoJia_GcBase gc);
        void AfterCalculate(ZaoJia_GcBase gc);
        IList<ZaoJia_GC_Dwhz> FilterDwhzList(IList<ZaoJia_GC_Dwhz> dwhzList);
        bool IsHtwGcTc(ZaoJia_GcBase gc);
        bool NeedCalDjJjcx(ZaoJia_GC_Zhys zhys);
    }

    /// <summary>The 是否匹配 flags of audited bill rows: where the audited code, name or description (项目特征) differs from the submitted one.</summary>
    public class IsMatchHelper
    {
        public virtual void UpdateYssIsMatch(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys = null)
        {
            foreach (ZaoJia_GC_Zhys row in zhys != null ? new[] { zhys } : gc.GetFbfxList().Concat(gc.GetCsxmList()))
            {
                var sh = row.GetShCommon();
                var ss = row.GetBackup().DataDictionary.ContainsKey("Ss") ? row.GetBackup().Get("Ss") : null;
                sh.IsNotPpBh = ss != null && ss.Bh != row.Bh;
                sh.IsNotPpMc = ss != null && ss.Mc != row.Mc;
                sh.IsNotPpQdtz = ss != null && ss.Qdtz != row.Qdtz;
            }
        }
    }
}

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.PropertyHelper
{
    /// <summary>The property-injection configurations of a calculation: budget fields sent to the settlement or the audited values.</summary>
    public class PropertyInjectHelper
    {
        public virtual IPropertyConfig GetDefaultPropertyConfig() => new DefaultPropertyInjectConfig();

        public virtual IPropertyConfig GetJsPropertyConfig() => new JsPropertyInjectConfig
        {
            CreateZhysPropertyChangeFunc = zhys => new JsZhysPropertyInject(zhys, zhys.GetJsCommon()),
            CreateDezcPropertyChangeFunc = dezc => new JsDezcPropertyInject(dezc, dezc.GetJsCommon()),
        };

        public virtual IPropertyConfig GetShPropertyConfig() => new ShPropertyInjectConfig
        {
            CreateZhysPropertyChangeFunc = zhys => new ShZhysPropertyInject(zhys, zhys.GetShCommon()),
            CreateDezcPropertyChangeFunc = dezc => new ShDezcPropertyInject(dezc, dezc.GetShCommon()),
        };
    }
}

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Enums
{
    /// <summary>How a measure item priced as a whole is worked out (JsType): 0 base × rate; FormulaHj its own price and amount;
    /// HjFormula base × rate, or the amount kept by hand when its link to the base is broken.</summary>
    public enum EnumType : byte { FormulaHj = 1, HjFormula = 2 }

    /// <summary>The totals a unit-summary line may carry (its DataType when it adjusts prices).</summary>
    public enum DwhzJsshDataTypeEnum : byte { GcFbFxRcjJe = 1, GcFbFxRcjJc = 2, GcFbFxRcjSc = 3 }

    /// <summary>How an rcj class adjusts its price (RCJTZFS of its tab): 0 by the price difference (价差), 1 against the control price (招审价); other values are the host's other modes.</summary>
    public enum RcjTzfsEnum : byte { Jc = 0, Zsj = 1 }
}

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models
{
    /// <summary>How a budget-audit measure item priced as a whole is worked out (JsType).</summary>
    public enum EnumZhysJsshType : byte { 原始单价送审 = 0, 原预算规则 = 1, 原始合价送审 = 2 }
}

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces
{
    /// <summary>What a bill row's settlement and audit expands share: inside the contract (合同内), priced by a special rule (特殊项).</summary>
    public interface IZhysJsshExpand
    {
        bool IsHtn { get; set; }
        bool IsSpecial { get; set; }
    }

    /// <summary>The quantities an rcj gathers in a unit (or one period of it): all, of the bill and of the measures, and those that adjust prices.</summary>
    public interface IJsshRcjSl
    {
        decimal Sl { get; set; }
        decimal FbfxSl { get; set; }
        decimal CsxmSl { get; set; }
        decimal TcSl { get; set; }
        decimal FbfxTcSl { get; set; }
        decimal CsxmTcSl { get; set; }
    }
}

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Enums
{
    /// <summary>Which materials a main-material setting (主要材料) takes.</summary>
    public enum TypeEnum
    {
        全部 = 0,
        前10 = 1,
        辅材 = 2,
        ZdSetZyx = 3,
    }

    /// <summary>How a period (分期) edit runs: an ordinary edit, or the rcj summary's contract-internal details.</summary>
    public enum EditFqEnum { NormalEdit, RcjshHtnMx }

    /// <summary>The fee-rate kinds of a row's pricing program: labour, material, machinery, main material.</summary>
    public enum EnumFlType { RG_FL, CL_FL, JX_FL, ZC_FL }


}

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers
{
    /// <summary>Helpers of the module's models (used with using static).</summary>
    public static class GcModelHelper
    {
    }

    /// <summary>Helpers of quantity kinds (工程量类别).</summary>
    public static class GclbKindHelper
    {
    }
}

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers
{
    /// <summary>Fixed names of the module.</summary>
    public static class StaticVar
    {
        /// <summary>The property path of a grid row's bill values (its BaseData's settlement, or with isSh audit, copy).</summary>
        public static string GetJsshFieldNameBefore_WithBaseData(bool isSh = false)
            => isSh ? "BaseData.ExpandModel[ZhysShExpand].DataDictionary[Sh]." : "BaseData.ExpandModel[ZhysJsExpand].DataDictionary[Js].";
    }
}

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models
{
    /// <summary>The settlement mode of a bill row (JsType) under a contracting model.</summary>
    public enum JsTypeType : byte { 执行项目部 = 1, 承包模式下非执行项目部 = 2 }


    /// <summary>The levels (Cch) of the other-items tables' fixed rows.</summary>
    public static class EnuQtxmCch { public const int 其他项目 = 0; }
    public static class EnuZygczgCch { public const int 合同内工程 = 0; }
    public static class EnuZljeCch { public const int 现场签证 = 1; public const int 无量项目 = 2; }

    /// <summary>Row kinds (ZhysLb) a move keeps apart: bill items, divisions, quotas.</summary>
    public static class EnuZhysLb { public const byte Up = 1; public const byte Up2 = 4; public const byte Down = 0; }
}
