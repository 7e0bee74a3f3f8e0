/*
 * Builds and parses password-reset links for mail gateway users. GetResetPasswordUrl packs a
 * version, the user's language ID and an encrypted block into a hex query value "c", and appends
 * it to the usergroup's administration address. The encrypted block holds the user's unique ID
 * followed by a checksum of name and password. The SplitCheckString overloads reverse this: two of
 * them read the value from the current request and hand it to the overload that parses a given
 * string. The nested rewrite class matches reset-password URLs, parses the current request's value
 * into client cookie data and sends the request to /Login.
 */
using System;
using System.Web;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Security;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Controls.ClientCookieData;
using PellaLor.Common.Web.Plugins.UrlRewrite;
using PellaLor.MailGateway.UserDirectory.DatabaseDirectory;

namespace PellaLor.MailGateway.Security
{
    public static class MailGatewayResetPasswordAssistant
    {
        /// <summary>
        /// Leading two-hex-digit field of every reset string; the parser only decodes strings that
        /// carry this value.
        /// </summary>
        private const int VERSION = 1;

        /// <summary>
        /// 密码重置查询寄出的验证字符串
        /// 验证字符串格式为 {version:1byte}{languageid:2byte}{uniqueid:32byte}{checksum:32byte}{salt:16byte}
        /// 字符串进行AES加密
        /// </summary>
        /// <param name="user"> 用户</param>
        /// <returns> 请求URL</returns>
        public static string GetResetPasswordUrl(IMailGatewayDatabaseUser user)
        {
            // The usergroup supplies the host and port that the link points at.
            IUsergroup usergroup = ObjectContainer.ResolveSingleton< IUsergroupDirectoryProvider >(true).Current.Usergroups.GetUsergroup(user.UsergroupID);
            string salt = Cryptography.GenerateSalt(8);
            // Layout: two hex digits of version, four of language ID, then the ciphertext of the
            // hex GUID plus the checksum, then the salt converted to hex. The parser reads the
            // ciphertext as exactly 160 characters from offset 6 and the salt from offset 166 on.
            // So the language ID must fit in four hex digits and the ciphertext must be 160
            // characters long.
            string checkStr = String.Format("{0:X2}{1:X4}{2}", VERSION, user.LanguageID, Cryptography.SymmetricEncryptStringSF(Conversion.ConvertToHexString(user.UniqueID.ToByteArray()) + Checksum.GenerateChecksum(user.Username + user.Password), salt) + Conversion.ConvertStringToHexString(salt));
            return usergroup.AdministrationModuleAddress + ":" + usergroup.AdministrationModulePort + "/ResetPassword/?c=" + checkStr;
        }

        /// <summary>
        /// 分割验证字符串
        /// </summary>
        /// <param name="languageID"> output 语言ID</param>
        /// <param name="uniqueUserID"> output 用戶的唯一ID</param>
        /// <param name="compareStr"> output 验证字符</param>
        /// <returns> 是否成功</returns>
        public static bool SplitCheckString(out int languageID, out Guid uniqueUserID, out string compareStr)
        {
            string checkStr;
            return SplitCheckString(out languageID, out uniqueUserID, out compareStr, out checkStr);
        }

        /// <summary>
        /// 分割验证字符串
        /// </summary>
        /// <param name="languageID"> output 语言ID</param>
        /// <param name="uniqueUserID"> output 用戶的唯一ID</param>
        /// <param name="compareStr"> output 验证字符</param>
        /// <param name="checkStr"> output 请求URL中的验证字符串</param>> <returns> 是否成功</returns>
        public static bool SplitCheckString(out int languageID, out Guid uniqueUserID, out string compareStr, out string checkStr)
        {
            // Reads the raw "c" value from the current request, so this overload only works inside
            // an HTTP request; checkStr is also returned so callers can keep the original string.
            checkStr = HttpContext.Current.Request.QueryString["c"];
            return SplitCheckString(checkStr, out languageID, out uniqueUserID, out compareStr);
        }

        /// <summary>
        /// 分割验证字符串
        /// </summary>
        /// <param name="checkStr"> 请求LURL中的验证字符串></param>
        /// <param name="languageID"> output 语言ID</param>
        /// <param name="uniqueUserID"> output 用戶的唯一ID</param>
        /// <param name="compareStr"> output 验证字符</param>
        /// <returns> 是否成功</returns>
        public static bool SplitCheckString(string checkStr, out int languageID, out Guid uniqueUserID, out string compareStr)
        {
            // Outputs start as failure defaults: language ID 2057, an empty GUID and an empty
            // compare string. They stay that way unless every parsing step succeeds.
            bool result = false;
            languageID = 2057;
            uniqueUserID = Guid.Empty;
            compareStr = String.Empty;
            // 166 is 6 header characters plus 160 ciphertext characters; shorter values are
            // rejected before any parsing.
            if (!string.IsNullOrEmpty(checkStr) && checkStr.Length >= 166)
            {
                try
                {
                    int version = Conversion.ConvertHexToInt32(checkStr.Substring(0, 2));
                    switch (version)
                    {
                        case VERSION:
                            {
                                // Example: a value starting "010123" gives version 0x01 = 1 and
                                // language ID 0x0123 = 291.
                                int parsedLanguageID = Conversion.ConvertHexToInt32(checkStr.Substring(2, 4));
                                // Everything from offset 166 to the end is the hex-encoded salt,
                                // which must match the salt used when the 160-character block was
                                // encrypted.
                                string salt = Conversion.ConvertHexToString(checkStr.Substring(166));
                                string decryptStr = Cryptography.SymmetricDecryptStringSF(checkStr.Substring(6, 160), salt);
                                // The decrypted text must hold at least 64 characters: the first
                                // 32 are the GUID as hex (16 bytes), and the next 32 are returned
                                // as the compare string.
                                if (decryptStr != null && decryptStr.Length >= 64)
                                {
                                    uniqueUserID = new Guid(Conversion.ConvertHexToBytes(decryptStr.Substring(0, 32)));
                                    compareStr = decryptStr.Substring(32, 32);
                                    // The parsed language ID is only published after decryption
                                    // succeeds, so a bad string never changes the defaults.
                                    languageID = parsedLanguageID;
                                    result = true;
                                }
                            }

                            break;
                        // Unknown versions fall through and return false with the defaults.
                        default:
                            break;
                    }
                }
                catch (Exception)
                {
                    // Any parse or decrypt exception resets the outputs to the same defaults and
                    // reports failure.
                    languageID = 2057;
                    uniqueUserID = Guid.Empty;
                    compareStr = String.Empty;
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// 密码重置URL改写实现类
        /// </summary>
        public sealed class SMTPResetPasswordUrlRewrite : IPluginUrlRewriteConfig
        {
            /// <summary>
            /// 获取 URL改写设置
            /// </summary>
            public string[] UrlRewriteList
            {
                get
                {
                    // Index 0 matches the ".aspx" form and index 1 the folder form; both capture
                    // the query value.
                    return new string[] { "ResetPassword.aspx\\?c=(.*)", "ResetPassword/\\?c=(.*)" };
                }
            }

            /// <summary>
            /// URL 改写实现函数
            /// </summary>
            /// <param name="clientDataManager"> Cookie数据管理实例</param>
            /// <param name="rewriteIndex"> 匹配的URL改写索引值</param>
            /// <param name="parameters"> 匹配的URL参数(第一个参数与整个URL匹配,接下来的参数与URL改写设置匹配)</param>
            /// <returns> 返回的URL地址</returns>
            public string RewriteUrl(ClientCookieDataManager clientDataManager, int rewriteIndex, params string[] parameters)
            {
                // Only the two patterns above are handled; any other index, like a failed parse,
                // returns an empty string.
                if (rewriteIndex == 0 || rewriteIndex == 1)
                {
                    int languageID;
                    Guid uniqueUserID;
                    string compareStr;
                    string checkStr;
                    // The captured group is not used. The check string is read again from the
                    // current request's query string, and the branch also requires parameters to
                    // hold exactly one entry.
                    if (parameters.Length == 1 && MailGatewayResetPasswordAssistant.SplitCheckString(out languageID, out uniqueUserID, out compareStr, out checkStr))
                    {
                        // A language other than the default 2057 is stored; the default instead
                        // removes any stored language value.
                        if (languageID != 2057)
                        {
                            clientDataManager.WriteInt32("languageID", languageID, true);
                        }
                        else
                        {
                            clientDataManager.RemoveValue("languageID", true);
                        }

                        // These three values carry the parse results and the original check string
                        // to the /Login page returned below.
                        clientDataManager.WriteInt32("showResetPassword", 1, false);
                        clientDataManager.WriteGuid("resetUniqueID", uniqueUserID, false);
                        clientDataManager.WriteString("resetCheckStr", checkStr, false);
                        return @"/Login";
                    }
                }

                return string.Empty;
            }
        }
    }
}
