using PellaLor.Common.Resources.Text;
using PellaLor.Exchange.Resources.Text;

namespace PellaLor.Exchange.UserDirectory.ActiveDirectory.TestCases
{

	/// <summary>
	/// Static lookup of localized texts for the Active Directory test; instances are never created.
	/// </summary>
	internal sealed class ActiveDirectoryTestTextResources : IExchangeTextSection
	{
		#region IExchangeTextSection Members
		
		/// <summary>
		/// gets the text from text resource
		/// </summary>
		/// <param name="languageId"></param>
		/// <param name="textId"></param>
		/// <returns></returns>
		public static string GetText(int languageId, int textId)
		{
			// TEXT[textId] is the English fallback, indexed directly by the ID, so every ID needs
			// an entry at that exact position or the lookup throws.
			return TextResource.GetText(languageId, TEXT_SECTION, textId, TEXT[textId]);
		}
		#endregion

		//_ITextResource.cs text section constant - TEXT_SECTION must be unique 
		//within all text resources
		private const string TEXT_SECTION = "ExchangeActiveDirectoryTest";
		
		#region "constants" of item id's
		// FIRST item id's are "general" messages

		//_ITextResource.cs text resource item constants
		internal const int TEXT_ID_ACTIVE_DIRECTORY_TEST										= 0;
		/// <summary>
		/// IDs must stay contiguous from 0 and match the order of TEXT below; inserting one shifts
		/// every later fallback.
		/// </summary>
		internal const int TEXT_ID_TESTING_ACTIVE_DIRECTORY_ACCESSIBILITY						= 1;
		internal const int TEXT_ID_ACCESSIBILITY_SUCCESSFUL										= 2;
		internal const int TEXT_ID_FOUND_NUMBER_ACTIVE_DIRECTORY_USERS							= 3;
		internal const int TEXT_ID_FOUND_NUMBER_ACTIVE_DIRECTORY_PUBLIC_FOLDERS					= 4;
		internal const int TEXT_ID_FOUND_NUMBER_FILTER_ENABLED_USERS							= 5;
		internal const int TEXT_ID_FOUND_NUMBER_ANTIVIRUS_ENABLED_USERS							= 6;
		internal const int TEXT_ID_ACTIVE_DIRECTORY_ACCESSIBILITY_TEST_FAILED					= 7;
		internal const int TEXT_ID_ACTIVE_DIRECTORY_TEST_FAILED									= 8;
		internal const int TEXT_ID_ACTIVE_DIRECTORY_TEST_WARNING								= 9;
		internal const int TEXT_ID_ALL_ACTIVE_DIRECTORY_TESTS_FINISHED_SUCCESSFULLY				= 10;
		#endregion

		//private constructor for preventin construction of this class instance - there is no reason why should anyone create 
		//instance of this static class
		private ActiveDirectoryTestTextResources()
		{
		}

		//_ITextResource.cs _English text constants
		//_ITextResource.cs order of these constants must be synchronized 
		//with the one above !!! 
		static readonly string[] TEXT = new string[]{
		/*TEXT_ID_ACTIVE_DIRECTORY_TEST										*/"Active Directory Test",	
		/*TEXT_ID_TESTING_ACTIVE_DIRECTORY_ACCESSIBILITY					*/"Testing Active Directory accessibility",
		/*TEXT_ID_ACCESSIBILITY_SUCCESSFUL									*/"Accessibility successful",
		/*TEXT_ID_FOUND_NUMBER_ACTIVE_DIRECTORY_USERS						*/"Found |NUMBER| user(s)",
		/*TEXT_ID_FOUND_NUMBER_ACTIVE_DIRECTORY_PUBLIC_FOLDERS				*/"Found |NUMBER| public folder(s)",
		/*TEXT_ID_FOUND_NUMBER_FILTER_ENABLED_USERS							*/"Found |NUMBER| filter enabled user(s)",
		/*TEXT_ID_FOUND_NUMBER_ANTIVIRUS_ENABLED_USERS						*/"Found |NUMBER| antivirus enabled user(s)",
		/*TEXT_ID_ACTIVE_DIRECTORY_ACCESSIBILITY_TEST_FAILED				*/"Active Directory accessibility test failed",	
		/*TEXT_ID_ACTIVE_DIRECTORY_TEST_FAILED								*/"Active Directory Test failed",
		/*TEXT_ID_ACTIVE_DIRECTORY_TEST_WARNING								*/"Active Directory Test warning",
		/*TEXT_ID_ALL_ACTIVE_DIRECTORY_TESTS_FINISHED_SUCCESSFULLY			*/"All Active Directory tests finished successfully"
		}; 
	}

}
