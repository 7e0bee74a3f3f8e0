/*
 * Maps the numeric text IDs of the search control's labels and match options to display strings
 * for a given language. GetText passes the section name, the ID and a built-in English string to
 * TextResource.GetText. The English string is found by using the ID as an index into TEXT, so each
 * ID constant must equal the position of its string in that array.
 */
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Web.Controls.Resources.Text
{
	internal static class BaseSearchControlTextResource
	{
		private const string TEXT_SECTION = "CommonSearchControl";

		internal const int TextIDSearchInField = 0;
		internal const int TextIDWhereField = 1;
		internal const int TextIDSearchFor = 2;
		internal const int TextIDEquals = 3;
		internal const int TextIDStartsWidth = 4;
		internal const int TextIDEndsWidth = 5;
		internal const int TextIDContains = 6;
		internal const int TextIDEnterSearchCriteria = 7;

		// The names the search control of the common web controls gives the same texts (by the dialog item they fill).
		internal const int D0_SearchInText = TextIDSearchInField;
		/// <summary>
		/// Each D-prefixed constant has the same value as a TextID constant, so both names index
		/// the same TEXT entry and the same stored translation.
		/// </summary>
		internal const int D1_WhereText = TextIDWhereField;
		internal const int D2_SearchForText = TextIDSearchFor;
		internal const int D3_WhereFieldEqualsText = TextIDEquals;
		internal const int D4_WhereFieldStartsWithText = TextIDStartsWidth;
		internal const int D5_WhereFieldEndsWithText = TextIDEndsWidth;
		internal const int D6_WhereFieldContainingText = TextIDContains;
		internal const int D7_TxtSearchForText = TextIDEnterSearchCriteria;

		/// <summary>
		/// The order must follow the ID constants: index 4 is "Starts with" because
		/// TextIDStartsWidth is 4.
		/// </summary>
		private static readonly string[] TEXT =
		{
			/* 0 TextIDSearchInField */"Search in field",
			/* 1 TextIDWhereField */"Where field",
			/* 2 TextIDSearchFor */"Search for",
			/* 3 TextIDEquals */"Equals",
			/* 4 TextIDStartsWidth */"Starts with",
			/* 5 TextIDEndsWidth */"Ends with",
			/* 6 TextIDContains */"Contains",
			/* 7 TextIDEnterSearchCriteria */"Enter search criteria"
		};

		internal static string GetText(int languageId, int textID)
		{
			// TEXT[textID] is evaluated before TextResource.GetText is called, so an ID outside 0
			// to 7 throws IndexOutOfRangeException here.
			return TextResource.GetText(languageId, TEXT_SECTION, textID, TEXT[textID]);
		}
	}
}
