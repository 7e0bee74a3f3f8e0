namespace PellaLor.MailGateway.Diagnostics
{
    using System;
    using System.Runtime.Serialization;
    using PellaLor.Common.Data;
    using PellaLor.Common.IO.Serialization;
    using PellaLor.Common.IO.Serialization.JSON;
    using PellaLor.Common.Plugin.v1;

    /// <summary>
    /// Represents to user the settings relate to SMTP protocol logging.
    /// </summary>
    [Serializable]
    public sealed class MailGatewaySMTPProtocolLogSettings : Settings, IJSONSerializableObject
    {
        /// <summary>
        /// Settings for inbound log.
        /// </summary>
        public ISettings InboundLogSettings;

        /// <summary>
        /// Settings for outbound log.
        /// </summary>
        public ISettings OutboundLogSettings;

        #region ctor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="MailGatewaySMTPProtocolLogSettings"/> class.
        /// </summary>
        public MailGatewaySMTPProtocolLogSettings()
        {
            // Inbound and outbound each get their own instance. Sharing one would link the two
            // settings.
            this.InboundLogSettings = new MailGatewaySMTPLogSettings();
            this.OutboundLogSettings = new MailGatewaySMTPLogSettings();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MailGatewaySMTPProtocolLogSettings"/> class.
        /// </summary>
        /// <param name="info"><see cref="SerializationInfo"/>.</param>
        /// <param name="context"><see cref="StreamingContext"/>.</param>
        public MailGatewaySMTPProtocolLogSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The base constructor does not restore these fields, so defaults are created here.
            // Without them both fields would stay null after runtime deserialization.
            this.InboundLogSettings = new MailGatewaySMTPLogSettings();
            this.OutboundLogSettings = new MailGatewaySMTPLogSettings();
        }

        #region IJSON member(s)

        public void JsonSerialize(JsonWriter writer)
        {
            // The keys "Inbound" and "Outbound" must match those in JsonDeserialize.
            writer.Serialize(new JsonAttributeSerializer[] {
                writer.CreateAttributeSerializer<ISettings>("Inbound", this.InboundLogSettings, nothrow : true),
                writer.CreateAttributeSerializer<ISettings>("Outbound", this.OutboundLogSettings, nothrow : true)
            });
        }

        public void JsonDeserialize(JsonReader reader)
        {
            // A missing or null entry is replaced by a default, so neither field is null after
            // JSON loading. Each entry is handled on its own, so one missing key does not reset
            // the other.
            reader.Deserialize(new JsonAttributeDeserializer[] {
                reader.CreateAttributeDeserializer<MailGatewaySMTPLogSettings>("Inbound", v => this.InboundLogSettings = v ?? new MailGatewaySMTPLogSettings(), nothrow : true),
                reader.CreateAttributeDeserializer<MailGatewaySMTPLogSettings>("Outbound", v => this.OutboundLogSettings = v ?? new MailGatewaySMTPLogSettings(), nothrow : true)
            });
        }

        #endregion IJSON member(s)

        #endregion ctor(s)
    }
}
