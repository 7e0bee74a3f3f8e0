using System.Collections.Specialized;
using PellaLor.Enterprise.Web.Text;


namespace PellaLor.Enterprise.Filters 
{
	/// <summary>
	/// Configuration of filter preferences for a specific user
	/// </summary>
	public class TrustedSenderFilterUserAdmin : SPAMfilterUserAdmin
	{
		/// <summary>
		/// The default text strings for the Trusted Sender filter
		/// </summary>
		internal static readonly string[] TEXT = TrustedSenderFilter.TEXT;

		#region public and proteced properties 
		/// <summary>
		/// Section name used to look up localized texts. The numeric ids below index both the
		/// resource section and the fallback TEXT array.
		/// </summary>
		internal const string TEXT_SECTION = "TrustedSenderFilter";

		/// <summary>
		/// The description of the module.
		/// </summary>
		public override string ModuleDescription 
		{
			get
			{ 
				// Falls back to TEXT[16] when no localized text exists for the language. TEXT must
				// have at least 19 entries for ids 16 to 18.
				return TextResourceBase.GetText( LanguageID, TEXT_SECTION, 16, TEXT[16] );
			}
		}

		/// <summary>
		/// The full name of the module.
		/// </summary>
		public override string ModuleFullName
		{ 
			get 
			{ 
				return TextResourceBase.GetText( LanguageID, TEXT_SECTION, 17, TEXT[17] ); 
			} 
		}
		
		/// <summary>
		/// Text to be shown when no user configuration is available.
		/// </summary>
		protected override string NoUserConfigurationAvailableText 
		{
			get 
			{ 
				return TextResourceBase.GetText( LanguageID, TEXT_SECTION, 18, TEXT[18] ); 
			}
		}
		#endregion

		#region constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="TrustedSenderFilterUserAdmin"> Trusted Sender filter user
		/// admin</see> class.
		/// </summary>
		/// <param name="userSettings">The settings for current user</param>
		public TrustedSenderFilterUserAdmin( StringDictionary userSettings ) : base( userSettings ) {}

		#endregion
	}
}
