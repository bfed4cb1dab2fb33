// Stand-in for the host platform's budget-sheet functions (Alvorio.ZaoJia.NetCore.StandardFunctions).
using System;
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
        public ListEx<ZaoJia_GC_Zhys> GetYssItems(string gcGuid, int lb = 3) => GetItems(Gc(gcGuid), (byte)lb);

        /// <summary>Inserts a blank row of a kind into the bill (Cslb 0) or measure table, at an index (-1: at the end).</summary>
        public ZaoJia_GC_Zhys InsertBlank(ZaoJia_GcBase gc, EnumInsertZhys mode, int index, byte cslb, byte zhysLb = 1, int cch = 1, bool isTop = false)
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

        private static IList<ZaoJia_GC_Zhys> Table(ZaoJia_GcBase gc, ZaoJia_GC_Zhys row) => row.Cslb == 0 ? gc.GetFbfxList() : gc.GetCsxmList();

        private static ZaoJia_GC_Zhys Blank(ZaoJia_GcBase gc, byte cslb, int cch, IList<ZaoJia_GC_Zhys> list, int index)
        {
            var row = new ZaoJia_GC_Zhys { Cslb = cslb, Cch = cch, IsBlank = true, ZhysLb = (byte)EnumZhysType.Qd };
            gc.SetDataID(row);
            list.Insert(index < 0 || index > list.Count ? list.Count : index, row);
            return row;
        }

        /// <summary>A blank row at the end of a table (of a measure kind), or after a row; before or after a row (isForward: before).</summary>
        public ZaoJia_GC_Zhys AddBlankToWhere(ZaoJia_GcBase gc, byte cslb, IList<ZaoJia_GC_Zhys> list) => Blank(gc, cslb, 1, list, list.Count);
        public ZaoJia_GC_Zhys AddBlankToWhere_Sp(ZaoJia_GcBase gc, ZaoJia_GC_Zhys sel, byte cslb, IList<ZaoJia_GC_Zhys> list) => Blank(gc, cslb, sel?.Cch ?? 1, list, list.IndexOf(sel) + 1);
        public ZaoJia_GC_Zhys InsertBlankToWhere(ZaoJia_GcBase gc, ZaoJia_GC_Zhys sel, IList<ZaoJia_GC_Zhys> list, bool isForward)
            => Blank(gc, sel?.Cslb ?? 0, sel?.Cch ?? 1, list, list.IndexOf(sel) + (isForward ? 0 : 1));
        public ZaoJia_GC_Zhys InsertBlankCsToWhere(ZaoJia_GcBase gc, ZaoJia_GC_Zhys sel, IList<ZaoJia_GC_Zhys> list, object insertTarget)
            => Blank(gc, sel?.Cslb ?? 2, sel?.Cch ?? 1, list, list.IndexOf(sel) + 1);

        /// <summary>The rows of a node by kind: 0 bill items, 1 measures, otherwise all.</summary>
        public ListEx<ZaoJia_GC_Zhys> GetItems(ZaoJia_GcBase gc, byte lb)
            => lb == 0 ? gc.GetFbfxList() : lb == 1 ? gc.GetCsxmList() : new ListEx<ZaoJia_GC_Zhys>(gc.GetFbfxList().Concat(gc.GetCsxmList()));

        /// <summary>A composition of a quota with its rcj.</summary>
        public Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj> GetDezcAndRcj_Tuple_SingleDe(string gcGuid, int ysId, int dezcId)
            => CommonFunctions_STD.GetInstance().GetGcFunctions(Gc(gcGuid)).Dezc[ysId, dezcId];

        /// <summary>Puts the main-material/equipment row (主材/设备) of a composition into the sheet, under its quota.</summary>
        public void InsertZcsbForDezc(string gcGuid, int ysId, int dezcId, bool isRefresh)
        {
            var gc = Gc(gcGuid);
            var dezcRcj = GetDezcAndRcj_Tuple_SingleDe(gcGuid, ysId, dezcId);
            var de = GetItems(gc, 3).FirstOrDefault(o => o.Id == ysId);
            if (dezcRcj != null && de != null) InsertZcsbToYssCommon(gcGuid, gc, ysId, de, dezcId, dezcRcj);
        }

        /// <summary>Deletes the main-material/equipment row (主材/设备) a composition brought into the sheet.</summary>
        public void DeleteZcSbForDezc(ZaoJia_GcBase gc, int ysId, int glzcsbId)
            => DeleteYss(gc.GcGuid, GetItems(gc, 3).Where(o => o.Id == glzcsbId).ToList(), true, false);

        /// <summary>The rows of the Ids, found (true when all are).</summary>
        public bool CanCopyYss_Common(string gcGuid, List<int> ids, out List<ZaoJia_GC_Zhys> rows)
        {
            var all = GetItems(Gc(gcGuid), 3);
            rows = all.Where(o => ids.Contains(o.Id)).ToList();
            return rows.Count == ids.Count;
        }

        /// <summary>Rows may go without asking when none of them has rows under it.</summary>
        public bool CanDeleteDirectly(string gcGuid, List<ZaoJia_GC_Zhys> rows) => rows.All(o => o.Children.Count == 0);

        /// <summary>Deletes rows (and with isDelChild the rows under them) and their compositions; the row to select next.</summary>
        public ZaoJia_GC_Zhys DeleteYss(string gcGuid, List<ZaoJia_GC_Zhys> rows, bool isDelChild, bool isNeedCheckDelete = true)
        {
            ZaoJia_GcBase gc = Gc(gcGuid);
            ZaoJia_GC_Zhys next = null;
            foreach (ZaoJia_GC_Zhys row in rows)
            {
                var table = Table(gc, row);
                var gone = isDelChild ? row.Descendants<ZaoJia_GC_Zhys>(true) : new List<ZaoJia_GC_Zhys> { row };
                int index = table.IndexOf(row);
                foreach (ZaoJia_GC_Zhys item in gone)
                {
                    table.Remove(item);
                    gc.GetDezcDic().Remove(item.Id);
                    (item.Parent as ZaoJia_GC_Zhys)?.Children.Remove(item);
                }
                next = index >= 0 && index < table.Count ? table[index] : table.LastOrDefault();
            }
            return next;
        }

        /// <summary>Drops a row's quantity formula lines; the quantity-link rows of deleted quotas.</summary>
        public void ClearJssOfZhys(string gcGuid, ZaoJia_GC_Zhys zhys) => Gc(gcGuid).GetGclJssDic().Remove(zhys.Id);
        public void DeleteHntDe_Common(ZaoJia_GcBase gc, List<ZaoJia_GC_GclGl> links) => gc.GetGclGlList().RemoveAll(links.Contains);

        /// <summary>A code edit: the library lookup of the new code is the host's; nothing here to look up.</summary>
        public void EditBh(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, string oldBh)
        {
        }

        /// <summary>A code check (0: the code may stand); the library lookup is the host's, so every code may stand here.</summary>
        public byte EditBh(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, string oldBh, out string errorText)
        {
            errorText = string.Empty;
            return 0;
        }

        /// <summary>A row's counted quantity (常规工程量) edited from an old to a new value: the row takes the new one, its quantity
        /// that by the conversion factor, its formula the number.</summary>
        public void EditYssSl(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, decimal oldCysl, object newCysl, bool isRefresh, int mode, bool isUndo = false, bool isCal = false, object args = null)
        {
            decimal cysl = Convert.ToDecimal(newCysl, System.Globalization.CultureInfo.InvariantCulture);
            zhys.Cysl = cysl;
            zhys.Yssl = zhys.Zhxs == 0 ? cysl : cysl / zhys.Zhxs;
            zhys.Q = cysl.ToString("G0", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>A quantity formula (计算式) typed: the row's counted quantity is its value, the quantity that by the conversion factor;
        /// the quotas under a bill item whose quantity follows it by content (含量) follow.</summary>
        public void EditQ(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, string oldQ, string newQ, int isBreakGl = 0)
        {
            zhys.Q = newQ;
            if (!decimal.TryParse(Convert.ToString(GlobalData.CalcEngine.Evaluate(newQ), System.Globalization.CultureInfo.InvariantCulture),
                    System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal cysl)) return;
            zhys.Cysl = cysl;
            zhys.Yssl = zhys.Zhxs == 0 ? cysl : cysl / zhys.Zhxs;
            if (zhys.ZhysLb == 1) foreach (ZaoJia_GC_Zhys de in zhys.Children.OfType<ZaoJia_GC_Zhys>().Where(o => o.ZhysLb == 0).ToList()) EditSl_Glde(gc, de, false);
        }

        /// <summary>A price edit (综合单价 or its parts): the row's price takes the value, its total the price by the quantity.</summary>
        public void EditZhdj(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, string propName, object oldValue, object newValue)
        {
            zhys.Zhdj = Convert.ToDecimal(newValue, System.Globalization.CultureInfo.InvariantCulture);
            zhys.Zhhj = (zhys.Zhdj * zhys.Yssl).Round(2);
        }

        /// <summary>A unit edit (its conversion to the counted unit is the library's: none here).</summary>
        public void EditDw(string gcGuid, ZaoJia_GC_Zhys zhys, string propName, string oldDw, int mode) { }

        /// <summary>A quantity rounded to the decimals its unit takes.</summary>
        public decimal GetGuiFanGcl(ZaoJia_GcBase gc, decimal sl, string dw) => sl.Round(GetGuiFanGclWs_De(gc, dw));

        /// <summary>A main-material row's price follows to its composition (the composition's price is the rcj's here).</summary>
        public void TongBuDezc_ForYssZcsb(string gcGuid, ZaoJia_GC_Zhys zhys, string propName) { }

        /// <summary>Deletes rows as the sheet's delete does; 1 when deleted.</summary>
        public int DeleteYss_MainWindow(ZaoJia_GcBase gc, List<ZaoJia_GC_Zhys> rows, bool isAsk)
        {
            DeleteYss(gc.GcGuid, rows, true, false);
            return 1;
        }

        /// <summary>The rows copied (Copy), put in after a place of a node (Paste); the new rows.</summary>
        private static List<ZaoJia_GC_Zhys> _copied = new List<ZaoJia_GC_Zhys>();

        public void Copy_Yss(string gcGuid, List<int> ids, bool isCut, bool isCopyChildren)
        {
            var rows = GetItems(Gc(gcGuid), 3).Where(o => ids.Contains(o.Id)).ToList();
            _copied = rows.Concat(isCopyChildren ? rows.SelectMany(o => o.Descendants<ZaoJia_GC_Zhys>(false)) : Enumerable.Empty<ZaoJia_GC_Zhys>())
                .Distinct().Select(o => o.DeepCopyWithSerialize()).ToList();
        }

        public List<ZaoJia_GC_Zhys> PasteInsertRow(string sourceGcGuid, string targetGcGuid, int index, byte cslb, bool isCut, bool a, bool b, bool c, int mode)
        {
            ZaoJia_GcBase gc = Gc(targetGcGuid);
            var table = cslb == 0 ? gc.GetFbfxList() : gc.GetCsxmList();
            var ids = new Dictionary<int, int>();
            var rows = new List<ZaoJia_GC_Zhys>();
            foreach (ZaoJia_GC_Zhys copy in _copied)
            {
                var row = copy.DeepCopyWithSerialize();
                int oldId = row.Id;
                row.Cslb = cslb;
                gc.SetDataID(row);
                ids[oldId] = row.Id;
                row.ParentId = ids.TryGetValue(row.ParentId, out int parent) ? parent : 0;
                table.Insert(Math.Min(index++, table.Count), row);
                rows.Add(row);
            }
            CommonAPI.CommonFunctions.GetInstance().ResetRelationShip(table);
            return rows;
        }

        /// <summary>A bill item's quantity as the sum of its quotas'.</summary>
        public void HuiZongQdGclCommon(ZaoJia_GcBase gc, ZaoJia_GC_Zhys de, decimal sl)
        {
            if (de.Parent is ZaoJia_GC_Zhys qd) qd.Yssl = qd.Children.OfType<ZaoJia_GC_Zhys>().Where(o => o.ZhysLb == 0).Sum(o => o.Yssl);
        }

        /// <summary>A supplementary quota (补充定额) of a code, name and unit, under a bill item or in place of a quota.</summary>
        public void InsertBcDeWhenSelectQd_ForCall(ZaoJia_GcBase gc, ZaoJia_GC_Zhys newDe, ZaoJia_GC_Zhys qd, string bh, string mc, string dw, bool isDlf, object dezcRcj)
        {
            (newDe.Bh, newDe.Mc, newDe.Dw, newDe.ZhysLb, newDe.Cch, newDe.Cslb) = (bh, mc, dw, (byte)0, qd.Cch + 1, qd.Cslb);
            gc.SetDataID(newDe);
            var table = Table(gc, qd);
            table.Insert(table.IndexOf(qd) + 1 + qd.Descendants<ZaoJia_GC_Zhys>(false).Count, newDe);
            qd.RebuildParentAndChildren(newDe);
        }

        public void InsertBcDeWhenSelectDe_ForCall(ZaoJia_GcBase gc, ZaoJia_GC_Zhys de, string bh, string mc, string dw, bool isDlf, object dezcRcj, string oldBh, bool isFromEditBh)
            => (de.Bh, de.Mc, de.Dw) = (bh, mc, dw);

        /// <summary>Brings back deleted rows (of the node's deleted-row table) after the selected row.</summary>
        public List<ZaoJia_GC_Zhys> InsertDelQddeToYss(string gcGuid, List<int> ids, int selYssId, bool isFbfx)
        {
            ZaoJia_GcBase gc = Gc(gcGuid);
            var deleted = (IList<ZaoJia_GC_Zhys>)gc.GcData(EpDataType.ZaoJia_GC_HisZhys);
            var table = isFbfx ? gc.GetFbfxList() : gc.GetCsxmList();
            var rows = deleted.Where(o => ids.Contains(o.Id)).ToList();
            int index = table.FindIndex(o => o.Id == selYssId) + 1;
            foreach (ZaoJia_GC_Zhys row in rows)
            {
                deleted.Remove(row);
                table.Insert(index++, row);
            }
            return rows;
        }

        /// <summary>A main-material/equipment row for a composition, after its quota.</summary>
        public void InsertZcsbToYssCommon(string gcGuid, ZaoJia_GcBase gc, int ysid, ZaoJia_GC_Zhys de, int dezcId, Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj> dezcRcj)
        {
            var row = new ZaoJia_GC_Zhys { ZhysLb = (byte)EnumZhysType.Zcsb, Cslb = de.Cslb, Cch = de.Cch + 1, Bh = dezcRcj.Item2.Bh, Mc = dezcRcj.Item2.Mc, Dw = dezcRcj.Item2.Dw };
            gc.SetDataID(row);
            var table = Table(gc, de);
            table.Insert(table.IndexOf(de) + 1, row);
            dezcRcj.Item1.GlzcsbId = row.Id;
            SetZcsb_Gcl_Zhdj(gc, row, dezcRcj.Item1, dezcRcj.Item2, false);
        }

        public void SetZcsb_Gcl_Zhdj_Common(ZaoJia_GcBase gc, ZaoJia_GC_Zhys row, ZaoJia_GC_Dezc dezc, ZaoJia_Rcj rcj, bool needCalSl_De) => SetZcsb_Gcl_Zhdj(gc, row, dezc, rcj, false);

        /// <summary>A quota lies under a bill item that is among the rows.</summary>
        public bool IsDeInQd(ZaoJia_GC_Zhys de, IList<ZaoJia_GC_Zhys> rows) => de.ZhysLb != 0 || rows.Contains(de.Parent as ZaoJia_GC_Zhys);

        /// <summary>Rows read from an Excel sheet, put in at their places; no quota library is here to check their codes against.</summary>
        public bool LoadExcel_Fbfx(ZaoJia_GcBase gc, bool isDelZc, List<Tuple<int, ZaoJia_GC_Zhys>> newRows, ListEx<ZaoJia_GC_Zhys> allFbfx, ListEx<ZaoJia_GC_Zhys> allCsxm,
            List<ZaoJia_GC_Zhys> fbfx, List<ZaoJia_GC_Zhys> csxm, int fbfxIndex, int csxmIndex, out List<Tuple<int, ZaoJia_GC_Zhys>> unknownDe)
        {
            unknownDe = new List<Tuple<int, ZaoJia_GC_Zhys>>();
            foreach (var (index, row) in newRows)
            {
                gc.SetDataID(row);
                var table = row.Cslb == 0 ? allFbfx : allCsxm;
                table.Insert(Math.Min(index, table.Count), row);
            }
            return true;
        }

        /// <summary>A batch price edit: each row takes its new price (综合单价) and amount.</summary>
        public void PlEditZhdjCommon(IList<ZaoJia_GC_Zhys> rows, IList<decimal> prices, bool isGcl, bool isRcjHl, bool isGlfLr, bool isTzRg, bool isTzZc, bool isTzSb, bool isTzFc,
            bool isTzJx, bool isTzGlf, bool isTzLr, bool isTzZg, bool isTzJg, bool isTzJp, bool isTzCe, bool isTzDwzs, bool isTzDlf, ZaoJia_GcBase gc, ZaoJia_GcBase tempGc)
        {
            for (int i = 0; i < rows.Count && i < prices.Count; i++)
            {
                rows[i].Zhdj = prices[i];
                rows[i].Zhhj = (rows[i].Zhdj * rows[i].Yssl).Round(2);
            }
        }

        /// <summary>A quota's quantity from its bill item's (times a unit factor); the same, as the host grid asks.</summary>
        public void ResetDeQ(string gcGuid, ZaoJia_GC_Zhys de, ZaoJia_GC_Zhys qd, decimal dwHsxs) => EditYssSl(Gc(gcGuid), de, qd.Yssl * dwHsxs, null, false, 0, false, false, null);
        public void SetDeQByQd_ForCall(string gcGuid, ZaoJia_GC_Zhys de)
        {
            if (de.Parent is ZaoJia_GC_Zhys qd) ResetDeQ(gcGuid, de, qd, de.Hl == 0 ? 1 : de.Hl);
        }

        /// <summary>A quota's quantity: Sl × Xs at the unit's decimals (the budget quantity, or with IsYssl false the counted one); the new quantity.</summary>
        public decimal SetDeSl(ZaoJia_GcBase gc, ZaoJia_GC_Zhys de, decimal sl, decimal xs, bool isYssl = true, bool isChange = true)
        {
            decimal value = (sl * xs).Round(GetGuiFanGclWs_De(gc, de.Dw));
            if (isYssl)
            {
                de.Yssl = value;
                de.Cysl = value * de.Zhxs;
            }
            else
            {
                de.Cysl = value;
                de.Yssl = de.Zhxs == 0 ? value : value / de.Zhxs;
            }
            de.Q = de.Cysl.ToString("G0", System.Globalization.CultureInfo.InvariantCulture);
            return value;
        }

        /// <summary>A row's pricing-program rate of a kind from another row: the rates are the host's pricing program, not kept on rows here.</summary>
        public void SetJjcxFl_Zhys(ZaoJia_GC_Zhys target, ZaoJia_GC_Zhys source, object kind)
        {
        }

        /// <summary>A pasted row's quantity, counted quantity and formula.</summary>
        public void SetYssSlAndQ_ForPaste(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, decimal sl, decimal cysl, string jss) => (zhys.Yssl, zhys.Cysl, zhys.Q) = (sl, cysl, jss);

        /// <summary>A row takes a library bill item's code, name and unit.</summary>
        public void ThZhysUseQdxm(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, ZaoJia_Qd_Qdxm qdxm) => (zhys.Bh, zhys.Mc, zhys.Dw) = (qdxm.Bh, qdxm.Mc, qdxm.Dw);
        public void ThZhysUseQdxm(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, ZaoJia_Qd_Qdxm qdxm, int mode, object changeTreeData) => ThZhysUseQdxm(gc, zhys, qdxm);

        /// <summary>A copied row takes the copied formula lines of its source.</summary>
        public void YsInsertGclJss_ForCopy(Dictionary<int, IList<ZaoJia_GC_Gcljss>> jss, Dictionary<int, IList<ZaoJia_GC_GcljssBl>> jssBl, string gcGuid, ZaoJia_GC_Zhys zhys, ZaoJia_GC_Zhys source)
        {
            if (jss != null && jss.TryGetValue(source.Id, out var lines)) Gc(gcGuid).GetGclJssDic()[zhys.Id] = new ListEx<ZaoJia_GC_Gcljss>(lines.Select(o => o.DeepCopyWithSerialize()));
        }

        /// <summary>A budget price load (载价): each rcj in the list takes the loaded price (tax excluded / included) and its source (area and date).</summary>
        public List<ZaoJia_Rcj> ZjInfoToRcj(ZaoJia_GcBase gc, List<ZaoJia_Rcj> rcjList, Dictionary<int, Tuple<decimal, decimal, string, string, string, string, string, Tuple<bool>>> info,
            Func<string, string> formatDateTime, Func<string, string> interceptDateTime, string description = null)
        {
            foreach (ZaoJia_Rcj rcj in rcjList)
            {
                if (!info.TryGetValue(rcj.Id, out var price)) continue;
                (rcj.Xxj, rcj.HsXxj) = (price.Item1, price.Item2);
                rcj.Jgly = price.Item5 + "(" + (interceptDateTime?.Invoke(price.Item7) ?? price.Item7) + ")";
            }
            return rcjList;
        }

        private static void Renumber(IList<ZaoJia_GC_Zhys> rows)
        {
            int xh = 0;
            foreach (ZaoJia_GC_Zhys qd in rows.Where(o => o.ZhysLb == 1)) qd.Xh = (++xh).ToString();
        }
    }
}
