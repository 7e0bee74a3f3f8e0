using PellaLor.Common;
using PellaLor.Common.Resources.Text;
using PellaLor.Enterprise.Resources.Text;

namespace PellaLor.Exchange.Resources.Text
{
    /// <summary>
    /// A ExchangeTextResourceBootstrapper object.
    /// 
    /// @version v1.0
    /// @since 01/12/2010
    /// @since 01/12/2010 - Created
    /// </summary>
    public sealed class ExchangeTextResourceBootstrapper : EnterpriseTextResourceBootstrapper
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExchangeTextResourceBootstrapper"/> class.
        /// </summary>
        public ExchangeTextResourceBootstrapper()
        {
        }

        /// <summary>
        /// Runs the bootstrapper.
        /// </summary>
        public override void RunBootstrapper()
        {
            // The cultures are passed as Windows LCIDs. Their order is the order handed to
            // TextResource.
            TextResource.ResourcePathInitializer resourcePathInitializer = TextResource.Initialize(
                Configuration.InstallationPath,
                new int[]
                {
                    2057, 1031, 1043, 1036, 3082, 1030
                },
                null
            );

            // Server text lives under a per-partner folder, so each white-label build loads its
            // own strings. This path must be added before the base bootstrapper runs.
            resourcePathInitializer.AddResourcePath(@"App\Resources\SFEXSRV\" + WhitelabelConfiguration.PartnerID + @"\Text\", TextResource.TextResourceItem.TextResourceTypeEnum.Server);

            /* Initialize PellaLor Enterprise */
            base.RunBootstrapper(resourcePathInitializer);
        }
    }
}
