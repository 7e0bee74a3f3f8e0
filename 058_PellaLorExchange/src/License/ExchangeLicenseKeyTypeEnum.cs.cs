/*
 * Extends the license key type enumeration with two Exchange-specific members, byte 2 as SEMServer
 * and byte 4 as VIRUSfighterServer. Its resolver maps those bytes to these instances before
 * deferring to the base list.
 */
using System;

using PellaLor.Common.Diagnostics;
using PellaLor.Common.License;

namespace PellaLor.Exchange.License
{
    [Serializable]
    public sealed class ExchangeLicenseKeyTypeEnum : LicenseKeyTypeEnum, System.Runtime.Serialization.ISerializable
    {
        private ExchangeLicenseKeyTypeEnum(Byte value, string description)
            : base(value, description)
        {
        }

        private ExchangeLicenseKeyTypeEnum(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context):base(info, context)
        {
        }

        protected new static LicenseKeyTypeEnum ResolveType(byte value)
        {
            // This hides the base method rather than overriding it, so only calls made through
            // this class see the extra values. For example, 4 returns VIRUSfighterServer, while 3
            // falls through to LicenseKeyTypeEnum.ResolveType.
            switch (value)
            {
                case 2:
                    return SEMServer;

                case 4:
                    return VIRUSfighterServer;

                default:
                    return LicenseKeyTypeEnum.ResolveType(value);
            }
        }

        public static readonly LicenseKeyTypeEnum SEMServer =
            new ExchangeLicenseKeyTypeEnum(2, "SFEXSRV");

        public static readonly LicenseKeyTypeEnum VIRUSfighterServer =
            new ExchangeLicenseKeyTypeEnum(4, "VFEXSRV");
    }
}
