/*
 * Builds the advanced-settings data for the Exchange administration and saves which Active
 * Directory groups are the default solution or user-group administrators. GetAdvancedSettings
 * reads the cached installation details and the current user directory settings. It copies every
 * configured group into an AdvancedSecuritySettings, tags each group with its default-admin role,
 * and hands everything to ExchangeAdvancedSettings. Both setters go through
 * UpdateActiveDirectoryDefaultGroupList. That method reloads the directory settings, keeps the
 * groups whose GUIDs were requested, lets a delegate store them in the right property, and writes
 * the settings back.
 */
namespace PellaLor.Exchange.Administration.Pages.Administration.Advanced
{
  using System;
  using System.Collections.Generic;
  using System.ServiceProcess;
  using System.Web;

  using PellaLor.Common.Net.Http;
  using PellaLor.Common.Web.Administration.Client;
  using PellaLor.Enterprise.Administration.Pages.Administration.Advanced;
  using PellaLor.Enterprise.Administration.Pages.Administration.Advanced.JSON;
  using PellaLor.Enterprise.UserDirectory;
  using PellaLor.Enterprise.UserDirectory.ActiveDirectory;
  using PellaLor.Exchange.Administration.Pages.Administration.Advanced.JSON;
  using PellaLor.Exchange.Data;
  using PellaLor.Exchange.Diagnostics;
  using PellaLor.Exchange.Platform.Exchange.Server;
  using PellaLor.Exchange.UserDirectory.ActiveDirectory;

  public sealed class ExchangeAdvancedWebMethodHandler : EnterpriseAdvancedWebMethodHandler
  {
    protected override AdvancedSettings GetAdvancedSettings(UserDirectoryTypeEnum userDirectoryType, int defaultLanguageID, bool publishPerformanceCounters,
      bool keepAdministrationAlive, ServiceControllerStatus? serviceStatus, bool antivirusAvailable, string antivirusVersion, string antivirusDefinitionVersion,
      DateTime antivirusDefinitionDate, string registrationCompany, string registrationContact, string registrationEmail, string installationID, string toolkitUserID,
      string productVersion, string coreVersion, string platformName, string frameworkVersion)
    {
      // The as-cast yields null when the cache returns any other type, and the Exchange server
      // properties read at the return would then throw. The cached details must therefore be an
      // InstallationDetailsEx.
      InstallationDetailsEx installationDetails = Enterprise.Administration.Controls.EnterpriseCacheManager.GetInstallationDetails(true) as
        InstallationDetailsEx;

      AdvancedSecuritySettings securitySettings = new AdvancedSecuritySettings();
      // Same precondition as above: if the settings are not
      // ExchangeActiveDirectoryUserDirectorySettings, the cast gives null and the foreach below
      // throws.
      ExchangeActiveDirectoryUserDirectorySettings settings = ClientAdministrationFactory<Enterprise.Administration.IEnterpriseAdminInteraction>.Current.GetUserDirectorySettings() as
        ExchangeActiveDirectoryUserDirectorySettings;
      // Only groups listed in ActiveDirectoryGroups are reported. A default-admin entry whose GUID
      // matches none of them does not reach the client.
      foreach (EnterpriseActiveDirectoryGroup group in settings.ActiveDirectoryGroups)
      {
        securitySettings.ActiveDirectoryGroups.Add(group);
        // Groups are matched by ObjectGuid, not by reference. Because of the else-if, a group
        // present in both default lists is reported only as a solution administrator group.
        if (settings.DefaultSolutionAdminGroups.Exists(delegate (EnterpriseActiveDirectoryGroup current)
        {
          return current.ObjectGuid.Equals(group.ObjectGuid);
        }))
        {
          securitySettings.DefaultSolutionAdministratorGroups.Add(group.ObjectGuid);
        }
        else if (settings.DefaultUsergroupAdminGroups.Exists(delegate(EnterpriseActiveDirectoryGroup current)
        {
          return current.ObjectGuid.Equals(group.ObjectGuid);
        }))
        {
          securitySettings.DefaultUsergroupAdministratorGroups.Add(group.ObjectGuid);
        }
      }

      // The base values pass through unchanged. Only the Exchange server version, name and
      // integration flag from the installation details are added.
      return new ExchangeAdvancedSettings(userDirectoryType, defaultLanguageID, publishPerformanceCounters, keepAdministrationAlive, serviceStatus, antivirusAvailable,
        antivirusVersion, antivirusDefinitionVersion, antivirusDefinitionDate, registrationCompany, registrationContact, registrationEmail, installationID, toolkitUserID,
        productVersion, coreVersion, platformName, frameworkVersion, installationDetails.ExchangeServerVersion, installationDetails.ExchangeServerName,
        installationDetails.ExchangeServerIsIntegrated, securitySettings);
    }

    protected override HttpErrorCodeEnum SetSolutionAdministratorGroups(List<Guid> solutionAdministratorGroups)
    {
      // The delegate stores the filtered groups as DefaultSolutionAdminGroups and leaves the
      // user-group list as it was.
      return UpdateActiveDirectoryDefaultGroupList(solutionAdministratorGroups, delegate(ExchangeActiveDirectoryUserDirectorySettings settings,
        List<EnterpriseActiveDirectoryGroup> groupList)
      {
        settings.DefaultSolutionAdminGroups = groupList; });
    }

    protected override HttpErrorCodeEnum SetUsergroupAdministratorGroups(List<Guid> solutionAdministratorGroups)
    {
      // Same flow as the solution setter, but the filtered groups replace
      // DefaultUsergroupAdminGroups.
      return UpdateActiveDirectoryDefaultGroupList(solutionAdministratorGroups, delegate(ExchangeActiveDirectoryUserDirectorySettings settings,
        List<EnterpriseActiveDirectoryGroup> groupList)
      {
        settings.DefaultUsergroupAdminGroups = groupList; });
    }

    /// <summary>
    /// The resulting list follows the order of the configured groups, not the caller's order.
    /// Unknown GUIDs are dropped silently, and an empty GUID list clears the target property.
    /// Example: configured groups A and B, request {B, X, A} gives [A, B]. It returns No_Content on
    /// every path that reaches the end.
    /// </summary>
    static HttpErrorCodeEnum UpdateActiveDirectoryDefaultGroupList(List<Guid> objectGuidList,
      Action<ExchangeActiveDirectoryUserDirectorySettings, List<EnterpriseActiveDirectoryGroup>> updateFunc)
    {
      ExchangeActiveDirectoryUserDirectorySettings settings = ClientAdministrationFactory<Enterprise.Administration.IEnterpriseAdminInteraction>.Current.GetUserDirectorySettings() as
        ExchangeActiveDirectoryUserDirectorySettings;
      List<EnterpriseActiveDirectoryGroup> groupList = new List<EnterpriseActiveDirectoryGroup>();
      foreach (EnterpriseActiveDirectoryGroup group in settings.ActiveDirectoryGroups)
      {
        if (objectGuidList.Contains(group.ObjectGuid))
        {
          groupList.Add(group);
        }
      }

      // The delegate must change this same settings instance before it is saved, or the save would
      // write back the unchanged lists.
      updateFunc.Invoke(settings, groupList);
      // The whole settings object is written back, so the other default-group list is saved again
      // with its current value.
      ClientAdministrationFactory<Enterprise.Administration.IEnterpriseAdminInteraction>.Current.SetUserDirectorySettings(settings);
      return HttpErrorCodeEnum.No_Content;
    }
  }
}
