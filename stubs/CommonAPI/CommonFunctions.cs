// Stand-in for the host platform's common functions (Alvorio.ZaoJia.NetCore.CommonAPI): tree links of a table.
using System.Collections.Generic;
using System.Linq;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

namespace Alvorio.ZaoJia.NetCore.CommonAPI
{
    public class CommonFunctions : ICommonFunctions
    {
        private static readonly CommonFunctions Instance = new CommonFunctions();

        public static CommonFunctions GetInstance() => Instance;

        /// <summary>Rebuilds Parent and Children of a table's rows from their ParentId.</summary>
        public void ResetRelationShip<T>(IList<T> list, bool isRecursion = false) where T : ParentAndChildren
        {
            var byId = list.GroupBy(o => o.Id).ToDictionary(g => g.Key, g => g.First());
            foreach (T row in list) row.Children = new List<ParentAndChildren>();
            foreach (T row in list)
            {
                row.Parent = byId.TryGetValue(row.ParentId, out T parent) && !ReferenceEquals(parent, row) ? parent : null;
                row.Parent?.Children.Add(row);
            }
        }
    }
}
