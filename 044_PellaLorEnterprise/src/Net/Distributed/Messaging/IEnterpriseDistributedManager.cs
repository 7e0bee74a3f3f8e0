/*
 * A disposable singleton with Initialize, Start and Stop, a client ID, and an IsServer that is a
 * TriState.
 */
using System;
using PellaLor.Common.Datatypes;

namespace PellaLor.Enterprise.Net.Distributed.Messaging
{
    internal interface IEnterpriseDistributedManager : ISingleton, IDisposable
    {
        void Initialize();

        Guid DistributedClientID { get; }
        TriState IsServer { get; }

        void Start();
        void Stop();
    }
}
