using System;

namespace PellaLor.Common.Net.Distributed.Messaging.Commands
{
    /// <summary>
    /// Where a distributed command runs and how it is handled: the receivers (the server of the
    /// grid, its clients or both) combined with the handling flags. The names with the "ad"
    /// prefix are those of the older SMTP generation for the same values.
    /// </summary>
    [Flags]
    public enum CommandTypeEnum
    {
        /// <summary>
        /// The command runs on the server of the grid only.
        /// </summary>
        ServerOnly = 0x01,

        /// <summary>
        /// The command runs on the clients of the grid only.
        /// </summary>
        ClientOnly = 0x02,

        /// <summary>
        /// The command runs on the server and on the clients of the grid.
        /// </summary>
        ServerAndClients = ServerOnly | ClientOnly,

        /// <summary>
        /// The sender waits for the result of the command.
        /// </summary>
        ResultExpected = 0x04,

        /// <summary>
        /// The command is kept until it is delivered, so it is not lost while a receiver is away.
        /// </summary>
        Transaction = 0x08,

        /// <summary>
        /// Queued commands of the same event may be joined into one before they are sent.
        /// </summary>
        Aggregatable = 0x10,

        /// <summary>
        /// <see cref="ServerOnly"/> of the older generation.
        /// </summary>
        adServerOnly = ServerOnly,

        /// <summary>
        /// <see cref="ClientOnly"/> of the older generation.
        /// </summary>
        adClientOnly = ClientOnly,

        /// <summary>
        /// <see cref="ServerAndClients"/> of the older generation.
        /// </summary>
        adServerAndClients = ServerAndClients,

        /// <summary>
        /// <see cref="ResultExpected"/> of the older generation.
        /// </summary>
        adResultExpected = ResultExpected,

        /// <summary>
        /// <see cref="Transaction"/> of the older generation.
        /// </summary>
        adTransaction = Transaction,

        /// <summary>
        /// <see cref="Aggregatable"/> of the older generation.
        /// </summary>
        adAggregatable = Aggregatable
    }
}
