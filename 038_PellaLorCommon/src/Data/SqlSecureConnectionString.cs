using System;
using System.Data.SqlClient;
using System.Security;
using Microsoft.Win32;

namespace PellaLor.Common.Data
{
    /// <summary>
    /// The connection properties of the SQL Server database of a database type (server, database, and either the
    /// Windows login or a SQL Server login with its password), stored under the product's registry root
    /// (<c>Database\&lt;type&gt;</c>, the password encrypted) and kept in memory with the password as a secure string;
    /// it builds the connection string that the SQL Server data providers connect with.
    /// </summary>
    public sealed class SqlSecureConnectionString : IDisposable
    {
        private readonly DatabaseTypeEnum _databaseType;
        private SecureString _password = new SecureString();

        /// <summary>
        /// Creates the connection properties of the database type; LoadFromStore reads the stored ones.
        /// </summary>
        public SqlSecureConnectionString(DatabaseTypeEnum databaseType)
        {
            _databaseType = databaseType;
            this.IntegratedSecurity = true;
            this.LoadFromStore();
        }

        public string Server { get; set; }
        public string Database { get; set; }
        public bool IntegratedSecurity { get; set; }
        public string UserID { get; set; }

        /// <summary>
        /// Sets the password of the SQL Server login.
        /// </summary>
        public void SetPassword(string password)
        {
            _password.Dispose();
            _password = Conversion.ConvertToSecureString(password ?? string.Empty);
        }

        private string StoreKeyPath
        {
            get { return WhitelabelConfiguration.RegistryRootPath + @"Database\" + _databaseType; }
        }

        /// <summary>
        /// Reads the stored connection properties; false when none are stored.
        /// </summary>
        public bool LoadFromStore()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(this.StoreKeyPath))
            {
                if (key == null || String.IsNullOrEmpty(key.GetValue("Server") as string))
                {
                    return false;
                }
                this.Server = key.GetValue("Server") as string;
                this.Database = key.GetValue("Database") as string;
                this.IntegratedSecurity = !"False".Equals(key.GetValue("IntegratedSecurity") as string, StringComparison.OrdinalIgnoreCase);
                this.UserID = key.GetValue("UserID") as string;
                string password = key.GetValue("Password") as string;
                this.SetPassword(String.IsNullOrEmpty(password) ? string.Empty : PellaLor.Common.Security.Cryptography.SymmetricDecryptStringSF(password, this.StoreKeyPath));
                return true;
            }
        }

        /// <summary>
        /// Stores the connection properties.
        /// </summary>
        public void SaveToStore()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(this.StoreKeyPath))
            {
                key.SetValue("Server", this.Server ?? string.Empty);
                key.SetValue("Database", this.Database ?? string.Empty);
                key.SetValue("IntegratedSecurity", this.IntegratedSecurity.ToString());
                key.SetValue("UserID", this.UserID ?? string.Empty);
                key.SetValue("Password", _password.Length == 0 ? string.Empty : PellaLor.Common.Security.Cryptography.SymmetricEncryptStringSF(Conversion.ConvertToUnsecureString(_password), this.StoreKeyPath));
            }
        }

        /// <summary>
        /// Builds the connection string.
        /// </summary>
        public string BuildConnectionString()
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = this.Server ?? string.Empty;
            builder.InitialCatalog = this.Database ?? string.Empty;
            builder.IntegratedSecurity = this.IntegratedSecurity;
            if (!this.IntegratedSecurity)
            {
                builder.UserID = this.UserID ?? string.Empty;
                builder.Password = Conversion.ConvertToUnsecureString(_password);
            }
            return builder.ConnectionString;
        }

        /// <summary>
        /// Opens and closes a connection with the connection properties.
        /// </summary>
        /// <param name="exception">The error message when it fails</param>
        /// <returns>True when the connection opened</returns>
        public bool TestConnection(out string exception)
        {
            exception = null;
            try
            {
                using (SqlConnection connection = new SqlConnection(this.BuildConnectionString()))
                {
                    connection.Open();
                }
                return true;
            }
            catch (Exception ex)
            {
                exception = ex.Message;
                return false;
            }
        }

        public void Dispose()
        {
            _password.Dispose();
        }
    }
}
