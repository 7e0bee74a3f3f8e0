using PellaLor.Common.Net.Mail;
using System.Net.Mail;
using PellaLor.Common.PluginService.Pop3Connector.Data.Schemas;

namespace PellaLor.Common.PluginService.Pop3Connector.Datatypes
{
    /// <summary>
    /// A delegate type for hosting an method, that processes a filtered pop3-mail
    /// </summary>
    /// <param name="mail">Mail object representing the processed mail</param>
    /// <param name="user">POP3 user config</param>
    /// <returns>'true' if there's no more mails</returns>
    delegate bool ProcessPop3Mail(IMail mail, UserList.UserRow user);
}
