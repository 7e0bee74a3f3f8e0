/*
 * Wraps a site's application collection, obtained by reflection, so that each item handed to
 * CreateWrappedObject comes back as an ApplicationWrapper. The static constructor calls
 * AdministrationLoader.EnsureLoad before the first instance is made.
 */
using System.Runtime.InteropServices;
using PellaLor.Common.Reflection;

namespace PellaLor.Common.Platform.IIS.W3C.Microsoft_Web_Administration
{
    /// <summary>
    /// Microsoft_Web_Administration.ApplicationCollection Wrapper
    /// </summary>
    [ComVisible(false)]
    internal sealed class ApplicationCollectionWrapper : CollectionWrapper<ApplicationWrapper>
    {
        static ApplicationCollectionWrapper()
        {
            AdministrationLoader.EnsureLoad();
        }

        internal ApplicationCollectionWrapper(object wrappedObject)
            : base(wrappedObject)
        {
        }

        protected override ApplicationWrapper CreateWrappedObject(object item)
        {
            return new ApplicationWrapper(item);
        }
    }
}
