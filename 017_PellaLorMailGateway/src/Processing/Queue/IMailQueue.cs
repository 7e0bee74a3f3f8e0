namespace PellaLor.MailGateway.Processing.Queue
{
    using PellaLor.Common.Data;
    using PellaLor.Common.Plugin.v1;

    /// <summary>
    /// A queue of the gateway's mails (inbound or outbound), configured from the configuration file.
    /// </summary>
    internal interface IMailQueue : IConfigurable, IPluginConfigurable
    {
    }
}
