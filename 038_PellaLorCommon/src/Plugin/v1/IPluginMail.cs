#region Imports

using System;
using System.Collections.Generic;
using System.Net;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Mail;

#endregion

namespace PellaLor.Common.Plugin.v1
{
    /// <summary>
    /// Extends IMail with sender addresses, direction and a shared Data bag. Data is keyed by
    /// Object, so plugins and host sharing an entry must use equal keys under Equals and
    /// GetHashCode.
    /// </summary>
    public interface IPluginMail : IMail
    {
        /// <summary>List of 'from' addresses which contains all e-mail addresses which are set as FROM address in the header of the mail.
        /// </summary>
        List<String> SenderEmailAddressCollection { get; }

        /// <summary>
        /// Key-Value-Pair collection, contains additional data of the mail, set by plugins and host.
        /// </summary>
        Dictionary<Object, Object> Data { get; }

        /// <exception cref="IllegalMailStateException">This exception is thrown, if the Method is called before the direction is set.</exception>
        MailDirectionEnum MailDirection { get; set; }

        /// <summary>
        /// Refers to the P-Header since PellaLor 4.1
        /// </summary>
        IPAddress SenderIPAddress { get; set; }
    }
}
