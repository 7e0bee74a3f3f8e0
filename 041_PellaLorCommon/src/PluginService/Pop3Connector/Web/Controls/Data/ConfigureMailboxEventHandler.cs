/*
 * Declares the handler signature for events that carry ConfigureMailboxEventArgs.
 */
namespace PellaLor.Common.PluginService.Pop3Connector.Web.Controls.Data
{
    public delegate void ConfigureMailboxEventHandler(object sender, ConfigureMailboxEventArgs e);
}
