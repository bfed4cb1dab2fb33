/*
 * Converts construction-cost projects between the Ys, Js, Ss and Sh forms by handing each
 * conversion to a singleton converter helper, and it also opens, saves and caches project files.
 * Most conversions pass through SaveAsHandler, which runs the conversion and then has SaveCommon
 * delete the temporary file at the result's FilePath. Every file operation uses the one SaveCommon
 * instance exposed by the YsToJsProject singleton. The class also maps project types to expand
 * keys and holds a factory delegate for DbSh data-set helpers, which must be set before
 * CreateDbShDataSetHelpers is called.
 */
using System;
using System.IO;
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.ControlFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.WPF.EpFrame;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand.Options;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.JsToSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.JsToYs;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.ShToJs;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.ShToYs;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.YsToJs;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save;

/// <summary>
/// JsSh文件保存类
/// </summary>
public class JsshSave : IJsshSave
{
	/// <summary>
	/// 日志
	/// </summary>
	private IEpLog Log { get; } = new EpLog(typeof(JsshSave));

	#region 依赖类

	/// <summary>
	/// Each helper field stays null until its property is first read; the property then fetches the
	/// singleton and caches it for later calls.
	/// </summary>
	private YsToJsProject _ysToJsProjectHelper;

	private YsToJsProject YsToJsProjectHelper
		=> _ysToJsProjectHelper ??= SingletonHelper.GetSingle<YsToJsProject>();

	/// <summary>
	/// SaveCommon is reached through the YsToJsProject singleton, so the first file operation here
	/// also creates that converter.
	/// </summary>
	public SaveCommon SaveCommonHelper => YsToJsProjectHelper.SaveCommonHelper;

	private JsToShProject _jsToShProjectHelper;

	private JsToShProject JsToShProjectHelper
		=> _jsToShProjectHelper ??= SingletonHelper.GetSingle<JsToShProject>();

	private ShToJsProject _shToJsProjectHelper;

	private ShToJsProject ShToJsProjectHelper
		=> _shToJsProjectHelper ??= SingletonHelper.GetSingle<ShToJsProject>();

	private ShToYsProject _shToYsProjectHelper;

	private ShToYsProject ShToYsProjectHelper
		=> _shToYsProjectHelper ??= SingletonHelper.GetSingle<ShToYsProject>();

	private JsToYsProject _jsToYsProjectHelper;

	private JsToYsProject JsToYsProjectHelper
		=> _jsToYsProjectHelper ??= SingletonHelper.GetSingle<JsToYsProject>();

	/// <summary>
	/// 状态待删除文件
	/// </summary>
	protected const string StateInfoFileFullName = "state.info";

	/// <summary>
	/// Stays null until SetCreateDbShDataSetHelpersFunc assigns it; until then
	/// CreateDbShDataSetHelpers throws.
	/// </summary>
	protected Func<string, ZaoJia_Project, ZaoJia_Project, IDbShDataSetHelpers> CreateDbShDataSetHelpersFunc { get; set; }

	#endregion

	public virtual ZaoJia_Project OpenFile(string filePath, out bool isNeedPassword)
	{
		// The project is opened from a temporary copy rather than from filePath itself, and
		// SaveCommon.OpenFile sets isNeedPassword.
		var tempFilePath = SaveCommonHelper.CopyFileToTempFile(filePath);
		var project = SaveCommonHelper.OpenFile(tempFilePath, out isNeedPassword);
		return project;
	}

	/// <summary>
	/// 从原始造价另存为（加电审核）
	/// </summary>
	/// <param name="ysProject">原始造价项目</param>
	/// <returns></returns>
	public virtual ZaoJia_Project YsSaveAsJs(ZaoJia_Project ysProject)
	{
		// Passes the flags true, true, false to YsSaveAsJs, whereas YsSaveAsShProcess passes
		// false, isLockDj, true for the same conversion.
		return SaveAsHandler(ysProject, o => { return YsToJsProjectHelper.YsSaveAsJs(o, true, true, false); });
	}

	/// <summary>
	/// 原始造价，另存为审核板块造价（加电审核）
	/// </summary>
	public ZaoJia_Project YsSaveAsSh(ZaoJia_Project ysProject, bool isLockDj, JsDataToShOptions options)
	{
		// Wrapping the process in SaveAsHandler deletes the temporary file at the final Sh
		// project's FilePath once the whole chain has finished.
		return SaveAsHandler(ysProject,
			o => { return YsSaveAsShProcess(o, isLockDj, options); });
	}

	/// <summary>
	/// 原始造价，另存为审核板块造价（加电审核）
	/// </summary>
	public ZaoJia_Project YsSaveAsShProcess(ZaoJia_Project ysProject, bool isLockDj, JsDataToShOptions options)
	{
		// 转换js数据
		var jsProject = YsToJsProjectHelper.YsSaveAsJs(ysProject, false, isLockDj, true);
		// 保存 原始造价模块 数据
		IOFunctions_STD.GetInstance().SaveFile(ysProject.GcGuid, ysProject.FilePath, false);
		// The order matters: the Ys project is saved first, then the converted Js file is copied
		// into the cache, and only then is the state set and the Sh conversion run.
		CopyJsFileToCachePath(jsProject.GcGuid, jsProject.FilePath);
		
		// 更新 js设计转算审核 数据
		jsProject.SetShProjectState(isLockDj
			? EnumShProjectState.更新数据 | EnumShProjectState.加电审核更新数据
			: EnumShProjectState.更新数据);
		
		// 更新审核和js数据
		return JsToShProjectHelper.JsSaveAsSh(jsProject, options, true);
	}

	/// <summary>
	/// 从js设计转造价板块文件另转加电审核文件
	/// </summary>
	/// <param name="jsProject">js设计转造价项目</param>
	/// <returns></returns>
	public ZaoJia_Project JsSaveAsSh(ZaoJia_Project jsProject)
	{
		// Unlike JsSaveAsSs and JsSaveAsShWithoutSs, this method copies the Js file into the
		// cache, and it does so before the conversion, outside SaveAsHandler.
		CopyJsFileToCachePath(jsProject.GcGuid, jsProject.FilePath);
		return SaveAsHandler(jsProject,
			o => { return JsToShProjectHelper.JsSaveAsSh(o, JsDataToShOptions.SsAndSh, false); });
	}

	/// <summary>
	/// 从js设计转造价板块文件转分布分项审核文件
	/// </summary>
	/// <param name="jsProject">js设计转造价项目</param>
	/// <returns></returns>
	public ZaoJia_Project JsSaveAsSs(ZaoJia_Project jsProject)
	{
		// Same conversion as JsSaveAsSh but with SsOnly and without the cache copy.
		return SaveAsHandler(jsProject,
			o => { return JsToShProjectHelper.JsSaveAsSh(o, JsDataToShOptions.SsOnly, false); });
	}

	/// <summary>
	/// 从js设计转造价板块文件转加电审核文件
	/// </summary>
	/// <param name="jsProject">js设计转造价项目</param>
	/// <returns></returns>
	public ZaoJia_Project JsSaveAsShWithoutSs(ZaoJia_Project jsProject)
	{
		// Uses ShOnly; otherwise identical to JsSaveAsSs.
		return SaveAsHandler(jsProject,
			o => { return JsToShProjectHelper.JsSaveAsSh(o, JsDataToShOptions.ShOnly, false); });
	}

	/// <summary>
	/// 从审核另存为js设计转造价板块文件（加电审核）
	/// </summary>
	public ZaoJia_Project ShSaveAsJs(ZaoJia_Project shProject, bool isClearYjwj, bool isClearShRemoveData)
	{
		return SaveAsHandler(shProject, o =>
		{
			var jsProject = ShToJsProjectHelper.ShSaveAsJs(o, isClearShRemoveData);
			// Clearing runs on the converted project inside the handler, so it happens before
			// SaveAsHandler deletes the temporary file.
			if (isClearYjwj)
			{
				SaveCommonHelper.ClearJsYjwj(jsProject);
			}

			return jsProject;
		});
	}

	/// <summary>
	/// 另存为原始造价项目（加电审核）
	/// </summary>
	public ZaoJia_Project ShSaveAsYs(ZaoJia_Project shProject, bool isClearShRemoveData)
	{
		return SaveAsHandler(
			shProject, o => { return ShToYsProjectHelper.ShSaveAsYs(o, isClearShRemoveData); });
	}

	/// <summary>
	/// 另存为js设计转造价板块文件
	/// </summary>
	/// <param name="shProject">shProject</param>
	/// <param name="saveFilePath">js设计-审核或者js设计转造价文件</param>
	public bool SsSaveAsJs(ZaoJia_Project shProject, string saveFilePath)
	{
		// If no js.EJS11 path is recorded for this GcGuid, the method returns false without
		// touching saveFilePath.
		if (!SaveCommonHelper.TryGetHtJsFilePath(shProject.GcGuid, "js.EJS11", out var jsFile))
		{
			return false;
		}

		try
		{
			// Overwrites any existing file at saveFilePath. When IsClearYjwj is off, the result is
			// a plain copy of the cached file.
			File.Copy(jsFile, saveFilePath, true);

			var shJsOptions = shProject.GetShProjectOptions().SsSaveAsJs;

			// Only when the option is set is the copy reopened, cleared and saved back through the
			// page view, so the change lands in saveFilePath and not in the cached file.
			if (shJsOptions.IsClearYjwj)
			{
				// 清除 预警文件要素
				var jsProject = SaveCommonHelper.OpenFile(saveFilePath, out var _);
				SaveCommonHelper.ClearJsYjwj(jsProject);

				// 保存修改过的js文件
				((AbsXmPageView)XmPageView.GetInstance()).CloseAndSaveProject(jsProject.GcGuid, true, true);
			}

			return true;
		}
		catch (Exception e)
		{
			// Any failure in copying, opening or saving is logged and reported as false instead of
			// being thrown.
			Log.Error("JsshSave-SsSaveAsJs", e);
			return false;
		}
	}

	/// <summary>
	/// 另存为原始造价项目
	/// </summary>
	/// <param name="ShProject">shProject</param>
	/// <param name="saveFilePath">原始造价项目另存为路径</param>
	public bool SsSaveAsYs(ZaoJia_Project ShProject, string saveFilePath)
	{
		try
		{
			// Unlike SsSaveAsJs, this lookup sits inside the try block.
			if (!SaveCommonHelper.TryGetHtJsFilePath(ShProject.GcGuid, "js.EJS11", out var jsFilePath))
			{
				return false;
			}

			// 修改 复制临时文件，修改临时文件后，另存为
			var tempFilePath = SaveCommonHelper.CopyFileToTempFile(jsFilePath);

			// Reads the SsSaveAsJs options; this method has no separate option set.
			var options = ShProject.GetShProjectOptions().SsSaveAsJs;

			var project = SaveCommonHelper.OpenFile(tempFilePath, out _);

			if (options.IsClearYjwj)
			{
				SaveCommonHelper.ClearJsYjwj(project);
			}

			// 转换js数据
			SaveAsHandler(project, o => { return JsToYsProjectHelper.JsSaveAsYs(o); });

			// 保存修改过的js文件
			((AbsXmPageView)XmPageView.GetInstance()).CloseAndSaveProject(project.GcGuid, true, true);

			// The temporary file is copied to the target and then deleted only after the project
			// has been saved; an exception before this point skips both steps.
			File.Copy(tempFilePath, saveFilePath, true);
			File.Delete(tempFilePath);

			return true;
		}
		catch (Exception e)
		{
			Log.Error("JsshSave-SsSaveAsYs", e);
			return false;
		}
	}

	/// <summary>
	/// 最终删除副项另存为分布分项审核文件
	/// </summary>
	public ZaoJia_Project SaveAsDjSh(ZaoJia_Project shProject)
	{
		// A new DjShSave is built for each call, with this instance passed to it.
		return GetDjShSaveHelper().Save(shProject);
	}

	/// <summary>
	/// Virtual so a subclass can supply a different DjShSave.
	/// </summary>
	protected virtual DjShSave GetDjShSaveHelper()
	{
		return GlobalEpFrameFunctions.CreateObjectWithParams<DjShSave>(typeof(DjShSave), this);
	}

	/// <summary>
	/// 另存为处理
	/// </summary>
	protected virtual ZaoJia_Project SaveAsHandler(
		ZaoJia_Project project, Func<ZaoJia_Project, ZaoJia_Project> saveFunc)
	{
		// saveFunc must return a project: its FilePath names the temporary file that gets deleted,
		// and a null result fails at that access.
		var saveProject = saveFunc(project);
		SaveCommonHelper.DeleteTempFile(saveProject.FilePath);

		return saveProject;
	}

	/// <summary>
	/// 另存为文件
	/// </summary>
	public bool SaveAsFile(ZaoJia_Project project, string filePath, bool isSaveAs, bool isDeleteTempData)
	{
		// state.info is removed before the save so that it is not left next to the cache.
		DeleteStateInfo(project);

		var b = SaveCommonHelper.SaveAsFile(project, filePath, isSaveAs);

		// Temporary data is removed whenever requested, even if the save returned false.
		if (isDeleteTempData)
		{
			SaveCommonHelper.DeleteTempProjectData(project);
		}

		return b;
	}

	/// <summary>
	/// 删除状态信息
	/// </summary>
	/// <param name="project"></param>
	protected virtual void DeleteStateInfo(ZaoJia_Project project)
	{
		// For a CachePath such as dir/proj, this deletes dir/state.info. Each guard returns
		// silently when something is missing.
		if (!System.IO.File.Exists(project.CachePath))
		{
			return;
		}

		// Directory is null for a root path, and the guard below then returns.
		var cachePathFullName = new FileInfo(project.CachePath).Directory?.FullName;

		if (string.IsNullOrEmpty(cachePathFullName) || !Directory.Exists(cachePathFullName))
		{
			return;
		}

		var stateInfoFilePathName = Path.Combine(cachePathFullName, StateInfoFileFullName);

		if (!File.Exists(stateInfoFilePathName))
		{
			return;
		}

		File.Delete(stateInfoFilePathName);
	}

	public virtual string[] GetJsExpandKeys(Type type)
	{
		// Matches only on the short type name, ignoring the namespace, and unknown types get an
		// empty array. GetShExpandKeys keeps the same table with an ShExpand suffix, so the two
		// should be changed together.
		return type.Name switch
		{
			"ZaoJia_GC_Zhys" => new[] { "ZhysJsExpand" },
			"ZaoJia_GC_Dwhz" => new[] { "DwhzJsExpand" },
			"ZaoJia_GC_Qtxm" => new[] { "QtxmJsExpand" },
			"ZaoJia_GC_Zlje" => new[] { "ZljeJsExpand" },
			"ZaoJia_GC_Zygczg" => new[] { "ZygczgjJsExpand" },
			"ZaoJia_GC_Jrg" => new[] { "JrgJsExpand" },
			"ZaoJia_GC_Zcbfwf" => new[] { "ZcbfwfJsExpand" },
			"ZaoJia_GC_Spxcqz" => new[] { "SpxcqzJsExpand" },
			_ => Array.Empty<string>()
		};
	}

	/// <summary>
	/// Mirror of GetJsExpandKeys for the Sh expand keys.
	/// </summary>
	public virtual string[] GetShExpandKeys(Type type)
	{
		return type.Name switch
		{
			"ZaoJia_GC_Zhys" => new[] { "ZhysShExpand" },
			"ZaoJia_GC_Dwhz" => new[] { "DwhzShExpand" },
			"ZaoJia_GC_Qtxm" => new[] { "QtxmShExpand" },
			"ZaoJia_GC_Zlje" => new[] { "ZljeShExpand" },
			"ZaoJia_GC_Zygczg" => new[] { "ZygczgjShExpand" },
			"ZaoJia_GC_Jrg" => new[] { "JrgShExpand" },
			"ZaoJia_GC_Zcbfwf" => new[] { "ZcbfwfShExpand" },
			"ZaoJia_GC_Spxcqz" => new[] { "SpxcqzShExpand" },
			_ => Array.Empty<string>()
		};
	}

	#region 尝试获取js设计转造价版块项目

	public bool TryOpenJsFile(ZaoJia_Project shProject, out ZaoJia_Project jsProject)
	{
		// ReadJsFile yields the key that is looked up in GlobalZaoJia.ZaoJiaData. The method only
		// succeeds if that Js project is already loaded there; it never opens the file from disk.
		var jsFile = SaveCommonHelper.ReadJsFile(shProject.GcGuid);

		if (string.IsNullOrEmpty(jsFile) || !GlobalZaoJia.ZaoJiaData.TryGetValue(jsFile, out var zaojia))
		{
			jsProject = null;
			return false;
		}

		jsProject = zaojia.Project;
		return true;
	}

	#endregion

	#region 拷贝文件

	/// <summary>
	/// Both copy methods pass straight through to SaveCommon.
	/// </summary>
	public void CopyJsFileToCachePath(string xmGuid, string path)
		=> SaveCommonHelper.CopyJsFileToCachePath(xmGuid, path);

	public void CopyHtFileToCachePath(string xmGuid, string path)
		=> SaveCommonHelper.CopyHtFileToCachePath(xmGuid, path);

	#endregion

	/// <summary>
	/// 设置创建对比审核设置数据处理方法委托
	/// </summary>
	/// <param name="createFunc">创建对比审核设置数据处理方法委托</param>
	public void SetCreateDbShDataSetHelpersFunc(
		Func<string, ZaoJia_Project, ZaoJia_Project, IDbShDataSetHelpers> createFunc)
	{
		// Replaces any delegate that was set before.
		CreateDbShDataSetHelpersFunc = createFunc;
	}

	public IDbShDataSetHelpers CreateDbShDataSetHelpers(string xmMc, ZaoJia_Project ssProject, ZaoJia_Project shProject)
	{
		if (CreateDbShDataSetHelpersFunc == null)
		{
			// Thrown when the delegate was never set or was set to null.
			throw new Exception("创建对比审核设置数据方法委托不允许为空！");
		}

		return CreateDbShDataSetHelpersFunc(xmMc, ssProject, shProject);
	}

	/// <summary>
	/// 项目单项数据保存并更新
	/// </summary>
	/// <param name="gc"></param>
	public void YsDxToShDx(ZaoJia_GcBase gc)
	{
		// 目前只处理单项，其他不处理 01单位 02单项
		if (gc.Lb == 2)
		{
			// 转js 保存设置原始数据
			YsToJsProjectHelper.YsGcToJs(gc, false, true, false);

			// js转ss和sh
			JsToShProjectHelper.JsGcToSh(gc, JsDataToShOptions.SsAndSh, false);
		}
	}
}
