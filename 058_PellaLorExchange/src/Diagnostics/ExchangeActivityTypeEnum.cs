using System.Diagnostics;

using PellaLor.Common.Diagnostics;
using PellaLor.Enterprise.Diagnostics;

namespace PellaLor.Exchange.Diagnostics
{
    /// <summary>
    /// Activity types used by the Exchange activity log.
    /// </summary>
    public sealed class ExchangeActivityTypeEnum : EnterpriseActivityTypeEnum
    {
        /// <summary>
        /// Initializes a new instance of the ExchangeActivityTypeEnum class.
        /// </summary>
        /// <param name="value">Numeral identifier of the ExchangeActivityTypeEnum.</param>
        /// <param name="description">Descriptor of the ExchangeActivityTypeEnum.</param>
        private ExchangeActivityTypeEnum(uint value, string description)
            : base(value, description) {
        }

        /// <summary>
        /// Gets an instance of the class ExchangeActivityTypeEnum in the status TransportRegistration.
        /// </summary>
        public static readonly ActivityTypeEnum TransportRegistration = new ExchangeActivityTypeEnum(32768, "TransportRegistration");

        /// <summary>
        /// Gets an instance of the class ActivityTypeEnum in the status: FullLog.
        /// </summary>
        /// <remarks>FullLog contains all the activitytypes that can be used to log in the Exchange plugin.</remarks>
        public static ActivityTypeEnum FullLog {
            get {
                // Recomputed on every get by OR-ing the flags together. A new activity type must
                // be added both here and in ResolveType, or it is left out of the full log.
                return Unspecified |
                    ActivityTypeEnum.MessageBlocked |
                    ActivityTypeEnum.MessageDeleted |
                    ActivityTypeEnum.MessageIgnored |
                    ActivityTypeEnum.MessageProcessed |
                    ActivityTypeEnum.Plugin |
                    ActivityTypeEnum.Shutdown |
                    ActivityTypeEnum.Startup |
                    MessageBypassed |
                    NotificationEmail |
                    MessageRetry |
                    TransportRegistration |
                    IntelligentRouting |
                    CatchAll |
                    Greylist |
                    WildcardAddress;
            }
        }

        /// <summary>
        /// Verifies that the numeral value of an ActivityType is indeed a valid ActivityType.
        /// </summary>
        /// <param name="value">Numeral value of ActivityType.</param>
        /// <returns>A valid ActivityType.</returns>
        protected static new ActivityTypeEnum ResolveType(uint value) {
            // Static and declared new, so it hides the base method. Calls made through
            // EnterpriseActivityTypeEnum never reach this switch.
            switch(value) {
                // 32768 is 0x8000, bit 15 alone. It must equal the value given to
                // TransportRegistration, or 32768 falls through to the base resolver.
                case 32768:
                    return TransportRegistration;
                default:
                    return EnterpriseActivityTypeEnum.ResolveType(value);
            }
        }
    }
}
