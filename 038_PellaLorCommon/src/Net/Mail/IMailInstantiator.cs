using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Mail.Mime;

namespace PellaLor.Common.Net.Mail
{
    /// <summary>
    /// Creates mails of one type for MailFactory. A product registers its own in the
    /// ObjectContainer; without one ArbitraryMailTypeInstantiator is used.
    /// </summary>
    public interface IMailInstantiator<TMAIL> : ISingleton
    {
        TMAIL Create(byte[] eml);
        TMAIL Create(IASCIIStringBuffer eml);
        TMAIL Create(Entity rootEntity);
    }
}
