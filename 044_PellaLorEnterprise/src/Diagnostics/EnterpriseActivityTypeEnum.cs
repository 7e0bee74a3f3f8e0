/*
 * Adds enterprise activity types on top of ActivityTypeEnum, each a single static instance whose
 * value is one bit from bit 8 to bit 14. ResolveType maps a raw value back to its instance and
 * hands unknown values to the base class.
 */
using PellaLor.Common.Diagnostics;

namespace PellaLor.Enterprise.Diagnostics
{
    public class EnterpriseActivityTypeEnum : ActivityTypeEnum
    {
    	
    	/// <summary>
    	/// Each value is a distinct single bit, from 256 here up to 16384 for WildcardAddress; a
    	/// new type needs a matching case in ResolveType.
    	/// </summary>
    	public static readonly ActivityTypeEnum NotificationEmail = new EnterpriseActivityTypeEnum(1 << 8, "NotificationEmail");
    	public static readonly ActivityTypeEnum MessageBypassed = new EnterpriseActivityTypeEnum(1 << 9, "MessageBypassed");
        public static readonly ActivityTypeEnum MessageRetry = new EnterpriseActivityTypeEnum(1 << 10, "MessageRetry");
        public static readonly ActivityTypeEnum IntelligentRouting = new EnterpriseActivityTypeEnum(1 << 11, "IntelligentRouting");
        public static readonly ActivityTypeEnum CatchAll = new EnterpriseActivityTypeEnum(1 << 12, "CatchAll");
        public static readonly ActivityTypeEnum Greylist = new EnterpriseActivityTypeEnum(1 << 13, "Greylist");
        public static readonly ActivityTypeEnum WildcardAddress = new EnterpriseActivityTypeEnum(1 << 14, "WildcardAddress");
        // the names the Exchange administration's older logging page gives two of them
        public static readonly ActivityTypeEnum adNotificationEmail = NotificationEmail;
        /// <summary>
        /// Static initializers run in textual order, so these aliases must stay below the fields
        /// they copy or they would hold null. They are the same instances as NotificationEmail and
        /// MessageRetry.
        /// </summary>
        public static readonly ActivityTypeEnum adMessageRetry = MessageRetry;


		protected EnterpriseActivityTypeEnum(uint value, string description) : base(value, description)
		{
		}

		/// <summary>
		/// Hides the base method rather than overriding it, so only calls made through this type
		/// reach these cases. For example, 4096 (1 &lt;&lt; 12) returns CatchAll, while 8 falls
		/// through to ActivityTypeEnum.ResolveType.
		/// </summary>
		protected new static ActivityTypeEnum ResolveType(uint a)
		{
			switch (a)
			{
				case 1 << 8:
					return NotificationEmail;
					
				case 1 << 9:
					return MessageBypassed;

                case 1 << 10:
                    return MessageRetry;

                case 1 << 11:
                    return IntelligentRouting;

                case 1 << 12:
                    return CatchAll;

                case 1 << 13:
                    return Greylist;

                case 1 << 14:
                    return WildcardAddress;

				default:
					return ActivityTypeEnum.ResolveType(a);
			}
		}        
    }
}
