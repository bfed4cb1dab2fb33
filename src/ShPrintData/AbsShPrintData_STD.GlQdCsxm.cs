/*
 * Builds audit print rows from the class's source dictionaries. GetFbfxGlQd turns the 标段分析 items
 * into QdDb rows that set an ss side beside an sh side, grouping linked items under a head, and
 * InitGlqdData fills one side of a row at a time. GetCsTitle emits a CsxmQd row per top-level 测算项目
 * item and fills its Csxmmx from GetCsxmmx when a report source asks for it. GetCsxmmx flattens
 * either one item's descendants or the whole 测算项目 list, optionally followed by selected children.
 */
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Enums.Yss;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel;
using static Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.ShReportInfoModel;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.ShPrintData
{
    /// <summary>
    /// 审核打印数据
    /// </summary>
    public abstract partial class AbsShPrintData_STD
    {
        /// <summary>
        /// Returns a List&lt;QdDb&gt; in glList order, where a shared SameId ties a head row to its
        /// linked rows; _Gc and filtersId are not read.
        /// </summary>
        public virtual object GetFbfxGlQd(ZaoJia_GcBase _Gc, string[] filtersId)
        {
            List<QdDb> changeList = new List<QdDb>();
            // fbfxIds starts with every id in the source, deleted or not, and acts as the pending
            // set: an item whose id was removed is skipped, so a linked group is emitted once,
            // from whichever member comes first in glList.
            List<int> fbfxIds = (DicGcSource[EpDataType.标段分析] as IList<ZaoJia_GC_Zhys>).Select(o => o.Id).ToList();
            // Only undeleted ZhysLb 1 items are walked or can act as a head or link.
            IList<ZaoJia_GC_Zhys> glList = (DicGcSource[EpDataType.标段分析] as IList<ZaoJia_GC_Zhys>).Where(o => o.ZhysLb == 1 && !o.IsDel).ToList();
            // ssIndex and shIndex number each side and sameIndex numbers groups; all three advance
            // after each emitted item, and each linked row also advances one side. Example: a head
            // with two 新增 links gives rows (ss1, sh1), (ss1, sh2), (ss1, sh3), leaving ssIndex 2,
            // shIndex 4, sameIndex 2.
            int ssIndex = 1;
            int shIndex = 1;
            int sameIndex = 1;
            foreach (var gl in glList)
            {
                if (fbfxIds.Any(o => o == gl.Id))
                {
                    var glqdData = new QdDb();
                    // GlQdId -2 marks gl as a group head; its links are the items whose GlQdId
                    // equals gl.Id.
                    if (gl.GetShCommon().GlQdId == -2)
                    {
                        InitGlqdData(glqdData, gl, "ss", ssIndex.ToString());
                        InitGlqdData(glqdData, gl, "sh", shIndex.ToString());

                        fbfxIds.Remove(gl.Id);
                        var glqdList = glList.Where(o => gl.Id == o.GetShCommon().GlQdId).ToList();
                        // The head row and every linked row carry the combined ShZjJe of head and
                        // links, so each shows the group total.
                        glqdData.ZjJe = gl.ShZjJe();
                        glqdData.ZjJe += glqdList.Sum(o => o.ShZjJe());
                        glqdData.SameId = sameIndex.ToString();
                        changeList.Add(glqdData);
                        foreach (var item in glqdList)
                        {
                            var enqdData = new QdDb();
                            // A 新增 link puts the head on the ss side at the current ssIndex and
                            // the link on the sh side at a new shIndex; any other link is the
                            // mirror image.
                            InitGlqdData(enqdData, gl, item.GetShCommon().EditFlag == EnumEditFlag.新增.GetHashCode() ? "ss" : "sh", item.GetShCommon().EditFlag == EnumEditFlag.新增.GetHashCode() ? ssIndex.ToString() : shIndex.ToString());
                            InitGlqdData(enqdData, item, item.GetShCommon().EditFlag == EnumEditFlag.新增.GetHashCode() ? "sh" : "ss", item.GetShCommon().EditFlag == EnumEditFlag.新增.GetHashCode() ? (++shIndex).ToString() : (++ssIndex).ToString());
                            enqdData.ZjJe = glqdData.ZjJe;
                            enqdData.ZjSm = item.GetShCommon().EditFlag == EnumEditFlag.新增.GetHashCode() ? "一对多" : "多对一";
                            // The head row takes each link's ZjSm in turn, so with mixed links the
                            // last one decides.
                            glqdData.ZjSm = enqdData.ZjSm;
                            enqdData.SameId = sameIndex.ToString();
                            // The Cch flag is set on the side that repeats the head.
                            if (item.GetShCommon().EditFlag == EnumEditFlag.新增.GetHashCode())
                            {
                                enqdData.SsCch = 1;
                            }
                            else
                            {
                                enqdData.ShCch = 1;
                            }

                            changeList.Add(enqdData);
                            // Removing each link's id stops it from starting the group again when
                            // the loop reaches it.
                            fbfxIds.Remove(item.Id);
                        }
                    }
                    else if (gl.GetShCommon().GlQdId != 0)
                    {
                        // Any other nonzero GlQdId points at a head; the group is built from that
                        // head, and gl is itself in glqdList, so its id is removed there as well.
                        var parentGl = glList.FirstOrDefault(o => o.Id == gl.GetShCommon().GlQdId);
                        if (parentGl != null)
                        {
                            InitGlqdData(glqdData, parentGl, "ss", ssIndex.ToString());
                            InitGlqdData(glqdData, parentGl, "sh", shIndex.ToString());
                            fbfxIds.Remove(parentGl.Id);
                            var glqdList = glList.Where(o => parentGl.Id == o.GetShCommon().GlQdId).ToList();
                            glqdData.ZjJe = parentGl.ShZjJe();
                            glqdData.ZjJe += glqdList.Sum(o => o.ShZjJe());
                            glqdData.SameId = sameIndex.ToString();
                            changeList.Add(glqdData);
                            // Same pairing as the -2 branch, with parentGl in place of gl.
                            foreach (var item in glqdList)
                            {
                                var enqdData = new QdDb();
                                InitGlqdData(enqdData, parentGl, item.GetShCommon().EditFlag == EnumEditFlag.新增.GetHashCode() ? "ss" : "sh", item.GetShCommon().EditFlag == EnumEditFlag.新增.GetHashCode() ? ssIndex.ToString() : shIndex.ToString());
                                InitGlqdData(enqdData, item, item.GetShCommon().EditFlag == EnumEditFlag.新增.GetHashCode() ? "sh" : "ss", item.GetShCommon().EditFlag == EnumEditFlag.新增.GetHashCode() ? (++shIndex).ToString() : (++ssIndex).ToString());
                                enqdData.ZjJe = glqdData.ZjJe;
                                enqdData.ZjSm = item.GetShCommon().EditFlag == EnumEditFlag.新增.GetHashCode() ? "一对多" : "多对一";
                                glqdData.ZjSm = enqdData.ZjSm;
                                enqdData.SameId = sameIndex.ToString();
                                if (item.GetShCommon().EditFlag == EnumEditFlag.新增.GetHashCode())
                                {
                                    enqdData.SsCch = 1;
                                }
                                else
                                {
                                    enqdData.ShCch = 1;
                                }

                                changeList.Add(enqdData);
                                fbfxIds.Remove(item.Id);
                            }
                        }
                        else
                        {
                            // With the head not in glList the item stands alone: a 新增 item fills
                            // only the sh side, a 修改 item only the ss side, any other both.
                            if (gl.GetShCommon().EditFlag == EnumEditFlag.新增.GetHashCode() || gl.GetShCommon().EditFlag == EnumEditFlag.修改.GetHashCode())
                            {
                                InitGlqdData(glqdData, gl, gl.GetShCommon().EditFlag == EnumEditFlag.新增.GetHashCode() ? "sh" : "ss", gl.GetShCommon().EditFlag == EnumEditFlag.新增.GetHashCode() ? shIndex.ToString() : ssIndex.ToString());
                            }
                            else
                            {
                                InitGlqdData(glqdData, gl, "ss", ssIndex.ToString());
                                InitGlqdData(glqdData, gl, "sh", shIndex.ToString());
                            }
                            glqdData.ZjJe = gl.ShZjJe();
                            glqdData.ZjSm = gl.GetShCommon().ZjSm;
                            glqdData.SameId = sameIndex.ToString();
                            // SsId and ShId are set even for a side InitGlqdData did not fill.
                            glqdData.SsId = ssIndex.ToString();
                            glqdData.ShId = shIndex.ToString();
                            // Unless the audit state is 删除, the sh code, name and unit come from
                            // gl, which gives a 修改 row an sh description without sh amounts.
                            if (gl.GetShExpand().DbShState != EnumDbShState.删除)
                            {
                                glqdData.ShBh = gl.Bh;
                                glqdData.ShMc = gl.Mc;
                                glqdData.ShDw = gl.Dw;
                            }

                            changeList.Add(glqdData);
                            fbfxIds.Remove(gl.Id);
                        }
                    }
                    else
                    {
                        // GlQdId 0 means the item is unlinked; the same one-sided rules apply, but
                        // the sh code, name and unit are copied only in the 修改 case.
                        if (gl.GetShCommon().EditFlag == EnumEditFlag.新增.GetHashCode())
                        {
                            InitGlqdData(glqdData, gl, "sh", shIndex.ToString());
                        }
                        else if (gl.GetShCommon().EditFlag == EnumEditFlag.修改.GetHashCode())
                        {
                            InitGlqdData(glqdData, gl, "ss", ssIndex.ToString());
                            if (gl.GetShExpand().DbShState != EnumDbShState.删除)
                            {
                                glqdData.ShBh = gl.Bh;
                                glqdData.ShMc = gl.Mc;
                                glqdData.ShDw = gl.Dw;
                            }
                        }
                        else
                        {
                            InitGlqdData(glqdData, gl, "ss", ssIndex.ToString());
                            InitGlqdData(glqdData, gl, "sh", shIndex.ToString());
                        }
                        glqdData.ZjJe = gl.ShZjJe();
                        glqdData.ZjSm = gl.GetShCommon().ZjSm;
                        glqdData.SameId = sameIndex.ToString();
                        glqdData.SsId = ssIndex.ToString();
                        glqdData.ShId = shIndex.ToString();
                        changeList.Add(glqdData);
                        fbfxIds.Remove(gl.Id);
                    }
                    ssIndex++;
                    shIndex++;
                    sameIndex++;
                }
            }
            return changeList;
        }

        /// <summary>
        /// Fills one side of a row from zhys: "ss" uses the ss backup's Qdtz and the ss common
        /// values, any other flag uses zhys.Qdtz and the sh common values. Both common objects must
        /// be ZhysJsCommon, or the cast throws InvalidCastException.
        /// </summary>
        private void InitGlqdData(QdDb glqdData, ZaoJia_GC_Zhys zhys, string flag, string id)
        {
            if (flag == "ss")
            {
                glqdData.SsId = id;
                glqdData.SsBh = zhys.Bh;
                glqdData.SsMc = zhys.Mc;
                glqdData.SsDw = zhys.Dw;
                glqdData.SsTz = zhys.GetSsBackup().Qdtz;
                glqdData.SsSl = ((ZhysJsCommon)zhys.GetSsCommon()).Sl;
                glqdData.SsDj = ((ZhysJsCommon)zhys.GetSsCommon()).Dj;
                glqdData.SsHj = ((ZhysJsCommon)zhys.GetSsCommon()).Hj;
            }
            else
            {
                glqdData.ShId = id;
                glqdData.ShBh = zhys.Bh;
                glqdData.ShMc = zhys.Mc;
                glqdData.ShDw = zhys.Dw;
                glqdData.ShTz = zhys.Qdtz;
                glqdData.ShSl = ((ZhysJsCommon)zhys.GetShCommon()).Sl;
                glqdData.ShDj = ((ZhysJsCommon)zhys.GetShCommon()).Dj;
                glqdData.ShHj = ((ZhysJsCommon)zhys.GetShCommon()).Hj;
            }
        }

        /// <summary>
        /// Emits one CsxmQd per undeleted 测算项目 item with ZhysLb 4, in source order.
        /// </summary>
        public virtual object GetCsTitle(ZaoJia_GcBase _Gc, string[] filtersId)
        {
            List<CsxmQd> listCsxmQd = new List<CsxmQd>();
            foreach (var item in (DicGcSource[EpDataType.测算项目] as IList<ZaoJia_GC_Zhys>).Where(o => o.ZhysLb == 4 && !o.IsDel).ToList())
            {
                var dbItem = PrintData_STD.AutoCopy<ZaoJia_GC_Zhys, CsxmQd>(item);
                GetCsxmQdToShZhys(item, dbItem);
                foreach (var r in ListReportSources.Where(o => o.ParentDataName == "CsTitle"))
                {
                    // A null Filters gives an empty array, otherwise it is split on ';'.
                    string[] filter = r.Filters == null ? new string[] { } : r.Filters.Split(';');
                    // If several report sources under CsTitle name Csxmmx, the last one's result
                    // is kept.
                    if (r.DataName == "Csxmmx")
                    {
                        // GetCsxmmx receives the copied row dbItem as its scope.
                        dbItem.Csxmmx = GetCsxmmx(_Gc, filter, dbItem);
                    }
                }
                listCsxmQd.Add(dbItem);
            }
            return listCsxmQd;
        }

        /// <summary>
        /// With a ZaoJia_GC_Zhys scope it lists that item's descendants except ZhysLb 0 and 5, and
        /// returns an empty list for a ZhysLb 4 item with Cch 0; any other scope, including null,
        /// falls back to the whole 测算项目 list.
        /// </summary>
        public virtual object GetCsxmmx(ZaoJia_GcBase _Gc, string[] filtersId, object objCsfb)
        {
            List<CsxmQd> listCsxmQd = new List<CsxmQd>();

            IList<ZaoJia_GC_Zhys> dataList = new List<ZaoJia_GC_Zhys>();
            var csfb = objCsfb as ZaoJia_GC_Zhys;
            if (csfb != null)
            {
                if (csfb.ZhysLb == 4 && csfb.Cch == 0)
                {
                    return listCsxmQd;
                }
                dataList = csfb.Descendants<ZaoJia_GC_Zhys>(false).Where(o => o.ZhysLb != 0 && o.ZhysLb != 5).ToList();
            }
            else
            {
                // ZhysLb 2 items are taken whether or not they are deleted, while ZhysLb 1 items
                // must have Cch 0 and not be deleted.
                dataList = (DicGcSource[EpDataType.测算项目] as IList<ZaoJia_GC_Zhys>).Where(o => o.ZhysLb == 2 || (o.ZhysLb == 1 && o.Cch == 0 && !o.IsDel)).ToList();
            }

            foreach (var item in dataList)
            {
                var dbItem = PrintData_STD.AutoCopy<ZaoJia_GC_Zhys, CsxmQd>(item);
                GetCsxmQdToShZhys(item, dbItem);
                // A ZhysLb 1 item takes its Xh from DicGcCsXhSource when an entry exists;
                // otherwise the copied Xh stays.
                if (item.ZhysLb == 1 && DicGcCsXhSource.ContainsKey(item.Id))
                {
                    dbItem.Xh = DicGcCsXhSource[item.Id];
                }
                listCsxmQd.Add(dbItem);

                //是否在过滤id列表里
                if (item.Children != null && filtersId != null && filtersId.Contains("1"))
                {
                    foreach (ZaoJia_GC_Zhys childZhys in item.Children)
                    {
                        // When filtersId contains "1", qualifying children are appended right
                        // after their parent: Cslb 1 with Cch 1, or Cslb 2 with ZhysLb 0. These
                        // rows skip the Xh lookup.
                        if ((childZhys.Cslb == 1 && childZhys.Cch == 1) || (childZhys.Cslb == 2 && childZhys.ZhysLb == 0))
                        {
                            var dbChildItem = PrintData_STD.AutoCopy<ZaoJia_GC_Zhys, CsxmQd>(childZhys);
                            GetCsxmQdToShZhys(childZhys, dbChildItem);
                            listCsxmQd.Add(dbChildItem);
                        }
                    }
                }
            }
            return listCsxmQd;
        }
    }
}
