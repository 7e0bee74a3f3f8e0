using System;

namespace PellaLor.Common.Windows
{
    /// <summary>
    /// Sends messages to standard output, one per line.
    /// </summary>
    public sealed class ConsoleMessenger : IMessenger
    {
        public ConsoleMessenger()
        {
        }

        public void Write(string message)
        {
            Console.WriteLine(message);
        }
    }
}
