/*
 * Declares a serializable, comparable record of one mail's statistics. It holds the user, policy,
 * user group and processing server ids, a creation time, and a list of filter responses paired
 * with their filter GUIDs, which statistics providers add to their totals.
 */
using System;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.Client.Filter;
using System.Collections.Generic;

namespace PellaLor.SMTP.Data
{
    public interface IStatisticsContainer : System.Runtime.Serialization.ISerializable, PellaLor.Common.IO.Serialization.IFastSerializableObject, IComparable<IStatisticsContainer>, IComparer<IStatisticsContainer>
    {
        #region Public Properties

        //---PROPERTIES---
        Guid UniqueUserID { get; }
        Guid PolicyGUID { get; }
        List<IPair<Guid, MailFilterResponseEnum>> FilterResponses { get; }
        Guid UsergroupID { get; }
        Guid ProcessingServerID { get; }
        DateTime CreateTimestamp { get; }
        #endregion Public Properties
    }
}
