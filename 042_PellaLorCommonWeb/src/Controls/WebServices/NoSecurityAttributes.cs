/*
 * Default web service security attributes that accept every call: ValidateSecurity returns true
 * whatever Token holds, and the protected _token field lets subclasses read the submitted
 * credentials directly.
 */
using System.Xml.Serialization;

namespace PellaLor.Common.Web.Controls.WebServices
{
    /// <summary>
    /// Contains security attributes for web services
    /// </summary>
    public class NoSecurityAttributes : IWebServiceSecurityAttributes
    {
        #region Methods
        /// <summary>
        /// Always returns true
        /// </summary>
        /// <returns>True</returns>
        public virtual bool ValidateSecurity()
        {
            // Virtual so subclasses can replace the unconditional pass with a real check.
            return true;
        }

        #endregion
        #region Properties
        /// <summary>
        /// The remote credentials
        /// </summary>
        protected string _token;
        /// <summary>
        /// The remote credentials
        /// </summary>
        public string Token
        {
            get
            {
                return _token;
            }
            set
            {
                _token = value;
            }
        }
        #endregion
    }
}
