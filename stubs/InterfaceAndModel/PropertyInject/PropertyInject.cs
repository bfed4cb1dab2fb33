// Stand-in for the host platform's property injection (Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject):
// while a module's configuration is in use on a node, the budget fields of its bill rows and compositions, and its summary
// rows' formulas, are read and written through the redirect the configuration makes for each row (the module's settlement
// or audit values).
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Interfaces;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Models;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model
{
    /// <summary>The redirect of a bill row's budget fields.</summary>
    public interface IZhysPropertyInject
    {
        decimal Yssl { get; set; }
        decimal Cysl { get; set; }
        string Q { get; set; }
        decimal Zhdj { get; set; }
        decimal Zhhj { get; set; }
        decimal Fl { get; set; }
        string Jsjc { get; set; }
        decimal Zjf { get; set; }
        decimal Zjfhj { get; set; }

        /// <summary>The redirect is to one period (分期) of the values.</summary>
        bool IsFqInject() => false;

        /// <summary>Re-reads the module's values after they were replaced.</summary>
        void RefreshCommon(ZaoJia_GC_Zhys zhys) { }
    }

    public static class PropertyConfigExtension
    {
        /// <summary>A configuration with no redirect; callers set the redirects they need.</summary>
        public static DefaultPropertyInjectConfig GetDefaultPropertyConfig(this ZaoJia_GcBase gc) => new DefaultPropertyInjectConfig();

        public static IDisposable UsingPropertyInjectConfig(this ZaoJia_GcBase gc, IPropertyConfig config, Action after = null)
            => Helpers.PropertyInject.PropertyInjectHelpers.UsingPropertyInjectConfig(gc, config, after);
    }
}

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Interfaces
{
    /// <summary>The redirect of a composition's quantity; RefreshCommon re-reads the module's values after they were replaced.</summary>
    public interface IDezcPropertyInject
    {
        decimal Sl { get; set; }
        void RefreshCommon(ZaoJia_GC_Dezc dezc);
    }

    /// <summary>The redirect of a summary row's formula.</summary>
    public interface IDwhzPropertyInject
    {
        string Jsgs { get; set; }
    }

    /// <summary>How a node's rows are redirected while a configuration is in use.</summary>
    public interface IPropertyConfig
    {
        Func<ZaoJia_GC_Zhys, IZhysPropertyInject> CreateZhysPropertyChangeFunc { get; set; }
        Func<ZaoJia_GC_Dezc, IDezcPropertyInject> CreateDezcPropertyChangeFunc { get; set; }
        Func<ZaoJia_GC_Dwhz, IDwhzPropertyInject> CreateDwhzPropertyChangeFunc { get; set; }
    }
}

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Models
{
    public class DefaultPropertyInjectConfig : IPropertyConfig
    {
        public Func<ZaoJia_GC_Zhys, IZhysPropertyInject> CreateZhysPropertyChangeFunc { get; set; }
        public Func<ZaoJia_GC_Dezc, IDezcPropertyInject> CreateDezcPropertyChangeFunc { get; set; }
        public Func<ZaoJia_GC_Dwhz, IDwhzPropertyInject> CreateDwhzPropertyChangeFunc { get; set; }
    }
}

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject
{
    public static class PropertyInjectHelpers
    {
        /// <summary>Puts a configuration in use on a node's bill rows, compositions and summary rows until the result is disposed,
        /// when the previous redirects come back and <paramref name="after"/> runs.</summary>
        public static IDisposable UsingPropertyInjectConfig(ZaoJia_GcBase gc, IPropertyConfig config, Action after = null)
        {
            var zhysRows = gc.GetFbfxList().Concat(gc.GetCsxmList()).ToList();
            var dezcRows = gc.GetDezcDic().Values.SelectMany(l => l).ToList();
            var oldZhys = zhysRows.Select(o => o.PropertyInject).ToList();
            var oldDezc = dezcRows.Select(o => o.PropertyInject).ToList();
            var dwhzRows = gc.GetDwhzList().ToList();
            var oldDwhz = dwhzRows.Select(o => o.PropertyInject).ToList();
            foreach (ZaoJia_GC_Zhys zhys in zhysRows) zhys.PropertyInject = config.CreateZhysPropertyChangeFunc?.Invoke(zhys);
            foreach (ZaoJia_GC_Dezc dezc in dezcRows) dezc.PropertyInject = config.CreateDezcPropertyChangeFunc?.Invoke(dezc);
            foreach (ZaoJia_GC_Dwhz dwhz in dwhzRows) dwhz.PropertyInject = config.CreateDwhzPropertyChangeFunc?.Invoke(dwhz);
            return new Scope(() =>
            {
                for (int i = 0; i < zhysRows.Count; i++) zhysRows[i].PropertyInject = oldZhys[i];
                for (int i = 0; i < dezcRows.Count; i++) dezcRows[i].PropertyInject = oldDezc[i];
                for (int i = 0; i < dwhzRows.Count; i++) dwhzRows[i].PropertyInject = oldDwhz[i];
                after?.Invoke();
            });
        }

        private sealed class Scope : IDisposable
        {
            private Action _end;

            public Scope(Action end) => _end = end;

            public void Dispose()
            {
                _end?.Invoke();
                _end = null;
            }
        }
    }
}
