/*
 * Handles the JSON web methods behind the domains page. ProcessRequestCallback routes by method
 * name and HTTP verb: listing returns one sorted page for the context's usergroup, POST creates a
 * domain, PUT updates one and DELETE removes one. Each write passes a role check: a usergroup
 * administrator may only act on domains of their own usergroup, while a solution administrator may
 * act on any. SetDomain also validates the payload before SaveDomain stores it. Each successful
 * write clears the cached domain list.
 */
#region

using System;
using System.Collections.Generic;

using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Common.Web.Controls.Datagrid.JSON;
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.WebMethods;
using PellaLor.MailGateway.Administration.Controls;
using PellaLor.MailGateway.Administration.Pages.Configuration.Domains.Datagrid;
using PellaLor.MailGateway.Administration.Pages.Configuration.Domains.JSON;
using PellaLor.MailGateway.Administration.Resources.Text;
using PellaLor.MailGateway.UserDirectory;

#endregion

namespace PellaLor.MailGateway.Administration.Pages.Configuration.Domains
{
    public sealed class MailGatewayDomainsWebMethodHandler : EnterpriseWebMethodRequestHandler
    {
        private const string METHOD_DOMAINS = "domains";
        private const string METHOD_DOMAIN = "domain";

        private static HttpErrorCodeEnum DeleteDomain(EnterpriseWebMethodContext handlerContext)
        {
            // An ID equal to Guid.Empty, including the default used when no value is read, ends in
            // the Not_Found exception below, the same as an unknown ID.
            Guid uniqueID = handlerContext.GetRequestValue("uniqueID", Guid.Empty);

            if (uniqueID != Guid.Empty)
            {
                IDomain domain = MailGatewayCacheManager.GetDomainList(true).GetDomain(uniqueID);

                if (domain != null)
                {
                    switch (handlerContext.UserSecurityType)
                    {
                        case SecurityTypeEnum.UsergroupAdministrator:
                            if (domain.UsergroupID == handlerContext.UserUsergroupID)
                            {
                                // A usergroup administrator deleting a domain of their own
                                // usergroup shares the solution administrator's delete path. A
                                // domain of any other usergroup gets Non_Authoritative.
                                goto case SecurityTypeEnum.SolutionAdministration;
                            }

                            return HttpErrorCodeEnum.Non_Authoritative;

                        case SecurityTypeEnum.SolutionAdministration:
                            (ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current as IMailGatewayAdminInteraction).DeleteDomain(domain);
                            // Clears the cached domain list so that it no longer serves the
                            // deleted domain.
                            MailGatewayCacheManager.ClearDomainList();

                            return HttpErrorCodeEnum.No_Content;

                        default:
                            return HttpErrorCodeEnum.Non_Authoritative;
                    }
                }
            }

            throw new JSONException("Domain not found", HttpErrorCodeEnum.Not_Found, false);
        }

        private static HttpErrorCodeEnum GetDomains(EnterpriseWebMethodContext handlerContext)
        {
            DomainsGridDataRequest ddr = DomainsGridDataRequest.Create<DomainsGridDataRequest>(handlerContext);
            // Lists only the domains of the context's usergroup. CanEdit sent to the client is the
            // context's UsergroupAdministrationAllowed value.
            List<IDomain> domainsList = MailGatewayCacheManager.GetDomainList(true).GetDomainsByUsergroup(handlerContext.UsergroupID);

            return handlerContext.OutputJSON(DomainGridDataList.Create(handlerContext.LanguageID, ddr, domainsList, handlerContext.UsergroupAdministrationAllowed));
        }

        private static HttpErrorCodeEnum SetDomain(EnterpriseWebMethodContext handlerContext)
        {
            bool isCreate = handlerContext.HttpVerb == HttpVerbEnum.POST;
            IDomain domain = handlerContext.FromJSON<Domain>();

            // ValidateDomain runs before the role check. It trims and lowercases DomainName in
            // place and throws a JSONException with a message for most invalid input, while a
            // false result ends in Not_Acceptable below.
            if (domain != null && ValidateDomain(domain, isCreate, handlerContext.LanguageID))
            {
                switch (handlerContext.UserSecurityType)
                {
                    case SecurityTypeEnum.UsergroupAdministrator:
                        if (domain.UsergroupID == handlerContext.UserUsergroupID)
                        {
                            if (!isCreate)
                            {
                                IDomain storedDomain = MailGatewayCacheManager.GetDomainList(true).GetDomain(domain.UniqueID);

                                // For an update, the stored domain must also belong to the
                                // administrator's usergroup. Sending one's own UsergroupID in the
                                // body is therefore not enough to edit a domain of another
                                // usergroup.
                                if (storedDomain == null || storedDomain.UsergroupID != handlerContext.UserUsergroupID)
                                {
                                    return HttpErrorCodeEnum.Non_Authoritative;
                                }
                            }

                            goto case SecurityTypeEnum.SolutionAdministration;
                        }

                        // A usergroup mismatch, and any security type other than the two handled,
                        // reach Not_Acceptable.
                        break;

                    case SecurityTypeEnum.SolutionAdministration:
                        return SaveDomain(domain, isCreate);
                }
            }

            return HttpErrorCodeEnum.Not_Acceptable;
        }

        private static HttpErrorCodeEnum SaveDomain(IDomain domain, bool isCreate)
        {
            if (isCreate)
            {
                // A new domain always gets a fresh Guid, so any UniqueID sent by the client is
                // ignored. The remaining fields are taken from the request as they are.
                domain = new Domain(Guid.NewGuid(),
                    domain.DomainName,
                    domain.DomainType,
                    domain.CatchAllMailboxID,
                    domain.AutoDetectMailboxesExpirationDateTime,
                    domain.HoneypotEnabled,
                    domain.GuardAgainstDictionaryAttacks,
                    domain.GreylistingEnabled,
                    domain.UsergroupID);

                (ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current as IMailGatewayAdminInteraction).AddDomain(domain);
            }
            else
            {
                // Updates copy the request's fields onto the cached instance fetched here.
                // UsergroupID and UniqueID are not copied, so an update never moves a domain to
                // another usergroup.
                IDomain existingDomain = MailGatewayCacheManager.GetDomainList(true).GetDomain(domain.UniqueID);

                existingDomain.DomainName = domain.DomainName;
                existingDomain.DomainType = domain.DomainType;
                // Values that apply to only one type are reset for every other type. For example,
                // switching a catch-all domain to PassThroughAll stores Guid.Empty as its mailbox
                // and DateTime.MinValue as its expiration.
                existingDomain.CatchAllMailboxID = domain.DomainType == DomainTypeEnum.CatchAll ? domain.CatchAllMailboxID : Guid.Empty;
                existingDomain.AutoDetectMailboxesExpirationDateTime = domain.DomainType == DomainTypeEnum.AutoDetectMailboxes ? domain.AutoDetectMailboxesExpirationDateTime : DateTime.MinValue;
                existingDomain.HoneypotEnabled = domain.HoneypotEnabled;
                existingDomain.GuardAgainstDictionaryAttacks = domain.GuardAgainstDictionaryAttacks;
                existingDomain.GreylistingEnabled = domain.GreylistingEnabled;

                (ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current as IMailGatewayAdminInteraction).UpdateDomain(existingDomain);
            }

            MailGatewayCacheManager.ClearDomainList();

            return HttpErrorCodeEnum.No_Content;
        }

        /// <summary>
        /// Returns true only for a valid domain outside the global usergroup. It returns false
        /// without a message for a global-usergroup domain, for an update whose UniqueID is
        /// Guid.Empty, and for a catch-all domain without a mailbox. Every other failure throws a
        /// Not_Acceptable JSONException, checked in this order: empty name, name not in the
        /// usergroup's TopDomains, duplicate name, invalid wildcard domain, bad expiration date.
        /// </summary>
        private static bool ValidateDomain(IDomain domain, bool isCreate, int languageID)
        {
            if (domain.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID)
            {
                if (isCreate || domain.UniqueID != Guid.Empty)
                {
                    // Normalizes the name before every check and before saving; for example, "
                    // Example.COM " becomes "example.com".
                    domain.DomainName = domain.DomainName.Trim().ToLowerInvariant();

                    if (!string.IsNullOrEmpty(domain.DomainName))
                    {
                        IUsergroup usergroup = EnterpriseCacheManager.GetUsergroups(true).GetUsergroup(domain.UsergroupID);

                        if (usergroup.TopDomains.Contains(domain.DomainName))
                        {
                            IDomain duplicateDomain = MailGatewayCacheManager.GetDomainList(false).GetDomain(domain.DomainName, false);

                            // A name already in use is accepted only when the match is the very
                            // domain being updated; on create, any match counts as a duplicate.
                            if (duplicateDomain == null || (!isCreate && duplicateDomain.UniqueID.Equals(domain.UniqueID)))
                            {
                                if (MailStrategy.ValidateWildcardDomain(domain.DomainName))
                                {
                                    // An expiration date is allowed only on an AutoDetectMailboxes
                                    // domain and must then be after today. DateTime.MinValue means
                                    // no date and passes for every type. An auto-detect domain
                                    // expiring tomorrow passes, one expiring today throws, and a
                                    // pass-through domain with any set date throws.
                                    if ((domain.DomainType == DomainTypeEnum.AutoDetectMailboxes && domain.AutoDetectMailboxesExpirationDateTime > DateTime.Today) ||
                                        domain.AutoDetectMailboxesExpirationDateTime == DateTime.MinValue)
                                    {
                                        if (domain.DomainType != DomainTypeEnum.CatchAll || domain.CatchAllMailboxID != Guid.Empty)
                                        {
                                            return true;
                                        }
                                    }
                                    else
                                    {
                                        throw new JSONException(MailGatewayConfigurationDomainTextResources.GetText(languageID, 18), HttpErrorCodeEnum.Not_Acceptable, false);
                                    }
                                }
                                else
                                {
                                    throw new JSONException(MailGatewayConfigurationDomainTextResources.GetText(languageID, 8), HttpErrorCodeEnum.Not_Acceptable, false);
                                }
                            }
                            else
                            {
                                throw new JSONException(MailGatewayConfigurationDomainTextResources.GetText(languageID, 9), HttpErrorCodeEnum.Not_Acceptable, false);
                            }
                        }
                        else
                        {
                            throw new JSONException(MailGatewayConfigurationDomainTextResources.GetText(languageID, 19), HttpErrorCodeEnum.Not_Acceptable, false);
                        }
                    }
                    else
                    {
                        throw new JSONException(MailGatewayConfigurationDomainTextResources.GetText(languageID, 8), HttpErrorCodeEnum.Not_Acceptable, false);
                    }
                }
            }

            return false;
        }

        public override string[] SupportedWebMethodNames
        {
            get
            {
                return new[] { METHOD_DOMAINS, METHOD_DOMAIN };
            }
        }

        public override bool RequiresAuthentication
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The domains listing ignores the HTTP verb. For the single-domain method, any verb other
        /// than PUT, POST or DELETE gets Method_Not_Allowed, and an unknown method name gets
        /// Not_Found.
        /// </summary>
        protected override HttpErrorCodeEnum ProcessRequestCallback(EnterpriseWebMethodContext handlerContext)
        {
            switch (handlerContext.ContextName)
            {
                case METHOD_DOMAINS:
                    return GetDomains(handlerContext);

                case METHOD_DOMAIN:
                    switch (handlerContext.HttpVerb)
                    {
                        case HttpVerbEnum.PUT:
                        case HttpVerbEnum.POST:
                            return SetDomain(handlerContext);

                        case HttpVerbEnum.DELETE:
                            return DeleteDomain(handlerContext);
                    }
                    return HttpErrorCodeEnum.Method_Not_Allowed;
            }
            return HttpErrorCodeEnum.Not_Found;
        }
    }
}
