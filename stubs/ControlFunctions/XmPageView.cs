// Stand-in for the host platform's project page (Alvorio.ZaoJia.NetCore.ControlFunctions.ViewFunctions): open projects
// are closed here by dropping them from the open set (saving first when asked).
using System.Collections.Generic;
using System.Linq;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.StandardFunctions;

namespace Alvorio.ZaoJia.NetCore.ControlFunctions.ViewFunctions
{
    public abstract class AbsXmPageView
    {
        public bool CloseProject(string projectGuid, bool isForce) => GlobalZaoJia.ZaoJiaData.Remove(projectGuid);

        public bool CloseAndSaveProject(string projectGuid, bool isSave, bool isForce)
        {
            if (isSave && GlobalZaoJia.ZaoJiaData.TryGetValue(projectGuid, out GlobalZaoJia data))
            {
                IOFunctions_STD.GetInstance().SaveFile(projectGuid, data.Project.FilePath, false);
            }
            return CloseProject(projectGuid, isForce);
        }
    }

    public class XmPageView : AbsXmPageView
    {
        private static readonly XmPageView Instance = new XmPageView();

        public static XmPageView GetInstance() => Instance;

        /// <summary>Drops the undo history of a node.</summary>
        public void ClearGcUndoRedo(string gcGuid, bool isAll) => StandardFunctions.XmtreeFunctions_STD.GetInstance().ClearGcUndoRedo(gcGuid);

        /// <summary>Drops nodes of an open project by their places in its tree.</summary>
        public void DeleteGc(string projectGuid, List<int> indexes)
        {
            var tree = InterfaceAndModel.GlobalZaoJia.ZaoJiaData[projectGuid].LstXmTree;
            foreach (int index in indexes.OrderByDescending(o => o)) tree.RemoveAt(index);
        }
    }
}
