/*
 * Applies per-row data to a gc and answers questions about it: totals, fixed header rows,
 * tooltips, control state, whether windows may open, and which fee rows link to a given row. Most
 * methods branch on IsJs/IsSh, reading Zzj or Dj from the matching common part. DealAzfyDe and
 * AutoCalCgjx share one pattern. CommonStd builds a dictionary of candidate fee rows, each entry
 * is filtered by a position string and the JsType of its parent row, and the survivors go to a
 * linking helper. Shared data comes from GlobalZaoJia (project trees, database entrance) and
 * GlobalZaoJia_Expand settings.
 */
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.CommonAPI;
using Alvorio.ZaoJia.NetCore.ControlFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Interfaces;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Settings;
using Alvorio.ZaoJia.NetCore.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc
{
    public partial class JsshGc : IJsshGc, IGcStateFun, IMethodCallbackRefresh
    {

        /// <summary>
        /// Only Js gcs are handled. Each item is pushed through SetJsData first, and CalDwgc runs
        /// once after the loop so the recalculation sees every row's data. Non-Js gcs are left
        /// unchanged.
        /// </summary>
        public void InitCreateData(ZaoJia_GcBase gc, IList lstData)
        {
            if (gc.IsJs())
            {
                foreach (var item in lstData)
                {
                    SetJsData(gc, item);
                }

                gc.CalDwgc();
            }
        }



        /// <summary>
        /// The type tests are independent ifs with no else, so an object is handled by every listed
        /// type it matches. Objects matching none of them are ignored.
        /// </summary>
        public void SetJsData(ZaoJia_GcBase gc, object ob)
        {
            if (ob is ZaoJia_GC_Zhys zhys)
            {
#pragma warning disable CS8604 // 引用类型参数可能为 null。
                zhys.GetJsExpand().SetYsData(gc, zhys);
#pragma warning restore CS8604 // 引用类型参数可能为 null。
            }
            if (ob is ZaoJia_GC_Qtxm Qtxm)
            {
                Qtxm.GetJsExpand().SetYsData(gc, Qtxm);

            }
            if (ob is ZaoJia_GC_Zlje Zlje)
            {
                Zlje.GetJsExpand().SetYsData(gc, Zlje);

            }
            if (ob is ZaoJia_GC_Zygczg Zygczg)
            {
                Zygczg.GetJsExpand().SetYsData(gc, Zygczg);

            }
            if (ob is ZaoJia_GC_Jrg Jrg)
            {
                Jrg.GetJsExpand().SetYsData(gc, Jrg);

            }
            if (ob is ZaoJia_GC_Zcbfwf Zcbfwf)
            {
                Zcbfwf.GetJsExpand().SetYsData(gc, Zcbfwf);

            }


        }



        /// <summary>
        /// Returns 0 for a null gc and for a gc that is neither Js nor Sh. Otherwise it returns Zzj
        /// from the matching common part.
        /// </summary>
        public decimal GetGcZzj(ZaoJia_GcBase curGc)
        {
            if (curGc == null)
            {
                return 0;
            }
            if (curGc.IsJs())
            {
                return curGc.GetJsCommon().Zzj;
            }
            else if (curGc.IsSh())
            {
                return curGc.GetShCommon().Zzj;
            }

            return 0;

        }

        public IPropertyConfig GetPropertyConfig(ZaoJia_GcBase gc)
        {
            return gc.GetPropertyConfig();
        }

        /// <summary>
        /// Only SL is filled, taken from the row-level common data that rcj resolves for curGc.
        /// dxjx is never replaced, so the ref only serves to update the caller's existing item.
        /// </summary>
        public void SetDxJxViewItem(ZaoJia_GcBase curGc, ZaoJia_Rcj rcj, ref DxjxViewItem dxjx)
        {
            if (dxjx == null || curGc == null || rcj == null)
            {
                return;
            }
            var xmmx = rcj.GetJsshDwgcCommon(curGc);
            dxjx.SL = xmmx.Sl;



        }

        /// <summary>
        /// Always returns a new Zhys row. For ZhyGc and XmGc the row is marked 遍号行 with ParentId
        /// -1. For any other Lb the row keeps its defaults.
        /// </summary>
        public ZaoJia_GC_Zhys GetGcFixedRow(IList<ZaoJia_GcBase> lstGc, ZaoJia_GcBase gc)
        {
            var row = CommonStd.CreateModelInstance<ZaoJia_GC_Zhys>(EpDataType.GcZhys);
            if (gc.Lb == (byte)GcType.ZhyGc)
            {
                // Joins the names of the ancestors that are not XmGc, then the gc's own name. For
                // example, ancestors "A","B" and gc "C" give "A_B_C". With no such ancestors the
                // result is "_C".
                row.Mc = string.Join("_", gc.GetParent(lstGc).Where(e => e.Lb != (byte)GcType.XmGc).Select(o => o.Mc)) + "_" + gc.Mc;
                row.ParentId = -1;
                if (gc.IsJs())
                {
                    // The row's unit price takes the gc's total from whichever common part
                    // applies. Any non-Js gc is treated as Sh here.
                    row.GetJsCommon().Dj = gc.GetJsCommon().Zzj;
                }
                else
                {
                    row.GetShCommon().Dj = gc.GetShCommon().Zzj;
                }


                row.ZhysLb = (byte)ZhysLbType.遍号行;

            }
            else if (gc.Lb == (byte)GcType.XmGc)
            {
                row.Mc = gc.Mc;
                row.ParentId = -1;
                row.ZhysLb = (byte)ZhysLbType.遍号行;
            }


            return row;
        }

        /// <summary>
        /// Looks up the project data by ProjectGcGuid and returns every ZhyGc node in LstXmTree for
        /// which IsHt is false. A null gc, missing data or a missing tree yields an empty list.
        /// </summary>
        public List<ZaoJia_GcBase> GetFbQdDealGc(ZaoJia_GcBase curGc)
        {
            if (curGc == null)
            {
                return new List<ZaoJia_GcBase>();
            }

            var zaoJia = GlobalZaoJia.ZaoJiaData[curGc.ProjectGcGuid];
            if (zaoJia == null || zaoJia.LstXmTree == null)
            {
                return new List<ZaoJia_GcBase>();
            }
            return zaoJia.LstXmTree.Where(o => o.Lb == (byte)GcType.ZhyGc && !o.IsHt()).ToList();
        }

        /// <summary>
        /// Always permits deletion, whatever is passed in.
        /// </summary>
        public bool JudgeIsCanDelete(ZaoJia_GcBase gc, List<ZaoJia_GC_Zhys> lstZhys)
        {
            return true;

        }

        /// <summary>
        /// Js gcs can never open the window; every other gc can.
        /// </summary>
        public virtual bool JudgeIsCanOpenWindow(ZaoJia_GcBase gc)
        {
            if (gc.IsJs())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Refuses only when the gc is Js and the row satisfies IsHtn for that gc.
        /// </summary>
        public virtual bool JudgeIsCanOpenWindow(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys)
        {
            if (gc.IsJs() && (zhys.IsHtn(gc)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns an empty string for a null gc. Otherwise IsDejj selects one of the two texts.
        /// </summary>
        public virtual string GetDisplayToolTipOfDwgc(ZaoJia_GcBase gc)
        {
            var re = "";

            if (gc == null)
            {
                return re;
            }
            //当单位工程为定额计价的子类(含市政定额计价)时，按钮上提示“显示定额库、辅助”;当单位工程为清单计价的子类时，按钮上提示“显示清单定额树、辅助、项目特征全部显示”。
            if (gc.IsDejj())
            {
                re = "显示定额库、辅助";
            }
            else
            {
                re = "显示清单定额树、辅助、项目特征全部显示";
            }

            return re;
        }

        public virtual bool IsStbj_RbStatus_Show(ZaoJia_GcBase gc)
        {
            return true;
        }

        /// <summary>
        /// Returns state unchanged in every case except one: "TabXmrcjVisibility" on a gc with Lb 2
        /// returns false. An exception is logged and also falls back to state.
        /// </summary>
        public object GetControlVisAndIsEnable(ZaoJia_GcBase curGc, object controlName, object state)
        {
            try
            {
                if (curGc == null || string.IsNullOrEmpty(controlName?.ToString()))
                {
                    return state;
                }

                switch (controlName as string)
                {
                    case "TabXmrcjVisibility":
                        if (curGc.Lb == 2)//仅单位工程可用
                        {
                            return false;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                EpLog.Error("GetControlVisAndIsEnable", "GetControlVisAndIsEnable", ex);
            }

            return state;
        }

        public virtual string GetFileExt()
        {

            // The extension comes from the CommonHelpers singleton.
            return SingletonHelper.GetSingle<CommonHelpers>().GetJsXmFileExt();

        }

        public List<JjcxColumns> GetJjcxColumnsList()
        {
            // Returns the shared settings list itself, so changes made by a caller affect every
            // reader.
            return GlobalZaoJia_Expand.gSet.JjcxColumnsList;
        }

        /// <summary>
        /// Returns the set of fee rows that received installation-fee rcj for zhys. The set is
        /// empty when zhys cannot be processed, when the gc has no memory data, or when no
        /// candidate passes the filters.
        /// </summary>
        public HashSet<ZaoJia_GC_Zhys> DealAzfyDe(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys zhys)
        {
            var res = new HashSet<ZaoJia_GC_Zhys>();
            if (!CommonStd.CanDealAzfyZhys(zhys))
            {
                return res;
            }
            var mem = CommonStd.GetGcMemory(curGc);
            if (mem == null)
            {
                return res;
            }
            var isFbJq = mem.IsFbJq;

            // Candidates are built from the Fbfx and Csxm lists. Each key is the fee row and each
            // value is the fee de, which must share zhys's DekID and pass JudgeAzfyRange.
            var dicAzfyRes = CommonStd.GetFyDeDic_Azfy(curGc, curGc.GetFbfxAndCsxmList());
            var fbParentZhys = CommonStd.GetFirstFbParent(curGc, zhys);
            foreach (var it in dicAzfyRes)
            {
                var zhysAzfc = it.Key;
                var de = it.Value;
                if (zhys.DekID != de.DekID)
                {
                    continue;
                }
                if (!CommonStd.JudgeAzfyRange(de, zhys))
                {
                    continue;
                }
                // Only the three listed Jqwz values are accepted, and any other value is skipped.
                if (de.Jqwz != "指定清单" && de.Jqwz != "对应清单" && de.Jqwz != "指定措施")
                {
                    continue;
                }
                // "对应清单" requires both rows to have the same parent. "指定清单" applies its extra
                // check only when IsFbJq is set, and then requires the same first Fb parent.
                if (de.Jqwz == "对应清单" && zhysAzfc.Parent != zhys.Parent)
                {
                    continue;
                }
                if (de.Jqwz == "指定清单" && isFbJq && CommonStd.GetFirstFbParent(curGc, zhysAzfc) != fbParentZhys)
                {
                    continue;
                }
                // For "指定措施" the fee row's parent must be a Zhys. Its JsType must be 执行项目部, or
                // 承包模式下非执行项目部 when zhys has contract data.
                if (de.Jqwz == "指定措施")
                {
                    if (zhysAzfc.Parent is ZaoJia_GC_Zhys zhyszc)
                    {
                        if (zhyszc.GetJsshCommon(curGc).JsType == (byte)JsTypeType.承包模式下非执行项目部)
                        {
                            if (!zhys.IsHasHtData())
                            {
                                continue;
                            }
                        }
                        else if (zhyszc.GetJsshCommon(curGc).JsType != (byte)JsTypeType.执行项目部)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
                // Rcj is appended once for each accepted entry, while the set keeps each fee row
                // only once.
                CommonStd.AppandAzfyRcjToZhysDezc(curGc, zhysAzfc, zhys, de);
                if (!res.Contains(zhysAzfc))
                {
                    res.Add(zhysAzfc);
                }
            }
            return res;
        }

        /// <summary>
        /// Resolves both projects and returns silently if either is missing. Matching is done by a
        /// DbShCommonHelpers built from the pair.
        /// </summary>
        public void ReMatchDezc(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc, ZaoJia_GC_Zhys ssDe)
        {
            var ssPro = ssGc.GetProject();
            var shPro = shGc.GetProject();
            if (ssPro == null || shPro == null)
            {
                return;
            }
            var instance = new DbShCommonHelpers(ssPro, shPro);
            instance.ReMatchDezc(ssGc, shGc, ssDe);
        }
        /// <summary>
        /// Returns false unless zhys is a 定额行 main-material row and the lists, the Cgjx de and a
        /// non-empty candidate dictionary all exist. Once the loop runs it returns true, even if no
        /// entry matched.
        /// </summary>
        public bool AutoCalCgjx(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys zhys)
        {
            if (zhys == null || zhys.ZhysLb != (byte)ZhysLbType.定额行 || zhys.CgLb != (byte)CgLbType.主材)
            {
                return false;
            }
            var re = curGc.GcData(EpDataType.GcZhys, drop: false) as ListEx<ZaoJia_GC_Zhys>;
            var xf = curGc.GcData(EpDataType.GcFbfx, drop: false) as ListEx<ZaoJia_GC_Zhys>;

            // Union merges the Zhys and Fbfx lists and drops rows that appear in both. A null
            // first list makes lstZhys null, which leads to false.
            var lstZhys = re?.Union(xf)?.ToList();
            var dekid = CommonFunctions_STD.GetInstance().GetCgjxDekId(curGc);
            var curCgDe = GlobalZaoJia.DbEntrance.GetCgde(dekid);
            if (lstZhys == null || curCgDe == null)
            {
                return false;
            }

            var dic = CommonStd.GetFyDeDic_CgJx(curGc, lstZhys);
            if (dic == null || dic.Count == 0)
            {
                return false;
            }
            var firstParentZhys = CommonStd.GetFirstParent(curGc, zhys);
            foreach (var it in dic)
            {
                // Each value pairs a position string with a YgLb. Only entries with the same YgLb
                // as zhys are used.
                var (jqwz, ygLb) = it.Value;
                var ZhysCg = it.Key;
                var cgFirstParentZhys = CommonStd.GetFirstParent(curGc, ZhysCg);
                if (ygLb != zhys.YgLb)
                {
                    continue;
                }
                if (jqwz == "对应清单" && cgFirstParentZhys != firstParentZhys)
                {
                    continue;
                }

                // Engineering-measure rows need a first parent that is a 清单行. They then follow the
                // same JsType rule as the "指定措施" case in DealAzfyDe.
                if (ZhysCg.Cslb == (byte)CslbType.工程措施)
                {
                    if (cgFirstParentZhys is not ZaoJia_GC_Zhys { ZhysLb: (byte)ZhysLbType.清单行 } cgFirstParentQdZhys)
                    {
                        continue;
                    }
                    if (cgFirstParentQdZhys.GetJsshCommon(curGc).JsType == (byte)JsTypeType.承包模式下非执行项目部)
                    {
                        if (!zhys.IsHasHtData())
                        {
                            continue;
                        }
                    }
                    else if (cgFirstParentQdZhys.GetJsshCommon(curGc).JsType != (byte)JsTypeType.执行项目部)
                    {
                        continue;
                    }
                }


                // The Cgjx de is indexed by ygLb to get the selected DeID and DekID, which are
                // passed to DealSameCgjxZhys.
                var dw = curCgDe[ygLb].DeID;//选中单位id
                var deDid = curCgDe[ygLb].DekID;//选中大库id             
       
                YssView.GetInstance().DealSameCgjxZhys(curGc, zhys, ZhysCg, deDid, dw);
            }

            return true;
        }
    }
}
