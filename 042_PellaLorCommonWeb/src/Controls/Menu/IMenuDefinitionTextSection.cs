/*
 * Menu text source that names its section and returns texts by language and id.
 */
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Web.Controls.Menu
{
    public interface IMenuDefinitionTextSection : ITextSection
    {
        string TextSection { get; }

        string GetText(int languageID, int textID);
    }
}
