/*
 * Declares a received mail that is at the same time a common mail, a core mail and session, and a
 * plug-in mail, and is serializable, cloneable, comparable and modifiable. It adds senders at the
 * end or at a given index and exposes an SMTPMailFrom string.
 */
using System;
using System.Runtime.Serialization;

using PellaLor.Common.Plugin.v1;

namespace PellaLor.SMTP.Net.Mail
{
    public interface IInboundMail : IDisposable, PellaLor.Common.ICloneable<PellaLor.Common.Net.Mail.IMail>, PellaLor.Common.Net.Mail.IMail, PellaLor.Common.Core.Mail.ICoreMail, IPluginMail, IComparable<PellaLor.Common.Net.Mail.IMail>, PellaLor.Common.Core.Mail.ICoreSession, ISerializable, PellaLor.Common.Datatypes.IModifiable, PellaLor.Common.IO.Serialization.IFastSerializableObject
    {
        #region Public Methods
        //---METHODS---
        void AddSender(String emailAddr);
        void AddSender(Int32 index, String emailAddr);
        #endregion Public Methods

        #region Public Properties
        //---PROPERTIES---
        String SMTPMailFrom { get; }
        #endregion Public Properties
    }
}
