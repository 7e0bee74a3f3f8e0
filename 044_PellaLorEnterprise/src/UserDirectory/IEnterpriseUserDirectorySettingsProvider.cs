/*
 * Exposes the current user directory settings as a replaceable Current property, on an ISingleton
 * that is disposable.
 */
using System;

using PellaLor.Common.Datatypes;

namespace PellaLor.Enterprise.UserDirectory
{
    public interface IEnterpriseUserDirectorySettingsProvider : ISingleton, IDisposable
    {
        IEnterpriseUserDirectorySettings Current { get; set; }
    }
}
