using System.Runtime.InteropServices;
using System.Xml;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common
{
    /// <summary>
    /// Keeps the global master service settings, the vendor's settings document that switches
    /// features of every installation (TLS, the antivirus engine …), in step with the update
    /// server, and hands it to the engine and its plug-ins.
    /// </summary>
    [ComVisible(false)]
    public interface IGlobalMasterServiceSettingsManager : ISingleton
    {
        /// <summary>
        /// Gets the settings document last received, or null when there is none.
        /// </summary>
        XmlDocument GetGlobalMasterServiceSettingsDocument();
    }
}
