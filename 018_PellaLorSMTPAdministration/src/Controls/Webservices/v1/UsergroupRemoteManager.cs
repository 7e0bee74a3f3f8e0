/*
 * Exposes an ASMX web service for remote management of mail usergroups: it can create, update,
 * remove and list them, log one in, list plugins, and ask whether names, emails and domains are
 * available. Every public web method first calls ValidateSecurity on the attributes object the
 * caller sends, and throws a localized "unauthorized" error when that returns false. For create
 * and update, the attributes go through ValidateInputs, which trims fields in place and fills
 * blank or zero values from the global usergroup. SetUsergroupParameters then copies them onto a
 * Usergroup, SMTPAdministrationFactory.Current persists it, and the CacheManager caches are
 * cleared so later reads reload. Error texts come from GetText, keyed by the TextID constants,
 * with the TEXT array as fallback wording.
 */
#region using
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using PellaLor.SMTP.Datatypes;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Controls.WebServices;
using PellaLor.Common.Net.Mail;
using PellaLor.SMTP.Resources.Text;
using PellaLor.SMTP.Net;
using PellaLor.Common.Web.Controls.Administration.Client;
#endregion


namespace PellaLor.SMTP.Administration.Controls.Webservices.v1
{
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [WebService(Namespace = "PellaLor.SMTP.Administration")]
    public sealed class UsergroupRemoteManager : WebService, IWebService, ISMTPTextSection
    {
        /// <summary>
        /// Request object sent with every call. It carries the security data checked by
        /// ValidateSecurity, plus every usergroup setting used on create and update. The Validate*
        /// helpers change its properties in place, so later steps see trimmed or defaulted values.
        /// </summary>
        public sealed class UsergroupAttributes : SMTPWebServiceSecurityAttributes
        {
            // the security settings of this web service, as the other services' attributes name theirs
            public UsergroupAttributes()
                : base(WEB_SERVICE_NAME)
            {
            }

            public string UsergroupName
            {
                get
                {
                    return _usergroupName;
                }
                set
                {
                    _usergroupName = value;
                }
            }

            /// <summary>
            /// A null or empty value is replaced by the global usergroup's address during
            /// validation, and is never copied onto an existing group.
            /// </summary>
            public string AdministrationModuleAddress
            {
                get
                {
                    return _administrationModuleAddress;
                }
                set
                {
                    _administrationModuleAddress = value;
                }
            }

            /// <summary>
            /// Valid range is 0 to 65535. Zero means "use the global usergroup's port", and only
            /// positive values are written to the group.
            /// </summary>
            public int AdministrationModulePort
            {
                get
                {
                    return _administrationModulePort;
                }
                set
                {
                    _administrationModulePort = value;
                }
            }

            /// <summary>
            /// Negative values are rejected. Zero is replaced by the global usergroup's ratio.
            /// </summary>
            public float StatisticalMoneyRatio
            {
                get
                {
                    return _statisticalMoneyRatio;
                }
                set
                {
                    _statisticalMoneyRatio = value;
                }
            }

            public string StatisticalCurrencySymbol
            {
                get
                {
                    return _statisticalCurrencySymbol;
                }
                set
                {
                    _statisticalCurrencySymbol = value;
                }
            }

            /// <summary>
            /// When empty, validation derives a "noreply" address from the first domain or from the
            /// contact email's domain.
            /// </summary>
            public string SystemFromAddress
            {
                get
                {
                    return _systemFromAddress;
                }
                set
                {
                    _systemFromAddress = value;
                }
            }

            /// <summary>
            /// A value not found in TextResource.AvailableLanguages is silently replaced by the
            /// global usergroup's language ID rather than rejected.
            /// </summary>
            public int DefaultLCID
            {
                get
                {
                    return _defaultLCID;
                }
                set
                {
                    _defaultLCID = value;
                }
            }

            /// <summary>
            /// Required. An empty or null value makes validation throw; otherwise it is stored
            /// trimmed.
            /// </summary>
            public string CompanyName
            {
                get
                {
                    return _companyName;
                }
                set
                {
                    _companyName = value;
                }
            }

            public string CompanyContactFullName
            {
                get
                {
                    return _companyContactFullName;
                }
                set
                {
                    _companyContactFullName = value;
                }
            }

            public string CompanyContactEmail
            {
                get
                {
                    return _companyContactEmail;
                }
                set
                {
                    _companyContactEmail = value;
                }
            }

            /// <summary>
            /// Together with AntivirusFilterEnabled, it sets the flags of the group's
            /// DefaultUserState, which is rebuilt from scratch on every create or update.
            /// </summary>
            public bool SpamFilterEnabled
            {
                get
                {
                    return _spamFilterEnabled;
                }
                set
                {
                    _spamFilterEnabled = value;
                }
            }

            public bool AntivirusFilterEnabled
            {
                get
                {
                    return _antivirusFilterEnabled;
                }
                set
                {
                    _antivirusFilterEnabled = value;
                }
            }

            /// <summary>
            /// Used only when EnableNewPluginsAutomatically is false. In that case every GUID must
            /// appear in the server's plugin list or validation throws.
            /// </summary>
            public Guid[] AllowedPlugins
            {
                get
                {
                    return _allowedPlugins;
                }
                set
                {
                    _allowedPlugins = value;
                }
            }

            /// <summary>
            /// When true, AllowedPlugins is ignored, and the group is given every plugin currently
            /// returned by the server's plugin list.
            /// </summary>
            public bool EnableNewPluginsAutomatically
            {
                get
                {
                    return _enableNewPluginsAutomatically;
                }
                set
                {
                    _enableNewPluginsAutomatically = value;
                }
            }

            public string Address
            {
                get
                {
                    return _address;
                }
                set
                {
                    _address = value;
                }
            }

            public string City
            {
                get
                {
                    return _city;
                }
                set
                {
                    _city = value;
                }
            }

            public string Country
            {
                get
                {
                    return _country;
                }
                set
                {
                    _country = value;
                }
            }

            /// <summary>
            /// Checked with IPConfig.IsIPAddress only when non-empty. It is not copied onto the
            /// usergroup.
            /// </summary>
            public string IpAddress
            {
                get
                {
                    return _ipAddress;
                }
                set
                {
                    _ipAddress = value;
                }
            }

            /// <summary>
            /// Output value: after a successful create, it is set to the UserID found in the
            /// license data for the new group. The ref parameter carries it back to the caller.
            /// </summary>
            public ulong UserID
            {
                get
                {
                    return _userID;
                }
                set
                {
                    _userID = value;
                }
            }

            /// <summary>
            /// Each entry pairs a domain name with an SMTP IP address. The names become the group's
            /// TopDomains, and both lists feed the routing entry on create.
            /// </summary>
            public List<DomainData> DomainMxRecordData
            {
                get
                {
                    return _domainMxRecordData;
                }
                set
                {
                    _domainMxRecordData = value;
                }
            }

            public string State
            {
                get
                {
                    return _state;
                }
                set
                {
                    _state = value;
                }
            }

            public string ZipCode
            {
                get
                {
                    return _zipCode;
                }
                set
                {
                    _zipCode = value;
                }
            }

            public uint ApproxEmailCount
            {
                get
                {
                    return _approxEmailCount;
                }
                set
                {
                    _approxEmailCount = value;
                }
            }


            #region private members

            /// <summary>
            /// Backing fields for the properties above; none has a default other than the CLR zero
            /// or null.
            /// </summary>
            private String _usergroupName;
            private String _administrationModuleAddress;
            private int _administrationModulePort;
            private float _statisticalMoneyRatio;
            private String _statisticalCurrencySymbol;
            private String _systemFromAddress;
            private int _defaultLCID;
            private String _companyName;
            private String _companyContactFullName;
            private String _companyContactEmail;
            private bool _spamFilterEnabled;
            private bool _antivirusFilterEnabled;
            private Guid[] _allowedPlugins;
            private bool _enableNewPluginsAutomatically;
            private String _address;
            private String _city;
            private String _country;
            private string _ipAddress;
            private ulong _userID;
            private List<DomainData> _domainMxRecordData;
            private String _state;
            private String _zipCode;
            private UInt32 _approxEmailCount;
            #endregion
        }

        #region public methods

        /// <summary>
        /// Validates, creates and persists a new usergroup and returns its ID. The ref parameter
        /// returns the trimmed and defaulted attributes along with the new UserID.
        /// </summary>
        [WebMethod,
        WebServiceMethod((int)CreateUsergroupMethod.CreateUsergroup)]
        public Guid CreateUsergroup(ref UsergroupAttributes attributes)
        {
            // Authorization comes first, so unauthorized callers never reach validation or the
            // store.
            if( attributes.ValidateSecurity() == false )
            {
                throw new Exception( GetText(TextIDUnauthorizedAccess) );
            }
            return CreateUsergroupInternal(ref attributes);
        }

        /// <summary>
        /// Returns display name and GUID pairs of all plugins known to the administration factory.
        /// </summary>
        [WebMethod,
        WebServiceMethod((int)GetPluginListMethod.GetPluginList)]
        public List<Pair<String, Guid>> GetPluginNameGuidList(UsergroupAttributes attributes)
        {
            if (attributes.ValidateSecurity() == false)
            {
                throw new Exception(GetText(TextIDUnauthorizedAccess));
            }
            return GetPluginList();
        }

        /// <summary>
        /// Returns name and ID pairs for every usergroup. The result is null, not an empty list,
        /// when there are no groups.
        /// </summary>
        [WebMethod,
        WebServiceMethod((int)GetUsergroupListMethod.GetUsergorupList)]
        public List<Pair<String, Guid>> GetAllUsergroupNameGuidList(UsergroupAttributes attributes)
        {
            if (attributes.ValidateSecurity() == false)
            {
                throw new Exception(GetText(TextIDUnauthorizedAccess));
            }
            return GetUserGroupList();
        }

        /// <summary>
        /// Deletes a group. Unless removeIfNotEmpty is true, it refuses when the group still has
        /// users.
        /// </summary>
        [WebMethod,
        WebServiceMethod((int)RemoveUsergroupMethod.RemoveUsergorup)]
        public void RemoveUsergroup(UsergroupAttributes attributes, Guid usergroupID, bool removeIfNotEmpty)
        {
            if (attributes.ValidateSecurity() == false)
            {
                throw new Exception(GetText(TextIDUnauthorizedAccess));
            }
            RemoveUsergroupInternal(usergroupID, removeIfNotEmpty);
        }

        /// <summary>
        /// Applies the attributes to the existing group with the given ID, after the same input
        /// validation used on create.
        /// </summary>
        [WebMethod,
        WebServiceMethod((int)UpdateUsergroupMethod.UpdateUsergroup)]
        public void UpdateUsergroup(UsergroupAttributes attributes, Guid usergroupID)
        {
            if (attributes.ValidateSecurity() == false)
            {
                throw new Exception(GetText(TextIDUnauthorizedAccess));
            }
            UpdateUsergroupInternal(attributes, usergroupID);
        }

        /// <summary>
        /// Returns whatever WebServiceValidationManager.CheckOutEmail reports for the address,
        /// passing Guid.Empty as its second argument.
        /// </summary>
        [WebMethod,
        WebServiceMethod((int)UsergroupMethods.CheckOutEmail)]
        public bool CheckOutEmail(UsergroupAttributes attributes, string email)
        {
            if (attributes.ValidateSecurity() == false)
            {
                throw new Exception(GetText(TextIDUnauthorizedAccess));
            }
            return WebServiceValidationManager.CheckOutEmail(email, Guid.Empty);
        }

        /// <summary>
        /// Passes the domain list to WebServiceValidationManager, which fills the two ref arrays
        /// with the used and unused subsets.
        /// </summary>
        [WebMethod,
        WebServiceMethod((int)UsergroupMethods.CheckOutDomains)]
        public void CheckOutDomains(UsergroupAttributes attributes, String[] domains, ref String[] usedDomains, ref String[] unusedDomains)
        {
            if (attributes.ValidateSecurity() == false)
            {
                throw new Exception(GetText(TextIDUnauthorizedAccess));
            }

            WebServiceValidationManager.CheckOutDomains(domains, ref usedDomains, ref unusedDomains);
        }

        /// <summary>
        /// Despite its name, it checks a usergroup name: the value goes to CheckOutUsergroupName,
        /// the same check ValidateUsergroupName uses. There, a true result means the name is
        /// rejected as existing.
        /// </summary>
        [WebMethod,
        WebServiceMethod((int)UsergroupMethods.CheckOutUsergroupName)]
        public bool CheckOutCompanyName(UsergroupAttributes attributes, String name)
        {
            if (attributes.ValidateSecurity() == false)
            {
                throw new Exception(GetText(TextIDUnauthorizedAccess));
            }

            return WebServiceValidationManager.CheckOutUsergroupName( name );
        }

        /// <summary>
        /// Returns the result of WebServiceValidationManager.CheckOutUsername for the name, with
        /// Guid.Empty as the second argument.
        /// </summary>
        [WebMethod,
        WebServiceMethod((int)UsergroupMethods.CheckOutUsername)]
        public bool CheckOutUserName(UsergroupAttributes attributes, string name)
        {
            if (attributes.ValidateSecurity() == false)
            {
                throw new Exception(GetText(TextIDUnauthorizedAccess));
            }
            return WebServiceValidationManager.CheckOutUsername(name, Guid.Empty);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Web method overload that takes the base security attributes type. After authorization it
        /// delegates to the static overload with the same IDs.
        /// </summary>
        [WebMethod,
        WebServiceMethod((int)UsergroupMethods.LoginUsergroup)]
        public void LoginUsergroup(
            SMTPWebServiceSecurityAttributes attributes,
            Guid usergroupID,
            Guid mailboxID
            )
        {
            if (attributes.ValidateSecurity() == false)
            {
                throw new Exception(GetText(TextIDUnauthorizedAccess));
            }
            LoginUsergroup(usergroupID, mailboxID);
        }

        /// <summary>
        /// Rejects empty usergroup or mailbox IDs with a localized error before asking the factory
        /// to log the mailbox into the group.
        /// </summary>
        private static void LoginUsergroup(
            Guid usergroupID,
            Guid mailboxID
            )
        {
            // The usergroup is checked before the mailbox, so when both are empty the caller sees
            // the unknown-usergroup message.
            if (usergroupID == Guid.Empty)
            {
                throw new Exception(GetText(TextIDUnknownUsergroup));
            }

            if (mailboxID == Guid.Empty)
            {
                throw new Exception(GetText(TextIDUnknownMailbox));
            }

            SMTPAdministrationFactory.Current.LoginUsergroup(usergroupID, mailboxID);
        }


        /// <summary>
        /// Runs four timed phases (validation, building the Usergroup, routing data, persistence),
        /// then clears caches and looks up the new group's UserID. Any validation exception aborts
        /// before anything is written.
        /// </summary>
        private static Guid CreateUsergroupInternal(ref UsergroupAttributes attributes)
        {
            // A fresh GUID prefixes each log line of this call, so the start and end entries of
            // one creation can be paired in the activity log.
            Guid processId = Guid.NewGuid();

            SMTPAdministrationFactory.Current.LogActivity(LoggingTypes.prioHigh, processId.ToString() + " Validation data starts :: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"));
            // Input validation runs before the name check. Both mutate attributes, so the
            // Usergroup is built from trimmed and defaulted values.
            ValidateInputs(attributes);
            // A new group's name must not be taken by any existing group.
            ValidateUsergroupName(attributes);
            SMTPAdministrationFactory.Current.LogActivity(LoggingTypes.prioHigh, processId.ToString() + " Validation data ends :: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"));

            SMTPAdministrationFactory.Current.LogActivity(LoggingTypes.prioHigh, processId.ToString() + " Setting usergroup data starts :: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"));
            // Passing null makes SetUsergroupParameters allocate a new Usergroup instead of
            // updating one.
            Usergroup usergroup = SetUsergroupParameters(null, attributes);
            SMTPAdministrationFactory.Current.LogActivity(LoggingTypes.prioHigh, processId.ToString() + " Setting usergroup data ends :: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"));

            // Starts empty. When DomainMxRecordData has no entries, the routing entry is passed to
            // CreateUsergroup without domains or IPs set.
            RoutingEntryData routingEntryData = new RoutingEntryData();
            FillRoutingEntryData(routingEntryData, attributes.DomainMxRecordData);

            SMTPAdministrationFactory.Current.LogActivity(LoggingTypes.prioHigh, processId.ToString() + " Creating usergroup starts :: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"));
            // The returned GUID is the ID assigned by the store and is what the caller receives.
            Guid newUsergroupId = SMTPAdministrationFactory.Current.CreateUsergroup(usergroup, routingEntryData);
            SMTPAdministrationFactory.Current.LogActivity(LoggingTypes.prioHigh, processId.ToString() + " Creating usergroup ends :: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"));

            // The three caches are cleared after the create, before license data is read again to
            // find the new group's UserID.
            CacheManager.ClearUsergroups();
            CacheManager.ClearLicenseData();
            CacheManager.ClearRoutingList();

            // Relies on the license data containing an entry for the new group ID; the UserID from
            // that entry is written back into the ref attributes.
            attributes.UserID = CacheManager.GetLicenseData(true).GetLicenseDataByUsergroupID(newUsergroupId).UserID;

            return newUsergroupId;
        }

        /// <summary>
        /// Splits the domain and IP pairs into two parallel arrays on the routing entry, where
        /// index i of Domains corresponds to index i of SMTPIPAddresses.
        /// </summary>
        private static void FillRoutingEntryData( RoutingEntryData data, List<DomainData> domainMxRecordData)
        {
            List<String> domains = null;
            List<String> ips = null;

            // With zero entries the routing data's arrays are left as they were, rather than set
            // to empty arrays.
            if( domainMxRecordData.Count > 0 )
            {
                domains = new List<string>(domainMxRecordData.Count);
                ips = new List<string>(domainMxRecordData.Count);

                foreach(DomainData domain in domainMxRecordData)
                {
                    domains.Add( domain.DomainName );
                    ips.Add( domain.IP );
                }

                data.Domains = domains.ToArray();
                data.SMTPIPAddresses = ips.ToArray();
            }
        }

        /// <summary>
        /// The membership check reads the cached user list. Deletion and the usergroup cache clear
        /// happen only when that check passes or is skipped.
        /// </summary>
        private static void RemoveUsergroupInternal(Guid usergroupID, bool removeIfNotEmpty )
        {
            // When removeIfNotEmpty is true, no user lookup is done and the delete goes ahead
            // directly.
            if( !removeIfNotEmpty )
            {
                List<IPluginUser> users = CacheManager.GetUserList(true).GetUsergroupUsers(usergroupID);
                if (users.Count > 0)
                {
                    throw new Exception(GetText(TextIDUsegroupNotEmpty));
                }
            }
            // Only the usergroup cache is cleared here, unlike create, which also clears license
            // and routing caches.
            SMTPAdministrationFactory.Current.DeleteUsergroup(usergroupID);
            CacheManager.ClearUsergroups();
        }

        /// <summary>
        /// Confirms the ID exists in the factory's current group list, validates inputs, checks the
        /// name, then updates the cached Usergroup object and persists it.
        /// </summary>
        private static void UpdateUsergroupInternal(UsergroupAttributes attributes, Guid usergroupID  )
        {
            // The factory's list is queried directly rather than the cache, so a group created
            // moments ago is found.
            List<Guid> usergroupIds = GetUsergroupGuidList();
            if( usergroupIds.Count == 0 || usergroupIds.Contains( usergroupID ) == false )
            {
                throw new Exception( GetText( TextIDUnknownUsergroup ) );
            }

            // Same normalization as create: trims fields and fills blanks from the global
            // usergroup before anything is copied.
            ValidateInputs(attributes);
            WebServiceValidationManager.CheckOutUsergroupName(attributes.UsergroupName);
            // The name is only checked as taken when it differs from the group's current name.
            Usergroup currentUsergroup = CacheManager.GetUsergroups(true).GetUsergroup( usergroupID ) as Usergroup;
            // For example, renaming "Sales" to " Sales " keeps the name without the duplicate
            // check, because the trimmed value equals the current name. Renaming to "Support" runs
            // ValidateUsergroupName, which throws if that name is taken.
            if (currentUsergroup == null || String.IsNullOrEmpty(attributes.UsergroupName) || attributes.UsergroupName.Trim() != currentUsergroup.Name)
            {
                ValidateUsergroupName(attributes);
            }
            else
            {
                // The unchanged name is still trimmed, so surrounding spaces never reach the
                // stored group.
                attributes.UsergroupName = attributes.UsergroupName.Trim();
            }

            // The group is fetched again from the cache and changed in place. A null here means
            // the cache has no Usergroup instance for that ID.
            Usergroup usergroup = CacheManager.GetUsergroups(true).GetUsergroup( usergroupID ) as Usergroup;
            if (usergroup != null)
            {
                // The returned reference is the same object, so the result is not needed.
                SetUsergroupParameters(usergroup, attributes);
                SMTPAdministrationFactory.Current.UpdateUsergroup(usergroup);
                CacheManager.ClearUsergroups();
            }
            else
            {
                throw new Exception(GetText(TextIDUnknownUsergroup));
            }
        }

        /// <summary>
        /// Copies validated attributes onto a Usergroup, or onto a new one when usergroup is null.
        /// Most fields are overwritten unconditionally, so an update with an empty optional field
        /// clears it on the group.
        /// </summary>
        private static Usergroup SetUsergroupParameters( Usergroup usergroup, UsergroupAttributes attributes)
        {
            if( usergroup == null )
            {
                usergroup = new Usergroup();
            }

            // Name is taken as is; callers run ValidateUsergroupName or the trimming branch in
            // update beforehand.
            usergroup.Name = attributes.UsergroupName;
            // Blank addresses leave the group's current address untouched. On a new group that
            // means the Usergroup default.
            if (!String.IsNullOrEmpty(attributes.AdministrationModuleAddress))
            {
                usergroup.AdministrationModuleAddress = attributes.AdministrationModuleAddress;
            }
            // The port is written only when positive and different. After
            // ValidateAdministrationPort, zero has already become the global group's port.
            if (attributes.AdministrationModulePort > 0 && attributes.AdministrationModulePort != usergroup.AdministrationModulePort)
            {
                usergroup.AdministrationModulePort = attributes.AdministrationModulePort;
            }
            // Ratio, currency symbol, from-address and LCID were normalized by ValidateInputs, so
            // they are copied without further checks.
            usergroup.StatisticalMoneyRatio = attributes.StatisticalMoneyRatio;
            usergroup.StatisticalCurrencySymbol = attributes.StatisticalCurrencySymbol;
            usergroup.SystemFromAddress = attributes.SystemFromAddress;
            usergroup.DefaultLanguageID = attributes.DefaultLCID;
            usergroup.CompanyName = attributes.CompanyName;
            usergroup.CompanyContactFullName = attributes.CompanyContactFullName;
            usergroup.CompanyContactEmail = attributes.CompanyContactEmail;
            usergroup.EnableNewPluginsAutomatically = attributes.EnableNewPluginsAutomatically; 
            // With automatic plugins on, the group is allowed every plugin currently known to the
            // server. For example, with three plugins registered, PluginsAllowed gets their three
            // GUIDs in list order.
            if (attributes.EnableNewPluginsAutomatically)
            {
                List<Pair<string, Guid>> plugins = GetPluginList();
                List<Guid> pluginsIds = new List<Guid>(plugins.Count);
                foreach (Pair<String, Guid> plugin in plugins)
                {
                    pluginsIds.Add(plugin.Second);
                }
                usergroup.PluginsAllowed = pluginsIds.ToArray();

            }
            else
            { 
                // The caller's list was checked against the server's plugins in ValidatePlugins,
                // and is stored as given.
                usergroup.PluginsAllowed = attributes.AllowedPlugins;
            }
            // Starts from the empty flag value so that turning a filter off on update removes its
            // flag. Each enabled filter is then ORed in.
            usergroup.DefaultUserState = new UserStateEnum();
            if (attributes.SpamFilterEnabled)
            {
                usergroup.DefaultUserState |= UserStateEnum.SpamEnabled;
            }
            if (attributes.AntivirusFilterEnabled)
            {
                usergroup.DefaultUserState |= UserStateEnum.AntivirusEnabled;
            }
            // TopDomains is rebuilt from the request each time, so domains absent from the request
            // are dropped from the group.
            usergroup.TopDomains.Clear();
            foreach (DomainData domain in attributes.DomainMxRecordData)
            {
                usergroup.TopDomains.Add(domain.DomainName);
            }
            usergroup.ExtendedProperties.Address = attributes.Address;
            usergroup.ExtendedProperties.City = attributes.City;
            usergroup.ExtendedProperties.Country = attributes.Country;
            usergroup.ExtendedProperties.State = attributes.State;
            usergroup.ExtendedProperties.ZipCode = attributes.ZipCode;
            usergroup.ExtendedProperties.ApproxEmailCount = attributes.ApproxEmailCount;

            return usergroup;
        }

        /// <summary>
        /// Rejects empty names, trims the name, and throws when the trimmed name is reported as
        /// existing. On success the trimmed name is written back to attributes.
        /// </summary>
        private static void ValidateUsergroupName(UsergroupAttributes attributes)
        {
            if( String.IsNullOrEmpty( attributes.UsergroupName ) )
            {
                throw new Exception( GetText(TextIDEmptyUsergroupName) );
            }

            // Trimming before the lookup means " Sales " and "Sales" are checked as the same name.
            String usergroupName = attributes.UsergroupName.Trim();
            SMTPAdministrationFactory.Current.LogActivity( LoggingTypes.prioHigh, String.Format( "Checking usergroup name: {0}", usergroupName ) );
            // A false result from CheckOutUsergroupName is treated as "name free"; a true result
            // is logged and raises the name-exists error.
            if( WebServiceValidationManager.CheckOutUsergroupName( usergroupName ) == false )
            {
                attributes.UsergroupName = usergroupName;
            }
            else
            {
                SMTPAdministrationFactory.Current.LogActivity(LoggingTypes.prioHigh, String.Format("UsergroupName: {0} already exists", usergroupName));
                throw new Exception( GetText( TextIDUsergroupNameExists ) );
            }
        }

        /// <summary>
        /// Non-empty addresses are trimmed. Null or empty ones are replaced by the global
        /// usergroup's address, so later steps always see a value from one of the two.
        /// </summary>
        private static void ValidateAdministrationModuleAddress(UsergroupAttributes attributes, IUsergroup usergroup)
        {
            if( !String.IsNullOrEmpty( attributes.AdministrationModuleAddress ) )
            {
                attributes.AdministrationModuleAddress = attributes.AdministrationModuleAddress.Trim();
            }
            else
            {
                attributes.AdministrationModuleAddress = usergroup.AdministrationModuleAddress;
            }
        }

        /// <summary>
        /// Accepts 0 to 65535 inclusive, and turns 0 into the global group's port. For example, 25
        /// stays 25, 0 becomes the global port, and 70000 or -1 throws.
        /// </summary>
        private static void ValidateAdministrationPort(UsergroupAttributes attributes, IUsergroup usergroup)
        {
            // 0xFFFF is 65535, the highest TCP port number.
            if (attributes.AdministrationModulePort < 0 || attributes.AdministrationModulePort > 0xFFFF)
            {
                throw new Exception(GetText(TextIDInvalidAdministrationModulePort));
            }
            // Zero acts as "not given", which is why SetUsergroupParameters only needs to handle
            // positive values.
            if (attributes.AdministrationModulePort == 0)
            {
                attributes.AdministrationModulePort = usergroup.AdministrationModulePort;
            }
        }

        /// <summary>
        /// A supplied symbol is only trimmed. A blank one is replaced by the global group's symbol,
        /// subject to the validation-manager check below.
        /// </summary>
        private static void ValidateStatisticalCurrencySymbol(UsergroupAttributes attributes, IUsergroup usergroup)
        {
            if( !String.IsNullOrEmpty( attributes.StatisticalCurrencySymbol ) )
            {
                attributes.StatisticalCurrencySymbol = attributes.StatisticalCurrencySymbol.Trim();
            }
            else
            {
                // The global group's symbol is copied when ValidateStatisticalCurrencySymbol
                // returns false; a true result throws the invalid-symbol error.
                String symbol = usergroup.StatisticalCurrencySymbol;
                if( WebServiceValidationManager.ValidateStatisticalCurrencySymbol( symbol ) == false )
                {
                    attributes.StatisticalCurrencySymbol = usergroup.StatisticalCurrencySymbol;
                }
                else
                {
                    throw new Exception( GetText( TextIDInvalidStatisticalCurrencySymbol ) );
                }
            }
        }

        /// <summary>
        /// Negative ratios throw, and zero is replaced by the global group's ratio. For example,
        /// 1.5 stays, 0 becomes the global value, and -0.1 throws.
        /// </summary>
        private static void ValidateStatisticalMoneyRatio(UsergroupAttributes attributes, IUsergroup usergroup)
        {
            if( attributes.StatisticalMoneyRatio < 0 )
            {
                throw new Exception( GetText(TextIDNegativeStatisticalMoneyRatio) );
            }
            // Exact float comparison: only a ratio of exactly 0 counts as "not given".
            if( attributes.StatisticalMoneyRatio == 0 )
            {
                attributes.StatisticalMoneyRatio = usergroup.StatisticalMoneyRatio;
            }
        }

        /// <summary>
        /// A given address must pass MailStrategy.ValidateEmail after trimming. A blank one is
        /// derived by GetSystemFromAddress instead of being rejected.
        /// </summary>
        private static void ValidateSystemFromAddress(UsergroupAttributes attributes)
        {
            if (!String.IsNullOrEmpty(attributes.SystemFromAddress))
            {
                string systemFromAddress = attributes.SystemFromAddress.Trim();
                ValidateEmail(systemFromAddress);
                attributes.SystemFromAddress = systemFromAddress;
            }
            else
            {
                // Runs before ValidateCompanyContactEmail in ValidateInputs, so the derivation
                // reads the contact email as the caller sent it, before trimming.
                attributes.SystemFromAddress = GetSystemFromAddress(attributes);
            }

        }

        /// <summary>
        /// Unknown language IDs fall back to the global group's DefaultLanguageID rather than
        /// raising TextIDDefaultLCIDNotFound.
        /// </summary>
        private static void ValidateDefaultLCID(UsergroupAttributes attributes, IUsergroup usergroup)
        {
            Array arr = TextResource.AvailableLanguages;
            // Array.IndexOf compares each element with the boxed LCID using Equals, and returns -1
            // when none matches.
            Int32 index = Array.IndexOf(arr, attributes.DefaultLCID);
            if (index < 0) // Unknown CLID
            {
                attributes.DefaultLCID = usergroup.DefaultLanguageID;
            }
        }

        /// <summary>
        /// Required field: null or empty throws, otherwise the value is trimmed in place.
        /// </summary>
        private static void ValidateCompanyName(UsergroupAttributes attributes)
        {
            if (String.IsNullOrEmpty(attributes.CompanyName))
            {
                throw new Exception(GetText(TextIDEmptyCompanyName));
            }
            attributes.CompanyName = attributes.CompanyName.Trim();
        }

        private static void ValidateCompanyContactFullName(UsergroupAttributes attributes)
        {
            if (String.IsNullOrEmpty(attributes.CompanyContactFullName))
            {
                throw new Exception(GetText(TextIDEmptyCompanyContactFullName));
            }
            attributes.CompanyContactFullName = attributes.CompanyContactFullName.Trim();
        }

        /// <summary>
        /// Required and validated: after trimming, MailStrategy.ValidateEmail must accept the
        /// address or the invalid-email error is thrown.
        /// </summary>
        private static void ValidateCompanyContactEmail(UsergroupAttributes attributes)
        {
            if (String.IsNullOrEmpty(attributes.CompanyContactEmail))
            {
                throw new Exception(GetText(TextIDEmptyCopmanyContactEmail));
            }
            String email = attributes.CompanyContactEmail.Trim();
            ValidateEmail(email);
            attributes.CompanyContactEmail = email;
        }

        /// <summary>
        /// Optional: only non-empty values are trimmed; null stays null.
        /// </summary>
        private static void ValidateCountry(UsergroupAttributes attributes)
        {
            if (!String.IsNullOrEmpty(attributes.Country))
            {
                attributes.Country = attributes.Country.Trim();
            }
        }

        private static void ValidateCity(UsergroupAttributes attributes)
        {
            if (!String.IsNullOrEmpty(attributes.City))
            {
                attributes.City = attributes.City.Trim();
            }
        }

        private void ValidateDomains()
        {
        }

        private void ValidateSMTPs()
        {
        }

        /// <summary>
        /// Optional: an empty value is accepted. A non-empty one must be an IP address after
        /// trimming and is written back trimmed.
        /// </summary>
        private static void ValidateIPAddress(UsergroupAttributes attributes)
        {
            if( !String.IsNullOrEmpty( attributes.IpAddress ) )
            {
                string ipAddress = attributes.IpAddress.Trim();
                if (IPConfig.IsIPAddress(ipAddress) == false)
                {
                    throw new Exception(GetText(TextIDInvalidIPAddress));
                }
                attributes.IpAddress = ipAddress;
            }
        }

        private static void ValidateAddress(UsergroupAttributes attributes)
        {
            if( !String.IsNullOrEmpty( attributes.Address ) )
            {
                attributes.Address = attributes.Address.Trim();
            }
        }

        /// <summary>
        /// Only when automatic plugins are off, each GUID in AllowedPlugins must be among the
        /// server's plugin GUIDs. The first one missing raises an error naming it.
        /// </summary>
        private static void ValidatePlugins(UsergroupAttributes attributes)
        {
            if (!attributes.EnableNewPluginsAutomatically)
            {
                List<Pair<string, Guid>> plugins = GetPluginList();
                Int32 count = plugins.Count;
                List<Guid> pluginsIds = new List<Guid>(count);
                for (Int32 i = 0; i != count; ++i)
                {
                    Pair<String, Guid> plugin = plugins[i];
                    pluginsIds.Add(plugin.Second);
                }

                // Linear Contains lookup per requested GUID; fine for plugin lists of a few
                // entries.
                for (Int32 i = 0; i != attributes.AllowedPlugins.Length; ++i)
                {
                    if (!pluginsIds.Contains(attributes.AllowedPlugins[i]))
                    {
                        throw new Exception(GetTextWithParameter(TextIDPluginGuidNotFound, attributes.AllowedPlugins[i].ToString()));
                    }
                }
            }
        }

        private void ValidateUserID()
        {
        }

        private static void ValidateZipCode(UsergroupAttributes attributes)
        {
        }

        private static void ValidateState(UsergroupAttributes attributes)
        {
        }

        /// <summary>
        /// Normalizes and checks all request fields in a fixed order. The global usergroup supplies
        /// defaults for address, port, money ratio, language and currency symbol. Any failing check
        /// throws and stops the remaining ones.
        /// </summary>
        private static void ValidateInputs(UsergroupAttributes attributes)
        {
            // Defaults come from the cached global usergroup, so its current settings decide what
            // blank inputs become.
            IUsergroup usergroup = CacheManager.GetUsergroups(true).GetUsergroup(PluginUsergroupConstants.GLOBAL_USERGROUPID);

            // Address and port are resolved before the rest, because SetUsergroupParameters reads
            // them as already defaulted.
            ValidateAdministrationModuleAddress(attributes, usergroup);
            ValidateAdministrationPort(attributes, usergroup);
            ValidateStatisticalMoneyRatio(attributes, usergroup );
            ValidateCompanyName(attributes);
            ValidateCompanyContactFullName(attributes);
            ValidateCountry(attributes);
            ValidateCity(attributes);
            ValidateAddress(attributes);
            // ValidateZipCode and ValidateState leave the attributes as they are, so ZipCode and
            // State reach the usergroup as sent.
            ValidateZipCode(attributes);
            ValidateState(attributes);
            ValidateSystemFromAddress(attributes);
            ValidateDefaultLCID(attributes, usergroup);
            ValidateCompanyContactEmail(attributes);
            ValidateIPAddress(attributes);
            ValidateStatisticalCurrencySymbol(attributes, usergroup);
            ValidatePlugins(attributes);
        }

        /// <summary>
        /// Trims each domain and IP pair into a new DomainData. Pairs whose IP parses are accepted
        /// only if an MX host of the domain resolves to that IP; a mismatch throws with both
        /// values. Pairs whose IP does not parse are passed over without error.
        /// </summary>
        private void ValidateDomainsSMTPs(UsergroupAttributes attributes)
        {
            List<DomainData> domainMxRecordData = attributes.DomainMxRecordData;
            List<DomainData> validRecords = new List<DomainData>(domainMxRecordData.Count);
            foreach (DomainData item in domainMxRecordData)
            {
                DomainData domainRecord = new DomainData();
                domainRecord.DomainName = item.DomainName.Trim();
                domainRecord.IP = item.IP.Trim();
                // Only syntactically valid IPs go on to the DNS check.
                if(IPConfig.IsIPAddress( domainRecord.IP ) )
                {
                    if (MatchDomainAndIPAddress(domainRecord.DomainName, domainRecord.IP))
                    {
                        domainRecord.Valid = true;
                        validRecords.Add(domainRecord);
                    }
                    else
                    {
                        throw new Exception(GetTextWithParameters(TextIDIPDoesntMatchDomain, new String[] { domainRecord.IP, domainRecord.DomainName }));
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the domain's MX records and resolves each exchange host, comparing its
        /// addresses to ip case-insensitively. It returns true on the first match.
        /// </summary>
        private static bool MatchDomainAndIPAddress(String domain, String ip)
        {
            bool match = false;
            // Each MX record's Exchange host is resolved to addresses below.
            List<MXRecord> mxRecords = MXLookup.GetMXRecords(domain);

            // Lowercasing both sides makes textual forms such as IPv6 hex digits compare
            // regardless of case.
            ip = ip.ToLower();
            String[] ipAddresses;
            foreach (MXRecord mxRecord in mxRecords)
            {
                ipAddresses = IPConfig.GetIPsFromDomainNameAsString(mxRecord.Exchange);
                // An exchange that resolves to no addresses ends the search with the current
                // result, so records after it are not examined.
                if (ipAddresses == null || ipAddresses.Length == 0)
                {
                    break;
                }
                foreach (String currentIpAddress in ipAddresses)
                {
                    if (currentIpAddress.ToLower() == ip)
                    {
                        match = true;
                        break;
                    }
                }
                if (match)
                {
                    break;
                }
            }
            return match;
        }

        /// <summary>
        /// Builds the list of all usergroup IDs straight from the factory, not from the cache.
        /// </summary>
        private static List<Guid> GetUsergroupGuidList()
        {
            IUsergroupList usergroupList = SMTPAdministrationFactory.Current.GetUsergroups();
            List<Guid> ids = null;
            if (usergroupList.Count > 0)
            {
                ids = new List<Guid>(usergroupList.Count);
                foreach (Usergroup usergroup in usergroupList)
                {
                    ids.Add(usergroup.UsergroupID);
                }
            }

            // Returns null, not an empty list, when the factory reports no groups.
            return ids;
        }

        private static String GetSystemFromAddress(UsergroupAttributes attributes)
        {
            String email = attributes.CompanyContactEmail;
            String systemFromAddress = String.Empty;

            // Only the first domain entry is used, whatever order the caller sent.
            if (attributes.DomainMxRecordData != null && attributes.DomainMxRecordData.Count > 0)
            {
                email = "noreply" + "@" + attributes.DomainMxRecordData[0].DomainName;
            }
            else
            {
                // Without an '@' in the contact email, the contact email itself is returned
                // unchanged.
                Int32 index = email.IndexOf('@');
                if (index != -1)
                {
                    email = "noreply" + email.Substring(index);
                }
            }

            return email;
        }

        /// <summary>
        /// Throws the invalid-email error, formatted with the address, when MailStrategy rejects
        /// it.
        /// </summary>
        private static void ValidateEmail(String email)
        {
            if (MailStrategy.ValidateEmail(email) == false)
            {
                throw new Exception(GetTextWithParameter(TextIDInvalidEmail, email));
            }
        }

        private void ValidateDomain(string domain)
        {
            if (MailStrategy.ValidateDomain(domain) == false)
            {
                throw new Exception(GetTextWithParameter(TextIDInvalidDomain, domain));
            }
        }

        /// <summary>
        /// Plugin list as display name and GUID pairs; the GUID is the Second member used for allow
        /// lists.
        /// </summary>
        private static List<Pair<String, Guid>> GetPluginList()
        {
            return SMTPAdministrationFactory.Current.GetPluginList();
        }

        /// <summary>
        /// Same enumeration as GetUsergroupGuidList, but pairs each group's Name with its ID.
        /// </summary>
        private static List<Pair<String, Guid>> GetUserGroupList()
        {
            IUsergroupList usergrouplist = SMTPAdministrationFactory.Current.GetUsergroups();
            List<Pair<String, Guid>> guids = null;
            if (usergrouplist.Count > 0)
            {
                guids = new List<Pair<string, Guid>>(usergrouplist.Count);
                foreach (Usergroup usergroup in usergrouplist)
                {
                    guids.Add(new Pair<String, Guid>(usergroup.Name, usergroup.UsergroupID));
                }
            }
            // Null when there are no groups, which is what GetAllUsergroupNameGuidList passes to
            // the caller.
            return guids;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Name and Description implement IWebService and return the constants below; Name is also
        /// what UsergroupAttributes passes to its base constructor.
        /// </summary>
        public String Name
        {
            get { return WEB_SERVICE_NAME; }
        }

        public String Description
        {
            get { return WEB_SERVICE_DESCRIPTION; }
        }
        #endregion Properties

        #region private members
        private const String WEB_SERVICE_NAME = "UserGroupManager";
        private const String WEB_SERVICE_DESCRIPTION = "A web service for managing usergoups";
        /// <summary>
        /// Section key under which GetText looks up localized messages in TextResource.
        /// </summary>
        private const String TEXT_SECTION = "SMTPUsergroupRemoteManager";

        /// <summary>
        /// Each TextID value is an index into TEXT, so a new message needs its constant and a TEXT
        /// entry at the same position.
        /// </summary>
        private const int TextIDUsegroupNotEmpty = 0;
        private const int TextIDUnauthorizedAccess = 1;
        private const int TextIDUnknownUsergroup = 2;
        private const int TextIDUsergroupNameExists = 3;
        private const int TextIDEmptyUsergroupName = 4;
        private const int TextIDEmptyAdministrationModuleAddress = 5;
        private const int TextIDInvalidAdministrationModulePort = 6;
        private const int TextIDNegativeStatisticalMoneyRatio = 7;
        private const int TextIDEmptyStatisticalCurrencySymbol = 8;
        private const int TextIDEmptySystemFromAddress = 9;
        private const int TextIDDefaultLCIDNotFound = 10;
        private const int TextIDEmptyCompanyName = 11;
        private const int TextIDEmptyCompanyContactFullName = 12;
        private const int TextIDEmptyCopmanyContactEmail = 13;
        private const int TextIDPluginGuidNotFound = 14;
        private const int TextIDInvalidEmail = 15;
        private const int TextIDInvalidStatisticalCurrencySymbol = 16;
        private const int TextIDInvalidDomain = 17;
        private const int TextIDInvalidIPAddress = 18;
        private const int TextIDUnknownMailbox = 19;
        private const int TextIDIPDoesntMatchDomain = 20;

        /// <summary>
        /// Fallback message texts in TextID order. Entries with |NAME| markers are the ones used
        /// with parameters.
        /// </summary>
        private static readonly String[] TEXT =
            {
                "Usergroup is not empty",
                "Unauthorized access",
                "Unknown usergroup",
                "Usergroup name already exists",
                "Parameter 'usergroupName' can not be empty",
                "Paramater 'administrationModuleAddress' can not be empty",
                "Paramater 'administrationModulePort' is not in allowed range (0 - 65535)",
                "Paramater 'statisticalMoneyRatio' can not be nagative",
                "Paramater 'statisticalCurrencySymbol' can not be empty",
                "Paramater 'systemFromAddress' can not be empty",
                "Paramater 'defaultLCID' not found",
                "Paramater 'companyName' can not be empty",
                "Paramater 'companyContactFullName' can not be empty",
                "Paramater 'companyContactEmail' can not be empty",
                "Plugin Guid: '|PLUGINGUID|' not found",
                "Invalid email: |EMAILADDRESS|",
                "Invalid statistical currency symbol",
                "Invalid domain: |DOMAIN|",
                "Invalid IP Address: |IPADDRESS|",
                "Unknown mailbox", 
                "This IP Address: |IPADDRESS| does not belong to this domain: |DOMAINNAME|"
            };
        #endregion

        /// <summary>
        /// Looks up the localized text for textID in this service's section, with TEXT[textID] as
        /// the default. An ID outside TEXT's bounds throws IndexOutOfRangeException before the
        /// lookup.
        /// </summary>
        private static string GetText(int textID)
        {
            return TextResource.GetText(2057, TEXT_SECTION, textID, TEXT[textID]);
        }

        /// <summary>
        /// Formats the looked-up text with one argument via String.Format.
        /// </summary>
        private static string GetTextWithParameter(int textID, string paramater)
        {
            return String.Format(GetText(textID), paramater);
        }

        /// <summary>
        /// Same as GetTextWithParameter, but the array is passed as the params argument list, so
        /// element i fills placeholder {i}.
        /// </summary>
        private static string GetTextWithParameters(int textID, string[] parameters)
        {
            return String.Format(GetText(textID), parameters);
        }
    }

}
