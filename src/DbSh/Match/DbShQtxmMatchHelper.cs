/*
 * Pairs Qtxm items from an ss list with items from an sh list through MatchDataHelper, keyed on
 * Xmlb and Mc. Each matched pair gets the ss item's "Ss" expand data and its "SsHt" and "Ss"
 * backups copied onto the sh item. The items reported in ShRemoveDataResult are then reset, given
 * IDs from ShGc and marked Reduce. They pass through RemoveFilter and are inserted into ShSource:
 * level-2 items go right after the children of the first top-level item that has any, and other
 * items are appended.
 */
using Castle.Core.Internal;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh.Match
{
    public class DbShQtxmMatchHelper : IDbShMatchHelper
    {
        protected readonly IList<ZaoJia_GC_Qtxm> SsSource;
        protected readonly ZaoJia_GcBase ShGc;
        protected readonly IList<ZaoJia_GC_Qtxm> ShSource;
        /// <summary>
        /// Chooses which reset items are inserted into ShSource; the two-GC constructor passes an
        /// identity filter so every one is inserted, while a null filter yields null and nothing is
        /// inserted.
        /// </summary>
        protected readonly System.Func<IList<ZaoJia_GC_Qtxm>, IList<ZaoJia_GC_Qtxm>> RemoveFilter;

        /// <summary>
        /// Xmlb "A" and Mc "B" give the key "A|***|B".
        /// </summary>
        private const string KeyTemplate = "{0}|***|{1}";

        public DbShQtxmMatchHelper(IList<ZaoJia_GC_Qtxm> ssSource, ZaoJia_GcBase shGc, IList<ZaoJia_GC_Qtxm> shSource, System.Func<IList<ZaoJia_GC_Qtxm>, IList<ZaoJia_GC_Qtxm>> removeFilter
        )
        {
            SsSource = ssSource;
            ShGc = shGc;
            ShSource = shSource;
            RemoveFilter = removeFilter;
        }

        public DbShQtxmMatchHelper(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc) : this(ssGc.GetQtxmList(), shGc, shGc.GetQtxmList(), delegate (IList<ZaoJia_GC_Qtxm> o)
        {
            return o;
        })
        {
        }

        public void BeginMatch()
        {
            MatchResult<ZaoJia_GC_Qtxm> matchResult = new MatchDataHelper<ZaoJia_GC_Qtxm, string>(SsSource, ShSource, (ZaoJia_GC_Qtxm o) => o.GetShExpand(), GetKey).BeginMatchAndGetResult();
            // Each matched pair is routed through the three-argument overload, which forwards to
            // the public two-argument one, so a subclass can override either.
            matchResult.HandleMatchedData(new System.Action<MatchResult<ZaoJia_GC_Qtxm>, ZaoJia_GC_Qtxm, ZaoJia_GC_Qtxm>(SetMatchSunccessData));
            SetShRemoveData(matchResult.ShRemoveDataResult);
        }

        public virtual void SetMatchSunccessData(ZaoJia_GC_Qtxm ssData, ZaoJia_GC_Qtxm shData)
        {
            shData.GetShExpand().CopyDataFromKey(ssData.GetShExpand(), "Ss");
            shData.GetBackup().CopyBackupFromKeys(ssData.GetBackup(), "SsHt", "Ss");
        }

        protected virtual void SetMatchSunccessData(MatchResult<ZaoJia_GC_Qtxm> matchResult, ZaoJia_GC_Qtxm ssData, ZaoJia_GC_Qtxm shData)
        {
            SetMatchSunccessData(ssData, shData);
        }

        protected virtual string GetKey(ZaoJia_GC_Qtxm qtxm)
        {
            return string.Format(KeyTemplate, qtxm.Xmlb, qtxm.Mc);
        }

        protected virtual void SetShRemoveData(IList<ZaoJia_GC_Qtxm> ssData)
        {
            // Each item is reset before filtering, so RemoveFilter sees the cleared values and the
            // new IDs.
            foreach (ZaoJia_GC_Qtxm item in ssData)
            {
                SetShRemoveData(item);
            }

            IList<ZaoJia_GC_Qtxm> removeList = RemoveFilter?.Invoke(ssData);
            if (removeList.IsNullOrEmpty())
            {
                return;
            }

            // Insertion point for level-2 items defaults to the end of ShSource when no top-level
            // item has children.
            int index = ShSource.Count;
            Tuple<ZaoJia_GC_Qtxm, IList<ZaoJia_GC_Qtxm>> descendants = GetDescendants(ShSource);
            if (descendants != null)
            {
                // Example: levels [1,2,2,1,2] make the first item the parent with children at
                // positions 1 and 2, so index becomes 3; Item2 is never empty here, so
                // LastOrDefault finds an element of the list.
                index = ShSource.IndexOf(descendants.Item2.LastOrDefault()) + 1;
            }

            foreach (ZaoJia_GC_Qtxm removeItem in removeList)
            {
                // Level-2 items are inserted at index in filter order, and index advances after
                // each so later ones follow.
                if (removeItem.Cch == 2)
                {
                    ShSource.Insert(index, removeItem);
                    index++;
                    continue;
                }

                ShSource.Add(removeItem);
                // If index pointed at the old end, the appended item now sits there, so index
                // moves past it: Count 3 and index 3 become Count 4 and index 4, keeping later
                // level-2 items behind it.
                if (index == ShSource.Count - 1)
                {
                    index++;
                }
            }
        }

        protected virtual void SetShRemoveData(ZaoJia_GC_Qtxm ssData)
        {
            // Resets a leftover item: it receives an ID from ShGc, the Reduce state, a zero Je,
            // and empty Jsjc and Xmlb.
            ShGc.SetDataID(ssData);
            ssData.GetShExpand().SetCurrentDbShState(EnumDbShState.Reduce);
            ssData.Je = decimal.Zero;
            ssData.Jsjc = string.Empty;
            ssData.Xmlb = "";
        }

        /// <summary>
        /// Returns the first Cch 1 item, in list order, that is directly followed by deeper items
        /// (any deeper level counts), together with that run of items up to the next one whose Cch
        /// is not greater. Returns null when there is no Cch 1 item or none has such a run.
        /// </summary>
        protected Tuple<ZaoJia_GC_Qtxm, IList<ZaoJia_GC_Qtxm>> GetDescendants(IList<ZaoJia_GC_Qtxm> source)
        {
            List<ZaoJia_GC_Qtxm> topLevel = (from o in source
                                             where o.Cch == 1
                                             select o).ToList();
            if (topLevel.IsNullOrEmpty())
            {
                return null;
            }

            foreach (ZaoJia_GC_Qtxm parent in topLevel)
            {
                IList<ZaoJia_GC_Qtxm> children = new List<ZaoJia_GC_Qtxm>();
                bool inParent = false;
                foreach (ZaoJia_GC_Qtxm current in source)
                {
                    if ((object)current == (object)parent)
                    {
                        inParent = true;
                        continue;
                    }

                    if (!inParent)
                    {
                        continue;
                    }

                    if (current.Cch - parent.Cch > 0)
                    {
                        children.Add(current);
                    }
                    else
                    {
                        inParent = false;
                    }
                }

                if (children.Count > 0)
                {
                    return Tuple.Create(parent, children);
                }
            }

            return null;
        }
    }
}
