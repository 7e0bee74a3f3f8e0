using System;

using PellaLor.Common.Data;
using PellaLor.Common.PluginService.Pop3Connector.Data.Schemas;

namespace PellaLor.Common.PluginService.Pop3Connector.Data
{
    /// <summary>
    /// A database of the POP3 connector (SQLite or SQL Server), found by DataManager among the
    /// providers of the configured database type; it stores what IPop3DataManager hands on.
    /// </summary>
    internal interface IPop3DataProvider : IDatabaseObject
    {
        UserList GetUserList();

        void SetUserList(UserList list);

        void SetUIDLList(Guid uniqueUserId, UIDLList list);

        UIDLList GetUIDLList(Guid uniqueUserId);

        void SetLastRetrieval(Guid uniqueUserId, DateTime lastRetrieval);

        StatisticsData GetStatistics();

        void UpdateStatistics(Guid uniqueUserId, int downloaded, int deleted);
    }
}
