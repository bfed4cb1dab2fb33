// Stand-in for the host platform's per-node functions (Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions).
using System.Linq;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

namespace Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions
{
    /// <summary>The functions of one project node.</summary>
    public interface IGcFunctions_STD
    {
        ZaoJia_GcBase CurrentGc { get; }
        IRcjFunctions_STD Rcj { get; }

        /// <summary>A copy of an rcj, not yet in any list.</summary>
        ZaoJia_Rcj Clone(ZaoJia_Rcj rcj);
    }

    public interface IRcjFunctions_STD
    {
        /// <summary>Adds an rcj to the project's rcj with a new Id; returns it.</summary>
        ZaoJia_Rcj InsertCloneRcjIntoList(ZaoJia_Rcj rcj, bool isCheckSame, bool isRefresh);
    }

    public class GcFunctions_STD : IGcFunctions_STD, IRcjFunctions_STD
    {
        public GcFunctions_STD(ZaoJia_GcBase gc) => CurrentGc = gc;

        public ZaoJia_GcBase CurrentGc { get; }

        public IRcjFunctions_STD Rcj => this;

        public ZaoJia_Rcj Clone(ZaoJia_Rcj rcj) => rcj.DeepCopyWithSerialize();

        public ZaoJia_Rcj InsertCloneRcjIntoList(ZaoJia_Rcj rcj, bool isCheckSame, bool isRefresh)
        {
            var list = CurrentGc.GetXmRcjList();
            rcj.Id = list.Select(o => o.Id).DefaultIfEmpty().Max() + 1;
            list.Add(rcj);
            CurrentGc.Xm.XmRcjDic[rcj.Id] = rcj;
            return rcj;
        }
    }
}
