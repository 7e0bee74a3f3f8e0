using System;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Common.UserDirectory
{
  /// <summary>
  /// Handles the access and queries to the usergroups.
  /// <para>
  /// Usergroups are automatically removed after a certain amount
  /// of time. This is controlled by the deletion time of the usergroup
  /// and is restored if a policy uses the usergroup. Thus the user must
  /// be enlisted atleast one time every 30 days to ensure that the usergroup
  /// isn't deleted.
  /// </para>
  /// </summary>
  public interface IUsergroup : IPluginUsergroup, ISettings
  {
    /// <summary>
    /// Gets or sets the name of the usergroup
    /// </summary>
    string Name { get; set; }

    /// <summary>
    /// Gets or sets the default language ID
    /// </summary>
    int DefaultLanguageID { get; set; }

    /// <summary>
    /// Gets or sets the statistical money ratio
    /// </summary>
    float StatisticalMoneyRatio { get; set; }

    /// <summary>
    /// Gets or sets the statistical currency symbol
    /// </summary>
    string StatisticalCurrencySymbol { get; set; }

    /// <summary>
    /// Gets or sets the address of the administration module
    /// </summary>
    string AdministrationModuleAddress { get; set; }

    /// <summary>
    /// Gets or sets the port of the administration module
    /// </summary>
    int AdministrationModulePort { get; set; }

    /// <summary>
    /// Gets or sets the email address to use in the from:
    /// address in emails that the system sends (not
    /// forwarding spam but emails from the system
    /// such as daily reports)
    /// </summary>
    string SystemFromAddress { get; set; }

    /// <summary>
    /// Gets or sets the company name of the usergroup
    /// </summary>
    string CompanyName { get; set; }

    /// <summary>
    /// Gets or sets the company contract's full name
    /// </summary>
    string CompanyContactFullName { get; set; }

    /// <summary>
    /// Gets or sets the company contract's email
    /// </summary>
    string CompanyContactEmail { get; set; }

    /// <summary>
    /// Gets or sets a list of plugins that are allowed to be used in this usergroup
    /// </summary>
    Guid[] PluginsAllowed { get; set; }

    /// <summary>
    /// Gets or sets the DefaultUserState which determines which email plugins
    /// a new user will be assigned
    /// </summary>
    UserStateEnum DefaultUserState { get; set; }

    /// <summary>
    /// Gets or sets the IUsergroupCriteria criteria object which
    /// is used to determine if a new user should become an member
    /// of this usergroup
    /// </summary>
    IUsergroupCriteria Criteria { get; set; }

    /// <summary>
    /// Gets or sets the DomainGroup to allow only the right
    /// domains to be in a user's email address.
    /// </summary>
    WildcardList TopDomains { get; set; }

    /// <summary>
    /// Gets or sets a boolean indicating wether newly released plugins should be
    /// automatically enabled for all users in the user group
    /// </summary>
    bool EnableNewPluginsAutomatically { get; set; }

    /// <summary>
    /// Gets or sets the IUsergroupExtendedProperties which contains additional information
    /// about the usergroup
    /// </summary>
    IUsergroupExtendedProperties ExtendedProperties { get; set; }

    /// <summary>
    /// Gets or sets the time when the usergroup will be deleted if
    /// it haven't been touched
    /// </summary>
    DateTime DeleteTime { get; set; }

    /// <summary>
    /// Gets or sets the time zone type. If the time zone type is set to DataDrivenUsergroupDefined then use the
    /// usergroup's attribute timezoneStdName. Otherwise use the built-in DST or non-DST values, and respective
    /// bias or offset values
    /// </summary>
    TimeZoneTypeEnum TimeZoneType { get; set; }

    /// <summary>
    /// Checks that all the settings are correct
    /// </summary>
    /// <returns>True if all settings are valid, otherwise False</returns>
    bool Validate();

  }
}
