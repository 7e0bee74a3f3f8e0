/*
 * Holds the JSON shapes exchanged with the advanced settings page. AdvancedSettings is write-only
 * and its fields are set once in the constructor. A subclass supplies extra attribute serializers,
 * and JsonSerialize writes those first, followed by the shared fields. RegistrationDetails is only
 * read from JSON: it takes the three registration fields and trims them, and Validate decides
 * whether they are complete and whether the e-mail has an accepted form.
 */
#region Using directives

using System;
using System.Text.RegularExpressions;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Enterprise.UserDirectory;
using System.ServiceProcess;

#endregion

namespace PellaLor.Enterprise.Administration.Pages.Administration.Advanced.JSON
{
	public abstract class AdvancedSettings : IJSONWritableObject
	{
		/// <summary>
		/// Called on each JsonSerialize; the serializers it returns are written ahead of the shared
		/// ones.
		/// </summary>
		protected abstract JsonAttributeSerializer[] GetAttributeSerializers(JsonWriter writer);

		/// <summary>
		/// Every argument is stored as given, with no checks; serviceStatus may be null, and
		/// securitySettings is null when a caller leaves it out.
		/// </summary>
		protected AdvancedSettings(UserDirectoryTypeEnum userDirectoryType, int defaultLanguageID,
		                           bool publishPerformanceCounters, bool keepAdministrationAlive,
		                           ServiceControllerStatus? serviceStatus, bool antivirusAvailable,
		                           string antivirusEngineVersion, string antivirusDefinitionVersion,
		                           DateTime antivirusDefinitionDate, string registrationCompany, 
		                           string registrationContact, string registrationEmail, string installationID,
		                           string toolkitUserID, string productVersion, string coreVersion,
		                           string platformName, string frameworkVersion, AdvancedSecuritySettings securitySettings = null)
		{
			_userDirectoryType = userDirectoryType;
			_defaultLanguageID = defaultLanguageID;
			_publishPerformanceCounters = publishPerformanceCounters;
			_keepAdministrationAlive = keepAdministrationAlive;
			_serviceStatus = serviceStatus;
			_antivirusAvailable = antivirusAvailable;
			_antivirusEngineVersion = antivirusEngineVersion;
			_antivirusDefinitionVersion = antivirusDefinitionVersion;
			_antivirusDefinitionDate = antivirusDefinitionDate;
			_registrationCompany = registrationCompany;
			_registrationContact = registrationContact;
			_registrationEmail = registrationEmail;
			_installationID = installationID;
			_toolkitUserID = toolkitUserID;
			_productVersion = productVersion;
			_coreVersion = coreVersion;
			_platformName = platformName;
			_frameworkVersion = frameworkVersion;
			_securitySettings = securitySettings;
		}

		/// <summary>
		/// Enum fields are written as integers. UserDirectoryType becomes its numeric value.
		/// ServiceStatus becomes the numeric ServiceControllerStatus when present, or -1000 when
		/// null. For example, a Running status (4) is written as 4 and a null status as -1000.
		/// </summary>
		public void JsonSerialize(JsonWriter writer)
		{
			writer.Serialize(GetAttributeSerializers(writer),
			                 writer.CreateAttributeSerializer("UserDirectoryType", (int) _userDirectoryType),
			                 writer.CreateAttributeSerializer("DefaultLanguageID", _defaultLanguageID),
			                 writer.CreateAttributeSerializer("PublishPerformanceCounters", _publishPerformanceCounters),
			                 writer.CreateAttributeSerializer("KeepAdministrationAlive", _keepAdministrationAlive),
			                 writer.CreateAttributeSerializer("ServiceStatus", _serviceStatus.HasValue ? (int) _serviceStatus.Value : -1000),
			                 writer.CreateAttributeSerializer("AntivirusAvailable", _antivirusAvailable),
			                 writer.CreateAttributeSerializer("AntivirusEngineVersion", _antivirusEngineVersion),
			                 writer.CreateAttributeSerializer("AntivirusDefinitionVersion", _antivirusDefinitionVersion),
			                 writer.CreateAttributeSerializer("AntivirusDefinitionDate", _antivirusDefinitionDate),
			                 writer.CreateAttributeSerializer("RegistrationCompany", _registrationCompany),
			                 writer.CreateAttributeSerializer("RegistrationContact", _registrationContact),
			                 writer.CreateAttributeSerializer("RegistrationEmail", _registrationEmail),
			                 writer.CreateAttributeSerializer("InstallationID", _installationID),
			                 writer.CreateAttributeSerializer("ToolkitUserID", _toolkitUserID),
			                 writer.CreateAttributeSerializer("ProductVersion", _productVersion),
			                 writer.CreateAttributeSerializer("CoreVersion", _coreVersion),
			                 writer.CreateAttributeSerializer("PlatformName", _platformName),
			                 writer.CreateAttributeSerializer("FrameworkVersion", _frameworkVersion),
			                 writer.CreateAttributeSerializer("SecuritySettings", _securitySettings));
		}

		private readonly UserDirectoryTypeEnum _userDirectoryType;
		private readonly int _defaultLanguageID;

		private readonly bool _publishPerformanceCounters;
		private readonly bool _keepAdministrationAlive;

		private readonly ServiceControllerStatus? _serviceStatus;

		private readonly bool _antivirusAvailable;
		private readonly string _antivirusEngineVersion;
		private readonly string _antivirusDefinitionVersion;
		private readonly DateTime _antivirusDefinitionDate;
		
		private readonly string _registrationCompany;
		private readonly string _registrationContact;
		private readonly string _registrationEmail;
		private readonly string _installationID;
		private readonly string _toolkitUserID;

		private readonly string _productVersion;
		private readonly string _coreVersion;

		private readonly string _platformName;
		private readonly string _frameworkVersion;
		
		private readonly AdvancedSecuritySettings _securitySettings;
	}

	/// <summary>
	/// Reads the three registration fields; a field the reader never sets stays null, which
	/// Validate treats as missing.
	/// </summary>
	public sealed class RegistrationDetails : IJSONReadableObject
	{
		private string _company;
		internal string Company
		{
			get
			{
				return _company;
			}
		}

		private string _contact;
		internal string Contact
		{
			get
			{
				return _contact;
			}
		}

		private string _email;
		internal string Email
		{
			get
			{
				return _email;
			}
		}

		/// <summary>
		/// Each value is trimmed before it is stored, so surrounding spaces never reach Validate or
		/// the properties, and a value of only spaces becomes empty.
		/// </summary>
		public void JsonDeserialize(JsonReader reader)
		{
			reader.Deserialize(
				reader.CreateAttributeDeserializer("RegistrationCompany", v => { _company = v.Trim(); }),
				reader.CreateAttributeDeserializer("RegistrationContact", v => { _contact = v.Trim(); }),
				reader.CreateAttributeDeserializer("RegistrationEmail", v => { _email = v.Trim(); })
				);
		}

		internal bool Validate()
		{
			return !String.IsNullOrEmpty(_company) &&
			       !String.IsNullOrEmpty(_contact) &&
			       !String.IsNullOrEmpty(_email) &&
			       Regex.Match(_email, "^(?:\\w(?:[\\.\\-\\w]*\\w)?)@(?:\\w(?:[\\.\\-\\w]*\\w)?)\\.(?:[a-z]{2}|aero|biz|cat|com|coop|edu|gov|info|int|jobs|mil|mobi|museum|name|net|org|travel)$",
				            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant).Success;
		}
	}
}
