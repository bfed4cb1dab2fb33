/*
 * Keeps the summary rows (ZaoJia_GC_Dwhz) of a gc consistent when they are added, deleted, edited,
 * applied from a template or undone. Most reads and writes go through GetDwhzValue and
 * SetDwhzValue. When gc.IsJs() is true these target the "Js" entry of DwhzJsExpand; otherwise they
 * target the "Sh" entry of DwhzShExpand. A cell edit is checked by JudgeCanEditEnd_Jsgs, which
 * puts the old value back when it rejects the edit. CellEditEnding then writes the edit, copies it
 * to rows with the same Xmlb, FyBh and Qfid, and rewrites the Jsgs, Jsyj and Jsxh of rows that
 * depend on it. Each change is recorded through GlobalData.ChangeFactory.OnChanging inside an
 * UndoBatch, and the work ends with _dwhzView.CalAll.
 */
#nullable disable warnings
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.CommonAPI;
using Alvorio.ZaoJia.NetCore.ControlFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.DwgcDataShToSs;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsExpand;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand.Options;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh.Match;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.JsToSh;
using MonitoredUndo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gchz;
/// <summary>
/// Stores no row data itself. It keeps only cached helper instances and the two property-path
/// prefixes, and every operation works on lists taken from the gc it is given.
/// </summary>
public class JsshGchz : IJsshGchz, IMethodCallbackRefresh
{
    #region Field
    /// <summary>
    /// Backing fields for the lazy helper properties below. Each one is filled on first access
    /// through ??= and then reused for the life of this instance.
    /// </summary>
    private CommonHelpers _helpers;
    private DwgcDataShToSsHelpers _shToSsHelpers;
    private CommonDataJsToSh _jsToShHelpers;
    private JsToShProject _JsToShProjectHelper;
    private IFzExpandFunctions _FzExApi;
    private DwgcDataYsToShHelpers _ysToShHelpers;
    #endregion

    #region Property
    /// <summary>
    /// Unlike the properties that follow, _comFunc and _dwhzView call GetInstance on every access
    /// and cache nothing here.
    /// </summary>
    public CommonFunctions_STD _comFunc => CommonFunctions_STD.GetInstance();
    public DwhzView _dwhzView => DwhzView.GetInstance();

    protected CommonHelpers Helpers =>
        _helpers ??= SingletonHelper.GetSingle<CommonHelpers>();

    protected DwgcDataShToSsHelpers ShToSsHelpers =>
        _shToSsHelpers ??= SingletonHelper.GetSingle<DwgcDataShToSsHelpers>();

    /// <summary>
    /// Xmlb code that CellEditEnding, JudgeCanEditEnd_Jsgs and UpdateXmlbByFyBh compare rows
    /// against. It is virtual, so a subclass can supply a different code.
    /// </summary>
    protected virtual string GetJrhjXmlb()
    {
        return "7";
    }

    /// <summary>
    /// Passes a null gc to the helper, whereas SetAddOrInsert passes the real gc when it asks for
    /// the same kind of code.
    /// </summary>
    protected virtual string GetBJrhjXmlb()
    {
        return Helpers.GetDwhzXmlbBjrgczj(null);
    }
    private CommonDataJsToSh JsToShHelpers =>
        _jsToShHelpers ??= SingletonHelper.GetSingle<CommonDataJsToSh>();

    private JsToShProject JsToShProjectHelper =>
        _JsToShProjectHelper ??= SingletonHelper.GetSingle<JsToShProject>();
    /// <summary>
    /// Resolved once through FzExpandFunctions.GetInstance rather than SingletonHelper, and then
    /// cached in _FzExApi.
    /// </summary>
    public IFzExpandFunctions FzExApi =>
    _FzExApi ??= FzExpandFunctions.GetInstance();
    /// <summary>
    /// Not cached; each access calls DwhzFunctions.GetInstance again.
    /// </summary>
    public IDwhzFunctions _dwhzApi => DwhzFunctions.GetInstance();
    protected DwgcDataYsToShHelpers YsToShHelpers =>
        _ysToShHelpers ??= SingletonHelper.GetSingle<DwgcDataYsToShHelpers>();
    #endregion

    /// <summary>
    /// 添加汇总行
    /// </summary>
    public virtual void AddDwhz(ZaoJia_GcBase gc, ZaoJia_GC_Dwhz selDwhz, int newDwhzIndex)
    {
        var lst = gc.GcData(EpDataType.Gchz) as ListEx<ZaoJia_GC_Dwhz>;
        // The new row must already be in the Gchz list at newDwhzIndex before this call, because
        // it is fetched from there rather than created.
        var newDwhz = lst[newDwhzIndex];
        SetAddOrInsert(gc,selDwhz, newDwhz);
    }
    /// <summary>
    /// Gives a new row the flags of the selected row only when the selected row is an IsTc row in
    /// the gc's current mode. In that case the new row gets DataType 8, the helper's Xmlb and IsTc
    /// true. When the selected row is not IsTc, the new row is left untouched.
    /// </summary>
    public virtual void SetAddOrInsert(ZaoJia_GcBase gc,ZaoJia_GC_Dwhz selDwhz, ZaoJia_GC_Dwhz newDwhz)
    {
        if (gc.IsJs())
        {
            if (selDwhz.GetJsCommon().IsTc)
            {
                var newJsOper = newDwhz.ExpandModel.Get<DwhzJsExpand>();
                newJsOper.DataType = 8;
                newDwhz.Xmlb = Helpers.GetDwhzXmlbBjrgczj(gc);
                newJsOper.DataDictionary["Js"].IsTc = true;
            }
        }
        else if (selDwhz.GetShCommon().IsTc)
        {
            var newShOper = newDwhz.ExpandModel.Get<DwhzShExpand>();
            newShOper.DataType = 8;
            newDwhz.Xmlb = Helpers.GetDwhzXmlbBjrgczj(gc);
            newShOper.DataDictionary["Sh"].IsTc = true;
            // The Ss common part may be absent, so it is marked IsEmptyData only when it exists.
            var ss = newDwhz.GetSsCommon();
            if (ss != null)
            {
                ss.IsEmptyData = true;
            }
        }
    }

    /// <summary>
    /// Works out EditFlag on the "Sh" entry by comparing its Hj with the "Ss" entry's Hj. For
    /// example, Sh 0 and Ss 100 gives 2; Sh 50 and Ss 0 gives 1; Sh 50 and Ss 60 gives 3; any equal
    /// pair, including both 0, gives 0.
    /// </summary>
    public void SetEditFlag(ZaoJia_GC_Dwhz selDwhz)
    {
        var newShOper = selDwhz.ExpandModel.Get<DwhzShExpand>();
        var shData = newShOper.DataDictionary["Sh"];
        var ssData = newShOper.DataDictionary["Ss"];
        if (shData.Hj != ssData.Hj)
        {
            if (shData.Hj == 0)
            {
                //增加
                shData.EditFlag = 2;
            }
            else if (ssData.Hj == 0)
            {
                //删除
                shData.EditFlag = 1;
            }
            else
            {
                //修改   
                shData.EditFlag = 3;
            }
        }
        else
        {
            //无编辑
            shData.EditFlag = 0;
        }

    }

    /// <summary>
    /// Currently only refreshes EditFlag and computes nothing else.
    /// </summary>
    public void CalSh(ZaoJia_GC_Dwhz selDwhz)
    {
        SetEditFlag(selDwhz);

    }

    /// <summary>
    /// 删除计算项
    /// </summary>
    [MethodCallbackRefresh]
    [AutoTestMethod]
    public virtual void DeleteDwhz_Sh(ZaoJia_GcBase gc, List<int> lstId)
    {
        var dwhzs = _dwhzView.LstDwhz(gc);
        // Rows are chosen by Id, so Ids that are not in the list are ignored and duplicate Ids add
        // nothing.
        var selDwhzList = dwhzs.Where(o => lstId.Contains(o.Id)).ToList();
        if (selDwhzList == null || !selDwhzList.Any()) { return; }

        // Returns before opening an undo batch when every selected row already has an empty Sh
        // Jsgs and IsHasNoSsData() false, since the clearing branch below would have nothing to
        // clear.
        var isAllZeroType = selDwhzList.All(s => (string.IsNullOrEmpty(s.GetShCommon().Jsgs) && s.IsHasNoSsData() == false));
        if (isAllZeroType) return;

        // All clears, deletions and reference rewrites below form one undo step. Undoing or
        // redoing it runs EditDwhz_UndoRedoCallBack.
        using (new UndoBatch(gc, "删除工程汇总", EditDwhz_UndoRedoCallBack, EnumUndoRedoView.Gchz))
        {
            using (PropertyInjectHelpers.UsingPropertyInjectConfig(gc, gc.GetPropertyConfig()))
            {
                var _dwhzFunApi = DwhzFunctions_STD.GetInstance(gc.GcGuid);
                foreach (ZaoJia_GC_Dwhz dwhz in selDwhzList)
                {
                    // Rows for which IsHasNoSsData() is false are kept but emptied: their Sh Jsgs
                    // is cleared and every other row's reference to their FyBh becomes "0". Rows
                    // for which it is true are deleted outright.
                    if (!dwhz.IsHasNoSsData())
                    {
                        var jsgs = dwhz.GetShCommon().Jsgs;
                        dwhz.GetShCommon().Jsgs = "";
                        // Runs after this row's own Jsgs is cleared, so the same rule is applied
                        // to its descendants as well.
                        DeleteChild(gc, dwhz, dwhzs);
                        foreach (var item in dwhzs)
                        {
                            // Any row whose Jsgs property uses this row's FyBh as a variable has
                            // that variable replaced by "0", so the formula still evaluates after
                            // the row is emptied.
                            if (FzExApi.ContainBl(item.Jsgs, dwhz.FyBh))
                            {
                                _dwhzFunApi.ReplaceJsgs(dwhzs, item, dwhz.FyBh, "0");
                            }
                        }
                        // Records the old Jsgs against the Sh-prefixed path, which lets undo
                        // restore it and lets the callback see a Jsgs change.
                        GlobalData.ChangeFactory.OnChanging(gc, dwhz, StrShCommon + "Jsgs", jsgs, dwhz.GetShCommon().Jsgs);
                    }
                    else
                    {
                        _dwhzView.DeleteDwhzRow(gc, dwhz);
                    }
                }
            }
            // Recalculation runs once, after every selected row is handled but still inside the
            // batch.
            _dwhzView.CalAll(gc);
        }
    }

    /// <summary>
    /// Applies the DeleteDwhz_Sh rule to each row returned by _comFunc.GetAllDescendants. Rows with
    /// Ss data are emptied and references to them are zeroed. Rows without it are removed straight
    /// from dwhzs rather than through _dwhzView.DeleteDwhzRow.
    /// </summary>
    public void DeleteChild(ZaoJia_GcBase gc, ZaoJia_GC_Dwhz dwhz, ListEx<ZaoJia_GC_Dwhz> dwhzs)
    {
        var children = _comFunc.GetAllDescendants(dwhz, dwhzs);
        var _dwhzFunApi = DwhzFunctions_STD.GetInstance(gc.GcGuid);
        if (children.Count > 0)
            children.ForEach(o =>
            {
                if (!o.IsHasNoSsData())
                {
                    var jsgs = o.GetShCommon().Jsgs;
                    o.GetShCommon().Jsgs = "";
                    foreach (var item in dwhzs)
                    {
                        if (FzExApi.ContainBl(item.Jsgs, o.FyBh))
                        {
                            _dwhzFunApi.ReplaceJsgs(dwhzs, item, o.FyBh, "0");
                        }
                    }
                    GlobalData.ChangeFactory.OnChanging(gc, o, StrShCommon + "Jsgs", jsgs, o.GetShCommon().Jsgs);
                }
                else
                {
                    dwhzs.Remove(o);
                }

            });
    }

    /// <summary>
    /// 应用计算项
    /// </summary>
    [MethodCallbackRefresh]
    [AutoTestMethod]
    public virtual void ApplyDwhz(ZaoJia_GcBase gc, IList<ZaoJia_GC_Dwhz> gchz, short qfid)
    {
        // 获取当前项目计算基础
        var jcjs = gc?.GetJjff();
        // Returns at once when gc is null (gc?. gives null) or when it has no Jjff value.
        if (string.IsNullOrEmpty(jcjs)) return;

        var oldLstDwhz = _dwhzView.LstDwhz(gc);
        // In Js mode the whole apply is handed to _dwhzView.ApplyDwhz under the property-inject
        // scope. No undo batch or matching is done here.
        if (gc.IsJs())
        {
            using (PropertyInjectHelpers.UsingPropertyInjectConfig(gc, gc.GetPropertyConfig()))
                _dwhzView.ApplyDwhz(gc.GcGuid, gchz, qfid);

            return;
        }

        // Only rows in the target Qfid are candidates for matching, and of those only rows for
        // which IsHasNoSsData() is false are passed to the matcher as existing data.
        var lstDwhzSingle = oldLstDwhz.Where(o => o.Qfid == qfid).ToList();
        var delData = new List<ZaoJia_GC_Dwhz>();
        //找出有关于审核的项
        foreach (var item in lstDwhzSingle)
        {
            var shData = item.GetShCommon();
            //去除没有审核数据的项
            if (!item.IsHasNoSsData())
                delData.Add(item);
        }

        //引入数据
        var copyData = new List<ZaoJia_GC_Dwhz>();
        foreach (var item in gchz)
        {
            // Template rows are deep-copied so the caller's gchz list is never changed. Each copy
            // is converted with ShOnly before matching.
            var newData = EntityHelper.DeepCopyObj(item);
            YsToShHelpers.SetData(gc, newData, JsDataToShOptions.ShOnly);
            copyData.Add(newData);
        }

        // The snapshot taken with SaveInStack before any change and SaveCurState at the end frame
        // this apply. Both sit inside the batch so they undo as one step.
        using (new UndoBatch(gc, "应用工程汇总模板",gc.ProjectGcGuid, gc.GcGuid, EditDwhz_UndoRedoCallBack, EnumUndoRedoView.Gchz))
        {
            var undoHelper = new UndoHelpers(gc);
            if (oldLstDwhz.Count != 0)
            {
                undoHelper.SaveInStack(oldLstDwhz[0]);
            }
            // Matches the kept rows against the copies before any renumbering, so the numbering
            // below sees the matched result.
            new DbShDwhzMatchHelper(gc, delData, copyData).BeginMatch();
            // Renumbers Xh from the start of the copies. The last argument tells the renumbering
            // whether any copy uses "一" as its Xh.
            _dwhzApi.RefreshXh_Dwhz(0, copyData, copyData.Any(o => "一".Equals(o.Xh)));
            _dwhzApi.UpdateJsgsRowNum(0, copyData);
            // True only when the gc is Dejj and its DejjMode is "1". This value decides how the
            // multi-fee test below is read.
            var isFcbFsOne = gc.IsDejj() && gc.DejjMode() == "1";
            var cFyBl = gc.GcData(EpDataType.Cfybl) as DictionaryEx<int, ListEx<ZaoJia_GC_JjcxMx>>;
            var jjcx = gc.GcData(EpDataType.Jjcx) as ListEx<ZaoJia_GC_Jjcx>;
            var qfy = gc.GetQfyMark();
            
            var fcbfs = gc.DejjMode();
            foreach (var item in copyData)
            {
                var sh = item.GetShCommon();
                // Copies whose EditFlag is 2 have Fl, Hj, Jsgs and Jsyj reset, so they carry no
                // values forward.
                if(sh.EditFlag==2)
                {
                    // 置空状态不应有结算和审核数据
                    sh.Fl = 0;
                    sh.Hj = 0;
                    sh.Jsgs = "";
                    sh.Jsyj = "";
                }
                //因为计算应用全部为审核，因此取费没有对应
                gc.SetDataID(item);
                // Fl is synced to the fee rows only when the Qfy mark is not "0" or fcbfs is "1".
                if (qfy != "0" ||"1".Equals(fcbfs))
                {
                    // Uses the multi-fee branch when isFcbFsOne is false and the project
                    // IsDuoQuFei, or when isFcbFsOne is true and DuoQuFeiMode is "0". For example,
                    // DejjMode "1" with DuoQuFeiMode "0" takes this branch and looks up the row's
                    // own Qfid.
                    if(!isFcbFsOne&&GlobalZaoJia.ZaoJiaData[gc.ProjectGcGuid].IsDuoQuFei ||(isFcbFsOne&&"0".Equals(gc.GetValue("DWGC", "DuoQuFeiMode"))))//多取费  
                    {
                        // Finds the fee row whose FyBh is the one _dwhzView maps from this row's
                        // Xmlb, using the gc's Jjff and fcbfs.
                        var mxSh = cFyBl[item.Qfid].FirstOrDefault(p => p.FyBh == _dwhzView.GetFyBhFromDwhz(item.Xmlb, gc.GetJjff(), fcbfs));//对应的取费
                        if(mxSh!=null)
                        {
                            var oldFl = mxSh.Fl;//审核的取费金额
                            // Copies the template Fl into the fee row, records it, and then calls
                            // TongbuJjcxMxFl so the rows under that Qfid pick it up.
                            mxSh.Fl = item.Fl;
                            GlobalData.ChangeFactory.OnChanging(gc, mxSh, "Fl", oldFl, mxSh.Fl);
                            JjcxFunctions_STD.GetInstance(gc.GcGuid).TongbuJjcxMxFl(gc, item.Qfid, false, true);
                        }
                    }
                    else//单取费  
                    {
                        // In single-fee mode the Qfid of the Jjcx row marked IsMrqf is used in
                        // place of the row's own Qfid. If no row is marked, the sync is skipped.
                        var mrqf = jjcx?.FirstOrDefault(s => s.IsMrqf);
                        if(mrqf!=null)
                        {
                            var mxSh = cFyBl[mrqf.Qfid].FirstOrDefault(p => p.FyBh == _dwhzView.GetFyBhFromDwhz(item.Xmlb, gc.GetJjff(),fcbfs));//对应的取费
                            if (mxSh != null)
                            {
                                var oldFl = mxSh.Fl;//审核的取费金额
                                mxSh.Fl = item.Fl;
                                GlobalData.ChangeFactory.OnChanging(gc, mxSh, "Fl", oldFl, mxSh.Fl);
                                JjcxFunctions_STD.GetInstance(gc.GcGuid).TongbuJjcxMxFl(gc, mrqf.Qfid, false, true);
                            }
                        }
                    }

                }
            }
            // Clears and refills the same list instance that LstDwhz returned, so anything else
            // holding that list sees the applied rows.
            oldLstDwhz.Clear();
            oldLstDwhz.AddRange(copyData);
            // Runs after the list is replaced, so the IsTc handling in DealJcDwhz works on the
            // applied rows.
            DealJcDwhz(gc, gc.GetShExpand().Cytc);
            _dwhzView.CalAll(gc);
            undoHelper.SaveCurState();
        }
    }

    /// <summary>
    /// 只有当 gc的cytc为true，才会导出审核数据
    /// </summary>
    public void DealJcDwhz(ZaoJia_GcBase gc, bool isCytc)
    {
        var data = gc.GcData(EpDataType.Gchz) as IList<ZaoJia_GC_Dwhz>;
        if (data == null) return;
        // A gc that is neither Js nor Sh passes this guard only when its Lb is 3.
        if (!gc.IsJs() && !gc.IsSh() && gc.Lb != 3) { return; }
        if (gc.IsJs())
        {
            // Removes the first Js IsTc row and every row after it, whatever their flags. For
            // example, with 10 rows and the first IsTc row at index 6, rows 6 to 9 are removed.
            var index = data.IndexOf(data.FirstOrDefault(s => s.GetJsCommon().IsTc));
            if (index != -1)
            {
                // Walks backwards so removing a row does not shift the indices still to be
                // visited.
                for (int i = data.Count - 1; i >= index; i--)
                {
                    data.Remove(data[i]);
                }
            }
            if (isCytc)
            {
                SingletonHelper.GetSingle<DwgcDataYsToJsHelpers>().DwhzAddJsshData(gc);
            }
        }
        else if (gc.IsSh())
        {
            if (!isCytc)
            {
                foreach (var item in data)
                {
                    var sh = item.GetShCommon();
                    // Only IsTc rows for which IsHasNoSsData() is false are emptied. Each one is
                    // queued with RecalcHz so its totals are computed again.
                    if (sh.IsTc && !item.IsHasNoSsData())
                    {
                        var jsgs = sh.Jsgs;
                        var fl = sh.Fl;
                        sh.Jsgs = "";
                        sh.Fl = 0;
                        GlobalData.ChangeFactory.OnChanging(gc, item, StrShCommon + "Jsgs", jsgs, sh.Jsgs);
                        GlobalData.ChangeFactory.OnChanging(gc, item, StrShCommon + "Fl", fl, sh.Fl);

                        GlobalZaoJia.AddDoneData(gc.ProjectGcGuid, gc.GcGuid, new DataEventArgs(item, (byte)MyDataState.RecalcHz));
                    }
                }
                _dwhzView.CalAll(gc);
            }
            else
            {
                //优先查找审核项目
                if (!ShToSsHelpers.TryOpenAndSearchSsGc(gc, out var src))
                {
                    DeleteTcRows_Sh(data);
                    SingletonHelper.GetSingle<DwgcDataYsToJsHelpers>().DwhzAddJsshData(gc);
                    return;
                }


                //刷新审核数据
                JsToShProjectHelper.JsGcToSh(src, JsDataToShOptions.SsOnly, false);
                var srcAllData = _dwhzView.LstDwhz(src);

                var srcTcData = GetSsTcRows(srcAllData);
                if (!src.GetShExpand().Cytc)
                {
                    for (int i = srcTcData.Count - 1; i >= 0; i--)
                    {
                        if (srcTcData[i].GetSsCommon().IsTc == true)
                            srcTcData.Remove(srcTcData[i]);
                    }
                }

                //添加结算独立项目
                var needAddItem = data.Where(o => o.GetShCommon().IsTc == false).ToList();
                DeleteTcRows_Sh(data);
                SingletonHelper.GetSingle<DwgcDataYsToJsHelpers>().DwhzAddJsshData(gc);
                foreach (var item in needAddItem)
                {
                    data.Remove(item);
                }

                //审核数据匹配
                new DbShDwhzMatchHelper(gc, srcTcData, data).BeginMatch();

                // Rows the matcher marked as Add copy their Sh IsTc flag from their Ss IsTc flag.
                data.Where(s => s.ExpandModel.Get<DwhzShExpand>().DbShState == EnumDbShState.Add).ForEach(s => s.GetShCommon().IsTc = s.GetSsCommon().IsTc);

                //添加独立行到开头
                data.InsertRange(0, needAddItem);


                // The source project opened by TryOpenAndSearchSsGc is closed once matching is
                // done.
                XmPageView.GetInstance().CloseProject(src.GetProject().GcGuid, true);

            }



        }

    }
    /// <summary>
    /// 删除审核的调差行
    /// </summary>
    protected void DeleteTcRows_Sh(IList<ZaoJia_GC_Dwhz> dwhzList)
    {
        var index = dwhzList.IndexOf(dwhzList.FirstOrDefault(s => s.GetShCommon().IsTc));
        if (index == -1) return;
        for (int i = dwhzList.Count - 1; i >= index; i--)
        {
            if (dwhzList[i].GetShCommon().IsTc)
                dwhzList.Remove(dwhzList[i]);
        }
    }

    /// <summary>
    /// Collects the rows whose Ss IsTc is true and keeps them in list order.
    /// </summary>
    protected List<ZaoJia_GC_Dwhz> GetSsTcRows(IList<ZaoJia_GC_Dwhz> dwhzList)
    {
        var list = new List<ZaoJia_GC_Dwhz>();
        foreach (var item in dwhzList)
        {
            if (item.GetSsCommon().IsTc)
            {
                list.Add(item);
            }
        }
        return list;
    }

    /// <summary>
    /// 获取 汇总的值
    /// </summary>
    public object GetDwhzValue(ZaoJia_GcBase gc, ZaoJia_GC_Dwhz selDwhz, string propNameValue)
    {

        if (gc.IsJs())
        {
            var jsCommon = selDwhz.GetJsCommon();
            switch (propNameValue)
            {

                case "Jsgs":
                    return jsCommon.Jsgs ?? "";
                case "Fl":
                    return jsCommon.Fl;
                case "Jsyj":
                    return jsCommon.Jsyj;
            }

        }
        else
        {
            var gcjssh = selDwhz.GetShCommon();



            switch (propNameValue)
            {
                case "Jsgs":
                    return gcjssh.Jsgs ?? "";

                case "Fl":
                    return gcjssh.Fl;

                case "Jsyj":
                    return gcjssh.Jsyj;

            }
        }
        return null;

    }
    /// <summary>
    /// 设置 汇总的值
    /// </summary>
    public void SetDwhzValue(ZaoJia_GcBase gc, ZaoJia_GC_Dwhz selDwhz, string propNameValue, object newValue)
    {
        if (gc.IsJs())
        {
            var jsCommon = selDwhz.ExpandModel.Get<DwhzJsExpand>().DataDictionary["Js"];
            switch (propNameValue)
            {
                case "Jsgs":
                    jsCommon.Jsgs = newValue?.ToString();
                    break;
                case "Fl":
                    // In Js mode any value Convert.ToDecimal accepts is stored, rounded to the
                    // PreFl precision.
                    jsCommon.Fl = (Convert.ToDecimal(newValue)).Round(gc.GetPrecision("PreFl"));
                    break;
                case "Jsyj":
                    jsCommon.Jsyj = newValue.ToString();
                    break;
            }
        }   
        else
        {
            var gcjssh = selDwhz.ExpandModel.Get<DwhzShExpand>().DataDictionary["Sh"];

            switch (propNameValue)
            {
                case "Jsgs":
                    gcjssh.Jsgs = newValue?.ToString();
                    break;
                case "Fl":
                    // In Sh mode only a boxed decimal replaces Fl. Any other value keeps the old
                    // Fl, but Hj is still recomputed.
                    if (newValue is decimal dec)
                    {
                        gcjssh.Fl = dec.Round(gc.GetPrecision("PreFl"));
                    }
                    // Hj is Jsjs times Fl as a percentage. For example, Jsjs 2000 and Fl 3.5 give
                    // Hj 70.
                    gcjssh.Hj = gcjssh.Jsjs * gcjssh.Fl / 100;
                    break;
                case "Jsyj":
                    gcjssh.Jsyj = newValue.ToString();
                    break;
            }  
        }
    }

    /// <summary>
    /// Returns an empty string when the edit is accepted, otherwise a message. For Jsgs it checks
    /// the value already stored on the row, not newValue, so the caller must write the edit first.
    /// Each Jsgs rejection writes oldValue back before returning.
    /// </summary>
    public string JudgeCanEditEnd_Jsgs(ZaoJia_GcBase gc, ZaoJia_GC_Dwhz selDwhz, string propNameValue, object oldValue, object newValue)
    {
        switch (propNameValue)
        {
            case "Jsgs":
                var strGs = GetDwhzValue(gc, selDwhz, "Jsgs") as string;
                // IsJsgsCircularRef returns false when it finds a cycle, which is why a false
                // result is rejected here.
                if (!IsJsgsCircularRef(gc, selDwhz, selDwhz))
                {
                    SetDwhzValue(gc, selDwhz, "Jsgs", oldValue == null ? null : oldValue.ToString());
                    return "循环引用!";
                }

                CommonFunctions.GetInstance();
                // 计算基数有空的情况 会导致 strGs = null
                SetDwhzValue(gc, selDwhz, "Jsgs", strGs ?? "");
                //包含中文及特殊字符
                if (Regex.IsMatch(strGs, _dwhzView.UnUsualChar))
                {
                    SetDwhzValue(gc, selDwhz, "Jsgs", oldValue == null ? null : oldValue.ToString());
                    return "计算基数含有特殊字符!";
                }

                // Numeric tokens that turn flag1 on include "012" (leading zero with no dot),
                // "1.2.3" (more than one dot), "5." (trailing dot) and "01.5" (leading zero with
                // the dot not at index 1). "0.5" and "10" leave it off.
                bool flag1 = false;//以0开头并且是多位整数 或以0开头并且是多位小数且不含有. 或含0.且0.后紧跟数字 或是多个小数隔开  eg:a"0ab",b"0.ab"/"0.a"  c"0.a.b" d"0.1.2" e"ab0.1"  (a 符合)
                bool flag2 = false;//0做分母
                var newstr = strGs.ToUpper();
                var Bl = GlobalData.CalcEngine.BlFromExpression(strGs);
                foreach (var item in Bl)
                {

                    if (Regex.IsMatch(item, @"^[+-]?\d*[.]?\d*$"))//正则判断是否为数据
                    {
                        if ((item.IndexOf("0") == 0 && item.Length != 1 && item.IndexOf(".") == -1)
                            || (item.IndexOf(".") != item.LastIndexOf(".")) || (item.IndexOf(".") == (item.Length - 1)) || (item.IndexOf("0") == 0 && item.IndexOf(".") != -1 && item.IndexOf(".") != 1))
                        {
                            flag1 = true;
                        }
                        // Turns on when a token is exactly "0" and the upper-cased expression
                        // contains "/0". For example, "A/0" is rejected below.
                        if (item.IndexOf("0") == 0 && newstr.IndexOf("/0") != -1 && item.Length == 1)
                        {
                            flag2 = true;
                        }
                    }
                    int Indexbl = newstr.IndexOf(item);
                    newstr = new StringBuilder(newstr).Replace(item, "@", Indexbl, item.Length).ToString();//将找到的项目变为不是括号的特殊字符
                }
                // Also turns flag1 on for an expression that starts with +, *, / or ., or one that
                // is exactly "-0".
                if (strGs.IndexOf("+") == 0 || strGs.IndexOf("*") == 0 || strGs.IndexOf("/") == 0 || strGs.IndexOf(".") == 0 || !(strGs.IndexOf("-0") != 0 || strGs.Length != 2)) { flag1 = true; }
                // && binds tighter than ||, so the test reads: contains "=", or is non-empty with
                // no variables, or flag2.
                if (strGs.IndexOf("=") != -1 || strGs.Length != 0 && Bl.Count == 0 || flag2)
                {
                    SetDwhzValue(gc, selDwhz, "Jsgs", oldValue == null ? null : oldValue.ToString());
                    return "计算基数含有不正确的计算式!";
                }

                // flag1 is reported together with failures from IsJsgsValid, under the
                // wrong-variable message rather than the wrong-formula message.
                if (!IsJsgsValid(gc, selDwhz) || flag1)
                {
                    SetDwhzValue(gc, selDwhz, "Jsgs", oldValue == null ? null : oldValue.ToString());
                    return "计算基数引用了不正确的变量!";
                }

                var err = _dwhzView.IsJsgsRight((string)newValue);
                if (err != null && !string.IsNullOrEmpty(err))
                {
                    SetDwhzValue(gc, selDwhz, "Jsgs", oldValue == null ? null : oldValue.ToString());
                    return err;
                }
                break;

            // When Lb is 1 and Fcbfs is "1", a duplicate Xmlb in the same Qfid is rejected and the
            // old value is restored; only "0", the code from GetBJrhjXmlb, or a unique code is
            // allowed. Otherwise a duplicate that is not one of the two GetJrhjXmlb or
            // GetBJrhjXmlb codes returns a YesNo prompt and keeps the new value.
            case "Xmlb":

                var strXmlb = selDwhz.Xmlb;
                var dwhzList = gc.GcData(EpDataType.Gchz) as ListEx<ZaoJia_GC_Dwhz>;
                if (gc.Lb == 1)
                {
                    if ("1" == (gc != null ? gc.GetFcbfs() : null))//分部分项分开
                    {
                        if (strXmlb.Equals("0") || strXmlb.Equals(GetBJrhjXmlb()) || !dwhzList.Any(o => o.Qfid == selDwhz.Qfid && o.Id != selDwhz.Id && o.Xmlb.Equals(strXmlb)))
                        {
                            break;
                        }
                        selDwhz.Xmlb = oldValue == null ? null : oldValue.ToString();
                        return "当前标记已经存在，不允许重复!";
                    }


                }
                if (strXmlb.Equals(GetJrhjXmlb()) || strXmlb.Equals(GetBJrhjXmlb()) || !dwhzList.Any(o => o.Qfid == selDwhz.Qfid && o.Id != selDwhz.Id && o.Xmlb.Equals(strXmlb)))
                {
                    break;
                }
                return "当前标记已经存在，不允许重复，是否继续\\YesNo";

            // Validation of FyBh is left entirely to DwhzFunctions_STD, which supplies the message
            // when it fails.
            case "FyBh":
                var dwhzFunStd = DwhzFunctions_STD.GetInstance(gc.GcGuid);
                var newFyBh = newValue.ToString();
                var oldFybh = oldValue == null ? null : oldValue.ToString();
                if (!dwhzFunStd.CanEditFyBh_EndEdit(gc, selDwhz, oldFybh, newFyBh, out var err2))
                    return err2;

                break;
        }
        // An empty string means the edit is accepted. Property names without a case here are
        // always accepted.
        return string.Empty;
    }

    /// <summary>
    /// 单元格编辑结束
    /// </summary>
    [MethodCallbackRefresh]
    [AutoTestMethod]
    public virtual void CellEditEnding(ZaoJia_GcBase gc, ZaoJia_GC_Dwhz selDwhz, string propNameValue, object oldValue, object newValue, List<object> lstParams = null)
    {
        // The null check is inside the using, so an early return still closes the batch, with
        // nothing recorded in it.
        using (new UndoBatch(gc, "编辑工程汇总", EditDwhz_UndoRedoCallBack, EnumUndoRedoView.Gchz))
        {
            if (selDwhz == null || newValue == null) return;

            var dwhzs = _dwhzView.LstDwhz(gc);
            // Rows sharing Xmlb, FyBh and Qfid with the edited row, including that row itself.
            // They are collected before any assignment below, so the match uses the values held
            // before this edit.
            var selDwhzRows = dwhzs.Where(o => o.Xmlb == selDwhz.Xmlb && o.FyBh == selDwhz.FyBh && o.Qfid == selDwhz.Qfid).ToList();
            //自动更新结算意见
            var gcYjOldVal = string.Empty;
            var gcYjNewVal = string.Empty;

            switch (propNameValue)
            {
                case "Jsgs":
                    //计算基数
                    SetDwhzValue(gc, selDwhz, propNameValue, newValue);
                    var strGs = GetDwhzValue(gc, selDwhz, propNameValue) as string;
                    //先把计算基数的值设到计算基数这里，方便计算结算依据
                    //设置结算依据
                    gcYjOldVal = GetDwhzValue(gc, selDwhz, "Jsyj") as string;
                    SetDwhzValue(gc, selDwhz, "Jsyj", _dwhzView.GetTbJsyj(gc, strGs));
                    gcYjNewVal = GetDwhzValue(gc, selDwhz, "Jsyj") as string;
                    if (gc.IsJs())
                        GlobalData.ChangeFactory.OnChanging(gc, selDwhz, StrJsCommon + "Jsyj", gcYjOldVal, gcYjNewVal);
                    else GlobalData.ChangeFactory.OnChanging(gc, selDwhz, StrShCommon + "Jsyj", gcYjOldVal, gcYjNewVal);


                    //自动刷新计算排序
                    RefreshJsxh(dwhzs.IndexOf(selDwhz), dwhzs, gc);//判定基数式子里面的数子是其他行的父类的行数 更改行数
                    UpdateXmlbByFyBh(gc);

                    foreach (var item in selDwhzRows)
                    {
                        SetDwhzValue(gc, item, propNameValue, strGs);
                    }
                    break;
                case "Fl":
                    // A value that does not parse as a decimal leaves the stored Fl as it was, and
                    // that stored Fl is still copied to the sibling rows.
                    if (decimal.TryParse(newValue.ToString(), out var dec))
                    {
                        newValue = (Convert.ToDecimal(newValue)).Round(gc.GetPrecision("PreFl"));
                        SetDwhzValue(gc, selDwhz, propNameValue, newValue);
                    }
                    var fl = GetDwhzValue(gc, selDwhz, propNameValue);
                    var num = fl != null ? Convert.ToDecimal(fl) : (decimal?)null;
                    foreach (var item in selDwhzRows)
                    {
                        SetDwhzValue(gc, item, propNameValue, fl);
                        // Raised by hand for each sibling, since the value changes inside the
                        // expand part and not on the row's own Fl.
                        item.OnPropertyChanged(nameof(item.Fl));
                    }
                    break;
                case "FyMc":
                    selDwhz.FyMc = (string)newValue;
                    // Rows whose Jsgs uses this row's FyBh get their Jsyj rebuilt, because Jsyj is
                    // generated from names and must show the new FyMc.
                    dwhzs.Where(o => FzExApi.ContainBl(GetDwhzValue(gc, o, "Jsgs") as string, selDwhz.FyBh)).ForEach(o => UpdateJsyj(gc, dwhzs, o));
                    foreach (var item in selDwhzRows)
                    {
                        item.FyMc = selDwhz.FyMc;
                    }
                    newValue = selDwhz.FyMc;
                    break;
                case "Xmlb":
                    selDwhz.Xmlb = (string)newValue;
                    var cXml = selDwhz.Xmlb;
                    //跳转到含有此条工程汇总的基数
                    var jsgsRowIndex = dwhzs.FirstOrDefault(o => o.Xmlb == _dwhzView.ZzjXmlb(gc) && o.Qfid == selDwhz.Qfid);
                    if (jsgsRowIndex != null)
                    {
                        //判断基数中含有
                        var xiugai = GetDwhzValue(gc, jsgsRowIndex, "Jsgs").ToString();
                        if (FzExApi.ContainBl(xiugai, selDwhz.FyBh))
                        {
                            //判断如果修改的值为不单独计价，则在计算基数中将该项的变量名用 数值对应的代码代替
                            if (cXml.Equals(GetBJrhjXmlb()))
                            {
                                if (FzExApi.ContainBl(xiugai, selDwhz.FyBh))
                                    ReplaceJsgs(gc, dwhzs, jsgsRowIndex, selDwhz.FyBh, "0");
                                var bh = "[" + (dwhzs.IndexOf(selDwhz) + 1).ToString() + "]";
                                if (FzExApi.ContainBl(xiugai, bh))
                                    ReplaceJsgs(gc, dwhzs, jsgsRowIndex, bh, "0");
                            }

                        }
                        //若基数无变量，且为分部分项分开，且改为计入合价，则在基数中加上变量
                        else if ("0".Equals(gc.GetFcbfs()))
                        {
                            if (cXml.Equals(GetJrhjXmlb()))
                            {
                                var ss = GetDwhzValue(gc, jsgsRowIndex, "Jsgs").ToString();
                                var raw = ss + "+" + selDwhz.FyBh.ToString();
                                SetDwhzValue(gc, jsgsRowIndex, "Jsgs", raw);
                                var xjsyj = GetDwhzValue(gc, jsgsRowIndex, "Jsyj").ToString();
                                var new1 = _dwhzApi.UpdateJsyjByJsgs(dwhzs, gc.GcData(EpDataType.Qfbl) as IList<ZaoJia_GC_Qfbl>, raw);
                                SetDwhzValue(gc, jsgsRowIndex, "Jsyj", new1);
                                if (gc.IsJs())
                                {
                                    GlobalData.ChangeFactory.OnChanging(gc, jsgsRowIndex, StrJsCommon + "Jsgs", ss, raw);
                                    GlobalData.ChangeFactory.OnChanging(gc, jsgsRowIndex, StrJsCommon + "Jsyj", xjsyj, new1);
                                }
                                else
                                {
                                    GlobalData.ChangeFactory.OnChanging(gc, jsgsRowIndex, StrShCommon + "Jsgs", ss, raw);
                                    GlobalData.ChangeFactory.OnChanging(gc, jsgsRowIndex, StrShCommon + "Jsyj", xjsyj, new1);
                                }

                                // Jsxh values are saved before the refresh, and each row's change
                                // is then recorded by position, which relies on dwhzs keeping its
                                // order in between.
                                var jsxhold = dwhzs.Select(o => o.Jsxh).ToList();
                                using (PropertyInjectHelpers.UsingPropertyInjectConfig(gc, gc.GetPropertyConfig()))
                                {
                                    _dwhzApi.RefreshJsxh(dwhzs.IndexOf(selDwhz), dwhzs);
                                }


                                for (int i = 0; i < jsxhold.Count; i++)
                                {
                                    GlobalData.ChangeFactory.OnChanging(gc, dwhzs[i], "Jsxh", jsxhold[i], dwhzs[i].Jsxh);
                                }
                            }
                        }
                    }
                    // When the first extra parameter is 7, the old Xmlb is restored after the
                    // reference updates. The sibling rows and the recorded change then carry the
                    // restored value.
                    if (lstParams != null && lstParams.Any() && Convert.ToInt32(lstParams[0]) == 7)
                    {
                        _comFunc.SetPropertyValue(selDwhz, propNameValue, oldValue);
                    }

                    foreach (var item in selDwhzRows)
                    {
                        item.Xmlb = selDwhz.Xmlb;
                    }

                    newValue = selDwhz.Xmlb;

                    break;
                case "FyBh":
                    selDwhz.FyBh = (string)newValue;
                    var oldFyBh = oldValue == null ? null : oldValue.ToString();
                    var newFyBh = newValue == null ? null : newValue.ToString();
                    // Renames are carried into every Jsgs that used the old FyBh, and the siblings
                    // are updated, only when there was an old FyBh. An edit from empty to a value
                    // changes just the edited row.
                    if (!string.IsNullOrEmpty(oldFyBh))
                    {
                        dwhzs.Where(o => FzExApi.ContainBl(GetDwhzValue(gc, o, "Jsgs")?.ToString(), oldFyBh)).ForEach(o => ReplaceJsgs(gc, dwhzs, o, oldFyBh, newFyBh));
                        foreach (var item in selDwhzRows)
                        {
                            item.FyBh = selDwhz.FyBh;
                        }

                        newValue = selDwhz.FyBh;
                    }
                    break;
            }

            // Xmlb, FyBh and FyMc live on the row itself, so they are recorded without a mode
            // prefix. Other properties use the Js or Sh path, matching where SetDwhzValue wrote
            // them.
            if (propNameValue == "Xmlb" || propNameValue == "FyBh" || propNameValue == "FyMc")
            {
                //这几样不需判断，汇总部分都会有这几样
                GlobalData.ChangeFactory.OnChanging(gc, selDwhz, propNameValue, oldValue, newValue);
            }
            else if (gc.IsJs())
                GlobalData.ChangeFactory.OnChanging(gc, selDwhz, StrJsCommon + propNameValue, oldValue, newValue);
            else GlobalData.ChangeFactory.OnChanging(gc, selDwhz, StrShCommon + propNameValue, oldValue, newValue);
            //结算依据的变量固定了
            if (propNameValue == "Jsgs")
            {
                // For Jsgs edits Jsyj is also recorded under the unprefixed name, in addition to
                // the prefixed record made when it was set.
                GlobalData.ChangeFactory.OnChanging(gc, selDwhz, "Jsyj", gcYjOldVal, gcYjNewVal);
            }

            _dwhzView.CalAll(gc);
        }


    }

    /// <summary>
    /// 计算基数里如果有原基数则将其替换为现基数
    /// </summary>
    public void ReplaceJsgs(ZaoJia_GcBase gc, IList<ZaoJia_GC_Dwhz> lstDwhz, ZaoJia_GC_Dwhz dwhz, string oldGs, string newGs)
    {

        var dic = new Dictionary<string, object>();
        dic.Add(oldGs, newGs);
        // The engine's replacement map must be set before ReplaceExpressionBlForDwhz runs, because
        // that call reads the map and not the arguments of this method.
        GlobalData.CalcEngine.ReSetBlValueForDwhz(dic);
        var oldJsgs = GetDwhzValue(gc, dwhz, "Jsgs").ToString();
        var jsgstr = oldJsgs;
        var jsyjstr = GetDwhzValue(gc, dwhz, "Jsyj").ToString();
        oldJsgs = GlobalData.CalcEngine.ReplaceExpressionBlForDwhz(oldJsgs, true);
        oldJsgs = oldJsgs.Replace(" ", "");
        // A zero between two terms is dropped together with its sign. A "-0-" or "+0-" pair keeps
        // the minus that follows the zero.
        oldJsgs = oldJsgs.Replace("+0+", "+");
        oldJsgs = oldJsgs.Replace("+0-", "-");
        oldJsgs = oldJsgs.Replace("-0+", "+");
        oldJsgs = oldJsgs.Replace("-0-", "-");
        var a2 = oldJsgs.Right(2);
        var a1 = oldJsgs.Left(2);
        // A trailing "+0" or "-0" is cut and a leading "0+" is dropped, which handles a zeroed
        // variable at either end.
        if (a2 == "+0" || a2 == "-0")
        {
            oldJsgs = oldJsgs.Substring(0, oldJsgs.Length - 2);
        }
        if (a1 == "0+")
        {
            oldJsgs = oldJsgs.Substring(2);
        }
        SetDwhzValue(gc, dwhz, "Jsgs", oldJsgs);
        // Jsyj is rebuilt only from rows in the same Qfid as the edited row.
        var newGcyj = _dwhzApi.UpdateJsyjByJsgs(lstDwhz.Where(o => o.Qfid == dwhz.Qfid).ToList(), gc.GcData(EpDataType.Qfbl) as IList<ZaoJia_GC_Qfbl>, oldJsgs);
        SetDwhzValue(gc, dwhz, "Jsyj", newGcyj);
        if (gc.IsJs())
        {
            GlobalData.ChangeFactory.OnChanging(gc, dwhz, StrJsCommon + "Jsgs", jsgstr, oldJsgs);
            GlobalData.ChangeFactory.OnChanging(gc, dwhz, StrJsCommon + "Jsyj", jsyjstr, newGcyj);
            
        }
        else
        {
            GlobalData.ChangeFactory.OnChanging(gc, dwhz, StrShCommon + "Jsgs", jsgstr, oldJsgs);
            GlobalData.ChangeFactory.OnChanging(gc, dwhz, StrShCommon + "Jsyj", jsyjstr, newGcyj);
        }
    }

    /// <summary>
    /// 根据计算基数更新结算依据
    /// </summary>
    private void UpdateJsyj(ZaoJia_GcBase gc, ListEx<ZaoJia_GC_Dwhz> dwhzs, ZaoJia_GC_Dwhz dwhz)
    {
        var oldJsyj = GetDwhzValue(gc, dwhz, "Jsyj") as string;
        var newJsyj = _dwhzApi.UpdateJsyjByJsgs(dwhzs, gc.GcData(EpDataType.Qfbl) as IList<ZaoJia_GC_Qfbl>, (string)GetDwhzValue(gc, dwhz, "Jsgs"));
        SetDwhzValue(gc, dwhz, "Jsyj", newJsyj);
        if (gc.IsJs())
            GlobalData.ChangeFactory.OnChanging(gc, dwhz, StrJsCommon + "Jsyj", oldJsyj, newJsyj);
        else GlobalData.ChangeFactory.OnChanging(gc, dwhz, StrShCommon + "Jsyj", oldJsyj, newJsyj);
    }

    /// <summary>
    /// 判断该计算式判断变量是否正确
    /// </summary>
    public virtual bool IsJsgsValid(ZaoJia_GcBase gc, ZaoJia_GC_Dwhz dwhz)
    {
        if (gc == null || dwhz == null) return false;

        var strGs = GetDwhzValue(gc, dwhz, "Jsgs") as string;
        var lstQfyt = gc.GcData(EpDataType.Qfbl) as IList<ZaoJia_GC_Qfbl>;
        var lstVal = GlobalData.CalcEngine.BlFromExpression(strGs);
        var lstDwhz = _dwhzView.LstDwhz(gc);
        // Covers the CJK Unified Ideographs range from U+4E00 to U+9FA5. This test runs before the
        // Latin test, so a mixed token is checked as a fee name.
        var regex = new Regex("[\u4e00-\u9fa5]");
        var regexEn = new Regex("[A-Za-z]");
        foreach (var item in lstVal)
        {
            if (regex.Match(item).Success) //判定为汉字
            {
                //判断是否存在于费用行中介费等
                if (!lstQfyt.Any(o => o.FyMc?.ToUpper() == item))
                {
                    return false;
                }
            }
            else if (regexEn.Match(item).Success) //判定为英文
            {
                if (!lstDwhz.Any(o => o.FyBh?.ToUpper() == item))
                {
                    return false;
                }
            }
            else
            {
                //正则判断是否为数据
                if (!Regex.IsMatch(item, @"^[+-]?\d*[.]?\d*$")) return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns true when there is no cycle and false when one exists. It walks the rows in the same
    /// Qfid whose FyBh appears in the target's Jsgs. A cycle is found when any of those rows uses
    /// the source's FyBh. For example, if A's Jsgs is "B" and B's Jsgs is "A", the result is false.
    /// </summary>
    public bool IsJsgsCircularRef(ZaoJia_GcBase gc, ZaoJia_GC_Dwhz sourceDwhz, ZaoJia_GC_Dwhz targetDwhz)
    {
        var strGs = targetDwhz == null ? null : GetDwhzValue(gc, targetDwhz, "Jsgs") as string;
        //下一级不存在了，那必然不再循环
        if (targetDwhz == null || string.IsNullOrEmpty(strGs)) return true;


        //找出下一级引用源数据的项目
        var targetDwhzNexts = _dwhzView.LstDwhz(gc)
            .Where(o => o.Qfid == targetDwhz.Qfid && !string.IsNullOrEmpty(o.FyBh) && _dwhzView.FzExApi.ContainBl(strGs, o.FyBh))
            .ToList();
        if (targetDwhzNexts != null)
        {

            foreach (var item in targetDwhzNexts)
            {
                //如果其自身为空，那么必然不引用										
                if (sourceDwhz == null) return false;

                //如果引用的公式中含有自己，那么循环引用了
                var strJsgs = GetDwhzValue(gc, item, "Jsgs") as string;
                if (_dwhzView.FzExApi.ContainBl(strJsgs, sourceDwhz.FyBh))
                {
                    return false;
                }

                //在判断下一级和当前源数据不同的情况下
                if ((targetDwhz != item) && !IsJsgsCircularRef(gc, sourceDwhz, item))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Sets the GetBJrhjXmlb code on rows with no FyBh. When Fcbfs is "0", it then sets the Xmlb
    /// codes by whether a row is used in the Jsgs of the ZzjXmlb row. Used rows go from the
    /// GetBJrhjXmlb code to the GetJrhjXmlb code, and unused rows go the other way.
    /// </summary>
    public void UpdateXmlbByFyBh(ZaoJia_GcBase gc)
    {
        var dwhzs = _dwhzView.LstDwhz(gc);
        var list = dwhzs.ToList();//获取汇总行
        if (_dwhzView.IsDuoQuFei(gc))//取费行
        {
            // With multiple fees, rows whose Qfid is 0 are left out of every reassignment below.
            list = list.Where(o => o.Qfid > 0).ToList();
        }
        list.Where(o => string.IsNullOrWhiteSpace(o.FyBh)).ForEach(o => o.Xmlb = GetBJrhjXmlb());
        //没有费用编号的赋值为 不单独计价
        var dwhzHj = list.FirstOrDefault(o => o.Xmlb == _dwhzView.ZzjXmlb(gc));
        if (dwhzHj == null)
        {
            return;
        }
        var xiugai = GetDwhzValue(gc, dwhzHj, "Jsgs") as string;
        var lstJsjc = _dwhzView.GetDwhzFromJsgs(gc, xiugai);
        if ("0".Equals(gc.GetFcbfs()) && lstJsjc.Count > 0)
        {
            //挑取不单独计价修改为单独计价
            list.Where(o => o.Xmlb == GetBJrhjXmlb() && lstJsjc.Contains(o)).ForEach(o => o.Xmlb = GetJrhjXmlb());
            list.Where(o => o.Xmlb == GetJrhjXmlb() && !lstJsjc.Contains(o)).ForEach(o => o.Xmlb = GetBJrhjXmlb());
        }
    }

    /// <summary>
    /// Checks inputs first, then dependents, so the edited row's Jsxh ends up after the rows it
    /// reads from and before the rows that read it. An index of -1 or one out of range does
    /// nothing.
    /// </summary>
    public void RefreshJsxh<T>(int editIndex, IList<T> lstDwhz, ZaoJia_GcBase gc) where T : ZaoJia_GC_Dwhz
    {
        if (editIndex == -1 || editIndex >= lstDwhz.Count) return;
        ChangeJsxhWithChildren(lstDwhz[editIndex], lstDwhz, gc);
        ChangeJsxhWithParents(lstDwhz[editIndex], lstDwhz, gc);
    }
    /// <summary>
    /// 根据行数改变，其计算排序行数最大的子层变化
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="selDwhz"></param>
    /// <param name="lstGchz"></param>
    private void ChangeJsxhWithChildren<T>(T selDwhz, IList<T> lstGchz, ZaoJia_GcBase gc) where T : ZaoJia_GC_Dwhz
    {
        var xiugai = GetDwhzValue(gc, selDwhz, "Jsgs") as string;
        var comp = lstGchz.Where(o => !string.IsNullOrEmpty(o.FyBh) && GlobalData.CalcEngine.BlFromExpression(xiugai).Contains(o.FyBh?.ToUpper())).ToList();
        if (comp.Count == 0) return;

        short maxJsxh = comp.Max(o => o.Jsxh);
        var item = comp.FirstOrDefault(o => o.Jsxh == maxJsxh);
        if (selDwhz.Jsxh < maxJsxh)
        {
            item.Jsxh = selDwhz.Jsxh;
            selDwhz.Jsxh = maxJsxh;
            ChangeJsxhWithChildren(item, lstGchz, gc);
        }
    }
    /// <summary>
    /// 根据行数判断，若为子层，则其计算排序行数最大的父层变化
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="selDwhz"></param>
    /// <param name="lstGchz"></param>
    private void ChangeJsxhWithParents<T>(T selDwhz, IList<T> lstGchz, ZaoJia_GcBase gc) where T : ZaoJia_GC_Dwhz
    {
        var comp = lstGchz.Where(o => GlobalData.CalcEngine.BlFromExpression(GetDwhzValue(gc, o, "Jsgs") as string).Contains(selDwhz.FyBh?.ToUpper())).ToList();
        if (comp.Count == 0) return;

        short minJsxh = comp.Min(o => o.Jsxh);
        var item = comp.FirstOrDefault(o => o.Jsxh == minJsxh);
        if (selDwhz.Jsxh > minJsxh)
        {
            item.Jsxh = selDwhz.Jsxh;
            selDwhz.Jsxh = minJsxh;
            ChangeJsxhWithChildren(selDwhz, lstGchz, gc);
            ChangeJsxhWithParents(item, lstGchz, gc);
        }
    }
    #region UndoRedoCallBack

    /// <summary>
    /// Only recalculates, and does not refresh Xh, Jsxh or Xmlb.
    /// </summary>
    public void ApplyDwhz_UndoCallBack(IEnumerable<IChange> changes, object gc)
    {
        _dwhzView.CalAll(gc as ZaoJia_GcBase);
    }

    /// <summary>
    /// After an undo or redo it reapplies the derived state that the recorded changes do not hold.
    /// Xh changes renumber the rows of that Qfid from the changed row onward. Jsgs changes reorder
    /// Jsxh and recompute Xmlb. The case labels must spell the same paths that StrJsCommon and
    /// StrShCommon produce, or these refreshes are skipped.
    /// </summary>
    public void EditDwhz_UndoRedoCallBack(IEnumerable<IChange> changes, object gc)
    {
        if (changes == null) return;
        var undoRedo = UndoRedoHelper.Instance;
        var dwhzs = _dwhzView.LstDwhz((ZaoJia_GcBase)gc);
        foreach (var item in changes)
        {
            // Only property changes carry a row and a property name, so every other kind of change
            // is passed over.
            if (!(item is PropertyChange pc)) { continue; }
            var dwhz = undoRedo.GetDataFromChange<ZaoJia_GC_Dwhz>(item);
            switch (pc.PropertyName)
            {
                case "ExpandModel[DwhzJsExpand].DataDictionary[Js].Fl":
                    continue;
                case nameof(ZaoJia_GC_Dwhz.Xh):
                    var lstSingle = dwhzs.FindAll(o => o.Qfid == dwhz.Qfid);
                    _dwhzView._dwhzApi.RefreshXh_Dwhz(lstSingle.IndexOf(dwhz), lstSingle, lstSingle.Any(o => "一".Equals(o.Xh)));
                    continue;
                case nameof(ZaoJia_GC_Dwhz.Jsgs):
                case "ExpandModel[DwhzShExpand].DataDictionary[Sh].Jsgs":
                case "ExpandModel[DwhzJsExpand].DataDictionary[Js].Jsgs":
                    _dwhzView._dwhzApi.RefreshJsxh(dwhzs.IndexOf(dwhz), dwhzs);
                    UpdateXmlbByFyBh(gc as ZaoJia_GcBase);
                    continue;
            }


        }

        // Runs once, after all changes are handled, whenever changes is not null.
        _dwhzView.CalAll(gc as ZaoJia_GcBase);

    }
    #endregion

    #region InsertQfbl

    /// <summary>
    /// 插入取费变量
    /// </summary>
    [MethodCallbackRefresh]
    [AutoTestMethod]
    public virtual void InsertQfbl_Dwhz(ZaoJia_GcBase gc, ZaoJia_GC_Dwhz selDwhz, ZaoJia_GC_Qfbl selQfbl, bool isAggregate)
    {
        if (gc == null || selDwhz == null || selQfbl == null) return;

        //gcyj 用于设置结算依据字段触发事件
        var strGs = GetDwhzValue(gc, selDwhz, "Jsgs") as string;
        // A row with Qfid 0 in multi-fee mode can be edited only when DuoQuFeiMode is "1". In
        // every other case the nested tests return.
        if (selDwhz.Qfid == 0 && _dwhzView.IsDuoQuFei(gc))
        {
            if (!("1" == gc.DejjMode()) || !("1" == gc.DuoQuFeiMode()))
            {
                if ("1" != gc.DuoQuFeiMode()) return;
            }
        }
        // Undo or redo of this insert recalculates the whole gc through the project's Cal rather
        // than only the summary view.
        using (new UndoBatch(gc, "插入取费变量", (o, a) =>
        {
            GlobalZaoJia.ZaoJiaData[gc.ProjectGcGuid].Project.Cal.CalAll(gc.GcGuid);
        }, EnumUndoRedoView.All))
        {
            var oldGs = strGs;
            var oldGcYj = GetDwhzValue(gc, selDwhz, "Jsyj");
            if (string.IsNullOrEmpty(strGs) || !isAggregate)
            {
                SetDwhzValue(gc, selDwhz, "Jsgs", selQfbl.FyMc);
            }
            else
            {
                SetDwhzValue(gc, selDwhz, "Jsgs", string.Join("+", strGs, selQfbl.FyMc));
            }

            var gcYj = string.Empty;
            // Jsyj is built from its own old value, separately from Jsgs, so the two texts can
            // differ when they already differed before.
            if (string.IsNullOrEmpty(oldGcYj?.ToString()) || !isAggregate)
            {
                gcYj = selQfbl.FyMc;
            }
            else
            {
                gcYj = string.Join("+", oldGcYj, selQfbl.FyMc);
            }
            SetDwhzValue(gc, selDwhz, "Jsyj", gcYj);
            GlobalData.ChangeFactory.OnChanging(gc, selDwhz, GetStrPath(gc) + "Jsgs", oldGs, GetDwhzValue(gc, selDwhz, "Jsgs"));
            GlobalData.ChangeFactory.OnChanging(gc, selDwhz, GetStrPath(gc) + "Jsyj", oldGcYj, gcYj);
        }
        // Recalculates again after the batch closes, so the final totals do not depend on undo
        // handling.
        GlobalZaoJia.ZaoJiaData[gc.ProjectGcGuid].Project.Cal.CalAll(gc.GcGuid);

    }

    /// <summary>
    /// Gives the path prefix for the current mode. Callers add a property name to it when recording
    /// changes.
    /// </summary>
    public string GetStrPath(ZaoJia_GcBase gc)
    {
        if (gc.IsJs())
        {
            return StrJsCommon;
        }
        return StrShCommon;
    }

    #endregion

    public Action<string> MethodRefreshAction { get; set; }
    /// <summary>
    /// These prefixes plus a property name form the paths given to ChangeFactory.OnChanging, and
    /// the undo callback's case labels are built to match them.
    /// </summary>
    private string StrJsCommon = "ExpandModel[DwhzJsExpand].DataDictionary[Js].";
    private string StrShCommon = "ExpandModel[DwhzShExpand].DataDictionary[Sh].";


}
