// Stand-ins for the host platform's tree and table helpers (Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model): a unit's
// tables by name, the project tree, and the bill tree of a table (Parent/Children, levels).
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model
{
    /// <summary>Kinds of bill rows (ZhysLb): 0 quota, 1 bill item, 2 measure item, 4 division (分部), 5 main material/equipment.</summary>
    public enum EnumZhysType : byte { De = 0, Qd = 1, Cs = 2, Fyde = 3, Fb = 4, Zcsb = 5, 定额子目 = 1 }

    /// <summary>Where a new row goes.</summary>
    public enum EnumInsertZhys { Insert, 新增在后, SiblingNext, 同级行 }

    public static class GcTableExtension
    {
        /// <summary>The bill and measure rows; the quantity links; the other items (all levels); the unit's rcj; the price lock (XMGK/LockZhdj); the node's ancestors.</summary>
        public static List<ZaoJia_GC_Zhys> GetFbfxAndCsxmList(this ZaoJia_GcBase gc) => gc.GetFbfxList().Concat(gc.GetCsxmList()).ToList();
        public static ListEx<ZaoJia_GC_GclGl> GetGclGlList(this ZaoJia_GcBase gc) => (ListEx<ZaoJia_GC_GclGl>)gc.GcData(EpDataType.ZaoJia_GC_GclGl);
        public static ListEx<ZaoJia_GC_Qtxm> GetQtxmListAll(this ZaoJia_GcBase gc, bool isAll) => gc.GetQtxmList();
        public static ListEx<ZaoJia_Rcj> GetDwgcRcjhzMxList(this ZaoJia_GcBase gc) => new ListEx<ZaoJia_Rcj>(gc.GetXmRcjList().Where(o => o.LstRefGId?.Contains(gc.GId) == true));
        public static bool GetLockZhdj(this ZaoJia_GcBase gc) => gc.Xm.GetValue("XMGK", "LockZhdj") == "true";
        public static List<ZaoJia_GcBase> GetParent(this ZaoJia_GcBase gc, IEnumerable<ZaoJia_GcBase> tree)
        {
            var result = new List<ZaoJia_GcBase>();
            for (var parent = gc.Parent(tree); parent != null; parent = parent.Parent(tree)) result.Insert(0, parent);
            return result;
        }

        /// <summary>Project settings of the pricing: 分部分项分开 (XMGK/FCBFS), the quota-pricing mode (XMGK/DejjMode) and whether
        /// it prices by quota (定额计价, XMGK/IsDejj), the unit's multi-fee mode (DWGC/DuoQuFeiMode), the fee-set mark (XMGK/QFY).</summary>
        public static string GetFcbfs(this ZaoJia_GcBase gc) => gc.Xm.GetValue("XMGK", "FCBFS") ?? "0";
        public static string DejjMode(this ZaoJia_GcBase gc) => gc.Xm.GetValue("XMGK", "DejjMode") ?? "0";
        public static bool IsDejj(this ZaoJia_GcBase gc) => gc.Xm.GetValue("XMGK", "IsDejj") == "true";
        public static string DuoQuFeiMode(this ZaoJia_GcBase gc) => gc.GetValue("DWGC", "DuoQuFeiMode") ?? "0";
        public static string GetQfyMark(this ZaoJia_GcBase gc) => gc.Xm.GetValue("XMGK", "QFY") ?? "0";

        /// <summary>The pricing method (计价方法) of the node's project: project info XMGK/JJFF, else the node's mode.</summary>
        public static string GetJjff(this ZaoJia_GcBase gc) => gc.Xm.GetValue("XMGK", "JJFF") ?? gc.GcMode.ToString();

        public static ListEx<ZaoJia_GC_Zhys> GetFbfxList(this ZaoJia_GcBase gc) => (ListEx<ZaoJia_GC_Zhys>)gc.GcData(EpDataType.ZaoJia_GC_Zhys);
        public static ListEx<ZaoJia_GC_Zhys> GetCsxmList(this ZaoJia_GcBase gc) => (ListEx<ZaoJia_GC_Zhys>)gc.GcData(EpDataType.ZaoJia_GC_Csxm);
        /// <summary>The measure rows priced by unit (单价措施, Cslb 1).</summary>
        public static ListEx<ZaoJia_GC_Zhys> GetDjcsList(this ZaoJia_GcBase gc) => new ListEx<ZaoJia_GC_Zhys>(gc.GetCsxmList().Where(ZhysExtension.IsDjcs));
        public static ListEx<ZaoJia_GC_Qtxm> GetQtxmList(this ZaoJia_GcBase gc) => (ListEx<ZaoJia_GC_Qtxm>)gc.GcData(EpDataType.ZaoJia_GC_Qtxm);
        public static ListEx<ZaoJia_GC_Zlje> GetZljeList(this ZaoJia_GcBase gc) => (ListEx<ZaoJia_GC_Zlje>)gc.GcData(EpDataType.ZaoJia_GC_Zlje);
        public static ListEx<ZaoJia_GC_Zygczg> GetZygczgList(this ZaoJia_GcBase gc) => (ListEx<ZaoJia_GC_Zygczg>)gc.GcData(EpDataType.ZaoJia_GC_Zygczg);
        public static ListEx<ZaoJia_GC_Jrg> GetJrgList(this ZaoJia_GcBase gc) => (ListEx<ZaoJia_GC_Jrg>)gc.GcData(EpDataType.ZaoJia_GC_Jrg);
        public static ListEx<ZaoJia_GC_Zcbfwf> GetZcbfwfList(this ZaoJia_GcBase gc) => (ListEx<ZaoJia_GC_Zcbfwf>)gc.GcData(EpDataType.ZaoJia_GC_Zcbfwf);
        public static ListEx<ZaoJia_GC_Spxcqz> GetSpxcqzList(this ZaoJia_GcBase gc) => (ListEx<ZaoJia_GC_Spxcqz>)gc.GcData(EpDataType.ZaoJia_GC_Spxcqz);
        public static ListEx<ZaoJia_GC_Dwhz> GetDwhzList(this ZaoJia_GcBase gc) => (ListEx<ZaoJia_GC_Dwhz>)gc.GcData(EpDataType.ZaoJia_GC_Dwhz);

        /// <summary>The project's rcj by Id: one dictionary per project, brought up to date on each call and on each rcj added.</summary>
        public static Dictionary<int, ZaoJia_Rcj> GetXmRcjDic(this ZaoJia_GcBase gc)
        {
            var dic = gc.Xm.XmRcjDic;
            dic.Clear();
            foreach (ZaoJia_Rcj rcj in gc.GetXmRcjList()) dic[rcj.Id] = rcj;
            return dic;
        }

        public static bool TryGetDezcListByYsid(this ZaoJia_GcBase gc, int id, out ListEx<ZaoJia_GC_Dezc> list) => gc.GetDezcDic().TryGetValue(id, out list);

        /// <summary>Each quota's compositions with their rcj, by quota Id.</summary>
        public static Dictionary<int, List<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>>> GetAllDezcRcj(this ZaoJia_GcBase gc)
        {
            var rcj = gc.GetXmRcjDic();
            return gc.GetDezcDic().ToDictionary(p => p.Key, p => p.Value.Where(d => rcj.ContainsKey(d.RcjId))
                .Select(d => Tuple.Create(d, rcj[d.RcjId])).ToList());
        }

        /// <summary>The nodes under a node, in the project tree list.</summary>
        public static List<T> Children<T>(this ZaoJia_GcBase gc, IEnumerable<T> tree) where T : ZaoJia_GcBase => tree.Where(o => o.ParentGId == gc.GId && o != gc).ToList();

        public static T Parent<T>(this ZaoJia_GcBase gc, IEnumerable<T> tree) where T : ZaoJia_GcBase => tree.FirstOrDefault(o => o.GId == gc.ParentGId && o != gc);

        /// <summary>-1 when the node lies deeper (higher Lb) than the other, 0 on the same level, 1 above it.</summary>
        public static int CompareGcLevel(this ZaoJia_GcBase gc, ZaoJia_GcBase other) => gc.Lb > other.Lb ? -1 : gc.Lb == other.Lb ? 0 : 1;

        /// <summary>Gives a node a new GId.</summary>
        public static void ResetGcId(this ZaoJia_GcBase gc, string gid) => gc.GId = gid;

        /// <summary>Sets the project and node of each composition (they are kept per node here, so nothing to change).</summary>
        public static void SetGuid(this ListEx<ZaoJia_GC_Dezc> list, string projectGuid, string gcGuid) { }
    }

    public static class ZhysExtension
    {
        /// <summary>A measure priced by unit (单价措施, Cslb 1).</summary>
        public static bool IsDjcs(this ZaoJia_GC_Zhys zhys) => zhys.Cslb == 1;

        /// <summary>A fee quota (费用定额): priced from the other rows.</summary>
        public static bool IsFyDe(this ZaoJia_GC_Zhys zhys) => zhys.ZhysLb == (byte)EnumZhysType.Fyde;

        public static bool IsFb(this ZaoJia_GC_Zhys zhys) => zhys?.ZhysLb == (byte)EnumZhysType.Fb;

        /// <summary>A row at the top of its table (no parent).</summary>
        public static bool IsZhysListTop(this ZaoJia_GC_Zhys zhys) => zhys.Parent == null;

        public static List<ZaoJia_GC_Zhys> GetZhysChildren(this ZaoJia_GC_Zhys zhys) => zhys.Children.OfType<ZaoJia_GC_Zhys>().ToList();

        /// <summary>The rows under a row, depth first (with the row itself first when asked).</summary>
        public static List<T> Descendants<T>(this ParentAndChildren row, bool includeSelf) where T : ParentAndChildren
        {
            var result = new List<T>();
            if (includeSelf && row is T self) result.Add(self);
            foreach (ParentAndChildren child in row.Children)
            {
                result.AddRange(child.Descendants<T>(true));
            }
            return result;
        }

        public static List<ZaoJia_GC_Dezc> Descendants(this ZaoJia_GC_Dezc row, bool includeSelf) => row.Descendants<ZaoJia_GC_Dezc>(includeSelf);

        /// <summary>The rows and the rows under them, each once.</summary>
        public static List<T> Descendants<T>(this IEnumerable<T> rows, bool includeSelf) where T : ParentAndChildren
            => rows.SelectMany(o => o.Descendants<T>(includeSelf)).Distinct().ToList();

        /// <summary>The rows of a table under a row by ParentId, at every level (with the row itself when asked).</summary>
        public static List<T> GetAllDescendants<T>(this T row, IEnumerable<T> list, bool includeSelf = false) where T : ParentAndChildren
        {
            var result = includeSelf ? new List<T> { row } : new List<T>();
            foreach (T child in list.Where(o => o.ParentId == row.Id && o != row)) result.AddRange(child.GetAllDescendants(list, true));
            return result;
        }

        /// <summary>The rows under a row get their levels (Cch) from their parents; their places in the table stay as they are.</summary>
        public static void RebuildLevelByZhysParent(this ZaoJia_GC_Zhys zhys, IList<ZaoJia_GC_Zhys> source)
        {
            void Level(ParentAndChildren parent)
            {
                foreach (ParentAndChildren child in parent.Children)
                {
                    child.Cch = parent.Cch + 1;
                    Level(child);
                }
            }
            Level(zhys);
        }

        public static int CountDescendants(this ParentAndChildren row) => row.Descendants<ParentAndChildren>(false).Count;

        /// <summary>Compares tree levels (Cch): null on the same level, true when the row lies above the other, false when deeper.</summary>
        public static bool? CompareLevel(this ParentAndChildren row, ParentAndChildren other) => row.Cch == other.Cch ? (bool?)null : row.Cch < other.Cch;

        /// <summary>The row adopts as its children the rows handed to it that lie deeper (Cch) than it; rows of its level are left as they are.</summary>
        public static void RebuildParentAndChildren<T>(this ParentAndChildren row, IEnumerable<T> rows) where T : ParentAndChildren
        {
            foreach (T child in rows.Where(o => row.CompareLevel(o) == true)) row.RebuildParentAndChildren(child);
        }

        public static void RebuildParentAndChildren(this ParentAndChildren row, ParentAndChildren child)
        {
            child.Parent = row;
            child.ParentId = row.Id;
            if (!row.Children.Contains(child)) row.Children.Add(child);
        }

        /// <summary>Gives a copied row a new Id in the node (the rows under it keep theirs).</summary>
        public static void ResetZhysId(this ZaoJia_GC_Zhys zhys, ZaoJia_GcBase gc)
        {
            zhys.ParentId = zhys.Parent?.Id ?? zhys.ParentId;
            gc.SetDataID(zhys);
        }
    }
}
