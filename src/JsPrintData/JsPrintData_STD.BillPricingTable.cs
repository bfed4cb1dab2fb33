/*
 * Builds the flat row list for a pricing table: first from the project's Zhys rows, then from the
 * Cslb dj rows of its Zhys_Csxm data. A set of string filter codes chooses which rows each section
 * takes and turns on options. Each row is copied into a FbfxAndCsxm and gets its quantity, total,
 * unit price and bill number from the "Js" entry of its expansion data. A jcsgf row linked to
 * another project also gets that project's unit price and its parts, looked up through commonstd.
 * With code 3, dbbd rows at Cch levels 0 to 3 open subtotal rows built by GetFbxj, held in shared
 * markers across both sections. Options add Gcljss detail lines, section totals and a final
 * renumbering of dxm rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.JsPrintData
{
    public partial class JsPrintData_STD
    {
        /// <summary>
        /// Returns a List&lt;FbfxAndCsxm&gt; typed as object. filtersId holds string codes, each
        /// tested with Contains, so their order and any duplicates do not matter. Null or empty
        /// means every non-deleted Zhys row with every option off. _Gc is read only for DjCsxmHj.
        /// </summary>
        public virtual object GetFbfxAndCsxmQdjjb(ZaoJia_GcBase _Gc, string[] filtersId)
        {
            // Output rows in print order; the rows of both sections and every subtotal, total and
            // detail row are appended here.
            var rst = new List<FbfxAndCsxm>();
            // First-section source rows, chosen by the filter codes below.
            var fbfxs = new List<ZaoJia_GC_Zhys>();
            // Option flags; all stay false when filtersId is null or empty, since they are only
            // set inside the filter branch.
            bool istj = false, istz = false, istzdw = false, isxk = false, isdexhsort = false, istType = false,
                ischlj = false;
            // Last non-null Xh written in the first section; code 12 uses it to continue numbering
            // into the second section.
            string fbfxsxh = null;
            // Gcljss rows grouped by the id of the Zhys row they belong to; read only when code 11
            // is on.
            var dxm = DicGcSource[EpDataType.ZaoJia_GC_Gcljss] as
                DictionaryEx<int, ListEx<ZaoJia_GC_Gcljss>>;
            if (filtersId != null && filtersId.Length != 0)
            {
                // Code 14 restarts dxm numbering at 1 after each dbbd row in the renumbering near
                // the end; code 7 keeps Mc as it is instead of prefixing Bh.
                if (filtersId.Contains("14")) isdexhsort = true;
                if (filtersId.Contains("7")) istz = true;

                #region 去掉其他工程

                // Code 6 without 5 leaves the first section empty; 5 without 6 returns right after
                // the first section; with both or neither, both sections are built.
                if (filtersId.Contains("6") && !filtersId.Contains("5"))
                    fbfxs = new List<ZaoJia_GC_Zhys>();
                else if (filtersId.Contains("1"))
                {
                    // Code 1, checked before 2 so it wins when both are given: the base list is
                    // dbbd rows at Cch 1 plus jcsgf rows, and dbbd rows keep their Xh.
                    istj = false;
                    fbfxs = (DicGcSource[EpDataType.ZaoJia_GC_Zhys] as IList<ZaoJia_GC_Zhys>)
                        .Where(o => o.ZhysLb == (byte) ZhysLbEnum.dbbd && o.Cch == 1 ||
                                    o.ZhysLb == (byte) ZhysLbEnum.jcsgf && !o.IsDel).ToList();
                    // Codes 8, 15 and 13 widen the list, and each later match replaces the list
                    // built before it, so the most specific combination wins. Code 8 adds dxm
                    // rows: at any Cch with 15, only at Cch 0 without it. Code 13 adds cscs rows.
                    if (filtersId.Contains("8"))
                    {
                        if (filtersId.Contains("15"))
                        {
                            fbfxs = (DicGcSource[EpDataType.ZaoJia_GC_Zhys] as IList<ZaoJia_GC_Zhys>)
                                .Where(o =>
                                    o.ZhysLb == (byte) ZhysLbEnum.dbbd && o.Cch == 1 ||
                                    o.ZhysLb == (byte) ZhysLbEnum.jcsgf || o.ZhysLb == (byte) ZhysLbEnum.dxm &&
                                    !o.IsDel).ToList();
                            if (filtersId.Contains("13"))
                                fbfxs = (DicGcSource[EpDataType.ZaoJia_GC_Zhys] as IList<ZaoJia_GC_Zhys>)
                                    .Where(o => o.ZhysLb == (byte) ZhysLbEnum.dbbd && o.Cch == 1 ||
                                                o.ZhysLb == (byte) ZhysLbEnum.jcsgf ||
                                                o.ZhysLb == (byte) ZhysLbEnum.dxm ||
                                                o.ZhysLb == (byte) ZhysLbEnum.cscs && !o.IsDel).ToList();
                        }
                        else
                        {
                            fbfxs = (DicGcSource[EpDataType.ZaoJia_GC_Zhys] as IList<ZaoJia_GC_Zhys>)
                                .Where(o =>
                                    o.ZhysLb == (byte) ZhysLbEnum.dbbd && o.Cch == 1 ||
                                    o.ZhysLb == (byte) ZhysLbEnum.jcsgf ||
                                    o.ZhysLb == (byte) ZhysLbEnum.dxm && o.Cch == 0 && !o.IsDel).ToList();
                            if (filtersId.Contains("13"))
                                fbfxs = (DicGcSource[EpDataType.ZaoJia_GC_Zhys] as IList<ZaoJia_GC_Zhys>)
                                    .Where(o => o.ZhysLb == (byte) ZhysLbEnum.dbbd && o.Cch == 1 ||
                                                o.ZhysLb == (byte) ZhysLbEnum.jcsgf ||
                                                (o.ZhysLb == (byte) ZhysLbEnum.dxm ||
                                                 o.ZhysLb == (byte) ZhysLbEnum.cscs) && o.Cch == 0 && !o.IsDel)
                                    .ToList();
                        }
                    }
                    else if (filtersId.Contains("13"))
                        fbfxs = (DicGcSource[EpDataType.ZaoJia_GC_Zhys] as IList<ZaoJia_GC_Zhys>).Where(o => o.ZhysLb == (byte) ZhysLbEnum.dbbd && o.Cch == 1 ||
                                                                                            o.ZhysLb == (byte) ZhysLbEnum.jcsgf ||
                                                                                            o.ZhysLb == (byte) ZhysLbEnum.cscs).ToList();
                }
                else if (filtersId.Contains("2"))
                {
                    // Code 2: dbbd rows at every Cch level are taken, and istj later blanks their
                    // Xh.
                    istj = true;
                    fbfxs = (DicGcSource[EpDataType.ZaoJia_GC_Zhys] as IList<ZaoJia_GC_Zhys>)
                        .Where(o => o.ZhysLb == (byte) ZhysLbEnum.dbbd ||
                                    o.ZhysLb == (byte) ZhysLbEnum.jcsgf && !o.IsDel)
                        .ToList();
                    // Same 8/15/13 widening as under code 1, except that dbbd rows are not limited
                    // to Cch 1.
                    if (filtersId.Contains("8"))
                    {
                        if (filtersId.Contains("15"))
                        {
                            fbfxs = (DicGcSource[EpDataType.ZaoJia_GC_Zhys] as IList<ZaoJia_GC_Zhys>)
                                .Where(o => o.ZhysLb == (byte) ZhysLbEnum.dbbd ||
                                            o.ZhysLb == (byte) ZhysLbEnum.jcsgf || o.ZhysLb == (byte) ZhysLbEnum.dxm &&
                                            !o.IsDel).ToList();
                            if (filtersId.Contains("13"))
                                fbfxs = (DicGcSource[EpDataType.ZaoJia_GC_Zhys] as IList<ZaoJia_GC_Zhys>)
                                    .Where(o => o.ZhysLb == (byte) ZhysLbEnum.dbbd ||
                                                o.ZhysLb == (byte) ZhysLbEnum.jcsgf ||
                                                o.ZhysLb == (byte) ZhysLbEnum.dxm ||
                                                o.ZhysLb == (byte) ZhysLbEnum.cscs && !o.IsDel).ToList();
                        }
                        else
                        {
                            fbfxs = (DicGcSource[EpDataType.ZaoJia_GC_Zhys] as IList<ZaoJia_GC_Zhys>).Where(o =>
                                    o.ZhysLb == (byte) ZhysLbEnum.dbbd || o.ZhysLb == (byte) ZhysLbEnum.jcsgf ||
                                    o.ZhysLb == (byte) ZhysLbEnum.dxm &&
                                    o.Cch == 0 && !o.IsDel)
                                .ToList();
                            if (filtersId.Contains("13"))
                                fbfxs = (DicGcSource[EpDataType.ZaoJia_GC_Zhys] as IList<ZaoJia_GC_Zhys>)
                                    .Where(o => o.ZhysLb == (byte) ZhysLbEnum.dbbd ||
                                                o.ZhysLb == (byte) ZhysLbEnum.jcsgf ||
                                                (o.ZhysLb == (byte) ZhysLbEnum.dxm ||
                                                 o.ZhysLb == (byte) ZhysLbEnum.cscs) && o.Cch == 0 && !o.IsDel)
                                    .ToList();
                        }
                    }
                    else if (filtersId.Contains("13"))
                        fbfxs = (DicGcSource[EpDataType.ZaoJia_GC_Zhys] as IList<ZaoJia_GC_Zhys>)
                            .Where(o => o.ZhysLb == (byte) ZhysLbEnum.dbbd ||
                                        o.ZhysLb == (byte) ZhysLbEnum.jcsgf ||
                                        o.ZhysLb == (byte) ZhysLbEnum.cscs).ToList();
                }
                else
                {
                    // Neither 1 nor 2: no dbbd rows are taken, so code 3 subtotals never open in
                    // this section; jcsgf rows form the base.
                    istj = false;
                    fbfxs = (DicGcSource[EpDataType.ZaoJia_GC_Zhys] as IList<ZaoJia_GC_Zhys>)
                        .Where(o => o.ZhysLb == (byte) ZhysLbEnum.jcsgf && !o.IsDel)
                        .ToList();
                    // Same 8/15/13 widening, applied to the jcsgf-only base.
                    if (filtersId.Contains("8"))
                    {
                        if (filtersId.Contains("15"))
                        {
                            fbfxs = (DicGcSource[EpDataType.ZaoJia_GC_Zhys] as IList<ZaoJia_GC_Zhys>).Where(o =>
                                o.ZhysLb == (byte) ZhysLbEnum.jcsgf ||
                                o.ZhysLb == (byte) ZhysLbEnum.dxm && !o.IsDel).ToList();
                            if (filtersId.Contains("13"))
                                fbfxs = (DicGcSource[EpDataType.ZaoJia_GC_Zhys] as IList<ZaoJia_GC_Zhys>).Where(o =>
                                        o.ZhysLb == (byte) ZhysLbEnum.jcsgf || o.ZhysLb == (byte) ZhysLbEnum.dxm ||
                                        o.ZhysLb == (byte) ZhysLbEnum.cscs &&
                                        !o.IsDel)
                                    .ToList();
                        }
                        else
                        {
                            fbfxs = (DicGcSource[EpDataType.ZaoJia_GC_Zhys] as IList<ZaoJia_GC_Zhys>).Where(o =>
                                    o.ZhysLb == (byte) ZhysLbEnum.jcsgf || o.ZhysLb == (byte) ZhysLbEnum.dxm &&
                                    o.Cch == 0 &&
                                    !o.IsDel)
                                .ToList();
                            if (filtersId.Contains("13"))
                                fbfxs = (DicGcSource[EpDataType.ZaoJia_GC_Zhys] as IList<ZaoJia_GC_Zhys>).Where(o =>
                                        o.ZhysLb == (byte) ZhysLbEnum.jcsgf || (o.ZhysLb == (byte) ZhysLbEnum.dxm ||
                                        o.ZhysLb == (byte) ZhysLbEnum.cscs) && o.Cch == 0 && !o.IsDel)
                                    .ToList();
                        }
                    }
                    else if (filtersId.Contains("13"))
                        fbfxs = (DicGcSource[EpDataType.ZaoJia_GC_Zhys] as IList<ZaoJia_GC_Zhys>).
                            Where(o => (o.ZhysLb == (byte) ZhysLbEnum.jcsgf || o.ZhysLb == (byte) ZhysLbEnum.cscs)).
                            ToList();
                }

                // Code 3 turns on the Cch-level subtotal rows; only dbbd rows open them.
                if (filtersId.Contains("3")) istzdw = true;
                // Code 11 appends Gcljss detail lines under each row.
                if (filtersId.Contains("11")) ischlj = true;
                // Code 12 offsets second-section Xh values by fbfxsxh.
                if (filtersId.Contains("12")) isxk = true;
                // Code 17 appends a total row after each section.
                if (filtersId.Contains("17")) istType = true;

                #endregion
            }
            else
            {
                // No filters: every non-deleted Zhys row in list order, whatever its ZhysLb.
                fbfxs = (DicGcSource[EpDataType.ZaoJia_GC_Zhys] as IList<ZaoJia_GC_Zhys>).Where(o => !o.IsDel).ToList();
            }

            // Ids of the dbbd rows whose subtotals are open at Cch 0, 1, 2 and 3. -1 means no
            // subtotal is open, and an id counts as open only when it is 0 or more.
            var dbxj = -1;
            var tjxj = -1;
            var cxxj = -1;
            var fdxj = -1;
            // Pending subtotal rows for those four levels, built by GetFbxj when a level opens and
            // added to rst when it closes.
            var dbxTUp = new FbfxAndCsxm();
            var tjxTUp = new FbfxAndCsxm();
            var cxxTUp = new FbfxAndCsxm();
            var fdxTUp = new FbfxAndCsxm();
            try
            {
                // Example with code 3: rows A (dbbd, Cch 0), B (dbbd, Cch 1), item, C (dbbd, Cch
                // 1), item. When C arrives, level 1 is open with B, so B's subtotal is added
                // before C; level 0 stays open. At the end C's subtotal and then A's are added,
                // giving A, B, item, B-sub, C, item, C-sub, A-sub.
                foreach (var fbfx in fbfxs)
                {
                    // Rows whose Mc is exactly empty are skipped; a null Mc is not.
                    if (fbfx.Mc == "") continue;
                    var f = new FbfxAndCsxm();
                    f = fbfx.AutoCopy<ZaoJia_GC_Zhys, FbfxAndCsxm>();
                    f.Xh = fbfx.Xh;
                    f.Aqwm = fbfx.Aqwmsgf;
                    // Quantity, total, unit price and the contract bill number come from the "Js"
                    // entry of the row's expansion data, not from the copied fields.
                    f.JsYssl = fbfx.GetJsExpand().DataDictionary["Js"].Sl;
                    f.JsZhhj = fbfx.GetJsExpand().DataDictionary["Js"].Hj;
                    f.JsZhdj = fbfx.GetJsExpand().DataDictionary["Js"].Dj;
                    f.HtQdBh = fbfx.GetJsExpand().DataDictionary["Js"].HtQdBh;
                    // The variance fields are filled only when IsHtn is set. Example: Yssl 200 and
                    // JsYssl 250 give JsLc 50 and JsLcbl 25; a zero Yssl gives 0 instead of a
                    // division.
                    if (fbfx.GetJsExpand().IsHtn)
                    {
                        f.JsLc = f.JsYssl - f.Yssl;
                        f.JsLcbl = f.Yssl == 0 ? 0 : (f.JsYssl - f.Yssl) / f.Yssl * 100;
                    }

                    // A jcsgf row with a contract bill number gets the contract unit price and its
                    // parts from the linked row. DicHtQdId holds the project id as Item1 and the
                    // row id as Item2.
                    if (fbfx.ZhysLb == (byte) ZhysLbEnum.jcsgf && !string.IsNullOrEmpty(f.HtQdBh))
                    {
                        var glqdTup = fbfx.GetJsExpand().DataDictionary["Js"].DicHtQdId;
                        // The ?. calls below let this lookup return null.
                        var gctGc = commonstd.TryGetGcByGId(glqdTup.Item1);
                        ZaoJia_GC_Zhys fbfxEntity = null;
                        // If the linked project's Zhys data is not an IList, which includes a
                        // missing project, only its Csxm rows are searched, and a missing project
                        // leaves fbfxEntity null. Otherwise Zhys and Csxm rows are searched
                        // together and the first id match wins.
                        if (!(gctGc?.GcData(EpDataType.ZaoJia_GC_Zhys, false) is IList<ZaoJia_GC_Zhys>))
                            fbfxEntity = (gctGc?.GcData(
                                    EpDataType.ZaoJia_GC_Zhys_Csxm, false) as IList<ZaoJia_GC_Zhys>)
                                ?.FirstOrDefault(o => o.Id == glqdTup.Item2);
                        else
                            fbfxEntity = (gctGc.GcData(EpDataType.ZaoJia_GC_Zhys, false) as IList<ZaoJia_GC_Zhys>).Union(
                                gctGc.GcData(EpDataType.ZaoJia_GC_Zhys_Csxm, false) as IList<ZaoJia_GC_Zhys>).FirstOrDefault(o => o.Id == glqdTup.Item2);
                        // With no match, the Ht fields keep their copied values.
                        if (fbfxEntity != null)
                        {
                            f.HtZhdj = fbfxEntity.Zhdj;
                            f.HtRgf = fbfxEntity.Rgf;
                            f.HtClf = fbfxEntity.Clf;
                            f.HtJxf = fbfxEntity.Jxf;
                            f.HtGlf = fbfxEntity.Glf;
                            f.HtLr = fbfxEntity.Lr;
                        }
                    }

                    // A jcsgf row's Xh is replaced by the number stored for its id in
                    // DicGcQdXhSource, overriding the Xh set above.
                    if (fbfx.ZhysLb == (byte) ZhysLbEnum.jcsgf && DicGcQdXhSource.ContainsKey(fbfx.Id))
                        f.Xh = DicGcQdXhSource[fbfx.Id];

                    // dbbd rows: code 2 blanks Xh, and unless code 7 is on, Mc becomes Bh, a space
                    // and Mc, e.g. Bh "0101" and Mc "Earthwork" give "0101 Earthwork".
                    if (fbfx.ZhysLb == (byte) ZhysLbEnum.dbbd)
                    {
                        if (istj)
                            f.Xh = "";
                        if (!istz) f.Mc = fbfx.Bh + " " + fbfx.Mc;
                        // Subtotals are tracked only with code 3. Opening level 0 closes every
                        // open level, deepest first, so nested subtotals come out before their
                        // parent's.
                        if (fbfx.Cch == 0)
                        {
                            if (istzdw)
                            {
                                if (fdxj >= 0)
                                {
                                    fdxj = -1;
                                    rst.Add(fdxTUp);
                                }

                                if (cxxj >= 0)
                                {
                                    cxxj = -1;
                                    rst.Add(cxxTUp);
                                }

                                if (tjxj >= 0)
                                {
                                    tjxj = -1;
                                    rst.Add(tjxTUp);
                                }

                                if (dbxj >= 0)
                                {
                                    dbxj = -1;
                                    rst.Add(dbxTUp);
                                }

                                // The new subtotal is only held here; the heading row itself is
                                // added after this block, so a closed subtotal lands just before
                                // the next heading.
                                dbxj = fbfx.Id;
                                dbxTUp = GetFbxj(fbfx);
                            }
                        }

                        // Opening level 1 closes levels 3, 2 and 1 but leaves level 0 open.
                        if (fbfx.Cch == 1)
                        {
                            if (istzdw)
                            {
                                if (fdxj >= 0)
                                {
                                    fdxj = -1;
                                    rst.Add(fdxTUp);
                                }

                                if (cxxj >= 0)
                                {
                                    cxxj = -1;
                                    rst.Add(cxxTUp);
                                }

                                if (tjxj >= 0)
                                {
                                    tjxj = -1;
                                    rst.Add(tjxTUp);
                                }

                                tjxj = fbfx.Id;
                                tjxTUp = GetFbxj(fbfx);
                            }
                        }

                        // Opening level 2 closes only levels 3 and 2.
                        if (fbfx.Cch == 2)
                        {
                            if (istzdw)
                            {
                                if (fdxj >= 0)
                                {
                                    fdxj = -1;
                                    rst.Add(fdxTUp);
                                }

                                if (cxxj >= 0)
                                {
                                    cxxj = -1;
                                    rst.Add(cxxTUp);
                                }

                                cxxj = fbfx.Id;
                                cxxTUp = GetFbxj(fbfx);
                            }
                        }

                        // Opening level 3 closes only the previous level-3 subtotal.
                        if (fbfx.Cch == 3)
                        {
                            if (istzdw)
                            {
                                if (fdxj >= 0)
                                {
                                    fdxj = -1;
                                    rst.Add(fdxTUp);
                                }

                                fdxj = fbfx.Id;
                                fdxTUp = GetFbxj(fbfx);
                            }
                        }
                    }

                    // cscs rows: Zmlb "主" sets Bh to "主材" and moves Zjfhj and Zjf into Zchj and
                    // Zcf; any other Zmlb sets Bh to "设备" and fills Sbhj and Sbf instead.
                    if (fbfx.ZhysLb == (byte) ZhysLbEnum.cscs)
                    {
                        if (fbfx.Zmlb == "主")
                        {
                            f.Bh = "主材";
                            f.Zchj = f.Zjfhj;
                            f.Zcf = f.Zjf;
                        }
                        else
                        {
                            f.Bh = "设备";
                            f.Sbhj = f.Zjfhj;
                            f.Sbf = f.Zjf;
                        }
                    }

                    // The row is added after any subtotals it closed and before its own detail
                    // lines.
                    rst.Add(f);
                    // The detail lines below reuse f but never update fbfxsxh, so it holds the
                    // last main row's Xh; a blanked Xh ("") is not null and is kept.
                    fbfxsxh = f.Xh != null ? f.Xh : fbfxsxh;

                    // Detail lines are written only if at least one Gcljss row of this Zhys row
                    // has a Jss other than empty or "0". Then every row with a quantity, a name, a
                    // Wz, the IsZjj flag or such a Jss is listed.
                    if (ischlj && dxm.ContainsKey(fbfx.Id))
                    {
                        if (dxm[fbfx.Id].Where(o => !string.IsNullOrEmpty(o.Jss) && o.Jss != "0").ToList().Count != 0)
                        {
                            var n = 0;
                            foreach (var csxm in dxm[fbfx.Id].Where(o =>
                                         o.Sl != 0 || o.Mc != "" || o.Wz != "" && o.Wz != null || o.IsZjj ||
                                         o.Jss != "" && o.Jss != "0").ToList())
                            {
                                // Each detail line is a new row numbered "(1)", "(2)" and so on
                                // per parent, carrying Mc, the Jss text as Q, and Sl.
                                f = new FbfxAndCsxm();
                                n++;
                                f.Xh = "(" + n + ")";
                                f.Mc = csxm.Mc;
                                f.Q = csxm.Jss;
                                f.Sl = csxm.Sl;
                                rst.Add(f);
                            }
                        }
                    }
                }

                // The end of the first section closes every level still open, deepest first, and
                // leaves all markers at -1 for the second section.
                if (istzdw)
                {
                    if (fdxj >= 0)
                    {
                        fdxj = -1;
                        rst.Add(fdxTUp);
                    }

                    if (cxxj >= 0)
                    {
                        cxxj = -1;
                        rst.Add(cxxTUp);
                    }

                    if (tjxj >= 0)
                    {
                        tjxj = -1;
                        rst.Add(tjxTUp);
                    }

                    if (dbxj >= 0)
                    {
                        dbxj = -1;
                        rst.Add(dbxTUp);
                    }
                }

                // Code 17 adds a total row summing Zhhj and JsZhhj over the jcsgf rows in rst
                // whose Cslb is fbfx; at this point rst holds only first-section rows.
                if (istType)
                {
                    var rstFbfxHj = new FbfxAndCsxm();
                    rstFbfxHj.Mc = "分部分项合计";
                    rstFbfxHj.JsYssl = 1;
                    rstFbfxHj.Zhhj = rst
                        .Where(o => o.ZhysLb == (byte) ZhysLbEnum.jcsgf && o.Cslb == (byte) CslbEnum.fbfx)
                        .Sum(p => p.Zhhj);
                    rstFbfxHj.JsZhhj = rst
                        .Where(o => o.ZhysLb == (byte) ZhysLbEnum.jcsgf && o.Cslb == (byte) CslbEnum.fbfx)
                        .Sum(p => p.JsZhhj);
                    rst.Add(rstFbfxHj);
                }


                // Code 5 without 6 returns only the first section, after the same renumbering
                // options that run at the end of the method.
                if (filtersId != null && filtersId.Contains("5") && !filtersId.Contains("6"))
                {
                    if (rst.Any())
                    {
                        // Code 9 or 14 renumbers: every Xh is cleared, then dxm rows are numbered
                        // 1, 2, 3 in list order. With 14 the counter restarts after each dbbd row,
                        // so dbbd, dxm, dxm, dbbd, dxm gives "", 1, 2, "", 1; with only 9 it gives
                        // "", 1, 2, "", 3.
                        if (filtersId.Contains("9") | isdexhsort)
                        {
                            var n = 1;
                            rst.ForEach(o =>
                                {
                                    o.Xh = "";
                                    if (o.ZhysLb == (byte) ZhysLbEnum.dxm)
                                    {
                                        o.Xh = n.ToString();
                                        n++;
                                    }

                                    // The reset comes after the numbering step, so a dbbd row
                                    // restarts the count for the rows that follow it.
                                    if (isdexhsort && o.ZhysLb == (byte) ZhysLbEnum.dbbd) n = 1;
                                }
                            );
                        }

                        // Code 10 prefixes each dxm row's Bh with its Zybj and a space.
                        if (filtersId.Contains("10"))
                            rst.ForEach(o =>
                                {
                                    if (o.ZhysLb == (byte) ZhysLbEnum.dxm)
                                        o.Bh = o.Zybj + " " + o.Bh;
                                }
                            );
                    }

                    // Early exit: the second section, its code 17 total and the final renumbering
                    // below do not run.
                    return rst;
                }

                #region 分部分项显示列表

                var dxj = new FbfxAndCsxm();
                if (istj)
                {
                    dxj.Mc = "分部小计";
                    dxj.ZhysLb = (byte) ZhysLbEnum.dbbd;
                    dxj.Zhhj = _Gc.DjCsxmHj;
                }

                // Second section: Cslb dj rows from the Csxm data. By default it takes jcsgf rows
                // plus cj rows at Cch 1, excluding deleted rows.
                var fbZhys = (DicGcSource[EpDataType.ZaoJia_GC_Zhys_Csxm] as IList<ZaoJia_GC_Zhys>).Where(o =>
                    o.Cslb == (byte) CslbEnum.dj && o.ZhysLb != (byte) ZhysLbEnum.dbbd && (o.ZhysLb == (byte) ZhysLbEnum.jcsgf ||
                             o.ZhysLb == (byte) ZhysLbEnum.cj && o.Cch == 1) && !o.IsDel).ToList();
                // As in the first section, each later matching code replaces the list: 8 overrides
                // 1 and 2, 13 under 8 overrides that, and 15 under 13 overrides again, and within
                // each tier 2 overrides 1. Code 1 keeps dbbd rows only at Cch 0 (Cch 1 under 8);
                // code 2 keeps them at every level.
                if (filtersId != null && filtersId.Length != 0)
                {
                    if (filtersId.Contains("1"))
                        fbZhys = (DicGcSource[EpDataType.ZaoJia_GC_Zhys_Csxm] as IList<ZaoJia_GC_Zhys>).Where(o =>
                            o.Cslb == (byte) CslbEnum.dj && (o.ZhysLb == (byte) ZhysLbEnum.jcsgf ||
                                                                     o.ZhysLb == (byte) ZhysLbEnum.cj && o.Cch == 1 ||
                                                                     o.ZhysLb == (byte) ZhysLbEnum.dbbd && o.Cch == 0))
                            .ToList();
                    if (filtersId.Contains("2"))
                        fbZhys = (DicGcSource[EpDataType.ZaoJia_GC_Zhys_Csxm] as IList<ZaoJia_GC_Zhys>).Where(o =>
                            o.Cslb == (byte) CslbEnum.dj && (o.ZhysLb == (byte) ZhysLbEnum.jcsgf ||
                                                                     o.ZhysLb == (byte) ZhysLbEnum.cj && o.Cch == 1 ||
                                                                     o.ZhysLb == (byte) ZhysLbEnum.dbbd)).ToList();
                    // Code 8 adds dxm rows at Cch 0.
                    if (filtersId.Contains("8"))
                    {
                        fbZhys = (DicGcSource[EpDataType.ZaoJia_GC_Zhys_Csxm] as IList<ZaoJia_GC_Zhys>).Where(o =>
                            o.Cslb == (byte) CslbEnum.dj && (o.ZhysLb == (byte) ZhysLbEnum.jcsgf ||
                                                                     o.ZhysLb == (byte) ZhysLbEnum.cj && o.Cch == 1 ||
                                                                     o.ZhysLb == (byte) ZhysLbEnum.dxm && o.Cch == 0))
                            .ToList();
                        if (filtersId.Contains("1"))
                            fbZhys = (DicGcSource[EpDataType.ZaoJia_GC_Zhys_Csxm] as IList<ZaoJia_GC_Zhys>).Where(o =>
                                o.Cslb == (byte) CslbEnum.dj && (o.ZhysLb == (byte) ZhysLbEnum.jcsgf ||
                                                                         o.ZhysLb == (byte) ZhysLbEnum.cj &&
                                                                         o.Cch == 1 ||
                                                                         o.ZhysLb == (byte) ZhysLbEnum.dbbd &&
                                                                         o.Cch == 1 ||
                                                                         o.ZhysLb == (byte) ZhysLbEnum.dxm &&
                                                                         o.Cch == 0)).ToList();
                        if (filtersId.Contains("2"))
                            fbZhys = (DicGcSource[EpDataType.ZaoJia_GC_Zhys_Csxm] as IList<ZaoJia_GC_Zhys>).Where(o =>
                                o.Cslb == (byte) CslbEnum.dj && (o.ZhysLb == (byte) ZhysLbEnum.jcsgf ||
                                                                         o.ZhysLb == (byte) ZhysLbEnum.cj &&
                                                                         o.Cch == 1 ||
                                                                         o.ZhysLb == (byte) ZhysLbEnum.dbbd ||
                                                                         o.ZhysLb == (byte) ZhysLbEnum.dxm &&
                                                                         o.Cch == 0)).ToList();
                        // Code 13 under 8 adds cscs rows, with both dxm and cscs rows limited to
                        // Cch 0.
                        if (filtersId.Contains("13"))
                        {
                            fbZhys = (DicGcSource[EpDataType.ZaoJia_GC_Zhys_Csxm] as IList<ZaoJia_GC_Zhys>).Where(o =>
                                o.Cslb == (byte) CslbEnum.dj && (o.ZhysLb == (byte) ZhysLbEnum.jcsgf ||
                                                                         o.ZhysLb == (byte) ZhysLbEnum.cj &&
                                                                         o.Cch == 1 ||
                                                                         (o.ZhysLb == (byte) ZhysLbEnum.dxm ||
                                                                          o.ZhysLb == (byte) ZhysLbEnum.cscs) &&
                                                                         o.Cch == 0)).ToList();
                            if (filtersId.Contains("1"))
                                fbZhys = (DicGcSource[EpDataType.ZaoJia_GC_Zhys_Csxm] as IList<ZaoJia_GC_Zhys>).Where(o =>
                                    o.Cslb == (byte) CslbEnum.dj && (o.ZhysLb == (byte) ZhysLbEnum.jcsgf ||
                                                                             o.ZhysLb == (byte) ZhysLbEnum.cj &&
                                                                             o.Cch == 1 ||
                                                                             o.ZhysLb == (byte) ZhysLbEnum.dbbd &&
                                                                             o.Cch == 1 ||
                                                                             (o.ZhysLb == (byte) ZhysLbEnum.dxm ||
                                                                              o.ZhysLb == (byte) ZhysLbEnum.cscs) &&
                                                                             o.Cch == 0)).ToList();
                            if (filtersId.Contains("2"))
                                fbZhys = (DicGcSource[EpDataType.ZaoJia_GC_Zhys_Csxm] as IList<ZaoJia_GC_Zhys>).Where(o =>
                                    o.Cslb == (byte) CslbEnum.dj && (o.ZhysLb == (byte) ZhysLbEnum.jcsgf ||
                                                                             o.ZhysLb == (byte) ZhysLbEnum.cj &&
                                                                             o.Cch == 1 ||
                                                                             o.ZhysLb == (byte) ZhysLbEnum.dbbd ||
                                                                             (o.ZhysLb == (byte) ZhysLbEnum.dxm ||
                                                                              o.ZhysLb == (byte) ZhysLbEnum.cscs) &&
                                                                             o.Cch == 0)).ToList();

                            // Here code 15 takes effect only together with 8 and 13, and it drops
                            // the Cch 0 limit on dxm and cscs rows.
                            if (filtersId.Contains("15"))
                            {
                                fbZhys = (DicGcSource[EpDataType.ZaoJia_GC_Zhys_Csxm] as IList<ZaoJia_GC_Zhys>).Where(o =>
                                    o.Cslb == (byte) CslbEnum.dj &&
                                    (o.ZhysLb == (byte) ZhysLbEnum.jcsgf
                                     || o.ZhysLb == (byte) ZhysLbEnum.cj && o.Cch == 1 ||
                                     o.ZhysLb == (byte) ZhysLbEnum.dxm || o.ZhysLb == (byte) ZhysLbEnum.cscs)).ToList();
                                if (filtersId.Contains("1"))
                                    fbZhys = (DicGcSource[EpDataType.ZaoJia_GC_Zhys_Csxm] as IList<ZaoJia_GC_Zhys>).Where(o =>
                                        o.Cslb == (byte) CslbEnum.dj && (o.ZhysLb == (byte) ZhysLbEnum.jcsgf ||
                                                                                 o.ZhysLb == (byte) ZhysLbEnum.cj &&
                                                                                 o.Cch == 1 ||
                                                                                 o.ZhysLb == (byte) ZhysLbEnum.dbbd &&
                                                                                 o.Cch == 1 ||
                                                                                 o.ZhysLb == (byte) ZhysLbEnum.dxm ||
                                                                                 o.ZhysLb == (byte) ZhysLbEnum.cscs)).ToList();
                                if (filtersId.Contains("2"))
                                    fbZhys = (DicGcSource[EpDataType.ZaoJia_GC_Zhys_Csxm] as IList<ZaoJia_GC_Zhys>).Where(o =>
                                        o.Cslb == (byte) CslbEnum.dj &&
                                        (o.ZhysLb == (byte) ZhysLbEnum.jcsgf
                                         || o.ZhysLb == (byte) ZhysLbEnum.cj && o.Cch == 1 ||
                                         o.ZhysLb == (byte) ZhysLbEnum.dbbd ||
                                         o.ZhysLb == (byte) ZhysLbEnum.dxm || o.ZhysLb == (byte) ZhysLbEnum.cscs)).ToList();
                            }
                        }
                    }
                    else if (filtersId.Contains("13"))
                        fbZhys = (DicGcSource[EpDataType.ZaoJia_GC_Zhys_Csxm] as IList<ZaoJia_GC_Zhys>).Where(o =>
                                o.Cslb == (byte) CslbEnum.dj && o.ZhysLb != (byte) ZhysLbEnum.dbbd &&
                                (o.ZhysLb == (byte) ZhysLbEnum.jcsgf ||
                                 o.ZhysLb == (byte) ZhysLbEnum.cj && o.Cch == 1 ||
                                 o.ZhysLb == (byte) ZhysLbEnum.cscs) || fbZhys.Contains(o)) //保留过滤1、2已选的分部
                            .ToList();
                    // The 13-without-8 list above keeps rows already chosen by 1 or 2: ToList runs
                    // the query before fbZhys is reassigned, so the fbZhys inside the lambda still
                    // refers to the earlier list. Code 16 then removes every dbbd row from
                    // whichever list was chosen.
                    if (filtersId.Contains("16"))
                        fbZhys = fbZhys.Where(o => !(o.ZhysLb == (byte) ZhysLbEnum.dbbd)).ToList();
                }

                // Rows are handled as in the first loop and share rst and the level markers. The
                // differences: Xh overrides come from DicGcCsXhSource, cj rows get their own
                // handling, and code 12 can offset Xh.
                foreach (var fbZhy in fbZhys)
                {
                    var fbZhysr = new FbfxAndCsxm();
                    fbZhysr = fbZhy.AutoCopy<ZaoJia_GC_Zhys, FbfxAndCsxm>();
                    fbZhysr.Aqwm = fbZhy.Aqwmsgf;
                    // Same "Js" fields and variance rule as in the first loop.
                    fbZhysr.JsYssl = fbZhy.GetJsExpand().DataDictionary["Js"].Sl;
                    fbZhysr.JsZhhj = fbZhy.GetJsExpand().DataDictionary["Js"].Hj;
                    fbZhysr.JsZhdj = fbZhy.GetJsExpand().DataDictionary["Js"].Dj;
                    fbZhysr.HtQdBh = fbZhy.GetJsExpand().DataDictionary["Js"].HtQdBh;
                    if (fbZhy.GetJsExpand().IsHtn)
                    {
                        fbZhysr.JsLc = fbZhysr.JsYssl - fbZhysr.Yssl;
                        fbZhysr.JsLcbl = fbZhysr.Yssl == 0 ? 0 : (fbZhysr.JsYssl - fbZhysr.Yssl) / fbZhysr.Yssl * 100;
                    }

                    if (fbZhy.ZhysLb == (byte) ZhysLbEnum.jcsgf && !string.IsNullOrEmpty(fbZhysr.HtQdBh))
                    {
                        var glqdTup = fbZhy.GetJsExpand().DataDictionary["Js"].DicHtQdId;
                        var gctGc = commonstd.TryGetGcByGId(glqdTup.Item1);
                        // A missing project or data list is replaced by an empty list, so the
                        // search then simply finds no match.
                        var fbfxEntity = (gctGc?.GcData(EpDataType.ZaoJia_GC_Zhys, false) as IList<ZaoJia_GC_Zhys> ?? new List<ZaoJia_GC_Zhys>()).Union(
                            gctGc?.GcData(EpDataType.ZaoJia_GC_Zhys_Csxm, false) as IList<ZaoJia_GC_Zhys> ?? new List<ZaoJia_GC_Zhys>()).FirstOrDefault(o => o.Id == glqdTup.Item2);
                        if (fbfxEntity != null)
                        {
                            fbZhysr.HtZhdj = fbfxEntity.Zhdj;
                            fbZhysr.HtRgf = fbfxEntity.Rgf;
                            fbZhysr.HtClf = fbfxEntity.Clf;
                            fbZhysr.HtJxf = fbfxEntity.Jxf;
                            fbZhysr.HtGlf = fbfxEntity.Glf;
                            fbZhysr.HtLr = fbfxEntity.Lr;
                        }
                    }

                    if (fbZhy.ZhysLb == (byte) ZhysLbEnum.jcsgf && DicGcCsXhSource.ContainsKey(fbZhy.Id))
                        fbZhysr.Xh = DicGcCsXhSource[fbZhy.Id];
                    // cj rows: code 2 blanks Xh; otherwise, unless code 7 is on, Mc is prefixed
                    // with Bh.
                    if (fbZhy.ZhysLb == (byte) ZhysLbEnum.cj)
                    {
                        // A cj row at Cch 1, when the list holds more than one row, replaces the
                        // held level-0 subtotal object without changing dbxj.
                        if (fbZhysr.Cch == 1 && fbZhys.Count > 1)
                            dbxTUp = GetFbxj(fbZhy);
                        if (istj) fbZhysr.Xh = "";
                        else if (!istz) fbZhysr.Mc = fbZhy.Bh + " " + fbZhy.Mc;
                    }

                    else if (fbZhy.ZhysLb == (byte) ZhysLbEnum.dbbd)
                    {
                        // Unlike the first section, the Bh prefix here does not depend on code 2
                        // and Xh is not blanked; the level handling below matches the first loop.
                        if (!istz) fbZhysr.Mc = fbZhy.Bh + " " + fbZhy.Mc;
                        if (fbZhy.Cch == 0)
                        {
                            if (istzdw)
                            {
                                if (fdxj >= 0)
                                {
                                    fdxj = -1;
                                    rst.Add(fdxTUp);
                                }

                                if (cxxj >= 0)
                                {
                                    cxxj = -1;
                                    rst.Add(cxxTUp);
                                }

                                if (tjxj >= 0)
                                {
                                    tjxj = -1;
                                    rst.Add(tjxTUp);
                                }

                                if (dbxj >= 0)
                                {
                                    dbxj = -1;
                                    rst.Add(dbxTUp);
                                }

                                dbxj = fbZhy.Id;
                                dbxTUp = GetFbxj(fbZhy);
                            }
                        }

                        if (fbZhy.Cch == 1)
                        {
                            if (istzdw)
                            {
                                if (fdxj >= 0)
                                {
                                    fdxj = -1;
                                    rst.Add(fdxTUp);
                                }

                                if (cxxj >= 0)
                                {
                                    cxxj = -1;
                                    rst.Add(cxxTUp);
                                }

                                if (tjxj >= 0)
                                {
                                    tjxj = -1;
                                    rst.Add(tjxTUp);
                                }

                                tjxj = fbZhy.Id;
                                tjxTUp = GetFbxj(fbZhy);
                            }
                        }

                        if (fbZhy.Cch == 2)
                        {
                            if (istzdw)
                            {
                                if (fdxj >= 0)
                                {
                                    fdxj = -1;
                                    rst.Add(fdxTUp);
                                }

                                if (cxxj >= 0)
                                {
                                    cxxj = -1;
                                    rst.Add(cxxTUp);
                                }

                                cxxj = fbZhy.Id;
                                cxxTUp = GetFbxj(fbZhy);
                            }
                        }

                        if (fbZhy.Cch == 3)
                        {
                            if (istzdw)
                            {
                                if (fdxj >= 0)
                                {
                                    fdxj = -1;
                                    rst.Add(fdxTUp);
                                }

                                fdxj = fbZhy.Id;
                                fdxTUp = GetFbxj(fbZhy);
                            }
                        }
                    }

                    // Code 12 continues numbering from the first section: an Xh of "3" after a
                    // last first-section Xh of "12" becomes "15", and an empty fbfxsxh counts as
                    // 0. Both values must parse as decimals, or decimal.Parse throws and the catch
                    // rethrows.
                    if (isxk && !string.IsNullOrEmpty(fbZhysr.Xh))
                        fbZhysr.Xh = (decimal.Parse(string.IsNullOrEmpty(fbfxsxh) ? "0" : fbfxsxh) +
                                      decimal.Parse(string.IsNullOrEmpty(fbZhysr.Xh) ? "0" : fbZhysr.Xh))
                            .ToString();

                    rst.Add(fbZhysr);

                    // Same detail lines as in the first section, except that here a Jss of "0"
                    // still qualifies a line for listing; the gate above still needs at least one
                    // Jss other than empty or "0".
                    if (ischlj && dxm.ContainsKey(fbZhy.Id))
                    {
                        if (dxm[fbZhy.Id].Where(o => !string.IsNullOrEmpty(o.Jss) && o.Jss != "0").ToList().Count != 0)
                        {
                            var n = 0;
                            foreach (var csxm in dxm[fbZhy.Id].Where(o =>
                                         o.Sl != 0 || o.Mc != "" || o.Wz != "" || o.IsZjj || o.Jss != "").ToList())
                            {
                                fbZhysr = new FbfxAndCsxm();
                                n++;
                                fbZhysr.Xh = "(" + n + ")";
                                fbZhysr.Mc = csxm.Mc;
                                fbZhysr.Q = csxm.Jss;
                                fbZhysr.Sl = csxm.Sl;
                                rst.Add(fbZhysr);
                            }
                        }
                    }
                }

                // Closes every level still open after the second section, deepest first.
                if (istzdw)
                {
                    if (fdxj >= 0)
                    {
                        fdxj = -1;
                        rst.Add(fdxTUp);
                    }

                    if (cxxj >= 0)
                    {
                        cxxj = -1;
                        rst.Add(cxxTUp);
                    }

                    if (tjxj >= 0)
                    {
                        tjxj = -1;
                        rst.Add(tjxTUp);
                    }

                    if (dbxj >= 0)
                    {
                        dbxj = -1;
                        rst.Add(dbxTUp);
                    }
                }

                // Code 17 total over jcsgf rows whose Cslb is dj; rst now also holds the
                // first-section rows, which only this Cslb test keeps out.
                if (istType)
                {
                    var rstFbfxHj = new FbfxAndCsxm();
                    rstFbfxHj.Mc = "单价措施合计";
                    rstFbfxHj.JsYssl = 1;
                    rstFbfxHj.Zhhj = rst
                        .Where(o => o.ZhysLb == (byte) ZhysLbEnum.jcsgf && o.Cslb == (byte) CslbEnum.dj)
                        .Sum(p => p.Zhhj);
                    rstFbfxHj.JsZhhj = rst
                        .Where(o => o.ZhysLb == (byte) ZhysLbEnum.jcsgf && o.Cslb == (byte) CslbEnum.dj)
                        .Sum(p => p.JsZhhj);
                    rst.Add(rstFbfxHj);
                }

                #endregion

                // Final renumbering of the full list, with the same rules as before the early
                // return.
                if (rst.Any())
                {
                    // | binds tighter than &&, so this reads as: filtersId is not null and either
                    // 9 or 14 applies.
                    if (filtersId != null && filtersId.Contains("9") | isdexhsort)
                    {
                        var n = 1;
                        rst.ForEach(o =>
                            {
                                o.Xh = "";
                                if (o.ZhysLb == (byte) ZhysLbEnum.dxm)
                                {
                                    o.Xh = n.ToString();
                                    n++;
                                }

                                if (isdexhsort && o.ZhysLb == (byte) ZhysLbEnum.dbbd) n = 1;
                            }
                        );
                    }

                    if (filtersId != null && filtersId.Contains("10"))
                        rst.ForEach(o =>
                            {
                                if (o.ZhysLb == (byte) ZhysLbEnum.dxm)
                                    o.Bh = o.Zybj + " " + o.Bh;
                            }
                        );
                }
            }
            catch (Exception)
            {
                // throw; keeps the original stack trace.
                throw; //交由GetData记录并返回空，不返回残缺的表
            }

            // Reached after both sections; the early return above is the only other exit.
            return rst;
        }
    }
}
