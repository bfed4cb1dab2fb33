// Stand-in for the host platform's screen helpers (Alvorio.ZaoJia.NetCore.ControlFunctions.ViewFunctions): the bill sheet
// (YssView), quantity formulas (GcljssView), compositions (DezcView), fee programs (JjcxView), the unit-price breakdown
// (DjzcView), the project rcj sheet (XmRcjView) and the conversion detail (HuanSuanXxView). They work on the host's screens;
// here they are plain: nothing is shown, edits report no change (a height-surcharge fee quota's compositions are made, DealSameCgjxZhys).
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Settings;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.GcFunctions;

namespace Alvorio.ZaoJia.NetCore.ControlFunctions.ViewFunctions
{
    public abstract class AbsYssView
    {
        /// <summary>A height-surcharge fee quota's compositions from a quota it covers: the library quota's rate of the quota's labour and machinery.</summary>
        public void DealSameCgjxZhys(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, ZaoJia_GC_Zhys cgZhys, string dekId, int deId)
        {
            var de = GlobalZaoJia.DbEntrance.Cgde.Values.SelectMany(o => o.Values).FirstOrDefault(o => o.DekID == dekId && o.DeID == deId);
            if (de != null) CommonFunctions_STD.GetInstance().AppendFyDezc(gc, cgZhys, zhys, de.Fl, 1, 3);
        }
        public void EditYssLockZhdj_View(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys) { }
        public bool CsxmzyCommon(ZaoJia_GcBase gc, Dictionary<int, Tuple<int?, ZaoJia_Qd_Qdxm>> dic, bool isGroupSame, bool isSingle) => false;
        public bool CsxmhfCommon(ZaoJia_GcBase gc, Dictionary<int, int> dicHfRelation) => false;
        public void InsertCgJxDwgj(ZaoJia_GC_Zhys mainDe, ZaoJia_De_Dwgj dwgj, int insertMode, ZaoJia_GC_Zhys zhysForInsert, ref ZaoJia_GC_Zhys blankDe,
            ZaoJia_GcBase gc, DictionaryEx<int, ListEx<ZaoJia_GC_Dezc>> dicDezc, int nStart) { }
        public bool Deal2014QzsbAzfy(string gcGuid, ListEx<ZaoJia_GC_Zhys> lstMatchZhys, ZaoJia_De_Azfy azfy, object wz, bool isFenbu) => false;

        /// <summary>The quantity-difference factor adjustment (工程量差系数调整) of bill items: the host's screen, plain here.</summary>
        public void GclcXsTzCommon(string gcGuid, Dictionary<string, object> needCs, List<int> qds, out string msg) => msg = string.Empty;

        public bool Paste_YssCommon(string gcGuid, int selZhysId, bool isPasteQd, bool isCut, out List<ZaoJia_GC_Zhys> lstPaste)
        {
            lstPaste = new List<ZaoJia_GC_Zhys>();
            return false;
        }
    }

    public class YssView : AbsYssView
    {
        private static readonly YssView Instance = new YssView();

        public static YssView GetInstance() => Instance;
    }

    public class GcljssView
    {
        private static readonly GcljssView Instance = new GcljssView();

        public static GcljssView GetInstance() => Instance;

        public bool EditJssCommon(ZaoJia_GcBase gc, int selJssId, int zhysId, string propertyName, object oldValue, object newValue, bool isReplace, bool isFirstTime, Dictionary<string, object> args) => false;
        public int DeleteJssCommon(ZaoJia_GcBase gc, List<int> lstSelId, bool delChildren, int zhysId, bool isReplace, bool isFirstTime) => 0;

        public int PasteJssCommon(ZaoJia_GcBase gc, int selId, int zhysId, int mode, out bool errorFlag)
        {
            errorFlag = false;
            return 0;
        }

        public int PasteExcelJssCommon(ZaoJia_GcBase gc, int selId, int zhysId, string[,] vals, int mode, string mc) => 0;
        public bool AddBlToJssCommon(ZaoJia_GcBase gc, string bl, int jssId, int zhysId, bool isReplace, bool isFirstTime, Dictionary<string, object> args) => false;

        public bool EditJssBlCommon(ZaoJia_GcBase gc, int id, int blYsid, int zhysId, string propertyName, object oldValue, object newValue, out string msg)
        {
            msg = string.Empty;
            return false;
        }

        public int JssReplaceCommon(ZaoJia_GcBase gc, object listSelId, int zhysId, string searchValue, string replaceValue, string proName) => 0;
    }

    public abstract class AbsDezcView
    {
        public string DezcCellEditEndedCommon(ZaoJia_GcBase gc, ZaoJia_GC_Zhys zhys, ZaoJia_GC_Dezc dezc, ZaoJia_Rcj rcj, string propName, object oldValue, object newValue) => string.Empty;
    }

    public class DezcView : AbsDezcView
    {
        private static readonly DezcView Instance = new DezcView();

        public static DezcView GetInstance() => Instance;

        public CommonFunctions_STD CommonFunc => CommonFunctions_STD.GetInstance();
        public Action<IEnumerable<MonitoredUndo.IChange>, object> DezcUndoRedoCallBack => null;

        public YssFunctions_STD GetYssFunctions(ZaoJia_GcBase gc) => YssFunctions_STD.GetInstance();
        public IList<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>> DealDezc(ZaoJia_GcBase gc, IList<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>> lstDezcMx, ZaoJia_GC_Dezc currDezc) => lstDezcMx;

        public object ReplaceDezcMxCommon(ZaoJia_GcBase gc, int ysId, byte cslb, int dezcId, int[] dezcIdList, IList<Tuple<ZaoJia_GC_Dezc, ZaoJia_Rcj>> lstDezcMx, decimal dwhsxs) => null;
    }

    public class JjcxView
    {
        private static readonly JjcxView Instance = new JjcxView();

        public static JjcxView GetInstance() => Instance;

        public int SetGcMrJjcx(string gcGuid, int selJjcxId) => 0;
    }

    public abstract class AbsXmRcjView
    {
        /// <summary>The name of a material-statistics class (市场类别) as the sheet shows it.</summary>
        public string GetSclbMc(ZaoJia_GcBase gc, ScLb scLb) => scLb.Mc;
    }

    public class XmRcjView : AbsXmRcjView
    {
        private static readonly XmRcjView Instance = new XmRcjView();

        public static XmRcjView GetInstance() => Instance;
    }

    public class HuanSuanXxView
    {
    }
}

namespace Alvorio.ZaoJia.NetCore.ControlFunctions.ViewFunctions.ViewFunction_Fz
{
    public class DjzcView
    {
        private static readonly DjzcView Instance = new DjzcView();

        public static DjzcView GetInstance() => Instance;

        /// <summary>The fee rates the screen shows for a row, by fee code: none here.</summary>
        public Dictionary<string, decimal> GetFlFromZhys(ZaoJia_GC_Zhys zhys) => new Dictionary<string, decimal>();
    }
}
