namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// The names the Exchange edition's older diagnostics page gives the texts of <see cref="CommonPhrases"/> it reads as lists.
    /// </summary>
    public enum AdditionalMultipleEntries
    {
        // "Simple, Advanced": the tabs of a news panel
        NewsPanelTabValues_SimpleAdvanced = 200
    }
}
