using System;
using System.Runtime.Serialization;

using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Enterprise.Policy.Filter.Greylisting;

namespace PellaLor.MailGateway.Policy.Filter.Linger
{
    /// <summary>
    /// Settings of the linger filter, the gateway's greylisting: the minutes a new sender is delayed in and out of office
    /// hours, the office hours and the SPF check, as the greylisting filter of the enterprise engine keeps them. A type of its own, the one
    /// that the settings stored by earlier versions (PellaLor.Common.Policy.Filter.Linger.LingerFilterSettings) are read as.
    /// </summary>
    [Serializable]
    public sealed class LingerFilterSettings : GreylistingFilterSettings
    {
        public LingerFilterSettings()
        {
        }

        private LingerFilterSettings(LingerFilterSettings clone) : base(clone)
        {
        }

        private LingerFilterSettings(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public override IMailFilterSettings Clone()
        {
            return new LingerFilterSettings(this);
        }
    }
}
