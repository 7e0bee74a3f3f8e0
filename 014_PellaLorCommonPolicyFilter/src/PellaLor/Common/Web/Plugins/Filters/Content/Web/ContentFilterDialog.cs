/*
 * Web configuration dialog for the content filter, shared by its inbound, internal and outbound
 * variants. It supplies the dialog title, a two-entry localized string collection, and the
 * filled-in content template, all drawn from the content filter and common text resources. The
 * template's placeholders are filled by position, so the argument order in
 * PostProcessContentTemplate decides which text lands where.
 */
namespace PellaLor.Common.Web.Plugins.Filters.Content.Web
{
	using System;
	using System.Collections.Specialized;

	using PellaLor.Common.Policy.Filter.Content;
	using PellaLor.Common.Resources.Text;

	public sealed class ContentFilterDialog<TREQUESTCONTEXT> :
		MailFilterConfigurationDialog<TREQUESTCONTEXT>
		where TREQUESTCONTEXT : RequestHandlerContext
	{

		#region ---- Construction ----

		public
			ContentFilterDialog()
			: base("contentfilter", "contentfilter")
		{
		}

		#endregion

		#region ---- Overrides <MailFilterConfigurationDialog> ----

		public override Guid[] ModuleGuids
		{
			get
			{
				// Lists all three content filter variants, so this one dialog serves each of them.
				return new Guid[] { 
					PellaLor.Common.Policy.Filter.Content.Inbound.ContentFilter.MODULE_GUID, 
					PellaLor.Common.Policy.Filter.Content.Internal.ContentFilter.MODULE_GUID, 
					PellaLor.Common.Policy.Filter.Content.Outbound.ContentFilter.MODULE_GUID, };
			}
		}

		#endregion

		#region ---- MailFilterConfigurationDialog virtual method overloading ----

		protected override NameValueCollection InitializeI18(int languageID)
		{
			NameValueCollection rtn = new NameValueCollection();

			// Resource 28 must contain at least two '|' characters. The text before the first
			// becomes notDisplayable (trimmed), and the text between the first and second becomes
			// download (not trimmed): for example "A | B|C" gives "A" and " B". With fewer
			// separators IndexOf returns -1 and Substring throws.
			string s = ContentFilterTextResources.GetText(languageID, 28);
			int i = s.IndexOf('|');
			int j = s.IndexOf('|', i + 1);

			rtn["notDisplayable"] = s.Substring(0, i).Trim();
			rtn["download"] = s.Substring(i + 1, j - i - 1);

			return rtn;
		}

		protected override string InitializeTitleTemplate(int languageID)
		{
			return ContentFilterTextResources.GetText(languageID, 0);
		}

		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			// Forty-six arguments fill placeholders {0} to {45}, so inserting or removing one
			// shifts every later index in the template. Resource 18 must return at least four
			// strings, resource 19 at least five, and Int32.MinValue + 1 at least three, or the
			// indexing throws. The Int32.MinValue + 1 strings are passed in the order 1, 0, 2,
			// preceded by the literals 0, 1 and 2 respectively. Entry 2 of resource 18 and common
			// phrase 34 each appear twice.
			return string.Format(dialogTemplate,
			                     ContentFilterTextResources.GetMultipleStrings(languageID, 18)[0],
			                     ContentFilterTextResources.GetMultipleStrings(languageID, 18)[1],
			                     ContentFilterTextResources.GetMultipleStrings(languageID, 18)[2],
			                     ContentFilterTextResources.GetMultipleStrings(languageID, 18)[3],
			                     CommonPhrases.GetText(languageID, 31),
			                     ContentFilterTextResources.GetText(languageID, 30),
			                     0,
			                     ContentFilterTextResources.GetText(languageID, 2),
			                     1,
			                     ContentFilterTextResources.GetText(languageID, 3),
			                     ContentFilterTextResources.GetText(languageID, 20),
			                     ContentFilterTextResources.GetText(languageID, 21),
			                     ContentFilterTextResources.GetText(languageID, 22),
			                     ContentFilterTextResources.GetText(languageID, 23),
			                     ContentFilterTextResources.GetMultipleStrings(languageID, 19)[0],
			                     ContentFilterTextResources.GetMultipleStrings(languageID, 19)[1],
			                     ContentFilterTextResources.GetMultipleStrings(languageID, 19)[2],
			                     ContentFilterTextResources.GetMultipleStrings(languageID, 19)[3],
			                     ContentFilterTextResources.GetMultipleStrings(languageID, 19)[4],
			                     ContentFilterTextResources.GetText(languageID, 6),
			                     CommonPhrases.GetText(languageID, 37),
			                     ContentFilterTextResources.GetText(languageID, 24),
			                     ContentFilterTextResources.GetText(languageID, 7),
			                     0,
			                     ContentFilterTextResources.GetText(languageID, 4),
			                     1,
			                     ContentFilterTextResources.GetText(languageID, 5),
			                     ContentFilterTextResources.GetText(languageID, 16),
			                     ContentFilterTextResources.GetText(languageID, 17),
			                     ContentFilterTextResources.GetText(languageID, int.MinValue),
			                     0,
			                     ContentFilterTextResources.GetMultipleStrings(languageID, Int32.MinValue + 1)[1],
			                     1,
			                     ContentFilterTextResources.GetMultipleStrings(languageID, Int32.MinValue + 1)[0],
			                     2,
			                     ContentFilterTextResources.GetMultipleStrings(languageID, Int32.MinValue + 1)[2],
			                     ContentFilterTextResources.GetText(languageID, 8),
			                     ContentFilterTextResources.GetText(languageID, 10),
			                     ContentFilterTextResources.GetText(languageID, 9),
			                     CommonPhrases.GetText(languageID, 3),
			                     CommonPhrases.GetText(languageID, 34),
			                     ContentFilterTextResources.GetText(languageID, 25),
			                     ContentFilterTextResources.GetMultipleStrings(languageID, 18)[2],
			                     CommonPhrases.GetText(languageID, 34),
			                     ContentFilterTextResources.GetText(languageID, 0),
			                     ContentFilterTextResources.GetText(languageID, 34)
			                     );
		}

		#endregion
	}
}
