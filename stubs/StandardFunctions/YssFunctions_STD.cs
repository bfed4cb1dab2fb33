// Stand-in for the host platform's budget-sheet functions (Alvorio.ZaoJia.NetCore.StandardFunctions).
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

namespace Alvorio.ZaoJia.NetCore.StandardFunctions
{
    public class YssFunctions_STD
    {
        private static readonly YssFunctions_STD Instance = new YssFunctions_STD();

        public static YssFunctions_STD GetInstance() => Instance;

        private static ZaoJia_GcBase Gc(string gcGuid)
            => GlobalZaoJia.ZaoJiaData.Values.SelectMany(d => d.LstXmTree).First(g => g.GcGuid == gcGuid);

        /// <summary>Renumbers the bill items (清单序号) of a unit project: 1, 2, … in list order.</summary>
        public void SetQdxhAll(string gcGuid) => Renumber(Gc(gcGuid).GcData(EpDataType.ZaoJia_GC_Zhys) as IList<ZaoJia_GC_Zhys>);

        /// <summary>Renumbers the measure items (措施序号) of a unit project.</summary>
        public void SetCsxhAll(string gcGuid) => Renumber(Gc(gcGuid).GcData(EpDataType.ZaoJia_GC_Csxm) as IList<ZaoJia_GC_Zhys>);

        /// <summary>The bill rows (lb 0) or measure rows (lb 1) of a unit project.</summary>
        public ListEx<ZaoJia_GC_Zhys> GetYssItems(string gcGuid, int lb)
            => (ListEx<ZaoJia_GC_Zhys>)Gc(gcGuid).GcData(lb == 0 ? EpDataType.ZaoJia_GC_Zhys : EpDataType.ZaoJia_GC_Csxm);

        /// <summary>Inserts a blank row of a kind into the bill (Cslb 0) or measure table, at an index (-1: at the end).</summary>
        public ZaoJia_GC_Zhys InsertBlank(ZaoJia_GcBase gc, EnumInsertZhys mode, int index, byte cslb, byte zhysLb, int cch, bool isTop)
        {
            var rows = (ListEx<ZaoJia_GC_Zhys>)gc.GcData(cslb == 0 ? EpDataType.ZaoJia_GC_Zhys : EpDataType.ZaoJia_GC_Csxm);
            var row = new ZaoJia_GC_Zhys { Cslb = cslb, ZhysLb = zhysLb, Cch = cch, IsBlank = true };
            gc.SetDataID(row);
            rows.Insert(index < 0 || index > rows.Count ? rows.Count : index, row);
            return row;
        }

        /// <summary>Inserts a blank measure row (总价措施, Cslb 2) after the given count of them.</summary>
        public ZaoJia_GC_Zhys InsertBlankCsmx(string gcGuid, EnumInsertZhys mode, int count, byte zhysLb, int cch)
        {
            ZaoJia_GcBase gc = Gc(gcGuid);
            var rows = (ListEx<ZaoJia_GC_Zhys>)gc.GcData(EpDataType.ZaoJia_GC_Csxm);
            var row = new ZaoJia_GC_Zhys { Cslb = 2, ZhysLb = zhysLb, Cch = cch, IsBlank = true };
            gc.SetDataID(row);
            rows.Insert(System.Math.Min(count, rows.Count), row);
            return row;
        }

        /// <summary>Makes a row a division (分部) at a level.</summary>
        public void SetFb(string gcGuid, ZaoJia_GC_Zhys row, int cch)
        {
            row.ZhysLb = (byte)EnumZhysType.Fb;
            row.Cch = cch;
        }

        /// <summary>A main-material/equipment row's quantity and price: the quota's quantity times the composition's, at the rcj's price.</summary>
        public void SetZcsb_Gcl_Zhdj(ZaoJia_GcBase gc, ZaoJia_GC_Zhys row, ZaoJia_GC_Dezc dezc, ZaoJia_Rcj rcj, bool isLock)
        {
            int deId = gc.GetDezcDic().FirstOrDefault(p => p.Value.Contains(dezc)).Key;
            decimal deSl = gc.GetFbfxList().Concat(gc.GetCsxmList()).FirstOrDefault(o => o.Id == deId)?.Yssl ?? 0;
            row.Hl = dezc.Sl;
            row.Yssl = deSl * dezc.Sl;
            row.Q = row.Yssl.ToString(System.Globalization.CultureInfo.InvariantCulture);
            row.Zhdj = rcj.Xxj;
            row.Zhhj = (row.Yssl * row.Zhdj).Round(2);
        }

        /// <summary>The decimal places of a quota's quantity by its unit: none for counted units, three for tonnes, else two.</summary>
        public int GetGuiFanGclWs_De(ZaoJia_GcBase gc, string dw)
        {
            string unit = (dw ?? "").TrimStart('0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '.');
            if (unit == "t" || unit == "吨") return 3;
            return new[] { "个", "件", "根", "套", "台", "组", "块", "项", "樘", "座", "株", "处" }.Contains(unit) ? 0 : 2;
        }

        /// <summary>A quota whose quantity follows its bill item's: the bill's quantity times the quota's content (含量), counted per its conversion factor.</summary>
        public void EditSl_Glde(ZaoJia_GcBase gc, ZaoJia_GC_Zhys de, bool isRefresh)
        {
            if (de.Hl == 0 || !(de.Parent is ZaoJia_GC_Zhys qd)) return;
            de.Yssl = (qd.Yssl * de.Hl).Round(GetGuiFanGclWs_De(gc, de.Dw));
            de.Cysl = de.Yssl * de.Zhxs;
            de.Q = de.Cysl.ToString("G0", System.Globalization.CultureInfo.InvariantCulture);
        }

        private static void Renumber(IList<ZaoJia_GC_Zhys> rows)
        {
            int xh = 0;
            foreach (ZaoJia_GC_Zhys qd in rows.Where(o => o.ZhysLb == 1)) qd.Xh = ++xh;
        }
    }
}
