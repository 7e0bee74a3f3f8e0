/*
 * Supplies, through IExternalLicense, a fixed notice naming a set of external web components and
 * where they are offered, with a |BR| marker between the two parts.
 */
using PellaLor.Common.Resources;

namespace PellaLor.Common.Web.Scripts.JavaScript
{
    public struct MetaBuildersExternalLicense : IExternalLicense
    {
        #region IExternalLicense Members

        public string LicenseText
        {
            get
            {
                return "This product uses various modified components from MetaBuilders Web Tools|BR|MetaBuilders Web Tools are available at http://www.metabuilders.com";
            }
        }

        #endregion
    }
}
