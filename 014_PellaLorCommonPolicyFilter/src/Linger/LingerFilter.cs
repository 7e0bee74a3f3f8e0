using System;
using System.IO;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Data;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy.Filter.Linger.Service.Data;

namespace PellaLor.Common.Policy.Filter.Linger
{
	#region LingerFilter

	/// <summary>
	/// PellaLor Linger filter.
	/// </summary>
	public sealed class LingerFilter : MailFilter
	{
		#region Constants

		/// <summary>
		/// Same value as MODULE_GUID, kept in string form.
		/// </summary>
		internal const string SW_MODULE_GUID = "{A19C1F82-40B2-4638-A4C6-7F385068B3DE}";

		#endregion
	 
		internal static readonly Guid MODULE_GUID = new Guid("{A19C1F82-40B2-4638-A4C6-7F385068B3DE}");
		private static readonly LingerFilterInformationProvider _informationProvider = new LingerFilterInformationProvider();
		private ILingerFilterDataProvider _dataprovider;
		private LingerFilterSettings _settings = new LingerFilterSettings();

		/// <summary>
		/// Initializes new instance of the LingerFilter class.
		/// </summary>
		public LingerFilter()
		{
		}

		/// <summary>
		/// The <see cref="IMailFilterInformationProvider"/> interface that should be
		/// used to access informational properties of the filter.
		/// </summary>
		public override IMailFilterInformationProvider InformationProvider
		{
			get { return _informationProvider; }
		}

		/// <summary>
		/// Filter cannot be used by plugin tester, so this property should always return false.
		/// </summary>
		public override bool PluginAllowed
		{
			// Always false, so the plugin tester never runs this filter.
			get { return false; }
		}

		/// <summary>
		/// Filters a message.
		/// </summary>
		/// <param name="transaction">
		/// MailFilter transaction associated with the message.
		/// </param>
		/// <exception cref="MailFilterException">
		/// An error has occured while filtering data.
		/// </exception>
		protected override void FilterMessageCallback(IMailFilterTransaction transaction)
		{
			// The outcome depends on the time of delivery and on the stored sender records, so it
			// is never cached.
			transaction.CacheFilterResult = MailFilterCacheFilterResultEnum.NeverCache;
			transaction.FilterResult.Result = MailFilterResponseEnum.Continue;

			// Only inbound mail is delayed or recorded.
			if (transaction.MailDirection == MailDirectionEnum.In)
			{
				// A message already rejected by earlier filters is recorded as blocked, and one
				// already accepted is recorded as ignored. Neither is delayed.
				if (transaction.TransactionState == MailFilterResponseEnum.Rejected ||
					transaction.TransactionState == MailFilterResponseEnum.PendingRejected)
				{
					_dataprovider.LingerCheckUpdateBlockedEmail(transaction.SenderIPAddress,
						transaction.MailFrom, transaction.MailTo);
				}
				else if (transaction.TransactionState == MailFilterResponseEnum.Accepted)
				{
					_dataprovider.LingerCheckUpdateIgnoredEmail(transaction.SenderIPAddress,
						transaction.MailFrom, transaction.MailTo);
				}
				else
				{
					IPolicy currentPolicy = PolicyManager.Current.GetPolicy(PolicyGUID);
					// The retry delay is configured per user group. Zero turns delaying off for
					// that group.
					int minutesRetry = _settings.GetAcceptSenderMinutes(currentPolicy.UsergroupID);

					if (minutesRetry != 0)
					{
						LingerResultEnum lingerstate = _dataprovider.PerformLingerCheck(
							transaction.SenderIPAddress,
							transaction.MailFrom, transaction.MailTo, minutesRetry);

						if (lingerstate == LingerResultEnum.Linger)
						{
							transaction.FilterResult.Result = MailFilterResponseEnum.Pending;
							// The sender is asked to retry after the same number of minutes that
							// PerformLingerCheck was given.
							transaction.FilterResult.RetryTime = DateTime.Now.AddMinutes(minutesRetry);
						}
						else if (lingerstate == LingerResultEnum.SenderAccepted)
						{
							// Sender and domain acceptance are only marked with a header. The
							// result stays Continue.
							transaction.FilterResult.MailHeaders.Add(
								new MailHeaderItem("X-PellaLor-Linger",
								"Sender accepted " + MailStrategy.ConvertDateTimeToMailDateTime(DateTime.Now)));
						}
						else if (lingerstate == LingerResultEnum.DomainAccepted)
						{
							transaction.FilterResult.MailHeaders.Add(
								new MailHeaderItem("X-PellaLor-Linger", "Domain accepted " +
								MailStrategy.ConvertDateTimeToMailDateTime(DateTime.Now)));
						}
					}
				}
			}
		}

		/// <summary>
		/// Messages already pending from another filter are skipped, so they are not checked or
		/// recorded twice.
		/// </summary>
		protected override bool ShouldProcessMessage(MailFilterResponseEnum currentTransactionState)
		{
			return currentTransactionState != MailFilterResponseEnum.Pending;
		}

		/// <summary>
		/// Override this method if the class uses some of the settings
		/// stored in the configuration file.
		/// </summary>
		/// <param name="settings">
		/// Settings loaded form the configuration file.
		/// </param>
		protected override void LoadSettingsCallback(ISettings settings)
		{
			LoadSettingsCallback(settings as LingerFilterSettings);
		}

		/// <summary>
		/// Override this method if the class uses some of the settings
		/// stored in the configuration file.
		/// </summary>
		/// <param name="settings">
		/// Settings loaded form the configuration file.
		/// </param>
		private void LoadSettingsCallback(LingerFilterSettings settings)
		{
			if (settings != null)
			{
				_settings = settings;
			}
		}

		/// <summary>
		/// Clears cache.
		/// </summary>
		public override void ClearCache()
		{
		}

		/// <summary>
		/// Gets the GUID of the update module for this filter.
		/// </summary>
		public override Guid UpdateModuleGUID
		{
			get { return FilterCommonConfiguration.UPDATE_MODULE_GUID; }
		}

		/// <summary>
		/// Gets the description of the filter.
		/// </summary>
		public override string GetModuleDescription(int languageID)
		{
			return LingerFilterTextResource.GetText(languageID, 1);
		}

		/// <summary>
		/// Gets the name of the filter.
		/// </summary>
		public override string GetModuleFullName(int languageID)
		{
			return LingerFilterTextResource.GetText(languageID, 0);
		}

		/// <summary>
		/// Gets the unique Id of the filter.
		/// </summary>
		/// <remarks>
		/// <para>The <see cref="ModuleGUID"/> property gets
		/// the unique Id of the filter (module).</para>
		/// </remarks>
		public override Guid ModuleGUID
		{
			get	 { return MODULE_GUID; }
		}

		/// <summary>
		/// Uninitialize the mail filter.
		/// </summary>
		/// <remarks>
		/// Plugins should override this method and clean up any allocated
		/// resources, but must not recreate any allocated object tree
		/// that is deallocated by the Unload() routine.
		/// </remarks>
		protected override void UninitializeMailFilterCallback()
		{
			// Only the reference is dropped. The provider stays registered in ObjectContainer for
			// other instances.
			if (_dataprovider != null)
			{
				_dataprovider = null;
			}

			base.UninitializeMailFilterCallback();
		}

		/// <summary>
		/// Initialize the mail filter.
		/// </summary>
		/// <remarks>
		/// Plugins should override this method and create required
		/// object trees and preanlyze data.
		/// </remarks>
		protected override void InitializeMailFilterCallback()
		{
			if (_dataprovider == null)
			{
				// All instances share one provider through ObjectContainer. If none is registered
				// and the solution supports it, one is created.
				_dataprovider = ObjectContainer.ResolveSingleton<ILingerFilterDataProvider>();
				if (_dataprovider == null && LingerFilterDataManager.IsSupportedBySolution)
				{
					// Locks on the static information provider, which all instances share. The
					// second null check keeps two instances from both creating a provider.
					lock (_informationProvider)
					{
						// Without a supported solution _dataprovider can stay null, and
						// FilterMessageCallback dereferences it for inbound mail.
						if (_dataprovider == null)
						{
							_dataprovider = CreateLingerFilterDataProvider();
							ObjectContainer.RegisterSingleton<ILingerFilterDataProvider>(_dataprovider);
						}
					}
				}
			}

			base.InitializeMailFilterCallback();
		}

		private static ILingerFilterDataProvider CreateLingerFilterDataProvider()
		{
			return DataProviderInfo.GetDatabaseProvider<ILingerFilterDataProvider>(
				Path.Combine(Configuration.AssemblyPath, "Plugins"), false);
		}
	}

	#endregion

	#region LingerFilterInformationProvider

	/// <summary>
	/// Informational properties of the Pellalor
	/// Linger filter.
	/// </summary>
	internal sealed class LingerFilterInformationProvider : IMailFilterInformationProvider
	{
		/// <summary>
		/// Initializes a new instance of the LingerFilterInformationProvider class.
		/// </summary>
		internal LingerFilterInformationProvider()
		{
		}

		/// <summary>
		/// Gets the <see cref="Type"/> object of the web administration
		/// of the filter.
		/// </summary>
		public Type WebGlobalSettingsAdministration
		{
			get { return typeof(PellaLor.Common.Policy.Filter.Linger.Web.LingerFilterAdministration); }
		}

		/// <summary>
		/// Gets the <see cref="Type"/> object of the web user settings administration
		/// of the filter.
		/// </summary>
		public Type WebUserSettingsAdministration
		{
			get { return null; }
		}

		/// <summary>
		/// Gets the <see cref="Type"/> object of the outlook plugin
		/// settings administration of the filter.
		/// </summary>
		public Type OutlookToolbarSettingsAdministration
		{
			get { return null; }
		}

		/// <summary>
		/// Creates the default global setttings object.
		/// </summary>
		public ISettings CreateDefaultGlobalSettings()
		{
			return new LingerFilterSettings();
		}

		/// <summary>
		/// Creates the default settings the user.
		/// </summary>
		public IMailFilterUserSettings CreateDefaultUserSettings()
		{
			return null;
		}

		/// <summary>
		/// Gets the default filter order in the view.
		/// </summary>
		public int DefaultFilterOrder
		{
			// Large order value, so by default this filter is placed after lower-ordered filters.
			get { return 10000; }
		}

		/// <summary>
		/// Gets the type of license required to use the filter.
		/// </summary>
		public MailFilterLicenseTypeRequiredEnum LicenseTypeRequired
		{
			get { return MailFilterLicenseTypeRequiredEnum.Premium; }
		}

		/// <summary>
		/// Determines whether should filter email or not.
		/// </summary>
		/// <param name="user">
		/// The target user.
		/// </param>
		/// <param name="mailDirection">
		/// The mail direction.
		/// </param>
		/// <param name="isInternal">
		/// Is an internal mail.
		/// </param>
		/// <returns>
		/// True if email should be filtered, false otherwise.
		/// </returns>
		public bool ShouldFilterEmail(ISolutionUser user,
			MailDirectionEnum mailDirection, bool isInternal)
		{
			// Applies only to inbound mail for users whose state has the VirusOutbreakWarning
			// flag.
			return (user.UserState & UserStateEnum.VirusOutbreakWarning) ==
				UserStateEnum.VirusOutbreakWarning && mailDirection == MailDirectionEnum.In;
		}
	}

	#endregion
}
