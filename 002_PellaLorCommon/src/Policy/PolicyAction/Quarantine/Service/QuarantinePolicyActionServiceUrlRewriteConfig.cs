/*
 * Maps incoming quarantine URLs onto the quarantine plugin page. A caller matches a request
 * against the patterns in UrlRewriteList and passes the index of the matching pattern, plus its
 * captured groups, to RewriteUrl, which builds the target URL. Links that name a user are wrapped
 * with LoginAssistant.AssistLoginOfUser for that user's GUID. Compact links carry one hex blob
 * holding the mail GUID and the user GUID back to back.
 */
using System;

using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;
using PellaLor.Common.Policy.PolicyAction.Quarantine.Service.Security;
using PellaLor.Common.Security;

namespace PellaLor.Common.Policy.PolicyAction.Quarantine.Service {
    public struct QuarantinePolicyActionServiceUrlRewriteConfig : IUrlRewriteConfig {
        /// <summary>
        /// Each pattern's position is the rewriteIndex that RewriteUrl switches on, so reordering
        /// entries means changing the branches too. Pattern 2 comes before pattern 3 because the
        /// (.*) of pattern 3 would also capture an &amp;h= part.
        /// </summary>
        private static readonly String[] URL_REWRITE_LIST
            = {
            @"Quarantine/Unlock.aspx\?m=(.*?)&u=(.*)",
            @"Quarantine/Browse.aspx\?u=(.*)",
            @"Quarantine/Unlock.aspx\?d=(.*?)&h=(.*)",
            @"Quarantine/Unlock.aspx\?d=(.*)",
            @"Quarantine/Browse.aspx"
              };

        #region IUrlRewriteConfig Members

        public String[] UrlRewriteList {
            get {
                return URL_REWRITE_LIST;
            }
        }

        /// <summary>
        /// parameters holds the pattern's capture groups in order. For example, Browse.aspx?u=X
        /// matches index 1 and gives parameters[0] = X, which must parse as a GUID or the Guid
        /// constructor throws.
        /// </summary>
        public String RewriteUrl(Int32 rewriteIndex, String[] parameters) {
            if (rewriteIndex == 0) {
                // UNLOCK: unlock a quarantined mail of the given user
                return LoginAssistant.AssistLoginOfUser(
                    PluginPageControl.GetPluginPageUrl(new QuarantinePluginPageControl()) + "&m=" + parameters[0] + "&u=" + parameters[1],
                    new Guid(parameters[1])
                    );
            } else if (rewriteIndex == 1) {
                //BROWSE: BROWSE the quarantined mails
                return LoginAssistant.AssistLoginOfUser(PluginPageControl.GetPluginPageUrl(new QuarantinePluginPageControl()) + "&u=" + parameters[0], new Guid(parameters[0]));
            } else if (rewriteIndex == 2) {
                // UNLOCK unlock quarantined mail(s) given as hex encoded ids with a hash
                Byte[] input = Conversion.ConvertHexToBytes(parameters[0]);

                // The decoded blob must be at least 32 bytes: bytes 0 to 15 form the mail GUID and
                // bytes 16 to 31 the user GUID. A shorter blob makes BlockCopy throw.
                Byte[] bytes = new Byte[16];
                Buffer.BlockCopy(input, 0, bytes, 0, 16);
                Guid mailID = new Guid(bytes);

                // Reusing the buffer is harmless because mailID is a value already built from its
                // earlier contents.
                Buffer.BlockCopy(input, 16, bytes, 0, 16);
                Guid userID = new Guid(bytes);

                String hash = parameters[1];
                if (!(String.IsNullOrEmpty(hash) || Functions.StringCompareIgnoreCase(hash, Hashing.SHA256Hash(input, 0, input.Length)))) {
                    return LoginAssistant.AssistLoginOfUser(PluginPageControl.GetPluginPageUrl(new QuarantinePluginPageControl()) + "&m=" + mailID.ToString() + "&u=" + userID.ToString(), userID);
                }

                // This path passes the raw hex on unchanged with a token from
                // UnauthenticatedValidator and assists no login.
                return PluginPageControl.GetPluginPageUrl(new QuarantinePluginPageControl()) + "&d=" + parameters[0] + "&sec=" + UnauthenticatedValidator.CreateToken(parameters[0]);
            } else if (rewriteIndex == 3) {
                //OLD-UNLOCK unlock quarantined mails(s) given as hex encoded ids
                Byte[] input = Conversion.ConvertHexToBytes(parameters[0]);

                Byte[] bytes = new Byte[16];
                Buffer.BlockCopy(input, 0, bytes, 0, 16);
                Guid mailID = new Guid(bytes);

                Buffer.BlockCopy(input, 16, bytes, 0, 16);
                Guid userID = new Guid(bytes);

                return LoginAssistant.AssistLoginOfUser(PluginPageControl.GetPluginPageUrl(new QuarantinePluginPageControl()) + "&m=" + mailID.ToString() + "&u=" + userID.ToString(), userID);
            } else if (rewriteIndex == 4) {
                //BROWSE: BROWSE the quarantined mails
                return PluginPageControl.GetPluginPageUrl(new QuarantinePluginPageControl());
            } else {
                // Any index outside 0 to 4 yields an empty string.
                return String.Empty;
            }
        }

        #endregion IUrlRewriteConfig Members
    }
}
