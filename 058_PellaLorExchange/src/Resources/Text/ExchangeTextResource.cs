/*
 * Extends the enterprise text resources: the constructor adds an encrypted text-file resource path
 * and replaces the available language list, a static field shared by every TextResource user.
 */
using PellaLor.Common.Resources.Text;
using PellaLor.Enterprise.Resources.Text;

namespace PellaLor.Exchange.Resources.Text
{
	public sealed class ExchangeTextResource: EnterpriseTextResource
	{
		public ExchangeTextResource(string installationPath) : base(installationPath) {
            TextResource.AddResourcePath(new TextResource.TextResourceItem("App\\Resources\\SFEXSRV\\" + 5 + "\\Text\\", TextResource.TextResourceItem.TextResourceTypeEnum.CryptedTextFile));

            TextResource._availableLanguages = new int[] { 2057, 1031, 1043, 1036, 3082, 1030 };
        }

    }
}
