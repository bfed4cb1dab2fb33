// Stand-in for the host platform's property injection (Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject):
// while a module's configuration is in use, a row's field reads and writes go to the module's values.
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

namespace Alvorio.ZaoJia.NetCore.InterfaceAndModel.Helpers.PropertyInject.Interfaces
{
    /// <summary>The redirect on a quota composition; RefreshCommon re-reads the module's values after they were replaced.</summary>
    public interface IDezcPropertyInject
    {
        void RefreshCommon(ZaoJia_GC_Dezc dezc);
    }
}
