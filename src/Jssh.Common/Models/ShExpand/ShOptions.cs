using System;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand
{
    /// <summary>Where an audit project stands.</summary>
    [Flags]
    public enum EnumShProjectState
    {
        None = 0, Need = 1, 更新数据 = 2, 加电审核更新数据 = 4, ShxxBaocunzhong = 8, Js_UnSave = 16, YsZc = 32, YsSc = 64,
        SjShDb = 128, SjShPch = 256, YSShDb = 512, YSShPch = 1024, WBD = 2048, ZaojiaYs = 4096,
    }
}

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand.Options
{
    /// <summary>Which copies a settlement→audit conversion makes: the submitted (Ss), the audited (Sh), or both.</summary>
    public sealed class JsDataToShOptions
    {
        public static readonly JsDataToShOptions SsOnly = new JsDataToShOptions(true, false);
        public static readonly JsDataToShOptions ShOnly = new JsDataToShOptions(false, true);
        public static readonly JsDataToShOptions SsAndSh = new JsDataToShOptions(true, true);
        /// <summary>The audited copy, the project staying a settlement.</summary>
        public static readonly JsDataToShOptions JsAndSh = new JsDataToShOptions(false, true);

        private JsDataToShOptions(bool isSs, bool isSh)
        {
            IsSs = isSs;
            IsSh = isSh;
        }

        public bool IsSs { get; }
        public bool IsSh { get; }
    }
}
