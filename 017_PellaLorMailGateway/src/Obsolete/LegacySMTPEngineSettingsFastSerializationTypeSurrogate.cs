/*
 * Connects LegacySMTPEngineSettings to the fast serialization core. SupportsType accepts only that
 * exact type. Serialize writes the value through its own SerializeObjectData. Deserialize reads
 * the data into a temporary LegacySMTPEngineSettings and returns a new MailGatewayEngineSettings
 * that carries its two flags.
 */
using System;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.MailGateway.Obsolete
{
  [Obsolete]
  public sealed class LegacySMTPEngineSettingsFastSerializationTypeSurrogate : IFastSerializationTypeSurrogate
  {
    //For fast serialization core
    public bool SupportsType(Type type)
    {
      return (type == typeof(LegacySMTPEngineSettings));
    }

    public void Serialize(SerializationWriter writer, object value)
    {
      if (value is LegacySMTPEngineSettings)
      {
        (value as LegacySMTPEngineSettings).SerializeObjectData(writer);
      }
      else
      {
        throw new InvalidOperationException(
                    String.Format("{0} does not support Type: {1}", GetType(), value.GetType()));
      }
    }

    public object Deserialize(SerializationReader reader, Type type)
    {
      if (type == typeof(LegacySMTPEngineSettings))
      {
        LegacySMTPEngineSettings instance = new LegacySMTPEngineSettings();
        instance.DeserializeObjectData(reader);
        // The caller gets a MailGatewayEngineSettings, not the requested type. Only AdminKeepAlive
        // and EnablePerformanceCounters are copied across.
        return new MailGatewayEngineSettings()
        {
          AdminKeepAlive = instance.AdminKeepAlive,
          EnablePerformanceCounters = instance.EnablePerformanceCounters
        };

      }
      // Any type other than LegacySMTPEngineSettings is rejected with an InvalidOperationException
      // that names this surrogate and the type.
      throw new InvalidOperationException(
                  String.Format("{0} does not support Type: {1}", GetType(), type));
    }

    public void RegisterSerializationSurrogate()
    {
    }
  }
}
