namespace PellaLor.MailGateway.Diagnostics
{
    using System;
    using System.Runtime.Serialization;
    using PellaLor.Common.Diagnostics;
    using PellaLor.Common.IO.Serialization;
    using PellaLor.Common.Plugin.v1;
    using PellaLor.Common.IO.Serialization.JSON;

    /// <summary>
    /// Represents to user the settings relate to diagnostics logging.
    /// </summary>
    [Serializable]
    public sealed class MailGatewayDiagnosticsSettings : DiagnosticsSettings, IMailGatewayDiagnosticsSettings
    {
        /// <summary>
        /// Settings for optional SMTP protocol diagnostics logging.
        /// </summary>
        private ISettings protocolLogSettings;

        #region ctor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="MailGatewayDiagnosticsSettings"/> class.
        /// </summary>
        public MailGatewayDiagnosticsSettings()
        {
            // The field is never null after construction, so code that reads ProtocolLogSettings
            // can use it without a null check unless a caller sets null.
            this.protocolLogSettings = new MailGatewaySMTPProtocolLogSettings();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MailGatewayDiagnosticsSettings"/> class.
        /// </summary>
        /// <param name="info"><see cref="SerializationInfo"/>.</param>
        /// <param name="context"><see cref="StreamingContext"/>.</param>
        public MailGatewayDiagnosticsSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The base constructor does not restore this field, so a default instance is created
            // here. Without it the field would stay null after runtime deserialization.
            this.protocolLogSettings = new MailGatewaySMTPProtocolLogSettings();
        }

        #endregion ctor(s)

        #region public member(s)

        /// <summary>
        /// Serialize the object.
        /// </summary>
        /// <param name="writer"><see cref="SerializationWriter"/>.</param>
        public override void SerializeObjectData(SerializationWriter writer)
        {
            base.SerializeObjectData(writer);
            // The protocol settings are written after the base data. DeserializeObjectData must
            // read in the same order.
            writer.WriteObject(this.protocolLogSettings);
        }

        /// <summary>
        /// Deserialize the object.
        /// </summary>
        /// <param name="reader"><see cref="SerializationReader"/>.</param>
        public override void DeserializeObjectData(SerializationReader reader)
        {
            base.DeserializeObjectData(reader);
            // The "as" cast yields null if the stored object is of another type, and null is then
            // kept. The JSON path replaces null with a default, but this path does not.
            this.protocolLogSettings = reader.ReadObject() as MailGatewaySMTPProtocolLogSettings;
        }

        #endregion public member(s)

        #region IDiagnosticsSettings member(s)

        /// <summary>
        /// Gets or sets the settings related to SMTP protocol log settings.
        /// </summary>
        public ISettings ProtocolLogSettings
        {
            get { return this.protocolLogSettings; }
            // The setter accepts any ISettings, including null. The binary and JSON writers
            // serialize whatever is stored here.
            set { this.protocolLogSettings = value; }
        }

        protected override JsonAttributeDeserializer[] GetJsonAttributeDeserializers(JsonReader reader)
        {
            // If the "Protocol" entry is missing or null, a fresh default is used, so JSON loading
            // never leaves this field null.
            return new JsonAttributeDeserializer[] {
                reader.CreateAttributeDeserializer<MailGatewaySMTPProtocolLogSettings>("Protocol", v => this.protocolLogSettings = v ?? new MailGatewaySMTPProtocolLogSettings(), nothrow : true),
            };
        }

        /// <summary>
        /// The "Protocol" name must match the deserializer above, or saved settings will not load
        /// back.
        /// </summary>
        protected override JsonAttributeSerializer[] GetJsonAttributeSerializers(JsonWriter writer)
        {
            return new JsonAttributeSerializer[] {
                writer.CreateAttributeSerializer<ISettings>("Protocol", this.protocolLogSettings, nothrow : true),
            };
        }
        #endregion IDiagnosticsSettings member(s)
    }
}
