using System;
using System.Collections.Generic;

namespace PellaLor.Exchange.Platform.Exchange.Server.Operations
{
    /// <summary>
    /// The main information of the mails of a folder (see <see cref="MailItemPrimitive"/>), as the move-to-folder action
    /// hands them to its administration page over IPC.
    /// </summary>
    [Serializable]
    public sealed class MailItemPrimitiveList : List<MailItemPrimitive>
    {
        /// <summary>
        /// Constructs an empty list with room for the given number of mails.
        /// </summary>
        public MailItemPrimitiveList(int capacity)
            : base(capacity)
        {
        }
    }
}
