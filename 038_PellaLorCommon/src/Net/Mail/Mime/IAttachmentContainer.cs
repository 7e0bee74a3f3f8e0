/*
 * Declares one call that returns an array of mail attachment entries.
 */
namespace PellaLor.Common.Net.Mail.Mime
{
    interface IAttachmentContainer
    {
        IMailAttachment[] GetAttachmentInformation();
    }
}
