/*
 * Appends configured Qfbl rows to gc's Qfbl list, then flags every row whose FyBh is in
 * GcModelExtensions.HiddenBl as hidden, including rows that were already there. The row configs
 * are built once per instance through the overridable CreateConfigs and then cached. Each row is
 * produced by DwgcDataYsToJsHelpers.CreateQfblb from one config and gc, so each call appends one
 * row per config.
 */
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.YsToJs
{
    public class JsSetQfblb : IJsshSetGcData
    {

        private DwgcDataYsToJsHelpers _dwgcDataYsToJsHelpers;
        private IList<QfblConfig> _configs;

        protected DwgcDataYsToJsHelpers DwgcDataYsToJsHelpers =>
            _dwgcDataYsToJsHelpers ?? (_dwgcDataYsToJsHelpers =
                SingletonHelper.GetSingle<DwgcDataYsToJsHelpers>());

        protected IList<QfblConfig> Configs => _configs ?? (_configs = CreateConfigs());

        public virtual void SetGcData(ZaoJia_GcBase gc)
        {
            // If gc's Qfbl data is not a list of ZaoJia_GC_Qfbl, nothing is added or hidden.
            if (!(gc.GcData(EpDataType.ZaoJia_GC_Qfbl, false) is IList<ZaoJia_GC_Qfbl> data))
            {
                return;
            }

            // 根据配置单添加数据
            data.AddRange(Configs.Select(o => DwgcDataYsToJsHelpers.CreateQfblb(o, gc)));

            // 禁用
            data.Where(o => GcModelExtensions.HiddenBl.Contains(o.FyBh))
                .ForEach(o => o.IsHidden = true);
        }

        protected virtual IList<QfblConfig> CreateConfigs()
        {
            // Copies AddRcjBlConfgs into a fresh list, which overrides can extend or replace.
            List<QfblConfig> configs = new List<QfblConfig>();
            configs.AddRange(GcModelExtensions.AddRcjBlConfgs);
            return configs;
        }       
    }
}
