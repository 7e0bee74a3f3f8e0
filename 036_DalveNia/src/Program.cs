/*
 * Migrates data from a v3 SQLite database into a v4 database, taking the two file paths from the
 * command line. Main formats both connection strings and then runs a fixed sequence of reads from
 * one database and writes to the other through the Connection and PreConnection helpers: default
 * language, users, user post-processing, notifications, statistics, three filter configurations,
 * user filter configurations and post-processing settings. Some steps feed later ones: the
 * language id read first is stamped on every user, and two GUIDs read from v4 are passed into the
 * statistics read. Last, it signs in to the licensing service with details read from the registry
 * and stores the still-valid server keys it returns. Any failure outside that last step prints the
 * error and exits with -1, and success exits with 0.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using Microsoft.Win32;
using DalveNia.Entities.Sem4;

namespace DalveNia
{
    internal static class Program
    {
        /// <summary>
        /// The provider name and every SQL text are read from Resources once, at type
        /// initialization, and are shared by all steps of Main.
        /// </summary>
        private static readonly string ProviderInvariantName = Resources.ProviderInvariantName;

        private static readonly string Sem3SqliteVersionSelectCommandText = Resources.Sem3SqliteVersionSelectCommandText;
        private static readonly string Sem3VersionInfoTableSelectCommandText = Resources.Sem3VersionInfoTableSelectCommandText;

        private static readonly string Sem3UserTableSelectCommandText = Resources.Sem3UserTableSelectCommandText;
        private static readonly string Sem4UsersTableDeleteCommandText = Resources.Sem4UsersTableDeleteCommandText;
        private static readonly string Sem4UsersTableInsertCommandText = Resources.Sem4UsersTableInsertCommandText;
        private static readonly string Sem4UsersTableUpdateCommandText = Resources.Sem4UsersTableUpdateCommandText;
        private static readonly string Sem3NotificationTableSelectCommandText = Resources.Sem3NotificationTableSelectCommandText;
        private static readonly string Sem3EmailAddressTableSelectUniqueIdByEmailCommandText =
            Resources.Sem3EmailAddressTableSelectUniqueIdByEmailCommandText;
        private static readonly string Sem4NotificationsTableDeleteCommandText = Resources.Sem4NotificationsTableDeleteCommandText;
        private static readonly string Sem4NotificationsTableInsertCommandText = Resources.Sem4NotificationsTableInsertCommandText;
        private static readonly string Sem3StatisticTableSelectCommandText = Resources.Sem3StatisticTableSelectCommandText;
        private static readonly string Sem3ConfigurationTableSelectPolicyGuidCommandText =
            Resources.Sem3ConfigurationTableSelectPolicyGuidCommandText;
        private static readonly string Sem4GuidMapTableSelectIdByGuidCommandText = Resources.Sem4GuidMapTableSelectIdByGuidCommandText;
        private static readonly string Sem4GuidMapTableSelectNextIdCommandText = Resources.Sem4GuidMapTableSelectNextIdCommandText;
        private static readonly string Sem4GuidMapTableInsertCommandText = Resources.Sem4GuidMapTableInsertCommandText;
        private static readonly string Sem3ConfigurationTableSelectProcessingServerIdCommandText =
            Resources.Sem3ConfigurationTableSelectProcessingServerIdCommandText;
        private static readonly string Sem4StatisticsTableDeleteCommandText = Resources.Sem4StatisticsTableDeleteCommandText;
        private static readonly string Sem4StatisticsTableInsertCommandText = Resources.Sem4StatisticsTableInsertCommandText;
        private static readonly string Sem4UserStatisticsTableDeleteCommandText = Resources.Sem4UserStatisticsTableDeleteCommandText;
        private static readonly string Sem4UserStatisticsTableInsertCommandText = Resources.Sem4UserStatisticsTableInsertCommandText;

        /// <summary>
        /// These two are not readonly because Main replaces each one with itself formatted by a
        /// path argument, and every later database call depends on that replacement having already
        /// happened.
        /// </summary>
        private static string sem3ConnectionString = Resources.Sem3ConnectionString;
        private static string sem4ConnectionString = Resources.Sem4ConnectionString;

        private static void Main(string[] args)
        {
            // Exactly two arguments are required. Environment.Exit ends the process here, so the
            // try block below never runs with a wrong argument count.
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: DalveNia.exe <v3 database> <v4 database>");
                Environment.Exit(-1);
            }

            try
            {
                // Each resource string is used as a composite format whose {0} receives the
                // matching path argument: args[0] for the v3 database and args[1] for the v4
                // database.
                sem3ConnectionString = string.Format(sem3ConnectionString, args[0]);
                sem4ConnectionString = string.Format(sem4ConnectionString, args[1]);

                Console.WriteLine("SELECT - v3 Default language");
                // The scalar result is converted with Convert.ToInt32. It is read before the users
                // so that it can be stamped onto each of them below.
                Int32 languageId = Convert.ToInt32(PreConnection.GetObject(ProviderInvariantName, sem3ConnectionString, Resources.Sem3DefaultLanguage));
                Console.WriteLine("INSERT - v4 Default language");
                // The value is stored in v4 through the generic insert command, under the two key
                // names given here.
                PreConnection.SetInt(ProviderInvariantName, sem4ConnectionString, Resources.Sem4FillterInsertCommandText, "v3Convert\\defaultLanguageID", "defaultLanguageID", languageId);

                Console.WriteLine("Select - SEM 3 User");
                List<Users> users = Connection.Get<Users>(ProviderInvariantName, sem3ConnectionString, Sem3UserTableSelectCommandText);
                int usersRowCount = users.Count;
                // Every migrated user takes the v3 default language, which overwrites whatever
                // LanguageId the select mapped.
                foreach (Users user in users)
                {
                    user.LanguageId = languageId;
                }
                Console.WriteLine(string.Format("{0} SEM 3 User rows selected" + '\r' + '\n', usersRowCount));

                Console.WriteLine("Update - SEM 4 Users");
                // Existing v4 user rows are updated, not inserted. The count printed afterwards is
                // the size of the list, not the number of rows the database reports as changed.
                PreConnection.Set(ProviderInvariantName, sem4ConnectionString, Sem4UsersTableUpdateCommandText, users);
                Console.WriteLine(string.Format("{0} SEM 4 Users rows updated" + '\r' + '\n', usersRowCount));

                Console.WriteLine("SELECT - SEM 3 User Post Processing");
                List<UserPostProcessingType> userPostProcessings = Connection.Get<UserPostProcessingType>(
                    ProviderInvariantName, sem3ConnectionString, Resources.SEM3UserPostProcessingType);
                Console.WriteLine("INSERT - SEM 4 User Post Processing");
                PreConnection.Set(ProviderInvariantName, sem4ConnectionString, Resources.Sem4FillterInsertCommandText, userPostProcessings);
                
                Console.WriteLine("Select - SEM 3 Notification");
                List<Notifications> notifications = Connection.Get<Notifications>(
                    ProviderInvariantName, sem3ConnectionString, Sem3NotificationTableSelectCommandText);
                int notificationsRowCount = notifications.Count;
                Console.WriteLine(string.Format("{0} SEM 3 Notification rows selected", notificationsRowCount));
                // Fill gets the list by ref together with the email-address lookup query, and it
                // adds a UniqueId to each notification before the insert. The count printed is
                // still the number selected.
                PreConnection.Fill(ProviderInvariantName, sem3ConnectionString, Sem3EmailAddressTableSelectUniqueIdByEmailCommandText, ref notifications);
                Console.WriteLine(string.Format("{0} SEM 3 Notification rows filled with UniqueId" + '\r' + '\n', notificationsRowCount));
                Console.WriteLine("Insert - SEM 4 Notifications");
                PreConnection.Set(ProviderInvariantName, sem4ConnectionString, Sem4NotificationsTableInsertCommandText, notifications);
                Console.WriteLine(string.Format("{0} SEM 4 Notifications rows inserted" + '\r' + '\n', notificationsRowCount));

                

                Console.WriteLine("Select - SEM 4 Configuration - UserGroupGUID");
                // The user group comes from a constant on Users and not from a query, even though
                // the message above says Select.
                Guid userGroupId = Users.DefaultUserGroupId;

                // Policy

                Console.WriteLine("Select - SEM 4 Configuration - PolicyGUID");
                // The policy GUID and the processing server GUID are both queried through the v4
                // connection string, using the Get overload that returns a Guid.
                Guid policyGuid = PreConnection.Get(
                    ProviderInvariantName, sem4ConnectionString, Sem3ConfigurationTableSelectPolicyGuidCommandText);

                // Statistics

                Console.WriteLine("Select - SEM 4 Configuration - ProcessingServerGuid");
                Guid processingServerGuid = PreConnection.Get(
                    ProviderInvariantName, sem4ConnectionString, Sem3ConfigurationTableSelectProcessingServerIdCommandText);

                Console.WriteLine("Select - SEM 3 Statistic");
                // The user group, policy and processing server GUIDs are passed into the
                // statistics read so that each UserStatistics entry carries them.
                List<UserStatistics> userStatistics = PreConnection.Get(
                    ProviderInvariantName, sem3ConnectionString, Sem3StatisticTableSelectCommandText,
                    userGroupId, policyGuid, processingServerGuid);
                Console.WriteLine("Insert - SEM 4 Statistics");
                // The same list is written twice, first through the Statistics insert and then
                // through the UserStatistics insert.
                PreConnection.Set(ProviderInvariantName, sem4ConnectionString, Sem4StatisticsTableInsertCommandText, userStatistics);
                Console.WriteLine("Insert - SEM 4 UserStatistics");
                PreConnection.Set(ProviderInvariantName, sem4ConnectionString, Sem4UserStatisticsTableInsertCommandText,
                    userStatistics);

                Console.WriteLine("SELECT - v3 SenderFilter");
                // Each filter block reads from v3 under a path of the form
                // UserGroup\-1\Filters\{id} and writes to v4 under Filters\{id}. The user-group
                // prefix is dropped and the braced id stays the same on both sides.
                List<FilterConfiguration> senderFilterConfigurations = Connection.Get<FilterConfiguration>(
                    ProviderInvariantName, sem3ConnectionString, string.Format(
                        Resources.Sem3FilterConfigurationSelectCommandText,
                        @"UserGroup\-1\Filters\{6A87ADB0-C5AD-48CF-963D-C14F71732C5F}"));
                Console.WriteLine("INSERT - v4 SenderFilter");
                PreConnection.Set(ProviderInvariantName, sem4ConnectionString, Resources.Sem4FillterInsertCommandText,
                    senderFilterConfigurations, @"Filters\{6A87ADB0-C5AD-48CF-963D-C14F71732C5F}");

                Console.WriteLine("SELECT - v3 LanguageFilter");
                List<FilterConfiguration> languageFilterConfigurations = Connection.Get<FilterConfiguration>(
                    ProviderInvariantName, sem3ConnectionString, string.Format(
                        Resources.Sem3FilterConfigurationSelectCommandText,
                        @"UserGroup\-1\Filters\{7505D15D-07D7-4860-A95D-98E8E7BFA5AA}"));
                Console.WriteLine("INSERT - v4 LanguageFilter");
                PreConnection.Set(ProviderInvariantName, sem4ConnectionString, Resources.Sem4FillterInsertCommandText,
                    languageFilterConfigurations, @"Filters\{7505D15D-07D7-4860-A95D-98E8E7BFA5AA}");

                Console.WriteLine("SELECT - v3 CommunityFilter");
                List<FilterConfiguration> communityFilterConfigurations = Connection.Get<FilterConfiguration>(
                    ProviderInvariantName, sem3ConnectionString, string.Format(
                        Resources.Sem3FilterConfigurationSelectCommandText,
                        @"UserGroup\-1\Filters\{4E3E5411-9A5D-4280-84DA-4A6A0CD3BA92}"));
                Console.WriteLine("INSERT - v4 CommunityFilter");
                PreConnection.Set(ProviderInvariantName, sem4ConnectionString, Resources.Sem4FillterInsertCommandText,
                    communityFilterConfigurations, @"Filters\{4E3E5411-9A5D-4280-84DA-4A6A0CD3BA92}");

                Console.WriteLine("SELECT - v3 User Filter Configurations");
                List<UserFilterConfiguration> userFilterConfigurations = Connection.Get<UserFilterConfiguration>(ProviderInvariantName, sem3ConnectionString, Resources.Sem3UserFilterConfigurationSelectCommandText);
                Console.WriteLine("INSERT - v4 User Filter Configurations");
                PreConnection.Set(ProviderInvariantName, sem4ConnectionString, Resources.Sem4FillterInsertCommandText, userFilterConfigurations);
                Console.WriteLine("SELECT - v3 Post Processing Configuration");
                // The post-processing settings reuse the filter configuration select with the
                // UserGroup\-1\Settings path. The insert below takes no target path.
                List<PostProcessing> postProcessingConfigurations = Connection.Get<PostProcessing>(
                   ProviderInvariantName, sem3ConnectionString, string.Format(
                       Resources.Sem3FilterConfigurationSelectCommandText, @"UserGroup\-1\Settings"));
                Console.WriteLine("INSERT - v4 Post Processing Configuration");
                PreConnection.Set(
                    ProviderInvariantName, sem4ConnectionString, Resources.Sem4FillterInsertCommandText, postProcessingConfigurations);

                Console.WriteLine("Retrieve v3 License Keys");
                // Any exception during license retrieval is absorbed here and never reaches the
                // outer catch, so the program still exits with 0 when no keys are stored.
                try
                {
                    using (com.pellalor.licensing.sem.SEMConnection25 p2C = new com.pellalor.licensing.sem.SEMConnection25())
                    {
                        com.pellalor.licensing.sem.InstallationInfo info = GetInstallationInfo();

                        if (info != null)
                        {
                            com.pellalor.licensing.sem.SignInResultInfo signinInfo = p2C.SignIn(info);
                            // Keys are accepted only when the reply carries the hash of the
                            // Verification value that was sent, concatenated with Identity, using
                            // the same Hasish function.
                            if (signinInfo.Results.Verification == Hasish(info.Verification + info.Identity))
                            {
                                List<ProductKey> productKeys = GetProductKeys(signinInfo.ProductKeys);
                                // The insert is skipped when no key survived the filtering in
                                // GetProductKeys.
                                if (productKeys.Count != 0)
                                {
                                    PreConnection.Set(ProviderInvariantName, sem4ConnectionString,
                                                                  Resources.Sem4FillterInsertCommandText, productKeys);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }



            }
            catch(Exception ex)
            {
                // The message and the stack trace are printed before the -1 exit code.
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                Environment.Exit(-1);
            }
            Environment.Exit(0);
        }

        /// <summary>
        /// The product keys of the licensing answer that v4 takes over: the non-expired keys of the
        /// Server edition products.
        /// </summary>
        internal static List<ProductKey> GetProductKeys(com.pellalor.licensing.sem.ProductKeyInfo[] productKeyInfos)
        {
            // Each ProductKeyData value is split on '|'. Only values with exactly seven fields are
            // considered, and any other field count skips the entry silently.
            List<ProductKey> productKeys = new List<ProductKey>();
            foreach (com.pellalor.licensing.sem.ProductKeyInfo productKeyInfo in productKeyInfos)
            {
                string[] parts = productKeyInfo.ProductKeyData.Split('|');
                if (parts.Length == 7)
                { // Non expired.
                    // The seventh field must match the yyyyMMddHHmm layout exactly. A malformed
                    // timestamp throws out of this method, and the whole key list is then lost in
                    // Main's inner catch.
                    DateTime exp = DateTime.ParseExact(parts[6], "yyyyMMddHHmm", CultureInfo.CurrentCulture).ToLocalTime();
                    // Keys whose expiry is at or before the current local time are dropped.
                    if (exp > DateTime.Now)
                    {
                        // Extract product.
                        if (productKeyInfo.ProductKeyData.Contains("|SFEXSRV"))
                        { // SFE only is supported by Server edition.
                            // The SFEXSRV marker is tested before VFEXSRV, so data containing both
                            // markers yields only an SFEXSRV entry. The stored value is
                            // ProductKey, not the pipe-separated data.
                            productKeys.Add(new ProductKey("SFEXSRV", productKeyInfo.ProductKey));
                        }
                        else if (productKeyInfo.ProductKeyData.Contains("|VFEXSRV"))
                        { // VFE only is supported by Server edition.
                            productKeys.Add(new ProductKey("VFEXSRV", productKeyInfo.ProductKey));
                        }
                    }
                }
            }
            return productKeys;
        }

        /// <summary>
        /// Initializes an InstallationInfo object.
        /// </summary>
        private static com.pellalor.licensing.sem.InstallationInfo GetInstallationInfo()
        {
            // The method returns null if any step throws, and Main then skips the sign-in
            // completely.
            com.pellalor.licensing.sem.InstallationInfo info = new com.pellalor.licensing.sem.InstallationInfo();
            try
            {
                string identity;
                string machineKey;
                string email;
                string company;
                string contact;
                bool is64Bit;
                string frameworkVersion;
                GetSEMv3ConfigurationDetails(out identity, out machineKey, out email, out company, out contact, out is64Bit, out frameworkVersion);
                info.Identity = identity;
                info.MachineKey = machineKey;
                info.ContactEmail = email;
                info.ContactCompany = company;
                info.ContactName = contact;
                info.Clients = -3;
                info.AntivirusInstalled = false;
                info.AntivirusClients = -3;
                info.OWAPluginInstalled = false;
                info.OWAPluginVersion = "0.0.0.0";
                // Verification is the hash of Identity followed by a fresh GUID, so it differs on
                // every call. Main checks the reply against the hash of this value plus Identity,
                // which means both must come from this same instance.
                info.Verification = Hasish(info.Identity + Guid.NewGuid().ToString("D"));
                info.Is64Bit = is64Bit;
                info.FrameworkVersion = frameworkVersion;
                info.IsHosted = false;
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Could not initialize InstallationInfo." + ex.Message);
                info = null;
            }
            return info;
        }

        /// <summary>
        /// Gets some Configuration details from SEM v3 for License Updates verification.
        /// </summary>
        private static void GetSEMv3ConfigurationDetails(out string identity, out string machineKey, out string email, out string company, out string contact, out bool is64Bit, out string frameworkVersion)
        {
            // Every out value gets a default first. A missing registry key or value leaves an
            // empty string or false, so InstallationInfo is built with blanks instead of failing.
            identity = string.Empty;
            machineKey = string.Empty;
            email = string.Empty;
            company = string.Empty;
            contact = string.Empty;
            frameworkVersion = string.Empty;
            is64Bit = false;
            // Get the identity and machine key from the registry
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\PellaLor\Installation", false);
            if (key != null)
            {
                // Each value is read with a null default and converted with Convert.ToString,
                // whatever registry type it was stored as.
                object v = key.GetValue("Identity", null);
                if (v != null)
                {
                    identity = Convert.ToString(v);
                }
                v = key.GetValue("MachineKey", null);
                if (v != null)
                {
                    machineKey = Convert.ToString(v);
                }
                v = key.GetValue("Email", null);
                if (v != null)
                {
                    email = Convert.ToString(v);
                }
                v = key.GetValue("Company", null);
                if (v != null)
                {
                    company = Convert.ToString(v);
                }
                v = key.GetValue("Contact", null);
                if (v != null)
                {
                    contact = Convert.ToString(v);
                }
                v = key.GetValue("FrameworkVersion", null);
                if (v != null)
                {
                    frameworkVersion = Convert.ToString(v);
                }
                key.Close();
            }
            // A second key, opened read-only, supplies only the 64-bit flag.
            key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\PellaLor\Enterprise\Settings", false);
            if (key != null)
            {
                object v = key.GetValue("Is64Bit", null);
                if (v != null)
                {
                    // The flag is true only when the string form of the value is exactly "True".
                    // Inputs such as "true" or a numeric 1 give false.
                    is64Bit = (Convert.ToString(v) == "True");
                }
            }
        }

        /// <summary>
        /// The method returns the Base64 form of the MD5 digest of the UTF-8 bytes of key. A
        /// 16-byte digest always gives a 24-character string ending in "==". The output is
        /// deterministic, and the verification comparison in Main relies on that.
        /// </summary>
        private static string Hasish(string key)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            System.Security.Cryptography.MD5CryptoServiceProvider provider =
                new System.Security.Cryptography.MD5CryptoServiceProvider();
            return Convert.ToBase64String(provider.ComputeHash(encoding.GetBytes(key)));
        }
    }
}
