/*
 * Wraps the site collection from ServerManagerWrapper.Sites. It turns items into SiteWrapper
 * instances and removes a site by passing the unwrapped site object to the collection's own
 * Remove. DefaultMember("Item") marks Item as the default member for reflection-based and
 * late-bound access.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using PellaLor.Common.Reflection;

namespace PellaLor.Common.Platform.IIS.W3C.Microsoft_Web_Administration
{
    /// <summary>
    /// Microsoft_Web_Administration.SitesCollection Wrapper
    /// </summary>
    [ComVisible(false)]
    [DefaultMember("Item")]
    internal sealed class SitesCollectionWrapper : CollectionWrapper<SiteWrapper>
    {
        static SitesCollectionWrapper()
        {
            AdministrationLoader.EnsureLoad();
        }

        internal SitesCollectionWrapper(object wrappedObject)
            : base(wrappedObject)
        {
        }

        internal void Remove(SiteWrapper item)
        {
            // The Remove overload is matched on the wrapped site's InternalType, and the unwrapped
            // InternalObject is passed to it.
            MethodInfo mi = GetMethodInfo("Remove", new Type[] { item.InternalType });
            Invoke(mi, new object[] { item.InternalObject });
        }

        protected override SiteWrapper CreateWrappedObject(object item)
        {
            return new SiteWrapper(item);
        }
    }
}
