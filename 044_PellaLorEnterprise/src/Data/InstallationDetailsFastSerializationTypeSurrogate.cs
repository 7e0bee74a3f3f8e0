using System;
using PellaLor.Common;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Enterprise.Data
{
    /// <summary>
    /// This class is used to apply serialization on the required types
    /// using a FastSerializer.
    /// </summary>
    public sealed class InstallationDetailsFastSerializationTypeSurrogate : IFastSerializationTypeSurrogate
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InstallationDetailsFastSerializationTypeSurrogate"/> class.
        /// </summary>
        public InstallationDetailsFastSerializationTypeSurrogate()
        {
        }
        
        #region IFastSerializationTypeSurrogate Members

        /// <summary>
        /// Determines if the Type is supported for serialization.
        /// </summary>
        /// <param name="type">The Type to check.</param>
        /// <returns>true if the Type is supported; otherwise false.</returns>
        public bool SupportsType(Type type)
        {
            // Matching is by exact type equality, so a subclass of either provider base type is
            // not supported here unless it is listed itself.
            return
                    (type == typeof(MailDirectionSettingsCollection<MailFilterInformationProviderBase>)) ||
                    (type == typeof(MailDirectionSettingsCollection<PolicyActionInformationProviderBase>)) ||
                    (type == typeof(MailFilterInformationProviderBase)) ||
                    (type == typeof(PolicyActionInformationProviderBase)) ||
                    (type == typeof(InstallationDetails.PluginServiceInformation));
        }

        /// <summary>
        /// Serializes the object to the attached SerializationWriter.
        /// </summary>
        /// <param name="writer">The SerializationWriter used for serialization.</param>
        /// <param name="value">The object to be serialized.</param>
        public void Serialize(SerializationWriter writer, object value)
        {
            // Each branch compares the runtime type exactly, so a derived provider instance falls
            // through every check and ends in the exception below.
            Type valueType = value.GetType();

            if (valueType == typeof(MailDirectionSettingsCollection<MailFilterInformationProviderBase>))
            {
                (value as MailDirectionSettingsCollection<MailFilterInformationProviderBase>).SerializeObjectData(writer);
                return;
            }
            if (valueType == typeof(MailDirectionSettingsCollection<PolicyActionInformationProviderBase>))
            {
                (value as MailDirectionSettingsCollection<PolicyActionInformationProviderBase>).SerializeObjectData(writer);
                return;
            }
            if (valueType == typeof(MailFilterInformationProviderBase))
            {
                (value as MailFilterInformationProviderBase).SerializeObjectData(writer);
                return;
            }
            if (valueType == typeof(PolicyActionInformationProviderBase))
            {
                (value as PolicyActionInformationProviderBase).SerializeObjectData(writer);
                return;
            }
            if (valueType == typeof(InstallationDetails.PluginServiceInformation))
            {
                (value as InstallationDetails.PluginServiceInformation).SerializeObjectData(writer);
                return;
            }

            // Reached for any type that SupportsType would reject, and for a null value never,
            // since GetType above would already have thrown.
            throw new InvalidOperationException(string.Format("{0} does not support Type: {1}", GetType(), value.GetType()));
        }

        /// <summary>
        /// Deserializes and returns the object.
        /// </summary>
        /// <param name="reader">The SerializationReader.</param>
        /// <param name="type">The Type to be deserialized.</param>
        /// <returns>The deserialized object.</returns>
        public object Deserialize(SerializationReader reader, Type type)
        {
            // The branch order here differs from Serialize, which is harmless because each test is
            // an exact type match and at most one can succeed.
            if (type == typeof(MailDirectionSettingsCollection<MailFilterInformationProviderBase>))
            {
                // Collections are built empty first and then filled from the stream, so the
                // collection type must keep a parameterless constructor.
                MailDirectionSettingsCollection<MailFilterInformationProviderBase> data = new MailDirectionSettingsCollection<MailFilterInformationProviderBase>();
                data.DeserializeObjectData(reader);
                return data;
            }
            if (type == typeof(MailDirectionSettingsCollection<PolicyActionInformationProviderBase>))
            {
                MailDirectionSettingsCollection<PolicyActionInformationProviderBase> data = new MailDirectionSettingsCollection<PolicyActionInformationProviderBase>();
                data.DeserializeObjectData(reader);
                return data;
            }
            if (type == typeof(MailFilterInformationProviderBase))
            {
                // The provider base types are built through a constructor that takes the reader,
                // so any provider type handled here must expose such a constructor.
                return AssemblyInspector.CreateInstance(type, new object[] { reader });
            }
            if (type == typeof(InstallationDetails.PluginServiceInformation))
            {
                // Reads through the reader-taking constructor, which must consume exactly what
                // SerializeObjectData wrote.
                return new InstallationDetails.PluginServiceInformation(reader);
            }
            if (type == typeof(PolicyActionInformationProviderBase))
            {
                return AssemblyInspector.CreateInstance(type, new object[] { reader });
            }

            // Deserialize must accept the same types as SupportsType and Serialize, or data
            // written by this surrogate cannot be read back.
            throw new InvalidOperationException(string.Format("{0} does not support Type: {1}", GetType(), type));
        }

        /// <summary>
        /// Registers a new FastSerializationTypeSurrogate of this type for use with SerializationWriter
        /// and SerializationReader.
        /// </summary>
        public void RegisterSerializationSurrogate()
        {
            // Registers a new instance rather than this one; calling it more than once adds a
            // further surrogate each time.
            SerializationWriter.TypeSurrogates.Add(new InstallationDetailsFastSerializationTypeSurrogate());
        }

        #endregion
    }
}
