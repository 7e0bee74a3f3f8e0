using PellaLor.Common.Resources.Text;
using PellaLor.Common;
using PellaLor.Enterprise.Resources.Text;

namespace PellaLor.MailGateway.Resources.Text
{
	/// <summary>
	/// Application specific implementation of EnterpriseTextResourceBootstrapper
	/// </summary>
	public sealed class MailGatewayTextResourceBootstrapper : EnterpriseTextResourceBootstrapper
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public MailGatewayTextResourceBootstrapper() : base() { }

		//Text resources bootstrapper
		public override void RunBootstrapper()
		{
			// Text resources load only for the listed language IDs; the null argument passes no
			// further option.
			TextResource.ResourcePathInitializer resourcePathInitializer = TextResource.Initialize(
				Configuration.InstallationPath,
				new int[] { 2057,
						1031,
						1043,
						1036,
						3082,
						1030 },
				null);

			//*** Enterprise Text resources***
			//Add Application specific resource paths
			resourcePathInitializer.AddResourcePath(@"App\Resources\SYNENOR\" + WhitelabelConfiguration.PartnerID + @"\Text\", TextResource.TextResourceItem.TextResourceTypeEnum.Direct);
			
			//Run default bootstrap
			base.RunBootstrapper(resourcePathInitializer);
		}
	}
}
