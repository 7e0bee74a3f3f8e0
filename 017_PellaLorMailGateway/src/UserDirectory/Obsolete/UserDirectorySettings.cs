using System;
using System.Runtime.Serialization;
using System.Resources;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Data;

namespace PellaLor.MailGateway.UserDirectory.Obsolete
{
  /// <summary>
  /// Represents the settings for a user directory.
  /// </summary>
  [Serializable]
  [System.Obsolete]
  public abstract class UserDirectorySettings : Settings
  {
    #region Constructors & destructor

    /// <summary>
    /// Initializes a new instance of the <see cref="UserDirectorySettings"/> class.
    /// </summary>
    protected UserDirectorySettings()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="UserDirectorySettings"/> class.
    /// </summary>
    /// <param name="info">Serialized data.</param>
    /// <param name="context">Serialization context.</param>
    protected UserDirectorySettings(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    #endregion

    #region Methods

    /// <summary>
    /// Loads the settings from the datastore.
    /// </summary>
    internal abstract void LoadFromDatastore();

    /// <summary>
    /// Saves the settings to the datastore.
    /// </summary>
    internal abstract void SaveToDatastore();

    #endregion
  }
}
