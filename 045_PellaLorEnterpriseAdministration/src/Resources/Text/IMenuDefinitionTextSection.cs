/*
 * Text-section contract that names its section and returns a text looked up by language ID and
 * text ID.
 */
using PellaLor.Enterprise.Resources.Text;

namespace PellaLor.Enterprise.Administration.Resources.Text
{
    public interface IMenuDefinitionTextSection : IEnterpriseTextSection
    {
        #region methods
        string TextSection { get; }

        string GetText(int languageID, int textID);
        #endregion methods
    }
}
