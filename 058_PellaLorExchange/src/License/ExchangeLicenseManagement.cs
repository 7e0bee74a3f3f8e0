/*
 * Manages product licensing for an Exchange installation by filling in the hooks of the enterprise
 * license manager. It builds login and product-key requests as URL-encoded form bodies and parses
 * the XML replies into license data, substituting a trial key when a product has no keys.
 * Persistent state is kept in ExchangeDataManager configuration: the license list, last machine
 * ID, last login user ID, and error and success counters, most of them encrypted with
 * Cryptography.PublicKeyEncryptString. ValidateProductKeys compares valid license counts with
 * spam- and virus-enabled mailboxes and escalates over repeated shortfalls through the persisted
 * error counter: warnings first, then clearing filter flags on surplus mailboxes, then disabling
 * every license entry. Notices go to the plugin host's notification manager and, when enabled, to
 * the activity and exception logs.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using PellaLor.Common;
using PellaLor.Common.Core.Antivirus;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.License;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Platform;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Security;
using PellaLor.Common.Threading;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.License;
using PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Exchange.Data;
using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Exchange.Resources.Text;
using PellaLor.Exchange.UserDirectory;

namespace PellaLor.Exchange.License
{
	/// <summary>
	/// Exchange-specific license manager that handles the two product codes SFEXSRV and VFEXSRV and
	/// the Exchange user directory.
	/// </summary>
	internal class ExchangeLicenseManagement :
		EnterpriseLicenseManagement
	{
		/// <summary>
		/// Sent as Login_Schema in both the login body and the use-product-key body.
		/// </summary>
		private const byte LOGIN_SCHEMA = 0x01;
		/// <summary>
		/// The error counter is incremented before this comparison, so only shortfall runs 1 to 19
		/// in a row produce warnings alone.
		/// </summary>
		private const uint LOGIN_NUMBER_OF_VALID_LICENSES_ERROR_THRESHOLD   = 20;
		/// <summary>
		/// Counts strictly above 40 disable all license data. Counts 20 to 40 inclusive fall into
		/// the branch that strips filter flags from surplus mailboxes.
		/// </summary>
		private const uint LOGIN_NUMBER_OF_VALID_LICENSES_BLOCKAGE_THRESHOLD = 40;
		/// <summary>
		/// The success counter must exceed this value (a 21st consecutive good check) before the
		/// stored error counter is deleted.
		/// </summary>
		private const byte LOGIN_NUMBER_OF_VALID_LICENSES_SUCCESS_THRESHOLD = 20;
		/// <summary>
		/// Configuration key under the "LoginSystem" section that holds the encrypted error
		/// counter. OnProductKeyAdded deletes the same key.
		/// </summary>
		private const string DATABASE_LOGINSYSTEM_ERRORCOUNT_ROW_NAME = "EC";

        internal ExchangeLicenseManagement()
        {
        }

		/// <summary>
		/// Stores the current in-memory list under section "License" with the given key name,
		/// wrapped in ClusterAwareData together with this manager.
		/// </summary>
		protected override void SaveLicenseDataList(
			string name)
		{
			ExchangeDataManager.Current.SetConfigurationValue<LicenseDataList>("License", name,
				new ClusterAwareData<LicenseDataList>(this._licenseDataList, this));
		}
		
		/// <summary>
		/// Posts a critical notice, logs it where logging is enabled, then strips the
		/// license-related state bits from every user and writes the whole list back.
		/// </summary>
		protected override void DisableAllUsers()
		{
			IExchangeUserDirectory userDirectory = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>().Current;
			
			ExchangeEngine.Current.PluginHost.PluginMethodInvocation(
				NotificationManagerService<IExchangeUserDirectory, IExchangeUser>.MODULE_GUID,
				"AddImportantInformation",
				new object[] {
					Guid.Empty,
					"All users has been disabled due to license violation",
					DatabaseLogLevelEnum.Ciritical },
				false);
			if (ActivityLog.Enabled)
			{
	            ActivityLog.LogActivityEvent(
        	        ActivityTypeEnum.Unspecified,
            	    ActivityStatusEnum.StatusFalse,
                	"All users has been disabled due to license violation");
			}
			if (ExceptionLog.Enabled)
			{
				ExceptionLog.Publish(
					"All users has been disabled due to license violation",
					ExceptionLevelEnum.Fatal,
					false);
			}
			
			// The list is fetched after the notices, so a failure in the directory still leaves
			// the critical notice recorded.
			PluginUserList userList = userDirectory.GetUserList();
			
			for (int index1 = 0,
				count = userList.Count;
				index1 != count;
				index1++)
			{
				IExchangeUser user = userList[index1] as IExchangeUser;
				
				// AND with the complement of LicenseFlags clears only the bits in that mask and
				// leaves every other state bit as it was.
				user.UserState =
					(UserStateEnum)(byte)user.UserState &
					~UserStateEnum.LicenseFlags;
			}
			
			// Changes to the users are made on the fetched list objects, so they only take effect
			// once the list is written back here.
			userDirectory.SetUserList(userList);
		}
		
		/// <summary>
		/// Gives the base class an Exchange-typed empty list, so later entries can be handled as
		/// Exchange license data.
		/// </summary>
		protected override LicenseDataList CreateEmptyLicenseData()
		{
            return new ExchangeLicenseDataList();
		}
		
		/// <summary>
		/// The order of this array sets the Login_Product(n) numbering in the login and uninstall
		/// URLs: SFEXSRV becomes 1 and VFEXSRV becomes 2.
		/// </summary>
		protected override string[] GetLoginProductCodes()
		{
			return new string[] { "SFEXSRV", "VFEXSRV" };
		}
        
		public override void ForceLogin(Guid usergroupID)
		{
			// The login takes the writer lock itself and announces its outcome once it has let it go:
			// held across the announcement, the engine's ping of the site, whose page asks the licence
			// data again (GetLicenseData), would wait for ever on it.
			base.ForceLogin(usergroupID);
		}
		
		public override LicenseDataList GetLicenseData()
		{
			LicenseDataList result;
			
			// A missing list triggers Login, which replaces _licenseDataList under its own writer lock
			// and announces its outcome after it (see ForceLogin).
			if (this._licenseDataList == null)
			{
				this.Login();
			}
			
			// Taking the lock on SyncObject waits for any writer that currently holds it, such as
			// a Login swapping the list, before the reference is read.
			using (new ReaderWriterLockManager(
				this.SyncObject,
				ReaderWriterLockTypeEnum.WriterLock))
			{
				result = this._licenseDataList;
			}
			
			return result;
		}
		
		/// <summary>
		/// Builds the login request: the base body, then one product fragment per code, and finally
		/// a rebuilt body that puts installation data first and appends all of that as the last
		/// field.
		/// </summary>
		protected override void GenerateLoginInformation(
            Guid usergroupID,
			out string url,
			out string body)
		{
			base.GenerateLoginInformation(usergroupID, out url, out body);

            // Splits the company email into mailbox and domain. These are sent as Login_Username
            // and Login_Site.
            MailStrategy.EmailAddressData emailAddress = MailStrategy.SplitEmailAddress(Configuration.CompanyEmail);

            // Normalised so the += appends below never start from null.
            if (String.IsNullOrEmpty(body))
            {
                body = String.Empty;
            }
            
            // Incremented only when a product code is recognised, so the numbering stays
            // contiguous from 1.
            int index = 0;
            
            foreach (string productCode in this.GetLoginProductCodes())
            {
                if (productCode == "SFEXSRV")
                {
                    body +=
                        String.Format(
                            "&Login_Product({0})={1}",
                            ++index,
                            productCode);
                }
                else if (productCode == "VFEXSRV")
                {
					// These stay empty when no antivirus engine is available, and the VFEXSRV
					// fragment then carries empty version fields.
					string antivirusEngineVersion = String.Empty;
					string antivirusDefinitionVersion = String.Empty;
					DateTime lastUpdateChange = DateTime.MinValue;
					
					if (Configuration.AntivirusEngineAvailable)
					{
						AntivirusCore.GlobalGetAntivirusEngineInformation(
							out antivirusEngineVersion,
							out antivirusDefinitionVersion,
							out lastUpdateChange);
					}
					
                    body +=
                        String.Format(
                            "&Login_Product({0})={1}&AntivirusEngineVersion={2}&AntivirusDefinitionVersion={3}",
                            ++index,
                            productCode,
							Functions.UrlEncode(antivirusEngineVersion),
							Functions.UrlEncode(antivirusDefinitionVersion));
                }
            }
            
            {
				IExchangeUserDirectory userDirectory = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>().Current;
                
                {
                	uint numberOfEnabledUsersS;
                	uint numberOfEnabledUsersV;
                	
                	userDirectory.GetEnabledUsers(
	                    out numberOfEnabledUsersS,
	                    out numberOfEnabledUsersV);
	                
	                // Stays Unknown when there is no ServerDirectory or no local Exchange server.
	                // Enum.GetName then sends the name "Unknown".
	                ExchangeServerVersionEnum exchangeVersion = ExchangeServerVersionEnum.Unknown;
	                
	                ServerDirectory serverDirectory = ObjectContainer.ResolveSingleton<ServerDirectory>();
	                
	                if (serverDirectory != null)
	                {
	                	ExchangeServerInstance localExchangeServer = serverDirectory.LocalExchangeServer;
	                	
	                	if (localExchangeServer != null)
	                	{
	                		exchangeVersion = localExchangeServer.ExchangeVersion;
	                	}
	                }
	                
	                // Rebuilds the body with the installation fields first. The body accumulated
	                // so far (base output plus product fragments) goes into {16} at the end. The
	                // free-text values are URL-encoded, and the counts and flags are sent raw.
	                body =
	                    String.Format(
	                        "Login_Lang={0}" +
	                        "&Login_Schema={1}" +
	                        "&Product_FrameworkVersion={2}" +
	                        "&Product_CompanyName={3}" +
	                        "&Product_CompanyEmail={4}" +
	                        "&Product_CompanyContact={5}" +
	                        "&Product_FilterEnabledUsers={6}" +
	                        "&Product_AntivirusEnabledUsers={7}" +
	                        "&Product_AntivirusInstalled={8}" +
	                        "&Product_CoreVersion={9}" +
	                        "&Product_InstallationID={10}" +
	                        "&Login_Username={11}" +
	                        "&Login_Site={12}" +
	                        "&Product_IsBlocked={13}" +
							"&Product_TotalUsers={14}" +
							"&Product_ExchangeVersion={15}" +
	                        "{16}",
	                        TextResource.ISO639_1_LanguageCode(ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.GetUsergroup(PluginUsergroupConstants.DEFAULT_USERGROUPID).DefaultLanguageID),
	                        LOGIN_SCHEMA,
	                        Functions.UrlEncode(
	                            EnvironmentEx.SolutionFrameworkVersion),
	                        Functions.UrlEncode(
	                            Configuration.CompanyName),
	                        Functions.UrlEncode(
	                            Configuration.CompanyEmail),
	                        Functions.UrlEncode(
	                            Configuration.CompanyContact),
	                        numberOfEnabledUsersS,
	                        numberOfEnabledUsersV,
	                        "1",
	                        Functions.UrlEncode(
	                            EnterpriseConfiguration.CoreVersion),
	                        Functions.UrlEncode(
	                            Configuration.InstallationID),
	                        Functions.UrlEncode(
								emailAddress.Mailbox),
	                        Functions.UrlEncode(
								emailAddress.Domain),
	                        Configuration.LicenseSystemBlockInstallation ? "1" : "0",
							(userDirectory.AllUsers as PluginUserList).Count,
							Enum.GetName(typeof(ExchangeServerVersionEnum), exchangeVersion),
	                        body);
                }
            }
		}

		/// <summary>
		/// Lets the base class parse the reply, then wraps its result in ExchangeLicenseData
		/// regardless of success, and checks the product's ShowMessage node.
		/// </summary>
		protected override bool ParseLoginResult(
			string productCode,
			XmlDocument xmlDoc,
			out LicenseData licenseData)
		{
            bool result =
				base.ParseLoginResult(
					productCode,
					xmlDoc,
					out licenseData);
			
			// The wrap happens before the result check, so callers get Exchange-typed data even
			// when parsing failed.
			licenseData = new ExchangeLicenseData(licenseData);

			if (result)
			{
				XmlNode xn = null;
				
				// The type is compared without regard to case. "ERROR" turns a successful parse
				// into failure, "INFORMATION" posts the message text, and any other value changes
				// nothing.
				xn = xmlDoc.SelectSingleNode("/LoginSystem/" + productCode + "/ShowMessage/Type");
				
				if (xn != null && xn.InnerText.Length > 0)
				{
					if (xn.InnerText.ToUpperInvariant() == "ERROR")
					{
						result = false;
					}
					else if (xn.InnerText.ToUpperInvariant() == "INFORMATION")
					{
						// An INFORMATION type with a missing or empty Message node posts nothing.
						xn = xmlDoc.SelectSingleNode("/LoginSystem/" + productCode + "/ShowMessage/Message");
						
						if (xn != null && xn.InnerText.Length > 0)
						{
							ExchangeEngine.Current.PluginHost.PluginMethodInvocation(
								NotificationManagerService<IExchangeUserDirectory, IExchangeUser>.MODULE_GUID,
								"AddImportantInformation",
								new object[] {
									Guid.Empty,
									xn.InnerText.Trim(),
									DatabaseLogLevelEnum.Ciritical },
								false);
						}
					}
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// Reads the product's creation date and its product keys. A key is kept only when Key,
		/// KeyClass, ValidFrom and ValidTo are all present. With no usable key, one trial key is
		/// added, so the list is never empty and the method always returns true.
		/// </summary>
		protected override bool ParseGetProfileResult(
			string productCode,
			XmlDocument xmlDoc,
			out List<LicenseData.ProductKeyData> productKeyList)
		{
            productKeyList = new List<LicenseData.ProductKeyData>();
			
			XmlNode xn = null;
			
			Dictionary<string, DateTime> productCreatedList = new Dictionary<string, DateTime>();
			
			// A missing Created node leaves DateTime.MinValue, which is then the start of any
			// trial key.
			if ((xn = xmlDoc.SelectSingleNode("/LoginSystem/" + productCode + "/Product/Created")) != null)
			{
				productCreatedList.Add(productCode, Conversion.ConvertFromISODate(xn.InnerText, true));
			}
			else
			{
				productCreatedList.Add(productCode, DateTime.MinValue);
			}
			
			foreach (XmlNode productKeyXmlNode in xmlDoc.SelectNodes("/LoginSystem/" + productCode + "/Subscription/ProductKeys/ProductKey"))
			{
				string productKey = null;
				string productKeyClass = null;
				DateTime validFrom = DateTime.MinValue;
				DateTime validTo = DateTime.MinValue;
				
				if ((xn = productKeyXmlNode.SelectSingleNode("Key")) != null)
				{
					productKey = xn.InnerText;
				}
				
				if ((xn = productKeyXmlNode.SelectSingleNode("KeyClass")) != null)
				{
					productKeyClass = xn.InnerText;
				}
				
				if ((xn = productKeyXmlNode.SelectSingleNode("ValidFrom")) != null)
				{
					validFrom = Conversion.ConvertFromISODate(xn.InnerText, true);
				}
				
				if ((xn = productKeyXmlNode.SelectSingleNode("ValidTo")) != null)
				{
					validTo = Conversion.ConvertFromISODate(xn.InnerText, true);
				}
				
				// A key with a missing element, or a date that converts to MinValue, is skipped
				// silently.
				if (productKey != null && productKeyClass != null &&
					validFrom != DateTime.MinValue && validTo != DateTime.MinValue)
				{
					// The license amount is the numeric part of KeyClass after the product code.
					// For example, KeyClass "SFEXSRV25" with product code "SFEXSRV" gives 25. A
					// non-numeric rest, or a KeyClass shorter than the code, throws out of this
					// method.
					uint licenseAmount =
						Convert.ToUInt32(
							productKeyClass.Substring(productCode.Length));

					productKeyList.Add(
						new LicenseData.ProductKeyData(
							this.ConvertProductCodeToLicenseKeyType(productCode),
							productKey,
							licenseAmount,
							validFrom,
							validTo));
				}
			}
			
			// There are no product keys for product. Trial one was created instead.
			if (productKeyList.Count == 0)
			{
				// The trial runs 30 days from Created unless the reply carries
				// Subscription/ValidToUTC, which then replaces the end date.
				DateTime validTo = productCreatedList[productCode].AddDays(30);
				
				// Check if there is any other date for product
				xn = xmlDoc.SelectSingleNode("/LoginSystem/" + productCode + "/Subscription/ValidToUTC");
				
				if (xn != null)
				{
					validTo = Conversion.ConvertFromISODate(xn.InnerText, true);
				}
				
				// The TRIAL flag is combined with the product's key type, so
				// ConvertLicenseKeyTypeToProductCode still maps this key back to its product code.
				LicenseData.ProductKeyData productKeyData =
					new LicenseData.ProductKeyData(
						LicenseKeyTypeEnum.TRIAL | this.ConvertProductCodeToLicenseKeyType(productCode),
						"11111111-1111-1111-111111111",
						100000,
						productCreatedList[productCode],
						validTo);

				productKeyList.Add(productKeyData);
			}
			
			return true;
		}
		
		/// <summary>
		/// Looks for the machine ID in three places in turn: the encrypted value in
		/// ExchangeDataManager, then the Configuration copy (uninstall only), then the base
		/// implementation. Each later source is used only while the result is still null or empty.
		/// </summary>
		protected override string GetLastMachineID(
			string productCode,
			bool forUninstall)
		{
			string lastMachineID = String.Empty;
			
			string encryptedLastMachineID = ExchangeDataManager.Current.GetConfigurationValue("LoginSystem", "LastMachineID") as string;
			
			if (encryptedLastMachineID != null)
			{
				// A value that cannot be decrypted is treated like a missing one and leaves the
				// result empty for the fallbacks.
				try
				{
					lastMachineID = Cryptography.PublicKeyDecryptString(encryptedLastMachineID);
				}
				catch (Exception)
				{
					// Invalid value
				}
			}
			
			if (String.IsNullOrEmpty(lastMachineID))
			{
				if (forUninstall)
				{
					lastMachineID = Configuration.GetLastMachineID(productCode);
				}
			}
			
			if (String.IsNullOrEmpty(lastMachineID))
			{
				lastMachineID = base.GetLastMachineID(productCode, forUninstall);
			}
				
			return lastMachineID;
		}
		
		/// <summary>
		/// Writes both the encrypted database copy and the Configuration copy, which
		/// GetLastMachineID uses as its uninstall fallback. A null or empty ID writes nothing and
		/// keeps the previous value.
		/// </summary>
		protected override void SetLastMachineID(
			string productCode,
			string lastMachineID)
		{
			if (!String.IsNullOrEmpty(lastMachineID))
			{
				ExchangeDataManager.Current.SetConfigurationValue(
					"LoginSystem",
					"LastMachineID",
					Cryptography.PublicKeyEncryptString(lastMachineID));
				
				Configuration.SetLastMachineID(productCode, lastMachineID);
			}
		}
		
		/// <summary>
		/// Same two-store pattern as SetLastMachineID: the encrypted "UID" value plus
		/// Configuration.LastLoginUserID. An empty ID is ignored.
		/// </summary>
		protected override void SetLastLoginUserID(
			string userID)
		{
			if (!String.IsNullOrEmpty(userID))
			{
				ExchangeDataManager.Current.SetConfigurationValue(
					"LoginSystem",
					"UID",
					Cryptography.PublicKeyEncryptString(userID));
				
				Configuration.LastLoginUserID = userID;
			}
		}
		
		/// <summary>
		/// Returns the decrypted "UID" value when one is stored. A decryption failure is swallowed.
		/// During uninstall, the Configuration copy then becomes the result.
		/// </summary>
		protected override string GetLastLoginUserID(
			bool forUninstall)
		{
			string lastUserID = String.Empty;
			
			try
			{
				lastUserID = ExchangeDataManager.Current.GetConfigurationValue("LoginSystem", "UID") as string;
				
				if (!String.IsNullOrEmpty(lastUserID))
				{
					return Cryptography.PublicKeyDecryptString(lastUserID);
				}
			}
			catch (Exception)
			{
			}
			
			if (forUninstall)
			{
				lastUserID = Configuration.LastLoginUserID;
			}
			
			return lastUserID;
		}
		
		/// <summary>
		/// Compares valid licenses with mailboxes that have filtering enabled, and escalates on the
		/// persisted error counter when there are too few licenses. Any exception is caught and
		/// published as fatal, so a failed check never reaches the caller.
		/// </summary>
		protected override void ValidateProductKeys(
			LicenseDataList licenseDataList)
		{
			try
			{
				if (licenseDataList.Count > 0)
				{
					// The user directory, named user here, is also the target of the SetUserList
					// write-back below.
					IExchangeUserDirectory user = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>().Current;

					// Despite the names, these count mailboxes that have the spam or virus flag
					// set.
					long numberOfNonSpamEnabledUsers = 0;
					long numberOfNonVirusEnabledUsers = 0;

					long numberOfSpamUserLicenses = 0;
					long numberOfVirusUserLicenses = 0;

					PluginUserList users = user.GetUserList();
					
					for (int index1 = 0,
						 count = users.Count;
						 index1 != count;
						 index1++)
					{
						IPluginUser u = users[index1];

						if ((u.UserState & UserStateEnum.SpamEnabled) == UserStateEnum.SpamEnabled)
						{
							numberOfNonSpamEnabledUsers++;
						}
						
						if ((u.UserState & UserStateEnum.VirusEnabled) == UserStateEnum.VirusEnabled)
						{
							numberOfNonVirusEnabledUsers++;
						}
					}

					long missingSpamLicensesCount = 0;
					long missingVirusLicensesCount = 0;
					
					{
						// The virus product is checked only when the antivirus engine is
						// available. Otherwise its license count stays 0 and its shortfall is
						// forced to 0 below.
						List<LicenseKeyTypeEnum> keyTypes =
							new List<LicenseKeyTypeEnum>(2);
						
						keyTypes.Add(ExchangeLicenseKeyTypeEnum.SEMServer);
						if (Configuration.AntivirusEngineAvailable)
						{
                            keyTypes.Add(ExchangeLicenseKeyTypeEnum.VIRUSfighterServer);
						}
						
						foreach (ExchangeLicenseKeyTypeEnum keyType in keyTypes)
						{
							LicenseKeyCheckStateEnum state;
							uint validLicenses;
							
							licenseDataList.HasValidLicense(
								keyType,
								out state,
								out validLicenses);
							
							// Counts are taken only from key types that report a valid license. A
							// type with no valid license leaves 0, so any enabled mailbox makes
							// its shortfall negative.
							if ((state & LicenseKeyCheckStateEnum.HasValidLicense) == LicenseKeyCheckStateEnum.HasValidLicense)
							{
								if (keyType == ExchangeLicenseKeyTypeEnum.SEMServer)
								{
									numberOfSpamUserLicenses = validLicenses;
								}
								else if (keyType == ExchangeLicenseKeyTypeEnum.VIRUSfighterServer)
								{
									numberOfVirusUserLicenses = validLicenses;
								}
							}
						}
					}

					// A negative value is the number of licenses missing. For example, 120
					// spam-enabled mailboxes with 100 spam licenses gives -20.
					missingSpamLicensesCount = numberOfSpamUserLicenses - numberOfNonSpamEnabledUsers;
					missingVirusLicensesCount =
						Configuration.AntivirusEngineAvailable
						? numberOfVirusUserLicenses - numberOfNonVirusEnabledUsers
						: 0;

					if (Configuration.AntivirusEngineAvailable)
					{
						SolutionEventPool.Current.FireEvent("FENVONIXUPDATESTARTTIMER");
					}
					
					// Any shortfall counts one more error toward the thresholds. A clean check
					// goes to the success branch instead.
					if (missingSpamLicensesCount < 0 || missingVirusLicensesCount < 0)
					{
						// The stored count is read and incremented here, and written back once at
						// the end of the branch whichever escalation level ran. Example: a stored
						// 19 becomes 20, which skips the warning level and strips flags.
						uint loginSystemErrorCount = this.GetLoginSystemErrorCount();
						loginSystemErrorCount++;

						// Warning level only: users keep their filtering, and only notices and log
						// entries are produced.
						if (loginSystemErrorCount < LOGIN_NUMBER_OF_VALID_LICENSES_ERROR_THRESHOLD)
						{
							if (missingSpamLicensesCount < 0)
							{
								string message = String.Format(
									ExchangeLicenseManagementTextSection.GetText(ExchangeLicenseManagementTextSection.TextIDLicenseKeyErrorSPAMEnabledMailboxes),
									numberOfNonSpamEnabledUsers,
									numberOfSpamUserLicenses);

								ExchangeEngine.Current.PluginHost.PluginMethodInvocation(
									NotificationManagerService<IExchangeUserDirectory, IExchangeUser>.MODULE_GUID,
									"AddImportantInformation",
									new object[] {
										Guid.Empty,
										message,
										DatabaseLogLevelEnum.Ciritical },
									false);
								if (ActivityLog.Enabled)
								{
	                        		ActivityLog.LogActivityEvent(
		                            	ActivityTypeEnum.Startup,
		                                ActivityStatusEnum.StatusDebug,
                                		message);
								}
								if (ExceptionLog.Enabled)
								{
									ExceptionLog.Publish(
										message,
										ExceptionLevelEnum.Fatal,
										false);
								}
							}
							
							if (missingVirusLicensesCount < 0)
							{
								string message = String.Format(
									ExchangeLicenseManagementTextSection.GetText(ExchangeLicenseManagementTextSection.TextIDLicenseKeyErrorVIRUSEnabledMailboxes),
									numberOfNonVirusEnabledUsers,
									numberOfVirusUserLicenses);

								ExchangeEngine.Current.PluginHost.PluginMethodInvocation(
									NotificationManagerService<IExchangeUserDirectory, IExchangeUser>.MODULE_GUID,
									"AddImportantInformation",
									new object[] {
										Guid.Empty,
										message,
										DatabaseLogLevelEnum.Ciritical },
									false);
								if (ActivityLog.Enabled)
								{
	                        		ActivityLog.LogActivityEvent(
		                            	ActivityTypeEnum.Startup,
		                                ActivityStatusEnum.StatusDebug,
                                		message);
								}
								if (ExceptionLog.Enabled)
								{
									ExceptionLog.Publish(
										message,
										ExceptionLevelEnum.Fatal,
										false);
								}
							}
						}
						else if (loginSystemErrorCount > LOGIN_NUMBER_OF_VALID_LICENSES_BLOCKAGE_THRESHOLD)
						{
							for (int index1 = 0,
							     count = licenseDataList.Count;
							     index1 != count;
							     index1++)
							{
								LicenseData licenseData = licenseDataList[index1];
								
								licenseData.IsDisabled = true;
							}

							string message = ExchangeLicenseManagementTextSection.GetText(ExchangeLicenseManagementTextSection.TextIDDisableService);
				
							ExchangeEngine.Current.PluginHost.PluginMethodInvocation(
								NotificationManagerService<IExchangeUserDirectory, IExchangeUser>.MODULE_GUID,
								"AddImportantInformation",
								new object[] {
									Guid.Empty,
									message,
									DatabaseLogLevelEnum.Ciritical },
								false);
							if (ActivityLog.Enabled)
							{
	                        	ActivityLog.LogActivityEvent(
	                            	ActivityTypeEnum.Startup,
	                                ActivityStatusEnum.StatusDebug,
                                	message);
							}
							if (ExceptionLog.Enabled)
							{
								ExceptionLog.Publish(
									message,
									ExceptionLevelEnum.Fatal);
							}
						}
						else
						{
                            // Collects only the changed clones, so SetUserList receives just the
                            // users whose flags were removed.
                            PluginUserList changedUserList = new PluginUserList();

							if (missingSpamLicensesCount < 0)
							{
								string message =
									String.Format(
										ExchangeLicenseManagementTextSection.GetText(ExchangeLicenseManagementTextSection.TextIDDisabledSPAMEnabledMailboxes),
										Math.Abs(missingSpamLicensesCount));
									
								ExchangeEngine.Current.PluginHost.PluginMethodInvocation(
									NotificationManagerService<IExchangeUserDirectory, IExchangeUser>.MODULE_GUID,
									"AddImportantInformation",
									new object[] {
										Guid.Empty,
										message,
										DatabaseLogLevelEnum.Ciritical },
									false);
								if (ActivityLog.Enabled)
								{
	                        		ActivityLog.LogActivityEvent(
		                            	ActivityTypeEnum.Startup,
		                                ActivityStatusEnum.StatusDebug,
                                		message);
								}
								if (ExceptionLog.Enabled)
								{
									ExceptionLog.Publish(
										message,
										ExceptionLevelEnum.Fatal);
								}
								
								// Walks the users in list order and stops once the shortfall
								// reaches 0. With -20, the first 20 spam-enabled users lose spam
								// filtering.
								for (int index1 = 0,
									count = users.Count;
									index1 != count && missingSpamLicensesCount != 0;
									index1++)
								{
									IExchangeUser currentUser = users[index1] as IExchangeUser;

									if ((currentUser.UserState & UserStateEnum.SpamEnabled) == UserStateEnum.SpamEnabled)
									{
										IExchangeUser userToAdd = currentUser.Clone() as IExchangeUser;
										
										// The flag was just checked to be set, so subtracting its
										// value clears exactly that bit.
										userToAdd.UserState = (UserStateEnum)(byte)(userToAdd.UserState - UserStateEnum.SpamEnabled);
										
										numberOfNonSpamEnabledUsers--;
										missingSpamLicensesCount++;
										changedUserList.Add(userToAdd);
									}
								}
							}
							
							if (missingVirusLicensesCount < 0)
							{
								string message =
									String.Format(
										ExchangeLicenseManagementTextSection.GetText(ExchangeLicenseManagementTextSection.TextIDDisabledVIRUSEnabledMailboxes),
										Math.Abs(missingVirusLicensesCount));
									
								ExchangeEngine.Current.PluginHost.PluginMethodInvocation(
									NotificationManagerService<IExchangeUserDirectory, IExchangeUser>.MODULE_GUID,
									"AddImportantInformation",
									new object[] {
										Guid.Empty,
										message,
										DatabaseLogLevelEnum.Ciritical },
									false);
								if (ActivityLog.Enabled)
								{
	                        		ActivityLog.LogActivityEvent(
		                            	ActivityTypeEnum.Startup,
		                                ActivityStatusEnum.StatusDebug,
                                		message);
								}
								if (ExceptionLog.Enabled)
								{
									ExceptionLog.Publish(
										message,
										ExceptionLevelEnum.Fatal);
								}
								
								for (int index1 = 0,
										count = users.Count;
									index1 != count && missingVirusLicensesCount != 0;
									index1++)
								{
									IExchangeUser currentUser = users[index1] as IExchangeUser;

									if ((currentUser.UserState & UserStateEnum.VirusEnabled) == UserStateEnum.VirusEnabled)
									{
										IExchangeUser userToUpdate = null;
										
										// A user who already lost spam filtering above is reused,
										// so both removals land on the same clone.
										foreach (IExchangeUser userInList in changedUserList)
										{
											if (userInList.UniqueID.Equals(currentUser.UniqueID))
											{
												userToUpdate = userInList;
												break;
											}
										}

                                        if (userToUpdate == null)
                                        {
                                            userToUpdate = currentUser.Clone() as IExchangeUser;
                                        }
										
										userToUpdate.UserState = (UserStateEnum)(byte)(userToUpdate.UserState - UserStateEnum.VirusEnabled);
										
										numberOfNonVirusEnabledUsers--;
										missingVirusLicensesCount++;
										
										changedUserList.Add(userToUpdate);
									}
								}
							}
							
							user.SetUserList(changedUserList);
							
							// When this pass has left no virus-enabled mailbox, the event
							// "FENVONIXUPDATESTOPTIMER" is fired.
							if (Configuration.AntivirusEngineAvailable && numberOfNonVirusEnabledUsers == 0)
							{
								SolutionEventPool.Current.FireEvent("FENVONIXUPDATESTOPTIMER");
							}
						}
						
						this.SetLoginSystemErrorCount(loginSystemErrorCount);
					}
                    else
                    {
                        // A clean check bumps the success counter. Once it passes 20, the error
                        // history is deleted, so a later shortfall starts escalation again from 1.
                        byte loginSystemSuccessCount = this.GetLoginSystemSuccessCount();
                        loginSystemSuccessCount++;
                        if (loginSystemSuccessCount > LOGIN_NUMBER_OF_VALID_LICENSES_SUCCESS_THRESHOLD)
                        {
                            this.DeleteLoginSystemErrorCount();
                        }
                        this.SetLoginSystemSuccessCount(loginSystemSuccessCount);

                        // When no virus licenses count or no antivirus engine is available,
                        // "FENVONIXUPDATESTOPTIMER" is fired.
                        if (!Configuration.AntivirusEngineAvailable || numberOfVirusUserLicenses == 0)
                        {
                            SolutionEventPool.Current.FireEvent("FENVONIXUPDATESTOPTIMER");
                        }
                    }
				}
				else
				{
					// An empty license list fires only the stop event and does not change the
					// error or success counters.
					SolutionEventPool.Current.FireEvent("FENVONIXUPDATESTOPTIMER");
				}
			}
			catch (Exception ex)
			{
				ExceptionLog.Publish(
					ex,
					ExceptionLevelEnum.Fatal);
			}
		}

		/// <summary>
		/// Returns 0 when the value is absent or cannot be decrypted or parsed, so a damaged value
		/// restarts escalation from the beginning.
		/// </summary>
		protected override uint GetLoginSystemErrorCount()
		{
			uint errorCount = 0;

			string encryptedErrorCount = ExchangeDataManager.Current.GetConfigurationValue("LoginSystem", DATABASE_LOGINSYSTEM_ERRORCOUNT_ROW_NAME) as string;
			if (encryptedErrorCount != null)
			{
				try
				{
					errorCount = Convert.ToUInt32(Cryptography.PublicKeyDecryptString(encryptedErrorCount));
				}
				catch
				{
					// Invalid value
				}
			}

			return errorCount;
		}

		/// <summary>
		/// The count is stored as its decimal text, encrypted.
		/// </summary>
		protected override void SetLoginSystemErrorCount(
			uint errorCount)
		{
            ExchangeDataManager.Current.SetConfigurationValue(
				"LoginSystem",
				DATABASE_LOGINSYSTEM_ERRORCOUNT_ROW_NAME, 
				Cryptography.PublicKeyEncryptString(Convert.ToString(errorCount)));
		}

        /// <summary>
        /// Removes the error counter entirely. GetLoginSystemErrorCount then reads 0.
        /// </summary>
        protected override void DeleteLoginSystemErrorCount()
        {
            ExchangeDataManager.Current.DeleteConfigurationValue(
                "LoginSystem",
                DATABASE_LOGINSYSTEM_ERRORCOUNT_ROW_NAME); 
        }

        protected override void SetLoginSystemSuccessCount(
            byte successCount)
        {
            ExchangeDataManager.Current.SetConfigurationValue(
                "LoginSystem",
                "SuccessCount",
                Cryptography.PublicKeyEncryptString(Convert.ToString(successCount)));
        }

        /// <summary>
        /// Returns 0 when the value is absent, cannot be decrypted, or is not a number from 0 to
        /// 255.
        /// </summary>
        protected override byte GetLoginSystemSuccessCount()
        {
            byte successCount = 0;

            string encryptedSuccessCount = ExchangeDataManager.Current.GetConfigurationValue("LoginSystem", "SuccessCount") as string;
            if (encryptedSuccessCount != null)
            {
                try
                {
                    successCount = Convert.ToByte(Cryptography.PublicKeyDecryptString(encryptedSuccessCount));
                }
                catch
                {
                    // Invalid value
                }
            }

            return successCount;
        }

		/// <summary>
		/// Adding a product key clears the error counter, so the next shortfall is treated as the
		/// first.
		/// </summary>
		protected override void OnProductKeyAdded()
		{
            ExchangeDataManager.Current.DeleteConfigurationValue(
                "LoginSystem",
                DATABASE_LOGINSYSTEM_ERRORCOUNT_ROW_NAME); 
		}
	
		/// <summary>
		/// Keeps the base-generated URL but replaces the base body with just the language and
		/// schema fields.
		/// </summary>
		protected override void GenerateUseProductKeyInformation(
			string productCode,
			string productKey,
			int languageLCID,
			out string url,
			out string body,
            Guid usergroupID)
		{
			base.GenerateUseProductKeyInformation(
				productCode,
				productKey,
				languageLCID,
				out url,
				out body,
                usergroupID);

			body =
				GenerateUseProductKeyBody(
					languageLCID);
		}
		
		/// <summary>
		/// Int32.MinValue means no language was given, and the default usergroup's language is used
		/// instead.
		/// </summary>
		private static string GenerateUseProductKeyBody(
			int languageLCID)
		{
			return
				String.Format(
					"Login_Lang={0}" +
					"&Login_Schema={1}",
					Functions.UrlEncode(
						TextResource.ISO639_1_LanguageCode(
							languageLCID != Int32.MinValue
							? languageLCID
							: ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.GetUsergroup(PluginUsergroupConstants.DEFAULT_USERGROUPID).DefaultLanguageID)),
					LOGIN_SCHEMA);
		}
		
		/// <summary>
		/// Unknown codes map to TRIAL alone, with no product flag.
		/// </summary>
		protected override LicenseKeyTypeEnum ConvertProductCodeToLicenseKeyType(
			string productCode)
		{
			switch (productCode)
			{
				case "SFEXSRV":
					return ExchangeLicenseKeyTypeEnum.SEMServer;
				case "VFEXSRV":
					return ExchangeLicenseKeyTypeEnum.VIRUSfighterServer;
			}
			
			return LicenseKeyTypeEnum.TRIAL;
		}
		
		/// <summary>
		/// Tests flags, not equality, so combined values such as TRIAL plus a product still
		/// resolve. SEMServer is tested first, so a value carrying both product flags gives
		/// "SFEXSRV". A value with neither gives an empty string.
		/// </summary>
		protected override string ConvertLicenseKeyTypeToProductCode(
			LicenseKeyTypeEnum type)
		{
			if ((type & ExchangeLicenseKeyTypeEnum.SEMServer) == ExchangeLicenseKeyTypeEnum.SEMServer)
			{
				return "SFEXSRV";
			}
			if ((type & ExchangeLicenseKeyTypeEnum.VIRUSfighterServer) == ExchangeLicenseKeyTypeEnum.VIRUSfighterServer)
			{
				return "VFEXSRV";
			}
			
			return String.Empty;
		}

        /// <summary>
        /// Every usergroup is reported as present, and the usergroup hooks below do nothing.
        /// </summary>
        public override bool UsergroupInList(Guid usergroupID)
        {
			return true;
        }

        public override void AddNewUsergroup(Guid usergroupID)
        {
            // Not used
        }

        public override void LoginNewUsergroup(Guid usergroupID, Guid mailboxID)
        {
            // Not used
        }

        public override void RemoveUsergroup(Guid usergroupID)
        {
            // Not used
        }

        public override void SendDeletedByUserEmail(Guid usergroupID, Guid mailboxID)
        {
            // Not used
        }

		/// <summary>
		/// Extends the base uninstall URL with the numbered product list, the default language and
		/// a fixed Login_Product of "SFEXSRV". It then clears the stored machine IDs and the last
		/// login user in Configuration. The encrypted ExchangeDataManager values are left as they
		/// are.
		/// </summary>
		public override void GenerateUninstallFlagInformation(
			out string url)
		{
			base.GenerateUninstallFlagInformation(out url);
			
			int index = 0;
			
            foreach (string productCode in GetLoginProductCodes())
			{
				if (productCode == "SFEXSRV")
				{
					url +=
						String.Format(
                            "&Login_Product({0})={1}",
							++index,
							productCode);
				}
				else if (productCode == "VFEXSRV")
				{
					url +=
						String.Format(
                            "&Login_Product({0})={1}",
							++index,
							productCode);
				}
			}
			
			// This names Login_Product without an index, in addition to the numbered entries
			// appended above.
			url +=
				String.Format(
					"&Login_Lang={0}" +
					"&Login_Product={1}",
					TextResource.ISO639_1_LanguageCode(Configuration.DefaultLanguageID),
					"SFEXSRV");
		
			// Clearing happens after the URL is complete, so the calls above cannot be affected by
			// it.
			foreach (string productCode in GetLoginProductCodes())
			{
				Configuration.SetLastMachineID(productCode, null);
			}
			
			Configuration.LastLoginUserID = null;
		}

        /// <summary>
        /// Localised texts for the license notices. TEXT holds the English fallbacks, indexed by
        /// the TextID constants.
        /// </summary>
        private sealed class ExchangeLicenseManagementTextSection : IExchangeTextSection
        {
            // The text section
            private const string TEXT_SECTION = "ExchangeLicenseManagement";
            /// The textid's
            internal const int TextIDLicenseKeyError = 0x00;
            internal const int TextIDLicenseKeyErrorSPAMEnabledMailboxes = 0x01;
            internal const int TextIDLicenseKeyErrorVIRUSEnabledMailboxes = 0x02;
            internal const int TextIDDisabledSPAMEnabledMailboxes = 0x03;
            internal const int TextIDDisabledVIRUSEnabledMailboxes = 0x04;
            internal const int TextIDDisableService = 0x05;
            
			// The english texts
			private static readonly string[] TEXT = {
				"License key error",
				"The |SOLUTION NAME| has |NUMBER| spam enabled mailboxes, but only |NUMBER| spam mailbox licenses",
				"The |SOLUTION NAME| has |NUMBER| antivirus enabled mailboxes, but only |NUMBER| antivirus mailbox licenses",
				"Due to missing licenses |SOLUTION NAME| has disabled spam filtering on |NUMBER| mailboxes",
				"Due to missing licenses |SOLUTION NAME| has disabled antivirus filtering on |NUMBER| mailboxes",
				"Due to continual missing licenses |SOLUTION NAME| has blocked all filtering services"
			};
			
			// Gets the text
	        internal static string GetText(int textID)
	        {
	            // Uses the language of the global usergroup, not the default usergroup used by the
	            // login body.
	            int languageID = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.GetUsergroup(PluginUsergroupConstants.GLOBAL_USERGROUPID).DefaultLanguageID;
	            
	            // TEXT[textID] is indexed before the lookup, so an ID outside 0 to 5 throws.
	            string text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
	            
	            if (textID == TextIDLicenseKeyErrorSPAMEnabledMailboxes ||
	            	textID == TextIDLicenseKeyErrorVIRUSEnabledMailboxes)
	            {
                    // Puts the product name into {0} and rewrites the count placeholders one index
                    // lower for the caller's own String.Format. For example, "The {0} has {1} ...
                    // {2}" becomes "The <name> has {0} ... {1}". A text without braces passes
                    // through unchanged.
                    text = String.Format(text, WhitelabelConfiguration.ProductName, "{0}", "{1}");
                }
	            else if (textID == TextIDDisabledSPAMEnabledMailboxes ||
	            		 textID == TextIDDisabledVIRUSEnabledMailboxes)
	            {
                    // The same shift with a single count: a text's {1} becomes {0}, and the caller
                    // fills it with the number of mailboxes changed.
                    text = String.Format(text, WhitelabelConfiguration.ProductName, "{0}");
	            }
	            else if (textID == TextIDDisableService)
	            {
	            	text = String.Format(text, WhitelabelConfiguration.ProductName);
	            }

	            return text;
	        }

        }
    }
}
