// Stand-in for the host platform's budget-sheet service (Alvorio.ZaoJia.NetCore.Bizlogic.Service.Yss.YssService) and the
// interfaces it serves (IYss, IYsExtension): the budget behaviour that the module's settlement/audit sheet service builds on.
// Plain: a budget row may be edited unless it is blank; a code edit takes the typed code; measure templates are the host's.
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface.Yss
{
    /// <summary>The budget-sheet service of a project kind.</summary>
    public interface IYss
    {
        bool CanEditFl(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys);
        bool CanEditForEndEdit(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, string boundPropName, object oldValue);
        Task<string> ChuliDeBh(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, string boundPropName);
    }
}

namespace Alvorio.ZaoJia.NetCore.StandardFunctions.Container
{
    /// <summary>The budget sheet's extension points a module serves.</summary>
    public interface IYsExtension
    {
    }
}

namespace Alvorio.ZaoJia.NetCore.Bizlogic.Service.Yss
{
    public class YssService : InterfaceAndModel.Interface.ModuleInterface.Yss.IYss
    {
        /// <summary>The budget rules of an edit: a blank row takes no rate, no value; a code edit takes the code typed.</summary>
        public bool CanEditFl(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys) => zhys != null && !zhys.IsBlank;
        public bool CanEditForEndEdit(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, string boundPropName, object oldValue) => zhys != null && !zhys.IsBlank;
        public Task<string> ChuliDeBh(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, string boundPropName) => Task.FromResult<string>(null);

        /// <summary>An edit of a quantity column that the module handles itself (true) or leaves to the budget sheet (false).</summary>
        public virtual bool IsDealEditGcl(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, ref string boundPropName, ref object newValue, bool isEditQ, object oldValue = null) => false;

        /// <summary>A column may be edited on a row of its kind: not on a blank row.</summary>
        protected virtual bool CanEditFromLb(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, string boundPropName) => !zhys.IsBlank;

        /// <summary>The measure-item template (措施模板) of the host: none installed here, nothing added.</summary>
        public int GetZjcsMb(ZaoJia_GcBase curGc, IList<ZaoJia_GC_Zhys> lstZjcs, bool isAppend) => 0;
    }
}
