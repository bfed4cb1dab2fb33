/*
 * Supplies the ShGc default-value and deletion behaviour for several row types. The GetDefault
 * methods each fill the "Ss" entry of a row's expansion model with a converted, freshly built
 * common object. JudgeDel picks one of two removal predicates by the IsDqfHb flag. JudgeRemove and
 * JudgeRemove_Dqf pattern-match the row type and test Cch or Xmlb together with the
 * IsJsHtn/IsJsData pair, passing unmatched types to virtual hooks. DeleteBase routes a list by its
 * runtime type to a type-specific Delete method, which clears Sh fields on each selected root's
 * descendants, reports every change through GlobalData.ChangeFactory, and then runs the
 * DeleteBaseExSh hook.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Alvorio.NetCore.Factory;

using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;

using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

using Alvorio.ZaoJia.NetCore.StandardFunctions;

using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;

using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;

using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc;


namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc {
	/// <summary>
	/// 赏（1～4）表的 通用实现 标准库。
	/// </summary>
	public partial class ShGc : JsshGc , IShFun {

		#region 获取默认的间接变化值

		/// <summary>
		/// Assigns the "Ss" key outright, so any value already stored under that key is replaced;
		/// the same pattern repeats in the three methods below.
		/// </summary>
		public override void GetDefaultQtxm(
			ZaoJia_GcBase gc,
			ZaoJia_GC_Qtxm qtxm
		) {
			var exShModel = qtxm.ExpandModel.Get<QtxmShExpand>();
			exShModel.DataDictionary["Ss"] = JsToShHelpers.Convert(new QtxmJsCommon());
		}

		public override void GetDefaultZygczgj(
			ZaoJia_GcBase gc,
			ZaoJia_GC_Zygczg zygczg
		) {
			var exShModel = zygczg.ExpandModel.Get<ZygczgjShExpand>();
			exShModel.DataDictionary["Ss"] = JsToShHelpers.Convert(new ZygczgjJsCommon());
		}

		public override void GetDefaultJrg(
			ZaoJia_GcBase gc,
			ZaoJia_GC_Jrg jrg
		) {
			var exShModel = jrg.ExpandModel.Get<JrgShExpand>();
			exShModel.DataDictionary["Ss"] = JsToShHelpers.Convert(new JrgJsCommon());
		}

		public override void GetDefaultSpxcqz(
			ZaoJia_GcBase gc,
			ZaoJia_GC_Spxcqz spxcqz
		) {
			var exShModel = spxcqz.ExpandModel.Get<SpxcqzShExpand>();
			exShModel.DataDictionary["Ss"] = JsToShHelpers.Convert(new SpxcqzJsCommon());
		}


		#endregion

		/// <summary>
		/// Only the ref delegate is set: a true flag yields JudgeRemove_Dqf and a false flag yields
		/// JudgeRemove, each bound to this call's T.
		/// </summary>
		public override void JudgeDel<T>(string gcGuid, bool IsDqfHb, ref Func<T, bool> _JudgeRemove) {
			var gc = ComStd.Gc(gcGuid);
			if (IsDqfHb) {
				_JudgeRemove = JudgeRemove_Dqf;
			} else {
				_JudgeRemove = JudgeRemove;
			}
		}

		/// <summary>
		/// A null gc returns true without looking at the row; otherwise the row is deletable only
		/// when it is not reported as a fixed row for the same flag.
		/// </summary>
		public override bool JudgeDel<T>(ZaoJia_GcBase gc, T Qtxm, bool IsDqfHb) {
			if (gc == null) {
				return true;
			}
			var qtxmFun = QtxmFunctions_STD.GetInstance(gc.GcGuid);
			return !qtxmFun.IsFixedRow(Qtxm, IsDqfHb);
		}

		/// <summary>
		/// 进行 报告下载时的筛除的（重载方法）
		/// </summary>
		/// <param name="Qtxm"></param>
		/// <returns></returns>
		public override bool JudgeRemove<T>(T Qtxm) {
			// Each branch keeps the row (returns false) when its level or category falls outside
			// the allowed set, or when both IsJsHtn and IsJsData hold; otherwise the result is
			// IsHasNoSsData. For example, a Qtxm with Cch 2 that is not Js data and has no Ss data
			// returns true.
			switch (Qtxm) {
			case ZaoJia_GC_Qtxm qtxmM: {
				if (qtxmM.Cch == 0 || (qtxmM.IsJsHtn() && qtxmM.IsJsData()) ) {
					return false;
				}
				return qtxmM.IsHasNoSsData();
			}
			// Only Cch 1 or 2 pass on to the Ss check; Cch 0 or 3 keeps the row.
			case ZaoJia_GC_Zlje zljeM: {
				if (!(zljeM.Cch == 1  || zljeM.Cch == 2) 
					|| (zljeM.IsJsHtn() && zljeM.IsJsData()) 
				) {
					return false;
				}
				return zljeM.IsHasNoSsData();
			}
			case ZaoJia_GC_Zygczg zygczgj: {
				if (zygczgj.Cch == 0 || (zygczgj.IsJsHtn() && zygczgj.IsJsData()) ) {
					return false;
				}
				return zygczgj.IsHasNoSsData();
			}
			case ZaoJia_GC_Jrg jrg: {
				// Xmlb is cast to int and must be 1, 2 or 3; any other category keeps the row.
				if (!(new[]{1,2,3}).Contains((int)jrg.Xmlb)
					|| (jrg.IsJsHtn() && jrg.IsJsData()) 
				) {
					return false;
				}
				return jrg.IsHasNoSsData();
			}
			case ZaoJia_GC_Zcbfwf zcbfwfM: {
				if (zcbfwfM.Cch == 0 || (zcbfwfM.IsJsHtn() && zcbfwfM.IsJsData() )) {
					return false;
				}
				return zcbfwfM.IsHasNoSsData();
			}
			case ZaoJia_GC_Spxcqz spxcqzM: {
				if (spxcqzM.Cch == 0 
					|| (spxcqzM.IsJsHtn() && spxcqzM.IsJsData())
				) {
					return false;
				}
				return spxcqzM.IsHasNoSsData();
			}
			default:
				// Types not matched above go to the hook, which returns true in this class, so
				// they are removed unless a subclass overrides it.
				return JudgeRemoveOther_Sh(Qtxm);
			}
		}

		/// <summary>
		/// //进行 报告下载时的筛除的（重载方法） - 赏（1～4）表 特有的剔除条件 
		/// </summary>
		/// <param name="Qtxm"></param>
		/// <returns></returns>
		public virtual bool JudgeRemoveOther_Sh<T>(T Qtxm) {
			return true;
		}

		/// <summary>
		/// 进行 报告下载时的筛除的（重载方法） - 赏（1～4）表 特有的剔除条件 
		/// </summary>
		/// <param name="Qtxm"></param>
		/// <returns></returns>
		public virtual bool JudgeRemoveOther_Dqf_Sh<T>(T Qtxm) {
			return true;
		}


		/// <summary>
		/// Uses the same structure as JudgeRemove but with different level sets, and a row that
		/// passes the checks returns true without consulting IsHasNoSsData.
		/// </summary>
		public override bool JudgeRemove_Dqf<T>(T Qtxm) {
			switch (Qtxm) {
			case ZaoJia_GC_Qtxm qtxmM: {
				if (qtxmM.Cch == 0 || (qtxmM.IsJsHtn() && qtxmM.IsJsData()) ) {
					return false;
				}
				return true;
			}
			case ZaoJia_GC_Zlje zljeM: {
				// Here Cch 2 or 3 qualify, whereas JudgeRemove accepts 1 or 2.
				if (!(zljeM.Cch == 2 || zljeM.Cch == 3) || (zljeM.IsJsHtn() && zljeM.IsJsData()) ) {
					return false;
				}
				return true;
			}
			case ZaoJia_GC_Zygczg zygczgj: {
				// Cch 0 and Cch 1 both keep the row here, while JudgeRemove keeps only Cch 0;
				// Spxcqz below follows the same rule.
				if (zygczgj.Cch == 0 || zygczgj.Cch ==1 || (zygczgj.IsJsHtn() && zygczgj.IsJsData()) ) {
					return false;
				}
				return true;
			}
			case ZaoJia_GC_Jrg jrg: {
				if (!(new[]{1,2,3}).Contains((int)jrg.Xmlb) 
					|| (jrg.IsJsHtn() && jrg.IsJsData()) 
				) {
					return false;
				}
				return true;
			}
			case ZaoJia_GC_Zcbfwf zcbfwfM: {
				if (zcbfwfM.Cch == 0 || (zcbfwfM.IsJsHtn() && zcbfwfM.IsJsData()) ) {
					return false;
				}
				return true;
			}
			case ZaoJia_GC_Spxcqz spxcqzM: {
				if (spxcqzM.Cch == 0 || spxcqzM.Cch == 1 || (spxcqzM.IsJsHtn() && spxcqzM.IsJsData()) ) {
					return false;
				}
				return true;
			}
			default:
				return JudgeRemoveOther_Dqf_Sh(Qtxm);
			}
		}

		#region 赏（1～4）数据删除相关通用函数
		

		/// <summary>
		/// Returns 0 whatever the arguments are.
		/// </summary>
		public override int DelMode<T>(string gcGuid, List<T> lstDelete, Func<T, bool> _JudgeRemove) {
			var gc = ComStd.Gc(gcGuid);
			return 0;
		}


		/// <summary>
		/// 删除方法 - 剔除多余字段（函）
		/// </summary>
		/// <param name="gcGuid"></param>
		/// <param name="lstDelete"></param>
		/// <param name="_JudgeRemove"></param>
		/// <typeparam name="T"></typeparam>
		public override void DeleteBase<T>(
			string gcGuid,
			List<T> lstDelete,
			Func<T, bool> _JudgeRemove
		) {

			// The type patterns need the exact closed type List<X>, so a list declared with any
			// other element type matches no case and only the hook below runs.
			switch (lstDelete) {
			case List<ZaoJia_GC_Qtxm> qtxmList:
				DeleteQtxm(gcGuid, lstDelete);
				break;
			case List<ZaoJia_GC_Zlje> zljeList:
				DeleteZlje(gcGuid, lstDelete);
				break;
			case List<ZaoJia_GC_Zygczg> zygczgjList:
				DeleteZygczgj(gcGuid, lstDelete);
				break;
			case List<ZaoJia_GC_Jrg> jrgList:
				DeleteJrg(gcGuid, lstDelete);
				break;
			case List<ZaoJia_GC_Zcbfwf> zcbfwfList:
				DeleteZcbfwf(gcGuid, lstDelete);
				break;
			case List<ZaoJia_GC_Spxcqz> spxcqzList:
				DeleteSpxcqz(gcGuid, lstDelete);
				break;
			}

			// Runs after the type-specific step for every list, including lists that no case
			// matched.
			DeleteBaseExSh(gcGuid, lstDelete);
		}

		/// <summary>
		/// 删除方法 - 剔除多余字段（函） - 赏（1～4）特有的剔除条件
		/// </summary>
		/// <param name="gcGuid"></param>
		/// <param name="lstDelete"></param>
		/// <typeparam name="T"></typeparam>
		protected virtual void DeleteBaseExSh<T>(
			string gcGuid,
			List<T> lstDelete
		) {
		}


		/// <summary>
		/// 删除方法 - 剔除多余字段（函） - 前提条件
		/// </summary>
		/// <param name="gcGuid"></param>
		/// <param name="lstDelete"></param>
		/// <typeparam name="T"></typeparam>
		public virtual void DeleteQtxm<T>(
			string gcGuid,
			List<T> lstDelete
		) {
			// Returns at once for other list types, so a direct call with a mismatched T changes
			// nothing.
			if (!(lstDelete is List<ZaoJia_GC_Qtxm> qtxmList)) return;

			var gc = ComStd.Gc(gcGuid);
			var wgQtxmList = gc.GcData(ZaoJia_EpDataTypes.Qtxm) as ListEx<ZaoJia_GC_Qtxm>;
			// Only roots that do have Ss data are processed, and each root's descendants are
			// looked up in the whole Qtxm data set of the gc.
			foreach (var rootQtxm in qtxmList.Where(o => !o.IsHasNoSsData())) {
				var allQtxm = rootQtxm.GetAllDescendants(wgQtxmList);
				foreach (var jsyqQtxm in allQtxm) {
					// The old values are captured before clearing so that each change notification
					// can carry both the old and the new value.
					var jsjcTemp = jsyqQtxm.GetShCommon().Jsjc;
					var jsjeTemp = jsyqQtxm.GetShCommon().Je;

					jsyqQtxm.GetShCommon().Jsjc = string.Empty;
					jsyqQtxm.GetShCommon().Je = 0;

					// The property path string identifies the changed field, and the new values
					// passed (an empty string and 0m) match what was just assigned.
					GlobalData.ChangeFactory.OnChanging(
						gc, jsyqQtxm, "ExpandModel[QtxmShExpand].DataDictionary[Sh].Jsjc", jsjcTemp, string.Empty
					);
					GlobalData.ChangeFactory.OnChanging(
						gc, jsyqQtxm, "ExpandModel[QtxmShExpand].DataDictionary[Sh].Je", jsjeTemp, 0m
					);
				}
			}
		}

		/// <summary>
		/// 删除方法 - 剔除多余字段（总）
		/// </summary>
		/// <param name="gcGuid"></param>
		/// <param name="lstDelete"></param>
		/// <typeparam name="T"></typeparam>
		public void DeleteZlje<T>(
			string gcGuid,
			List<T> lstDelete
		) {
			if (!(lstDelete is List<ZaoJia_GC_Zlje> zljeList)) return;

			var gc = ComStd.Gc(gcGuid);
			
			var wgZljeList = gc.GcData(ZaoJia_EpDataTypes.Zlje) as ListEx<ZaoJia_GC_Zlje>;
			// Unlike DeleteQtxm, roots are selected by IsJsData, and Jsgs is cleared instead of
			// Jsjc.
			foreach (var rootZlje in zljeList.Where(o => o.IsJsData())) {
				var allQtxm = rootZlje.GetAllDescendants(wgZljeList);
				foreach (var jsyqQtxm in allQtxm) {
					// The temporaries keep the Qtxm-style names but hold Jsgs and Je here.
					var jsjcTemp = jsyqQtxm.GetShCommon().Jsgs;
					var jsjeTemp = jsyqQtxm.GetShCommon().Je;

					jsyqQtxm.GetShCommon().Jsgs = string.Empty;
					jsyqQtxm.GetShCommon().Je = 0;

					GlobalData.ChangeFactory.OnChanging(
						gc, jsyqQtxm, "ExpandModel[ZljeShExpand].DataDictionary[Sh].Jsgs", jsjcTemp, string.Empty
					);
					GlobalData.ChangeFactory.OnChanging(
						gc, jsyqQtxm, "ExpandModel[ZljeShExpand].DataDictionary[Sh].Je", jsjeTemp, 0m
					);
				}
			}
		}

		/// <summary>
		/// 删除方法 - 剔除多余字段（专）
		/// </summary>
		/// <param name="gcGuid"></param>
		/// <param name="lstDelete"></param>
		/// <typeparam name="T"></typeparam>
		public void DeleteZygczgj<T>(
			string gcGuid,
			List<T> lstDelete
		) {
			if (!(lstDelete is List<ZaoJia_GC_Zygczg> zygczgjList)) return;

			var gc = ComStd.Gc(gcGuid);
			
			var wgZygczgjList = gc.GcData(ZaoJia_EpDataTypes.Zygczg) as ListEx<ZaoJia_GC_Zygczg>;
			// Follows the same steps as DeleteZlje over the Zygczg data of the gc, using its own
			// expansion path in the notifications.
			foreach (var rootZygczgj in zygczgjList.Where(o => o.IsJsData())) {
				var allQtxm = rootZygczgj.GetAllDescendants(wgZygczgjList);
				foreach (var jsyqQtxm in allQtxm) {
					var jsjcTemp = jsyqQtxm.GetShCommon().Jsgs;
					var jsjeTemp = jsyqQtxm.GetShCommon().Je;

					jsyqQtxm.GetShCommon().Jsgs = string.Empty;
					jsyqQtxm.GetShCommon().Je = 0;

					GlobalData.ChangeFactory.OnChanging(
						gc, jsyqQtxm, "ExpandModel[ZygczgjShExpand].DataDictionary[Sh].Jsgs", jsjcTemp, string.Empty
					);
					GlobalData.ChangeFactory.OnChanging(
						gc, jsyqQtxm, "ExpandModel[ZygczgjShExpand].DataDictionary[Sh].Je", jsjeTemp, 0m
					);
				}
			}
		}



		#endregion
	}
}
