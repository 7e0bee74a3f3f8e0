/*
 * Extends the enterprise user with one read-only string, AdsPath, for Active Directory users.
 */
using System;

using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Enterprise.UserDirectory.ActiveDirectory
{
    public interface IEnterpriseActiveDirectoryUser : IEnterpriseUser
    {
        String AdsPath { get; }
    }
}
