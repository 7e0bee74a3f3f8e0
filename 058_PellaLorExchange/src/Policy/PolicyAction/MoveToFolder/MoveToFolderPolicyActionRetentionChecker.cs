using System;
using System.Collections.Generic;
using System.Threading;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Operations;
using PellaLor.Exchange.UserDirectory;

namespace PellaLor.Exchange.Policy.PolicyAction.MoveToFolder
{
	/// <summary>
	/// Keeps the settings of every move-to-folder action of the policies (registered by the actions as they load their
	/// settings, taken back as they are deleted) and, once a day, deletes from the folders of each action's mailboxes
	/// (or public folders) the mails older than the action's retention days, where its retention is on.
	/// </summary>
	internal sealed class MoveToFolderPolicyActionRetentionChecker : ISingleton
	{
		private static readonly TimeSpan CHECK_INTERVAL = TimeSpan.FromDays(1);

		private readonly Dictionary<KeyValuePair<Guid, PolicyActionTypeEnum>, MoveToFolderPolicyActionSettings> _references =
			new Dictionary<KeyValuePair<Guid, PolicyActionTypeEnum>, MoveToFolderPolicyActionSettings>();
		private Timer _timer;

		internal MoveToFolderPolicyActionRetentionChecker()
		{
			_timer = new Timer(CheckRetention, null, CHECK_INTERVAL, CHECK_INTERVAL);
		}

		public SingletonDisposeStrategyEnum DisposeStrategy
		{
			get { return SingletonDisposeStrategyEnum.Normal; }
		}

		/// <summary>
		/// Registers (or renews) the settings of the action of a policy.
		/// </summary>
		internal void AddReference(Guid policyGUID, PolicyActionTypeEnum policyActionType, MoveToFolderPolicyActionSettings settings)
		{
			lock (_references)
			{
				_references[new KeyValuePair<Guid, PolicyActionTypeEnum>(policyGUID, policyActionType)] = settings;
			}
		}

		/// <summary>
		/// Takes back the action of a policy (it was deleted).
		/// </summary>
		internal void RemoveReference(Guid policyGUID, PolicyActionTypeEnum policyActionType)
		{
			lock (_references)
			{
				_references.Remove(new KeyValuePair<Guid, PolicyActionTypeEnum>(policyGUID, policyActionType));
			}
		}

		/// <summary>
		/// Deletes the mails older than their retention days from the folders of the users of each registered action.
		/// </summary>
		internal void CheckRetention(object state)
		{
			if (Configuration.ShutdownFlag)
				return;

			List<KeyValuePair<KeyValuePair<Guid, PolicyActionTypeEnum>, MoveToFolderPolicyActionSettings>> references;
			lock (_references)
			{
				references = new List<KeyValuePair<KeyValuePair<Guid, PolicyActionTypeEnum>, MoveToFolderPolicyActionSettings>>(_references);
			}

			try
			{
				IExchangeUserDirectory userDirectory = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>(true).Current;
				foreach (var reference in references)
				{
					MoveToFolderPolicyActionSettings settings = reference.Value;
					foreach (object entry in userDirectory.AllUsers)
					{
						IExchangeUser user = entry as IExchangeUser;
						if (user == null || user.PolicyGUID != reference.Key.Key)
							continue;

						bool publicFolder = user.UserType == UserTypeEnum.PublicFolder;
						if (publicFolder ? !settings.PublicFolderRetentionEnabled : !settings.MailboxRetentionEnabled)
							continue;

						try
						{
							using (IMoveToFolderOperations operations = MoveToFolderOperationsFactory.Create(user, settings, null, false))
							{
								operations.RetentionDelete(publicFolder ? settings.PublicFolderRententionDays : settings.MailboxRententionDays);
							}
						}
						catch (Exception ex)
						{
							if (ExceptionLog.Enabled)
								ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (ExceptionLog.Enabled)
					ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
			}
		}

		public void Dispose()
		{
			if (_timer != null)
			{
				_timer.Dispose();
				_timer = null;
			}
		}
	}
}
