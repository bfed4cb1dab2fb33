// Stand-ins for the host platform's Alvorio.NetCore.Factory basics: data kinds, rounding, undo views, change recording.
using System;
using System.Collections.Generic;
using MonitoredUndo;

namespace Alvorio.NetCore.Factory
{
    /// <summary>The kinds of data a project node holds (its tables) or a model row is.</summary>
    public enum EpDataType
    {
        RCJ,
        GC_XMRCJ_DATA,
    }

    /// <summary>The view an undo step belongs to.</summary>
    public enum EnumUndoRedoView { All, To, Gc, Gchz, Qtxm, MainView, JsRcjJsfs, UnitProjectRcjView, 任务中心 }

    public static class MathExtension
    {
        /// <summary>Rounds half away from zero to <paramref name="digits"/> places.</summary>
        public static decimal Round(this decimal value, int digits) => Math.Round(value, digits, MidpointRounding.AwayFromZero);

        public static decimal RoundWithoutEndZero(this decimal value) => value / 1.000000000000000000000000000000000m;

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items) action(item);
        }
    }

    /// <summary>The host's global services.</summary>
    public static class GlobalData
    {
        public static ChangeFactory ChangeFactory { get; } = new ChangeFactory();
    }

    /// <summary>Records a property change into the open undo batch of its root.</summary>
    public class ChangeFactory
    {
        public void OnChanging(object root, object target, string propertyName, object oldValue, object newValue, object root2 = null, int index = 0)
            => UndoService.Record(new PropertyChange(target, propertyName, oldValue, newValue));
    }
}
