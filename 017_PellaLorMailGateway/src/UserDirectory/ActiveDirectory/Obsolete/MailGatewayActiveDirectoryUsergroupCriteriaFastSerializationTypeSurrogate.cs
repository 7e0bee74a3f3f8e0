using System;

namespace PellaLor.MailGateway.UserDirectory.ActiveDirectory.Obsolete
{
    /// <summary>
    ///     Represents a special MailGatewayActiveDirectoryUsergroupCriteria serialization type surrogate.
    /// </summary>
    [Obsolete]
    public sealed class MailGatewayActiveDirectoryUsergroupCriteriaFastSerializationTypeSurrogate : Common.IO.Serialization.IFastSerializationTypeSurrogate
    {
        #region Constructor

        #region MailGatewayActiveDirectoryUsergroupCriteriaFastSerializationTypeSurrogate()
        /// <summary>
        ///     Instantiates a new instance of this class.
        /// </summary>
        public MailGatewayActiveDirectoryUsergroupCriteriaFastSerializationTypeSurrogate() { }
        #endregion

        #endregion


        #region SupportsType

        #region SupportsType
        /// <summary>
        ///     Determines if this surrogate supports the type.
        /// </summary>
        /// <param name="type">Type to check</param>
        /// <returns>true if this surrogate supports the type; false otherwise.</returns>
        public bool SupportsType(Type type)
        {
            // Only an exact type match is accepted, so the newer criteria type is not handled by
            // this surrogate.
            return (type == typeof(MailGatewayActiveDirectoryUsergroupCriteria));
        }
        #endregion

        #endregion

        #region Serialize

        #region Serialize
        /// <summary>
        ///     Serializes this type of objects.
        /// </summary>
        /// <param name="writer">Serialization writer to use.</param>
        /// <param name="value">Value to serialize.</param>
        public void Serialize(Common.IO.Serialization.SerializationWriter writer, object value)
        {
            // Writing uses the old layout, so data written here can be read back by Deserialize
            // below.
            if (value is MailGatewayActiveDirectoryUsergroupCriteria) {
                (value as MailGatewayActiveDirectoryUsergroupCriteria).SerializeObjectData(writer);
            } else {
                throw new InvalidOperationException(string.Format("{0} does not support Type: {1}", base.GetType(), value.GetType()));
            }
        }
        #endregion

        #endregion

        #region Deserialize

        #region Deserialize
        /// <summary>
        ///     Deserializes the type of object.
        /// </summary>
        /// <param name="reader">Serialization reader to use.</param>
        /// <param name="type">Type of value to deserialize.</param>
        /// <returns>The deserialized value.</returns>
        public object Deserialize(Common.IO.Serialization.SerializationReader reader, Type type)
        {
            if (type == typeof(MailGatewayActiveDirectoryUsergroupCriteria))
            {
                // The old class is used only to read the stored layout and is never returned.
                MailGatewayActiveDirectoryUsergroupCriteria tmp = new MailGatewayActiveDirectoryUsergroupCriteria();
                tmp.DeserializeObjectData(reader);

                // This is the migration step: a caller asking for the old type receives an
                // EnterpriseActiveDirectoryUsergroupCriteria, filled through its LDAPCriterias
                // property with the pairs just read.
                return(new Enterprise.UserDirectory.ActiveDirectory.Obsolete.EnterpriseActiveDirectoryUsergroupCriteria()
                {
                    LDAPCriterias = tmp.LDAPCriterias
                });
            } else {
                // Any other type is rejected rather than read, because this layout is only known
                // for the old criteria type.
                throw new InvalidOperationException(string.Format("{0} does not support Type: {1}", base.GetType(), type));
            }
        }
        #endregion

        #endregion

        #region RegisterSerializationSurrogate

        #region RegisterSerializationSurrogate
        /// <summary>
        ///     Register the serialization surrogate to this types serializer in order to avoid recursion / circular dependency.
        /// </summary>
        public void RegisterSerializationSurrogate() { }
        #endregion

        #endregion
    }
}
