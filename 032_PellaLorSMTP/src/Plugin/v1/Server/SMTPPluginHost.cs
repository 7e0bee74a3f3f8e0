using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client;
using PellaLor.Common.Plugin.v1.Client.MailSink;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Threading;
using PellaLor.SMTP.Datatypes;
using PellaLor.SMTP.Net.Distributed.Messaging;
using PellaLor.SMTP.UserDirectory;

namespace PellaLor.SMTP.Plugin.v1.Server
{
	/// <summary>
	/// Provides the SMTP server environment for plugins.
	/// </summary>
	public sealed class SMTPPluginHost : PluginHost, ISMTPPluginHost, IDistributedObject
	{
		#region Fields

		/// <summary>
		/// The plugin service manager.
		/// </summary>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 3.2.0 (May 24, 2005)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		private IPluginServiceManager _pluginServiceManager;
		/// <summary>
		/// The plugin mail sink manager.
		/// </summary>
		private IPluginMailSinkManager _pluginSinkManager;
		/// <summary>
		/// One reader/writer lock objects controlling the creation of the plugin service, plugin mail sink etc. managers.
		/// </summary>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 4.3.0 (June 22, 2006)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		private IReaderWriterLock SyncObject;
		/// <summary>
		/// The plugin method invocation lock ID.
		/// </summary>
		private int _pluginMethodInvocationLockID;
		/// <summary>
		/// The plugin method invocation lock map.
		/// </summary>
		private Dictionary<int, object> _pluginMethodInvocationLockMap;


		/// <summary>
		/// Initializes a new instance of the <see cref="SMTPPluginHost"/> class.
		/// </summary>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 2.2.0 (July 27, 2004)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		public SMTPPluginHost()
		{
			// SyncObject is taken as writer for lazy manager creation and as reader while
			// dispatching PluginMethodInvocation. Dispose disposes it and sets it to null.
			SyncObject = new ReaderWriterLock();
			_pluginMethodInvocationLockMap = new Dictionary<int, object>();
		}

		#endregion

		/// <summary>
		/// Releases all unmanaged resources before the instance is reclaimed by garbage collection.
		/// </summary>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 4.6.0 (October 25, 2006)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		~SMTPPluginHost()
		{
			// Dispose(bool) does the same work whatever the flag, so this releases any managers
			// and the lock still set.
			Dispose(false);
		}

		#region Properties

		/// <summary>
		/// Gets a value indicating whether the host have a valid license.
		/// </summary>
		/// <value>
		/// <c>true</c> if the host have a valid license; otherwise, <c>false</c>.
		/// </value>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 2.3.0 (March 29, 2005)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		public override bool HasValidLicense
		{
			get
			{
				// License state is read from the engine on every call; the host stores none.
				return Engine.Current.HasValidLicense;
			}
		}

		/// <summary>
		/// Gets the current plugin search paths.
		/// </summary>
		/// <returns>The plugin search paths.</returns>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 2.3.0 (March 31, 2005)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		public override string[] PluginPath
		{
			get
			{
				// The paths are read from configuration on every call and not cached here.
				return Common.Configuration.PluginPaths;
			}
		}

		#endregion

		/// <summary>
		/// Called when a product key is validated.
		/// </summary>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 2.3.0 (March 31, 2005)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		public override bool ValidateProductKey(string productKey, int languageID, out string processResult)
		{
			processResult = null;
			return false;
		}

		#region Methods

		/// <summary>
		/// Gets a user given an unique user ID.
		/// </summary>
		/// <param name="uniqueUserID">The unique user ID.</param>
		/// <returns>The plugin user instance or <c>null</c> if the user isn't found.</returns>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 2.3.0 (March 29, 2005)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		public override IPluginUser GetUser(Guid uniqueUserID)
		{
			// The host keeps no reference to the user directory; every lookup resolves the
			// provider and reads Current again.
			return ObjectContainer.ResolveSingleton<UserDirectoryProvider>().Current.GetUserFromUniqueID(uniqueUserID);
		}

		/// <summary>
		/// Gets the user given his/hers e-mail address.
		/// </summary>
		/// <param name="smtpAddress">The SMTP address as defined by RFC 821.</param>
		/// <returns>The plugin user instance or <c>null</c> if the user isn't found.</returns>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 2.3.0 (March 20, 2005)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		public override IPluginUser GetUser(string smtpAddress)
		{
			return ObjectContainer.ResolveSingleton<UserDirectoryProvider>().Current.GetUser(smtpAddress);
		}

		/// <summary>
		/// Gets all organization's users from the in-house user repository.
		/// </summary>
		/// <returns>The user list.</returns>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 2.4.0 (May 14, 2005)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		public override PluginUserList GetUserList()
		{
			// No group ID means the global group, which returns every user.
			return GetUserList(PluginUsergroupConstants.GLOBAL_USERGROUPID);
		}

		/// <summary>
		/// Gets a user list with users in the specified user group.
		/// </summary>
		/// <param name="usergroupID">The usergroup ID from which to extract all IPluginUser objects.</param>
		/// <returns>The plugin user list.</returns>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 4.5.0 (August 29, 2005)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		public override PluginUserList GetUserList(Guid usergroupID)
		{
			PluginUserList userList = null;

			// The global group ID returns the whole directory; any other ID filters AllUsers by
			// UsergroupID.
			if (usergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID)
			{
				// Callers receive the result of Clone(), not the directory's own AllUsers list.
				userList = ObjectContainer.ResolveSingleton<UserDirectoryProvider>().Current.AllUsers.Clone();
			}
			else
			{
				PluginUserList all = ObjectContainer.ResolveSingleton<UserDirectoryProvider>().Current.AllUsers;
				// Capacity is the full user count, an upper bound on matches: 200 users with 3 in
				// the group gives a list of capacity 200 holding 3 clones. An unknown group ID
				// yields an empty list, never null.
				int count = all.Count;
				userList = new PluginUserList(count);
				for (int i = 0; i != count; i++)
				{
					IPluginUser current = all[i];
					if (current.UsergroupID.Equals(usergroupID))
					{
						// Each matching user is added as its own clone rather than the directory's
						// entry.
						userList.Add(current.Clone());
					}
				}
			}

			return userList;
		}

		/// <summary>
		/// Gets the usergroups (policies).
		/// </summary>
		/// <returns>The usergroup list.</returns>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 3.2.0 (April 2, 2005)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		public override IPluginUsergroupList UsergroupList
		{
			get
			{
				// A new list is built on every read. Each usergroup is cast to IPluginUsergroup,
				// so a directory entry that doesn't implement it throws InvalidCastException.
				PluginUsergroupList retVal = new PluginUsergroupList();
				foreach (PellaLor.Common.UserDirectory.IUsergroup u in ObjectContainer.ResolveSingleton<PellaLor.Common.UserDirectory.IUsergroupDirectoryProvider>().Current.Usergroups)
				{
					retVal.AddInternal((IPluginUsergroup)u);
				}
				return retVal;
			}
		}

		/// <summary>
		/// Gets the plugin service manager.
		/// </summary>
		/// <value>The plugin service manager.</value>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 3.2.0 (May 24, 2005)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		public IPluginServiceManager PluginServiceManager
		{
			get
			{
				// Double-checked creation: the unlocked test avoids the writer lock once the
				// manager exists, and the second test inside the lock stops two threads that both
				// saw null from each creating a manager.
				if (_pluginServiceManager == null)
				{
					using (ReaderWriterLockManager cookie = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Writer))
					{
						if (_pluginServiceManager == null)
						{
							// The first argument is true only when IsServer is TriState.True;
							// every other TriState value passes false.
							_pluginServiceManager = new PluginServiceManager(
								(TriState.True == SMTPDistributedManager.Current.IsServer),
								PluginManager.Current
								);
						}
					}
				}
				return _pluginServiceManager;
			}
		}

		/// <summary>
		/// Gets the plugin mail sink manager.
		/// </summary>
		/// <value>The plugin mail sink manager.</value>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 3.1.3 (May 24, 2005)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		public IPluginMailSinkManager PluginMailSinkManager
		{
			get
			{
				// Same pattern as PluginServiceManager under the same lock, so creating either
				// manager blocks creation of the other.
				if (_pluginSinkManager == null)
				{
					using (ReaderWriterLockManager cookie = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Writer))
					{
						if (_pluginSinkManager == null)
						{
							_pluginSinkManager = new PluginMailSinkManager(PluginManager.Current);
						}
					}
				}
				return _pluginSinkManager;
			}
		}

		#endregion

		/// <summary>
		/// Called when a plugin module publishes activity information to the activity log.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="message">
		/// The message to be written to the activity log.
		/// </param>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 4.1.2 (June 15, 2005)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		public override void PublishToActivityLog<TSETTINGS>(IPlugin<TSETTINGS> sender, string message)
		{
			// Logging failures are swallowed so a plugin's log call never throws. A null sender
			// also ends here, and then nothing is written.
			try
			{
				if (ActivityLog.Enabled)
				{
					// Entries read "[module full name] :: message"; all three log methods pass the
					// same 0x809 argument to GetModuleFullName.
					ActivityLog.LogActivityEvent(ActivityTypeEnum.Plugin, ActivityStatusEnum.Information, "[" + sender.GetModuleFullName(0x809) + "] :: " + message);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Called when a plugin module publishes error information to the error log.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="message">
		/// The message to be written to the error log.
		/// </param>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 4.1.2 (June 15, 2005)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		public override void PublishToErrorLog<TSETTINGS>(IPlugin<TSETTINGS> sender, string message, bool includeExtendedCallstack)
		{
			try
			{
				if (ExceptionLog.Enabled)
				{
					// Plugin messages are always written at Warning level, whatever the plugin
					// meant.
					ExceptionLog.Publish("[" + sender.GetModuleFullName(0x809) + "] :: " + message, ExceptionLevelEnum.Warning, includeExtendedCallstack);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Called when a plugin module publishes error information to the error log.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="exception">
		/// The exception.
		/// </param>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 4.5.0 (August 31, 2005)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		public override void PublishToErrorLog<TSETTINGS>(IPlugin<TSETTINGS> sender, Exception exception, bool includeExtendedCallstack)
		{
			try
			{
				if (ExceptionLog.Enabled)
				{
					// The wrapper's message carries the module name prefix, and the plugin's
					// exception is kept as InnerException. A null exception throws before Publish
					// and is swallowed.
					ExceptionLog.Publish(new PluginException("[" + sender.GetModuleFullName(0x809) + "] :: " + exception.Message, exception), ExceptionLevelEnum.Warning, includeExtendedCallstack);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Called when a sender plugin wants to send an email.
		/// </summary>
		/// <param name="processType">
		/// The process type.
		/// </param>
		/// <param name="fromEmailAddress">
		/// From email address.
		/// </param>
		/// <param name="toEmailAddress">
		/// The email address to send the email to.
		/// </param>
		/// <param name="mailStream">
		/// The mail stream.
		/// </param>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <returns>
		/// <c>true</c> if the email was successfully queued for delivery, <c>false</c> otherwise.
		/// </returns>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 4.2.0 (June 29, 2005)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		public override bool SendMail<TSETTINGS>(PluginHostCallbackProcessingTypeEnum processType, string fromEmailAddress, string toEmailAddress, Stream mailStream, IPlugin<TSETTINGS> sender)
		{
			// A single address becomes a one-element array; a null address is passed on as a null
			// entry, not as an empty list.
			return SendMail(processType, fromEmailAddress, new string[]{ toEmailAddress }, mailStream, sender);
		}
		/// <summary>
		/// Called when a sender plugin wants to send an email.
		/// </summary>
		/// <param name="processType">
		/// The process type.
		/// </param>
		/// <param name="fromEmailAddress">
		/// From email address.
		/// </param>
		/// <param name="toEmailAddresses">
		/// The email addresses to send the email to.
		/// </param>
		/// <param name="mailStream">
		/// The mail stream.
		/// </param>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <returns>
		/// <c>true</c> if the email was successfully queued for delivery, <c>false</c> otherwise.
		/// </returns>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 4.2.0 (June 29, 2005)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		public override bool SendMail<TSETTINGS>(PluginHostCallbackProcessingTypeEnum processType, string fromEmailAddress, string[] toEmailAddresses, Stream mailStream, IPlugin<TSETTINGS> sender)
		{
			bool retVal = false;
			IPluginMail mail = null;
			try
			{
				// The PluginMail built from the stream is owned by this method and disposed in the
				// finally block whether or not it was queued. The overloads taking an IPluginMail
				// leave disposal to the caller.
				mail = new PluginMail(mailStream);
				retVal = ProcessMailInternal(processType, fromEmailAddress, toEmailAddresses, mail, sender);
			}
			catch (Exception err)
			{
				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(err);
				}
				retVal = false;
			}
			finally
			{
				if (mail != null)
				{
					mail.Dispose();
					mail = null;
				}
			}
			return retVal;
		}

		/// <summary>
		/// Called when a sender plugin wants to send an email.
		/// </summary>
		/// <param name="processType">
		/// The process type.
		/// </param>
		/// <param name="fromEmailAddress">
		/// From email address.
		/// </param>
		/// <param name="toEmailAddress">
		/// The email address to send the email to.
		/// </param>
		/// <param name="mail">
		/// The mail to send.
		/// </param>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <returns>
		/// <c>true</c> if the email was successfully queued for delivery, <c>false</c> otherwise.
		/// </returns>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 5.0.0 (August 11, 2006)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		public override bool SendMail<TSETTINGS>(PluginHostCallbackProcessingTypeEnum processType, string fromEmailAddress, string toEmailAddress, IPluginMail mail, IPlugin<TSETTINGS> sender)
		{
			// Same wrapping as the stream overload; the mail stays owned by the caller.
			return SendMail(processType, fromEmailAddress, new string[] { toEmailAddress }, mail, sender);
		}
		/// <summary>
		/// Called when a sender plugin wants to send an email.
		/// </summary>
		/// <param name="processType">
		/// The process type.
		/// </param>
		/// <param name="fromEmailAddress">
		/// From email address.
		/// </param>
		/// <param name="toEmailAddresses">
		/// The email addresses to send the email to.
		/// </param>
		/// <param name="mail">
		/// The mail to send.
		/// </param>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <returns>
		/// <c>true</c> if the email was successfully queued for delivery, <c>false</c> otherwise.
		/// </returns>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 5.0.0 (August 11, 2006)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		public override bool SendMail<TSETTINGS>(PluginHostCallbackProcessingTypeEnum processType, string fromEmailAddress, string[] toEmailAddresses, IPluginMail mail, IPlugin<TSETTINGS> sender)
		{
			// The caller keeps ownership of mail; nothing on this path disposes it.
			return ProcessMailInternal(processType, fromEmailAddress, toEmailAddresses, mail, sender);
		}

		/// <summary>
		/// Called when a policy action's post-processing sends a mail to one recipient.
		/// </summary>
		public override bool SendMail(PluginHostCallbackProcessingTypeEnum processType, string fromEmailAddress, string toEmailAddress, IPluginMail mail, IPolicyActionPostProcessingEmailManipulationHandler sender)
		{
			return SendMail(processType, fromEmailAddress, new string[] { toEmailAddress }, mail, sender);
		}

		/// <summary>
		/// Called when a policy action's post-processing sends a mail; the caller keeps ownership of mail.
		/// </summary>
		public override bool SendMail(PluginHostCallbackProcessingTypeEnum processType, string fromEmailAddress, string[] toEmailAddresses, IPluginMail mail, IPolicyActionPostProcessingEmailManipulationHandler sender)
		{
			return ProcessMailInternal(processType, fromEmailAddress, toEmailAddresses, mail, sender);
		}

		/// <summary>
		/// Called when a sender plugin wants to send an email.
		/// </summary>
		/// <param name="processType">
		/// The process type.
		/// </param>
		/// <param name="fromEmailAddress">
		/// From email address.
		/// </param>
		/// <param name="toEmailAddresses">
		/// The email addresses to send the email to.
		/// </param>
		/// <param name="mail">
		/// The mail that where received.
		/// </param>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <returns>
		/// <c>true</c> if the email was successfully queued for delivery, <c>false</c> otherwise.
		/// </returns>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 5.0.0 (August 11, 2006)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		private static bool ProcessMailInternal(PluginHostCallbackProcessingTypeEnum processType, string fromEmailAddress, string[] toEmailAddresses, IPluginMail mail, object sender)
		{
			bool retVal = false;
			try
			{
				// Outbound is tested first, so a type carrying both Outbound and Inbound takes
				// only the outbound path. With neither flag, nothing is queued and false is
				// returned.
				if ((processType & PluginHostCallbackProcessingTypeEnum.Outbound) == PluginHostCallbackProcessingTypeEnum.Outbound)
				{
					IOutboundTransactionData otd = null;
					try
					{
						// The recipients are copied into a new list; a null array throws here and
						// ends as a logged false.
						otd = new OutboundTransactionData(mail, fromEmailAddress, new List<string>(toEmailAddresses));
						// UseDnsForRouting replaces the whole RoutingSetting and drops any bits
						// the constructor set. It has to come before the two steps below, which
						// change single bits and would otherwise be overwritten.
						if ((processType & PluginHostCallbackProcessingTypeEnum.UseDnsForRouting) == PluginHostCallbackProcessingTypeEnum.UseDnsForRouting)
						{
							otd.RoutingSetting = RoutingSettingEnum.DnsAutoDiscovery;
						}
						if ((processType & PluginHostCallbackProcessingTypeEnum.DisableSpfVerification) == PluginHostCallbackProcessingTypeEnum.DisableSpfVerification)
						{
							// OR adds the ignore-SPF bit and leaves every other routing bit as it
							// is.
							if ((otd.RoutingSetting & RoutingSettingEnum.IgnoreSpfVerification) != RoutingSettingEnum.IgnoreSpfVerification)
							{
								otd.RoutingSetting = (RoutingSettingEnum)(otd.RoutingSetting | RoutingSettingEnum.IgnoreSpfVerification);
							}
						}
						if ((processType & PluginHostCallbackProcessingTypeEnum.ApplyHeaderModifications) == PluginHostCallbackProcessingTypeEnum.ApplyHeaderModifications)
						{
							if ((otd.RoutingSetting & RoutingSettingEnum.ApplyOutboundHeaderModifications) != RoutingSettingEnum.ApplyOutboundHeaderModifications)
							{
								// OR adds the header modification bit and leaves every other
								// routing bit as it is.
								otd.RoutingSetting = (RoutingSettingEnum)(otd.RoutingSetting | RoutingSettingEnum.ApplyOutboundHeaderModifications);
							}
						}
						// retVal turns true only after Enqueue returns, and from then on the queue
						// holds otd, so the finally block leaves it alone. If the constructor, a
						// flag step or Enqueue throws, otd is disposed there and the outer catch
						// returns false.
						Engine.Current.SMTPOutboundQueue.Enqueue(otd);
						retVal = true;
					}
					finally
					{
						if ((!retVal) && (otd != null))
						{
							otd.Dispose();
							otd = null;
						}
					}
				}
				else if ((processType & PluginHostCallbackProcessingTypeEnum.Inbound) == PluginHostCallbackProcessingTypeEnum.Inbound)
				{
					IInboundTransactionData itd = null;
					try
					{
						itd = new InboundTransactionData(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 0));
						// The transaction gets the same Eml object the caller's mail holds, and
						// the stream overload of SendMail disposes that mail as soon as this
						// returns. The reference is added before SetContent for the transaction's
						// share.
						mail.Eml.AddReference();
						itd.SetContent(mail.Eml);
						itd.ClientName = "127.0.0.1";
						itd.AddMailFrom(fromEmailAddress);
						foreach (string toEmailAddress in toEmailAddresses)
						{
							// Recipients are added in array order; duplicates and null entries are
							// passed on unfiltered.
							itd.AddReceipient(toEmailAddress);
						}
						// The queue's answer decides ownership: on true the queue keeps itd, on
						// false it is disposed below.
						retVal = Engine.Current.SMTPInboundQueue.OnTransactionComplete(itd);
					}
					finally
					{
						if ((!retVal) && (itd != null))
						{
							itd.Dispose();
							itd = null;
						}
					}
				}
			}
			catch (Exception err)
			{
				// Failures never reach the plugin; they are logged when the error log is enabled
				// and reported as false.
				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(err);
				}
				retVal = false;
			}
			return retVal;
		}

		/// <summary>
		/// Allows a plugin to validate a POP3 user name and password.
		/// </summary>
		/// <param name="login">
		/// The login (username).
		/// </param>
		/// <param name="password">
		/// The password.
		/// </param>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <returns>
		/// <c>true</c> if successful, <c>false</c> otherwise.
		/// </returns>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 4.5.0 (August 30, 2005)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		public override bool ValidateMailboxCredentials<TSETTINGS>(string login, string password, IPlugin<TSETTINGS> sender)
		{
			return false;
		}

		/// <summary>
		/// Dispatches a method invocation of a plugin module.
		/// </summary>
		/// <param name="moduleGUID">
		/// The plugin module GUID.
		/// </param>
		/// <param name="methodName">
		/// Name of the method.
		/// </param>
		/// <param name="parameters">
		/// The parameters.
		/// </param>
		/// <param name="returnValueExpected">
		/// The return value expected.
		/// </param>
		/// <returns>
		/// The result of the invocation, or <c>null</c> if no loaded plugin module has the specified GUID.
		/// </returns>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 4.7.0 (January 26, 2007)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		public override object PluginMethodInvocation(Guid moduleGUID, string methodName, object[] parameters, bool returnValueExpected)
		{
			// Both manager getters take the writer lock the first time they run, so the target
			// list is collected before the reader lock below is taken. Services are added ahead of
			// sinks, so when a service and a sink share a GUID the service is the one called.
			ArrayList invocationTargets = new ArrayList();
			invocationTargets.AddRange(PluginServiceManager.PluginServices);
			invocationTargets.AddRange(PluginMailSinkManager.SinkInstances);

			using (ReaderWriterLockManager cookie = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Reader))
			{
				foreach (IPluginModule plugin in invocationTargets)
				{
					// Null entries are skipped and the first module with a matching ModuleGUID is
					// called. A null result is ambiguous: it comes both from an unmatched GUID and
					// from a matched method that returned null.
					if (plugin != null)
					{
						if (plugin.ModuleGUID == moduleGUID)
						{
							// The target runs while this method still holds the reader lock, which
							// is released when the using block exits on return.
							return plugin is IPluginService ? ((IPluginService)plugin).PluginMethodInvocation(methodName, parameters, returnValueExpected) : ((IPluginMailSink)plugin).PluginMethodInvocation(methodName, parameters, returnValueExpected);
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="PluginHost"/> and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">
		/// <b>true</b> to release both managed and unmanaged resources; <b>false</b> to release only unmanaged resources.
		/// </param>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 4.6.0 (October 25, 2006)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		protected override void Dispose(bool disposing)
		{
			// The disposing flag is not consulted, so a finalizer run releases the managers and
			// the lock just as an explicit Dispose does. The managers go before the lock, and each
			// field is nulled, so a second call does nothing.
			if (_pluginServiceManager != null)
			{
				_pluginServiceManager.Dispose();
				_pluginServiceManager = null;
			}
			if (_pluginSinkManager != null)
			{
				_pluginSinkManager.Dispose();
				_pluginSinkManager = null;
			}
			if (SyncObject != null)
			{
				SyncObject.Dispose();
				SyncObject = null;
			}
		}

		#region PluginHostException

		/// <summary>
		/// Used only to wrap an exception published by a plugin, with the module name prefixed to
		/// its message.
		/// </summary>
		private sealed class PluginException : Exception
		{
			/// <summary>
			/// Constructs and initializes a new instance of <see cref="PluginException"/>.
			/// </summary>
			public PluginException()
			{
			}

			/// <summary>
			/// Constructs and initializes a new instance of <see cref="PluginException"/> with the specified message.
			/// </summary>
			/// <param name="message">
			/// The error message displayed to indicate the cause of the exception.
			/// </param>
			public PluginException(string message) : base(message)
			{
			}

			/// <summary>
			/// Initializes a new instance of <see cref="PluginException"/> with the specified message and inner exception.
			/// </summary>
			/// <param name="message">
			/// The error message displayed to indicate the cause of the exception.
			/// </param>
			/// <param name="innerException">
			/// The exception that is caught by the new exception.
			/// </param>
			public PluginException(string message, System.Exception innerException) : base(message, innerException)
			{
			}
		}

		#endregion

		/// <summary>
		/// Represents the result of a plugin method invocation.
		/// </summary>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 4.7.0 (January 25, 2007)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		[Serializable]
		public sealed class PluginMethodInvocationResult : Common.Data.Settings, Common.Plugin.v1.IAutomateSerialization
		{
			/// <summary>
			/// A const of type object can only be null in C#.
			/// </summary>
			private const object DEFAULT_RETURN_VALUE = null;

			#region Fields

			/// <summary>
			/// The return value.
			/// </summary>
			/// <remarks>
			/// <para>
			/// <b>Revision Information:</b><br/>
			/// <b>Since:</b> 4.7.0 (January 26, 2007)<br/>
			/// <b>Revision:</b> 1
			/// </para>
			/// </remarks>
			public object ReturnValue;
			/// <summary>
			/// The lock ID.
			/// </summary>
			/// <remarks>
			/// <para>
			/// <b>Revision Information:</b><br/>
			/// <b>Since:</b> 4.7.0 (January 26, 2007)<br/>
			/// <b>Revision:</b> 1
			/// </para>
			/// </remarks>
			public int LockID;
			#endregion

			#region Constructors

			/// <summary>
			/// Initializes a new instance of the <see cref="PluginMethodInvocationResult"/> class.
			/// </summary>
			/// <remarks>
			/// <para>
			/// <b>Revision Information:</b><br/>
			/// <b>Since:</b> 4.7.0 (January 26, 2007)<br/>
			/// <b>Revision:</b> 1
			/// </para>
			/// </remarks>
			public PluginMethodInvocationResult()
			{
				// int.MinValue is the same value as PluginMethodInvocationInformation.NO_LOCK_ID,
				// so a new result carries no lock ID until one is assigned.
				LockID = int.MinValue;
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="PluginMethodInvocationResult"/> class for deserializing.
			/// </summary>
			/// <param name="info">
			/// The serialization information.
			/// </param>
			/// <param name="context">
			/// The serialization context.
			/// </param>
			/// <remarks>
			/// <para>
			/// <b>Revision Information:</b><br/>
			/// <b>Since:</b> 4.7.0 (January 25, 2007)<br/>
			/// <b>Revision:</b> 1
			/// </para>
			/// </remarks>
			public PluginMethodInvocationResult(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
			{
				// Runs after the base deserialization constructor, so LockID starts at
				// int.MinValue here as well.
				LockID = int.MinValue;
			}
			#endregion
		}

		#region PluginMethodInvocationInformation

		/// <summary>
		/// Represents a plugin method invocation information.
		/// </summary>
		/// <remarks>
		/// <para>
		/// <b>Revision Information:</b><br/>
		/// <b>Since:</b> 4.7.0 (January 25, 2007)<br/>
		/// <b>Revision:</b> 1
		/// </para>
		/// </remarks>
		[Serializable]
		public sealed class PluginMethodInvocationInformation : PellaLor.Common.IO.Serialization.FastSerializableObject
		{
			/// <summary>
			/// int.MinValue marks an invocation without a lock, so a real lock ID must never take
			/// this value.
			/// </summary>
			internal const int NO_LOCK_ID = int.MinValue;

			#region Fields

			/// <summary>
			/// The plugin module GUID.
			/// </summary>
			/// <remarks>
			/// <para>
			/// <b>Revision Information:</b><br/>
			/// <b>Since:</b> 4.7.0 (January 25, 2007)<br/>
			/// <b>Revision:</b> 1
			/// </para>
			/// </remarks>
			private Guid _pluginModuleGUID;
			/// <summary>
			/// The method name.
			/// </summary>
			/// <remarks>
			/// <para>
			/// <b>Revision Information:</b><br/>
			/// <b>Since:</b> 4.7.0 (January 25, 2007)<br/>
			/// <b>Revision:</b> 1
			/// </para>
			/// </remarks>
			private string _methodName;
			/// <summary>
			/// The method parameters.
			/// </summary>
			/// <remarks>
			/// <para>
			/// <b>Revision Information:</b><br/>
			/// <b>Since:</b> 4.7.0 (January 25, 2007)<br/>
			/// <b>Revision:</b> 1
			/// </para>
			/// </remarks>
			private object[] _parameters;
			/// <summary>
			/// The lock ID for concurrent execution control on the invocation target.
			/// </summary>
			private int _lockID;
			#endregion

			#region Constructors

			/// <summary>
			/// Initializes a new instance of the <see cref="PluginMethodInvocationInformation"/> class.
			/// </summary>
			/// <remarks>
			/// <para>
			/// <b>Revision Information:</b><br/>
			/// <b>Since:</b> 4.7.0 (January 25, 2007)<br/>
			/// <b>Revision:</b> 1
			/// </para>
			/// </remarks>
			public PluginMethodInvocationInformation()
			{
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="PluginMethodInvocationInformation"/> class.
			/// </summary>
			/// <param name="pluginModuleGUID">
			/// The plugin module GUID.
			/// </param>
			/// <param name="methodName">
			/// Name of the method.
			/// </param>
			/// <param name="parameters">
			/// The parameters.
			/// </param>
			/// <remarks>
			/// <para>
			/// <b>Revision Information:</b><br/>
			/// <b>Since:</b> 4.7.0 (January 25, 2007)<br/>
			/// <b>Revision:</b> 1
			/// </para>
			/// </remarks>
			public PluginMethodInvocationInformation(Guid pluginModuleGUID, string methodName, object[] parameters, int lockID)
			{
				// The parameters array is stored as given, not copied, so later changes by the
				// caller show in Parameters and in what gets serialized.
				_pluginModuleGUID = pluginModuleGUID;
				_methodName = methodName;
				_parameters = parameters;
				_lockID = lockID;
			}
			/// <summary>
			/// Initializes a new instance of the <see cref="PluginMethodInvocationInformation"/> class for deserializing.
			/// </summary>
			/// <param name="info">The serialization information.</param>
			/// <param name="context">The serialization context.</param>
			/// <remarks>
			/// <para>
			/// <b>Revision Information:</b><br/>
			/// <b>Since:</b> 4.7.0 (January 25, 2007)<br/>
			/// <b>Revision:</b> 1
			/// </para>
			/// </remarks>
			public PluginMethodInvocationInformation(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
			{
			}
			#endregion

			#region Serialization

			/// <summary>
			/// Serializes the object.
			/// </summary>
			/// <param name="writer">
			/// The serialization writer.
			/// </param>
			/// <remarks>
			/// <para>
			/// <b>Revision Information:</b><br/>
			/// <b>Since:</b> 4.7.0 (January 25, 2007)<br/>
			/// <b>Revision:</b> 1
			/// </para>
			/// </remarks>
			public override void SerializeObjectData(PellaLor.Common.IO.Serialization.SerializationWriter writer)
			{
				// Plugin module GUID
				writer.Write(_pluginModuleGUID);
				// Method name
				writer.Write(_methodName);
				// Parameters
				writer.Write(_parameters);
				// Lock ID
				writer.Write(_lockID);
			}

			/// <summary>
			/// deserializes the object.
			/// </summary>
			/// <param name="reader">
			/// The serialization reader.
			/// </param>
			/// <remarks>
			/// <para>
			/// <b>Revision Information:</b><br/>
			/// <b>Since:</b> 4.7.0 (January 25, 2007)<br/>
			/// <b>Revision:</b> 1
			/// </para>
			/// </remarks>
			public override void DeserializeObjectData(PellaLor.Common.IO.Serialization.SerializationReader reader)
			{
				// Plugin module GUID
				_pluginModuleGUID = reader.ReadGuid();
				// Method name
				_methodName = reader.ReadString();
				// Parameters
				_parameters = reader.ReadObjectArray();
				// Lock ID
				_lockID = reader.ReadInt32();
			}
			#endregion

			#region Properties

			/// <summary>
			/// Gets the plugin module GUID.
			/// </summary>
			/// <value>The plugin module GUID.</value>
			/// <remarks>
			/// <para>
			/// <b>Revision Information:</b><br/>
			/// <b>Since:</b> 4.7.0 (January 25, 2007)<br/>
			/// <b>Revision:</b> 1
			/// </para>
			/// </remarks>
			public Guid PluginModuleGUID
			{
				get
				{
					return _pluginModuleGUID;
				}
			}

			/// <summary>
			/// Gets the name of the method.
			/// </summary>
			/// <value>The name of the method.</value>
			/// <remarks>
			/// <para>
			/// <b>Revision Information:</b><br/>
			/// <b>Since:</b> 4.7.0 (January 25, 2007)<br/>
			/// <b>Revision:</b> 1
			/// </para>
			/// </remarks>
			public string MethodName
			{
				get
				{
					return _methodName;
				}
			}

			/// <summary>
			/// Gets the parameters.
			/// </summary>
			/// <value>The parameters.</value>
			/// <remarks>
			/// <para>
			/// <b>Revision Information:</b><br/>
			/// <b>Since:</b> 4.7.0 (January 25, 2007)<br/>
			/// <b>Revision:</b> 1
			/// </para>
			/// </remarks>
			public object[] Parameters
			{
				get
				{
					return _parameters;
				}
			}

			/// <summary>
			/// Gets the lock ID for concurrent execution control on the invocation target.
			/// </summary>
			/// <value>
			/// The lock ID.
			/// </value>
			/// <remarks>
			/// <para>
			/// <b>Revision Information:</b><br/>
			/// <b>Since:</b> 4.7.1 (April 9, 2007)<br/>
			/// <b>Revision:</b> 1
			/// </para>
			/// </remarks>
			public int LockID
			{
				get
				{
					return _lockID;
				}
			}
			#endregion
		}
		#endregion
	}
}
