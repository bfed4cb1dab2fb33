namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models
{
    /// <summary>The compare-audit (对比审核) state of a row.</summary>
    public enum EnumDbShState
    {
        None, Original, Change, Passed, Add, Matched_success, Delete, Replace, Ss, Sh, Remove, New, Equal, Js,
        InsertFromSs, AutoPlace, Yrw, TcDel, ShTg, Redundant, IsNew, InAddNoCsData, DqfShAndResult, Deleted, D, init,
        YSD, Wsh, UseJsh, Update, UnCommitted, UnChange, ShZeng, ShRemove, Saved, Reduce, OriginalYs, Modify,
        MatchedNotEqual, Match, LXTZ, Jssh_DbSn, Jhcx, InAdd, Ht, CGBC, BackDataResume, 清单部分, Insert, 签名, 不参与对比, 取费项被删除, 合同内, 新增取费项, 正常, 项目经理审核,
        删除, 修改, 待对比, 允许修改, 管理员不存在显示, 独有, 材料单价表团体标准表独有,
        定额组价, 无需审核, 双不变, 单审核不变,
    }
}

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models
{
    /// <summary>Where the compare audit of a unit stands.</summary>
    public enum EnumShGcState { None, MatchFinish }

    /// <summary>The module's names of the host's tables.</summary>
    public static class EnumJsshDataType
    {
        public const Alvorio.NetCore.Factory.EpDataType Spxcqz = Alvorio.NetCore.Factory.EpDataType.ZaoJia_GC_Spxcqz;
    }
}

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Enum
{
    /// <summary>The submitted and the audited copy of a row's values.</summary>
    public enum EnumSsOrSh { Ss, Sh }
}
