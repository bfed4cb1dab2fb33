/*
 * Turns the reviewed data held in a project's dezc dictionary back into Js data. Items whose
 * current review state is OriginalYs are dropped. Every other item has its Sh data converted into
 * its Js expand through CommonHelpers and its property-inject common data refreshed. Keys whose
 * list ends up empty are removed from the dictionary.
 */
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Interfaces;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions.Extension;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models.Extension;
using System.Linq;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save.ShToJs
{
    public class ShToJsSetDezcData : IJsshSetGcData
    {
        private CommonHelpers _commonHelpers;
        /// <summary>
        /// Lazily fetches the shared CommonHelpers singleton on first use.
        /// </summary>
        protected CommonHelpers CommonHelpers => _commonHelpers ??= SingletonHelper.GetSingle<CommonHelpers>();

        public void SetGcData(ZaoJia_GcBase gc)
        {
            var dziclist = gc.GetDezcDic();
            // ToList takes a snapshot of the entries, so removing a key inside the loop does not
            // change the collection being enumerated.
            foreach (var (key, value) in dziclist.ToList())
            {
                // Walking backwards lets RemoveAt drop an item without skipping the one that
                // follows it.
                for (int i = value.Count - 1; i >= 0; i--)
                {
                    var dezc = value[i];
                    if (dezc.GetShExpand().GetCurrentDbShState() == EnumDbShState.OriginalYs)
                    {
                        value.RemoveAt(i);
                        continue;
                    }

                    CommonHelpers.ConvertShDataToJs(gc, dezc, o => o.GetJsExpand(), o => o.GetBackup());

                    (dezc.GetPropertyInject() as IDezcPropertyInject)?.RefreshCommon(dezc);
                }

                // A key is dropped only after all its items have been handled, so a list that
                // started empty is removed as well.
                if (value.Count == 0)
                    dziclist.Remove(key);
            }
        }
    }
}
