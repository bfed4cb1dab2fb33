using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.ReplaceHt
{
    /// <summary>Replaces other items and summary rows of a unit by the contract's (替换合同).</summary>
    public interface IReplaceHt
    {
        void ReplaceQtxm(ZaoJia_GcBase htGc, ZaoJia_GcBase currentGc, ZaoJia_GC_Qtxm qtxmFrom, ZaoJia_GC_Qtxm qtxmTo);
        void ReplaceZlje(ZaoJia_GcBase htGc, ZaoJia_GcBase currentGc);
        void ReplaceZygczgj(ZaoJia_GcBase htGc, ZaoJia_GcBase currentGc);
        void ReplaceJrg(ZaoJia_GcBase htGc, ZaoJia_GcBase currentGc);
        void ReplaceZcbfwf(ZaoJia_GcBase htGc, ZaoJia_GcBase currentGc);
        void ReplaceSpxcqz(ZaoJia_GcBase htGc, ZaoJia_GcBase currentGc);
        void ReplaceZjCs(ZaoJia_GcBase htGc, ZaoJia_GcBase currentGc, ZaoJia_GC_Zhys csxmFrom, ZaoJia_GC_Zhys csxmTo);
        void ReplaceDwhz(ZaoJia_GcBase htGc, ZaoJia_GcBase currentGc, ZaoJia_GC_Dwhz dwhzFrom, ZaoJia_GC_Dwhz dwhzTo);
    }

    /// <summary>Replaces a bill item or a quota of a unit by the contract's.</summary>
    public interface IReplaceHtQdDe
    {
        void ReplaceQd(ZaoJia_GcBase htGc, ZaoJia_GC_Zhys htQd, ZaoJia_GcBase currentGc, ZaoJia_GC_Zhys currentQd, bool isOnlyReplaceZj);
        void ReplaceDe(ZaoJia_GcBase htGc, ZaoJia_GC_Zhys htDe, ZaoJia_GcBase currentGc, ZaoJia_GC_Zhys currentDe);
        void ReplaceDeForSameGc(ZaoJia_GcBase currentGc, ZaoJia_GC_Zhys fromData, ZaoJia_GC_Zhys toData);
    }
}

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces
{
    /// <summary>The module's project-state service (a settlement or audit node's editing rules).</summary>
    public interface IJsshGc
    {
    }

    /// <summary>The module's budget-sheet editing service for settlement and audit.</summary>
    public interface IJsshYss
    {
        bool CanEditSl_De(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys);
        void EditFl(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys, object oldValue, object newValue);
        void EditFlForView(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys, object oldValue, object newValue);
        void EditJsSl(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys, string propNameValue, object oldValue, object newValue, System.Collections.Generic.Dictionary<string, object> args = null, int fq = -1);
        void EditJsjc(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys, object oldValue, object newValue);
        int GetZjcsMb(ZaoJia_GcBase curGc, System.Collections.Generic.IList<ZaoJia_GC_Zhys> lstZjcs, bool IsAppend);
        void SetIsSpecialField(ZaoJia_GcBase curGc, ZaoJia_GC_Zhys selZhys);
        void SetYsField_ForPaste(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys);
    }
}

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces
{
    /// <summary>The budget-audit module's project-state service.</summary>
    public interface IYsshGc
    {
    }

    /// <summary>The budget-audit module's budget-sheet editing service.</summary>
    public interface IYsshYss
    {
    }
}
