/*
 * Hands IContrastMatch callers an IReplaceSsData built from a DbShMatchedCallbackHelper bound to a
 * pair of projects.
 */
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.EpFrame;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.DbSh;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Interfaces;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.ContrastMatch;

public class ContrastMatchHelp : IContrastMatch {

    public IReplaceSsData GetInstance(ZaoJia_Project ssXm,ZaoJia_Project sdXm) {
        // The helper is built through the frame's factory, with ssXm passed before sdXm as
        // constructor arguments.
        return GlobalEpFrameFunctions.CreateObjectWithParams<DbShMatchedCallbackHelper>(typeof(DbShMatchedCallbackHelper),ssXm,sdXm);
    }

}
