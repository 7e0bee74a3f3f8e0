using System.Text;

namespace PellaLor.Common.Security
{
    /// <summary>
    /// The passwords of the database users: the stored form and new random ones.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class Password
    {
        private const string GENERATED_PASSWORD_CHARACTERS = "abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        private const int GENERATED_PASSWORD_LENGTH = 12;

        /// <summary>
        /// The form in which a database user's password is stored and compared: its SHA-256 hex
        /// digest, the same as the database user directory's EncryptPassword.
        /// </summary>
        public static string HashPassword(string password)
        {
            return Hashing.SHA256Hash(password);
        }

        /// <summary>
        /// A new password of twelve letters and digits from the cryptographic random number
        /// generator.
        /// </summary>
        public static string GeneratePassword()
        {
            SecureRandomNumber random = new SecureRandomNumber();
            StringBuilder password = new StringBuilder(GENERATED_PASSWORD_LENGTH);
            for (int index = 0; index != GENERATED_PASSWORD_LENGTH; index++)
            {
                password.Append(GENERATED_PASSWORD_CHARACTERS[random.Next(0, GENERATED_PASSWORD_CHARACTERS.Length)]);
            }
            return password.ToString();
        }
    }
}
