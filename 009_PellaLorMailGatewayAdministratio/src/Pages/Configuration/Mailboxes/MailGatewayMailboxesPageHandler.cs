/*
 * Renders the mailboxes configuration page and chooses its action buttons by the installation's
 * user directory type. ProcessRequestCallback loads the base HTML template, builds a button row,
 * merges it into the bottom template and appends the page script. GetBrowserCacheValues builds an
 * ETag from the page name, the language and whether the internal database directory is used, so a
 * cached page is reused only while these match. InitializeI18 adds two delete-related texts to the
 * base i18n collection.
 */
using System;
using System.Collections.Specialized;
using PellaLor.Common;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Enterprise;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.Pages;
using PellaLor.Enterprise.Administration.Pages.Configuration.Mailboxes;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.MailGateway.Administration.Pages.Configuration.Mailboxes {
	/// <summary>Implements the mailboxes page.</summary>
	internal sealed class MailGatewayMailboxesPageHandler : EnterpriseMailboxesPageHandler {
		#region Constructors

		/// <summary>Create an instance of this class.</summary>
		internal MailGatewayMailboxesPageHandler() : base() {}

		#endregion

		#region Methods and Properties

		/// <summary>Initialize i18n.</summary>
		/// <param name="languageID">The language ID.</param>
		/// <returns>Returns the initialized i18n.</returns>
		protected override NameValueCollection InitializeI18(int languageID) {
			// Starting from the base collection keeps the shared mailbox texts, so only the two
			// delete entries are added here.
			NameValueCollection texts = base.InitializeI18(languageID);
			texts.Add("DeleteMailboxes", EnterpriseMailboxesTextResources.GetText(languageID, 14));
			// Placeholder 0 of the common phrase is filled with two HTML line breaks, and
			// placeholders 1 and 2 with empty strings.
			texts.Add("DeleteAreYouSure", String.Format(CommonPhrases.GetText(languageID, CommonPhrases.DeleteAreYouSure), "<br/><br/>", "", ""));
			return texts;
		}

		/// <summary>Callback to process the request.</summary>
		/// <param name="handlerContext">The enterprise page handler context.</param>
		/// <returns>Returns the HTTP error code.</returns>
		protected override HttpErrorCodeEnum ProcessRequestCallback(EnterprisePageHandlerContext handlerContext) {
			String htmlTemplate = GetHtmlTemplate(handlerContext);

			// Insert correct functions depending on whether active directory or internal database is used
			String buttons = String.Empty;
			// Only the two directory types below produce buttons. Any other type leaves buttons
			// empty, so the bottom template gets an empty button row.
			switch (EnterpriseCacheManager.GetInstallationDetails(true).UserDirectoryType) {
				case UserDirectoryTypeEnum.ActiveDirectory:
					// With Active Directory, only an enabled refresh button is rendered, using
					// mailbox text 12.
					buttons = String.Format("<div class='col-xs-12 text-right'>" +
						"<button class='btn btn-default' type='button' id='btnRefreshMailboxes'><span class='site-btn-icon site-icon site-icon-refresh' aria-hidden='true'></span>{0}</button>" +
					"</div>",
						EnterpriseMailboxesTextResources.GetText(handlerContext.LanguageID, 12));
					break;
					
				case UserDirectoryTypeEnum.InternalDatabase:
					// With the internal database, the create, delete and advanced configuration
					// buttons start disabled, while refresh stays enabled. Mailbox texts 3, 14 and
					// 12 and common phrase 175 fill placeholders 0 to 3 in that order.
					buttons = String.Format("<div class='col-xs-6'>" +
						"<button class='btn btn-default disabled' id='btnCreateNewMailbox'><span class='site-btn-icon site-icon site-icon-plus' aria-hidden='true'></span>{0}</button> " +
						"<button class='btn btn-default disabled' id='btnDeleteMailboxes'><span class='site-btn-icon site-icon site-icon-trash' aria-hidden='true'></span>{1}</button>" +
					"</div>" +
					"<div class='col-xs-6 text-right'>" +
						"<button class='btn btn-default' id='btnRefreshMailboxes'><span class='site-btn-icon site-icon site-icon-refresh' aria-hidden='true'></span>{2}</button> " +
						"<button class='btn btn-default disabled' id='btnAdvancedConfiguration'><span class='site-btn-icon site-icon site-icon-configuration' aria-hidden='true'></span>{3}</button>" +
					"</div>",
						EnterpriseMailboxesTextResources.GetText(handlerContext.LanguageID, 3),
						EnterpriseMailboxesTextResources.GetText(handlerContext.LanguageID, 14),
						EnterpriseMailboxesTextResources.GetText(handlerContext.LanguageID, 12),
						CommonPhrases.GetText(handlerContext.LanguageID, 175));
					break;
			}
			
			// Write stuff to context and return
			handlerContext.AppendHtml(FormatBottomTemplate(htmlTemplate, buttons));
			// The script comes from the base handler and is appended after the page markup.
			handlerContext.AppendCustomJavaScript(GetCustomJavaScript(handlerContext));
			return HttpErrorCodeEnum.OK;
		}

		/// <summary>Returns information about the caching of the page.</summary>
		/// <param name="handlerContext">The current enterprise page handler context.</param>
		/// <param name="etag">Outputs an ETag for caching.</param>
		/// <param name="secondsInCache">Outputs the number of seconds to store the content in the client cache.</param>
		protected override void GetBrowserCacheValues(EnterprisePageHandlerContext handlerContext, out String etag, out Int32 secondsInCache) {
			// This reads the same installation details as ProcessRequestCallback, so the ETag
			// follows the directory type that decides which buttons are rendered.
			UserDirectoryTypeEnum userDirectory = EnterpriseCacheManager.GetInstallationDetails(true).UserDirectoryType;
			
			// Get ETag and seconds used to keep the page in client cache
			etag = new EtagBuilder(Name)
				.Append(userDirectory == UserDirectoryTypeEnum.InternalDatabase)
				.Append(handlerContext.LanguageID)
				.ToString();
			// The seconds value is set to Int32.MinValue rather than a positive duration; how it
			// is applied is left to the base handler.
			secondsInCache = Int32.MinValue;
		}
		
		/// <summary>Returns a boolean value indicating whether or not to include the bottom template.</summary>
		protected override Boolean IncludeBottomTemplate { get { return true; } }
		#endregion
	}
}
