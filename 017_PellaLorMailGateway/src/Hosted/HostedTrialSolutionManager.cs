/*
 * Handles the two steps of a hosted trial sign-up: checking the submitted data, then creating the
 * trial. Validation parses a URL-style query string and checks the contact email and company name
 * against the user and usergroup directories under reader locks. It then splits the submitted
 * domains into taken and free ones, resolves MX records, and writes errors, infos and discovered
 * domain/IP pairs into an XML response. When no usable domain was given, it falls back to the
 * email's domain. Creation queues background work that re-parses a different field set, creates
 * the usergroup, contact user, domains and notification under writer locks, and undoes the user
 * and usergroup if an exception occurs.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;

using SF = PellaLor;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Net;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy;
using PellaLor.Common.Reflection;
using PellaLor.Common.Security;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Administration.Server;
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.Plugin.v1.Client.Service;
using NotificationManager = PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.UserDirectory.DatabaseDirectory;
using PellaLor.MailGateway.Administration;
using PellaLor.MailGateway.Net.Routing;
using PellaLor.MailGateway.UserDirectory;
using PellaLor.MailGateway.UserDirectory.DatabaseDirectory;

#endregion Using directives

namespace PellaLor.MailGateway.Hosted
{
    /// <summary>
    /// Validates and creates hosted trial solutions.
    /// </summary>
    internal sealed class HostedTrialSolutionManager
    {
        #region Constants

        // <errorz>
        // error:0:
        // error:1:QUERY_STRING_PARSING
        // error:2:USERGROUP_NAME_EXISTS
        // error:3:EMAIL_EXISTS
        // error:4:ALL_DOMAINS_WRONG
        // error:5:NO_MXRECORDS_FOUND
        // error:6:NO_VALID_DOMAIN_FROM_EMAIL
        // error:7:CONTACT_EMAIL_DOMAIN_EXIST
        // </errorz>
        // <infos>
        // info:1:SOME_DOMAINS_WRONG
        // info:2:NO_MXRECORDS_FOR_SOME_DOMAINS
        // info:3:MXRECORD_DISCOVERED_FROM_EMAILS_DOMAIN
        // </infos>

        private const int ERROR_CODE_DEFAULT = 0;
        /// <summary>
        /// These codes are written into the XML response. Error and info codes are numbered
        /// separately, so 1 is a parsing error when written with WriteErrorMsg and a different
        /// meaning when written with WriteInfoMsg.
        /// </summary>
        private const int ERROR_CODE_QUERY_STRING_PARSING = 1;
        private const int ERROR_CODE_USERGROUP_NAME_EXISTS = 2;
        private const int ERROR_CODE_EMAIL_EXISTS = 3;
        private const int ERROR_CODE_ALL_DOMAINS_WRONG = 4;
        private const int ERROR_CODE_NO_MXRECORDS_FOUND = 5;
        private const int ERROR_CODE_NO_VALID_DOMAIN_FROM_EMAIL = 6;
        private const int ERROR_CODE_CONTACT_EMAIL_DOMAIN_EXIST = 7;
        private const int INFO_CODE_SOME_DOMAINS_WRONG = 1;
        private const int INFO_CODE_NO_MXRECORDS_FOR_SOME_DOMAINS = 2;
        private const int INFO_CODE_MXRECORD_DISCOVERED_FROM_EMAILS_DOMAIN = 3;
        private const int ERROR_CODE_INVALID_DOMAIN = 100;

        /// <summary>
        /// Written by the background creation path together with the exception message, whatever
        /// step threw.
        /// </summary>
        private const int DEBUG_ERROR_CODE_EXCEPTION_THROWN = 5000;

        private const string CLASS_NAME = "HostedTrialSolutionManager";

        /// <summary>
        /// log level enum
        /// </summary>
        internal enum LogLevelEnum : byte
        {
            /// <summary>
            /// Apart from Nothing, each level is a distinct power of two, so levels could be
            /// combined as bits.
            /// </summary>
            Nothing = 0, Info = 1, Warning = 2, Error = 4, CriticalError = 8, Requests = 16, PostedData = 32
        }

        /// <summary>
        /// The Domains field is split on any of these characters, including space, comma, CR and
        /// LF. '.' and '-' are not delimiters, so they stay inside domain names. Example: "a.com,
        /// b.org;c.net" gives "a.com", "b.org" and "c.net".
        /// </summary>
        private static readonly char[] InputDomainDelimiters = new char[] { '\"', '+', '‘', '’', '£', '#', '%', '¤', ':', '?', ';', '@', '=', '&', '!', '{', '}', '\\', '|', '/', '~', '^', '[', ']', '`', ' ', ',', '\a', '\n', '\r' };

        #endregion Constants

        #region Constructors

        /// <summary>
        /// The class keeps no instance state and every helper is static. Separate calls therefore
        /// share only the directory singletons and their locks.
        /// </summary>
        internal HostedTrialSolutionManager()
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Returns xmlResponse.ContainsErrors, so true means the request failed validation. The XML
        /// in response is produced in every case, even after an exception, because it is built in
        /// the finally block.
        /// </summary>
        internal bool ValidateTrialSolutionDataForCreation(string querystring, MailGatewayAdministration administrationInterface, out string response)
        {
            // Collects every error, info and domain entry written along the path below. Several
            // entries can be written for one request.
            HostedTrialSolutionXmlResponse xmlResponse = new HostedTrialSolutionXmlResponse();

            string[] domains;
            string email = string.Empty;
            string name = string.Empty;
            // Set by the parser when the Domains field was non-empty, even if none of its entries
            // passed validation. Whether domain parsing or email fallback runs depends on this
            // flag.
            bool somethingInDomainsToProtectField = false;

            MailGatewayDatabaseUserDirectory tempUserDirectory = null;
            MailGatewayUsergroupDirectory tempUsergroupDirectory = null;

            try
            {
                // Parsing fails when Name is empty, or when Email is empty or invalid. Domains are
                // optional at this stage.
                if (ParseQueryString(querystring, out domains, out email, out name, out somethingInDomainsToProtectField))
                {
                    // The `as` cast yields null if the current directory is of another type, and
                    // the next line would then throw into the catch below.
                    tempUserDirectory = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>>().Current as MailGatewayDatabaseUserDirectory;
                    // The reader lock is held through both email checks. In the two error branches
                    // it stays held and is released by the finally block.
                    tempUserDirectory.SyncObject.AcquireReaderLock();

                    // validate email against usernames
                    if (tempUserDirectory.ValidateUsername( email, Guid.Empty))
                    {
                        // ValidateUsername returning true is handled as the email already being
                        // someone's login name. The same error code as a duplicate email is
                        // written.
                        LogMessage(LogLevelEnum.Error, CLASS_NAME, "Email already used as username :: " + email);
                        xmlResponse.WriteErrorMsg(ERROR_CODE_EMAIL_EXISTS, email);
                    }
                    else if (tempUserDirectory.CheckEmailExist(email, Guid.Empty))// validate email against other emails
                    {
                        LogMessage(LogLevelEnum.Error, CLASS_NAME, "Email already used :: " + email);
                        xmlResponse.WriteErrorMsg(ERROR_CODE_EMAIL_EXISTS, email);
                    }
                    else
                    {
                        // The lock is released here and the variable is nulled so that the finally
                        // block does not release it a second time. The usergroup lock is taken
                        // only after this point, so the two reader locks are never held together.
                        tempUserDirectory.SyncObject.ReleaseReaderLock();
                        tempUserDirectory = null;

                        tempUsergroupDirectory = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current as MailGatewayUsergroupDirectory;
                        // Held only while the company name is checked and the usergroup list
                        // reference is read.
                        tempUsergroupDirectory.SyncObject.AcquireReaderLock();

                        // validate name against usergroups
                        if (tempUsergroupDirectory.ValidateUsergroupName(name))
                        {
                            LogMessage(LogLevelEnum.Error, CLASS_NAME, "Company name already used :: " + name);
                            // The name is reported as taken when ValidateUsergroupName returns
                            // true. No domain or MX work is done in that case.
                            xmlResponse.WriteErrorMsg(ERROR_CODE_USERGROUP_NAME_EXISTS, name);
                        }
                        else
                        {
                            // The list reference is read under the lock but used after release by
                            // CheckOutDomains and the email fallback.
                            IUsergroupList tempList = tempUsergroupDirectory.Usergroups;
                            tempUsergroupDirectory.SyncObject.ReleaseReaderLock();
                            tempUsergroupDirectory = null;

                            // If the field was empty, or all its entries were rejected during
                            // parsing, the contact email's domain is tried instead.
                            if (somethingInDomainsToProtectField)
                            {
                                // check for empty domains array
                                if (domains != null && domains.Length != 0)
                                {
                                    // check for wrong domains
                                    string[] alreadyUsedDomains, usableDomains;
                                    // Each domain is lower-cased and compared against the
                                    // TopDomains of every existing usergroup. The two outputs
                                    // together hold every input domain.
                                    CheckOutDomains(domains, out alreadyUsedDomains, out usableDomains, tempList);

                                    // Example: three submitted domains, all already listed under
                                    // some usergroup, give three used domains and error 4 listing
                                    // all of them. No DNS lookups are made in that case.
                                    if (domains.Length == alreadyUsedDomains.Length)
                                    {
                                        LogMessage(LogLevelEnum.Error, CLASS_NAME, "All domains used :: " + BuildResponseString(alreadyUsedDomains));
                                        xmlResponse.WriteErrorMsg(ERROR_CODE_ALL_DOMAINS_WRONG, BuildResponseString(alreadyUsedDomains));
                                    }
                                    else
                                    {
                                        // find mx records
                                        string[] undiscoveredDomains = null;
                                        // Because not every domain is taken, usableDomains has at
                                        // least one entry here. An exception from a DNS lookup
                                        // escapes to the outer catch and produces the default
                                        // error.
                                        List<HostedTrialSolutionDomainData> receivedMXRecordData = FindMXRecordsForDomains(usableDomains, out undiscoveredDomains);

                                        // True when no usable domain yielded an MX host with an
                                        // address.
                                        if (undiscoveredDomains.Length == usableDomains.Length)   // nothing discovered
                                        {
                                            // With nothing taken, every domain simply lacked MX
                                            // records, and one error lists them all.
                                            if (alreadyUsedDomains.Length == 0)
                                            {
                                                LogMessage(LogLevelEnum.Error, CLASS_NAME, "No MX records found");
                                                xmlResponse.WriteErrorMsg(ERROR_CODE_NO_MXRECORDS_FOUND, BuildResponseString(undiscoveredDomains));
                                            }
                                            else
                                            {
                                                // When some domains were taken and the rest had no
                                                // MX records, two errors are written: one listing
                                                // the taken domains and one listing the undiscovered
                                                // ones.
                                                LogMessage(LogLevelEnum.Error, CLASS_NAME, "Already used domains :: " + BuildResponseString(alreadyUsedDomains));
                                                xmlResponse.WriteErrorMsg(ERROR_CODE_ALL_DOMAINS_WRONG, BuildResponseString(alreadyUsedDomains));
                                                LogMessage(LogLevelEnum.Error, CLASS_NAME, "No MX records found for these domains :: " + BuildResponseString(undiscoveredDomains));
                                                xmlResponse.WriteErrorMsg(ERROR_CODE_QUERY_STRING_PARSING, BuildResponseString(undiscoveredDomains));
                                            }
                                        }
                                        else
                                        {
                                            // This is partial success. A warning-level info lists
                                            // the domains without MX data, and the discovered ones
                                            // are still returned below.
                                            if (undiscoveredDomains.Length != 0)   // some domains wrong
                                            {
                                                LogMessage(LogLevelEnum.Warning, CLASS_NAME, "No MX records fournd for these domains :: " + BuildResponseString(undiscoveredDomains));
                                                xmlResponse.WriteInfoMsg(INFO_CODE_NO_MXRECORDS_FOR_SOME_DOMAINS, BuildResponseString(undiscoveredDomains));
                                            }

                                            // Only domains with a resolved address are written,
                                            // each paired with the address of its first MX
                                            // exchange.
                                            xmlResponse.WriteDomains(receivedMXRecordData);
                                        }
                                    }
                                }
                                else
                                {
                                    // Reached when the Domains field had text but no entry
                                    // survived parsing.
                                    TryToDiscoverMXRecordsFromEmail(email, tempList, xmlResponse);
                                }
                            }
                            else
                            {
                                // Reached when no Domains field was sent at all.
                                TryToDiscoverMXRecordsFromEmail(email, tempList, xmlResponse);
                            }
                        }
                    }
                }
                else //general parsing error
                {
                    LogMessage(LogLevelEnum.Error, CLASS_NAME, "Parsing input data failed");
                    xmlResponse.WriteErrorMsg(ERROR_CODE_QUERY_STRING_PARSING, string.Empty);
                }
            }
            catch (Exception ex)
            {
                // An exception here writes the default error message, so the returned flag
                // reports an error.
                LogMessage(LogLevelEnum.CriticalError, CLASS_NAME, "SO FATAL ERROR THAT I HOPE I'LL NEVER GET ONE :: " + ex.Message);
                xmlResponse.WriteErrorMsg(ERROR_CODE_DEFAULT, string.Empty);
            }
            finally
            {
                // Each lock variable is non-null only if its lock is still held. The branches
                // above null the variable right after an early release, so each lock is released
                // exactly once.
                if (tempUserDirectory != null)
                {
                    tempUserDirectory.SyncObject.ReleaseReaderLock();
                    tempUserDirectory = null;
                }

                if (tempUsergroupDirectory != null)
                {
                    tempUsergroupDirectory.SyncObject.ReleaseReaderLock();
                    tempUsergroupDirectory = null;
                }

                // Generated here so that both the normal path and the catch path return the XML
                // built so far.
                response = xmlResponse.GenerateOutputXml();
            }

            return xmlResponse.ContainsErrors;
        }

        /// <summary>
        /// Derives a single domain from the contact email, checks that no usergroup already uses
        /// it, and resolves its MX host. The outcome is written to the shared response. Exceptions
        /// are caught here, so they never reach the caller's catch block.
        /// </summary>
        private static void TryToDiscoverMXRecordsFromEmail(string email, IUsergroupList usergroupList, HostedTrialSolutionXmlResponse xmlResponse)
        {
            try
            {
                LogMessage(LogLevelEnum.Info, CLASS_NAME, "Discovering mx records from email's domain :: " + email);
                // An address that cannot be split yields EmailAddressData.Empty, and that case is
                // handled by the else branch below.
                MailStrategy.EmailAddressData emailData = MailStrategy.SplitEmailAddress(email);

                if (emailData != MailStrategy.EmailAddressData.Empty)
                {
                    string domain = emailData.Domain;
                    string[] domains = new string[] { domain };

                    string[] usedDomains, usableDomains;
                    // The one-element array is checked exactly as the Domains field would be, so a
                    // domain already owned by a usergroup ends up in usedDomains.
                    CheckOutDomains(domains, out usedDomains, out usableDomains, usergroupList);

                    // Equal lengths mean that the single domain is free.
                    if (usableDomains.Length == domains.Length)
                    {
                        // Returns an empty string when there is no MX record, or when the first
                        // exchange does not resolve.
                        string ip = TryToFindMXRecordForDomain(domain);

                        if (!string.IsNullOrEmpty(ip))
                        {
                            LogMessage(LogLevelEnum.Info, CLASS_NAME, string.Format("IP Address: {0} discovered for domain: {1}", ip, domain));
                            xmlResponse.WriteInfoMsg(INFO_CODE_MXRECORD_DISCOVERED_FROM_EMAILS_DOMAIN, domain);

                            // Built in the same shape as FindMXRecordsForDomains output, so the
                            // response sees one valid domain/IP pair.
                            List<HostedTrialSolutionDomainData> domainList = new List<HostedTrialSolutionDomainData>(1);
                            HostedTrialSolutionDomainData domainData = new HostedTrialSolutionDomainData();
                            domainData.DomainName = domain;
                            domainData.IP = ip;
                            domainData.Valid = true;
                            domainList.Add(domainData);

                            xmlResponse.WriteDomains(domainList);
                        }
                        else
                        {
                            LogMessage(LogLevelEnum.Error, CLASS_NAME, "No domain from email: " + email);
                            // The domain was free but no address was found for its MX host.
                            xmlResponse.WriteErrorMsg(ERROR_CODE_NO_VALID_DOMAIN_FROM_EMAIL, email);
                        }
                    }
                    else
                    {
                        LogMessage(LogLevelEnum.Error, CLASS_NAME, string.Format("Domain: {1} from email: {0} already used", email, domain));
                        // The email's domain is already listed under an existing usergroup.
                        xmlResponse.WriteErrorMsg(ERROR_CODE_CONTACT_EMAIL_DOMAIN_EXIST, domain);
                    }
                }
                else
                {
                    LogMessage(LogLevelEnum.Error, CLASS_NAME, "No domain from email: " + email);
                    // Reached when the email could not be split into parts.
                    xmlResponse.WriteErrorMsg(ERROR_CODE_CONTACT_EMAIL_DOMAIN_EXIST, email);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from a DNS lookup, is reported as error 6 with the
                // email.
                LogMessage(LogLevelEnum.CriticalError, CLASS_NAME, "FATAL ERROR " + ex.Message);
                xmlResponse.WriteErrorMsg(ERROR_CODE_NO_VALID_DOMAIN_FROM_EMAIL, email);
            }
        }

        /// <summary>
        /// Check out the domains received from the request.
        /// </summary>
        /// <param name="domains">domains received in the request</param>
        /// <param name="usedDomains">domains already used domains</param>
        /// <param name="unusedDomains">usable domains</param>
        private static void CheckOutDomains(string[] domains, out string[] usedDomains, out string[] unusedDomains, IUsergroupList list)
        {
            // Both lists are sized to the input length because either one may end up holding every
            // domain.
            List<string> tempUsedDomainList = new List<string>(domains.Length);
            List<string> tempUnusedDomainList = new List<string>(domains.Length);

            // The loop walks the array from the end, so both outputs come back in reverse input
            // order. Example: ["a.com", "b.com"], both unused, gives unusedDomains ["b.com",
            // "a.com"].
            for (int i = domains.Length; i != 0; )
            {
                // Lower-casing happens before the comparison, and the lower-cased form is what
                // gets returned. Callers therefore see "Example.COM" as "example.com".
                string domain = domains[--i].ToLowerInvariant();
                bool domainUsed = false;

                foreach (IUsergroup usergroup in list)
                {
                    // The first usergroup that lists the domain marks it as used. The break stops
                    // the search, so a domain is added to the used list only once even if several
                    // usergroups list it.
                    if (usergroup.TopDomains.Contains(domain, false))
                    {
                        tempUsedDomainList.Add(domain);
                        domainUsed = true;
                        break;
                    }
                }

                if (!domainUsed)
                {
                    tempUnusedDomainList.Add(domain);
                }
            }

            // A domain appearing twice in the input appears twice in the output.
            usedDomains = tempUsedDomainList.ToArray();
            unusedDomains = tempUnusedDomainList.ToArray();
        }

        /// <summary>
        /// Find MX records for the given domains.
        /// </summary>
        /// <param name="domains"></param>
        /// <param name="undiscoveredDomains"></param>
        /// <returns></returns>
        private static List<HostedTrialSolutionDomainData> FindMXRecordsForDomains(string[] domains, out string[] undiscoveredDomains)
        {
            // Holds only domains whose MX host resolved. Each item is marked valid and keeps input
            // order.
            List<HostedTrialSolutionDomainData> invalidWithoutSearchDomains = new List<HostedTrialSolutionDomainData>(domains.Length);
            List<string> notFound = new List<string>(domains.Length);
            undiscoveredDomains = null;

            // Lookups run one after another, one DNS query per domain. No exception is caught
            // here.
            foreach (string domain in domains)
            {
                string ip = TryToFindMXRecordForDomain(domain);

                // An empty result from TryToFindMXRecordForDomain means no usable MX record, and
                // the domain goes into undiscoveredDomains.
                if (string.IsNullOrEmpty(ip))
                {
                    notFound.Add(domain);
                    continue;
                }

                HostedTrialSolutionDomainData item = new HostedTrialSolutionDomainData();
                item.DomainName = domain;
                item.IP = ip;
                item.Valid = true;

                invalidWithoutSearchDomains.Add(item);
            }

            // Always non-null on return; it is empty when every domain resolved.
            undiscoveredDomains = notFound.ToArray();

            return invalidWithoutSearchDomains;
        }

        /// <summary>
        /// Try to find MX record for a domain.
        /// Could return <code>string.Empty</code> if no MX record was found.
        /// </summary>
        /// <param name="domain"></param>
        /// <returns>IP address as string or empty string</returns>
        private static string TryToFindMXRecordForDomain(string domain)
        {
            // Stays empty if address resolution throws, so the caller sees the same result as for
            // a missing record.
            string ip = string.Empty;
            LogMessage(LogLevelEnum.Info, CLASS_NAME, "Discovering MX records for domain :: " + domain);

            // check whether the domain has a valid IP address
            List<MXRecord> mxRecords = MXLookup.GetMXRecords(domain);

            // Both a null and an empty list count as "no MX record".
            if (mxRecords == null || mxRecords.Count == 0)
            {
                LogMessage(LogLevelEnum.Error, CLASS_NAME, "No MX records found for domain :: " + domain);
                return string.Empty;
            }

            try
            {
                // Only the first record in the returned list is used. Its exchange host name is
                // resolved to a single address string.
                ip = IPConfig.GetIPFromDomainNameAsString(mxRecords[0].Exchange);
            }
            catch (Exception ex)
            {
                LogMessage(LogLevelEnum.CriticalError, CLASS_NAME, "Getting IP address from mxRecords failed :: " + ex.Message);
            }

            // Covers both a failed resolution and one that returned no address.
            if (string.IsNullOrEmpty(ip))
            {
                return string.Empty;
            }

            LogMessage(LogLevelEnum.Info, CLASS_NAME, string.Format("MX record {0} found for domain: {1}", ip, domain));
            return ip;
        }

        #region -- create trial solution --

        /// <summary>
        /// The reply is success as soon as the work is queued. The outcome of the background
        /// creation does not come back through this method's response or return value.
        /// </summary>
        internal bool CreateHostedTrialSolution(string querystring, MailGatewayAdministration administrationInterface, out string response)
        {
            string messageToSendBackFromAsync = string.Empty;

            // The fourth argument is passed by value. Anything the background method assigns to
            // its own response parameter therefore stays local to that method.
            AsynchroniousInvoke.FireAndForget<string, MailGatewayAdministration, string>(
                new Action<string, MailGatewayAdministration, string>(CreateHostedTrialSolutionInternal), querystring,
                administrationInterface, messageToSendBackFromAsync);

            // Built and returned without waiting for the background work to run.
            HostedTrialSolutionXmlResponse xmlResponse = new HostedTrialSolutionXmlResponse();
            xmlResponse.WriteSuccess();
            response = xmlResponse.GenerateOutputXml();

            return true;
        }

        /// <summary>
        /// Runs on a background thread. It re-validates the input, then creates the records in this
        /// order: usergroup with routing, contact user, domains, notification, login. Locks are
        /// always taken in the order user directory, then usergroup directory; the domain directory
        /// lock is taken only after the user lock is released.
        /// </summary>
        private static void CreateHostedTrialSolutionInternal(string querystring, MailGatewayAdministration administrationInterface, string response)
        {
            HostedTrialSolutionReceivedData recievedData = null;
            Guid usergroupGUID = Guid.Empty;
            Guid contactUserGUID = Guid.Empty;

            HostedTrialSolutionXmlResponse xmlResponse = new HostedTrialSolutionXmlResponse();

            MailGatewayDatabaseUserDirectory userDirectory = null;
            UsergroupDirectory usergroupDirectory = null;
            DomainDirectory domainDirectory = null;
            PluginUserList pluginUserList = null;
            MailGatewayDatabaseUser databaseUser = null;

            try
            {
                // This overload requires paired domain/ip values that match the domains' MX
                // addresses, plus a fixed set of contact fields. A failure here writes a default
                // error without touching any directory.
                if (ParseQueryString(querystring, out recievedData))
                {
                    userDirectory = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>>().Current as MailGatewayDatabaseUserDirectory;
                    // The writer lock is held from the duplicate checks until the user list is
                    // written back. No other writer can add a conflicting user in between.
                    userDirectory.SyncObject.AcquireWriterLock();

                    // The company name is checked against user login names. A match throws, and
                    // the catch block runs with nothing created yet.
                    if (userDirectory.ValidateUsername(recievedData.CompanyName, Guid.Empty))
                    {
                        LogMessage(LogLevelEnum.Error, CLASS_NAME, string.Format("Usergroup name already used: {0}", recievedData.CompanyName));
                        throw new Exception(string.Format("Usergroup name already used: {0}", recievedData.CompanyName));
                    }

                    // A duplicate contact email also throws before anything is created, so the
                    // rollback finds empty GUIDs and a null user.
                    if (userDirectory.CheckEmailExist(recievedData.ContactEmail, Guid.Empty))
                    {
                        LogMessage(LogLevelEnum.Error, CLASS_NAME, string.Format("Email already used: {0}", recievedData.ContactEmail));
                        throw new Exception(string.Format("Email already used: {0}", recievedData.ContactEmail));
                    }

                    // This is a direct cast rather than `as`: an unexpected directory type throws
                    // an InvalidCastException, which the catch block handles.
                    usergroupDirectory = (UsergroupDirectory)ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current;
                    usergroupDirectory.SyncObject.AcquireWriterLock();

                    // Reads inherited settings from the default usergroup while the usergroup
                    // writer lock is held.
                    Usergroup usergroup = SetUsergroupParameters(recievedData, usergroupDirectory);
                    // Domain and IP arrays are filled in the same order, so index i of one belongs
                    // to index i of the other.
                    RoutingEntryData routingData = FillRoutingEntryData(recievedData.DomainIPList);
                    LogMessage(LogLevelEnum.Info, CLASS_NAME, string.Format("Creating usergroup: {0}", recievedData.CompanyName));
                    // Guid.Empty from this call is handled as failure below. Any other value is
                    // remembered so the catch block can delete the usergroup.
                    usergroupGUID = administrationInterface.CreateUsergroup(usergroup, routingData);

                    // Released and nulled right after creation, so the finally block does not
                    // release it again.
                    usergroupDirectory.SyncObject.ReleaseWriterLock();
                    usergroupDirectory = null;

                    // When creation returns Guid.Empty, the user directory writer lock is still
                    // held and is released by the finally block.
                    if (usergroupGUID != Guid.Empty)
                    {
                        pluginUserList = userDirectory.GetUserList();
                        // Throws if the contact email cannot be split. At that point databaseUser
                        // is still null, so the rollback only deletes the usergroup.
                        databaseUser = SetUserValues(recievedData, usergroup);

                        if (databaseUser != null)
                        {
                            contactUserGUID = databaseUser.UniqueID;
                            pluginUserList.Add(databaseUser);
                            // The list read above, with the new user appended, is written back
                            // whole.
                            userDirectory.SetUserList(pluginUserList);
                            // The user lock is released before the domain directory lock is taken,
                            // so the two are never held together.
                            userDirectory.SyncObject.ReleaseWriterLock();
                            userDirectory = null;

                            // The variable is used only for its lock. Domains are added through
                            // the administration interface.
                            domainDirectory = ObjectContainer.ResolveSingleton<DomainDirectoryProvider>().Current as DomainDirectory;
                            domainDirectory.SyncObject.AcquireWriterLock();
                            foreach (HostedTrialSolutionDomainData domainData in recievedData.DomainIPList)
                            {
                                // Each domain gets a new GUID, auto-detect mailbox type, a date 21
                                // days after DateTime.Today (midnight, local time), and a link to
                                // the new usergroup.
                                Domain domain = new Domain(
                                    Guid.NewGuid(),
                                    domainData.DomainName,
                                    DomainTypeEnum.AutoDetectMailboxes,
                                    Guid.Empty,
                                    DateTime.Today.AddDays(21.0),
                                    false, false, false,
                                    usergroupGUID);
                                // An exception on any domain leaves the domains added before it in
                                // place, as the catch block's comment notes.
                                administrationInterface.AddDomain(domain);
                            }
                            domainDirectory.SyncObject.ReleaseWriterLock();
                            domainDirectory = null;

                            // Read, appended to and written back whole. The entry ties the contact
                            // email to the new usergroup with the LicenseApproaching notification
                            // type.
                            NotificationManager.NotificationList notificationList = administrationInterface.GetNotificationList();
                            notificationList.Add(new NotificationManager.NotificationEntry(Guid.NewGuid(), recievedData.ContactEmail,
                                                                       NotificationManager.NotificationTypeEnum.LicenseApproaching,
                                                                       usergroupGUID));
                            administrationInterface.SetNotificationList(notificationList);

                            // Runs only after the usergroup, user, domains and notification all
                            // exist, using both new GUIDs.
                            administrationInterface.LoginUsergroup(usergroupGUID, contactUserGUID);
                            xmlResponse.WriteSuccess();

                            // Reached only on the fully successful path, after the success message
                            // has been written.
                            ObjectContainer.ResolveSingleton<EnterpriseKeepAlive>().DoPingWithFunction("hmgtrialclearcache");
                        }
                        else
                        {
                            // Unreachable with the SetUserValues shown here, which either throws
                            // or returns a new record.
                            xmlResponse.WriteErrorMsg(ERROR_CODE_DEFAULT, string.Format("Failed to create mailbox {0} in usergroup {1}", recievedData.ContactEmail, recievedData.CompanyName));
                        }
                    }
                    else
                    {
                        xmlResponse.WriteErrorMsg(ERROR_CODE_DEFAULT, string.Format("Failed to create usergroup {0}", recievedData.CompanyName));
                    }
                }
                else //general parsing error
                {
                    xmlResponse.WriteErrorMsg(ERROR_CODE_DEFAULT, "Failed to parse querystring");
                }
            }
            catch (Exception ex)
            {
                // Rollback covers only what got created. The user is written back through
                // SetUserList marked as removed when it was built, reacquiring the writer lock if it had already
                // been released. The usergroup is deleted when its GUID is known. Domains and
                // notices added before the exception are not touched here.
                if (databaseUser != null)
                {
                    // A null variable means the lock was already released after the user list was
                    // saved. The directory is resolved again and the lock re-taken, so the finally
                    // block releases it once.
                    if( userDirectory == null )
                    {
                        userDirectory = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>>().Current as MailGatewayDatabaseUserDirectory;
                        userDirectory.SyncObject.AcquireWriterLock();
                    }

                    // Only the new user is passed back, with its type set to Empty. The comment
                    // above describes this as marking it removed.
                    PluginUserList tempList = new PluginUserList(1);
                    databaseUser.UserType = UserTypeEnum.Empty;
                    tempList.Add(databaseUser);
                    userDirectory.SetUserList(tempList);
                }

                // Deleting the usergroup is the last rollback step, after the user has been
                // handled.
                if (usergroupGUID != Guid.Empty)
                {
                    administrationInterface.DeleteUsergroup(usergroupGUID);
                }

                // Because this runs in the background, the XML holding this message does not reach
                // the original caller.
                xmlResponse.WriteErrorMsg(DEBUG_ERROR_CODE_EXCEPTION_THROWN, ex.Message);
            }
            finally
            {
                // Each directory variable is non-null only while its writer lock is held. Every
                // path therefore releases each held lock exactly once here, the domain directory
                // first.
                if (domainDirectory != null)
                {
                    domainDirectory.SyncObject.ReleaseWriterLock();
                    domainDirectory = null;
                }

                if (usergroupDirectory != null)
                {
                    usergroupDirectory.SyncObject.ReleaseWriterLock();
                    usergroupDirectory = null;
                }

                if (userDirectory != null)
                {
                    userDirectory.SyncObject.ReleaseWriterLock();
                    userDirectory = null;
                }

                // Assigns the method's own parameter, which the caller of FireAndForget never
                // sees.
                response = xmlResponse.GenerateOutputXml();
            }
        }

        /// <summary>
        /// Parse the querystring received.
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private static NameValueCollection ParseQueryString(string querystring)
        {
            // The default NameValueCollection compares keys case-insensitively, so "email" and
            // "Email" are the same field.
            NameValueCollection collection = new NameValueCollection();
            string[] items;

            // Splitting on '&' happens before URL decoding, so an encoded "%26" inside a value
            // stays in that value.
            foreach (string param in querystring.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // A pair with no '=' or more than one '=' gives a length other than 2, and the
                // whole pair is dropped. Example: "a=b=c" is ignored.
                items = param.Split(new char[] { '=' });

                //ignore wrong items
                if (items.Length == 2)
                {
                    // Repeated keys accumulate rather than overwrite. GetValues then returns all
                    // values in order, while the indexer returns them joined by commas.
                    collection.Add(Functions.UrlDecode(items[0]).Trim(), Functions.UrlDecode(items[1]).Trim());
                }
            }

            return collection;
        }

        /// <summary>
        /// Parses the querystring.
        /// </summary>
        /// <param name="querystring"></param>
        /// <param name="receivedDomains"></param>
        /// <param name="email"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private static bool ParseQueryString(string querystring, out string[] receivedDomains, out string email,
            out string name, out bool somethingInDomainsToProtectField)
        {
            // Feeds the shared parser into the validation overload, which needs Name and Email and
            // treats Domains as optional.
            NameValueCollection collection = ParseQueryString(querystring);
            return ParseQueryString(collection, out receivedDomains, out email, out name, out somethingInDomainsToProtectField);
        }

        /// <summary>
        /// Parses the querystring
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="domains"></param>
        /// <param name="email"></param>
        /// <param name="name"></param>
        /// <param name="somethingInDomainsToProtectField"></param>
        /// <returns></returns>
        private static bool ParseQueryString(NameValueCollection collection, out string[] domains, out string email,
            out string name, out bool somethingInDomainsToProtectField)
        {
            // All outputs start as null or false, so a false return leaves untouched any field
            // that was not reached.
            domains = null;
            email = null;
            name = null;
            somethingInDomainsToProtectField = false;

            // Domain(s) to protect
            List<string> tempDomains = new List<string>(15);
            // If Domains was sent more than once, the indexer joins the values with commas. Since
            // comma is a delimiter, all of them end up in the same list.
            string tempName = collection["Domains"];
            if (!string.IsNullOrEmpty(tempName))
            {
                // Set as soon as the raw field has text, before any entry is validated.
                somethingInDomainsToProtectField = true;

                // Empty fragments between adjacent delimiters are dropped, so "a.com,,b.com"
                // yields two entries.
                string[] receivedDomainArray = tempName.Split(InputDomainDelimiters, StringSplitOptions.RemoveEmptyEntries);

                if (receivedDomainArray.Length != 0)
                {
                    LogMessage(LogLevelEnum.PostedData, CLASS_NAME, "Parsed domains :: " + BuildResponseString(receivedDomainArray));
                }

                foreach (string tempDomain in receivedDomainArray)
                {
                    if (ValidateDomain(tempDomain))
                    {
                        if (!tempDomains.Contains(tempDomain))
                        {
                            string newDomain = tempDomain;
                            if (newDomain.StartsWith("www.", StringComparison.OrdinalIgnoreCase))
                            {
                                newDomain = newDomain.Substring("www.".Length);
                            }
                            tempDomains.Add(newDomain);
                        }
                    }
                }

                // May be an empty array when every entry failed ValidateDomain; the caller treats
                // that like a missing field.
                domains = tempDomains.ToArray();
            }

            // Name
            tempName = collection["Name"];
            // Domains are parsed before this check. A missing Name still returns false, and
            // whatever domains were parsed are then discarded by the caller.
            if (!string.IsNullOrEmpty(tempName))
            {
                name = tempName;
                LogMessage(LogLevelEnum.PostedData, CLASS_NAME, "Name :: " + name);
            }
            else
            {
                LogMessage(LogLevelEnum.Error, CLASS_NAME, "Name empty");
                return false;
            }

            // Contact email
            tempName = collection["Email"];
            if (string.IsNullOrEmpty(tempName))
            {
                LogMessage(LogLevelEnum.Error, CLASS_NAME, "Email empty");
                return false;
            }

            // Format is checked by MailStrategy.ValidateEmail. Whether the address is already used
            // is checked later against the directory.
            if (!ValidateEmail(tempName))
            {
                LogMessage(LogLevelEnum.Error, CLASS_NAME, "Email not valid :: " + tempName);
                return false;
            }

            // Set only after both checks pass, so a false return leaves email null.
            email = tempName;
            LogMessage(LogLevelEnum.PostedData, CLASS_NAME, "Email :: " + email);

            return true;
        }

        private static bool ParseQueryString(string querystring, out HostedTrialSolutionReceivedData data)
        {
            NameValueCollection collection = ParseQueryString(querystring);
            return ParseQueryString(collection, out data);
        }

        private static bool ParseQueryString(NameValueCollection collection, out HostedTrialSolutionReceivedData data)
        {
            // The data object is always created, even when parsing fails, so the out parameter is
            // never null.
            data = new HostedTrialSolutionReceivedData();
            data.ValidDomainIPList = false;

            string[] domainArray = collection.GetValues("domain");
            string[] ipArray = collection.GetValues("ip");
            // Both arrays must be present and non-empty, with equal counts, before any pair is
            // examined.
            if (domainArray != null && domainArray.Length != 0
                && ipArray != null && domainArray.Length == ipArray.Length)
            {
                LogMessage(LogLevelEnum.PostedData, CLASS_NAME, "Domains :: " + BuildResponseString(domainArray));
                LogMessage(LogLevelEnum.PostedData, CLASS_NAME, "IP Addresses :: " + BuildResponseString(ipArray));

                data.ValidDomainIPList = true;
                List<HostedTrialSolutionDomainData> domainIPList = new List<HostedTrialSolutionDomainData>(domainArray.Length);

                // parse domains and ips.
                for (int i = 0; i != domainArray.Length; i++)
                {
                    string domain = domainArray[i];
                    string ip = ipArray[i];

                    // A domain failing ValidateDomain is left out of the list. The count check
                    // below then makes the whole list invalid.
                    if (ValidateDomain(domain))
                    {
                        HostedTrialSolutionDomainData item = new HostedTrialSolutionDomainData();
                        item.DomainName = domain;
                        item.IP = ip;

                        // validate ip address
                        // get mx record of domain
                        // compare mx record with ip address
                        if (ValidateIPAddress(ip) && MatchDomainAndIPAddress(domain, ip))
                        {
                            // A pair is valid only if the IP parses as an address and equals one
                            // of the addresses behind the domain's MX exchanges.
                            item.Valid = true;
                        }

                        // Invalid pairs are still added. Validity is tracked on the whole list
                        // through ValidDomainIPList.
                        domainIPList.Add(item);

                        // if one domain was invalid, the whole list is invalid
                        if (data.ValidDomainIPList)
                        {
                            if (!item.Valid)
                            {
                                data.ValidDomainIPList = false;
                            }
                        }
                    }
                }

                data.DomainIPList = domainIPList;

                // if some domains were skipped, the whole list is invalid
                if (data.ValidDomainIPList)
                {
                    // Example: three domains sent, one rejected by ValidateDomain, gives two items
                    // against three inputs and marks the list invalid.
                    if (data.DomainIPList.Count != domainArray.Length)
                    {
                        data.ValidDomainIPList = false;
                    }
                }

                if (!data.ValidDomainIPList)
                {
                    LogMessage(LogLevelEnum.Error, CLASS_NAME, "DomainIPList not valid");
                    return false;
                }
            }
            else
            {
                // These branches only choose what to log; every one of them ends in returning
                // false.
                if (domainArray == null)
                {
                    LogMessage(LogLevelEnum.Error, CLASS_NAME, "Domains field is null");
                }
                else if (domainArray.Length == 0)
                {
                    LogMessage(LogLevelEnum.Error, CLASS_NAME, "Domains field is empty");
                }
                else if (ipArray == null)
                {
                    LogMessage(LogLevelEnum.Error, CLASS_NAME, "IPs field is null");
                }
                else if (ipArray.Length == 0)
                {
                    LogMessage(LogLevelEnum.Error, CLASS_NAME, "IPs field is empty");
                }
                else if (domainArray.Length != ipArray.Length)
                {
                    LogMessage(LogLevelEnum.Error, CLASS_NAME, "Domains.Length != IPs.Length");
                }
                return false;
            }

            // contact email
            string tempField = collection["Email"];
            // Email is required and must pass the same format check as in the validation request.
            if (!string.IsNullOrEmpty(tempField))
            {
                string email = tempField;

                if (ValidateEmail(email))
                {
                    LogMessage(LogLevelEnum.PostedData, CLASS_NAME, string.Format("Email: {0}", email));
                    data.ContactEmail = email;
                }
                else
                {
                    LogMessage(LogLevelEnum.Error, CLASS_NAME, string.Format("Invalid email: {0}", email));
                    return false;
                }
            }
            else
            {
                LogMessage(LogLevelEnum.Error, CLASS_NAME, "Empty email");
                return false;
            }

            // language
            tempField = collection["Lang"];
            if (!string.IsNullOrEmpty(tempField))
            {
                string language = tempField;

                // Only the length is checked here. GetLCIDCode later maps unknown two-letter codes
                // to its default.
                if (language.Length == 2)
                {
                    LogMessage(LogLevelEnum.PostedData, CLASS_NAME, string.Format("Language: {0}", language));
                    data.Language = language;
                }
                else
                {
                    LogMessage(LogLevelEnum.Error, CLASS_NAME, string.Format("Language length not valid: {0}", language));
                    return false;
                }
            }
            else
            {
                LogMessage(LogLevelEnum.Error, CLASS_NAME, "Empty language");
                return false;
            }

            // company name
            tempField = collection["CompanyName"];
            if (!string.IsNullOrEmpty(tempField))
            {
                data.CompanyName = tempField;
                LogMessage(LogLevelEnum.PostedData, CLASS_NAME, string.Format("Company name: {0}", data.CompanyName));
            }
            else
            {
                LogMessage(LogLevelEnum.Error, CLASS_NAME, "Empty company name");
                return false;
            }

            // address
            tempField = collection["Address"];
            if (!string.IsNullOrEmpty(tempField))
            {
                data.Address = tempField;
                LogMessage(LogLevelEnum.PostedData, CLASS_NAME, string.Format("Address: {0}", data.Address));
            }
            else
            {
                LogMessage(LogLevelEnum.Error, CLASS_NAME, "Empty address");
                return false;
            }

            // city
            tempField = collection["City"];
            if (!string.IsNullOrEmpty(tempField))
            {
                data.City = tempField;
                LogMessage(LogLevelEnum.PostedData, CLASS_NAME, string.Format("City: {0}", data.City));
            }
            else
            {
                LogMessage(LogLevelEnum.Error, CLASS_NAME, "Empty city");
                return false;
            }

            // country
            tempField = collection["Country"];
            if (!string.IsNullOrEmpty(tempField))
            {
                data.Country = tempField;
                LogMessage(LogLevelEnum.PostedData, CLASS_NAME, string.Format("Country: {0}", data.Country));
            }
            else
            {
                LogMessage(LogLevelEnum.Error, CLASS_NAME, "Empty country");
                return false;
            }

            // contact's name
            tempField = collection["Contact"];
            if (!string.IsNullOrEmpty(tempField))
            {
                data.ContactName = tempField;
                LogMessage(LogLevelEnum.PostedData, CLASS_NAME, string.Format("Contact name: {0}", data.ContactName));
            }
            else
            {
                LogMessage(LogLevelEnum.Error, CLASS_NAME, "Empty contact name");
                return false;
            }

            // approx. email count
            // NOT REQUIRED

            tempField = collection["Mailboxes"];
            if (!string.IsNullOrEmpty(tempField))
            {
                uint approxEmailCount = 0;
                // A non-numeric or out-of-range value leaves the count at 0 rather than failing
                // the parse.
                uint.TryParse(tempField, out approxEmailCount);

                data.ApproxEmailCount = approxEmailCount;
                LogMessage(LogLevelEnum.PostedData, CLASS_NAME, string.Format("Approx email count: {0}", Conversion.ToStringLookup(approxEmailCount)));
            }

            // IP ADDRESS
            // NOT REQUIRED

            tempField = collection["IPAddress"];
            if (!string.IsNullOrEmpty(tempField))
            {
                // An invalid optional IP is silently ignored and leaves the field unset instead of
                // failing.
                if (ValidateIPAddress(tempField))
                {
                    data.IPAddress = tempField;
                    LogMessage(LogLevelEnum.PostedData, CLASS_NAME, string.Format("Request IP address: {0}", tempField));
                }
            }

            tempField = collection["ZipCode"];
            if (!string.IsNullOrEmpty(tempField))
            {
                data.ZipCode = tempField;
                LogMessage(LogLevelEnum.PostedData, CLASS_NAME, string.Format("Zip code: {0}", data.ZipCode));
            }

            tempField = collection["State"];
            if (!string.IsNullOrEmpty(tempField))
            {
                data.State = tempField;
                LogMessage(LogLevelEnum.PostedData, CLASS_NAME, string.Format("State: {0}", data.State));
            }

            // Reaching this point means the domain/IP list, email, language, company name,
            // address, city, country and contact name were all present and valid.
            return true;
        }

        private static bool MatchDomainAndIPAddress(string domain, string ip)
        {
            bool result = false;

            // Every MX record of the domain is tried, not only the first one.
            List<MXRecord> records = MXLookup.GetMXRecords(domain);

            // Both sides are lower-cased before comparing, so letters in address text compare
            // regardless of case.
            ip = ip.ToLower();

            foreach (MXRecord record in records)
            {
                // All addresses of the exchange host are compared, so a match on any of them
                // counts.
                string[] ips = IPConfig.GetIPsFromDomainNameAsString(record.Exchange);

                if (ips == null || ips.Length == 0)
                {
                    // An exchange host that resolves to no address ends the search, so later MX
                    // records are not examined.
                    break;
                }

                foreach (string recordIP in ips)
                {
                    // The first match sets the result and the breaks below stop both loops.
                    if (recordIP.ToLower() == ip)
                    {
                        result = true;
                        break;
                    }
                }

                if (result)
                {
                    break;
                }
            }

            return result;
        }

        private static bool ValidateDomain(string domain)
        {
            // The same rule is used for the Domains field and for the paired domain values.
            return MailStrategy.ValidateDomain(domain);
        }

        private static bool ValidateEmail(string email)
        {
            return MailStrategy.ValidateEmail(email);
        }

        private static bool ValidateIPAddress(string ipAddress)
        {
            return IPConfig.IsIPAddress(ipAddress);
        }

        private static string BuildResponseString(string[] items)
        {
            // The 256-character capacity is only an initial size, and longer output still works.
            StringBuilder builder = new StringBuilder(256);
            foreach (string item in items)
            {
                // A separator goes before every item but the first. Example: ["a.com", "b.com"]
                // gives "a.com, b.com", and an empty array gives "".
                if (builder.Length != 0)
                {
                    builder.Append(", ");
                }
                builder.Append(item);
            }
            return builder.ToString();
        }

        private static void LogMessage(LogLevelEnum logLevel, string place, string message)
        {
        }

        #endregion -- create trial solution --

        #region -- create usergroup --

        /// <summary>
        /// Builds the new usergroup in memory without storing it. Storage happens through
        /// CreateUsergroup.
        /// </summary>
        private static Usergroup SetUsergroupParameters(HostedTrialSolutionReceivedData data, UsergroupDirectory usergroupDirectory)
        {
            // this usergroup use for getting same value which are inherited
            IUsergroup parentUsergroup = usergroupDirectory.Usergroups.GetUsergroup(PluginUsergroupConstants.DEFAULT_USERGROUPID);

            // set usergroup parameters
            Usergroup returnValue = new Usergroup();

            // The company name is used both as the usergroup name and as its company name. Its
            // uniqueness was checked only against user login names.
            returnValue.Name = data.CompanyName;
            // The administration address, port, money ratio, currency symbol, system sender and
            // plugin settings are copied from the default usergroup. A missing default usergroup
            // would throw here and trigger the rollback.
            returnValue.AdministrationModuleAddress = parentUsergroup.AdministrationModuleAddress;
            returnValue.AdministrationModulePort = parentUsergroup.AdministrationModulePort;
            returnValue.CompanyName = data.CompanyName;
            returnValue.CompanyContactEmail = data.ContactEmail;
            returnValue.CompanyContactFullName = data.ContactName;
            returnValue.StatisticalMoneyRatio = parentUsergroup.StatisticalMoneyRatio;
            returnValue.StatisticalCurrencySymbol = parentUsergroup.StatisticalCurrencySymbol;
            returnValue.SystemFromAddress = parentUsergroup.SystemFromAddress;
            // LCID code is still the correct value for culture code
            returnValue.DefaultLanguageID = GetLCIDCode(data.Language);
            returnValue.EnableNewPluginsAutomatically = parentUsergroup.EnableNewPluginsAutomatically;
            returnValue.PluginsAllowed = parentUsergroup.PluginsAllowed;
            // New users of this usergroup start in this state, and SetUserValues reads it back for
            // the contact user.
            returnValue.DefaultUserState = UserStateEnum.TrialException;

            // fill domains
            returnValue.TopDomains.Clear();
            // The usergroup's top domains are exactly the submitted domains. This is the list that
            // CheckOutDomains searches on later requests.
            foreach (HostedTrialSolutionDomainData item in data.DomainIPList)
            {
                returnValue.TopDomains.Add(item.DomainName);
            }

            // extended properties
            returnValue.ExtendedProperties.Address = data.Address;
            returnValue.ExtendedProperties.City = data.City;
            returnValue.ExtendedProperties.Country = data.Country;
            returnValue.ExtendedProperties.State = data.State;
            returnValue.ExtendedProperties.ZipCode = data.ZipCode;
            returnValue.ExtendedProperties.ApproxEmailCount = data.ApproxEmailCount;

            return returnValue;
        }
        
        #endregion -- create usergroup --

        #region -- create routing entry data --

        /// <summary>
        /// Converts domain/IP pairs into two parallel arrays in list order, so both arrays always
        /// have the same length.
        /// </summary>
        private static RoutingEntryData FillRoutingEntryData(List<HostedTrialSolutionDomainData> domainMxRecordData)
        {
            RoutingEntryData returnValue = new RoutingEntryData();
            
            List<string> domains = new List<string>(domainMxRecordData.Count);
            List<string> smtpIps = new List<string>(domainMxRecordData.Count);

            // Validity is not rechecked here; the parser has already refused any list containing
            // an invalid pair.
            foreach (HostedTrialSolutionDomainData item in domainMxRecordData)
            {
                domains.Add(item.DomainName);
                smtpIps.Add(item.IP);
            }

            returnValue.Domains = domains.ToArray();
            returnValue.SMTPIPAddresses = smtpIps.ToArray();

            return returnValue;
        }

        #endregion -- create routing entry data --

        #region -- create database user --

        /// <summary>
        /// Builds, but does not store, the contact user. The user's login is the contact email only
        /// when its domain is one of the submitted domains.
        /// </summary>
        private static MailGatewayDatabaseUser SetUserValues(HostedTrialSolutionReceivedData data, Usergroup usergroup)
        {
            // userRecord parameters
            string userName = data.ContactEmail;
            
            // set login email
            MailStrategy.EmailAddressData contactMailData = MailStrategy.SplitEmailAddress(userName);
            bool containsContactEmailDomain = false;
            // An address that cannot be split throws; the caller catches this and rolls back the
            // usergroup.
            if (contactMailData == MailStrategy.EmailAddressData.Empty)
            {
                LogMessage(LogLevelEnum.Error, CLASS_NAME, "GetDomainFromEmailAddress: null");
                throw new Exception("GetDomainFromEmailAddress: Null");
            }
            
            string emailDomain = contactMailData.Domain;

            // Comparison uses == and is therefore case-sensitive. "a.com" does not match "A.com".
            for (int i = 0; i != data.DomainIPList.Count; i++)
            {
                string temp = data.DomainIPList[i].DomainName;
                if (emailDomain == temp)
                {
                    containsContactEmailDomain = true;
                    break;
                }
            }

            if (!containsContactEmailDomain)
            {
                userName = "sfhosted_admin_" + data.DomainIPList[0].DomainName + "@" + data.DomainIPList[0].DomainName;
            }

            // A newly generated password is stored only in encrypted form in the record.
            string password = EnterpriseDatabaseUserDirectory<IMailGatewayDatabaseUser>.EncryptPassword(Password.GeneratePassword());
            // The user gets the default policy of the usergroup, looked up by the usergroup's ID.
            Guid policyGUID = PolicyManager.Current.GetDefaultPolicy(usergroup.UsergroupID).PolicyGUID;

            // create user record
            MailGatewayDatabaseUser tempUserRecord = new MailGatewayDatabaseUser(
                            Guid.NewGuid(), data.ContactEmail, data.ContactName,
                            password, userName, new string[0],
                            usergroup.UsergroupID, usergroup.DefaultUserState,
                            UserTypeEnum.Normal, policyGUID, Guid.Empty, usergroup.DefaultLanguageID, SecurityTypeEnum.SecondaryPlugin);

            return tempUserRecord;
        }

        #endregion -- create database user --

        /// <summary>
        /// Maps a two-letter language code to a numeric language ID; any code not listed returns
        /// the default.
        /// </summary>
        private static int GetLCIDCode(string langCode)
        {
            int returnValue = 2057;

            // Codes that are not exactly two characters return the default at once. The parser has
            // already enforced this length for the creation path.
            if (langCode.Length != 2)
            {
                return returnValue;
            }

            // Lower-cased first, so "DE" and "de" both give 1031.
            langCode = langCode.ToLowerInvariant();

            // Codes not listed, for example "it", leave returnValue at its default of 2057.
            switch (langCode)
            {
                case "cs": returnValue = 1029; break;     // Czech
                case "da": returnValue = 1030; break;     // Danish
                case "de": returnValue = 1031; break;     // German
                case "es": returnValue = 3082; break;     // Spanish
                case "fr": returnValue = 1036; break;     // French
                case "nl": returnValue = 1043; break;     // Dutch
            }

            return returnValue;
        }

        #endregion Methods
    }
}
