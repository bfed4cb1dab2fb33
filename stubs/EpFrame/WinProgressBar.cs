// Stand-in for the host platform's progress window (Alvorio.ZaoJia.NetCore.WPF.EpFrame): no window here; it keeps the progress.
namespace Alvorio.ZaoJia.NetCore.WPF.EpFrame
{
    public static class WinProgressBar
    {
        public static string Title { get; private set; }
        public static int Value { get; private set; }

        public static void Start(string title, bool isCancel, bool isTopMost)
        {
            Title = title;
            Value = 0;
        }

        public static void AddValue(int value) => Value += value;

        public static void End(string message) => Title = null;
    }
}
