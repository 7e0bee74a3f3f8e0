using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PellaLor.Enterprise.UserDirectory {
    /// <summary>Contains the data and operations for an Active Directory group.</summary>
    /// <remarks>This class should be internal, but rather it has been decided to make it public to
    /// see the effect). <para>When the <see cref="AdministrationAccess"/> property is set, the object also calls the
    /// IDataManager to store the value.</para></remarks>
    public class ActiveDirectoryGroup : IGroup, IDisposable {
        // These private variables hold the actual values of PellaLor group properties
        private bool _allwaysAllow;
        private GROUP_STATE _administrationAccess;
        
        [DllImport("advapi32.dll", SetLastError = true, PreserveSig = true)]
        private static extern bool CreateWellKnownSid(WELL_KNOWN_SID_TYPE WellKnownSidType, IntPtr DomainSid, IntPtr pSid, ref int cbSid);
        
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool LookupAccountSid(string lpSystemName,
            IntPtr Sid,
            [Out] System.Text.StringBuilder name,
            ref int cbName,
            [Out] System.Text.StringBuilder ReferencedDomainName,
            ref int cbReferencedDomainName,
            out int peUse);

        private string _sid = "";
        private string _name = "";
        private string _group = "";
        private string _domain = "";

        /// <summary>
        /// Only WinBuiltinAdministratorsSid is used; the values must match the native enumeration
        /// passed to CreateWellKnownSid.
        /// </summary>
        private enum WELL_KNOWN_SID_TYPE : int {
            WinAnonymousSid = 13,
            WinBuiltinAdministratorsSid = 26,
            WinWorldSid = 1
        }
      

        /// <summary>Setting the UniqueID, NTName (name) and GroupName of the Group.</summary>
        /// <param name="uniqueID">A unique ID (GUID for ADAM groups and SID for ActiveDirectory
        /// groups, respectively).</param>
        /// <param name="name">The NT name of the group.</param>
        /// <param name="group">The group to which this belongs to.
        /// <param name="domain">The domain that holds this group principal.</param>
        /// </param>
        internal ActiveDirectoryGroup(string uniqueID, string name, string group, string domain) {
            _sid = uniqueID;
            _name = name;
            _group = group;
            _domain = domain;
            //get and set values from data manager
            _administrationAccess = IDataManager.Current.GetADGroupStateByID(_sid);

            // This runs after the stored state is read, so an always-allowed group is shown as
            // enabled whatever the data manager returned.
            _allwaysAllow = CheckAllwaysAllowed(_name);
            if (_allwaysAllow) {
                // any group with the "AllwaysAllow" attribute does get the administration rights.
                _administrationAccess = GROUP_STATE.adAdministrationEnabled;
            }
        }

        /// <summary>The unique identifier of this group.</summary>
        public string UniqueID {
            get {
                return _sid;
            }
        }

        /// <summary>The NT name of this group.</summary>
        public string Name {
            get {
                return _name;
            }
        }

        /// <summary>The name of group (or group hierarchy) to which this group belongs to.</summary>
        /// <remarks>Not really used, since it is not possible to read that information from AD.
        /// </remarks>
        public string Group {
            get {
                return _group;
            }
        }

        /// <summary>The domain that holds this group principal.</summary>
        /// <remarks>Showing the domain causes problems with searching group (since a group may occure multiple times under different domains). That is why this property is not used.</remarks>
        public string Domain {
            get {
                return _domain;
            }
        }

        /// <summary>Return true if the user of the group is allowed to view the PellaLor list pages.
        /// </summary>
        /// <value>True if the user has  access to the list of pages, otherwise false.</value>
        /// <remarks>Setting this property will insert the requested value into the database, so <see
        /// cref="IDataManager"/> needs to be loaded already. If not, an exception will be thrown.</remarks>
        /// <exception cref="InvalidOperationException">Thrown if the IDataManager has not be
        /// properly loaded yet.</exception>
        public bool AdministrationAccess {
            get {
                // Only an explicit disabled state reads as false, so any other stored state counts
                // as access.
                return _administrationAccess != GROUP_STATE.adAdministrationDisabled;
            }

            set {
                _administrationAccess = value ? GROUP_STATE.adAdministrationEnabled : GROUP_STATE.adAdministrationDisabled;
                // The value is written through on every set, even when it is unchanged, so
                // IDataManager.Current must already be loaded.
                IDataManager.Current.SetADGroupState(_sid, _name, _administrationAccess, _group, _domain);
            }
        }

        /// <summary>This property is used for some special groups like Administrators for WEB admin
        /// and the PellaLor administration group. All have administrative access per definition
        /// (and cannot be denied). Set AllwaysAllow flag to "true" to explicitly
        /// grant these groups access.</summary>
        public bool AllwaysAllow {
            get {
                return _allwaysAllow;
            }
            // Setting this flag only changes the in-memory value; it neither changes nor stores
            // the administration state.
            set {
                _allwaysAllow = value;
            }
        }

        private bool CheckAllwaysAllowed(string name) {
            // It is independent if name or group is checked.

            // the pellalor admin group and the builtin administrators group have allways access.
            if (name.ToLower()=="PellaLor Administration Group".ToLower()) {
                return true;
            }
            
            StringBuilder administratorName = new StringBuilder(64); 
            int cchAdministratorName = 0; 
            StringBuilder referencedDomainName = new StringBuilder(64); 
            int cchReferencedDomainName = 0; 
            int peUse; 
            IntPtr ptrAdminSidResult = IntPtr.Zero; 
            int cbMaxSize = 512; 
            
            try { 
                // The built-in Administrators SID is built into this buffer; cbMaxSize is passed
                // by ref and may come back changed.
                ptrAdminSidResult = Marshal.AllocCoTaskMem(cbMaxSize); 
                CreateWellKnownSid(WELL_KNOWN_SID_TYPE.WinBuiltinAdministratorsSid,IntPtr.Zero , 
                    ptrAdminSidResult, ref cbMaxSize); 
                // The first lookup passes zero lengths; it is expected to fail and report the
                // sizes the names need through the ref counts.
                LookupAccountSid(null,ptrAdminSidResult,administratorName,ref cchAdministratorName,referencedDomainName,ref cchReferencedDomainName,out peUse); 
                administratorName.EnsureCapacity(cbMaxSize); 
                referencedDomainName.EnsureCapacity(cchReferencedDomainName); 
                // The second lookup uses the sizes reported by the first call, so the account name
                // is read only here.
                LookupAccountSid(null,ptrAdminSidResult,administratorName,ref cchAdministratorName,referencedDomainName,ref cchReferencedDomainName,out peUse); 
            
                // The comparison is case-sensitive and matches only the bare account name, without
                // the domain part.
                if (name == administratorName.ToString()) {
                    return true;
                } else {
                    return false;
                }
            }
            catch (Exception ) { 
                // Any failure while resolving the Administrators name counts as not always
                // allowed, so construction never fails here.
                return false;
                
            }
            finally { 
                // The buffer is always freed, including after an early return from inside the try
                // block.
                Marshal.FreeCoTaskMem(ptrAdminSidResult); 
            } 
        }

        /// <summary>Empty method.</summary>
        public void Dispose() {
            
        }

        /// <summary>Returns the UniqueID, NTName (name) and GroupName of the Group.</summary>
        public override string ToString() {
            return string.Format("UniqueID={0} ; Name={1} ; Group={2} ; Domain={3}", UniqueID, Name, Group, Domain);
        }
    }
}
