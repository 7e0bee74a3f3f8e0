using System;
using PellaLor.Common.Data;

namespace PellaLor.Common.Policy.Filter.Sender.Data
{
    /// <summary>
    /// A database backend of the trusted sender list (SQLite or SQL Server). The manager finds the
    /// one of the configured database type among the plug-ins and hands its calls on to it.
    /// </summary>
    internal interface ITrustedSenderFilterDataProvider :
        IDatabaseObject,
        ITrustedSenderFilterDataManager
    {
    }
}
