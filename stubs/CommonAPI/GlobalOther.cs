// Stand-in for the host platform's global flags (Alvorio.ZaoJia.NetCore.CommonAPI).
namespace Alvorio.ZaoJia.NetCore.CommonAPI
{
    public static class GlobalOther
    {
        /// <summary>True while the host applies (应用) project rcj to the units.</summary>
        public static bool IsYyXmRcjing { get; set; }

        /// <summary>How the last copy is pasted: 0 as a link (same fee rates required), 1 as a copy.</summary>
        public static int PasteType { get; set; } = 1;
    }
}
