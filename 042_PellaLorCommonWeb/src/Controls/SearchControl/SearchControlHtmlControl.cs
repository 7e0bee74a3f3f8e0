/*
 * Base for search controls. A subclass supplies its localized search field names, which
 * InitializeI18 publishes as a count plus indexed entries. PostProcessContentTemplate fills the
 * dialog template with where-type codes, each paired with its localized label.
 */
using System;
using System.Collections.Specialized;
using PellaLor.Common.Web.Controls.JSON;
using PellaLor.Common.Web.Controls.Resources.Text;

namespace PellaLor.Common.Web.Controls.SearchControl {
	public abstract class SearchControlHtmlControl<TREQUESTCONTEXT> : BaseHtmlControl<TREQUESTCONTEXT>
		where TREQUESTCONTEXT : RequestHandlerContext {

		protected SearchControlHtmlControl(String name)
			: base(name, "searchcontrol") {
		}

		protected abstract String[] GetSearchFields(Int32 languageID);

		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID) {
			// Placeholders {0} to {7} take four pairs of where-type value and label, and {8} takes
			// one more text. A template that refers to an index above 8 makes String.Format throw
			// FormatException.
			return String.Format(
				dialogTemplate,
				(int)SearchControlWhereTypeEnum.OnlyWholeWordsContains,
				BaseSearchControlTextResource.GetText(languageID, 4),
				(int)SearchControlWhereTypeEnum.NotContains,
				BaseSearchControlTextResource.GetText(languageID, 5),
				(int)SearchControlWhereTypeEnum.OnlyBeginsWithContains,
				BaseSearchControlTextResource.GetText(languageID, 6),
				(int)SearchControlWhereTypeEnum.Contains,
				BaseSearchControlTextResource.GetText(languageID, 3),
				BaseSearchControlTextResource.GetText(languageID, 7)
			);
		}

		protected override NameValueCollection InitializeI18(int languageID) {

			NameValueCollection result = new NameValueCollection();
			String[] searchFields = GetSearchFields(languageID);

			int searchFieldCount = searchFields.Length;
			// For example, three fields give fieldcount "3" and keys field0, field1 and field2.
			// The invariant culture keeps the count free of locale formatting.
			result.Add("fieldcount", searchFieldCount.ToString(System.Globalization.CultureInfo.InvariantCulture));

			for (int i = 0; i != searchFieldCount; i++) {
				result.Add("field" + i, searchFields[i]);
			}

			return result;
		}
	}
}
