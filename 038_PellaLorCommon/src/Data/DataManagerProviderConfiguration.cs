using System;
using System.IO;
using System.Runtime.Serialization;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Common.Data
{
    /// <summary>
    /// The settings of a data manager (its GetSettings/SetSettings): the database type whose
    /// provider the data manager finds in the Data folder (DataProviderInfo). It is read from, and
    /// saved to, the product's section of the configuration file; saving it makes it the
    /// database type of the providers created afterwards.
    /// </summary>
    [Serializable]
    public abstract class DataManagerProviderConfiguration : Settings
    {
        private const uint VERSION = 1;

        private DatabaseTypeEnum _databaseType;

        /// <summary>
        /// Reads the database type from the configuration file; the current one when the file
        /// names none.
        /// </summary>
        protected DataManagerProviderConfiguration()
        {
            _databaseType = Configuration.DatabaseType;
            string fileName = ConfigurationFileName;
            if (FileHelper.FileExists(fileName))
            {
                using (ConfigurationFileManager configurationFile = new ConfigurationFileManager(fileName))
                {
                    _databaseType = (DatabaseTypeEnum)configurationFile.GetSection(ProviderConfigurationName)[0].GetByte("DatabaseType", (byte)_databaseType);
                }
            }
        }

        protected DataManagerProviderConfiguration(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The name of the configuration file's section that holds these settings.
        /// </summary>
        protected abstract string ProviderConfigurationName { get; }

        /// <summary>
        /// The module GUID of the provider an installation uses when it names none (that of the
        /// SQLite providers); the providers are found by their database type, whose default is SQLite.
        /// </summary>
        protected abstract Guid DefaultDataProvider { get; }

        /// <summary>
        /// The database type whose provider the data manager uses.
        /// </summary>
        public DatabaseTypeEnum DatabaseType
        {
            get { return _databaseType; }
            set { _databaseType = value; }
        }

        /// <summary>
        /// Writes the database type to the configuration file and makes it the one of the
        /// providers created from now on.
        /// </summary>
        public void SaveToConfigurationFile()
        {
            using (ConfigurationFileManager configurationFile = new ConfigurationFileManager(ConfigurationFileName))
            {
                configurationFile.GetSection(ProviderConfigurationName)[0].SetValue("DatabaseType", (byte)_databaseType);
            }
            Configuration.DatabaseType = _databaseType;
        }

        private static string ConfigurationFileName
        {
            get { return Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]); }
        }

        #region Serialization

        public override uint Version
        {
            get { return VERSION; }
        }

        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            writer.Write((byte)_databaseType);
        }

        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            _databaseType = (DatabaseTypeEnum)reader.ReadByte();
        }

        #endregion
    }
}
