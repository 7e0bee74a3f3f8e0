using System;

namespace PellaLor.Common.Windows
{
    /// <summary>
    /// Receives the messages that NConsoler writes: its usage text and its argument errors.
    /// </summary>
    public interface IMessenger
    {
        void Write(string message);
    }
}
