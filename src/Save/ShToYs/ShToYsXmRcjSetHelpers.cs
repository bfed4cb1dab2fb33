/*
 * Splits each project-level rcj by the prices that unit projects use, and records which copy each
 * unit should use. The constructor runs Init at once. For every rcj and each unit entry it derives
 * a price triple, reuses or creates a copy for that (Id, xxj, hsXxj, tzxs) combination, and maps
 * (unit key, old Id) to the copy's Id. GetDwgcNewRcjId reads that map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.ShToYs
{
    public class ShToYsXmRcjSetHelpers
    {
        
        /// <summary>
        /// Deduplication key. For example, rcj 5 priced identically for units A and B yields one
        /// copy, while unit C with a different xxj gets a second copy.
        /// </summary>
        private Dictionary<Tuple<int,decimal,decimal,decimal>, int> RcjXxjDictionary { get; } = new Dictionary<Tuple<int, decimal, decimal, decimal>, int>();
        private Dictionary<Tuple<string,int>, int> GcRcjIdDictionary { get; } = new Dictionary<Tuple<string, int>, int>();

        private readonly ZaoJia_Project _project;
        
        private readonly IList<ZaoJia_Rcj> _xmRcjList;

        public ShToYsXmRcjSetHelpers(ZaoJia_Project project)
        {
            _project = project;
            _xmRcjList = project.GetProjectRcj();

            Init();
        }

        public int GetDwgcNewRcjId(ZaoJia_GcBase gc, int oldRcjId)
        {
            // A unit or rcj with no mapping falls back to the old Id unchanged.
            return GcRcjIdDictionary.GetValueOrDefault(new Tuple<string, int>(gc.GId, oldRcjId),oldRcjId);
        }

        private void Init()
        {
            // Iterates a snapshot because AddNewRcj appends to _xmRcjList inside the loop.
            // Enumerating a List while adding to it throws.
            foreach (var rcj in _xmRcjList.ToList())
            {
                // The dictionary key is stored as the unit's GId, matching the lookup in
                // GetDwgcNewRcjId.
                foreach (var (key, rcjCommon) in ((XmRcjJsCommon) rcj.GetShCommon()).DwgcRcjDictionary)
                {
                    var oldDwgcId = key;
                    GetXxj(rcj, rcjCommon, out var xxj, out var hsXxj, out var tzxs);
                    var dicKey = new Tuple<int, decimal, decimal, decimal>(rcj.Id, xxj, hsXxj, tzxs);
                    if (!RcjXxjDictionary.TryGetValue(dicKey, out var newRcjId))
                    {
                        newRcjId = AddNewRcj(rcj, xxj, hsXxj, tzxs);
                        RcjXxjDictionary[dicKey] = newRcjId;
                    }

                    // A later entry with the same unit key and rcj Id overwrites the earlier
                    // mapping.
                    GcRcjIdDictionary[new Tuple<string, int>(oldDwgcId, rcj.Id)] = newRcjId;
                }
            }
        }

        private int AddNewRcj(ZaoJia_Rcj rcj,decimal xxj, decimal hsXxj, decimal tzxs)
        {
            // The copy is made by serialization, so it does not share object references with the
            // source rcj.
            var newRcj = rcj.DeepCopyWithSerialize();
            SetXxj(newRcj,xxj,hsXxj,tzxs);

            //添加数据ID
            _project.SetDataID(newRcj);

            _xmRcjList.Add(newRcj);

            // Returns the Id as it stands after SetDataID, which is the value stored in both
            // dictionaries.
            return newRcj.Id;
        }

        private void GetXxj(ZaoJia_Rcj rcj, RcjJsCommon common, out decimal xxj, out decimal hsXxj, out decimal tzxs)
        {
            // When there is no fq data, the rcj's own prices form the key, so units without fq
            // data share one copy per rcj.
            if (!common.DicFqData.Any())
            {
                xxj = rcj.Xxj;
                hsXxj = rcj.HsXxj;
                tzxs = rcj.Tzxs;
            }
            else
            {
                //取第一个数据
                var (key, value) = common.DicFqData.FirstOrDefault();
                // Only the first entry, in enumeration order, is used. Any further fq entries do
                // not affect the key.
                xxj = value.Jsj;
                hsXxj = value.HsJsj;
                tzxs = value.JsjTzxs;
            }
        }

        private void SetXxj(ZaoJia_Rcj rcj,decimal xxj, decimal hsXxj, decimal tzxs)
        {
            rcj.Xxj = xxj;
            rcj.HsXxj = hsXxj;
            rcj.Tzxs = tzxs;
        }
    }
}
