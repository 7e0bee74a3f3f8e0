/*
 * Extends the user directory with one operation that regenerates and sends a password for a given
 * user id.
 */
using System;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.SMTP.UserDirectory
{
    public interface ISMTPDatabaseUserDirectory : IUserDirectory
    {
        #region Methods
        //---METHODS---
        void RegenerateAndSendPassword(Guid uniqueUserID);
        #endregion Methods
    }
}
