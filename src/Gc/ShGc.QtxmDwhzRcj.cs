/*
 * Review-side behaviour for ShGc, one part of a partial class. The three Delete methods zero
 * review values on deleted rows and their descendants, reporting each old-to-zero change through
 * ChangeFactory. The template methods write other-item values into XML and clone rows under a fee
 * program. The remaining overrides read or set rates, pick a summary category code, and filter or
 * judge material rows, mostly through the review data reached by GetShCommon or GetShDwgcCommon.
 * None of these methods reads or writes a field of the class.
 */
using Alvorio.NetCore.Factory;
using static Alvorio.NetCore.Factory.GlobalData;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Core.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Reflection;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ExpandBase;
using Alvorio.NetCore.Factory.Helpers;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc
{
    /// <summary>
    /// 审核的实现
    /// </summary>
    public partial class ShGc : JsshGc, Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface.IShFun
    {
        public void DeleteJrg<T>(string gcGuid, List<T> lstDelete)
        {
            // Only a list whose runtime type is exactly List<ZaoJia_GC_Jrg> passes this pattern;
            // any other list makes the call a silent no-op.
            if (!(lstDelete is List<ZaoJia_GC_Jrg> deleteLst)) return;
            var gc = ComStd.Gc(gcGuid);
            var lst = gc.GcData(EpDataType.ZaoJia_GC_Jrg) as ListEx<ZaoJia_GC_Jrg>;

            // Only rows for which IsJsData() holds are processed; each such row is expanded
            // through GetAllDescendants against the project's full Jrg list.
            foreach (var del in deleteLst.Where(o => o.IsJsData()))
            {
                foreach (var oldv in del.GetAllDescendants(lst, true))
                {
                    // The old values are captured before zeroing so that the change records below
                    // carry the real previous value, not zero.
                    decimal duotzOldSl = oldv.GetShCommon().Sl;
                    decimal duotzOldMj = oldv.GetShCommon().Hj;

                    oldv.GetShCommon().Sl = 0;
                    oldv.GetShCommon().Hj = 0;

                    // The path string names the review quantity inside JrgShExpand's "Sh" entry,
                    // so the change is recorded against that nested value rather than the row
                    // itself.
                    ChangeFactory.OnChanging(gc, oldv, "ExpandModel[JrgShExpand].DataDictionary[Sh].Sl", duotzOldSl, (decimal)0);
                    ChangeFactory.OnChanging(gc, oldv, "ExpandModel[JrgShExpand].DataDictionary[Sh].Hj", duotzOldMj, (decimal)0);
                }
            }
        }

        public void DeleteZcbfwf<T>(string gcGuid, List<T> lstDelete)
        {
            // Same pattern as DeleteJrg: a list of any other element type returns without touching
            // the project.
            if (!(lstDelete is List<ZaoJia_GC_Zcbfwf> deleteLst)) return;
            var gc = ComStd.Gc(gcGuid);
            var lst = gc.GcData(EpDataType.ZaoJia_GC_Zcbfwf) as ListEx<ZaoJia_GC_Zcbfwf>;

            foreach (var del in deleteLst.Where(o => o.IsJsData()))
            {
                foreach (var oldv in del.GetAllDescendants(lst, true))
                {
                    string oldJsgs = oldv.GetShCommon().Jsgs;
                    decimal oldJzmj = oldv.GetShCommon().Xmjz;
                    decimal oldje = oldv.GetShCommon().Je;

                    // The formula text is cleared to an empty string while the amounts drop to
                    // zero; both kinds are reported as changes below.
                    oldv.GetShCommon().Jsgs = "";
                    oldv.GetShCommon().Xmjz = 0;
                    oldv.GetShCommon().Je = 0;

                    ChangeFactory.OnChanging(gc, oldv, "ExpandModel[ZcbfwfShExpand].DataDictionary[Sh].Jsgs", oldJsgs, (string)"");
                    ChangeFactory.OnChanging(gc, oldv, "ExpandModel[ZcbfwfShExpand].DataDictionary[Sh].Xmjz", oldJzmj, (decimal)0);
                    ChangeFactory.OnChanging(gc, oldv, "ExpandModel[ZcbfwfShExpand].DataDictionary[Sh].Je", oldje, (decimal)0);
                }
            }
        }

        public void DeleteSpxcqz<T>(string gcGuid, List<T> lstDelete)
        {
            // Same pattern as DeleteJrg, here clearing quantity, unit price and total.
            if (!(lstDelete is List<ZaoJia_GC_Spxcqz> deleteLst)) return;
            var gc = ComStd.Gc(gcGuid);
            var lst = gc.GcData(EpDataType.ZaoJia_GC_Spxcqz) as ListEx<ZaoJia_GC_Spxcqz>;

            foreach (var del in deleteLst.Where(o => o.IsJsData()))
            {
                foreach (var oldv in del.GetAllDescendants(lst, true))
                {
                    decimal oldSl = oldv.GetShCommon().Sl;
                    decimal oldDj = oldv.GetShCommon().Dj;
                    decimal oldHj = oldv.GetShCommon().Hj;

                    oldv.GetShCommon().Sl = 0;
                    oldv.GetShCommon().Dj = 0;
                    oldv.GetShCommon().Hj = 0;

                    ChangeFactory.OnChanging(gc, oldv, "ExpandModel[SpxcqzShExpand].DataDictionary[Sh].Sl", oldSl, (decimal)0);
                    ChangeFactory.OnChanging(gc, oldv, "ExpandModel[SpxcqzShExpand].DataDictionary[Sh].Dj", oldDj, (decimal)0);
                    ChangeFactory.OnChanging(gc, oldv, "ExpandModel[SpxcqzShExpand].DataDictionary[Sh].Hj", oldHj, (decimal)0);
                }
            }
        }

        /// <summary>
        /// 是否显示其他项目辅助窗口
        /// </summary>
        /// <param name="curGc"></param>
        /// <returns></returns>
        public override bool IsShowQtxmFzView(ZaoJia_GcBase curGc)
        {
            return true;
        }

        public override void QtxmSaveMuBan(XElement XItem, ZaoJia_GC_Qtxm item, PropertyInfo pi)
        {
            // Jsjc and Je are taken from the review data, not from the row's own property of the
            // same name.
            HashSet<string> overProperty = new HashSet<string>() { "Jsjc", "Je" };
            if (overProperty.Contains(pi.Name))
            {
                object propValue = item;
                // For pi.Name "Je" the path splits into "ExpandModel[QtxmShExpand]",
                // "DataDictionary[Sh]" and "Je", and each segment is resolved in turn on the
                // previous result.
                foreach (var prop in $"ExpandModel[QtxmShExpand].DataDictionary[Sh].{pi.Name}".Split('.'))
                {
                    propValue = propValue.GetPropertyValue<object>(prop);
                }
                // A null result passes null to SetAttributeValue, which removes the attribute
                // instead of writing an empty one.
                XItem.SetAttributeValue(pi.Name, propValue?.ToString());
                return;
            }

            // Other properties are read directly from the item, with null written as an empty
            // string.
            object value = pi.GetValue(item, null);
            XItem.SetAttributeValue(pi.Name, value == null ? string.Empty : value.ToString());
        }

        /// <summary>
        /// 添加多取费模板
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="gc"></param>
        /// <param name="lst"></param>
        /// <param name="lstCopy"></param>
        /// <param name="jjcx"></param>
        public void AddQtxmDuoQuFeiMuBan<T>(ZaoJia_GcBase gc, ListEx<T> lst, ListEx<T> lstCopy, ZaoJia_GC_Jjcx jjcx) where T : IQfid, IData
        {
            // Each source row is deep-copied, so lstCopy is left unchanged and only the copies are
            // re-tagged and added.
            foreach (var item in lstCopy)
            {
                T newItem = item.DeepCopyObj<T>();
                if (typeof(T) == typeof(ZaoJia_GC_Jrg))
                {
                    // A non-empty Jsgs gets the fee program name appended, e.g. "A1" with Mc "B"
                    // becomes "A1_B"; the calculation common data is given the same text.
                    if (!string.IsNullOrEmpty((newItem as ZaoJia_GC_Jrg).Jsgs))
                    {
                        (newItem as ZaoJia_GC_Jrg).Jsgs = string.Join("_", (newItem as ZaoJia_GC_Jrg).Jsgs, jjcx.Mc);
                        (newItem as ZaoJia_GC_Jrg).GetJsCommon().Jsgs = (newItem as ZaoJia_GC_Jrg).Jsgs;
                    }
                }
                else if (typeof(T) == typeof(ZaoJia_GC_Qtxm) && !string.IsNullOrEmpty((newItem as ZaoJia_GC_Qtxm).Jsjc))
                {
                    (newItem as ZaoJia_GC_Qtxm).Jsjc = string.Join("_", (newItem as ZaoJia_GC_Qtxm).Jsjc, jjcx.Mc);
                    (newItem as ZaoJia_GC_Qtxm).GetShCommon().Jsjc = (newItem as ZaoJia_GC_Qtxm).Jsjc;
                }

                // The copy is moved under the fee program and given a new data ID before it joins
                // the target list.
                newItem.Qfid = jjcx.Qfid;
                gc.SetDataID(newItem);
                lst.Add(newItem);
            }
        }

        public override decimal GetZljeFl(ZaoJia_GC_Zlje zlje)
        {
            // Returns 0 when either the row or its review data is null.
            return (zlje?.GetShCommon())?.Fl ?? 0;
        }


        public override string GetDwhzZzjXmlb(ZaoJia_GcBase gc, ZaoJia_GC_Dwhz selDwhz)
        {
            // "6" is the default category; it is replaced by the helper's value when the summary
            // row is marked IsTc in the data matching the project's mode.
            string sel = "6";

            if (gc.IsJs() && selDwhz.GetJsCommon().IsTc)
            {
                sel = SingletonHelper.GetSingle<CommonHelpers>().GetDwhzXmlbGczjTch(gc);
            }
            else if (gc.IsSh() && selDwhz.GetShCommon().IsTc)
            {
                sel = SingletonHelper.GetSingle<CommonHelpers>().GetDwhzXmlbGczjTch(gc);
            }

            // A GetFcbfs value of "1" overrides everything above and always yields "7".
            if ("1".Equals(gc?.GetFcbfs()))
                return "7";

            return sel;
        }

        public override void GetDefaultGchz(ZaoJia_GcBase gc, ZaoJia_GC_Dwhz newDwhz)
        {
            // A fresh calculation common object is converted to review form and stored under the
            // "Ss" key of the DwhzShExpand dictionary.
            newDwhz.ExpandModel.Get<DwhzShExpand>().DataDictionary["Ss"] = JsToShHelpers.Convert((new DwhzJsCommon()));
        }

        public override void UpdateDwhzFl(ZaoJia_GC_Dwhz dwhz, decimal fl)
        {
            dwhz.GetShCommon().Fl = fl;
        }

        public override decimal GetDwhzFl(ZaoJia_GC_Dwhz dwhz)
        {
            // Null-safe like GetZljeFl: a missing row or review data gives a rate of 0.
            return (dwhz?.GetShCommon())?.Fl ?? 0;
        }

        public override bool IsShowExtRcjFzWindow(ZaoJia_GcBase curGc)
        {
            return true;
        }

        public IList<ZaoJia_Rcj> GetLstRcjMrsl(ZaoJia_GcBase curGc, IList<ZaoJia_Rcj> listrcj)
        {
            // Builds a new list in the input order, leaving the input list unchanged.
            IList<ZaoJia_Rcj> result = new List<ZaoJia_Rcj>();
            foreach (ZaoJia_Rcj jxrcj in listrcj)
            {
                // Rows whose review Ghfs equals 1 are left out; every other row is kept.
                if (jxrcj.GetShDwgcCommon(curGc).Ghfs != 1)
                {
                    result.Add(jxrcj);
                }
            }

            return result;
        }

        public override bool SetXmRcjVisble(ZaoJia_GC_XmRcjHz_View xmRcj, bool visble)
        {
            return visble;
        }

        public override bool IsDelRcj(ZaoJia_GcBase curGc, ZaoJia_Rcj rcj)
        {
            // When Lb is 1 the answer comes from the first entry of the row's per-unit dictionary
            // rather than from the current project's entry.
            if (curGc.Lb == 1)
            {
                // A null or empty dictionary, or a first value that is not RcjShCommon, gives null
                // here, and the row is then reported as not deletable.
                RcjShCommon rcjShcommon = rcj.GetShCommon().DwgcRcjDictionary?.FirstOrDefault().Value as RcjShCommon;
                if (rcjShcommon == null)
                {
                    return false;
                }
                else
                {
                    bool isZg = rcjShcommon.DbShState == EnumDbShState.IsNew;
                    return isZg;
                }
            }

            // For any other Lb the current project's review data decides: only IsNew rows may be
            // deleted.
            return rcj.GetShDwgcCommon(curGc).DbShState == EnumDbShState.IsNew;
        }
        public override List<string> YyXmRcjFilterGid(ZaoJia_Project project, ZaoJia_Rcj beforeRcj, ZaoJia_Rcj afterRcj,
     List<string> lstGid)
        {
            XmRcjShCommon shCommon = afterRcj?.GetShCommon();
            List<string> lstLxGid = new List<string>();
            // Keeps only the ids of afterRcj's review list that also appear in lstGid, in the
            // review list's order; a null afterRcj or null list gives an empty result.
            List<string> lstDzLxGid = afterRcj?.GetShCommon()?.LstGid;
            if (lstDzLxGid != null)
            {
                foreach (string s in lstDzLxGid)
                {
                    if (lstGid.Contains(s))
                    {
                        lstLxGid.Add(s);
                    }
                }
            }

            // Passes the possibly null review data and the filtered ids to the other
            // YyXmRcjFilterGid overload, which produces the final result.
            return YyXmRcjFilterGid(project, shCommon, lstLxGid);
        }
    }
}
