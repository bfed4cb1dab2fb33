// Stand-in for the host's fork of the MonitoredUndo library: undo steps (batches) and the property changes recorded in them.
using System;
using System.Collections.Generic;
using Alvorio.NetCore.Factory;

namespace MonitoredUndo
{
    public interface IChange
    {
        object Target { get; }

        /// <summary>The table kind of the changed row (its class's).</summary>
        Alvorio.NetCore.Factory.EpDataType TargetType => System.Linq.Enumerable.FirstOrDefault(Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model.ZaoJia_GcBase.RowTypes, p => p.Value == Target?.GetType()).Key;
    }

    public interface ISupportsUndo
    {
        object GetUndoRoot();
    }

    public class PropertyChange : IChange
    {
        public PropertyChange(object target, string propertyName, object oldValue, object newValue)
        {
            Target = target; PropertyName = propertyName; OldValue = oldValue; NewValue = newValue;
        }

        public object Target { get; }
        public string PropertyName { get; }
        public object OldValue { get; }
        public object NewValue { get; }
    }

    /// <summary>A whole object replaced: its state before (a copy) and after.</summary>
    public class PropertyAllChange : IChange
    {
        public PropertyAllChange(object target, object oldInstance, object newInstance)
        {
            Target = target; OldInstance = oldInstance; NewInstance = newInstance;
        }

        public object Target { get; }
        public object OldInstance { get; }
        public object NewInstance { get; }
    }

    /// <summary>One undo step: the changes recorded while it is open.</summary>
    public class UndoBatch : IDisposable
    {
        public UndoBatch(object root, string description, string projectGuid, string gcGuid, Action<IEnumerable<IChange>, object> callback, EnumUndoRedoView view)
            : this(root, description, callback, view) { }

        public UndoBatch(object root, string description, Action<IEnumerable<IChange>, object> callback = null, EnumUndoRedoView view = EnumUndoRedoView.All)
        {
            Root = root; Description = description; Callback = callback; View = view;
            UndoService.Open.Push(this);
        }

        public object Root { get; }
        public string Description { get; }
        public EnumUndoRedoView View { get; }
        public Action<IEnumerable<IChange>, object> Callback { get; }
        public List<IChange> Changes { get; } = new List<IChange>();

        public void Dispose()
        {
            UndoService.Open.Pop();
            if (UndoService.Open.Count > 0) UndoService.Open.Peek().Changes.AddRange(Changes);
            else UndoService.History.Add(this);
        }
    }

    /// <summary>The undo history: closed outer batches, newest last.</summary>
    public static class UndoService
    {
        internal static readonly Stack<UndoBatch> Open = new Stack<UndoBatch>();
        public static List<UndoBatch> History { get; } = new List<UndoBatch>();

        public static void Record(IChange change)
        {
            // With no batch open, this stub drops the change, whereas MonitoredUndo's undo root
            // records such a change as an undo step of its own.
            if (Open.Count > 0) Open.Peek().Changes.Add(change);
        }

    }
}
