/*
 * Base for budget calculators. Its public *Override entry points remove items whose config reports
 * IsHtn and then pass the rest to abstract steps that a subclass implements. CalcOverride runs the
 * main calculation inside a property-injection scope for the project, logs any failure and returns
 * false. The per-quota entry points run only when the calculation cache approves the quota.
 * Several hooks do nothing or return true so that subclasses can replace them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Interfaces;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Models;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.StandardFunctions;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Calculate
{
    /// <summary>
    /// 预算计算重写
    /// </summary>
    public abstract class YsCalculateOverride
    {
        private CommonFunctions_STD _commonFunctionsStd;
        /// <summary>
        /// Fetched once per instance on first use.
        /// </summary>
        protected CommonFunctions_STD CommonFunctionStd => _commonFunctionsStd ?? (_commonFunctionsStd = CommonFunctions_STD.GetInstance());

        private IEpLog _log;
        /// <summary>
        /// Tagged with the runtime type, so log entries name the concrete subclass.
        /// </summary>
        protected IEpLog Log => _log ?? (_log = new EpLog(this.GetType()));

        /// <summary>
        /// 预算计算配置
        /// </summary>
        protected IYsCalculateConfig Config { get; }

        /// <summary>
        /// 构造函数
        /// </summary>
        protected YsCalculateOverride(IYsCalculateConfig config)
        {
            this.Config = config;
        }

        public abstract Dictionary<string, Func<CalcCache, decimal>> ruleQfbl { get; set; }

        /// <summary>
        /// 计算主方法重写
        /// </summary>
        public virtual bool CalcOverride<T>(string gcGuid, List<T> delist, List<T> qdlist, EnumCal ecal, bool needCheck = false) where T : ZaoJia_GC_Zhys
        {
            // This check sits outside the try block, so a missing config reaches the caller as an
            // exception instead of a logged false.
            if (Config == null)
            {
                throw new Exception("预算计算配置不允许为空！");
            }
            // The project's injection config stays active for the whole of Calc. It is disposed
            // whether Calc returns normally or throws.
            using (PropertyInjectHelpers.UsingPropertyInjectConfig(CommonFunctionStd.Gc(gcGuid), Config.PropertyConfig))
            {
                try
                {
                    // Reassigning the parameters builds new filtered lists, so the caller's lists
                    // are not changed. For example, three items with one IsHtn leave Calc with
                    // two.
                    delist = delist.Where(IsNeedCalZhys).ToList();
                    qdlist = qdlist.Where(IsNeedCalZhys).ToList();
                    return Calc(gcGuid, delist, qdlist, ecal, needCheck);
                }
                catch (Exception exception)
                {
                    // Every exception from filtering or Calc ends up here, so a false result can
                    // mean either a logged failure or Calc's own false.
                    Log.Error("YsCalculateOverride-CalcOverride", exception);
                    return false;
                }
            }
        }

        public abstract bool Calc<T>(string gcGuid, List<T> delist, List<T> qdlist, EnumCal ecal,
            bool needCheck = false) where T : ZaoJia_GC_Zhys;

        public abstract CalcCache GetCalcCache(string gcGuid);


        /// <summary>
        /// 计算方法重写
        /// </summary>
        public virtual void CalFenBu_ListOverride<T>(string gcGuid, List<T> fenbulist) where T : ZaoJia_GC_Zhys
        {
            // Uses the same IsHtn filter as CalcOverride but has no injection scope and no catch,
            // so exceptions propagate to the caller.
            fenbulist = fenbulist.Where(IsNeedCalZhys).ToList();
            CalFenBu_List(gcGuid, fenbulist);
        }

        public virtual void CalTop_ListOverride<T>(string gcGuid, List<T> fenbulist) where T : ZaoJia_GC_Zhys
        {
            fenbulist = fenbulist.Where(IsNeedCalZhys).ToList();
            CalTop_List(gcGuid, fenbulist);
        }

        public virtual void CalzjCs_ListOverride<T>(string gcGuid, List<T> zjcslist) where T : ZaoJia_GC_Zhys
        {
        }

        public virtual void CalSingleDezcOverride(string gcGuid, ZaoJia_GC_Zhys de, ZaoJia_GC_Dezc dezc,
            CalcData_Dezc caldata, decimal sl_de)
        {
            if (dezc != null)
            {
                // A null cache yields null, and null != true, so the quota is skipped. A null dezc
                // bypasses this check entirely.
                if (GetCalcCache(gcGuid)?.GcStateFun.IsCalThisDezc(dezc) != true)
                    return;
            }
            CalSingleDezc(gcGuid, de, dezc, caldata, sl_de);
        }

        public virtual void CalSingleDezc_PerOverride(string gcGuid, ZaoJia_GC_Zhys de, ZaoJia_GC_Dezc dezc,
            CalcData_Dezc caldata, decimal sl_de,
            HashSet<int> listper)
        {
            if (dezc != null)
            {
                // Same rule as CalSingleDezcOverride, applied to the calculation limited to
                // listper.
                if (GetCalcCache(gcGuid)?.GcStateFun.IsCalThisDezc(dezc) != true)
                    return;
            }
            CalSingleDezc_Per(gcGuid, de, dezc, caldata, sl_de, listper);
        }

        public virtual bool CalAllQtxmOverride(string gcGuid)
        {
            // Returns true without calling CalAllQtxm.
            return true;
        }

        public virtual void InitialQfblOverride()
        {
            // Replaces the dictionary rather than clearing it, so rules added earlier are dropped.
            ruleQfbl = new Dictionary<string, Func<CalcCache, decimal>>();
        }

        public virtual void SetQfblValueOverride(Int16 qfid, string mc, ZaoJia_GC_Jjcx jjcx)
        {
        }

        /// <summary>
        /// 重新计算单位工程汇总
        /// </summary>
        public virtual bool CalDwhzDetailOverride(string gcGuid)
        {
            // Reports success without recalculating anything.
            return true;
        }

        public virtual void CalXMTreeOverride(string gcGuid)
        {
        }

        /// <summary>
        /// 设置人材机汇总begin
        /// </summary>
        public virtual void SetRcjhzRefOverride(ZaoJia_GcBase gc)
        {
        }


        /// <summary>
        /// 设置设备材料属性
        /// </summary>
        public virtual void SetZbclRefOverride(ZaoJia_GcBase gc)
        {
        }

        /// <summary>
        /// 更新设备材料
        /// </summary>
        public virtual void UpDateZbclOverride(ZaoJia_GcBase gc)
        {
        }

        /// <summary>
        /// 计算人材机费，价差，取费
        /// </summary>
        public virtual void CalRcjHzOverride(string gcGuid, ZaoJia_GcBase gc)
        {
        }

        /// <summary>
        /// True means the item is calculated. Config must be non-null here, and only CalcOverride
        /// checks that.
        /// </summary>
        protected bool IsNeedCalZhys(ZaoJia_GC_Zhys zhys)
        {
            return !Config.CheckIsHtn(zhys);
        }

        protected abstract void CalSingleDezc(string gcGuid, ZaoJia_GC_Zhys de, ZaoJia_GC_Dezc dezc, CalcData_Dezc caldata, decimal sl_de);

        protected abstract void CalSingleDezc_Per(string gcGuid, ZaoJia_GC_Zhys de, ZaoJia_GC_Dezc dezc, CalcData_Dezc caldata, decimal sl_de,
            HashSet<int> listper);
        public abstract void CalFenBu_List<T>(string gcGuid, List<T> fenbulist) where T : ZaoJia_GC_Zhys;
        public abstract void CalTop_List<T>(string gcGuid, List<T> fenbulist) where T : ZaoJia_GC_Zhys;

        public abstract bool CalAllQtxm(string gcGuid);
    }
}
