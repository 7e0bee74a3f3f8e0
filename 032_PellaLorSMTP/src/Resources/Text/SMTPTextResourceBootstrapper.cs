using PellaLor.Common;

namespace PellaLor.SMTP.Resources.Text
{
    public sealed class SMTPTextResourceBootstrapper : IBootstrapper
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SMTPTextResourceBootstrapper"/> class.
        /// </summary>
        public SMTPTextResourceBootstrapper()
        {
        }

        #endregion

        #region IBootstrapper Members

        public void RunBootstrapper()
        {
            // The instance is created only so it loads the text resources from the installation
            // path.
            SMTPTextResource r = new SMTPTextResource(Configuration.InstallationPath);
        }

        #endregion
    }
}
