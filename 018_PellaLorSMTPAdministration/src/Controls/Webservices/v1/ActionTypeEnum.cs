/*
 * Two values naming the requested mailbox action: create or update.
 */
using System.Web.Services;

namespace PellaLor.SMTP.Administration.Controls.Webservices.v1
{
    internal enum ActionTypeEnum
    {
        /// <summary>
        /// Implicitly zero, so default(ActionTypeEnum) is CreateMailbox.
        /// </summary>
        CreateMailbox,

        UpdateMailbox,
    }
}
