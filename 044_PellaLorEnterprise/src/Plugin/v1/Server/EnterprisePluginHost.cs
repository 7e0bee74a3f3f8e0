using System;
using System.Collections.Generic;
using System.IO;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Threading;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise.Net.Distributed.Messaging;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.Plugin.v1.Server
{
	/// <summary>
	/// Provides interface between <see cref="IPlugin{TSettings}"/>'s and the PellaLor System.
	/// </summary>
	internal abstract class EnterprisePluginHost<TUserDirectoryType, TUserType> : PluginHost, IEnterprisePluginHost
		where TUserDirectoryType : IEnterpriseUserDirectory<TUserType>
		where TUserType : IEnterpriseUser
	{
		private IPluginServiceManager _pluginServiceManager;
		private Dictionary<Guid, IPluginService> _distributedPluginMap;

		/// <summary>
		/// Processes the supplied mail in the given direction.
		/// </summary>
		protected abstract Boolean ProcessMailInternal(PluginHostCallbackProcessingTypeEnum processType, String fromEmailAddress, String[] toEmailAddresses, IPluginMail mail, Object sender);

		/// <summary>
		/// The Sync object is needed to ensure that multiple calls to <see cref="PluginServiceManager"/> will not create
		/// multiple instances of the Object.
		/// </summary>
		private IReaderWriterLock SyncObject = new ReaderWriterLock();

		/// <summary>
		/// Creates a new instance of <see cref="PellaLor.Enterprise.Plugin.v1.Server.EnterprisePluginHost"/>
		/// </summary>
		protected EnterprisePluginHost()
			: base()
		{
		}

		/// <summary>
		/// Implements the Finalizer for this class
		/// </summary>
		~EnterprisePluginHost()
		{
			// Only unmanaged cleanup belongs on this path. Other objects may already have been
			// finalized, so they are not touched.
			Dispose(false);
		}

		/// <summary>
		/// Validates the supplied <paramref name="productKey"/>, and returns true if the Key is valid, and false if it is not valid.
		/// </summary>
		/// <param name="productKey">The Key to validate. This is supplied by the User.</param>
		/// <param name="languageID">PellaLorLanguageIDConstants</param>
		/// <param name="processResult">Exception message if any</param>
		public override Boolean ValidateProductKey(String productKey, Int32 languageID, out String processResult)
		{
			// This always returns false with a null result, because no product key applies to this
			// host.
			processResult = null;
			// There is no product key on the Enterprise version
			return false;
		}

		/// <summary>
		/// Gets a <see cref="PluginUserList"/> representing all of the users in the Solution.
		/// </summary>
		/// <returns></returns>
		public override PluginUserList GetUserList()
		{
			return GetUserList(PluginUsergroupConstants.GLOBAL_USERGROUPID);
		}

		/// <summary>
		/// Gets a <see cref="PluginUserList"/> representing all of the users in the Solution.
		/// </summary>
		/// <param name="usergroupID">Unique identifier of the Usergroup Owner</param>
		/// <returns></returns>
		public override PluginUserList GetUserList(Guid usergroupID)
		{
			PluginUserList userList = null;
			// The global group returns a clone of the whole directory list. Any other ID filters
			// by UsergroupID and returns an empty list, never null, when no user matches.
			if (usergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID)
			{
				EnterpriseUserDirectoryProvider<TUserDirectoryType, TUserType> enterpriseUserDirectoryProvider = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<TUserDirectoryType, TUserType>>(true);
				IEnterpriseUserDirectory<TUserType> enterpriseUserDirectory = enterpriseUserDirectoryProvider.Current;
				userList = enterpriseUserDirectory.AllUsers.Clone();
			}
			else
			{
				userList = new PluginUserList();
				EnterpriseUserDirectoryProvider<TUserDirectoryType, TUserType> enterpriseUserDirectoryProvider = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<TUserDirectoryType, TUserType>>(true);
				IEnterpriseUserDirectory<TUserType> enterpriseUserDirectory = enterpriseUserDirectoryProvider.Current;
				foreach (ISolutionUser solutionUser in enterpriseUserDirectory.AllUsers)
				{
					// Every directory user is expected to implement IPluginUser and
					// ICloneable<IPluginUser>; a user that does not throws InvalidCastException
					// here.
					if (((IPluginUser)solutionUser).UsergroupID.Equals(usergroupID))
					{
						// Each user is cloned so that changes a plugin makes to the returned list
						// do not reach the directory.
						userList.Add(((ICloneable<IPluginUser>)solutionUser).Clone());
					}
				}
			}
			return userList;
		}

		/// <summary>
		/// Attempts to get a <see cref="IPluginUser"/> that represents the User object of the user with the given <paramref name="uniqueUserID"/>.
		/// </summary>
		/// <param name="uniqueUserID">The ID of the user to retrieve</param>
		/// <returns>A <see cref="IPluginUser"/> with the specified User ID</returns>
		public override IPluginUser GetUser(Guid uniqueUserID)
		{
			return (IPluginUser)ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<TUserDirectoryType, TUserType>>(true).Current.GetUserFromUniqueID(uniqueUserID);
		}

		/// <summary>
		/// Attempts to get a <see cref="IPluginUser"/> that represents the User object of the user with the given <paramref name="smtpAddress"/>.
		/// </summary>
		/// <param name="smtpAddress">The SMTP address of the user to retrieve</param>
		/// <returns>A <see cref="IPluginUser"/> with the specified User ID</returns>
		public override IPluginUser GetUser(String smtpAddress)
		{
			return (IPluginUser)ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<TUserDirectoryType, TUserType>>(true).Current.GetUserFromSMTPAddress(smtpAddress, true);
		}

		/// <summary>
		/// Read Only <see cref="IPluginUsergroupList"/> of the PellaLor Usergroups
		/// </summary>
		public override IPluginUsergroupList UsergroupList
		{
			get
			{
				// A new list is built on every read, so each call reflects the current usergroup
				// directory.
				PluginUsergroupList pluginUsergroupList = new PluginUsergroupList();
				foreach (IUsergroup solutionUsergroup in ((IUsergroupDirectoryProvider)ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>(true)).Current.Usergroups)
				{
					pluginUsergroupList.AddInternal((IPluginUsergroup)solutionUsergroup);
				}
				return pluginUsergroupList;
			}
		}

		/// <summary>
		/// Singleton access property of the PellaLor <see cref="IPluginServiceManager"/>.<br />
		/// For use by <see cref="IPlugin{TSettings}"/>s to enable access to <see cref="IPluginService"/>s.
		/// </summary>
		public IPluginServiceManager PluginServiceManager
		{
			get
			{
				// The upgradeable read lock lets many readers get the existing instance. Only one
				// thread at a time may hold it, so the step up to the write lock below cannot
				// deadlock with another upgrader.
				using (ReaderWriterLockManager readWriteLockManager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.UpgradeableReadLock))
				{
					// Check to see if we have created the PluginServiceManager instance yet.
					if (_pluginServiceManager != null)
						return _pluginServiceManager;

					// The field is checked again under the write lock so that two threads arriving
					// together still create only one PluginServiceManager.
					using (ReaderWriterLockManager readWriteLockManager2 = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriteLock))
					{
						// Create the PluginServiceManager Instance
						if (_pluginServiceManager == null)
							_pluginServiceManager = new PluginServiceManager(ObjectContainer.ResolveSingleton<IEnterpriseDistributedManager>(true).IsServer == TriState.True, PluginManager.Current);
					}
				}

				return _pluginServiceManager;
			}
		}

		#region PublishEvents

		/// <summary>
		/// Publish a activity event to the activity log
		/// </summary>
		/// <param name="sender">
		/// Source of the activity event.
		/// Specify the plugin the activity comes from.
		/// </param>
		/// <param name="message">
		/// Reason for the Activity log entry.
		/// </param>
		public override void PublishToActivityLog<TSETTINGS>(IPlugin<TSETTINGS> sender, String message)
		{
			// Logging must never throw back into a plugin, so all errors are swallowed. A null
			// sender or message simply logs nothing.
			try
			{
				if (ActivityLog.Enabled)
				{
					// Entries are tagged with the module name. For example, module "Foo" with
					// message "started" is logged as "[Foo] :: started".
					ActivityLog.LogActivityEvent(ActivityTypeEnum.Plugin, ActivityStatusEnum.InformationStatus, "[" + ((IPluginModule)sender).GetModuleFullName(PluginModule.DEFAULT_LANGUAGE_ID) + "] :: " + message);
				}
			}
			catch (Exception)
			{
				// SUPPRESS ALL ERRORS
			}
		}

		/// <summary>
		/// Publish an Exception to the exception log.
		/// </summary>
		/// <param name="sender">The Plugin sending the Exception</param>
		/// <param name="message">Must not be null or empty. Specify the failure reason message.</param>
		/// <param name="includeExtendedCallstack">Specify whether or not to include the extended CallStack in the ExceptionLog</param>
		public override void PublishToErrorLog<TSETTINGS>(IPlugin<TSETTINGS> sender, String message, Boolean includeExtendedCallstack)
		{
			// All errors are swallowed so that a logging failure never reaches the calling plugin.
			try
			{
				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish("[" + ((IPluginModule)sender).GetModuleFullName(PluginModule.DEFAULT_LANGUAGE_ID) + "] :: " + message, Common.Diagnostics.ExceptionLevelEnum.ErrorLevel, includeExtendedCallstack);
				}
			}
			catch (Exception)
			{
				// SUPPRESS ALL ERRORS
			}
		}

		/// <summary>
		/// Publish an Exception to the exception log.
		/// </summary>
		/// <param name="sender">The Plugin sending the Exception</param>
		/// <param name="exception">Must not be null. Specify the Exception which occurred</param>
		/// <param name="includeExtendedCallstack">Specify whether or not to include the extended CallStack in each Exception</param>
		public override void PublishToErrorLog<TSETTINGS>(IPlugin<TSETTINGS> sender, Exception exception, Boolean includeExtendedCallstack)
		{
			// All errors are swallowed. A null exception fails on exception.Message, so nothing is
			// logged.
			try
			{
				if (ExceptionLog.Enabled)
				{
					// The original exception is kept as the inner exception, so its stack trace
					// still reaches the log under the module-tagged message.
					ExceptionLog.Publish(new PluginException("[" + ((IPluginModule)sender).GetModuleFullName(PluginModule.DEFAULT_LANGUAGE_ID) + "] :: " + exception.Message, exception), Common.Diagnostics.ExceptionLevelEnum.ErrorLevel, includeExtendedCallstack);
				}
			}
			catch (Exception)
			{
				// SUPPRESS ALL ERRORS
			}
		}

		#endregion

		#region SendMailMethods

		/// <summary>
		/// Re-insert a <see cref="System.IO.Stream"/> containing a serialized Mail object into the NJAMS System.
		/// </summary>
		/// <param name="processType">The direction to process the <see cref="System.IO.Stream"/> on.</param>
		/// <param name="fromEmailAddress">From E-mail address as <see cref="String"/> to use when processing the mail Message. This address overides the one set by client.</param>
		/// <param name="toEmailAddress">A recipient of the e-mail Message, as <see cref="String"/>.</param>
		/// <param name="mailStream">Must not be null. Serialized mail<see cref="System.IO.Stream"/>.</param>
		/// <param name="sender">
		/// Must not be null.
		/// The sender of the processed mail. Must also be the sender of the
		/// modifed mail stream in the NJAMS System. Failure to do that result in
		/// an <see cref="System.NotSupportedException"/> being thrown.
		/// </param>
		/// <returns></returns>
		public override Boolean SendMail<TSETTINGS>(PluginHostCallbackProcessingTypeEnum processType, String fromEmailAddress, String toEmailAddress, Stream mailStream, IPlugin<TSETTINGS> sender)
		{
			// A single recipient is wrapped in a one-element array. A null address becomes an
			// array holding null, not an empty array.
			return SendMail(processType, fromEmailAddress, new String[] { toEmailAddress }, mailStream, sender);
		}

		/// <summary>
		/// Re-insert a <see cref="System.IO.Stream"/> containing a serialized Mail object into the NJAMS System.
		/// </summary>
		/// <param name="processType">The direction to process the <see cref="System.IO.Stream"/> on.</param>
		/// <param name="fromEmailAddress">From E-mail address as <see cref="String"/> to use when processing the mail Message. This address overides the one set by client.</param>
		/// <param name="toEmailAddresses">Specifies all recipients of the e-mail Message.</param>
		/// <param name="mailStream">Must not be null. Serialized mail<see cref="System.IO.Stream"/>.</param>
		/// <param name="sender">
		/// Must not be null.
		/// The sender of the processed mail. Must also be the sender of the
		/// modifed mail stream in the NJAMS System. Failure to do that result in
		/// an <see cref="System.NotSupportedException"/> being thrown.
		/// </param>
		/// <returns></returns>
		public override Boolean SendMail<TSETTINGS>(PluginHostCallbackProcessingTypeEnum processType, String fromEmailAddress, String[] toEmailAddresses, Stream mailStream, IPlugin<TSETTINGS> sender)
		{
			IPluginMail mail = null;
			try
			{
				// The stream is read into a PluginMail owned by this method. The finally block
				// always disposes it, whether processing succeeded, returned false or threw.
				mail = (IPluginMail)new PluginMail(mailStream);

				return ProcessMailInternal(processType, fromEmailAddress, toEmailAddresses, mail, sender);
			}
			catch (Exception ex)
			{
				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(ex);
				}
				return false;
			}
			finally
			{
				// found garbage, so try to help it out here...

				if (mail != null)
				{
					((IDisposable)mail).Dispose();
					mail = null;
				}
			}
		}

		/// <summary>
		/// Re-insert a <see cref="System.IO.Stream"/> containing a serialized Mail object into the NJAMS System.
		/// </summary>
		/// <param name="processType">The direction to process the <see cref="System.IO.Stream"/> on.</param>
		/// <param name="fromEmailAddress">From E-mail address as <see cref="String"/> to use when processing the mail Message. This address overides the one set by client.</param>
		/// <param name="toEmailAddress">A recipient of the e-mail Message, as <see cref="String"/>.</param>
		/// <param name="mail">Must not be null. Mail object to process.></param>
		/// <param name="sender">
		/// Must not be null.
		/// The sender of the processed mail. Must also be the sender of the
		/// modifed mail stream in the NJAMS System. Failure to do that result in
		/// an <see cref="System.NotSupportedException"/> being thrown.
		/// </param>
		/// <returns></returns>
		public override Boolean SendMail(PluginHostCallbackProcessingTypeEnum processType, String fromEmailAddress, String toEmailAddress, IPluginMail mail, IPolicyActionPostProcessingEmailManipulationHandler sender)
		{
			// A single recipient is wrapped in a one-element array so that all overloads share one
			// processing path.
			return SendMail(processType, fromEmailAddress, new String[] { toEmailAddress }, mail, sender);
		}

		/// <summary>
		/// Re-insert a <see cref="System.IO.Stream"/> containing a serialized Mail object into the NJAMS System.
		/// </summary>
		/// <param name="processType">The direction to process the <see cref="System.IO.Stream"/> on.</param>
		/// <param name="fromEmailAddress">From E-mail address as <see cref="String"/> to use when processing the mail Message. This address overides the one set by client.</param>
		/// <param name="toEmailAddresses">Specifies all recipients of the e-mail Message.</param>
		/// <param name="mail">Must not be null. Mail object to process.></param>
		/// <param name="sender">
		/// Must not be null.
		/// The sender of the processed mail. Must also be the sender of the
		/// modifed mail stream in the NJAMS System. Failure to do that result in
		/// an <see cref="System.NotSupportedException"/> being thrown.
		/// </param>
		/// <returns></returns>
		public override Boolean SendMail(PluginHostCallbackProcessingTypeEnum processType, String fromEmailAddress, String[] toEmailAddresses, IPluginMail mail, IPolicyActionPostProcessingEmailManipulationHandler sender)
		{
			// Unlike the stream overloads, this passes exceptions through to the caller and does
			// not dispose the mail, because the caller still owns it.
			return ProcessMailInternal(processType, fromEmailAddress, toEmailAddresses, mail, sender);
		}

		/// <summary>
		/// Re-insert a <see cref="System.IO.Stream"/> containing a serialized Mail object into the NJAMS System.
		/// </summary>
		/// <param name="processType">The direction to process the <see cref="System.IO.Stream"/> on.</param>
		/// <param name="fromEmailAddress">From E-mail address as <see cref="String"/> to use when processing the mail Message. This address overides the one set by client.</param>
		/// <param name="toEmailAddress">A recipient of the e-mail Message, as <see cref="String"/>.</param>
		/// <param name="mail">Must not be null. Mail object to process.></param>
		/// <param name="sender">
		/// Must not be null.
		/// The sender of the processed mail. Must also be the sender of the
		/// modifed mail stream in the NJAMS System. Failure to do that result in
		/// an <see cref="System.NotSupportedException"/> being thrown.
		/// </param>
		/// <returns></returns>
		public override Boolean SendMail<TSETTINGS>(PluginHostCallbackProcessingTypeEnum processType, String fromEmailAddress, String toEmailAddress, IPluginMail mail, IPlugin<TSETTINGS> sender)
		{
			return SendMail(processType, fromEmailAddress, new String[] { toEmailAddress }, mail, sender);
		}

		/// <summary>
		/// Re-insert a <see cref="System.IO.Stream"/> containing a serialized Mail object into the NJAMS System.
		/// </summary>
		/// <param name="processType">The direction to process the <see cref="System.IO.Stream"/> on.</param>
		/// <param name="fromEmailAddress">From E-mail address as <see cref="String"/> to use when processing the mail Message. This address overides the one set by client.</param>
		/// <param name="toEmailAddresses">Specifies all recipients of the e-mail Message.</param>
		/// <param name="mail">Must not be null. Mail object to process.></param>
		/// <param name="sender">
		/// Must not be null.
		/// The sender of the processed mail. Must also be the sender of the
		/// modifed mail stream in the NJAMS System. Failure to do that result in
		/// an <see cref="System.NotSupportedException"/> being thrown.
		/// </param>
		/// <returns></returns>
		public override Boolean SendMail<TSETTINGS>(PluginHostCallbackProcessingTypeEnum processType, String fromEmailAddress, String[] toEmailAddresses, IPluginMail mail, IPlugin<TSETTINGS> sender)
		{
			// Exceptions pass through to the caller, and the mail is not disposed here because the
			// caller still owns it.
			return ProcessMailInternal(processType, fromEmailAddress, toEmailAddresses, mail, sender);
		}

		#endregion

		#region ValidateMailboxPassword

		/// <summary>
		/// Validates the credentials specified towards the solution.
		/// </summary>
		/// <param name="login">The login of the mailbox. For example: user</param>
		/// <param name="password">The password for the mailbox. Plain text.</param>
		/// <returns>True if the combinaton validated. False if not.</returns>
		public override Boolean ValidateMailboxCredentials<TSETTINGS>(String login, String password, IPlugin<TSETTINGS> sender)
		{
			// This always returns false, so no mailbox credentials are ever accepted through this
			// host.
			return false;
		}

		#endregion

		/// <summary>
		/// Routes a cluster call to the plugin service whose ModuleGUID matches. It returns null
		/// both when no service is registered for the module and when the invoked method itself
		/// returns null, so callers cannot tell these apart.
		/// </summary>
		public override Object PluginMethodInvocation(Guid moduleGUID, String methodName, Object[] parameters, Boolean returnValueExpected)
		{
			// This check is made without the lock to keep the common path cheap. The map is then
			// checked again under the write lock so that only one thread builds it.
			if (_distributedPluginMap == null)
			{
				using (ReaderWriterLockManager readWriteLockManager2 = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriteLock))
				{
					if (_distributedPluginMap == null)
					{
						List<IPluginService> listOfPluginServices = new List<IPluginService>();
						listOfPluginServices.AddRange(PluginServiceManager.PluginServices);
						Int32 listOfPluginServicesLength = listOfPluginServices.Count;

						_distributedPluginMap = new Dictionary<Guid, IPluginService>(listOfPluginServicesLength);
						// The map is built once from the services present at this moment. Services
						// added later are not included until the map is cleared by Dispose.
						for (Int32 offset = 0; offset != listOfPluginServicesLength; offset++)
						{
							IPluginService pluginService = listOfPluginServices[offset];

							// Null entries are skipped. When two services share a ModuleGUID, the
							// first one in the list is kept and the later ones are ignored.
							if ((pluginService != null) && !_distributedPluginMap.ContainsKey(pluginService.ModuleGUID))
							{
								_distributedPluginMap.Add(pluginService.ModuleGUID, pluginService);
							}
						}
					}
				}
			}

			try
			{

				// The read lock lets many invocations look up the map at once while keeping them
				// out while the map is being built.
				SyncObject.AcquireReaderLock();
				IPluginService pluginService;
				if (_distributedPluginMap.TryGetValue(moduleGUID, out pluginService))
				{
					return pluginService.PluginMethodInvocation(methodName, parameters, returnValueExpected);
				}
			}
			finally
			{
				SyncObject.ReleaseReaderLock();
			}

			return null;
		}

		/// <summary>
		/// Releases all resources used by this <see cref="PellaLor.Enterprise.Plugin.v1.Server.EnterprisePluginHost"/> instance.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(Boolean disposing)
		{
			// Managed members are released only on an explicit Dispose. The finalizer passes
			// false, so it releases nothing here.
			if (disposing)
			{
				// Clearing the map makes a later invocation rebuild it from the current service
				// manager.
				_distributedPluginMap = null;

				if (_pluginServiceManager != null)
				{
					((IDisposable)_pluginServiceManager).Dispose();
					_pluginServiceManager = null;
				}

				if (SyncObject != null)
				{
					((IDisposable)SyncObject).Dispose();
					SyncObject = null;
				}
			}
		}

		/// <summary>
		/// Used when communicating across the Cluster.
		/// </summary>
		[Serializable]
		public sealed class PluginMethodInvocationResult : Settings, IAutomateSerialization
		{
			private static readonly Object DEFAULT_RETURN_VALUE = null;

			public Object ReturnValue = DEFAULT_RETURN_VALUE;
			/// <summary>
			/// Defaults to NO_LOCK_ID so a result built without a lock reports that no lock is
			/// held.
			/// </summary>
			public Int32 LockID = PluginMethodInvocationInformation.NO_LOCK_ID;

			public PluginMethodInvocationResult() : base() { }
			public PluginMethodInvocationResult(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
		}

		/// <summary>
		/// Used when communicating accross the Cluster.
		/// </summary>
		[Serializable]
		public sealed class PluginMethodInvocationInformation : FastSerializableObject
		{
			/// <summary>
			/// Int32.MinValue marks an invocation that carries no lock, so real lock IDs must never
			/// use this value.
			/// </summary>
			internal const Int32 NO_LOCK_ID = Int32.MinValue;

			private Guid _pluginModuleGUID;
			private String _methodName;
			private Object[] _parameters;
			private Int32 _lockID;

			public PluginMethodInvocationInformation() : base() { }

			public PluginMethodInvocationInformation(Guid pluginModuleGUID, String methodName, Object[] parameters, Int32 lockID)
				: base()
			{
				_pluginModuleGUID = pluginModuleGUID;
				_methodName = methodName;
				_parameters = parameters;
				_lockID = lockID;
			}

			public PluginMethodInvocationInformation(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
				: base(info, context)
			{
			}

			/// <summary>
			/// The write order here (Guid, method name, parameter array, lock ID) must match the
			/// read order in DeserializeObjectData exactly, or every field after the first mismatch
			/// is read wrong.
			/// </summary>
			public override void SerializeObjectData(SerializationWriter writer)
			{
				writer.Write(_pluginModuleGUID);
				((BinaryWriter)writer).Write(_methodName);
				writer.Write(_parameters);
				((BinaryWriter)writer).Write(_lockID);
			}

			public override void DeserializeObjectData(SerializationReader reader)
			{
				_pluginModuleGUID = reader.ReadGuid();
				_methodName = ((BinaryReader)reader).ReadString();
				_parameters = reader.ReadObjectArray();
				_lockID = ((BinaryReader)reader).ReadInt32();
			}

			public Guid PluginModuleGUID
			{
				get
				{
					return _pluginModuleGUID;
				}
			}

			public String MethodName
			{
				get
				{
					return _methodName;
				}
			}

			public Object[] Parameters
			{
				get
				{
					return _parameters;
				}
			}

			public Int32 LockID
			{
				get
				{
					return _lockID;
				}
			}
		}

		/// <summary>
		/// Wraps plugin exceptions so the log shows the module-tagged message while the original
		/// exception stays inner.
		/// </summary>
		private sealed class PluginException : Exception
		{
			public PluginException() : base() { }
			public PluginException(String message) : base(message) { }
			public PluginException(String message, Exception innerException) : base(message, innerException) { }
		}
	}
}
