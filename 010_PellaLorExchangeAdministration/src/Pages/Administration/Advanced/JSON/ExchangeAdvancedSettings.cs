/*
 * Adds the Exchange server version, server name and integration flag to the common advanced
 * settings. The values are fixed at construction and emitted as three extra JSON attributes next
 * to the base ones.
 */
namespace PellaLor.Exchange.Administration.Pages.Administration.Advanced.JSON
{
  using System;
  using System.ServiceProcess;

  using PellaLor.Common.IO.Serialization.JSON;
  using PellaLor.Common.Resources.Text;
  using PellaLor.Common.Web.Administration.Client;
  using PellaLor.Enterprise.Administration.Pages.Administration.Advanced;
  using PellaLor.Enterprise.Administration.Pages.Administration.Advanced.JSON;
  using PellaLor.Enterprise.UserDirectory;
  using PellaLor.Enterprise.UserDirectory.ActiveDirectory;
  using PellaLor.Exchange.Administration.Resources.Text;
  using PellaLor.Exchange.Platform.Exchange.Server;
  using PellaLor.Exchange.UserDirectory.ActiveDirectory;

  public sealed class ExchangeAdvancedSettings : AdvancedSettings
  {
    readonly ExchangeServerVersionEnum _exchangeServerVersion;
    /// <summary>
    /// The spelling of this field is repeated in the JSON attribute name below, so clients must
    /// read the key exactly as written there.
    /// </summary>
    readonly bool _exchangeServerIntegrationSuccessfull;
    readonly string _exchangeServerName;

    /// <summary>
    /// Internal, so only this assembly creates instances. Every common argument is forwarded to the
    /// base unchanged; only the last three Exchange values and the security settings differ from
    /// the base constructor's list.
    /// </summary>
    internal ExchangeAdvancedSettings(UserDirectoryTypeEnum userDirectoryType, int defaultLanguageID, bool publishPerformanceCounters, bool keepAdministrationAlive,
      ServiceControllerStatus? serviceStatus, bool antivirusAvailable, string antivirusVersion, string antivirusDefinitionVersion, DateTime antivirusDefinitionDate,
      string registrationCompany, string registrationContact, string registrationEmail, string installationID, string toolkitUserID, string productVersion,
      string coreVersion, string platformName, string frameworkVersion, ExchangeServerVersionEnum exchangeServerVersion, string exchangeServerName,
      bool exchangeServerIntegrationSuccessfull, AdvancedSecuritySettings securitySettings)
      : base(userDirectoryType, defaultLanguageID, publishPerformanceCounters, keepAdministrationAlive, serviceStatus, antivirusAvailable, antivirusVersion,
        antivirusDefinitionVersion, antivirusDefinitionDate, registrationCompany, registrationContact, registrationEmail, installationID, toolkitUserID, productVersion,
        coreVersion, platformName, frameworkVersion, securitySettings)
    {
      _exchangeServerVersion = exchangeServerVersion;
      _exchangeServerName = exchangeServerName;
      _exchangeServerIntegrationSuccessfull = exchangeServerIntegrationSuccessfull;
    }

    protected override JsonAttributeSerializer[] GetAttributeSerializers(JsonWriter writer)
    {
      // The version enum is written as its integer value, not its name, so clients compare
      // numbers. The key strings here are what the page script receives, and renaming them changes
      // the payload.
      return new JsonAttributeSerializer[] {
        writer.CreateAttributeSerializer<int>("ExchangeServerVersion", (int)_exchangeServerVersion, true),
        writer.CreateAttributeSerializer<string>("ExchangeServerName", _exchangeServerName, true),
        writer.CreateAttributeSerializer<bool>("ExchangeServerIntegrationSuccessfull", _exchangeServerIntegrationSuccessfull, true)
      };
    }
  }
}
