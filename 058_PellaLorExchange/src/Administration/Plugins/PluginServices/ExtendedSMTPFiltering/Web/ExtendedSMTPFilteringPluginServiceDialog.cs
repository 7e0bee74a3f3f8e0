/*
 * Supplies the localized parts of the extended SMTP filtering service's configuration dialog: the
 * module id, the title, a collection of named texts, and the filled-in content template. Each
 * method takes a language id and reads its strings from resource classes at call time. Nothing is
 * cached, so the tab-area list is looked up once in InitializeI18 and again in
 * PostProcessContentTemplate. The members are overrides, so the base configuration dialog, given
 * the key "extendedsmtpfiltering", is what calls them.
 */
using System;
using System.Collections.Specialized;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls.Datagrid.JSON;
using PellaLor.Common.Web.Dialogs;
using PellaLor.Enterprise.Administration.Dialogs;
using PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService;
using PellaLor.Exchange.Resources.Text;
using PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering;
using PellaLor.Common.Web.Plugins.PluginServices;
using PellaLor.Common.Web.Resources;
using PellaLor.Exchange.Administration.Plugins.PluginServices.ExtendedSMTPFiltering.Web.JSON;
using PellaLor.Enterprise.Administration.Pages.Configuration.Mailboxes.Datagrid;
using PellaLor.Common.Web.Plugins;
using PellaLor.Common.Web.Controls.Datagrid;
using PellaLor.Exchange.Administration.Plugins.PluginServices.ExtendedSMTPFiltering.Web.Datagrid;
using PellaLor.Enterprise.Administration.Resources.Text;
using System.Web.Services;
using System.Web;
using PellaLor.Common.Policy;
// the fullest copy of the service's texts (the derived texts it names), which the entry dialogs beside it use too
using ExtendedSMTPFilteringTextResource = PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.ExtendedSMTPFilteringTextResource;

namespace PellaLor.Exchange.Administration.Plugins.PluginServices.ExtendedSMTPFiltering.Web
{
	/// <summary>
	/// TREQUESTCONTEXT is passed to the base dialog unchanged, and the constraint requires it to be
	/// an EnterpriseDialogContext.
	/// </summary>
	public sealed class ExtendedSMTPFilteringPluginServiceDialog<TREQUESTCONTEXT> : PluginServiceConfigurationDialog<TREQUESTCONTEXT>
		where TREQUESTCONTEXT : EnterpriseDialogContext
	{
		/// <summary>
		/// The key given to the base is fixed, so every instance of this generic class shares it,
		/// whatever TREQUESTCONTEXT is.
		/// </summary>
		public ExtendedSMTPFilteringPluginServiceDialog()
			: base("extendedsmtpfiltering")
		{
		}

		#region PluginServiceDialog<TREQUESTCONTEXT> Members
		/// <summary>
		/// Each read builds a new one-element array, so a caller that changes the returned array
		/// does not affect later reads.
		/// </summary>
		public override Guid[] ModuleGuids
		{
			get { return new Guid[] { ExtendedSMTPFilteringServiceConstants.MODULE_GUID }; }
		}

		/// <summary>
		/// Builds a fresh collection on each call from the keys fixed here plus whatever the two
		/// AddCustomI18 helpers append, all in the requested language.
		/// </summary>
		protected override NameValueCollection InitializeI18(int languageID)
		{
			// Indexes 0, 2 and 3 are read, so the tab-area text needs at least four entries or
			// this throws IndexOutOfRangeException; index 1 gets no key in this collection.
			string[] mailboxTitles = ExtendedSMTPFilteringTextResource.GetMultipleEntryText(languageID, ExtendedSMTPFilteringTextResource.TextIDTabAreas);
			NameValueCollection nvc = new NameValueCollection();
			nvc.Add("intelligentrouting", mailboxTitles[0]);
			nvc.Add("catchallrouting", mailboxTitles[2]);
			nvc.Add("honeypotrouting", mailboxTitles[3]);
			nvc.Add("intelligentrouting_choose_mailboxes_title", ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDRestrictIntelligentRoutingToTheFollowingMailboxes));
			nvc.Add("choosemailbox", MailboxSearchControlTextResource.GetText(languageID, 0));
			// NameValueCollection.Add appends to an existing key instead of replacing it, so if
			// either helper adds a key already present, lookups return both values joined by a
			// comma.
			UserTypeTextManager.AddCustomI18(nvc, languageID);
			ExtendedSMTPFilteringDataGridTextResourceManager.AddCustomI18(nvc, languageID);
			return nvc;
		}

		/// <summary>
		/// The title is the module's full name in the given language, with no formatting applied.
		/// </summary>
		protected override string InitializeTitleTemplate(int languageID)
		{
			return ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDModuleFullName);
		}

		/// <summary>
		/// Needs at least three heuristic-level entries and five user-type entries, since indexes
		/// up to 2 and 4 are read.
		/// </summary>
		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			// Unlike InitializeI18, this also reads entries 1 and 4, so here the tab-area text
			// needs at least five entries.
			string[] mailboxTitles = ExtendedSMTPFilteringTextResource.GetMultipleEntryText(languageID, ExtendedSMTPFilteringTextResource.TextIDTabAreas);
			// The 45 arguments fill {0} to {44} by position, ending with the honeypot help at
			// {44}; adding or removing one shifts every later number, so the template must change
			// with the list. The integers 0, 1 and 2 land at {11}, {13} and {15}, each just before
			// the heuristic-level text of the same index at {12}, {14} and {16}. The user-type
			// entries go to {21} through {25} in the order 0, 1, 2, 4, 3. Because the template
			// passes through string.Format, literal braces in it must be doubled, and a
			// placeholder above {44} throws FormatException.
			return string.Format(
				dialogTemplate,
				mailboxTitles[0],
				mailboxTitles[1],
				mailboxTitles[2],
				mailboxTitles[3],
				ExchangeMenuDefinitionTextResources.GetTextStatic(languageID, ExchangeMenuDefinitionTextResources.TextIDStatistics),
				mailboxTitles[4],
				ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDIntelligentRoutingHeader),
				ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDIntelligentRoutingEnableHeader),
				ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDIntelligentRoutingShouldBeUsed),
				ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDHeuristicsHeader),
				ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDIntelligentRoutingHowThoroughShouldTheSearchForAMailboxBe),
				0,
				ExtendedSMTPFilteringTextResource.GetMultipleEntryText(languageID, ExtendedSMTPFilteringTextResource.TextIDHeuristicLevels)[0],
				1,
				ExtendedSMTPFilteringTextResource.GetMultipleEntryText(languageID, ExtendedSMTPFilteringTextResource.TextIDHeuristicLevels)[1],
				2,
				ExtendedSMTPFilteringTextResource.GetMultipleEntryText(languageID, ExtendedSMTPFilteringTextResource.TextIDHeuristicLevels)[2],
				ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDGreylistingHeader),
				ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDGreylistingUseGreylistingToMinimizeUnwantedContent),
				ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDRestrictToUserStatesHeader),
				ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDRestrictIntelligentRoutingToTheFollowingUserStates),
				ExtendedSMTPFilteringTextResource.GetMultipleEntryText(languageID, ExtendedSMTPFilteringTextResource.TextIDUserTypes)[0],
				ExtendedSMTPFilteringTextResource.GetMultipleEntryText(languageID, ExtendedSMTPFilteringTextResource.TextIDUserTypes)[1],
				ExtendedSMTPFilteringTextResource.GetMultipleEntryText(languageID, ExtendedSMTPFilteringTextResource.TextIDUserTypes)[2],
				ExtendedSMTPFilteringTextResource.GetMultipleEntryText(languageID, ExtendedSMTPFilteringTextResource.TextIDUserTypes)[4],
				ExtendedSMTPFilteringTextResource.GetMultipleEntryText(languageID, ExtendedSMTPFilteringTextResource.TextIDUserTypes)[3],
				CommonPhrases.GetText(languageID, 70),
				ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDHoneypotHeader),
				ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDHoneypotEnableHeader),
				ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDShouldHoneypotBeEnabledToFightUnwantedContent),
				ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDSuppressNDREnableHeader),
				ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDSuppressSendingNDRMessagesForBlockedEmails),
				ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDWildcardAddressHeader),
				ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDWildcardAddressEnableHeader),
				ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDShouldDynamicAddressingBeUsed),
				ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDConfigureWildcardAddress),
				ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDAddNewWildcardAddressMailbox),
				ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDCatchAllHeader),
				ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDCatchAllEnableHeader),
				ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDShouldCatchAllBeUsed),
				ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDConfigureCatchAllMailbox),
				ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDAddNewCatchAllMailbox),
				ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDIntelligentRoutingHelp),
				ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDCatchAllHelp),
				ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDHoneypotHelp)
				);
		}

		#endregion
	}
}
