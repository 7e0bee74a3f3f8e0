namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// The common phrases (<see cref="CommonPhrases"/>) under the names the Enterprise pages' title control (045's
    /// ContentTitleControl) gives them.
    /// </summary>
    public enum CommonPhrase
    {
        MoreInformation = 479
    }
}
