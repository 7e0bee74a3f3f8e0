using System.Runtime.InteropServices;

using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Diagnostics
{
    /// <summary>
    /// The settings of the activity, core and exception logs, read and written together by the
    /// administration.
    /// </summary>
    [ComVisible(false)]
    public interface IDiagnosticsSettings
    {
        ISettings ActivityLogSettings { get; set; }

        ISettings CoreLogSettings { get; set; }

        ISettings ExceptionLogSettings { get; set; }
    }
}
