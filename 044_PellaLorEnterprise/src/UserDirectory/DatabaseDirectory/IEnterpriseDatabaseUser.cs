/*
 * Extends the enterprise user with settable credentials, name, primary and secondary SMTP
 * addresses and a user type, plus a check of a supplied password.
 */
using System;

using PellaLor.Common.UserDirectory;

namespace PellaLor.Enterprise.UserDirectory.DatabaseDirectory
{
    public interface IEnterpriseDatabaseUser : IEnterpriseUser
    {
        String Password { get; set; }
        String Username { get; set; }
        String Name { get; set; }
        String PrimarySMTPAddress { get; set; }
        String[] SecondarySMTPAddresses { get; set; }
        UserTypeEnum UserType { get; set; }

        Boolean ValidatePassword(String password);
    }
}
