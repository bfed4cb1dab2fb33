namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models
{
    /// <summary>The compare-audit (对比审核) state of a row.</summary>
    public enum EnumDbShState
    {
        None, Original, Change, Passed, Add, Matched_success, Delete, Replace, Ss, Sh, Remove, New, Equal, Js,
        InsertFromSs, AutoPlace, Yrw, TcDel, ShTg, Redundant, IsNew, InAddNoCsData, DqfShAndResult, Deleted, D, init,
        YSD, Wsh, UseJsh, Update, UnCommitted, UnChange, ShZeng, ShRemove, Saved, Reduce, OriginalYs, Modify,
        MatchedNotEqual, Match, LXTZ, Jssh_DbSn, Jhcx, InAdd, Ht, CGBC, BackDataResume,
    }
}
