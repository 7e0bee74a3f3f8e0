/*
 * Inbound form of the IP address filter, bound to its own module GUID and to one information
 * provider shared by all instances. IsIPAddressWhitelisted lets other code ask, for a given
 * policy, whether the inbound filter whitelists a sender. ShouldGreylist answers WhitelistAccepted
 * for whitelisted senders and Accept for all others, and MayGreylist is always false.
 */
using System;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.Filter.IPAddress.Inbound
{
    public sealed class IPAddressFilter : IPAddressFilterBase, ISmtpMailFilter
	{
		#region Constants

		internal const string SW_MODULE_GUID = "{D82CD84B-A586-44bd-ABF1-7A6E6CC8FD61}";

		internal static readonly Guid MODULE_GUID = new Guid( SW_MODULE_GUID );

		#endregion

		#region Private internal static read-only variables

		private static readonly IPAddressFilterInformationProvider _informationProvider = new IPAddressFilterInformationProvider( MailDirectionEnum.Inbound, MODULE_GUID );

		#endregion

		#region Constructors and event callbacks

		public IPAddressFilter()
			: base( _informationProvider )
		{
		}

		#endregion

		#region IPAddressFilterBase members

		public override Guid ModuleGUID
		{
			get
			{
				return MODULE_GUID;
			}
		}

        public static bool IsIPAddressWhitelisted(Guid policyGuid, MailFilterSenderData senderData)
		{
			// Passes this class's MODULE_GUID so the event reaches the inbound filter subscribed
			// for that policy.
			return IsIPAddressWhitelistedInternal( policyGuid, MODULE_GUID, senderData );
		}

		public MailFilterResponseEnum ShouldGreylist(IPluginUser user, IMailFilterUserSettings userSettings, MailFilterSenderData senderData)
		{
			// Uses the current global whitelist even when DoFiltering is off.
			if ( !OnIsIPAddressWhitelisted( senderData ) )
			{
				return MailFilterResponseEnum.Accept;
			}
			return MailFilterResponseEnum.WhitelistAccepted;
		}

		public bool MayGreylist
		{
			get { return false; }
		}

		#endregion
	}
}
