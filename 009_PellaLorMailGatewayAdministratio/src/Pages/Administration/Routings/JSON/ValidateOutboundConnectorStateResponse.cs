namespace PellaLor.MailGateway.Administration.Pages.Administration.Routings.JSON
{
    using PellaLor.Common.IO.Serialization.JSON;
    using PellaLor.MailGateway.Net.Routing;

    /// <summary>
    /// Represents a validation of outbound connector state response.
    /// </summary>
    internal sealed class ValidateOutboundConnectorStateResponse : IJSONWritableObject
    {
        /// <summary>
        /// The routing state.
        /// </summary>
        private readonly RoutingStateEnum _state;

        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="ValidateOutboundConnectorStateResponse"/> class.
        /// </summary>
        /// <param name="state">The state.</param>
        internal ValidateOutboundConnectorStateResponse(RoutingStateEnum state)
        {
            _state = state;
        }

        /// <summary>
        /// Serializes this object using the specified writer.
        /// </summary>
        /// <param name="writer">The writer to use for serialization.</param>
        public void JsonSerialize(JsonWriter writer)
        {
            // The state is sent as its integer value, so the client must use the same numbering as
            // RoutingStateEnum.
            writer.Serialize(
                new JsonAttributeSerializer[]
                    {
                        writer.CreateAttributeSerializer("State", (int) _state, true)
                    });
        }
    }
}
