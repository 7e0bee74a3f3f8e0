/*
 * Keeps the extended SMTP filter's set of known recipient addresses in step with the user
 * directory and passes user deletions on to it. The constructor subscribes to the directory's
 * delete-users event and starts UpdateKnownEmailAddresses in the background. That method copies
 * every user's addresses under the directory's writer lock. It then releases that lock and pushes
 * the copy to the data manager under this manager's reader lock, retrying every 500 ms until it
 * succeeds. DisposeReference undoes the subscription and disposes the data manager and the lock.
 */
using System;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Reflection;
using PellaLor.Common.Threading;
using PellaLor.Common.Net.DNS;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering;
using PellaLor.Enterprise.Platform.IIS.SMTP.IPC;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.MailGateway.Data;
using PellaLor.MailGateway.Processing;
using PellaLor.MailGateway.Processing.Transaction;
using PellaLor.MailGateway.Algorithms.ExtendedSMTPFiltering.Data;
using PellaLor.MailGateway.UserDirectory;

namespace PellaLor.MailGateway.Algorithms.ExtendedSMTPFiltering
{
	/// <summary>
	/// Summary description for MailGatewayHoneypotManager.
	/// </summary>
	internal sealed class MailGatewayHoneypotManager
		: ExtendedSMTPFilteringHoneypotManager
		<
			IMailGatewayUserDirectory<IMailGatewayUser>,
			IMailGatewayUser,
			global::PellaLor.Common.Core.Mail.ICoreMail,
			MailGatewayReportEmailData,
			MailGatewayHoneypotDataManager,
			IMailGatewayHoneypotDataProvider
		>
	{
		#region Constructor

		internal MailGatewayHoneypotManager(MailGatewayMailProcessor mailProcessor)
			: base
			(
				new NullReaderWriterLock(),
				MailGatewayHoneypotDataManager.Current,
				mailProcessor
			)
		{
			// The same event name and handler are unsubscribed in DisposeReference. The refresh is
			// fire-and-forget, so the constructor returns before the address list has been filled.
			SolutionEventPool.Current.Subscribe("USERDIRECTORYDELETEUSERS", UserdirectoryDeleteUserFired);

			// Update the KnownEmailAddresses on a fired thread
			AsynchroniousInvoke.FireAndForget(UpdateKnownEmailAddresses);
		}

		#endregion Constructor

		#region Public methods

		internal bool ShouldGreyList(string originalRecipientEmailAddress, MailFilterSenderData senderData)
		{
			// Returns false when there is no data manager or no sender data; otherwise the data
			// manager's greylisting answer is returned as it stands.
			if (_eSMTPServiceDataManager != null && senderData != null)
				return _eSMTPServiceDataManager.ShouldGreylist(originalRecipientEmailAddress, senderData, 5);
			else
				return false;
		}

		#endregion Public methods

		#region Event handling

		private void BeforeUsergroupDelete(object sender, EventArgs e)
		{
		}

		private void UserdirectoryDeleteUserFired(object sender, EventArgs e)
		{
			try
			{
				ObjectEventArgs objectEvenArgs = e as ObjectEventArgs;
				if (objectEvenArgs != null)
				{
					Guid[] uniqueUserIDs = null;

					// The event payload may be a Guid array or a single Guid, which is wrapped in
					// a one-element array. Null and any other type are ignored.
					if (objectEvenArgs.Result is Guid[])
					{
						uniqueUserIDs = (Guid[])objectEvenArgs.Result;
					}
					else if (objectEvenArgs.Result is Guid)
					{
						uniqueUserIDs = new Guid[] { (Guid)objectEvenArgs.Result };
					}

					if (uniqueUserIDs != null)
						UsersDeleteCallback(uniqueUserIDs);
				}
			}
			catch (Exception ex)
			{
				// Write log info
				if (ExceptionLog.Enabled)
					ExceptionLog.Publish(ex, ExceptionLevelEnum.Warning);
			}
		}

		/// <summary>
		/// The handler's try/catch also covers this call, so failures in DeprecateUsers are logged
		/// as warnings and not rethrown.
		/// </summary>
		private void UsersDeleteCallback(Guid[] uniqueUserIDs)
		{
			//Configure eSMTP service
			DeprecateUsers(uniqueUserIDs);
		}

		public override void UpdateKnownEmailAddresses()
		{
			bool acquired = false;
			bool writerAcquired = false;
			// The loop ends only through a break: after the data manager has been updated, when no
			// directory resolves, or after a logged exception. If the writer lock is not taken
			// within 100 ms, or the reader lock within 500 ms, the method sleeps 500 ms and starts
			// again, rebuilding the list from scratch.
			while (true)
			{
				IReaderWriterLock userDirectorySyncObject = null;
				IMailGatewayUserDirectory<IMailGatewayUser> mailGatewayUserDirectory = null;
				try
				{
					// Create a list of all known email adresses
					mailGatewayUserDirectory =
						ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>>(true).Current;
					if (mailGatewayUserDirectory != null)
					{
						userDirectorySyncObject = mailGatewayUserDirectory.SyncObject;
						writerAcquired = userDirectorySyncObject.TryAcquireWriterLock(100);
						if (writerAcquired)
						{
							var pluginUsers = mailGatewayUserDirectory.AllUsers;
							// Capacity is one slot per user, and secondary addresses grow the
							// list. For example, a user with one primary and two secondary
							// addresses adds three pairs, all carrying that user's UniqueID.
							var knownEmailAddresses = new System.Collections.Generic.List<Pair<Guid, string>>(pluginUsers.Count);
							for (int i = 0, count = pluginUsers.Count; i != count; i++)
							{
								var pluginUser = pluginUsers[i];
								knownEmailAddresses.Add(new Pair<Guid, string>(pluginUser.UniqueID, pluginUser.PrimarySMTPAddress));
								foreach (string secondarySMTPAddress in pluginUser.SecondarySMTPAddresses)
									knownEmailAddresses.Add(new Pair<Guid, string>(pluginUser.UniqueID, secondarySMTPAddress));
							}
							// The directory lock is released before SyncObject is requested, so
							// the two locks are never held together.
							userDirectorySyncObject.ReleaseWriterLock();
							writerAcquired = false;
							// IMPORTANT: Now set userDirectorySyncObject to null so that we dont need to release it again further down below!
							userDirectorySyncObject = null;

							acquired = SyncObject.TryAcquireReaderLock(500);
							if (acquired)
							{
								//Update email addresses
								if (_eSMTPServiceDataManager != null)
									_eSMTPServiceDataManager.UpdateKnownEmailAddresses(knownEmailAddresses);
								// Breaking out of the try still runs the finally block, which
								// releases the reader lock.
								break;
							}
						}
						System.Threading.Thread.Sleep(500);
					}
					else
					{
						break;
					}
				}
				catch (System.Exception ex)
				{
					// Write log info
					if (ExceptionLog.Enabled)
						ExceptionLog.Publish(ex, ExceptionLevelEnum.Warning);
					break;
				}
				finally
				{
					// This release only runs when an exception occurred between taking the writer
					// lock and the normal release, because the success path sets the reference to
					// null.
					if (userDirectorySyncObject != null)
					{
						if (writerAcquired)
							userDirectorySyncObject.ReleaseWriterLock();
						userDirectorySyncObject = null;
					}

					mailGatewayUserDirectory = null;
					if (acquired)
						SyncObject.ReleaseReaderLock();
				}
			}
		}

		/// <summary>
		/// Does work only when disposing is true. The event handler is removed first, then the data
		/// manager and the lock are disposed and their references are set to null.
		/// </summary>
		protected override void DisposeReference(bool disposing)
		{
			if (disposing)
			{
				SolutionEventPool.Current.Unsubscribe("USERDIRECTORYDELETEUSERS", UserdirectoryDeleteUserFired);

				if (_eSMTPServiceDataManager != null)
				{
					_eSMTPServiceDataManager.Dispose();
					_eSMTPServiceDataManager = null;
				}
				if (SyncObject != null)
				{
					SyncObject.Dispose();
					SyncObject = null;
				}
				_mailProcessor = null;
			}
		}

		#endregion Event handling
	}
}
