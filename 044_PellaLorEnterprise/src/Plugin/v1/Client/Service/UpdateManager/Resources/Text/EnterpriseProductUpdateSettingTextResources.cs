using System;
using PellaLor.Common;
using PellaLor.Common.Resources.Text;
using PellaLor.Enterprise.Resources.Text;


namespace PellaLor.Enterprise.Plugin.v1.Client.Service.UpdateManager.Resources.Text
{
	/// <summary>
	/// Contains all texts for the update engine, ie for the resource <see cref="PellaLor.Common.Resources.Text.TextResource"/>
	/// </summary>
	internal sealed class EnterpriseProductUpdateSettingTextResources : IEnterpriseTextSection
	{
		#region C# Constants (3)

		/// <summary>
		/// Section name for stored translations; renaming it loses them.
		/// </summary>
		private const string TEXT_SECTION = "EnterpriseProductUpdateSettingTextResources";
		/// <summary>
		/// The IDs index TEXT directly, so only 0 and 1 are valid.
		/// </summary>
		internal const int TextIDUpdateModuleFullName = 0;
		internal const int TextIDUpdateModuleFullDescription = 1;
		#endregion C# Constants

		#region C# Fields (1)

		private static readonly string[] TEXT = new string[]{
			"|SOLUTIONNAME| product update"
			, "Handles update of |SOLUTIONNAME|"
			};
		#endregion C# Fields

		#region C# Methods (1)

		/// <summary>
		/// Gets the specific text according to language selected.
		/// </summary>
		/// <param name="languageID">The language ID.</param>
		/// <param name="textID">The text ID.</param>
		/// <returns>Returns the specific text according to language selected.</returns>
		internal static string GetText(int languageID, int textID)
		{
			// The English text is the fallback when no translation exists. Both strings use a pipe
			// token with no numbered placeholder, so String.Format leaves them as they are.
			string retval = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
			switch (textID)
			{
				case TextIDUpdateModuleFullName:
					retval = String.Format(retval, WhitelabelConfiguration.ProductName);
					break;
				case TextIDUpdateModuleFullDescription:
					retval = String.Format(retval, WhitelabelConfiguration.ProductName);
					break;                
				default:
					break;
			}
			return retval;
		}
		#endregion C# Methods

		#region C# Constructors (1)

		/// <summary>
		/// Initializes a new instance of the <see cref="EnterpriseProductUpdateSettingTextResources"/> class
		/// </summary>
		private EnterpriseProductUpdateSettingTextResources()
		{
			;
		}
		#endregion C# Constructors
	}
}
