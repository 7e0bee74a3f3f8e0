/*
 * Gateway form of the Advanced page settings that are serialized to JSON, created by
 * MailGatewayAdvancedWebMethodHandler from values the base handler gathered.
 */
using System;
using System.ServiceProcess;

using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Enterprise.Administration.Pages.Administration.Advanced.JSON;
using PellaLor.Enterprise.UserDirectory;


namespace PellaLor.MailGateway.Administration.Pages.Administration.Advanced.JSON
{
  public sealed class MailGatewayAdvancedSettings : AdvancedSettings
  {
    /// <summary>
    /// Forwards all eighteen values unchanged to AdvancedSettings and passes null for the base
    /// constructor's final argument, for which the gateway supplies no value.
    /// </summary>
    internal MailGatewayAdvancedSettings(UserDirectoryTypeEnum userDirectoryType, int defaultLanguageID, bool publishPerformanceCounters, bool keepAdministrationAlive, ServiceControllerStatus? serviceStatus, bool antivirusAvailable, string antivirusVersion, string antivirusDefinitionVersion, DateTime antivirusDefinitionDate, string registrationCompany, string registrationContact, string registrationEmail, string installationID, string toolkitUserID, string productVersion, string coreVersion, string platformName, string frameworkVersion)
      : base(userDirectoryType, defaultLanguageID, publishPerformanceCounters, keepAdministrationAlive, serviceStatus, antivirusAvailable, antivirusVersion, antivirusDefinitionVersion, antivirusDefinitionDate, registrationCompany, registrationContact, registrationEmail, installationID, toolkitUserID, productVersion, coreVersion, platformName, frameworkVersion, null)
    {
    }

    /// <summary>
    /// Returns null instead of an array of attribute serializers for the writer.
    /// </summary>
    protected override JsonAttributeSerializer[] GetAttributeSerializers(JsonWriter writer)
    {
      return null;
    }
  }
}
