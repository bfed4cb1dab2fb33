/*
 * Answers report data requests by name for one project. GetData unpacks the call arguments into
 * fields, loads into the shared DicGcSource cache the project data each named table needs, and
 * hands off to the matching Get method. For the project labour, material and machinery summary,
 * GetXmRcjhzBt builds one header row per category. For each child source named XmAllRcj registered
 * under that header, it calls GetXmAllRcj, which filters the cached ShGcRcj items to the header's
 * category and adds their amounts into the header. The header totals and subtotal rows therefore
 * depend on GetXmAllRcj running first, and GetXmAllRcj needs the ShGcRcj entry to be cached
 * already.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.ShPrintData
{
	public abstract partial class AbsShPrintData_STD
	{
		/// <summary>
		/// 是否为过程文件 子类必须复写
		/// </summary>
		protected abstract bool IsGcState { get; }

		/// <summary>
		/// 工程
		/// </summary>
		public ZaoJia_GcBase _Gc;
		/// <summary>
		/// 检查工程传入的参数
		/// </summary>
		public object obj;

		/// <summary>
		/// Child data sources taken from basePrintData_Std. GetXmRcjhzBt uses those whose
		/// ParentDataName is XmRcjhzBt to fill each header row's detail list.
		/// </summary>
		public List<RepSourceRelation> ListReportSources { get; set; }

		/// <summary>
		/// 通用保存接口
		/// </summary>
		SaveCommon _saveCommonHelper;
		/// <summary>
		/// 通用保存接口
		/// </summary>
		public SaveCommon SaveCommonHelper =>
			_saveCommonHelper ??= SingletonHelper.GetSingle<SaveCommon>();


		/// <summary>
		/// 报表引擎逻辑
		/// </summary>
		public PrintData_STD basePrintData_Std { get; set; }


		/// <summary>
		/// Expects args in this order: project, data name, filter array, extra object,
		/// PrintData_STD. With four or fewer args, the fields keep whatever an earlier call set.
		/// Returns null for non-process files, for unknown names, and on any exception.
		/// </summary>
		public virtual object GetData(object[] args)
		{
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
				// Subclasses that are not process files yield no data, and no cache work is done
				// for them.
				if (IsGcState == false)
				{
					return null;
				}

				// The cache dictionary belongs to the report engine, so an entry loaded for one
				// data name is reused by later GetData calls for other names. The ContainsKey
				// checks below leave existing entries untouched.
				DicGcSource = basePrintData_Std.DicGcSource;

				switch (DataName)
				{
					case "DxxxMx":
						return GetDxxxMx(_Gc, Filters);

					case "Gchz":
						return GetGchz(_Gc, Filters);

					case "FbfxAndCsxmQdjjb":
						if (!DicGcSource.ContainsKey(EpDataType.Zhys))
						{
							// Summary lists are cached without blank or deleted rows, so every
							// consumer of the Zhys and GczjZhys entries sees only the filtered
							// list.
							DicGcSource.TryAdd(EpDataType.Zhys, (_Gc.GcData(EpDataType.Zhys) as IList<ZaoJia_GC_Zhys>).Where(o => !o.IsBlank && !o.IsDel).ToList());
						}

						if (!DicGcSource.ContainsKey(EpDataType.GczjZhys))
						{
							DicGcSource.TryAdd(EpDataType.GczjZhys, (_Gc.GcData(EpDataType.GczjZhys) as IList<ZaoJia_GC_Zhys>).Where(o => !o.IsBlank && !o.IsDel).ToList());
						}
						if (!DicGcSource.ContainsKey(EpDataType.Gcf))
						{
							DicGcSource.TryAdd(EpDataType.Gcf, _Gc.GcData(EpDataType.Gcf));
						}
						return GetFbfxAndCsxmQdjjb(_Gc, Filters);

					case "CsTitle":
						if (!DicGcSource.ContainsKey(EpDataType.GczjZhys))
						{
							DicGcSource.TryAdd(EpDataType.GczjZhys, (_Gc.GcData(EpDataType.GczjZhys) as IList<ZaoJia_GC_Zhys>).Where(o => !o.IsBlank && !o.IsDel).ToList());
						}
						return GetCsTitle(_Gc, Filters);

					case "Csxmmx":
						if (!DicGcSource.ContainsKey(EpDataType.GczjZhys))
						{
							DicGcSource.TryAdd(EpDataType.GczjZhys, (_Gc.GcData(EpDataType.GczjZhys) as IList<ZaoJia_GC_Zhys>).Where(o => !o.IsBlank && !o.IsDel).ToList());
						}
						return GetCsxmmx(_Gc, Filters, obj);

					case "QtxmMx":
						if (!DicGcSource.ContainsKey(EpDataType.QtxmMx))
						{
							DicGcSource.TryAdd(EpDataType.QtxmMx, _Gc.GcData(EpDataType.QtxmMx));
						}
						return GetQtxmMx(_Gc, Filters);

					case "Jrgb":
						if (!DicGcSource.ContainsKey(EpDataType.Jrgb))
						{
							DicGcSource.TryAdd(EpDataType.Jrgb, _Gc.GcData(EpDataType.Jrgb));
						}
						return GetJrgb(_Gc, Filters);

					case "RcjhzBt":
						if (!DicGcSource.ContainsKey(EpDataType.GcRcjBt))
						{
							DicGcSource.TryAdd(EpDataType.GcRcjBt, _Gc.GcData(EpDataType.GcRcjBt));
						}

						if (!DicGcSource.ContainsKey(EpDataType.ShGcRcj))
						{
							// Stored as a dictionary keyed by Id. ToDictionary throws on a
							// duplicate Id, and the catch below turns that into a logged null
							// result.
							DicGcSource.TryAdd(EpDataType.ShGcRcj, (_Gc.GcData(EpDataType.ShGcRcj) as IList<ZaoJia_Rcj>).ToDictionary(o => o.Id));
						}
						return GetRcjhzBt(_Gc, Filters);

					case "Tccl":
						if (!DicGcSource.ContainsKey(EpDataType.GcRcjBt))
						{
							DicGcSource.TryAdd(EpDataType.GcRcjBt, _Gc.GcData(EpDataType.GcRcjBt));
						}

						if (!DicGcSource.ContainsKey(EpDataType.ShGcRcj))
						{
							DicGcSource.TryAdd(EpDataType.ShGcRcj, (_Gc.GcData(EpDataType.ShGcRcj) as IList<ZaoJia_Rcj>).ToDictionary(o => o.Id));
						}
						return GetTccl(_Gc, Filters);

					case "Gc_AllChildren":
						if (!DicGcSource.ContainsKey(EpDataType.GczjZhys))
						{
							DicGcSource.TryAdd(EpDataType.GczjZhys, (_Gc.GcData(EpDataType.GczjZhys) as IList<ZaoJia_GC_Zhys>).Where(o => !o.IsBlank && !o.IsDel)
								.ToList());
						}

						if (!DicGcSource.ContainsKey(EpDataType.GcRcjBt))
						{
							DicGcSource.TryAdd(EpDataType.GcRcjBt, _Gc.GcData(EpDataType.GcRcjBt));
						}

						if (!DicGcSource.ContainsKey(EpDataType.ShGcRcj))
						{
							DicGcSource.TryAdd(EpDataType.ShGcRcj, (_Gc.GcData(EpDataType.ShGcRcj) as IList<ZaoJia_Rcj>).ToDictionary(o => o.Id));
						}

						return GetGc_AllChildren(_Gc, Filters);

					case "FbfxGlQd":
						if (!DicGcSource.ContainsKey(EpDataType.Zhys))
						{
							DicGcSource.TryAdd(EpDataType.Zhys, (_Gc.GcData(EpDataType.Zhys) as IList<ZaoJia_GC_Zhys>).Where(o => !o.IsBlank && !o.IsDel).ToList());
						}
						return GetFbfxGlQd(_Gc, Filters);

					case "GclJsshuMx":
						if (!DicGcSource.ContainsKey(EpDataType.Zhys))
						{
							DicGcSource.TryAdd(EpDataType.Zhys, (_Gc.GcData(EpDataType.Zhys) as IList<ZaoJia_GC_Zhys>).Where(o => !o.IsBlank && !o.IsDel).ToList());
						}
						if (!DicGcSource.ContainsKey(EpDataType.GczjZhys))
						{
							DicGcSource.TryAdd(EpDataType.GczjZhys, (_Gc.GcData(EpDataType.GczjZhys) as IList<ZaoJia_GC_Zhys>).Where(o => !o.IsBlank && !o.IsDel).ToList());
						}
						if (!DicGcSource.ContainsKey(EpDataType.Gcf))
						{
							DicGcSource.TryAdd(EpDataType.Gcf, _Gc.GcData(EpDataType.Gcf));
						}
						return GetGclJsshuMx(_Gc, Filters);

					case "XmRcjhzBt":
						// Only ShGcRcj is loaded here because GetXmAllRcj, called from
						// GetXmRcjhzBt, reads that entry directly.
						if (!DicGcSource.ContainsKey(EpDataType.ShGcRcj))
						{
							DicGcSource.TryAdd(EpDataType.ShGcRcj, (_Gc.GcData(EpDataType.ShGcRcj) as IList<ZaoJia_Rcj>).ToDictionary(o => o.Id));
						}
						return GetXmRcjhzBt(_Gc, Filters);

					default:
						return null;
				}
			}
			catch (Exception e)
			{
				// Logs the data name that failed, so a broken table can be traced while the report
				// still receives null.
				log.Error(nameof(GetData), "ShPrintData_STD中GetData:" + DataName, e);
				return null;
			}
		}

		/// <summary>
		/// 项目人材机汇总表头
		/// </summary>
		/// <param name="_Gc"></param>
		/// <param name="filtersId">过滤条件</param>
		/// <returns></returns>
		public virtual object GetXmRcjhzBt(ZaoJia_GcBase _Gc, string[] filtersId)
		{

			List<Rcjhz> ltResult = new List<Rcjhz>();

			// Default categories. Filter 1 adds main material and equipment, and filter 2 inserts
			// a subtotal row after each category. For example, filters {"1","2"} give five headers
			// numbered one to five as Chinese numerals, each followed by a 小计 row, ten rows in
			// all.
			List<string> ltStr = new List<string> { "人工", "材料", "机械" };
			List<int> ltShLb = new List<int> { 1, 2, 3 };

			bool isNeed_Xj = false;

			if (filtersId != null && filtersId.Any())
			{
				if (filtersId.Contains("1"))
				{
					ltStr = new List<string>() { "人工", "材料", "机械", "主材", "设备" };
				}
				if (filtersId.Contains("2"))
				{
					isNeed_Xj = true;
				}
			}

			for (int i = 0; i < ltStr.Count; i++)
			{
				Rcjhz rcjhz = new Rcjhz();
				rcjhz.Xh = PrintData_STD.Convert2Chinese(i + 1);
				rcjhz.Mc1 = ltStr[i];
				rcjhz.Leibie = ltStr[i];
				rcjhz.DeHj = 0;
				rcjhz.XHj = 0;

				// RcjLb is the top category and RcjLbMx the sub-category. In GetXmAllRcj, 127
				// accepts any sub-category, so the labour and machinery headers gather all their
				// items. The material, main material and equipment headers match sub-categories 0,
				// 1 and 2 exactly.
				switch (ltStr[i])
				{
					case "人工":
						rcjhz.Leibie = "1";
						((ZaoJia_Rcj)rcjhz).RcjLb = 1;
						((ZaoJia_Rcj)rcjhz).RcjLbMx = 127;
						break;
					case "材料":
						rcjhz.Leibie = "2";
						((ZaoJia_Rcj)rcjhz).RcjLb = 2;
						((ZaoJia_Rcj)rcjhz).RcjLbMx = 0;
						break;
					case "机械":
						rcjhz.Leibie = "3";
						((ZaoJia_Rcj)rcjhz).RcjLb = 3;
						((ZaoJia_Rcj)rcjhz).RcjLbMx = 127;
						break;
					case "主材":
						rcjhz.Leibie = "2";
						((ZaoJia_Rcj)rcjhz).RcjLb = 2;
						((ZaoJia_Rcj)rcjhz).RcjLbMx = 1;
						break;
					case "设备":
						rcjhz.Leibie = "2";
						((ZaoJia_Rcj)rcjhz).RcjLb = 2;
						((ZaoJia_Rcj)rcjhz).RcjLbMx = 2;
						break;
				}

				if (ListReportSources != null)
				{
					if (ListReportSources.Any(o => o.ParentDataName == "XmRcjhzBt"))
					{
						foreach (RepSourceRelation source in ListReportSources.Where(o => o.ParentDataName == "XmRcjhzBt"))
						{
							// Child filters arrive as one semicolon-separated string, so "1;3"
							// becomes {"1","3"}. A null string means no filters.
							string[] filters = source.Filters == null ? new string[] { } : source.Filters.Split(';');
							if (source.DataName == "XmAllRcj")
							{
								// Besides returning the detail rows, this adds their amounts into
								// rcjhz. That is why it runs before the row is added and before
								// the subtotal copies the totals.
								rcjhz.XmAllRcj = GetXmAllRcj(_Gc, filters, rcjhz);
							}
						}
					}
				}

				ltResult.Add(rcjhz);

				//加入小计
				if (isNeed_Xj)
				{
					// The subtotal copies the header totals after accumulation and carries no
					// detail list.
					Rcjhz rcjhz2 = new Rcjhz();
					rcjhz2.Mc1 = "小计";
					rcjhz2.Leibie = "小计";
					rcjhz2.XHj = rcjhz.XHj;
					rcjhz2.SsXHj = rcjhz.SsXHj;
					rcjhz2.ShXHj = rcjhz.ShXHj;
					rcjhz2.ZjJe = rcjhz.ZjJe;
					rcjhz2.XmAllRcj = null;
					ltResult.Add(rcjhz2);
				}
			}
			return ltResult;
		}

		/// <summary>
		/// 人材机项目数据
		/// </summary>
		/// <param name="_Gc"></param>
		/// <param name="filtersId"></param>
		/// <param name="objRcjBt">人材机表头</param>
		/// <returns></returns>
		public virtual object GetXmAllRcj(ZaoJia_GcBase _Gc, string[] filtersId, object objRcjBt)
		{
			// Without a project there is nothing to filter, so the header totals stay unchanged.
			if (_Gc == null)
			{
				return null;
			}

			// Precision used to round each item's submitted and reviewed totals before they are
			// added to the header.
			int priceDecimal = _Gc.GetPrecision("PreZCXhj");

			List<Rcjhz> ltResult = new List<Rcjhz>();
			// Reads the cache that GetData fills for XmRcjhzBt; a missing entry throws here.
			Dictionary<int, ZaoJia_Rcj> dicZaoJiaRcjs = DicGcSource[EpDataType.ShGcRcj] as Dictionary<int, ZaoJia_Rcj>;

			bool isNeed_YssIp = false;
			bool isNeed_Cfk = false;

			Rcjhz rcjBt = objRcjBt as Rcjhz;
			bool isNeedRcjByBuChaiFeng = true;

			// Filter 1 recomputes totals from budget quantity, 2 keeps items whose unit is %, 3
			// keeps machinery sub-categories 6, 7 and 8, and 4 drops every other machinery item.
			if (filtersId != null)
			{
				if (filtersId.Contains("1"))
				{
					isNeed_YssIp = true;
				}
				if (filtersId.Contains("2"))
				{
					isNeed_Cfk = true;
				}
				if (filtersId.Contains("4"))
				{
					isNeedRcjByBuChaiFeng = false;
				}
			}

			foreach (var zaoJiaRcj in dicZaoJiaRcjs.Values)
			{
				// With a header, only items of its category are kept. The sub-category must match
				// too, unless the header holds 127.
				if (rcjBt != null)
				{
					//过滤表头的类别
					if (zaoJiaRcj.RcjLb != ((ZaoJia_Rcj)rcjBt).RcjLb || (zaoJiaRcj.RcjLbMx != ((ZaoJia_Rcj)rcjBt).RcjLbMx && ((ZaoJia_Rcj)rcjBt).RcjLbMx != 127))
					{
						continue;
					}
				}

				if (zaoJiaRcj.Dw == "%" && isNeed_Cfk == false)
				{
					continue;
				}

				if ((zaoJiaRcj.RcjLb == 2 && zaoJiaRcj.IsChaiFen)) //项目里面有已经拆分的材料
				{
					continue;
				}

				// Filters 3 and 4 combine as follows. With neither, machinery except 6, 7 and 8
				// remains. With 3 alone, all machinery remains. With 4 alone, none remains. With
				// both, only 6, 7 and 8 remain.
				if (filtersId == null || filtersId.Contains("3") == false)
				{
					if ((zaoJiaRcj.RcjLb == 3 && (zaoJiaRcj.RcjLbMx == 6 || zaoJiaRcj.RcjLbMx == 7 || zaoJiaRcj.RcjLbMx == 8)))
					{
						continue;
					}
				}

				if (zaoJiaRcj.RcjLb == 3 && (zaoJiaRcj.RcjLbMx != 6 && zaoJiaRcj.RcjLbMx != 7 && zaoJiaRcj.RcjLbMx != 8) && isNeedRcjByBuChaiFeng == false)
				{
					continue;
				}

				// The print check gets the project as well, so the same item can be shown or
				// hidden per project.
				if (GetIsPrintCl(zaoJiaRcj, _Gc) == false)
				{
					continue;
				}

				// Items no record refers to are left out of the summary.
				if (zaoJiaRcj.LstRefGId == null || zaoJiaRcj.LstRefGId.Count <= 0)//未引用人材机
				{
					continue;
				}

				var item = PrintData_STD.AutoCopy<ZaoJia_Rcj, Rcjhz>(zaoJiaRcj);
				// The display name comes from the decrypted Mc2, and RcjId keeps the link back to
				// the source item.
				item.Mc1 = GlobalZaoJia.IOFunc.Decrypt(zaoJiaRcj.Mc2);
				item.RcjId = zaoJiaRcj.Id;

				var shRcj = zaoJiaRcj.GetShCommon();
				// Only the first entry of the review dictionary decides usage. An empty or missing
				// dictionary gives null, which is not true, so the item is skipped.
				if (shRcj?.DwgcRcjDictionary?.FirstOrDefault().Value?.IsUse != true)
				{
					continue;
				}

				// Runs before the percent scaling, so XHj and DeHj values set here are scaled too.
				GetXmShRcjxx(_Gc, zaoJiaRcj, item);

				//价格单位调整
				if (((ZaoJia_Rcj)item).Dw == "%")
				{
					// Percent-unit prices are turned into fractions, so an XHj of 250 becomes 2.5.
					item.XHj /= 100;
					item.DeHj = item.DeHj / 100;
				}

				if (((ZaoJia_Rcj)item).IsZg)
				{
					item.ZgJgBz = "暂";
				}

				// This check runs last, so an item flagged both provisional and owner-supplied
				// ends with 甲.
				if (((ZaoJia_Rcj)item).IsJg)
				{
					item.ZgJgBz = "甲";
				}

				//需要合计项目用量
				if (isNeed_YssIp)
				{
					// Replaces XHj, including any percent scaling above, with budget quantity
					// times price.
					item.XHj = item.Yssl * item.Xxj;
				}

				ltResult.Add(item);

				if (rcjBt != null)
				{
					//加上表头
					rcjBt.XHj += item.XHj;
					rcjBt.XHjCe += item.XHjCe;
					// Submitted and reviewed totals are rounded per item to priceDecimal before
					// being summed. The other totals are plain sums of the item values.
					rcjBt.SsXHj += MathExtension.Round(item.SsSl * item.SsXxj, priceDecimal);
					rcjBt.ShXHj += MathExtension.Round(item.ShSl * item.ShXxj, priceDecimal);
					rcjBt.SsXHjCe += item.SsXHjCe;
					rcjBt.ShXHjCe += item.ShXHjCe;
					rcjBt.SsJcGf += item.SsJcGf;
					rcjBt.ShJcGf += item.ShJcGf;
					rcjBt.SsJcSj += item.SsJcSj;
					rcjBt.ShJcSj += item.ShJcSj;
					rcjBt.ZjJe += item.ZjJe;
				}
			}

			return ltResult;
		}
	}
}
