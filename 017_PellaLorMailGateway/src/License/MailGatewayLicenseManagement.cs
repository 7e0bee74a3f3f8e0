/*
 * Handles licensing for the mail gateway on top of the enterprise license base class. It stores
 * login-system state (error count, success count, last machine ID and last user ID) as encrypted
 * configuration values, and it parses the login system's XML profile into product keys, falling
 * back to a trial key when no key is present. It also checks the keys against how many users have
 * filtering or antivirus enabled, escalating from notices, to taking those features away from
 * users, to disabling every license. Finally it builds the URL-encoded form bodies sent to the
 * login system. GetLicenseData lazily calls Login under the base class's sync object.
 */
using System;
using System.Collections.Generic;

using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.License;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Platform;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Security;
using PellaLor.Common.Threading;
using PellaLor.Common.UserDirectory;

using PellaLor.Enterprise;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.License;
using PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager;
using PellaLor.Enterprise.UserDirectory;

using PellaLor.MailGateway.Data;
using PellaLor.MailGateway.Resources.Text;
using PellaLor.MailGateway.UserDirectory;

namespace PellaLor.MailGateway.License
{
	internal class MailGatewayLicenseManagement : EnterpriseLicenseManagement
	{
		/// <summary>
		/// Sent as the Login_Schema field in both login and use-product-key request bodies.
		/// </summary>
		protected const byte LOGIN_SCHEMA = 1;

		/// <summary>
		/// ValidateProductKeys compares the incremented error count with these: below 20 only
		/// notices are raised, above 40 every license is disabled, and from 20 to 40 inclusive
		/// users lose the over-quota feature.
		/// </summary>
		protected const uint LOGIN_NUMBER_OF_VALID_LICENSES_ERROR_THRESHOLD = 20;
		protected const uint LOGIN_NUMBER_OF_VALID_LICENSES_BLOCKAGE_THRESHOLD = 40;
		/// <summary>
		/// Once the incremented success count exceeds this, the stored error count is deleted, so
		/// escalation starts again from zero.
		/// </summary>
		protected const byte LOGIN_NUMBER_OF_VALID_LICENSES_SUCCESS_THRESHOLD = 20;

		/// <summary>
		/// Row name, within the "LoginSystem" section, of the encrypted error count.
		/// OnProductKeyAdded and DeleteLoginSystemErrorCount both remove this row.
		/// </summary>
		protected const string DATABASE_LOGINSYSTEM_ERRORCOUNT_ROW_NAME = "EC";

		internal MailGatewayLicenseManagement()
		{
		}

		protected override void SaveLicenseDataList(string name)
		{
			// Persists the current list under the "License" section with the caller's name,
			// wrapped in ClusterAwareData together with this manager.
			MailGatewayDataManager.Current.SetConfigurationValue<LicenseDataList>("License", name, new ClusterAwareData<LicenseDataList>(_licenseDataList, this));
		}

		protected override void DisableAllUsers()
		{
			IMailGatewayUserDirectory<IMailGatewayUser> userDirectoryProvider = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>>(true).Current;
			MailGatewayEngine.Current.PluginHost.PluginMethodInvocation(
				NotificationManagerService<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>.MODULE_GUID,
				"AddImportantInformation",
				Guid.Empty,
				"All users has been disabled due to license violation",
				DatabaseLogLevelEnum.Error,
				false);

			// The same text goes to the notification manager, the activity log and the exception
			// log. Each log is written only when it is enabled.
			if (ActivityLog.Enabled) { ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Failed, "All users has been disabled due to license violation"); }
			if (ExceptionLog.Enabled) { ExceptionLog.Publish("All users has been disabled due to license violation", ExceptionLevelEnum.Warning, false); }

			PluginUserList list = userDirectoryProvider.GetUserList();
			for (int i = 0, count = list.Count; i != count; i++)
			{
				IMailGatewayUser user = list[i] as IMailGatewayUser;
				// The user list is read, each entry is assigned its state through a byte cast, and
				// the whole list is handed back to the directory provider.
				user.UserState = (UserStateEnum)(byte)user.UserState;
			}
			userDirectoryProvider.SetUserList(list);
		}

		public override LicenseDataList GetLicenseData()
		{
			LicenseDataList temp;
			// The reader lock covers both the null check and the read, so the lazy Login call and
			// the returned reference see the same field.
			using (ReaderWriterLockManager manager = new ReaderWriterLockManager(base.SyncObject, ReaderWriterLockTypeEnum.MonitorReader))
			{
				if (_licenseDataList == null)
				{
					Login();
				}
				temp = _licenseDataList;
			}
			return temp;
		}

		public override LicenseDataList GetLicenseData(Guid usergroupID)
		{
			// Per-usergroup license data is not kept in this gateway, so this overload always
			// returns null.
			return null;
		}

		protected override LicenseDataList CreateEmptyLicenseData()
		{
			// Supplies the gateway-specific list type whenever the base class needs an empty
			// license container.
			return new MailGatewayLicenseDataList();
		}

		protected override uint GetLoginSystemErrorCount()
		{
			byte temp = 0;
			// The stored text is decrypted and converted to a byte. A missing row, failed
			// decryption, or a number outside 0 to 255 all fall into the empty catch and yield 0.
			string storedValue = MailGatewayDataManager.Current.GetConfigurationValue("LoginSystem", DATABASE_LOGINSYSTEM_ERRORCOUNT_ROW_NAME) as string;
			if (storedValue != null)
			{
				try
				{
					temp = Convert.ToByte(Cryptography.PublicKeyDecryptString(storedValue));
				}
				catch
				{ }
			}
			return temp;
		}

		protected override void SetLoginSystemErrorCount(uint errorCount)
		{
			// The count is stored as its decimal string, encrypted, so GetLoginSystemErrorCount
			// can read it back with Convert.ToByte.
			MailGatewayDataManager.Current.SetConfigurationValue("LoginSystem", DATABASE_LOGINSYSTEM_ERRORCOUNT_ROW_NAME, Cryptography.PublicKeyEncryptString(Convert.ToString(errorCount)));
		}

		protected override void DeleteLoginSystemErrorCount()
		{
			MailGatewayDataManager.Current.DeleteConfigurationValue("LoginSystem", DATABASE_LOGINSYSTEM_ERRORCOUNT_ROW_NAME);
		}

		protected override void SetLoginSystemSuccessCount(byte successCount)
		{
			// Kept in the same "LoginSystem" section as the error count, under the "SuccessCount"
			// row, encrypted in the same way.
			MailGatewayDataManager.Current.SetConfigurationValue("LoginSystem", "SuccessCount", Cryptography.PublicKeyEncryptString(Convert.ToString(successCount)));
		}

		protected override byte GetLoginSystemSuccessCount()
		{
			byte temp = 0;
			// Read the same way as the error count: absent or unreadable values give 0.
			string storedValue = MailGatewayDataManager.Current.GetConfigurationValue("LoginSystem", "SuccessCount") as string;
			if (storedValue != null)
			{
				try
				{
					temp = Convert.ToByte(Cryptography.PublicKeyDecryptString(storedValue));
				}
				catch
				{ }
			}
			return temp;
		}

		protected override string[] GetLoginProductCodes()
		{
			// The order sets the Login_Product numbering in GenerateBody, so SFSMTP is product 1
			// and VFSMTP is product 2.
			return new string[] { "SFSMTP", "VFSMTP" };
		}

		protected override string GetLastMachineID(string productCode, bool forUninstall)
		{
			string temp = null;
			// Lookup order is the decrypted configuration value, then the local Configuration copy
			// (only when forUninstall is true), then the base implementation. Each later source is
			// used only if the earlier one gave null or an empty string.
			string storedValue = MailGatewayDataManager.Current.GetConfigurationValue("LoginSystem", "LastMachineID") as string;
			if (storedValue != null)
			{
				try
				{
					temp = PellaLor.Common.Security.Cryptography.PublicKeyDecryptString(storedValue);
				}
				catch (Exception)
				{
				}
			}
			if (string.IsNullOrEmpty(temp))
			{
				if (forUninstall)
				{
					temp = Configuration.GetLastMachineID(productCode);
				}
			}
			if (string.IsNullOrEmpty(temp))
			{
				temp = base.GetLastMachineID(productCode, forUninstall);
			}
			return temp;
		}

		protected override void SetLastMachineID(string productCode, string lastMachineID)
		{
			// Empty IDs are ignored so an existing stored machine ID is never overwritten with
			// nothing. A non-empty ID is written both encrypted to the data manager and to
			// Configuration.
			if (!string.IsNullOrEmpty(lastMachineID))
			{
				MailGatewayDataManager.Current.SetConfigurationValue("LoginSystem", "LastMachineID", PellaLor.Common.Security.Cryptography.PublicKeyEncryptString(lastMachineID));
				Configuration.SetLastMachineID(productCode, lastMachineID);
			}
		}

		protected override void SetLastLoginUserID(string userID)
		{
			if (!string.IsNullOrEmpty(userID))
			{
				// The ID is kept in two places so that GetLastLoginUserID can fall back to
				// Configuration.LastLoginUserID for uninstall.
				MailGatewayDataManager.Current.SetConfigurationValue("LoginSystem", "UID", Cryptography.PublicKeyEncryptString(userID));
				Configuration.LastLoginUserID = userID;
			}
		}

		protected override string GetLastLoginUserID(bool forUninstall)
		{
			string temp = string.Empty;
			try
			{
				// A non-empty stored value is returned decrypted right away. Otherwise, and only
				// when forUninstall is true, the Configuration copy replaces the result.
				temp = MailGatewayDataManager.Current.GetConfigurationValue("LoginSystem", "UID") as string;
				if (!string.IsNullOrEmpty(temp))
				{
					return Cryptography.PublicKeyDecryptString(temp);
				}
			}
			catch (Exception)
			{
			}
			if (forUninstall)
			{
				temp = Configuration.LastLoginUserID;
			}
			return temp;
		}

		protected override bool ParseGetProfileResult(string productCode, System.Xml.XmlDocument xmlDoc, out List<LicenseData.ProductKeyData> productKeyList)
		{
			productKeyList = new List<LicenseData.ProductKeyData>();
			System.Xml.XmlNode temp;
			Dictionary<string, DateTime> dates = new Dictionary<string, DateTime>();
			// The product's Created date anchors the trial period. Without it, DateTime.MinValue
			// is recorded and the trial start becomes that value.
			if ((temp = xmlDoc.SelectSingleNode("/LoginSystem/" + productCode + "/Product/Created")) != null)
			{
				dates.Add(productCode, Conversion.ConvertFromISODate(temp.InnerText, true));
			}
			else
			{
				dates.Add(productCode, DateTime.MinValue);
			}
			foreach (System.Xml.XmlNode node in xmlDoc.SelectNodes("/LoginSystem/" + productCode + "/Subscription/ProductKeys/ProductKey"))
			{
				string key = null;
				string keyClass = null;
				DateTime validFrom = DateTime.MinValue;
				DateTime validTo = DateTime.MinValue;
				if ((temp = node.SelectSingleNode("Key")) != null)
				{
					key = temp.InnerText;
				}
				if ((temp = node.SelectSingleNode("KeyClass")) != null)
				{
					keyClass = temp.InnerText;
				}
				if ((temp = node.SelectSingleNode("ValidFrom")) != null)
				{
					validFrom = Conversion.ConvertFromISODate(temp.InnerText, true);
				}
				if ((temp = node.SelectSingleNode("ValidTo")) != null)
				{
					validTo = Conversion.ConvertFromISODate(temp.InnerText, true);
				}
				// A key is kept only when Key, KeyClass, ValidFrom and ValidTo are all present.
				// Entries missing any of these are skipped silently.
				if (key != null && keyClass != null && validFrom != DateTime.MinValue && validTo != DateTime.MinValue)
				{
					// The quota is the numeric tail of KeyClass after the product code; for
					// example, product "SFSMTP" with KeyClass "SFSMTP50" gives quota 50. A
					// KeyClass that does not start with the code followed by digits throws out of
					// this method.
					uint quota = Convert.ToUInt32(keyClass.Substring(productCode.Length));
					productKeyList.Add(new LicenseData.ProductKeyData(ConvertProductCodeToLicenseKeyType(productCode), key, quota, validFrom, validTo));
				}
			}

			if (productKeyList.Count == 0)
			{
				// With no usable keys, a trial key is created. It runs from Created to Created
				// plus 30 days, unless Subscription/ValidToUTC gives an explicit end. For example,
				// Created 1 March without ValidToUTC ends on 31 March.
				DateTime validTo = dates[productCode].AddDays(30);
				if ((temp = xmlDoc.SelectSingleNode("/LoginSystem/" + productCode + "/Subscription/ValidToUTC")) != null)
				{
					validTo = Conversion.ConvertFromISODate(temp.InnerText, true);
				}
				// The trial type ORs the TRIAL flag with the product's key type, so
				// ConvertLicenseKeyTypeToProductCode can still map it back to its product code.
				// The quota is fixed at 100000.
				LicenseData.ProductKeyData key = new LicenseData.ProductKeyData((LicenseKeyTypeEnum)(LicenseKeyTypeEnum.TRIAL | (byte)ConvertProductCodeToLicenseKeyType(productCode)), "11111111-1111-1111-111111111", 100000u, dates[productCode], validTo);
				productKeyList.Add(key);
			}

			return true;
		}

		protected override void OnProductKeyAdded()
		{
			// A newly added key clears the stored error count, so enforcement of the new quota
			// starts again from the lowest stage.
			MailGatewayDataManager.Current.DeleteConfigurationValue("LoginSystem", DATABASE_LOGINSYSTEM_ERRORCOUNT_ROW_NAME);
		}

		protected override void ValidateProductKeys(LicenseDataList licenseDataList)
		{
			try
			{
				if (licenseDataList.Count == 0)
				{
					// With no licenses at all, the antivirus update timer is stopped and no user
					// counting or escalation takes place.
					SolutionEventPool.Current.FireEvent("FENVONIXUPDATESTOPTIMER");
				}
				else
				{
					IMailGatewayUserDirectory<IMailGatewayUser> userDirectoryProvider = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>>(true).Current;
					long allowedSmtpUsers = 0;
					long allowedAntivirusUsers = 0;
					long actualSmtpUsers = 0;
					long actualAntivirusUsers = 0;

					// Users are counted by flag, and one user can count toward both filtering and
					// antivirus.
					PluginUserList list = userDirectoryProvider.AllUsers;
					for (int i = 0, count = list.Count; i != count; i++)
					{
						IPluginUser user = list[i];
						if ((user.UserState & UserStateEnum.Filtering) == UserStateEnum.Filtering)
						{
							actualSmtpUsers++;
						}
						if ((user.UserState & UserStateEnum.Antivirus) == UserStateEnum.Antivirus)
						{
							actualAntivirusUsers++;
						}
					}

					long differenceSmtpUsers = 0;
					long differenceAntivirusUsers = 0;

					List<LicenseKeyTypeEnum> types = new List<LicenseKeyTypeEnum>(2);
					types.Add(MailGatewayLicenseKeyTypeEnum.SMTPGatewayServer);
					// The antivirus quota is looked up only when an antivirus engine is available.
					// Otherwise allowedAntivirusUsers stays 0 and its difference is forced to 0
					// below.
					if (Configuration.AntivirusEngineAvailable)
					{
						types.Add(MailGatewayLicenseKeyTypeEnum.VIRUSfighterServer);
					}
					foreach (MailGatewayLicenseKeyTypeEnum type in types)
					{
						LicenseKeyCheckStateEnum state;
						uint quota;
						licenseDataList.HasValidLicense(type, out state, out quota);
						// A quota is taken only when the state carries the ValidLicense flag. A
						// type without a valid license leaves its allowance at 0, so any enabled
						// user makes the difference negative.
						if ((state & LicenseKeyCheckStateEnum.ValidLicense) == LicenseKeyCheckStateEnum.ValidLicense)
						{
							if (type == MailGatewayLicenseKeyTypeEnum.SMTPGatewayServer)
							{
								allowedSmtpUsers = quota;
							}
							else if (type == MailGatewayLicenseKeyTypeEnum.VIRUSfighterServer)
							{
								allowedAntivirusUsers = quota;
							}
						}
					}
					// Negative means more users are enabled than licensed. For example, quota 50
					// with 53 filtering users gives -3.
					differenceSmtpUsers = allowedSmtpUsers - actualSmtpUsers;
					differenceAntivirusUsers = Configuration.AntivirusEngineAvailable ? allowedAntivirusUsers - actualAntivirusUsers : 0;

					if (Configuration.AntivirusEngineAvailable)
					{
						SolutionEventPool.Current.FireEvent("FENVONIXUPDATESTARTTIMER");
					}

					if (differenceSmtpUsers < 0 || differenceAntivirusUsers < 0)
					{
						// Each failed validation raises the persisted error count by one before
						// choosing a stage. For example, a stored 19 becomes 20, which falls into
						// the middle stage where users are changed. The new count is saved after
						// whichever stage runs.
						uint loginSystemErrorCount = GetLoginSystemErrorCount();
						loginSystemErrorCount++;
						if (loginSystemErrorCount < LOGIN_NUMBER_OF_VALID_LICENSES_ERROR_THRESHOLD)
						{
							if (differenceSmtpUsers < 0)
							{
								string message = string.Format(MailGatewayLicenseManagementTextSection.GetText(1), actualSmtpUsers, allowedSmtpUsers);
								MailGatewayEngine.Current.PluginHost.PluginMethodInvocation(
									NotificationManagerService<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>.MODULE_GUID,
									"AddImportantInformation",
									Guid.Empty,
									message,
									DatabaseLogLevelEnum.Error,
									false);

								if (ActivityLog.Enabled) { ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Alert, message); }
								if (ExceptionLog.Enabled) { ExceptionLog.Publish(message, ExceptionLevelEnum.Warning, false); }
							}
							if (differenceAntivirusUsers < 0)
							{
								string message = string.Format(MailGatewayLicenseManagementTextSection.GetText(2), actualAntivirusUsers, allowedAntivirusUsers);
								MailGatewayEngine.Current.PluginHost.PluginMethodInvocation(
									NotificationManagerService<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>.MODULE_GUID,
									"AddImportantInformation",
									Guid.Empty,
									message,
									DatabaseLogLevelEnum.Error,
									false);

								if (ActivityLog.Enabled) { ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Alert, message); }
								if (ExceptionLog.Enabled) { ExceptionLog.Publish(message, ExceptionLevelEnum.Warning, false); }
							}
						}
						else if (loginSystemErrorCount > LOGIN_NUMBER_OF_VALID_LICENSES_BLOCKAGE_THRESHOLD)
						{
							// The top stage marks every license in the list as disabled instead of
							// changing users.
							foreach (LicenseData license in licenseDataList)
							{
								license.IsDisabled = true;
							}
							string message = MailGatewayLicenseManagementTextSection.GetText(5);
							MailGatewayEngine.Current.PluginHost.PluginMethodInvocation(
								NotificationManagerService<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>.MODULE_GUID,
								"AddImportantInformation",
								Guid.Empty,
								message,
								DatabaseLogLevelEnum.Error,
								false);

							if (ActivityLog.Enabled) { ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Alert, message); }
							if (ExceptionLog.Enabled) { ExceptionLog.Publish(message, ExceptionLevelEnum.Warning); }
						}
						else
						{
							// Only changed clones are collected here, and they are passed to
							// SetUserList together after both features are handled.
							PluginUserList updatedUserList = new PluginUserList();
							if (differenceSmtpUsers < 0)
							{
								string message = string.Format(MailGatewayLicenseManagementTextSection.GetText(3), Math.Abs(differenceSmtpUsers));
								MailGatewayEngine.Current.PluginHost.PluginMethodInvocation(
									NotificationManagerService<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>.MODULE_GUID,
									"AddImportantInformation",
									Guid.Empty,
									message,
									DatabaseLogLevelEnum.Error,
									false);

								if (ActivityLog.Enabled) { ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Alert, message); }
								if (ExceptionLog.Enabled) { ExceptionLog.Publish(message, ExceptionLevelEnum.Warning); }

								// The loop walks the directory order and stops once the difference
								// reaches zero. With a difference of -3, the first three users
								// with Filtering lose it.
								for (int i = 0, count = list.Count; i != count && differenceSmtpUsers != 0; i++)
								{
									IMailGatewayUser user = list[i] as IMailGatewayUser;
									if ((user.UserState & UserStateEnum.Filtering) == UserStateEnum.Filtering)
									{
										IMailGatewayUser updatedUser = user.Clone() as IMailGatewayUser;
										// Subtracting the flag's byte value removes exactly that
										// bit, which is valid only because the check above
										// confirmed the bit is set.
										updatedUser.UserState = (UserStateEnum)((byte)updatedUser.UserState - (byte)UserStateEnum.Filtering);
										actualSmtpUsers--;
										differenceSmtpUsers++;
										updatedUserList.Add(updatedUser);
									}
								}
							}
							if (differenceAntivirusUsers < 0)
							{
								string message = string.Format(MailGatewayLicenseManagementTextSection.GetText(4), Math.Abs(differenceAntivirusUsers));
								MailGatewayEngine.Current.PluginHost.PluginMethodInvocation(
									NotificationManagerService<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>.MODULE_GUID,
									"AddImportantInformation",
									Guid.Empty,
									message,
									DatabaseLogLevelEnum.Error,
									false);

								if (ActivityLog.Enabled) { ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Alert, message); }
								if (ExceptionLog.Enabled) { ExceptionLog.Publish(message, ExceptionLevelEnum.Warning); }

								for (int i = 0, count = list.Count; i != count && differenceAntivirusUsers != 0; i++)
								{
									IMailGatewayUser user = list[i] as IMailGatewayUser;
									if ((user.UserState & UserStateEnum.Antivirus) == UserStateEnum.Antivirus)
									{
										IMailGatewayUser updatedUser = user.Clone() as IMailGatewayUser;
										// Same reduction as for filtering, applied to the
										// Antivirus flag, until the antivirus difference reaches
										// zero.
										updatedUser.UserState = (UserStateEnum)((byte)updatedUser.UserState - (byte)UserStateEnum.Antivirus);
										actualAntivirusUsers--;
										differenceAntivirusUsers++;
										updatedUserList.Add(updatedUser);
									}
								}
							}
							userDirectoryProvider.SetUserList(updatedUserList);
							// If stripping leaves no antivirus users, the antivirus update timer
							// is stopped.
							if (Configuration.AntivirusEngineAvailable && actualAntivirusUsers == 0)
							{
								SolutionEventPool.Current.FireEvent("FENVONIXUPDATESTOPTIMER");
							}
							FireOnLoginLicenseValidationError();
						}
						SetLoginSystemErrorCount(loginSystemErrorCount);
					}
					else
					{
						// A passing check increments the persisted success count. The error count
						// is deleted only after more than 20 successes.
						byte loginSystemSuccessCount = GetLoginSystemSuccessCount();
						loginSystemSuccessCount++;
						if (loginSystemSuccessCount > LOGIN_NUMBER_OF_VALID_LICENSES_SUCCESS_THRESHOLD)
						{
							DeleteLoginSystemErrorCount();
						}
						SetLoginSystemSuccessCount(loginSystemSuccessCount);
						// The update timer, started above when an engine exists, is stopped again
						// when no engine is available or no antivirus users are licensed.
						if (!Configuration.AntivirusEngineAvailable || allowedAntivirusUsers == 0)
						{
							SolutionEventPool.Current.FireEvent("FENVONIXUPDATESTOPTIMER");
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception is logged as a warning and the method returns. If the exception
				// comes before the final SetLoginSystemErrorCount or SetLoginSystemSuccessCount,
				// that count is not updated.
				ExceptionLog.Publish(ex, ExceptionLevelEnum.Warning);
			}
		}

		protected override LicenseKeyTypeEnum ConvertProductCodeToLicenseKeyType(string productCode)
		{
			switch (productCode)
			{
				case "SFSMTP": return MailGatewayLicenseKeyTypeEnum.SMTPGatewayServer;
				case "VFSMTP": return MailGatewayLicenseKeyTypeEnum.VIRUSfighterServer;
				// Codes other than the two products map to plain TRIAL.
				default: return LicenseKeyTypeEnum.TRIAL;
			}
		}

		protected override string ConvertLicenseKeyTypeToProductCode(LicenseKeyTypeEnum type)
		{
			// Flags are tested with SMTP first, so a type carrying both product bits, or TRIAL
			// plus a product bit, maps by its product bits. A type with neither bit gives an empty
			// string.
			if ((type & MailGatewayLicenseKeyTypeEnum.SMTPGatewayServer) == MailGatewayLicenseKeyTypeEnum.SMTPGatewayServer)
			{
				return "SFSMTP";
			}
			else if ((type & MailGatewayLicenseKeyTypeEnum.VIRUSfighterServer) == MailGatewayLicenseKeyTypeEnum.VIRUSfighterServer)
			{
				return "VFSMTP";
			}
			else
			{
				return string.Empty;
			}
		}

		public override void AddNewUsergroup(Guid usergroupID)
		{ }

		public override void LoginNewUsergroup(Guid usergroupID, Guid mailboxID)
		{ }

		public override void SendDeletedByUserEmail(Guid usergroupID, Guid mailboxID)
		{ }

		public override void RemoveUsergroup(Guid usergroupID)
		{ }

		/// <summary>
		/// With per-usergroup licensing unused here, every usergroup is reported as present, and
		/// the add, login, mail and remove hooks above do nothing.
		/// </summary>
		public override bool UsergroupInList(Guid usergroupID)
		{
			return true;
		}

		protected override void GenerateLoginInformation(Guid usergroupID, out string url, out string body)
		{
			// The base class supplies the URL and an initial body. A null body is normalized to
			// empty before the gateway fields are built around it.
			base.GenerateLoginInformation(usergroupID, out url, out body);
			if (string.IsNullOrEmpty(body))
			{
				body = string.Empty;
			}

			body = GenerateBody(usergroupID, body);
		}

		protected virtual string GenerateBody(Guid usergroupID, string body)
		{
			int loginProduct = 0;

			foreach (string productCode in GetLoginProductCodes())
			{
				switch (productCode)
				{
					case "SFSMTP":
						{
							// Each product appends a numbered Login_Product field. With both codes
							// the result is "&Login_Product(1)=SFSMTP" followed by
							// "&Login_Product(2)=VFSMTP" and the antivirus fields.
							body += string.Format(
								"&Login_Product({0})={1}",
								++loginProduct,
								productCode);
						}
						break;
					case "VFSMTP":
						{
							string engineVersion = string.Empty;
							string definitionVersion = string.Empty;
							DateTime definitionAge = DateTime.MinValue;
							// Without an antivirus engine, the engine and definition versions stay
							// empty strings and are sent as empty fields.
							if (Configuration.AntivirusEngineAvailable)
							{
								PellaLor.Common.Core.Antivirus.AntivirusCore.GlobalGetAntivirusEngineInformation(out engineVersion, out definitionVersion, out definitionAge);
							}
							body += string.Format(
								"&Login_Product({0})={1}&AntivirusEngineVersion={2}&AntivirusDefinitionVersion={3}",
								++loginProduct,
								productCode,
								Functions.UrlEncode(engineVersion),
								Functions.UrlEncode(definitionVersion));
						}
						break;
				}
			}

			IMailGatewayUserDirectory<IMailGatewayUser> userDirectoryProvider = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>>(true).Current;

			// The company email is split so that its mailbox part becomes Login_Username and its
			// domain part becomes Login_Site.
			MailStrategy.EmailAddressData companyEmail = MailStrategy.SplitEmailAddress(Configuration.CompanyEmail);
			IUsergroupList list = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>(true).Current.Usergroups;

			// The request language is the global usergroup's default language, converted to its
			// ISO 639-1 code.
			int lcid = list.GetUsergroup(PluginUsergroupConstants.GLOBAL_USERGROUPID).DefaultLanguageID;
			// The fixed fields come first and the accumulated body (base body plus product fields)
			// is appended last at {13}. Product_AntivirusInstalled is always sent as "1".
			return string.Format(
				"Login_Lang={0}&" +
				"Login_Schema={1}&" +
				"Product_FrameworkVersion={2}&" +
				"Product_CompanyName={3}&" +
				"Product_CompanyEmail={4}&" +
				"Product_CompanyContact={5}&" +
				"Product_FilterEnabledUsers={6}&" +
				"Product_AntivirusEnabledUsers={7}&" +
				"Product_AntivirusInstalled={8}&" +
				"Product_CoreVersion={9}&" +
				"Product_InstallationID={10}&" +
				"Login_Username={11}&" +
				"Login_Site={12}" +
				"{13}",
				TextResource.ISO639_1_LanguageCode(lcid),
				LOGIN_SCHEMA,
				Functions.UrlEncode(EnvironmentEx.SolutionFrameworkVersion),
				Functions.UrlEncode(Configuration.CompanyName),
				Functions.UrlEncode(Configuration.CompanyEmail),
				Functions.UrlEncode(Configuration.CompanyContact),
				userDirectoryProvider.FilterEnabledUsers,
				userDirectoryProvider.AntivirusEnabledUsers,
				"1",
				Functions.UrlEncode(EnterpriseConfiguration.CoreVersion),
				Functions.UrlEncode(Configuration.InstallationID),
				Functions.UrlEncode(companyEmail.Mailbox),
				Functions.UrlEncode(companyEmail.Domain),
				body);
		}

		protected override void GenerateUseProductKeyInformation(string productCode, string productKey, int languageLCID, out string url, out string body, Guid usergroupID)
		{
			// The base call is kept for the URL, but its body is replaced entirely by the language
			// and schema fields.
			base.GenerateUseProductKeyInformation(productCode, productKey, languageLCID, out url, out body, usergroupID);
			body = GenerateUseProductKeyBody(languageLCID);
		}

		protected string GenerateUseProductKeyBody(int languageLCID)
		{
			// A languageLCID of int.MinValue means no language was given, so the default
			// usergroup's default language is used instead.
			return string.Format(
				"Login_Lang={0}&" +
				"Login_Schema={1}",
				Functions.UrlEncode(TextResource.ISO639_1_LanguageCode(languageLCID != int.MinValue ? languageLCID : ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>(true).Current.Usergroups.GetUsergroup(PluginUsergroupConstants.DEFAULT_USERGROUPID).DefaultLanguageID)),
				LOGIN_SCHEMA);
		}
	}
}
