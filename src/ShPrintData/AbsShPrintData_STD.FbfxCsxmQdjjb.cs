/*
 * Builds the printable row list for a settlement statement by reading project rows from
 * DicGcSource, choosing some of them by the codes in filtersId, and mapping each one to a
 * FbfxAndCsxm row. The method runs in two passes that share state. The first pass covers the
 * ljgczhys rows, and code "5" (without "6") returns after it. The second pass covers the Cslb 2
 * rows of ljgccsxm and appends them to the same list. Both passes share four open-subtotal slots
 * (ch/cz/de/dj, each paired with a subtotal row), the setXh counter and lastXh. After the second
 * pass, optional total rows are added and the Xh/Bh columns can be renumbered or prefixed across
 * the whole list.
 */
using System.Collections.Generic;
using System.Linq;

using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.ShPrintData
{
    public abstract partial class AbsShPrintData_STD
    {
        /// <summary>
        /// 结算书分部分项明细表用
        /// </summary>
        public virtual object GetFbfxAndCsxmQdjjb(ZaoJia_GcBase _Gc, string[] filtersId)
        {
            // The output list that is returned. It holds the rows of both passes in order, with
            // subtotal, detail and total rows inserted between them.
            List<FbfxAndCsxm> jsFbxmZhysCommon = new();

            // The source rows for the first pass. It stays empty when filtersId contains "6" but
            // not "5", so the first pass then adds nothing.
            IList<ZaoJia_GC_Zhys> jsFbxmZhysCommonGc = new List<ZaoJia_GC_Zhys>();

            // isDict is set by code "7". When it is set, heading rows keep their plain Mc instead
            // of getting the Bh prefix.
            var isDict = false;
            // isSbf is set by code "3". It turns on the heading subtotal rows that GetFbxj creates
            // and that are appended when their heading closes. Because it can only be set when
            // filtersId is non-null, every filtersId.Contains call inside an isSbf block is
            // reached with a non-null array.
            var isSbf = false;
            // isJsfbfxqdFz is set by code "18". With it, ZhysLb 1 rows whose ZjJe is 0 are left
            // out of the list, and the remaining ZhysLb 1 rows are numbered 1, 2, 3… through
            // setXh.
            var isJsfbfxqdFz = false;
            var setXh = 0;
            // isTotal is set by code "17", isChecked11 by "11" (detail rows from gclglCommonGc)
            // and isChecked12 by "12" (second-pass Xh offset by lastXh).
            var isTotal = false;
            var isChecked11 = false;
            var isChecked12 = false;
            // lastXh keeps the last non-null Xh of a first-pass row. Code "12" later adds it to
            // the second-pass numbers so that their numbering continues after the first pass.
            string lastXh = null;
            // isDexhsort is set by code "14". When the list is renumbered, the counter restarts at
            // 1 after each ZhysLb 3 row.
            var isDexhsort = false;

            // The as cast gives null if the entry has another type, and gclglCommonGc is
            // dereferenced only when code "11" is set. That code therefore needs this entry to be
            // a DictionaryEx<int, ListEx<ZaoJia_GC_Gcljss>>.
            var gclglCommonGc = DicGcSource[EpDataType.ljgcgclgl] as DictionaryEx<int, ListEx<ZaoJia_GC_Gcljss>>;
            // isType5contd becomes true only in the "2" branch. When it is true, first-pass
            // heading rows and second-pass ZhysLb 4 rows get an empty Xh.
            var isType5contd = false;
            if (filtersId != null && filtersId.Length > 0)
            {
                if (filtersId.Contains("14"))
                {
                    isDexhsort = true;   //重排序号
                }
                if (filtersId.Contains("7"))
                {
                    isDict = true;
                }
                // The branches are else-if. "6" without "5" means no first-pass rows, then "1" is
                // tested before "2", and the last branch applies when neither is present. If "5"
                // and "6" are both present, the check falls through to the "1"/"2" tests.
                if (filtersId.Contains("6") && !filtersId.Contains("5"))
                {
                    jsFbxmZhysCommonGc = new List<ZaoJia_GC_Zhys>();
                }
                else if (filtersId.Contains("1"))
                {
                    isType5contd = false;
                    // Code "1" keeps ZhysLb 3 headings only at Cch 1, plus ZhysLb 1 rows that are
                    // not deleted. Each nested assignment below replaces this list as a whole and
                    // does not extend it, so the innermost matching code decides the result.
                    jsFbxmZhysCommonGc = (DicGcSource[EpDataType.ljgczhys] as IList<ZaoJia_GC_Zhys>).Where(o => (o.ZhysLb == 3 && o.Cch == 1) || (o.ZhysLb == 1 && o.IsDel == false)).ToList();
                    if (filtersId.Contains("8"))
                    {
                        if (filtersId.Contains("15"))
                        {
                            // Code "8" with "15" adds ZhysLb 0 rows at any Cch. Because && binds
                            // tighter than ||, the IsDel test here applies only to the ZhysLb 0
                            // clause, so deleted ZhysLb 1 rows pass.
                            jsFbxmZhysCommonGc = (DicGcSource[EpDataType.ljgczhys] as IList<ZaoJia_GC_Zhys>).Where(o => (o.ZhysLb == 3 && o.Cch == 1) || o.ZhysLb == 1 || (o.ZhysLb == 0 && o.IsDel == false)).ToList();
                            if (filtersId.Contains("13"))
                            {
                                // Code "13" also adds ZhysLb 5 rows. Only that clause checks
                                // IsDel, so ZhysLb 0 and 1 rows pass even when deleted.
                                jsFbxmZhysCommonGc = (DicGcSource[EpDataType.ljgczhys] as IList<ZaoJia_GC_Zhys>).Where(o => (o.ZhysLb == 3 && o.Cch == 1) || o.ZhysLb == 1 || (o.ZhysLb == 0) || (o.ZhysLb == 5 && o.IsDel == false)).ToList();
                            }
                        }
                        else
                        {
                            // Without "15", ZhysLb 0 rows are kept only at Cch 0 and only when not
                            // deleted.
                            jsFbxmZhysCommonGc = (DicGcSource[EpDataType.ljgczhys] as IList<ZaoJia_GC_Zhys>).Where(o => (o.ZhysLb == 3 && o.Cch == 1) || o.ZhysLb == 1 || (o.ZhysLb == 0 && o.Cch == 0 && o.IsDel == false)).ToList();
                            if (filtersId.Contains("13"))
                            {
                                jsFbxmZhysCommonGc = (DicGcSource[EpDataType.ljgczhys] as IList<ZaoJia_GC_Zhys>).Where(o => (o.ZhysLb == 3 && o.Cch == 1) || o.ZhysLb == 1 || ((o.ZhysLb == 0 || o.ZhysLb == 5) && o.Cch == 0 && o.IsDel == false)).ToList();
                            }
                        }
                    }
                    else
                    {
                        if (filtersId.Contains("13"))
                        {
                            // Code "13" without "8" adds ZhysLb 5 rows. This list applies no IsDel
                            // test at all.
                            jsFbxmZhysCommonGc = (DicGcSource[EpDataType.ljgczhys] as IList<ZaoJia_GC_Zhys>).Where(o => (o.ZhysLb == 3 && o.Cch == 1) || o.ZhysLb == 1 || o.ZhysLb == 5).ToList();
                        }
                    }
                }
                else if (filtersId.Contains("2"))
                {
                    isType5contd = true;
                    // Code "2" keeps ZhysLb 3 headings at every Cch level, unlike "1", which keeps
                    // only Cch 1.
                    jsFbxmZhysCommonGc = (DicGcSource[EpDataType.ljgczhys] as IList<ZaoJia_GC_Zhys>).Where(o => (o.ZhysLb == 3) || (o.ZhysLb == 1 && o.IsDel == false)).ToList();
                    if (filtersId.Contains("8"))
                    {
                        if (filtersId.Contains("15"))
                        {
                            jsFbxmZhysCommonGc = (DicGcSource[EpDataType.ljgczhys] as IList<ZaoJia_GC_Zhys>).Where(o => (o.ZhysLb == 3) || (o.ZhysLb == 1) || ((o.ZhysLb == 0 && o.IsDel == false))).ToList();
                            if (filtersId.Contains("13"))
                            {
                                // && binds tighter than ||, so IsDel is checked only for ZhysLb 5
                                // rows. Rows with ZhysLb 3, 1 or 0 pass whether deleted or not.
                                jsFbxmZhysCommonGc = (DicGcSource[EpDataType.ljgczhys] as IList<ZaoJia_GC_Zhys>).Where(o => (o.ZhysLb == 3) || (o.ZhysLb == 1) || (o.ZhysLb == 0) || (o.ZhysLb == 5) && o.IsDel == false).ToList();
                            }
                        }
                        else
                        {
                            jsFbxmZhysCommonGc = (DicGcSource[EpDataType.ljgczhys] as IList<ZaoJia_GC_Zhys>).Where(o => (o.ZhysLb == 3) || (o.ZhysLb == 1) || ((o.ZhysLb == 0) && (o.Cch == 0) && o.IsDel == false)).ToList();
                            if (filtersId.Contains("13"))
                            {
                                jsFbxmZhysCommonGc = (DicGcSource[EpDataType.ljgczhys] as IList<ZaoJia_GC_Zhys>).Where(o => (o.ZhysLb == 3) || (o.ZhysLb == 1) || ((o.ZhysLb == 0 || o.ZhysLb == 5) && (o.Cch == 0) && o.IsDel == false)).ToList();
                            }
                        }
                    }
                    else
                    {
                        if (filtersId.Contains("13"))
                        {
                            jsFbxmZhysCommonGc = (DicGcSource[EpDataType.ljgczhys] as IList<ZaoJia_GC_Zhys>).Where(o => (o.ZhysLb == 3) || (o.ZhysLb == 1) || (o.ZhysLb == 5)).ToList();
                        }
                    }
                }
                else
                {
                    isType5contd = false;
                    // With neither "1" nor "2", no ZhysLb 3 headings are selected, so the subtotal
                    // logic of the first pass never opens a heading here.
                    jsFbxmZhysCommonGc = (DicGcSource[EpDataType.ljgczhys] as IList<ZaoJia_GC_Zhys>).Where(o => o.ZhysLb == 1 && o.IsDel == false).ToList();
                    if (filtersId.Contains("8"))
                    {
                        if (filtersId.Contains("15"))
                        {
                            jsFbxmZhysCommonGc = (DicGcSource[EpDataType.ljgczhys] as IList<ZaoJia_GC_Zhys>).Where(o => (o.ZhysLb == 1) || (o.ZhysLb == 0 && o.IsDel == false)).ToList();
                            if (filtersId.Contains("13"))
                            {
                                // In this list only the ZhysLb 5 clause carries the IsDel test.
                                jsFbxmZhysCommonGc = (DicGcSource[EpDataType.ljgczhys] as IList<ZaoJia_GC_Zhys>).Where(o => (o.ZhysLb == 1) || (o.ZhysLb == 0) || (o.ZhysLb == 5 && o.IsDel == false)).ToList();
                            }
                        }
                        else
                        {
                            jsFbxmZhysCommonGc = (DicGcSource[EpDataType.ljgczhys] as IList<ZaoJia_GC_Zhys>).Where(o => (o.ZhysLb == 1) || ((o.ZhysLb == 0) && (o.Cch == 0) && o.IsDel == false)).ToList();
                            if (filtersId.Contains("13"))
                            {
                                jsFbxmZhysCommonGc = (DicGcSource[EpDataType.ljgczhys] as IList<ZaoJia_GC_Zhys>).Where(o => (o.ZhysLb == 1) || (((o.ZhysLb == 0 || o.ZhysLb == 5) && (o.Cch == 0) && o.IsDel == false))).ToList();
                            }
                        }
                    }
                    else
                    {
                        if (filtersId.Contains("13"))
                        {
                            jsFbxmZhysCommonGc = (DicGcSource[EpDataType.ljgczhys] as IList<ZaoJia_GC_Zhys>).Where(o => (o.ZhysLb == 1 || o.ZhysLb == 5)).ToList();
                        }
                    }
                }
                // The following codes only set flags and are read independently of the
                // row-selection branch above.
                if (filtersId.Contains("3"))
                {
                    isSbf = true;
                }

                if (filtersId.Contains("11"))
                {
                    isChecked11 = true;
                }
                if (filtersId.Contains("12"))
                {
                    isChecked12 = true;
                }
                if (filtersId.Contains("17"))
                {
                    isTotal = true;
                }
                if (filtersId.Contains("18"))
                {
                    isJsfbfxqdFz = true;
                }
            }
            else
            {
                // With no codes, every non-deleted ljgczhys row of any ZhysLb is used, and all
                // flags stay false.
                jsFbxmZhysCommonGc = (DicGcSource[EpDataType.ljgczhys] as IList<ZaoJia_GC_Zhys>).Where(o => o.IsDel == false).ToList();
            }
            // Each of ch/cz/de/dj holds the Id of the open heading at Cch 0/1/2/3, and -1 means
            // none. A value >= 0 counts as open. The paired subtotal rows are fbzj (Cch 0), fb
            // (Cch 1), fw (Cch 2) and fq (Cch 3).
            int ch = -1, cz = -1, de = -1, dj = -1;
            FbfxAndCsxm fbzj = new FbfxAndCsxm(), fb = new FbfxAndCsxm(), fw = new FbfxAndCsxm(), fq = new FbfxAndCsxm();

            for (int i = 0; i < jsFbxmZhysCommonGc.Count; i++)
            {
                var zhyscommon = jsFbxmZhysCommonGc[i];
                // Only an Mc that equals "" skips the row. A null Mc does not, and the second pass
                // has no such skip.
                if (zhyscommon.Mc == "")
                {
                    continue;
                }
                var p1 = new FbfxAndCsxm();
                // AutoCopy produces the print row from the source row. The lines below then
                // overwrite the quantity and amount fields with values from the backup copy and
                // the Ss/Sh data.
                p1 = zhyscommon.AutoCopy<ZaoJia_GC_Zhys, FbfxAndCsxm>();
                p1.Aqwm = zhyscommon.Aqwmsgf;
                // Yssl, Zhdj and Zhhj come from GetHtBackup, while the differences below subtract
                // the live zhyscommon.Yssl.
                p1.Yssl = zhyscommon.GetHtBackup().Yssl;
                p1.Zhdj = zhyscommon.GetHtBackup().Zhdj;
                p1.Zhhj = zhyscommon.GetHtBackup().Zhhj;
                if (zhyscommon.IsHasNoSsData() == false)
                {
                    p1.SsYssl = zhyscommon.GetSsCommon().Sl;
                    p1.SsZhdj = zhyscommon.GetSsCommon().Dj;
                    p1.SsZhhj = zhyscommon.GetSsCommon().Hj;
                    // Difference from the live quantity. For example, an Ss Sl of 120 against a
                    // Yssl of 100 gives an SshtLc of 20. The field is left as copied when
                    // IsHasNoSsData is true.
                    p1.SshtLc = zhyscommon.GetSsCommon().Sl - zhyscommon.Yssl;
                    p1.SshtLcBl = zhyscommon.GetSsCommon().Lcbl;
                }
                if (zhyscommon.IsHasNoSdData() == false)
                {
                    p1.ShYssl = zhyscommon.GetShCommon().Sl;
                    p1.ShZhdj = zhyscommon.GetShCommon().Dj;
                    p1.ShZhhj = zhyscommon.GetShCommon().Hj;
                    p1.ShhtLc = zhyscommon.GetShCommon().Sl - zhyscommon.Yssl;
                    p1.ShhtLcBl = zhyscommon.GetShCommon().Lcbl;
                }
                // The change between the two sides. With ShhtLc 15 and SshtLc 20, JsLc is -5. ZjJe
                // works the same way on the totals: ShZhhj 800 against SsZhhj 1000 gives -200.
                p1.JsLc = p1.ShhtLc - p1.SshtLc;
                p1.ZjJe = p1.ShZhhj - p1.SsZhhj;
                // ZjSm is read from GetShCommon without the IsHasNoSdData check used above.
                p1.ZjSm = zhyscommon.GetShCommon().ZjSm;

                // Under code "18", ZhysLb 1 rows with no amount change are dropped from the list.
                // When subtotals are on, the dropped row is first passed to SetFbxj for each open
                // heading level, from Cch 3 up to Cch 0.
                if (isJsfbfxqdFz && p1.ZjJe == 0 && p1.ZhysLb == 1)
                {
                    if (isSbf)
                    {
                        if (dj >= 0)
                        {
                            SetFbxj(fq, p1);
                        }
                        if (de >= 0)
                        {
                            SetFbxj(fw, p1);
                        }
                        if (cz >= 0)
                        {
                            SetFbxj(fb, p1);
                        }
                        if (ch >= 0)
                        {
                            SetFbxj(fbzj, p1);
                        }
                    }
                    continue;
                }
                // The Xh of an item row comes from DicGcQdXhSource keyed by Id. The row keeps its
                // copied Xh when the Id is missing.
                if (zhyscommon.ZhysLb == 1 && DicGcQdXhSource.ContainsKey(zhyscommon.Id))
                {
                    p1.Xh = DicGcQdXhSource[zhyscommon.Id];
                }

                if (zhyscommon.ZhysLb == 3)
                {
                    if (isType5contd)
                    {
                        // Under code "2", heading rows have no sequence number.
                        p1.Xh = "";
                    }
                    if (!isDict)
                    {
                        // The heading label becomes Bh and Mc joined by a space. For example, Bh
                        // "A.1" and Mc "Earth" give "A.1 Earth".
                        p1.Mc = zhyscommon.Bh + " " + zhyscommon.Mc;
                    }
                    // A Cch 0 heading closes every open subtotal. They are appended deepest first
                    // (Cch 3, 2, 1, then 0), so each subtotal row follows its own items, and then
                    // a new Cch 0 subtotal opens. For example, headings A(Cch 0), B(Cch 1), items,
                    // C(Cch 1) add B's subtotal when C arrives. At the end C's subtotal is added,
                    // then A's.
                    if (zhyscommon.Cch == 0)
                    {
                        if (isSbf)
                        {
                            if (dj >= 0)
                            {
                                dj = -1;
                                jsFbxmZhysCommon.Add(fq);
                            }
                            if (de >= 0)
                            {
                                de = -1;
                                jsFbxmZhysCommon.Add(fw);
                            }
                            if (cz >= 0)
                            {
                                cz = -1;
                                jsFbxmZhysCommon.Add(fb);
                            }
                            if (ch >= 0)
                            {
                                ch = -1;
                                jsFbxmZhysCommon.Add(fbzj);
                            }
                            ch = zhyscommon.Id;

                            fbzj = GetFbxj(zhyscommon);
                        }

                    }
                    // A Cch 1 heading closes open levels 3, 2 and 1 but leaves the Cch 0 subtotal
                    // open.
                    if (zhyscommon.Cch == 1)
                    {
                        if (isSbf)
                        {
                            if (dj >= 0)
                            {
                                dj = -1;
                                jsFbxmZhysCommon.Add(fq);
                            }
                            if (de >= 0)
                            {
                                de = -1;
                                jsFbxmZhysCommon.Add(fw);
                            }
                            if (cz >= 0)
                            {
                                cz = -1; jsFbxmZhysCommon.Add(fb);
                            }
                            cz = zhyscommon.Id;

                            fb = GetFbxj(zhyscommon);
                        }
                    }
                    // A Cch 2 heading closes levels 3 and 2 only.
                    if (zhyscommon.Cch == 2)
                    {
                        if (isSbf)
                        {
                            if (dj >= 0)
                            {
                                dj = -1;
                                jsFbxmZhysCommon.Add(fq);
                            }
                            if (de >= 0)
                            {
                                de = -1;
                                jsFbxmZhysCommon.Add(fw);
                            }
                            de = zhyscommon.Id;

                            fw = GetFbxj(zhyscommon);
                        }
                    }
                    // A Cch 3 heading closes only the previous Cch 3 subtotal.
                    if (zhyscommon.Cch == 3)
                    {
                        if (isSbf)
                        {
                            if (dj >= 0)
                            {
                                dj = -1;
                                jsFbxmZhysCommon.Add(fq);
                            }
                            dj = zhyscommon.Id;

                            fq = GetFbxj(zhyscommon);
                        }
                    }
                }
                // For ZhysLb 5 rows, a Zmlb of "主" labels the row "主材" and copies the direct-cost
                // amounts into Zchj/Zcf. Any other Zmlb is labelled "设备" and fills Sbhj/Sbf.
                if (zhyscommon.ZhysLb == 5)
                {
                    if (zhyscommon.Zmlb == "主")
                    {
                        p1.Bh = "主材";
                        p1.Zchj = p1.Zjfhj;
                        p1.Zcf = p1.Zjf;
                    }
                    else
                    {
                        p1.Bh = "设备";
                        p1.Sbhj = p1.Zjfhj;
                        p1.Sbf = p1.Zjf;
                    }
                }

                // Under code "18", item rows are numbered consecutively over the kept rows, which
                // replaces any Xh set above.
                if (isJsfbfxqdFz && zhyscommon.ZhysLb == 1)
                {
                    p1.Xh = (++setXh).ToString();
                }

                jsFbxmZhysCommon.Add(p1);
                // lastXh is updated only by this row and not by the detail rows added below.
                lastXh = (p1.Xh != null) ? p1.Xh : lastXh;
                if (isChecked11)
                {
                    // Detail rows are added only when at least one entry has a Jss that is neither
                    // empty nor "0". Then every entry with a quantity, a name, a location, the
                    // IsZjj flag or such a Jss becomes a row numbered "(1)", "(2)"… after its
                    // item.
                    if (gclglCommonGc.ContainsKey(zhyscommon.Id))
                    {
                        if (gclglCommonGc[zhyscommon.Id].Where(o => !string.IsNullOrEmpty(o.Jss) && o.Jss != "0").ToList().Count > 0)
                        {
                            var add = 0;
                            foreach (var item in gclglCommonGc[zhyscommon.Id].Where(o => o.Sl != 0 || o.Mc != "" || !string.IsNullOrEmpty(o.Wz) || o.IsZjj || (o.Jss != "" && o.Jss != "0")).ToList())
                            {
                                var p3 = new FbfxAndCsxm();
                                ++add;
                                p3.Xh = "(" + add + ")";
                                p3.Mc = item.Mc;
                                p3.Q = item.Jss;
                                p3.Sl = item.Sl;
                                jsFbxmZhysCommon.Add(p3);
                            }
                        }

                    }
                }

            }
            // This closes the subtotals still open at the end of the first pass and resets all
            // four slots to -1, so the second pass starts with no open heading.
            if (isSbf)
            {
                if (dj >= 0)
                {
                    dj = -1;
                    jsFbxmZhysCommon.Add(fq);
                }
                if (de >= 0)
                {
                    de = -1;
                    jsFbxmZhysCommon.Add(fw);
                }
                if (cz >= 0)
                {
                    cz = -1;
                    jsFbxmZhysCommon.Add(fb);
                }
                if (ch >= 0)
                {
                    ch = -1;
                    jsFbxmZhysCommon.Add(fbzj);
                }

            }
            // Under code "17", a total row is added. It sums Zhhj and JsZhhj over the ZhysLb 1,
            // Cslb 0 rows already in the list.
            if (isTotal)
            {
                var ht = new FbfxAndCsxm();

                ht.Mc = "分部分项合计";
                ht.JsYssl = 1;
                ht.Cslb = 0;
                ht.Zhhj = jsFbxmZhysCommon.Where(o => o.ZhysLb == 1 && o.Cslb == 0).Sum(p => p.Zhhj);
                ht.JsZhhj = jsFbxmZhysCommon.Where(o => o.ZhysLb == 1 && o.Cslb == 0).Sum(p => p.JsZhhj);
                jsFbxmZhysCommon.Add(ht);
            }
            // "5" without "6" returns only the first-pass rows. The renumbering (codes "9"/"14")
            // and the Zybj prefix ("10") are applied here because the shared step at the end is
            // not reached.
            if (filtersId != null && filtersId.Contains("5") && !filtersId.Contains("6"))
            {
                if (jsFbxmZhysCommon.Any())
                {
                    if (filtersId.Contains("9") || isDexhsort)
                    {
                        // Every Xh is cleared, and only ZhysLb 0 rows get numbers. For ZhysLb
                        // sequence 3,0,0,3,0 the result is "",1,2,"",1 with code "14" and
                        // "",1,2,"",3 with only code "9".
                        int num = 1;
                        jsFbxmZhysCommon.ForEach(o =>
                        {
                            o.Xh = "";
                            if (o.ZhysLb == 0)
                            {
                                o.Xh = num.ToString();
                                num++;
                            }
                            if (isDexhsort && o.ZhysLb == 3)
                            {
                                num = 1;
                            }
                        });
                    }
                    if (filtersId.Contains("10"))
                    {
                        jsFbxmZhysCommon.ForEach(o =>
                        {
                            if (o.ZhysLb == 0)
                            {
                                // With code "10", a ZhysLb 0 row's Bh is prefixed with its Zybj
                                // and a space.
                                o.Bh = o.Zybj + " " + o.Bh;
                            }
                        });
                    }
                }
                return jsFbxmZhysCommon;
            }

            var gczjp = new FbfxAndCsxm();
            if (isType5contd)
            {
                gczjp.Mc = "分部小计";
                gczjp.ZhysLb = 3;
                gczjp.Zhhj = _Gc.DjCsxmHj;
            }



            // setXh restarts so that code "18" numbers the second-pass item rows from 1 again.
            setXh = 0;
            // The default second-pass selection is non-deleted Cslb 2 rows that are ZhysLb 1 items
            // or ZhysLb 4 rows at Cch 1. Because && binds tighter than ||, the Cch test applies
            // only to ZhysLb 4.
            var gczhys = (DicGcSource[EpDataType.ljgccsxm] as IList<ZaoJia_GC_Zhys>).Where(o => o.Cslb == 2 && o.ZhysLb != 3 && (o.ZhysLb == 1 || o.ZhysLb == 4 && o.Cch == 1)).Where(o => o.IsDel == false).ToList();

            if (filtersId != null && filtersId.Length > 0)
            {
                // Codes "1" and "2" are tested separately, so "2" replaces the list from "1" when
                // both are present. These lists and the "8" lists below do not test IsDel.
                if (filtersId.Contains("1"))
                {
                    gczhys = (DicGcSource[EpDataType.ljgccsxm] as IList<ZaoJia_GC_Zhys>).Where(o =>
                        {
                            if (o.Cslb == 2)
                            {
                                if (o.ZhysLb == 1 || (o.ZhysLb == 4 && o.Cch == 1)
                                    || (o.ZhysLb == 3 && o.Cch == 0))
                                {
                                    return true;
                                }
                            }
                            return false;
                        }
                        ).ToList();
                }
                if (filtersId.Contains("2"))
                {
                    gczhys = (DicGcSource[EpDataType.ljgccsxm] as IList<ZaoJia_GC_Zhys>).Where(o =>
                        {
                            if (o.Cslb == 2)
                            {
                                if (o.ZhysLb == 1 || (o.ZhysLb == 4 && o.Cch == 1) ||
                                    (o.ZhysLb == 3)
                                )
                                {
                                    return true;
                                }
                            }
                            return false;
                        }
                    ).ToList();
                }

                // Under "8" the assignments run in sequence and each replaces the list. The last
                // match wins in this order: 8, 8+1, 8+2, then 13, 13+1, 13+2, then 15, 15+1, 15+2.
                // "15" is only considered when "13" is also present.
                if (filtersId.Contains("8"))
                {
                    gczhys = (DicGcSource[EpDataType.ljgccsxm] as IList<ZaoJia_GC_Zhys>).Where(o =>
                        {
                            if (o.Cslb == 2)
                            {
                                if (o.ZhysLb == 1 || (o.ZhysLb == 4 && o.Cch == 1) ||
                                    (o.ZhysLb == 0 && o.Cch == 0))
                                {
                                    return true;
                                }
                            }
                            return false;
                        }
                    ).ToList();
                    if (filtersId.Contains("1"))
                    {
                        gczhys = (DicGcSource[EpDataType.ljgccsxm] as IList<ZaoJia_GC_Zhys>).Where(o =>
                            {
                                if (o.Cslb == 2)
                                {
                                    if (o.ZhysLb == 1 || (o.ZhysLb == 4 && o.Cch == 1) ||
                                        (o.ZhysLb == 3 && o.Cch == 1) || (o.ZhysLb == 0 && o.Cch == 0))
                                    {
                                        return true;
                                    }
                                }
                                return false;
                            }
                        ).ToList();
                    }
                    if (filtersId.Contains("2"))
                    {
                        gczhys = (DicGcSource[EpDataType.ljgccsxm] as IList<ZaoJia_GC_Zhys>).Where(o =>
                            {
                                if (o.Cslb == 2)
                                {
                                    if (o.ZhysLb == 1 || (o.ZhysLb == 4 && o.Cch == 1) ||
                                        (o.ZhysLb == 3)
                                        || (o.ZhysLb == 0 && o.Cch == 0)
                                    )
                                    {
                                        return true;
                                    }
                                }
                                return false;
                            }
                        ).ToList();
                    }
                    // Code "13" adds ZhysLb 5 rows at Cch 0, but its base list drops headings. The
                    // nested "1"/"2" checks below put headings back.
                    if (filtersId.Contains("13"))
                    {
                        gczhys = (DicGcSource[EpDataType.ljgccsxm] as IList<ZaoJia_GC_Zhys>).Where(o =>
                            {
                                if (o.Cslb == 2)
                                {
                                    if (o.ZhysLb == 1 || (o.ZhysLb == 4 && o.Cch == 1) ||
                                        ((o.ZhysLb == 0 || o.ZhysLb == 5) && o.Cch == 0))
                                    {
                                        return true;
                                    }
                                }
                                return false;
                            }
                        ).ToList();
                        if (filtersId.Contains("1"))
                        {
                            gczhys = (DicGcSource[EpDataType.ljgccsxm] as IList<ZaoJia_GC_Zhys>).Where(o =>
                                {
                                    if (o.Cslb == 2)
                                    {
                                        if (o.ZhysLb == 1 || (o.ZhysLb == 4 && o.Cch == 1) ||
                                            (o.ZhysLb == 3 && o.Cch == 1) || ((o.ZhysLb == 0 || o.ZhysLb == 5) && o.Cch == 0))
                                        {
                                            return true;
                                        }
                                    }
                                    return false;
                                }
                            ).ToList();
                        }
                        if (filtersId.Contains("2"))
                        {
                            gczhys = (DicGcSource[EpDataType.ljgccsxm] as IList<ZaoJia_GC_Zhys>).Where(o =>
                                {
                                    if (o.Cslb == 2)
                                    {
                                        if (o.ZhysLb == 1 || (o.ZhysLb == 4 && o.Cch == 1) ||
                                            (o.ZhysLb == 3) || ((o.ZhysLb == 0 || o.ZhysLb == 5) && o.Cch == 0))
                                        {
                                            return true;
                                        }
                                    }
                                    return false;
                                }
                            ).ToList();
                        }
                        // Code "15" keeps ZhysLb 0 and 5 rows at every Cch and no longer limits
                        // them to Cch 0.
                        if (filtersId.Contains("15"))
                        {
                            gczhys = (DicGcSource[EpDataType.ljgccsxm] as IList<ZaoJia_GC_Zhys>).Where(o =>
                                {
                                    if (o.Cslb == 2)
                                    {
                                        if (o.ZhysLb == 1 || (o.ZhysLb == 4 && o.Cch == 1) ||
                                            o.ZhysLb == 0 || o.ZhysLb == 5)
                                        {
                                            return true;
                                        }
                                    }
                                    return false;
                                }
                            ).ToList();
                            if (filtersId.Contains("1"))
                            {
                                gczhys = (DicGcSource[EpDataType.ljgccsxm] as IList<ZaoJia_GC_Zhys>).Where(o =>
                                    {
                                        if (o.Cslb == 2)
                                        {
                                            if (o.ZhysLb == 1 || (o.ZhysLb == 4 && o.Cch == 1) ||
                                                (o.ZhysLb == 3 && o.Cch == 1) || o.ZhysLb == 0 || o.ZhysLb == 5)
                                            {
                                                return true;
                                            }
                                        }
                                        return false;
                                    }
                                ).ToList();
                            }
                            if (filtersId.Contains("2"))
                            {
                                gczhys = (DicGcSource[EpDataType.ljgccsxm] as IList<ZaoJia_GC_Zhys>).Where(o =>
                                    {
                                        if (o.Cslb == 2)
                                        {
                                            if (o.ZhysLb == 1 || (o.ZhysLb == 4 && o.Cch == 1) ||
                                                o.ZhysLb == 3 || o.ZhysLb == 0 || o.ZhysLb == 5)
                                            {
                                                return true;
                                            }
                                        }
                                        return false;
                                    }
                                ).ToList();
                            }
                        }
                    }
                }
                else if (filtersId.Contains("13"))
                {
                    // Code "13" without "8" keeps ZhysLb 1 items, Cch 1 ZhysLb 4 rows and ZhysLb 5
                    // rows. Any other row is kept only if it is in the previous gczhys list. That
                    // list was built by "1"/"2" or by the default, because ToList runs the lambda
                    // before the assignment replaces it.
                    gczhys = (DicGcSource[EpDataType.ljgccsxm] as IList<ZaoJia_GC_Zhys>).Where(o =>
                        {
                            if (o.Cslb == 2 && o.ZhysLb != 3)
                            {
                                if (o.ZhysLb == 1 || (o.ZhysLb == 4 && o.Cch == 1) ||
                                    o.ZhysLb == 5)
                                {
                                    return true;
                                }
                            }
                            return gczhys.Contains(o); //保留过滤1、2已选的分部
                        }
                    ).ToList();
                }

                //隐藏部位分部
                if (filtersId.Contains("16"))
                {
                    // Code "16" removes every ZhysLb 3 heading. As a result, no second-pass
                    // subtotal is opened through the heading branch.
                    gczhys = gczhys.Where(o => !(o.ZhysLb == 3)).ToList();
                }
            }
            // This mirrors the first-pass mapping, with three differences: the numbers come from
            // DicGcCsXhSource, ZhysLb 4 rows get their own handling, and code "19" passes each
            // subtotal through SetFbxj_Sx together with the selected list.
            foreach (var zhyscommon in gczhys)
            {
                var p2 = new FbfxAndCsxm();
                p2 = zhyscommon.AutoCopy<ZaoJia_GC_Zhys, FbfxAndCsxm>();

                p2.Aqwm = zhyscommon.Aqwmsgf;
                p2.Yssl = zhyscommon.GetHtBackup().Yssl;
                p2.Zhdj = zhyscommon.GetHtBackup().Zhdj;
                p2.Zhhj = zhyscommon.GetHtBackup().Zhhj;

                if (zhyscommon.IsHasNoSsData() == false)
                {
                    p2.SsYssl = zhyscommon.GetSsCommon().Sl;
                    p2.SsZhdj = zhyscommon.GetSsCommon().Dj;
                    p2.SsZhhj = zhyscommon.GetSsCommon().Hj;
                    p2.SshtLc = zhyscommon.GetSsCommon().Sl - zhyscommon.Yssl;
                    p2.SshtLcBl = zhyscommon.GetSsCommon().Lcbl;
                }
                if (zhyscommon.IsHasNoSdData() == false)
                {
                    p2.ShYssl = zhyscommon.GetShCommon().Sl;
                    p2.ShZhdj = zhyscommon.GetShCommon().Dj;
                    p2.ShZhhj = zhyscommon.GetShCommon().Hj;
                    p2.ShhtLc = zhyscommon.GetShCommon().Sl - zhyscommon.Yssl;
                    p2.ShhtLcBl = zhyscommon.GetShCommon().Lcbl;
                }
                p2.JsLc = p2.ShhtLc - p2.SshtLc;
                p2.ZjJe = p2.ShZhhj - p2.SsZhhj;
                p2.ZjSm = zhyscommon.GetShCommon().ZjSm;

                // As in the first pass, unchanged items are dropped under code "18" and passed to
                // the open subtotals. With code "19", each subtotal row is also replaced by the
                // result of SetFbxj_Sx.
                if (isJsfbfxqdFz && p2.ZjJe == 0 && p2.ZhysLb == 1)
                {
                    if (isSbf)
                    {
                        if (dj >= 0)
                        {
                            SetFbxj(fq, p2);
                            if (filtersId.Contains("19"))
                            {
                                fq = SetFbxj_Sx(fq, zhyscommon, gczhys);
                            }
                        }
                        if (de >= 0)
                        {
                            SetFbxj(fw, p2);
                            if (filtersId.Contains("19"))
                            {
                                fw = SetFbxj_Sx(fw, zhyscommon, gczhys);
                            }
                        }
                        if (cz >= 0)
                        {
                            SetFbxj(fb, p2);
                            if (filtersId.Contains("19"))
                            {
                                fb = SetFbxj_Sx(fb, zhyscommon, gczhys);
                            }
                        }
                        if (ch >= 0)
                        {
                            SetFbxj(fbzj, p2);
                            if (filtersId.Contains("19"))
                            {
                                fbzj = SetFbxj_Sx(fbzj, zhyscommon, gczhys);
                            }
                        }
                    }
                    continue;
                }
                if (zhyscommon.ZhysLb == 1 && DicGcCsXhSource.ContainsKey(zhyscommon.Id))
                {
                    p2.Xh = DicGcCsXhSource[zhyscommon.Id];
                }
                // A Cch 1 ZhysLb 4 row replaces fbzj with a new subtotal built from it, but only
                // when more than one row is selected. ch is not changed here.
                if (zhyscommon.ZhysLb == 4)
                {
                    if (p2.Cch == 1)
                    {

                        if (gczhys.Count > 1)
                        {
                            fbzj = GetFbxj(zhyscommon);
                        }
                    }
                    // Under code "2" the row loses its Xh. Because of the else-if, the row then
                    // keeps its plain Mc even when isDict is false.
                    if (isType5contd)
                    {
                        p2.Xh = "";
                    }
                    else if (!isDict)
                    {
                        p2.Mc = zhyscommon.Bh + " " + zhyscommon.Mc;
                    }
                }
                else if (zhyscommon.ZhysLb == 3)
                {
                    if (!isDict)
                    {
                        p2.Mc = zhyscommon.Bh + " " + zhyscommon.Mc;
                    }
                    if (zhyscommon.Cch == 0)
                    {
                        if (isSbf)
                        {
                            if (dj >= 0)
                            {
                                dj = -1;
                                jsFbxmZhysCommon.Add(fq);
                            }
                            if (de >= 0)
                            {
                                de = -1;
                                jsFbxmZhysCommon.Add(fw);
                            }
                            if (cz >= 0)
                            {
                                cz = -1;
                                jsFbxmZhysCommon.Add(fb);
                            }
                            if (ch >= 0)
                            {
                                ch = -1;
                                jsFbxmZhysCommon.Add(fbzj);
                            }
                            ch = zhyscommon.Id;

                            fbzj = GetFbxj(zhyscommon);
                            // With code "19", the new Cch 0 subtotal is passed straight through
                            // SetFbxj_Sx after GetFbxj creates it. The deeper levels below do the
                            // same.
                            if (filtersId.Contains("19"))
                            {
                                fbzj = SetFbxj_Sx(fbzj, zhyscommon, gczhys);
                            }
                        }

                    }
                    if (zhyscommon.Cch == 1)
                    {
                        if (isSbf)
                        {
                            if (dj >= 0)
                            {
                                dj = -1;
                                jsFbxmZhysCommon.Add(fq);
                            }
                            if (de >= 0)
                            {
                                de = -1;
                                jsFbxmZhysCommon.Add(fw);
                            }
                            if (cz >= 0)
                            {
                                cz = -1;
                                jsFbxmZhysCommon.Add(fb);
                            }
                            cz = zhyscommon.Id;

                            fb = GetFbxj(zhyscommon);
                            if (filtersId.Contains("19"))
                            {
                                fb = SetFbxj_Sx(fb, zhyscommon, gczhys);
                            }
                        }
                    }
                    if (zhyscommon.Cch == 2)
                    {
                        if (isSbf)
                        {
                            if (dj >= 0)
                            {
                                dj = -1;
                                jsFbxmZhysCommon.Add(fq);
                            }
                            if (de >= 0)
                            {
                                de = -1;
                                jsFbxmZhysCommon.Add(fw);
                            }
                            de = zhyscommon.Id;

                            fw = GetFbxj(zhyscommon);
                            if (filtersId.Contains("19"))
                            {
                                fw = SetFbxj_Sx(fw, zhyscommon, gczhys);
                            }
                        }
                    }
                    if (zhyscommon.Cch == 3)
                    {
                        if (isSbf)
                        {
                            if (dj >= 0)
                            {
                                dj = -1;
                                jsFbxmZhysCommon.Add(fq);
                            }
                            dj = zhyscommon.Id;

                            fq = GetFbxj(zhyscommon);
                            if (filtersId.Contains("19"))
                            {
                                fq = SetFbxj_Sx(fq, zhyscommon, gczhys);
                            }
                        }
                    }
                }
                if (isJsfbfxqdFz && zhyscommon.ZhysLb == 1)
                {
                    p2.Xh = (++setXh).ToString();
                }
                // Under code "12", a numbered row's Xh is offset by the last first-pass number.
                // For example, lastXh "12" and Xh "3" give "15", and an empty lastXh counts as 0.
                // decimal.Parse needs both values to be numeric text.
                if (isChecked12 && !string.IsNullOrEmpty(p2.Xh))
                {
                    p2.Xh = ((decimal.Parse(string.IsNullOrEmpty(lastXh) ? "0" : lastXh) +
                             decimal.Parse(string.IsNullOrEmpty(p2.Xh) ? "0" : p2.Xh))
                        .ToString());
                }
                jsFbxmZhysCommon.Add(p2);
                if (isChecked11)
                {
                    if (gclglCommonGc.ContainsKey(zhyscommon.Id))
                    {
                        // The detail test matches the first pass. In the wider filter, however, a
                        // null Wz passes the != "" check and a Jss of "0" counts as content.
                        if (gclglCommonGc[zhyscommon.Id].Where(o => !string.IsNullOrEmpty(o.Jss) && o.Jss != "0").ToList().Count > 0)
                        {
                            var add = 0;
                            foreach (var item in gclglCommonGc[zhyscommon.Id].Where(o => o.Sl != 0 || o.Mc != "" || o.Wz != "" || o.IsZjj || o.Jss != "").ToList())
                            {
                                var p4 = new FbfxAndCsxm();
                                ++add;
                                p4.Xh = "(" + add + ")";
                                p4.Mc = item.Mc;
                                p4.Q = item.Jss;
                                p4.Sl = item.Sl;
                                jsFbxmZhysCommon.Add(p4);
                            }
                        }

                    }
                }
            }

            // This closes the subtotals still open after the second pass, deepest level first.
            if (isSbf)
            {
                if (dj >= 0)
                {
                    dj = -1;
                    jsFbxmZhysCommon.Add(fq);
                }
                if (de >= 0)
                {
                    de = -1;
                    jsFbxmZhysCommon.Add(fw);
                }
                if (cz >= 0)
                {
                    cz = -1;
                    jsFbxmZhysCommon.Add(fb);
                }
                if (ch >= 0)
                {
                    ch = -1;
                    jsFbxmZhysCommon.Add(fbzj);
                }
            }
            // Under code "17", this total row sums Zhhj and JsZhhj over the ZhysLb 1, Cslb 2 rows,
            // so first-pass items are left out.
            if (isTotal)
            {
                var dj_1 = new FbfxAndCsxm();

                dj_1.Mc = "单价措施合计";
                dj_1.JsYssl = 1;
                dj_1.Cslb = 2;
                dj_1.Zhhj = jsFbxmZhysCommon.Where(o => o.ZhysLb == 1 && o.Cslb == 2).Sum(p => p.Zhhj);
                dj_1.JsZhhj = jsFbxmZhysCommon.Where(o => o.ZhysLb == 1 && o.Cslb == 2).Sum(p => p.JsZhhj);
                jsFbxmZhysCommon.Add(dj_1);
            }
            if (jsFbxmZhysCommon.Any())
            {
                // This renumbering spans both passes. ZhysLb 0 rows are numbered continuously
                // across them unless code "14" restarts the count at each heading. The expression
                // groups as (non-null && "9") || isDexhsort, and isDexhsort can only be true when
                // filtersId is non-null.
                if (filtersId != null && filtersId.Contains("9") || isDexhsort)
                {
                    int num = 1;
                    jsFbxmZhysCommon.ForEach(o =>
                    {
                        o.Xh = "";
                        if (o.ZhysLb == 0)
                        {
                            o.Xh = num.ToString();
                            num++;
                        }
                        if (isDexhsort && o.ZhysLb == 3)
                        {
                            num = 1;
                        }
                    });
                }
                // Code "10" prefixes Zybj to the Bh of every ZhysLb 0 row from both passes.
                if (filtersId != null && filtersId.Contains("10"))
                {
                    jsFbxmZhysCommon.ForEach(o =>
                    {
                        if (o.ZhysLb == 0)
                        {
                            o.Bh = o.Zybj + " " + o.Bh;
                        }
                    });
                }
            }

            // The list is returned as object. Its order is: first-pass rows, second-pass rows,
            // then the totals and subtotals in the places they were appended.
            return jsFbxmZhysCommon;

        }


    }
}
