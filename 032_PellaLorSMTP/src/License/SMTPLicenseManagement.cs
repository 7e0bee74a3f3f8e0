/*
 * Extends the shared license manager for the mail gateway. It builds the query-string bodies sent
 * to the login service for the gateway and antivirus product codes, and parses the XML replies
 * into product keys, falling back to a trial key when none are valid. It also stores machine ID,
 * user ID and the error and success counters as encrypted rows under the LoginSystem configuration
 * section. ValidateProductKeys ties these together: it compares the mailboxes that have filtering
 * or antivirus switched on with the licensed numbers and escalates repeated shortfalls. License
 * data is loaded lazily under SyncObject on the first GetLicenseData call.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Web;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Threading;
using PellaLor.Common.UserDirectory;
using PellaLor.Common;
using static PellaLor.Common.Configuration;
using PellaLor.Common.Security;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Plugin.v1.UserDirectory;
using System.Xml;
using PellaLor.Common.Net.Mail;
using PellaLor.SMTP.Plugin.v1.Client.Service.NotificationManager;
using PellaLor.SMTP.UserDirectory;
using PellaLor.SMTP.Diagnostics;
using PellaLor.Common.Core;
using PellaLor.SMTP.Data;
using PellaLor.SMTP.Resources.Text;
using PellaLor.Common.License;
using PellaLor.Common.Platform;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.SMTP.License
{
	internal partial class SMTPLicenseManagement : LicenseManagement, ISingleton
	{
		#region -= attribute =-

		/// <summary>
		/// Sent as Login_Schema in both the login body and the use-product-key body, so the service
		/// can tell which reply layout this code parses.
		/// </summary>
		protected const byte LOGIN_SCHEMA = 1;

		/// <summary>
		/// While the persisted error count, after being incremented, stays below this value, a
		/// shortfall only produces notices and log entries. For example, counts 1 to 19 warn only.
		/// </summary>
		protected const uint LOGIN_NUMBER_OF_VALID_LICENSES_ERROR_THRESHOLD = 20;
		/// <summary>
		/// Once the incremented error count exceeds this value, every license entry is disabled.
		/// Counts from 20 to 40 take the middle path instead and switch features off on surplus
		/// mailboxes.
		/// </summary>
		protected const uint LOGIN_NUMBER_OF_VALID_LICENSES_BLOCKAGE_THRESHOLD = 40;
		/// <summary>
		/// When the incremented success count exceeds this value, the stored error count is
		/// deleted. Escalation then starts again from zero.
		/// </summary>
		protected const byte LOGIN_NUMBER_OF_VALID_LICENSES_SUCCESS_THRESHOLD = 20;
		/// <summary>
		/// Row name under the LoginSystem section that holds the encrypted error count. It is
		/// shared by the getter, the setter, DeleteLoginSystemErrorCount and OnProductKeyAdded.
		/// </summary>
		protected const string DATABASE_LOGINSYSTEM_ERRORCOUNT_ROW_NAME = "EC";

		#endregion

		#region -= constructor =-

		public SMTPLicenseManagement()
		{
			// Created here because GetLastMachineID reads from it without a null check. It caches
			// one decrypted machine ID per product code.
			_lastMachineIDMap = new Dictionary<string, string>();
		}

		#endregion

		#region -= database methods =-

		/// <summary>
		/// Clones every user in the current directory and reassigns its state through a byte cast.
		/// The cloned list is then handed back through SetUserList, so the directory's own user
		/// objects are never edited in place.
		/// </summary>
		protected override void DisableAllUsers()
		{
			IUserDirectory userDirectory = ObjectContainer.ResolveSingleton<UserDirectory.UserDirectoryProvider>().Current;
			PluginUserList users = userDirectory.AllUsers;
			PluginUserList newUsers = new PluginUserList();
			int count = users.Count;
			int counter;
			for (counter = 0; counter != count; counter++)
			{
				ISMTPUser user = users[counter].Clone() as ISMTPUser;
				user.UserState = (UserStateEnum)(byte)user.UserState;
				newUsers.Add(user);
			}

			userDirectory.SetUserList(newUsers);
		}

		#endregion

		#region -= database configuration methods =-

		#region -= ISingleton Member =-

		/// <summary>
		/// Reports the eager strategy to the singleton container that resolves this manager.
		/// </summary>
		public SingletonDisposeStrategyEnum DisposeStrategy
		{
			get
			{
				return SingletonDisposeStrategyEnum.EAGER;
			}
		}

		#endregion

		/// <summary>
		/// The order of these codes fixes the numbering in the URL and body. The gateway code
		/// becomes Login_Product(1) and the antivirus code becomes Login_Product(2).
		/// </summary>
		protected override string[] GetLoginProductCodes()
		{
			return new string[] { SMTPLicenseKeyTypeEnum.SMTP_PRODUCT_CODE, SMTPLicenseKeyTypeEnum.SMTP_AV_PRODUCT_CODE };
		}

		protected override LicenseDataList CreateEmptyLicenseData()
		{
			return new LicenseDataList();
		}

        /// <summary>
        /// Triggers Login only while no list has been loaded, inside the lock on SyncObject, so
        /// concurrent first callers go through the lock before any login. The field is read after
        /// the lock is released. If it is still null after Login, null is returned.
        /// </summary>
        public override LicenseDataList GetLicenseData()
        {
            using (ReaderWriterLockManager readerLock = new ReaderWriterLockManager(SyncObject))
            {
                if (_licenseDataList == null)
                {
                    Login();
                }
            }

            return _licenseDataList;
        }

        /// <summary>
        /// Always returns null, whatever group ID is passed.
        /// </summary>
        public override LicenseDataList GetLicenseData(Guid usergroupID)
		{
			// there is no license check for each usergroup
			return null;
		}

		/// <summary>
		/// Appends one numbered Login_Product parameter per product code to the URL built by the
		/// base class. It then adds the language and the gateway product code. The language comes
		/// from Configuration.DefaultLanguageID, not from the global usergroup as in the login
		/// body.
		/// </summary>
		public override void GenerateUninstallFlagInformation(out string url)
		{
			base.GenerateUninstallFlagInformation(out url);

			int counter = 0;
			foreach (string productCode in GetLoginProductCodes())
			{
				switch (productCode)
				{
					case SMTPLicenseKeyTypeEnum.SMTP_PRODUCT_CODE:
						url += string.Format("&Login_Product({0})={1}", ++counter, productCode);
						break;
					case SMTPLicenseKeyTypeEnum.SMTP_AV_PRODUCT_CODE:
						url += string.Format("&Login_Product({0})={1}", ++counter, productCode);
						break;
				}
			}
			url += string.Format("&Login_Lang={0}&Login_Product={1}", TextResource.ISO639_1_LanguageCode(Configuration.DefaultLanguageID), SMTPLicenseKeyTypeEnum.SMTP_PRODUCT_CODE);
		}

		/// <summary>
		/// The base body is normalised from null to empty so GenerateBody can append to it. The
		/// returned string replaces the body entirely, with the base content kept at its end.
		/// </summary>
		protected override void GenerateLoginInformation(Guid usergroupID, out string url, out string body)
		{
			base.GenerateLoginInformation(usergroupID, out url, out body);
			if (string.IsNullOrEmpty(body))
			{
				body = string.Empty;
			}
			body = GenerateBody(usergroupID, body);

		}

		/// <summary>
		/// Appends numbered product parameters to the incoming body, then places that whole text
		/// after the fixed fields in the format below. The antivirus entry also carries URL-encoded
		/// engine and definition versions. With both codes the tail reads like
		/// &amp;Login_Product(1)=gateway-code&amp;Login_Product(2)=av-code&amp;AntivirusEngineVersion=...
		/// </summary>
		protected virtual string GenerateBody(Guid usergroupID, string body)
		{
			int counter = 0;
			foreach (string productCode in GetLoginProductCodes())
			{
				switch (productCode)
				{
					case SMTPLicenseKeyTypeEnum.SMTP_PRODUCT_CODE:
						body += string.Format("&Login_Product({0})={1}", ++counter, productCode);
						break;
					case SMTPLicenseKeyTypeEnum.SMTP_AV_PRODUCT_CODE:
						// These stay empty when no antivirus core is available, so the parameters
						// are still sent, just with empty values.
						string engineVersion = string.Empty;
						string defVersion = string.Empty;
						DateTime defDate = DateTime.MinValue;
						// The core is disposed after use through the using block. The null check
						// covers the case where Current yields no core.
						using (AntivirusCore antivirus = AntivirusCore.Current)
						{
							if (antivirus != null)
							{
								antivirus.GetEngineInformation(out engineVersion, out defVersion, out defDate);
							}
						}
						body += string.Format("&Login_Product({0})={1}&AntivirusEngineVersion={2}&AntivirusDefinitionVersion={3}", ++counter, productCode, Functions.UrlEncode(engineVersion), Functions.UrlEncode(defVersion));
						break;
				}
			}

            IUserDirectory userDirectoryCurrent = ObjectContainer.ResolveSingleton<UserDirectory.UserDirectoryProvider>().Current;
            // The company e-mail is split so that its mailbox part becomes Login_Username and its
            // domain becomes Login_Site further down.
            MailStrategy.EmailAddressData emailData = MailStrategy.SplitEmailAddress(Configuration.CompanyEmail);

            // The login language is the default language of the global usergroup.
            int languageID = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.GetUsergroup(PluginUsergroupConstants.GLOBAL_USERGROUPID).DefaultLanguageID;

			// Position 13 is the body with the product parameters appended, placed after
			// Login_Site without a separator of its own. It relies on each product parameter
			// starting with an ampersand. The filter and antivirus counts come from the user
			// directory unencoded, as numbers.
			return string.Format("Login_Lang={0}&Login_Schema={1}&Product_FrameworkVersion={2}&Product_CompanyName={3}&Product_CompanyEmail={4}&Product_CompanyContact={5}&Product_FilterEnabledUsers={6}&Product_AntivirusEnabledUsers={7}&Product_AntivirusInstalled={8}&Product_CoreVersion={9}&Product_InstallationID={10}&Login_Username={11}&Login_Site={12}{13}",
				TextResource.ISO639_1_LanguageCode(languageID),
				LOGIN_SCHEMA, // schema1: 2007-09-10 Added a switch with schemas so that later schema changes do not brake the process. If the software reconstructs to fit some new xml the c# code needs to change. This way our old sites can remain running the 7.6-7.7 solution.
				Functions.UrlEncode(EnvironmentEx.SolutionFrameworkVersion),
				Functions.UrlEncode(Configuration.CompanyName),
				Functions.UrlEncode(Configuration.CompanyEmail),
				Functions.UrlEncode(Configuration.CompanyContact),
				userDirectoryCurrent.FilterEnabledUsers,
                userDirectoryCurrent.AntivirusEnabledUsers,
                "1", // 2007-07-17: only 1 server supported for now
				Functions.UrlEncode(SMTPConfiguration.CoreVersion),
				Functions.UrlEncode(Configuration.InstallationID),
				Functions.UrlEncode(emailData.Mailbox),
				Functions.UrlEncode(emailData.Domain),
				body
				);
		}

		/// <summary>
		/// The base result is always wrapped in SMTPLicenseData, even on failure, so callers get
		/// the SMTP type in every case.
		/// </summary>
		protected override bool ParseLoginResult(string productCode, XmlDocument xmlDoc, out LicenseData licenseData)
		{
			bool result = base.ParseLoginResult(productCode, xmlDoc, out licenseData);
			licenseData = new SMTPLicenseData(licenseData);

			if (!result)
			{
				return result;
			}

			XmlNode xmlNode = null;

			// Reply messages
			if ((xmlNode = xmlDoc.SelectSingleNode("/LoginSystem/" + productCode + "/ShowMessage/Type")) != null && xmlNode.InnerText.Length > 0)
			{
				if (xmlNode.InnerText.ToUpper() == "ERROR")
				{
					return false;
				}
				else if (xmlNode.InnerText.ToUpper() == "INFORMATION")
				{
					if ((xmlNode = xmlDoc.SelectSingleNode("/LoginSystem/" + productCode + "/ShowMessage/Message")) != null && xmlNode.InnerText.Length > 0)
					{
						Engine.Current.PluginHost.PluginMethodInvocation(NotificationManagerService.MODULE_GUID, "AddImportantInformation", new object[] { Guid.Empty, xmlNode.InnerText.Trim(), DatabaseLogLevelEnum.Important }, false);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Builds the key list for one product code from the reply. It never returns false. If no
		/// complete key is found, a single trial entry is added, so the list is never empty on
		/// return.
		/// </summary>
		protected override bool ParseGetProfileResult(string productCode, XmlDocument xmlDoc, out List<LicenseData.ProductKeyData> productKeyList)
		{
			productKeyList = new List<LicenseData.ProductKeyData>();
			XmlNode xmlNode = null;
			Dictionary<string, DateTime> creationDate = new Dictionary<string, DateTime>();
			// A missing Created node gives DateTime.MinValue. The trial fallback then starts at
			// that value.
			if ((xmlNode = xmlDoc.SelectSingleNode("/LoginSystem/" + productCode + "/Product/Created")) != null)
			{
				creationDate.Add(productCode, Conversion.ConvertFromISODate(xmlNode.InnerText, true));
			}
			else
			{
				creationDate.Add(productCode, DateTime.MinValue);
			}

			XmlNodeList xmlNodeList = xmlDoc.SelectNodes("/LoginSystem/" + productCode + "/Subscription/ProductKeys/ProductKey");
			foreach (XmlNode productKey in xmlNodeList)
			{
				string key = null;
				string keyClass = null;
				DateTime validFrom = DateTime.MinValue;
				DateTime validTo = DateTime.MinValue;

				if ((xmlNode = productKey.SelectSingleNode("Key")) != null)
				{
					key = xmlNode.InnerText;
				}
				if ((xmlNode = productKey.SelectSingleNode("KeyClass")) != null)
				{
					keyClass = xmlNode.InnerText;
				}
				if ((xmlNode = productKey.SelectSingleNode("ValidFrom")) != null)
				{
					validFrom = Conversion.ConvertFromISODate(xmlNode.InnerText, true);
				}
				if ((xmlNode = productKey.SelectSingleNode("ValidTo")) != null)
				{
					validTo = Conversion.ConvertFromISODate(xmlNode.InnerText, true);
				}
				// A key is kept only when all four fields are present and both dates parsed to
				// something other than MinValue. Incomplete entries are dropped silently.
				if (key != null && keyClass != null && validFrom != DateTime.MinValue && validTo != DateTime.MinValue)
				{
					// The user count is whatever follows the product code in the key class. For
					// example, code AB with class AB250 gives 250. A key class that is shorter
					// than the code or not numeric throws here.
					uint numberOfUsers = Convert.ToUInt32(keyClass.Substring(productCode.Length));
					productKeyList.Add(new LicenseData.ProductKeyData(ConvertProductCodeToLicenseKeyType(productCode), key, numberOfUsers, validFrom, validTo));
				}
			}

			if (productKeyList.Count == 0)
			{
				// Trial validity defaults to the creation date plus 30 days. If the reply carries
				// ValidToUTC, that date overrides it.
				DateTime validTo = creationDate[productCode].AddDays(30);
				XmlNode validToNode = xmlDoc.SelectSingleNode("/LoginSystem/" + productCode + "/Subscription/ValidToUTC");
				if (validToNode != null)
				{
					validTo = Conversion.ConvertFromISODate(validToNode.InnerText, true);
				}
				// The trial type sets the TRIAL bit together with the product's own type bit. The
				// entry uses a fixed key string and 100000 users, from creation to the computed
				// end date.
				LicenseData.ProductKeyData trialProductKey = new LicenseData.ProductKeyData((LicenseKeyTypeEnum)((byte)LicenseKeyTypeEnum.TRIAL | (byte)ConvertProductCodeToLicenseKeyType(productCode)), "11111111-1111-1111-111111111", 100000, creationDate[productCode], validTo);
				productKeyList.Add(trialProductKey);
			}
			return true;
		}

		private readonly Dictionary<string, string> _lastMachineIDMap = null;

		/// <summary>
		/// Lookup order is the per-code cache, then the encrypted database row, then, only for
		/// uninstall, Configuration, and finally the base class. Only non-empty values found before
		/// the base call are cached. The database row is a single value shared by all product
		/// codes.
		/// </summary>
		protected override string GetLastMachineID(string productCode, bool forUninstall)
		{
			string lastMachineID;
			if (_lastMachineIDMap.TryGetValue(productCode, out lastMachineID))
			{
				return lastMachineID;
			}

			string value = SMTPDataManager.Current.GetConfigurationValue("LoginSystem", "LastMachineID") as string;
			if (value != null)
			{
				try
				{
					// A row that fails to decrypt leaves the ID null and falls through to the
					// later sources.
					lastMachineID = Cryptography.PublicKeyDecryptString(value);
				}
				catch (Exception)
				{
				}
			}

			if (string.IsNullOrEmpty(lastMachineID))
			{
				if (forUninstall)
				{
					lastMachineID = Configuration.GetLastMachineID(productCode);
				}
			}

			if (string.IsNullOrEmpty(lastMachineID))
			{
				lastMachineID = base.GetLastMachineID(productCode, forUninstall);
			}
			else
			{
				_lastMachineIDMap.Add(productCode, lastMachineID);
			}

			return lastMachineID;
		}

		/// <summary>
		/// Empty IDs are ignored. Otherwise the ID is written encrypted to the database and also to
		/// Configuration, which GetLastMachineID consults for uninstall.
		/// </summary>
		protected override void SetLastMachineID(string productCode, string lastMachineID)
		{
			if (!string.IsNullOrEmpty(lastMachineID))
			{
				SMTPDataManager.Current.SetConfigurationValue("LoginSystem", "LastMachineID", Cryptography.PublicKeyEncryptString(lastMachineID));
				Configuration.SetLastMachineID(productCode, lastMachineID);
			}
		}

		/// <summary>
		/// Like SetLastMachineID, the ID is stored encrypted in the database and in
		/// Configuration.LastLoginUserID. Empty input is ignored.
		/// </summary>
		protected override void SetLastLoginUserID(string userID)
		{
			if (!string.IsNullOrEmpty(userID))
			{
				SMTPDataManager.Current.SetConfigurationValue("LoginSystem", "UID", Cryptography.PublicKeyEncryptString(userID));
				Configuration.LastLoginUserID = userID;
			}
		}
		/// <summary>
		/// Returns the decrypted database value when the row is non-empty and decrypts. Read or
		/// decryption exceptions are swallowed. When the row is empty, uninstall falls back to
		/// Configuration.LastLoginUserID, otherwise the empty or null read result is returned.
		/// </summary>
		protected override string GetLastLoginUserID(bool forUninstall)
		{
			string result = string.Empty;
			try
			{
				result = SMTPDataManager.Current.GetConfigurationValue("LoginSystem", "UID") as string;
				if (!string.IsNullOrEmpty(result))
				{
					return Cryptography.PublicKeyDecryptString(result);
				}
			}
			catch (Exception)
			{
			}

			if (forUninstall)
			{
				result = Configuration.LastLoginUserID;
			}
			return result;
		}

		#endregion

		#region -= login methods =-

		/// <summary>
		/// The URL comes from the base class, but the base body is discarded and replaced by the
		/// language and schema body.
		/// </summary>
		protected override void GenerateUseProductKeyInformation(string productCode, string productKey, int languageLCID, out string url, out string body, Guid usergroupID)
		{
			base.GenerateUseProductKeyInformation(productCode, productKey, languageLCID, out url, out body, usergroupID);
			body = GenerateUseProductKeyBody(languageLCID);
		}

		protected string GenerateUseProductKeyBody(int languageLCID)
		{
            // int.MinValue means no language was given. It falls back to the default usergroup,
            // not the global one used elsewhere in this class.
            int languageID = languageLCID != int.MinValue ? languageLCID : ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.GetUsergroup(PluginUsergroupConstants.DEFAULT_USERGROUPID).DefaultLanguageID;

            return string.Format("Login_Lang={0}&Login_Schema={1}",
				Functions.UrlEncode(TextResource.ISO639_1_LanguageCode(languageID)),
				LOGIN_SCHEMA
				);
		}
		#endregion

		#region -= user settings methods =-

		/// <summary>
		/// Counts mailboxes with the filter or antivirus flag set, compares them with the licensed
		/// numbers, and then warns, disables features on surplus mailboxes, or blocks every
		/// license, depending on the persisted error count. Any exception is logged and the check
		/// ends without rethrowing.
		/// </summary>
		protected override void ValidateProductKeys(LicenseDataList licenseDataList)
		{
			try
			{
				if (licenseDataList.Count > 0)
				{
					IUserDirectory userDirectory = ObjectContainer.ResolveSingleton<UserDirectory.UserDirectoryProvider>().Current;
					Int64 usedFilterEnabled = 0;
					Int64 usedAVEnabled = 0;
					Int64 allowedFilterEnabled = 0;
					Int64 allowedAVEnabled = 0;
					PluginUserList users = userDirectory.AllUsers;
					int count = users.Count;
					int counter;
					// 2007-11-13 only numbers according to number of each type should be disabled - bug 141
					for (counter = 0; counter != count; counter++)
					{
						IPluginUser user = users[counter];

						// Each user can count toward both totals, since the two flags are tested
						// independently.
						if ((byte)(user.UserState & UserStateEnum.FilterEnabled) == (byte)UserStateEnum.FilterEnabled)
						{
							++usedFilterEnabled;
						}
						if ((byte)(user.UserState & UserStateEnum.AntivirusEnabled) == (byte)UserStateEnum.AntivirusEnabled)
						{
							++usedAVEnabled;
						}
					}

					Int64 missingFilterLicenses = 0;
					Int64 missingAVLicenses = 0;

					// Antivirus licenses are only looked up when an antivirus engine is available.
					// Otherwise allowedAVEnabled stays 0.
					List<LicenseKeyTypeEnum> smtpLicenceKeys = new List<LicenseKeyTypeEnum>(2);
					smtpLicenceKeys.Add(SMTPLicenseKeyTypeEnum.SMTPGatewayServer);

					if (Configuration.AntivirusEngineAvailable)
					{
						smtpLicenceKeys.Add(SMTPLicenseKeyTypeEnum.VIRUSfighterServer);
					}

					LicenseKeyCheckStateEnum keyCheckState;
					uint desiredLicenses;
					foreach (SMTPLicenseKeyTypeEnum key in smtpLicenceKeys)
					{
						// get license for both filter and antivirus
						licenseDataList.HasValidLicense(key, out keyCheckState, out desiredLicenses);

						// if we have license, were the desired licenses to use
						if ((byte)(keyCheckState & LicenseKeyCheckStateEnum.HasValidLicense) == (byte)LicenseKeyCheckStateEnum.HasValidLicense)
						{
							// if spamfilter
							if (key == SMTPLicenseKeyTypeEnum.SMTPGatewayServer)
							{
								allowedFilterEnabled = desiredLicenses;
							}
                            // else if antivirus
                            else if (key == SMTPLicenseKeyTypeEnum.VIRUSfighterServer)
                            {
                                allowedAVEnabled = desiredLicenses;
                            }
                        }
                    }

                    // A negative value is the number of mailboxes over the limit. For example, 50
                    // licensed and 53 enabled gives -3.
                    missingFilterLicenses = allowedFilterEnabled - usedFilterEnabled;

                    // if antivirus is off allowed av license become zero to automaticali set av license to disable
                    missingAVLicenses = Configuration.AntivirusEngineAvailable == true ? allowedAVEnabled - usedAVEnabled : 0;
                    
                    // if mailscanner (which is closely connected with antivirus) is enabled, fire event to let it know about
                    // changes in license state
                    if (Configuration.AntivirusEngineAvailable)
                    {
                        // The start-timer event is fired on every check while antivirus is
                        // available, before the outcome is known. A stop event may follow later in
                        // the same call.
                        SolutionEventPool.Current.FireEvent("FENVONIXUPDATESTARTTIMER");
                    }
                    
                    // Any shortfall counts as one more error. The incremented count picks the
                    // branch and is written back afterwards in every branch.
                    if (missingFilterLicenses < 0 || missingAVLicenses < 0)
					{
						// The stored count is read through a byte conversion. Values that fail to
						// decrypt or parse count as 0.
						uint errorCount = GetLoginSystemErrorCount();
						++errorCount;

						if (errorCount < LOGIN_NUMBER_OF_VALID_LICENSES_ERROR_THRESHOLD)
						{
							if (missingFilterLicenses < 0)
							{
								string sFilterEnabled = string.Format(SMTPLicenseManagementTextSection.GetText(SMTPLicenseManagementTextSection.TextIDLicenseKeyErrorSPAMEnabledMailboxes), usedFilterEnabled, allowedFilterEnabled);
								Engine.Current.PluginHost.PluginMethodInvocation(NotificationManagerService.MODULE_GUID, "AddImportantInformation", new object[] { Guid.Empty, sFilterEnabled, DatabaseLogLevelEnum.Important }, false);
								if (ActivityLog.Enabled)
								{
                                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Error, sFilterEnabled);
                                    
                                }
                                if (ExceptionLog.Enabled)
                                {
                                    ExceptionLog.Publish(sFilterEnabled, ExceptionLevelEnum.Error, false);
                                }
								
							}
							if (missingAVLicenses < 0)
							{
								string sAVEnabled = string.Format(SMTPLicenseManagementTextSection.GetText(SMTPLicenseManagementTextSection.TextIDLicenseKeyErrorVIRUSEnabledMailboxes), usedAVEnabled, allowedAVEnabled);
								Engine.Current.PluginHost.PluginMethodInvocation(NotificationManagerService.MODULE_GUID, "AddImportantInformation", new object[] { Guid.Empty, sAVEnabled, DatabaseLogLevelEnum.Important }, false);
								if (ActivityLog.Enabled)
								{
                                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Error, sAVEnabled);
                                    
                                }
                                if (ExceptionLog.Enabled)
                                {
                                    ExceptionLog.Publish(sAVEnabled, ExceptionLevelEnum.Error, false);
                                }
							}
						}
						else if (errorCount > LOGIN_NUMBER_OF_VALID_LICENSES_BLOCKAGE_THRESHOLD)
						{
							// Every license entry is marked disabled, not just the failing
							// product. User states are left unchanged in this branch.
							foreach (LicenseData licenseData in licenseDataList)
							{
								licenseData.IsDisabled = true;
							}
							string text = SMTPLicenseManagementTextSection.GetText(SMTPLicenseManagementTextSection.TextIDDisableService);
							Engine.Current.PluginHost.PluginMethodInvocation(NotificationManagerService.MODULE_GUID, "AddImportantInformation", new object[] { Guid.Empty, text, DatabaseLogLevelEnum.Important }, false);
							if (ActivityLog.Enabled)
							{
                                ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Error, text);
                            }
							if (ExceptionLog.Enabled)
							{
                                ExceptionLog.Publish(text, ExceptionLevelEnum.Error);
							}
						}
						else
						{
                            // Only the users whose state changes are collected here. That
                            // collection is what gets passed to SetUserList below.
                            PluginUserList newUsers = new PluginUserList();
                            if (missingFilterLicenses < 0)
                            {
                                string sFilterEnabled = string.Format(SMTPLicenseManagementTextSection.GetText(SMTPLicenseManagementTextSection.TextIDDisabledSPAMEnabledMailboxes), -missingFilterLicenses);
                                Engine.Current.PluginHost.PluginMethodInvocation(NotificationManagerService.MODULE_GUID, "AddImportantInformation", new object[] { Guid.Empty, sFilterEnabled, DatabaseLogLevelEnum.Important }, false);
                                if (ActivityLog.Enabled)
                                {
                                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Error, sFilterEnabled);
                                    
                                }
                                if (ExceptionLog.Enabled)
                                {
                                    ExceptionLog.Publish(sFilterEnabled, ExceptionLevelEnum.Error);
                                }
                                // need to disable some mailboxes - bug 141
								for (counter = 0; counter != count && missingFilterLicenses != 0; counter++)
								{
									ISMTPUser user = users[counter] as ISMTPUser;

									if ((byte)(user.UserState & UserStateEnum.FilterEnabled) == (byte)UserStateEnum.FilterEnabled)
									{
										ISMTPUser clonedUser = (user.Clone() as ISMTPUser);
										// Subtracting the flag value clears exactly that bit,
										// because the test above proved it was set.
										clonedUser.UserState = (UserStateEnum)((byte)clonedUser.UserState - (byte)UserStateEnum.FilterEnabled);
										--usedFilterEnabled;
										++missingFilterLicenses;

										newUsers.Add(clonedUser);
									}
								}
                            }
							if (missingAVLicenses < 0)
							{
								string sAVEnabled = string.Format(SMTPLicenseManagementTextSection.GetText(SMTPLicenseManagementTextSection.TextIDDisabledVIRUSEnabledMailboxes), -missingAVLicenses);
								Engine.Current.PluginHost.PluginMethodInvocation(NotificationManagerService.MODULE_GUID, "AddImportantInformation", new object[] { Guid.Empty, sAVEnabled, DatabaseLogLevelEnum.Important }, false);
								if (ActivityLog.Enabled)
								{
                                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Error, sAVEnabled);
                                }
                                if (ExceptionLog.Enabled)
                                {
                                    ExceptionLog.Publish(sAVEnabled, ExceptionLevelEnum.Error);
                                }
                                
								// Same walk for the antivirus flag. A user changed in the filter
								// loop is cloned again from the original, so the list can hold two
								// separate clones of that user.
								for (counter = 0; counter != count && missingAVLicenses != 0; counter++)
								{
									ISMTPUser user = users[counter] as ISMTPUser;

									if ((byte)(user.UserState & UserStateEnum.AntivirusEnabled) == (byte)UserStateEnum.AntivirusEnabled)
									{
										ISMTPUser clonedUser = (user.Clone() as ISMTPUser);
										clonedUser.UserState = (UserStateEnum)((byte)clonedUser.UserState - (byte)UserStateEnum.AntivirusEnabled);
										--usedAVEnabled;
										++missingAVLicenses;

										newUsers.Add(clonedUser);
									}
								}
							}
							userDirectory.SetUserList(newUsers);

							// if we do not have antivirus in use, fire stop event
							if (Configuration.AntivirusEngineAvailable && usedAVEnabled == 0)
							{
								// stopping AV
								SolutionEventPool.Current.FireEvent("FENVONIXUPDATESTOPTIMER");
							}

                            // Raised only in the middle band, after mailboxes were changed. It is
                            // not raised for plain warnings or for a full block.
                            base.FireOnLoginLicenseValidationError();
						}

						SetLoginSystemErrorCount(errorCount);
                    }
                    else
                    {
                        // 2008-03-09: Raise the success count only when the user really has a supported license
                        byte successCount = GetLoginSystemSuccessCount();
                        // The success count is a byte and is never reset in this method. It only
                        // accumulates until the error count is deleted.
                        ++successCount;
                    
                        if (successCount > LOGIN_NUMBER_OF_VALID_LICENSES_SUCCESS_THRESHOLD)
                        {
                            DeleteLoginSystemErrorCount();
                        }
                        SetLoginSystemSuccessCount(successCount);

                        // 1.00.6754.8250 PellaLor Mail Gateway bug#191
                        // if antiviri enabled and we have spamfilter and we have no missed mailboxes stop averting scanning
                        if (!Configuration.AntivirusEngineAvailable || allowedAVEnabled == 0)
                        {
                            // stopping AV
                            SolutionEventPool.Current.FireEvent("FENVONIXUPDATESTOPTIMER");
                        }
                    }
                }
                else
                {
                    // 1.00.6754.8072 license bug fix - stop averting scanning if invalid license
                    SolutionEventPool.Current.FireEvent("FENVONIXUPDATESTOPTIMER");
                }
			}

			catch (Exception ex)
			{
                ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
            }
		}
		#region -= SMTPLicenseManagementTextSection =-

		/// <summary>
		/// Supplies the notice texts for this class. Each ID indexes the default TEXT array, which
		/// is also passed as the fallback for the resource lookup.
		/// </summary>
		private sealed class SMTPLicenseManagementTextSection : ISMTPTextSection
		{
			#region -= constructor =-

			private const string TEXT_SECTION = "SMTPLicenseManagement";

			internal const int TextIDLicenseKeyError = 0;
			internal const int TextIDLicenseKeyErrorSPAMEnabledMailboxes = 1;
			internal const int TextIDLicenseKeyErrorVIRUSEnabledMailboxes = 2;
			internal const int TextIDDisabledSPAMEnabledMailboxes = 3;
			internal const int TextIDDisabledVIRUSEnabledMailboxes = 4;
			internal const int TextIDDisableService = 5;

			/// <summary>
			/// Order must match the TextID constants, since the ID is used directly as the array
			/// index.
			/// </summary>
			private static readonly string[] TEXT = new string[] 
			{
				"License key error",
				"The |SOLUTION NAME| has |NUMBER| spam enabled mailboxes, but only |NUMBER| spam mailbox licenses",
				"The |SOLUTION NAME| has |NUMBER| antivirus enabled mailboxes, but only |NUMBER| antivirus mailbox licenses",
				"Due to missing licenses |SOLUTION NAME| has disabled spam filtering on |NUMBER| mailboxes",
				"Due to missing licenses |SOLUTION NAME| has disabled antivirus filtering on |NUMBER| mailboxes",
				"Due to continual missing licenses |SOLUTION NAME| has blocked all filtering services"
			};

			/// <summary>
			/// The lookup uses the global usergroup's default language. Formatting puts the product
			/// name at position 0 and writes literal {0} and {1} back into the next positions, so
			/// callers can fill in counts with a second string.Format. A text without braces passes
			/// through unchanged.
			/// </summary>
			internal static string GetText(int textID)
			{
                int languageID = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.GetUsergroup(PluginUsergroupConstants.GLOBAL_USERGROUPID).DefaultLanguageID;
                
                string text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

				if (textID == TextIDLicenseKeyErrorSPAMEnabledMailboxes ||
                    textID == TextIDLicenseKeyErrorVIRUSEnabledMailboxes)
				{
					text = string.Format(text, "PellaLor Mail Gateway", "{0}", "{1}");
				}
                else if (textID == TextIDDisabledSPAMEnabledMailboxes ||
                    textID == TextIDDisabledVIRUSEnabledMailboxes)
				{
					text = string.Format(text, "PellaLor Mail Gateway", "{0}");
				}
                else if (textID == TextIDDisableService)
                {
                    text = string.Format(text, "PellaLor Mail Gateway");
                }
				return text;
			}
			#endregion
		}

		#endregion
		#endregion

		#region -= product key methods =-

		/// <summary>
		/// The value is parsed as a byte and widened to uint. A missing, undecryptable or
		/// out-of-range row yields 0.
		/// </summary>
		protected override uint GetLoginSystemErrorCount()
		{
			byte errorCount = 0;
			string value = SMTPDataManager.Current.GetConfigurationValue("LoginSystem", DATABASE_LOGINSYSTEM_ERRORCOUNT_ROW_NAME) as string;
			if (value != null)
			{
				try
				{
					errorCount = Convert.ToByte(Cryptography.PublicKeyDecryptString(value));
				}
				catch
				{ }
			}
			return errorCount;
		}
		/// <summary>
		/// Stored as encrypted decimal text. Values above 255 are written but fail the byte parse
		/// on the next read and come back as 0.
		/// </summary>
		protected override void SetLoginSystemErrorCount(uint errorCount)
		{
			SMTPDataManager.Current.SetConfigurationValue("LoginSystem", DATABASE_LOGINSYSTEM_ERRORCOUNT_ROW_NAME, Cryptography.PublicKeyEncryptString(Convert.ToString(errorCount)));
		}

		/// <summary>
		/// Removes the row entirely, so the next read returns 0.
		/// </summary>
		protected override void DeleteLoginSystemErrorCount()
		{
			SMTPDataManager.Current.DeleteConfigurationValue("LoginSystem", DATABASE_LOGINSYSTEM_ERRORCOUNT_ROW_NAME);
		}

		/// <summary>
		/// Encrypted like the error count, but in its own SuccessCount row.
		/// </summary>
		protected override void SetLoginSystemSuccessCount(byte successCount)
		{
			SMTPDataManager.Current.SetConfigurationValue("LoginSystem", "SuccessCount", Cryptography.PublicKeyEncryptString(Convert.ToString(successCount)));
		}

		protected override byte GetLoginSystemSuccessCount()
		{
			byte successCount = 0;
			string value = SMTPDataManager.Current.GetConfigurationValue("LoginSystem", "SuccessCount") as string;
			if (value != null)
			{
				try
				{
					successCount = Convert.ToByte(Cryptography.PublicKeyDecryptString(value));
				}
				catch
				{ }
			}
			return successCount;
		}

		/// <summary>
		/// Adding a key clears the error count, so escalation restarts from zero on the next
		/// validation.
		/// </summary>
		protected override void OnProductKeyAdded()
		{
			SMTPDataManager.Current.DeleteConfigurationValue("LoginSystem", DATABASE_LOGINSYSTEM_ERRORCOUNT_ROW_NAME);
		}
		#endregion

		#region -= Specific =-

		/// <summary>
		/// Unknown codes map to the bare TRIAL type.
		/// </summary>
		protected override LicenseKeyTypeEnum ConvertProductCodeToLicenseKeyType(string productCode)
		{
			switch (productCode)
			{
				case SMTPLicenseKeyTypeEnum.SMTP_PRODUCT_CODE:
					return SMTPLicenseKeyTypeEnum.SMTPGatewayServer;
				case SMTPLicenseKeyTypeEnum.SMTP_AV_PRODUCT_CODE:
					return SMTPLicenseKeyTypeEnum.VIRUSfighterServer;
				default:
					break;
			}
			return LicenseKeyTypeEnum.TRIAL;
		}

		/// <summary>
		/// Tests bits in order, so a type with both bits set maps to the gateway code. A type with
		/// neither bit gives an empty string.
		/// </summary>
		protected override string ConvertLicenseKeyTypeToProductCode(LicenseKeyTypeEnum type)
		{
			if ((byte)((ByteEnum)type & SMTPLicenseKeyTypeEnum.SMTPGatewayServer) == (byte)SMTPLicenseKeyTypeEnum.SMTPGatewayServer)
			{
				return SMTPLicenseKeyTypeEnum.SMTP_PRODUCT_CODE;
			}
			else if ((byte)((ByteEnum)type & SMTPLicenseKeyTypeEnum.VIRUSfighterServer) == (byte)SMTPLicenseKeyTypeEnum.VIRUSfighterServer)
			{
				return SMTPLicenseKeyTypeEnum.SMTP_AV_PRODUCT_CODE;
			}
			return string.Empty;
		}

		#endregion

		#region	 -= OBSOLATE =-
/* 
 * Obsolate since 5.0 - protected environment
 * 
 * but we need all the methods (even the void ones) so we have the methods re-implemented
 * */
		#region -= login methods =-
		public override void AddNewUsergroup(Guid usergroupID)
		{}
		/// <summary>
		/// No-op, like the other overrides in this region.
		/// </summary>
		public override void LoginNewUsergroup(Guid usergroupID, Guid mailboxID)
		{}

		public override void SendDeletedByUserEmail(Guid usergroupID, Guid mailboxID)
		{}
		#endregion

		#region -= database methods =-

		/// <summary>
		/// No-op. Usergroups are not tracked per license here.
		/// </summary>
		public override void RemoveUsergroup(Guid usergroupID)
		{}

		#endregion

		#region -= register user group
		/// <summary>
		/// Always true, so every usergroup is treated as registered.
		/// </summary>
		public override bool UsergroupInList(Guid usergroupID)
		{
			return true;
		}
		#endregion 

		#region -= Dispose and Destructor =-
		/// <summary>
		/// Adds nothing beyond the base disposal.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
		#endregion

		#endregion
	}
}
