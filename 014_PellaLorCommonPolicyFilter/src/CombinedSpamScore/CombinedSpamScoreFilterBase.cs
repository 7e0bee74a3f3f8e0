using System;
using sw_common=PellaLor.Common;
using sw_common_resources_text=PellaLor.Common.Resources.Text;
using sw_common_plugin=PellaLor.Common.Plugin.v1;
using sw_common_plugin_client_filter=PellaLor.Common.Plugin.v1.Client.Filter;
using sw_common_datatypes=PellaLor.Common.Datatypes;
using sw_common_platform=PellaLor.Common.Platform;

namespace PellaLor.Common.Policy.Filter.CombinedSpamScore
{
	/// <summary>
	/// Abstract base class for CombinedSpamScore filter types
	/// </summary>
	public abstract class CombinedSpamScoreFilterBase : sw_common_plugin_client_filter.MailFilter
	{
		#region Constants
		
		/// <summary>
		/// All combined spam score filters report this one policy plug-in group.
		/// </summary>
		private static readonly Guid POLICY_PLUGIN_GROUP_GUID = new Guid("{5833CF68-C87C-49AC-AC43-9796C0510387}");

		#endregion

		private readonly CombinedSpamScoreFilterInformationProvider _informationProvider;
		/// <summary>
		/// Until settings are loaded, the threshold is DEFAULT_LOW, which is 70.
		/// </summary>
		private uint _filterThreshold = CombinedSpamScoreFilterSettings.DEFAULT_FILTER_SCORE;

		#region Plugin Activation

		/// <summary>
		/// Static, so the host check is done once per process and shared by every filter instance.
		/// </summary>
		private static sw_common_datatypes.TriState _pluginAllowed = sw_common_datatypes.TriState.Undefined;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructs a new instance of the CombinedSpamScoreFilterBase class, given a CombinedSpamScoreFilterInformationProvider.
		/// </summary>
		/// <param name="informationProvider">The information provider of the filter.</param>
		protected CombinedSpamScoreFilterBase(sw_common_plugin_client_filter.MailFilterInformationProviderBase informationProvider)
		{
			// A provider of any other type is stored as null.
			_informationProvider = informationProvider as CombinedSpamScoreFilterInformationProvider;
		}

		#endregion

		#region MailFilter Overrides

		/// <summary>
		/// Returns the Update Module GUID used for updates.
		/// </summary>
		public override Guid UpdateModuleGUID
		{ get { return(FilterCommonConfiguration.UPDATE_MODULE_GUID); } }

		/// <summary>
		/// Returns the Guid of the FilterPolicy Plugin Group that this
		/// filter belongs to.
		/// </summary>
		public override Guid PolicyPluginGroupGuid
		{ get { return(POLICY_PLUGIN_GROUP_GUID); } }

		/// <summary>
		/// Returns the plug-in information.
		/// </summary>
		public override sw_common_plugin_client_filter.MailFilterInformationProviderBase InformationProvider
		{
			get { return _informationProvider; }
		}

		/// <summary>
		/// Returns true if the plug-in is allowed to run on the current host. FALSE otherwise. 
		/// </summary>
		public override bool PluginAllowed
		{
			get
			{
				// The state stays Undefined after an exception, so the next call tries the check
				// again.
				if (_pluginAllowed == sw_common_datatypes.TriState.Undefined)
				{
					try
					{
						// Resolves the host type resolver from the shared object container.
						sw_common_platform.ProductHostTypeResolver productHostTypeResolver
							= sw_common_datatypes.ObjectContainer.ResolveSingleton<sw_common_platform.ProductHostTypeResolver>(true);

						// For the moment, don't allow this plugin on web platforms.
						switch (productHostTypeResolver.ProductHostType)
						{
							// Desktop, service and Exchange hosts, both 32-bit and 64-bit, may run
							// the plug-in.
							case sw_common_platform.ProductHostTypeEnum.Win32DesktopApplication:
							case sw_common_platform.ProductHostTypeEnum.Win32Service:
							case sw_common_platform.ProductHostTypeEnum.Win64DesktopApplication:
							case sw_common_platform.ProductHostTypeEnum.Win64Service:
							case sw_common_platform.ProductHostTypeEnum.Win32ExchangeSurveillanceService:
							case sw_common_platform.ProductHostTypeEnum.Win64ExchangeSurveillanceService:
							case sw_common_platform.ProductHostTypeEnum.Win32ExchangeTransportAgent:
							case sw_common_platform.ProductHostTypeEnum.Win64ExchangeTransportAgent:
								_pluginAllowed = sw_common_datatypes.TriState.True;
								break;
							// Web service, web portal and any unknown host type are refused.
							case sw_common_platform.ProductHostTypeEnum.WebService:
							case sw_common_platform.ProductHostTypeEnum.WebPortal:
							default:
								_pluginAllowed = sw_common_datatypes.TriState.False;
								break;
						}
					}
					catch (Exception)
					{
					}
				}

				// Returns false both for a refused host and while the check has not succeeded.
				return (_pluginAllowed == sw_common_datatypes.TriState.True);
			}
		}

		/// <summary>
		/// This methos is invoked to test the mail for CombinedSpamScore
		/// and set the filter result on the transaction.
		/// </summary>
		/// <param name="transaction">The transaction to process.</param>
		protected override void FilterMessageCallback(sw_common_plugin_client_filter.IMailFilterTransaction transaction)
		{
			// Set to cache indefinately
			transaction.CacheFilterResult = sw_common_plugin_client_filter.MailFilterCacheFilterResultEnum.CacheFilterResult;

			// A threshold of 0, DEFAULT_DISABLED, turns the filter off; every mail is then
			// accepted.
			if(_filterThreshold != 0)
			{
				// The threshold is inclusive: with the default 70, a score of 70 is marked
				// unwanted and 69 is accepted.
				if(transaction.TransactionSpamScore >= _filterThreshold)
				{
					transaction.FilterResult.Result = sw_common_plugin_client_filter.MailFilterResponseEnum.Unwanted;
					transaction.FilterResult.Reason = "Combined spam score="+transaction.TransactionSpamScore;
					return;
				}
			}

			transaction.FilterResult.Result = sw_common_plugin_client_filter.MailFilterResponseEnum.Accepted;
		}

		#endregion

		#region IModuleDescription Members

		/// <summary>
		/// Returns the description of the plug-in.
		/// </summary>
		/// <param name="languageID">The current language selected.</param>
		/// <returns>The description of the plug-in.</returns>
		public override string GetModuleDescription(int languageID)
		{ return(CombinedSpamScoreFilterTextResource.GetText(languageID, CombinedSpamScoreFilterTextResource.TextIDModuleDescription)); }

		/// <summary>
		/// Returns the full name of the plug-in.
		/// </summary>
		/// <param name="languageID">The current language selected.</param>
		/// <returns>The full name of the plug-in.</returns>
		public override string GetModuleFullName(int languageID)
		{ return(CombinedSpamScoreFilterTextResource.GetText(languageID, CombinedSpamScoreFilterTextResource.TextIDModuleFullName)); }
		
		#endregion

		#region ISettingsAccess Overrides
		/// <summary>
		/// Causes the settings to be reloaded.
		/// </summary>
		protected override void LoadSettingsCallback(sw_common_plugin_client_filter.IMailFilterSettings settings)
		{ LoadSettingsCallback(settings as CombinedSpamScoreFilterSettings); }

		/// <summary>
		/// Only the threshold is taken from the settings; a null or foreign settings object leaves
		/// it unchanged.
		/// </summary>
		private void LoadSettingsCallback(CombinedSpamScoreFilterSettings settings)
		{
			if(settings != null)
			{
				_filterThreshold = settings.FilterThreshold;
			}
		}
		
		#endregion

		#region ICache Members

		/// <summary>
		/// Empty function since we don't use any cache
		/// </summary>
		public override void ClearCache()
		{ }

		#endregion

	}
}
