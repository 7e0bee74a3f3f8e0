using System;
using System.Collections.Generic;

namespace PellaLor.Common.Plugin.v1
{
    /// <summary>
    /// Maps the mail directions that policies and statistics keep apart (inbound, outbound and
    /// internal) to the indexes 0, 1 and 2, the order of the phrase "Inbound, Outbound, Internal".
    /// Mails of the rescan service and the toolbar count as internal mail.
    /// </summary>
    public static class MailDirectionEnumIndexMapper
    {
        /// <summary>
        /// The number of directions (and indexes).
        /// </summary>
        public const int COUNT = 3;

        private static readonly MailDirectionEnum[] _mailDirections = new MailDirectionEnum[]
        {
            MailDirectionEnum.Inbound,
            MailDirectionEnum.Outbound,
            MailDirectionEnum.InternalMail
        };

        private static readonly string[] _names = new string[] { "Inbound", "Outbound", "Internal" };

        /// <summary>
        /// The index of a direction: 0 inbound, 1 outbound, 2 internal.
        /// </summary>
        public static int GetIndex(MailDirectionEnum mailDirection)
        {
            switch (mailDirection)
            {
                case MailDirectionEnum.Inbound:
                    return 0;
                case MailDirectionEnum.Outbound:
                    return 1;
                case MailDirectionEnum.InternalMail:
                case MailDirectionEnum.ExchangeRescanServiceMail:
                case MailDirectionEnum.ToolbarMail:
                    return 2;
                default:
                    throw new ArgumentOutOfRangeException("mailDirection", mailDirection, "No single mail direction");
            }
        }

        /// <summary>
        /// The direction of an index that GetIndex gave.
        /// </summary>
        public static MailDirectionEnum GetMailDirection(int index)
        {
            if (index < 0 || index >= COUNT)
            {
                throw new ArgumentOutOfRangeException("index", index, "No mail direction index");
            }
            return _mailDirections[index];
        }

        /// <summary>
        /// The directions in index order.
        /// </summary>
        public static IEnumerable<MailDirectionEnum> GetMailDirectionEnumerator()
        {
            return (MailDirectionEnum[])_mailDirections.Clone();
        }

        /// <summary>
        /// The name of a direction for logs: Inbound, Outbound or Internal.
        /// </summary>
        public static string ToString(MailDirectionEnum mailDirection)
        {
            return _names[GetIndex(mailDirection)];
        }
    }
}
