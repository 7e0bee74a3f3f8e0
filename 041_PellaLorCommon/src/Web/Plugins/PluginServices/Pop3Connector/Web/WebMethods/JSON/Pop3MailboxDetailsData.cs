/*
 * Carries the full settings of one POP3 mailbox between a stored user row and the JSON sent to or
 * from the administration page. It extends the grid row with the password, the TLS and enabled
 * flags, the delete policy and the recipient. The internal constructor turns a stored row into an
 * instance for output. The reader path fills the fields from JSON, and SetUserDetails reads them
 * back through the internal properties. The password is sent out only after asymmetric encryption
 * and is decrypted on the way in. The delete policy is held as one enum, which is split back into
 * an enabled flag and a day count when saving.
 */
using System;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.PluginService.Pop3Connector.Data.Schemas;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web.WebMethods.Security.JSON;
using PellaLor.Common.Web.WebMethods.Security;

namespace PellaLor.Common.Web.Plugins.PluginServices.Pop3Connector.Web.WebMethods.JSON
{
    public sealed class Pop3MailboxDetailsData : Pop3MailboxGridData
    {
        ///<summary>
        ///Private Fields
        ///</summary>
        private string _password;
        private bool _useTLS;
        private bool _enabled;
        private Pop3MailboxDeleteMessagesTypeEnum _deleteMessagesType;
        private Guid _recipientID;
        /// <summary>
        /// Set only by the row constructor and never read from JSON, so it is output-only and stays
        /// null on a deserialized instance.
        /// </summary>
        private readonly string _recipientUsername;
        ///<summary>
        ///Constructors
        ///</summary>
        public Pop3MailboxDetailsData()
        {
        }
        /// <summary>
        /// Builds the output form of a stored row; the recipient user supplies only the username
        /// shown beside the recipient ID.
        /// </summary>
        internal Pop3MailboxDetailsData(UserList.UserRow user, IPluginUser recipientUser)
            : base(user)
        {
            _password = user.password;
            _useTLS = user.useTLS;
            _enabled = user.enabled;
            _recipientID = user.recipientID;
            _recipientUsername = recipientUser.Username;
            // The stored flag and day count collapse into one enum. A disabled flag gives
            // NeverDelete whatever the days are. An enabled flag maps only 0, 1, 2, 5, 7, 14 and
            // 30, and any other count, such as 3, also falls to NeverDelete.
            if (user.deleteMessagesEnabled)
            {
                switch (user.deleteMessagesDays)
                {
                    case 0: _deleteMessagesType = Pop3MailboxDeleteMessagesTypeEnum.DeleteImmediately; break;
                    case 1: _deleteMessagesType = Pop3MailboxDeleteMessagesTypeEnum.DeleteAfter1Day; break;
                    case 2: _deleteMessagesType = Pop3MailboxDeleteMessagesTypeEnum.DeleteAfter2Days; break;
                    case 5: _deleteMessagesType = Pop3MailboxDeleteMessagesTypeEnum.DeleteAfter5Days; break;
                    case 7: _deleteMessagesType = Pop3MailboxDeleteMessagesTypeEnum.DeleteAfter7Days; break;
                    case 14: _deleteMessagesType = Pop3MailboxDeleteMessagesTypeEnum.DeleteAfter14Days; break;
                    case 30: _deleteMessagesType = Pop3MailboxDeleteMessagesTypeEnum.DeleteAfter30Days; break;
                    default: _deleteMessagesType = Pop3MailboxDeleteMessagesTypeEnum.NeverDelete; break;
                }
            }
            else
            {
                _deleteMessagesType = Pop3MailboxDeleteMessagesTypeEnum.NeverDelete;
            }
        }
        ///<summary>
        ///Properties Used By Derived Types
        ///</summary>
        internal bool UseTLS { get { return _useTLS; } }
        internal bool Enabled { get { return _enabled; } }
        internal bool DeleteMessagesEnabled
        {
            get
            {
                // Splits the enum back into the stored flag: any type other than NeverDelete means
                // deletion is on.
                return _deleteMessagesType != Pop3MailboxDeleteMessagesTypeEnum.NeverDelete;
            }
        }
        internal sbyte DeleteMessagesDays
        {
            get
            {
                // Yields the enum's numeric value as an sbyte, which SetUserDetails stores as
                // deleteMessagesDays. Convert.ToSByte throws OverflowException outside -128 to
                // 127. The stored value maps back through the constructor's switch only when each
                // enum value's number matches its case label there.
                return Convert.ToSByte((int)_deleteMessagesType);
            }
        }
        internal Guid RecipientID { get { return _recipientID; } }
        internal string Password { get { return _password; } }
        ///<summary>
        ///Overridden Methods From Parent Class
        ///</summary>
        protected override JsonAttributeSerializer[] GetAttributeSerializers(JsonWriter writer)
        {
            // Extra attributes that the base JsonSerialize writes before the grid fields; the
            // password is encrypted before output, and the public key goes in the same object.
            return new JsonAttributeSerializer[]
            {
                writer.CreateAttributeSerializer("UseTLS", _useTLS, true),
                writer.CreateAttributeSerializer("Enabled", _enabled, true),
                writer.CreateAttributeSerializer("DeleteMessagesType", (int)_deleteMessagesType, true),
                writer.CreateAttributeSerializer("RecipientID", _recipientID, true),
                writer.CreateAttributeSerializer("RecipientUsername", _recipientUsername, true),
                writer.CreateAttributeSerializer("Password", EncryptPassword(_password), true),
                writer.CreateAttributeSerializer("PublicKey", PublicKeyData.Create(), true)
            };
        }
        protected override JsonAttributeDeserializer[] GetAttributeDeserializers(JsonReader reader)
        {
            // Read back through the base JsonDeserialize; RecipientUsername and PublicKey are not
            // read. The default -1 for DeleteMessagesType is cast straight into the enum, so a
            // missing attribute passes Validate only if -1 is one of its listed members.
            return new JsonAttributeDeserializer[]
            {
                reader.CreateAttributeDeserializer("UseTLS",
                                                   delegate(bool v) { _useTLS = v; },
                                                   false,
                                                   true),
                reader.CreateAttributeDeserializer("Enabled",
                                                   delegate(bool v) { _enabled = v; },
                                                   true,
                                                   true),
                reader.CreateAttributeDeserializer("DeleteMessagesType",
                                                   delegate(int v) { _deleteMessagesType = (Pop3MailboxDeleteMessagesTypeEnum)v; },
                                                   -1,
                                                   true),
                reader.CreateAttributeDeserializer("RecipientID",
                                                   delegate(Guid v) { _recipientID = v; },
                                                   Guid.Empty,
                                                   true),
                reader.CreateAttributeDeserializer("Password",
                                                   delegate(string v) { _password = DecryptPassword(v); },
                                                   null,
                                                   true)
            };
        }
        private static string EncryptPassword(string password)
        {
            return EncryptionProvider.Current.AsymmetricEncryptString(password);
        }
        private static string DecryptPassword(string password)
        {
            // Null or empty text becomes null without calling the provider, which then makes
            // Validate fail.
            return string.IsNullOrEmpty(password) ? null : EncryptionProvider.Current.AsymmetricDecryptString(password);
        }
        internal override bool Validate()
        {
            // Rejects any number cast in from JSON that is not one of the eight known delete
            // types.
            switch (_deleteMessagesType)
            {
                case Pop3MailboxDeleteMessagesTypeEnum.NeverDelete:
                case Pop3MailboxDeleteMessagesTypeEnum.DeleteImmediately:
                case Pop3MailboxDeleteMessagesTypeEnum.DeleteAfter1Day:
                case Pop3MailboxDeleteMessagesTypeEnum.DeleteAfter2Days:
                case Pop3MailboxDeleteMessagesTypeEnum.DeleteAfter5Days:
                case Pop3MailboxDeleteMessagesTypeEnum.DeleteAfter7Days:
                case Pop3MailboxDeleteMessagesTypeEnum.DeleteAfter14Days:
                case Pop3MailboxDeleteMessagesTypeEnum.DeleteAfter30Days:
                    break;
                default:
                    return false;
            }
            // Also requires a password and a recipient, then applies the base checks on username
            // and server.
            return (!string.IsNullOrEmpty(_password) &&
                    _recipientID != Guid.Empty &&
                    base.Validate());
        }
    }
}
