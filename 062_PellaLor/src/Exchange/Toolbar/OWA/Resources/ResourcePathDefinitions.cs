using System.Runtime.InteropServices;
using PellaLor.Common;

namespace PellaLor.Exchange.Toolbar.OWA.Resources
{
    /// <summary>
    /// Names of the toolbar's resources in this assembly.
    /// </summary>
    [ComVisible(false)]
    internal static class ResourcePathDefinitions
    {
        /// <summary>
        /// The resource of the solution's own look (its service name's folder under SolutionSpecific), e.g.
        /// "Web.Images.Toolbar.OWA.icoBlock.jpg" gives "PellaLor.Exchange.Toolbar.OWA.Resources.SolutionSpecific.SFSEM.Web.Images.Toolbar.OWA.icoBlock.jpg".
        /// </summary>
        internal static string GetSolutionSpecificResourcePath(string path)
        {
            return "PellaLor.Exchange.Toolbar.OWA.Resources.SolutionSpecific." + WhitelabelConfiguration.SolutionServiceName + "." + path;
        }
    }
}
