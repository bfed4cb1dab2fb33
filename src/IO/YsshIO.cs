/*
 * Loads settings for the Yssh screen from XML files in the Config folder under the data directory.
 * ReadUI_Col reads hidden-column settings for a fixed list of grid names, first from a base file
 * and then from an optional user file. ReadConfig fills a global dictionary with field descriptors
 * for three groups read from Yssh.xml. Both methods log any exception and return false instead of
 * throwing.
 */
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers;
using System;
using System.IO;
using System.Linq;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.YsshInterfaces;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Settings;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.IO
{
    public class YsshIO : IYsshIO
    {
        protected IEpLog EpLog = new EpLog("YsshIO");

        /// <summary>
        /// Grid names handed to ReadColSet. A fresh array is built on each get, so a caller
        /// changing it doesn't alter later reads.
        /// </summary>
        protected virtual string[] YsshDataGridList
        {
            get
            {
                return new string[] { 
                    "Xmtree","XmJjcx","Zjxx","Jjcx","Qdxm","Csxm","JsshQdxm","JsshCsxm","YbXmRcj","JyXmRcj",
                    "Dezc","Dwhz","YbRcjHz","JyRcjHz","YbRcjHzZycl","JyRcjHzZycl","Zgcl","Jgcl","Jpcl","CeZscl","Qtxm"};
            }
        }

        public virtual bool ReadUI_Col()
        {
            try
            {
                IOFunctions_STD fun_IO = IOFunctions_STD.GetInstance();
                string zaojiaFilename_Std = Path.Combine(DirHelper.DataDir, "Config", "UserDef_Base.xml");
                XmlHelper xh_zaojiaStd = new XmlHelper(zaojiaFilename_Std);
                // The base file is read first with no existence check, so an exception here skips
                // the user file and the method returns false.
                fun_IO.ReadColSet(xh_zaojiaStd, "HiddenColYssh", EnumUI.Yssh.ToString(), YsshDataGridList, true);

                string zfWfiles = Path.Combine(DirHelper.DataDir, "Config", "UserDef.xml");
                // The user file is optional and is read after the base file, using the same key,
                // screen name and grid list but passing false as the last argument.
                if (File.Exists(zfWfiles))
                {
                    XmlHelper xh_zf = new XmlHelper(zfWfiles);
                    fun_IO.ReadColSet(xh_zf, "HiddenColYssh", EnumUI.Yssh.ToString(), YsshDataGridList, false);
                }
                return true;
            }
            catch (Exception ex)
            {
                EpLog.Error("ReadUI_Col", "ReadUI_Col错误：", ex);
                return false;
            }
        }

        public virtual bool ReadConfig()
        {
            try
            {
                string filename = Path.Combine(DirHelper.DataDir, "Config", "Yssh.xml");
                // Each group below turns the children of YsshGcxx/<group> into GcxxItem entries. A
                // missing element or attribute, or a ReadOnly value that bool.Parse rejects,
                // throws. Groups added before the failure stay in the global dictionary.
                XmlHelper xh = new XmlHelper(filename, true);
                //基本信息控件配置
                GlobalZaoJia_Expand.gSet.UI.DicGcxxItem_UI_Yssh.Add("Xmxx", xh.XElement("YsshGcxx").Element("Xmxx").Elements().Select(t => new GcxxItem
                {
                    PropertyName = t.Attribute("PropertyName").Value,
                    DisPlayName = t.Attribute("DisPlayName").Value,
                    Description = t.Attribute("Description").Value,
                    ReadOnly = bool.Parse(t.Attribute("ReadOnly").Value)
                }).ToList());

                GlobalZaoJia_Expand.gSet.UI.DicGcxxItem_UI_Yssh.Add("Dxxx", xh.XElement("YsshGcxx").Element("Dxxx").Elements().Select(t => new GcxxItem
                {
                    PropertyName = t.Attribute("PropertyName").Value,
                    DisPlayName = t.Attribute("DisPlayName").Value,
                    Description = t.Attribute("Description").Value,
                    ReadOnly = bool.Parse(t.Attribute("ReadOnly").Value)
                }).ToList());

                GlobalZaoJia_Expand.gSet.UI.DicGcxxItem_UI_Yssh.Add("Dwxx", xh.XElement("YsshGcxx").Element("Dwxx").Elements().Select(t => new GcxxItem
                {
                    PropertyName = t.Attribute("PropertyName").Value,
                    DisPlayName = t.Attribute("DisPlayName").Value,
                    Description = t.Attribute("Description").Value,
                    ReadOnly = bool.Parse(t.Attribute("ReadOnly").Value)
                }).ToList());

                // True is returned only after all three groups, Xmxx, Dxxx and Dwxx, have been
                // added.
                return true;
            }
            catch (Exception ex)
            {
                EpLog.Error("ReadConfig", "ReadConfig", ex);
                return false;
            }
        }
    }
}
