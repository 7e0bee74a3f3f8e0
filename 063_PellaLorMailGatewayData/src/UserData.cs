namespace PellaLor.MailGateway.Data
{
    /// <summary>
    /// The user rows of the gateway's database.
    /// </summary>
    internal static class UserData
    {
        /// <summary>
        /// The kinds of a user's rows in EmailAddresses (typeID), as the SQLite provider writes them.
        /// </summary>
        internal enum EmailClass : byte
        {
            /// <summary>
            /// The user's primary address.
            /// </summary>
            Mail = 1,

            /// <summary>
            /// Another address of the user.
            /// </summary>
            Alias = 2
        }
    }
}
