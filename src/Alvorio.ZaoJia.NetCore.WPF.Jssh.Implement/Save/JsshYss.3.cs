using Alvorio.ZaoJia.NetCore.Bizlogic.Service.Yss;
using Alvorio.ZaoJia.NetCore.StandardFunctions.Container;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Save
{
    public partial class JsshYss : YssService, IJsshYss, IYsExtension, IMethodCallbackRefresh
    {
    }
}
