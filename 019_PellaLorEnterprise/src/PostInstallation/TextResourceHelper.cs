using PellaLor.Enterprise.Web;
using PellaLor.Enterprise.Web.Text;

namespace PellaLor.Enterprise.PostInstallation
{
    public class TextResourceHelper
    {
        /// <summary>
        /// Falls back to defaultValue when the language has no text for this section and id.
        /// </summary>
        public static string GetTextResource(string section, int id, string defaultValue)
        {
            // Gets the user's culture.

            System.Globalization.CultureInfo cinfo =
            System.Threading.Thread.CurrentThread.CurrentCulture;
            // Only the two-letter ISO language is used, so regional variants of one language share
            // the same text lookup.
            string culture = cinfo.TwoLetterISOLanguageName;

            // Gets the culture's language id.
            int languageID = TextResourceBase.GetLanguageID(culture);

            // Gets the text in selected language.
            string selectedText = TextResourceBase.GetText(languageID, section, id, defaultValue);

            // Returns the text.
            return selectedText;
        }
    }
}
