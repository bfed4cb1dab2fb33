/*
 * Two contracts over the rcj of a unit project. IJsshRcj gives default keyed data (Js, Ss, Sh),
 * copies keyed data and backups from one rcj to another, and compares rcj and their periods.
 * IJsshRcjViewHelpers applies view edits as a single value, as batches of (rcj list, old, new)
 * tuples, or as RcjEditParams lists. Several of these edit methods let the caller turn off undo
 * recording or the view refresh. It also converts prices by a coefficient.
 */
using System;
using System.Collections.Generic;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.Rcj.RcjAndZbclEdit.Base;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.EditParams;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Backup;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using MonitoredUndo;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces
{
    /// <summary>The module's rcj rules: tab filters, the unit's Js/Sh/Ss values, copies between rcj.</summary>
    public interface IJsshRcj
    {
        /// <summary>
        /// The caller may pass an existing filter, which is null by default, together with the rcj
        /// tree code.
        /// </summary>
        Func<ZaoJia_Rcj, bool> GetRcjFilterFunc(ZaoJia_GcBase gc, string rcjTreeBm, Func<ZaoJia_Rcj, bool> rcjFilterFunc = null);
        /// <summary>
        /// The next three methods share one shape and return an RcjJsCommon for the rcj, one for
        /// each of the Js, Ss and Sh keys.
        /// </summary>
        RcjJsCommon GetDefaultJsRcjCommon(ZaoJia_GcBase gc, ZaoJia_Rcj rcj);
        RcjJsCommon GetDefaultSsRcjCommon(ZaoJia_GcBase gc, ZaoJia_Rcj rcj);
        RcjJsCommon GetDefaultShRcjCommon(ZaoJia_GcBase gc, ZaoJia_Rcj rcj);
        List<string> ReadRcjTreeBm();
        void InitGcRcjTzfs(ZaoJia_GcBase gc);
        void InitRcjTreegcxx(ZaoJia_GcBase gc);
        Func<ZaoJia_Rcj, bool> GetUnRemovedRcjFunc(ZaoJia_GcBase gc);
        /// <summary>
        /// In every clone method here, cloneRcj comes before curRcj. The ByGc variants add the
        /// unit.
        /// </summary>
        void CloneRcjData(ZaoJia_Rcj cloneRcj, ZaoJia_Rcj curRcj);
        void CloneRcjDataByGc(ZaoJia_GcBase gc, ZaoJia_Rcj cloneRcj, ZaoJia_Rcj curRcj);
        void AfterEditInsertRcj(ZaoJia_GcBase gc, ZaoJia_Rcj rcj);
        /// <summary>
        /// This overload works on the keyed data objects directly and takes an IXmRcjExpand
        /// alongside them.
        /// </summary>
        void CloneRcjDataCommon(XmRcjJsCommon cloneRcjDic, XmRcjJsCommon curRcjDic, IXmRcjExpand expand);
        void CloneRcjBackUp(JsshRcjBackup cloneRcjDic, JsshRcjBackup curRcjDic, IXmRcjExpand expand);
        /// <summary>
        /// The string key chooses which keyed data of the two rcj is involved.
        /// </summary>
        void CloneRcjDataByGcCommon(ZaoJia_GcBase gc, ZaoJia_Rcj cloneRcj, XmRcjJsCommon cloneRcjDic, ZaoJia_Rcj curRcj, XmRcjJsCommon curRcjDic, string key);
        void CloneRcjBackUpDataByGc(ZaoJia_GcBase gc, ZaoJia_Rcj cloneRcj, ZaoJia_Rcj curRcj);
        /// <summary>
        /// Zero quantity is checked against a gid string, with no unit passed.
        /// </summary>
        bool IsZeroSl(ZaoJia_Rcj rcj, string gid);
        /// <summary>
        /// Compares two rcj of one unit under a byte mode.
        /// </summary>
        bool RcjJsDataEqual(ZaoJia_GcBase gc, ZaoJia_Rcj currcj, ZaoJia_Rcj otherrcj, byte mode);
        /// <summary>
        /// This and the next method compare the Sh side of a unit with its Ss side, by period count
        /// and by adjusted periods.
        /// </summary>
        bool IsShFqNumEqualSsFqNum(ZaoJia_GcBase gc);
        bool IsShTcFqEqualSsTcFq(ZaoJia_GcBase gc);
        void SetRcjZjProname(ZaoJia_GcBase gc, string proName);
    }

    /// <summary>The module's rcj edits: settlement prices by field and period, adjust modes, supply, fees, 调差.</summary>
    public interface IJsshRcjViewHelpers
    {
        RcjViewCommonFunctions RcjViewCommon { get; }
        bool SetRcjTzfs(ZaoJia_GcBase gc, string rcjtreeBm, string tzfs);
        /// <summary>
        /// Takes one nullable byte each for rg, cl and jx, and returns a list of rcj.
        /// </summary>
        IList<ZaoJia_Rcj> SetRcjQf(ZaoJia_GcBase curGc, List<ZaoJia_Rcj> listRcj, byte? rgQf, byte? clQf, byte? jxQf);
        void SetRcjFxfdfw(ZaoJia_GcBase curGc, List<ZaoJia_Rcj> listRcj, string fxfdfw);
        /// <summary>
        /// qs gives the period count as an int.
        /// </summary>
        void SetRcjFq(ZaoJia_GcBase gc, List<ZaoJia_Rcj> lstRcj, int qs);
        void SetRcjFqTc(ZaoJia_GcBase gc, string rcjTreeBm, bool isFq, string fqData);
        void CancelTc(ZaoJia_GcBase gc, List<ZaoJia_Rcj> listRcj);
        void JsshRcjJsEdit(ZaoJia_GcBase gc, ZaoJia_Rcj rcj, string qs, string proName, object oldValue, object newValue, string description);
        /// <summary>
        /// Each tuple is an rcj list with its old and new value. Undo recording is on unless
        /// isUndoRedo is false.
        /// </summary>
        void JsshRcjJsPlEdit(ZaoJia_GcBase gc, List<Tuple<List<ZaoJia_Rcj>, object, object>> lstRcj, string qs, string proName, string description, bool isRefresh = false, bool isUndoRedo = true);
        void JsshRcjJsPlEditWithEditAction(ZaoJia_GcBase gc, List<Tuple<List<ZaoJia_Rcj>, object, object>> lstRcj, string qs, string proName, string description, bool isRefresh = false, bool isUndoRedo = true);
        /// <summary>
        /// This variant skips the view refresh and accepts an optional editAction.
        /// </summary>
        void JsshRcjJsPlEditWithOutRefreshViewData(ZaoJia_GcBase gc, List<Tuple<List<ZaoJia_Rcj>, object, object>> lstRcj, string qs, string proName, string description, bool isRefresh = false, Action<object> editAction = null, bool isUndoRedo = true);
        void JsshRcjJsCommonEdit(ZaoJia_GcBase gc, List<RcjEditParams> lstRcjEditParams, string description, string singleProName = "", bool isUndoRedo = true);
        void JsshRcjJsCommonEditWithOutRefreshViewData(ZaoJia_GcBase gc, List<RcjEditParams> lstRcjEditParams, string description, string singleProName = "", bool isUndoRedo = true);
        List<RcjJsCommon> GetEditRcjCommon(ZaoJia_GcBase gc, ZaoJia_Rcj rcj, int mode = 0);
        bool IsEqualRcj(ZaoJia_GcBase gc, ZaoJia_Rcj cloneRcj, ZaoJia_Rcj rcj, bool isMatchHsXxj);
        void CalRcj(ZaoJia_GcBase gc, RcjJsCommon rcjJsCommon);
        void EditDezcRcj(EditEndedArgs args);
        void TrimRcjEditModel(ZaoJia_GcBase obj, IRcjAndZbclEdit<ZaoJia_Rcj> editmodel, string propname, object newvalue);
        void TrimRcjEditModel(ZaoJia_Project obj, IRcjAndZbclEdit<ZaoJia_Rcj> editmodel, string propname, object newvalue);
        void DoingEditsUndoRedoCallBack(IEnumerable<IChange> changes, ISupportsUndo root);
        /// <summary>
        /// These two methods are mirrors. This one derives csj from hsj, the next derives hsj from
        /// csj, both under jsfs, csfs, the precision preJe and the coefficient tzxs. Each returns a
        /// bool with the value in its out parameter.
        /// </summary>
        bool YgzTzCalCsj(string jsfs, string csfs, int preJe, decimal hsj, decimal tzxs, out decimal csj);
        bool YgzCalTzHsj(string jsfs, string csfs, int preJe, decimal csj, decimal tzxs, out decimal hsj);
        /// <summary>
        /// The generic obj supplies the context in which the rcj's value is rounded.
        /// </summary>
        decimal RoundRcjXxj<T>(T obj, ZaoJia_Rcj rcj, decimal value);
        bool IsJqjProperty(string property);
    }
}
