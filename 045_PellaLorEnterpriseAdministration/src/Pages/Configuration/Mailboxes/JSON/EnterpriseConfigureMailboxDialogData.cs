/*
 * Turns mailbox data into JSON for the administration pages. The configure-dialog data object
 * bundles one mailbox with permission and visibility flags and the available policies, and writes
 * them as named attributes. MailboxDataSerializer writes a user's identity, address and state
 * fields, optionally preceded by extra attributes from a callback. It can also wrap a whole user
 * list in an object holding a List array. MailboxGridData writes one user through that serializer
 * and adds the policy GUID when asked.
 */
using System.Collections.Generic;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Enterprise.Administration.Pages.Configuration.Policies.JSON;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.UserDirectory.ActiveDirectory;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Mailboxes.JSON
{
    /// <summary>
    /// All fields are readonly and set once in the constructor, so an instance is a fixed snapshot
    /// ready to be written.
    /// </summary>
    public sealed class EnterpriseConfigureMailboxDialogData<TUSER> : IJSONWritableObject, IJSONWritableObjectWithSurrogate
        where TUSER : class, IEnterpriseUser
    {
        #region Members
        private readonly TUSER _mailboxData;
        private readonly bool _showQuarantine;
        private readonly PolicyData[] _availablePolicies;
        private readonly bool _showUserFilterSettings;
        private readonly bool _canEdit;
        private readonly bool _isOwner;
        private readonly bool _allowSecurityTypeEdit;
        private readonly bool _showSecurityType;
        private readonly bool _antivirusAllowed;
        private readonly bool _allowChangeUsergroup;
        #endregion

        #region Constructors
        public EnterpriseConfigureMailboxDialogData(
            TUSER mailboxData,
            bool canEdit,
            bool isOwner,
            bool showQuarantine,
            bool showUserFilterSettings,
            bool showSecurityType,
            bool allowSecurityTypeEdit,
            bool antivirusAllowed,
            bool allowChangeUsergroup,
            PolicyData[] availablePolicies)
        {
            _mailboxData = mailboxData;
            _canEdit = canEdit;
            _isOwner = isOwner;
            _showQuarantine = showQuarantine;
            _showUserFilterSettings = showUserFilterSettings;
            _showSecurityType = showSecurityType;
            _allowSecurityTypeEdit = allowSecurityTypeEdit;
            _availablePolicies = availablePolicies;
            _antivirusAllowed = antivirusAllowed;
            _allowChangeUsergroup = allowChangeUsergroup;
        }
        #endregion
        
        public void JsonSerialize(JsonWriter writer)
        {
            // Every attribute comes straight from a constructor value except
            // IsActiveDirectoryMailbox. That value is worked out at write time by testing whether
            // the mailbox also implements the Active Directory user interface. The mailbox itself
            // is written last, under Mailbox.
            writer.Serialize(
                    writer.CreateAttributeSerializer("AvailablePolicies", _availablePolicies, true),
                    writer.CreateAttributeSerializer("AllowSecurityTypeEdit", _allowSecurityTypeEdit, true),
                    writer.CreateAttributeSerializer("IsOwner", _isOwner, true),
                    writer.CreateAttributeSerializer("CanEdit", _canEdit, true),
                    writer.CreateAttributeSerializer("ShowQuarantine", _showQuarantine, true),
                    writer.CreateAttributeSerializer("ShowUserFilterSettings", _showUserFilterSettings, true),
                    writer.CreateAttributeSerializer("ShowSecurityType", _showSecurityType, true),
                    writer.CreateAttributeSerializer("IsActiveDirectoryMailbox", _mailboxData is IEnterpriseActiveDirectoryUser, true),
                    writer.CreateAttributeSerializer("AntivirusAllowed", _antivirusAllowed, true),
                    writer.CreateAttributeSerializer("AllowChangeUsergroup", _allowChangeUsergroup, true),
                    writer.CreateAttributeSerializer("Mailbox", _mailboxData, true));
        }
    }

    public static class MailboxDataSerializer
    {
        public static void Serialize(
            IPluginUser user,
            JsonWriter writer,
            System.Func<IPluginUser, JsonAttributeSerializer[]> attributesFunc = null)
        {
            writer.Serialize(
                attributesFunc != null ? attributesFunc(user) : null,
                writer.CreateAttributeSerializer("UniqueID", user.UniqueID, true),
                writer.CreateAttributeSerializer("Name", user.Name, true),
                writer.CreateAttributeSerializer("UserType", (int)user.UserType, true),
                writer.CreateAttributeSerializer("PrimarySMTPAddress", user.PrimarySMTPAddress, true),
                writer.CreateAttributeSerializer("SecondarySMTPAddresses", user.SecondarySMTPAddresses, true),
                writer.CreateAttributeSerializer("Username", user.Username, true),
                writer.CreateAttributeSerializer("UserState", (int)user.UserState, true),
                writer.CreateAttributeSerializer("UserType", (int)user.UserType, true)
                );
        }

        public static JsonSerializerFunc Serialize(
            PluginUserList userList,
            System.Func<IPluginUser, JsonAttributeSerializer[]> attributesFunc = null)
        {
            // Nothing is written when this method runs. The returned function writes
            // {"List":[...]} with one object per user each time it is invoked, and the list is
            // enumerated at that point.
            return writer =>
            {
                writer.WriteStartObject();

                writer.WritePropertyName("List");
                writer.WriteStartArray();
                {
                    foreach (var user in userList)
                    {
                        Serialize(user, writer, attributesFunc);
                    }
                }
                writer.WriteEndArray();

                writer.WriteEndObject();
            };
        }
    }

    /// <summary>
    /// Wraps one plugin user for datagrid output, leaving out the policy GUID unless asked for it.
    /// </summary>
    public sealed class MailboxGridData : IJSONWritableObject, IJSONWritableObjectWithSurrogate
    {
        private readonly bool _includePolicyGuid;
        private readonly IPluginUser _user;

        public MailboxGridData(bool includePolicyGuid = false)
        {
            _includePolicyGuid = includePolicyGuid;
        }

        public MailboxGridData(IPluginUser user, bool includePolicyGuid = false)
            : this(includePolicyGuid)
        {
            _includePolicyGuid = includePolicyGuid;
            _user = user;
        }

        public void JsonSerialize(JsonWriter writer)
        {
            // The callback ignores its own parameter and reads the policy GUID from _user. When
            // includePolicyGuid is false it returns null, so only the standard attributes are
            // written.
            MailboxDataSerializer.Serialize(
                _user,
                writer,
                user =>
                _includePolicyGuid
                    ? new[] { writer.CreateAttributeSerializer("PolicyGuid", _user.PolicyGUID, true) }
                    : null);
        }
    }
}
