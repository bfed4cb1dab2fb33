using System;
using System.Collections.Generic;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.Model;
using MonitoredUndo;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers
{
    /// <summary>Records whole objects of a node before and after an edit, as one change each in the open undo step.</summary>
    public class UndoHelpers
    {
        private readonly ZaoJia_GcBase _gc;
        private readonly List<(object Target, object Before)> _saved = new List<(object, object)>();
        private Action<object> _beforeRcj;
        private Action<object> _afterRcj;

        public UndoHelpers(ZaoJia_GcBase gc) => _gc = gc;

        /// <summary>Actions run on an rcj around taking its copy.</summary>
        public void SaveStateActionForRcj(Action<object> before, Action<object> after)
        {
            _beforeRcj = before;
            _afterRcj = after;
        }

        /// <summary>Keeps a copy of an object as it is now.</summary>
        public void SaveInStack(object target)
        {
            if (target == null) return;
            if (target is ZaoJia_Rcj) _beforeRcj?.Invoke(target);
            _saved.Add((target, EntityHelper.DeepCopyWithSerialize(target)));
            if (target is ZaoJia_Rcj) _afterRcj?.Invoke(target);
        }

        /// <summary>Records each kept object's change (its copy before, the object now).</summary>
        public void SaveCurState()
        {
            foreach (var (target, before) in _saved) UndoService.Record(new PropertyAllChange(target, before, target));
            _saved.Clear();
        }
    }
}
