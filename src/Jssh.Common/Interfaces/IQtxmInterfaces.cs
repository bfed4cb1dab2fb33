using System;
using System.Collections.Generic;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces
{
    /// <summary>The other-items (其他项目) grid of a settlement or audit unit: which columns a row lets edit, an edit's check and its end, a template.</summary>
    public interface IJsshQtxm
    {
        void CanEdit_Qtxm(string gcGuid, ZaoJia_GC_Qtxm selQtxm, out string[] arrYsBoundName, out string[] arrJsshBoundName);
        string JudgeMB_CellEditEnded_Qtxm(string gcGuid, params object[] args);
        string CellEditEnded_Qtxm(string gcGuid, params object[] args);
        int ApplyQtxmFromOther(string gcGuid, IList<ZaoJia_GC_Qtxm> lstItems, short qfid);
        Models.JsCommon.QtxmJsCommon GetQtxmCommon(string gcGuid, ZaoJia_GC_Qtxm qtxm);
    }

    /// <summary>The provisional-sum (暂列金额) grid.</summary>
    public interface IJsshZlje
    {
        void CanEdit_Zlje(string gcGuid, ZaoJia_GC_Zlje selZlje, out string[] arrYsBoundName, out string[] arrJsshBoundName);
        string JudgeMB_CellEditEnded_Zlje(string gcGuid, params object[] args);
        string CellEditEnded_Zlje(string gcGuid, params object[] args);
        int ApplyZljeFromOther(string gcGuid, IList<ZaoJia_GC_Zlje> lstItems, short qfid);
    }

    /// <summary>The specialist provisional-estimate (专业工程暂估价) grid.</summary>
    public interface IJsshZygczgj
    {
        void CanEdit_Zygczg(string gcGuid, ZaoJia_GC_Zygczg selZygczg, out string[] arrYsBoundName, out string[] arrJsshBoundName);
        string JudgeMB_CellEditEnded_Zygczgj(string gcGuid, params object[] args);
        string CellEditEnded_Zygczgj(string gcGuid, params object[] args);
        int ApplyZygczgjFromOther(string gcGuid, IList<ZaoJia_GC_Zygczg> lstItems, short qfid);
    }

    /// <summary>The day-work (计日工) grid, and its rows made from picked rcj.</summary>
    public interface IJsshJrg
    {
        void CanEdit_Jrg(string gcGuid, ZaoJia_GC_Jrg selJrg, out string[] arrYsBoundName, out string[] arrJsshBoundName);
        string CellEditEnded_Jrg(string gcGuid, params object[] args);
        int InsertRcjToJrg(string gcGuid, int selectedJrgId, List<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>> rcjmx);
        object ReplaceRcjToJrg(string gcGuid, int selectedJrgId, List<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>> rcjmx);
        int ApplyJrgFromOther(string gcGuid, IList<ZaoJia_GC_Jrg> lstItems, short qfid, string YgzJsfs_wgc);
        Models.JsCommon.JrgJsCommon GetJrgCommon(string gcGuid, ZaoJia_GC_Jrg jrg);
    }

    /// <summary>The general-contractor service fee (总承包服务费) grid.</summary>
    public interface IJsshZcbfwf
    {
        void CanEdit_Zcbfwf(string gcGuid, ZaoJia_GC_Zcbfwf selZcbfwf, out string[] arrYsBoundName, out string[] arrJsshBoundName);
        string JudgeMB_CellEditEnded_Zcbfwf(string gcGuid, params object[] args);
        string CellEditEnded_Zcbfwf(string gcGuid, params object[] args);
        int ApplyZcbfwfFromOther(string gcGuid, IList<ZaoJia_GC_Zcbfwf> lstItems, short qfid);
        Models.JsCommon.ZcbfwfJsCommon GetZcbfwfCommon(string gcGuid, ZaoJia_GC_Zcbfwf zcbfwf);
    }

    /// <summary>The claims and site-visa (索赔与现场签证) grid.</summary>
    public interface IJsshSpxcqz
    {
        void CanEdit_Spxcqz(string gcGuid, ZaoJia_GC_Spxcqz selSpxcqz, out string[] arrYsBoundName, out string[] arrJsshBoundName);
        string CellEditEnded_Spxcqz(string gcGuid, params object[] args);
        int ApplySpxcqzFromOther(string gcGuid, IList<ZaoJia_GC_Spxcqz> lstItems, short qfid);
    }

    /// <summary>The unit summary (单位汇总) grid: cell edits, audit deletes, templates, the price-adjustment rows.</summary>
    public interface IJsshGchz
    {
        string JudgeCanEditEnd_Jsgs(ZaoJia_GcBase gc, ZaoJia_GC_Dwhz selDwhz, string propNameValue, object oldValue, object newValue);
        void CellEditEnding(ZaoJia_GcBase gc, ZaoJia_GC_Dwhz selDwhz, string propNameValue, object oldValue, object newValue, List<object> lstParams = null);
        void DeleteDwhz_Sh(ZaoJia_GcBase gc, List<int> lstId);
        void ApplyDwhz(ZaoJia_GcBase gc, IList<ZaoJia_GC_Dwhz> gchz, short qfid);
        void DealJcDwhz(ZaoJia_GcBase gc, bool isCytc);
    }

    /// <summary>The quota-composition (定额组成) grid of a settlement or audit unit.</summary>
    public interface IJsshFz
    {
        void EditDezcJsSl(ZaoJia_GcBase curGc, decimal Sl, ZaoJia_GC_Dezc zaoJia_GC_Dezc, ZaoJia_Rcj rcj, object oldjssl, object newcellvalue);
        void EditDezcSdSl(ZaoJia_GcBase curGc, decimal Sl, ZaoJia_GC_Dezc zaoJia_GC_Dezc, ZaoJia_Rcj rcj, object oldSdSl, object newcellvalue);
        void EditDezcSlJss(ZaoJia_GcBase curGc, decimal Sl, ZaoJia_GC_Dezc zaoJia_GC_Dezc, object OldCellValue);
        void EditDezcSdSlJss(ZaoJia_GcBase curGc, decimal Sl, ZaoJia_GC_Dezc zaoJia_GC_Dezc, object OldCellValue);
    }

    /// <summary>The module's common grid settings (the columns a node shows and lets edit).</summary>
    public interface IJsshCommon
    {
    }
}
