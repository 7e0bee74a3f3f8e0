namespace PellaLor.MailGateway.Administration.Pages.Administration.Routings.JSON
{
    using PellaLor.Common.IO.Serialization.JSON;
    using PellaLor.Common.Web.Controls.Datagrid.JSON;
    using PellaLor.MailGateway.Net.Routing;

    /// <summary>
    /// Represents a routing data grid request.
    /// </summary>
    public sealed class RoutingsGridDataRequest : DataGridDataRequest
    {
        /// <summary>
        /// Holds the raw byte from the request, cast without a range check.
        /// </summary>
        private RoutingTypeEnum _routingType;

        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="RoutingsGridDataRequest"/> class.
        /// </summary>
        public RoutingsGridDataRequest()
        {
        }

        /// <summary>
        /// Tells the caller which kind of connector, inbound or outbound, to list.
        /// </summary>
        internal RoutingTypeEnum RoutingType
        {
            get
            {
                return _routingType;
            }
        }

        /// <summary>
        /// Gets the attribute deserializers.
        /// </summary>
        /// <param name="reader">The JSON reader.</param>
        /// <returns>An array with attribute deserializers.</returns>
        protected override JsonAttributeDeserializer[] GetAttributeDeserializers(JsonReader reader)
        {
            // A missing "RoutingType" attribute is read as 0.
            return new JsonAttributeDeserializer[]
                       {
                           reader.CreateAttributeDeserializer("RoutingType", this.SetRoutingType, (byte)0, true)
                       };
        }

        private void SetRoutingType(byte v)
        {
            // A byte with no matching enum member is still stored as is.
            _routingType = (RoutingTypeEnum)v;
        }
    }
}
