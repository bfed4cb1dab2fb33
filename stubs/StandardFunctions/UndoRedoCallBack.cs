// Stand-in for the host platform's undo/redo refresh (Alvorio.ZaoJia.NetCore.StandardFunctions): after an undo or redo
// the views of the node are refreshed; recorded here.
using System.Collections.Generic;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using MonitoredUndo;

namespace Alvorio.ZaoJia.NetCore.StandardFunctions
{
    public class UndoRedoCallBack
    {
        private static readonly UndoRedoCallBack Instance = new UndoRedoCallBack();

        public static UndoRedoCallBack GetInstance() => Instance;

        public void CallBack(IEnumerable<IChange> changes, object gc)
        {
            if (gc is ZaoJia_GcBase node)
            {
                GlobalZaoJia.AddDoneData(node.ProjectGcGuid, node.GcGuid, new DataEventArgs(node, EvDataChangingMode.RefreshRcj));
            }
        }
    }
}
