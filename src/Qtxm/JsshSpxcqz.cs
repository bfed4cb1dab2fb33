/*
 * Handles the ZaoJia_GC_Spxcqz rows of a project, which each public method finds by gcGuid and
 * stores in the shared CurrentGc. It decides which columns a row may edit, recalculates a row
 * after a cell edit, and inserts copied rows under a given Qfid. Each row holds two calculation
 * objects, and GetSpxcqzCommon picks one by whether CurrentGc.IsJs(), so CurrentGc must be set
 * before it is called. Amounts are Sl times Dj rounded to the PreQtxm precision. Edits and inserts
 * run inside an undo batch that reports changes to ChangeFactory, and CalAll then recalculates.
 */
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Qtxm
{
    public class JsshSpxcqz : JsshQtxmBase, IJsshSpxcqz
    {
        /// <summary>
        /// Returns an empty SpxcqzJsCommon for a null row; otherwise returns the row's JS or SH
        /// calculation object, first switching CurrentGc when a non-empty gcGuid is given.
        /// </summary>
        protected virtual SpxcqzJsCommon GetSpxcqzCommon(ZaoJia_GC_Spxcqz spxcqz, string gcGuid = "")
        {
            if (spxcqz == null)
                return new SpxcqzJsCommon();
            if (!String.IsNullOrEmpty(gcGuid))
                CurrentGc = _comFunc.Gc(gcGuid);
            return CurrentGc.IsJs() ? spxcqz.GetJsCommon() : spxcqz.GetShCommon();
        }


        /// <summary>
        /// Logger tagged with this class's type, created once per instance.
        /// </summary>
        protected Alvorio.NetCore.Factory.IEpLog EpLog { get; } = new Alvorio.NetCore.Factory.EpLog(typeof(JsshSpxcqz));

        /// <summary>
        /// Public entry with the arguments in the opposite order; it delegates to the protected
        /// overload above.
        /// </summary>
        public virtual SpxcqzJsCommon GetSpxcqzCommon(string gcGuid, ZaoJia_GC_Spxcqz spxcqz)
        {
            return GetSpxcqzCommon(spxcqz, gcGuid);
        }


        /// <summary>
        /// 计算属性是否可以编辑 现场签证的编辑计算属性后，签证金额字段是不可编辑的。
        /// </summary>
        /// <param name="arrYsBoundName">预算属性，可编辑</param>
        /// <param name="arrJsshBoundName">计算属性，可编辑</param>
        public void CanEdit_Spxcqz(string gcGuid, ZaoJia_GC_Spxcqz selSpxcqz, out string[] arrYsBoundName, out string[] arrJsshBoundName)
        {
            CurrentGc = _comFunc.Gc(gcGuid);
            // Both lists start empty and are replaced in every branch below.
            arrYsBoundName = new string[] { };
            arrJsshBoundName = new string[] { };
            GetSpxcqzCommon(selSpxcqz);
            // JS projects lock Xh, Mc and Dw for rows that are IsJsHtn; other projects do this
            // only when the project IsOnlyJssh and the row IsShHtn, and add ZjSm to the editable
            // calculation columns.
            if (CurrentGc.IsJs())
            {
                if (selSpxcqz.IsJsHtn())//返填暂估价，计算属性仅能编辑 sl dj
                {
                    arrYsBoundName = new string[] { "Bz" };
                    arrJsshBoundName = new string[] { "Sl", "Dj" };
                }
                else
                {
                    arrYsBoundName = new string[] { "Xh", "Mc", "Dw", "Bz" };
                    arrJsshBoundName = new string[] { "Sl", "Dj" };
                }
            }
            else
            {
                if (CurrentGc.IsOnlyJssh() && selSpxcqz.IsShHtn())//返填暂估价，计算属性仅能编辑 sl dj zjsm
                {
                    arrYsBoundName = new string[] { "Bz" };
                    arrJsshBoundName = new string[] { "Sl", "Dj", "ZjSm" };
                }
                else
                {
                    arrYsBoundName = new string[] { "Xh", "Mc", "Dw", "Bz" };
                    arrJsshBoundName = new string[] { "Sl", "Dj", "ZjSm" };
                }
            }
        }

        /// <summary>
        /// 现场签证编辑实时计算
        /// </summary>
        /// <param name="args">arg0 id，arg1 propertyName , arg2 oldValue, arg3 newvalue</param>
        [MethodCallbackRefresh, AutoTestMethod]
        public virtual string CellEditEnded_Spxcqz(string gcGuid, params object[] args)
        {
            // The lists are reloaded from the project on each call, so the shared fields match
            // this gcGuid.
            CurrentGc = _comFunc.Gc(gcGuid);
            LstQtxm = CurrentGc.GcData(EpDataType.其他项目, false) as ListEx<ZaoJia_GC_Qtxm>;
            LstSpxcqz = CurrentGc.GcData(EpDataType.现场签证, false) as ListEx<ZaoJia_GC_Spxcqz>;
            var spxcqzId = Convert.ToInt32(args[0]);
            var spxcqz = LstSpxcqz.FirstOrDefault(o => o.Id == spxcqzId);
            // An unknown id returns null, and nothing is changed or recalculated.
            if (spxcqz == null)
                return null;
            var colName = args[1].ToString();
            var e_OldValue = args[2];
            var e_Newvalue = args[3];
            var message = string.Empty;
            var spxcqzjsjgv = GetSpxcqzCommon(spxcqz);
            // The new value is written by property name into the JS or SH object before the undo
            // batch opens, so the cases below see the edited value.
            _comFunc.SetPropertyValue<SpxcqzJsCommon>(spxcqzjsjgv, colName, e_Newvalue);
            using (var batch = new MonitoredUndo.UndoBatch(CurrentGc, "编辑现场索赔", QtxmUndoRedoCallBack))
            {
                // Hj is read before the cases below change it, so its change notification carries
                // the previous total.
                var oldHj = GetSpxcqzCommon(spxcqz).Hj;
                switch (colName)
                {
                    case "Sl":
                        // Sl is rounded to the PreGcl precision, and the total is then rebuilt;
                        // for example, Sl 3 and Dj 12.5 give Hj 37.5.
                        GetSpxcqzCommon(spxcqz).Sl = GetSpxcqzCommon(spxcqz).Sl.Round(CurrentGc.GetPrecision("PreGcl"));
                        GetSpxcqzCommon(spxcqz).Hj = (GetSpxcqzCommon(spxcqz).Sl * GetSpxcqzCommon(spxcqz).Dj).Round(CurrentGc.GetPrecision("PreQtxm"));
                        // The property name sent to ChangeFactory is the GetStrCommon prefix for
                        // this data type plus the column name.
                        Alvorio.NetCore.Factory.GlobalData.ChangeFactory.OnChanging(CurrentGc, spxcqz, GetStrCommon(EpDataType.现场签证) + "Hj", oldHj, GetSpxcqzCommon(spxcqz).Hj);
                        break;
                    case "Dj":
                        GetSpxcqzCommon(spxcqz).Dj = GetSpxcqzCommon(spxcqz).Dj.Round(CurrentGc.GetPrecision("PreQtxm"));
                        GetSpxcqzCommon(spxcqz).Hj = (GetSpxcqzCommon(spxcqz).Sl * GetSpxcqzCommon(spxcqz).Dj).Round(CurrentGc.GetPrecision("PreQtxm"));
                        Alvorio.NetCore.Factory.GlobalData.ChangeFactory.OnChanging(CurrentGc, spxcqz, GetStrCommon(EpDataType.现场签证) + "Hj", oldHj, GetSpxcqzCommon(spxcqz).Hj);
                        break;
                    // Qfid needs no derived value; it only gets the general notification below.
                    case "Qfid":
                        break;
                }

                // Every edit, including columns with no case above, reports the edited column with
                // the caller's old and new values.
                Alvorio.NetCore.Factory.GlobalData.ChangeFactory.OnChanging(CurrentGc, spxcqz, GetStrCommon(EpDataType.现场签证) + colName, e_OldValue, e_Newvalue);
                ResetDbShState(spxcqz);
            }
            // CalAll runs after the batch is disposed, so it sees the finished row.
            CalAll();
            return message;
        }
       

        [MethodCallbackRefresh]
        [AutoTestMethod]
        public virtual int ApplySpxcqzFromOther(string gcGuid, IList<ZaoJia_GC_Spxcqz> lstItems, short qfid)
        {
            CurrentGc = _comFunc.Gc(gcGuid);
            _qtxmFunc = Alvorio.ZaoJia.NetCore.StandardFunctions.QtxmFunctions_STD.GetInstance(gcGuid);
            LstSpxcqz = CurrentGc.GcData(EpDataType.现场签证, false) as ListEx<ZaoJia_GC_Spxcqz>;
            var spxcqzs = new List<ZaoJia_GC_Spxcqz>();
            // A null or empty list returns 1 without opening an undo batch.
            if (lstItems == null || lstItems.Count == 0)
                return 1;
            foreach (var item in lstItems)
            {
                // Each source item is deep-copied and given the target qfid, so all inserted rows
                // share one Qfid.
                var item2 = item.DeepCopyObj();
                item2.Qfid = qfid;
                spxcqzs.Add(item2);
            }
            using (var batch = new MonitoredUndo.UndoBatch(CurrentGc, "应用索赔现场签证模板", QtxmUndoRedoCallBack))
            {
                // The sentinel value makes the first row always take the group-change branch.
                short curQfid = -9999;
                var index = 0;
                bool existsLastQf = false;
                spxcqzs.ForEach(o =>
                {
                    if (o.Qfid != curQfid)
                    {
                        // A new Qfid that already has rows takes the position of its first row,
                        // and all its old rows are removed. With [A(1), B(2), C(2), D(3)] and two
                        // rows for Qfid 2, the first goes in at index 1, giving [A, X1, D], and
                        // the second goes in at index 2.
                        var tmpSpxcqz = LstSpxcqz.FirstOrDefault(obj => obj.Qfid == o.Qfid);
                        if (tmpSpxcqz != null)
                        {
                            curQfid = o.Qfid;
                            index = LstSpxcqz.IndexOf(tmpSpxcqz);
                            LstSpxcqz.RemoveAll(s => s.Qfid == curQfid);
                            existsLastQf = true;
                        }
                        else
                        {
                            curQfid = o.Qfid;
                            // A Qfid with no rows yet is appended at the end of the list.
                            index = LstSpxcqz.Count;
                            existsLastQf = true;
                        }
                    }
                    else
                    {
                        existsLastQf = true;
                        // Later rows in the same group go in right after the one before them.
                        index++;
                    }
                    if (existsLastQf)
                    {
                        // Each copy gets a new data id before it is inserted.
                        CurrentGc.SetDataID(o);
                        LstSpxcqz.Insert(index, o);
                    }
                    // Copies the stored Sl and Dj of every copy into its JS or SH object and
                    // recomputes Hj with the PreQtxm precision.
                    foreach (var z in spxcqzs)
                    {
                        GetSpxcqzCommon(z).Sl = z.Sl;
                        GetSpxcqzCommon(z).Dj = z.Dj;
                        GetSpxcqzCommon(z).Hj = (GetSpxcqzCommon(z).Sl * GetSpxcqzCommon(z).Dj).Round(CurrentGc.GetPrecision("PreQtxm"));
                    }
                });
                CalAll();
            }
            // Returns 1 whether or not any rows were inserted.
            return 1;
        }
    }
}
