/*
 * Shared base for editing several categories of rows (Qtxm, Zlje, Zygczgj, Jrg, Zcbfwf, Spxcqz)
 * that belong to one project part, CurrentGc. It picks a data-dictionary path prefix for each
 * category, with the Js or Sh variant chosen by CurrentGc.IsJs(). It runs a caller-supplied action
 * and then renumbers one category's rows within a Qfid. It also resets a row's Sh state from
 * Change to Original and records that change through the global ChangeFactory. Finally it triggers
 * a full recalculation of the part through the global project data. GetStrCommon and CalAll return
 * early without CurrentGc, but SwitchAction, IsDqfHb, IsGlf and ResetDbShState need it set first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.CommonAPI;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.EpFrame;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Qtxm
{
    /// <summary>
    /// Implements IMethodCallbackRefresh through the settable MethodRefreshAction; this class never
    /// invokes that callback itself.
    /// </summary>
    public abstract class JsshQtxmBase : IMethodCallbackRefresh
    {

        private CommonDataJsToSh _jsToShHelpers;

        public Action<string> MethodRefreshAction { get; set; }

        /// <summary>
        /// Fetched from SingletonHelper on first access and cached by ??=, so later reads reuse the
        /// same instance.
        /// </summary>
        protected CommonDataJsToSh JsToShHelpers => _jsToShHelpers ??= SingletonHelper.GetSingle<CommonDataJsToSh>();

        protected QtxmFunctions_STD _qtxmFunc;

        private IFzExpandFunctions _FzExApi;

        /// <summary>
        /// Lazy in the same way as JsToShHelpers: the instance is requested once, on the first read
        /// that finds the field null.
        /// </summary>
        protected IFzExpandFunctions FzExApi
        {
            get
            {
                if (_FzExApi == null)
                {
                    _FzExApi = FzExpandFunctions.GetInstance();
                }

                return _FzExApi;
            }
        }

        /// <summary>
        /// These helpers are obtained by field initializers, so they are fetched when a derived
        /// instance is constructed, not on first use.
        /// </summary>
        protected readonly IQtxmFunctions _qtxmApi = QtxmFunctions.GetInstance();
        protected readonly ICommonFunctions _comApi = CommonFunctions.GetInstance();
        protected CommonFunctions_STD _comFunc = CommonFunctions_STD.GetInstance();

        public ZaoJia_GcBase CurrentGc { get; set; }

        /// <summary>
        /// SwitchAction overwrites these lists with fresh data from CurrentGc.GcData, replacing
        /// anything assigned earlier.
        /// </summary>
        public ListEx<ZaoJia_GC_Qtxm> LstQtxm { get; set; }
        public ListEx<ZaoJia_GC_Zlje> LstZlje { get; set; }
        public ListEx<ZaoJia_GC_Zygczg> LstZygczgj { get; set; }
        public ListEx<ZaoJia_GC_Jrg> LstJrg { get; set; }
        public ListEx<ZaoJia_GC_Zcbfwf> LstZcbfwf { get; set; }
        public ListEx<ZaoJia_GC_Spxcqz> LstSpxcqz { get; set; }
        /// <summary>
        /// Not cached: each call reads the part's data again, and it yields null when gc is null or
        /// the data is not a ListEx of ZaoJia_GC_Zhys.
        /// </summary>
        public ListEx<ZaoJia_GC_Zhys> LstCsxm(ZaoJia_GcBase gc) =>
            gc?.GcData(EpDataType.GC_Zhys) as ListEx<ZaoJia_GC_Zhys>;

        private bool _bDianZiBiao;
        private bool _IsRefreshXh;

        public bool bDianZiBiao
        {
            get => _bDianZiBiao;
            set => _bDianZiBiao = value;
        }

        /// <summary>
        /// Always returns false, whatever is stored in _IsRefreshXh.
        /// </summary>
        public bool IsRefreshXh => false;

        /// <summary>
        /// Re-read from the XMGK settings on every access. A value that fails to parse leaves 0 or
        /// false, so a missing setting makes this false. For example, QtxmDqfMode "1" with
        /// IsDuoQuFei "True" gives true, while QtxmDqfMode "2" gives false.
        /// </summary>
        public bool IsDqfHb
        {
            get
            {
                int.TryParse(CurrentGc.Xm.GetValue("XMGK", "QtxmDqfMode"), out var dqfMode);
                bool.TryParse(CurrentGc.Xm.GetValue("XMGK", "IsDuoQuFei"), out var isDqf);
                return dqfMode == 1 && isDqf;
            }
        }

        /// <summary>
        /// True only when both DejjMode and JJFF parse to exactly 1; any other value, or any
        /// unparsable one, gives false.
        /// </summary>
        public bool IsGlf
        {
            get
            {
                int.TryParse(CurrentGc.Xm.GetValue("XMGK", "DejjMode"), out var glFlag);
                int.TryParse(CurrentGc.Xm.GetValue("XMGK", "JJFF"), out var glf);
                return (glf == 1) && (glFlag == 1);
            }
        }

        /// <summary>
        /// Each prefix ends with a dot so that a field name can be appended; GetStrCommon picks the
        /// Js or Sh form for a category.
        /// </summary>
        protected const string StrQtxmJsCommon = "ExpandModel[QtxmJsExpand].DataDictionary[Js].";
        protected const string StrQtxmShCommon = "ExpandModel[QtxmShExpand].DataDictionary[Sh].";

        protected const string StrZljeJsCommon = "ExpandModel[ZljeJsExpand].DataDictionary[Js].";
        protected const string StrZljeShCommon = "ExpandModel[ZljeShExpand].DataDictionary[Sh].";

        protected const string StrZygczgjJsCommon = "ExpandModel[ZygczgjJsExpand].DataDictionary[Js].";
        protected const string StrZygczgjShCommon = "ExpandModel[ZygczgjShExpand].DataDictionary[Sh].";

        protected const string StrJrgJsCommon = "ExpandModel[JrgJsExpand].DataDictionary[Js].";
        protected const string StrJrgShCommon = "ExpandModel[JrgShExpand].DataDictionary[Sh].";

        protected const string StrZcbfwfJsCommon = "ExpandModel[ZcbfwfJsExpand].DataDictionary[Js].";
        protected const string StrZcbfwfShCommon = "ExpandModel[ZcbfwfShExpand].DataDictionary[Sh].";

        protected const string StrSpxcqzJsCommon = "ExpandModel[SpxcqzJsExpand].DataDictionary[Js].";
        protected const string StrSpxcqzShCommon = "ExpandModel[SpxcqzShExpand].DataDictionary[Sh].";

        /// <summary>
        /// Returns empty when CurrentGc is null and also for types outside the six cases, such as
        /// GC_Zhys. For example, GC_Jrg on a part whose IsJs() is true returns StrJrgJsCommon.
        /// </summary>
        public string GetStrCommon(EpDataType qtxmDataType)
        {
            string currentCommon = "";
            if (CurrentGc == null)
            {
                return string.Empty;
            }

            switch (qtxmDataType)
            {
                case EpDataType.GC_QTXM:
                    currentCommon = CurrentGc.IsJs() ? StrQtxmJsCommon : StrQtxmShCommon;
                    break;
                case EpDataType.GC_Zlje:
                    currentCommon = CurrentGc.IsJs() ? StrZljeJsCommon : StrZljeShCommon;
                    break;
                case EpDataType.GC_Zygczgj:
                    currentCommon = CurrentGc.IsJs() ? StrZygczgjJsCommon : StrZygczgjShCommon;
                    break;
                case EpDataType.GC_Jrg:
                    currentCommon = CurrentGc.IsJs() ? StrJrgJsCommon : StrJrgShCommon;
                    break;
                case EpDataType.GC_zcbfwf:
                    currentCommon = CurrentGc.IsJs() ? StrZcbfwfJsCommon : StrZcbfwfShCommon;
                    break;
                case EpDataType.GC_Spxcqz:
                    currentCommon = CurrentGc.IsJs() ? StrSpxcqzJsCommon : StrSpxcqzShCommon;
                    break;
            }

            return currentCommon;
        }


        /// <summary>
        /// Looks up the project by ProjectGcGuid and recalculates only the part identified by
        /// GcGuid; it does nothing while CurrentGc is unset.
        /// </summary>
        public void CalAll()
        {
            if (CurrentGc == null)
            {
                return;
            }

            GlobalZaoJia.ZaoJiaData[CurrentGc.ProjectGcGuid].Project.Cal.CalAll(CurrentGc.GcGuid);
        }

        /// <summary>
        /// Recalculates the part passed as gc, not CurrentGc. An empty change set, or a gc that is
        /// not a ZaoJia_GcBase, skips the recalculation. changes must not be null, because ToList
        /// is called on it.
        /// </summary>
        public virtual void QtxmUndoRedoCallBack(IEnumerable<MonitoredUndo.IChange> changes, object gc)
        {
            if (changes.ToList().Count == 0)
            {
                return;
            }

            if (gc is ZaoJia_GcBase gc1)
            {
                GlobalZaoJia.ZaoJiaData[(gc as ZaoJia_GcBase).ProjectGcGuid].Project.Cal.CalAll(gc1.GcGuid);
            }
        }

        /// <summary>
        /// Records qfid under epDataType without duplicates. The dictionary is passed by ref
        /// because a null one is replaced with a new dictionary. For example, {GC_Jrg:[1]} stays
        /// unchanged for (GC_Jrg,1), becomes [1,2] for (GC_Jrg,2), and gains a GC_Zlje key for
        /// (GC_Zlje,1).
        /// </summary>
        protected void SetDicRefreshTyep(EpDataType epDataType, ref Dictionary<EpDataType, List<short>> dicRefreshType,
            short qfid)
        {
            if (dicRefreshType != null)
            {
                if (dicRefreshType.ContainsKey(epDataType))
                {
                    if (!dicRefreshType[epDataType].Contains(qfid))
                        dicRefreshType[epDataType].Add(qfid);
                }
                else
                {
                    dicRefreshType.Add(epDataType, new List<short>() { qfid });
                }
            }
            else
            {
                dicRefreshType = new Dictionary<EpDataType, List<short>> { { epDataType, new List<short>() { qfid } } };
            }
        }

        /// <summary>
        /// For each known type, action1 runs first if given. Then, for a non-negative qfid, the
        /// category list is reloaded from CurrentGc and only the rows with that Qfid are
        /// renumbered. A negative qfid runs just the action, and any other type does nothing.
        /// </summary>
        public virtual void SwitchAction(EpDataType eptype, short qfid, Action<EpDataType> action1)
        {
            switch (eptype)
            {
                case EpDataType.GC_QTXM:
                    action1?.Invoke(eptype);
                    if (qfid >= 0)
                    {
                        LstQtxm = CurrentGc.GcData(EpDataType.GC_QTXM) as ListEx<ZaoJia_GC_Qtxm>;
                        // The third argument is 2 when IsDqfHb holds and 1 otherwise; ToList
                        // passes a separate list, but it holds the same row objects.
                        _qtxmApi.ResetXh(LstQtxm.Where(o => o.Qfid == qfid).ToList(), false,
                            IsDqfHb ? 2 : 1);
                    }

                    break;
                case EpDataType.GC_Zlje:
                    action1?.Invoke(eptype);
                    if (qfid >= 0)
                    {
                        LstZlje = CurrentGc.GcData(EpDataType.GC_Zlje) as ListEx<ZaoJia_GC_Zlje>;
                        _qtxmApi.ResetXh(
                            LstZlje.Where(o => o.Qfid == qfid).ToList(), false,
                            IsDqfHb ? 2 : 1);
                    }

                    break;
                case EpDataType.GC_Zygczgj:
                    action1?.Invoke(eptype);
                    if (qfid >= 0)
                    {
                        LstZygczgj = CurrentGc.GcData(EpDataType.GC_Zygczgj) as ListEx<ZaoJia_GC_Zygczg>;
                        _qtxmApi.ResetXh(
                            LstZygczgj.Where(o => o.Qfid == qfid).ToList(), false,
                            IsDqfHb ? 2 : 1);
                    }

                    break;
                case EpDataType.GC_Jrg:
                    action1?.Invoke(eptype);
                    if (qfid >= 0)
                    {
                        LstJrg = CurrentGc.GcData(EpDataType.GC_Jrg) as ListEx<ZaoJia_GC_Jrg>;
                        // Jrg rows use ResetXh_Jrg, which takes only the filtered rows, with no
                        // flag or mode argument.
                        _qtxmApi.ResetXh_Jrg(LstJrg.Where(o => o.Qfid == qfid).ToList());
                    }

                    break;
                case EpDataType.GC_zcbfwf:
                    action1?.Invoke(eptype);
                    if (qfid >= 0)
                    {
                        LstZcbfwf = CurrentGc.GcData(EpDataType.GC_zcbfwf) as ListEx<ZaoJia_GC_Zcbfwf>;
                        // Unlike the other categories, this mode depends on IsGlf: it is 0 only
                        // when IsGlf is true and IsDqfHb is false. For example, IsGlf true with
                        // IsDqfHb true gives 1.
                        _qtxmApi.ResetXh(
                            LstZcbfwf.Where(o => o.Qfid == qfid).ToList(), false,
                            IsGlf && !IsDqfHb ? 0 : 1);
                    }

                    break;
                case EpDataType.GC_Spxcqz:
                    action1?.Invoke(eptype);
                    if (qfid >= 0)
                    {
                        LstSpxcqz = CurrentGc.GcData(EpDataType.GC_Spxcqz) as ListEx<ZaoJia_GC_Spxcqz>;
                        _qtxmApi.ResetXh(LstSpxcqz
                            .Where(o => o.Qfid == qfid).ToList(), false,
                            IsDqfHb ? 2 : 1);
                    }

                    break;
            }
        }

        /// <summary>
        /// Checks the argument against each category type and acts only when its Sh state is
        /// Change. The state is set to Original first, then OnChanging reports the property path
        /// with the old and new values against CurrentGc. An object of any other type, or in any
        /// other state, is left untouched.
        /// </summary>
        public void ResetDbShState<T>(T Qtxm)
        {
            if (Qtxm is ZaoJia_GC_Qtxm qtxm && qtxm.GetShExpand().GetCurrentDbShState() == EnumDbShState.Change)
            {
                qtxm.GetShExpand().SetCurrentDbShState(EnumDbShState.Original);
                // The path names the same expand model as StrQtxmShCommon, followed by its
                // DbShState property; the other branches follow this pattern for their own
                // category.
                Alvorio.NetCore.Factory.GlobalData.ChangeFactory.OnChanging(CurrentGc, qtxm, "ExpandModel[QtxmShExpand].DbShState",
                    EnumDbShState.Change,
                    EnumDbShState.Original);
            }

            if (Qtxm is ZaoJia_GC_Zlje zlje && zlje.GetShExpand().GetCurrentDbShState() == EnumDbShState.Change)
            {
                zlje.GetShExpand().SetCurrentDbShState(EnumDbShState.Original);
                Alvorio.NetCore.Factory.GlobalData.ChangeFactory.OnChanging(CurrentGc, zlje, "ExpandModel[ZljeShExpand].DbShState",
                    EnumDbShState.Change,
                    EnumDbShState.Original);
            }

            if (Qtxm is ZaoJia_GC_Zygczg zygczg &&
                zygczg.GetShExpand().GetCurrentDbShState() == EnumDbShState.Change)
            {
                zygczg.GetShExpand().SetCurrentDbShState(EnumDbShState.Original);
                Alvorio.NetCore.Factory.GlobalData.ChangeFactory.OnChanging(CurrentGc, zygczg, "ExpandModel[ZygczgjShExpand].DbShState",
                    EnumDbShState.Change,
                    EnumDbShState.Original);
            }

            if (Qtxm is ZaoJia_GC_Jrg jrg && jrg.GetShExpand().GetCurrentDbShState() == EnumDbShState.Change)
            {
                jrg.GetShExpand().SetCurrentDbShState(EnumDbShState.Original);
                Alvorio.NetCore.Factory.GlobalData.ChangeFactory.OnChanging(CurrentGc, jrg, "ExpandModel[JrgShExpand].DbShState",
                    EnumDbShState.Change,
                    EnumDbShState.Original);
            }

            if (Qtxm is ZaoJia_GC_Zcbfwf zcbfwf && zcbfwf.GetShExpand().GetCurrentDbShState() == EnumDbShState.Change)
            {
                zcbfwf.GetShExpand().SetCurrentDbShState(EnumDbShState.Original);
                Alvorio.NetCore.Factory.GlobalData.ChangeFactory.OnChanging(CurrentGc, zcbfwf, "ExpandModel[ZcbfwfShExpand].DbShState",
                    EnumDbShState.Change,
                    EnumDbShState.Original);
            }

            if (Qtxm is ZaoJia_GC_Spxcqz spxcqz && spxcqz.GetShExpand().GetCurrentDbShState() == EnumDbShState.Change)
            {
                spxcqz.GetShExpand().SetCurrentDbShState(EnumDbShState.Original);
                Alvorio.NetCore.Factory.GlobalData.ChangeFactory.OnChanging(CurrentGc, spxcqz, "ExpandModel[SpxcqzShExpand].DbShState",
                    EnumDbShState.Change,
                    EnumDbShState.Original);
            }
        }

        private DwgcDataYsToShHelpers _ysToShHelpers;

        /// <summary>
        /// Lazily fetched and cached from SingletonHelper, like JsToShHelpers.
        /// </summary>
        protected DwgcDataYsToShHelpers YsToShHelpers => _ysToShHelpers ??= SingletonHelper.GetSingle<DwgcDataYsToShHelpers>();

        /// <summary>
        /// Resolved once, when an instance is constructed, from the singleton functions of the
        /// EpFrame handler.
        /// </summary>
        protected IQtxmService QtxmService = GlobalEpFrameFunctions.GetInstance().HandleEpFrame
            .GetSingletonFunctions().GetSingle<IQtxmService>();
    }
}
