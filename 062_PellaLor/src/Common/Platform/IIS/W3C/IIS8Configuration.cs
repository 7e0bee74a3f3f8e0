using System.DirectoryServices;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using PellaLor.Common.Platform.IIS.W3C.Microsoft_Web_Administration;
using PellaLor.Common.Platform.Service;

namespace PellaLor.Common.Platform.IIS.W3C
{
    /// <summary>
    /// Encapsulates the IIS v8 admin system
    /// </summary>
    [ComVisible(false)]
    public sealed class IIS8Configuration : IIS7Configuration
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public IIS8Configuration()
            : base()
        {

        }
    }
}
