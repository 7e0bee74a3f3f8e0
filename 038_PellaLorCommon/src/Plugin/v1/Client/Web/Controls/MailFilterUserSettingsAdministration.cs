using System;
using PellaLor.Common.Plugin.v1.Server;

namespace PellaLor.Common.Plugin.v1.Client.Web.Controls
{
    /// <summary>
    /// Base of the administration panels of a mail filter's settings of one mailbox (the user's own
    /// lists): the page that loads the panel hands it the mailbox's user and whether the signed-in
    /// user owns that mailbox.
    /// </summary>
    public abstract class MailFilterUserSettingsAdministration : PolicyPluginAdministration<ISettings>
    {
        protected MailFilterUserSettingsAdministration() : base() { }

        protected MailFilterUserSettingsAdministration(ISettings settings)
            : base(settings)
        {
        }

        /// <summary>
        /// The full name of the filter of the module GUID the page gave the panel, as the plug-in
        /// manager names it in the panel's language.
        /// </summary>
        public override string ModuleFullName
        {
            get { return PluginManager.Current.GetPluginName(ModuleGUID, LanguageID); }
        }

        /// <summary>
        /// The user of the mailbox whose settings the panel shows.
        /// </summary>
        public Guid UniqueUserID
        {
            get
            {
                object uniqueUserIDObject = ViewState["UniqueUserID"];
                return uniqueUserIDObject == null ? Guid.Empty : (Guid)uniqueUserIDObject;
            }
            set
            {
                ViewState["UniqueUserID"] = value;
            }
        }

        /// <summary>
        /// Whether the signed-in user owns the mailbox: the owner may change the lists even where
        /// administration is not allowed.
        /// </summary>
        public bool IsMailboxOwner
        {
            get
            {
                object isMailboxOwnerObject = ViewState["IsMailboxOwner"];
                return isMailboxOwnerObject != null && (bool)isMailboxOwnerObject;
            }
            set
            {
                ViewState["IsMailboxOwner"] = value;
            }
        }
    }
}
