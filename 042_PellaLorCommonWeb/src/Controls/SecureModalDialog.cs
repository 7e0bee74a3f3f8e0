/*
 * Adds an encrypted query string and an administration-state hook to the modal dialog.
 * SecureQueryString decrypts the request's query string on first use and caches it.
 * CreateChildControls builds the base tree and then calls SetPageAdministrationState with
 * AdministrationAllowed, so derived classes can adjust their controls. GetUsergroupID falls back
 * to the decrypted usergroupID parameter.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using PellaLor.Common.Security;

namespace PellaLor.Common.Web.Controls
{
    public abstract class SecureModalDialog : ModalDialog
    {
        #region Private Members

        protected DecryptedNameValueCollection _secureQueryString;

        #endregion

        #region Constructors

        protected SecureModalDialog()
        {
        }

        protected SecureModalDialog(int widthInPixels, int heightInPixels) : base(widthInPixels, heightInPixels)
        {
        }

        #endregion

        #region Properties

        protected DecryptedNameValueCollection SecureQueryString
        {
            get
            {
                // Decrypted once per instance; later reads reuse the cached collection.
                if (this._secureQueryString == null)
                {
                    this._secureQueryString = Cryptography.DecryptUrl(HttpContext.Current.Request.QueryString);
                }
                return this._secureQueryString;
            }
        }

        #endregion


        #region Protected methods
        protected void SetPageAdministrationState()
        {
            SetPageAdministrationState(AdministrationAllowed);
        }
        
        protected virtual void SetPageAdministrationState(bool adminAllowed)
        {
            // Inside CreateChildControls the base has already set ChildControlsCreated, so this
            // call does not rebuild the tree.
            EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            SetPageAdministrationState();
            ChildControlsCreated = true;
        }

        protected override Guid GetUsergroupID(Guid defaultValue)
        {
            Guid usergrp = base.GetUsergroupID(Guid.Empty);
            if(usergrp == Guid.Empty)
            {
                var secureUsergroupID = ((NameValueCollection)this.SecureQueryString)["usergroupID"];
                if (string.IsNullOrEmpty(secureUsergroupID) == false)
                {
                    // A present but malformed value makes the Guid constructor throw; a parsed
                    // value is also stored in UsergroupID. When neither source has a value,
                    // Guid.Empty is returned.
                    usergrp = UsergroupID = new Guid(Convert.ToString(secureUsergroupID));
                }
            }
            return usergrp;
        }
        #endregion
    }
}
