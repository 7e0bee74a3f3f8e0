namespace PellaLor.SMTP.Administration.Controls.ModalDialog
{
    using System;
    using PellaLor.Common.Net.Mail;
    using PellaLor.Common.UserDirectory;
    using PellaLor.SMTP.Administration.Resources.Text;
    using PellaLor.SMTP.UserDirectory;

    /// <summary>
    /// The check of the domain dialog's settings before it saves them (the save button's handler calls it), with the
    /// messages of the dialog's texts: a valid name, no other domain of that name, a name the user group's top domains
    /// allow (where it names any), a catch-all mailbox for that type and no expiration date in the past.
    /// </summary>
    public sealed partial class ModalDialogConfigureDomain
    {
        private bool ValidateSettings(out string domainName, out DomainTypeEnum domainType, out Guid catchAllMailbox, out DateTime autoDetectMailboxesExpirationDate)
        {
            domainName = this._txtDomain.Text.Trim().ToLower();
            domainType = this._rdbPassThrough.Checked ? DomainTypeEnum.PassThrough
                : this._rdbUseCatchAll.Checked ? DomainTypeEnum.UseCatchAll
                : this._rdbAutoDetectMailboxes.Checked ? DomainTypeEnum.AutoDetectMailboxes
                : DomainTypeEnum.RejectAllUnknown;
            catchAllMailbox = this.CatchAllMailboxID;
            autoDetectMailboxesExpirationDate = this._dateAutoDetectMailboxesExpirationDate.Date;

            IDomain sameName = CacheManager.GetDomainList(true).GetDomain(domainName, false);
            IUsergroup usergroup = CacheManager.GetUsergroups(true).GetUsergroup(this.UsergroupID);
            int error = !MailStrategy.ValidateDomain(domainName) ? ConfigurationDomainTextResources.TextIDPleaseEnterAValidDomainName
                : sameName != null && (this.CreateNew || sameName.UniqueID != this.UniqueDomainID) ? ConfigurationDomainTextResources.TextIDThisDomainNameAlreadyExists
                : usergroup != null && usergroup.TopDomains != null && usergroup.TopDomains.Count != 0 && !usergroup.TopDomains.Contains(domainName, true) ? ConfigurationDomainTextResources.TextIDThisUsergroupDoesNotAllowThisDomainName
                : domainType == DomainTypeEnum.UseCatchAll && catchAllMailbox == Guid.Empty ? ConfigurationDomainTextResources.TextIDSelectCatchAllMailbox
                : domainType == DomainTypeEnum.AutoDetectMailboxes && autoDetectMailboxesExpirationDate != DateTime.MinValue && autoDetectMailboxesExpirationDate < DateTime.Today ? ConfigurationDomainTextResources.TextIDInvalidExpirationDate
                : -1;
            if (error != -1)
            {
                SetErrorMessage(ConfigurationDomainTextResources.GetText(LanguageID, error));
            }
            return error == -1;
        }
    }
}
