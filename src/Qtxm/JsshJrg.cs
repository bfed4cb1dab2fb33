/*
 * Edits, inserts, replaces and bulk-applies ZaoJia_GC_Jrg rows in the LstJrg list of the project
 * resolved from gcGuid. Each public entry point first sets the inherited CurrentGc, LstJrg and
 * LstQtxm from gcGuid, and later steps rely on that shared state. Quantity, unit price and total
 * are read and written through GetJrgCommon, which picks the JS or SH value set of a row from
 * CurrentGc. Changes run inside an UndoBatch with QtxmUndoRedoCallBack, are recorded with
 * ChangeFactory.OnChanging, and most paths end with CalAll to recompute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using static Alvorio.NetCore.Factory.GlobalData;
using Alvorio.NetCore.Factory.Helpers;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using MonitoredUndo;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Qtxm
{
    /// <summary>
    /// 绑定计日工
    /// </summary>
    public class JsshJrg : JsshQtxmBase, IJsshJrg
    {
        protected IEpLog EpLog { get; } = new EpLog(typeof(JsshJrg));
        #region 内部方法

        /// <summary>
        /// Returns the value set of the row that matches the current mode: GetJsCommon when
        /// CurrentGc.IsJs(), otherwise GetShCommon. A null row gives a fresh JrgJsCommon that
        /// belongs to no row, so writes to it change nothing. A non-empty gcGuid also replaces the
        /// shared CurrentGc as a side effect.
        /// </summary>
        protected virtual JrgJsCommon GetJrgCommon(ZaoJia_GC_Jrg jrg, string gcGuid = "")
        {
            if (jrg == null)
            {
                return new JrgJsCommon();
            }

            if (!string.IsNullOrEmpty(gcGuid))
            {
                CurrentGc = _comFunc.Gc(gcGuid);
            }

            if (CurrentGc.IsJs())
            {
                return jrg.GetJsCommon();
            }
            else
            {
                return jrg.GetShCommon();
            }
        }

        /// <summary>
        /// Public overload that takes the arguments in the other order and delegates unchanged.
        /// </summary>
        public virtual JrgJsCommon GetJrgCommon(string gcGuid, ZaoJia_GC_Jrg jrg)
        {
            return GetJrgCommon(jrg, gcGuid);
        }

        /// <summary>
        /// Fills two out arrays with the names of editable fields: arrYsBoundName for the budget
        /// fields and arrJsshBoundName for the fields bound to the JS/SH value set. CurrentGc must
        /// be set first because the branches depend on its mode.
        /// </summary>
        public void CanEdit_Jrg(string gcGuid, ZaoJia_GC_Jrg selJrg, out string[] arrYsBoundName, out string[] arrJsshBoundName)
        {
            CurrentGc = _comFunc.Gc(gcGuid);
            arrYsBoundName = new string[0];
            arrJsshBoundName = new string[0];
            var jrgCommon = GetJrgCommon(selJrg);
            // In JS mode, ZjSm is never editable, and IsJsHtn rows keep only Bz editable on the
            // budget side.
            if (CurrentGc.IsJs())
            {
                if (selJrg.IsJsHtn())
                {
                    arrYsBoundName = new string[] { "Bz" };//工程量预算绑定字段数组                    
                    arrJsshBoundName = new string[] { "Sl", "Dj" };//工程量校正计算绑定字段数组                    
                }
                else
                {
                    arrYsBoundName = new string[] { "Xh", "Bh", "Mc", "Dw", "Bz", };//工程量预算绑定字段数组                    
                    arrJsshBoundName = new string[2] { "Sl", "Dj" };//工程量校正计算绑定字段数组                    
                }
            }
            else if (CurrentGc.IsOnlyJssh() && selJrg.IsShHtn())
            {
                arrYsBoundName = new string[] { "Bz" };//工程量预算绑定字段数组                    
                arrJsshBoundName = new string[] { "Sl", "Dj", "ZjSm" };//工程量校正计算绑定字段数组                    
            }
            else
            {
                arrYsBoundName = new string[] { "Xh", "Bh", "Mc", "Dw", "Bz", };//工程量预算绑定字段数组                    
                arrJsshBoundName = new string[] { "Sl", "Dj", "ZjSm" };//工程量校正计算绑定字段数组                    
            }
        }

        /// <summary>
        /// 单元内容编辑提交事件（保存预算文件中该数据数值）
        /// </summary>
        /// <param name="gcGuid">工程GUID</param>
        /// <param name="args">0:jrg.Id,1:要变更的属性名，2：oldVal 3:newVal</param>
        /// <returns></returns>
        [MethodCallbackRefresh]
        [AutoTestMethod]
        public virtual string CellEditEnded_Jrg(string gcGuid, params object[] args)
        {

            #region 处理不作为与校正文件绑定的属性
            CurrentGc = _comFunc.Gc(gcGuid);
            LstQtxm = CurrentGc.GcData(EpDataType.eQtxm) as ListEx<ZaoJia_GC_Qtxm>;
            LstJrg = CurrentGc.GcData(EpDataType.eJrg) as ListEx<ZaoJia_GC_Jrg>;

            // args must hold at least four items: the id, the property name, the old value and the
            // new value. An id that matches no row in LstJrg ends the call with null.
            int jrgId = Convert.ToInt32(args[0]);
            ZaoJia_GC_Jrg jrg = LstJrg.FirstOrDefault(o => o.Id == jrgId);
            if (jrg == null)
            {
                return null;
            }

            string propertyName = args[1].ToString();
            object oldVal = args[2];
            object newVal = args[3];
            // Values are compared by their string form, so old 2 and new "2" count as unchanged.
            // In that case, or when newVal is null, nothing is written, recorded or recalculated.
            if (newVal == null || oldVal?.ToString() == newVal?.ToString())
            {
                return null;
            }

            string resultInfo = string.Empty;
            // Dj and Hj are rounded with PreQtxm, while Sl is rounded with PreGcl.
            int precision = CurrentGc.GetPrecision("PreQtxm");

            using (new UndoBatch(CurrentGc, "编辑计日工", QtxmUndoRedoCallBack))
            {
                // The property is set by name on the mode-specific value set. oldHj is read after
                // this write but before Hj is recomputed below, so it still holds the previous
                // total.
                _comFunc.SetPropertyValue(GetJrgCommon(jrg), propertyName, newVal);
                decimal oldHj = GetJrgCommon(jrg).Hj;

                //特殊属性赋值
                switch (propertyName)
                {
                    // Editing Sl or Dj rederives Hj as Sl*Dj. For example, Sl 2.5 and Dj 4 give Hj
                    // 10, and that total change is recorded separately.
                    case "Sl":
                        GetJrgCommon(jrg).Sl = GetJrgCommon(jrg).Sl.Round(CurrentGc.GetPrecision("PreGcl"));
                        GetJrgCommon(jrg).Hj = (GetJrgCommon(jrg).Sl * GetJrgCommon(jrg).Dj).Round(precision);
                        ChangeFactory.OnChanging(CurrentGc, jrg, GetStrCommon(EpDataType.eJrg) + "Hj", oldHj, GetJrgCommon(jrg).Hj);
                        break;
                    case "Dj":
                        GetJrgCommon(jrg).Dj = GetJrgCommon(jrg).Dj.Round(precision);
                        GetJrgCommon(jrg).Hj = (GetJrgCommon(jrg).Sl * GetJrgCommon(jrg).Dj).Round(precision);
                        ChangeFactory.OnChanging(CurrentGc, jrg, GetStrCommon(EpDataType.eJrg) + "Hj", oldHj, GetJrgCommon(jrg).Hj);
                        break;
                }

                //通用属性赋值
                ChangeFactory.OnChanging(CurrentGc, jrg, GetStrCommon(EpDataType.eJrg) + propertyName, oldVal, newVal);
                this.ResetDbShState(jrg);
            }
            // Runs after the undo batch has closed. A successful edit returns an empty string.
            CalAll();//计算全部

            return resultInfo;
            #endregion
        }
        #endregion

        /// <summary>
        /// 插入计日工
        /// </summary>
        /// <param name="gcGuid"></param>
        /// <param name="selectedJrgId"></param>
        /// <param name="rcjmx"></param>
        /// <returns></returns>
        [AutoTestMethod]
        public virtual int InsertRcjToJrg(string gcGuid, int selectedJrgId, List<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>> rcjmx)
        {
            // The returned code is -1 when the selected row is missing, 1 when its category is not
            // allowed and 0 on success. BeforeInsertRcjToJrg also sets CurrentGc and LstJrg, which
            // the batch and the insert below rely on.
            var result = BeforeInsertRcjToJrg(gcGuid, selectedJrgId, rcjmx);
            if (result.Item1 != 0)
            {
                return result.Item1;
            }
            using (new UndoBatch(CurrentGc, "插入计日工", QtxmUndoRedoCallBack))
            {
                // Item3 is the target index and Item2 is the prepared row. No CalAll follows an
                // insert.
                LstJrg.Insert(result.Item3, result.Item2);
            }
            return 0;
        }

        /// <summary>
        /// 插计日工
        /// </summary>
        /// <param name="gcGuid"></param>
        /// <param name="selectedJrgId"></param>
        /// <param name="rcjmx"></param>
        /// <returns></returns>
        public virtual Tuple<int, ZaoJia_GC_Jrg, int> BeforeInsertRcjToJrg(string gcGuid, int selectedJrgId, List<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>> rcjmx)
        {
            CurrentGc = _comFunc.Gc(gcGuid);
            _qtxmFunc = QtxmFunctions_STD.GetInstance(gcGuid);
            bDianZiBiao = _comFunc.GetDianZiBiao(CurrentGc.ProjectGcGuid);
            LstJrg = CurrentGc.GcData(EpDataType.eJrg) as ListEx<ZaoJia_GC_Jrg>;
            LstQtxm = (CurrentGc.GcData(EpDataType.eQtxm) as ListEx<ZaoJia_GC_Qtxm>);
            var selectedJrg = LstJrg.FirstOrDefault(o => o.Id == selectedJrgId);
            string csfs = GlobalZaoJia.ZaoJiaData[CurrentGc.ProjectGcGuid].LstXmTree[0].GetValue("XMGK", "YgzCsfs");
            int precision = CurrentGc.GetPrecision("PreQtxm");
            if (selectedJrg == null)
            {
                return new Tuple<int, ZaoJia_GC_Jrg, int>(-1, null, -1);
            }
            short jrgXmlb = _qtxmFunc.GetXmlb(selectedJrg.Xmlb);
            int jrgIdx = LstJrg.IndexOf(selectedJrg);
            // For Xmlb 4, 5 or 6 the new row goes after the selected one. Otherwise it takes the
            // selected row's index, and Insert pushes the selected row down by one.
            if (new[] { (short)4, (short)5, (short)6 }.Contains(selectedJrg.Xmlb)) jrgIdx += 1;
            // The category derived by GetXmlb must be one that GetJrgXmlb allows, or the call
            // returns code 1 with no row.
            if (!_qtxmFunc.GetJrgXmlb().Contains(jrgXmlb))
            {
                return new Tuple<int, ZaoJia_GC_Jrg, int>(1, null, -1);
            }
            ZaoJia_GC_Jrg newObj = _qtxmFunc.GetDefaultJrg(jrgXmlb, IsDqfHb);
            newObj.Qfid = selectedJrg.Qfid;
            // Only the first entry of rcjmx is used. Its result is ignored, so an empty list
            // leaves the default row unfilled.
            DealJrgByRcj(newObj, rcjmx, csfs, precision);
            return new Tuple<int, ZaoJia_GC_Jrg, int>(0, newObj, jrgIdx);
        }

        /// <summary>
        /// 替换计日工内容
        /// </summary>
        /// <param name="gcGuid"></param>
        /// <param name="selectedJrgId"></param>
        /// <param name="rcjmx"></param>
        /// <returns></returns>
        [AutoTestMethod]
        public virtual object ReplaceRcjToJrg(string gcGuid, int selectedJrgId, List<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>> rcjmx)
        {
            CurrentGc = _comFunc.Gc(gcGuid);
            _qtxmFunc = QtxmFunctions_STD.GetInstance(gcGuid);
            LstJrg = CurrentGc.GcData(EpDataType.eJrg) as ListEx<ZaoJia_GC_Jrg>;
            LstQtxm = (CurrentGc.GcData(EpDataType.eQtxm) as ListEx<ZaoJia_GC_Qtxm>);
            var selectedJrg = LstJrg.FirstOrDefault(o => o.Id == selectedJrgId);
            bool isCanDeal = false;
            int type = 1;
            // Case 1 edits the row in place when the project is JS and the row is not IsJsHtn.
            // Case 2 applies in SH or YS-SH mode to a row with IsHasNoSsData: a fresh row is
            // inserted and the old row is removed. Every other combination returns null.
            if (CurrentGc.IsJs() && !selectedJrg.IsJsHtn()) { isCanDeal = true; }
            if (!isCanDeal)
            {
                if (CurrentGc.IsSh() || CurrentGc.IsYsSh())
                {
                    if (selectedJrg.IsHasNoSsData())
                    {
                        isCanDeal = true;
                        type = 2;
                    }
                }
            }
            if (!isCanDeal)
            {
                return null;
            }
            string csfs = GlobalZaoJia.ZaoJiaData[CurrentGc.ProjectGcGuid].LstXmTree[0].GetValue("XMGK", "YgzCsfs");
            int precision = CurrentGc.GetPrecision("PreQtxm");
            if (rcjmx != null)
            {
                if (type == 2)
                {
                    using (new UndoBatch(CurrentGc, "替换计日工", QtxmUndoRedoCallBack))
                    {
                        // This call reloads the shared state inside the batch. The old row is
                        // removed by reference, so it does not matter whether the insert index
                        // came before or after it.
                        var result = BeforeInsertRcjToJrg(gcGuid, selectedJrgId, rcjmx);
                        if (result.Item1 != 0)
                        {
                            return null;
                        }
                        LstJrg.Insert(result.Item3, result.Item2);
                        LstJrg.Remove(selectedJrg);
                    }
                }
                else //直接替换属性
                {
                    using (new UndoBatch(CurrentGc, "替换计日工", QtxmUndoRedoCallBack))
                    {
                        // needUndo is true so that each overwritten value is recorded. An empty
                        // list returns 0 and skips CalAll.
                        var result = DealJrgByRcj(selectedJrg, rcjmx, csfs, precision, true);
                        if (result == false)
                        {
                            return 0;
                        }
                    }
                }
                CalAll();
            }
            // A null rcjmx also reaches this point and returns 1 without any change.
            return 1;
        }

        /// <summary>
        /// Accepts only a non-empty List of Dezc/Rcj tuples and applies the Rcj of the first tuple.
        /// A null or empty list, or any other type, returns false.
        /// </summary>
        protected bool DealJrgByRcj(ZaoJia_GC_Jrg selectedJrg, object rcjmx, string csfs, int presion, bool needUndo = false)
        {
            List<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>> rcbInfos = rcjmx as List<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>>;
            if (rcbInfos != null && rcbInfos.Count > 0)
            {
                SetJrgByRcj(selectedJrg, rcbInfos[0].Item2, csfs, presion, needUndo);
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies the name, code, unit, factor and prices from mx onto the row. The old values are
        /// captured first because the undo records need them when needUndo is true.
        /// </summary>
        protected virtual void SetJrgByRcj(ZaoJia_GC_Jrg selectedJrg, ZaoJia_Rcj mx, string csfs, int presion, bool needUndo = false)
        {
            if (selectedJrg == null || mx == null)
            {
                return;
            }

            string oldMc = selectedJrg.Mc;
            string oldBh = selectedJrg.Bh;
            string oldDw = selectedJrg.Dw;
            Decimal oldTzxs = selectedJrg.Tzxs;
            Decimal oldHsj = selectedJrg.HsXxj;
            Decimal oldDj = GetJrgCommon(selectedJrg).Dj;
            Decimal oldHj = GetJrgCommon(selectedJrg).Hj;
            var mxMc = IOFunctions_STD.GetInstance().Decrypt(mx.Mc2);
            // A non-blank Gg is appended to the name after a space, so a name "A" with Gg "B"
            // becomes "A B".
            if (mx.Gg.Trim() != string.Empty)
            {
                selectedJrg.Mc = string.Join(" ", mxMc, mx.Gg);
            }
            else
            {
                selectedJrg.Mc = mxMc;
            }
            selectedJrg.Bh = mx.Bh;
            selectedJrg.Dw = mx.Dw;
            selectedJrg.Tzxs = mx.Tzxs;
            selectedJrg.HsXxj = _comFunc.GetHsj(mx.Xxj, selectedJrg.Tzxs, csfs, presion);//计算含税单价=除税单价*调整系数
            // Dj takes mx.Xxj unrounded. Hj is rounded with PreQtxm instead of the presion
            // argument.
            GetJrgCommon(selectedJrg).Dj = mx.Xxj;
            GetJrgCommon(selectedJrg).Hj = (GetJrgCommon(selectedJrg).Dj * GetJrgCommon(selectedJrg).Sl).Round(CurrentGc.GetPrecision("PreQtxm"));

            // The insert path leaves needUndo false, so only the in-place replace records changes.
            // Row fields use plain names, while Dj and Hj use the common-set prefix.
            if (needUndo)
            {
                ChangeFactory.OnChanging(CurrentGc, selectedJrg, "Mc", oldMc, selectedJrg.Mc);
                ChangeFactory.OnChanging(CurrentGc, selectedJrg, "Bh", oldBh, selectedJrg.Bh);
                ChangeFactory.OnChanging(CurrentGc, selectedJrg, "Dw", oldDw, selectedJrg.Dw);

                ChangeFactory.OnChanging(CurrentGc, selectedJrg, "Tzxs", oldTzxs, selectedJrg.Tzxs);
                ChangeFactory.OnChanging(CurrentGc, selectedJrg, "HsXxj", oldHsj, selectedJrg.HsXxj);
                ChangeFactory.OnChanging(CurrentGc, selectedJrg, GetStrCommon(EpDataType.eJrg) + "Dj", oldDj, GetJrgCommon(selectedJrg).Dj);
                ChangeFactory.OnChanging(CurrentGc, selectedJrg, GetStrCommon(EpDataType.eJrg) + "Hj", oldHj, GetJrgCommon(selectedJrg).Hj);
            }
        }
        #region 应用模板计日工
        /// <summary>
        /// 应用来自其他计日工
        /// </summary>
        /// <param name="gcGuid"></param>
        /// <param name="lstItems"></param>
        /// <param name="qfid"></param>
        /// <param name="YgzJsfs_wgc"></param>
        /// <returns></returns>
        [MethodCallbackRefresh]
        [AutoTestMethod]
        public virtual int ApplyJrgFromOther(string gcGuid, IList<ZaoJia_GC_Jrg> lstItems, short qfid, string YgzJsfs_wgc)
        {
            CurrentGc = _comFunc.Gc(gcGuid);
            string YgzJsfs = CurrentGc.Xm.GetValue("XMGK", "JSFS"); //计日工算法
            string ygzcsfs = CurrentGc.Xm.GetValue("XMGK", "YgzCsfs"); //计日工算法
            _qtxmFunc = QtxmFunctions_STD.GetInstance(gcGuid);
            LstJrg = CurrentGc.GcData(EpDataType.eJrg) as ListEx<ZaoJia_GC_Jrg>;
            List<ZaoJia_GC_Jrg> lstInsert = new List<ZaoJia_GC_Jrg>();
            // A null or empty lstItems returns 1 without changing anything.
            if (lstItems == null || lstItems.Count == 0)
            {
                return 1;
            }

            // Each template row is deep-copied so the source rows stay untouched. Every copy gets
            // the same qfid passed in.
            foreach (ZaoJia_GC_Jrg item in lstItems)
            {
                ZaoJia_GC_Jrg jrg = item.DeepCopyObj();
                jrg.Qfid = qfid;
                _qtxmFunc.SetQtxmOtherPropertyInfo(gcGuid, jrg);
                lstInsert.Add(jrg);
            }

            using (new UndoBatch(CurrentGc, "应用计日工模板", QtxmUndoRedoCallBack))
            {
                short curQfid = -9999;
                int idx = 0;
                bool isFind = false;
                foreach (ZaoJia_GC_Jrg ch in lstInsert)
                {

                    // The row's own values are copied into the mode-specific value set. Jsgs is
                    // copied as well, but only for Xmlb 11 or 12.
                    GetJrgCommon(ch).Sl = ch.Sl;
                    GetJrgCommon(ch).Dj = ch.Dj;
                    if (ch.Xmlb == 11 || ch.Xmlb == 12)
                    {
                        GetJrgCommon(ch).Jsgs = ch.Jsgs;
                    }

                    // The first row of a Qfid group takes the index of the first existing row with
                    // that Qfid, and all rows of that group are removed, so the template replaces
                    // the group in place. With no match, the group is appended at the end. Each
                    // later row in the same group goes at idx+1, which keeps the template order.
                    if (ch.Qfid != curQfid)
                    {
                        ZaoJia_GC_Jrg jrg = LstJrg.FirstOrDefault(obj => obj.Qfid == ch.Qfid);
                        if (jrg != null)
                        {
                            curQfid = ch.Qfid;
                            idx = LstJrg.IndexOf(jrg);
                            LstJrg.RemoveAll(o => o.Qfid == curQfid);
                            isFind = true;
                        }
                        else
                        {
                            curQfid = ch.Qfid;
                            idx = LstJrg.Count;
                            isFind = true;
                        }
                    }
                    else
                    {
                        isFind = true;
                        idx += 1;
                    }

                    if (isFind)
                    {
                        // SetDataID runs before each insert so the copy gets an id in this
                        // project.
                        CurrentGc.SetDataID(ch);
                        LstJrg.Insert(idx, ch);
                        // Prices are converted when the target method (YgzJsfs) differs from the
                        // template's method (YgzJsfs_wgc). When the target is "1", the incoming Dj
                        // is treated as HsXxj and Dj is derived with GetCsj. Otherwise Dj is taken
                        // from HsXxj.
                        if (YgzJsfs != YgzJsfs_wgc)
                        {
                            if (YgzJsfs == "1" && YgzJsfs_wgc != "1")
                            {
                                ch.HsXxj = ch.Dj;
                                GetJrgCommon(ch).Sl = ch.Sl;
                                ch.Dj = _comFunc.GetCsj(ch.HsXxj, ch.Tzxs, ygzcsfs, CurrentGc.GetPrecision("PreQtxm"));
                                GetJrgCommon(ch).Dj = ch.Dj;
                                // Hj is recomputed on both the row and its value set. For example,
                                // Sl 2 and Dj 15 give Hj 30.
                                ch.Hj = (ch.Sl * ch.Dj).Round(CurrentGc.GetPrecision("PreQtxm"));
                                GetJrgCommon(ch).Hj = (GetJrgCommon(ch).Sl * GetJrgCommon(ch).Dj).Round(CurrentGc.GetPrecision("PreQtxm"));
                            }
                            else
                            {
                                GetJrgCommon(ch).Sl = ch.Sl;
                                ch.Dj = ch.HsXxj;
                                GetJrgCommon(ch).Dj = ch.Dj;
                                ch.Hj = (ch.Sl * ch.Dj).Round(CurrentGc.GetPrecision("PreQtxm"));
                                GetJrgCommon(ch).Hj = (GetJrgCommon(ch).Sl * GetJrgCommon(ch).Dj).Round(CurrentGc.GetPrecision("PreQtxm"));
                            }
                        }
                    }
                }

                // Unlike the other methods, CalAll here runs inside the undo batch.
                CalAll();//计算全部
            }
            return 1;
        }
        #endregion
    }
}
