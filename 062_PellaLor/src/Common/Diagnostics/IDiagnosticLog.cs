using System.Runtime.InteropServices;

using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Diagnostics
{
    /// <summary>
    /// A diagnostic log as the logs' CreateLogger methods hand it out: a singleton that is
    /// registered with the ObjectContainer and configured through its settings.
    /// </summary>
    [ComVisible(false)]
    public interface IDiagnosticLog : IPluginConfigurable<ISettings>, ISingleton
    {
    }
}
