/*
 * Describes the DNSBL filter to the plugin host: its default settings, its web administration
 * control, its default ordering, and its localized title and description. The serialization
 * constructors pass straight to the base class, which also receives the mail direction and filter
 * GUID.
 */
namespace PellaLor.Common.Policy.Filter.DNSBL
{
	using System;
	using System.Runtime.Serialization;

	using PellaLor.Common.Plugin.v1;
	using PellaLor.Common.Plugin.v1.Client.Filter;
	using PellaLor.Common.IO.Serialization;

	[Serializable]
	public sealed class DNSBLFilterInformationProvider : MailFilterInformationProviderBase
	{
		public DNSBLFilterInformationProvider()
		{
		}

		internal DNSBLFilterInformationProvider(MailDirectionEnum mailDirection, Guid filterGuid)
			: base(mailDirection, filterGuid)
		{
		}

		public DNSBLFilterInformationProvider(SerializationReader reader)
			: base(reader)
		{
		}

		DNSBLFilterInformationProvider(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public override IMailFilterSettings CreateDefaultGlobalSettings()
		{
			return new DNSBLFilterSettings();
		}

		/// <summary>
		/// The administration control of the filter's settings in a policy.
		/// </summary>
		public override Type WebGlobalSettingsAdministration
		{
			get { return typeof(PellaLor.Common.Policy.Filter.DNSBL.Web.DNSBLFilterAdministration); }
		}

		public override int DefaultFilterOrder
		{
			// Evaluates to 4500.
			get { return unchecked(1000 * 4 + 500); }
		}

		/// <summary>
		/// Text indexes 0 and 1 are the same ones DNSBLFilterBase uses for the module name and
		/// description.
		/// </summary>
		public override string GetMailFilterTitle(int languageID)
		{
			return DNSBLFilterTextResource.GetText(languageID, 0);
		}

		public override string GetMailFilterDescription(int languageID)
		{
			return DNSBLFilterTextResource.GetText(languageID, 1);
		}
	}
}
