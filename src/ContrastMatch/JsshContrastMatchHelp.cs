/*
 * Lets a caller replace data in a project inside one undo batch. If the caller's action reports
 * success and the project can be found, the project is flagged as uncached and modified. When the
 * batch is undone or redone, the changes first go to the shared undo/redo callback. Each
 * whole-object change whose new instance is a zhys is then recorded as done data for its project
 * and gc. Exceptions are logged rather than rethrown.
 */
using System;
using System.Collections.Generic;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using MonitoredUndo;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.ContrastMatch
{
    public class JsshContrastMatchHelp : IContrastMatchHelp, IMethodCallbackRefresh
    {
        private IEpLog _epLog;

        /// <summary>
        /// The logger is created on first use and typed to the runtime class, so subclasses log
        /// under their own type.
        /// </summary>
        protected virtual IEpLog EpLog => _epLog ?? (_epLog = new EpLog(GetType()));

        public Action<string> MethodRefreshAction { get; set; }

        /// <summary>
        ///     替换实施数据，并不是替换数据库
        /// </summary>
        /// <param name="curGc"></param>
        [MethodCallbackRefresh]
        public virtual void ReplaceSsData(ZaoJia_GcBase curGc, Func<bool> action)
        {
            try
            {
                // Wrapping the action in the batch makes all its changes undo as one step, with
                // `UndoCallBack` run on undo and redo.
                using (new UndoBatch(curGc, "对比匹配替换", UndoCallBack))
                {
                    // If the action is null or returns false, the method exits without touching
                    // the cached or modified flags.
                    if (action == null || !action())
                    {
                        return;
                    }

                    var project = curGc?.GetProject();
                    if (project == null)
                    {
                        return;
                    }

                    // These flags are set only after the action has succeeded and a project has
                    // been found.
                    curGc.IsCached = false;
                    project.IsModified = true;
                }
            }
            catch (Exception ex)
            {
                EpLog.Error(nameof(ReplaceSsData), nameof(ReplaceSsData), ex);
            }
        }

        public void UndoCallBack(IEnumerable<IChange> changes, object gc)
        {
            UndoRedoCallBack.GetInstance().CallBack(changes, gc);
            // When the target is not a gc, only the shared callback runs.
            if (!(gc is ZaoJia_GcBase curGc))
            {
                return;
            }

            foreach (var i in changes)
            {
                if (!(i is PropertyAllChange propertyAllChange))
                {
                    continue;
                }

                if (!(propertyAllChange.NewInstance is ZaoJia_GC_Zhys zhys))
                {
                    continue;
                }

                // The event is raised with the zhys and the argument 1, once per matching change.
                GlobalZaoJia.AddDoneData(curGc.ProjectGcGuid, curGc.GcGuid,
                    new DataEventArgs(zhys, 1));
            }
        }
    }
}
