#region Imports

using System;
using PellaLor.Common.IO.Serialization.JSON;

#endregion

namespace PellaLor.Common.Plugin.v1.Client.Filter
{
    /// <summary>
    /// Filter settings must serialize to JSON and clone themselves. They also add their fields to
    /// the processing result cache key.
    /// </summary>
    public interface IMailFilterSettings : ISettings,
            IJSONSerializableObject,
            IMailFilterProcessingResultCacheKeyBuilderParticipant,
            ICloneable<IMailFilterSettings>
    {
        /// <summary>
        /// Validates that all required settings are set. If requried settings are missing, correct them.
        /// Normally this optimize work should not consume any resources.
        /// </summary>
        bool Validate();
    }
}
