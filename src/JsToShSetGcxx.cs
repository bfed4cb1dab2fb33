/*
 * Reuses the YsToJs JsSetGcxx setter, adding nothing, for the js-to-sh save path.
 */
namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement
.Save.JsToSh
{
    public class JsToShSetGcxx: YsToJs.JsSetGcxx
    {
    }
}
