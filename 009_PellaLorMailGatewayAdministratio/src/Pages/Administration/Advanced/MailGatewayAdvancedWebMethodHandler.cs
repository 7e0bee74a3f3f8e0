/*
 * Handles AJAX requests for the gateway's Advanced page through the enterprise base handler. It
 * returns the gateway settings object for the page data and declines every request to change
 * solution or usergroup administrator groups.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;

using PellaLor.Common.Net.Http;
using PellaLor.Common.Web;
using PellaLor.Enterprise.Administration.Pages.Administration.Advanced;
using PellaLor.Enterprise.Administration.Pages.Administration.Advanced.JSON;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.MailGateway.Administration.Pages.Administration.Advanced.JSON;


namespace PellaLor.MailGateway.Administration.Pages.Administration.Advanced
{
  public sealed class MailGatewayAdvancedWebMethodHandler : EnterpriseAdvancedWebMethodHandler
  {
    /// <summary>
    /// Wraps the values the base gathered in a MailGatewayAdvancedSettings, keeping the same
    /// argument order, so the returned AdvancedSettings is the gateway subtype with its null
    /// attribute serializers.
    /// </summary>
    protected override AdvancedSettings GetAdvancedSettings(UserDirectoryTypeEnum userDirectoryType, int defaultLanguageID, bool publishPerformanceCounters, bool keepAdministrationAlive, ServiceControllerStatus? serviceStatus, bool antivirusAvailable, string antivirusVersion, string antivirusDefinitionVersion, DateTime antivirusDefinitionDate, string registrationCompany, string registrationContact, string registrationEmail, string installationID, string toolkitUserID, string productVersion, string coreVersion, string platformName, string frameworkVersion)
    {
      return new MailGatewayAdvancedSettings(userDirectoryType, defaultLanguageID, publishPerformanceCounters, keepAdministrationAlive, serviceStatus, antivirusAvailable, antivirusVersion, antivirusDefinitionVersion, antivirusDefinitionDate, registrationCompany, registrationContact, registrationEmail, installationID, toolkitUserID, productVersion, coreVersion, platformName, frameworkVersion);
    }

    /// <summary>
    /// Both group setters return Not_Implemented for any list, including an empty one, and store
    /// nothing; the page handler likewise offers no security-group section.
    /// </summary>
    protected override HttpErrorCodeEnum SetSolutionAdministratorGroups(List<Guid> solutionAdministratorGroups)
    {
      return HttpErrorCodeEnum.Not_Implemented;
    }

    protected override HttpErrorCodeEnum SetUsergroupAdministratorGroups(List<Guid> solutionAdministratorGroups)
    {
      return HttpErrorCodeEnum.Not_Implemented;
    }
  }
}
