// Stand-in for the host platform's common IO functions (Alvorio.ZaoJia.NetCore.CommonAPI).
using Alvorio.ZaoJia.NetCore.Model;

namespace Alvorio.ZaoJia.NetCore.CommonAPI
{
    public interface IIOFunctions
    {
        T DeepCopyWithSerialize<T>(T value);
    }

    public class IOFunctions : IIOFunctions
    {
        private static readonly IOFunctions Instance = new IOFunctions();

        public static IOFunctions GetInstance() => Instance;

        public T DeepCopyWithSerialize<T>(T value) => EntityHelper.DeepCopyWithSerialize(value);
    }
}
