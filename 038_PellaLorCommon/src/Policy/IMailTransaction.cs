#region Imports

using System;
using System.Collections.Generic;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;

#endregion

namespace PellaLor.Common.Policy
{
    /// <summary>
    /// Reference-counted state of one mail under policy processing: the mail, its recipients, the
    /// filter result and that result's headers.
    /// </summary>
    public interface IMailTransaction : IReferenceCounter
    {
        ReferenceCountedObjectList<MailHeaderItem> FilterResultMailHeaders { get; }
        IMailFilterResult FilterResult { get; set; }
        IPluginMail Mail { get; }
        List<String> MailTo { get; }

        /// <summary>
        /// The Mail property has only a getter, so the mail is set through this method.
        /// </summary>
        void SetMail(IPluginMail mail);
    }
}
