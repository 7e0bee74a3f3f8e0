using System;
using System.Collections.Generic;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Web;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.Pages.Configuration.Mailboxes.JSON;
using PellaLor.Enterprise.Administration.Pages.Configuration.Policies.JSON;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Enterprise.Administration.WebMethods;
using PellaLor.Enterprise.UserDirectory.DatabaseDirectory;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Mailboxes
{
    /// <summary>
    /// The web methods of a single mailbox: read it, read it with what the configure dialog needs,
    /// and save the dialog's changes.
    /// </summary>
    public abstract partial class EnterpriseMailboxesWebMethodHandler<TUSER>
    {
        private static HttpErrorCodeEnum GetSingleMailbox(EnterpriseWebMethodContext handlerContext)
        {
            TUSER user;
            if (MailboxAdministrationAllowed(handlerContext, out user))
                return JSONHelper.OutputJSON(handlerContext, user);

            return HttpErrorCodeEnum.Not_Found;
        }

        private HttpErrorCodeEnum GetMailboxForConfiguration(EnterpriseWebMethodContext handlerContext)
        {
            TUSER user;
            if (MailboxAdministrationAllowed(handlerContext, out user))
            {
                List<PolicySettings> policyList = EnterpriseCacheManager.GetPolicyList(user.UsergroupID, true) ?? new List<PolicySettings>();
                PolicySettings policy = policyList.Find(p => p.PolicyGuid == user.PolicyGUID);

                // The quarantine tab is shown when the mailbox's policy puts inbound mail into the quarantine.
                bool showQuarantine = policy != null &&
                    (policy.GetBlockActionsSettings(MailDirectionEnum.Inbound).Exists(QuarantinePolicyAction) ||
                     policy.GetAcceptActionsSettings(MailDirectionEnum.Inbound).Exists(MoveToFolderPolicyAction));

                var dto = new EnterpriseConfigureMailboxDialogData<TUSER>(
                    user,
                    handlerContext.UsergroupAdministrationAllowed,
                    user.UniqueID == handlerContext.UniqueUserID,
                    showQuarantine,
                    false,
                    handlerContext.UserSecurityType == SecurityTypeEnum.UsergroupIndependentAdmin,
                    handlerContext.UserSecurityType == SecurityTypeEnum.UsergroupIndependentAdmin,
                    EnterpriseCacheManager.GetInstallationDetails(true).VIRUSfighterAvailable,
                    handlerContext.UserSecurityType == SecurityTypeEnum.UsergroupIndependentAdmin,
                    policyList.ConvertAll(MapToPolicyData).ToArray());

                return JSONHelper.OutputJSON(handlerContext, dto);
            }

            return HttpErrorCodeEnum.Not_Found;
        }

        private HttpErrorCodeEnum SetSingleMailbox(EnterpriseWebMethodContext handlerContext)
        {
            TUSER jsonMailbox = DeserializeMailbox(handlerContext);
            PluginUserList userList;
            TUSER user;

            if (jsonMailbox != null && MailboxAdministrationAllowed(handlerContext, jsonMailbox.UniqueID, out userList, out user))
            {
                ValidateDetails(handlerContext, user, jsonMailbox, userList);

                user.UserState = jsonMailbox.UserState;
                user.PolicyGUID = jsonMailbox.PolicyGUID;
                user.UserConfigurationPolicyGUID = jsonMailbox.UserConfigurationPolicyGUID;
                user.LanguageID = jsonMailbox.LanguageID;
                user.UsergroupID = GetUsergroupIDFromPolicyGuid(jsonMailbox.PolicyGUID);
                if (handlerContext.UserSecurityType == SecurityTypeEnum.UsergroupIndependentAdmin)
                    user.SecurityType = jsonMailbox.SecurityType;

                // The mailboxes of the database directory keep their names and addresses in the product.
                IEnterpriseDatabaseUser databaseUser = user as IEnterpriseDatabaseUser;
                if (databaseUser != null)
                {
                    databaseUser.Name = jsonMailbox.Name;
                    databaseUser.PrimarySMTPAddress = jsonMailbox.PrimarySMTPAddress;
                    databaseUser.SecondarySMTPAddresses = jsonMailbox.SecondarySMTPAddresses;
                }

                EnterpriseCacheManager.SetUserList(userList);

                return HttpErrorCodeEnum.No_Content;
            }

            return HttpErrorCodeEnum.Not_Acceptable;
        }

        /// <summary>
        /// Validates the mailbox the browser sent (a new one when existingMailbox is null): its
        /// policy must belong to a usergroup the caller may administer, and its addresses must be
        /// valid, of the usergroup's domains and no other mailbox's.
        /// </summary>
        protected static void ValidateDetails(EnterpriseWebMethodContext handlerContext,
            TUSER existingMailbox, TUSER jsonMailbox, PluginUserList userList)
        {
            Guid usergroupID = GetUsergroupIDFromPolicyGuid(jsonMailbox.PolicyGUID);
            if (usergroupID == Guid.Empty ||
                (handlerContext.UserSecurityType != SecurityTypeEnum.UsergroupIndependentAdmin && usergroupID != handlerContext.UserUsergroupID))
                throw new JSONException("Failed to validate", HttpErrorCodeEnum.Not_Acceptable, false);

            // Only the database directory's mailboxes carry addresses the administration sets.
            if (existingMailbox == null || existingMailbox is IEnterpriseDatabaseUser)
            {
                Guid uniqueUserID = existingMailbox == null ? Guid.Empty : existingMailbox.UniqueID;
                List<string> addresses = new List<string>();
                addresses.Add(jsonMailbox.PrimarySMTPAddress);
                if (jsonMailbox.SecondarySMTPAddresses != null)
                    addresses.AddRange(jsonMailbox.SecondarySMTPAddresses);

                if (!addresses.TrueForAll(MailStrategy.ValidateEmail))
                    throw new JSONException(EnterpriseMailboxesTextResources.GetText(handlerContext.LanguageID, 28), HttpErrorCodeEnum.Not_Acceptable, false);
                if (!ValidateEmailAddresses(uniqueUserID, addresses.ToArray(), userList, EnterpriseCacheManager.GetUsergroups().GetUsergroup(usergroupID)))
                    throw new JSONException(EnterpriseMailboxesTextResources.GetText(handlerContext.LanguageID, 44), HttpErrorCodeEnum.Not_Acceptable, false);
            }
        }
    }
}
