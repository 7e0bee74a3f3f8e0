/*
 * Carries out the service-account and integration steps that the console dispatches to. For
 * account setup, SEMv3UpgradeFixInvalidUserPrincipalName first gives the directory user an
 * @-suffixed principal name. ConfigureUserAccountCredentials then finds Active Directory,
 * validates or creates the account and hands it to the local Exchange server, reporting every
 * failure as a UserAccountException that carries a UserAccountCredentialsErrorEnum value.
 * SaveUserAccountCredentials stores the result and makes it the provider's current account.
 * AddIntegration and RemoveIntegration each wrap an IntegrationManager, turn any exception into
 * false and dispose the manager in every case.
 */
using System;
using System.ServiceProcess;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Platform;
using PellaLor.Common.Platform.Process;
using PellaLor.Common.Security.Windows;
using PellaLor.Common.UserDirectory.LDAP;
using PellaLor.Common.Windows;
using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Exchange.UserDirectory.ActiveDirectory;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Exchange.Security;
using System.DirectoryServices;

namespace PellaLor.Exchange.Windows.Applications.SolutionConfiguration {
    /// <summary>
    /// Class holds all methods relating to the PellaLorExchange service user.
    /// </summary>
    internal static class SolutionConfigurationHelper {
        /// <summary>
        /// SEMv3 system upgrade, to convert username in Active Directory to a more modern username: Change "user" to "user@domainname.tld", e.g. "PellaLorEx@serverdomain.local"
        /// </summary>
        internal static void SEMv3UpgradeFixInvalidUserPrincipalName(string username, string domain) {
            // The three entries are disposed in finally in reverse order of creation, and every
            // exception is caught and discarded, so this step never fails its caller.
            DirectoryEntry entryRootDSE = null;
            DirectoryEntry entryUser = null;
            DirectoryEntry entryUserChild = null;
            try {
                entryRootDSE = new DirectoryEntry("LDAP://" + domain + "/rootDSE");
                string defaultNamingContext = PropertyHelper.GetString(entryRootDSE.Properties, "defaultNamingContext");
                System.Text.StringBuilder userUpnSuffix = new System.Text.StringBuilder(64);
                // Builds the suffix from the DC= parts of the naming context and skips all other
                // parts; for example "DC=serverdomain,DC=local" gives "@serverdomain.local".
                foreach (string node in defaultNamingContext.Split(',')) {
                    if (Functions.StringStartsWith(node, "DC=", true)) {
                        userUpnSuffix.Append(userUpnSuffix.Length == 0 ? '@' : '.');
                        userUpnSuffix.Append(node.Substring(3));
                    }
                }
                // Only the CN=Users container under the default naming context is searched.
                entryUser = new DirectoryEntry("LDAP://CN=Users," + defaultNamingContext);
                if (entryUser != null) {
                    // DirectoryEntries.Find throws when there is no match, so a user that does not
                    // exist ends in the empty catch without any change.
                    entryUserChild = entryUser.Children.Find("CN=" + username, "User");
                    if (entryUserChild != null) {
                        string userPrincipalName = PropertyHelper.GetString(entryUserChild.Properties, "userPrincipalName");
                        if (userPrincipalName == null) {
                            entryUserChild.Properties["userPrincipalName"].Add(username + userUpnSuffix.ToString());
                            entryUserChild.CommitChanges();
                        } else if (!userPrincipalName.Contains("@")) {
                            entryUserChild.Properties["userPrincipalName"][0] = username + userUpnSuffix.ToString();
                            entryUserChild.CommitChanges();
                        }
                    }
                }
            } catch (Exception) {
            } finally {
                if (entryUserChild != null) {
                    entryUserChild.Dispose();
                    entryUserChild = null;
                }
                if (entryUser != null) {
                    entryUser.Dispose();
                    entryUser = null;
                }
                if (entryRootDSE != null) {
                    entryRootDSE.Dispose();
                    entryRootDSE = null;
                }
            }
        }

        /// <summary>
        /// Configure user account
        /// </summary>
        internal static UserAccountCredentialsErrorEnum ConfigureUserAccountCredentials(string username, string password, string domain, ref int powerShellAuthenticationType, bool isCalledByInstaller) {
            // The directory used for detection comes from the stored settings (server, credentials
            // and domain), not from the username and domain being configured.
            ExchangeActiveDirectoryUserDirectorySettings settings = ObjectContainer.ResolveSingleton<IEnterpriseUserDirectorySettingsProvider>(true).Current as ExchangeActiveDirectoryUserDirectorySettings;
            bool isCredentialsValid = false;

            // Detect active directory context
            ActiveDirectoryContextInformation contextInformation;
            // If no server is detected, the final else throws
            // FailedToCommunicateWithActiveDirectory.
            if (ActiveDirectoryHelper.DetectActiveDirectoryServer(settings.Server, settings.Username, settings.Password, settings.Domain, settings.LookupTrustedDomains, out contextInformation)) {
                // Check if user exists
                if (ActiveDirectoryHelper.DoesUserExists(username, contextInformation)) {
                    // Validate credentials
                    bool validateCredentials = false;
                    // An existing user is tried first with name and password only and then with
                    // the fully qualified username and domain. The first attempt that succeeds
                    // with a non-empty object GUID stops the loop; if neither does,
                    // FailedToValidateCredentials is thrown.
                    ActiveDirectoryHelper.UserValidationTypeEnum[] validationTypeCandidates = new ActiveDirectoryHelper.UserValidationTypeEnum[2] { ActiveDirectoryHelper.UserValidationTypeEnum.OnlyNameAndPassword, ActiveDirectoryHelper.UserValidationTypeEnum.FullyQualifiedUsernameAndDomainAndPassword };
                    foreach (ActiveDirectoryHelper.UserValidationTypeEnum validationType in validationTypeCandidates) {
                        Guid domainObjectGuid;
                        if (ActiveDirectoryHelper.ValidateUserCredentials(username, domain, password, validationType, contextInformation, out domainObjectGuid) && domainObjectGuid != Guid.Empty) {
                            validateCredentials = true;
                            break;
                        }
                    }

                    if (validateCredentials) {
                        isCredentialsValid = true;
                    } else {
                        throw new UserAccountException("Failed to validate credentials", UserAccountCredentialsErrorEnum.FailedToValidateCredentials);
                    }
                } else {
                    ActiveDirectoryHelper.UserAccountErrorEnum errorCode;
                    // A user that does not exist is created with the given password and then
                    // counts as valid without the validation loop; any result other than NoError
                    // is named in the exception message.
                    errorCode = ActiveDirectoryHelper.CreateUserAccount(username, password, domain, contextInformation);
                    if (errorCode != ActiveDirectoryHelper.UserAccountErrorEnum.NoError) {
                        throw new UserAccountException("Failed to create new user account: " + Enum.GetName(typeof(ActiveDirectoryHelper.UserAccountErrorEnum), errorCode), UserAccountCredentialsErrorEnum.FailedToCreateNewUserAccount);
                    }
                    isCredentialsValid = true;
                }

                // Configure system user account
                if (isCredentialsValid) {
                    ServerDirectory serverDirectory = ObjectContainer.ResolveSingleton<ServerDirectory>(true);
                    ExchangeServerInstance exchangeServer = serverDirectory.LocalExchangeServer;
                    // A null LocalExchangeServer ends with FailedToReferenceExchangeServer. Only
                    // ExchangeInstanceException is wrapped as FailedToConfigureUserAccount, with
                    // the original kept as the inner exception; other exception types propagate
                    // unchanged.
                    if (exchangeServer != null) {
                        try {
                            // The password is passed as a SecureString, and the domain is
                            // converted from its NetBIOS name to its DNS name before it is handed
                            // to the server.
                            exchangeServer.ConfigureSystemUserAccount(username, Conversion.ConvertToSecureString(password), DomainTrusts.ConvertNetbiosDomainNameToDnsDomainName(domain), powerShellAuthenticationType, contextInformation, isCalledByInstaller);
                        } catch (ExchangeInstanceException ex) {
                            throw new UserAccountException("Failed to configure system user account", UserAccountCredentialsErrorEnum.FailedToConfigureUserAccount, ex);
                        }
                    }else{
                        throw new UserAccountException("Failed to reference local Exchange Server.", UserAccountCredentialsErrorEnum.FailedToReferenceExchangeServer);
                    }
                }
            } else {
                throw new UserAccountException("Failed to communicate with Active Directory.", UserAccountCredentialsErrorEnum.FailedToCommunicateWithActiveDirectory);
            }
            // Success is the only value this method returns; every failure leaves by throwing, so
            // callers must catch UserAccountException to read the code.
            return UserAccountCredentialsErrorEnum.Success;
        }

        /// <summary>
        /// Carries a UserAccountCredentialsErrorEnum value, so the console can treat a thrown
        /// failure the same way as a returned status.
        /// </summary>
        internal sealed class UserAccountException : Exception {
            private readonly UserAccountCredentialsErrorEnum _errorCode;

            internal UserAccountException(string message, UserAccountCredentialsErrorEnum errorCode)
                : base(message) {
                _errorCode = errorCode;
            }

            internal UserAccountException(string message, UserAccountCredentialsErrorEnum errorCode, Exception innerException)
                : base(message, innerException) {
                _errorCode = errorCode;
            }

            public UserAccountCredentialsErrorEnum ErrorCode { get { return _errorCode; } }
        }

        /// <summary>
        /// Stores the username and password of the service account in the registry.
        /// </summary>
        /// <param name="username">Username of service account.</param>
        /// <param name="password">Password of service account.</param>
        internal static void SaveUserAccountCredentials(string username, string password, string domain, int powerShellAuthenticationType) {
            // Configure and store system user account
            SystemUserAccount systemUserAccount = new SystemUserAccount();
            systemUserAccount.Username = username;
            // The password is held on the account object only as a SecureString.
            systemUserAccount.Password = Conversion.ConvertToSecureString(password);
            systemUserAccount.Domain = domain;
            systemUserAccount.PowerShellAuthenticationType = powerShellAuthenticationType;
            // The account is saved to the store before it is set as the provider's Current, so an
            // exception from SaveToStore leaves the current account unchanged.
            systemUserAccount.SaveToStore();
            ObjectContainer.ResolveSingleton<SystemUserAccountProvider>(true).Current = systemUserAccount;
        }

        /// <summary>
        /// This method will add an integration to Exchange Server.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the integration was added successfully.
        /// </returns>
        internal static bool AddIntegration() {
            // The initial true is always overwritten by AddRegistration. When lifetime integration
            // is reported as TriState.True, success also requires IsIntegrated. Any exception,
            // including one from the constructor, gives false.
            bool success = true;
            IntegrationManager integrationManager = null;
            try {
                try {
                    integrationManager = new IntegrationManager();
                    success = integrationManager.AddRegistration();
                    if (success && integrationManager.SupportsInstallationLifetimeIntegration == TriState.True) {
                        success = integrationManager.IsIntegrated;
                    }
                    if (ActivityLog.Enabled) {
                        ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, success ? ActivityStatusEnum.Success : ActivityStatusEnum.Failed, "AddIntegration() ; success = " + success);
                    }
                } catch (Exception ex) {
                    success = false;
                    if (ExceptionLog.Enabled) {
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Highest);
                    }
                }
            } finally {
                if (integrationManager != null) {
                    integrationManager.Dispose();
                    integrationManager = null;
                }
            }
            return success;
        }

        /// <summary>
        /// This method will remove an integration to the Exchange Server.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the integration was removed successfully.
        /// </returns>
        internal static bool RemoveIntegration() {
            bool success = true;
            IntegrationManager integrationManager = null;
            try {
                try {
                    integrationManager = new IntegrationManager();
                    success = integrationManager.RemoveRegistration();
                    // Unlike AddIntegration, this check runs even when RemoveRegistration returned
                    // false, so with lifetime integration supported the integration state decides
                    // the result; for example RemoveRegistration false with IsIntegrated false
                    // still gives true.
                    if (integrationManager.SupportsInstallationLifetimeIntegration == TriState.True) {
                        success = !integrationManager.IsIntegrated;
                    }
                    if (ActivityLog.Enabled) {
                        ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, success ? ActivityStatusEnum.Success : ActivityStatusEnum.Failed, "RemoveIntegration() ; success = " + success);
                    }
                } catch (Exception ex) {
                    success = false;
                    if (ExceptionLog.Enabled) {
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Highest);
                    }
                }
            } finally {
                if (integrationManager != null) {
                    integrationManager.Dispose();
                    integrationManager = null;
                }
            }
            return success;
        }

        /// <summary>
        /// These numbers differ from the console's exit codes; the console maps each value by name
        /// in its switches, so renumbering here would not change the exit codes.
        /// </summary>
        internal enum UserAccountCredentialsErrorEnum : int {
            Success = 0,
            FailedToCommunicateWithActiveDirectory = 1,
            FailedToValidateCredentials = 2,
            FailedToCreateNewUserAccount = 3,
            FailedToConfigureUserAccount = 4,
            FailedToReferenceExchangeServer = 5,
            UnknownErrorOccurred = 6,
        }
    }
}
