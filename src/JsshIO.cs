/*
 * Loads the Jssh screens' settings from XML files under the data directory's Config folder, either
 * into this object or into the global settings objects. ReadUI_Col applies hidden-column settings
 * to the grids named in JsshDataGridList, reading the base file first and then an optional user
 * file. ReadGchz fills LstDwhzFlags, and GetLstDwhzFlag reads from it, returning empty lists until
 * ReadGchz has run. ReadBasicInfoExpand, ReadJjcxColumns and ReadConfig write into GlobalZaoJia
 * and GlobalZaoJia_Expand. Each loader catches its own exceptions and logs them through EpLog, so
 * a malformed file can leave state partly filled instead of failing the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.NetCore.Factory.Helpers;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Settings;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Models;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement
{
    /// <summary>
    /// Implements IJsshIO. Has no state beyond the lazily fetched helpers, the flag dictionary and
    /// the logger, so callers decide when and how often each loader runs.
    /// </summary>
    public class JsshIO : IJsshIO
    {
        /// <summary>
        /// Grid names passed to ReadColSet, which limits hidden-column reading to these grids. The
        /// property is expression-bodied with new[], so every access allocates a fresh array and
        /// callers cannot change the shared list. It is virtual so a subclass can supply a
        /// different set of grids.
        /// </summary>
        protected virtual string[] JsshDataGridList => new[]
        {
                                                            "Xmtree",
                                                            "XmShgcjl",
                                                            "Zjxx",
                                                            "ShZjxx",
                                                            "XmJjcx",
"YbXmRcj",
"JyXmRcj",
"YbXmRcjRgtcZjxxJgCetz",
"JyXmRcjRgtcZjxxJgCetz",
"YbXmRcjRgtcJqjtz",
"JyXmRcjRgtcJqjtz",
"YbXmRcjRgtcJsjtz",
"JyXmRcjRgtcJsjtz",
"YbXmRcjRgtcJgZsCetz",
"JyXmRcjRgtcJgZsCetz",
"YbXmRcjCltcZjxxJgCetz",
"JyXmRcjCltcZjxxJgCetz",
"YbXmRcjCltcJqjtz",
"JyXmRcjCltcJqjtz",
"YbXmRcjCltcJsjtz",
"JyXmRcjCltcJsjtz",
"YbXmRcjCltcJgZsCetz",
"JyXmRcjCltcJgZsCetz",
"YbXmRcjJxtcZjxxJgCetz",
"JyXmRcjJxtcZjxxJgCetz",
"YbXmRcjJxtcJqjtz",
"JyXmRcjJxtcJqjtz",
"YbXmRcjJxtcJsjtz",
"JyXmRcjJxtcJsjtz",
"YbXmRcjJxtcJgZsCetz",
"JyXmRcjJxtcJgZsCetz",
"YbXmRcjZgcltc",
"JyXmRcjZgcltc",
"JsHtwXmRcj",

                                                            "Jjcx",
                                                            "Qdxm",
                                                            "Csxm",
                                                            "HtwQdxm",
                                                            "HtwCsxm",
                                                            "ShHtnQtxm",
                                                            "ShHtwQtxm",
                                                            "Dezc",
                                                            "HtwYbRcj",
                                                            "HtwJyRcj",
                                                            "HtwYbJc",
                                                            "HtwJyJc",
                                                            "HtwShYbRcj",
                                                            "HtwShJyRcj",
                                                            "HtwShYbJc",
                                                            "HtwShJyJc",
"YbRcjHz",
"JyRcjHz",
"YbRcjHzRgtcZjxxJgCetz",
"JyRcjHzRgtcZjxxJgCetz",
"YbRcjHzRgtcJqjtz",
"JyRcjHzRgtcJqjtz",
"YbRcjHzRgtcJsjtz",
"JyRcjHzRgtcJsjtz",
"YbRgtcJgZsCetz",
"JyRgtcJgZsCetz",
"YbRgtcFq",
"JyRgtcFq",
"YbRgtcFqJgZsCetz",
"JyRgtcFqJgZsCetz",
"YbRgtcFqRowZjxxJgCetz",
"JyRgtcFqRowZjxxJgCetz",
"YbRgtcFqRowJqjtz",
"JyRgtcFqRowJqjtz",
"YbRgtcFqRowJsjtz",
"JyRgtcFqRowJsjtz",
"YbRgtcFqRowJgZsCetz",
"JyRgtcFqRowJgZsCetz",
"YbCltcZjxxJgCetz",
"JyCltcZjxxJgCetz",
"YbCltcJqjtz",
"JyCltcJqjtz",
"YbCltcJsjtz",
"JyCltcJsjtz",
"YbCltcJgZsCetz",
"JyCltcJgZsCetz",
"YbJxtcZjxxJgCetz",
"JyJxtcZjxxJgCetz",
"YbJxtcJqjtz",
"JyJxtcJqjtz",
"YbJxtcJsjtz",
"JyJxtcJsjtz",
"YbJxtcJgZsCetz",
"JyJxtcJgZsCetz",
"YbCltcFq",
"JyCltcFq",
"YbCltcFqJgZsCetz",
"JyCltcFqJgZsCetz",
"YbJxtcFq",
"JyJxtcFq",
"YbJxtcFqJgZsCetz",
"JyJxtcFqJgZsCetz",
"YbCltcFqRowJqjtz",
"JyCltcFqRowJqjtz",
"YbCltcFqRowJsjtz",
"JyCltcFqRowJsjtz",
"YbCltcFqRowZjxxJgCetz",
"JyCltcFqRowZjxxJgCetz",
"YbCltcFqRowJgZsCetz",
"JyCltcFqRowJgZsCetz",
"YbJxtcFqRowZjxxJgCetz",
"JyJxtcFqRowZjxxJgCetz",
"YbJxtcFqRowJqjtz",
"JyJxtcFqRowJqjtz",
"YbJxtcFqRowJsjtz",
"JyJxtcFqRowJsjtz",
"YbJxtcFqRowJgZsCetz",
"JyJxtcFqRowJgZsCetz",
"YbZgcltc",
"JyZgcltc",
"YbZgcltcFqRow",
"JyZgcltcFqRow",
"YbZgcltcFq",
"JyZgcltcFq",
"Zgcl",
"Jgcl",
"Jpcl",
"CeZscl",
"YbShRcjHz",
"JyShRcjHz",
"YbShRgtcZjxxJgCetz",
"JyShRgtcZjxxJgCetz",
"YbShRgtcJqjtz",
"JyShRgtcJqjtz",
"YbShRgtcJgZsCetz",
"JyShRgtcJgZsCetz",
"YbShRgtcJsjtz",
"JyShRgtcJsjtz",
"YbShCltcZjxxJgCetz",
"JyShCltcZjxxJgCetz",
"YbShCltcJqjtz",
"JyShCltcJqjtz",
"YbShCltcJsjtz",
"JyShCltcJsjtz",
"YbShCltcJgZsCetz",
"JyShCltcJgZsCetz",
"YbShJxtcZjxxJgCetz",
"JyShJxtcZjxxJgCetz",
"YbShJxtcJqjtz",
"JyShJxtcJqjtz",
"YbShJxtcJsjtz",
"JyShJxtcJsjtz",
"YbShJxtcJgZsCetz",
"JyShJxtcJgZsCetz",
"YbShZgcltc",
"JyShZgcltc",
"YbRgtcShFqZjxxJgCetz",
"YbRgtcSsFqZjxxJgCetz",
"YbRgtcSdFqZjxxJgCetz",
"JyRgtcShFqZjxxJgCetz",
"JyRgtcSsFqZjxxJgCetz",
"JyRgtcSdFqZjxxJgCetz",
"YbRgtcShFqJqjtz",
"YbRgtcSsFqJqjtz",
"YbRgtcSdFqJqjtz",
"JyRgtcShFqJqjtz",
"JyRgtcSsFqJqjtz",
"JyRgtcSdFqJqjtz",
"YbRgtcShFqJsjtz",
"YbRgtcSsFqJsjtz",
"YbRgtcSdFqJsjtz",
"JyRgtcShFqJsjtz",
"JyRgtcSsFqJsjtz",
"JyRgtcSdFqJsjtz",
"YbRgtcShFqJgZsCetz",
"YbRgtcSsFqJgZsCetz",
"YbRgtcSdFqJgZsCetz",
"JyRgtcShFqJgZsCetz",
"JyRgtcSsFqJgZsCetz",
"JyRgtcSdFqJgZsCetz",
"YbRgtcSdFqRowZjxxJgCetz",
"JyRgtcSdFqRowZjxxJgCetz",
"YbRgtcSdFqRowJqjtz",
"JyRgtcSdFqRowJqjtz",
"YbRgtcSdFqRowJsjtz",
"JyRgtcSdFqRowJsjtz",
"YbRgtcSdFqRowJgZsCetz",
"JyRgtcSdFqRowJgZsCetz",
"YbRgtcSsFqRowZjxxJgCetz",
"JyRgtcSsFqRowZjxxJgCetz",
"YbRgtcSsFqRowJqjtz",
"JyRgtcSsFqRowJqjtz",
"YbRgtcSsFqRowJsjtz",
"JyRgtcSsFqRowJsjtz",
"YbRgtcSsFqRowJgZsCetz",
"JyRgtcSsFqRowJgZsCetz",
"YbCltcShFqZjxxJgCetz",
"YbCltcSsFqZjxxJgCetz",
"YbCltcSdFqZjxxJgCetz",
"JyCltcShFqZjxxJgCetz",
"JyCltcSsFqZjxxJgCetz",
"JyCltcSdFqZjxxJgCetz",
"YbCltcShFqJqjtz",
"YbCltcSsFqJqjtz",
"YbCltcSdFqJqjtz",
"JyCltcShFqJqjtz",
"JyCltcSsFqJqjtz",
"JyCltcSdFqJqjtz",
"YbCltcShFqJsjtz",
"YbCltcSsFqJsjtz",
"YbCltcSdFqJsjtz",
"JyCltcShFqJsjtz",
"JyCltcSsFqJsjtz",
"JyCltcSdFqJsjtz",
"YbCltcShFqJgZsCetz",
"YbCltcSsFqJgZsCetz",
"YbCltcSdFqJgZsCetz",
"JyCltcShFqJgZsCetz",
"JyCltcSsFqJgZsCetz",
"JyCltcSdFqJgZsCetz",
"YbJxtcShFqZjxxJgCetz",
"YbJxtcSsFqZjxxJgCetz",
"YbJxtcSdFqZjxxJgCetz",
"JyJxtcShFqZjxxJgCetz",
"JyJxtcSsFqZjxxJgCetz",
"JyJxtcSdFqZjxxJgCetz",
"YbJxtcShFqJqjtz",
"YbJxtcSsFqJqjtz",
"YbJxtcSdFqJqjtz",
"JyJxtcShFqJqjtz",
"JyJxtcSsFqJqjtz",
"JyJxtcSdFqJqjtz",
"YbJxtcShFqJsjtz",
"YbJxtcSsFqJsjtz",
"YbJxtcSdFqJsjtz",
"JyJxtcShFqJsjtz",
"JyJxtcSsFqJsjtz",
"JyJxtcSdFqJsjtz",
"YbJxtcShFqJgZsCetz",
"YbJxtcSsFqJgZsCetz",
"YbJxtcSdFqJgZsCetz",
"JyJxtcShFqJgZsCetz",
"JyJxtcSsFqJgZsCetz",
"JyJxtcSdFqJgZsCetz",
"YbCltcSsFqRowZjxxJgCetz",
"JyCltcSsFqRowZjxxJgCetz",
"YbCltcSsFqRowJqjtz",
"JyCltcSsFqRowJqjtz",
"YbCltcSsFqRowJsjtz",
"JyCltcSsFqRowJsjtz",
"YbCltcSsFqRowJgZsCetz",
"JyCltcSsFqRowJgZsCetz",
"YbJxtcSsFqRowZjxxJgCetz",
"JyJxtcSsFqRowZjxxJgCetz",
"YbJxtcSsFqRowJqjtz",
"JyJxtcSsFqRowJqjtz",
"YbJxtcSsFqRowJsjtz",
"JyJxtcSsFqRowJsjtz",
"YbJxtcSsFqRowJgZsCetz",
"JyJxtcSsFqRowJgZsCetz",
"YbCltcSdFqRowZjxxJgCetz",
"JyCltcSdFqRowZjxxJgCetz",
"YbCltcSdFqRowJqjtz",
"JyCltcSdFqRowJqjtz",
"YbCltcSdFqRowJsjtz",
"JyCltcSdFqRowJsjtz",
"YbCltcSdFqRowJgZsCetz",
"JyCltcSdFqRowJgZsCetz",
"YbJxtcSdFqRowZjxxJgCetz",
"JyJxtcSdFqRowZjxxJgCetz",
"YbJxtcSdFqRowJqjtz",
"JyJxtcSdFqRowJqjtz",
"YbJxtcSdFqRowJsjtz",
"JyJxtcSdFqRowJsjtz",
"YbJxtcSdFqRowJgZsCetz",
"JyJxtcSdFqRowJgZsCetz",
"YbShZgcltcFq",
"YbSsZgcltcFq",
"YbSdZgcltcFq",
"JyShZgcltcFq",
"JySsZgcltcFq",
"JySdZgcltcFq",
"YbSsZgcltcFqRow",
"YbSdZgcltcFqRow",
"JySsZgcltcFqRow",
"JySdZgcltcFqRow",
"YbShXmRcj",
"JyShXmRcj",
"YbShXmRcjRgtcZjxxJgCetz",
"JyShXmRcjRgtcZjxxJgCetz",
"YbShXmRcjRgtcJqjtz",
"JyShXmRcjRgtcJqjtz",
"YbShXmRcjRgtcJsjtz",
"JyShXmRcjRgtcJsjtz",
"YbShXmRcjRgtcJgZsCetz",
"JyShXmRcjRgtcJgZsCetz",
"YbShXmRcjCltcZjxxJgCetz",
"JyShXmRcjCltcZjxxJgCetz",
"YbShXmRcjCltcJqjtz",
"JyShXmRcjCltcJqjtz",
"YbShXmRcjCltcJsjtz",
"JyShXmRcjCltcJsjtz",
"YbShXmRcjCltcJgZsCetz",
"JyShXmRcjCltcJgZsCetz",
"YbShXmRcjJxtcZjxxJgCetz",
"JyXmRcjShJxtcZjxxJgCetz",
"YbShXmRcjJxtcJqjtz",
"JyShXmRcjJxtcJqjtz",
"YbShXmRcjJxtcJsjtz",
"JyShXmRcjJxtcJsjtz",
"YbShXmRcjJxtcJgZsCetz",
"JyShXmRcjJxtcJgZsCetz",
"YbShXmRcjZgcltc",
"JyShXmRcjZgcltc",

                                                            "HtnDwhz",
                                                            "HtwDwhz",
                                                            "ShQdxm",
                                                            "ShHtwQdxm",
                                                            "ShCsxm",
                                                            "ShHtwCsxm"
        };

        /// <summary>
        /// Backing field for Helpers. It stays null until the first access.
        /// </summary>
        private CommonHelpers _helpers;
        /// <summary>
        /// Fetches the CommonHelpers singleton on first use and caches it in _helpers, so later
        /// accesses skip SingletonHelper. ReadJjcxColumns uses it to get the config path.
        /// </summary>
        protected CommonHelpers Helpers => _helpers ?? (_helpers = SingletonHelper.GetSingle<CommonHelpers>());

        /// <summary>
        /// Maps each group's Markup attribute from Gchz.xml to its parsed flags. It is null until
        /// ReadGchz runs, and the public setter lets other code replace it.
        /// </summary>
        public Dictionary<string, List<DwhzFlag>> LstDwhzFlags { get; set; }

        /// <summary>
        /// Logger shared by every loader's catch block.
        /// </summary>
        protected IEpLog EpLog;

        /// <summary>
        /// Creates the logger with GetType(), the runtime type, so a subclass logs under its own
        /// type name and not JsshIO.
        /// </summary>
        public JsshIO() => EpLog = new EpLog(this.GetType());

        /// <summary>
        /// Returns true when the base file, and the user file if present, were read without an
        /// exception. On any exception it logs and returns false, and settings already applied from
        /// the base file stay in place.
        /// </summary>
        public virtual bool ReadUI_Col()
        {
            try
            {
                var io = IOFunctions_STD.GetInstance();
                // The base file is read unconditionally. Only the user file below is guarded by an
                // existence check.
                string path = Path.Combine(DirHelper.DataDir, "Config", "UserDef_Base.xml");
                var xmlHelper = new XmlHelper(path, 0);
                // Passes true for the base file and false for the user file. Both calls use the
                // same section name and UI key, so they cover the same grids.
                io.ReadColSet(xmlHelper, "HiddenColJssh",  EnumUI.Jssh.ToString(), JsshDataGridList, true);
                path = Path.Combine(DirHelper.DataDir, "Config", "UserDef.xml");
                // The user file is optional. When it is absent, only the base file's settings take
                // effect.
                if (File.Exists(path))
                {
                    xmlHelper = new XmlHelper(path, 0);
                    // Runs after the base read, so anything the user file applies is applied on
                    // top of the base settings.
                    io.ReadColSet(xmlHelper, "HiddenColJssh", EnumUI.Jssh.ToString(), JsshDataGridList,false);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Logs the failure, then signals it to the caller through the false return value.
                EpLog.Error("ReadUI_Col", "ReadUI_Col错误：", ex);
                return false;
            }
        }

        /// <summary>
        /// Rebuilds LstDwhzFlags from Gchz.xml. The dictionary is replaced before parsing starts,
        /// so an exception partway through leaves only the groups parsed before it. A missing JS
        /// root or a missing attribute throws a NullReferenceException, which is caught and logged.
        /// </summary>
        public virtual void ReadGchz()
        {
            try
            {
                string path = Path.Combine(DirHelper.DataDir, "Config", "Gchz.xml");
                var xmlHelper = new XmlHelper(path, 0);
                // Parses the whole file into an XDocument. Each child of the JS root is treated as
                // one group keyed by its Markup attribute.
                XDocument xele = xmlHelper.ToXDocument();
                // A fresh dictionary is created here, so earlier results are dropped even if the
                // parse below fails.
                LstDwhzFlags = new Dictionary<string, List<DwhzFlag>>();
                foreach (var ele in xele.Element("JS").Elements())
                {
                    // Reading .Value on a missing Markup attribute throws before the empty check
                    // below, and that exception aborts every remaining group.
                    string key = ele.Attribute("Markup").Value;
                    // A group whose Markup is present but empty is skipped, and its children are
                    // never parsed.
                    if (string.IsNullOrEmpty(key)) continue;
                    // On a duplicate Markup the first group wins. For example, if two groups both
                    // have Markup="A", the second group's children are ignored entirely.
                    if (!LstDwhzFlags.ContainsKey(key))
                    {
                        // Every child of a group becomes a DwhzFlag, and all six attributes are
                        // required. bool.Parse accepts "true" or "false" in any letter case and
                        // throws FormatException otherwise, which aborts the whole load.
                        List<DwhzFlag> lst = ele.Elements().Select(q => new DwhzFlag()
                        {
                            Name = q.Attribute("Name").Value,
                            Dwhz = bool.Parse(q.Attribute("Dwhz").Value),
                            Gfsj = bool.Parse(q.Attribute("Gfsj").Value),
                            Markup = q.Attribute("Markup").Value,
                            Hzzd = q.Attribute("Hzzd").Value,
                            DefaultItem = bool.Parse(q.Attribute("DefaultItem").Value),

                        }).ToList();
                        // Stores the materialised list. GetLstDwhzFlag later returns this same
                        // list object.
                        LstDwhzFlags.Add(key, lst);
                    }
                }
            }
            catch (Exception ex)
            {
                EpLog.Error("ReadGchz", "ReadGchz", ex);
            }
        }

        /// <summary>
        /// 单位换算取包含jjff的DwhzFlag记录
        /// </summary>
        public virtual List<DwhzFlag> GetLstDwhzFlag(string jjff)
        {
            // Covers the state before ReadGchz runs and a null argument, which TryGetValue would
            // reject with an exception.
            if (LstDwhzFlags == null || jjff == null)
            {
                // Each miss gets a new empty list, so callers that add to it do not affect the
                // dictionary.
                return new List<DwhzFlag>();
            }

            // On a miss, TryGetValue leaves myLst at its default, null, which the check below
            // turns into an empty list.
            LstDwhzFlags.TryGetValue(jjff, out var myLst);
            
            if (myLst == null)
            {
                return new List<DwhzFlag>();
            }
            return myLst;
        }

        /// <summary>
        /// Appends each child of the BasicInfo element to the global BasicInfoExpand. The element's
        /// tag name is the key and its value attribute is the value.
        /// </summary>
        public virtual void ReadBasicInfoExpand()
        {
            try
            {
                string path = Path.Combine(DirHelper.DataDir, "Config", "SoftInfo_Jssh.xml");
                var xmlHelper = new XmlHelper(path, 1);
                // If BasicInfo is missing and this returns null, the foreach throws and the
                // exception is logged. Nothing is appended in that case.
                XElement xele = xmlHelper.XElement("BasicInfo");
                foreach (var ele in xele.Elements())
                {
                    // The null-conditional makes a missing value attribute skip that element
                    // instead of throwing. An empty value attribute is still appended.
                    string str = ele.Attribute("value")?.Value;
                    if (str != null)
                    {
                        GlobalZaoJia.gSet.SoftInfo.BasicInfoExpand.AppendSoftInfo(ele.Name.ToString(), str);
                    }
                }
            }
            catch (Exception ex)
            {
                EpLog.Error("ReadBasicInfoExpand", "ReadBasicInfoExpand", ex);
            }
        }

        /// <summary>
        /// Replaces the global JjcxColumnsList with one entry per child of JjcxColumns, read from
        /// the path CommonHelpers supplies.
        /// </summary>
        public virtual void ReadJjcxColumns()
        {
            try
            {
                XmlHelper helper = new XmlHelper(Helpers.GetJsshDedataConfigPath(), 1);
                // ToList finishes before the assignment, so a missing attribute or a bad IsFltz
                // value leaves the earlier list untouched instead of storing a partial one.
                GlobalZaoJia_Expand.gSet.JjcxColumnsList = helper.XElement("JjcxColumns").Elements().Select(t => new JjcxColumns()
                {
                    Mc = t.Attribute("Mc").Value,
                    Bm = t.Attribute("Bm").Value,
                    IsFltz = bool.Parse(t.Attribute("IsFltz").Value)
                }).ToList();
            }
            catch (Exception ex)
            {
                EpLog.Error("ReadJjcxColumns", "ReadJjcxColumns", ex);
            }
        }


        /// <summary>
        /// Unlike the other loaders this method is not virtual. It adds three lists, keyed Xmxx,
        /// Dxxx and Dwxx, to each of two global dictionaries: one for the Js section and one for
        /// the Jssh section.
        /// </summary>
        public void ReadConfig()
        {
            try
            {
                string path = Path.Combine(DirHelper.DataDir, "Config", "Jssh.xml");
                var xmlHelper = new XmlHelper(path, 1);
                // Js must contain JsGcxx. If either element is missing, the chain below throws and
                // nothing is added for either section.
                var jsGcxxXele = xmlHelper.XElement("Js").Element("JsGcxx");
                
                // Each child element becomes a GcxxItem with four required attributes, and
                // ReadOnly must parse as a boolean. The list is built completely before it is
                // added under its key.
                GlobalZaoJia_Expand.gSet.UI.DicGcxxItem_UI_Js.Add("Xmxx",
                                      jsGcxxXele.Element("Xmxx")
                                                .Elements()
                                                .Select(t => new GcxxItem()
                                                {
                                                    PropertyName = t.Attribute("PropertyName").Value,
                                                    DisPlayName = t.Attribute("DisPlayName").Value,
                                                    Description = t.Attribute("Description").Value,
                                                    ReadOnly = bool.Parse(t.Attribute("ReadOnly").Value),
                                                }).ToList());
                // Added only after Xmxx succeeded. A failure here leaves the Js Xmxx entry in
                // place.
                GlobalZaoJia_Expand.gSet.UI.DicGcxxItem_UI_Js.Add("Dxxx",
                                                               jsGcxxXele.Element("Dxxx")
                                                                         .Elements()
                                                                         .Select(t => new GcxxItem()
                                                                         {
                                                                             PropertyName = t.Attribute("PropertyName").Value,
                                                                             DisPlayName = t.Attribute("DisPlayName").Value,
                                                                             Description = t.Attribute("Description").Value,
                                                                             ReadOnly = bool.Parse(t.Attribute("ReadOnly").Value),
                                                                         }).ToList());
                GlobalZaoJia_Expand.gSet.UI.DicGcxxItem_UI_Js.Add("Dwxx",
                                                               jsGcxxXele.Element("Dwxx")
                                                                   .Elements()
                                                                   .Select(t => new GcxxItem()
                                                                   {
                                                                       PropertyName = t.Attribute("PropertyName").Value,
                                                                       DisPlayName = t.Attribute("DisPlayName").Value,
                                                                       Description = t.Attribute("Description").Value,
                                                                       ReadOnly = bool.Parse(t.Attribute("ReadOnly").Value),
                                                                   }).ToList());

                // The Jssh section is read only after all three Js entries have been added, so a
                // fault in the Jssh section leaves the Js dictionary filled and the Jssh
                // dictionary partly filled.
                var jsshGcxxXele = xmlHelper.XElement("Jssh").Element("JsshGcxx");
                // Uses the same three keys and the same item shape as the Js section, but takes
                // them from JsshGcxx.
                GlobalZaoJia_Expand.gSet.UI.DicGcxxItem_UI_Jssh.Add("Xmxx",
                                                               jsshGcxxXele.Element("Xmxx")
                                                                         .Elements()
                                                                         .Select(t => new GcxxItem()
                                                                         {
                                                                             PropertyName = t.Attribute("PropertyName").Value,
                                                                             DisPlayName = t.Attribute("DisPlayName").Value,
                                                                             Description = t.Attribute("Description").Value,
                                                                             ReadOnly = bool.Parse(t.Attribute("ReadOnly").Value),
                                                                         }).ToList());
                GlobalZaoJia_Expand.gSet.UI.DicGcxxItem_UI_Jssh.Add("Dxxx",
                                                                  jsshGcxxXele.Element("Dxxx")
                                                                                .Elements()
                                                                                .Select(t => new GcxxItem()
                                                                                {
                                                                                    PropertyName = t.Attribute("PropertyName").Value,
                                                                                    DisPlayName = t.Attribute("DisPlayName").Value,
                                                                                    Description = t.Attribute("Description").Value,
                                                                                    ReadOnly = bool.Parse(t.Attribute("ReadOnly").Value),
                                                                                }).ToList());
                GlobalZaoJia_Expand.gSet.UI.DicGcxxItem_UI_Jssh.Add("Dwxx",
                                                                  jsshGcxxXele.Element("Dwxx")
                                                                      .Elements()
                                                                      .Select(t => new GcxxItem()
                                                                      {
                                                                          PropertyName = t.Attribute("PropertyName").Value,
                                                                          DisPlayName = t.Attribute("DisPlayName").Value,
                                                                          Description = t.Attribute("Description").Value,
                                                                          ReadOnly = bool.Parse(t.Attribute("ReadOnly").Value),
                                                                      }).ToList());
            }
            catch (Exception ex)
            {
                // Logs the failure. Entries added before the exception stay in the global
                // dictionaries.
                EpLog.Error("ReadConfig", "ReadConfig", ex);
            }
        }
    }
}
