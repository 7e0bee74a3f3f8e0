namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// The IDs of the common phrases (<see cref="CommonPhrases"/>) under the names the Mail Gateway's database directory
    /// gives them in its password reset mail: the usergroup the login belongs to, and the user name.
    /// </summary>
    public static class CommonPhrasesTextResource
    {
        public const int NTIdentity = 62;
        public const int Username = CommonPhrases.USERNAME;
    }
}
