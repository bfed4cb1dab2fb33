/*
 * Builds the print data sets for settlement projects, as the JsPrintData_STD part of a partial
 * class. GetData unpacks a positional argument array into fields, checks the project with IsJs,
 * and dispatches on the data set name to a Get method. Before dispatch, some cases load raw
 * project tables into DicGcSource, which it shares with the base PrintData_STD instance.
 * FbxmQdSort fills the bill and measure sequence maps, and GetZlje converts provisional sum rows
 * into print models.
 */
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.JsPrintData
{
    public partial class JsPrintData_STD
    {
        protected CommonHelpers Helpers
        {
            // Created on first access from the shared singleton and then cached in the backing
            // field.
            get => _helpers ?? (_helpers = SingletonHelper.GetSingle<CommonHelpers>());
        }
        private CommonHelpers _helpers;

        /// <summary>
        /// Set by GetData from the first argument; every Get method also receives it as a
        /// parameter.
        /// </summary>
        public ZaoJia_GcBase _Gc;
        /// <summary>
        /// Fourth GetData argument, passed on only to the De and QdAndCsxm builders.
        /// </summary>
        public object obj;
        public List<RepSourceRelation> ListReportSources { get; set; }

        public PrintData_STD basePrintData_Std { get; set; }

        /// <summary>
        /// Expects at least five arguments in this order: project, data set name, filter array,
        /// extra object, base PrintData_STD. With four or fewer, no field is replaced and the
        /// values from the previous call are used. Any exception is logged with the data set name
        /// and turned into a null result, so callers cannot tell a failure from an unknown name.
        /// </summary>
        public virtual object GetData(params object[] args)
        {
            // The as casts give null on a type mismatch instead of throwing, so a wrong argument
            // type only shows up later as a null field.
            if (args.Count() > 4)
            {
                _Gc = args[0] as ZaoJia_GcBase;
                DataName = args[1] as string;
                Filters = args[2] as string[];
                obj = args[3];
                basePrintData_Std = args[4] as PrintData_STD;
                ListReportSources = basePrintData_Std.ListReportSources;
            }

            try
            {
                // Non-settlement projects get null and nothing is loaded.
                if (!_Gc.IsJs())
                {
                    return null;
                }
                // Shares the base instance's dictionary, so a table loaded by either object is
                // visible to both, and later cases reuse it.
                DicGcSource = basePrintData_Std.DicGcSource;
                switch (DataName)
                {
                    case "Gc_Children":
                        return this.GetGc_Children(_Gc, Filters);
                    case "DxxxMx":
                        return this.GetDxxxMx(_Gc, Filters);
                    case "XmxxMx":
                        return this.GetXmmxx(_Gc, Filters);
                    case "Gchz":
                        return this.GetGchz(_Gc, Filters);
                    case "FbfxAndCsxmQdjjb":
                        // Each table is loaded only if absent, so repeated prints reuse the first
                        // load. Bill and measure lists drop blank and deleted rows before caching.
                        if (!DicGcSource.ContainsKey(EpDataType.GC_ZHYS_QD))
                        {
                            this.DicGcSource.TryAdd(EpDataType.GC_ZHYS_QD, (_Gc.GcData(EpDataType.GC_ZHYS_QD) as IList<ZaoJia_GC_Zhys>).Where(o => !o.IsBlank && !o.IsDel).ToList());
                        }
                        if (!DicGcSource.ContainsKey(EpDataType.GC_ZHYS_CS))
                        {
                            this.DicGcSource.TryAdd(EpDataType.GC_ZHYS_CS, (_Gc.GcData(EpDataType.GC_ZHYS_CS) as IList<ZaoJia_GC_Zhys>).Where(o => !o.IsBlank && !o.IsDel).ToList());
                        }
                        if (!DicGcSource.ContainsKey(EpDataType.GC_JSXMJF))
                        {
                            this.DicGcSource.TryAdd(EpDataType.GC_JSXMJF, _Gc.GcData(EpDataType.GC_JSXMJF));
                        }
                        return this.GetFbfxAndCsxmQdjjb(_Gc, Filters);
                    case "ZjcsMx":
                        if (!DicGcSource.ContainsKey(EpDataType.GC_ZHYS_CS))
                        {
                            this.DicGcSource.TryAdd(EpDataType.GC_ZHYS_CS, (_Gc.GcData(EpDataType.GC_ZHYS_CS) as IList<ZaoJia_GC_Zhys>).Where(o => !o.IsBlank && !o.IsDel).ToList());
                        }
                        return this.GetZjcsMx(_Gc, Filters, null);
                   
                    case "QtxmMx":
                        if (!DicGcSource.ContainsKey(EpDataType.GC_JSQTXM))
                        {
                            this.DicGcSource.TryAdd(EpDataType.GC_JSQTXM, _Gc.GcData(EpDataType.GC_JSQTXM));
                        }
                        return this.GetQtxmMx(_Gc, Filters);
                    case ("ClZgj"):
                        if (!DicGcSource.ContainsKey(EpDataType.GC_CLKZ))
                        {
                            this.DicGcSource.TryAdd(EpDataType.GC_CLKZ, _Gc.GcData(EpDataType.GC_CLKZ));
                        }
                        if (!DicGcSource.ContainsKey(EpDataType.GC_XMRCJ_DATA))
                        {
                            // Cached as a dictionary keyed by Id. A duplicate Id makes
                            // ToDictionary throw, which the outer catch turns into a null result.
                            this.DicGcSource.TryAdd(EpDataType.GC_XMRCJ_DATA, (_Gc.GcData(EpDataType.GC_XMRCJ_DATA) as IList<ZaoJia_Rcj>).ToDictionary(o => o.Id));
                        }
                        return this.GetClZgj(_Gc, Filters);
                       
                    case "Jrgb":
                        if (!DicGcSource.ContainsKey(EpDataType.GC_RCGCL_DATA))
                        {
                            this.DicGcSource.TryAdd(EpDataType.GC_RCGCL_DATA, _Gc.GcData(EpDataType.GC_RCGCL_DATA));
                        }
                        return this.GetJrgb(_Gc, Filters);
                    case "RcjhzBt":
                        return this.GetRcjhzBt(_Gc, Filters);
                    case "JsCecl":
                    // Both names share one builder.
                    case "JsZscl":
                        return this.GetCeZscl(_Gc, Filters);
                    case "Tccl":
                        return this.GetTccl(_Gc, Filters);
                    case "Zc":
                        if (!DicGcSource.ContainsKey(EpDataType.GC_CLKZ))
                        {
                            this.DicGcSource.TryAdd(EpDataType.GC_CLKZ, _Gc.GcData(EpDataType.GC_CLKZ));
                        }
                        if (!DicGcSource.ContainsKey(EpDataType.GC_XMRCJ_DATA))
                        {
                            this.DicGcSource.TryAdd(EpDataType.GC_XMRCJ_DATA, (_Gc.GcData(EpDataType.GC_XMRCJ_DATA) as IList<ZaoJia_Rcj>).ToDictionary(o => o.Id));
                        }
                        return this.GetZc(_Gc, Filters);
                    case ("Jgcl"):
                        // Unlike ClZgj and Zc, this case always reloads the table and stores the
                        // raw list rather than an Id dictionary. The cached form of this key
                        // therefore depends on which of these cases loaded it first or last.
                        if (DicGcSource.ContainsKey(EpDataType.GC_XMRCJ_DATA))
                        {
                            this.DicGcSource[EpDataType.GC_XMRCJ_DATA] = _Gc.GcData(EpDataType.GC_XMRCJ_DATA);
                        }
                        else
                        {
                            this.DicGcSource.TryAdd(EpDataType.GC_XMRCJ_DATA, _Gc.GcData(EpDataType.GC_XMRCJ_DATA));
                        }
                        return this.GetJgcl(_Gc, Filters);
                    case "Zygczg":
                        if (!DicGcSource.ContainsKey(EpDataType.GC_JSZYGJ))
                        {
                            this.DicGcSource.TryAdd(EpDataType.GC_JSZYGJ, _Gc.GcData(EpDataType.GC_JSZYGJ));
                        }
                        return this.GetZygczgj(_Gc, Filters);
                    case "Zcbfwf":
                        if (!DicGcSource.ContainsKey(EpDataType.GC_JSZCBFWF))
                        {
                            this.DicGcSource.TryAdd(EpDataType.GC_JSZCBFWF, _Gc.GcData(EpDataType.GC_JSZCBFWF));
                        }
                        return this.GetZcbfwf(_Gc, Filters);
                    case "Spxcqz":
                        if (!DicGcSource.ContainsKey(EpDataType.GC_JSSPGNFY))
                        {
                            this.DicGcSource.TryAdd(EpDataType.GC_JSSPGNFY, _Gc.GcData(EpDataType.GC_JSSPGNFY));
                        }
                        return this.GetSpyxcqz(_Gc, Filters);
                    case "Gfsj":
                        if (!DicGcSource.ContainsKey(EpDataType.GC_JSQTJGXM))
                        {
                            this.DicGcSource.TryAdd(EpDataType.GC_JSQTJGXM, _Gc.GcData(EpDataType.GC_JSQTJGXM));
                        }
                        return this.GetGfsj(_Gc, Filters);
                    case "De":
                        return this.GetDe(_Gc, Filters, obj);
                    case "QdAndCsxm":
                        if (!DicGcSource.ContainsKey(EpDataType.GC_ZHYS_QD))
                        {
                            this.DicGcSource.TryAdd(EpDataType.GC_ZHYS_QD, (_Gc.GcData(EpDataType.GC_ZHYS_QD) as IList<ZaoJia_GC_Zhys>).Where(o => !o.IsBlank && !o.IsDel).ToList());
                        }
                        if (!DicGcSource.ContainsKey(EpDataType.GC_ZHYS_CS))
                        {
                            this.DicGcSource.TryAdd(EpDataType.GC_ZHYS_CS, (_Gc.GcData(EpDataType.GC_ZHYS_CS) as IList<ZaoJia_GC_Zhys>).Where(o => !o.IsBlank && !o.IsDel).ToList());
                        }
                        return this.GetQdAndCsxm(_Gc, Filters, obj);
                    case "Zlje":
                        if (!DicGcSource.ContainsKey(EpDataType.GC_ZLJE))
                        {
                            this.DicGcSource.TryAdd(EpDataType.GC_ZLJE, _Gc.GcData(EpDataType.GC_ZLJE));
                        }
                        return this.GetZlje(_Gc, Filters);
                    // Unknown data set names return null.
                    default:
                        return null;
                }
            }
            catch (Exception e)
            {
                log.Error("GetData", "JsPrintData_STD中GetData:" + DataName, e);
                return null;
            }
        }


        /// <summary>
        /// 取得分部分项和措施项目中的清单和措施序号值
        /// </summary>
        public void FbxmQdSort(ZaoJia_GcBase _Gc)
        {
            // Cleared first so repeated calls restart numbering at 1 rather than keep stale
            // entries.
            DicGcQdXhSource.Clear();
            DicGcCsXhSource.Clear();
            // Only main budget rows (ZhysLb 1) that are not blank or deleted are numbered.
            List<ZaoJia_GC_Zhys> ListQd = (_Gc?.GcData(EpDataType.GC_ZHYS_QD) as IList<ZaoJia_GC_Zhys>).Where(o => !o.IsBlank && !o.IsDel && o.ZhysLb == 1).ToList();//过滤出主体预算清单
            int iValue = 1;
            foreach (var item in ListQd)
            {
                // Rows without an Xh value are skipped and do not use up a number. For example,
                // rows A with Xh "1", B with Xh "", and C with Xh "3" map A to "1" and C to "2".
                if (!System.String.IsNullOrEmpty(item.Xh))
                {
                    // TryAdd keeps the first number if an Id occurs twice.
                    DicGcQdXhSource.TryAdd(item.Id, iValue.ToString());
                    iValue += 1;
                }
            }
            List<ZaoJia_GC_Zhys> ListCs = (_Gc?.GcData(EpDataType.GC_ZHYS_CS) as IList<ZaoJia_GC_Zhys>).Where(o => !o.IsBlank && !o.IsDel && o.ZhysLb == 1).ToList();//过滤出主体预算措施配置
            // Measure items get their own sequence starting again at 1.
            iValue = 1;
            foreach (var item in ListCs)
            {
                if (!System.String.IsNullOrEmpty(item.Xh))
                {
                    DicGcCsXhSource.TryAdd(item.Id, iValue.ToString());
                    iValue += 1;
                }
            }
        }

        /// <summary>
        /// Passes the request to the base PrintData_STD, which must already be set, normally by an
        /// earlier GetData call with five arguments.
        /// </summary>
        public object GetYsData(ZaoJia_GcBase _Gc, string DataName, string[] Filters, object obj = null)
        {
            return basePrintData_Std.GetData(_Gc, DataName, Filters, obj);
        }

        /// <summary>
        /// 获取暂列金额
        /// </summary>
        public virtual object GetZlje(ZaoJia_GcBase _Gc, string[] filtersId)
        {
            var ListZanLje = new List<Alvorio.ZaoJia.NetCore.WPF.PrintModel.Zanlje>();
            // Rows with Cch below 1 are left out.
            var ListZlje = ((DicGcSource[EpDataType.GC_ZLJE] as IList<ZaoJia_GC_Zlje>).Where(o => o.Cch >= 1).ToList());

            foreach (var item in ListZlje)
            {
                // AutoCopy fills the print model from the source row. Only the settlement amount
                // is then set by hand from the row's settlement data.
                var ModelZlje = PrintData_STD.AutoCopy<ZaoJia_GC_Zlje, Zanlje>(item);
                ModelZlje.Jsje = item.GetJsCommon().Je;
                ListZanLje.Add(ModelZlje);
            }
            return ListZanLje;
        }
    }


}
