/*
 * Describes the Content filter to the host: its default global settings, the web control that
 * administers them, its default filter order, the result types it can produce, and localized title
 * and description texts. The class is serializable through both a custom reader and the .NET
 * serialization constructor.
 */
using System;
using System.Runtime.Serialization;

using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Common.Policy.Filter.Content
{
	[Serializable()]
	public sealed class ContentFilterInformationProvider
		: MailFilterInformationProviderBase
	{
		public ContentFilterInformationProvider()
			: base()
		{ }

		/// <summary>
		/// Used by the Inbound, Internal and Outbound filters to bind one direction and one module
		/// GUID.
		/// </summary>
		internal ContentFilterInformationProvider(MailDirectionEnum mailDirection, Guid filterGuid)
			: base(mailDirection, filterGuid)
		{ }

		public ContentFilterInformationProvider(IO.Serialization.SerializationReader reader)
			: base(reader)
		{ }

		/// <summary>
		/// Constructor required by .NET serialization for a [Serializable] type; it restores the
		/// state through the base class.
		/// </summary>
		private ContentFilterInformationProvider(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }

		#region Overrides
		#region Common Methods
		/// <summary>
		/// Each call returns a new settings object.
		/// </summary>
		public override IMailFilterSettings CreateDefaultGlobalSettings()
		{
			return new ContentFilterSettings();
		}

		/// <summary>
		/// The administration control of the filter's settings in a policy.
		/// </summary>
		public override Type WebGlobalSettingsAdministration
		{
			get { return typeof(PellaLor.Common.Policy.Filter.Content.Web.ContentFilterAdministration); }
		}

		/// <summary>
		/// The host uses this value as the filter's default position among filters.
		/// </summary>
		public override int DefaultFilterOrder
		{
			get
			{
				return 2000;
			}
		}

		public override MailFilterProcessingResultTypeEnum ProcessingResultTypes
		{
			get
			{
				// Matches _FilterMessageCallback, which can deny or whitelist a message.
				return MailFilterProcessingResultTypeEnum.Denied | MailFilterProcessingResultTypeEnum.Allowed;
			}
		}
		#endregion Common Methods
		#region Multi Language Support
		public override string GetMailFilterTitle(int languageID)
		{
			return ContentFilterTextResources.GetText(languageID, 0);
		}

		public override string GetMailFilterDescription(int languageID)
		{
			return ContentFilterTextResources.GetText(languageID, 1);
		}
		#endregion Multi Language Support
		#endregion Overrides
	}
}
