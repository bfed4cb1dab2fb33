/*
 * Converts one unit-project data set `gc` from its review form back into budget-book form, one
 * data category at a time. `SetData` first sets `Qtxmfun` for `gc.GcGuid` and gives the clear flag
 * and `gc` to each handler in `SetDataList`. It then runs the category steps in a fixed order,
 * ending with a Zgk cleanup. For each category, rows whose review state is ShRemove are either
 * deleted or kept with their amounts and formulas blanked, depending on the flag. Every row left
 * over is then passed to `convertHelpers.Convert`. `DeleteShRemoveWithoutBt` reads `Qtxmfun`, so
 * `SetData` must have set it first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.CommonAPI;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.ShToYs;

/// <inheritdoc />
public class ShToYsDwgc
{
	/// <summary>
	/// Built on the first read of `SetDataList` from `CreateDefaultSetList`, then reused for the
	/// life of the instance.
	/// </summary>
	private IList<IJsshSetGcData>? _setDataList;

	private CommonHelpers? _commonHelpers;

	/// <summary>
	/// Assigned at the start of `SetData` and read by `DeleteShRemoveWithoutBt`, so it holds the
	/// instance for the most recent `gc`.
	/// </summary>
	protected QtxmFunctions_STD Qtxmfun;

	/// <summary>
	///     常用方法
	/// </summary>
	protected CommonHelpers CommonHelpers => _commonHelpers ??= SingletonHelper.GetSingle<CommonHelpers>();

	/// <summary>
	///     设置数据时IJsshSetGcData对象列表
	/// </summary>
	public IList<IJsshSetGcData> SetDataList => _setDataList ??= CreateDefaultSetList();

	/// <summary>
	///     设置锁定金额数据
	/// </summary>
	public virtual void SetData(ZaoJia_GcBase gc, bool isClearShRemoveData
		, ShToYsXmRcjSetHelpers xmRcjHelper
		, ShToYsConvertHelpers convertHelpers)
	{
		Qtxmfun = QtxmFunctions_STD.GetInstance(gc.GcGuid);
		foreach (var item in SetDataList)
		{
			// The flag is handed over before `SetGcData`, so a handler can already see it while it
			// works on `gc`.
			if (item is ISetClearShRemoveData setClearShRemoveData)
			{
				setClearShRemoveData.SetIsClearShRemoveData(isClearShRemoveData);
			}

			item.SetGcData(gc);
		}

		SetDezc(gc, isClearShRemoveData, xmRcjHelper);
		SetFbfx(gc, isClearShRemoveData, convertHelpers);
		SetCsxm(gc, isClearShRemoveData, convertHelpers);
		// `SetQtxm` and `SetDwhz` always get false, so ShRemove rows in these two categories are
		// never deleted here, whatever the caller passes.
		SetQtxm(gc, false, convertHelpers);
		SetZlje(gc, isClearShRemoveData, convertHelpers);
		SetZygczg(gc, isClearShRemoveData, convertHelpers);
		SetJrg(gc, isClearShRemoveData, convertHelpers);
		SetZcbfwf(gc, isClearShRemoveData, convertHelpers);
		SetSpxcqz(gc, isClearShRemoveData, convertHelpers);
		SetDwhz(gc, false, convertHelpers);

		// 暂估款内容不需要管
		if (gc.GcData(EpDataType.Zgk, false) is IList<ZaoJia_GC_Qfbl> zgkList)
		{
			// Runs only if the Zgk data really is an `IList<ZaoJia_GC_Qfbl>`, and drops every row
			// whose `FyBh` is in `HiddenBlYssh`.
			zgkList.RemoveAll(o => GcModelExtensions.HiddenBlYssh.Contains(o.FyBh));
		}
	}

	/// <summary>
	/// Subclasses override this to add or replace handlers. Since `SetDataList` caches the result,
	/// it is called at most once per instance.
	/// </summary>
	protected virtual IList<IJsshSetGcData> CreateDefaultSetList()
		// 设置数据默认使用的对象列表
		// 顺序不能改变
	{
		return
		[
			new ZhysRemoveDelData(SingletonHelper.GetSingle<DwgcDataYsToJsHelpers>()),
		];
	}

	/// <summary>
	/// Drops ShRemove entries whatever the flag is, and gives each kept entry the `RcjId` from
	/// `xmRcjHelper`. Example: list [A(ShRemove), B] gives i=1 remap B, then i=0 remove A, leaving
	/// [B].
	/// </summary>
	protected virtual void SetDezc(ZaoJia_GcBase gc, bool isClearShRemoveData, ShToYsXmRcjSetHelpers xmRcjHelper)
	{
		var dezcDic = gc.GetDezcDic();
		// ToList考虑遍历时处理移除对象
		foreach (var (fylx, dezcList) in dezcDic.ToList())
		{
			// Walking backward means `RemoveAt(i)` only shifts items that have already been
			// visited.
			for (var i = dezcList.Count - 1; i >= 0; i--)
			{
				var dezc = dezcList[i];
				if (dezc.GetShExpand().GetCurrentDbShState() == EnumDbShState.ShRemove)
				{
					dezcList.RemoveAt(i);
					continue;
				}

				dezc.RcjId = xmRcjHelper.GetDwgcNewRcjId(gc, dezc.RcjId);
			}

			// Removing a key whose list has become empty stops the dictionary from keeping empty
			// groups.
			if (dezcList.Count == 0)
			{
				dezcDic.Remove(fylx);
			}
		}
	}

	protected void SetFbfx(ZaoJia_GcBase gc, bool isClearShRemoveData, ShToYsConvertHelpers convertHelpers)
	{
		SetYss(gc, EpDataType.Fbfx, isClearShRemoveData, convertHelpers);
	}

	protected void SetCsxm(ZaoJia_GcBase gc, bool isClearShRemoveData, ShToYsConvertHelpers convertHelpers)
	{
		SetYss(gc, EpDataType.Csxm, isClearShRemoveData, convertHelpers);
	}

	protected void SetYss(ZaoJia_GcBase gc, EpDataType epDataType, bool isClearShRemoveData,
		ShToYsConvertHelpers convertHelpers)
	{
		// Clear path: reset child edit flags, delete removed rows, rebuild the tree, then convert
		// everything. The other path keeps removed rows and zeroes them with
		// `ConvertShRemoveZhys`.
		if (isClearShRemoveData)
		{
			var list = gc.GcData(epDataType, false) as IList<ZaoJia_GC_Zhys>;
			CommonHelpers.DeChildrenSetRemoveEditFlag(list);
			//获取定额字典
			var dezcDeic = gc.GetDezcDic();
			foreach (var zhys in list
				         .Where(o => o.ZhysLb != 4
				                     && CommonHelpers.IsShRemoveData(o, s => s.GetShExpand(), out _))
				         .ToList())
			{
				// The Dezc entry keyed by the row's Id goes with the row, so the dictionary never
				// points at deleted rows.
				dezcDeic.Remove(zhys.Id);
				list.Remove(zhys);
			}

			// Runs after the deletions, so the parent/child links only cover the rows that remain.
			CommonFunctions.GetInstance().ResetRelationShip(list, false);
			gc.GcDataDoAction<ZaoJia_GC_Zhys>(epDataType, (_, o) =>
			{
				convertHelpers.Convert(o);
			});
		}
		else
		{
			SetData<ZaoJia_GC_Zhys>(gc, epDataType, o => o.GetShExpand(), isClearShRemoveData,
				ConvertShRemoveZhys, convertHelpers.Convert);
		}
	}

	/// <summary>
	///     处理转化为一审时预算书，一审和审后缺失数据对应关系
	/// </summary>
	/// <para>项目定额,取费标准,发承包项目使用</para>
	protected virtual void ConvertShRemoveZhys(ZaoJia_GC_Zhys zhys)
	{
		// Totals are cleared on both the row and its review copy. The three type checks are
		// independent, so a row matching more than one gets each reset.
		zhys.Zhhj = 0;
		zhys.Zjf = 0;
		zhys.Zjfhj = 0;

		var shCommon = zhys.GetShCommon(false);
		shCommon.Zjf = 0;
		shCommon.ZjfHj = 0;
		shCommon.Hj = 0;

		if (zhys.IsQd())
		{
			// A list-type row also has its `Cysl` cleared, while the `IsDe` branch below leaves
			// `Cysl` alone.
			zhys.Yssl = 0;
			zhys.Cysl = 0;
			zhys.Q = string.Empty;

			shCommon.Sl = 0;
			shCommon.Cysl = 0;
			shCommon.Jss = string.Empty;
		}

		if (zhys.IsDe())
		{
			zhys.Yssl = 0;
			zhys.Q = string.Empty;

			shCommon.Sl = 0;
			shCommon.Jss = string.Empty;
		}

		// 只有子目清单的子目价格为0无需判断子目
		if (zhys.IsZjcs())
		{
			zhys.Zhdj = 0;
			zhys.Zhhj = 0;
		}
	}

	protected void SetQtxm(ZaoJia_GcBase gc, bool isClearShRemoveData
		, ShToYsConvertHelpers convertHelpers)
	{
		SetData<ZaoJia_GC_Qtxm>(gc, EpDataType.Qtxm, o => o.GetShExpand(), isClearShRemoveData,
			ConvertShRemoveQtxm, convertHelpers.Convert);
	}

	/// <summary>
	///     处理转化为一审时预算书，一审和审后缺失数据对应关系
	/// </summary>
	/// <para>其他项目使用</para>
	protected virtual void ConvertShRemoveQtxm(ZaoJia_GC_Qtxm qtxm)
	{
		// The hard cast throws `InvalidCastException` if the review copy is not a `QtxmJsCommon`.
		var qtxmJsCommon = (QtxmJsCommon) qtxm.GetShCommon();
		qtxmJsCommon.Je = 0;
		qtxmJsCommon.Jsjc = string.Empty;
	}

	/// <summary>
	///     转化单位工程数据 删除非固定行审核状态为审核删除的数据
	/// </summary>
	public void DeleteShRemoveWithoutBt<T>(ZaoJia_GcBase gc, EpDataType epDataType,
		Func<T, IDbShState> getDbShStateFunc, Action<T> convertAction) where T : ICch
	{
		var list = gc.GcData(epDataType, false) as IList<T>;
		// Fixed rows, judged with the current `IsDqfHb` setting, stay even when marked removed.
		// Only non-fixed ShRemove rows are deleted.
		foreach (var item in list.Where(o => !Qtxmfun.IsFixedRow(o, Qtxmfun.IsDqfHb())
		                                     && CommonHelpers.IsShRemoveData(o, getDbShStateFunc, out _))
		             .ToList())
		{
			list.Remove(item);
		}

		// Conversion runs after deletion, so deleted rows are never converted.
		gc.GcDataDoAction<T>(epDataType, (_, o) => convertAction(o));
	}

	/// <summary>
	///     处理转化为一审时预算书，一审和审后缺失数据对应关系
	/// </summary>
	protected void SetZlje(ZaoJia_GcBase gc, bool isClearShRemoveData
		, ShToYsConvertHelpers convertHelpers)
	{
		// Same pattern as the categories that follow: delete non-fixed removed rows when clearing,
		// otherwise keep them zeroed by the matching `ConvertShRemove` method.
		if (isClearShRemoveData)
		{
			DeleteShRemoveWithoutBt<ZaoJia_GC_Zlje>(gc, EpDataType.Zlje, o => o.GetShExpand(),
				convertHelpers.Convert);
		}
		else
		{
			SetData<ZaoJia_GC_Zlje>(gc, EpDataType.Zlje, o => o.GetShExpand(), isClearShRemoveData,
				ConvertShRemoveZlje, convertHelpers.Convert);
		}
	}

	/// <summary>
	///     处理转化为一审时预算书，一审和审后缺失数据对应关系
	/// </summary>
	protected virtual void ConvertShRemoveZlje(ZaoJia_GC_Zlje zlje)
	{
		zlje.Je = 0;
		zlje.Fl = 0;
		zlje.Jsgs = string.Empty;
	}

	/// <summary>
	///     转化单位工程数据 删除非固定行审核状态为审核删除的数据
	/// </summary>
	protected void SetZygczg(ZaoJia_GcBase gc, bool isClearShRemoveData
		, ShToYsConvertHelpers convertHelpers)
	{
		if (isClearShRemoveData)
		{
			DeleteShRemoveWithoutBt<ZaoJia_GC_Zygczg>(gc, EpDataType.Zygczgj, o => o.GetShExpand(),
				convertHelpers.Convert);
		}
		else
		{
			SetData<ZaoJia_GC_Zygczg>(gc, EpDataType.Zygczgj, o => o.GetShExpand()
				, isClearShRemoveData
				, ConvertShRemoveZygczgj, convertHelpers.Convert);
		}
	}

	/// <summary>
	///     处理转化为一审时预算书，一审和审后缺失数据对应关系
	/// </summary>
	protected virtual void ConvertShRemoveZygczgj(ZaoJia_GC_Zygczg zygczgj)
	{
		zygczgj.Je = 0;
		zygczgj.Jsgs = string.Empty;
	}

	/// <summary>
	///     转化单位工程数据 删除非固定行审核状态为审核删除的数据
	/// </summary>
	protected void SetJrg(ZaoJia_GcBase gc, bool isClearShRemoveData
		, ShToYsConvertHelpers convertHelpers)
	{
		if (isClearShRemoveData)
		{
			DeleteShRemoveWithoutBt<ZaoJia_GC_Jrg>(gc, EpDataType.Jrg, o => o.GetShExpand(),
				convertHelpers.Convert);
		}
		else
		{
			SetData<ZaoJia_GC_Jrg>(gc, EpDataType.Jrg, o => o.GetShExpand(), isClearShRemoveData,
				ConvertShRemoveJrg, convertHelpers.Convert);
		}

		// `YgzCsfs` is read from the first node of the project tree. `HsXxj` is then recomputed
		// for every Jrg row on both paths, so rows zeroed above end up with a price derived from
		// `Dj` 0.
		var ygzCsfs = GlobalZaoJia.ZaoJiaData[gc.ProjectGcGuid].LstXmTree[0].GetValue("XMGK", "YgzCsfs");
		var preQtxm = gc.GetPrecision("PreQtxm");
		foreach (var jrg in gc.GcData(EpDataType.Jrg).Cast<ZaoJia_GC_Jrg>())
		{
			jrg.HsXxj = CommonFunctions_STD.GetInstance().GetHsj(jrg.Dj, jrg.Tzxs, ygzCsfs, preQtxm);
		}
	}

	/// <summary>
	///     处理转化为一审时预算书，一审和审后缺失数据对应关系
	/// </summary>
	protected virtual void ConvertShRemoveJrg(ZaoJia_GC_Jrg jrg)
	{
		jrg.Dj = 0;
		jrg.Sl = 0;
		jrg.Hj = 0;
		jrg.Jsgs = string.Empty;
	}

	/// <summary>
	///     转化单位工程数据 删除非固定行审核状态为审核删除的数据
	/// </summary>
	protected void SetZcbfwf(ZaoJia_GcBase gc, bool isClearShRemoveData
		, ShToYsConvertHelpers convertHelpers)
	{
		if (isClearShRemoveData)
		{
			DeleteShRemoveWithoutBt<ZaoJia_GC_Zcbfwf>(gc, EpDataType.Zcbfwf, o => o.GetShExpand(),
				convertHelpers.Convert);
		}
		else
		{
			SetData<ZaoJia_GC_Zcbfwf>(gc, EpDataType.Zcbfwf, o => o.GetShExpand(), isClearShRemoveData,
				ConvertShRemoveZcbfwf, convertHelpers.Convert);
		}
	}

	/// <summary>
	///     处理转化为一审时预算书，一审和审后缺失数据对应关系
	/// </summary>
	protected virtual void ConvertShRemoveZcbfwf(ZaoJia_GC_Zcbfwf zcbfwf)
	{
		zcbfwf.Je = 0;
		zcbfwf.Xmjz = 0;
		zcbfwf.Fl = 0;
		zcbfwf.Jsgs = string.Empty;
		zcbfwf.Jsjc = string.Empty;
	}

	/// <summary>
	///     转化单位工程数据 删除非固定行审核状态为审核删除的数据
	/// </summary>
	protected void SetSpxcqz(ZaoJia_GcBase gc, bool isClearShRemoveData
		, ShToYsConvertHelpers convertHelpers)
	{
		if (isClearShRemoveData)
		{
			DeleteShRemoveWithoutBt<ZaoJia_GC_Spxcqz>(gc, EpDataType.Spxcqz, o => o.GetShExpand()
				, convertHelpers.Convert);
		}
		else
		{
			SetData<ZaoJia_GC_Spxcqz>(gc, EpDataType.Spxcqz, o => o.GetShExpand(), isClearShRemoveData,
				ConvertShRemoveSpxcqz, convertHelpers.Convert);
		}
	}

	/// <summary>
	///     处理转化为一审时预算书，一审和审后缺失数据对应关系
	/// </summary>
	protected virtual void ConvertShRemoveSpxcqz(ZaoJia_GC_Spxcqz spxcqz)
	{
		spxcqz.Hj = 0;
		spxcqz.Dj = 0;
		spxcqz.Sl = 0;
	}

	/// <summary>
	///     转化单位工程数据 删除非固定行审核状态为审核删除的数据
	/// </summary>
	protected void SetDwhz(ZaoJia_GcBase gc, bool isClearShRemoveData
		, ShToYsConvertHelpers convertHelpers)
	{
		// Rows whose review copy has `IsTc` set are removed before the ShRemove handling, whatever
		// the flag is.
		if (gc.GcData(EpDataType.Dwhz) is IList<ZaoJia_GC_Dwhz> list)
		{
			list.RemoveAll(o => ((DwhzJsCommon) o.GetShCommon()).IsTc);
		}

		SetData<ZaoJia_GC_Dwhz>(gc, EpDataType.Dwhz, o => o.GetShExpand(), isClearShRemoveData,
			ConvertShRemoveDwhz, convertHelpers.Convert);
	}

	/// <summary>
	///     处理转化为一审时预算书，一审和审后缺失数据对应关系
	/// </summary>
	protected virtual void ConvertShRemoveDwhz(ZaoJia_GC_Dwhz dwhz)
	{
		dwhz.Je = 0;
		dwhz.Jsjs = 0;
		dwhz.Jsyj = string.Empty;
		dwhz.Jsgs = string.Empty;
	}

	/// <summary>
	/// Generic pattern: `HandleShRemoveData` applies the clear flag, passing `notClearOtherAction`
	/// for rows that are kept. Then every row in the category goes through `convertAction`.
	/// </summary>
	protected void SetData<T>(ZaoJia_GcBase gc, EpDataType epDataType
		, Func<T, IDbShState> getDbShStateFunc, bool isClear, Action<T> notClearOtherAction
		, Action<T> convertAction)
	{
		CommonHelpers.HandleShRemoveData(gc.GcData(epDataType) as IList<T>
			, getDbShStateFunc, isClear, null, notClearOtherAction);
		gc.GcDataDoAction<T>(epDataType, (_, o) => convertAction(o));
	}
}
