/*
 * Opens example projects and checks the IO services behind them and the configuration reading that
 * fills the global settings. Companion files packed in a project are listed through the IIOService
 * resolved for its GcState. Configuration is read from a temporary data directory so a user file
 * can override hidden columns; the shipped directory is restored afterwards.
 */
using System.IO;
using System.Linq;
using Alvorio.NetCore.Factory.Helpers;
using Alvorio.NetCore.Factory.Helpers.Singleton;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Settings;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces.YsshInterfaces;
using Jssh.Example;
using Xunit;

namespace Jssh.Tests
{
    /// <summary>
    /// Each test works on copied projects or a temporary data directory, so nothing shipped is
    /// changed.
    /// </summary>
    public class IOTests
    {
        /// <summary>
        /// Resolves the IO service by the project's GcState, so settlement and audit projects get
        /// different implementations.
        /// </summary>
        private static (GlobalZaoJia, IIOService) Open(string path)
        {
            GlobalZaoJia data = JsshHost.Open(path);
            return (data, SingletonHelper.GetSingle<IIOService>(data.Project.GcState));
        }

        [Fact]
        public void CompanionFilesPackedInTheProjectAreListedAndTheAuditCountsItsRounds()
        {
            var (sh, shIo) = Open(TestProjects.CopyExample("sh/audit.json"));
            // The audit project lists its two packed files, the contract and settlement files.
            Assert.Equal(new[] { "ht.EYS11", "js.EJS11" }, shIo.FilePath_Expand(sh).Select(Path.GetFileName));
            Assert.Equal("contract\n", File.ReadAllText(shIo.FilePath_Expand(sh)[0]));
            Assert.Equal("依据文件", Path.GetFileName(Assert.Single(shIo.DirPath_Expand(sh))));
            // This audit is on its second round.
            Assert.Equal(2, shIo.ShLevel(sh));

            var (js, jsIo) = Open(TestProjects.CopyExample("js/settlement.json"));
            Assert.Empty(jsIo.FilePath_Expand(js));
            Assert.Empty(jsIo.DirPath_Expand(js));
            // A settlement project lists no packed files and reports audit level 0.
            Assert.Equal(0, jsIo.ShLevel(js));
        }

        [Fact]
        public void ConfigurationFillsTheSettingsAndTheUserFileOverridesHiddenColumns()
        {
            // The host is started before reading DataDir, so the shipped location is known.
            JsshHost.Start();
            string shipped = DirHelper.DataDir;
            string dataDir = TestProjects.NewDir();
            try
            {
                // The shipped configuration is copied so every reader finds its files, and only
                // UserDef.xml differs.
                Directory.CreateDirectory(Path.Combine(dataDir, "Config"));
                foreach (string file in Directory.GetFiles(Path.Combine(shipped, "Config")))
                    File.Copy(file, Path.Combine(dataDir, "Config", Path.GetFileName(file)));
                File.WriteAllText(Path.Combine(dataDir, "Config", "UserDef.xml"),
                    "<UserDef><HiddenColJssh><Qdxm><Col Name=\"Sjgcl\"/></Qdxm></HiddenColJssh></UserDef>");
                DirHelper.DataDir = dataDir;
                // A new settings object is created so the values checked below come from this
                // directory and not from earlier reads.
                GlobalZaoJia_Expand.gSet = new GlobalZaoJia_Expand();

                var io = SingletonHelper.GetSingle<IJsshIO>();
                // These readers are called one after another to fill the shared settings checked
                // below.
                Assert.True(io.ReadUI_Col());
                io.ReadGchz();
                io.ReadJjcxColumns();
                io.ReadConfig();
                Assert.True(SingletonHelper.GetSingle<IYsshIO>().ReadConfig());

                var cols = GlobalZaoJia.gSet.UI.HiddenCols["Jssh"];
                // The user file hides Sjgcl in Qdxm, and Csxm stays with no hidden columns.
                Assert.Equal(new[] { "Sjgcl" }, cols["Qdxm"]);
                Assert.Empty(cols["Csxm"]);
                Assert.Equal("GfHj", io.GetLstDwhzFlag("1").Single(f => f.Markup == "GF").Hzzd);
                // An unknown flag group gives an empty list.
                Assert.Empty(io.GetLstDwhzFlag("9"));
                Assert.Equal("Fl", Assert.Single(GlobalZaoJia_Expand.gSet.JjcxColumnsList).Bm);
                Assert.Equal("项目名称", GlobalZaoJia_Expand.gSet.UI.DicGcxxItem_UI_Jssh["Xmxx"][0].DisPlayName);
                Assert.Equal(3, GlobalZaoJia_Expand.gSet.UI.DicGcxxItem_UI_Yssh.Count);
            }
            finally
            {
                // Restores the shipped data directory even if an assertion fails.
                DirHelper.DataDir = shipped;
            }
        }
    }
}
