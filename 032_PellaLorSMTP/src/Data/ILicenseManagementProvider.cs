/*
 * Declares a byte counter of login license errors that callers read and overwrite with a new
 * count.
 */
using System.Data.SqlClient;

using PellaLor.Common;
using PellaLor.Common.Net.Distributed.Messaging;

namespace PellaLor.SMTP.Data
{
    public interface ILicenseManagementProvider
    {
        #region Public Methods

        //---METHODS---
        byte GetLoginLicenseErrors();
        void SetLoginLicenseErrors(byte errorCount);
        #endregion Public Methods
    }
}
