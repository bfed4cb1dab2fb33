/*
 * Drives matching of Zhys lists that getSourceFunc takes from an ss and an sh GC. BeginMatch runs
 * the Qd helper with the key function, then rolls Ss amounts up the sh tree from its first
 * filtered top item. It then renumbers the sh list through YssFunctions. The Qd, De and Dezc
 * helpers are created lazily on first access and each receives this instance; BeginMatch touches
 * only the Qd helper.
 */
using Castle.Core.Internal;
using Alvorio.ZaoJia.NetCore.CommonAPI;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.JsCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShCommon;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.ShExpand;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh.Match
{
    public class DbShYssMatchHelper : IDbShMatchHelper
    {
        private DbShQdMatchHelper _qdMatchHelpers;
        private DbShDeMatchHelper _deMatchHelpers;
        private DbShDezcMatchHelper _dezcMatchHelpers;

        public IList<ZaoJia_GC_Zhys> SsSource { get; }

        public IList<ZaoJia_GC_Zhys> ShSource { get; }

        public ZaoJia_GcBase SsGc { get; }

        public ZaoJia_GcBase ShGc { get; }

        public Func<ZaoJia_GC_Zhys, string> GetQdMatchKeyFunc { get; }

        public Func<ZaoJia_GC_Zhys, bool> DataFilter { get; }

        public DbShCommonHelpers DbShCommonHelpers { get; }

        /// <summary>
        /// Created on first access through a virtual factory, so a subclass can substitute its own
        /// helper.
        /// </summary>
        public DbShQdMatchHelper QdMatchHelpers => _qdMatchHelpers ?? (_qdMatchHelpers = GetQdSetHelper());

        public DbShDeMatchHelper DeMatchHelpers => _deMatchHelpers ?? (_deMatchHelpers = GetDeSetHelper());

        public DbShDezcMatchHelper DezcMatchHelpers => _dezcMatchHelpers ?? (_dezcMatchHelpers = GetDezcSetHelper());

        public DbShYssMatchHelper(ZaoJia_GcBase ssGc, ZaoJia_GcBase shGc, Func<ZaoJia_GcBase, IList<ZaoJia_GC_Zhys>> getSourceFunc, Func<ZaoJia_GC_Zhys, string> getQdMatchKeyFunc, Func<ZaoJia_GC_Zhys, bool> dataFilter, DbShCommonHelpers dbShCommonHelpers)
        {
            SsGc = ssGc;
            ShGc = shGc;
            SsSource = getSourceFunc(ssGc);
            ShSource = getSourceFunc(shGc);
            GetQdMatchKeyFunc = getQdMatchKeyFunc;
            DataFilter = dataFilter;
            DbShCommonHelpers = dbShCommonHelpers;
        }

        public void BeginMatch()
        {
            // Qd matching runs before the roll-up, which reads each Qd item's DbShState.
            QdMatchHelpers.SetQd(GetQdMatchKeyFunc);
            SumFbSsJe(ShSource);
            if (ShSource.Any())
            {
                // Only the first item's Cslb decides the numbering: 0 uses SetQdxh(0, ...) and any
                // other value uses SetCsxh_13, so exactly one of the two checks applies.
                if (ShSource[0].Cslb == 0)
                {
                    YssFunctions.GetInstance().SetQdxh(0, ShSource);
                }

                if (ShSource[0].Cslb != 0)
                {
                    YssFunctions.GetInstance().SetCsxh_13(ShSource);
                }
            }
        }

        protected virtual DbShQdMatchHelper GetQdSetHelper()
        {
            return new DbShQdMatchHelper(this);
        }

        protected virtual DbShDeMatchHelper GetDeSetHelper()
        {
            return new DbShDeMatchHelper(this);
        }

        protected virtual DbShDezcMatchHelper GetDezcSetHelper()
        {
            return new DbShDezcMatchHelper(this);
        }

        protected void SumFbSsJe(IList<ZaoJia_GC_Zhys> source)
        {
            // Takes the first item that is a list top and passes DataFilter; if there is none,
            // nothing is summed.
            ZaoJia_GC_Zhys topZhys = (from o in source
                                      where o.IsZhysListTop() && DataFilter.Invoke(o)
                                      select o).FirstOrDefault();
            if (topZhys != null)
            {
                SumChildrenSsJe(topZhys);
                // After the roll-up, Dj on the top item's Ss common data is zeroed.
                topZhys.GetSsCommon(false).Dj = decimal.Zero;
            }
        }

        /// <summary>
        /// Recursively totals Ss Hj. A Qd item is a leaf that gives its Ss Hj, or zero when in
        /// Match state. Any other item sums its Zhys children and stores a new "Ss" entry with Hj
        /// and Dj set to the total and Sl set to Yssl.
        /// </summary>
        protected decimal SumChildrenSsJe(ZaoJia_GC_Zhys zhys)
        {
            ZhysShExpand shExpand = zhys.GetShExpand();
            if (zhys.IsQd())
            {
                if (shExpand.DbShState == EnumDbShState.Match)
                {
                    return decimal.Zero;
                }

                return shExpand.GetSsCommon(false).Hj;
            }

            // Example: Qd children with Hj 100 and 40, the second in Match state, give a total of
            // 100; an item with no Zhys children gets 0.
            decimal total = zhys.Children.OfType<ZaoJia_GC_Zhys>().Sum(SumChildrenSsJe);
            shExpand.DataDictionary["Ss"] = new ZhysShCommon
            {
                Hj = total,
                Dj = total,
                Sl = zhys.Yssl
            };
            return total;
        }
    }
}
