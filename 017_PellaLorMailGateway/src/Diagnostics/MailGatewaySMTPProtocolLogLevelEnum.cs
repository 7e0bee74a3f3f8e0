/*
 * Defines the SMTP protocol log levels as a class backed by a uint, with three shared named
 * instances for the values 0, 1 and 2. The | and & operators combine two levels by their numeric
 * values. The uint conversion also maps a number back to a level. Both go through ResolveType,
 * which returns the shared instance for 0, 1 or 2 and creates a new instance for any other value.
 */
namespace PellaLor.MailGateway.Diagnostics
{
    using System;
    using PellaLor.Common;
    using PellaLor.Common.Diagnostics;

    /// <summary>
    /// Represents SMTP protocol log level.
    /// </summary>
    public sealed class MailGatewaySMTPProtocolLogLevelEnum : UIntEnum
    {
        /// <summary>
        /// Constructor
        /// </summary>
        private MailGatewaySMTPProtocolLogLevelEnum(uint value, string description)
            : base(value, description)
        {
        }

        public static readonly MailGatewaySMTPProtocolLogLevelEnum adUnspecified = new MailGatewaySMTPProtocolLogLevelEnum(0, "adUnspecified");

        public static readonly MailGatewaySMTPProtocolLogLevelEnum adSMTPInbound = new MailGatewaySMTPProtocolLogLevelEnum(1, "adSMTPInbound");

        public static readonly MailGatewaySMTPProtocolLogLevelEnum adSMTPOutbound = new MailGatewaySMTPProtocolLogLevelEnum(2, "adSMTPOutbound");

        #region operators overloading

#pragma warning disable CS0660,CS0661
        public static MailGatewaySMTPProtocolLogLevelEnum operator |(MailGatewaySMTPProtocolLogLevelEnum a, MailGatewaySMTPProtocolLogLevelEnum b)
        {
            // Example: adSMTPInbound | adSMTPOutbound gives 1 | 2 = 3, which matches no named
            // case, so a new instance described as "Resolved:3" is returned. A null operand fails
            // on the Value access.
            return ResolveType(a.Value | b.Value);
        }

        public static MailGatewaySMTPProtocolLogLevelEnum operator &(MailGatewaySMTPProtocolLogLevelEnum a, MailGatewaySMTPProtocolLogLevelEnum b)
        {
            // Example: adSMTPInbound & adSMTPOutbound gives 1 & 2 = 0, which resolves to the
            // shared adUnspecified instance.
            return ResolveType(a.Value & b.Value);
        }
#pragma warning restore CS0660,CS0661

        public static implicit operator uint(MailGatewaySMTPProtocolLogLevelEnum a)
        {
            return a.Value;
        }

        public static implicit operator MailGatewaySMTPProtocolLogLevelEnum(uint a)
        {
            // Any uint converts without error. Values other than 0, 1 and 2 produce a fresh object
            // on each conversion rather than a shared field.
            return ResolveType(a);
        }

        /// <summary>
        /// Resolve <see cref="UIntEnum"/> type.
        /// </summary>
        /// <param name="a">value</param>
        /// <returns><see cref="MailGatewaySMTPProtocolLogLevelEnum"/></returns>
        private static MailGatewaySMTPProtocolLogLevelEnum ResolveType(uint a)
        {
            switch (a)
            {
                case 0x00:
                    return MailGatewaySMTPProtocolLogLevelEnum.adUnspecified;

                case 0x01:
                    return MailGatewaySMTPProtocolLogLevelEnum.adSMTPInbound;

                case 0x02:
                    return MailGatewaySMTPProtocolLogLevelEnum.adSMTPOutbound;

                default:
                    // Unmatched values, such as combined flags, keep their number and get a
                    // description built from it.
                    return new MailGatewaySMTPProtocolLogLevelEnum(a, Convert.ToString("Resolved:" + a));
            }
        }

        /// <summary>
        /// Resolve <see cref="UIntEnum"/> type.
        /// </summary>
        /// <param name="a">value</param>
        /// <returns><see cref="MailGatewaySMTPProtocolLogLevelEnum"/></returns>
        private static MailGatewaySMTPProtocolLogLevelEnum ResolveType(MailGatewaySMTPProtocolLogLevelEnum a)
        {
            return ResolveType(a.Value);
        }

        #endregion operators overloading
    }
}
