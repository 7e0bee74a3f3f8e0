/*
 * Declares one statistics record: the user, policy, usergroup and processing server it belongs to,
 * its creation time, its mail direction and its responses per filter. It serializes through both
 * IFastSerializableObject and ISerializable, and it can be ordered as a comparable and as a
 * comparer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Enterprise.Data
{
    public interface IStatisticsContainer : IFastSerializableObject, ISerializable, IComparer<IStatisticsContainer>, IComparable<IStatisticsContainer>
    {
        Guid UniqueUserID { get; }

        Guid PolicyGUID { get; }

        System.Collections.Generic.List<IPair<Guid, MailFilterResponseEnum>> FilterResponses { get; }

        Guid UsergroupID { get; }
        Guid ProcessingServerID { get; }

        DateTime CreateTimestamp { get; }

        MailDirectionEnum MailDirection { get; }
    }
}
