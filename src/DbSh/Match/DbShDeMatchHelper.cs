/*
 * Matches de items (ZaoJia_GC_Zhys) between the ss and sh projects by supplying the MatchDeHelper
 * base with DbShYssMatchHelper's sh project, sh source, dezc helper and common helpers. SetDe
 * starts a match over the children of an ss parent and a sh parent, and HandleMatchedDeData then
 * rebuilds one matched pair. IsDeepCopySsDezc is shared state: InsertOriginalSsDe turns it on only
 * around SetShRemoveDe, so any ss dezc lists fetched during that call come back as copies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Alvorio.ZaoJia.NetCore.CommonAPI;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.ModelExtension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.MatchHelpers;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh.Match
{
    public class DbShDeMatchHelper : MatchDeHelper
    {

        /// <summary>
        /// Supplies both projects, the sh item list and the shared helpers; every override below
        /// reads through it.
        /// </summary>
        public DbShYssMatchHelper SetYssMatchHelper { get; }

        protected bool IsDeepCopySsDezc { get;  set; }


        public DbShDeMatchHelper(DbShYssMatchHelper setYssMatchHelper)
        {
            SetYssMatchHelper = setYssMatchHelper;
        }

        #region 重写父类属性

        protected override ZaoJia_GcBase ShGc => SetYssMatchHelper.ShGc;

        protected override IList<ZaoJia_GC_Zhys> ShSource => SetYssMatchHelper.ShSource;

        #endregion

        #region 实现父类抽象方法

        protected override bool TryGetSsDezcList(ZaoJia_GC_Zhys de, out ListEx<ZaoJia_GC_Dezc> dezcList)
        {
            var result = SetYssMatchHelper.SsGc.TryGetDezcListByYsid(de.Id, out ListEx<ZaoJia_GC_Dezc> list);
            // Only when copying is on, the list is replaced by a serialized copy and re-stamped
            // with ShGc's project and gc guids.
            if (result && IsDeepCopySsDezc)
            {
                list = list.DeepCopyWithSerialize();
                list.SetGuid(SetYssMatchHelper.ShGc.ProjectGcGuid, SetYssMatchHelper.ShGc.GcGuid);
            }

            dezcList = list;
            return result;

        }

        /// <summary>
        /// This never fails. A de with no dezc list in ShGc gets a new empty list, registered in
        /// ShGc's dezc dictionary under de.Id, so later additions to the returned list are kept in
        /// ShGc.
        /// </summary>
        protected override bool TryGetShDezcList(ZaoJia_GC_Zhys de, out ListEx<ZaoJia_GC_Dezc> dezcList)
        {
            var dic = SetYssMatchHelper.ShGc.GetDezcDic();
            if (!SetYssMatchHelper.ShGc.TryGetDezcListByYsid(de.Id, out var list))
            {
                list = new ListEx<ZaoJia_GC_Dezc>();
                dic.Add(de.Id, list);
            }

            dezcList = list;
            return true;
        }

        protected override MatchDezcHelper GetMatchDezcHelper()
        {
            return SetYssMatchHelper.DezcMatchHelpers;
        }
        /// <summary>
        /// Rewrites the ys id and rcj id of the ss dezc rows against ShGc for de.Id before
        /// matching.
        /// </summary>
        protected override void TrimSsDezcListBeforeMatch(ZaoJia_GC_Zhys de, IList<ZaoJia_GC_Dezc> dezcList)
        {
            SetYssMatchHelper.DbShCommonHelpers.ResetDezcYsIdAndRcjId(SetYssMatchHelper.ShGc, de.Id, dezcList);
        }
        #endregion

        #region 提供给外部的方法

        /// <summary>
        /// 外部调用的配套方法
        /// </summary>
        public virtual void SetDe(ZaoJia_GC_Zhys ssDeParent, ZaoJia_GC_Zhys shDeParent)
        {
            BeginMatch(ssDeParent.GetZhysChildren(), shDeParent, shDeParent.GetZhysChildren());
        }

        public void HandleMatchedDeData(IList<ZaoJia_GC_Zhys> ssSource, ZaoJia_GC_Zhys ssDe, ZaoJia_GC_Zhys shDe)
        {
            var gc = SetYssMatchHelper.ShGc;
            var shSource = SetYssMatchHelper.ShSource;
            // Read before any reset call, so InsertOriginalSsDe gets the id that shDe carried on
            // entry.
            var ssOriginalId = shDe.GetSsCommon().DbShSsId;

            ResetShDeData(gc, shSource, shDe);
            SetYssMatchHelper.DbShCommonHelpers.ResetShZhysData(gc, shSource, ssDe.Id);
            SetMatchedDeData(ssDe, shDe);
            InsertOriginalSsDe(ssSource, ssOriginalId, shSource, shDe);

            // Rebuilds parent and child links over the whole sh source after the inserts above.
            CommonFunctions.GetInstance().ResetRelationShip(shSource, false);
        }

        #endregion

        protected virtual void ResetShDeData(ZaoJia_GcBase gc, IList<ZaoJia_GC_Zhys> source, ZaoJia_GC_Zhys de)
        {
            de.GetShExpand().SetCurrentDbShState(EnumDbShState.MatchedNotEqual);

            var dic = gc.GetDezcDic();

            // 对所移动的de及其所有的层级子级都设置
            var index = source.IndexOf(de);
            // Resets only de's descendants, walking back from the last one, and relies on them
            // lying directly after de in source. For example, de at index 4 with 3 descendants
            // visits indices 7, 6 and 5.
            for (int i = index + de.CountDescendants(); i > index; i--)
            {
                SetYssMatchHelper.DbShCommonHelpers.ResetShZhysData(source, i, dic, EnumDbShState.Original);
            }
        }

        /// <summary>
        /// 作为临时变量插入原所属专业中
        /// </summary>
        protected virtual void InsertOriginalSsDe(IList<ZaoJia_GC_Zhys> ssSource, int ssOriginalId, IList<ZaoJia_GC_Zhys> shSource, ZaoJia_GC_Zhys shDe)
        {
            var ssOriginalDe = ssSource.FirstOrDefault(o => o.Id == ssOriginalId);
            // No ss de carries the recorded original id, so nothing is inserted.
            if (ssOriginalDe == null)
            {
                return;
            }

            // Descendants are taken from the ss original before it is replaced by its copy.
            var children = ssOriginalDe.Descendants<ZaoJia_GC_Zhys>(false);

            ssOriginalDe = ssOriginalDe.DeepCopyWithSerialize();

            var list = new List<ZaoJia_GC_Zhys>() { ssOriginalDe };

            foreach (var de in children)
            {
                var newDe = de.DeepCopyWithSerialize();
                newDe.GetShExpand().SetCurrentDbShState(EnumDbShState.AutoPlace);
                list.Add(newDe);
            }


            // Rebuilds parent and child links among the copied root and its copied descendants.
            CommonFunctions.GetInstance().ResetRelationShip(list, false);

            ssOriginalDe.GetShExpand().SetCurrentDbShState(EnumDbShState.AutoPlace);

            // The flag is on only for this call, so ss dezc lists read while placing the copies
            // are copied as well.
            IsDeepCopySsDezc = true;
            SetShRemoveDe(shDe.Parent as ZaoJia_GC_Zhys, list);
            IsDeepCopySsDezc = false;


        }


    }
}
