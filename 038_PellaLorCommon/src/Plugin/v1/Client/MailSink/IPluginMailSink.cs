namespace PellaLor.Common.Plugin.v1.Client.MailSink
{
    /// <summary>
    /// A plug-in that receives the mails of the SMTP edition's host as a sink; its host lists it with the
    /// plug-in services and hands it plug-in method invocations by its module GUID.
    /// </summary>
    public interface IPluginMailSink : IDistributedPlugin<ISettings>
    {
    }
}
