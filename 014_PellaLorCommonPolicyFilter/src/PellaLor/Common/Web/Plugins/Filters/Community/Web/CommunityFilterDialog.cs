/*
 * Provides the web configuration dialog shared by the inbound, internal and outbound Community
 * filters. It supplies their three module GUIDs and the localized title. It also fills the dialog
 * template's placeholders with localized texts and fixed values.
 */
using System;

using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Plugins;

namespace PellaLor.Common.Web.Plugins.Filters.Community.Web
{
	public sealed class CommunityFilterDialog<TREQUESTCONTEXT>
		: MailFilterConfigurationDialog<TREQUESTCONTEXT>
		where TREQUESTCONTEXT : RequestHandlerContext
	{
		public CommunityFilterDialog()
			: base("communityfilter", "communityfilter")
		{ }

		/// <summary>
		/// A new array on every call lists each filter variant this dialog configures.
		/// </summary>
		public override Guid[] ModuleGuids
		{
			get
			{
				return new Guid[]
					{
						PellaLor.Common.Policy.Filter.Community.Inbound.CommunityFilter.MODULE_GUID
					,	PellaLor.Common.Policy.Filter.Community.Internal.CommunityFilter.MODULE_GUID
					,	PellaLor.Common.Policy.Filter.Community.Outbound.CommunityFilter.MODULE_GUID
					};
			}
		}

		protected override string InitializeTitleTemplate(int languageID)
		{
			return PellaLor.Common.Policy.Filter.Community.CommunityFilterTextResource.GetText(languageID, 0);
		}

		/// <summary>
		/// Arguments are positional and fill placeholders {0} through {26}, so any change to their
		/// order or count must be matched in the template.
		/// </summary>
		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			// Formatting the resource text with "|" marks where its {0} sits; the text is then
			// split there into the parts before and after the bar. The resource must contain a {0}
			// placeholder, because otherwise IndexOf returns -1 and Substring throws.
			string cfsmmf_SplitPattern = string.Format(PellaLor.Common.Policy.Filter.Community.CommunityFilterTextResource.GetText(languageID, 14), "|");
			int cfsmmf_SplitPatternPosition = cfsmmf_SplitPattern.IndexOf('|');
			string cfsmthf_SplitPattern = string.Format(PellaLor.Common.Policy.Filter.Community.CommunityFilterTextResource.GetText(languageID, 10), "|");
			int cfsmthf_SplitPatternPosition = cfsmthf_SplitPattern.IndexOf('|');

			// The negative resource indices built from int.MinValue are passed through unchanged,
			// and each split pattern supplies two consecutive arguments.
			return string.Format(dialogTemplate
					,	PellaLor.Common.Resources.Text.CommonPhrases.GetText(languageID, 37)
					,	PellaLor.Common.Resources.Text.CommonPhrases.GetText(languageID, 31)
					,	PellaLor.Common.Policy.Filter.Community.CommunityFilterTextResource.GetText(languageID, int.MinValue + 00)
					,	PellaLor.Common.Policy.Filter.Community.CommunityFilterTextResource.GetText(languageID, int.MinValue + 01)
					,	PellaLor.Common.Policy.Filter.Community.CommunityFilterTextResource.GetText(languageID, 02)
					,	PellaLor.Common.Policy.Filter.Community.CommunityFilterTextResource.GetText(languageID, 03)
					,	PellaLor.Common.Policy.Filter.Community.CommunityFilterTextResource.GetText(languageID, 04)
					,	PellaLor.Common.Policy.Filter.Community.CommunityFilterTextResource.GetText(languageID, 05)
					,	PellaLor.Common.Policy.Filter.Community.CommunityFilterTextResource.GetText(languageID, 06)
					,	PellaLor.Common.Policy.Filter.Community.CommunityFilterTextResource.GetText(languageID, 07)
					,	0
					,	90
					,	70
					,	51
					,	30
					,	10
					,	PellaLor.Common.Policy.Filter.Community.CommunityFilterTextResource.GetText(languageID, 0)
					,	PellaLor.Common.Policy.Filter.Community.CommunityFilterTextResource.GetText(languageID, 13)
					,	cfsmmf_SplitPattern.Substring(0, cfsmmf_SplitPatternPosition)
					,	cfsmmf_SplitPattern.Substring(cfsmmf_SplitPatternPosition + 1)
					,	PellaLor.Common.Policy.Filter.Community.CommunityFilterTextResource.GetText(languageID, int.MinValue + 02)
					,	PellaLor.Common.Policy.Filter.Community.CommunityFilterTextResource.GetText(languageID, int.MinValue + 03)
					,	(byte)0
					,	PellaLor.Common.Policy.Filter.Community.CommunityFilterTextResource.GetText(languageID, 9)
					,	(byte)1
					,	cfsmthf_SplitPattern.Substring(0, cfsmthf_SplitPatternPosition)
					,	cfsmthf_SplitPattern.Substring(cfsmthf_SplitPatternPosition + 1));
		}
	}
}
