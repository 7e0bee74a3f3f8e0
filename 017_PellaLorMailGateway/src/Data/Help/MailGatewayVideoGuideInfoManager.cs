/*
 * Provides the mail gateway's video guide manager, which relies entirely on the enterprise base.
 */
using System.Xml;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Enterprise.Data.Help;
using PellaLor.MailGateway.Data.Help;

namespace PellaLor.MailGateway.Data.Help
{
	/// <summary>
	/// Summary description for MailGatewayVideoGuideInfoManager.
	/// </summary>
	public sealed class MailGatewayVideoGuideInfoManager
		: EnterpriseVideoGuideInfoManager
	{
		#region Constructor(s)

		public MailGatewayVideoGuideInfoManager() : base()
		{
		}

		#endregion Constructor(s)

		#region Protected methods

		/// <summary>
		/// Adds no custom entries, so the list holds only what the base reads.
		/// </summary>
		protected override void ReadCustomEntries(XmlDocument doc, EnterpriseVideoGuideList rootList)
		{
		}

		#endregion Protected methods
	}
}
