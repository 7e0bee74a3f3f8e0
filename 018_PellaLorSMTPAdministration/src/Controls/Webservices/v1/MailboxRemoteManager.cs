/*
 * Exposes SOAP web methods that let an outside application create, update and delete mailbox users
 * and read usergroup policies and language IDs. Every web method first calls ValidateSecurity on
 * the supplied MailboxAttributes and throws "Unauthorized access" if it fails, then hands off to a
 * private static method. Creation and update run ValidateInputs, which checks the usergroup,
 * security type, name, language, username and SMTP addresses in that order, and writes trimmed
 * values back into the attributes. SetUserValues then builds or changes a DatabaseDirectoryUser,
 * and CacheManager.SetUserList stores it. Deletion never removes a record; it marks the user
 * Hidden and saves it. Error texts come from a text section, falling back to the built-in TEXT
 * array indexed by the TextID constants.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.Services;

using PellaLor.SMTP.Resources.Text;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web.Controls.WebServices;
using Text = PellaLor.Common.Web.Controls.Resources.Text.WebServiceTextSection;
using PellaLor.SMTP.Data.Schemas;
using PellaLor.SMTP.UserDirectory;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Resources.Text;

namespace PellaLor.SMTP.Administration.Controls.Webservices.v1
{

    /// <summary>
    /// This is the interface to manage mailboxes from the outside.
    /// 
    /// By calling a method you need to provide a MailboxAttributes object which contains the needed
    /// attributes for the calls. This attributes also includes the security attributes
    /// that are validated before the call is executed.
    /// </summary>
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [WebService(Namespace = "PellaLor.SMTP.Administration")]
    public sealed class MailboxRemoteManager : WebService, IWebService, ISMTPTextSection, ITextSection
    {
        #region Class attributes class
        /// <summary>
        /// This is a Container class for all the needed values for a MailboxRemoteManager call.
        /// </summary>
        public sealed class MailboxAttributes : SMTPWebServiceSecurityAttributes
        {
            #region Private Variables
            /// <summary>
            /// Starts as an empty string; ValidateName rejects empty and replaces the value with
            /// its trimmed form.
            /// </summary>
            private string _name;
            private string _userName;
            private string _password;
            private string _primarySMTPAddress;
            /// <summary>
            /// The constructor leaves this null, and every reader treats null as "no secondary
            /// addresses".
            /// </summary>
            private string[] _secondarySMTPAddresses;
            /// <summary>
            /// Starts as Guid.Empty. Update uses it to find the user. Creation never uses it as the
            /// new user's ID, because SetUserValues generates a fresh Guid.
            /// </summary>
            private Guid _uniqueUserID;
            /// <summary>
            /// Must name an existing usergroup, or ValidateInputs throws "Usergroup not found"
            /// before any other check runs.
            /// </summary>
            private Guid _usergroupID;
            /// <summary>
            /// Starts at 0 and must appear in TextResource.AvailableLanguages, or
            /// ValidateLanguageID throws.
            /// </summary>
            private int _languageID;
            /// <summary>
            /// DatabaseAdministrator is the only value ValidateSecurityType rejects.
            /// </summary>
            private SecurityTypeEnum _securityType;
            #endregion

            #region Constructor
            /// <summary>
            /// Initialize a new MailboxAttributes object
            /// </summary>
            public MailboxAttributes()
                : base(WEB_SERVICE_NAME)
            {
                // The strings start empty rather than null. An untouched object still fails the
                // IsNullOrEmpty checks in validation.
                _name = string.Empty;
                _userName = string.Empty;
                _password = string.Empty;
                _primarySMTPAddress = string.Empty;
                // Defaults to the ordinary User level, so callers who never set SecurityType get a
                // non-administrator account.
                this._securityType = SecurityTypeEnum.User;
            }
            #endregion

            #region Public Properties
            /// <summary>
            /// The Name of the User that will be displayed in the solution
            /// </summary>
            public string Name
            {
                get { return _name; }
                // ValidateName overwrites this with the trimmed name during create and update.
                set { _name = value; }
            }
            /// <summary>
            /// The Username that the User will use to log into the Administrator web interface
            /// </summary>
            public string UserName
            {
                get { return _userName; }
                // ValidateUserName writes back the trimmed username, but only after the uniqueness
                // check passes.
                set { _userName = value; }
            }
            /// <summary>
            /// The Password that the User will use to log into the Administrator web interface
            /// </summary>
            public string Password
            {
                get { return _password; }
                // Stored as given here. SetUserValues passes it through
                // SMTPDatabaseUserDirectory.EncryptPassword before it reaches the user object, on
                // both create and update.
                set { _password = value; }
            }
            /// <summary>
            /// The Users primary SMTPAddress
            /// </summary>
            public string PrimarySMTPAddress
            {
                get { return _primarySMTPAddress; }
                // Validation replaces this with the trimmed address after the syntax, domain and
                // uniqueness checks.
                set { _primarySMTPAddress = value; }
            }
            /// <summary>
            /// An array of secondary SMTPAddresses
            /// </summary>
            public string[] SecondarySMTPAddresses
            {
                get { return _secondarySMTPAddresses; }
                // Validation trims each element in place in the same array instance, so the
                // caller's array is changed too.
                set { _secondarySMTPAddresses = value; }
            }
            /// <summary>
            /// The UsergroupID of the Usergroup in which this user will be placed
            /// </summary>
            public Guid UsergroupID
            {
                // Read only on creation. The update path in SetUserValues never changes an
                // existing user's usergroup.
                get { return _usergroupID; }
                set { _usergroupID = value; }
            }
            /// <summary>
            /// The LanguageID to use for this Users Administrator web interface
            /// </summary>
            public int LanguageID
            {
                get { return _languageID; }
                set { _languageID = value; }
            }
            /// <summary>
            /// The Users UniqueID. This is only used in the Update call, where it provides a way for the calling application to keep track of the User.
            /// </summary>
            public Guid UniqueUserID
            {
                get { return _uniqueUserID; }
                // Validation passes this ID to the username and email checks when updating, and
                // UpdateMailBoxInternal uses it to look up the user.
                set { _uniqueUserID = value; }
            }
            /// <summary>
            /// The Level of Security the User will have.
            /// 
            /// Default: User
            /// </summary>
            public SecurityTypeEnum SecurityType
            {
                get { return _securityType; }
                // Only applied when a mailbox is created. SetUserValues leaves the security type
                // of an existing user unchanged.
                set { _securityType = value; }
            }
            #endregion
        }
        #endregion

        #region Text and Textsection.
        /// <summary>
        /// Passed to the base constructor of every MailboxAttributes and returned by the Name
        /// property.
        /// </summary>
        private const string WEB_SERVICE_NAME = "MailboxManager";
        /// <summary>
        /// Section name under which TextResource looks up this service's localized messages.
        /// </summary>
        private const string TEXT_SECTION = "SMTPMailboxRemoteManager";
        /// <summary>
        /// Each TextID constant is an index into TEXT, so the constants and the array order must
        /// stay aligned.
        /// </summary>
        private const int TextIDUnknownUser = 0;
        private const int TextIDNoUserWithUniqueIDFound = 1;
        private const int TextIDNoUserWithPrimaryEmailFound = 2;
        private const int TextIDDeletingMailboxFailed = 3;
        private const int TextIDInvalidEmail = 4;
        private const int TextIDParamaterName = 5;
        private const int TextIDParamaterUserName = 6;
        private const int TextIDParamaterPrimaryEmail = 7;
        private const int TextIDUsergroupNotFound = 8;
        private const int TextIDPolicyNotFound = 9;
        private const int TextIDLanguageIDDoesntExist = 10;
        private const int TextIDUnauthorizedAccess = 11;
        private const int TextIDUsernameExists = 12;
        private const int TextIDPrimaryEmailExists = 13;
        private const int TextIDSecondaryEmailExists = 14;
        private const int TextIDEmailNotInTopDomains = 15;
        private const int TextIDCannotCreateSolutinAdministrator = 16;

        /// <summary>
        /// Default message for each TextID, used as the fallback argument to TextResource.GetText.
        /// The comment above each entry gives its index.
        /// </summary>
        static readonly string[] TEXT = new string[]
        {
            // 0
            "Unknown user",
			// 1
			"No user with uniqueID: |UNIQUEID| found",
			// 2
			"No user with primarySMTPAddress: |PRIMARYSMTPADDRESS| found",
			// 3
			"Deleting mailbox failed",
			// 4
			"Invalid email: |EMAILADDRESS|",
			// 5
			"Paramater 'name' can not be empty",
			// 6
			"Paramater 'userName' can not be empty",
			// 7
			"Paramater 'primarySMTPAddress' can not be empty",
			// 8
			"Usergroup not found",
			// 9
			"Policy for selected Usergroup not found",
			// 10
			"Selected LanguageID does not exist",
			// 11
			"Unauthorized access",
			// 12
			"Mailbox with username: |USERNAME| already exists",
			// 13
			"PrimarySMTPAddress: |EMAILADDRESS| already used",
			// 14
			"SecondarySMTPAddress: |EMAILADDRESS| already used",
			// 15
			"SMTP Addresses: |EMAILADDRESS| are not in the allowed domains for this usergroup",
			// 16
			"You can not create a solution administrator account through this web service"
		};
        #endregion

        #region IWebService Members

        /// <summary>
        /// Name of the WebService
        /// </summary>
        public string Name
        {
            // Returns the same constant that MailboxAttributes sends to its base class, so the
            // service name and the attributes' service name always match.
            get { return WEB_SERVICE_NAME; }

        }

        /// <summary>
        /// Description of the WebService
        /// </summary>
        public string Description
        {
            // Looked up from the shared WebServiceTextSection (aliased as Text), not from this
            // service's own TEXT table.
            get { return Text.GetText(2057, 7); }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Gets the text.
        /// </summary>
        /// <param name="textID">The text ID.</param>
        /// <returns></returns>
        private static string GetText(int textID)
        {
            // Indexing TEXT[textID] runs before the lookup, so an out-of-range ID throws
            // IndexOutOfRangeException even if the resource holds a text.
            return TextResource.GetText(2057, TEXT_SECTION, textID, TEXT[textID]);
        }

        /// <summary>
        /// Gets the text with parameters.
        /// </summary>
        /// <param name="textID">The text ID.</param>
        /// <param name="paramater">The paramater.</param>
        /// <returns></returns>
        private static string GetTextWithParameters(int textID, string paramater)
        {
            // Passes the looked-up text to string.Format with the parameter as argument zero.
            return string.Format(GetText(textID), paramater);
        }
        #endregion

        #region Web Methods

        /// <summary>
        /// Create a new mailbox with the given attributes.
        /// The new user gets the default policy of its usergroup.
        /// 
        /// Returns the UniqueID of the new user.
        /// 
        /// </summary>
        /// <param name="attributes">Attributes for the new user.</param>
        /// 
        /// <returns>
        /// Returns the UniqueID of the new user.
        /// </returns>
        /// 
        /// <exception cref="System.Exception">
        /// <para>Throws if the attributes.Name is Empty</para>
        /// <para>Throws if the attributes.Username is Empty</para>
        /// <code>Mailbox with username: |USERNAME| already exists</code>
        /// <para>Throws if the attribute.PrimarySMTPAddress is Empty</para>
        /// <code>PrimarySMTPAddress: |EMAILADDRESS| already used</code>
        /// <code>SecondarySMTPAddress: |EMAILADDRESS| already used</code>
        /// <code>Selected LanguageID does not exist</code>
        /// <code>Unauthorized access</code>
        /// <code>Invalid email: |EMAILADDRESS|</code>
        /// <code>SMTP Addresses: |EMAILADDRESS| are not in the allowed domains for this usergroup</code>
        /// <code>You can not create a solution administrator account through this web service</code>
        /// <code>Usergroup not found</code>
        /// </exception>
        [WebMethod()]
        [WebServiceMethod(20)]
        public Guid CreateMailbox(MailboxAttributes attributes)
        {
            // Security is checked on this single object before any validation or database access.
            if (attributes.ValidateSecurity())
            {
                // Wraps the single request in a one-element array, so single and batch creation
                // share the same validation and save path.
                Guid[] ids = CreateMailboxInternal(new MailboxAttributes[] { attributes });
                if (ids != null && ids.Length > 0)
                {
                    // CreateMailboxInternal returns IDs in input order, so element zero belongs to
                    // this request.
                    return ids[0];
                }
                // Reached only when the internal call added no user.
                return Guid.Empty;
            }
            else
            {
                // Every web method uses this same exception text, so a caller cannot tell which
                // check inside ValidateSecurity failed.
                throw new Exception(GetText(TextIDUnauthorizedAccess));
            }
        }

        /// <summary>
        /// Creates one or more mailboxes with the provided atttributes.
        /// Returns an Guid[] containing the Guid's of each created user.
        /// 
        /// It is more efficient to call CreateMailboxes than calling CreateMailbox multiple times.
        /// 
        /// Failures during creation will result in an Exception with the pending message.
        /// </summary>
        /// <param name="attributes">MailboxAttributes[] containing the attributes for the mailboxes.</param>
        /// 
        /// <exception cref="System.Exception">
        /// <para>Throws if the attributes.Name is Empty</para>
        /// <para>Throws if the attributes.Username is Empty</para>
        /// <code>Mailbox with username: |USERNAME| already exists</code>
        /// <para>Throws if the attribute.PrimarySMTPAddress is Empty</para>
        /// <code>PrimarySMTPAddress: |EMAILADDRESS| already used</code>
        /// <code>SecondarySMTPAddress: |EMAILADDRESS| already used</code>
        /// <code>Selected LanguageID does not exist</code>
        /// <code>Unauthorized access</code>
        /// <code>Invalid email: |EMAILADDRESS|</code>
        /// <code>SMTP Addresses: |EMAILADDRESS| are not in the allowed domains for this usergroup</code>
        /// <code>You can not create a solution administrator account through this web service</code>
        /// <code>Usergroup not found</code>
        /// </exception>
        [WebServiceMethod(8)]
        [WebMethod()]
        public Guid[] CreateMailboxes(MailboxAttributes[] attributes)
        {
            // A null or empty array is answered as unauthorized. Only the first element's security
            // attributes are validated, so that entry authorizes the whole batch.
            if (attributes != null && attributes.Length > 0 && attributes[0].ValidateSecurity())
            {
                // The whole batch is validated before anything is saved, so one bad entry throws
                // and none of the mailboxes are stored.
                return CreateMailboxInternal(attributes);
            }
            else
            {
                throw new Exception(GetText(TextIDUnauthorizedAccess));
            }
        }

        /// <summary>
        /// Updates the mailbox using the supplied attributes object, uses the UniqueUserID to determin which mailboxt to update.
        /// </summary>
        /// <param name="attributes">MailboxAttributes containing the attributes for the mailbox.</param>
        /// 
        /// <exception cref="System.Exception">
        /// <para>Throws if the attributes.Name is Empty</para>
        /// <para>Throws if the attributes.Username is Empty</para>
        /// <code>Mailbox with username: |USERNAME| already exists</code>
        /// <para>Throws if the attribute.PrimarySMTPAddress is Empty</para>
        /// <code>PrimarySMTPAddress: |EMAILADDRESS| already used</code>
        /// <code>SecondarySMTPAddress: |EMAILADDRESS| already used</code>
        /// <code>Selected LanguageID does not exist</code>
        /// <code>Unauthorized access</code>
        /// <code>Invalid email: |EMAILADDRESS|</code>
        /// <code>SMTP Addresses: |EMAILADDRESS| are not in the allowed domains for this usergroup</code>
        /// <code>You can not create a solution administrator account through this web service</code>
        /// <code>Usergroup not found</code>
        /// <code>Unknown user</code>
        /// </exception>
        [WebServiceMethod(19)]
        [WebMethod()]
        public void UpdateMailbox(MailboxAttributes attributes)
        {
            // The security check runs before ValidateInputs, so an unauthorized caller never gets
            // validation messages about the mailbox data.
            if (attributes.ValidateSecurity())
            {
                // Replaces the user's name, username, password, addresses and language with the
                // values given. Empty fields are rejected, not skipped.
                UpdateMailBoxInternal(attributes);
            }
            else
            {
                throw new Exception(GetText(TextIDUnauthorizedAccess));
            }
        }

        /// <summary>
        /// Deletes a mailbox identifyed by its UniqueID
        /// </summary>
        /// <param name="attributes">MailboxAttributes that determins security.</param>
        /// <param name="uniqueID">Guid, the UniqueID of the mailbox.</param>
        /// 
        /// <exception cref="System.Exception">
        /// <code>No user with uniqueID: |UNIQUEID| found</code>
        /// <code>Unauthorized access</code>
        /// </exception>
        [WebServiceMethod(11)]
        [WebMethod()]
        public void DeleteMailboxByUniqueUserID(MailboxAttributes attributes, Guid uniqueID)
        {
            // The attributes here serve only for the security check; the mailbox is chosen by the
            // uniqueID argument alone.
            if (attributes.ValidateSecurity())
            {
                // Throws "No user with uniqueID" when the ID is unknown.
                DeleteMailboxByUniqueID(uniqueID);
            }
            else
            {
                throw new Exception(GetText(TextIDUnauthorizedAccess));
            }
        }

        /// <summary>
        /// Deletes a mailbox identifyed by its PrimarySMTPAdrress
        /// </summary>
        /// <param name="attributes">MailboxAttributes that determins security.</param>
        /// <param name="primarySMTPAddress">String, the UsersPrimarySMTPAddress.</param>
        /// 
        /// <exception cref="System.Exception">
        /// <code>Invalid email: |EMAILADDRESS|</code>
        /// <code>No user with primarySMTPAddress: |PRIMARYSMTPADDRESS| found</code>
        /// <code>Unauthorized access</code>
        /// </exception>
        [WebServiceMethod(12)]
        [WebMethod()]
        public void DeleteMailboxByPrimarySMTPAddress(MailboxAttributes attributes, string primarySMTPAddress)
        {
            // Only the security check uses the attributes object; primarySMTPAddress selects the
            // mailbox.
            if (attributes.ValidateSecurity())
            {
                // Resolves to the private static overload taking one string, because the overload
                // chosen is decided by the argument list.
                DeleteMailboxByPrimarySMTPAddress(primarySMTPAddress);
            }
            else
            {
                throw new Exception(GetText(TextIDUnauthorizedAccess));
            }
        }

        /// <summary>
        /// Gets the policy list for the usergroup identifyed by the supplied UsergroupID.
        /// </summary>
        /// <param name="attributes">MailboxAttributes that determins security.</param>
        /// <param name="usergoupGuid">Guid, the UsergroupID of the usergroup.</param>
        /// 
        /// <returns>
        /// <value>Returns a List of pairs</value>
        /// <para>Containg the Policies name</para>
        /// <para>and the PolicyID.</para>
        /// </returns>
        /// 
        /// <exception cref="System.Exception">
        /// <code>Unauthorized access</code>
        /// </exception>
        [WebMethod()]
        [WebServiceMethod(13)]
        public List<Pair<string, Guid>> GetPolicyListForUsergroup(MailboxAttributes attributes, Guid usergoupGuid)
        {
            // Security is validated before the usergroup lookup, so unknown usergroup IDs are not
            // revealed to unauthorized callers.
            if (attributes.ValidateSecurity())
            {
                // Returns null rather than throwing when the usergroup does not exist.
                return GetPolicyList(usergoupGuid);
            }
            else
            {
                throw new Exception(GetText(TextIDUnauthorizedAccess));
            }
        }

        /// <summary>
        /// Gets all Valid LanguageID's, Containing a List with the Integer values of the LanguageIDs.
        /// </summary>
        /// <param name="attributes">MailboxAttributes that determins security.</param>
        /// 
        /// <returns>
        /// <value>Returns a List of int</value>
        /// <para>Containg A list of all valid LangaugeID's</para>
        /// </returns>
        /// <exception cref="System.Exception">
        /// <code>Unauthorized access</code>
        /// </exception>
        [WebMethod()]
        [WebServiceMethod(14)]
        public List<int> GetAllLanguageIDs(MailboxAttributes attributes)
        {
            // The same list is used by ValidateLanguageID, so any ID returned here passes language
            // validation.
            if (attributes.ValidateSecurity())
            {
                // Returns a fresh copy, so callers cannot change the shared language set through
                // it.
                return GetLanguageIDs();
            }
            else
            {
                throw new Exception(GetText(TextIDUnauthorizedAccess));
            }
        }
        #endregion

        #region Internal methods
        #region Validation methods
        /// <summary>
        /// Checks run in a fixed order and stop at the first failure. The usergroup is resolved
        /// first because the SMTP step needs its TopDomains. Name, username and addresses are
        /// trimmed and written back into attributes as they pass, so later steps and SetUserValues
        /// see cleaned values.
        /// </summary>
        private static void ValidateInputs(MailboxAttributes attributes, ActionTypeEnum actionType)
        {
            // Step 1. Check that the usergroup, referenced to by UsergroupID Exists
            PellaLor.Common.UserDirectory.IUsergroup selected = CacheManager.GetUsergroups(false).GetUsergroup(attributes.UsergroupID);
            // Without this check, the SMTP step would dereference a null usergroup when it reads
            // TopDomains.
            if (selected == null)
            {
                throw new Exception(MailboxRemoteManager.GetText(TextIDUsergroupNotFound));
            }
            // Step 2. Check that the Account Security Level is valid
            ValidateSecurityType(attributes.SecurityType);
            // Step 3. Check that the Name of the User is not Empty
            ValidateName(attributes);
            // Step 4. Check that the LanguageID exits
            ValidateLanguageID(attributes);
            // Step 5. Check that the UserName is valid and isnt an exisiting username
            ValidateUserName(attributes, actionType);
            // Step 6. Check that the Email Addresses is valid and isnt existing email addresses
            ValidateSMTPAddresses(attributes, actionType, selected);
        }

        private static void ValidateSecurityType(SecurityTypeEnum securityType)
        {
            // Only DatabaseAdministrator is refused; every other enum value, including values not
            // defined in the enum, passes.
            if (securityType == SecurityTypeEnum.DatabaseAdministrator)
            {
                throw new Exception(GetText(TextIDCannotCreateSolutinAdministrator));
            }
        }

        private static void ValidateName(MailboxAttributes attributes)
        {
            // Null and empty are rejected. The check runs on the untrimmed value.
            if (string.IsNullOrEmpty(attributes.Name))
            {
                throw new Exception(MailboxRemoteManager.GetText(TextIDParamaterName));
            }
            // The trimmed name is written back so the stored display name carries no surrounding
            // spaces.
            attributes.Name = attributes.Name.Trim();
        }

        private static void ValidateUserName(MailboxAttributes attributes, ActionTypeEnum actionType)
        {
            // usernameExists starts true, so an action type other than create or update is treated
            // as a conflict and throws.
            string username = string.Empty;
            bool usernameExists = true;
            // Both null and empty usernames are rejected with the same "userName can not be empty"
            // message.
            if (string.IsNullOrEmpty(attributes.UserName))
            {
                throw new Exception(GetText(TextIDParamaterUserName));
            }
            // Trimmed before the lookup, so " bob " and "bob" are checked as the same name.
            username = attributes.UserName.Trim();
            if (actionType == ActionTypeEnum.CreateMailbox)
            {
                // Creation passes Guid.Empty as the user ID; a true result is treated as the name
                // being taken.
                usernameExists = WebServiceValidationManager.CheckOutUsername(username, Guid.Empty);
            }
            else if (actionType == ActionTypeEnum.UpdateMailbox)
            {
                // Update passes the mailbox's own UniqueUserID to the same check.
                usernameExists = WebServiceValidationManager.CheckOutUsername(username, attributes.UniqueUserID);
            }

            if (usernameExists)
            {
                // The message carries the trimmed username that was checked.
                throw new Exception(MailboxRemoteManager.GetTextWithParameters(TextIDUsernameExists, username));
            }
            // Written back only after the uniqueness check has passed.
            attributes.UserName = username;
        }

        private static void ValidateSMTPAddresses(MailboxAttributes attributes, ActionTypeEnum actionType, PellaLor.Common.UserDirectory.IUsergroup usergroup)
        {
            // The primary address is validated with primary set to true, so a clash reports
            // "PrimarySMTPAddress already used".
            string email = attributes.PrimarySMTPAddress;
            if (actionType == ActionTypeEnum.CreateMailbox)
            {
                DoEmailDataValidation(ref email, Guid.Empty, usergroup, true);
            }
            else if (actionType == ActionTypeEnum.UpdateMailbox)
            {
                DoEmailDataValidation(ref email, attributes.UniqueUserID, usergroup, true);
            }
            // Stores the trimmed primary address back, whatever the action type.
            attributes.PrimarySMTPAddress = email;
            // A null or empty secondary array skips this block, so mailboxes with only a primary
            // address are valid.
            if (attributes.SecondarySMTPAddresses != null && attributes.SecondarySMTPAddresses.Length > 0)
            {
                string[] names = attributes.SecondarySMTPAddresses;
                // Each secondary goes through the same checks as the primary, with primary set to
                // false so clashes name the secondary address.
                for (int i = 0; i != names.Length; i++)
                {
                    email = names[i];
                    if (actionType == ActionTypeEnum.CreateMailbox)
                    {
                        DoEmailDataValidation(ref email, Guid.Empty, usergroup, false);
                    }
                    else if (actionType == ActionTypeEnum.UpdateMailbox)
                    {
                        DoEmailDataValidation(ref email, attributes.UniqueUserID, usergroup, false);
                    }
                    // Replaces the element with its trimmed form inside the same array that
                    // attributes already refers to.
                    names[i] = email;
                }
                // Assigns back the same array instance that was read above.
                attributes.SecondarySMTPAddresses = names;
            }
        }

        private static void DoEmailDataValidation(ref string email, Guid userID, PellaLor.Common.UserDirectory.IUsergroup usergroup, bool primary)
        {
            if (string.IsNullOrEmpty(email))
            {
                // The empty-value message is the primary-address one, whichever address is being
                // checked.
                throw new Exception(MailboxRemoteManager.GetText(TextIDParamaterPrimaryEmail));
            }
            // Trimmed before validation, so the trimmed form is what gets checked and returned.
            email = email.Trim();
            ValidateEmail(email);
            // The domain part produced by MailStrategy.SplitEmailAddress must be among the
            // usergroup's TopDomains, or the call throws.
            if (!usergroup.TopDomains.Contains(MailStrategy.SplitEmailAddress(email).Domain))
            {
                throw new Exception(GetTextWithParameters(TextIDEmailNotInTopDomains, email));
            }
            // The user ID passed here is Guid.Empty for creation and the mailbox's own ID for
            // update.
            if (WebServiceValidationManager.CheckOutEmail(email, userID))
            {
                if (primary)
                {
                    throw new Exception(MailboxRemoteManager.GetTextWithParameters(TextIDPrimaryEmailExists, email));
                }
                else
                {
                    throw new Exception(MailboxRemoteManager.GetTextWithParameters(TextIDSecondaryEmailExists, email));
                }
            }
        }

        private static void ValidateLanguageID(MailboxAttributes attributes)
        {
            // Builds a new list from TextResource.AvailableLanguages on every call and tests
            // membership.
            if (!GetLanguageIDs().Contains(attributes.LanguageID))
            {
                throw new Exception(MailboxRemoteManager.GetText(TextIDLanguageIDDoesntExist));
            }
        }

        private static void ValidateEmail(string email)
        {
            // Syntax check is delegated to MailStrategy.ValidateEmail; the message repeats the
            // address that failed.
            if (!MailStrategy.ValidateEmail(email))
            {
                throw new Exception(GetTextWithParameters(TextIDInvalidEmail, email));
            }
        }
        #endregion

        #region Create method(s)
        /// <summary>
        /// Method to create a mailbox with the supplied attributes.
        /// </summary>
        /// <param name="attributes">The attributes to create the new mailbox.</param>
        /// <returns>Returns the UniqueID for the new user.</returns>
        private static Guid[] CreateMailboxInternal(MailboxAttributes[] attributes)
        {
            // Collects IDs in the same order as the input, matching the order callers expect.
            List<Guid> attributeIDs = new List<Guid>(attributes.Length);

            // Users are only collected here and saved together after the loop, so nothing is
            // written if any entry throws.
            PluginUserList users = new PluginUserList(attributes.Length);
            // The store does not yet contain earlier entries of this batch, so in-batch duplicates
            // are tracked here. Matching ignores case, so "Bob" and "bob" clash.
            Dictionary<string, bool> batchUserNames = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            // One set covers primary and secondary addresses, so an address cannot be reused in
            // any role across the batch.
            Dictionary<string, bool> batchEmails = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            // Each entry is first validated against the stored data and then against earlier
            // entries of this batch.
            foreach (MailboxAttributes attribute in attributes)
            {
                // Validate that the input created is valid.
                ValidateInputs(attribute, ActionTypeEnum.CreateMailbox);
                // Validate that no earlier mailbox in this batch uses the username and/or the SMTP Addresses.
                if (batchUserNames.ContainsKey(attribute.UserName))
                {
                    // Reports a clash with an earlier entry in the same batch using the same text
                    // as a clash with a stored user.
                    throw new Exception(MailboxRemoteManager.GetTextWithParameters(TextIDUsernameExists, attribute.UserName));
                }
                if (batchEmails.ContainsKey(attribute.PrimarySMTPAddress))
                {
                    throw new Exception(MailboxRemoteManager.GetTextWithParameters(TextIDPrimaryEmailExists, attribute.PrimarySMTPAddress));
                }
                // All secondaries are checked before any is added, so only earlier entries can
                // cause a clash here.
                if (attribute.SecondarySMTPAddresses != null)
                {
                    foreach (string secondary in attribute.SecondarySMTPAddresses)
                    {
                        if (batchEmails.ContainsKey(secondary))
                        {
                            throw new Exception(MailboxRemoteManager.GetTextWithParameters(TextIDSecondaryEmailExists, secondary));
                        }
                    }
                    foreach (string secondary in attribute.SecondarySMTPAddresses)
                    {
                        batchEmails[secondary] = true;
                    }
                }
                // Recorded only after all checks for this entry have passed.
                batchUserNames[attribute.UserName] = true;
                batchEmails[attribute.PrimarySMTPAddress] = true;
                // Validate that no other mailbox already uses the username and/or the SMTP Addresses.
                string[] emails;
                WebServiceValidationManager.CheckOutUsername(attribute.UserName, attribute.UniqueUserID);
                // Creation passes Guid.Empty. A non-empty result means the validation manager
                // flagged some of the addresses.
                emails = CheckOutSMTPAddresses(attribute, Guid.Empty);
                if (emails != null && emails.Length > 0)
                {
                    throw new Exception(GetTextWithParameters(TextIDEmailNotInTopDomains, BuildStringFromEmails(emails)));
                }
                // Get the values for the database.
                ISMTPUser user = SetUserValues(null, attribute);
                if (user != null)
                {
                    users.Add(user);
                    // The ID is generated in SetUserValues, not taken from attribute.UniqueUserID.
                    attributeIDs.Add(user.UniqueID);
                }
            }
            // Set the users in the database
            CacheManager.SetUserList(users, true);

            // Returns the IDs of the users just saved, in input order.
            return attributeIDs.ToArray();

        }
        #endregion

        #region Update methods
        /// <summary>
        /// Method to update a mailbox.
        /// </summary>
        /// <param name="attributes">The attributes to update.</param>
        private static void UpdateMailBoxInternal(MailboxAttributes attributes)
        {
            // Validate that the input created is valid.
            ValidateInputs(attributes, ActionTypeEnum.UpdateMailbox);
            // Get the users UniqueID
            ISMTPUser user = CacheManager.GetUserList(true).GetUser(attributes.UniqueUserID) as ISMTPUser;
            // A user that is missing or not an ISMTPUser produces "Unknown user".
            if (user != null)
            {
                string[] emails;
                // Passes the user's own ID when checking addresses, as ValidateInputs does for the
                // update.
                emails = CheckOutSMTPAddresses(attributes, user.UniqueID);
                if (emails != null && emails.Length > 0)
                {
                    throw new Exception(GetTextWithParameters(TextIDEmailNotInTopDomains, BuildStringFromEmails(emails)));
                }

                // Only name, username, password, addresses and language are overwritten;
                // usergroup, policy, state and security type stay as stored.
                user = SetUserValues(user, attributes);

                // Saved through the same SetUserList call as creation, wrapped in a one-element
                // list.
                PluginUserList users = new PluginUserList(1);
                users.Add(user);
                CacheManager.SetUserList(users, true);
            }
            else
            {
                throw new Exception(MailboxRemoteManager.GetText(TextIDUnknownUser));
            }
        }
        #endregion

        #region Deletion methods
        private static void DeleteMailboxByUniqueID(Guid uniqueID)
        {
            // Looks the user up in the list returned by GetUserList(true), the same source the
            // update path uses.
            IPluginUser user = CacheManager.GetUserList(true).GetUser(uniqueID);
            if (user != null)
            {
                DeleteMailboxInternal(user);
            }
            else
            {
                // The message includes the Guid that was looked up.
                throw new Exception(GetTextWithParameters(TextIDNoUserWithUniqueIDFound, uniqueID.ToString()));
            }
        }

        private static void DeleteMailboxByPrimarySMTPAddress(string primarySMTPAddress)
        {
            // The address is trimmed and syntax-checked before the lookup, so a malformed address
            // throws "Invalid email" rather than "not found".
            string email = primarySMTPAddress.Trim();
            ValidateEmail(email);
            // GetUserByEmailAddress is given the trimmed address.
            IPluginUser user = CacheManager.GetUserList(true).GetUserByEmailAddress(email);
            if (user != null)
            {
                DeleteMailboxInternal(user);
            }
            else
            {
                throw new Exception(GetTextWithParameters(TextIDNoUserWithPrimaryEmailFound, email));
            }
        }

        /// <summary>
        /// Method to delete a mailbox.
        /// </summary>
        /// <param name="user">The user that should be deleted.</param>
        private static void DeleteMailboxInternal(IPluginUser user)
        {
            // Only DatabaseDirectoryUser instances can be deleted; any other IPluginUser leads to
            // "Deleting mailbox failed".
            DatabaseDirectoryUser dbuser = user as DatabaseDirectoryUser;
            if (dbuser != null)
            {
                // Deletion is a state change: the record stays in the directory with its type set
                // to Hidden.
                dbuser.UserType = PellaLor.Common.UserDirectory.UserTypeEnum.Hidden;
                // Set the user as deleted.
                PluginUserList deleteUsers = new PluginUserList(1);
                deleteUsers.Add(dbuser);
                // Saved through the same SetUserList call used for creation and update.
                CacheManager.SetUserList(deleteUsers, true);

            }
            else
            {
                throw new Exception(MailboxRemoteManager.GetText(TextIDDeletingMailboxFailed));
            }
        }
        #endregion
        #endregion

        #region Helper methods
        private static ISMTPUser SetUserValues(ISMTPUser user, MailboxAttributes attributes)
        {
            // Reads a version column from the first row of the installation details. Rows[0]
            // assumes at least one installation row exists.
            object version = ((InstallationDetails)CacheManager.GetInstallationDetails(true)).Installation.Rows[0]["VIRUSfighterVersion"];
            // The SendSMTP flag is enabled only when that column is neither DBNull nor an empty
            // string.
            bool sendSMTP = !Convert.IsDBNull(version) && Convert.ToString(version).Length > 0;
            // State begins as User and gains SendSMTP through a bitwise OR, so both flags can be
            // set together.
            PellaLor.Common.UserDirectory.UserStateEnum state = PellaLor.Common.UserDirectory.UserStateEnum.User;
            if (sendSMTP)
            {
                state |= PellaLor.Common.UserDirectory.UserStateEnum.SendSMTP;
            }
            // Encrypted on both paths, so a stored user never receives the plain password from
            // this code.
            String passwd = SMTPDatabaseUserDirectory.EncryptPassword(attributes.Password);
            if (user != null)
            {
                // The update path writes through DatabaseDirectoryUser properties, not through the
                // ISMTPUser interface.
                DatabaseDirectoryUser dbuser = user as DatabaseDirectoryUser;
                dbuser.Name = attributes.Name;
                dbuser.Username = attributes.UserName;
                dbuser.Password = passwd;
                dbuser.PrimarySMTPAddress = attributes.PrimarySMTPAddress;
                dbuser.SecondarySMTPAddresses = attributes.SecondarySMTPAddresses;
                dbuser.LanguageID = attributes.LanguageID;
            }
            else
            {

                // A usergroup without a default policy gives Guid.Empty here, and the new user is
                // created with that policy ID.
                Guid policyID = GetDefaultPolicyID(attributes.UsergroupID);

                // New users get a fresh Guid, user type Trusted, and the state computed above.
                // State is applied only on this creation path.
                user = new DatabaseDirectoryUser(
                    Guid.NewGuid(),
                    attributes.UserName,
                    attributes.Name,
                    passwd,
                    attributes.PrimarySMTPAddress,
                    attributes.SecondarySMTPAddresses,
                    attributes.UsergroupID,
                    state,
                    PellaLor.Common.UserDirectory.UserTypeEnum.Trusted,
                    policyID,
                    Guid.Empty,
                    attributes.LanguageID,
                    attributes.SecurityType
                );
            }
            return user;
        }


        private static string[] CheckOutSMTPAddresses(MailboxAttributes attributes, Guid userID)
        {
            // The primary address always comes first, followed by the secondaries in their given
            // order.
            string[] emailsToCheck = null;
            if (attributes.SecondarySMTPAddresses != null)
            {
                emailsToCheck = new string[attributes.SecondarySMTPAddresses.Length + 1];
                emailsToCheck[0] = attributes.PrimarySMTPAddress;
                attributes.SecondarySMTPAddresses.CopyTo(emailsToCheck, 1);
            }
            else
            {
                // A null secondary array gives a one-element array holding only the primary
                // address.
                emailsToCheck = new string[] { attributes.PrimarySMTPAddress };
            }
            // Returns whatever the validation manager reports; callers treat a null or empty
            // result as success.
            return WebServiceValidationManager.CheckOutSMTPAddresses(userID, emailsToCheck);
        }

        private static string BuildStringFromEmails(string[] emails)
        {
            // The 128 is only the starting capacity; the builder grows as needed.
            StringBuilder emailstrring = new StringBuilder(128);
            foreach (string email in emails)
            {
                // A separator is added only before the second and later entries, so ["a", "b"]
                // becomes "a, b" with no trailing comma.
                if (emailstrring.Length > 0)
                {
                    emailstrring.Append(", ");
                }
                emailstrring.Append(email);
            }
            // An empty input array gives an empty string.
            return emailstrring.ToString();
        }

        private static List<Pair<string, Guid>> GetPolicyList(Guid usergroupGuid)
        {
            // Stays null when the usergroup is not found, and the public method passes that null
            // back to the caller.
            List<Pair<string, Guid>> policies = null;
            PellaLor.Common.UserDirectory.IUsergroup usergroup =
                CacheManager.GetUsergroups(false).GetUsergroup(usergroupGuid);
            if (usergroup != null)
            {
                // GetUsergroupPolicies is asked with the same Guid that was verified above.
                List<PolicySettings> polices = CacheManager.GetPolicyList(true).GetUsergroupPolicies(usergroupGuid);

                policies = new List<Pair<string, Guid>>(polices.Count);
                foreach (PolicySettings policy in polices)
                {
                    // Each pair holds the policy's display name and its PolicyGuid, in the order
                    // the policy list returns them.
                    policies.Add(new Pair<string, Guid>(policy.Name, policy.PolicyGuid));
                }
            }
            return policies;
        }

        private static Guid GetDefaultPolicyID(Guid usergroupID)
        {
            // Unlike the policy listing, this does not check that the usergroup exists; it only
            // asks for its default policy.
            PolicySettings policy = CacheManager.GetPolicyList(false).GetDefaultPolicy(usergroupID);
            if (policy == null)
            {
                // A missing default policy is not an error; creation goes ahead with Guid.Empty as
                // the policy ID.
                return Guid.Empty;
            }
            return policy.PolicyGuid;
        }

        private static List<int> GetLanguageIDs()
        {
            // Copies TextResource.AvailableLanguages into a new list, so callers and validation
            // never change the source collection.
            return new List<int>(TextResource.AvailableLanguages);
        }
        #endregion

    }
}
