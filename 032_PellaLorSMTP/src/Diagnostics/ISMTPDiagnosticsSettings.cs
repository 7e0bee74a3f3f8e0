/*
 * Extends the common diagnostics settings with a settable ISettings object for protocol logging.
 */
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.SMTP.Diagnostics
{
    public interface ISMTPDiagnosticsSettings : IDiagnosticsSettings
    {
        #region Public Properties
        //---PROPERTIES---
        ISettings ProtocolLogSettings { get; set; }
        #endregion Public Properties
    }
}
