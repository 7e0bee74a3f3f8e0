#region Imports

using System;

#endregion

namespace PellaLor.Common.Plugin.v1.Client.Service
{
    /// <summary>
    /// Server-side variant. It adds QuarantineSupported, which checks a given user and direction
    /// before the inherited operations are used.
    /// </summary>
    public interface IQuarantineManagerServerInteraction : IQuarantineManagerInteraction
    {
        /// <summary>
        /// Checks if quarantine is enabled for user.
        /// </summary>
        /// <param name="uniqueUserID">User unique id.</param>
        /// <param name="mailDirection">Email direction.</param>
        /// <returns>True if quarantine is supportedm, else false.</returns>
        Boolean QuarantineSupported(Guid uniqueUserID, MailDirectionEnum mailDirection);
    }
}
