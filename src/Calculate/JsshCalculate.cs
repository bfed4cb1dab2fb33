/*
 * Acts as one calculator by running each call on every calculator in `CalList`, in list order.
 * Before each call it points `CurCalculate` at that calculator, so `zaoJiaData` and
 * `GetCalcCacheToMudle` reach whichever calculator is running. After a loop they reach the last
 * calculator, and before any loop has run they reach the first. Boolean methods combine results
 * with short-circuit `&&`. Once one calculator returns false, the later ones are skipped for that
 * call, although `CurCalculate` still moves on to them. Void methods always call every calculator.
 */
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Calculate
{
    public class JsshCalculate : ICalculate
    {
        /// <summary>
        /// Holds the list reference passed to the constructor without copying it, so later changes
        /// to the caller's list show up here.
        /// </summary>
        protected readonly IList<ICalculate> CalList;

        /// <summary>
        /// Null until the first fan-out call. After a call it stays on the last calculator in the
        /// list.
        /// </summary>
        private ICalculate _curCalculate;

        protected ICalculate CurCalculate
        {
            get => _curCalculate ?? CalList.FirstOrDefault();
            set => _curCalculate = value;
        }

        public JsshCalculate(IList<ICalculate> calList)
        {
            // A null or empty list throws, so `CurCalculate` can always fall back to a first
            // element.
            if (!(calList?.Any() ?? false))
            {
                throw new Exception("计算集合不能为空！");
            }

            CalList = calList;
        }

        /// <summary>
        /// Routed to `CurCalculate`. Inside a `SetProjectData` loop it reaches the calculator being
        /// set up, and otherwise it reaches the last or first one as described above.
        /// </summary>
        public GlobalZaoJia zaoJiaData
        {
            get => CurCalculate.zaoJiaData;
            set => CurCalculate.zaoJiaData = value;
        }

        public void SetProjectData(string projectGuid)
        {
            foreach (var cal in CalList)
            {
                CurCalculate = cal;
                cal.SetProjectData(projectGuid);
            }
        }

        public bool CalXm(EnumCal ecal = EnumCal.CalXm)
        {
            var result = true;
            foreach (var ical in CalList)
            {
                CurCalculate = ical;
                // For example, with three calculators where the second returns false, the third's
                // `CalXm` is never run. `CurCalculate` still ends at the third, and the result is
                // false.
                result = result && ical.CalXm(ecal);
            }

            return result;
        }

        public bool CalAll(string gcGuid, EnumCal ecal = EnumCal.CalXm, bool needCheck = false)
        {
            var result = true;
            foreach (var ical in CalList)
            {
                CurCalculate = ical;
                result = result && ical.CalAll(gcGuid, ecal, needCheck);
            }

            return result;
        }

        public bool CalAll(string gcGuid, ZaoJia_GC_Zhys zhys)
        {
            var result = true;
            foreach (var ical in CalList)
            {
                CurCalculate = ical;
                result = result && ical.CalAll(gcGuid, zhys);
            }

            return result;
        }

        public bool CalAll<T>(string gcGuid, List<T> lstZhys) where T : ZaoJia_GC_Zhys
        {
            var result = true;
            foreach (var ical in CalList)
            {
                CurCalculate = ical;
                result = result && ical.CalAll(gcGuid, lstZhys);
            }

            return result;
        }


        public void CheckFbfxZhhj(string gcGuid, bool needCheck)
        {
            foreach (var ical in CalList)
            {
                CurCalculate = ical;
                ical.CheckFbfxZhhj(gcGuid, needCheck);
            }
        }

        /// <summary>
        ///     计算人材机详细信息填充
        /// </summary>
        public void YgzTzCalXxj(ZaoJia_Rcj rcj, ZaoJia_GcBase gc = null)
        {
            foreach (var cal in CalList)
            {
                CurCalculate = cal;
                cal.YgzTzCalXxj(rcj, gc);
            }
        }

        /// <summary>
        /// xxj计算调整
        /// </summary>
        public void YgzXxjCalTz(ZaoJia_Rcj rcj, ZaoJia_GcBase gc = null)
        {
            foreach (var cal in CalList)
            {
                CurCalculate = cal;
                cal.YgzXxjCalTz(rcj, gc);
            }
        }

        public void ClearDwgcCache(string gcGuid)
        {
            foreach (var cal in CalList)
            {
                CurCalculate = cal;
                cal.ClearDwgcCache(gcGuid);
            }
        }

        public void CalForUpdate(ZaoJia_GcBase dwgc)
        {
            foreach (var cal in CalList)
            {
                CurCalculate = cal;
                cal.CalForUpdate(dwgc);
            }
        }

        /// <summary>
        /// 计算单一清单综合单价
        /// </summary>
        public void CalQdZhdj(string gcGuid, ZaoJia_GC_Zhys qd, EnumCal ecal = EnumCal.CalXm)
        {
            foreach (var cal in CalList)
            {
                CurCalculate = cal;
                cal.CalQdZhdj(gcGuid, qd, ecal);
            }
        }

        public void SetRcjRef(string gcGuid)
        {
            foreach (var cal in CalList)
            {
                CurCalculate = cal;
                cal.SetRcjRef(gcGuid);
            }
        }

        public void CalDwgcFy(string gcGuid)
        {
            foreach (var cal in CalList)
            {
                CurCalculate = cal;
                cal.CalDwgcFy(gcGuid);
            }
        }

        public void SumXmTree()
        {
            foreach (var cal in CalList)
            {
                CurCalculate = cal;
                cal.SumXmTree();
            }
        }

        public void CalZjcs(string gcGuid)
        {
            foreach (var cal in CalList)
            {
                CurCalculate = cal;
                cal.CalZjcs(gcGuid);
            }
        }

        public bool CalDwhzDetail(string gcGuid)
        {
            var result = true;
            foreach (var ical in CalList)
            {
                CurCalculate = ical;
                result = result && ical.CalDwhzDetail(gcGuid);
            }

            return result;
        }

        /// <summary>
        ///     计算人材机汇总的值
        /// </summary>
        /// <param name="gcGuid"></param>
        /// <param name="gc"></param>
        public void CalRcjHz(string gcGuid, ZaoJia_GcBase gc)
        {
            foreach (var cal in CalList)
            {
                CurCalculate = cal;
                cal.CalRcjHz(gcGuid, gc);
            }
        }

        /// <summary>
        /// Only the current calculator is asked here, with no fan-out.
        /// </summary>
        public object GetCalcCacheToMudle(string gcGuid)
        {
            return CurCalculate.GetCalcCacheToMudle(gcGuid);
        }
    }
}
