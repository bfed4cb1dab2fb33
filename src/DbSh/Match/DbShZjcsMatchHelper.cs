/*
 * Matches measure rows (ZaoJia_GC_Zhys) of two projects parent-first, keyed by Mc. BeginMatch
 * matches the non-Fb rows of the first list against the whole second list, resets relationships on
 * the second list, and then pairs the two top-level total rows, which DataFilter keeps out of
 * normal matching. A first-list row with no partner is inserted into the second list. It goes
 * after a lazily created "新增清单部分" parent when the second list has Fb rows, otherwise after the
 * last Zjcs row of its range, otherwise wherever the base places it. IsCheckedShRemoveParent and
 * ShRemoveAddFb cache that parent, so each helper instance creates it at most once.
 */
using Alvorio.ZaoJia.NetCore.CommonAPI;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh.Match
{
    public class DbShZjcsMatchHelper : AbsDbShParentFirstMatchHelper<ZaoJia_GC_Zhys, string>
    {
        #region Properties

        public DbShCommonHelpers DbShCommonHelpers { get; }
        /// <summary>
        /// Once this is true, GetShRemoveParent returns the cached ShRemoveAddFb, even when that
        /// value is null.
        /// </summary>
        private bool IsCheckedShRemoveParent { get; set; }
        private ZaoJia_GC_Zhys ShRemoveAddFb { get; set; }
     

        #endregion

        #region Constructors

        public DbShZjcsMatchHelper(DbShCommonHelpers dbShCommonHelpers, ZaoJia_GcBase curGc, IList<ZaoJia_GC_Zhys> ssSource, IList<ZaoJia_GC_Zhys> shSource) : base(curGc, ssSource, shSource)
        {
            DbShCommonHelpers = dbShCommonHelpers;
        }

        /// <summary>
        /// shGc becomes the current project, and both lists come from GetCsxmList.
        /// </summary>
        public DbShZjcsMatchHelper(DbShCommonHelpers dbShCommonHelpers, ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc) : this(dbShCommonHelpers, shGc, ssGc.GetCsxmList(), shGc.GetCsxmList())
        {
           
        }

        #endregion

        #region Methods

        public override void BeginMatch()
        {
            // Fb rows are dropped from the first list, so they never take part in matching.
            BeginMatch(SsSource.Where(o => !o.IsFb()).ToList(), null, ShSource.ToList());
            // Runs after matching, so it also covers rows inserted by HandleShRemoveData.
            CommonFunctions.GetInstance().ResetRelationShip(ShSource, false);
            // The total rows are excluded by DataFilter, so they are paired here instead.
            SumSsJe();
            
        }

        protected override void HandleShRemoveData(DbShParentMatch ssMatchData, ZaoJia_GC_Zhys shParent, IList<ZaoJia_GC_Zhys> shRange)
        {
            if (shParent == null)
            {
                var fb = GetShRemoveParent();
                if (fb != null)
                {
                    // Inserts just past the parent's subtree. Example: a parent at index 10 with 3
                    // descendants gives 14.
                    var insertIndex = ShSource.IndexOf(fb) + fb.CountDescendants() + 1;
                    InsertShRemoveData(ssMatchData, insertIndex);
                    return;
                }
            }

            if (shRange.Any())
            {
                // Inserts after the last Zjcs row of the range. If the range has no Zjcs row,
                // LastOrDefault yields null.
                var lastIndex = ShSource.IndexOf(shRange.LastOrDefault(o => o.IsZjcs())) + 1;
                InsertShRemoveData(ssMatchData, lastIndex);
                return;
            }

            base.HandleShRemoveData(ssMatchData, shParent, shRange);
        }

        protected virtual ZaoJia_GC_Zhys GetShRemoveParent()
        {
            if (IsCheckedShRemoveParent)
            {
                return ShRemoveAddFb;
            }

            IsCheckedShRemoveParent = true;
            // If no filtered second-list row is Fb, the method returns null. Because the flag is
            // already set, this check never runs again.
            if (ShSource.Where(DataFilter).All(o => !o.IsFb()))
            {
                return null;
            }

            ShRemoveAddFb = CreateShRemoveQdParentFb();
            return ShRemoveAddFb;
        }

        protected virtual ZaoJia_GC_Zhys CreateShRemoveQdParentFb()
        {
            // Uses the Zjcs count of the second list, or the count from the GetYssItems list when
            // the two lists differ in length.
            int csmxCount = ShSource.Count(o => o.IsZjcs());
            ListEx<ZaoJia_GC_Zhys> yssGcountCsmx = this.DbShCommonHelpers.YssFunctions.GetYssItems(CurGc.GcGuid, 1);
            if (yssGcountCsmx.Count != ShSource.Count)
            {
                csmxCount = yssGcountCsmx.Count(o => o.IsZjcs());
            }

            var addcsmx = this.DbShCommonHelpers.YssFunctions.InsertBlankCsmx(CurGc.GcGuid, EnumInsertZhys.新增在后, csmxCount, 3, 0);
            // Clearing IsBlank lets DataFilter accept the new row. It also gets a fixed name and
            // the 清单部分 state.
            addcsmx.IsBlank = false;
            addcsmx.Mc = "新增清单部分";
            addcsmx.GetShExpand().DbShState = EnumDbShState.清单部分;
            return addcsmx;
        }

        protected override bool DataFilter(ZaoJia_GC_Zhys item)
        {
            // Keeps non-blank Zjcs rows that are not top-level totals.
            return item.IsZjcs() && !item.IsZhysListTop() && !item.IsBlank;
        }

        protected override string GetKey(ZaoJia_GC_Zhys item)
        {
            return item.Mc;
        }

        protected override IDbShState GetDbShState(ZaoJia_GC_Zhys item)
        {
            return item.GetShExpand();
        }

        /// <summary>
        /// Maps CompareLevel's result as null to 0, false to -1 and true to 1.
        /// </summary>
        protected override int Compare(ZaoJia_GC_Zhys item1, ZaoJia_GC_Zhys item2)
        {
            var compared = item1.CompareLevel(item2);
            if (compared == null)
            {
                return 0;
            }

            if (!compared.Value)
            {
                return -1;
            }

            return 1;
        }

        protected override int GetSsId(ZaoJia_GC_Zhys item)
        {
            return item.GetSsCommon(false).DbShSsId;
        }

        protected override void ClearHtData(ZaoJia_GC_Zhys item)
        {
            item.Zhdj = 0;
            item.Zhhj = 0;
            item.GetBackup().ClearBackup("Ht");
        }

        protected override void ClearSsData(ZaoJia_GC_Zhys item)
        {
            item.GetBackup().ClearBackup("SsHt");
            item.GetBackup().ClearBackup("Ss");
            item.GetShExpand().ClearData("Ss");
        }

        protected override void ClearShData(ZaoJia_GC_Zhys item)
        {
            item.GetShExpand().DataDictionary["Sh"] = new ZhysShCommon();
        }

        /// <summary>
        /// SumSsJe passes FirstOrDefault results, so either argument can be null. In that case
        /// nothing is copied.
        /// </summary>
        public override void MatchSuccessedCallback(ZaoJia_GC_Zhys ssData, ZaoJia_GC_Zhys shData)
        {
            if (ssData == null || shData == null)
            {
                return;
            }

            shData.GetShExpand().CopyDataFromKey(ssData.GetShExpand(), "Ss");
            shData.GetBackup().CopyBackupFromKeys(ssData.GetBackup(), "SsHt", "Ss");
            // Also records the first-list row's Id on the partner, unlike the copy steps above.
            shData.GetSsCommon(false).DbShSsId = ssData.Id;
        }

        public virtual void SumSsJe()
        {
            // The first call pairs the top-level Zjcs total rows; the second pairs the top-level
            // rows whose Cslb is 3.
            MatchSuccessedCallback(GetCsxmHj(SsSource),GetCsxmHj(ShSource));
            MatchSuccessedCallback(GetZjcsHj(SsSource),GetZjcsHj(ShSource));
        }

        protected  virtual ZaoJia_GC_Zhys GetZjcsHj(IList<ZaoJia_GC_Zhys> source)
        {
            // Returns null when no top-level row has Cslb equal to 3.
            return source.FirstOrDefault(o => o.IsZhysListTop()&&3== o.Cslb); 
        }
        protected virtual ZaoJia_GC_Zhys GetCsxmHj(IList<ZaoJia_GC_Zhys> source)
        {
            return source.FirstOrDefault(o => o.IsZhysListTop() && o.IsZjcs());
        }

        #endregion
    }
}
