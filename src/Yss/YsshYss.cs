/*
 * Budget-audit (YsSh) variant of the save-side zhys service. EditActCal toggles a row's 按实计算 flag
 * inside one undo batch. It adjusts calculation type, base and unit price, recalculates the
 * project and reports each change to the change factory. ChangeShjd switches a whole project
 * between budget and settlement audit. It resets lock and calculation fields on every unit's zhys
 * rows, recalculates each unit, saves all but the current one and then clears undo history.
 * CanEditJjcx and JudgeIsCanDataTrasfer gate editing and data transfer on a row's comparison state
 * and category.
 */
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface.Yss;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Yss
{
    [ServiceImplAttr(typeof(IYss), "YsSh", true)]
    public class YsshYss : Save.JsshYss, IYsshYss
    {

        /// <summary>
        /// 预算审核修改暂估定额
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="zhys"></param>
        /// <param name="propNameValue"></param>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        [StandardFunctions.ViewFunctions.MethodCallBack.MethodCallbackRefresh]
        [StandardFunctions.ViewFunctions.MethodCallBack.AutoTestMethod]
        public virtual void EditActCal(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, string propNameValue, object oldValue, object newValue)
        {
            // The null checks run before the casts below; a value that is not a boxed bool would
            // still throw InvalidCastException.
            if (gc == null || zhys == null || oldValue == null || newValue == null)
            {
                return;
            }

            bool oldActCal = (bool)oldValue;
            bool newActCal = (bool)newValue;

            string recordDescribe = newActCal ? "勾选按实计算" : "取消勾选按实计算";

            //撤销重做
            using (new MonitoredUndo.UndoBatch(gc, recordDescribe))
            {
                // Writes go to the GetShCommon object, while the zhys's own Jsjc, Zhdj, Zhhj, Jsjs
                // and Fl are only read as source values.
                var shCommon = (ZhysJsCommon)zhys.GetShCommon();
                shCommon.ActCal = newActCal;
                GlobalData.ChangeFactory.OnChanging(gc, zhys, $"{zhys.GetJsshPropertyName(gc)}.ActCal", oldActCal, newActCal);


                // Old values are captured before any edit so the notifications after CalAll can
                // pair them with the recalculated values.
                decimal zhdjSaved = shCommon.Dj;
                object jstypeSaved = shCommon.JsType;
                string jsjcSaved = shCommon.Jsjc;
                var lockZhdjStateSaved = zhys.LockZhdj;
                if (zhys.ZhysLb == 2)
                {
                    // For ZhysLb 2, ticking gives JsType 2 and copies Jsjc, Zhdj and Zhhj onto
                    // shCommon, while unticking gives JsType 0.
                    shCommon.JsType = newActCal ? (byte)2 : (byte)0;
                    GlobalData.ChangeFactory.OnChanging(gc, zhys, $"{zhys.GetJsshPropertyName(gc)}.JsType", jstypeSaved,
                        ((ZhysJsCommon)zhys.GetShCommon()).JsType);

                    if (newActCal)
                    {
                        shCommon.Jsjc = zhys.Jsjc;
                        shCommon.Dj = zhys.Zhdj;
                        shCommon.Hj = zhys.Zhhj;
                    }
                    else
                    {
                        shCommon.Fl = zhys.Fl;
                        // On unticking, the base comes from Jsjs rendered as text, together with
                        // the row's Fl.
                        shCommon.Jsjc = zhys.Jsjs.ToString();
                    }
                }
                else if (zhys.ZhysLb == 1)
                {
                    // For ZhysLb 1 only ticking a locked row changes anything: LockZhdjState
                    // becomes false, while unticking leaves the lock untouched.
                    if (newActCal && zhys.LockZhdj)
                    {
                        zhys.LockZhdjState = !newActCal;
                        GlobalData.ChangeFactory.OnChanging(gc, zhys, nameof(zhys.LockZhdjState), lockZhdjStateSaved,
                            zhys.LockZhdj);
                    }
                }

                // Recalculation must precede the Jsjc and Dj notifications so listeners receive
                // the values CalAll produced.
                GlobalZaoJia.ZaoJiaData[gc.ProjectGcGuid].Project.Cal.CalAll(gc.GcGuid, EnumCal.Both);

                GlobalData.ChangeFactory.OnChanging(gc, zhys, $"{zhys.GetJsshPropertyName(gc)}.Jsjc", jsjcSaved,
                    ((ZhysJsCommon)zhys.GetShCommon()).Jsjc);
                GlobalData.ChangeFactory.OnChanging(gc, zhys, $"{zhys.GetJsshPropertyName(gc)}.Dj", zhdjSaved,
                    ((ZhysJsCommon)zhys.GetShCommon()).Dj);
            }
        }

        public void ChangeShjd(string GcGuid, bool IsYssh)
        {
            // An empty guid, an unknown gc or a project missing from ZaoJiaData each return with
            // nothing changed.
            if (string.IsNullOrEmpty(GcGuid))
            {
                return;
            }

            ZaoJia_GcBase curGc = StandardFunctions.CommonStd.Gc(GcGuid);
            if (curGc == null)
            {
                return;
            }


            GlobalZaoJia pj;
            GlobalZaoJia.ZaoJiaData.TryGetValue(curGc.ProjectGcGuid, out pj);
            if (pj != null)
            {
                // The state comes from two flags: comparison-audit projects get YSShDb or SjShDb,
                // and others get YSShPch or SjShPch.
                if (pj.Project.IsDbSh())
                {
                    pj.Project.SetShProjectState(IsYssh ? EnumShProjectState.YSShDb : EnumShProjectState.SjShDb);
                }
                else
                {
                    pj.Project.SetShProjectState(IsYssh ? EnumShProjectState.YSShPch : EnumShProjectState.SjShPch);
                }

                foreach (var g in pj.LstXmTree)
                {
                    var gfl = g.GcData(EpDataType.ZaoJia_GC_Zhys_FL, false);
                    if (gfl != null)
                    {
                        foreach (ZaoJia_GC_Zhys fl in gfl)
                        {
                            // Every FL row is unlocked for budget audit and locked otherwise.
                            fl.LockZhdjState = !IsYssh;
                        }
                    }

                    var gzhtz = g.GcData(EpDataType.ZaoJia_GC_Zhys_ZHTZ, false);
                    if (gzhtz != null)
                    {
                        foreach (ZaoJia_GC_Zhys zhys in gzhtz)
                        {
                            // Cslb 1, ZhysLb 2 rows are rebuilt from GetHtBackup: budget audit
                            // gives JsType 2, ActCal true and the backup Jsjc; otherwise JsType 0,
                            // ActCal false and Jsjs as text.
                            if (zhys.Cslb == 1 && zhys.ZhysLb == 2)
                            {
                                ((ZhysJsCommon)zhys.GetShCommon()).JsType = (byte)(IsYssh ? 2 : 0);
                                ((ZhysJsCommon)zhys.GetShCommon()).Jsjc =
                                    IsYssh ? zhys.GetHtBackup().Jsjc : zhys.GetHtBackup().Jsjs.ToString();
                                ((ZhysJsCommon)zhys.GetShCommon()).Dj = zhys.GetHtBackup().Zhdj;
                                ((ZhysJsCommon)zhys.GetShCommon()).Hj = zhys.GetHtBackup().Zhhj;
                                //预估预算 按实计算为true;基价精度还原时按实计算为false;
                                ((ZhysJsCommon)zhys.GetShCommon()).ActCal = IsYssh ? true : false;
                            }
                            else if (zhys.Cslb == 2)
                            {
                                ((ZhysJsCommon)zhys.GetShCommon()).ActCal = IsYssh;
                                // Cslb 2 rows follow the FL pattern for locking, with ActCal
                                // mirroring the budget flag.
                                zhys.LockZhdjState = !IsYssh;
                            }
                        }
                    }

                    g.CalDwgc();
                    // Every unit is recalculated, but only units other than the current one are
                    // saved and cleared, so the open unit keeps its data loaded.
                    if (g.Id != curGc.Id)
                    {
                        g.SaveAndClearData();
                    }
                }

                // Undo/redo history for all of the project's units is cleared after the bulk
                // change.
                StandardFunctions.XmtreeFunctions_STD.GetInstance().ClearAllDwgcUndoRedo(pj.Project?.GcGuid);
            }
        }

        public YsshYss()
        {
        }


        public override bool CanEditJjcx(ZaoJia_GcBase CurGc, ZaoJia_GC_Zhys curZhys)
        {
            //待对比子不可以编辑
            ZhysShExpand shExpand = curZhys.GetShExpand();
            // Only a row whose comparison state is 待对比 is blocked; a row with no expansion stays
            // editable.
            if (shExpand != null)
            {
                if (EnumDbShState.待对比 == shExpand.DbShState)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// （暂无）判断数据转调条件是否满足
        /// </summary>
        /// <param name="zhys"></param>
        /// <param name="isSsToSd">当前转调方向，审定数据到审核数据为true,审核数据到审定数据为false</param>
        /// <returns></returns>
        public bool JudgeIsCanDataTrasfer(bool isHtn, ZaoJia_GC_Zhys zhys, bool isSsToSd)
        {
            if (zhys == null)
            {
                return false;
            }
            //暂列子目不需要判断
            if (zhys.ZhysLb == 3)
            {
                return true;
            }

            //审定、审核数据转调要求单价相反，所以数据源子目分别为有审核、审定数据的子目
            if (isSsToSd)
            {
                // With isSsToSd true, rows where IsHasNoSsData holds are rejected; with false,
                // rows still 待对比 are rejected.
                if (zhys.IsHasNoSsData())
                {
                    return false;
                }
            }
            else
            {
                if (zhys.GetShExpand().DbShState == EnumDbShState.待对比)
                {
                    return false;
                }
            }

            // Category 0 rows are refused when isHtn is set, and any IsShSpecial row is refused
            // after that.
            if (zhys.ZhysLb == 0 && isHtn)
            {
                return false;
            }

            if (zhys.IsShSpecial())
            {
                return false;
            }

            return true;
        }
    }
}
