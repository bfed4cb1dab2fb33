namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers
{
    /// <summary>A fee-rate line that a conversion adds: its code and name.</summary>
    public class QfblConfig
    {
        public QfblConfig(string fyBh, string fyMc)
        {
            FyBh = fyBh;
            FyMc = fyMc;
        }

        public string FyBh { get; }
        public string FyMc { get; }
    }
}
