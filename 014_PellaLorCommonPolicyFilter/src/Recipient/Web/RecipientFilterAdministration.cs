/*
 * Reuses the whole sender filter admin panel for the recipient filter. It only swaps in
 * recipient-specific name and description texts taken from the sender filter's text resource.
 */
using System.Web.UI.WebControls;

using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Policy.Filter.Sender.Web;

namespace PellaLor.Common.Policy.Filter.Recipient.Web
{
	public sealed class RecipientFilterAdministration : SenderFilterAdministration
	{
		public RecipientFilterAdministration()
			: base()
		{ }

		public RecipientFilterAdministration(ISettings settings)
			: base(settings)
		{ }

		#region - Public Properties -
		public override string ModuleDescription
		{
			get
			{
				return Sender.SenderFilterTextResource.GetText(base.LanguageID, 44);
			}
		}

		public override string ModuleFullName
		{
			get
			{
				return Sender.SenderFilterTextResource.GetText(base.LanguageID, 43);
			}
		}
		#endregion
	}
}
