// Stand-ins for the host platform's view functions (Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions…): no view
// runs here, so they do the data part of each call and record what the view would be told.
using System;
using System.Collections.Generic;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.Rcj.RcjEditEndHelper;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.Rcj.RcjAndZbclEdit.Base;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.Rcj.RcjAndZbclEdit.Decorator;
using MonitoredUndo;

namespace Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack
{
    /// <summary>A service whose methods tell the host which tree to refresh.</summary>
    public interface IMethodCallbackRefresh
    {
        Action<string> MethodRefreshAction { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class MethodCallbackRefreshAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class AutoTestMethodAttribute : Attribute { }
}

namespace Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions
{
    public class RcjViewCommonFunctions
    {
        private static readonly RcjViewCommonFunctions Instance = new RcjViewCommonFunctions();

        public static RcjViewCommonFunctions GetInstance() => Instance;

        /// <summary>An indicator material (暂估, 甲供, 甲评).</summary>
        public bool IsZbcl(ZaoJia_Rcj rcj) => rcj.IsZg || rcj.IsJg || rcj.IsJp;

        /// <summary>A copy of an rcj; the compositions of a unit, of the whole project.</summary>
        public ZaoJia_Rcj CloneRcj(ZaoJia_Rcj rcj) => Alvorio.ZaoJia.NetCore.Model.EntityHelper.DeepCopyWithSerialize(rcj);
        public List<ZaoJia_GC_Dezc> GetGcDezcList(ZaoJia_GcBase gc) => System.Linq.Enumerable.ToList(System.Linq.Enumerable.SelectMany(gc.GetDezcDic().Values, o => o));
        public List<ZaoJia_GC_Dezc> GetProjectDezcList(ZaoJia_GcBase gc)
            => System.Linq.Enumerable.ToList(System.Linq.Enumerable.SelectMany(gc.GetProjectGcList(), g => System.Linq.Enumerable.SelectMany(g.GetDezcDic().Values, o => o)));

        /// <summary>Applies a supplier's price (厂家资讯) to an rcj: tax-included and excluded price, source.</summary>
        public ZaoJia_Rcj YyCjzsDataCore(ZaoJia_GcBase project, ZaoJia_Rcj rcj, decimal hsj, decimal csj, string jgly, string gys, string pp, int num, decimal dwHsxs, object args = null)
        {
            rcj.Xxj = csj * (dwHsxs == 0 ? 1 : dwHsxs);
            rcj.HsXxj = hsj * (dwHsxs == 0 ? 1 : dwHsxs);
            rcj.Jgly = jgly;
            return rcj;
        }

        /// <summary>Edits of a unit project's rcj summary.</summary>
        public RcjHzEditHelper RcjHzEdit { get; } = new RcjHzEditHelper();

        /// <summary>Edits of the project's rcj.</summary>
        public RcjHzEditHelper XmRcjEdit { get; } = new RcjHzEditHelper();
    }

    /// <summary>The arguments of a grid's cell-edit-ended event.</summary>
    public class EditEndedArgs
    {
        public GcFunctionsRef GcFunc { get; set; }
        public string PropertyName { get; set; }
        public object[] CurrentItem { get; set; }

        public bool GetCurrentItem(out object[] row)
        {
            row = CurrentItem;
            return row != null;
        }
    }

    /// <summary>The function set of the node a grid edits, with the project's.</summary>
    public class GcFunctionsRef : GcFunctions.GcFunctions_STD
    {
        public GcFunctionsRef(ZaoJia_GcBase gc) : base(gc) { }

        public ProjectFunctions Project { get; } = new ProjectFunctions();

        public class ProjectFunctions
        {
            /// <summary>The labour price (人工信息价) adjustment of an rcj: the host's rule, no labour rules here.</summary>
            public void YgzXxjCalTz(ZaoJia_Rcj rcj) { }
        }
    }
}

namespace Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.Rcj.RcjEditEndHelper
{
    public class RcjHzEditHelper
    {
        /// <summary>A calculation is under way (edits are not echoed to the view).</summary>
        public bool IsCalculating { get; set; }

        /// <summary>The project rcj an indicator or difference material stands for (same code, name, spec, unit).</summary>
        public bool TrySearchRcj(ZaoJia_GcBase gc, ZaoJia_Zbcl zbcl, ref ZaoJia_Rcj rcj)
        {
            rcj = System.Linq.Enumerable.FirstOrDefault(gc.GetXmRcjList(), o => o.Bh == zbcl.Bh && o.Mc == zbcl.Mc && o.Gg == zbcl.Gg && o.Dw == zbcl.Dw);
            return rcj != null;
        }

        /// <summary>Applies one edit to each rcj in one undo step; the sub-group callback may hang further work on the edit.</summary>
        public void DoingRcjCommonEdits(object gc, List<ZaoJia_Rcj> rcjs, Action<ZaoJia_Rcj> editAction, bool isOthLd, string description,
            Action<object, IRcjAndZbclEdit, object> subGroupCallback = null, object subGruopCallBackState = null)
        {
            var edit = new RcjEditRefreshZbclDecorator();
            subGroupCallback?.Invoke(gc, edit, subGruopCallBackState);
            using (new UndoBatch(gc, description))
            {
                foreach (ZaoJia_Rcj rcj in rcjs)
                {
                    editAction(rcj);
                    edit.OnEdited(rcj);
                }
            }
        }

        private class RcjEditRefreshZbclDecorator : AbsRcjEditRefreshZbclDecorator { }
    }
}

namespace Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.Rcj.RcjAndZbclEdit.Base
{
    public interface IRcjAndZbclEdit { }

    public interface IRcjAndZbclEdit<T> : IRcjAndZbclEdit
    {
        event Action<T> EditAction;
    }
}

namespace Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.Rcj.RcjAndZbclEdit.Decorator
{
    /// <summary>An rcj edit that also refreshes the 指标材料; EditAction runs after each rcj is edited.</summary>
    public abstract class AbsRcjEditRefreshZbclDecorator : IRcjAndZbclEdit<ZaoJia_Rcj>
    {
        public event Action<ZaoJia_Rcj> EditAction;

        public void OnEdited(ZaoJia_Rcj rcj) => EditAction?.Invoke(rcj);
    }
}
