/*
 * Decides whether the current user may administer, and keeps the answer in a field, a cookie, view
 * state and the application cache. AdministrationAllowed first asks GetSecurityCheckStatus whether
 * checking is on at all; this comes from the registry and is cached for a day. If checking is on,
 * it tries the encrypted cookie, then view state, then matches the user's Windows roles against
 * the directory groups flagged for administration access. GetActiveDirectoryGroups fetches those
 * groups through the subclass's GetAdminInterface and caches them for ten minutes.
 * SetPageAdministrationState passes the result to a subclass override.
 */
using System;
using System.Security.Principal;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Reflection;
using System.Threading;
using System.Configuration;
using PellaLor.Enterprise.Administration.Exchange;
using PellaLor.Enterprise.Resources;
using PellaLor.Common.Security;

namespace PellaLor.Enterprise.Web.Controls
{
	// Codebehind class for all pages
	// Implements the check whether the current user may administer
	public abstract class SecurePage : System.Web.UI.Page
	{
		public static readonly string VIEWSTATE_ADMINSTATUS = "ADMINSTATUS";
		public static readonly string CACHEKEY_SECURITY = "SECURITY";
		public static readonly string CACHEKEY_SECURITY_CHECK_STATUS = "SECURITY_CHECK_STATUS";
		public static readonly string COOKIE_ADMINSTATUS = "SFADMSTATUS";
		public static readonly int LOGINTIMEOUT_MINUTES = 10;
		/// <summary>
		/// 10 minutes gives 600 seconds and 600000 milliseconds. Static fields initialize in
		/// textual order, so these must stay below LOGINTIMEOUT_MINUTES.
		/// </summary>
		public static readonly int LOGINTIMEOUT_SECONDS = LOGINTIMEOUT_MINUTES * 60;
		public static readonly int LOGINTIMEOUT_MILLISECONDS = LOGINTIMEOUT_SECONDS * 1000;

		/// <summary>
		/// Per-request memo. UNKNOWN means no answer has been reached yet, so AdministrationAllowed
		/// computes it again.
		/// </summary>
		protected ADMINISTRATION_STATUS _administrationAllowed = ADMINISTRATION_STATUS.UNKNOWN;
		
		public SecurePage() : base()
		{
		}

        /// <summary>
        /// With this null default, GetActiveDirectoryGroups can only return what is already in the
        /// cache.
        /// </summary>
        protected virtual IAdminInteraction GetAdminInterface()
		{
			return null;
		}

		public static bool IsFormsLogin
		{
			get
			{
				// The comparison is case-sensitive, and a missing setting gives false.
				return ConfigurationSettings.AppSettings["AuthenticationMethod"] == "FormsLogin";
			}
		}

		public static int LoginTimeoutMinutes
		{
			get
			{
				return LOGINTIMEOUT_MINUTES;
			}
		}

		public static int LoginTimeoutSeconds
		{
			get
			{
				return LOGINTIMEOUT_SECONDS;
			}
		}

		public static int LoginTimeoutMilliseconds
		{
			get
			{
				return LOGINTIMEOUT_MILLISECONDS;
			}
		}

		private ADMINISTRATION_STATUS CookieAdminStatus
		{
			get
			{
				ADMINISTRATION_STATUS result = ADMINISTRATION_STATUS.UNKNOWN;

				HttpCookie cookie = System.Web.HttpContext.Current.Request.Cookies[COOKIE_ADMINSTATUS];
				if(cookie != null)
				{
					string value = cookie.Value;
					// A value no longer than prefix plus suffix cannot hold a number between them,
					// so it is treated as UNKNOWN without decrypting.
					if(value != null && value.Length > "<cookie-prefix>".Length + "<cookie-suffix>".Length)
					{
						value = Cryptography.SymmetricDecryptString(value, "<cookie-encryption-key>");
						// Cuts off the fixed prefix and suffix that the setter wrapped around the
						// number, leaving only the integer status.
						value = value.Substring("<cookie-prefix>".Length, value.Length - ("<cookie-prefix>".Length + "<cookie-suffix>".Length));
						result = (ADMINISTRATION_STATUS)Convert.ToInt32(value);
					}
					else
					{
						result = ADMINISTRATION_STATUS.UNKNOWN;
					}
				}

				return result;
			}

			set
			{
				// Dropping any cookie already queued in this response keeps a single cookie of
				// this name.
				System.Web.HttpContext.Current.Response.Cookies.Remove(COOKIE_ADMINSTATUS);

				if(value == ADMINISTRATION_STATUS.UNKNOWN)
				{
					// An empty cookie dated yesterday makes the browser discard it. Removing it
					// from the request stops later reads in this request from seeing the old
					// value.
					HttpCookie expiredCookie = new HttpCookie(COOKIE_ADMINSTATUS, "");
					expiredCookie.Expires = DateTime.Now.AddDays(-1);
					System.Web.HttpContext.Current.Response.Cookies.Add(expiredCookie);
					System.Web.HttpContext.Current.Request.Cookies.Remove(COOKIE_ADMINSTATUS);
					return;
				}

				// The enum's integer is wrapped between prefix and suffix before encrypting, the
				// layout the getter expects. No expiry is set.
				string strCookie = "<cookie-prefix>" + (int)value + "<cookie-suffix>";
				strCookie = Cryptography.SymmetricEncryptString(strCookie, "<cookie-encryption-key>");
				HttpCookie cookie = new HttpCookie(COOKIE_ADMINSTATUS, strCookie);
				System.Web.HttpContext.Current.Response.Cookies.Add(cookie);
			}
		}

		protected void ResetAdministrationAllowedStatus()
		{
			CookieAdminStatus = ADMINISTRATION_STATUS.UNKNOWN;
			ViewState[VIEWSTATE_ADMINSTATUS] = null;
			_administrationAllowed = ADMINISTRATION_STATUS.UNKNOWN;
			// After all three stores are cleared, the status is computed again at once, and a
			// fresh role check writes its result back to view state.
			AdministrationAllowed();
		}

		protected void SaveAdministrationAllowedStatus(ADMINISTRATION_STATUS adminStatus)
		{
			ViewState[VIEWSTATE_ADMINSTATUS] = adminStatus;

			// The cookie is used only under forms login. Otherwise only view state carries the
			// status across postbacks.
			if(IsFormsLogin)
			{
				CookieAdminStatus = adminStatus;
			}
		}

		protected bool AdministrationAllowed()
		{
			if(_administrationAllowed == ADMINISTRATION_STATUS.UNKNOWN)
			{
				// When security checking is switched off, everyone may administer.
				if(!GetSecurityCheckStatus(true))
				{
					_administrationAllowed = ADMINISTRATION_STATUS.ALLOWED;
				}
				else
				{
					// Sources are tried in order: the cookie first, then view state, then a live
					// role lookup.
					_administrationAllowed = CookieAdminStatus;
					if(_administrationAllowed == ADMINISTRATION_STATUS.UNKNOWN)
					{
						if( ViewState[VIEWSTATE_ADMINSTATUS] == null )
						{
							try
							{
								PellaLor.Enterprise.Data.ADGroupList groupList = GetActiveDirectoryGroups(true);
								System.Data.DataView dv = null;
								if( groupList != null )
								{
									dv = new System.Data.DataView( groupList.Group );
									dv.RowFilter = "AdministrationAccess=True";
								}
								if( dv != null && dv.Count > 0 )
								{
									// Reads the thread's Windows principal and calls the
									// identity's non-public GetRoles by reflection. Any exception
									// here is caught below and leaves the status UNKNOWN.
									AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
									WindowsPrincipal principal = (WindowsPrincipal)Thread.CurrentPrincipal;
									MethodInfo rolesInfo = typeof(WindowsIdentity).GetMethod("GetRoles", BindingFlags.NonPublic | BindingFlags.Instance);
									string[] roles = (string[])rolesInfo.Invoke(principal.Identity, null);

									// The loop stops once a match is found. For example, role
									// DOMAIN\Admins is reduced to Admins and matches a flagged row
									// whose column 1 is Admins.
									for( int i=0; i<dv.Count && _administrationAllowed != ADMINISTRATION_STATUS.ALLOWED; i++ )
									{
										System.Data.DataRowView dvr = dv[i];

										foreach( string role in roles )
										{
											// The call returns admin name as 'domain\admingroupname'
											// But the value of the role may contain only 'admingroupname'
											string s = role;
											int p = role.IndexOf( "\\" );
											if( p != -1 )
												s = role.Substring( p+1 );

											if( dvr[1].ToString() == s )
											{
												_administrationAllowed = ADMINISTRATION_STATUS.ALLOWED;
												break;
											}
										}
									}
								}
								else
								{
									// If there is no admin groups or no groups set administration allowed
									_administrationAllowed = ADMINISTRATION_STATUS.ALLOWED;
								}

								// Only a computed answer is stored. After an exception, view state
								// stays empty, so the next call tries the lookup again.
								ViewState[VIEWSTATE_ADMINSTATUS] = _administrationAllowed;
							}
							catch(Exception)
							{
								_administrationAllowed = ADMINISTRATION_STATUS.UNKNOWN;
							}
						}
						else
						{
							_administrationAllowed = (ADMINISTRATION_STATUS)ViewState[VIEWSTATE_ADMINSTATUS];
						}
					}
				}
			}

			return _administrationAllowed == ADMINISTRATION_STATUS.ALLOWED;
		}

		protected void SetPageAdministrationState()
		{
			if(AdministrationAllowed())
			{
				SetPageAdministrationState(true);
			}
			else
			{
				SetPageAdministrationState(false);
			}
		}

		protected virtual void SetPageAdministrationState(bool adminAllowed)
		{
		}

		public bool GetSecurityCheckStatus(bool shallow)
		{
			bool checkSecurityStatus = true;

			string key = CACHEKEY_SECURITY_CHECK_STATUS;

			object status = System.Web.HttpContext.Current.Cache.Get(key);
			// A non-shallow call always rereads the registry, while a shallow one uses the cached
			// value when present. If the registry key is absent, checking stays on and nothing is
			// cached.
			if(!shallow || status == null)
			{
				Microsoft.Win32.RegistryKey rkSettings = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
					@"Software\PellaLor\Enterprise\Settings\Security");
				if (rkSettings != null)
				{
                    // A missing ADSecurity value counts as "1". Any other string turns checking
                    // off.
                    string check = rkSettings.GetValue("ADSecurity", "1").ToString();
					checkSecurityStatus = check == "1";

					System.Web.HttpContext.Current.Cache.Remove(key);
					// Sliding expiry of one day: the entry lives on as long as it is read at least
					// once a day.
					System.Web.HttpContext.Current.Cache.Add(key, checkSecurityStatus, null, System.Web.Caching.Cache.NoAbsoluteExpiration, 
						new System.TimeSpan(1, 0, 0, 0), System.Web.Caching.CacheItemPriority.Normal, null);
					rkSettings.Close();
				}
			}
			else
			{
				checkSecurityStatus = Convert.ToBoolean(status);
			}

			return checkSecurityStatus;
		}

		public PellaLor.Enterprise.Data.ADGroupList GetActiveDirectoryGroups(bool bShallow)
		{
			string key = CACHEKEY_SECURITY;

			IAdminInteraction admin = GetAdminInterface();

			PellaLor.Enterprise.Data.ADGroupList ldapGroupList = System.Web.HttpContext.Current.Cache.Get(key) as PellaLor.Enterprise.Data.ADGroupList;
			// A non-shallow call refetches the groups whenever an admin interface exists.
			// Otherwise the cached list, or null, is returned.
			if(ldapGroupList == null || !bShallow)
			{
				if(admin != null)
				{
					ldapGroupList = admin.GetActiveDirectoryGroups();

                    System.Web.HttpContext.Current.Cache.Remove(key);
					System.Web.HttpContext.Current.Cache.Add(key, ldapGroupList, null, System.Web.Caching.Cache.NoAbsoluteExpiration, 
						new System.TimeSpan(0, 0, 10, 0), System.Web.Caching.CacheItemPriority.Normal, null);
				}
			}

			return ldapGroupList;
		}
    }
}
