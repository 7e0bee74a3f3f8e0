namespace PellaLor.Exchange.Platform.Exchange.Transport.Agents.Routing.Handlers
{
    using Microsoft.Exchange.Data.ContentTypes.Tnef;

    using PellaLor.Common.Net.Mail.Mime;

    internal static partial class HandlerHelper
    {
        /// <summary>
        /// The MAPI property of the TNEF part that carries the same value as a header of the mail, where there is one
        /// (subject, importance, priority, conversation topic and index, internet message ID).
        /// </summary>
        private static bool TryConvert(MailHeaderTypeEnum headerType, out TnefPropertyId tnefPropertyId)
        {
            switch (headerType)
            {
                case MailHeaderTypeEnum.Subject:
                    tnefPropertyId = TnefPropertyId.Subject;
                    return true;
                case MailHeaderTypeEnum.Importance:
                    tnefPropertyId = TnefPropertyId.Importance;
                    return true;
                case MailHeaderTypeEnum.Priority:
                    tnefPropertyId = TnefPropertyId.Priority;
                    return true;
                case MailHeaderTypeEnum.Thread_Topic:
                    tnefPropertyId = TnefPropertyId.ConversationTopic;
                    return true;
                case MailHeaderTypeEnum.Thread_Index:
                    tnefPropertyId = TnefPropertyId.ConversationIndex;
                    return true;
                case MailHeaderTypeEnum.Message_ID:
                    tnefPropertyId = TnefPropertyId.InternetMessageId;
                    return true;
            }

            tnefPropertyId = 0;
            return false;
        }
    }
}
