/*
 * Extends the enterprise activity types with the gateway's queue events. It also offers FullLog,
 * which combines those types with the inherited ones, and ResolveType, which maps raw values back
 * to these instances.
 */
using PellaLor.Common.Diagnostics;
using PellaLor.Enterprise.Diagnostics;

namespace PellaLor.MailGateway.Diagnostics
{
	#region Declaration

	/// <summary>
	/// Summary description for MailGatewayActivityTypeEnum.
	/// </summary>
	public sealed class MailGatewayActivityTypeEnum
		: EnterpriseActivityTypeEnum
	{
		/// <summary>
		/// Each value is a single bit, 0x8000 and 0x10000, so both can be joined with | in FullLog.
		/// </summary>
		public static readonly ActivityTypeEnum MessageDequeued = new MailGatewayActivityTypeEnum(0x00008000, @"MessageDequeued");
		public static readonly ActivityTypeEnum MessageEnqueued = new MailGatewayActivityTypeEnum(0x00010000, @"MessageEnqueued");

		public static ActivityTypeEnum FullLog
		{
			get
			{
				// The combination is rebuilt with | on each read rather than cached.
				return	ActivityTypeEnum.Unspecified |
						ActivityTypeEnum.MessageBlocked |
						ActivityTypeEnum.MessageDeleted |
						ActivityTypeEnum.MessageIgnored |
						ActivityTypeEnum.MessageProcessed |
						ActivityTypeEnum.Plugin |
						ActivityTypeEnum.Shutdown |
						ActivityTypeEnum.Startup |
						EnterpriseActivityTypeEnum.MessageBypassed |
						MessageDequeued |
						MessageEnqueued |
						EnterpriseActivityTypeEnum.NotificationEmail |
						EnterpriseActivityTypeEnum.MessageRetry |
						EnterpriseActivityTypeEnum.IntelligentRouting |
						EnterpriseActivityTypeEnum.CatchAll |
						EnterpriseActivityTypeEnum.Greylist |
						EnterpriseActivityTypeEnum.WildcardAddress;
			}
		}

		#region Private constructor(s)

 		private MailGatewayActivityTypeEnum(uint value, string description) : base(value, description)
		{
		}

		#endregion Private constructor(s)

		#region Private methods

		private static ActivityTypeEnum ResolveType(uint value)
		{
			// Recognizes only the two values defined here and passes every other value to the base
			// resolver.
			switch (value)
			{
				case 0x00008000: return MessageDequeued;
				case 0x00010000: return MessageEnqueued;
			}
			return ActivityTypeEnum.ResolveType(value);
		}
		#endregion Private methods
	}

	#endregion Declaration
}
