/*
 * Runs a command-line tool that dispatches on its arguments to add or remove the Exchange
 * integration, to set the service account from plain-text arguments, or to apply a v3 update whose
 * account fields arrive hex-encoded and encrypted. Before any command runs, the bootstrapper
 * registers the logging and directory services. Both account paths run PostInstallation.exe with
 * "/u /silent" and then adjust the user principal name. They then call
 * ConfigureUserAccountCredentials and call SaveUserAccountCredentials only when it succeeds. A
 * switch turns the helper's error enum into the process exit code, and unmatched arguments or an
 * exception reaching the outer catch end with exit code 6.
 */
using System;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Platform;
using PellaLor.Common.Platform.Process;
using PellaLor.Common.Security.Windows;
using PellaLor.Common.Windows;
using PellaLor.Exchange.Security;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Globalization;
using PellaLor.Common.UserDirectory.LDAP;
using PellaLor.Common.Net.Mail;

namespace PellaLor.Exchange.Windows.Applications.SolutionConfiguration.ExchangeIntegrationManager
{
    /// <summary>
    /// Console application for managing the Exchange integration of PellaLor Exchange (SEx).
    /// This application will help the installation process, such as set the service user account and register the COM+ component.
    /// It is a command-line program without convenient user interface and does not support interactive mode.
    /// </summary>
    public sealed class ExchangeIntegrationManagerConsole : ConsoleApplicationEntryPoint
    {
        #region Constants.

        /// <summary>
        /// Constant string which is used as name of application throughout code.
        /// </summary>
        private const string APPLICATION_NAME = "ExchangeIntegrationManagerConsole";
        #endregion
        #region Constructors.

        /// <summary>
        /// Constructor, passes the application name to the base class.
        /// </summary>
        public ExchangeIntegrationManagerConsole()
            : base(APPLICATION_NAME)
        {
            // Nothing to do.
            return;
        }
        #endregion
        #region Methods.

        protected override void InitializeLanguageResources()
        {
            // Nothing to do. Language resources are only localized in GUI applications.
        }

        /// <summary>
        /// Returns the same constant that the constructor passes to the base class, so both report
        /// one name.
        /// </summary>
        protected override string GetApplicationName()
        {
            return APPLICATION_NAME;
        }

        /// <summary>
        /// The console entry point.
        /// </summary>
        /// <param name="args">The arguments specified in the console.</param>
        protected override int ExecuteConsoleApplication(string[] args)
        {
            // Setup application platform
            (new ExchangeIntegrationManagerBootstrapper()).RunBootstrapper();

            // The bootstrapper call sits above this try, so an exception while it registers
            // singletons is neither caught nor logged here, and the shutdown banner in finally is
            // not written.
            try
            {
                // Every log call is guarded by its Enabled flag; when the flag is false, nothing
                // is written and the message strings are not built.
                if (ActivityLog.Enabled)
                {
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Success, "-------------------------- Startup --------------------------");
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Information, "Exchange Integration Manager Console (Process ID: " + EnvironmentEx.ProcessID + ")");
                }

                // Only the three administrative commands are gated here; when the caller is not an
                // administrator, or no command matches, control falls through to the /v3update
                // check below.
                if (UserSecurity.IsAdministrator())
                {

					// Matching ignores case but needs the exact argument count; for example
					// "/ADDINTEGRATION" alone matches, while "/addintegration extra" has two
					// arguments, matches nothing and ends with exit code 6.
					if (args.Length == 1 && args[0].StringCompareIgnoreCase("/removeintegration"))
					{
						if (ActivityLog.Enabled)
						{
							ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Information, "Remove integration");
						}

						// Exit code 0 means the registration was removed and, where lifetime
						// integration is supported, the integration is no longer reported; any
						// other outcome gives 1.
						return SolutionConfigurationHelper.RemoveIntegration() ? 0 : 1;
					}

					else if (args.Length == 1 && args[0].StringCompareIgnoreCase("/addintegration"))
					{
						if (ActivityLog.Enabled)
						{
							ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Information, "Add integration");
						}

						// Exit code 0 means the registration was added and, where lifetime
						// integration is supported, confirmed by IsIntegrated; otherwise the code
						// is 1.
						return SolutionConfigurationHelper.AddIntegration() ? 0 : 1;
					}

					else if (args.Length == 4 && args[0].StringCompareIgnoreCase("/serviceaccount"))
					{
						if (ActivityLog.Enabled)
						{
							ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Information, "Set service account");
						}

						// /serviceaccount [username] [password] [domain]

						// Extract arguments
						string username = args[1];
						string password = args[2];
						string domain = args[3];

						// The path is built under the Program Files folder as the running process
						// sees it; a 32-bit process on 64-bit Windows gets the x86 folder.
						string strPostInstallationFilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"PellaLor\bin\PostInstallation.exe");

						try
						{
							// On this path the uninstall step runs only when the executable
							// exists, and a failing launch is logged at Medium level and ignored,
							// so account setup continues either way.
							if (FileHelper.FileExists(strPostInstallationFilename))
							{
								Common.Platform.Process.ProcessHelper.LaunchProcess(strPostInstallationFilename, "/u /silent");
							}
						}
						catch (Exception ex)
						{
							if (ExceptionLog.Enabled)
							{
								ExceptionLog.Publish(ex, ExceptionLevelEnum.Medium, false);
							}
						}

						// Fix invalid user principal name
						SolutionConfigurationHelper.SEMv3UpgradeFixInvalidUserPrincipalName(username, domain);

						// Fix invalid email address
						Configuration.CompanyEmail = ValidateSEMv3EmailAddress(Configuration.CompanyEmail);

						// Configure user account
						int result = 0;
						// ConfigureUserAccountCredentials only forwards this value and never
						// assigns it, so int.MinValue is what reaches ConfigureSystemUserAccount
						// and SaveUserAccountCredentials.
						int authenticationType = int.MinValue;
						// The code stays Success only when the helper returns normally, because
						// the helper reports every failure by throwing UserAccountException rather
						// than by returning a code.
						SolutionConfigurationHelper.UserAccountCredentialsErrorEnum errorCode = SolutionConfigurationHelper.UserAccountCredentialsErrorEnum.Success;
						try {
							// Configure system user account
							errorCode = SolutionConfigurationHelper.ConfigureUserAccountCredentials(username, password, domain, ref authenticationType, true);
						} catch (SolutionConfigurationHelper.UserAccountException ex) {
							// The exception carries the enum value, so the switch below sees the
							// same code a return would give; other exception types leave this
							// branch and reach the outer catch, which gives exit code 6.
							errorCode = ex.ErrorCode;
							if (ExceptionLog.Enabled) {
								ExceptionLog.Publish(ex, ExceptionLevelEnum.Highest, false);
							}
						}
						// Exit codes follow this switch, not the enum's numeric values; for
						// example FailedToValidateCredentials is 2 in the enum but exits as 5, and
						// FailedToConfigureUserAccount is 4 but exits as 2.
						switch (errorCode) {
							case SolutionConfigurationHelper.UserAccountCredentialsErrorEnum.Success:
								result = 0;
								break;
							case SolutionConfigurationHelper.UserAccountCredentialsErrorEnum.FailedToCommunicateWithActiveDirectory:
								result = 1;
								break;
							case SolutionConfigurationHelper.UserAccountCredentialsErrorEnum.FailedToConfigureUserAccount:
								result = 2;
								break;
							case SolutionConfigurationHelper.UserAccountCredentialsErrorEnum.FailedToCreateNewUserAccount:
								result = 3;
								break;
							case SolutionConfigurationHelper.UserAccountCredentialsErrorEnum.FailedToReferenceExchangeServer:
								result = 4;
								break;
							case SolutionConfigurationHelper.UserAccountCredentialsErrorEnum.FailedToValidateCredentials:
								result = 5;
								break;
						}

						// Credentials are saved only after the account has been configured on the
						// Exchange server; on any failure, nothing is written to the store.
						if (errorCode == SolutionConfigurationHelper.UserAccountCredentialsErrorEnum.Success) {
							// Save settings
							SolutionConfigurationHelper.SaveUserAccountCredentials(username, password, domain, authenticationType);
						}

						return result;
					}
                }

                // This branch sits outside the administrator check and so is evaluated for every
                // caller. It expects the encrypted username, password and domain as hex text in
                // positions 1 to 3, and the hex-encoded key part in position 4.
                if (args.Length == 5 && args[0].StringCompareIgnoreCase("/v3update")) {
                    if (ActivityLog.Enabled) {
                        ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Information, "SEM v3 update");
                    }

                    // Uninstall old integration
                    string strPostInstallationFilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"PellaLor\bin\PostInstallation.exe");
                    // Unlike /serviceaccount, the uninstaller is launched without first checking
                    // that the file exists; any exception from the launch is logged at Medium
                    // level and ignored.
                    try {
                        Common.Platform.Process.ProcessHelper.LaunchProcess(strPostInstallationFilename, "/u /silent");
                    } catch (Exception ex) {
                        if (ExceptionLog.Enabled) {
                            ExceptionLog.Publish(ex, ExceptionLevelEnum.Medium, false);
                        }
                    }

                    // Settings in registry from SEMv2 or SEM3 installation
                    Microsoft.Win32.RegistryKey InstallationSubKeyMSW = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\PellaLor\Installation", false);
                    // The key is opened read-only. Company name, contact and email are copied only
                    // when present, absent values leave the current configuration as it is, and
                    // the email is reduced to its first valid address.
                    if (InstallationSubKeyMSW != null) {
                        object value;
                        value = InstallationSubKeyMSW.GetValue("Company", null);
                        if (value != null) {
                            Configuration.CompanyName = Convert.ToString(value);
                        }
                        value = InstallationSubKeyMSW.GetValue("Contact", null);
                        if (value != null) {
                            Configuration.CompanyContact = Convert.ToString(value);
                        }
                        value = InstallationSubKeyMSW.GetValue("Email", null);
                        if (value != null) {
                            Configuration.CompanyEmail = ValidateSEMv3EmailAddress(Convert.ToString(value));
                        }
                    }

                    // Install registry settings - user credentials
                    const string passwordSalt = "<PASSWORD_PREFIX>";
                    // The key text is the fixed prefix followed by the decoded fourth argument.
                    // All three fields are decrypted with this one key, and its character count
                    // also becomes the salt in SymmetricDecryptString.
                    string inputPassword = passwordSalt + Conversion.ConvertHexToString(args[4]);

                    // Decrypt username
                    string username = SymmetricDecryptString(args[1], inputPassword);

                    // Decrypt password
                    string password = SymmetricDecryptString(args[2], inputPassword);

                    // Decrypt domain
                    string domain = SymmetricDecryptString(args[3], inputPassword);

                    // Fix invalid user principal name
                    SolutionConfigurationHelper.SEMv3UpgradeFixInvalidUserPrincipalName(username, domain);

                    // Configure user account
                    int result = 0;
                    int authenticationType = int.MinValue;
                    SolutionConfigurationHelper.UserAccountCredentialsErrorEnum errorCode = SolutionConfigurationHelper.UserAccountCredentialsErrorEnum.Success;
                    try
                    {
                        // Configure system user account
                        errorCode = SolutionConfigurationHelper.ConfigureUserAccountCredentials(username, password, domain, ref authenticationType, true);
                    }
                    catch (SolutionConfigurationHelper.UserAccountException ex) {
                        // Unlike the /serviceaccount path, the exception is not published to the
                        // exception log here.
                        errorCode = ex.ErrorCode;
                    }
                    catch (Exception) {
                        // Any other exception, such as a decryption failure raised inside the
                        // helper, becomes UnknownErrorOccurred and exits as 6 instead of reaching
                        // the outer catch.
                        errorCode = SolutionConfigurationHelper.UserAccountCredentialsErrorEnum.UnknownErrorOccurred;
                    }
                    // Uses the same mapping as the /serviceaccount switch, with
                    // UnknownErrorOccurred added as exit code 6.
                    switch (errorCode) {
                        case SolutionConfigurationHelper.UserAccountCredentialsErrorEnum.Success:
                            result = 0;
                            break;
                        case SolutionConfigurationHelper.UserAccountCredentialsErrorEnum.FailedToCommunicateWithActiveDirectory:
                            result = 1;
                            break;
                        case SolutionConfigurationHelper.UserAccountCredentialsErrorEnum.FailedToConfigureUserAccount:
                            result = 2;
                            break;
                        case SolutionConfigurationHelper.UserAccountCredentialsErrorEnum.FailedToCreateNewUserAccount:
                            result = 3;
                            break;
                        case SolutionConfigurationHelper.UserAccountCredentialsErrorEnum.FailedToReferenceExchangeServer:
                            result = 4;
                            break;
                        case SolutionConfigurationHelper.UserAccountCredentialsErrorEnum.FailedToValidateCredentials:
                            result = 5;
                            break;
                        case SolutionConfigurationHelper.UserAccountCredentialsErrorEnum.UnknownErrorOccurred:
                            result = 6;
                            break;
                    }

                    if (errorCode == SolutionConfigurationHelper.UserAccountCredentialsErrorEnum.Success) {
                        // Save settings
                        SolutionConfigurationHelper.SaveUserAccountCredentials(username, password, domain, authenticationType);
                    }

                    return result;
                }
            }
            catch (Exception ex)
            {
                // Exceptions that no branch handles are published at Highest level, and execution
                // then continues to the final return below.
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Highest);
                }
            } finally {
                // The shutdown banner is written whenever the try was entered, including after the
                // early return in each branch.
                if (ActivityLog.Enabled) {
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Information, "-------------------------- Shutdown --------------------------");
                }
            }
            // Reached when the arguments match no command, when a non-administrator tries one of
            // the three gated commands, or after an exception in the outer catch.
            return 6;
        }

        #region Encryption.

        /// <summary>
        /// Decrypts with Rijndael in its default mode and padding. The 32-byte key and the 16-byte
        /// IV are drawn in sequence from one PasswordDeriveBytes instance, so the key is the first
        /// 32 derived bytes and the IV the next 16. Null or empty input returns an empty array
        /// without creating a decryptor.
        /// </summary>
        private static byte[] SymmetricDecryptData(byte[] data, string password, string salt) {
            if (data == null || data.Length == 0) {
                return new byte[0];
            }

            RijndaelManaged encryptionAlgorithm = new RijndaelManaged();
            PasswordDeriveBytes passwordDeriveInfo = new PasswordDeriveBytes(password, Encoding.ASCII.GetBytes(salt));
            byte[] buffer = null;
            int bufferLength = 0;
            ICryptoTransform decryptor = null;
            MemoryStream memoryStream = null;
            CryptoStream cryptoStream = null;
            try {
                decryptor = encryptionAlgorithm.CreateDecryptor(passwordDeriveInfo.GetBytes(32), passwordDeriveInfo.GetBytes(16));

                memoryStream = new MemoryStream(data);
                cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

                // Plaintext is never longer than the ciphertext, so a buffer of the input length
                // is enough for the single Read.
                buffer = new byte[data.Length];
                bufferLength = cryptoStream.Read(buffer, 0, buffer.Length);

                // Streams are closed here on success and disposed again in finally, which also
                // covers failures; for example a wrong key may raise CryptographicException on
                // padding, and that exception propagates to the caller.
                cryptoStream.Close();
                memoryStream.Close();

                // Make a short copy
                if (bufferLength != buffer.Length) {
                    byte[] shortBuffer = new byte[bufferLength];
                    Buffer.BlockCopy(buffer, 0, shortBuffer, 0, bufferLength);
                    buffer = shortBuffer;
                }
            } finally {
                if (cryptoStream != null) {
                    cryptoStream.Dispose();
                    cryptoStream = null;
                }
                if (memoryStream != null) {
                    memoryStream.Dispose();
                    memoryStream = null;
                }
                if (decryptor != null) {
                    decryptor.Dispose();
                    decryptor = null;
                }
            }

            return buffer;
        }

        /// <summary>
        /// Uses the key's length, formatted with the invariant culture, as the salt; for example a
        /// 20-character key gives the salt "20".
        /// </summary>
        private static string SymmetricDecryptString(string data, string password) {
            return SymmetricDecryptString(data, password, password.Length.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Expects hex text as input. The decrypted bytes are read as UTF-16 (Encoding.Unicode),
        /// and empty decrypted output returns an empty string.
        /// </summary>
        private static string SymmetricDecryptString(string data, string password, string salt) {
            byte[] dataBytes = data.ConvertHexToBytes();
            byte[] tempDataBytes = SymmetricDecryptData(dataBytes, password, salt);
            if (tempDataBytes.Length == 0) {
                return String.Empty;
            }
            return Encoding.Unicode.GetString(tempDataBytes, 0, tempDataBytes.Length);
        }

        private static string ValidateSEMv3EmailAddress(string emailAddress) {
            string[] emailAddressList = emailAddress.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string candidate in emailAddressList) {
                string candidateTrimmed = candidate.Trim();
                if (MailStrategy.ValidateEmail(candidateTrimmed)) {
                    return candidateTrimmed;
                }
            }
            return string.Empty;
        }

        #endregion
        #endregion
    }
}
