/*
 * Wraps one Active Directory group for the administration console. The constructor records the
 * group's SID, name, group and domain. It then reads the group's stored access state from
 * IDataManager.Current by SID, and forces that state to active when the group is always allowed. A
 * group is always allowed when its name matches the product administration group name ignoring
 * case, or exactly matches the local name of the built-in Administrators group resolved through
 * advapi32. Each assignment to AdministrationAccess writes the new state straight back through
 * IDataManager.Current.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.DirectoryServices;


namespace PellaLor.Enterprise.UserDirectory
{
	/// <summary>
	/// MembershipGroup contains information from Active Directory Group objects.
    /// Created in the same DLL as the UserGroup class.
	/// </summary>
	public class ActiveDirectoryGroup : IGroup, IDisposable
	{
		/// <summary>
		/// P/Invoke used by CheckAllwaysAllowed to build the built-in Administrators SID into a
		/// caller-allocated buffer; cbSid carries the buffer size in and the written size out.
		/// </summary>
		[DllImport("advapi32.dll", SetLastError=true)]
		static extern bool CreateWellKnownSid(WELL_KNOWN_SID_TYPE WellKnownSidType,  
			IntPtr DomainSid, IntPtr pSid, ref int cbSid); 

		[DllImport("advapi32.dll", SetLastError=true, CharSet=CharSet.Auto)]
		static extern bool LookupAccountSid(
			string lpSystemName, IntPtr Sid, 
			[Out] StringBuilder name, ref int cbName,
			[Out] StringBuilder ReferencedDomainName, 
			ref int cbReferencedDomainName, out int peUse);

		/// <summary>
		/// Subset of the Win32 well-known SID kinds; only WinBuiltinAdministratorsSid is passed
		/// anywhere in this class.
		/// </summary>
		enum WELL_KNOWN_SID_TYPE
		{ 
			WinAnonymousSid = 13, 
			WinBuiltinAdministratorsSid = 26, 
			WinWorldSid = 1, 
		}

		private bool _allwaysAllow	= false;
		private string _sid 		= "";
		private string _name 		= "";
        private string _group 		= "";
		private string _domain 		= "";
		private GROUP_STATE _administrationAccess = GROUP_STATE.GROUP_STATE_DISABLED;



		internal ActiveDirectoryGroup(string uniqueID, string name, string group, string domain)
		{
			_sid 	= uniqueID;
			_name 	= name;
            _group 	= group;
			_domain = domain;

			// Check group state
			_administrationAccess = IDataManager.Current.GetADGroupStateByID(_sid);
			// Runs after the store lookup so an always-allowed group reads as active whatever was
			// stored; this override is not written back to the store.
			_allwaysAllow = CheckAllwaysAllowed(_name);
			if (_allwaysAllow)
			{
				_administrationAccess = GROUP_STATE.GROUP_STATE_ACTIVE;
			}
		}

        #region Properties

		public string UniqueID
		{
			get {return _sid;}
		}
		public string Name
		{
			get {return _name;}
		}

		public string Group
		{
			get{return _group;}
		}
		
		public string Domain
		{
			get {return _domain;}
		}

		public bool AdministrationAccess
		{
			get 
			{
				// Any state other than disabled counts as access, not only the active state.
				if (_administrationAccess != GROUP_STATE.GROUP_STATE_DISABLED)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			set
			{
				_administrationAccess = value ? GROUP_STATE.GROUP_STATE_ACTIVE : 
					GROUP_STATE.GROUP_STATE_DISABLED;
	
				// Persists on every assignment, even when the value did not change, and passes all
				// identity fields along with the state.
				IDataManager.Current.SetADGroupState(
					_sid, _name, _administrationAccess, _group, _domain);
			}
		}
		public bool AllwaysAllow
		{
			get {return _allwaysAllow;}
			// Changes only the flag; _administrationAccess and the stored state keep their values.
			set {_allwaysAllow = value;}
		}
		#endregion

        #region Methods

		private bool CheckAllwaysAllowed(string name)
		{
			// The Administration group must always be allowed to enter the Administration
			if (name.ToLower() == "PellaLor Administration Group".ToLower())
			{
				return true;
			}

            // Grant "Local Administrators" access to the Admin console as well
            StringBuilder sb = new StringBuilder(64);
            int cbSid = 0;
            StringBuilder domainName = new StringBuilder(64);
            int cbDomainName= 0;
            int use;
            IntPtr sidPtr = IntPtr.Zero;
            int sidSize = 512;
            try
            {
                sidPtr = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(sidSize);

                // WinBuiltinAdministratorsSid is a well-known SID for the BUILTIN\Administrators group,
                CreateWellKnownSid(WELL_KNOWN_SID_TYPE.WinBuiltinAdministratorsSid, IntPtr.Zero, sidPtr, ref sidSize);
                // The first lookup passes zero lengths so the API reports the needed name and
                // domain lengths in cbSid and cbDomainName; the second call repeats the lookup
                // with those lengths filled in.
                LookupAccountSid(null, sidPtr, sb, ref cbSid, domainName, ref cbDomainName, out use);
                sb.EnsureCapacity(sidSize);
                domainName.EnsureCapacity(cbDomainName);
                LookupAccountSid(null, sidPtr, sb, ref cbSid, domainName, ref cbDomainName, out use);

                // Exact, case-sensitive comparison against the resolved local group name, unlike
                // the case-insensitive check above.
                if (name == sb.ToString())
                {
                    return true;
                }
                else
                {
                    // Simply return false.
                    return false;
                }
			}
            catch (Exception)
            {
                // Ignore all errors and just return false.
                return false;
            }
            finally
            {
                // Runs on every path, including the early returns and the exception path;
                // Marshal.FreeCoTaskMem ignores IntPtr.Zero if the allocation itself threw.
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(sidPtr);
            }
        }

        #endregion

        #region IDisposable members
		public void Dispose()
		{
		}

        #endregion

        #region Overrides
        public override string ToString()
        {
            return string.Format("UniqueID={0} ; Name={1} ; Group={2} ; Domain={3}",
                UniqueID, Name, Group, Domain);
        }

        #endregion
	}
}
