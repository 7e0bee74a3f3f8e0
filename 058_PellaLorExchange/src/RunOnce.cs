/*
 * Carries out numbered one-time upgrade steps for the mail-filtering service, picked by the
 * version number that the EnterpriseRunOnce base passes to Execute. Each RunOnce_N method brackets
 * its work with Startup and Shutdown trace events. Most steps are gated by a value under the
 * installation registry key and delete that value once it has been acted on. Step 2 migrates an
 * older database and its v3Convert configuration keys into users, policies, usergroups, ports and
 * licences through the shared user directory, policy manager and data manager. Steps 12–15 hand
 * work to the data manager in pairs that share a registry marker, so they must run in numeric
 * order.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Reflection;
using Microsoft.Win32;
using PellaLor.Common;
using PellaLor.Common.License;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Platform;
using PellaLor.Common.Platform.IPC.Server;
using PellaLor.Common.Platform.Process;
using PellaLor.Common.Platform.Service;
using PellaLor.Common.Platform.Webserver;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Security;
using PellaLor.Common.Threading;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Data;
using PellaLor.Enterprise;
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.UserDirectory.ActiveDirectory;
using PellaLor.Enterprise.License;
using PellaLor.Exchange.Data;
using PellaLor.Exchange.Policy.PolicyAction.MoveToFolder;
using PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Inbound;
using PellaLor.Exchange.UserDirectory;
using PellaLor.Exchange.License;

namespace PellaLor.Exchange
{
	/// <summary>    
	/// Defines the runonce procedure
	/// </summary>
	internal sealed class RunOnce : EnterpriseRunOnce
	{
		/// <summary>
		/// The single instance, created once in the static constructor and handed out through
		/// Current; it is typed as IRunOnce, so callers reach only that interface.
		/// </summary>
		private static readonly IRunOnce _instance;
		
		/// <summary>
		/// Private so that the static constructor is the only place an instance is made, keeping
		/// _instance the sole object of this class.
		/// </summary>
		private RunOnce()
		{
		}//private RunOnce()
		
		/// <summary>
		/// The runtime runs this once, before the first access to any static member, so Current
		/// never returns null.
		/// </summary>
		static RunOnce()
		{
			_instance = new RunOnce();
		}//static RunOnce()
		
		
		#region Properties

		/// <summary>
		/// Entry point for callers that run the upgrade steps; returns the same object on every
		/// call.
		/// </summary>
		internal static IRunOnce Current
		{
			get
			{
				return _instance;
			}//get
		}//internal static IRunOnce Current
		
		#endregion
		
		#region Overrides

		/// <summary>
		/// Supplies the data manager that step 2 casts to IExchangeDataManager for cache reloads,
		/// v3Convert key reads and key deletion.
		/// </summary>
		protected override IDataProvider GetDataProvider()
		{
			return ExchangeDataManager.Current;
		}//protected override IDataProvider GetDataProvider()
		
		/// <summary>
		/// Runs the single step whose number is iRunOnceVersion and returns true, or returns false
		/// for any number outside 0–15 without doing anything. Exceptions that a step does not
		/// catch itself (as in the usergroup loops of steps 0, 1 and 6) propagate out of this
		/// method to the caller.
		/// </summary>
		protected override bool Execute(int iRunOnceVersion)
		{
			bool ret = true;
			
			// Each case maps one number to one method; adding a step needs a new RunOnce_N method
			// and a matching case here, or Execute reports false for it.
			switch (iRunOnceVersion)
			{
				case 0:
					RunOnce_0();
					break;
				case 1:
					RunOnce_1();
					break;
				case 2:
					RunOnce_2();
					break;
				case 3:
					RunOnce_3();
					break;
				case 4:
					RunOnce_4();
					break;
				case 5:
					RunOnce_5();
					break;
				case 6:
					RunOnce_6();
					break;
				case 7:
					RunOnce_7();
					break;
				case 8:
					RunOnce_8();
					break;
				case 9:
					RunOnce_9();
					break;
				case 10:
					RunOnce_10();
					break;
				case 11:
					RunOnce_11();
					break;
				case 12:
					RunOnce_12();
					break;
				case 13:
					RunOnce_13();
					break;
				case 14:
					RunOnce_14();
					break;
				case 15:
					RunOnce_15();
					break;
				// Numbers with no step, including negatives, fall here; ret becomes false and no
				// work is done.
				default:
					ret = false;
					break;
			}//switch (iRunOnceVersion)
			
			return ret;
		}//protected override bool Execute(int iRunOnceVersion)

		#endregion

		#region RunOnce implementations
		
		/// <summary>
		/// Runs the enterprise-level step 0, then stamps every usergroup with the machine's current
		/// time zone type, then seeds the notification list when it is empty. Only the notification
		/// part is guarded; an exception from the usergroup loop leaves this method.
		/// </summary>
		private static void RunOnce_0()
		{
			if(ActivityLog.Enabled == true)
			{				
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Trace, "RunOnce 0 Initialized");
			}//if(ActivityLog.Enabled == true)
			// The shared enterprise step 0 runs before the Exchange-specific work below.
			EnterpriseRunOnce.Enterprise_RunOnce_0();
			
			// Read once outside the loop so every usergroup gets the same TimeZoneType value.
			TimeZoneEx timeZone = TimeZoneEx.CurrentTimeZone;
			IUsergroupDirectory usergroupDirectory = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>(true).Current; 
			// Setting the property on each usergroup object is the only write here; no separate
			// save call follows in this method.
			foreach(IUsergroup usergroup in usergroupDirectory.Usergroups)
			{
				usergroup.TimeZoneType = timeZone.TimeZoneType;
			}//foreach(IUsergroup usergroup in usergroupDirectory.Usergroups)
			
			// The notification list is fetched through the plugin host by module GUID and method
			// name; any failure there is logged at Information level and the step still finishes.
			try
			{
				NotificationList nList = PluginHost.Current.PluginMethodInvocation(NotificationManagerService<IExchangeUserDirectory, IExchangeUser>.MODULE_GUID, "GetNotificationList", null, true) as NotificationList;
				// A null result (call failed or the returned object is not a NotificationList) and
				// a non-empty list both leave notifications untouched, so existing entries are
				// never overwritten.
				if ((nList != null) && (nList.Count == 0))
				{
					// Adds one entry with a fresh GUID for the configured company address,
					// subscribed to the five immediate user events combined with bitwise OR,
					// attached to the default usergroup.
					nList.Add(new NotificationEntry(Guid.NewGuid(), Configuration.CompanyEmail, (NotificationTypeEnum.Immediate_UserAdded | NotificationTypeEnum.Immediate_UserDeleted | NotificationTypeEnum.Immediate_UserRestored | NotificationTypeEnum.Immediate_UserDisabled | NotificationTypeEnum.Immediate_UserEnabled), PluginUsergroupConstants.DEFAULT_USERGROUPID)); 
					// Writes the list back; the last argument differs from the read call (false
					// here, true there).
					PluginHost.Current.PluginMethodInvocation(NotificationManagerService<IExchangeUserDirectory, IExchangeUser>.MODULE_GUID, "SetNotificationList", new object[] {nList}, false);
				}//if ((nList != null) && (nList.Count == 0))
			}//try
			catch(Exception ex)
			{
				// ExceptionLog.Enabled is checked before each Publish so nothing is formatted when
				// logging is off; the same pattern recurs throughout the file.
				if(ExceptionLog.Enabled == true)
				{
					ExceptionLog.Publish(ex, ExceptionLevelEnum.Information);
				}//if(ExceptionLog.Enabled == true)
			}//catch(Exception ex)
			
			if(ActivityLog.Enabled == true)
			{				
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Trace, "RunOnce 0 Ended");
			}//if(ActivityLog.Enabled == true)
		}//private static void RunOnce_0()
		
		/// <summary>
		/// Converts every usergroup whose criteria object has the obsolete Active Directory
		/// criteria type into the Ex criteria type, resolving each old criterion to a known
		/// organizational unit. Usergroups with any other criteria type are left alone. No
		/// exception handling is present, so a failure propagates to Execute's caller.
		/// </summary>
		private static void RunOnce_1()
		{
			if(ActivityLog.Enabled == true)
			{				
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Trace, "RunOnce 1 Initialized");
			}//if(ActivityLog.Enabled == true)
			
			// The `as` cast yields null when the configured directory settings are not the Active
			// Directory type; adSettings is then used only inside the loop, for usergroups that
			// still have obsolete criteria.
			EnterpriseActiveDirectoryUserDirectorySettings adSettings = ObjectContainer.ResolveSingleton<IEnterpriseUserDirectorySettingsProvider>(true).Current as EnterpriseActiveDirectoryUserDirectorySettings;
			EnterpriseActiveDirectoryUsergroupCriteriaEx newCriteria;
			
			IUsergroupDirectory usergroupDirectory = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>(true).Current;
			
			List<IPair<string, string>> oldCriteriaList;
			List<PellaLor.Common.UserDirectory.LDAP.ActiveDirectoryUnitInformation> ouList;
			PellaLor.Common.UserDirectory.LDAP.ActiveDirectoryUnitInformation ou;

			foreach(IUsergroup usergroup in usergroupDirectory.Usergroups)
			{
				// The `is` test matches the obsolete type and its subclasses; groups already
				// converted have the Ex type and are skipped, so running this twice changes
				// nothing further.
				if(usergroup.Criteria is PellaLor.Enterprise.UserDirectory.ActiveDirectory.Obsolete.EnterpriseActiveDirectoryUsergroupCriteria)
				{
					newCriteria = new EnterpriseActiveDirectoryUsergroupCriteriaEx();
					
					ouList = new List<PellaLor.Common.UserDirectory.LDAP.ActiveDirectoryUnitInformation>();
					// Copies the old LDAP criteria into a list so they can be iterated while the
					// usergroup is later reassigned a new criteria object.
					oldCriteriaList = new List<IPair<string, string>>((usergroup.Criteria as PellaLor.Enterprise.UserDirectory.ActiveDirectory.Obsolete.EnterpriseActiveDirectoryUsergroupCriteria).LDAPCriterias);
					
					foreach(IPair<string, string> oldCriteria in oldCriteriaList)
					{
						// Each old criterion is a pair whose Second holds an AdsPath; the matching
						// organizational unit is found by exact string Equals, so case or spacing
						// differences mean no match.
						ou = adSettings.OrganizationalUnits.Find(delegate(PellaLor.Common.UserDirectory.LDAP.ActiveDirectoryUnitInformation cur)
						                                         {
						                                         	return cur.AdsPath.Equals(oldCriteria.Second);
						                                         });
						// Unmatched criteria are dropped silently. Example: a group with three old
						// criteria where only two AdsPaths exist among the configured units ends
						// with two units in its new criteria.
						if(ou != null)
						{
							// A clone is stored so later changes to the shared settings' unit
							// objects do not alter this usergroup's criteria.
							ouList.Add(ou.Clone());
						}//if(ou != null)
					}//foreach(IPair<string, string> oldCriteria in oldCriteriaList)
					// An empty array results when no old criterion matched.
					newCriteria.LDAPCriterias = ouList.ToArray();
					
					// Every converted group is set to Subtree evaluation, whatever the old
					// criteria implied.
					newCriteria.EvaluationType = EnterpriseActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.Subtree;
					
					// Assigning the new object replaces the obsolete criteria, which is what the
					// `is` check keys on for the next pass.
					usergroup.Criteria = newCriteria;
				}//if(usergroup.Criteria is EnterpriseActiveDirectoryUsergroupCriteria)
			}//foreach(IUsergroup usergroup in usergroupDirectory.Usergroups)
			
			if(ActivityLog.Enabled == true)
			{				
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Trace, "RunOnce 1 Ended");
			}//if(ActivityLog.Enabled == true)
		}//private static void RunOnce_1()
		
		/// <summary>
		/// Migrates an older installation when the registry holds the v4 upgrade marker and the old
		/// database file exists. Order matters: the migration tool runs first, caches are reloaded,
		/// then users, default-policy filters, per-user filters, usergroup language,
		/// post-processing policies, administration port and licences are converted from v3Convert
		/// keys, each key deleted after it is consumed. The old installation is uninstalled only if
		/// the tool exited with 0, and the website restarts only if its port changed. Any exception
		/// reaching the outer catch ends the remaining work without logging. This is an instance
		/// method because it calls GetDataProvider.
		/// </summary>
		private void RunOnce_2()
		{
			if(ActivityLog.Enabled == true)
			{				
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Trace, "RunOnce 2 Initialized");
			}//if(ActivityLog.Enabled == true)
			
			// Declared outside the try so the finally block can close it whichever path is taken.
			RegistryKey key = null;
			
			try
			{
				// Opened read-only; this step only reads the marker and the AdministrationPort
				// value and never deletes the marker.
				key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\PellaLor\\Installation", false);
				if (key != null)
				{
					//v4 Upgrade 
					object oV4Upgrade = key.GetValue("SEMv4Upgrade", null);
					if (oV4Upgrade != null)
					{
						// The old database path is under the machine's Program Files folder, while
						// the migration target is under Configuration.InstallationPath.
						string dbFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "PellaLor\\db\\sqlite\\sem.dat");
						// Without the old file no migration or conversion happens; only the trace
						// in the else branch and the migration folder cleanup below run.
						if (File.Exists(dbFileName) == true)
						{
							//Get all users before actual migration
							IExchangeUserDirectory userDirectory =  ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>(true).Current;
							PluginUserList userList = userDirectory.AllUsers;
							//Not really needed in here, but it looks like, that it needs this functionality
							userList = null;

							// Starts at 0 so a successful wait leaves the tool's own exit code;
							// only a launch exception forces -1.
							int iExitCode = 0;
							try
							{
								// Waits for the migration tool. If launching it throws, iExitCode
								// is set to -1, so the old uninstall at the end is skipped.
								iExitCode = ProcessHelper.LaunchProcess(Path.Combine(Configuration.InstallationPath, "Migration\\DalveNia.exe"), String.Format("\"{0}\" \"{1}\"", dbFileName, Path.Combine(Configuration.InstallationPath, "db\\SQLite\\sem.dat")), true);
							}//try
							catch(Exception ex)
							{
								iExitCode = -1;
								if(ExceptionLog.Enabled == true)
								{
									ExceptionLog.Publish(ex, ExceptionLevelEnum.Warning);
								}//if(ExceptionLog.Enabled == true)
							}//catch(Exception ex)
							
							if(ActivityLog.Enabled == true)
							{
								// A non-zero exit code, including the forced -1, is logged as
								// Warning rather than Trace.
								ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, (iExitCode == 0) ? ActivityStatusEnum.Trace : ActivityStatusEnum.Warning, String.Format("DB Migration ExitCode {0}", iExitCode));
							}//if(ActivityLog.Enabled == true)

							// If the provider does not implement IExchangeDataManager, every
							// conversion below is skipped, as are the old uninstall and website
							// restart.
							IExchangeDataManager dataManager = GetDataProvider() as IExchangeDataManager;
							if (dataManager != null)
							{
								// The user cache is reloaded and the directory cache cleared so
								// AllUsers below reflects the migrated database rather than what
								// was loaded before the tool ran.
								dataManager.ReloadUserCache();
								(userDirectory as ICachingObject).ClearCache();
								
								bool bWarnings = false;
								
								//Check for disabled users
								userList = userDirectory.AllUsers;
								// Every user whose UserType is Exchange is set to NoProduct;
								// bWarnings only records that at least one user changed.
								foreach(IExchangeUser user in userList)
								{
									if (user.UserType == UserTypeEnum.Exchange)
									{
										user.UserState = UserStateEnum.NoProduct;
										bWarnings = true;
										
									}//if (user.UserType == UserTypeEnum.Exchange)
								}//foreach(IExchangeUser user in userList)
								if (bWarnings == true)
								{
									// Saved only when a user changed, so an empty or unaffected
									// list causes no write.
									userDirectory.SetUserList(userList);
								}//if (bWarnings == true)
								userList = null;
								
								#region Enterprise settings
								
								// Reused for each v3Convert key read below; each read replaces the
								// previous list.
								List<Pair<string, string>> filterConfigList = null;
								// Filter, user-filter and post-processing conversions that touch
								// policies all depend on this default policy of the default
								// usergroup; when it is null, none of the filter keys are read or
								// deleted.
								PellaLor.Common.Policy.Policy in_Policy = PolicyManager.Current.GetDefaultPolicy(PluginUsergroupConstants.DEFAULT_USERGROUPID) as PellaLor.Common.Policy.Policy;
								if (in_Policy != null)
								{
									#region Filter Settings
									// The v3 key path names one GUID while the filter is fetched
									// from the policy by a different GUID on the next lines; the
									// config key and the policy filter are identified separately.
									filterConfigList = dataManager.GetSEMv3Configuration("v3Convert\\FilterConfig\\Filters\\{6A87ADB0-C5AD-48CF-963D-C14F71732C5F}");
									// An empty list skips applying settings, but the key is still
									// deleted afterwards.
									if (filterConfigList.Count != 0)
									{
										Guid allowlistModuleGUID = new Guid("{4881EB23-2C55-44f8-AE1D-40BFE93693E1}");
										// The filter is looked up in the Inbound direction only.
										IMailFilter allowlistMailFilter = in_Policy.GetMailFilter(allowlistModuleGUID, MailDirectionEnum.Inbound);
										if (allowlistMailFilter != null)
										{
											IMailFilterSettings settings = allowlistMailFilter.GetSettings();
											if (settings != null)
											{
												foreach (Pair<string, string> sFilterSetting in filterConfigList)
												{
													if (sFilterSetting.First == "GBLE" && !String.IsNullOrEmpty(sFilterSetting.Second))
													{
														// The target fields are non-public instance fields,
														// reached by reflection; if the settings type lacks
														// the field, the entry is skipped without error.
														FieldInfo settingsFieldInfo = settings.GetType().GetField("GlobalBlackListEmails", BindingFlags.NonPublic | BindingFlags.Instance);
														if(settingsFieldInfo != null)
														{
															string[] possibleArray = sFilterSetting.Second.Split(new string[] {","}, StringSplitOptions.RemoveEmptyEntries);
															if (possibleArray.Length > 0)
															{
																settingsFieldInfo.SetValue(settings, possibleArray);
															}//if (possibleArray.Length > 0)
														}//if(settingsFieldInfo != null)
													}
													else if (sFilterSetting.First == "GBLD" && !String.IsNullOrEmpty(sFilterSetting.Second))
													{
														FieldInfo settingsFieldInfo = settings.GetType().GetField("GlobalBlackListDomains", BindingFlags.NonPublic | BindingFlags.Instance);
														if(settingsFieldInfo != null)
														{
															string[] possibleArray = sFilterSetting.Second.Split(new string[] {","}, StringSplitOptions.RemoveEmptyEntries);
															if (possibleArray.Length > 0)
															{
																settingsFieldInfo.SetValue(settings, possibleArray);
															}//if (possibleArray.Length > 0)
														}//if(settingsFieldInfo != null)
													}
													else if (sFilterSetting.First == "GWLE" && !String.IsNullOrEmpty(sFilterSetting.Second))
													{
														FieldInfo settingsFieldInfo = settings.GetType().GetField("GlobalWhiteListEmails", BindingFlags.NonPublic | BindingFlags.Instance);
														if(settingsFieldInfo != null)
														{
															string[] possibleArray = sFilterSetting.Second.Split(new string[] {","}, StringSplitOptions.RemoveEmptyEntries);
															if (possibleArray.Length > 0)
															{
																settingsFieldInfo.SetValue(settings, possibleArray);
															}//if (possibleArray.Length > 0)
														}//if(settingsFieldInfo != null)
													}
													else if (sFilterSetting.First == "GWLD" && !String.IsNullOrEmpty(sFilterSetting.Second))
													{
														FieldInfo settingsFieldInfo = settings.GetType().GetField("GlobalWhiteListDomains", BindingFlags.NonPublic | BindingFlags.Instance);
														if(settingsFieldInfo != null)
														{
															string[] possibleArray = sFilterSetting.Second.Split(new string[] {","}, StringSplitOptions.RemoveEmptyEntries);
															if (possibleArray.Length > 0)
															{
																settingsFieldInfo.SetValue(settings, possibleArray);
															}//if (possibleArray.Length > 0)
														}//if(settingsFieldInfo != null)
													}
												}//foreach (Pair<string, string> sFilterSetting in filterConfigList)
												// Written back once, after all entries have been
												// applied to the same settings object.
												allowlistMailFilter.SetSettings(settings);
											}//if (settings != null)
										}//if (allowlistMailFilter != null)
									}//if (filterConfigList.Count != 0)
									
									// Deleted whether or not anything was applied, so a missing
									// filter or empty list still consumes the key.
									dataManager.DeleteConfigurationKey("v3Convert\\FilterConfig\\Filters\\{6A87ADB0-C5AD-48CF-963D-C14F71732C5F}");
									
									
									filterConfigList = dataManager.GetSEMv3Configuration("v3Convert\\FilterConfig\\Filters\\{7505D15D-07D7-4860-A95D-98E8E7BFA5AA}");
									if (filterConfigList.Count != 0)
									{
										Guid languageCharsetModuleGUID = new Guid("{C3F1998C-982F-40ca-8B31-3EC3289939C4}");
										IMailFilter languageCharsetMailFilter = in_Policy.GetMailFilter(languageCharsetModuleGUID, MailDirectionEnum.Inbound);
										if (languageCharsetMailFilter != null)
										{
											IMailFilterSettings settings = languageCharsetMailFilter.GetSettings();
											if (settings != null)
											{
												foreach (Pair<string, string> sFilterSetting in filterConfigList)
												{
													// FilterState is a public property here; only "0"
													// and "1" are applied, as byte 0 and byte 1, and any
													// other value is ignored.
													if (sFilterSetting.First == "blocktype")
													{
														PropertyInfo settingsPropertyInfo = settings.GetType().GetProperty("FilterState");
														if(settingsPropertyInfo != null)
														{
															if (sFilterSetting.Second == "0")
															{
																settingsPropertyInfo.SetValue(settings, (byte)0, null);
															}//if (sFilterSetting.Second == "0")
															else if (sFilterSetting.Second == "1")
															{
																settingsPropertyInfo.SetValue(settings, (byte)1, null);
															}//else if (sFilterSetting.Second == "1")
														}//if(settingsPropertyInfo != null)
													}
													else if (sFilterSetting.First == "lcid" && !String.IsNullOrEmpty(sFilterSetting.Second))
													{
														// Only non-empty values are considered for the
														// language list.
														PropertyInfo settingsPropertyInfo = settings.GetType().GetProperty("LanguageIDs");
														if(settingsPropertyInfo != null)
														{
															List<uint> newLanguageList = new List<uint>();
															uint uiConvert;
															// This global list is split on semicolons, unlike
															// the per-user list below, which uses commas.
															// Example: "1031;abc;1036" gives 1031 and 1036;
															// "abc" fails TryParse and is skipped.
															foreach (string sLanguage in sFilterSetting.Second.Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries))
															{
																if (UInt32.TryParse(sLanguage, out uiConvert) == true)
																{
																	newLanguageList.Add(uiConvert);
																}//if (UInt32.TryParse(sLanguage, out uiConvert) == true)
															}//foreach (string sLanguage in sFilterSetting.Second.Split(';'))
															// When nothing parsed, the existing LanguageIDs are
															// kept.
															if (newLanguageList.Count != 0)
															{
																settingsPropertyInfo.SetValue(settings, newLanguageList.ToArray(), null);
															}//if (newLanguageList.Count != 0)
														}//if(settingsPropertyInfo != null)
													}
												}//foreach (Pair<string, string> sFilterSetting in filterConfigList)
												// Saved even if no entry matched, which writes back
												// the unchanged settings.
												languageCharsetMailFilter.SetSettings(settings);
											}//if (settings != null)
										}//if (languageCharsetMailFilter != null)
									}//if (filterConfigList.Count != 0)
									
									dataManager.DeleteConfigurationKey("v3Convert\\FilterConfig\\Filters\\{7505D15D-07D7-4860-A95D-98E8E7BFA5AA}");
									
									
									
									filterConfigList = dataManager.GetSEMv3Configuration("v3Convert\\FilterConfig\\Filters\\{4E3E5411-9A5D-4280-84DA-4A6A0CD3BA92}");
									if (filterConfigList.Count != 0)
									{
										Guid antivirusModuleGUID = new Guid("{71E655A3-27F8-41de-A507-3DB26344810C}");
										IMailFilter antivirusMailFilter = in_Policy.GetMailFilter(antivirusModuleGUID, MailDirectionEnum.Inbound);
										if (antivirusMailFilter != null)
										{
											IMailFilterSettings settings = antivirusMailFilter.GetSettings();
											if (settings != null)
											{
												foreach (Pair<string, string> sFilterSetting in filterConfigList)
												{
													// Only the FilterThreshold entry is applied; other
													// names in this key are ignored.
													if (sFilterSetting.First == "FilterThreshold")
													{
														FieldInfo settingsFieldInfo = settings.GetType().GetField("FilterThreshold", BindingFlags.NonPublic | BindingFlags.Instance);
														if(settingsFieldInfo != null)
														{
															byte value;
															// Byte.TryParse accepts 0–255 only, so "300", "-1"
															// or an empty value leave the field unchanged.
															if (Byte.TryParse(sFilterSetting.Second, out value))
															{
																settingsFieldInfo.SetValue(settings, value);
															}//if (Byte.TryParse(sFilterSetting.Second, out value) == true)
														}//if(settingsFieldInfo != null)
													}
												}//foreach (Pair<string, string> sFilterSetting in filterConfigList)
												antivirusMailFilter.SetSettings(settings);
											}//if (settings != null)
										}//if (antivirusMailFilter != null)
									}//if (filterConfigList.Count != 0)
									
									dataManager.DeleteConfigurationKey("v3Convert\\FilterConfig\\Filters\\{4E3E5411-9A5D-4280-84DA-4A6A0CD3BA92}");
									
									#endregion
									
									
									
									#region User Settings
									
									#region Filter Settings
									
									// Each entry name has the form user GUID, module GUID and
									// setting name separated by backslashes; the value is the
									// setting itself.
									filterConfigList = dataManager.GetSEMv3Configuration("v3Convert\\UserFilterConfig");
									if (filterConfigList.Count != 0)
									{
										// The v3 module GUIDs found in entry names are translated
										// to the GUIDs used for user settings; the pairs
										// correspond to the GUIDs used for the default-policy
										// conversion above, but crosswise.
										Guid allowlistModuleGUID = new Guid("{6A87ADB0-C5AD-48CF-963D-C14F71732C5F}");
										Guid allowlistUserSettingsGUID = new Guid("{4881EB23-2C55-44f8-AE1D-40BFE93693E1}");
										Guid languagecharsetModuleGUID = new Guid("{7505D15D-07D7-4860-A95D-98E8E7BFA5AA}");
										Guid languagecharsetUserSettingsGUID = new Guid("{C3F1998C-982F-40ca-8B31-3EC3289939C4}");
										
										foreach (Pair<string, string> sFilterSetting in filterConfigList)
										{
											// Empty values carry nothing to apply.
											if (String.IsNullOrEmpty(sFilterSetting.Second))
											{
												continue;
											}//if (String.IsNullOrEmpty(sFilterSetting.Second) == true)
											// RemoveEmptyEntries means a doubled backslash does
											// not create an empty part, so "a\\b\c" still yields
											// three parts.
											string[] parameterArray = sFilterSetting.First.Split(new char[] {'\\'}, StringSplitOptions.RemoveEmptyEntries);
											// Any other part count skips the entry; a name with an
											// extra segment is ignored, not truncated.
											if (parameterArray.Length != 3)
											{
												continue;
											}//if (parameterArray.Length != 3)
											
											// A part that is not a valid GUID string makes the
											// Guid constructor throw; the exception reaches the
											// outer catch and ends the rest of this method without
											// logging.
											Guid userGUID = new Guid(parameterArray[0]);
											Guid moduleGUID = new Guid(parameterArray[1]);
											string settingsName = parameterArray[2];
											
											// Only the two known module GUIDs are converted; an
											// entry for any other module is skipped.
											if (moduleGUID.Equals(languagecharsetModuleGUID) == true)
											{
												moduleGUID = languagecharsetUserSettingsGUID;
											}//if (moduleGUID.Equals(languagecharsetModuleGUID) == true)
											else if (moduleGUID.Equals(allowlistModuleGUID) == true)
											{
												moduleGUID = allowlistUserSettingsGUID;
											}//else if (moduleGUID.Equals(allowlistModuleGUID) == true)
											else
											{
												continue;
											}//else
											
											// The second argument is true here, while the mailbox
											// lookups in the post-processing section pass false.
											IExchangeUser user = userDirectory.GetUserFromUniqueID(userGUID, true);
											if (user != null)
											{
												// A fresh map is built for each entry and filled
												// with just the one module's settings object, which
												// is then stored for the user.
												MailFilterUserSettingsMap userSettingsMap = new MailFilterUserSettingsMap();
												// A null result means the map offers no settings for
												// that module, and the entry is skipped.
												IMailFilterUserSettings userSettings = userSettingsMap.GetMailFilterUserSettings(moduleGUID); 
												if (userSettings != null)
												{
													// Tracks whether a property was set; entries with an
													// unknown setting name or an unsupported value
													// change nothing and cause no save.
													bool bChanged = false;
													if (moduleGUID == allowlistUserSettingsGUID)
													{
														if (settingsName == "uble")
														{
															PropertyInfo settingsPropertyInfo =  userSettings.GetType().GetProperty("UserBlackListEmails");
															if(settingsPropertyInfo != null)
															{
																// The value becomes the whole array after splitting
																// on commas, replacing any earlier list for that
																// setting.
																settingsPropertyInfo.SetValue(userSettings, sFilterSetting.Second.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries), null);
																bChanged = true;
															}//if(settingsPropertyInfo != null)
														}//if (settingsName == "uble")
														else if (settingsName == "ubld")
														{
															PropertyInfo settingsPropertyInfo =  userSettings.GetType().GetProperty("UserBlackListDomains");
															if(settingsPropertyInfo != null)
															{
																settingsPropertyInfo.SetValue(userSettings, sFilterSetting.Second.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries), null);
																bChanged = true;
															}//if(settingsPropertyInfo != null)
														}//else if (settingsName == "ubld")
														else if (settingsName == "uwle")
														{
															PropertyInfo settingsPropertyInfo =  userSettings.GetType().GetProperty("UserWhiteListEmails");
															if(settingsPropertyInfo != null)
															{
																settingsPropertyInfo.SetValue(userSettings, sFilterSetting.Second.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries), null);
																bChanged = true;
															}//if(settingsPropertyInfo != null)
														}//if else (settingsName == "uwle")
														else if (settingsName == "uwld")
														{
															PropertyInfo settingsPropertyInfo =  userSettings.GetType().GetProperty("UserWhiteListDomains");
															if(settingsPropertyInfo != null)
															{
																settingsPropertyInfo.SetValue(userSettings, sFilterSetting.Second.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries), null);
																bChanged = true;
															}//if(settingsPropertyInfo != null)
														}//if else (settingsName == "uwld")
													}//if (moduleGUID == allowlistUserSettingsGUID)
													else if (moduleGUID == languagecharsetUserSettingsGUID)
													{
														// Like the global blocktype entry, only "0" and "1"
														// are mapped to byte values for FilterState.
														if (settingsName == "mode")
														{
															PropertyInfo settingsPropertyInfo =  userSettings.GetType().GetProperty("FilterState");
															if(settingsPropertyInfo != null)
															{
																if (sFilterSetting.Second == "0")
																{
																	settingsPropertyInfo.SetValue(userSettings, (byte)0, null);
																	bChanged = true;
																}//if (sFilterSetting.Second == "0")
																else if (sFilterSetting.Second == "1")
																{
																	settingsPropertyInfo.SetValue(userSettings, (byte)1, null);
																	bChanged = true;
																}//else if (sFilterSetting.Second == "1")
															}//if(settingsPropertyInfo != null)
														}//if (settingsName == "mode")
														else if (settingsName == "lcids")
														{
															if (!String.IsNullOrEmpty(sFilterSetting.Second))
															{
																PropertyInfo settingsPropertyInfo =  userSettings.GetType().GetProperty("LanguageIDs");
																if(settingsPropertyInfo != null)
																{
																	List<uint> newLanguageList = new List<uint>();
																	uint uiConvert;
																	// Per-user language lists are comma-separated;
																	// "1031,1036,x" yields 1031 and 1036, and an
																	// all-invalid list leaves LanguageIDs unchanged.
																	foreach (string sLanguage in sFilterSetting.Second.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries))
																	{
																		if (UInt32.TryParse(sLanguage, out uiConvert) == true)
																		{
																			newLanguageList.Add(uiConvert);
																		}//if (UInt32.TryParse(sLanguage, out uiConvert) == true)
																	}//foreach (string sLanguage in sFilterSetting.Second.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries))
																	if (newLanguageList.Count != 0)
																	{
																		settingsPropertyInfo.SetValue(userSettings, newLanguageList.ToArray(), null);
																		bChanged = true;
																	}//if (newLanguageList.Count != 0)
																}//if(settingsPropertyInfo != null)
															}//if (!String.IsNullOrEmpty(sFilterSetting.Second))
														}//if else (settingsName == "lcids")
													}//if (moduleGUID == languagecharsetUserSettingsGUID)
													
													
													// Saving goes through the plugin host obtained from
													// the engine, keyed by the user GUID.
													if (bChanged == true)
													{
														userSettingsMap.SetMailFilterUserSettings(moduleGUID, userSettings);
														((PluginHost)ExchangeEngine.Current.PluginHost).SetMailFilterUserSettings(userGUID, userSettingsMap);
													}//if (bChanged == true)
												}//if (userSettings != null)
											}//if (user != null)
										}//foreach (Pair<string, string> sFilterSetting in filterConfigList)
									}//if (filterConfigList.Count != 0)
									
									dataManager.DeleteConfigurationKey("v3Convert\\UserFilterConfig");
									
									#endregion
									
									#endregion
								}//if (in_Policy != null)
								
								#endregion
								
								
								
								#region Usergroup Settings
								
								// Starts at 2057, the fallback used when the key is absent; this
								// raw value, not the usergroup's resolved ID, is later passed to
								// UseProductKey.
								int defaultLanguageID = 2057;
								IUsergroupDirectory usergroupDirectory = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>(true).Current;
								IUsergroup defaultUsergroup = usergroupDirectory.Usergroups.GetUsergroup(PluginUsergroupConstants.DEFAULT_USERGROUPID);
								if (defaultUsergroup != null)
								{
									List<Pair<string, string>> defaultLanguageIDList = dataManager.GetSEMv3Configuration("v3Convert\\defaultLanguageID");
									// Requires exactly one entry with the expected name; zero or
									// several entries leave the default in place.
									if ((defaultLanguageIDList.Count == 1) && (defaultLanguageIDList[0].First == "defaultLanguageID"))
									{
										// On a failed parse TryParse sets defaultLanguageID to 0,
										// and that 0 is the value later passed to the licensing
										// step.
										if (Int32.TryParse(defaultLanguageIDList[0].Second, out defaultLanguageID) == true)
										{
											// The ID is passed through its ISO 639-1 code and
											// back, so the stored value is whatever GetLanguageID
											// returns for that code, which need not equal the raw
											// number.
											defaultUsergroup.DefaultLanguageID = TextResource.GetLanguageID(TextResource.ISO639_1_LanguageCode(defaultLanguageID));
											// Users and the global usergroup are updated only when
											// the resolved language differs from 2057.
											if (defaultUsergroup.DefaultLanguageID != 2057)
											{
												PluginUserList users = new PluginUserList();
												foreach (IExchangeUser enterpriseUser in userDirectory.AllUsers)
												{
													// Each user is cloned before its LanguageID is set,
													// so the directory's own objects change only when
													// SetUserList saves the clones.
													IExchangeUser user = enterpriseUser.Clone() as IExchangeUser;
													user.LanguageID = defaultUsergroup.DefaultLanguageID;
													users.Add(user);
												}//foreach (IExchangeUser enterpriseUser in userDirectory.AllUsers)
												if (users.Count != 0)
												{
													// Skipped when the directory has no users.
													userDirectory.SetUserList(users);
												}//if (users.Count != 0)
												
												
												// The global usergroup gets the same language as the
												// default one, when it exists.
												IUsergroup globalUsergroup = usergroupDirectory.Usergroups.GetUsergroup(PluginUsergroupConstants.GLOBAL_USERGROUPID);
												if (globalUsergroup != null)
												{
													globalUsergroup.DefaultLanguageID = defaultUsergroup.DefaultLanguageID;
												}//if (globalUsergroup != null)
											}//if (defaultUsergroup.DefaultLanguageID != 2057)
										}//if (Int32.TryParse(defaultLanguageIDList[0].Second, out defaultLanguageID) == true)
									}//if ((defaultLanguageIDList.Count == 1) && (defaultLanguageIDList[0].First == "defaultLanguageID"))
									
									// Deleted whenever the default usergroup exists, even if the
									// value was missing or unparsable.
									dataManager.DeleteConfigurationKey("v3Convert\\defaultLanguageID");
								}//if (defaultUsergroup != null)
								
								#endregion
								
								
								
								#region Post processing settings
								
								
								
								// Hold the user GUIDs to be moved to the POP3 or mobile policies;
								// capacity 0 since many installations have none.
								List<Guid> pop3PostProcessing = new List<Guid>(0);
								List<Guid> mobilePostProcessing = new List<Guid>(0);
								
								List<Pair<string, string>> userPostProcessingList = dataManager.GetSEMv3Configuration("v3Convert\\UserPostProcessing");
								if (userPostProcessingList.Count != 0)
								{
									foreach (Pair<string, string> userPostProcessingSetting in userPostProcessingList)
									{
										// Each entry name is a user GUID in standard form; an
										// invalid string throws into the outer catch.
										Guid userGUID = new Guid(userPostProcessingSetting.First);

										IExchangeUser user = userDirectory.GetUserFromUniqueID(userGUID, true);
										if (user != null)
										{
											// Convert.ToByte throws on non-numeric text or values
											// above 255, which also reaches the outer catch.
											byte value = Convert.ToByte(userPostProcessingSetting.Second);
											// Value 1 marks a POP3 user and 3 a mobile user; any
											// other value, and users not found in the directory,
											// are ignored.
											if (value == 1)
											{
												pop3PostProcessing.Add(userGUID);
											}//if (value == 1)
											else if (value == 3)
											{
												mobilePostProcessing.Add(userGUID);
											}
										}//if (user != null)
									}//foreach (Pair<string, string> userPostProcessingSetting in userPostProcessing)
									
									// Unlike the other keys this one is deleted only when it had
									// entries.
									dataManager.DeleteConfigurationKey("v3Convert\\UserPostProcessing");
								}//if (userPostProcessingList.Count != 0)
								
								// The same key holds both mailbox user IDs and flag words, read in
								// two passes.
								List<Pair<string, string>> postProcessingList = dataManager.GetSEMv3Configuration("v3Convert\\PostProcessing");
								if (postProcessingList.Count != 0)
								{
									IExchangeUser postprocessingMailBoxUser = null;
									bool bPostprocessingMailboxMarkAsRead = false;
									IExchangeUser pop3PostprocessingMailBoxUser = null;
									bool bPop3PostprocessingMailboxMarkAsRead = false;
									IExchangeUser mobilePostprocessingMailBoxUser = null;
									bool bMobilePostprocessingMailboxMarkAsRead = false;
									
									// First pass resolves the mailbox users, so the second pass
									// can use them regardless of where the flag entries sit in the
									// list.
									foreach (Pair<string, string> postProcessingSetting in postProcessingList)
									{
										if ((postProcessingSetting.First == "PostProcessingMailboxUserID") && (String.IsNullOrEmpty(postProcessingSetting.Second) == false))
										{
											// Mailbox user IDs are stored in the old byte order
											// and must be converted before lookup; see
											// ConvertFromOctetGuid.
											Guid useriD = ConvertFromOctetGuid(new Guid(postProcessingSetting.Second));
											postprocessingMailBoxUser = userDirectory.GetUserFromUniqueID(useriD, false);
										}//if ((postProcessingSetting.First == "PostProcessingMailboxUserID") && (String.IsNullOrEmpty(postProcessingSetting.Second) == false))
										else if ((postProcessingSetting.First == "Pop3PostProcessingMailboxUserID") && (String.IsNullOrEmpty(postProcessingSetting.Second) == false))
										{
											// The POP3 mailbox user is only looked up when at
											// least one POP3 user exists, because the POP3 policy
											// is only created in that case.
											if (pop3PostProcessing.Count != 0)
											{
												Guid useriD = ConvertFromOctetGuid(new Guid(postProcessingSetting.Second));
												pop3PostprocessingMailBoxUser = userDirectory.GetUserFromUniqueID(useriD, false);
											}//if (pop3PostProcessing.Count != 0)
										}//else if ((postProcessingSetting.First == "Pop3PostProcessingMailboxUserID") && (String.IsNullOrEmpty(postProcessingSetting.Second) == false))
										else if ((postProcessingSetting.First == "MobilePostProcessingMailboxUserID") && (String.IsNullOrEmpty(postProcessingSetting.Second) == false))
										{
											if (mobilePostProcessing.Count != 0)
											{
												Guid useriD = ConvertFromOctetGuid(new Guid(postProcessingSetting.Second));
												mobilePostprocessingMailBoxUser = userDirectory.GetUserFromUniqueID(useriD, false);
											}//if (mobilePostProcessing.Count != 0)
										}//else if ((postProcessingSetting.First == "MobilePostProcessingMailboxUserID") && (String.IsNullOrEmpty(postProcessingSetting.Second) == false))
									}//foreach (Pair<string, string> postProcessingSetting in postProcessingList)
									
									
									PellaLor.Common.Policy.Policy pop3Policy = null;
									PellaLor.Common.Policy.Policy mobilePolicy = null;
									// Second pass applies the flag words: PostProcessing to the
									// default policy, the POP3 and mobile entries to policies
									// created on demand.
									foreach (Pair<string, string> postProcessingSetting in postProcessingList)
									{
										if (postProcessingSetting.First == "PostProcessing")
										{
											if (in_Policy != null)
											{
												// Convert.ToUInt32 throws on text that is not a
												// number, ending the method through the outer catch.
												uint postProcessingFlags = Convert.ToUInt32(postProcessingSetting.Second);
												
												// Bit 0x4 set leaves the policy's block action
												// untouched. Otherwise 0x2 wins over 0x20. Example:
												// 0x422 has 0x4 clear and 0x2 set, so the move
												// action is replaced by the action in
												// noneActionGUID, and 0x400 also sets mark-as-read.
												if ((postProcessingFlags & 0x00000004) != 0x00000004)
												{
													if ((postProcessingFlags & 0x00000002) == 0x00000002)
													{
														//none
														Guid noneActionGUID = new Guid("{B6D085B0-8DF7-4676-9E9D-5E3508084651}");
														// The move-to-folder block action is removed first,
														// and the replacement action is then added for
														// Inbound.
														in_Policy.DeletePolicyAction(MoveToFolderPolicyAction.MODULEGUID, PolicyActionTypeEnum.Block, MailDirectionEnum.Inbound);
														in_Policy.AddPolicyAction(noneActionGUID, PolicyActionTypeEnum.Block, MailDirectionEnum.Inbound);
													}//if ((postProcessingFlags & 2) == 2)
													else if ((postProcessingFlags & 0x00000020) == 0x00000020)
													{
														//move to folder
														if (postprocessingMailBoxUser != null)
														{
															// With 0x20 set and a resolved mailbox user, the
															// existing move action is kept but redirected to
															// that user for mailbox and public folder; without a
															// user nothing changes.
															IPolicyAction moveToFolderPolicyAction = in_Policy.GetPolicyAction(MoveToFolderPolicyAction.MODULEGUID, PolicyActionTypeEnum.Block, MailDirectionEnum.Inbound);
															if (moveToFolderPolicyAction != null)
															{
																MoveToFolderPolicyActionSettings settings = (MoveToFolderPolicyActionSettings)moveToFolderPolicyAction.GetSettings();
																settings.MailboxRedelegateToOtherUserUniqueID = postprocessingMailBoxUser.UniqueID;
																settings.PublicFolderRedelegateToOtherUserUniqueID = postprocessingMailBoxUser.UniqueID;
																moveToFolderPolicyAction.SetSettings(settings);
															}//if (moveToFolderPolicyAction != null)
														}//if (postprocessingMailBoxUser != null)
													}//if ((postProcessingFlags & 0x00000020) == 0x00000020)
												}//if ((postProcessingFlags & 0x00000004) != 0x00000004)
												
												// Mark-as-read is only recorded here and applied
												// after the loop, once each policy's final action
												// set is known.
												if ((postProcessingFlags & 0x00000400) == 0x00000400)
												{
													bPostprocessingMailboxMarkAsRead = true;
												}//if ((postProcessingFlags & 0x00000400) == 0x00000400)
											}//if (in_Policy != null)
										}//if (postProcessingSetting.First == "PostProcessing")
										else if (postProcessingSetting.First == "Pop3PostProcessing")
										{
											// POP3 flags are applied only if some POP3 user was
											// found and the default policy exists, since the new
											// policy is derived from it.
											if ((pop3PostProcessing.Count != 0) && (in_Policy != null))
											{
												// Created once, on the first POP3 flag entry; later
												// entries reuse the same policy.
												if (pop3Policy == null)
												{
													// The new policy belongs to the default usergroup
													// and is created from the default policy's GUID;
													// Guid.Empty signals that creation failed and leaves
													// pop3Policy null.
													Guid newPolicyGUID = PolicyManager.Current.CreateNewPolicy("POP3 user policy", PluginUsergroupConstants.DEFAULT_USERGROUPID, in_Policy.PolicyGUID);
													if (newPolicyGUID != Guid.Empty)
													{
														pop3Policy = (PolicyManager.Current.GetPolicy(newPolicyGUID) as PellaLor.Common.Policy.Policy);
														
														
														IPolicyAction moveToFolderPolicyAction = pop3Policy.GetPolicyAction(MoveToFolderPolicyAction.MODULEGUID, PolicyActionTypeEnum.Block, MailDirectionEnum.Inbound);
														if (moveToFolderPolicyAction != null)
														{
															MoveToFolderPolicyActionSettings settings = (MoveToFolderPolicyActionSettings)moveToFolderPolicyAction.GetSettings();
															// The copied move action is reset to the PellaLor
															// folder with no redirection before the v3 flags are
															// applied. This way, flags that leave it in place
															// give a known target.
															settings.MailboxMoveToFolderType = FolderTypeEnum.PellaLorFolder;
															settings.MailboxMoveToFolderName = "PellaLor";
															settings.MailboxRedelegateToOtherUserUniqueID = Guid.Empty;
															settings.PublicFolderMoveToFolderType = FolderTypeEnum.PellaLorFolder;
															settings.PublicFolderMoveToFolderName = "PellaLor";
															settings.PublicFolderRedelegateToOtherUserUniqueID = Guid.Empty;
															settings.ContactMoveToFolderType = FolderTypeEnum.PellaLorFolder;
															settings.ContactMoveToFolderName = "PellaLor";
															settings.ContactRedelegateToOtherUserUniqueID = Guid.Empty;
															
															moveToFolderPolicyAction.SetSettings(settings);
														}//if (moveToFolderPolicyAction != null)
													}//if (newPolicyGUID != Guid.Empty)
												}//if (pop3Policy == null)
												
												// Same bit tests as for the default policy, plus
												// 0x40, which applies only when 0x2 and 0x20 are
												// both clear.
												if (pop3Policy != null)
												{
													uint postProcessingFlags = Convert.ToUInt32(postProcessingSetting.Second);
													if ((postProcessingFlags & 0x00000004) != 0x00000004)
													{
														if ((postProcessingFlags & 0x00000002) == 0x00000002)
														{
															//none
															Guid noneActionGUID = new Guid("{B6D085B0-8DF7-4676-9E9D-5E3508084651}");
															pop3Policy.DeletePolicyAction(MoveToFolderPolicyAction.MODULEGUID, PolicyActionTypeEnum.Block, MailDirectionEnum.Inbound);
															pop3Policy.AddPolicyAction(noneActionGUID, PolicyActionTypeEnum.Block, MailDirectionEnum.Inbound);
														}//if ((postProcessingFlags & 2) == 2)
														else if ((postProcessingFlags & 0x00000020) == 0x00000020)
														{
															//move to folder
															if (pop3PostprocessingMailBoxUser != null)
															{
																IPolicyAction moveToFolderPolicyAction = pop3Policy.GetPolicyAction(MoveToFolderPolicyAction.MODULEGUID, PolicyActionTypeEnum.Block, MailDirectionEnum.Inbound);
																if (moveToFolderPolicyAction != null)
																{
																	MoveToFolderPolicyActionSettings settings = (MoveToFolderPolicyActionSettings)moveToFolderPolicyAction.GetSettings();
																	settings.MailboxRedelegateToOtherUserUniqueID = pop3PostprocessingMailBoxUser.UniqueID;
																	settings.PublicFolderRedelegateToOtherUserUniqueID = pop3PostprocessingMailBoxUser.UniqueID;
																	moveToFolderPolicyAction.SetSettings(settings);
																}//if (moveToFolderPolicyAction != null)
															}//if (pop3PostprocessingMailBoxUser != null)
														}//if ((postProcessingFlags & 0x00000020) == 0x00000020)
														else if ((postProcessingFlags & 0x00000040) == 0x00000040)
														{
															//delete
															Guid deleteActionGUID = new Guid("{A70E1938-CF1C-4d67-A47E-55FFFF8EFF8C}");
															// For 0x40 the move action is replaced by the action
															// in deleteActionGUID.
															pop3Policy.DeletePolicyAction(MoveToFolderPolicyAction.MODULEGUID, PolicyActionTypeEnum.Block, MailDirectionEnum.Inbound);
															// The returned action, if any, has its public Prefix
															// field set by reflection when the settings type
															// exposes one; it is saved whether or not the field
															// exists.
															IPolicyAction markAsReadBlockAction = pop3Policy.AddPolicyAction(deleteActionGUID, PolicyActionTypeEnum.Block, MailDirectionEnum.Inbound);
															if (markAsReadBlockAction != null)
															{
																IPolicyActionSettings settings = markAsReadBlockAction.GetSettings();
																if (settings != null)
																{
																	FieldInfo settingsFieldInfo = settings.GetType().GetField("Prefix", BindingFlags.Public | BindingFlags.Instance);
																	if(settingsFieldInfo != null)
																	{
																		settingsFieldInfo.SetValue(settings, "** SPAM **");
																	}//if(settingsFieldInfo != null)
																	markAsReadBlockAction.SetSettings(settings);
																}//if (settings != null)
															}//if (markAsReadBlockAction != null)
														}//if ((postProcessingFlags & 0x00000040) == 0x00000040)
													}//if ((postProcessingFlags & 0x00000004) != 0x00000004)
													
													// As for the default policy, 0x400 only records
													// mark-as-read for after the loop.
													if ((postProcessingFlags & 0x00000400) == 0x00000400)
													{
														bPop3PostprocessingMailboxMarkAsRead = true;
													}//if ((postProcessingFlags & 0x00000400) == 0x00000400)
												}//if (pop3Policy != null)
											}//if ((pop3PostProcessing.Count != 0) && (in_Policy != null))
										}//else if (postProcessingSetting.First == "Pop3PostProcessing")
										else if (postProcessingSetting.First == "MobilePostProcessing")
										{
											// Mirrors the POP3 branch for mobile users, creating
											// its own policy from the default policy on first use.
											if ((mobilePostProcessing.Count != 0) && (in_Policy != null))
											{
												if (mobilePolicy == null)
												{
													// Created with the default usergroup and the default
													// policy's GUID, just like the POP3 policy.
													Guid newPolicyGUID = PolicyManager.Current.CreateNewPolicy("Mobile device policy", PluginUsergroupConstants.DEFAULT_USERGROUPID, in_Policy.PolicyGUID);
													if (newPolicyGUID != Guid.Empty)
													{
														mobilePolicy = (PolicyManager.Current.GetPolicy(newPolicyGUID) as PellaLor.Common.Policy.Policy);
														
														
														IPolicyAction moveToFolderPolicyAction = mobilePolicy.GetPolicyAction(MoveToFolderPolicyAction.MODULEGUID, PolicyActionTypeEnum.Block, MailDirectionEnum.Inbound);
														if (moveToFolderPolicyAction != null)
														{
															MoveToFolderPolicyActionSettings settings = (MoveToFolderPolicyActionSettings)moveToFolderPolicyAction.GetSettings();
															settings.MailboxMoveToFolderType = FolderTypeEnum.PellaLorFolder;
															settings.MailboxMoveToFolderName = "PellaLor";
															settings.MailboxRedelegateToOtherUserUniqueID = Guid.Empty;
															settings.PublicFolderMoveToFolderType = FolderTypeEnum.PellaLorFolder;
															settings.PublicFolderMoveToFolderName = "PellaLor";
															settings.PublicFolderRedelegateToOtherUserUniqueID = Guid.Empty;
															settings.ContactMoveToFolderType = FolderTypeEnum.PellaLorFolder;
															settings.ContactMoveToFolderName = "PellaLor";
															settings.ContactRedelegateToOtherUserUniqueID = Guid.Empty;
															
															moveToFolderPolicyAction.SetSettings(settings);
														}//if (moveToFolderPolicyAction != null)
													}//if (newPolicyGUID != Guid.Empty)
												}//if (mobilePolicy == null)
												
												if (mobilePolicy != null)
												{
													// The same bit tests apply: 0x4 keeps the action,
													// then 0x2, 0x20 and 0x40 are tried in that order,
													// and 0x400 is recorded.
													uint postProcessingFlags = Convert.ToUInt32(postProcessingSetting.Second);
													if ((postProcessingFlags & 0x00000004) != 0x00000004)
													{
														if ((postProcessingFlags & 0x00000002) == 0x00000002)
														{
															//none
															Guid noneActionGUID = new Guid("{B6D085B0-8DF7-4676-9E9D-5E3508084651}");
															mobilePolicy.DeletePolicyAction(MoveToFolderPolicyAction.MODULEGUID, PolicyActionTypeEnum.Block, MailDirectionEnum.Inbound);
															mobilePolicy.AddPolicyAction(noneActionGUID, PolicyActionTypeEnum.Block, MailDirectionEnum.Inbound);
														}//if ((postProcessingFlags & 2) == 2)
														else if ((postProcessingFlags & 0x00000020) == 0x00000020)
														{
															//move to folder
															if (mobilePostprocessingMailBoxUser != null)
															{
																IPolicyAction moveToFolderPolicyAction = mobilePolicy.GetPolicyAction(MoveToFolderPolicyAction.MODULEGUID, PolicyActionTypeEnum.Block, MailDirectionEnum.Inbound);
																if (moveToFolderPolicyAction != null)
																{
																	MoveToFolderPolicyActionSettings settings = (MoveToFolderPolicyActionSettings)moveToFolderPolicyAction.GetSettings();
																	settings.MailboxRedelegateToOtherUserUniqueID = mobilePostprocessingMailBoxUser.UniqueID;
																	settings.PublicFolderRedelegateToOtherUserUniqueID = mobilePostprocessingMailBoxUser.UniqueID;
																	moveToFolderPolicyAction.SetSettings(settings);
																}//if (moveToFolderPolicyAction != null)
															}//if (mobilePostprocessingMailBoxUser != null)
														}//if ((postProcessingFlags & 0x00000020) == 0x00000020)
														else if ((postProcessingFlags & 0x00000040) == 0x00000040)
														{
															//delete
															Guid deleteActionGUID = new Guid("{A70E1938-CF1C-4d67-A47E-55FFFF8EFF8C}");
															mobilePolicy.DeletePolicyAction(MoveToFolderPolicyAction.MODULEGUID, PolicyActionTypeEnum.Block, MailDirectionEnum.Inbound);
															IPolicyAction markAsReadBlockAction = mobilePolicy.AddPolicyAction(deleteActionGUID, PolicyActionTypeEnum.Block, MailDirectionEnum.Inbound);
															if (markAsReadBlockAction != null)
															{
																IPolicyActionSettings settings = markAsReadBlockAction.GetSettings();
																if (settings != null)
																{
																	FieldInfo settingsFieldInfo = settings.GetType().GetField("Prefix", BindingFlags.Public | BindingFlags.Instance);
																	if(settingsFieldInfo != null)
																	{
																		settingsFieldInfo.SetValue(settings, "** SPAM **");
																	}//if(settingsFieldInfo != null)
																	markAsReadBlockAction.SetSettings(settings);
																}//if (settings != null)
															}//if (markAsReadBlockAction != null)
														}//if ((postProcessingFlags & 0x00000040) == 0x00000040)
													}//if ((postProcessingFlags & 0x00000004) != 0x00000004)
													
													if ((postProcessingFlags & 0x00000400) == 0x00000400)
													{
														bMobilePostprocessingMailboxMarkAsRead = true;
													}//if ((postProcessingFlags & 0x00000400) == 0x00000400)
												}//if (mobilePolicy != null)
											}//if ((mobilePostProcessing.Count != 0) && (in_Policy != null))
										}//else if (postProcessingSetting.First == "MobilePostProcessing")
									}//foreach (Pair<string, string> postProcessingSetting in postProcessingList)
									
									// Mark-as-read is set on the move action's mailbox, public
									// folder and contact targets together; if no move action
									// remains on the policy, nothing happens.
									if ((bPostprocessingMailboxMarkAsRead == true) && (in_Policy != null))
									{
										IPolicyAction moveToFolderPolicyAction = in_Policy.GetPolicyAction(MoveToFolderPolicyAction.MODULEGUID, PolicyActionTypeEnum.Block, MailDirectionEnum.Inbound);
										if (moveToFolderPolicyAction != null)
										{
											MoveToFolderPolicyActionSettings settings = (MoveToFolderPolicyActionSettings)moveToFolderPolicyAction.GetSettings();
											settings.MailboxMarkAsRead = true;
											settings.PublicFolderMarkAsRead = true;
											settings.ContactMarkAsRead = true;
											moveToFolderPolicyAction.SetSettings(settings);
										}//if (moveToFolderPolicyAction != null)
									}//if ((bPostprocessingMailboxMarkAsRead == true) && (in_Policy != null))
									
									if ((bPop3PostprocessingMailboxMarkAsRead == true) && (pop3Policy != null))
									{
										IPolicyAction moveToFolderPolicyAction = pop3Policy.GetPolicyAction(MoveToFolderPolicyAction.MODULEGUID, PolicyActionTypeEnum.Block, MailDirectionEnum.Inbound);
										if (moveToFolderPolicyAction != null)
										{
											MoveToFolderPolicyActionSettings settings = (MoveToFolderPolicyActionSettings)moveToFolderPolicyAction.GetSettings();
											settings.MailboxMarkAsRead = true;
											settings.PublicFolderMarkAsRead = true;
											settings.ContactMarkAsRead = true;
											moveToFolderPolicyAction.SetSettings(settings);
										}//if (moveToFolderPolicyAction != null)
									}//if ((bPop3PostprocessingMailboxMarkAsRead == true) && (pop3Policy != null))
									
									if ((bMobilePostprocessingMailboxMarkAsRead == true) && (mobilePolicy != null))
									{
										IPolicyAction moveToFolderPolicyAction = mobilePolicy.GetPolicyAction(MoveToFolderPolicyAction.MODULEGUID, PolicyActionTypeEnum.Block, MailDirectionEnum.Inbound);
										if (moveToFolderPolicyAction != null)
										{
											MoveToFolderPolicyActionSettings settings = (MoveToFolderPolicyActionSettings)moveToFolderPolicyAction.GetSettings();
											settings.MailboxMarkAsRead = true;
											settings.PublicFolderMarkAsRead = true;
											settings.ContactMarkAsRead = true;
											moveToFolderPolicyAction.SetSettings(settings);
										}//if (moveToFolderPolicyAction != null)
									}//if ((bMobilePostprocessingMailboxMarkAsRead == true) && (mobilePolicy != null))
									
									// Users are moved to the new policy only if it was created;
									// otherwise they keep their current policy.
									if ((pop3PostProcessing.Count != 0) && (pop3Policy != null))
									{
										PluginUserList movedUsers = new PluginUserList(pop3PostProcessing.Count);
										foreach (Guid userGUID in pop3PostProcessing)
										{
											// This lookup uses the one-argument overload, unlike
											// the earlier lookups.
											IExchangeUser user = userDirectory.GetUserFromUniqueID(userGUID);
											if (user != null)
											{
												// Cloned so the PolicyGUID change reaches the
												// directory only through SetUserList.
												user = user.Clone() as IExchangeUser;
												user.PolicyGUID = pop3Policy.PolicyGUID;
												movedUsers.Add(user);
											}//if (user != null)
										}//foreach (Guid userGUID in pop3PostProcessing)
										if (movedUsers.Count != 0)
										{
											userDirectory.SetUserList(movedUsers);
										}//if (movedUsers.Count != 0)
									}//if ((pop3PostProcessing.Count != 0) && (pop3Policy != null))
									
									if ((mobilePostProcessing.Count != 0) && (mobilePolicy != null))
									{
										PluginUserList movedUsers = new PluginUserList(mobilePostProcessing.Count);
										foreach (Guid userGUID in mobilePostProcessing)
										{
											IExchangeUser user = userDirectory.GetUserFromUniqueID(userGUID);
											if (user != null)
											{
												user = user.Clone() as IExchangeUser;
												user.PolicyGUID = mobilePolicy.PolicyGUID;
												movedUsers.Add(user);
											}//if (user != null)
										}//foreach (Guid userGUID in mobilePostProcessing)
										if (movedUsers.Count != 0)
										{
											userDirectory.SetUserList(movedUsers);
										}//if (movedUsers.Count != 0)
									}//if ((mobilePostProcessing.Count != 0) && (mobilePolicy != null))
									
									// Consumed only after every policy and user change above.
									dataManager.DeleteConfigurationKey("v3Convert\\PostProcessing");
								}//if (postProcessingList.Count != 0)
								
								#endregion
								
								
								
								#region Ports and admin
								// 2404 is the fallback administration port when the registry has
								// no usable value.
								int newPort = 2404;
								// Inside this branch key is always non-null, as the enclosing code
								// already required it.
								if (key != null)
								{
									object administrationPortValue = key.GetValue("AdministrationPort", null);
		
									if (administrationPortValue != null)
									{
										// A non-numeric registry value resets the port to 2404,
										// because a failed TryParse would otherwise leave 0.
										if (Int32.TryParse(administrationPortValue.ToString(), out newPort) == false)
										{
											newPort = 2404;
										}//if (Int32.TryParse(administrationPortValue.ToString(), out newPort) == false)
									}//if (administrationPortValue != null)
								}//if (key != null)
								
								
								bool websiteUpdate = false;
								// The website port is compared with the chosen port; nothing
								// changes when they match.
								IWebserverConfiguration webserverConfiguration = WebserverConfigurationFactory.Current.GetWebserverConfiguration();
								// Both the global and default usergroups store the port, so they
								// are updated together with the website binding.
								if (webserverConfiguration.GetSolutionWebsitePort() != newPort)
								{
									Usergroup exchangeUsergroup = usergroupDirectory.Usergroups.GetUsergroup(PluginUsergroupConstants.GLOBAL_USERGROUPID) as Usergroup;
									Usergroup defaultExchangeUsergroup = usergroupDirectory.Usergroups.GetUsergroup(PluginUsergroupConstants.DEFAULT_USERGROUPID) as Usergroup;
									exchangeUsergroup.AdministrationModulePort = newPort;
									defaultExchangeUsergroup.AdministrationModulePort = newPort;
									webserverConfiguration.SetSolutionWebsitePort(newPort);
									// Records that the website must be restarted at the end so the
									// new port takes effect.
									websiteUpdate = true;
								}//if (webserverConfiguration.GetSolutionWebsitePort() != newPort)
								#endregion
								
								
								
								#region SEM 3 Licensing update
								// Moves old product keys into the licence store, then consolidates
								// keys of the same type.
								List<Pair<string, string>> convertList = dataManager.GetSEMv3Configuration("v3Convert\\ProductKeys");
								if (convertList.Count != 0)
								{
									(ObjectContainer.ResolveSingleton<EnterpriseLicenseManagementProvider>(true).Current as LicenseManagement).Login();
									foreach (Pair<string, string> product in convertList)
									{
										// TRIAL marks an unknown product code; entries other than
										// the two codes checked below are skipped.
										LicenseKeyTypeEnum productType =  LicenseKeyTypeEnum.TRIAL;
										if (product.First == "SFEXSRV")
										{
											productType = ExchangeLicenseKeyTypeEnum.SEMServer;
										}//if (product.First == "SFEXSRV")
										else if (product.First == "VFEXSRV")
										{
											productType = ExchangeLicenseKeyTypeEnum.VIRUSfighterServer;
										}//if (product.First == "VFEXSRV")
										if (productType != LicenseKeyTypeEnum.TRIAL)
										{
											string localized;
											// The language passed is defaultLanguageID as left by
											// the usergroup section (2057, the parsed value, or
											// 0); a failure is logged with the localized message
											// and the loop continues.
											if ((ObjectContainer.ResolveSingleton<EnterpriseLicenseManagementProvider>(true).Current as LicenseManagement).UseProductKey(productType, product.Second, defaultLanguageID, out localized, PluginUsergroupConstants.DEFAULT_USERGROUPID) == false)
											{
												if (ActivityLog.Enabled == true)
												{
													ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Warning, "Failed to move product key ; " + localized);
												}//if (ActivityLog.Enabled == true)
												// This Publish runs even when ExceptionLog.Enabled
												// is false, unlike the gated calls elsewhere.
												ExceptionLog.Publish("Failed to move product key ; " + localized, ExceptionLevelEnum.Warning);
											}//if (UseProductKey(...) == false)
										}//if (productType != LicenseKeyTypeEnum.TRIAL)
									}//foreach (Pair<string, string> product in convertList)
									// The key is deleted before the re-login so it is consumed
									// even if the consolidation below throws.
									dataManager.DeleteConfigurationKey("v3Convert\\ProductKeys");
									(ObjectContainer.ResolveSingleton<EnterpriseLicenseManagementProvider>(true).Current as LicenseManagement).ForceLogin(Guid.Empty);
									
									// Licence data is read after the forced login, so it includes
									// the keys just added.
									List<LicenseData> licenseData = (ObjectContainer.ResolveSingleton<EnterpriseLicenseManagementProvider>(true).Current as LicenseManagement).GetLicenseData();
									
									List<LicenseData.ProductKeyData> semKeyDataList = new List<LicenseData.ProductKeyData>();
									int semMailboxCount = 0;
									List<LicenseData.ProductKeyData> virusKeyDataList = new List<LicenseData.ProductKeyData>();
									int virusMailboxCount = 0;
									
									// Only keys that are in use or reserved are counted; a key
									// matching the first type test is never counted under the
									// second.
									for (int licenseIndex = 0, licenseDataListSize = licenseData.Count; licenseIndex != licenseDataListSize; licenseIndex++)
									{
										LicenseData license = licenseData[licenseIndex];
										foreach (LicenseData.ProductKeyData productKey in license.ProductKeys)
										{
											if (productKey.InUse == true || productKey.IsReserved == true)
											{
												if ((productKey.KeyType & ExchangeLicenseKeyTypeEnum.SEMServer) == ExchangeLicenseKeyTypeEnum.SEMServer)
												{
													semKeyDataList.Add(productKey);
													semMailboxCount += Convert.ToInt32(productKey.Mailboxes);
												}//if ((productKey.KeyType & ExchangeLicenseKeyTypeEnum.SEMServer) == ExchangeLicenseKeyTypeEnum.SEMServer)
												else if ((productKey.KeyType & ExchangeLicenseKeyTypeEnum.VIRUSfighterServer) == ExchangeLicenseKeyTypeEnum.VIRUSfighterServer)
												{
													virusKeyDataList.Add(productKey);
													virusMailboxCount += Convert.ToInt32(productKey.Mailboxes);
												}//else if ((productKey.KeyType & ExchangeLicenseKeyTypeEnum.VIRUSfighterServer) == ExchangeLicenseKeyTypeEnum.VIRUSfighterServer)
											}//if (productKey.InUse == true || productKey.IsReserved == true)
										}//foreach (LicenseData.ProductKeyData productKey in license.ProductKeys)
									}//for (int licenseIndex = 0, licenseDataListSize = licenseData.Count; licenseIndex != licenseDataListSize; licenseIndex++)
									
									string convertResult;
									// Conversion happens only when a type has more than one key.
									// Example: two in-use keys with 25 and 50 mailboxes give a
									// count of 2 and a total of 75, so ConvertLicense is called
									// with 75; a single key is left as it is.
									if (semKeyDataList.Count > 1)
									{
										(ObjectContainer.ResolveSingleton<EnterpriseLicenseManagementProvider>(true).Current as LicenseManagement).ConvertLicense(ExchangeLicenseKeyTypeEnum.SEMServer, semMailboxCount, 2057, out convertResult, Guid.Empty);
									}//if (semKeyDataList.Count > 1)
									if (virusKeyDataList.Count > 1)
									{
										(ObjectContainer.ResolveSingleton<EnterpriseLicenseManagementProvider>(true).Current as LicenseManagement).ConvertLicense(ExchangeLicenseKeyTypeEnum.VIRUSfighterServer, virusMailboxCount, 2057, out convertResult, Guid.Empty);
									}//if (virusKeyDataList.Count > 1)
								}//if (convertList.Count != 0)
								#endregion
								
								// The older installation is removed only after a clean migration
								// exit; a failed or unlaunched tool leaves it in place.
								if (iExitCode == 0)
								{
									string oldExchangeInstallationPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "PellaLor\\unins000.exe");
									try
									{
										// The uninstaller runs silently and deletes its settings,
										// then the old Program Files folder is deleted; failures
										// are logged as Error and the step continues.
										ProcessHelper.LaunchProcess(oldExchangeInstallationPath, "/VERYSILENT /NORESTART /SUPPRESSMSGBOXES /deletesettings");
										DirectoryHelper.DirectoryDelete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "PellaLor"));
									}//try
									catch(Exception ex)
									{
										if(ExceptionLog.Enabled == true)
										{
											ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
										}//if(ExceptionLog.Enabled == true)
									}//catch(Exception ex)
								}//if (iExitCode == 0)
								
								// Stopping and starting the website applies the port set earlier.
								if ((websiteUpdate == true) && (webserverConfiguration != null))
								{
									webserverConfiguration.StopWebsite(String.Empty);
									webserverConfiguration.StartWebsite(String.Empty);
								}//if ((websiteUpdate == true) && (webserverConfiguration != null))
							}//if (dataManager != null)
						}//if (File.Exists(dbFileName) == true)
						else
						{
							if(ActivityLog.Enabled == true)
							{				
								// Recorded only as a trace; no conversion or uninstall takes
								// place.
								ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Trace, "DB Migration not run, because no SEM 3 DB file found");
							}//if(ActivityLog.Enabled == true)
						}//else if (File.Exists(dbFileName) == true)
					}//if (oV4Upgrade != null)
				}//if (key != null)
				
				//Clean up config keys
				//Migration application
				try
				{
					// Runs even when the marker is absent, so any leftover migration folder is
					// removed; failures are ignored.
					string migrationFolder = Path.Combine(Configuration.InstallationPath, "Migration");
					DirectoryHelper.DirectoryDelete(migrationFolder);
				}//try
				catch(Exception)
				{
					//Not yet that important
				}//catch(Exception)
			}//try
			catch(Exception)
			{
				//Not yet that important
			}//catch(Exception)
			finally
			{
				// Closes the read-only key on every path, including after the outer catch.
				if (key != null)
				{
					key.Close();
					key = null;
				}//if (key != null)
			}//finally
			
			if(ActivityLog.Enabled == true)
			{				
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Trace, "RunOnce 2 Ended");
			}//if(ActivityLog.Enabled == true)
		}//private void RunOnce_2()
		
		/// <summary>
		/// Rebuilds a GUID from the bytes of one read in the wrong byte order. ToByteArray returns
		/// the first three groups little-endian; writing those bytes in array order and parsing the
		/// text again reverses them. Example: 00112233-4455-6677-8899-aabbccddeeff becomes
		/// 33221100-5544-7766-8899-aabbccddeeff; the last two groups are unchanged.
		/// </summary>
		private static Guid ConvertFromOctetGuid(Guid octetGuid)
		{
			//Function is included, because .NET Framework translates DB returned Guids wrong, because of Octet strings
			//This only is needed for converting old data formats.
			int iCount = 0;
			// 36 characters: 32 hex digits and four dashes.
			StringBuilder ConvertBuilder = new StringBuilder(36);
			foreach (byte bCurrent in octetGuid.ToByteArray())
			{
				ConvertBuilder.Append(bCurrent.ToString("x2"));
				iCount++;
				// Dashes after bytes 4, 6, 8 and 10 give the 8-4-4-4-12 layout the Guid
				// constructor parses.
				if((iCount == 4) || (iCount == 6) || (iCount == 8) || (iCount == 10))
				{
					ConvertBuilder.Append('-');
				}
			}
			
			// Parsing text made from another GUID's bytes cannot fail, so this step does not
			// throw.
			return new Guid(ConvertBuilder.ToString());
		}
		
		/// <summary>
		/// When the registry marker is present, removes it and schedules a restart of the
		/// administration IPC engine for 30 seconds later; failures are logged at Information
		/// level.
		/// </summary>
		private static void RunOnce_3()
		{
			if(ActivityLog.Enabled == true)
			{
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Trace, "RunOnce 3 Initialized");
			}//if(ActivityLog.Enabled == true)
			
			try
			{
				// Opened writable because the marker value is deleted.
				RegistryKey key = Registry.LocalMachine.OpenSubKey(WhitelabelConfiguration.RegistryRootPath + "Installation", true);
				if (key != null)
				{
					//Fix issue 4164
					if (key.GetValue("SEM4164Fix", null) != null)
					{
						// The marker is deleted before scheduling, so a later pass of this step
						// does not schedule a second callback.
						key.DeleteValue("SEM4164Fix");
						
						// Uses UTC time plus 30 seconds as the due time on the shared task timer.
						TaskItem taskItem = new TaskItem(DateTime.UtcNow.AddSeconds(30.0), RunOnce_3_Callback);
						TaskTimer.Current.AddTaskItem(taskItem);
						
						if(ActivityLog.Enabled == true)
						{
							ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Trace, "RunOnce 3 Callback registered");
						}//if(ActivityLog.Enabled == true)
					}//if (key.GetValue("SEM4164Fix", null) != null)
					// Closed inside the try; the key is not reused after this step.
					key.Close();
					key = null;
				}//if (key != null)
			}//try
			catch(Exception ex)
			{
				if(ExceptionLog.Enabled == true)
				{
					ExceptionLog.Publish(ex, ExceptionLevelEnum.Information);
				}//if(ExceptionLog.Enabled == true)
			}//catch(Exception ex)
			
			if(ActivityLog.Enabled == true)
			{
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Trace, "RunOnce 3 Ended");
			}//if(ActivityLog.Enabled == true)
		}//private static void RunOnce_3()
		
		/// <summary>
		/// Restarts the administration IPC engine once the solution service reports Running;
		/// otherwise reschedules itself 30 seconds later. There is no retry limit, so it keeps
		/// rescheduling until the service is running.
		/// </summary>
		private static void RunOnce_3_Callback()
		{
			if(ActivityLog.Enabled == true)
			{
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Trace, "RunOnce 3 Callback Initialized");
			}//if(ActivityLog.Enabled == true)
			
			// The service name comes from the whitelabel configuration, as does the registry path.
			ServiceControllerStatus serviceState = ServiceHelper.GetServiceStatus(WhitelabelConfiguration.SolutionServiceName);
			if (serviceState == ServiceControllerStatus.Running)
			{
				// Stop and Start are attempted separately, so a failing Stop does not prevent
				// Start; both exceptions are ignored.
				try
				{
					(ObjectContainer.ResolveSingleton<IEnterpriseAdministration>(true) as IIPCServerInteractionEngine).Stop();
				}//try
				catch(Exception)
				{
					//This can happen, wellknow issue
				}//catch(Exception)
				try
				{
					(ObjectContainer.ResolveSingleton<IEnterpriseAdministration>(true) as IIPCServerInteractionEngine).Start();
				}//try
				catch(Exception)
				{
					//This can happen, wellknow issue
				}//catch(Exception)
			}//if (serviceState == ServiceControllerStatus.Running)
			else
			{
				if(ActivityLog.Enabled == true)
				{
					ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Trace, "RunOnce 3 Callback - waiting for service startup procedure end signal");
				}//if(ActivityLog.Enabled == true)
				
				// Same delay as the first scheduling, giving the service time to finish starting.
				TaskItem taskItem = new TaskItem(DateTime.UtcNow.AddSeconds(30.0), RunOnce_3_Callback);
				TaskTimer.Current.AddTaskItem(taskItem);
			}//else if (serviceState == ServiceControllerStatus.Running)
			
			if(ActivityLog.Enabled == true)
			{
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Trace, "RunOnce 3 Callback Ended");
			}//if(ActivityLog.Enabled == true)
		}//private static void RunOnce_3_Callback()
		
		/// <summary>
		/// Sets the configured database type to MsSql unconditionally, regardless of what was set
		/// before.
		/// </summary>
		private static void RunOnce_4()
		{
			if(ActivityLog.Enabled == true)
			{				
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Trace, "RunOnce 4 Initialized");
			}//if(ActivityLog.Enabled == true)
			//Enforced to MSSQL
			Configuration.DatabaseType = DatabaseTypeEnum.MsSql;
			if(ActivityLog.Enabled == true)
			{				
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Trace, "RunOnce 4 Ended");
			}//if(ActivityLog.Enabled == true)
		}//private static void RunOnce_4()
		
		/// <summary>
		/// Removes the migration folder under the installation path, ignoring any error, the same
		/// cleanup that step 2 ends with.
		/// </summary>
		private static void RunOnce_5()
		{
			if(ActivityLog.Enabled == true)
			{				
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Trace, "RunOnce 5 Initialized");
			}//if(ActivityLog.Enabled == true)
			try
			{
				string migrationFolder = Path.Combine(Configuration.InstallationPath, "Migration");
				DirectoryHelper.DirectoryDelete(migrationFolder);
			}//try
			catch(Exception)
			{
				//Not yet that important
			}//catch(Exception)
			if(ActivityLog.Enabled == true)
			{				
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Trace, "RunOnce 5 Ended");
			}//if(ActivityLog.Enabled == true)
		}//private static void RunOnce_5()

		/// <summary>
		/// Replaces a localhost administration address on each usergroup with an address built from
		/// the engine's machine name. No exception handling surrounds the loop beyond the fallback
		/// below.
		/// </summary>
		private static void RunOnce_6()
		{
			if(ActivityLog.Enabled == true)
			{				
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Trace, "RunOnce 6 Initialized");
			}//if(ActivityLog.Enabled == true)
			
			IUsergroupDirectory usergroupDirectory = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>(true).Current;
			foreach(IUsergroup usergroup in usergroupDirectory.Usergroups)
			{
				if (Functions.StringCompareIgnoreCase(usergroup.AdministrationModuleAddress, "http://localhost") == true)
				{
					//Alpha 1 Upgrade
					try
					{
						// If reading the machine name throws, the engine's address is used
						// instead.
						usergroup.AdministrationModuleAddress = "HTTP://" + ExchangeEngine.Current.EngineMachineName;
					}//try
					catch(Exception)
					{
						//Alpha 2 Upgrade
						usergroup.AdministrationModuleAddress = "HTTP://" + ExchangeEngine.Current.EngineAddress;
					}//catch(Exception)
				}//if (Functions.StringCompareIgnoreCase(usergroup.AdministrationModuleAddress, "http://localhost") == true)
			}//foreach(IUsergroup usergroup in usergroupDirectory.Usergroups)
			
			if(ActivityLog.Enabled == true)
			{				
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Trace, "RunOnce 6 Ended");
			}//if(ActivityLog.Enabled == true)
		}//private static void RunOnce_6()

		/// <summary>
		/// When no antivirus engine is available, removes the inbound filter with the GUID below
		/// from every policy that has it, then clears AntivirusDisabled from users assigned to
		/// those policies. Errors are logged as Error.
		/// </summary>
		private static void RunOnce_7()
		{
			if(ActivityLog.Enabled == true)
			{				
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Trace, "RunOnce 7 Initialized");
			}//if(ActivityLog.Enabled == true)
			
			try
			{
				//This used to check the Antivirus has been forcefully removed, because of missing product key
				if(Configuration.AntivirusEngineAvailable == false)
				{
					// Compared against each inbound filter's ModuleGUID.
					Guid antivirusModuleGUID = new Guid("{A2239AA9-A649-482f-BA0D-E982C02B606F}");
					
					PolicyManager policyManager = PolicyManager.Current;
					PolicySettingsListEx policyList = policyManager.GetPolicyList();
					List<Guid> processedPolicies = new List<Guid>();
					
					IPolicy policy;
					bool bAntivirusUsed;
					foreach(PolicySettings policySettings in policyList.Policies)
					{
						// Policies that cannot be loaded as IPolicy are skipped.
						policy = policyManager.GetPolicy(policySettings.PolicyGuid) as IPolicy;
						if (policy != null)
						{
							bAntivirusUsed = false;
							// Stops at the first match; the filter is then deleted once through
							// the concrete Policy type.
							foreach(IMailFilter mailFilter in policy.GetFilters(MailDirectionEnum.Inbound))
							{
								if(mailFilter.ModuleGUID.Equals(antivirusModuleGUID) == true)
								{
									bAntivirusUsed = true;
									break;
								}//if(mailFilter.ModuleGUID.Equals(antivirusModuleGUID) == true)
							}//foreach(IMailFilter mailFilter in policy.GetFilters(MailDirectionEnum.Inbound))
							if(bAntivirusUsed == true)
							{
								(policy as PellaLor.Common.Policy.Policy).DeleteMailFilter(antivirusModuleGUID, MailDirectionEnum.Inbound);
								processedPolicies.Add(policy.PolicyGUID);
							}//if(bAntivirusUsed == true)
						}//if (policy != null)
					}//foreach(PolicySettings policySettings in policyList.Policies)
					
					// Users are only touched when at least one policy lost the filter.
					if(processedPolicies.Count != 0)
					{
						IExchangeUserDirectory userDirectory =  ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>(true).Current;
						PluginUserList userList = userDirectory.AllUsers;
						if(userList.Count != 0)
						{
							foreach(IExchangeUser user in userList)
							{
								foreach(Guid policyGUID in processedPolicies)
								{
									if((user.PolicyGUID.Equals(policyGUID) == true) && ((user.UserState & UserStateEnum.AntivirusDisabled) == UserStateEnum.AntivirusDisabled))
									{
										// Subtracting is safe only because the flag was just
										// checked as set, so it clears that one bit. Example: a
										// state of X | AntivirusDisabled becomes X.
										user.UserState = (UserStateEnum)(user.UserState - UserStateEnum.AntivirusDisabled);
									}//if((user.PolicyGUID.Equals(policyGUID) == true) && ((user.UserState & UserStateEnum.AntivirusDisabled) == UserStateEnum.AntivirusDisabled))
								}//foreach(Guid policyGUID in processedPolicies)
							}//foreach(IExchangeUser user in userList)
							// The whole list is saved, including users that did not change.
							userDirectory.SetUserList(userList);
						}//if(userList.Count != 0)
					}//if(processedPolicies.Count != 0)
				}//if(Configuration.AntivirusEngineAvailable == false)
			}//try
			catch(Exception ex)
			{
				if(ExceptionLog.Enabled == true)
				{
					ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
				}//if(ExceptionLog.Enabled == true)
			}//catch(Exception ex)
			
			if(ActivityLog.Enabled == true)
			{				
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Trace, "RunOnce 7 Ended");
			}//if(ActivityLog.Enabled == true)
		}//private static void RunOnce_7()

		/// <summary>
		/// When its registry marker is present, resets each policy's action and filter sections in
		/// the configuration file to fixed defaults, then adds fixed Send and Internal actions and
		/// filters to every usergroup policy through the policy manager. Errors are logged as
		/// Error.
		/// </summary>
		private static void RunOnce_8()
		{
			if(ActivityLog.Enabled == true)
			{				
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Trace, "RunOnce 8 Initialized");
			}//if(ActivityLog.Enabled == true)
			
			try
			{
				RegistryKey key = Registry.LocalMachine.OpenSubKey(WhitelabelConfiguration.RegistryRootPath + "Installation", true);
				if (key != null)
				{
					//Voyager 3 Update 
					if (key.GetValue("SEM5000Update", null) != null)
					{
						// The marker is removed first, so a failure later in this step does not
						// lead to a retry.
						key.DeleteValue("SEM5000Update");
						
						//Remove Angel subkey new default settings
						string configFile = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);

						// Only the file edit depends on the file existing; the policy manager
						// update below runs in either case.
						if (FileHelper.FileExists(configFile) == true)
						{
							using(ConfigurationFileManager configManager = new ConfigurationFileManager(configFile))
							{
								// Only the first Policies section is edited; if there is none,
								// indexing throws and the step ends through the catch.
								ConfigurationFileManager.ConfigurationFileSection rootNode = configManager.GetSection("Policies")[0];
								// Each Policy section loses its existing PolicyActions and Filters
								// before the Inbound, Outbound and Internal sections are created.
								foreach(ConfigurationFileManager.ConfigurationFileSection policyNode in rootNode.GetSection("Policy"))
								{
									//inbound, outbound, internal, post
									policyNode.DeleteSections("PolicyActions");
									//inbound, outbound
									policyNode.DeleteSections("Filters");
									
									ConfigurationFileManager.ConfigurationFileSection inboundNode = policyNode.CreateNewSection("Inbound");
									ConfigurationFileManager.ConfigurationFileSection outboundNode = policyNode.CreateNewSection("Outbound");
									ConfigurationFileManager.ConfigurationFileSection internalNode = policyNode.CreateNewSection("Internal");
									
									// The XML for each direction is fixed text; the GUIDs and
									// PolicyActionType values are written as they stand.
									inboundNode.SetXml("<PolicyActions><PolicyAction><PolicyActionGUID>2a6ca797-369d-4800-85c4-85b71a5f1785</PolicyActionGUID><PolicyActionType>0</PolicyActionType></PolicyAction><PolicyAction><PolicyActionGUID>2a6ca797-369d-4800-85c4-85b71a5f1785</PolicyActionGUID><PolicyActionType>1</PolicyActionType></PolicyAction><PolicyAction><PolicyActionGUID>D6DCC53D-D22B-4b3e-9BE2-A021F852F344</PolicyActionGUID><PolicyActionType>1</PolicyActionType></PolicyAction></PolicyActions><Filters><MailFilter><MailFilterGUID>A2239AA9-A649-482f-BA0D-E982C02B606F</MailFilterGUID></MailFilter><MailFilter><MailFilterGUID>D92DDB84-07D7-4788-9C85-E92AA7BE3AE5</MailFilterGUID></MailFilter><MailFilter><MailFilterGUID>4881EB23-2C55-44f8-AE1D-40BFE93693E1</MailFilterGUID></MailFilter><MailFilter><MailFilterGUID>11E5FDC8-B33A-4f60-B06C-A3046551BEA2</MailFilterGUID></MailFilter><MailFilter><MailFilterGUID>71E655A3-27F8-41de-A507-3DB26344810C</MailFilterGUID></MailFilter><MailFilter><MailFilterGUID>C3F1998C-982F-40ca-8B31-3EC3289939C4</MailFilterGUID></MailFilter></Filters>");
									outboundNode.SetXml("<PolicyActions><PolicyAction><PolicyActionGUID>C0A4293A-6725-4A64-AB00-986FB17E232B</PolicyActionGUID><PolicyActionType>0</PolicyActionType></PolicyAction><PolicyAction><PolicyActionGUID>C0A4293A-6725-4A64-AB00-986FB17E232B</PolicyActionGUID><PolicyActionType>1</PolicyActionType></PolicyAction><PolicyAction><PolicyActionGUID>5AC3A79D-640A-44D7-95F2-FBB75CA91120</PolicyActionGUID><PolicyActionType>1</PolicyActionType></PolicyAction></PolicyActions><Filters><MailFilter><MailFilterGUID>1FAEE5FC-F040-4ABF-9C1C-80FB7D140D33</MailFilterGUID></MailFilter><MailFilter><MailFilterGUID>58D446E1-C4B3-4C28-93AC-9A0B526D403A</MailFilterGUID></MailFilter><MailFilter><MailFilterGUID>E7A4B3C5-1AE0-4420-967E-4171CAD25814</MailFilterGUID></MailFilter><MailFilter><MailFilterGUID>18862777-F3E0-484C-9C3E-99A878532DDD</MailFilterGUID></MailFilter></Filters>");
									internalNode.SetXml("<PolicyActions><PolicyAction><PolicyActionGUID>9B490B5A-5D1B-4AF3-96DB-9F8EFFECB7B9</PolicyActionGUID><PolicyActionType>1</PolicyActionType></PolicyAction><PolicyAction><PolicyActionGUID>F09431BB-69C8-4836-89AE-2023C23B4A17</PolicyActionGUID><PolicyActionType>0</PolicyActionType></PolicyAction><PolicyAction><PolicyActionGUID>F09431BB-69C8-4836-89AE-2023C23B4A17</PolicyActionGUID><PolicyActionType>1</PolicyActionType></PolicyAction></PolicyActions><Filters><MailFilter><MailFilterGUID>87DFE133-827C-4B4F-8AE8-73F4858CC7C9</MailFilterGUID></MailFilter><MailFilter><MailFilterGUID>BF608BCF-335C-4580-A46C-513B9FACCF4A</MailFilterGUID></MailFilter></Filters>");
								}//foreach(ConfigurationFileManager.ConfigurationFileSection policyNode in rootNode.GetSection("Policy"))
							}//using(ConfigurationFileManager configManager = new ConfigurationFileManager(configFile))
						}//if (FileHelper.FileExists(configFile) == true)
						

						// Settings are read after the file edit and written back once at the end.
						PolicyManager policyManager = PolicyManager.Current;
						PolicySettingsListEx policyList = policyManager.GetSettings() as PolicySettingsListEx;
						PellaLor.Common.Policy.Policy policy;
						//Enterprise settings inherited by other usergroups
						foreach(IUsergroup usergroup in ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>(true).Current.Usergroups)
						{
							// Every policy of every usergroup receives the same additions.
							foreach(PolicySettings policySettings in policyList.GetUsergroupPolicies(usergroup.UsergroupID))
							{
								policy = policyManager.GetPolicy(policySettings.PolicyGuid) as PellaLor.Common.Policy.Policy;
								// Send gets Filter and Block entries, Internal likewise; the Add
								// calls are not checked for existing entries here.
								policy.AddPolicyAction(new Guid("C0A4293A-6725-4A64-AB00-986FB17E232B"), PolicyActionTypeEnum.Filter, MailDirectionEnum.Send);
								policy.AddPolicyAction(new Guid("C0A4293A-6725-4A64-AB00-986FB17E232B"), PolicyActionTypeEnum.Block, MailDirectionEnum.Send);
								policy.AddPolicyAction(new Guid("5AC3A79D-640A-44D7-95F2-FBB75CA91120"), PolicyActionTypeEnum.Block, MailDirectionEnum.Send);
								policy.AddPolicyAction(new Guid("F09431BB-69C8-4836-89AE-2023C23B4A17"), PolicyActionTypeEnum.Filter, MailDirectionEnum.Internal);
								policy.AddPolicyAction(new Guid("9B490B5A-5D1B-4AF3-96DB-9F8EFFECB7B9"), PolicyActionTypeEnum.Block, MailDirectionEnum.Internal);
								policy.AddPolicyAction(new Guid("F09431BB-69C8-4836-89AE-2023C23B4A17"), PolicyActionTypeEnum.Block, MailDirectionEnum.Internal);
								
								policy.AddMailFilter(new Guid("1FAEE5FC-F040-4ABF-9C1C-80FB7D140D33"), MailDirectionEnum.Send);
								policy.AddMailFilter(new Guid("58D446E1-C4B3-4C28-93AC-9A0B526D403A"), MailDirectionEnum.Send);
								policy.AddMailFilter(new Guid("E7A4B3C5-1AE0-4420-967E-4171CAD25814"), MailDirectionEnum.Send);
								policy.AddMailFilter(new Guid("18862777-F3E0-484C-9C3E-99A878532DDD"), MailDirectionEnum.Send);
								policy.AddMailFilter(new Guid("87DFE133-827C-4B4F-8AE8-73F4858CC7C9"), MailDirectionEnum.Internal);
								policy.AddMailFilter(new Guid("FE9755F3-9364-47EC-A1F4-F2CDFCDDDE2C"), MailDirectionEnum.Internal);
								
								// Copies the changed policy into policyList, which SetSettings
								// then saves.
								policy.UpdatePolicyInPolicyList(policyList);
							}//foreach(PolicySettings policySettings in policyList.GetUsergroupPolicies(usergroup.UsergroupID))
						}//foreach(IUsergroup usergroup in ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>(true).Current.Usergroups)
						// A single save after all usergroups are processed.
						policyManager.SetSettings(policyList);
					}//if (key.GetValue("SEM5000Update", null) != null)
					key.Close();
					key = null;
				}//if (key != null)
			}//try
			catch(Exception ex)
			{
				if(ExceptionLog.Enabled == true)
				{
					ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
				}//if(ExceptionLog.Enabled == true)
			}//catch(Exception ex)
			
			if(ActivityLog.Enabled == true)
			{				
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Trace, "RunOnce 8 Ended");
			}//if(ActivityLog.Enabled == true)
		}//private static void RunOnce_8()

		/// <summary>
		/// When one of two registry markers is present, rewrites the stored last machine ID for two
		/// product codes through the licence manager's protected methods. Errors are logged as
		/// Error.
		/// </summary>
		private static void RunOnce_9()
		{
			if(ActivityLog.Enabled == true)
			{				
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Trace, "RunOnce 9 Initialized");
			}//if(ActivityLog.Enabled == true)
			
			try
			{
				RegistryKey key = Registry.LocalMachine.OpenSubKey(WhitelabelConfiguration.RegistryRootPath + "Installation", true);
				if (key != null)
				{
					// The 2012 marker counts only when the 2008 marker is absent, so at most one
					// of them is handled and deleted per run.
					bool bWindows2008Update = (key.GetValue("UpdateMachineID", null) != null);
					bool bWindows2012Update = ((bWindows2008Update == false) && (key.GetValue("UpdateMachineIDWin2012", null) != null));
					
					if ((bWindows2008Update == true) || (bWindows2012Update == true))
					{
						ExchangeLicenseManagement license = ObjectContainer.ResolveSingleton<EnterpriseLicenseManagementProvider>(true).Current as ExchangeLicenseManagement;
						// Both methods are looked up by exact parameter types; a mismatch returns
						// null and skips the rewrite, but the marker is still deleted.
						MethodInfo getLastMachineIDMethodInfo = license.GetType().GetMethod("GetLastMachineID",  BindingFlags.NonPublic | BindingFlags.Instance, Type.DefaultBinder, new Type[]{typeof(string), typeof(bool)}, null);
						MethodInfo setLastMachineIDMethodInfo = license.GetType().GetMethod("SetLastMachineID",  BindingFlags.NonPublic | BindingFlags.Instance, Type.DefaultBinder, new Type[]{typeof(string), typeof(string)}, null);
						// IsFamily is true only for protected members, so methods with other
						// access levels are not invoked.
						if ((getLastMachineIDMethodInfo != null) && (getLastMachineIDMethodInfo.IsFamily == true) && (setLastMachineIDMethodInfo != null) && (setLastMachineIDMethodInfo.IsFamily == true))
						{
							// The 2008 path derives the ID from the current OS type; the 2012 path
							// uses Off.
							OperatingSystemVersionEnum machineIDOSType = OperatingSystemVersionEnum.Off;
							if (bWindows2008Update == true)
							{
								machineIDOSType = OSInfoEx.GetOperatingSystemType();
							}//if (bWindows2008Update == true)
							else if (bWindows2012Update == true)
							{
								machineIDOSType = OperatingSystemVersionEnum.Off;
							}//else if (bWindows2012Update == true)
							
							bool bMachineIDChanged = false;
							// Both product codes are processed in this order.
							foreach (string product in new string[] {"SFEXSRV", "VFEXSRV"})
							{
								string oldLastMachineID = getLastMachineIDMethodInfo.Invoke(license, new object[] {product, false}) as string;
								string newMachineID = MachineID.CreateLegacyMachineID(machineIDOSType);
								// Once a product was updated, every later one is written too.
								// Example: if the first code already matches but the second
								// differs, only the second is set; if the first differs, both are
								// set.
								if ((oldLastMachineID != newMachineID) || (bMachineIDChanged == true))
								{
									setLastMachineIDMethodInfo.Invoke(license, new object[] {product, newMachineID});
									bMachineIDChanged = true;
								}//if ((oldLastMachineID != newMachineID) || (bMachineIDChanged == true))
							}//foreach (string product in new string[] {"SFEXSRV", "VFEXSRV"})
						}//if ((getLastMachineIDMethodInfo != null) && (getLastMachineIDMethodInfo.IsFamily == true) && (setLastMachineIDMethodInfo != null) && (setLastMachineIDMethodInfo.IsFamily == true))
						
						// Only the marker that triggered this run is deleted.
						if (bWindows2008Update == true)
						{
							key.DeleteValue("UpdateMachineID");
						}//if (bWindows2008Update == true)
						else if (bWindows2012Update == true)
						{
							key.DeleteValue("UpdateMachineIDWin2012");
						}//else if (bWindows2012Update == true)
					}//if ((bWindows2008Update == true) || (bWindows2012Update == true))
					key.Close();
					key = null;
				}//if (key != null)
			}//try
			catch(Exception ex)
			{
				if(ExceptionLog.Enabled == true)
				{
					ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
				}//if(ExceptionLog.Enabled == true)
			}//catch(Exception ex)
			
			if(ActivityLog.Enabled == true)
			{				
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Trace, "RunOnce 9 Ended");
			}//if(ActivityLog.Enabled == true)
		}//private static void RunOnce_9()
		
		/// <summary>
		/// When its marker is present, lets the settings of three filter modules on each non-global
		/// policy perform run-once action 10 and saves those that report a change. Errors are
		/// logged as Error.
		/// </summary>
		private static void RunOnce_10()
		{
			if(ActivityLog.Enabled == true)
			{				
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Trace, "RunOnce 10 Initialized");
			}//if(ActivityLog.Enabled == true)
			
			try
			{
				RegistryKey key = Registry.LocalMachine.OpenSubKey(WhitelabelConfiguration.RegistryRootPath + "Installation", true);
				if (key != null)
				{
					if (key.GetValue("UpdateCommunityFilterThreshold", null) != null)
					{ 
						// The marker is removed before the policies are processed.
						key.DeleteValue("UpdateCommunityFilterThreshold");
						PolicyManager policyManager = PolicyManager.Current;
						PolicySettingsListEx policyList = policyManager.GetPolicyList();

						Guid antivirusModuleGUID = new Guid("{71E655A3-27F8-41de-A507-3DB26344810C}");
						Guid langCharsetModuleGUID = new Guid("{A8538AB3-F7DE-451B-883C-50258255AB5B}");
						Guid flagFilterModuleGUID = new Guid("{084244CA-387A-45B0-A9AB-9A20A969E8E6}");
						
						foreach(PolicySettings policySettings in policyList.Policies)
						{
							// Policies of the global usergroup are skipped.
							if (policySettings.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID)
							{
								IPolicy policy = policyManager.GetPolicy(policySettings.PolicyGuid);
								if (policy != null)
								{
									// Each mail direction is processed separately.
									foreach(MailDirectionEnum mailDirection in MailDirectionEnumIndexMapper.GetMailDirectionEnumerator())
									{
										foreach(IMailFilter mailFilter in policy.GetFilters(mailDirection))
										{
											if ((mailFilter.ModuleGUID.Equals(antivirusModuleGUID) == true) || (mailFilter.ModuleGUID.Equals(langCharsetModuleGUID) == true) ||
											    (mailFilter.ModuleGUID.Equals(flagFilterModuleGUID) == true))
											{
												IMailFilterSettings filterSettings = mailFilter.GetSettings();
												// Only settings implementing IRunOnceActor are
												// asked; a false result means nothing changed and no
												// save.
												if ((filterSettings is IRunOnceActor) && ((filterSettings as IRunOnceActor).PerformRunOnceAction(10, null) == true))
												{
													mailFilter.SetSettings(filterSettings);
												}//if ((filterSettings is IRunOnceActor) && ((filterSettings as IRunOnceActor).PerformRunOnceAction(10, null) == true))
												// Stops at the first matching filter in each
												// direction, so when several of the three are
												// present only the earliest in GetFilters order is
												// handled.
												break;
											}//if ((mailFilter.ModuleGUID.Equals(antivirusModuleGUID) == true) || (mailFilter.ModuleGUID.Equals(langCharsetModuleGUID) == true) ||
										}//foreach(IMailFilter mailFilter in policy.GetFilters(mailDirection))
									}//foreach(MailDirectionEnum mailDirection in MailDirectionEnumIndexMapper.GetMailDirectionEnumerator())
								}//if (policy != null)
							}//if (policySettings.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID)
						}//foreach(PolicySettings policySettings in policyList.Policies)
					}//if (key.GetValue("UpdateCommunityFilterThreshold", null) != null)
					key.Close();
					key = null;
				}//if (key != null)
			}//try
			catch(Exception ex)
			{
				if(ExceptionLog.Enabled == true)
				{
					ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
				}//if(ExceptionLog.Enabled == true)
			}//catch(Exception ex)

			if(ActivityLog.Enabled == true)
			{				
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Trace, "RunOnce 10 Ended");
			}//if(ActivityLog.Enabled == true)
		}//private static void RunOnce_10()

		/// <summary>
		/// Removes, for every policy and direction, accept and block actions whose information
		/// provider does not support that action type or reports a different mail direction. Errors
		/// are logged as Error.
		/// </summary>
		private static void RunOnce_11()
		{
			if(ActivityLog.Enabled == true)
			{				
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Trace, "RunOnce 11 Initialized");
			}//if(ActivityLog.Enabled == true)
			
			try
			{
				PolicyManager policyManager = PolicyManager.Current;
				PolicySettingsListEx policyList = policyManager.GetPolicyList();
				foreach(PolicySettings policySettings in policyList.Policies)
				{
					PellaLor.Common.Policy.Policy policy = policyManager.GetPolicy(policySettings.PolicyGuid) as PellaLor.Common.Policy.Policy;
					if (policy != null)
					{
						foreach(MailDirectionEnum mailDirection in MailDirectionEnumIndexMapper.GetMailDirectionEnumerator())
						{
							// Actions are collected first and deleted afterwards, so the
							// collections being enumerated are not changed during the loop.
							List<Guid> deletionList = new List<Guid>();
							foreach(IPolicyAction policyAction in policy.GetAcceptActions(mailDirection))
							{
								PolicyActionInformationProviderBase informationProvider = policyAction.InformationProvider;
								// Example: an accept action whose provider reports Inbound, found
								// while processing Send, is removed from Send.
								if ((informationProvider.SupportsPolicyActionType(PolicyActionTypeEnum.Filter) == false) || (informationProvider.SupportedMailDirection != mailDirection))
								{
									deletionList.Add(policyAction.ModuleGUID);
								}//if ((informationProvider.SupportsPolicyActionType(PolicyActionTypeEnum.Filter) == false) || (informationProvider.SupportedMailDirection != mailDirection))
							}//foreach(IPolicyAction policyAction in policy.GetAcceptActions(mailDirection))
							if (deletionList.Count != 0)
							{
								foreach(Guid policyActionGUID in deletionList)
								{
									policy.DeletePolicyAction(policyActionGUID, PolicyActionTypeEnum.Filter, mailDirection);
								}//foreach(Guid policyActionGUID in deletionList)
								// Cleared so the block-action pass starts with an empty list.
								deletionList.Clear();
							}//if (deletionList.Count != 0)

							foreach(IPolicyAction policyAction in policy.GetBlockActions(mailDirection))
							{
								PolicyActionInformationProviderBase informationProvider = policyAction.InformationProvider;
								if ((informationProvider.SupportsPolicyActionType(PolicyActionTypeEnum.Block) == false) || (informationProvider.SupportedMailDirection != mailDirection))
								{
									deletionList.Add(policyAction.ModuleGUID);
								}//if ((informationProvider.SupportsPolicyActionType(PolicyActionTypeEnum.Block) == false) || (informationProvider.SupportedMailDirection != mailDirection))
							}//foreach(IPolicyAction policyAction in policy.GetBlockActions(mailDirection))
							if (deletionList.Count != 0)
							{
								foreach(Guid policyActionGUID in deletionList)
								{
									policy.DeletePolicyAction(policyActionGUID, PolicyActionTypeEnum.Block, mailDirection);
								}//foreach(Guid policyActionGUID in deletionList)
							}//if (deletionList.Count != 0)
						}//foreach(MailDirectionEnum mailDirection in MailDirectionEnumIndexMapper.GetMailDirectionEnumerator())
					}//if (policy != null)
				}//foreach(PolicySettings policySettings in policyList.Policies)
			}//try
			catch(Exception ex)
			{
				if(ExceptionLog.Enabled == true)
				{
					ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
				}//if(ExceptionLog.Enabled == true)
			}//catch(Exception ex)
			
			if(ActivityLog.Enabled == true)
			{				
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Trace, "RunOnce 11 Ended");
			}//if(ActivityLog.Enabled == true)
		}//private static void RunOnce_11()
		
		/// <summary>
		/// Runs data manager action 12 only when the first upgrade marker is absent; the marker is
		/// left in place for step 13, which runs after this one and deletes it.
		/// </summary>
		private static void RunOnce_12()
		{
			if(ActivityLog.Enabled == true)
			{				
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Trace, "RunOnce 12 Initialized");
			}//if(ActivityLog.Enabled == true)
			
			RegistryKey key = null;
			try
			{
				key = Registry.LocalMachine.OpenSubKey(WhitelabelConfiguration.RegistryRootPath + "Installation", true);
				if (key != null)
				{
					// A present marker skips the action here and in step 13, so step 12 must run
					// before step 13 removes it.
					if (key.GetValue("SEMv6000Upgrade_1", null) == null)
					{
						ExchangeDataManager.Current.PerformRunOnceAction(12, null);
					}//if (key.GetValue("SEMv6000Upgrade_1", null) == null)
				}//if (key != null)
			}//try
			catch(Exception ex)
			{
				if(ExceptionLog.Enabled == true)
				{
					ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
				}//if(ExceptionLog.Enabled == true)
			}//catch(Exception ex)
			finally
			{
				if (key != null)
				{
					key.Close();
					key = null;
				}//if (key != null)
			}//finally
			
			if(ActivityLog.Enabled == true)
			{				
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Trace, "RunOnce 12 Ended");
			}//if(ActivityLog.Enabled == true)
		}//private static void RunOnce_12()
		
		/// <summary>
		/// Runs data manager action 13 when the first upgrade marker is absent, or otherwise
		/// deletes the marker, ending its effect on later runs.
		/// </summary>
		private static void RunOnce_13()
		{
			if(ActivityLog.Enabled == true)
			{				
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Trace, "RunOnce 13 Initialized");
			}//if(ActivityLog.Enabled == true)
			
			RegistryKey key = null;
			try
			{
				key = Registry.LocalMachine.OpenSubKey(WhitelabelConfiguration.RegistryRootPath + "Installation", true);
				if (key != null)
				{
					if (key.GetValue("SEMv6000Upgrade_1", null) == null)
					{
						ExchangeDataManager.Current.PerformRunOnceAction(13, null);
					}//if (key.GetValue("SEMv6000Upgrade_1", null) == null)
					else
					{
						// Deleting here rather than in step 12 lets both steps see the same marker
						// state.
						key.DeleteValue("SEMv6000Upgrade_1");
					}//else if (key.GetValue("SEMv6000Upgrade_1", null) == null)
				}//if (key != null)
			}//try
			catch(Exception ex)
			{
				if(ExceptionLog.Enabled == true)
				{
					ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
				}//if(ExceptionLog.Enabled == true)
			}//catch(Exception ex)
			finally
			{
				if (key != null)
				{
					key.Close();
					key = null;
				}//if (key != null)
			}//finally
			
			if(ActivityLog.Enabled == true)
			{				
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Trace, "RunOnce 13 Ended");
			}//if(ActivityLog.Enabled == true)
		}//private static void RunOnce_13()
		
		/// <summary>
		/// Runs data manager action 14 only when the second upgrade marker is absent, leaving the
		/// marker for step 15.
		/// </summary>
		private static void RunOnce_14()
		{
			if(ActivityLog.Enabled == true)
			{				
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Trace, "RunOnce 14 Initialized");
			}//if(ActivityLog.Enabled == true)
			
			RegistryKey key = null;
			try
			{
				key = Registry.LocalMachine.OpenSubKey(WhitelabelConfiguration.RegistryRootPath + "Installation", true);
				if (key != null)
				{
					if (key.GetValue("SEMv6000Upgrade_2", null) == null)
					{
						ExchangeDataManager.Current.PerformRunOnceAction(14, null);
					}//if (key.GetValue("SEMv6000Upgrade_2", null) == null)
				}//if (key != null)
			}//try
			catch(Exception ex)
			{
				if(ExceptionLog.Enabled == true)
				{
					ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
				}//if(ExceptionLog.Enabled == true)
			}//catch(Exception ex)
			finally
			{
				if (key != null)
				{
					key.Close();
					key = null;
				}//if (key != null)
			}//finally
			
			if(ActivityLog.Enabled == true)
			{				
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Trace, "RunOnce 14 Ended");
			}//if(ActivityLog.Enabled == true)
		}//private static void RunOnce_14()
		
		/// <summary>
		/// Runs data manager action 15 when the second upgrade marker is absent, or deletes that
		/// marker, matching the step 12/13 pattern.
		/// </summary>
		private static void RunOnce_15()
		{
			if(ActivityLog.Enabled == true)
			{				
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Trace, "RunOnce 15 Initialized");
			}//if(ActivityLog.Enabled == true)
			
			RegistryKey key = null;
			try
			{
				key = Registry.LocalMachine.OpenSubKey(WhitelabelConfiguration.RegistryRootPath + "Installation", true);
				if (key != null)
				{
					if (key.GetValue("SEMv6000Upgrade_2", null) == null)
					{
						ExchangeDataManager.Current.PerformRunOnceAction(15, null);
					}//if (key.GetValue("SEMv6000Upgrade_2", null) == null)
					else
					{
						key.DeleteValue("SEMv6000Upgrade_2");
					}//else if (key.GetValue("SEMv6000Upgrade_2", null) == null)
				}//if (key != null)
			}//try
			catch(Exception ex)
			{
				if(ExceptionLog.Enabled == true)
				{
					ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
				}//if(ExceptionLog.Enabled == true)
			}//catch(Exception ex)
			finally
			{
				if (key != null)
				{
					key.Close();
					key = null;
				}//if (key != null)
			}//finally
			
			if(ActivityLog.Enabled == true)
			{				
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Trace, "RunOnce 15 Ended");
			}//if(ActivityLog.Enabled == true)
		}//private static void RunOnce_15()
		
		#endregion
	}//internal class RunOnce
}//PellaLor.Exchange
