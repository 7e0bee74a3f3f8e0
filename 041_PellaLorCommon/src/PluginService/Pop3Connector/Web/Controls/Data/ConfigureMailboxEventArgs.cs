using System;

namespace PellaLor.Common.PluginService.Pop3Connector.Web.Controls.Data
{
    /// <summary>
    /// Raised by the mailbox grid when a mailbox's button is clicked: the command names the button
    /// and the mailbox ("CONFIGURE:&lt;unique user ID&gt;" or "RETRIEVE:&lt;unique user ID&gt;").
    /// </summary>
    public sealed class ConfigureMailboxEventArgs : EventArgs
    {
        private readonly string _command;

        public ConfigureMailboxEventArgs(string command)
        {
            _command = command;
        }

        public string Command
        {
            get { return _command; }
        }
    }
}
