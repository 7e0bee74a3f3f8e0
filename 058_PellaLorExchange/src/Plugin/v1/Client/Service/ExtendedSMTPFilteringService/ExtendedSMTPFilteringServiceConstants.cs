using System;
using System.Linq;
using PellaLor.Common;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService
{
	/// <summary>
	/// Constants for the ExtendedSMTPFilteringService module
	/// </summary>
	internal static class ExtendedSMTPFilteringServiceConstants
	{
		/// <summary>
		/// The GUID of the module
		/// </summary>
		private const string SW_MODULE_GUID = "{8AEFF663-7E5A-4C81-9BC7-A907BCEEE4BC}";

		/// <summary>
		/// The limiter for the purpose of reporting SPAM. If the score is above this value, no reporting will be performed. It is just a safeguard against possibly spoofed spam score headers (e.g. claiming a legit email has an extremely high spam score in order to get him reported)
		/// </summary>
		internal const uint ONLY_REPORT_IF_BELOW_SPAM_SCORE = 70;

		/// <summary>
		/// The constant value of the GetRoutingEmailAddress command
		/// </summary>
		internal const string PROCESSEXTENDEDSMTPFILTERINGCOMMAND_GET_ROUTING_EMAIL_ADDRESS = "GetRoutingEmailAddress";

		/// <summary>
		/// The constant value of the GetExtendedFilteringState command
		/// </summary>
		internal const string PROCESSEXTENDEDSMTPFILTERINGCOMMAND_GET_EXTENDED_FILTERING_STATE = "GetExtendedSMTPFilteringState";

		/// <summary>
		/// The constant value of the GreyListMessage command
		/// </summary>
		internal const string PROCESSEXTENDEDSMTPFILTERINGCOMMAND_GREY_LIST_MESSAGE = "GreyListEmail";

		/// <summary>
		/// The constant value of the ReportEmail command
		/// </summary>
		internal const string PROCESSEXTENDEDSMTPFILTERINGCOMMAND_REPORT_EMAIL = "ReportEmail";

		/// <summary>
		/// The constant value of the GetStatistics command
		/// </summary>
		internal const string PROCESSEXTENDEDSMTPFILTERINGCOMMAND_GET_STATISTICS = "GetStatistics";

		/// <summary>
		/// The constant value of the GetMailEnabledEntityList command
		/// </summary>
		internal const string PROCESSEXTENDEDSMTPFILTERINGCOMMAND_GET_MAILENABLED_ENTITY_LIST = "GetMailEnabledEntityList";

		/// <summary>
		/// The constant value of the default grey listing accept sender time
		/// </summary>
		internal const int DEFAULT_GREY_LISTING_ACCEPT_SENDER_MINUTES = 5;
		
		/// <summary>
		/// Stored greylisting outbound information will be purged from the database after this number of minutes
		/// </summary>
		internal const int GREY_LISTING_RETENTION_MINUTES = 120;

		/// <summary>
		/// The module version information
		/// </summary>
		internal const string MODULE_VERSION = "1.0.0.0";

		/// <summary>
		/// Tab IDs
		/// </summary>
		public const string TABID = "eSmtpTabID";
		/// <summary>
		/// Intelligent routing tab id
		/// </summary>
		public const int TABID_INTELLIGENT_ROUTING = 0;
		/// <summary>
		/// Wildcard address tab id
		/// </summary>
		public const int TABID_WILDCARD_ADDRESS = 1;
		/// <summary>
		/// Catchall tab id
		/// </summary>
		public const int TABID_CATCHALL = 2;
		/// <summary>
		/// Honeypot tab id
		/// </summary>
		public const int TABID_HONEYPOT = 3;
		/// <summary>
		/// Statistics tab id
		/// </summary>
		public const int TABID_STATISTICS = 4;
		/// <summary>
		/// Help tab id
		/// </summary>
		public const int TABID_HELP = 5;

		/// <summary>
		/// The honeypot manager's report connection check interval
		/// </summary>
		internal const int HONEYPOT_MANAGER_REPORT_CHECK_MINUTES_INTERVAL = 5;
		/// <summary>
		/// The honeypot manager's report connection response timeout
		/// </summary>
		internal const int HONEYPOT_MANAGER_REPORT_TIMEOUT_MINUTES = 900; // = 15 hours

		/// <summary>
		/// Whether the NDR suppression of the honeypot is available. This is a hard-set constant to make disablement or upgrades possible.
		/// </summary>
		internal const bool HONEYPOT_SUPPRESS_NDR_AVAILABLE = true;

		/// <summary>
		/// Whether the honeypot function is available. This is a hard-set constant to make disablement or upgrades possible.
		/// </summary>
		internal const bool HONEYPOT_AVAILABLE = true;

		/// <summary>
		/// The maximum allowed distance (miscount of letters) for using Intelligent Routing
		/// </summary>
		internal const int INTELLIGENT_ROUTING_MAX_ALLOWED_DISTANCE = 2;

		/// <summary>
		/// The minimum allowed mailbox length for using Intelligent Routing
		/// </summary>
		internal const int INTELLIGENT_ROUTING_MINIMUM_MAILBOX_LENGTH = 4;

		/// <summary>
		/// The module's GUID
		/// </summary>
		public static Guid MODULE_GUID = new Guid(SW_MODULE_GUID);
	}
}
