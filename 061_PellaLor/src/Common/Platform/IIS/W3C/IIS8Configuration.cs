/*
 * Uses the IIS 7 behaviour unchanged and adds only its own parameterless constructor.
 */
using System.Runtime.InteropServices;

namespace PellaLor.Common.Platform.IIS.W3C
{
    [ComVisible(false)]
    public sealed class IIS8Configuration : IIS7Configuration
    {
        public IIS8Configuration()
            : base()
        {
        }
    }
}
