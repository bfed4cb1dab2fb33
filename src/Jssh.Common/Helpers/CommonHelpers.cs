using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvorio.NetCore.Factory.Helpers;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.Backup;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers
{
    /// <summary>Helpers shared by the module's services.</summary>
    public class CommonHelpers
    {
        /// <summary>The module's quota-data configuration file (fee columns and the like).</summary>
        public virtual string GetJsshDedataConfigPath() => Path.Combine(DirHelper.DataDir, "Config", "JsshDedata.xml");

        /// <summary>The views a budget audit shows (名 of each under ViewVisible).</summary>
        public virtual string GetYsshViewConfigPath() => Path.Combine(DirHelper.DataDir, "Config", "YsshView.xml");

        /// <summary>The file extensions of a settlement and of an audit project.</summary>
        public virtual string GetJsXmFileExt() => ".EJS11";
        public virtual string GetShXmFileExt() => ".ESH11";

        /// <summary>Whether a row was removed by the audit (审减): its compare-audit state is Remove or ShRemove, or UseJsh,
        /// which the compare audit gives a submitted-only unit it inserts as "…(审减)" and its rows.</summary>
        public virtual bool IsShRemoveData<T>(T item, Func<T, object> getExpandFunc, out EnumDbShState state)
        {
            state = (getExpandFunc(item) as IDbShState)?.GetCurrentDbShState() ?? EnumDbShState.None;
            return state == EnumDbShState.Remove || state == EnumDbShState.ShRemove || state == EnumDbShState.UseJsh;
        }

        /// <summary>Audit-removed rows are dropped (isClear), or kept with their submitted values as the audited ones
        /// and then handed to <paramref name="notClearOtherAction"/>.</summary>
        public virtual void HandleShRemoveData<T>(IList<T> list, Func<T, object> getExpandFunc, bool isClear,
            Func<T, IJsshBackupCommonData> getCopyCommonItem, Action<T> notClearOtherAction)
        {
            if (list == null) return;
            foreach (T item in list.Where(o => IsShRemoveData(o, getExpandFunc, out _)).ToList())
            {
                if (isClear)
                {
                    list.Remove(item);
                    continue;
                }
                getCopyCommonItem?.Invoke(item)?.BackupCommonData("Ss", "Sh");
                notClearOtherAction?.Invoke(item);
            }
        }

        /// <summary>Drops the audit-removed rows that pass <paramref name="filter"/>, calling <paramref name="removeAction"/> on each.</summary>
        public virtual void RemoveShRemoveData<T>(IList<T> list, Func<T, object> getExpandFunc, Action<T> removeAction, Func<T, bool> filter)
        {
            foreach (T item in list.Where(o => (filter == null || filter(o)) && IsShRemoveData(o, getExpandFunc, out _)).ToList())
            {
                removeAction?.Invoke(item);
                list.Remove(item);
            }
        }

        /// <summary>The quotas under an audit-removed bill item are audit-removed too.</summary>
        public virtual void DeChildrenSetRemoveEditFlag(IList<ZaoJia_GC_Zhys> list)
        {
            if (list == null) return;
            foreach (ZaoJia_GC_Zhys qd in list.Where(o => IsShRemoveData(o, z => z.GetShExpand(), out _)).ToList())
            {
                foreach (ZaoJia_GC_Zhys de in list.Where(o => o.ParentId == qd.Id))
                {
                    de.GetShExpand().SetCurrentDbShState(qd.GetShExpand().GetCurrentDbShState());
                }
            }
        }

        /// <summary>A row's settlement values become its audited values; its submitted backup is dropped.</summary>
        public virtual void ConvertShDataToJs<T>(ZaoJia_GcBase gc, T model, Func<T, IJsshSetShData<T>> getSetData, Func<T, IClearBackup> getClearBackup)
        {
            getSetData(model).ShDataSetJs(gc, model);
            getClearBackup?.Invoke(model)?.ClearBackup("Ss");
        }

        public virtual void ClearSsBackup(IClearBackup backup) => backup.ClearBackup("Ss");

        /// <summary>The key by which a submitted rcj is paired with an audited one: code, name, spec and unit.</summary>
        public virtual string GetRcjMatchKey(ZaoJia_Rcj rcj) => $"{rcj.Bh}|{rcj.Mc}|{rcj.Gg}|{rcj.Dw}";

        /// <summary>Sets the compare-audit state of a node and of every row of its tables.</summary>
        public virtual void GcSetDbShState(ZaoJia_GcBase gc, EnumDbShState state)
        {
            gc.GetShExpand().SetCurrentDbShState(state);
            foreach (var table in gc.Datas.Values)
            {
                var rows = table is System.Collections.IDictionary dictionary
                    ? dictionary.Values.Cast<System.Collections.IEnumerable>().SelectMany(l => l.Cast<object>())
                    : table.Cast<object>();
                foreach (var row in rows.OfType<InterfaceAndModel.Model.Expand.IExpandModel>())
                {
                    foreach (var expand in row.ExpandModel.Where(e => e.Key.EndsWith("ShExpand")).Select(e => e.Value).OfType<IDbShState>())
                    {
                        expand.SetCurrentDbShState(state);
                    }
                }
            }
        }

        /// <summary>The Xmlb of the unit-summary line that is not counted in the cost (不计入工程造价).</summary>
        public virtual string GetDwhzXmlbBjrgczj(ZaoJia_GcBase gc) => "BJRGCZJ";

        /// <summary>The Xmlb of the unit-summary lines that carry the totals: 分部分项, 措施项目, 其他项目, 规费, 税金, 工程造价, and 工程造价 with the overall-planning line (统筹).</summary>
        public virtual string GetDwhzXmlbFbfx(ZaoJia_GcBase gc) => "FBFX";
        public virtual string GetDwhzXmlbCsxm(ZaoJia_GcBase gc) => "CSXM";
        public virtual string GetDwhzXmlbQtxm(ZaoJia_GcBase gc) => "QTXM";
        public virtual string GetDwhzXmlbGf(ZaoJia_GcBase gc) => "GF";
        public virtual string GetDwhzXmlbSj(ZaoJia_GcBase gc) => "SJ";
        public virtual string GetDwhzXmlbGczj(ZaoJia_GcBase gc) => "GCZJ";
        public virtual string GetDwhzXmlbGczjTch(ZaoJia_GcBase gc) => "GCZJTCH";

        /// <summary>The price-difference rule of an rcj class (1 labour, 2 material, 3 machinery): against the control price (招审价) when the unit adjusts that class so, else against the base price.</summary>
        public virtual RcjTcHelpers.ICeZsRcjTcHelper GetCalTcHelper(ZaoJia_GcBase gc, int rcjLb)
            => gc.GetRcjTcFs(rcjLb) == Enums.RcjTzfsEnum.Zsj ? new RcjTcHelpers.ZsCe() : new RcjTcHelpers.CalRcjTcHelper();

        /// <summary>The price-difference rule of provisional (暂估) materials: the whole difference, no risk range.</summary>
        public virtual RcjTcHelpers.ICeZsRcjTcHelper GetZgTcHelper() => new RcjTcHelpers.CalRcjTcHelper(0m);
    }
}
