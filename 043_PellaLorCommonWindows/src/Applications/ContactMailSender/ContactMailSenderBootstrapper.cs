namespace PellaLor.Common.Windows.Applications.ContactMailSender
{
    /// <summary>
    /// Boostrapping class for the ContactMailSender application
    /// </summary>
    internal sealed class ContactMailSenderBootstrapper : IBootstrapper
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of the ContactMailSenderBootstrapper
        /// </summary>
        internal ContactMailSenderBootstrapper()
            : base()
        {
        }

        #endregion

        #region IBootstrapper Members

        /// <summary>
        /// Perform preparation of the components
        /// </summary>
        public void RunBootstrapper()
        {
        }

        #endregion
    }
}
