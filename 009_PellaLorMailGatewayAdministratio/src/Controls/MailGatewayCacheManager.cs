/*
 * Caches four values fetched from the administration service in the ASP.NET cache: the domain
 * directory, the routing list, the web service security settings and the web service method
 * descriptions. Each getter works the same way. With shallow set, it returns a cached entry when
 * one exists. Otherwise it asks the current admin interaction from ClientAdministrationFactory,
 * replaces the cache entry with any non-null result and returns that result. Every member reads
 * HttpContext.Current, so callers must run inside a request.
 */
using System;

using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Common.Web.Controls.WebServices;
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.MailGateway.Net.Routing;
using PellaLor.MailGateway.UserDirectory;


namespace PellaLor.MailGateway.Administration.Controls
{
  /// <summary>
  /// Contains methods for accessing cached objects.
  /// </summary>
  public static class MailGatewayCacheManager
  {
    /// <summary>
    /// One cache key per cached value; each getter and its Clear method must use the same key.
    /// </summary>
    public const string CACHEKEY_ROUTINGLIST = "ROUTINGLIST";
    public const string CACHEKEY_MAILBOXES_DOMAINLIST = "MAILBOXES_DOMAINLIST";
    public const string CACHEKEY_WEBSERVICESECURITY = "WEBSERVICESECURITY";
    public const string CACHEKEY_METHODDESCRIPTION = "METHODDESCRIPTION";

    /// <summary>
    /// A null result from the service is returned but never stored, so with shallow false a
    /// previously cached entry stays in place.
    /// </summary>
    public static IDomainDirectory GetDomainList(bool shallow)
    {
      if (shallow)
      {
        object cachedValue = System.Web.HttpContext.Current.Cache[CACHEKEY_MAILBOXES_DOMAINLIST];
        if (cachedValue != null)
          return cachedValue as IDomainDirectory;
      }

      // The cast with as yields null if the current interaction is not an
      // IMailGatewayAdminInteraction, and the call on it then throws.
      IDomainDirectory domainDirectory = (ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current as IMailGatewayAdminInteraction).GetDomainDirectory();
      if (domainDirectory != null)
      {
        // The old entry is removed first because Cache.Add does not replace an item already stored
        // under the same key.
        ClearDomainList();
        // Sliding expiration of one hour with no absolute expiry: an entry read again 40 minutes
        // after it was stored lasts another 60 minutes from that read.
        System.Web.HttpContext.Current.Cache.Add(CACHEKEY_MAILBOXES_DOMAINLIST, domainDirectory, null, System.Web.Caching.Cache.NoAbsoluteExpiration, new TimeSpan(1, 0, 0), System.Web.Caching.CacheItemPriority.Normal, null);
      }

      return domainDirectory;
    }

    public static void ClearDomainList()
    {
      EnterpriseCacheManager.ClearCacheKey(CACHEKEY_MAILBOXES_DOMAINLIST);
    }

    public static RoutingList GetRoutingList(bool shallow)
    {
      if (shallow)
      {
        object cachedValue = System.Web.HttpContext.Current.Cache[CACHEKEY_ROUTINGLIST];
        if (cachedValue != null)
          return cachedValue as RoutingList;
      }

      RoutingList routingList = (ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current as IMailGatewayAdminInteraction).GetRoutingList() as RoutingList;
      if (routingList != null)
      {
        ClearRoutingList();
        System.Web.HttpContext.Current.Cache.Add(CACHEKEY_ROUTINGLIST, routingList, null, System.Web.Caching.Cache.NoAbsoluteExpiration, new TimeSpan(1, 0, 0), System.Web.Caching.CacheItemPriority.Normal, null);
      }

      return routingList;
    }

    /// <summary>
    /// Sends the list to the service, then drops the cached copy instead of storing the passed
    /// list, so the next GetRoutingList call fetches the service's version.
    /// </summary>
    public static void SetRoutingList(RoutingList list)
    {
      (ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current as IMailGatewayAdminInteraction).SetRoutingList(list);
      ClearRoutingList();
    }

    public static void ClearRoutingList()
    {
      EnterpriseCacheManager.ClearCacheKey(CACHEKEY_ROUTINGLIST);
    }

    public static WebServiceSecuritySettingsList GetWebServiceSecuritySettingsList(bool shallow)
    {
      if (shallow)
      {
        object cachedValue = System.Web.HttpContext.Current.Cache[CACHEKEY_WEBSERVICESECURITY];
        if (cachedValue != null)
          return cachedValue as WebServiceSecuritySettingsList;
      }

      WebServiceSecuritySettingsList list = ((IAdminInteraction)ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current).GetWebServiceSecuritySettings();
      if (list != null)
      {
        ClearWebServiceSecuritySettingsList();
        System.Web.HttpContext.Current.Cache.Add(CACHEKEY_WEBSERVICESECURITY, list, null, System.Web.Caching.Cache.NoAbsoluteExpiration, new TimeSpan(1, 0, 0), System.Web.Caching.CacheItemPriority.Normal, null);
      }

      return list;
    }

    public static void ClearWebServiceSecuritySettingsList()
    {
      EnterpriseCacheManager.ClearCacheKey(CACHEKEY_WEBSERVICESECURITY);
    }

    /// <summary>
    /// When shallow is set and an entry is cached, reload is not used; it reaches the service only
    /// when the cache is bypassed or empty.
    /// </summary>
    public static Triplet<string, string, int>[] GetWebserviceMethodDescription(bool shallow, bool reload)
    {
      if (shallow)
      {
        object cachedValue = System.Web.HttpContext.Current.Cache[CACHEKEY_METHODDESCRIPTION];
        if (cachedValue != null)
          return cachedValue as Triplet<string, string, int>[];
      }

      Triplet<string, string, int>[] arr = ((IAdminInteraction)ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current).GetWebserviceMethodDescription(reload);
      if (arr != null)
      {
        ClearWebserviceMethodDescription();
        System.Web.HttpContext.Current.Cache.Add(CACHEKEY_METHODDESCRIPTION, arr, null, System.Web.Caching.Cache.NoAbsoluteExpiration, new TimeSpan(1, 0, 0), System.Web.Caching.CacheItemPriority.Normal, null);
      }

      return arr;
    }

    public static void ClearWebserviceMethodDescription()
    {
      EnterpriseCacheManager.ClearCacheKey(CACHEKEY_METHODDESCRIPTION);
    }
  }
}
