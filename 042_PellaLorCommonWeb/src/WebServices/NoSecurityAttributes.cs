using System.Timers;


namespace PellaLor.Common.Web.WebServices
{
    /// <summary>
    /// No security attributes implementation
    /// No security is required.
    /// All users are valid.
    /// </summary>
    public class NoSecurityAttributes : IWebServiceSecurityAttributes
    {

        #region Protected Members

        protected string _token;

        #endregion

        #region IWebServiceSecurityAttributes Members

        /// <summary>
        /// Security token.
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

        /// <summary>
        /// Validates security.
        /// </summary>
        /// <returns>true = secure.</returns>
        public virtual bool ValidateSecurity()
        {
            // Every caller passes; derived classes override this to add checks.
            return true;
        }

        #endregion
    }
}
