/*
 * Keeps per-user mail filter settings keyed by filter GUID, falling back to default settings that
 * are built once per GUID and shared by every instance. The map is written and read through the
 * serialization callbacks, and only data stored under the current version is read back. Set and
 * Delete change the map and raise the modified flag; Get reads the map and, on a miss, the shared
 * defaults cache.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Data;
using PellaLor.Common.Plugin.v1.Server;

namespace PellaLor.Common.Plugin.v1.Client.Filter
{
    /// <summary>
    /// Provides storage for settings on mail filter. The implementation
    /// is not thread-safe.
    /// </summary>
    [Serializable]
    public sealed class MailFilterUserSettingsMap : PellaLor.Common.Data.Settings
    {
        private const uint VERSION = 1;

        public const string EVENTTAG_MAILFILTERUSERSETTINGSMAP_UPDATED = "MAILFILTERUSERSETTINGSMAPUPDATED";

        /// <summary>
        /// Null until a setting is stored or a matching version is deserialized, so every method
        /// checks for null first.
        /// </summary>
        private Dictionary<Guid, IMailFilterUserSettings> _settingsMap;

        private bool _hasBeenModified = false;

        /// <summary>
        /// Static, so one cache serves all instances; every access goes through the lock in
        /// GetMailFilterUserSettings.
        /// </summary>
        private static readonly Dictionary<Guid, IMailFilterUserSettings> _defaultSettingsMap = new Dictionary<Guid, IMailFilterUserSettings>();

        public MailFilterUserSettingsMap()
        {
        }

        private MailFilterUserSettingsMap(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override void DeserializeObjectDataCallback(
            SerializationReaderProxy reader, uint version)
        {
            // On a version mismatch the map stays null, so every lookup falls back to defaults.
            if (VERSION == version)
            {
                this._settingsMap = reader.ReadDictionary<Guid, IMailFilterUserSettings>(null);
            }
        }

        public override void SerializeObjectDataCallback(
            PellaLor.Common.IO.Serialization.SerializationWriter writer)
        {
            writer.Write<Guid, IMailFilterUserSettings>(this._settingsMap);
        }

        public override uint Version
        {
            get { return VERSION; }
        }

        public IMailFilterUserSettings GetMailFilterUserSettings(
            Guid filterGUID)
        {
            IMailFilterUserSettings result = null;
            // A GUID missing from this map, or a null map, falls through to the shared defaults.
            if (this._settingsMap == null ||
                !this._settingsMap.TryGetValue(filterGUID, out result))
            {
                lock (_defaultSettingsMap)
                {
                    if (!_defaultSettingsMap.TryGetValue(filterGUID, out result))
                    {
                        // A temporary filter instance only supplies the default settings and is
                        // released right after.
                        IMailFilter theFilter =
                            PluginManager.Current.NewMailFilterInstance(filterGUID);
                        if (theFilter != null)
                        {
                            result =
                                theFilter.InformationProvider.
                                    CreateDefaultUserSettings();
                            PluginManager.Current.ReleaseInstanceOf<IMailFilterSettings>(
                                filterGUID, theFilter);
                            theFilter = null;
                        }

                        // Stored even when no filter was created, so later calls return the cached
                        // null without asking the plugin manager again.
                        _defaultSettingsMap.Add(filterGUID, result);
                    }
                }
            }

            if (result != null)
            {
                // Runs on every call, including on a cached default object that all callers share.
                result.Initialize();
            }

            return result;
        }

        public void SetMailFilterUserSettings(Guid filterGUID,
            IMailFilterUserSettings settings)
        {
            if (this._settingsMap == null)
            {
                this._settingsMap = new Dictionary<Guid, IMailFilterUserSettings>();
            }

            // Removing first turns Add into a replace, since Dictionary.Add throws on a duplicate
            // key.
            this._settingsMap.Remove(filterGUID);
            this._settingsMap.Add(filterGUID, settings);

            this._hasBeenModified = true;
        }

        public void DeleteMailFilterUserSettings(Guid filterGUID)
        {
            if (this._settingsMap != null)
            {
                // The flag is raised only when a key actually existed.
                if (this._settingsMap.Remove(filterGUID))
                {
                    this._hasBeenModified = true;
                }
            }
        }

        public bool HasBeenModified
        {
            get
            {
                return this._hasBeenModified;
            }
        }

        public IEnumerable<Guid> GetFilterGUIDs()
        {
            // Lazy iterator: changing the map while enumerating makes Dictionary throw
            // InvalidOperationException.
            if (this._settingsMap != null)
            {
                foreach (Guid guid in this._settingsMap.Keys)
                {
                    yield return guid;
                }
            }
        }
    }
}
