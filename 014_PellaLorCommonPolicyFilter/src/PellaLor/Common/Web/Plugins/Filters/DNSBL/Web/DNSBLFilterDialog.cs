/*
 * Web configuration dialog for the DNSBL filter, registered only under the inbound filter's module
 * GUID. Its title and template text come from the DNSBL and common text resources.
 */
namespace PellaLor.Common.Web.Plugins.Filters.DNSBL.Web
{
	using System;

	using PellaLor.Common.Policy.Filter.DNSBL;
	using PellaLor.Common.Policy.Filter.DNSBL.Inbound;
	using PellaLor.Common.Resources.Text;

	public sealed class DNSBLFilterDialog<TREQUESTCONTEXT> :
		MailFilterConfigurationDialog<TREQUESTCONTEXT>
		where TREQUESTCONTEXT : RequestHandlerContext
	{

		#region ---- Construction ----

		public
			DNSBLFilterDialog()
			: base("dnsblfilter", "dnsblfilter")
		{
		}

		#endregion

		#region ---- Overrides <MailFilterConfigurationDialog> ----

		public override Guid[] ModuleGuids
		{
			get { return new Guid[] { DNSBLFilter.MODULE_GUID }; }
		}

		protected override string InitializeTitleTemplate(int languageID)
		{
			return DNSBLFilterTextResource.GetText(languageID, 0);
		}

		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			// The eleven arguments fill {0} to {10} by position. DNSBL text 0, which is also the
			// title, is passed again at {9}.
			return string.Format(dialogTemplate,
			                     CommonPhrases.GetText(languageID, 37),
			                     CommonPhrases.GetText(languageID, 31),
			                     DNSBLFilterTextResource.GetText(languageID, 4),
			                     DNSBLFilterTextResource.GetText(languageID, 5),
			                     DNSBLFilterTextResource.GetText(languageID, 2),
			                     CommonPhrases.GetText(languageID, 3),
			                     CommonPhrases.GetText(languageID, 32),
			                     CommonPhrases.GetText(languageID, 33),
			                     CommonPhrases.GetText(languageID, 34),
			                     DNSBLFilterTextResource.GetText(languageID, 0),
			                     DNSBLFilterTextResource.GetText(languageID, 3)
			                     );
		}
		#endregion
	}
}
