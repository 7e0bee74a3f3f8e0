/*
 * Manages hosted licensing with one license entry per usergroup. The entries live in a shared list
 * that is built lazily and refreshed by sending login requests to a remote login system and
 * parsing its XML replies. Limits are enforced by removing filter and antivirus flags from users
 * beyond their license counts. Start runs a full login for every usergroup and then reschedules
 * itself on a task timer, sooner after an aborted run. The full-login status decides whether a
 * single login also validates keys and results. Almost every method takes the writer lock on
 * SyncObject, and usergroup add and remove paths also report to the login system.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Web;
using System.Net;
using System.Globalization;
using System.Threading;
using System.ServiceProcess;
using System.Configuration.Install;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.License;
using PellaLor.Common.Reflection;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Security;
using PellaLor.Common.Plugin;
using PellaLor.MailGateway.UserDirectory.DatabaseDirectory;
using PellaLor.MailGateway.UserDirectory;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Data;
using PellaLor.Common.Net.Mail;
using PellaLor.Common;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.IO;
using PellaLor.Common.Net;
using PellaLor.Enterprise;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Threading;
using PellaLor.Common.Core.Antivirus;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Common.Platform;
using PellaLor.MailGateway.Security;

namespace PellaLor.MailGateway.License
{
	/// <summary>
	/// Hosted variant of the license manager: the local list is keyed by usergroup, each usergroup
	/// has its own customer ID, and validation can disable individual users instead of the whole
	/// gateway.
	/// </summary>
	internal sealed class HostedMailGatewayLicenseManagement : MailGatewayLicenseManagement
	{
		#region Constants
		/// <summary>
		/// Number of product keys a trial entry must hold for its expiry to be updated in place;
		/// any other count makes ReadSimpleLoginResult replace the keys with a single trial key.
		/// </summary>
		private const int VALID_SOLUTION_LICENSE_COUNT = 1;
		/// <summary>
		/// Configuration key under which the license list is read back from the DataManager when a
		/// login fails but the failure count is still below the limit of 80.
		/// </summary>
		private const String LICENSEDATALIST_DATABASE_KEY = "DataHosted";
		/// <summary>
		/// Minutes that GetLicenseData reuses the cached list before it logs in again.
		/// </summary>
		private const int LICENSE_ACCESS_CACHE_TIME = 1;
		private const int FULL_LOGIN_AFTER_START_DELAY = 5;
		/// <summary>
		/// Delay in minutes before the next scheduled full login after a run that finished: 24 * 60
		/// = 1440 minutes, one day.
		/// </summary>
		private const int RESTART_FULL_LOGIN_TIME = 24 * 60;
		/// <summary>
		/// Delay in minutes before retrying after an aborted full login: 3 * 60 = 180 minutes, so a
		/// failed run is retried after three hours instead of a day.
		/// </summary>
		private const int RESTART_ABORTED_FULL_LOGIN_TIME = 3 * 60;
		#endregion


		#region Fields
		/// <summary>
		/// Local time of the last login made through GetLicenseData. It starts at MinValue so the
		/// first call always logs in. PerformLoginNewUsergroupInternal resets it to MinValue so the
		/// next read refreshes.
		/// </summary>
		private DateTime _lastLicenseAccessTime = System.DateTime.MinValue;
		/// <summary>
		/// Drives validation in Login(ILoginContext): while InProgress, both ValidateProductKeys
		/// and ValidateLoginResult are skipped, so a full run does not validate after every single
		/// usergroup.
		/// </summary>
		private FullLoginStatusEnum _fullLoginStatus = FullLoginStatusEnum.NotStarted;
		/// <summary>
		/// The timer entry for the next scheduled FullLogin. It is null when none is pending, and
		/// RestartFullLogin and StopFullLogin are the only code that replaces or clears it.
		/// </summary>
		private TaskItem _fullLoginTaskItem = null;
		#endregion
		//----------------------------------------------------------------------


		#region Enums
		private enum FullLoginStatusEnum : byte
		{
			/// <summary>
			/// State of the current or last full-login run. Aborted is set by Login when a request
			/// fails mid-run, and Done is set just before the last usergroup is processed.
			/// </summary>
			NotStarted = 0,
			InProgress = 1,
			Aborted = 2,
			Done = 4,
		}
		#endregion
		//----------------------------------------------------------------------


		#region Public Methods
		public override void Start()
		{
			#region Insert Code Block
			// Runs the first full login at once under the writer lock. FullLogin then schedules
			// its own next run, so a single Start keeps the cycle going.
			using (ReaderWriterLockManager syncLock = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.WriterLock))
			{
				FullLogin();
			}
			#endregion
		}
		#endregion
		//----------------------------------------------------------------------



		#region Methods
		private void RestartFullLogin(Int32 timeUnits)
		{
			#region Insert Code Block
			// Replaces any pending run with one due timeUnits minutes from now in UTC. For
			// example, 180 means three hours after an aborted run.
			using (ReaderWriterLockManager syncLock = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.WriterLock))
			{
				// Stopping first ensures only one FullLogin task is ever registered with the
				// timer.
				this.StopFullLogin();

				this._fullLoginTaskItem = new TaskItem(System.DateTime.UtcNow.AddMinutes(timeUnits), new Action(FullLogin));
				PellaLor.Common.Threading.TaskTimer.Current.AddTaskItem(this._fullLoginTaskItem);
			}
			#endregion
		}


		/// <summary>
		/// Unregisters and disposes the pending full-login task if there is one; it does nothing
		/// when none is scheduled.
		/// </summary>
		private void StopFullLogin()
		{
			#region Insert Code Block
			using (ReaderWriterLockManager syncLock = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.WriterLock))
			{
				if (object.ReferenceEquals(this._fullLoginTaskItem, null) == false)
				{
					// The timer is checked for null, so stopping still disposes the task item when
					// no timer instance is available.
					if (object.ReferenceEquals(TaskTimer.Current, null) == false)
					{
						TaskTimer.Current.RemoveTaskItem(this._fullLoginTaskItem);
					}
					this._fullLoginTaskItem.Dispose();
					this._fullLoginTaskItem = null;
				}

			}
			#endregion
		}




		/// <summary>
		/// Builds the request for a simple login. The product list is placed in the query string,
		/// not in the body, and body is returned as null so Login sends no post data.
		/// </summary>
		private void GenerateSimpleLoginInformation(out String url, out String body)
		{
			// Only the hardware-based ID from CreateMachineID is sent, not a per-usergroup
			// customer ID, so one simple login covers every usergroup at once.
			String machineID = CreateMachineID(false);
			int loginProductIndex = 0;
			body = String.Empty;
			foreach (String productCode in GetLoginProductCodes())
			{
				// Numbers products from 1: with product codes SFSMTP and VFSMTP this yields
				// "&Login_Product(1)=SFSMTP&Login_Product(2)=VFSMTP", which becomes the tail of
				// the URL.
				body += String.Format("&Login_Product({0})={1}", ++loginProductIndex, productCode);
			}

			//Profilemulti
			url = String.Format("{4}ProfileMulti/?Login_PartnerID={1}&Login_CurrentMachineID={2}&Login_Lang={3}{0}",
			body,
			WhitelabelConfiguration.PartnerID.ToString(CultureInfo.InvariantCulture),
			machineID,
			"EN",
			"http://login.licensing.example/loginsystem/");

			// Clearing the body makes Login choose a null postData, because it only encodes a
			// non-empty body.
			body = null;
		}

		/// <summary>
		/// Checks a full-login reply and returns an empty string on success, or one or more error
		/// lines joined by newlines. For each product that succeeded, it also parses the profile
		/// data and records machine ID changes.
		/// </summary>
		protected override String ReadLoginResult(XmlDocument xmlDoc, LicenseDataList licenseDataList)
		{
			// Common error handling
			XmlNode xmlNodeTemp = null;
			String loginError = String.Empty;
			// A top-level ERROR node short-circuits everything: no product is examined and only
			// that error is returned.
			if ((xmlNodeTemp = xmlDoc.SelectSingleNode("/LoginSystem/ERROR")) != null)
			{
				loginError = "License :: LoginError :: " + xmlNodeTemp.InnerText;
			}

			if (String.IsNullOrEmpty(loginError))
			{
				foreach (String productCode in GetLoginProductCodes())
				{
					// A missing Success node counts as a failure here, unlike in ParseLoginResult,
					// where a missing node leaves the result true.
					if ((xmlNodeTemp = xmlDoc.SelectSingleNode("/LoginSystem/" + productCode + "/User/Success")) == null ||
						xmlNodeTemp.InnerText == "0")
					{
						if (String.IsNullOrEmpty(loginError) == false)
						{
							loginError += Environment.NewLine;
						}
						loginError += "License :: LoginError :: " + productCode + " :: " + ((xmlNodeTemp == null) ? "No success parameter present" : "Success parameter is set to false");
						// The message comes from the shared /LoginSystem/ShowMessage node, not a
						// per-product one, so every failing product gets the same message
						// appended.
						if ((xmlNodeTemp = xmlDoc.SelectSingleNode("/LoginSystem/ShowMessage/Message")) != null)
						{
							loginError += " ; Message == " + xmlNodeTemp.InnerText;
						}
					}
					else
					{
						if ((xmlNodeTemp = xmlDoc.SelectSingleNode("/LoginSystem/" + productCode + "/User/MachineID")) != null)
						{
							// Keeps only the text before the first hyphen of the returned
							// MachineID. For "abc-def" the value checked and stored is "abc"; with
							// no hyphen the value is null.
							String machineID = GetMachineID(xmlNodeTemp.InnerText);
							if (ValidateMachineID(productCode, machineID))
							{
								LicenseData licenseData;
								if (ParseLoginResult(productCode, xmlDoc, out licenseData))
								{
									licenseDataList.Add(licenseData);
									String lastMachineID = GetLastMachineID(productCode, false);
									String machineID2 = machineID;
									// Only a change from the stored last machine ID raises
									// OnMachineIDChanged and persists the new value, so repeated
									// logins from the same machine do nothing here.
									if (lastMachineID != machineID2)
									{
										OnMachineIDChanged(productCode, lastMachineID, machineID2);
										SetLastMachineID(productCode, machineID);
									}
								}
								else
								{
									if (String.IsNullOrEmpty(loginError) == false)
									{
										loginError += Environment.NewLine;
									}
									loginError += "Could not parse login result";
								}
							}
							else
							{
								if (String.IsNullOrEmpty(loginError) == false)
								{
									loginError += Environment.NewLine;
								}
								loginError += "Invalid MachineID returned";
							}
						}
						else
						{
							if (String.IsNullOrEmpty(loginError) == false)
							{
								loginError += Environment.NewLine;
							}
							loginError += "Could not retrieve MachineID node";
						}
					}
				}
			}

			return loginError;
		}

		/// <summary>
		/// Applies one product's section of a full-login reply to the matching local license entry.
		/// It returns false when the reply reports failure, lacks a MachineID, names an unknown
		/// customer, or carries an ERROR message.
		/// </summary>
		protected override Boolean ParseLoginResult(String productCode, XmlDocument xmlDoc, out LicenseData licenseData)
		{
			#region Insert Code Block
			Boolean result = true;

			licenseData = null;
			XmlNode xmlNodeTemp = null;
			if ((xmlNodeTemp = xmlDoc.SelectSingleNode("/LoginSystem/" + productCode + "/User/Success")) != null)
			{
				// Only the exact text "1" counts as success. When the Success node is absent,
				// result stays true.
				result = (xmlNodeTemp.InnerText == "1");
			}

			// Check Customer Data
			if (result == true)
			{
				String machineID = String.Empty;
				if ((xmlNodeTemp = xmlDoc.SelectSingleNode("/LoginSystem/" + productCode + "/User/MachineID")) != null)
				{
					// The full MachineID text is used as the customer ID key, unlike
					// ReadLoginResult, which cuts the text at the first hyphen.
					machineID = xmlNodeTemp.InnerText;
				}
				if (String.IsNullOrEmpty(machineID))
				{
					result = false;
				}

				if (result == true)
				{
					// The entry is updated in place, so every change below goes straight into the
					// shared LocalLicenseDataList.
					licenseData = LocalLicenseDataList.GetLicenseDataByCustomerID(machineID);
					if (licenseData == null)
					{
						result = false;
					}

					if (result == true)
					{
						// Get License info
						LicenseData.LicenseInfo licenseInfo = licenseData.GetLicenseInfo(ConvertProductCodeToLicenseKeyType(productCode));
						if (licenseInfo == null)
						{
							result = false;
						}

						if (result == true)
						{
							// Disable Info + Sub Info
							if ((xmlNodeTemp = xmlDoc.SelectSingleNode("/LoginSystem/" + productCode + "/User/UserDisabled")) != null)
							{
								licenseInfo.IsDisabled = (xmlNodeTemp.InnerText == "1");
							}

							if ((xmlNodeTemp = xmlDoc.SelectSingleNode("/LoginSystem/" + productCode + "/User/UserID")) != null)
							{
								// Convert.ToUInt64 throws FormatException on non-numeric text and
								// OverflowException on values beyond UInt64. Either exception
								// propagates to Login's handler.
								licenseData.UserID = Convert.ToUInt64(xmlNodeTemp.InnerText);
							}
							if ((xmlNodeTemp = xmlDoc.SelectSingleNode("/LoginSystem/" + productCode + "/User/UserPro")) != null)
							{
								licenseInfo.IsPro = (xmlNodeTemp.InnerText == "1");
							}
							if ((xmlNodeTemp = xmlDoc.SelectSingleNode("/LoginSystem/" + productCode + "/User/UserDowngrade")) != null)
							{
								licenseInfo.IsDowngraded = (xmlNodeTemp.InnerText == "1");
							}
							if ((xmlNodeTemp = xmlDoc.SelectSingleNode("/LoginSystem/" + productCode + "/Subscription/ValidToUTC")) != null)
							{
								// The subscription end date is trimmed first, because surrounding
								// whitespace would make the ISO date conversion fail.
								licenseData.SubscriptionValidTo = Conversion.ConvertFromISODate(xmlNodeTemp.InnerText.Trim(), true);
							}
						}
					}
				}
			}

			if (result == true)
			{
				xmlNodeTemp = xmlDoc.SelectSingleNode("/LoginSystem/" + productCode + "/ShowMessage/Type");
				if ((xmlNodeTemp != null) &&
					(xmlNodeTemp.InnerText.Length != 0))
				{
					// Message types are compared in upper case, so "error" and "Error" both count
					// as ERROR. Any type other than ERROR or INFORMATION is ignored.
					if (xmlNodeTemp.InnerText.ToUpper() == "ERROR")
					{
						result = false;
					}
					else if (xmlNodeTemp.InnerText.ToUpper() == "INFORMATION")
					{
						xmlNodeTemp = xmlDoc.SelectSingleNode("/LoginSystem/" + productCode + "/ShowMessage/Message");
						if ((xmlNodeTemp != null) &&
							(xmlNodeTemp.InnerText.Length != 0))
						{
							// Forwards an INFORMATION message to the notification manager plugin
							// as an important notice at MajorStateInformations level. The call
							// does not change the result.
							MailGatewayEngine.Current.PluginHost.PluginMethodInvocation(PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager.NotificationManagerService<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>.MODULE_GUID,
																						"AddImportantInformation",
																						new object[] { Guid.Empty, xmlNodeTemp.InnerText.Trim(), DatabaseLogLevelEnum.MajorStateInformations },
																						false);
						}
					}
				}
			}

			// The out value is always null on return, so callers get only the Boolean. The data
			// itself has already been written into the shared entry.
			licenseData = null;
			return result;
			#endregion
		}

		protected override void CreateMachineIDs(out String machineID, out String lastMachineID, Guid usergroupID)
		{
			#region Insert Code Block
			// For this class the current and last machine IDs are both the usergroup's customer
			// ID.
			machineID = GenerateCustomerID(usergroupID);
			lastMachineID = machineID;
			#endregion
		}

		/// <summary>
		/// Builds the hardware-based machine ID as "0.1:" followed by the MD5 hash of the first
		/// half of the hardware ID. For a 10-character hardware ID, only its first 5 characters are
		/// hashed.
		/// </summary>
		protected override String CreateMachineID(Boolean forUninstall)
		{
			String hardwareID = GetHardwareID();
			return "0.1:" + GenerateMD5Hash(hardwareID.Substring(0, hardwareID.Length / 2));
		}

		/// <summary>
		/// Returns the text before the first hyphen, or null when there is none. An empty prefix,
		/// as in "-x", yields an empty string rather than null.
		/// </summary>
		private static String GetMachineID(String innerText)
		{
			#region Insert Code Block
			Int32 seperatorIndex
				= innerText.IndexOf('-');

			if (seperatorIndex != -1)
			{
				return innerText.Substring(0, seperatorIndex);
			}

			return null;
			#endregion
		}

		/// <summary>
		/// The account ID is the UserID of the global usergroup's entry. alreadyKnown is true
		/// whenever that entry exists, even if its UserID is still 0.
		/// </summary>
		protected override void GetAccountID(LicenseDataList licenseDataList, out UInt64 accountID, out Boolean alreadyKnown)
		{
			#region Insert Code Block
			accountID = 0;
			alreadyKnown = false;


			LicenseData licenseData = this.LocalLicenseDataList.GetLicenseDataByUsergroupID(PluginUsergroupConstants.GLOBAL_USERGROUPID);
			if (licenseData != null)
			{
				accountID = licenseData.UserID;
				alreadyKnown = true;
			}
			#endregion
		}

		/// <summary>
		/// Applies a simple-login reply to every usergroup's entry: it updates flags, expiry and
		/// product keys per product. The returned error text is always empty, so failures surface
		/// only through exceptions.
		/// </summary>
		private String ReadSimpleLoginResult(XmlDocument xmlDoc, String[] productCodes)
		{
			String loginError = String.Empty;

			foreach (LicenseData licenseData in this.LocalLicenseDataList)
			{
				// Every entry's failure counter goes up first and is reset to 0 only for entries
				// matched in the reply. An entry missing from 80 replies in a row therefore
				// reaches the limit at which ValidateProductKeys disables its users.
				licenseData.ExtendedProperties.FailedLoginCount++;
			}

			XmlNode xmlNodeTemp = null;
			foreach (String productCode in productCodes)
			{
				foreach (XmlNode xmlNode in xmlDoc.SelectNodes("/LoginSystem/" + productCode + "/User"))
				{
					String machineID = String.Empty;
					String userkey = String.Empty;
					String licenseKey = String.Empty;
					xmlNodeTemp = null;
					Boolean trialLicense = false;

					if ((xmlNodeTemp = xmlNode.SelectSingleNode("MachineID")) != null)
					{
						machineID = xmlNodeTemp.InnerText;
					}

					if (String.IsNullOrEmpty(machineID) == false)
					{
						// The reply's MachineID is matched against each entry's customer ID, the
						// value built by GenerateCustomerID.
						LicenseData licenseData = this.LocalLicenseDataList.GetLicenseDataByCustomerID(machineID);

						// ValidFrom is never read from a simple-login reply, so keys added here
						// always start at MinValue.
						DateTime licenseValidTo = DateTime.MinValue;
						DateTime licenseValidFrom = DateTime.MinValue;

						if (licenseData != null)
						{
							LicenseKeyTypeEnum licenseKeyType = ConvertProductCodeToLicenseKeyType(productCode);

							// Get License info
							LicenseData.LicenseInfo licenseInfo = licenseData.GetLicenseInfo(licenseKeyType);
							if (licenseInfo != null)
							{
								if ((xmlNodeTemp = xmlNode.SelectSingleNode("UserID")) != null)
								{
									licenseData.UserID = Convert.ToUInt64(xmlNodeTemp.InnerText);
								}
								if ((xmlNodeTemp = xmlNode.SelectSingleNode("UserPro")) != null)
								{
									licenseInfo.IsPro = (xmlNodeTemp.InnerText == "1");
								}
								if ((xmlNodeTemp = xmlNode.SelectSingleNode("UserDowngrade")) != null)
								{
									licenseInfo.IsDowngraded = (xmlNodeTemp.InnerText == "1");
								}
								if ((xmlNodeTemp = xmlNode.SelectSingleNode("UserDisabled")) != null)
								{
									licenseInfo.IsDisabled = (xmlNodeTemp.InnerText == "1");
								}
								if ((xmlNodeTemp = xmlNode.SelectSingleNode("ValidToUTC")) != null)
								{
									licenseValidTo = Conversion.ConvertFromISODate(xmlNodeTemp.InnerText, true);
								}
								if ((xmlNodeTemp = xmlNode.SelectSingleNode("UserTrial")) != null)
								{
									trialLicense = (xmlNodeTemp.InnerText == "1");
								}
								if ((xmlNodeTemp = xmlNode.SelectSingleNode("Key")) != null)
								{
									licenseKey = xmlNodeTemp.InnerText;
								}

								if (trialLicense)
								{
									// A trial entry must hold exactly one key of this type.
									// Otherwise its keys are cleared and replaced by a trial key
									// with a user count of 100000. When it already holds one, only
									// the expiry is moved.
									if (licenseData.ProductKeysCount(licenseKeyType) != VALID_SOLUTION_LICENSE_COUNT)
									{
										licenseData.ClearProductKeys(licenseKeyType);
										licenseData.ProductKeys.Add(new LicenseData.ProductKeyData(licenseKeyType,
																									"11111111-1111-1111-111111111",
																									100000,
																									licenseValidFrom,
																									licenseValidTo));
									}
									else
										licenseData.SetValidTo(licenseKeyType, licenseValidTo);
								}
								else if ((xmlNodeTemp = xmlNode.SelectSingleNode("KeyClass")) != null)
								{
									UInt32 productCount = 0;

									try
									{
										// The user count is the KeyClass text after the product
										// code. For product code "SFSMTP" and KeyClass "SFSMTP250"
										// this gives 250. Text that is too short or not numeric
										// leaves the count at 0, and the key is skipped.
										productCount = Convert.ToUInt32(xmlNodeTemp.InnerText.Substring(productCode.Length));
									}
									catch { }

									if (productCount != 0)
									{
										Boolean productKeyAlreadyPresent = false;
										// Keys are de-duplicated by key text across all license
										// types of the entry, so a key already present is never
										// added twice.
										foreach (LicenseData.ProductKeyData productKeyCurrent in licenseData.ProductKeys)
										{
											if (productKeyCurrent.ProductKey == licenseKey)
											{
												productKeyAlreadyPresent = true;
												break;
											}
										}

										if (!productKeyAlreadyPresent)
										{
											licenseData.ProductKeys.Add(new LicenseData.ProductKeyData(licenseKeyType,
																										licenseKey,
																										productCount,
																										licenseValidFrom,
																										licenseValidTo));
										}
									}
								}

								// Reached only when an entry and its license info were found,
								// whether or not a key was added.
								licenseData.ExtendedProperties.FailedLoginCount = 0;
							}
						}
					}
					else
					{
						// A User node without MachineID is only logged; it leaves no license entry
						// changed.
						if (ActivityLog.Enabled == true)
						{
							ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup,
													 ActivityStatusEnum.Done,
													  "License :: ProductKey :: Unknown Product key");
						}
					}
				}
			}

			return loginError;
		}

		/// <summary>
		/// Returns the shared license list and refreshes it at most once a minute. This is measured
		/// in local time from the previous refresh made here.
		/// </summary>
		public override LicenseDataList GetLicenseData()
		{
			#region Insert Code Block
			ILoginContext context;
			LicenseDataList licenseDataList;

			using (ReaderWriterLockManager syncLock = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.WriterLock))
			{
				if (System.DateTime.Now > _lastLicenseAccessTime.AddMinutes(LICENSE_ACCESS_CACHE_TIME))
				{
					context = new LoginContext();
					// The login runs inside the same writer lock, so other readers wait until the
					// refresh has finished.
					Login(context);
					_lastLicenseAccessTime = System.DateTime.Now;
				}

				// The shared list itself is returned, not a copy, so callers see later changes
				// made by other logins.
				licenseDataList = this.LocalLicenseDataList;
			}


			return licenseDataList;
			#endregion
		}

		/// <summary>
		/// Wraps the one entry for usergroupID in a new list. The entry object is shared with the
		/// local list.
		/// </summary>
		public override LicenseDataList GetLicenseData(Guid usergroupID)
		{
			#region Insert Code Block
			using (ReaderWriterLockManager syncLock = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.WriterLock))
			{
				LicenseDataList licenseDataList = new LicenseDataList();
				licenseDataList.Add(LocalLicenseDataList.GetLicenseDataByUsergroupID(usergroupID));
				return licenseDataList;
			}
			#endregion
		}

		public override void ForceLogin(Guid usergroupID)
		{
			using (ReaderWriterLockManager syncLock = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.WriterLock))
			{
				// Runs a full login for one usergroup. Because it goes through Login, it validates
				// keys and results unless a full run is InProgress.
				DoFullLoginForUsergroup(usergroupID);
			}
		}

		/// <summary>
		/// Enforces license counts per usergroup. First it computes, for spam filtering and
		/// antivirus separately, the spare licenses (licenses minus flagged users). Then it clears
		/// the flag on enough users to remove any shortfall and saves all users of the affected
		/// usergroups. Any exception is logged and swallowed.
		/// </summary>
		protected override void ValidateProductKeys(LicenseDataList licenseDataList)
		{
			List<Triplet<Guid, long, long>> usergroupAvalibleLicensesList = new List<Triplet<Guid, long, long>>(licenseDataList.Count);

			try
			{
				IMailGatewayUserDirectory<IMailGatewayUser> mailGatewayUserDirectory
					= ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>>(true).Current;

				PluginUserList allUsers = mailGatewayUserDirectory.AllUsers;
				PluginUserList usersToDisable = new PluginUserList();

				// The antivirus type is checked only when an engine is available. Otherwise the
				// virus license count stays 0, and any user flagged for antivirus gives a negative
				// balance and loses the flag.
				List<LicenseKeyTypeEnum> licenseKeyTypeList = new List<LicenseKeyTypeEnum>(2);
				licenseKeyTypeList.Add(MailGatewayLicenseKeyTypeEnum.SMTPGatewayServer);
				if (Configuration.AntivirusEngineAvailable)
				{
					licenseKeyTypeList.Add(MailGatewayLicenseKeyTypeEnum.VIRUSfighterServer);
				}

				for (int i = 0; i != licenseDataList.Count; i++)
				{
					long usergroupUserCountSpam = 0;
					long usergroupUserCountVirus = 0;
					long usergroupLicenseCountSpam = 0;
					long usergroupLicenseCountVirus = 0;
					Guid usergroupID = licenseDataList[i].ExtendedProperties.UsergroupID;
					LicenseData licenseData = licenseDataList[i];

					// The global usergroup is never counted or disabled here.
					if (usergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID)
					{
						// count the number of enabled users
						PluginUserList usergroupUsers = allUsers.GetUsergroupUsers(usergroupID);
						for (int j = 0; j != usergroupUsers.Count; j++)
						{
							IMailGatewayUser mailGatewayUser = usergroupUsers[j] as IMailGatewayUser;
							if (((mailGatewayUser.UserState & UserStateEnum.Filter) == UserStateEnum.Filter))
							{
								++usergroupUserCountSpam;
							}
							if (((mailGatewayUser.UserState & UserStateEnum.Antiviren) == UserStateEnum.Antiviren))
							{
								++usergroupUserCountVirus;
							}
						}

						// Usergroups with no filter or antivirus users are skipped entirely and
						// get no entry in the balance list.
						if (usergroupUserCountSpam != 0 || usergroupUserCountVirus != 0)
						{
							// A usergroup is counted normally only when none of its license types
							// is disabled and fewer than 80 logins in a row have failed for it.
							// Otherwise all its flags are removed.
							if ((licenseData.IsAnyLicenseTypeDisabled == false) &&
								(licenseData.ExtendedProperties.FailedLoginCount < 80))
							{
								foreach (MailGatewayLicenseKeyTypeEnum licenseKeyType in licenseKeyTypeList)
								{
									long usergroupUserCount = 0;
									if (licenseKeyType == MailGatewayLicenseKeyTypeEnum.SMTPGatewayServer)
									{
										usergroupUserCount = usergroupUserCountSpam;
									}
									else if (licenseKeyType == MailGatewayLicenseKeyTypeEnum.VIRUSfighterServer)
									{
										usergroupUserCount = usergroupUserCountVirus;
									}

									LicenseKeyCheckStateEnum licenseStateUsergroupLicense;
									UInt32 usergroupLicenseCount;
									// The license count is taken only when the check returns
									// ValidLicense. If the check fails, that type's count stays 0
									// and every flagged user of that type counts as excess.
									licenseDataList.HasValidLicense(licenseKeyType, (uint)usergroupUserCount, out licenseStateUsergroupLicense, out usergroupLicenseCount, usergroupID);
									if ((licenseStateUsergroupLicense & LicenseKeyCheckStateEnum.ValidLicense) == LicenseKeyCheckStateEnum.ValidLicense)
									{
										if (licenseKeyType == MailGatewayLicenseKeyTypeEnum.SMTPGatewayServer)
										{
											usergroupLicenseCountSpam = (long)usergroupLicenseCount;
										}
										else if (licenseKeyType == MailGatewayLicenseKeyTypeEnum.VIRUSfighterServer)
										{
											usergroupLicenseCountVirus = (long)usergroupLicenseCount;
										}
									}
								}

								// Stores the spare licenses per type. For example, 10 spam
								// licenses and 12 spam users give -2, so two users lose the filter
								// flag in the second pass.
								usergroupAvalibleLicensesList.Add(new Triplet<Guid, long, long>(
									usergroupID,
									usergroupLicenseCountSpam - usergroupUserCountSpam,
									usergroupLicenseCountVirus - usergroupUserCountVirus));

								if (ActivityLog.Enabled == true)
								{
									if (usergroupLicenseCountSpam - usergroupUserCountSpam < 0)
										ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Error, String.Format("Disabling all users for usergroup {0} due to unsufficient number of spam licenses", usergroupID));
									if (usergroupLicenseCountVirus - usergroupUserCountVirus < 0)
										ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Error, String.Format("Disabling all users for usergroup {0} due to unsufficient number of virus licenses", usergroupID));
								}
							}
							else
							{
								// disable all licenses in this usergroup
								usergroupAvalibleLicensesList.Add(new Triplet<Guid, long, long>(usergroupID, long.MinValue, long.MinValue));

								if (ActivityLog.Enabled == true)
								{
									if (licenseData.IsAnyLicenseTypeDisabled)
										ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Error, String.Format("Disabling all users for usergroup {0} due to disabled license", usergroupID));
									else if (licenseData.ExtendedProperties.FailedLoginCount >= 80)
										ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Error, String.Format("Disabling all users for usergroup {0} due to the exceeded maximum failure login count", usergroupID));
									else
										ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Error, String.Format("Disabling all users for usergroup {0}", usergroupID));
								}
							}
						}
					}
				}

				for (int i = 0; i != usergroupAvalibleLicensesList.Count; i++)
				{
					Triplet<Guid, long, long> usergroupAvalibleLicenses = usergroupAvalibleLicensesList[i];
					// Only usergroups with a shortfall in at least one type are changed.
					if (usergroupAvalibleLicenses.Second < 0 || usergroupAvalibleLicenses.Third < 0)
					{
						PluginUserList usergroupUsers = allUsers.GetUsergroupUsers(usergroupAvalibleLicenses.First);

						long usergroupDisabledUserCountSpam = usergroupAvalibleLicenses.Second;
						long usergroupDisabledUserCountVirus = usergroupAvalibleLicenses.Third;

						for (int j = 0; j != usergroupUsers.Count; j++)
						{
							// Each user is cloned so the changes go to a copy that is written back
							// in one call, not to the live directory object.
							IMailGatewayUser mailGatewayUser = usergroupUsers[j].Clone() as IMailGatewayUser;

							if (usergroupDisabledUserCountSpam < 0 && ((mailGatewayUser.UserState & UserStateEnum.Filter) == UserStateEnum.Filter))
							{
								// Subtracting the flag value clears exactly that bit, which is
								// correct only because the bit was just checked to be set. Each
								// user cleared brings the negative balance one step closer to
								// zero.
								mailGatewayUser.UserState -= UserStateEnum.Filter;
								++usergroupDisabledUserCountSpam;
							}
							if (usergroupDisabledUserCountVirus < 0 && ((mailGatewayUser.UserState & UserStateEnum.Antiviren) == UserStateEnum.Antiviren))
							{
								mailGatewayUser.UserState -= UserStateEnum.Antiviren;
								++usergroupDisabledUserCountVirus;
							}

							// Every user of an affected usergroup is queued, including those left
							// unchanged, so the whole usergroup is written back together.
							usersToDisable.Add(mailGatewayUser);
						}
					}
				}

				if (usersToDisable.Count != 0)
				{
					// The changed users are saved, and the error event fires only when at least
					// one usergroup needed changes.
					mailGatewayUserDirectory.SetUserList(usersToDisable);
					FireOnLoginLicenseValidationError();
				}
			}
			catch (Exception generalException)
			{
				ExceptionLog.Publish(generalException, ExceptionLevelEnum.Error);
			}
		}

		/// <summary>
		/// Replaces one product's keys in the matching entry with the keys listed in a profile
		/// reply. When no complete key is listed, it adds a trial key valid from the product's
		/// creation date. It always returns true.
		/// </summary>
		protected override Boolean ParseGetProfileResult(String productCode, XmlDocument xmlDoc, out List<LicenseData.ProductKeyData> productKeyList)
		{
			#region Insert Code Block
			productKeyList = new List<LicenseData.ProductKeyData>();

			XmlNode xmlNodeTemp = null;
			String machineID = String.Empty;
			// The entry is found through the User/Account text. Without that node, or without a
			// matching entry, nothing is changed and the key list stays empty.
			if ((xmlNodeTemp = xmlDoc.SelectSingleNode("/LoginSystem/" + productCode + "/User/Account")) != null)
			{
				machineID = xmlNodeTemp.InnerText;
				LicenseData licenseData = this.LocalLicenseDataList.GetLicenseDataByCustomerID(machineID);


				DateTime licenseValidTo = DateTime.MinValue;
				DateTime licenseValidFrom = DateTime.MinValue;
				if (licenseData != null)
				{
					// Product Code (again)
					licenseData.ProductCode = productCode;

					// User ID
					if ((xmlNodeTemp = xmlDoc.SelectSingleNode("/LoginSystem/" + productCode + "/User/UserID")) != null)
					{
						licenseData.UserID = Convert.ToUInt64(xmlNodeTemp.InnerText);
					}

					// Login Key
					if ((xmlNodeTemp = xmlDoc.SelectSingleNode("/LoginSystem/LoginKey/Key")) != null)
					{
						licenseData.LoginKey = xmlNodeTemp.InnerText;
					}


					LicenseKeyTypeEnum licenseKeyType = this.ConvertProductCodeToLicenseKeyType(productCode);
					// Existing keys of this type are cleared first, so the reply fully replaces
					// them instead of adding to them.
					licenseData.ClearProductKeys(licenseKeyType);

					// Keys
					foreach (XmlNode xmlNode in xmlDoc.SelectNodes("/LoginSystem/" + productCode + "/Subscription/ProductKeys/ProductKey"))
					{
						String productKey = null;
						String licenseKey = null;
						licenseValidFrom = DateTime.MinValue;
						licenseValidTo = DateTime.MinValue;

						if ((xmlNodeTemp = xmlNode.SelectSingleNode("Key")) != null)
						{
							productKey = xmlNodeTemp.InnerText;
						}

						if ((xmlNodeTemp = xmlNode.SelectSingleNode("KeyClass")) != null)
						{
							licenseKey = xmlNodeTemp.InnerText;
						}

						if ((xmlNodeTemp = xmlNode.SelectSingleNode("ValidFrom")) != null)
						{
							licenseValidFrom = Conversion.ConvertFromISODate(xmlNodeTemp.InnerText, true);
						}

						if ((xmlNodeTemp = xmlNode.SelectSingleNode("ValidTo")) != null)
						{
							licenseValidTo = Conversion.ConvertFromISODate(xmlNodeTemp.InnerText, true);
						}

						// A key is kept only when Key, KeyClass, ValidFrom and ValidTo are all
						// present, and a date that parses to MinValue counts as missing.
						if (productKey != null && licenseKey != null && licenseValidFrom != DateTime.MinValue && licenseValidTo != DateTime.MinValue)
						{
							// The user count is the KeyClass suffix after the product code, for
							// example 50 from "VFSMTP50". Unlike the simple-login path, a
							// malformed suffix throws here and is not caught locally.
							UInt32 usergroupUsers = Convert.ToUInt32(licenseKey.Substring(productCode.Length));
							licenseData.ProductKeys.Add(new LicenseData.ProductKeyData(licenseKeyType,
																						productKey,
																						usergroupUsers,
																						licenseValidFrom,
																						licenseValidTo));
						}
					}

					if (licenseData.ProductKeysCount(licenseKeyType) == 0)
					{
						//Definerer validTo 30 dage efter produktet blev lavet
						licenseValidTo = DateTime.MinValue;
						// Fallback trial period: it starts on the product's creation date and ends
						// 30 days later, unless the subscription gives its own end date. For a
						// creation date of the 1st, the default end is the 31st.
						licenseValidFrom = DateTime.MinValue;
						if ((xmlNodeTemp = xmlDoc.SelectSingleNode("/LoginSystem/" + productCode + "/Product/Created")) != null)
						{
							licenseValidFrom = Conversion.ConvertFromISODate(xmlNodeTemp.InnerText, true);
						}
						licenseValidTo = licenseValidFrom.AddDays(30);
						if ((xmlNodeTemp = xmlDoc.SelectSingleNode("/LoginSystem/" + productCode + "/Subscription/ValidToUTC")) != null)
						{
							licenseValidTo = Conversion.ConvertFromISODate(xmlNodeTemp.InnerText, true);
						}

						// Without a creation date no fallback key is added, so the entry keeps no
						// key of this type.
						if (licenseValidFrom != DateTime.MinValue)
						{
							licenseData.ProductKeys.Add(new LicenseData.ProductKeyData(ConvertProductCodeToLicenseKeyType(productCode),
																						"11111111-1111-1111-111111111",
																						100000,
																						licenseValidFrom,
																						licenseValidTo));
						}
					}
				}
			}
			#endregion

			return true;
		}

		protected override void SetLicenseDataList(String currentProduct, ref LicenseDataList licenseDataList, ref List<LicenseData.ProductKeyData> productKeyList)
		{
		}


		#region FullLogin_NewLicenseEngine
		/// <summary>
		/// Logs in every usergroup in list order, then schedules the next run: in one day after a
		/// finished run, or in three hours if a login failed.
		/// </summary>
		private void FullLogin()
		{

			using (ReaderWriterLockManager syncLock = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.WriterLock))
			{
				this._fullLoginStatus = FullLoginStatusEnum.InProgress;


				// The count is taken once before the loop, so entries added to the list during the
				// run are not visited.
				int dataSetCount = this.LocalLicenseDataList.Count;
				for (int i = 0; i != dataSetCount; i++)
				{
					LicenseData licenseData = this.LocalLicenseDataList[i];
					{
						// Status switches to Done just before the last usergroup's login. That
						// login is the only one in the run that validates product keys and
						// results, and it covers the whole list. With three usergroups, the first
						// two run as InProgress and the third as Done.
						if (i == dataSetCount - 1)
						{
							this._fullLoginStatus = FullLoginStatusEnum.Done;
						}

						DoFullLoginForUsergroup(licenseData.ExtendedProperties.UsergroupID);

						// Login marks the run Aborted when a request fails while InProgress, so
						// the remaining usergroups are skipped until the retry.
						if (this._fullLoginStatus == FullLoginStatusEnum.Aborted)
						{
							break;
						}
					}
				}

				// Scheduling happens whether the run finished or was aborted, so full logins
				// continue as long as this method runs.
				RestartFullLogin((this._fullLoginStatus == HostedMailGatewayLicenseManagement.FullLoginStatusEnum.Aborted) ? RESTART_ABORTED_FULL_LOGIN_TIME : RESTART_FULL_LOGIN_TIME);
			}
		}
		#endregion
		#endregion
		//----------------------------------------------------------------------



		#region NewLicenseEngine_Functions

		public override void Login()
		{
			Login(new LoginContext());
		}

		/// <summary>
		/// Builds a full-login context for one usergroup, so the request carries that usergroup's
		/// data from GenerateLoginInformation.
		/// </summary>
		protected override void DoFullLoginForUsergroup(Guid usergroupID)
		{
			ILoginContext context = new LoginContext();
			context.UsergroupID = usergroupID;
			context.LoginType = LoginTypeEnum.FullLogin;
			Login(context);
		}

		/// <summary>
		/// Performs one login round trip. It builds the request for the context's login type, sends
		/// it, parses the reply, and on success resets the failure count and validates keys. A
		/// failure raises the count, and below 80 failures it falls back to the stored license
		/// list.
		/// </summary>
		protected override void Login(ILoginContext context)
		{
			if (ActivityLog.Enabled == true)
			{
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup,
											 ActivityStatusEnum.Done,
											 "Initiating License validation");
			}

			Boolean loginSucceeded = false;
			LicenseDataList licenseDataList = new LicenseDataList();

			using (ReaderWriterLockManager syncLock = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.WriterLock))
			{
				// The base class is stopped before each request while the writer lock is held.
				base.Stop();

				try
				{
					String url = String.Empty;
					String body = String.Empty;
					switch (context.LoginType)
					{
						case LoginTypeEnum.SimpleLogin:
							GenerateSimpleLoginInformation(out url, out body);
							break;

						case LoginTypeEnum.FullLogin:
							GenerateLoginInformation(context.UsergroupID, out url, out body);
							break;

						default:
							throw new ArgumentOutOfRangeException("context", context.LoginType, "Unsupported login type");
					}

					// An empty body means the request carries no post data, as with simple logins,
					// whose product list travels in the URL.
					byte[] postData = String.IsNullOrEmpty(body) ? null : Encoding.UTF8.GetBytes(body);
					XmlDocument xmlDoc = null;
					PerformRequest(url, postData, RequestTypeEnum.None, out xmlDoc);

					if ((object.ReferenceEquals(xmlDoc, null) == true) ||
						(xmlDoc.HasChildNodes == false))
					{
						// A null or empty reply counts as a failed login and goes through the same
						// failure handling as any other error.
						throw new Exception("License :: LoginError :: Empty result returned");
					}

					XmlNode xmlNodeTemp = null;
					String loginError = String.Empty;
					String userID = String.Empty;
					String loginKey = String.Empty;
					try
					{
						if (context.LoginType == LoginTypeEnum.SimpleLogin)
						{
							loginError = ReadSimpleLoginResult(xmlDoc, GetLoginProductCodes());
						}
						else if (context.LoginType == LoginTypeEnum.FullLogin)
						{
							loginError = ReadLoginResult(xmlDoc, licenseDataList);
							// For full logins, a failed check throws before GetProfile runs, so
							// the profile is only fetched after every product has passed.
							if (String.IsNullOrEmpty(loginError) == false)
							{
								throw new Exception(loginError);
							}

							if ((xmlNodeTemp = xmlDoc.SelectSingleNode("/LoginSystem/LoginKey/UserID")) != null)
							{
								userID = xmlNodeTemp.InnerText;
							}
							if ((xmlNodeTemp = xmlDoc.SelectSingleNode("/LoginSystem/LoginKey/Key")) != null)
							{
								loginKey = xmlNodeTemp.InnerText;
							}
							GetProfile(userID, loginKey, ref licenseDataList);
						}

						if (String.IsNullOrEmpty(loginError) == false)
						{
							throw new Exception(loginError);
						}

						loginSucceeded = true;
						// Key validation is skipped while a full run is InProgress; the last
						// usergroup's login, run with status Done, validates the whole list.
						if (this._fullLoginStatus != FullLoginStatusEnum.InProgress)
						{
							ValidateProductKeys(this.LocalLicenseDataList);
						}
					}
					catch (Exception resultException)
					{
						// The login key is masked before the reply is written into the exception
						// message, so it never appears in logs. The masking changes only this
						// parsed reply.
						XmlNode loginKeyNode = xmlDoc.SelectSingleNode("/LoginSystem/LoginKey/Key");
						if (loginKeyNode != null)
						{
							loginKeyNode.InnerText = "********";
						}

						StringBuilder xmlText = new StringBuilder(1024);
						using (StringWriter stringWriter = new StringWriter(xmlText))
						{
							xmlDoc.Save(stringWriter);
						}
						throw new Exception(resultException.Message + "\nXML returned\n" + xmlText.ToString());
					}

					if (loginSucceeded)
					{
						// Only a login that passed completely resets the failure counter.
						this.LoginFailureCount = 0;
					}
				}
				catch (Exception loginException)
				{
					this.LoginFailureCount++;

					if (ExceptionLog.Enabled)
					{
						ExceptionLog.Publish(loginException, ExceptionLevelEnum.Error);
					}
					if (ActivityLog.Enabled == true)
					{
						ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup,
													 ActivityStatusEnum.Warning,
													 String.Format("License validation failed for {0} times", Conversion.ToStringLookup((int)this.LoginFailureCount)));
					}

					// A failure during a full run aborts it. FullLogin then stops its loop and
					// reschedules after three hours.
					if (this._fullLoginStatus == FullLoginStatusEnum.InProgress)
					{
						this._fullLoginStatus = FullLoginStatusEnum.Aborted;
					}

					// While fewer than 80 logins in a row have failed, the license list stored
					// under DataHosted is reloaded, or rebuilt if absent, and the login still
					// counts as succeeded. From the 80th failure on, loginSucceeded stays false.
					if (this.LoginFailureCount < 80)
					{
						_licenseDataList = ObjectContainer.ResolveSingleton<DataManager>(true).GetConfigurationValue("License", LICENSEDATALIST_DATABASE_KEY) as LicenseDataList;
						if (object.ReferenceEquals(_licenseDataList, null))
						{
							CreateLicenseDataList();
						}
						loginSucceeded = true;
					}
				}

				// The result is validated after every login except those in the middle of a full
				// run, including the failed login that aborted one.
				if (this._fullLoginStatus != FullLoginStatusEnum.InProgress)
				{
					ValidateLoginResult(loginSucceeded, LICENSEDATALIST_DATABASE_KEY);
				}
			}

			if (ActivityLog.Enabled == true)
			{
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown,
											 ActivityStatusEnum.Done,
											 "License validation ended");
			}
		}

		/// <summary>
		/// The last machine ID stored in the configuration takes precedence. The base class is
		/// asked only when none is stored.
		/// </summary>
		protected override String GetLastMachineID(String productCode, Boolean forUninstall)
		{
			String lastMachineID = Configuration.GetLastMachineID(productCode);
			if (String.IsNullOrEmpty(lastMachineID) == false)
			{
				return lastMachineID;
			}
			return base.GetLastMachineID(productCode, forUninstall);
		}
		#endregion




		#region Methods
		/// <summary>
		/// The shared license list, built from the usergroup directory on first access. Every
		/// caller works on this one instance.
		/// </summary>
		private LicenseDataList LocalLicenseDataList
		{
			get
			{
				if (object.ReferenceEquals(_licenseDataList, null))
				{
					CreateLicenseDataList();
				}
				return _licenseDataList;
			}
		}


		/// <summary>
		/// Rebuilds the list with one fresh entry per usergroup in the directory. An existing list
		/// is cleared and refilled, not replaced, so references handed out earlier see the new
		/// contents.
		/// </summary>
		private void CreateLicenseDataList()
		{
			using (ReaderWriterLockManager syncLock = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.WriterLock))
			{
				IUsergroupList usergroups
					= ((IObjectProvider<IUsergroupDirectory>)ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>(true)).Current.Usergroups;

				if (object.ReferenceEquals(_licenseDataList, null))
				{
					_licenseDataList = new LicenseDataList();
				}
				else
				{
					_licenseDataList.Clear();
				}

				foreach (IUsergroup usergroup in usergroups)
				{
					AddNewUsergroupInternal(usergroup.UsergroupID);
				}
			}
		}


		/// <summary>
		/// Creates an empty entry for a usergroup with its customer ID and one license info per
		/// login product code. No product keys are added; they come from later logins.
		/// </summary>
		private LicenseData CreateLicenseData(Guid usergroupID)
		{
			LicenseData licenseData = new LicenseData();
			licenseData.ExtendedProperties.UsergroupID = usergroupID;
			licenseData.ExtendedProperties.CustomerID = GenerateCustomerID(usergroupID);

			foreach (String productCode in GetLoginProductCodes())
			{
				MailGatewayLicenseKeyTypeEnum licenseKeyType = ConvertProductCodeToLicenseKeyType(productCode) as MailGatewayLicenseKeyTypeEnum;
				LicenseData.LicenseInfo licenseInfo = new LicenseData.LicenseInfo();
				licenseInfo.LicenseKeyType = licenseKeyType;
				licenseData.LicenseInfos.Add(licenseInfo);
			}

			return licenseData;
		}


		/// <summary>
		/// Builds the customer ID "{machine ID}-0.2:{hash}", where the hash is taken over the
		/// usergroup GUID's text, or over an empty string for Guid.Empty. The machine part is the
		/// same for every usergroup on one machine, so only the hash tells usergroups apart.
		/// </summary>
		private String GenerateCustomerID(Guid usergroupID)
		{
			String machineID = String.Empty;

			String hardwareID = CreateMachineID(false);

			String licenseHash = GenerateMD5Hash(String.Empty);
			if (usergroupID != Guid.Empty)
			{
				licenseHash = GenerateMD5Hash(usergroupID.ToString());
			}

			machineID = String.Format("{0}-0.2:{1}", hardwareID, licenseHash);

			return machineID;
		}


		private static String GenerateMD5Hash(String msg)
		{
			return Hashing.MD5Hash(msg);
		}

		private static String GetHardwareID()
		{
			return Checksum.GetHardwareID();
		}



		/// <summary>
		/// Adds hosted mailbox details, namely the reset-password URL, the username and the MX
		/// record value, to the usergroup's login body. This happens only when mailboxID names an
		/// existing database user.
		/// </summary>
		private String GenerateBody(Guid usergroupID, String body, Guid mailboxID)
		{
			String bodyTemp = GenerateBody(usergroupID, body);
			if (mailboxID != Guid.Empty)
			{
				IMailGatewayDatabaseUser dbMgUser =
					ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>>(true).Current.AllUsers.GetUser(mailboxID) as IMailGatewayDatabaseUser;

				if (object.ReferenceEquals(dbMgUser, null) == false)
				{
					bodyTemp += String.Format("&Product_HOSTED_URL={0}&Product_HOSTED_LOGIN={1}&Product_HOSTED_IP_ADDRESS={2}",
												Functions.UrlEncode(MailGatewayResetPasswordAssistant.GetResetPasswordUrl(dbMgUser)),
												dbMgUser.Username,
												GetMXRecordValue());
				}
			}
			return bodyTemp;
		}


		/// <summary>
		/// Reads MXRecordValue from the first Hosted/NotificationEmail section of the configuration
		/// file. Any error is ignored, and an empty result falls back to a local IP address in the
		/// finally block.
		/// </summary>
		private static String GetMXRecordValue()
		{
			String mxRecordValue = String.Empty;

			try
			{
				String configurationFile = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
				using (ConfigurationFileManager configurationFileManager = new ConfigurationFileManager(configurationFile))
				{
					if (configurationFileManager.SectionExist("Hosted/NotificationEmail") == true)
					{
						List<ConfigurationFileManager.ConfigurationFileSection> configurationSectionList
							= configurationFileManager.GetSection("Hosted/NotificationEmail");

						if ((Debugger.IsObjectDefault(configurationSectionList) == false) &&
							(configurationSectionList.Count != 0))
						{
							mxRecordValue = configurationSectionList[0].GetString("MXRecordValue", String.Empty);
						}
					}
				}
			}
			catch { }
			finally
			{
				if (String.IsNullOrEmpty(mxRecordValue) == true)
				{
					mxRecordValue = FindIPAddress();
				}
			}
			return mxRecordValue;
		}


		private static String FindIPAddress()
		{
			#region Insert Code Block
			IPConfig ipConfig = new IPConfig();
			String ipAddressString = String.Empty;

			if (ipConfig.IPAddresses.Length == 1)
				ipAddressString = ipConfig.IPAddresses[0].ToString();
			else
			{
				List<IPAddress> ipAddressList
					= new List<IPAddress>(ipConfig.IPAddresses);

				foreach (IPAddress ipAddress in ipAddressList)
				{
					if (Functions.StringCompareIgnoreCase(ipAddress.ToString(), "127.0.0.1") == false)
					{
						ipAddressString = ipAddress.ToString();
						break;
					}
				}
			}

			return ipAddressString;
			#endregion
		}
		#endregion


		/// <summary>
		/// Builds the profile body for a usergroup from its language, company, contact, address and
		/// enabled-user counts. The product entries are appended to the incoming body and that text
		/// is placed at the very end.
		/// </summary>
		protected override string GenerateBody(Guid usergroupID, String body)
		{
			int loginProductIndex = 0;
			foreach (String productCode in GetLoginProductCodes())
			{
				if (productCode == "SFSMTP")
				{
					body += String.Format("&Login_Product({0})={1}",
											++loginProductIndex,
											productCode);
				}
				else if (productCode == "VFSMTP")
				{
					// For the antivirus product, the engine and definition versions are included.
					// The engine object is disposed in finally even if reading its information
					// throws.
					String antivirusEngineVersion = String.Empty;
					String antivirusDefinitionVerion = String.Empty;
					DateTime antivirusEngineExpireDate = DateTime.MinValue;

					IAntivirus antivirus = null;
					try
					{
						antivirus = AntivirusCore.Current;
						if (antivirus != null)
						{
							antivirus.GetEngineInformation(out antivirusEngineVersion, out antivirusDefinitionVerion, out antivirusEngineExpireDate);
						}
					}
					finally
					{
						if (object.ReferenceEquals(antivirus, null) == false)
						{
							antivirus.Dispose();
							antivirus = null;
						}
					}

					body += String.Format("&Login_Product({0})={1}&AntivirusEngineVersion={2}&AntivirusDefinitionVersion={3}",
											++loginProductIndex,
											productCode,
											Functions.UrlEncode(antivirusEngineVersion),
											Functions.UrlEncode(antivirusDefinitionVerion));
				}
			}

			IUsergroup usergroup
				= ((IObjectProvider<IUsergroupDirectory>)ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>(true)).Current.Usergroups.GetUsergroup(usergroupID);
			// An unknown usergroup throws, so no body is ever built without company data.
			if (usergroup == null)
				throw new Exception("Usergroup not found");

			MailStrategy.EmailAddressData emailAddressData = MailStrategy.SplitEmailAddress(usergroup.CompanyContactEmail);


			PluginUserList usergroupUsers = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>>(true).Current.AllUsers.GetUsergroupUsers(usergroupID);
			UInt32 enabledUsersSpam;
			UInt32 enabledUsersVirus;
			usergroupUsers.GetEnabledUsers(out enabledUsersSpam, out enabledUsersVirus);

			return String.Format("Login_Lang={0}&Login_Schema={1}&Product_FrameworkVersion={2}&Product_CompanyName={3}&Product_CompanyEmail={4}&Product_CompanyContact={5}&Product_FilterEnabledUsers={6}&Product_AntivirusEnabledUsers={7}&Product_AntivirusInstalled={8}&Product_CoreVersion={9}&Product_InstallationID={10}&Login_Username={11}&Login_Site={12}&Product_HOSTED_City={13}&Product_HOSTED_Address={14}&Product_HOSTED_Country={15}&Product_HOSTED_ZipCode={16}&Product_HOSTED_State={17}&Product_HOSTED_ApproxEmailCount={18}{19}",
				TextResource.ISO639_1_LanguageCode(usergroup.DefaultLanguageID),
				(UInt16)1,
				Functions.UrlEncode(EnvironmentEx.SolutionFrameworkVersion),
				Functions.UrlEncode(usergroup.CompanyName),
				Functions.UrlEncode(usergroup.CompanyContactEmail),
				Functions.UrlEncode(usergroup.CompanyContactFullName),
				enabledUsersSpam,
				enabledUsersVirus,
				"1" /*"Product_AntivirusInstalled="*/,
				Functions.UrlEncode(EnterpriseConfiguration.CoreVersion),
				Functions.UrlEncode(Configuration.InstallationID),
				Functions.UrlEncode(emailAddressData.Mailbox),
				Functions.UrlEncode(emailAddressData.Domain),
				Functions.UrlEncode(usergroup.ExtendedProperties.City),
				Functions.UrlEncode(usergroup.ExtendedProperties.Address),
				Functions.UrlEncode(usergroup.ExtendedProperties.Country),
				Functions.UrlEncode(usergroup.ExtendedProperties.ZipCode),
				Functions.UrlEncode(usergroup.ExtendedProperties.State),
				usergroup.ExtendedProperties.ApproxEmailCount,
				body);
		}


		/// <summary>
		/// Registers a new usergroup with the login system. It posts the usergroup body to the
		/// profile endpoint, then runs a full login for the usergroup and invalidates the
		/// GetLicenseData cache. The usergroup must already be in the local list, because its
		/// customer ID is read from there.
		/// </summary>
		private void PerformLoginNewUsergroupInternal(Guid usergroupID, Guid mailboxID)
		{
			#region Insert Code Block
			using (ReaderWriterLockManager syncLock = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.WriterLock))
			{
				String loginMachineID = this.LocalLicenseDataList.GetLicenseDataByUsergroupID(usergroupID).ExtendedProperties.CustomerID;
				String machineIDOld = loginMachineID;

				String bodyExtension = String.Empty;
				// The body is built before the machine ID check, so an unknown usergroup fails in
				// GenerateBody first.
				String body = GenerateBody(usergroupID, String.Empty, mailboxID);

				if (String.IsNullOrEmpty(loginMachineID))
				{
					throw new Exception("Could not generate machineID");
				}

				// The current machine ID sent is the customer ID plus a hyphen and its checksum,
				// URL-encoded. The last machine ID is sent as the plain customer ID.
				loginMachineID = Functions.UrlEncode(loginMachineID + "-" + LicenseManagement.CreateMachineIDChecksum(loginMachineID));

				// bodyExtension is still empty when formatted into itself, so the query starts
				// with "Login_key=1" and the variable then holds the full request URL.
				bodyExtension = string.Format("http://login.licensing.example/loginsystem/Profile/?Login_key=1{0}&Login_PartnerID={1}&Login_CurrentMachineID={2}&Login_LastMachineID={3}&General_OS_Version={4}&General_OS_Bit={5}&General_OS_Type={6}&General_OS_Name={7}&General_SoftwareVersion={8}",
					bodyExtension,
					WhitelabelConfiguration.PartnerID,
					loginMachineID,
					Functions.UrlEncode(machineIDOld),
					Functions.UrlEncode(GeneralOperatingSystemVersion()),
					EnvironmentEx.Is64BitMode ? "64" : "32",
					GeneralOSType(),
					Functions.UrlEncode(OSInfoEx.GetOperatingSystemName() + " " + OSInfoEx.GetOperatingProductType()),
					Functions.UrlEncode(EnvironmentEx.ProductVersion));

				XmlDocument xmlDoc = null;

				byte[] postData = Encoding.UTF8.GetBytes(body);

				PerformRequest(bodyExtension, postData, RequestTypeEnum.None, out xmlDoc);

				if ((object.ReferenceEquals(xmlDoc, null) == false) &&
					 (xmlDoc.HasChildNodes == true))
				{
					// The reply is parsed into a throwaway list and its error text is dropped. The
					// full login that follows is what updates the local entry.
					ReadLoginResult(xmlDoc, new LicenseDataList());
				}

				DoFullLoginForUsergroup(usergroupID);

				// Resetting to MinValue makes the next GetLicenseData call log in again instead of
				// serving the cached list.
				_lastLicenseAccessTime = DateTime.MinValue;
			}
			#endregion
		}

		/// <summary>
		/// The usergroup is registered first, so its login key and UserID can be set before the
		/// notification email needs them.
		/// </summary>
		public override void LoginNewUsergroup(Guid usergroupID, Guid mailboxID)
		{
			PerformLoginNewUsergroupInternal(usergroupID, mailboxID);
			SendNotificationEmail(usergroupID, mailboxID);
		}

		/// <summary>
		/// Requests the new-user notification email. This needs the mailbox user and a license
		/// entry that already holds a login key and a non-zero UserID; otherwise it only logs.
		/// </summary>
		private void SendNotificationEmail(Guid usergroupID, Guid mailboxID)
		{
			#region Insert Code Block
			using (ReaderWriterLockManager syncLock = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.WriterLock))
			{
				String soapData = String.Empty;

				IMailGatewayDatabaseUser dbMgUser
					= ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>>(true).Current.AllUsers.GetUser(mailboxID) as IMailGatewayDatabaseUser;

				LicenseData licenseData
					= this.LocalLicenseDataList.GetLicenseDataByUsergroupID(usergroupID);

				if ((object.ReferenceEquals(dbMgUser, null) == false) &&
					(object.ReferenceEquals(licenseData, null) == false) &&
					(String.IsNullOrEmpty(licenseData.LoginKey) == false) &&
					(licenseData.UserID != 0))
				{
					// The leading address slot is formatted with an empty string, so the request
					// text starts with the Login_Lang parameter and only RequestTypeEnum.NewUser
					// distinguishes it.
					soapData = String.Format("{4}Login_Lang={0}&Login_Key={1}&Login_UserID={2}&Login_Product={3}",
												TextResource.ISO639_1_LanguageCode(dbMgUser.LanguageID),
												Functions.HtmlEncode(licenseData.LoginKey),
												licenseData.UserID,
												"SFSMTP",
												String.Empty);

					byte[] postData = null;
					// Up to 10 attempts, 500 ms apart, all while the writer lock is held, so at
					// most 4.5 seconds are spent sleeping. An exception on the last attempt is
					// rethrown, and a non-OK status on the last attempt is only logged.
					const Int32 numberOfRetries = 10;
					Int32 retries = numberOfRetries;
					do
					{
						try
						{
							XmlDocument xmlDoc = null;
							if (PerformRequest(soapData, postData, RequestTypeEnum.NewUser, out xmlDoc) == HttpErrorCodeEnum.OK)
								break;
						}
						catch (Exception)
						{
							if (retries == 1)
								throw;
						}

						if (--retries == 0)
						{
							if (ExceptionLog.Enabled)
								ExceptionLog.Publish("BRAVORO :: Failed to Send Notification Email", ExceptionLevelEnum.LogServerError);
						}
						else
						{
							Thread.Sleep(500);
						}
					} while (retries != 0);
				}
				else
				{
					if (ExceptionLog.Enabled)
						ExceptionLog.Publish("BRAVORO :: Failed to Send Notification Email", ExceptionLevelEnum.LogServerError);
				}
			}
			#endregion
		}

		/// <summary>
		/// Sends the uninstall notification for a mailbox once, with no retry. It needs the same
		/// login key and UserID as the new-user email and otherwise only logs.
		/// </summary>
		public override void SendDeletedByUserEmail(Guid usergroupID, Guid mailboxID)
		{
			#region Insert Code Block
			using (ReaderWriterLockManager syncLock = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.WriterLock))
			{
				String soapAddress = String.Empty;
				String soapData = String.Empty;

				IMailGatewayDatabaseUser dbMgUser
					= ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>>(true).Current.AllUsers.GetUser(mailboxID) as IMailGatewayDatabaseUser;

				LicenseData licenseData
					= this.LocalLicenseDataList.GetLicenseDataByUsergroupID(usergroupID);

				if ((object.ReferenceEquals(dbMgUser, null) == false) &&
					(object.ReferenceEquals(licenseData, null) == false) &&
					(String.IsNullOrEmpty(licenseData.LoginKey) == false) &&
					(licenseData.UserID != 0))
				{
					soapData = String.Format("{4}Login_Lang={0}&Login_Key={1}&Login_UserID={2}&Login_Product={3}",
												TextResource.ISO639_1_LanguageCode(dbMgUser.LanguageID),
												Functions.HtmlEncode(licenseData.LoginKey),
												licenseData.UserID,
												"SFSMTP",
												"http://www.mail-notify.example/functions/LoginSystem_Mail_Uninstall.asp?");

					byte[] postData = null;
					XmlDocument xmlDoc = null;


					PerformRequest(soapData, postData, RequestTypeEnum.NewUser, out xmlDoc);
				}
				else
				{
					if (ExceptionLog.Enabled)
						ExceptionLog.Publish("BRAVORO :: Failed to Send 'DELETED' Email", ExceptionLevelEnum.LogServerError);
				}
			}
			#endregion
		}

		/// <summary>
		/// The login system is told first, because the notice reads the entry's UserID and customer
		/// ID before the entry is removed from the list.
		/// </summary>
		public override void RemoveUsergroup(Guid usergroupID)
		{
			using (ReaderWriterLockManager syncLock = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.WriterLock))
			{
				this.NotifyLoginSystemAboutDeletion(usergroupID);
				LicenseData licenseData = this.LocalLicenseDataList.GetLicenseDataByUsergroupID(usergroupID);
				this.LocalLicenseDataList.Remove(licenseData);
			}
		}

		/// <summary>
		/// The entry is added synchronously, so the background login started next can find the
		/// usergroup's customer ID. That login's exceptions are not seen by this caller.
		/// </summary>
		public override void AddNewUsergroup(Guid usergroupID)
		{
			AddNewUsergroupInternal(usergroupID);
			AsynchroniousInvoke.FireAndForget<Guid, Guid>(PerformLoginNewUsergroupInternal, usergroupID, Guid.Empty);
		}

		private void AddNewUsergroupInternal(Guid usergroupID)
		{
			using (ReaderWriterLockManager syncLock = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.WriterLock))
			{
				var addLicenseData = CreateLicenseData(usergroupID);

				this.LocalLicenseDataList.Add(addLicenseData);
			}
		}

		/// <summary>
		/// Reads the list without taking the lock and reports whether any entry belongs to the
		/// usergroup.
		/// </summary>
		public override Boolean UsergroupInList(Guid usergroupID)
		{
			foreach (LicenseData licenseData in LocalLicenseDataList)
			{
				if (licenseData.ExtendedProperties.UsergroupID == usergroupID)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Tells the login system that a usergroup was removed, with its UserID, customer ID,
		/// language and product list. Request failures are logged and never thrown, and the reply
		/// is discarded.
		/// </summary>
		private void NotifyLoginSystemAboutDeletion(Guid usergroupID)
		{
			String request = String.Empty;
			String soapData = String.Empty;

			IUsergroup usergroup = ((IObjectProvider<IUsergroupDirectory>)ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>(true)).Current.Usergroups.GetUsergroup(usergroupID);
			LicenseData licenseData = this.LocalLicenseDataList.GetLicenseDataByUsergroupID(usergroupID);


			if ((object.ReferenceEquals(usergroup, null) == false) &&
				(object.ReferenceEquals(licenseData, null) == false))
			{
				String productcode = String.Empty;
				Int32 loginProductIndex = 0;
				foreach (String productCode in GetLoginProductCodes())
				{
					if (productCode == "SFSMTP")
					{
						productcode += String.Format("&Login_Product({0})={1}",
														++loginProductIndex,
														productCode);
					}
					else if (productCode == "VFSMTP")
					{
						productcode += String.Format("&Login_Product({0})={1}",
														++loginProductIndex,
														productCode);
					}
				}

				request = String.Format("{0}Uninstall/?Login_Product={1}&Login_Lang={2}&Login_UserID={3}&Login_MachineID={4}&Login_PartnerID={5}{6}",
											"http://login.licensing.example/loginsystem/",
											"SFSMTP",
											TextResource.ISO639_1_LanguageCode(usergroup.DefaultLanguageID),
											licenseData.UserID,
											licenseData.ExtendedProperties.CustomerID,
											WhitelabelConfiguration.PartnerID,
											productcode);

				Stream stream = null;
				{
					HttpClient httpClient = null;
					try
					{
						httpClient = new HttpClient();
						httpClient.SocketTimeout = 90000;

						// soapData stays empty here, so the notice is always sent as a GET
						// request.
						if (String.IsNullOrEmpty(soapData) == true)
						{
							httpClient.Get(request, out stream);
						}
						else
						{
							httpClient.Post(request, soapData, out stream);
						}
					}
					catch (Exception generalException)
					{
						if (ExceptionLog.Enabled)
						{
							ExceptionLog.Publish(generalException, ExceptionLevelEnum.LogServerError, false);
						}
					}
					finally
					{
						// The response stream and client are released in finally on every path;
						// the stream is closed without being read.
						if (object.ReferenceEquals(stream, null) == false)
						{
							stream.Close();
							stream.Dispose();
							stream = null;
						}
						if (object.ReferenceEquals(httpClient, null) == false)
						{
							httpClient.Dispose();
							httpClient = null;
						}
					}
				}
			}
			else
			{
				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish("BRAVORO :: Failed to notify the login system about usergroup deletion", ExceptionLevelEnum.LogServerError);
				}
			}
		}


		/// <summary>
		/// Builds the request for applying a product key to a usergroup. The URL stays null until
		/// the usergroup has a non-zero account ID from an earlier login, while the body is always
		/// built.
		/// </summary>
		protected override void GenerateUseProductKeyInformation(String productCode, String productKey, Int32 languageLCID, out String url, out String body, Guid usergroupID)
		{
			url = null;
			body = null;

			String customerID = GenerateCustomerID(usergroupID);
			if (String.IsNullOrEmpty(customerID))
			{
				throw new Exception("Could not generate machineID");
			}

			// The customer ID is sent with a hyphen and its checksum appended, URL-encoded, in the
			// same form as the profile request's current machine ID.
			customerID = Functions.UrlEncode(customerID + "-" + LicenseManagement.CreateMachineIDChecksum(customerID));
			UInt64 usergroupAccount = 0;

			LicenseData licenseData = this.LocalLicenseDataList.GetLicenseDataByUsergroupID(usergroupID);
			if (object.ReferenceEquals(licenseData, null) == false)
			{
				usergroupAccount = licenseData.UserID;
			}

			if (usergroupAccount != 0)
			{
				url = GenerateUseProductKeyUrl(customerID, productKey, productCode, usergroupAccount);
			}

			body = GenerateUseProductKeyBody(languageLCID);
		}
	}
}
