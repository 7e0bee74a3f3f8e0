using System.Runtime.InteropServices;
using PellaLor.Common;

namespace PellaLor.Exchange.Toolbar.OWA
{
    /// <summary>
    /// The toolbar's version, shown by its test page and tagging its script: the product's, as the whitelabel
    /// configuration names it.
    /// </summary>
    [ComVisible(false)]
    internal static class AssemblyInfo
    {
        internal static string ProductVersion
        {
            get { return WhitelabelConfiguration.ProductVersionNumber; }
        }
    }
}
