/*
 * Accepts a message outright when its sender has an established record, and updates that record
 * after filtering and on user block or unblock commands. FilterMessage reads the sender's message
 * count and profile creation time through IDataManager.Current. It returns RESPONSE_ACCEPT_STOP
 * only when both the count threshold and the standby period are exceeded. PostFilterMessage then
 * removes the sender when the earlier result was a client-override accept, and appends the sender
 * otherwise. ProcessClientMessages makes the same remove and append calls for "block" and
 * "unblock", and both filter passes return early when the group's configuration disables the
 * filter for the owner.
 */
using System;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.Web;
using System.Web.Caching;
using PellaLor.Enterprise;
using static PellaLor.Enterprise.Configuration;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.MailServer;
using PellaLor.Enterprise.Web.Text;


namespace PellaLor.Enterprise.Filters
{
	public class TrustedSenderFilter : SPAMfilter, IDisposable
	{
		// Resource descriptions
		internal const string TEXT_SECTION = "TrustedSenderFilter";

		internal const int DEFAULT_FILTER_ORDER = 2;

		/// <summary>
		/// Each array index is also the resource id passed to TextResourceBase.GetText alongside
		/// its default text, so reordering entries would pair ids with the wrong text; the admin
		/// control reads the same array by index.
		/// </summary>
		internal static readonly string[] TEXT = { 
													"Disabled",				// 0
													"EnabledToolbarUsers",	// 1
													"EnabledAll",			// 2
													"SETTING_NO_EMAILS_BEFORE_TRUST_ERROR", // 3
													"SETTING_STANDBY_HOURS_ERROR",			// 4
													"SETTING_STANDBY_MINUTES_ERROR",		// 5
													"FILTER_SETTINGS_HEADER",				// 6
													"FILTER_SETTINGS_HEADER_TXT",			// 7
													"SETTING_FILTER_ENABLE_STATUS_HEADER",	// 8
													"SETTING_FILTER_ENABLE_STATUS_TXT",		// 9
													"SETTING_NO_EMAILS_BEFORE_TRUST_HEADER",// 10
													"SETTING_NO_EMAILS_BEFORE_TRUST_TXT",	// 11
													"SETTING_STANDBY_HEADER",				// 12
													"SETTING_STANDBY_TXT",					// 13
													"SETTING_STANDBY_HOURS",				// 14
													"SETTING_STANDBY_MINUTES",				// 15
													"FILTER_DESCRIPTION",					// 16
													"FILTER_NAME"							// 17
												};

		#region Private member variables

		private bool _disposed = false;
		/// <summary>
		/// Serializes LoadSettings on this instance, so the lookup and the create-if-missing step
		/// run as one unit.
		/// </summary>
		private readonly object	SyncObject = new object();

		/// <summary>
		/// Returned by ModuleGUID and placed in published exceptions and statistics records.
		/// </summary>
		internal static Guid _moduleGuid = new Guid("B5913849-9333-4b35-8BC0-52D04CE19DD1");

		#endregion

		public TrustedSenderFilter() 
			: base()
		{
			LoadSettings();
			FilterHide = true;
		}

		~TrustedSenderFilter()
		{
			Dispose(false);
		}

		#region Methods

		/// <summary>
		/// LoadSettings
		/// </summary>
		/// <param name="userGroupID">The user group whose settings should be loaded.</param>
		protected override void LoadSettings(int userGroupID) 
		{
			TrustedSenderFilterConfiguration ngc;

			lock(SyncObject)
			{
				// A null result means the group has no stored configuration, so a new one is built
				// and registered instead of reloaded.
				ngc = TrustedSenderFilterConfiguration.GetFilterConfiguration(userGroupID);

				if(ngc==null)
				{
					// Settings not found -- let's create them
					ngc = new TrustedSenderFilterConfiguration(userGroupID);
					FilterConfiguration.SetFilterConfiguration(ngc);
				}
				else
				{
					ngc.LoadSettings();
				}
			}
		}

		/// <summary>
		/// Compares text with each entry's default-language form in index order, then returns the
		/// first match re-read in toLangID; text matching no entry comes back unchanged.
		/// </summary>
		public override string Translate(string text, int toLangID)
		{
			int i = 0;
			int n = TEXT.Length;
			while (i != n)
			{
				if (TextResourceBase.GetText(TextResourceBase.DEFAULT_LANGUAGE, TEXT_SECTION, i, TEXT[i]) == text)
				{
					return TextResourceBase.GetText(toLangID, TEXT_SECTION, i, TEXT[i]);
				}
				++i;
			}
			return text;
		}

		#endregion

		#region Properties

		public override string ModuleDescription
		{
			get
			{
				return TextResourceBase.GetText(TextResourceBase.DEFAULT_LANGUAGE, TEXT_SECTION, 16, TEXT[16]);
			}
		}

		public override string ModuleFullName
		{
			get
			{
				return TextResourceBase.GetText(TextResourceBase.DEFAULT_LANGUAGE, TEXT_SECTION, 17, TEXT[17]);
			}
		}

		public override string ModuleShortName
		{
			get
			{
				return "sftrustf";
			}
		}

		public override Guid ModuleGUID
		{
			get
			{
				return _moduleGuid;
			}
		}

		public override string FilterAdmin
		{
			get
			{
				return "PellaLor.Enterprise.Filters.TrustedSenderFilterAdmin,SymeRia";
			}
		}

		public override string FilterUserAdmin
		{
			get
			{
				return "PellaLor.Enterprise.Filters.TrustedSenderFilterUserAdmin,SymeRia";
			}
		}

		public override int DefaultFilterOrder
		{
			get
			{
				return DEFAULT_FILTER_ORDER;
			}
		}

		public override bool CacheResult
		{
			get{ return false; }
		}

		#endregion

		#region Filter methods

		public override void FilterMessage(	ref IMailMessage pMessage, 
											ref StringDictionary pFilterProperties,
											ref IFilterConfiguration filterConfig,
											ref IFilterResult filterResult) 
		{
			// Set before any early return, so a null message, a disabled filter or a caught
			// exception all leave the result at RESPONSE_NONE.
			filterResult.Result = FILTER_RESPONSE.RESPONSE_NONE;

			TrustedSenderFilterConfiguration ng = (TrustedSenderFilterConfiguration) filterConfig;

			if (pMessage == null)
			{
				ExceptionManager.Publish(new FilterException(ModuleGUID, "Message is null"));
				return;
			}

			if (ng.FilterEnableStatus == TrustedSenderFilterConfiguration.FILTER_ENABLE_STATUS.DISABLED)
			{
				return;
			}

			// In toolbar-users mode, messages whose owner lacks the toolbar get no decision.
			if (ng.FilterEnableStatus == TrustedSenderFilterConfiguration.FILTER_ENABLE_STATUS.ENABLED_TOOLBAR_USERS && !pMessage.Owner.ToolbarEnabled)
			{
				return;
			}

			try 
			{
				string email = pMessage.SenderEmail;
				int emailCount = 0;
				DateTime profileCreation = DateTime.Now;

				if(email != null && email.Length > 0 && IDataManager.Current.Trusted_SenderFilter_GetEmailData(ref email, ref emailCount, ref profileCreation)) 
				{
					// The count must strictly exceed the threshold and the standby window must
					// have passed. With NoEmailsBeforeTrust 3 and StandbyMinutes 90, a profile
					// created at 10:00 with 4 messages is accepted only after 11:30, and 3
					// messages never suffice.
					if(emailCount > ng.NoEmailsBeforeTrust && profileCreation.AddMinutes(ng.StandbyMinutes) < DateTime.Now) 
					{
						filterResult.Result = FILTER_RESPONSE.RESPONSE_ACCEPT_STOP;
					}
				}
			}
			catch(Exception ex) 
			{
				// Lookup failures are logged at SQL level and swallowed, leaving the result at
				// RESPONSE_NONE.
				ExceptionManager.Publish(new FilterException(ModuleGUID, "Trusted sender failure", ex), EXCEPTION_LOG_LEVEL.SQL);
			}
		}

		/// <summary>
		/// Never changes the decision: PostResult ends as RESPONSE_NONE on every path, and Result
		/// only selects between removing and appending the sender.
		/// </summary>
		public override void PostFilterMessage( ref IMailMessage pMessage, 
												ref StringDictionary pFilterProperties,
												ref IFilterConfiguration filterConfig,
												ref IFilterResult filterResult) 
		{
			TrustedSenderFilterConfiguration ng = (TrustedSenderFilterConfiguration) filterConfig;
			
			if(pMessage == null)
			{
				ExceptionManager.Publish(new FilterException(ModuleGUID, "Message is null"));
				filterResult.PostResult = FILTER_RESPONSE.RESPONSE_NONE;
				return;
			}


			if(ng.FilterEnableStatus == TrustedSenderFilterConfiguration.FILTER_ENABLE_STATUS.DISABLED)
			{
				filterResult.PostResult = FILTER_RESPONSE.RESPONSE_NONE;
				return;
			}

			if(ng.FilterEnableStatus == TrustedSenderFilterConfiguration.FILTER_ENABLE_STATUS.ENABLED_TOOLBAR_USERS && !pMessage.Owner.ToolbarEnabled)
			{
				filterResult.PostResult = FILTER_RESPONSE.RESPONSE_NONE;
				return;
			}

			// A client-override accept removes the sender; any other result, including this
			// filter's own accept, appends the sender with the current time.
			if(filterResult.Result == FILTER_RESPONSE.RESPONSE_ACCEPT_CLIENT_OVERRIDE) 
			{
				filterResult.PostResult = FILTER_RESPONSE.RESPONSE_NONE;

				try
				{
					string email = pMessage.SenderEmail;

					if(email != null &&  email.Length > 0) 
					{
						IDataManager.Current.TrustedSenderFilter_RemoveEmailAddress(ref email);
					}
				}
				catch(Exception ex) 
				{
					ExceptionManager.Publish(new FilterException(ModuleGUID, "Trusted sender post failure", ex), EXCEPTION_LOG_LEVEL.SQL);
				}
			}
			else 
			{
				try 
				{
					string email = pMessage.SenderEmail;
					DateTime profileCreated = DateTime.Now;

					if(email != null && email.Length > 0) 
					{
						IDataManager.Current.TrustedSenderFilter_AppendEmailAddress(ref email, ref profileCreated);
					}
				}
				catch(Exception ex) 
				{
					ExceptionManager.Publish(new FilterException(ModuleGUID, "Trusted sender post failure", ex), EXCEPTION_LOG_LEVEL.SQL);
				}
			}

			filterResult.PostResult = FILTER_RESPONSE.RESPONSE_NONE;
		}

		public override void ProcessClientMessages( string message, 
													ref IMailMessage messageData, 
													ref StringDictionary filterProperties,
													out bool saveProperties)
		{
			saveProperties = false;

			// Only the sign is used later. "unblock" gives -100 and "block" gives +100, matched
			// ignoring case; any other command leaves 0 and does nothing.
			int unBlockValue = 0;

			if(message.ToLower() == "unblock") 
			{
				unBlockValue = -100;
			}

			if(message.ToLower() == "block") 
			{
				unBlockValue = +100;
			}

			if(unBlockValue != 0) 
			{
				bool succeeded = false;

				try 
				{
					string email = messageData.SenderEmail;

					if(email != null && email.Length > 0) 
					{
						// Block removes the sender and records blocked statistics, while unblock
						// appends the sender with the current time and records unblocked
						// statistics; both write an activity log entry.
						if(unBlockValue > 0)
						{
							IDataManager.Current.TrustedSenderFilter_RemoveEmailAddress(ref email);
							Statistics.UpdateUserBlocked(messageData.Owner.UniqueID, messageData.SenderEmail, ModuleGUID.ToString("D"), messageData.Owner.UserGroupID);
							ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adMessageUserBlocked, STATUS_TYPE.adInformation, "User " + messageData.Owner.Username + " blocked message: " + messageData.Subject);
						}
						else
						{
							DateTime profileCreated = DateTime.Now;

							IDataManager.Current.TrustedSenderFilter_AppendEmailAddress(ref email, ref profileCreated);
							Statistics.UpdateUserUnBlocked(messageData.Owner.UniqueID, messageData.SenderEmail, ModuleGUID.ToString("D"), messageData.Owner.UserGroupID);
							ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adMessageUserUnBlocked, STATUS_TYPE.adInformation, "User " + messageData.Owner.Username + " unblocked message: " + messageData.Subject);
						}
						// Reached only after the data call, statistics and log all finish; an
						// empty sender address also leaves it false, so that case is logged as a
						// failure.
						succeeded = true;
					}
				}
				catch(Exception ex)
				{
					ExceptionManager.Publish(new Exception("Community filter failure", ex), EXCEPTION_LOG_LEVEL.USAGE);
				}
				finally
				{
					// The empty catch keeps a logging error from escaping the finally block.
					try
					{
						if (!succeeded)
						{
							if (unBlockValue > 0)
							{
								ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adMessageUserBlocked, STATUS_TYPE.adError, "Failed to block message for user " + messageData.Owner.Username + ". Message subject: " + messageData.Subject);
							}
							else
							{
								ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adMessageUserUnBlocked, STATUS_TYPE.adError, "Failed to unblock message for user " + messageData.Owner.Username + ". Message subject: " + messageData.Subject);
							}
						}
					}
					catch 
					{
					}
				}
			}
		}

		/// <summary>
		/// Unlike LoadSettings, this creates nothing and can return null for a group without stored
		/// settings.
		/// </summary>
		public override IFilterConfiguration GetFilterConfiguration(int userGroupID)
		{
			return (TrustedSenderFilterConfiguration.GetFilterConfiguration(userGroupID));
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// The _disposed flag makes repeated calls do nothing, and SuppressFinalize stops the
		/// finalizer from running Dispose(false) later.
		/// </summary>
		public override void Dispose()
		{
			if (!_disposed) 
			{
				Dispose(true);
				base.Dispose();
				GC.SuppressFinalize(this);
			}
		}

		private void Dispose(bool disposing)
		{
			_disposed = true;
		}

		#endregion // region IDisposable Members
	}
}
