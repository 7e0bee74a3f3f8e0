using System;
using System.Collections.Generic;
using System.Text;

namespace PellaLor.MailGateway.UserDirectory.DatabaseDirectory
{
    /// <summary>
    ///     Provides database user directory functionality in the MailGateway.
    /// </summary>
    /// <remarks>
    ///     <see cref="MailGatewayEngine"/>
    /// </remarks>
    internal sealed class MailGatewayDatabaseUserDirectory : Enterprise.UserDirectory.DatabaseDirectory.EnterpriseDatabaseUserDirectory<IMailGatewayDatabaseUser>, IMailGatewayUserDirectory<IMailGatewayDatabaseUser>
    {
        #region Constructor

        #region MailGatewayDatabaseUserDirectory()
        /// <summary>
        ///     Instantiates a new instance of this class.
        /// </summary>
        internal MailGatewayDatabaseUserDirectory()
        {
            // Make sure all values are retrieved from the database.
            base.RetrieveAllUsers();
        }
        #endregion

        #endregion


        #region RegenerateAndSendPassword
        /// <summary>
        ///     Creates a new <see cref="MailGatewayDatabaseUserDirectory"/> password for a specified user.
        /// </summary>
        /// <param name="uniqueUserID">Unique user ID identifying the user whose password should be regenerated.</param>
        internal void RegenerateAndSendPassword(Guid uniqueUserID)
        {
            // An upgradeable reader lock covers the lookup and the whole mail send. Disposing the
            // manager at the end of the using releases it.
            using (Common.Threading.ReaderWriterLockManager locker = new Common.Threading.ReaderWriterLockManager(this.SyncObject, Common.Threading.ReaderWriterLockTypeEnum.UpgradeableReader))
            {
                // An unknown user ID does nothing and reports nothing. No password is changed
                // here, and the mail carries a reset link.
                IMailGatewayDatabaseUser user = this.GetUserFromUniqueID(uniqueUserID);
                if (user != null)
                {
                    Common.Plugin.v1.IPluginMail mail = null;
                    try
                    {
                        Common.Net.Mail.ISolutionEmailFormatter emailFormatter = Common.Datatypes.ObjectContainer.ResolveSingleton<Common.Net.Mail.ISolutionEmailFormatter>(true);
                        // A missing usergroup throws inside the try and ends in the catch below,
                        // so no mail is sent.
                        Common.UserDirectory.IUsergroup usergroup = Common.Datatypes.ObjectContainer.ResolveSingleton<Common.UserDirectory.IUsergroupDirectoryProvider>(true).Current.Usergroups.GetUsergroup(user.UsergroupID);

                        StringBuilder s = new StringBuilder(512);
                        s.AppendFormat("{0}: {1}<br/>", Common.Resources.Text.CommonPhrases.GetText(user.LanguageID, Common.Resources.Text.CommonPhrasesTextResource.NTIdentity), usergroup.Name);
                        s.AppendFormat("{0}: {1}<br/><br/>", Common.Resources.Text.CommonPhrases.GetText(user.LanguageID, Common.Resources.Text.CommonPhrasesTextResource.Username), user.Username);
                        // The opening and closing anchor tags are passed as format arguments 0 and
                        // 1, so the resource text decides where the link sits.
                        s.AppendFormat(MailGateway.Resources.Text.MailGatewayUserDirectoryTextResource.GetText(user.LanguageID, MailGateway.Resources.Text.MailGatewayUserDirectoryTextResource.NEW_PASSWORD_HAVE_BEEN_ASSIGNED), "<a href=\"" + Security.MailGatewayResetPasswordAssistant.GetResetPasswordUrl(user) + "\">", "</a>");
                        mail = emailFormatter.CreateSolutionEmail(s, true, null);

                        mail.Subject = MailGateway.Resources.Text.MailGatewayUserDirectoryTextResource.GetText(user.LanguageID, MailGateway.Resources.Text.MailGatewayUserDirectoryTextResource.PASSWORD_HAS_BEEN_RESET);
                        mail.From = new Common.Net.Mail.MailStrategy.MailboxData(Common.Net.Mail.MailStrategy.ConvertToEmailAddress(usergroup.SystemFromAddress));
                        List<Common.Net.Mail.MailStrategy.MailboxData> to = new List<Common.Net.Mail.MailStrategy.MailboxData>(1);
                        to.Add(new Common.Net.Mail.MailStrategy.MailboxData(Common.Net.Mail.MailStrategy.ConvertToEmailAddress(user.PrimarySMTPAddress)));
                        mail.To = to;
                        // This header asks receiving servers and clients not to send delivery
                        // reports, out-of-office notices or other automatic replies to this system
                        // mail.
                        mail.AllHeaders.Add(new Common.Net.Mail.Mime.MailHeaderItem("X-Auto-Response-Suppress", "DR, OOF, NDR, RN, NRN, AutoReply"));
                        // Bounces go to the usergroup's system address, the same address used as
                        // From and as envelope sender.
                        mail.AllHeaders.Add(new Common.Net.Mail.Mime.MailHeaderItem("Return-Path", Common.Net.Mail.MailStrategy.ConvertToSMTPAddress(usergroup.SystemFromAddress)));
                        // The envelope sender and recipient are passed separately from the From
                        // and To headers, and both use the same addresses here.
                        MailGatewayEngine.Current.PluginHost.SendMail<Common.Plugin.v1.ISettings>(Common.Plugin.v1.Server.PluginHostCallbackProcessingTypeEnum.Queued, usergroup.SystemFromAddress, new string[] { user.PrimarySMTPAddress }, mail, null);
                    }
                    catch (Exception outerException)
                    {
                        // Failures are swallowed. They are published only when the exception log
                        // is enabled, and the caller is never told.
                        if (Common.Diagnostics.ExceptionLog.Enabled)
                        {
                            Common.Diagnostics.ExceptionLog.Publish(outerException, Common.Diagnostics.ExceptionLevelEnum.Error);
                        }
                    }
                    finally
                    {
                        // The mail is disposed whether sending succeeded or threw.
                        if (mail != null)
                        {
                            mail.Dispose();
                            mail = null;
                        }
                    }
                }
            }
        }
        #endregion


        #region CheckEmailExist
        /// <summary>
        ///     Determines if an email address is already in use in <see cref="MailGatewayDatabaseUserDirectory"/>.
        /// </summary>
        /// <param name="emailAddr">Email address to test</param>
        /// <param name="excludeUserIDInCheck">Unique user ID to exclude in the check of the specified email address.</param>
        /// <returns></returns>
        internal bool CheckEmailExist(string emailAddr, Guid excludeUserIDInCheck)
        {
            // The result is true when the address belongs to a user other than
            // excludeUserIDInCheck, and Guid.Empty means no user is excluded. The lookup yields a
            // single user, so only that user is tested against the exclusion.
            IMailGatewayDatabaseUser usr = this.GetUserFromSMTPAddress(emailAddr);
            if (usr == null)
            {
                return (false);
            }
            else
            {
                if (excludeUserIDInCheck.Equals(Guid.Empty))
                {
                    return (true);
                }
                else
                {
                    if (usr.UniqueID.Equals(excludeUserIDInCheck))
                    {
                        return (false);
                    }
                    else
                    {
                        return (true);
                    }
                }
            }
        }
        #endregion

        #region DetermineIfSMTPAddressesAlreadyExists
        /// <summary>
        ///     Determines if a set of email addresses is already in use in <see cref="MailGatewayDatabaseUserDirectory"/>.
        /// </summary>
        /// <param name="smtpAddresses">Email addresses to determine already exist in <see cref="MailGatewayDatabaseUserDirectory"/>.</param>
        /// <param name="excludeUserIDInCheck">Unique user ID to exclude in the check of the specified email addresses.</param>
        /// <returns>Email addresses (subset of the specified smtpAddresses) that was already in use in <see cref="MailGatewayDatabaseUserDirectory"/>.</returns>
        internal string[] DetermineIfSMTPAddressesAlreadyExists(string[] smtpAddresses, Guid excludeUserIDInCheck)
        {
            Common.Plugin.v1.UserDirectory.PluginUserList plugUserList = this.GetUserList();

            List<string> alreadyExist = new List<string>(smtpAddresses.Length);
            // With Guid.Empty every user's addresses count. Otherwise the excluded user's own
            // addresses are left out, so saving that user does not clash with itself.
            List<string> allSMTPAddresses = (excludeUserIDInCheck.Equals(Guid.Empty) ? plugUserList.GetAllSMTPAddresses() : plugUserList.GetAllSMTPAddressesExceptUniqueID(excludeUserIDInCheck));

            foreach (string smtpAddr in smtpAddresses)
            {
                // Addresses are compared through StringCompareIgnoreCase, so addresses
                // differing only in case are reported.
                if (allSMTPAddresses.Exists(delegate(string a) { return Common.Functions.StringCompareIgnoreCase(a, smtpAddr); }))
                {
                    alreadyExist.Add(smtpAddr);
                }
                else
                {
                    allSMTPAddresses.Add(smtpAddr);
                }
            }

            return (alreadyExist.ToArray());
        }
        #endregion

        #region ValidateUsername
        /// <summary>
        ///     Determines if a specified username is already exist in <see cref="MailGatewayDatabaseUserDirectory"/>.
        /// </summary>
        /// <param name="username">Username to determine already exist in <see cref="MailGatewayDatabaseUserDirectory"/>.</param>
        /// <param name="excludeUserIDInCheck">Unique user ID to exclude in the check of the specified username.</param>
        /// <returns>true if the specified username already exist in <see cref="MailGatewayDatabaseUserDirectory"/>; otherwise false.</returns>
        internal bool ValidateUsername(string username, Guid excludeUserIDInCheck)
        {
            Common.Plugin.v1.UserDirectory.PluginUserList plugUserList = this.GetUserList();

            // The result is true when the username is already taken, not when it is valid. Names
            // are compared through StringCompareIgnoreCase, and Guid.Empty excludes no one.
            if (excludeUserIDInCheck.Equals(Guid.Empty))
            {
                return (plugUserList.Find(delegate(Common.Plugin.v1.UserDirectory.IPluginUser u) { return Common.Functions.StringCompareIgnoreCase(u.Username, username); }) != null);
            }
            else
            {
                // The excluded user's own username never counts, so that user can keep it when
                // saved.
                return (plugUserList.Find(delegate(Common.Plugin.v1.UserDirectory.IPluginUser u) { return (u.UniqueID.Equals(excludeUserIDInCheck) ? false : Common.Functions.StringCompareIgnoreCase(u.Username, username)); }) != null);
            }
        }
        #endregion

        #region GetMailDirectionForOutboundEmail
        /// <summary>
        ///     Gets the mail direction which is used when using outbound rules and delivering email.
        /// </summary>
        /// <param name="usergroupID">Unique usergroup ID.</param>
        /// <param name="domainName">Domain name.</param>
        /// <returns>
        ///     <see cref="Common.Plugin.v1.MailDirectionEnum.ToGateway"/>\ :
        ///     First mail direction found with a user and a domain that contains the specified domainName and usergroup.
        ///
        ///     <see cref="Common.Plugin.v1.MailDirectionEnum.ToGateway"/>\ :
        ///     If the sender is not member of the specified usergroup.
        ///
        ///     Otherwise:
        ///     <see cref="Common.Plugin.v1.MailDirectionEnum.FromGateway"/>
        /// </returns>
        /// <remarks>
        ///     Uses reader-lock for thread safety.
        /// </remarks>
        public Common.Plugin.v1.MailDirectionEnum GetMailDirectionForOutboundEmail(Guid usergroupID, string domainName)
        {
            Common.Plugin.v1.MailDirectionEnum mailDirection;

            try
            {
                // The reader lock is held while the helper enumerates _users.Values, so writers
                // cannot change the collection during the scan.
                this.SyncObject.AcquireReaderLock();
                mailDirection = MailGatewayUserDirectoryHelper<IMailGatewayDatabaseUser>.GetMailDirectionForOutboundEmail(usergroupID, domainName, this._users.Values);
            }
            finally
            {
                this.SyncObject.ReleaseReaderLock();
            }

            return (mailDirection);
        }
        #endregion

    }
}
