/*
 * Moves filtered mail into an Exchange folder chosen by user type (mailbox, public folder or
 * contact), can redelegate it to another user, and exposes that folder to quarantine management.
 * Loaded settings live in _settings. On each reload after the first, changed folder settings clear
 * the stored folder locations of the affected users and the three redelegate targets are resolved
 * again. The first load instead leaves that resolution to the first ApplyActionCallback. Each mail
 * or management call builds a fresh IMoveToFolderOperations from the factory and disposes it in a
 * finally block, while a shared retention checker singleton is given each policy's settings and
 * told to forget them when the action is deleted.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common;
using PellaLor.Common.Core;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Common.Net;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Threading;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Exchange.Net.Mail;
using PellaLor.Exchange.Platform.Exchange.Server.Operations;
using PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Operations;
using PellaLor.Exchange.Processing;
using PellaLor.Exchange.UserDirectory;
using PellaLor.Exchange.UserDirectory.ExtendedProperties.EWS;
using PellaLor.Exchange.UserDirectory.ExtendedProperties.ExOleDb;
using PellaLor.Exchange.UserDirectory.ExtendedProperties;

namespace PellaLor.Exchange.Policy.PolicyAction.MoveToFolder
{
	public abstract class MoveToFolderPolicyActionBase : Common.Policy.PolicyAction.PolicyAction, IQuarantineManagerPolicyAction, IQuarantineManagerInteraction
	{
		/// <summary>
		/// Matches the signature of the static GetRedelegateUser(Guid), so that lookup fits
		/// wherever a delegate of this shape is expected.
		/// </summary>
		internal delegate IExchangeUser GetRedelegateUserDelegate(Guid uniqueUserID);
		
		private static readonly Guid POLICY_PLUGIN_GROUP_GUID = new Guid("{F05CDDB7-2653-4443-8F4C-DC24B80FF207}");
		
		internal const int MAILCONTENT_HTMLBODY_INDEX = 0;
		
		internal const int MAILCONTENT_PLAINBODY_INDEX = 1;
		
		internal const int MAILCONTENT_HEADER_INDEX = 2;
		
		private const string REDELEGATION_HEADER_NAME = "X-PellaLor-MoveToFolder";
		
		private const string REDELEGATION_HEADER_VALUE = "Original recipient: {0}";
		
		/// <summary>
		/// True until the first non-null settings load; that load only registers the settings with
		/// the retention checker and skips the user reset and redelegate resolution done by later
		/// loads.
		/// </summary>
		private bool _firstCall = true;
		
		#region Fields (MoveToFolderSettings) 

		/// <summary>
		/// Replaced at the end of each non-null load and changed in place by UsersDeleteCallback
		/// and by InitializeRedelegateUsers when it clears a target that no longer resolves.
		/// </summary>
		private MoveToFolderPolicyActionSettings _settings = new MoveToFolderPolicyActionSettings();
		
		/// <summary>
		/// Set by InitializeRedelegateUsers; while false, ApplyActionCallback resolves the
		/// redelegate users from _settings before its first move.
		/// </summary>
		private bool _redelegateUsersInitialized;
		
		/// <summary>
		/// The three cached targets hold the Clone() of the resolved user with its folder location
		/// reset, or null when no target ID is set or the ID no longer resolves.
		/// </summary>
		private IExchangeUser _mailboxRedelegateUser;

		private IExchangeUser _publicFolderRedelegateUser;
		
		private IExchangeUser _contactRedelegateUser;
		
		#endregion

		#region Constructor 

		protected MoveToFolderPolicyActionBase(MoveToFolderPolicyActionInformationProvider informationProvider) : base(informationProvider)
		{
		}
		#endregion

		#region RegisterMoveToFolderPolicyActionRetentionChecker

		protected static void RegisterMoveToFolderPolicyActionRetentionChecker()
		{
			// Registration is skipped in the web application host and whenever a checker is
			// already registered, so every action instance resolves the same checker.
			if (!Configuration.IsRunningAsWebApplication && !ObjectContainer.IsSingletonRegistered<MoveToFolderPolicyActionRetentionChecker>())
			{
				ObjectContainer.RegisterSingleton(new MoveToFolderPolicyActionRetentionChecker());
			}
		}
		#endregion

		#region PolicyPluginGroupGuid (Implement IPolicyPlugin) 

		public override Guid PolicyPluginGroupGuid
		{
			get { return POLICY_PLUGIN_GROUP_GUID; }
		}
		#endregion

		#region SharesSettingsAcrossPolicyPluginGroup (Implement IPolicyPlugin) 

		public override bool SharesSettingsAcrossPolicyPluginGroup
		{
			get { return true; }
		}

		#endregion
		
		#region DeletePolicyActionCallback (Override) 

		protected override void DeletePolicyActionCallback()
		{
			// Removes this policy's entry from the shared retention checker and drops the cached
			// redelegate users before the base deletion logic runs.
			ObjectContainer.ResolveSingleton<MoveToFolderPolicyActionRetentionChecker>().RemoveReference(PolicyGUID, PolicyActionType);
			_mailboxRedelegateUser = null;
			_publicFolderRedelegateUser = null;
			_contactRedelegateUser = null;
			base.DeletePolicyActionCallback();
		}
		#endregion

		#region GetRedelegateUser 

		/// <summary>
		/// Resolves a user through the current enterprise directory; callers treat a null result as
		/// a redelegate target that no longer exists.
		/// </summary>
		internal static IExchangeUser GetRedelegateUser(Guid uniqueUserID)
		{
			return ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>().Current.GetUserFromUniqueID(uniqueUserID, true);
		}

		/// <summary>
		/// Picks the cached target by the user's type: the public folder target, the contact
		/// target, or the mailbox target for any other type. Returns null when that target is unset
		/// or is the same reference as user.
		/// </summary>
		private IExchangeUser GetRedelegateUser(IExchangeUser user)
		{
			if (user.UserType == UserTypeEnum.PublicFolder)
			{
				return (_publicFolderRedelegateUser != user)? _publicFolderRedelegateUser : null;
			}
			if (user.UserType == UserTypeEnum.Contact)
			{
				return (_contactRedelegateUser != user)? _contactRedelegateUser : null;
			}
			return (_mailboxRedelegateUser != user)? _mailboxRedelegateUser : null;
		}
		#endregion
		
		#region ResetMoveToFolder 
		
		/// <summary>
		/// Clears the stored move-to folder location: folder ID and parent ID for the EWS variant,
		/// folder path for the ExOleDb variant. A null value or any other implementation is left as
		/// it is.
		/// </summary>
		internal static void ResetMoveToFolder(IExchangeUserExtendedProperties extendedProperties)
		{
			if (extendedProperties != null)
			{
				if (extendedProperties is ExchangeUserExtendedPropertiesEWS)
				{
					ExchangeUserExtendedPropertiesEWS exchangeUserExtendedPropertiesEWS = extendedProperties as ExchangeUserExtendedPropertiesEWS;
					exchangeUserExtendedPropertiesEWS.MoveToFolderID = null;
					exchangeUserExtendedPropertiesEWS.MoveToFolderParentID = null;
				}
				else if (extendedProperties is ExchangeUserExtendedPropertiesExOleDb)
				{
					(extendedProperties as ExchangeUserExtendedPropertiesExOleDb).MoveToFolderPath = null;
				} 
			}
		}
		#endregion
		
		#region LoadSettingsCallback (Override) 
		
		protected override void LoadSettingsCallback(IPolicyActionSettings settings)
		{
			// The as cast turns settings of any other type into null, which the private overload
			// then ignores.
			LoadSettingsCallback(settings as MoveToFolderPolicyActionSettings);
		}
		
		private void LoadSettingsCallback(MoveToFolderPolicyActionSettings settings)
		{
			if (settings != null)
			{
				if (_firstCall)
				{
					_firstCall = false;
					// With no earlier settings to compare, nothing is reset. Redelegate users are
					// resolved later, in ApplyActionCallback.
					ObjectContainer.ResolveSingleton<MoveToFolderPolicyActionRetentionChecker>().AddReference(PolicyGUID, PolicyActionType, settings);
				}
				else 
				{
					bool mailboxRedelegateToOtherUserUniqueIDIsCleared = false;
					bool publicFolderRedelegateToOtherUserUniqueIDIsCleared = false;
					bool contactRedelegateToOtherUserUniqueIDIsCleared = false;
					// Example: if only the mailbox folder name changes while the public folder and
					// contact settings stay equal, only the mailbox flag is set, and only users
					// whose type is neither PublicFolder nor Contact are reset below. For contacts
					// only the folder type is compared.
					if (_settings.MailboxMoveToFolderType != settings.MailboxMoveToFolderType || _settings.MailboxMoveToFolderName != settings.MailboxMoveToFolderName)
					{
						mailboxRedelegateToOtherUserUniqueIDIsCleared = true;
					}
					if (_settings.PublicFolderMoveToFolderType != settings.PublicFolderMoveToFolderType || _settings.PublicFolderMoveToFolderName != settings.PublicFolderMoveToFolderName)
					{
						publicFolderRedelegateToOtherUserUniqueIDIsCleared = true;
					}
					if (_settings.ContactMoveToFolderType != settings.ContactMoveToFolderType)
					{
						contactRedelegateToOtherUserUniqueIDIsCleared = true;
					}
					if (mailboxRedelegateToOtherUserUniqueIDIsCleared || publicFolderRedelegateToOtherUserUniqueIDIsCleared || contactRedelegateToOtherUserUniqueIDIsCleared)
					{
						// Nothing is reset when the policy is missing or is not a Policy instance.
						PellaLor.Common.Policy.Policy policy = PolicyManager.Current.GetPolicy(base.PolicyGUID) as PellaLor.Common.Policy.Policy;
						if (policy != null)
						{
							PluginUserList redelegateList = new PluginUserList();
							foreach (IExchangeUser user in PluginHost.GetUserList(policy.UsergroupID))
							{
								// Only users assigned to this policy are touched, and only when
								// their type belongs to a category whose folder settings changed.
								if (user.PolicyGUID == base.PolicyGUID &&
									((publicFolderRedelegateToOtherUserUniqueIDIsCleared && user.UserType == UserTypeEnum.PublicFolder) || 
									(contactRedelegateToOtherUserUniqueIDIsCleared && user.UserType == UserTypeEnum.Contact) ||
									(mailboxRedelegateToOtherUserUniqueIDIsCleared && user.UserType != UserTypeEnum.PublicFolder && user.UserType != UserTypeEnum.Contact)))
								{
									ResetMoveToFolder(user.ExtendedProperties);
									redelegateList.Add(user);
								}
							}
							// The reset users are written back to the directory in one batch, and
							// only when at least one was reset.
							if (redelegateList.Count > 0)
							{
								IExchangeUserDirectory userDirectory = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>().Current;
								userDirectory.SetUserList(redelegateList);
							}
						}
					}
					// Runs whether or not anything was reset and may clear IDs in settings before
					// they are stored in _settings on the next step.
					InitializeRedelegateUsers(settings);
				}
				_settings = settings;
			}
		}
		
		/// <summary>
		/// Each redelegate ID is handled alike. An empty ID leaves the cache null, an ID that
		/// resolves caches its clone with the folder location reset, and an ID that no longer
		/// resolves is cleared in settings. If any ID was cleared, the settings are republished
		/// through SetSettings; otherwise they are handed to the retention checker.
		/// </summary>
		private void InitializeRedelegateUsers(MoveToFolderPolicyActionSettings settings)
		{
			_redelegateUsersInitialized = true;
			bool updated = false;
			_mailboxRedelegateUser = null;
			if (settings.MailboxRedelegateToOtherUserUniqueID != Guid.Empty)
			{
				_mailboxRedelegateUser = GetRedelegateUser(settings.MailboxRedelegateToOtherUserUniqueID);
				if (_mailboxRedelegateUser == null)
				{
					// For mailboxes only the ID is cleared; unlike public folders and contacts,
					// the folder type and name are kept.
					settings.MailboxRedelegateToOtherUserUniqueID = Guid.Empty;
					updated = true;
				}
				else
				{
					_mailboxRedelegateUser = _mailboxRedelegateUser.Clone() as IExchangeUser;
					ResetMoveToFolder(_mailboxRedelegateUser.ExtendedProperties);
				}
			}
			_publicFolderRedelegateUser = null;
			if (settings.PublicFolderRedelegateToOtherUserUniqueID != Guid.Empty)
			{
				_publicFolderRedelegateUser = GetRedelegateUser(settings.PublicFolderRedelegateToOtherUserUniqueID);
				if (_publicFolderRedelegateUser == null)
				{
					settings.PublicFolderRedelegateToOtherUserUniqueID = Guid.Empty;
					// JunkEmail is only kept while a redelegate target exists; without one the
					// folder falls back to the named "PellaLor" folder.
					if (settings.PublicFolderMoveToFolderType == FolderTypeEnum.JunkEmail)
					{
						settings.PublicFolderMoveToFolderType = FolderTypeEnum.PellaLorFolder;
						settings.PublicFolderMoveToFolderName = "PellaLor";
					}
					updated = true;
				}
				else
				{
					_publicFolderRedelegateUser = _publicFolderRedelegateUser.Clone() as IExchangeUser;
					ResetMoveToFolder(_publicFolderRedelegateUser.ExtendedProperties);
				}
			}
			_contactRedelegateUser = null;
			if (settings.ContactRedelegateToOtherUserUniqueID != Guid.Empty)
			{
				_contactRedelegateUser = GetRedelegateUser(settings.ContactRedelegateToOtherUserUniqueID);
				if (_contactRedelegateUser == null)
				{
					settings.ContactRedelegateToOtherUserUniqueID = Guid.Empty;
					// Same fallback as for public folders: JunkEmail becomes the named fallback
					// folder once the contact target is gone.
					if (settings.ContactMoveToFolderType == FolderTypeEnum.JunkEmail)
					{
						settings.ContactMoveToFolderType = FolderTypeEnum.PellaLorFolder;
						settings.ContactMoveToFolderName = "PellaLor";
					}
					updated = true;
				}
				else
				{
					_contactRedelegateUser = _contactRedelegateUser.Clone() as IExchangeUser;
					ResetMoveToFolder(_contactRedelegateUser.ExtendedProperties);
				}
			}
			if (updated)
			{
				SetSettings(settings);
			}
			else
			{
				ObjectContainer.ResolveSingleton<MoveToFolderPolicyActionRetentionChecker>().AddReference(PolicyGUID, PolicyActionType, settings);
			}
		}
		#endregion		

		#region GetSettingsCallback (Override) 

		/// <summary>
		/// The direct cast throws InvalidCastException for any other settings type. The provider's
		/// static contact-filtering flag is stamped on the same object, which is then returned.
		/// </summary>
		protected override IPolicyActionSettings GetSettingsCallback(IPolicyActionSettings settings)
		{
			((MoveToFolderPolicyActionSettings)settings).SupportFilteringOfContacts = MoveToFolderPolicyActionInformationProvider.SupportFilteringOfContacts;
			return settings;
		}
		#endregion
		
		#region UpdateModuleGUID (Override) 
		
		public override Guid UpdateModuleGUID
		{
			get { return PolicyActionCommonConfiguration.UPDATE_MODULE_GUID; }
		}
		#endregion

		#region ActionOrder (Override) 
		
		public override int ActionOrder
		{
			get { return 5999; }
		}
		#endregion
	
		#region Enabled (Override) 
		
		public override bool Enabled
		{
			get { return true; }
		}
		#endregion
	
		#region ApplyActionCallback (Override) 
		
		protected override PolicyActionApplyActionResult ApplyActionCallback(IPluginUser user, IMailTransaction transaction)
		{
			// Mail the filter marked ToBeDelivered is left alone; every other result goes on to
			// the move logic.
			if (transaction.FilterResult.Result == MailFilterResponseEnum.ToBeDelivered)
			{
				return PolicyActionApplyActionResult.DEFAULT_VALUE_ACTION_UNKNOWN;
			}
			else
			{
				return ApplyActionCallback(user as IExchangeUser, (transaction as ExchangeMailTransaction));
			}
		}
		
		private PolicyActionApplyActionResult ApplyActionCallback(IExchangeUser user, ExchangeMailTransaction transaction)
		{
			IMoveToFolderOperations moveToFolderOperations = null;
			try 
			{
				// The first settings load skips resolution, so the redelegate cache is filled here
				// from _settings on first use.
				if (!_redelegateUsersInitialized)
				{
					InitializeRedelegateUsers(_settings);
				}
				IExchangeUser redelegateUser = GetRedelegateUser(user);
				// Contacts are handled only through redelegation. Without a target, the action
				// reports unknown and no operations are created.
				if (user.UserType == UserTypeEnum.Contact && redelegateUser == null)
				{
					return PolicyActionApplyActionResult.DEFAULT_VALUE_ACTION_UNKNOWN;
				}
				// IsMailExistingExchangeItem tells the factory whether the mail already exists as
				// an Exchange item.
				moveToFolderOperations = MoveToFolderOperationsFactory.Create(user, _settings, redelegateUser, transaction.IsMailExistingExchangeItem);
				if (moveToFolderOperations.ToBeRedelegated)
				{
					// Before the move, adds a header whose value is the recipient's primary SMTP
					// address placed into the "Original recipient" format.
					transaction.Mail.AllHeaders.Add(new MailHeaderItem(REDELEGATION_HEADER_NAME, String.Format(REDELEGATION_HEADER_VALUE, user.PrimarySMTPAddress)));
				}
				// For a contact, the move is attempted only when redelegated; otherwise
				// short-circuiting skips MoveToExchangeFolder and moveCompleted stays false.
				bool moveCompleted = (user.UserType != UserTypeEnum.Contact || moveToFolderOperations.ToBeRedelegated) && moveToFolderOperations.MoveToExchangeFolder(transaction);
				// A completed move deletes the original mail for every user type. A failed move
				// blocks delivery for public folders and mailboxes but only reports the action as
				// applied for contacts.
				switch (user.UserType)
				{
				    case UserTypeEnum.PublicFolder:
						return moveCompleted? PolicyActionApplyActionResult.DEFAULT_VALUE_ACTION_DELETE_EMAIL : PolicyActionApplyActionResult.DEFAULT_VALUE_ACTION_BLOCK_DELIVERY;
				    case UserTypeEnum.Contact:
						return moveCompleted? PolicyActionApplyActionResult.DEFAULT_VALUE_ACTION_DELETE_EMAIL : PolicyActionApplyActionResult.DEFAULT_VALUE_ACTION_APPLIED;
					default:
						return moveCompleted? PolicyActionApplyActionResult.DEFAULT_VALUE_ACTION_DELETE_EMAIL : PolicyActionApplyActionResult.DEFAULT_VALUE_ACTION_BLOCK_DELIVERY;
				}
			}
			catch (Exception ex)
			{
				// Any failure, in the factory or in the move, is written to the activity log and
				// rethrown as a PolicyActionException holding the original exception; the finally
				// block still disposes the operations.
				PluginHost.PublishToActivityLog(this, "ApplyActionCallback :: MoveToExchangeFolder failed for user \"" + user.Username + "\"");
				throw new PolicyActionException(ModuleGUID, "ApplyActionCallback :: MoveToExchangeFolder failed for user \"" + user.Username + "\"", ex);
			}
			finally 
			{
				// Runs on every exit, whether from a return in the switch or from the exception
				// path.
				if (moveToFolderOperations != null)
				{
					moveToFolderOperations.Dispose();
					moveToFolderOperations = null;
				}
			}
		}
		#endregion
		
		#region PluginAdmin (Override) 
		
		public override bool PluginAdmin
		{
			get { return true; }
		}
		#endregion

		#region GetModuleDescription (Override) 
		
		public override string GetModuleDescription(int languageID)
		{
			return MoveToFolderPolicyActionTextResource.GetText(languageID, MoveToFolderPolicyActionTextResource.TextIDModuleDescription);
		}
		#endregion
		
		#region GetModuleFullName (Override) 
		
		public override string GetModuleFullName(int languageID)
		{
			return MoveToFolderPolicyActionTextResource.GetText(languageID, MoveToFolderPolicyActionTextResource.TextIDModuleFullName);
		}
		#endregion
		
		#region Users (Override) 
		
		public override bool NotifyOnDeletedUsers
		{
			get { return true; }
		}
		
		protected override void UsersDeleteCallback(Guid[] uniqueUserIDs)
		{
			// A null ID array does nothing.
			if (uniqueUserIDs != null)
			{
				// The write lock on SyncObject is held across the whole loop and the SetSettings
				// call, so _settings and the cached users change together.
				using (ReaderWriterLockManager manager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
				{
					bool settingsUpdated = false;
					for (int i = 0, n = uniqueUserIDs.Length; i != n;  i++)
					{
						// An ID may match several user types at once; each match is reset
						// independently to the "PellaLor" folder with no redelegation.
						if (_settings.MailboxRedelegateToOtherUserUniqueID == uniqueUserIDs[i])
						{
							_settings.MailboxRedelegateToOtherUserUniqueID = Guid.Empty;
							_settings.MailboxMoveToFolderType = FolderTypeEnum.PellaLorFolder;
							_settings.MailboxMoveToFolderName = "PellaLor";
							_mailboxRedelegateUser = null;
							settingsUpdated = true;
						}
						if (_settings.PublicFolderRedelegateToOtherUserUniqueID == uniqueUserIDs[i])
						{
							_settings.PublicFolderRedelegateToOtherUserUniqueID = Guid.Empty;
							_settings.PublicFolderMoveToFolderType = FolderTypeEnum.PellaLorFolder;
							_settings.PublicFolderMoveToFolderName = "PellaLor";
							_publicFolderRedelegateUser = null;
							settingsUpdated = true;
						}
						if (_settings.ContactRedelegateToOtherUserUniqueID == uniqueUserIDs[i])
						{
							_settings.ContactRedelegateToOtherUserUniqueID = Guid.Empty;
							_settings.ContactMoveToFolderType = FolderTypeEnum.PellaLorFolder;
							_settings.ContactMoveToFolderName = "PellaLor";
							_contactRedelegateUser = null;
							settingsUpdated = true;
						}
					}
					// The settings are republished once after the loop, however many IDs matched.
					if (settingsUpdated)
					{
						SetSettings(_settings);
					}
				}
			}
		}
		#endregion

		#region GetMoveToFolderMailList (Interface)
		
		/// <summary>
		/// The management methods below share one pattern: look up the user, build operations with
		/// no redelegate user and the existing-item flag set, dispose them in finally, and log
		/// errors instead of throwing. Here an unknown user or a failure yields an empty list.
		/// </summary>
		[PluginMethodInvokeType(PluginInvokeTypeEnum.RetrieveQueue)]
		public MailItemPrimitiveList GetMoveToFolderMailList(Guid uniqueUserID)
		{
			IMoveToFolderOperations moveToFolderOperations = null;
			try 
			{
				IExchangeUser user = PluginHost.GetUser(uniqueUserID) as IExchangeUser;
				if (user != null)
				{
					moveToFolderOperations = MoveToFolderOperationsFactory.Create(user, _settings, null, true);
					return moveToFolderOperations.GetMailItemPrimitives();
				}
			}
			catch (Exception ex)
			{
				PluginHost.PublishToErrorLog(this, ex);
			}
			finally
			{
				if (moveToFolderOperations != null)
				{
					moveToFolderOperations.Dispose();
					moveToFolderOperations = null;
				}
			}
			return new MailItemPrimitiveList(0);
		}
		#endregion
		
		#region GetMailContent (Interface)
		
		/// <summary>
		/// Returns null for an unknown user or after a logged error.
		/// </summary>
		[PluginMethodInvokeType(PluginInvokeTypeEnum.RetrieveQueue)]
		public MailItemPrimitiveContent GetMailContent(string identity, Guid uniqueUserID)
		{
			IMoveToFolderOperations moveToFolderOperations = null;
			try 
			{
				IExchangeUser user = PluginHost.GetUser(uniqueUserID) as IExchangeUser;
				if (user != null)
				{
					moveToFolderOperations = MoveToFolderOperationsFactory.Create(user, _settings, null, true);
					return moveToFolderOperations.GetMailContent(identity);
				}
			}
			catch (Exception ex)
			{
				PluginHost.PublishToErrorLog(this, ex);
			}
			finally
			{
				if (moveToFolderOperations != null)
				{
					moveToFolderOperations.Dispose();
					moveToFolderOperations = null;
				}
			}
			return null;
		}
		#endregion
		
		#region EmptyMoveToFolder (Interface) 

		/// <summary>
		/// Does nothing for an unknown user; failures are only written to the error log.
		/// </summary>
		[PluginMethodInvokeType(PluginInvokeTypeEnum.RetrieveQueue)]
		public void EmptyMoveToFolder(Guid uniqueUserID)
		{
			IMoveToFolderOperations moveToFolderOperations = null;
			try 
			{
				IExchangeUser user = PluginHost.GetUser(uniqueUserID) as IExchangeUser;
				if (user != null)
				{
					moveToFolderOperations = MoveToFolderOperationsFactory.Create(user, _settings, null, true);
					moveToFolderOperations.EmptyMoveToFolder();
				}
			}
			catch (Exception ex)
			{
				PluginHost.PublishToErrorLog(this, ex);
			}
			finally
			{
				if (moveToFolderOperations != null)
				{
					moveToFolderOperations.Dispose();
					moveToFolderOperations = null;
				}
			}
		}
		#endregion
		
		#region DeleteEmails (Interface) 

		/// <summary>
		/// The identifiers go to the operations as given; errors are only logged.
		/// </summary>
		[PluginMethodInvokeType(PluginInvokeTypeEnum.RetrieveQueue)]
		public void DeleteEmails(string[] identifiers, Guid uniqueUserID)
		{
			IMoveToFolderOperations moveToFolderOperations = null;
			try 
			{
				IExchangeUser user = PluginHost.GetUser(uniqueUserID) as IExchangeUser;
				if (user != null)
				{
					moveToFolderOperations = MoveToFolderOperationsFactory.Create(user, _settings, null, true);
					moveToFolderOperations.DeleteEmails(identifiers);
				}
			}
			catch (Exception ex)
			{
				PluginHost.PublishToErrorLog(this, ex);
			}
			finally
			{
				if (moveToFolderOperations != null)
				{
					moveToFolderOperations.Dispose();
					moveToFolderOperations = null;
				}
			}
		}
		#endregion
		
		#region UnlockEmails (Interface) 

		/// <summary>
		/// Each selected mail is moved back to the folder returned by GetMailsForUnblock, marked
		/// unread, and passed to the toolbar unblock. The outcome for each mail goes to the
		/// activity log.
		/// </summary>
		[PluginMethodInvokeType(PluginInvokeTypeEnum.RetrieveQueue)]
		public void UnlockEmails(string[] identifiers, Guid uniqueUserID)
		{
			IMoveToFolderOperations moveToFolderOperations = null;
			IMailboxFolder fromFolder = null;
			AutoDisposableList<IMailboxMail> mails = null;
			try 
			{
				IExchangeUser user = PluginHost.GetUser(uniqueUserID) as IExchangeUser;
				if (user != null)
				{
					moveToFolderOperations = MoveToFolderOperationsFactory.Create(user, _settings, null, true);
					// fromFolder comes back through the out parameter and is disposed in the outer
					// finally together with the mail list.
					mails = moveToFolderOperations.GetMailsForUnblock(identifiers, out fromFolder);
					if (mails != null && mails.Count > 0)
					{
						for (int i = 0, n = mails.Count; i != n; i++)
						{
							IMailboxMail mail = mails[i];
							ExchMail activateMail = null;
							try 
							{
								mail.MoveToFolder(fromFolder, true);
								mail.IsRead = false;
								// On success an UNBLOCKEMAIL event is fired carrying the user, the
								// mail returned in activateMail, and false.
								if (ExchangeEngine.Current.MailProcessor.ToolbarUnblockEmail(user, mail, out activateMail))
								{
									SolutionEventPool.Current.FireEvent("UNBLOCKEMAIL", new ObjectEventArgs(new object[] {user, activateMail, false}));
									PluginHost.PublishToActivityLog(this, "User=" + user.Username + " ; unblocked the message \"" + mail.Subject + "\" from the Administration Module");
								}
								else
								{
									PluginHost.PublishToActivityLog(this, "User=" + user.Username + " ; failed to unblock the message \"" + mail.Subject + "\"");
								}
							}
							finally
							{
								// activateMail is disposed for each mail even when the move or
								// unblock throws. Such an exception leaves the loop, so the
								// remaining mails are skipped.
								if (activateMail != null)
								{
									activateMail.Dispose();
									activateMail = null;
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				PluginHost.PublishToErrorLog(this, ex);
			}
			finally
			{
				// Released in this order: mail list, source folder, then operations.
				if (mails != null)
				{
					mails.Dispose();
					mails = null;
				}
				if (fromFolder != null)
				{
					fromFolder.Dispose();
					fromFolder = null;
				}
				if (moveToFolderOperations != null)
				{
					moveToFolderOperations.Dispose();
					moveToFolderOperations = null;
				}
			}
		}
		#endregion
		
		#region IQuarantineManagerPolicyAction Members
		
		/// <summary>
		/// This instance serves as its own quarantine manager.
		/// </summary>
		public IQuarantineManagerInteraction GetQuarantineManager()
		{
			return this;
		}
		
		public QuarantinedEmailContent GetQuarantinedEmailContent(string mailID, Guid uniqueUserID, MailDirectionEnum mailDirection)
		{
			// GetMailContent returns null on an unknown user or error; null is then returned here
			// as well.
			MailItemPrimitiveContent content = GetMailContent(mailID, uniqueUserID);
			if (content == null)
			{
				return null;
			}
			return new QuarantinedEmailContent(mailID, content.HtmlBody, content.PlainBody, content.Header);
		}
	
		/// <summary>
		/// Maps each primitive to a QuarantinedEmailInfo, turning HasAttachments into TriState.True
		/// or TriState.False. An unknown user or a failure gives an empty list.
		/// </summary>
		public QuarantinedEmailInfoList GetQuarantinedEmailList(Guid uniqueUserID, MailDirectionEnum mailDirection)
		{
			MailItemPrimitiveList mailList = GetMoveToFolderMailList(uniqueUserID);
			QuarantinedEmailInfoList quarantinedMailList = new QuarantinedEmailInfoList(mailList.Count);
			foreach (MailItemPrimitive primitive in mailList)
			{
				quarantinedMailList.Add(new QuarantinedEmailInfo(primitive.Identifier, primitive.Subject, primitive.From, primitive.Received, primitive.HasAttachments? TriState.True : TriState.False));
			}
			return quarantinedMailList;
		}
		
		/// <summary>
		/// Null mailIDs do nothing; otherwise the sequence is copied into an array for
		/// DeleteEmails, which logs rather than throws.
		/// </summary>
		public void DeleteQuarantinedEmails(IEnumerable<string> mailIDs, Guid uniqueUserID, MailDirectionEnum mailDirection)
		{
			if (mailIDs != null)
			{
				List<string> mailList = new List<string>(mailIDs);
				DeleteEmails(mailList.ToArray(), uniqueUserID);
			}
		}
		
		/// <summary>
		/// Null mailIDs do nothing; otherwise the IDs are handed to UnlockEmails as an array.
		/// </summary>
		public void UnlockQuarantinedEmails(IEnumerable<string> mailIDs, Guid uniqueUserID, MailDirectionEnum mailDirection)
		{
			if (mailIDs != null)
			{
				List<string> mailList = new List<string>(mailIDs);
				UnlockEmails(mailList.ToArray(), uniqueUserID);
			}
		}
		
		/// <summary>
		/// Goes through EmptyMoveToFolder, so errors are logged, not thrown.
		/// </summary>
		public void EmptyQuarantine(Guid uniqueUserID, MailDirectionEnum mailDirection)
		{
			EmptyMoveToFolder(uniqueUserID);
		}

		/// <summary>
		/// Returns the raw bytes of one mail from the folder, or null when the user or mail is not
		/// found or an error is logged. The bytes are read before the finally block disposes the
		/// mail and the operations.
		/// </summary>
		public byte[] GetQuarantinedEmailData(string mailID, Guid uniqueUserID, MailDirectionEnum mailDirection)
		{
			IMoveToFolderOperations moveToFolderOperations = null;
			IPluginMail mail = null;
			try 
			{
				IExchangeUser user = PluginHost.GetUser(uniqueUserID) as IExchangeUser;
				if (user != null)
				{
					moveToFolderOperations = MoveToFolderOperationsFactory.Create(user, _settings, null, true);
					mail = moveToFolderOperations.GetMail(mailID);
					if (mail != null)
					{
						return mail.GetMailBytes();
					}
				}
			}
			catch (Exception ex)
			{
				PluginHost.PublishToErrorLog(this, ex);
			}
			finally
			{
				if (mail != null)
				{
					mail.Dispose();
					mail = null;
				}
				if (moveToFolderOperations != null)
				{
					moveToFolderOperations.Dispose();
					moveToFolderOperations = null;
				}
			}
			return null;
		}
		#endregion
	}
}
