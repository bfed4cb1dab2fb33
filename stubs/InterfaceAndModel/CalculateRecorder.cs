// Stand-in for the host platform's calculation engine, for the jobs that only request a calculation: it records each
// request (the module's own calculation is joined by the example where a job runs it).
using System.Collections.Generic;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel
{
    public class CalculateRecorder : ICalculate
    {
        /// <summary>The requests: (node GcGuid, kind).</summary>
        public List<(string GcGuid, EnumCal Cal)> Requests { get; } = new List<(string, EnumCal)>();

        public GlobalZaoJia zaoJiaData { get; set; }
        public void SetProjectData(string projectGuid) => zaoJiaData = GlobalZaoJia.ZaoJiaData[projectGuid];
        public bool CalXm(EnumCal ecal = EnumCal.CalXm) => Record(null, ecal);
        public bool CalAll(string gcGuid, EnumCal ecal = EnumCal.CalXm, bool needCheck = false) => Record(gcGuid, ecal);
        public bool CalAll(string gcGuid, ZaoJia_GC_Zhys zhys) => Record(gcGuid, EnumCal.Zhys);
        public bool CalAll<T>(string gcGuid, List<T> lstZhys) where T : ZaoJia_GC_Zhys => Record(gcGuid, EnumCal.Zhys);
        public void CheckFbfxZhhj(string gcGuid, bool needCheck) { }
        public void YgzTzCalXxj(ZaoJia_Rcj rcj, ZaoJia_GcBase gc = null) { }
        public void YgzXxjCalTz(ZaoJia_Rcj rcj, ZaoJia_GcBase gc = null) { }
        public void ClearDwgcCache(string gcGuid) { }
        public void CalForUpdate(ZaoJia_GcBase dwgc) => Record(dwgc.GcGuid, EnumCal.Update);
        public void CalQdZhdj(string gcGuid, ZaoJia_GC_Zhys qd, EnumCal ecal = EnumCal.CalXm) => Record(gcGuid, ecal);
        public void SetRcjRef(string gcGuid) { }
        public void CalDwgcFy(string gcGuid) => Record(gcGuid, EnumCal.All);
        public void SumXmTree() => Record(null, EnumCal.CalXm);
        public void CalZjcs(string gcGuid) => Record(gcGuid, EnumCal.All);
        public bool CalDwhzDetail(string gcGuid) => Record(gcGuid, EnumCal.All);
        public void CalRcjHz(string gcGuid, ZaoJia_GcBase gc) => Record(gcGuid, EnumCal.RefreshRcj);
        public object GetCalcCacheToMudle(string gcGuid) => null;

        private bool Record(string gcGuid, EnumCal cal)
        {
            Requests.Add((gcGuid, cal));
            return true;
        }
    }
}
