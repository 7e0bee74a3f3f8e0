/*
 * Describes a mail-enabled Active Directory distribution group. It keeps its members' SMTP
 * addresses in a HashSet, which holds each address once under its comparer, and can enumerate the
 * group's own addresses. GetMemberSMTPAddresses takes a set from the caller rather than returning
 * a new one.
 */
using System.Collections.Generic;
using System.DirectoryServices;

using PellaLor.Common;
using PellaLor.Common.Core;
using PellaLor.Enterprise.UserDirectory.ActiveDirectory;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Exchange.UserDirectory.ActiveDirectory
{
    public interface IExchangeActiveDirectoryDistributionGroup : IExchangeActiveDirectoryGroup, IPluginMailEnabledEntity
    {
        UserStateEnum CombinedMemberUserState { get; set; }

        HashSet<string> MemberSMTPAddresses { get; }
        IEnumerable<string> EnumerateGroupSMTPAddresses();

        void AddMemberSMTPAddress(string smtpAddress);
        void AddMemberSMTPAddresses(string primarySMTPAddress, List<string> secondarySMTPAddresses);

        void GetMemberSMTPAddresses(HashSet<string> smtpAddressSet);
    }
}
