/*
 * Supplies fee-rate, auxiliary-material and display helpers for a project object. GetQfbl filters
 * fee-standard rows by category, and categories 2 and 3 also pick up fixed subtotal rows.
 * UpdateDwhzFl and GetDwhzFl write and read a rate on a summary row's common extension.
 * NewEditBase picks material records by one of three modes and appends to an id list and a tuple
 * list that the caller owns. The other members return fixed flags, fill report totals, send a
 * create message, read an edit flag, or hand Excel loading to a shared helper inside a
 * property-injection scope.
 */
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Core.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Enums;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel.ReportInfoModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc
{
    public partial class JsshGc : IJsshGc, IGcStateFun, IMethodCallbackRefresh
    {
        /**
        * @brief     根据类别，返回对应的取费标准
        * @param     lb在建筑工程和装饰工程中，1表示主要费用，2表示其他费用，3表示税金; 在安装工程取费标准中1表示主要费用，2表示其他费用，3表示税金，lv表示企业管理费，价差
        * @param     lstQfbl需要过滤的对象
        * @param     isDuoQuFei判断是否多区分费
        * @return    取费标准集合
        */
        public virtual List<ZaoJia_GC_Qfbl> GetQfbl(int lb, List<ZaoJia_GC_Qfbl> lstQfbl, bool isDuoQuFei)
        {
            // The result is always a new list, and lstQfbl itself is never changed.
            List<ZaoJia_GC_Qfbl> result = new List<ZaoJia_GC_Qfbl>();
            if (lb == 2)
            {
                foreach (ZaoJia_GC_Qfbl o in lstQfbl)
                {
                    // A row matches when its category equals lb and either isDuoQuFei is true or
                    // its Qfid is zero or less, so with isDuoQuFei false a row with Qfid 5 is
                    // dropped.
                    if (o.BlLb == lb && (isDuoQuFei || o.Qfid <= 0))
                    {
                        result.Add(o);
                    }
                    else if (o.FyBh == "FBFXHJ")
                    {
                        // The FBFXHJ row is added whatever its category or Qfid, so category 2
                        // results also carry this subtotal.
                        result.Add(o);
                    }
                }
            }
            else if (lb == 3)
            {
                foreach (ZaoJia_GC_Qfbl o in lstQfbl)
                {
                    if (o.BlLb == lb && (isDuoQuFei || o.Qfid <= 0))
                    {
                        result.Add(o);
                    }
                    else if (o.FyBh == "CSXMHJ" || o.FyBh == "ZJCSHJ" || o.FyBh == "DJCSHJ")
                    {
                        // Any of these three subtotal rows is added whatever its category or Qfid,
                        // alongside the category 3 rows.
                        result.Add(o);
                    }
                }
            }
            else
            {
                // For every other lb, only the category and Qfid rule applies and no extra rows
                // are added.
                foreach (ZaoJia_GC_Qfbl qfbl in lstQfbl)
                {
                    if (qfbl.BlLb == lb && (isDuoQuFei || qfbl.Qfid <= 0))
                    {
                        result.Add(qfbl);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 更新单位汇总的费率
        /// </summary>
        /// <param name="dwhz"></param>
        /// <param name="fl"></param>
        public virtual void UpdateDwhzFl(ZaoJia_GC_Dwhz dwhz, decimal fl)
        {
            // The rate is written straight onto the common extension object returned for dwhz.
            DwhzJsshExtension.GetJsCommon(dwhz).Fl = fl;
        }

        /// <summary>
        /// 获取费率
        /// </summary>
        /// <param name="dwhz"></param>
        /// <returns></returns>
        public virtual Decimal GetDwhzFl(ZaoJia_GC_Dwhz dwhz)
        {
            // Yields 0 when dwhz is null, when its common extension is null, or when Fl is null.
            return (dwhz == null ? null : DwhzJsshExtension.GetJsCommon(dwhz)?.Fl) ?? 0;
        }

        public virtual bool IsShowTabQfsz(ZaoJia_GcBase curGc)
        {
            // The fee settings tab is hidden only when IsHt() is true for the project.
            if (curGc.IsHt())
                return false;
            else
                return true;
        }

        /// <summary>
        /// 造价信息审核，单工程造价
        /// </summary>
        /// <param name="curGc"></param>
        /// <returns></returns>
        public virtual bool IsShowDgZjxxMx(ZaoJia_GcBase curGc)
        {
            return false;
        }

        /// <summary>
        /// 数量清单审核
        /// </summary>
        /// <param name="curGc"></param>
        /// <param name="xmRcjList"></param>
        /// <param name="listGcGuid"></param>
        /// <returns></returns>
        public virtual List<SclbMx> LoadSclbMx(ZaoJia_GcBase curGc, ListEx<ZaoJia_Rcj> xmRcjList, List<string> listGcGuid)
        {
            return new List<SclbMx>();
        }

        /// <summary>
        /// 获取造价信息
        /// </summary>
        /// <param name="_Gc"></param>
        /// <param name="info"></param>
        public virtual void GetGcInfoExtension(ZaoJia_GcBase _Gc, object info)
        {
            if (_Gc != null)
            {
                // Only a ReportInfo is filled, so a null project or any other info object leaves
                // info unchanged.
                if (info is ReportInfo reportInfo)
                {
                    reportInfo.Js_Jsj = GcJsshExtension.GetJsCommon(_Gc).Zzj;
                    // The total is first formatted to two decimals, so 1234.5 is passed as
                    // "1234.50" and the uppercase text follows that rounded value.
                    reportInfo.Js_Jsj_Ucase = MathExtension.ConvertToChinese(reportInfo.Js_Jsj.ToString("0.00"));
                }
            }
        }

        public virtual void CreateNewGc()
        {
            // Sends XmCreateMode to the main channel under this key, and the receiver there
            // performs the creation.
            GlobalData.SendMessage<EnumGcState>("main", "CreateHomeJsshNewXm", EnumGcState.XmCreateMode);
        }

        public byte GetShEditFlag(ZaoJia_GcBase CurGc, ZaoJia_GC_Zhys selZhys)
        {
            byte flag = 0;
            // With no selected row the edit flag is 0.
            if (selZhys == null)
            {
                return flag;
            }
            var shCommon = selZhys.ExpandModel.Get<ZhysShExpand>().DataDictionary["Sh"];
            if (shCommon != null)
            {
                // If the Sh entry is null, the flag stays 0.
                flag = shCommon.EditFlag;
            }
            return flag;
        }

        private string GetFieldNameBefore()
        {
            // Fixed path prefix that points into the Js entry of the ZhysJsExpand dictionary on
            // ExpandModel.
            return "ExpandModel[ZhysJsExpand].DataDictionary[Js].";
        }

        /// <summary>
        /// 新建修改辅材
        /// </summary>
        /// <param name="curGc"></param>
        /// <param name="selTypeEnum"></param>
        /// <param name="clfzb"></param>
        /// <param name="topcl"></param>
        /// <param name="idList"></param>
        /// <param name="lstRcj"></param>
        /// <param name="lstDwgcCl"></param>
        /// <param name="isUse"></param>
        public virtual void NewEditBase(ZaoJia_GcBase curGc, TypeEnum selTypeEnum, Decimal clfzb, Decimal topcl, List<int> idList, List<Tuple<List<ZaoJia_Rcj>, Object, Object>> lstRcj, List<ZaoJia_Rcj> lstDwgcCl, Func<ZaoJia_Rcj, bool> isUse, bool isZycl = false)
        {
            #region
            // Each chosen record adds its Id to idList and a tuple to lstRcj. The tuple holds a
            // one-item list with the record, its IsTc value and true. Entries already in either
            // list are kept.
            switch (selTypeEnum)
            {
                case TypeEnum.全部:
                    // All mode takes every record that isUse accepts, in input order.
                    foreach (ZaoJia_Rcj o in lstDwgcCl)
                    {
                        if (!isUse(o))
                            continue;

                        var dwgcComm = o.GetJsshDwgcCommon(curGc);
                        idList.Add(o.Id);
                        lstRcj.Add(new Tuple<List<ZaoJia_Rcj>, Object, Object>(new List<ZaoJia_Rcj>() { o }, dwgcComm.IsTc, true));
                    }
                    break;
                case TypeEnum.辅材:
                    var lstQfbl = curGc.GcData(DataStruct.Gc_Qfbl, false) as ListEx<ZaoJia_GC_Qfbl>;
                    // Without a fee-standard list nothing is selected in this mode.
                    if (lstQfbl != null)
                    {
                        //辅材
                        decimal zz = 0;
                        // The base is the Blsz of the first CLF row, or 0 if there is none.
                        var clfData = lstQfbl.FirstOrDefault(o => o.FyBh == "CLF");
                        if (clfData != null)
                            zz = clfData.Blsz;
                        decimal fx = 0;      //辅材主材总预算值-主材总和
                        fx = (lstDwgcCl?.Where(o => "%".Equals(o.Dw))?.ToList()?.Sum(o => o.Xxj * o.GetJsshDwgcCommon(curGc).Sl)).GetValueOrDefault(0);
                        // Example: Blsz 10000 minus 2000 of percent-unit materials gives zz 8000.
                        // With clfzb 5 the threshold is 8000 × 5 / 100 = 400, so a record with Xxj
                        // 50 and Sl 10 (500) is taken and one with Sl 6 (300) is not.
                        zz = zz - fx;//辅材总值-基价表为%的主材总预算
                        foreach (ZaoJia_Rcj o in lstDwgcCl)
                        {
                            // Skips a record only when its manual flag for this project exists and
                            // is false. A missing dictionary or entry keeps the record.
                            if (isZycl && o.DicIsManualZycl != null && o.DicIsManualZycl.TryGetValue(curGc.GId, out bool isManual) && !isManual)
                            {
                                continue;
                            }
                            if (!isUse(o))
                                continue;
                            if (o.Xxj * o.GetJsshDwgcCommon(curGc).Sl >= zz * clfzb / 100)
                            {
                                var rcj = o.GetJsshDwgcCommon(curGc);
                                idList.Add(o.Id);
                                lstRcj.Add(new Tuple<List<ZaoJia_Rcj>, Object, Object>(new List<ZaoJia_Rcj>() { o }, rcj.IsTc, true));
                            }
                        }
                    }
                    break;
                case TypeEnum.前10:
                    List<Tuple<ZaoJia_Rcj, decimal>> rcjSlList = new List<Tuple<ZaoJia_Rcj, decimal>>();
                    foreach (var item in lstDwgcCl)
                    {
                        rcjSlList.Add(Tuple.Create(item, item.Xxj * item.GetJsshDwgcCommon(curGc).Sl));
                    }
                    // Records are ranked by Xxj × Sl, highest first. OrderByDescending is stable,
                    // so ties keep their input order.
                    List<ZaoJia_Rcj> mx = rcjSlList.OrderByDescending(o => o.Item2).Select(o => o.Item1).ToList();
                    int ii = 1;
                    foreach (ZaoJia_Rcj o in mx)
                    {
                        if (isZycl && o.DicIsManualZycl != null && o.DicIsManualZycl.TryGetValue(curGc.GId, out bool isManual) && !isManual)
                        {
                            continue;
                        }
                        if (!isUse(o))
                            continue;
                        // The limit is checked after the filters and before adding, so only
                        // accepted records count. With topcl 10, the eleventh accepted record
                        // returns at once, and with topcl 0 nothing is added.
                        if (ii > topcl)
                        {
                            return;
                        }
                        var rcj = o.GetJsshDwgcCommon(curGc);
                        idList.Add(o.Id);
                        lstRcj.Add(new Tuple<List<ZaoJia_Rcj>, Object, Object>(new List<ZaoJia_Rcj>() { o }, rcj.IsTc, true));
                        ii++;
                    }
                    break;
                default:
                    break;
                    #endregion
            }
        }

        #region 暂时使用
        public Action<string> MethodRefreshAction { get; set; }
        #endregion
        public bool LoadExcel_Fbfx(ZaoJia_GcBase gc, bool isDelZc, List<Tuple<int, ZaoJia_GC_Zhys>> new_LstZhys, ListEx<ZaoJia_GC_Zhys> LstAllFbfx, ListEx<ZaoJia_GC_Zhys> LstAllCsxm, List<ZaoJia_GC_Zhys> LstFbfx, List<ZaoJia_GC_Zhys> LstCsxm, int fbfxIndex, int csxmIndex, out List<Tuple<int, ZaoJia_GC_Zhys>> lstUnExitDe)
        {
            // The project's property-injection config is active only for the delegated call and is
            // disposed afterwards, even if the call throws.
            using (PropertyInjectHelpers.UsingPropertyInjectConfig(gc, gc.GetPropertyConfig()))
            {
                // The success flag and lstUnExitDe come unchanged from the shared
                // standard-functions instance.
                return YssFunctions_STD.GetInstance().LoadExcel_Fbfx(gc, isDelZc, new_LstZhys, LstAllFbfx, LstAllCsxm, LstFbfx, LstCsxm, fbfxIndex, csxmIndex, out lstUnExitDe);
            }
        }
    }
}
