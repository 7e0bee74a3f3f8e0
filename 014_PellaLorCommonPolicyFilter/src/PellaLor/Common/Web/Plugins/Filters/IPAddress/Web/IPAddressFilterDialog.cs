/*
 * Configuration dialog for the IP address exclusion filter, registered under the IPAddressFilter
 * module GUID with "ipaddressfilter" given to the base twice. It supplies a localized title, a set
 * of named validation messages and the positional strings that fill the dialog template. Every
 * text is looked up by languageID in IPAddressFilterTextResource or CommonPhrases. Whitelist and
 * blacklist labels are always joined to the address examples text with " :: ".
 */
using System.Collections.Specialized;
using System;
using PellaLor.Common.Policy.Filter.IPAddress;
using PellaLor.Common.Policy.Filter.IPAddress.Inbound;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;

namespace PellaLor.Common.Web.Plugins.Filters.IPAddress.Web
{
    /// <summary>
    /// a filter for user defined blacklist and whitelist ip address patterns
    /// </summary>
    public sealed class IPAddressFilterDialog<TREQUESTCONTEXT> : MailFilterConfigurationDialog<TREQUESTCONTEXT>
        where TREQUESTCONTEXT : RequestHandlerContext
    {
        public IPAddressFilterDialog()
            :
            base(
            "ipaddressfilter",
            "ipaddressfilter"
            )
        { }

        /// <summary>
        /// Returns a new one-element array on every call; only the IPAddressFilter module is linked
        /// to this dialog.
        /// </summary>
        public override Guid[] ModuleGuids
        {
            get
            {
                return new [] { IPAddressFilter.MODULE_GUID };
            }
        }

        protected override string InitializeTitleTemplate(int languageID)
        {
            return IPAddressFilterTextResource.GetText(languageID, (byte)IPAddressFilterTextResource.IDsEnum.EXCLUSIONIPS_TITLE);
        }

        /// <summary>
        /// Builds named texts for the whitelist and blacklist errors. The field labels join two
        /// resources, so a label text L and an examples text E give "L :: E". The message-box
        /// entries use the separate status error texts.
        /// </summary>
        protected override NameValueCollection InitializeI18(int languageID)
        {
            NameValueCollection dialoginterpolations = new NameValueCollection();
            dialoginterpolations["invalidwhitelistaddress"] =    IPAddressFilterTextResource.GetText(languageID, (byte) IPAddressFilterTextResource.IDsEnum.EXCLUSIONIPS_WHITELIST)
                                                                 + " :: " +    IPAddressFilterTextResource.GetText(languageID, (byte) IPAddressFilterTextResource.IDsEnum.EXCLUSIONIPS_IPEXAMPLES);
            dialoginterpolations["invalidwhitelistaddressmessagebox"] =    IPAddressFilterTextResource.GetText(languageID, (byte) IPAddressFilterTextResource.IDsEnum.EXCLUSIONIPS_WHITELISTSTATUSERR);
            dialoginterpolations["invalidblacklistaddress"] =    IPAddressFilterTextResource.GetText(languageID, (byte) IPAddressFilterTextResource.IDsEnum.EXCLUSIONIPS_BLACKLIST)
                                                                 + " :: " +    IPAddressFilterTextResource.GetText(languageID, (byte) IPAddressFilterTextResource.IDsEnum.EXCLUSIONIPS_IPEXAMPLES);
            dialoginterpolations["invalidblacklistaddressmessagebox"] =    IPAddressFilterTextResource.GetText(languageID, (byte) IPAddressFilterTextResource.IDsEnum.EXCLUSIONIPS_BLACKLISTSTATUSERR);

            return dialoginterpolations;
        }

        /// <summary>
        /// Arguments map by position to placeholders {0} to {13}: 0 loading, 1 change title, 2
        /// whitelist label, 3 import/export, 4 status, 5 browse, 6 import, 7 export, 8 clear, 9
        /// blacklist label, 10 save changes, 11 status again, 12 title, 13 import menu. Inserting
        /// or reordering an argument shifts every later placeholder. A template index above 13, or
        /// an unescaped brace in the template, makes String.Format throw FormatException. Colons
        /// are stripped from the status text, so "Status:" becomes "Status".
        /// </summary>
        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
        {
            return String.Format(
                dialogTemplate,
                CommonPhrases.GetText(languageID, (byte) CommonPhrases.IDsEnum.LOADING),
                CommonPhrases.GetText(languageID, (byte) CommonPhrases.IDsEnum.CHANGE_TITLE),
                IPAddressFilterTextResource.GetText(languageID, (byte) IPAddressFilterTextResource.IDsEnum.EXCLUSIONIPS_WHITELIST)
                     + " :: " +    IPAddressFilterTextResource.GetText(languageID, (byte) IPAddressFilterTextResource.IDsEnum.EXCLUSIONIPS_IPEXAMPLES),
                IPAddressFilterTextResource.GetText(languageID, (byte) IPAddressFilterTextResource.IDsEnum.EXCLUSIONIPS_FILEIMPORTEXPORT),
                IPAddressFilterTextResource.GetText(languageID, (byte) IPAddressFilterTextResource.IDsEnum.EXCLUSIONIPS_FILEIMPORTEXPORTSTATUS).Replace(":", String.Empty),
                CommonPhrases.GetText(languageID, (byte) CommonPhrases.IDsEnum.BROWSE_TITLE),
                CommonPhrases.GetText(languageID, (byte) CommonPhrases.IDsEnum.IMPORT_TITLE),
                CommonPhrases.GetText(languageID, (byte) CommonPhrases.IDsEnum.EXPORT_TITLE),
                CommonPhrases.GetText(languageID, (byte) CommonPhrases.IDsEnum.CLEAR_TITLE),
                IPAddressFilterTextResource.GetText(languageID, (byte) IPAddressFilterTextResource.IDsEnum.EXCLUSIONIPS_BLACKLIST)
                     + " :: " + IPAddressFilterTextResource.GetText(languageID, (byte) IPAddressFilterTextResource.IDsEnum.EXCLUSIONIPS_IPEXAMPLES),
                IPAddressFilterTextResource.GetText(languageID, (byte) IPAddressFilterTextResource.IDsEnum.EXCLUSIONIPS_SAVECHANGES),
                IPAddressFilterTextResource.GetText(languageID, (byte) IPAddressFilterTextResource.IDsEnum.EXCLUSIONIPS_FILEIMPORTEXPORTSTATUS).Replace(":", String.Empty),
                IPAddressFilterTextResource.GetText(languageID, (byte) IPAddressFilterTextResource.IDsEnum.EXCLUSIONIPS_TITLE),
                IPAddressFilterTextResource.GetText(languageID, (byte) IPAddressFilterTextResource.IDsEnum.EXCLUSIONIPS_FILEIMPORTMENU)
                );
        }
    }
}
