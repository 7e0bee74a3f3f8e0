using PellaLor.Common.Resources.Text;
using TextResourceItem = PellaLor.Common.Resources.Text.TextResource.TextResourceItem;


namespace PellaLor.SMTP.Resources.Text
{
    /// <summary>
    /// Summary description for SMTPTextResource.
    /// </summary>
    public sealed class SMTPTextResource : TextResource
    {
        /// <summary>
        /// default constructor
        /// </summary>
        /// <param name="installationPath"></param>
        public SMTPTextResource(string installationPath) : base(installationPath)
        {
            // Registers a directory of text resources, resolved under the installation path given
            // to the base class.
            TextResource.AddResourcePath(new TextResourceItem(@"App\Resources\SFSMTP\" + 5 + @"\Text\", TextResourceItem.TextResourceTypeEnum.Directory));
            
            // These are the languages avaialable in the SMTP server
            _availableLanguages = new int[] {2057, 1031, 1043, 1030, 1036, 3082, 1029};
        }
    }
}
