using System;
using System.Runtime.Serialization;

using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Data;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.MailGateway.Obsolete
{
  /// <summary>
  /// Settings for the SPAMFace service 
  /// </summary>
  [Serializable]
  [Obsolete("Use MailGatewayEngineSettings")]
  public sealed class LegacySMTPEngineSettings : Settings, IAutomateSerialization
  {
    /// <summary>
    /// Defaults are keepalive on and performance counters off. The surrogate copies both fields
    /// into MailGatewayEngineSettings.
    /// </summary>
    private const bool DEFAULT_ADMIN_KEEPALIVE = true;
    private const bool DEFAULT_ENABLE_PERFORMANCE_COUNTERS = false;

    /// <summary>
    /// EnablePerformanceCounters
    /// </summary>
    public bool EnablePerformanceCounters = DEFAULT_ENABLE_PERFORMANCE_COUNTERS;

    /// <summary>
    /// AdminKeepAlive
    /// </summary>
    public bool AdminKeepAlive = DEFAULT_ADMIN_KEEPALIVE;

    /// <summary>
    /// Constructor
    /// </summary>
    public LegacySMTPEngineSettings()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LegacySMTPEngineSettings"/> class.
    /// </summary>
    /// <param name="info"></param>
    /// <param name="context"></param>
    /// <remarks>
    /// Required by the runtime  serializer
    /// </remarks>
    public LegacySMTPEngineSettings(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    /// <summary>
    /// Registers the fast-serialization surrogate, which turns stored instances of this type into
    /// MailGatewayEngineSettings when they are read.
    /// </summary>
    public override void RegisterSerializationSurrogate()
    {
      // Register Surrogates
      SerializationWriter.TypeSurrogates.Add(new LegacySMTPEngineSettingsFastSerializationTypeSurrogate());
    }
  }
}
