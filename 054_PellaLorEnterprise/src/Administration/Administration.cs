/*
 * Turns the engine's user directory into a UserListEx dataset for the administration side and
 * writes edited rows back. GetUserList adds a row only for users whose IncludeUser is set, then
 * marks the whole dataset unchanged. SetUserList looks each row up by its UID and copies across
 * only the filter, toolbar, antivirus and mailbox-type values that differ, then asks the mail
 * server to prepare the toolbar. Both methods go through EngineBase.Current, so the engine must be
 * running first.
 */
using System;
using System.ServiceProcess;
using System.Diagnostics;
using System.Text;

using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.UserDirectory;



namespace PellaLor.Enterprise.Administration
{
    /// <summary>
    /// Reads mailbox users from the engine's user directory into a UserListEx and writes changed
    /// protection settings back to it.
    /// The engine's administration object that the service publishes over remoting at
    /// tcp://&lt;machine&gt;:&lt;engine port&gt;/PellaLor/Administration for the administration site (AdminInterface):
    /// each call goes to the engine, its data manager, licence, filters and plug-ins (Administration.Interaction.cs).
    /// </summary>
    public partial class Administration : MarshalByRefObject, Exchange.IAdminInteraction
    {
        public Administration() { }
       
        public UserListEx GetUserList()
        {
            UserListEx lUserList = new UserListEx();
            // BeginLoadData switches off notifications, index upkeep and constraint checks while
            // rows are added in bulk; EndLoadData below turns them back on.
            lUserList.User.BeginLoadData();
            IUser[] lUsers = EngineBase.Current.UserDirectory.AllUsers;

            System.Text.StringBuilder lEmailAddresses;            
            foreach (IUser lUser in lUsers)
            {
                if (lUser.IncludeUser)
                {
                    // A fresh builder per user keeps addresses from carrying over; with addresses
                    // a@x and b@y the column reads "a@x;b@y;", trailing separator included.
                    lEmailAddresses = new StringBuilder(256);
                    foreach (string lAddress in lUser.SMTPAdddresses)
                    {
                        lEmailAddresses.Append(lAddress);
                        lEmailAddresses.Append(';');
                    }

                    // A null Fullname becomes HTML markup, so this column is meant to be rendered
                    // as HTML; the mailbox column joins MailboxUsername and MailboxDomainName with
                    // '@', and the enum values go through short before widening to long.
                    lUserList.User.AddUserRow(
                        lUser.UniqueID
                        , lUser.Username
                        , lUser.Fullname == null ? "<i>[&nbsp;Unknown user&nbsp;]</i>" : lUser.Fullname
                        , lUser.MailboxUsername + "@" + lUser.MailboxDomainName
                        , lUser.FilterEnabled
                        , lUser.ToolbarEnabled
                        , lUser.AntivirusEnabled
                        , lEmailAddresses.ToString()
                        , lUser.HideFromAddressList
						, (long)(short)lUser.UserType
						, (long)(short)lUser.MailboxType
                        , (long)lUser.UserGroupID
                        , lUser.AccountDisabled
                    );
                }
            }
            lUserList.User.EndLoadData();
            // After AcceptChanges the rows are Unchanged rather than Added, so the caller receives
            // a dataset with no pending changes.
            lUserList.AcceptChanges();

            return lUserList;
        }

        public void SetUserList(UserListEx values)
        {
            // A null set, a missing table or an empty table only logs an information entry and
            // returns, so PrepareToolbar is not called in that case.
            if (values == null || values.User == null || values.User.Rows.Count == 0)
            {
                ExceptionManager.PublishMessage("Exiting SetUserList due to null or 0 data", System.Diagnostics.EventLogEntryType.Information);
                return;
            }

            try
            {
                IUser lUser;
                foreach (UserList.UserRow lRow in values.User.Rows)
                {
                    // Rows whose UID no longer resolves to a user are skipped without notice.
                    lUser = EngineBase.Current.UserDirectory.GetUserFromUniqueID(lRow.UID);
                    if (lUser != null)
                    {
                        // Each setter runs only when the row value actually differs from the
                        // user's current value.
                        if (lRow.FilterEnabled != lUser.FilterEnabled)
                        {
                            lUser.FilterEnabled = lRow.FilterEnabled;
                        }
                        if (lRow.ToolbarEnabled != lUser.ToolbarEnabled)
                        {
                            lUser.ToolbarEnabled = lRow.ToolbarEnabled;
                        }
                        if (lRow.AntivirusEnabled != lUser.AntivirusEnabled)
                        {
                            lUser.AntivirusEnabled = lRow.AntivirusEnabled;
                        }
                        // The row stores the mailbox type as a long, so both sides are narrowed to
                        // short before comparing and converting back to MAILBOX_TYPE.
                        if ((short)lRow.MailboxType != (short)lUser.MailboxType)
                        {
                            lUser.MailboxType = (MAILBOX_TYPE)(short)lRow.MailboxType;
                        }
                    }
                }
            }
            catch (Exception lEx)
            {
                // An exception ends the loop at that row; users already updated keep their new
                // values, and the error is logged instead of reaching the remote caller.
                ExceptionManager.Publish(lEx, EXCEPTION_LOG_LEVEL.Important);
            }

            // Runs after the loop even when an exception stopped it, as long as the input had
            // rows.
            EngineBase.Current.MailServer.PrepareToolbar();
        }
    }
}
