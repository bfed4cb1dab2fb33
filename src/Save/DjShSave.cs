/*
 * Moves review data between keyed slots ("Sh", "Ss", "Js" and a key derived from the save count)
 * on every resource entry of the first gc and on every gc that passes IsNeedCal, including each
 * gc's sub-item collections. Save drives the sequence: on the first review it moves "Ss" into
 * "Js", then copies "Sh" into "Ss", snapshots "Ss" backups, and copies "Ss" into the count key. It
 * then refreshes edit flags, records the save count and marks the project and its gcs as uncached.
 * Every step is a protected virtual overload, so a subclass can replace any single step.
 */
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.Backup;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand.Options;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save {
	
	/// <summary>
	/// 审核保存类
	/// </summary>
	public class DjShSave {
		
		#region 属性和构造函数
		
		/// <summary>
		/// Supplies SaveCommonHelper, which provides the IsNeedCal gc filter and the gc-level
		/// backup copy, clear and save operations.
		/// </summary>
		protected readonly JsshSave JsshSaveHelper;
		
		/// <summary>
		/// 构造函数
		/// </summary>
		public DjShSave(JsshSave jsshSaveHelper) {
			JsshSaveHelper = jsshSaveHelper;
		}
		
		#endregion
		
		
		#region 公共方法
		
		/// <summary>
		/// 保存
		/// </summary>
		/// <param name="project"></param>
		/// <returns></returns>
		public ZaoJia_Project Save(ZaoJia_Project project) {
			#region 获取和设置字段
			
			ShProjectOptions shOptions = project.GetShProjectOptions();
			SaveAsDjShOptions options = shOptions.SaveAsDjSh;
			// The state is set before any data is moved, so it already holds while the copies
			// below run.
			project.SetShProjectState(EnumShProjectState.ShxxBaocunzhong);
			
			// Count is read here, before SaveAsRecordCount runs at the end. This cut must happen
			// before "Sh" is copied into "Ss", otherwise the data moved into "Js" would already be
			// overwritten.
			if (1 == options.Count) {
				//第一次审核
				SetData(project, "Ss", "Js", true, true);
			}
			
			// Plain copy with no cut and no backup copy: "Sh" overwrites "Ss" and "Sh" keeps its
			// data.
			SetData(project, "Sh", "Ss", false, false);
			// Runs after "Sh" is copied into "Ss", so the backups capture the new "Ss" contents.
			SaveBackup(project, "Ss"); //保存备份
			
			//设置Js或者Js1
			string toKey = options.Count.GetDjShKey();
			// The target key comes from GetDjShKey applied to the current Count. Backups are
			// copied too, but "Ss" is kept.
			SetData(project, "Ss", toKey, false, true);
			
			#endregion
			
			#region 收尾操作
			
			UpdateEditFlag(project); //更新EditFlag
			options.SaveAsRecordCount(); //更新保存次数
			
			//刷新界面
			UpdateIsCached(project);
			// Returns the same instance it was given, changed in place.
			return project;
			
			#endregion
		}
		
		#endregion
		
		
		#region 保存机审数据
		
		#region 工程项目
		
		/// <summary>
		/// 设置工程项目
		/// </summary>
		protected virtual void SetData(ZaoJia_Project project, string fromKey, string toKey, bool isCut, bool isSaveBackup) {
			// Resource entries are handled first, then each gc that passes IsNeedCal.
			SetRcjData(project, fromKey, toKey, isCut, isSaveBackup);
			
			foreach (ZaoJia_GcBase gc in project.GetProjectGcList().Where(JsshSaveHelper.SaveCommonHelper.IsNeedCal)) {
				SetData(gc, fromKey, toKey, isCut, isSaveBackup);
			}
		}
		
		/// <summary>
		/// 设置人材机
		/// </summary>
		protected virtual void SetRcjData(ZaoJia_Project project, string fromKey, string toKey, bool isCut, bool isSaveBackup) {
			// Takes resources only from the first gc in the list, whether or not that gc passes
			// IsNeedCal, so the list must hold at least one gc.
			var rcjs = project.GetProjectGcList()[0].GetXmRcjList();
			
			foreach (ZaoJia_Rcj rcj in rcjs) {
				//保存
				SetData(rcj.GetShExpand(), fromKey, toKey);
				// The backup is copied under toKey only when requested. Data is always copied.
				if (isSaveBackup) {
					CopyBackup(rcj.GetBackup(), fromKey, toKey);
				}
				
				//剪切时清除原数据
				if (isCut) {
					// A cut clears the source key only after both copies, so the copied data is
					// not lost.
					DeleteData(rcj.GetShExpand(), fromKey);
					ClearBackup(rcj.GetBackup(), fromKey);
				}
			}
		}
		
		#endregion
		
		
		#region 工程
		
		/// <summary>
		/// 设置工程
		/// </summary>
		protected virtual void SetData(ZaoJia_GcBase gc, string fromKey, string toKey, bool isCut, bool isSaveBackup) {
			// The data copy always runs. The backup copy and the cut follow in the same
			// copy-then-clear order as for resources.
			SetData(gc, fromKey, toKey);
			
			if (isSaveBackup) {
				CopyBackup(gc, fromKey, toKey);
			}
			
			//剪切时清除原数据
			if (isCut) {
				DeleteData(gc, fromKey);
				ClearBackup(gc, fromKey);
			}
		}
		
		/// <summary>
		/// 设置工程
		/// </summary>
		protected virtual void SetData(ZaoJia_GcBase gc, string fromKey, string toKey) {
			//保存本身
			SetData(gc.GetShExpand(), fromKey, toKey);
			
			//工程子项
			gc.GcDataDoAction<ZaoJia_GC_Zhys>(EpDataType.GcZhys, (_, o) => SetData(o.GetShExpand(), fromKey, toKey));
			// GcBwys entries are read as ZaoJia_GC_Zhys, the same type as GcZhys.
			gc.GcDataDoAction<ZaoJia_GC_Zhys>(EpDataType.GcBwys, (_, o) => SetData(o.GetShExpand(), fromKey, toKey));
			gc.GcDataDoAction<ZaoJia_GC_Dezc>(EpDataType.GcDezc, (_, o) => SetData(o.GetShExpand(), fromKey, toKey));
			gc.GcDataDoAction<ZaoJia_GC_Qtxm>(EpDataType.GcQtxm, (_, o) => SetData(o.GetShExpand(), fromKey, toKey));
			gc.GcDataDoAction<ZaoJia_GC_Zlje>(EpDataType.GcZlje, (_, o) => SetData(o.GetShExpand(), fromKey, toKey));
			
			gc.GcDataDoAction<ZaoJia_GC_Zygczg>(EpDataType.GcZygczgj, (_, o) => SetData(o.GetShExpand(), fromKey, toKey));
			gc.GcDataDoAction<ZaoJia_GC_Jrg>(EpDataType.GcJrg, (_, o) => SetData(o.GetShExpand(), fromKey, toKey));
			gc.GcDataDoAction<ZaoJia_GC_Zcbfwf>(EpDataType.GcZcbfwf, (_, o) => SetData(o.GetShExpand(), fromKey, toKey));
			gc.GcDataDoAction<ZaoJia_GC_Spxcqz>(EpDataType.GcSpxcqz, (_, o) => SetData(o.GetShExpand(), fromKey, toKey));
			gc.GcDataDoAction<ZaoJia_GC_Dwhz>(EpDataType.GcDwhz, (_, o) => SetData(o.GetShExpand(), fromKey, toKey));
		}
		
		
		/// <summary>
		/// 保存数据
		/// </summary>
		protected virtual void SetData(IJsshBackupCommonData data, string fromKey, string toKey) {
			// All copy paths end here, so every item's expand data moves from fromKey to toKey
			// through BackupCommonData.
			data.BackupCommonData(fromKey, toKey);
		}
		
		#endregion
		
		
		#region 清除数据
		
		/// <summary>
		/// 清除工程
		/// </summary>
		protected virtual void DeleteData(ZaoJia_GcBase gc, string key) {
			//清除自身
			DeleteData(gc.GetShExpand(), key);
			
			//清除工程子项
			gc.GcDataDoAction<ZaoJia_GC_Zhys>(EpDataType.GcZhys, (_, o) => DeleteData(o.GetShExpand(), key));
			// Clears the same sub-item collections that SetData copies, so a cut leaves nothing
			// under the source key for any of them.
			gc.GcDataDoAction<ZaoJia_GC_Zhys>(EpDataType.GcBwys, (_, o) => DeleteData(o.GetShExpand(), key));
			gc.GcDataDoAction<ZaoJia_GC_Dezc>(EpDataType.GcDezc, (_, o) => DeleteData(o.GetShExpand(), key));
			gc.GcDataDoAction<ZaoJia_GC_Qtxm>(EpDataType.GcQtxm, (_, o) => DeleteData(o.GetShExpand(), key));
			gc.GcDataDoAction<ZaoJia_GC_Zlje>(EpDataType.GcZlje, (_, o) => DeleteData(o.GetShExpand(), key));
			
			gc.GcDataDoAction<ZaoJia_GC_Zygczg>(EpDataType.GcZygczgj, (_, o) => DeleteData(o.GetShExpand(), key));
			gc.GcDataDoAction<ZaoJia_GC_Jrg>(EpDataType.GcJrg, (_, o) => DeleteData(o.GetShExpand(), key));
			gc.GcDataDoAction<ZaoJia_GC_Zcbfwf>(EpDataType.GcZcbfwf, (_, o) => DeleteData(o.GetShExpand(), key));
			gc.GcDataDoAction<ZaoJia_GC_Spxcqz>(EpDataType.GcSpxcqz, (_, o) => DeleteData(o.GetShExpand(), key));
			gc.GcDataDoAction<ZaoJia_GC_Dwhz>(EpDataType.GcDwhz, (_, o) => DeleteData(o.GetShExpand(), key));
		}
		
		/// <summary>
		/// 清除数据
		/// </summary>
		protected virtual void DeleteData(IJsshExpandData data, string key) {
			// Single point where one item's data under a key is cleared.
			data.ClearData(key);
		}
		
		#endregion
		
		
		#region 保存备份
		
		/// <summary>
		/// 保存备份
		/// </summary>
		protected virtual void CopyBackup(ZaoJia_GcBase gc, string fromKey, string toKey) {
			// Gc-level backups go through the shared helper, while resources copy their own backup
			// through ICopyBackup.
			JsshSaveHelper.SaveCommonHelper.CopyGcBackup(gc, fromKey, toKey);
		}
		
		/// <summary>
		/// 保存备份
		/// </summary>
		protected virtual void CopyBackup(ICopyBackup data, string fromKey, string toKey) {
			data.CopyBackup(fromKey, toKey);
		}
		
		
		/// <summary>
		/// Counterpart of CopyBackup, used only when a cut is made.
		/// </summary>
		protected virtual void ClearBackup(ZaoJia_GcBase gc, string key) {
			JsshSaveHelper.SaveCommonHelper.ClearGcBackup(gc, key);
		}
		
		protected virtual void ClearBackup(IClearBackup data, string key) {
			data.ClearBackup(key);
		}
		
		/// <summary>
		/// 保存备份
		/// </summary>
		protected virtual void SaveBackup(ZaoJia_Project project, string key) {
			// Uses the same IsNeedCal filter as SetData, so backups cover exactly the gcs whose
			// data was copied.
			foreach (ZaoJia_GcBase gc in project.GetProjectGcList().Where(JsshSaveHelper.SaveCommonHelper.IsNeedCal)) {
				SaveBackup(gc, key);
			}
		}
		
		/// <summary>
		/// 保存备份
		/// </summary>
		protected virtual void SaveBackup(ZaoJia_GcBase gc, string key) {
			// Each XmDlm resource sets its own backup with the owning gc as context, before the
			// gc-level backup is saved.
			gc.GcDataDoAction<ZaoJia_Rcj>(EpDataType.XmDlm, (_, o) => SaveBackup(gc, key, o, o.GetBackup()));
			
			//保存工程备份
			JsshSaveHelper.SaveCommonHelper.SaveGcBackup(gc, key);
		}
		
		/// <summary>
		/// 保存备份
		/// </summary>
		protected virtual void SaveBackup(ZaoJia_GcBase gc, string key, object instance, ISetBackup setBackup) {
			// The gc, key and item are passed through unchanged, leaving storage to the item's
			// ISetBackup.
			setBackup.SetBackup(gc, key, instance);
		}
		
		#endregion
		
		#endregion
		#region 辅助方法
		
		/// <summary>
		/// 更新gc级别全局校验信息
		/// </summary>
		protected virtual void UpdateEditFlag(ZaoJia_Project project) {
			// Obtained through SingletonHelper, so it is shared rather than owned by this class.
			EditFlagHelper helper = SingletonHelper.GetSingle<EditFlagHelper>();
			
			foreach (ZaoJia_GcBase gc in project.GetProjectGcList().Where(JsshSaveHelper.SaveCommonHelper.IsNeedCal)) {
				// Called with null as the second argument and true as the third for every included
				// gc.
				helper.UpdateEditFlagAndZjSm(gc, null, true);
			}
		}
		
		/// <summary>
		/// 更新缓存信息
		/// </summary>
		protected virtual void UpdateIsCached(ZaoJia_Project project) {
			project.IsCached = false;
			// Marks the project as changed and no longer cached. The loop below clears the cache
			// flag on each included gc, so cached views are rebuilt from the new data.
			project.IsModified = true;
			
			foreach (ZaoJia_GcBase gc in project.GetProjectGcList().Where(JsshSaveHelper.SaveCommonHelper.IsNeedCal)) {
				gc.IsCached = false;
			}
		}
		
		#endregion
	}
}
