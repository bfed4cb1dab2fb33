// Stand-ins for the host platform's functions the project-state services call (Alvorio.ZaoJia.NetCore.StandardFunctions,
// …CommonAPI, …InterfaceAndModel.ModelExtension, …NetCore.Factory.Encrypt): the rcj summary functions, the quota functions,
// the project calculation, row queries, the Wenzhou node kinds, the template cipher (SM4, by BouncyCastle) and the
// stored-name cipher.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

namespace Alvorio.ZaoJia.NetCore.StandardFunctions
{
    /// <summary>A node's function set, as the host names it.</summary>
    public interface ZaoJia_GCFunctions
    {
    }

    /// <summary>A unit project's rcj summary functions.</summary>
    public class RcjhzFunctions_STD
    {
        private readonly string _gcGuid;

        public RcjhzFunctions_STD(string gcGuid) => _gcGuid = gcGuid;

        /// <summary>Gives an rcj a code of its own in the node's project.</summary>
        public ZaoJia_Rcj SetNewRcjBh(ZaoJia_Rcj rcj, ZaoJia_GcBase gc) => CommonFunctions_STD.GetInstance().GetGcFunctions(gc ?? CommonFunctions_STD.GetInstance().Gc(_gcGuid)).Rcj.SetNewRcjBh(rcj, false);
    }

    /// <summary>A node's quantity-formula functions.</summary>
    public class FzExpandFunctions_STD
    {
        private readonly string _gid;

        private FzExpandFunctions_STD(string gid) => _gid = gid;

        public static FzExpandFunctions_STD GetInstance(string gid) => new FzExpandFunctions_STD(gid);

        /// <summary>The quantity formulas (计算书) of a row, empty when it has none.</summary>
        public ListEx<ZaoJia_GC_Gcljss> GetJss(int zhysId)
        {
            var gc = GlobalZaoJia.ZaoJiaData.Values.SelectMany(d => d.LstXmTree).First(g => g.GId == _gid);
            return gc.GetGclJssDic().TryGetValue(zhysId, out var jss) ? jss : new ListEx<ZaoJia_GC_Gcljss>();
        }
    }

    /// <summary>The project tree's functions: the undo history of a node, of all the units of a project.</summary>
    public class XmtreeFunctions_STD
    {
        private static readonly XmtreeFunctions_STD Instance = new XmtreeFunctions_STD();

        public static XmtreeFunctions_STD GetInstance() => Instance;

        public void ClearGcUndoRedo(string gcGuid)
            => MonitoredUndo.UndoService.History.RemoveAll(o => (o.Root as ZaoJia_GcBase)?.GcGuid == gcGuid);

        public void ClearAllDwgcUndoRedo(string projectGuid)
            => MonitoredUndo.UndoService.History.RemoveAll(o => (o.Root as ZaoJia_GcBase)?.ProjectGcGuid == projectGuid);
    }

    /// <summary>The open node of a GcGuid.</summary>
    public static class CommonStd
    {
        public static ZaoJia_GcBase Gc(string gcGuid) => CommonFunctions_STD.GetInstance().Gc(gcGuid);
    }

    /// <summary>The project calculation.</summary>
    public class ProCalc
    {
        public static ProCalc Instance { get; } = new ProCalc();

        /// <summary>Recalculates a node.</summary>
        public void GcAll(string gcGuid)
        {
            var gc = CommonFunctions_STD.GetInstance().Gc(gcGuid);
            GlobalZaoJia.ZaoJiaData[gc.ProjectGcGuid].Project.Cal.CalAll(gcGuid);
        }
    }
}

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.BizlogicInterface
{
    /// <summary>The quota library functions.</summary>
    public interface IDezcFunctions
    {
        /// <summary>An rcj code without the suffix a copy took to be unique (编码@n).</summary>
        string RcjKBh(string bh);
    }
}

namespace Alvorio.ZaoJia.NetCore.CommonAPI
{
    public class DezcFunctions : InterfaceAndModel.Interface.BizlogicInterface.IDezcFunctions
    {
        private static readonly DezcFunctions Instance = new DezcFunctions();

        public static DezcFunctions GetInstance() => Instance;

        public string RcjKBh(string bh) => bh?.Split('@')[0];
    }
}

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers
{
    public static class GcFunctionsExtensions
    {
        /// <summary>The service of a node kind (GcState 0 budget, 1 settlement, 2 audit).</summary>
        public static T GetSingleByGcType<T>(byte gcType) => Alvorio.NetCore.Factory.Helpers.Singleton.SingletonHelper.GetSingle<T>(gcType);
    }
}

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model
{
    /// <summary>A model that tells its views of changes.</summary>
    public class ModelBase : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

    /// <summary>The unit and division nodes of the Wenzhou bill mode (温州清单算量).</summary>
    public class ZaoJia_GC_Wzqdzf_Fb : ZaoJia_GcBase
    {
    }

    public class ZaoJia_GC_Wzqdzf_Dw : ZaoJia_GcBase
    {
    }
}

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel.ModelExtension
{
    /// <summary>Picks which properties of a row a query reads.</summary>
    public class BaseModelSelector
    {
        public static BaseModelSelector Instance { get; } = new BaseModelSelector();
    }

    /// <summary>A query on a row: the properties it looks at.</summary>
    public class QueryConfig
    {
        public QueryConfig(BaseModelSelector selector) => Selector = selector;

        public BaseModelSelector Selector { get; }
        public string[] FilterPropertyNames { get; set; }
    }

    public static class QtxmQueryExtension
    {
        /// <summary>A summary row (层次 0) holds no amount of its own to edit; a detail row does.</summary>
        public static bool JudgeCch(this ZaoJia_GC_Qtxm qtxm, QueryConfig config) => qtxm.Cch != 0;

        /// <summary>The open node whose other items hold the row.</summary>
        public static ZaoJia_GcBase GetParentGc(this ZaoJia_GC_Qtxm qtxm)
            => GlobalZaoJia.ZaoJiaData.Values.SelectMany(d => d.LstXmTree).FirstOrDefault(g => g.GetQtxmList().Contains(qtxm));
    }
}

namespace Alvorio.NetCore.Factory.Encrypt
{
    /// <summary>The SM4 cipher (ECB, PKCS7) the host writes templates with; the text comes out in Base64.</summary>
    public class SM4Utils
    {
        /// <summary>The 16-byte key; the host's own is not known here.</summary>
        public string SecretKey { get; set; } = "JsshTemplateKey!";

        public string Encrypt_ECB(string plainText, Encoding encoding)
        {
            var cipher = new Org.BouncyCastle.Crypto.Paddings.PaddedBufferedBlockCipher(new Org.BouncyCastle.Crypto.Engines.SM4Engine(), new Org.BouncyCastle.Crypto.Paddings.Pkcs7Padding());
            cipher.Init(true, new Org.BouncyCastle.Crypto.Parameters.KeyParameter(Encoding.ASCII.GetBytes(SecretKey)));
            return Convert.ToBase64String(cipher.DoFinal(encoding.GetBytes(plainText)));
        }
    }
}

namespace Alvorio.ZaoJia.NetCore.WPF.PrintModel.ReportInfoModel
{
    /// <summary>The project figures a report's cover shows: settlement, submitted and audited totals, in figures and in words.</summary>
    public class ReportInfo
    {
        public decimal Js_Jsj { get; set; }
        public string Js_Jsj_Ucase { get; set; }
        public decimal Ss_Jsj { get; set; }
        public decimal Sh_Jsj { get; set; }
        public string Sh_Jsj_Ucase { get; set; }
    }
}

namespace Alvorio.ZaoJia.NetCore.WPF.EpFrame.Windows.Controls.StandardControls
{
    /// <summary>The progress window, as the views reach it.</summary>
    public static class WinProgressBar
    {
        public static void Start(string title, bool isCancel, bool isTopMost) => EpFrame.WinProgressBar.Start(title, isCancel, isTopMost);
        public static void AddValue(int value) => EpFrame.WinProgressBar.AddValue(value);
        public static void End(string message) => EpFrame.WinProgressBar.End(message);
    }
}
