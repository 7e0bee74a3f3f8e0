#region Imports

using System;
using PellaLor.Common.IO.Serialization.JSON;

#endregion

namespace PellaLor.Common.Plugin.v1.Client.Filter
{
    /// <summary>
    /// Per-user counterpart of IMailFilterSettings. It is JSON-serializable and cloneable, but it
    /// is not part of the processing result cache key.
    /// </summary>
    public interface IMailFilterUserSettings : ISettings, IJSONSerializableObject, ICloneable<IMailFilterUserSettings>
    {
        /// <summary>
        /// Method to lazy initialize all settings objects so they not end up being null simply by not being initialized,
        /// before the Client MailRequestProcessor gets to it.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Validates that all required settings are set. If requried settings are missing, correct them.
        /// Normally this optimize work should not consume any resources.
        /// </summary>
        bool Validate();
    }
}
