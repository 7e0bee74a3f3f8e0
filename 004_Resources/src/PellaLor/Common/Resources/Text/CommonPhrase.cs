namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// The common phrases (<see cref="CommonPhrases"/>) under the names the Enterprise pages' title control (the enterprise administration's
    /// ContentTitleControl) gives them.
    /// </summary>
    public enum CommonPhrase
    {
        MoreInformation = 479
    }
}
