/*
 * Passes the installation path to TextResource, then adds the App\Resources\Enterprise\Text folder
 * as an extra Asp text resource path.
 */
using PellaLor.Common.Resources.Text;

namespace PellaLor.Enterprise.Resources.Text
{
	public abstract class EnterpriseTextResource : TextResource
	{
		protected EnterpriseTextResource(string installationPath)
			: base(installationPath)
		{
			AddResourcePath(new TextResourceItem(@"App\Resources\Enterprise\Text", TextResourceItem.TextResourceTypeEnum.Asp));
		}
	}
}
