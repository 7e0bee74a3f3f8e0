/*
 * Filters mail by the sender's IP address against a global whitelist and blacklist taken from the
 * loaded settings. FilterMessageCallback checks the whitelist first and then the blacklist, and
 * sets the result, a marker header, a reason and a score. The same whitelist is offered to other
 * code through a solution event: InitializeMailFilterCallback subscribes the handler under this
 * filter's event tag, and IsIPAddressWhitelistedInternal fires that tag and reads the answer back
 * from the event args. Settings replace the default empty set only when LoadSettingsCallback
 * receives an IPAddressFilterSettings.
 */
using System;
using System.Net;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Distributed.Messaging.Commands;
using PellaLor.Common.Platform;
using PellaLor.Common.Policy.Filter.IPAddress.Datatypes;
using PellaLor.Common.Threading;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Policy.Filter.IPAddress
{
	public abstract class IPAddressFilterBase : MailFilter
	{
		#region Private constants

		private static readonly Guid POLICY_PLUGIN_GROUP_GUID = new Guid( "{581E7DD3-DE29-462E-97C6-7A2CED3F88FE}" );

		private const string EVENTTAG_IS_IPADDRESS_WHITELISTED = "IPADDRESSFILTER_IS_IPADDRESS_WHITELISTED";

		#endregion

		#region Private static variables

		/// <summary>
		/// Static, so one cached answer is shared by every instance of every subclass; Unknown
		/// means the host type has not yet been resolved.
		/// </summary>
		private static TriState _pluginAllowed = TriState.Unknown;

		#endregion
		
		#region Private member variables

		/// <summary>
		/// Starts as a default settings object so filtering and whitelist checks have settings to
		/// read before any settings load.
		/// </summary>
		private IPAddressFilterSettings _settings = new IPAddressFilterSettings();

		private readonly IPAddressFilterInformationProvider _informationProvider;

		#endregion

		#region Constructors and event callbacks

		protected IPAddressFilterBase(MailFilterInformationProviderBase informationProvider)
		{
			// The cast uses as, so a provider of any other type leaves this null and
			// InformationProvider then returns null.
			_informationProvider = informationProvider as IPAddressFilterInformationProvider;
		}

		protected override void InitializeMailFilterCallback()
		{
			// The tag is published before the handler is subscribed to it.
			SolutionEventPool.Current.Publish( GetMailFilterEventTag( EVENTTAG_IS_IPADDRESS_WHITELISTED ) );
			SolutionEventPool.Current.Subscribe( GetMailFilterEventTag( EVENTTAG_IS_IPADDRESS_WHITELISTED ), new EventHandler( OnIsIPAddressWhitelisted ) );

			base.InitializeMailFilterCallback();
		}

		protected override void UninitializeMailFilterCallback()
		{
			// A new delegate instance still removes the earlier subscription, because delegates
			// compare equal when their target and method match.
			SolutionEventPool.Current.Unsubscribe( GetMailFilterEventTag( EVENTTAG_IS_IPADDRESS_WHITELISTED ), new EventHandler( OnIsIPAddressWhitelisted ) );

			base.UninitializeMailFilterCallback();
		}

		#endregion

		#region MailFilter members

		public override Guid PolicyPluginGroupGuid
		{
			get
			{
				return POLICY_PLUGIN_GROUP_GUID;
			}
		}

        public override bool PluginAllowed
        {
            get
            {
                // If resolving the host type throws, the exception is swallowed and the field
                // stays Unknown, so the next read tries again and this read returns false.
                if (_pluginAllowed == TriState.Unknown)
                {
                    try
                    {
                        switch (ObjectContainer.ResolveSingleton<ProductHostTypeResolver>(true).ProductHostType)
                        {
                            case ProductHostTypeEnum.ESKD:
                            case ProductHostTypeEnum.ESOD:
                            case ProductHostTypeEnum.PPE_Server:
                            case ProductHostTypeEnum.PPE_Client_Netbox:
                            case ProductHostTypeEnum.PPE_Client_CPE:
                            case ProductHostTypeEnum.Houston:
                            case ProductHostTypeEnum.HoustonCPE:
                            case ProductHostTypeEnum.WLMO:
                                _pluginAllowed = TriState.True;
                                break;
                            default:
                                _pluginAllowed = TriState.False;
                                break;
                        }
                    }
                    catch (Exception) { }
                }

                return _pluginAllowed == TriState.True;
            }
        }

		public override MailFilterInformationProviderBase InformationProvider
		{
			get
			{
				return _informationProvider;
			}
		}

		protected override void FilterMessageCallback(IMailFilterTransaction transaction)
		{
			// Accept is set first so that every early return, and a sender on neither list, ends
			// as Accept.
			transaction.FilterResult.Result = MailFilterResponseEnum.Accept;

			MailFilterSenderData senderData = transaction.SenderData;
			if ( senderData == null || senderData.SenderIPAddress.Equals(System.Net.IPAddress.None) )
			{
				// Hmm, how did you manage to specify the sender as none(noone)?
				transaction.CacheFilterResult = MailFilterCacheFilterResultEnum.No;
				return;
			}

			// From here on the result may be cached, including when filtering is turned off.
			transaction.CacheFilterResult = MailFilterCacheFilterResultEnum.Yes;

			if ( _settings.DoFiltering )
			{
				System.Net.IPAddress senderIPAddress = senderData.SenderIPAddress;

				// The whitelist is checked first, so an address on both lists is accepted as
				// whitelisted and never rejected.
				if ( CheckIPAddress( _settings.GlobalWhiteList, senderIPAddress ) )
				{
					transaction.FilterResult.MailHeaders.Add( new Net.Mail.Mime.MailHeaderItem( "X-PellaLor-IPAddress-Filter", "Whitelisted" ) );
					transaction.FilterResult.Result = MailFilterResponseEnum.WhitelistAccepted;
					transaction.FilterResult.Reason = "Sender IP-address Accepted (" + senderIPAddress.ToString() + " whitelisted)";
				}
				else
				{
					if ( CheckIPAddress( _settings.GlobalBlackList, senderIPAddress ) )
					{
						transaction.FilterResult.MailHeaders.Add( new Net.Mail.Mime.MailHeaderItem( "X-PellaLor-IPAddress-Filter", "Blacklisted" ) );
						transaction.FilterResult.Result = MailFilterResponseEnum.Reject;
						transaction.FilterResult.Reason = "Sender IP-address Not Accepted (" + senderIPAddress.ToString() + " blacklisted)";
						transaction.FilterResult.Score = 100;
					}
				}
			}
		}

		/// <summary>
		/// Linear scan that stops at the first entry that matches; an empty array gives false.
		/// </summary>
		private static bool CheckIPAddress( IExIPAddressEntry[] entries, System.Net.IPAddress senderIP )
		{
			int len = entries.Length;
			for ( int i = 0; i != len; i++ )
			{
				if ( entries[i].CheckIPAddress( senderIP ) )
				{
					return true;
				}
			}
			return false;
		}

		protected static bool IsIPAddressWhitelistedInternal( Guid policyGuid, Guid moduleGuid, MailFilterSenderData senderData )
		{
			FeedbackObjectEventArgs args = new FeedbackObjectEventArgs( senderData );

			// The tag is built from the caller's policy and module GUIDs, so only the filter
			// instance subscribed under that tag answers; with no subscriber FeedbackResult stays
			// null and the method returns false.
			SolutionEventPool.Current.FireEvent( GetMailFilterEventTag( policyGuid, moduleGuid, EVENTTAG_IS_IPADDRESS_WHITELISTED ), args );
			return ( args.FeedbackResult != null && (bool)args.FeedbackResult );
		}

		/// <summary>
		/// Ignores events whose args are not FeedbackObjectEventArgs or carry no
		/// MailFilterSenderData in Result, leaving FeedbackResult unset.
		/// </summary>
		private void OnIsIPAddressWhitelisted( object sender, EventArgs e )
		{
			FeedbackObjectEventArgs args = e as FeedbackObjectEventArgs;

			if ( args != null )
			{
				MailFilterSenderData senderData = args.Result as MailFilterSenderData;

				if ( senderData != null )
				{
					args.FeedbackResult = OnIsIPAddressWhitelisted( senderData );
				}
			}
		}

		/// <summary>
		/// Reads only the global whitelist and does not look at DoFiltering.
		/// </summary>
		protected bool OnIsIPAddressWhitelisted( MailFilterSenderData senderData )
		{
			return CheckIPAddress( _settings.GlobalWhiteList, senderData.SenderIPAddress );
		}

		protected override void LoadSettingsCallback( IMailFilterSettings settings )
		{
			IPAddressFilterSettings ipFilterSettings = settings as IPAddressFilterSettings;
			this.LoadSettingsCallback( ipFilterSettings );
		}

		private void LoadSettingsCallback( IPAddressFilterSettings settings )
		{
			// A null argument, including settings of another type, keeps the settings already
			// held.
			if ( settings != null )
			{
				_settings = settings;
			}
		}

		/// <summary>
		/// Request the filter to clear any cached data.
		/// </summary>
		public override void ClearCache()
		{
		}

		public override Guid UpdateModuleGUID
		{
			get
			{
				return FilterCommonConfiguration.UPDATE_MODULE_GUID;
			}
		}

		public override string GetModuleDescription( int languageID )
		{
			return IPAddressFilterTextResource.GetText( languageID, 1 );
		}

		public override string GetModuleFullName( int languageID )
		{
			return IPAddressFilterTextResource.GetText( languageID, 0 );
		}

		#endregion
	}
}
