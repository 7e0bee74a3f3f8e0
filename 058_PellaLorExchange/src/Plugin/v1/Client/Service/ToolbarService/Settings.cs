using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Service;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService {
    /// <summary>
    /// Toolbar service settings (global part)
    /// </summary>
    [Serializable]
    public sealed class ToolbarServiceGlobalSettings : Settings, IJSONSerializableObject, ICloneable<ToolbarServiceGlobalSettings> {
        /// <summary>
        /// Specifies which group has config precedence
        /// </summary>
        public enum ToolbarConfigurationPrecedence : byte {
            /// <summary>
            /// Values start at 1 and are stored as a byte, so a stored 0 or any value above 2 casts
            /// to an undefined member rather than failing.
            /// </summary>
            AdministratorConfigurationHasPrecedense = 1,
            UserConfigurationHasPrecedence = 2
        }

        /// <summary>
        /// Current version nr.
        /// </summary>
        private const uint VERSION = 2;

        /// <summary>
        /// Radio button option default, the value in seconds
        /// </summary>
        internal const int DEFAULT_PROCESS_USER_TOOLBAR_COMMANDS_TIMEOUT_SECONDS = 600;

        /// <summary>
        /// Radio button option default, the first timeout value in seconds
        /// </summary>
        internal const int DEFAULT_PREPARE_USER_TOOLBAR_FIRST_TIMEOUT_SECONDS = 10 * 12;

        /// <summary>
        /// Radio button option default, the value (default) in seconds for the duration between two preparations
        /// </summary>
        internal const int DEFAULT_PREPARE_USER_TOOLBAR_OTHER_TIMEOUTS_SECONDS = 60 * 60;

        /// <summary>
        /// The value - in seconds - for the minimal checking for commands from users
        /// </summary>
        private int _processUserToolbarCommandsTimeoutSeconds = DEFAULT_PROCESS_USER_TOOLBAR_COMMANDS_TIMEOUT_SECONDS;
        
        /// <summary>
        /// The value - in seconds - for the minimal timeout before a new toolbar configuration publication is made.
        /// </summary>
        /// <remarks>This property specifies the minimal timeout value for the situation where the toolbars has not yet been downloaded with configurations.</remarks>
        private int _prepareUserToolbar_First_TimeoutSeconds = DEFAULT_PREPARE_USER_TOOLBAR_FIRST_TIMEOUT_SECONDS;

        /// <summary>
        /// The value - in seconds - for the minimal timeout before a new toolbar configuration publication is made.
        /// </summary>
        /// <remarks>This property specifies the minimal timeout value not for the situation where the toolbars has not yet been downloaded with configurations.</remarks>
        private int _prepareUserToolbar_Other_TimeoutSeconds = DEFAULT_PREPARE_USER_TOOLBAR_OTHER_TIMEOUTS_SECONDS;

        /// <summary>
        /// Indicates which group has config precedence
        /// </summary>
        private ToolbarConfigurationPrecedence _configPrecendence = ToolbarConfigurationPrecedence.UserConfigurationHasPrecedence;

        /// <summary>
        /// Public construtor
        /// </summary>
        public ToolbarServiceGlobalSettings() : base() { }

        /// <summary>
        /// Clone constructor
        /// </summary>
        private ToolbarServiceGlobalSettings(ToolbarServiceGlobalSettings clone)
            : base() {
            // Copies every field by value. A new field must be added here too, or clones silently
            // fall back to its initializer.
            _processUserToolbarCommandsTimeoutSeconds = clone._processUserToolbarCommandsTimeoutSeconds;
            _prepareUserToolbar_First_TimeoutSeconds = clone._prepareUserToolbar_First_TimeoutSeconds;
            _prepareUserToolbar_Other_TimeoutSeconds = clone._prepareUserToolbar_Other_TimeoutSeconds;
            _configPrecendence = clone._configPrecendence;
        }

        /// <summary>
        /// Special serialization reader and serialization constructor
        /// </summary>
        private ToolbarServiceGlobalSettings(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Object data deserialization callback, filling custom data
        /// </summary>
        /// <param name="reader">Serialization reader to used for reading primitive types</param>
        /// <param name="version">The stored object data version</param>
        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version) {
            // Fields are read in the order First, Other, Process, precedence, which must match
            // SerializeObjectDataCallback. Any unknown version leaves all fields at their
            // initializer defaults.
            if (version == 2) {
                _prepareUserToolbar_First_TimeoutSeconds = reader.ReadInt32(DEFAULT_PREPARE_USER_TOOLBAR_FIRST_TIMEOUT_SECONDS);
                _prepareUserToolbar_Other_TimeoutSeconds = reader.ReadInt32(DEFAULT_PREPARE_USER_TOOLBAR_OTHER_TIMEOUTS_SECONDS);
                _processUserToolbarCommandsTimeoutSeconds = reader.ReadInt32(DEFAULT_PROCESS_USER_TOOLBAR_COMMANDS_TIMEOUT_SECONDS);
                // Falls back to user precedence when the byte is absent.
                _configPrecendence = (ToolbarConfigurationPrecedence)reader.ReadByte((byte)ToolbarConfigurationPrecedence.UserConfigurationHasPrecedence);
            }
            else if (version == 1) {
                // Version 1 had no precedence byte, so precedence keeps its initializer value,
                // user precedence.
                _prepareUserToolbar_First_TimeoutSeconds = reader.ReadInt32(DEFAULT_PREPARE_USER_TOOLBAR_FIRST_TIMEOUT_SECONDS);
                _prepareUserToolbar_Other_TimeoutSeconds = reader.ReadInt32(DEFAULT_PREPARE_USER_TOOLBAR_OTHER_TIMEOUTS_SECONDS);
                _processUserToolbarCommandsTimeoutSeconds = reader.ReadInt32(DEFAULT_PROCESS_USER_TOOLBAR_COMMANDS_TIMEOUT_SECONDS);
            }
        }

        /// <summary>
        /// Object data serialization callback storing custom data
        /// </summary>
        /// <param name="writer">Serialization writer to use for writing primitive types</param>
        public override void SerializeObjectDataCallback(SerializationWriter writer) {
            // The write order here is the layout read by the version 2 branch. Changing it
            // requires a new VERSION and a new reader branch.
            writer.Write(_prepareUserToolbar_First_TimeoutSeconds);
            writer.Write(_prepareUserToolbar_Other_TimeoutSeconds);
            writer.Write(_processUserToolbarCommandsTimeoutSeconds);
            // Written as a byte to match the enum's underlying type and the ReadByte in the
            // reader.
            writer.Write((byte)_configPrecendence);
        }

        /// <summary>
        /// Serialized object comparer
        /// </summary>
        /// <param name="obj">The other object to compare to</param>
        /// <returns>Boolean indicating whether another serialized object is equal to this one (true) or not (false)</returns>
        public override bool Equals(object obj) {
            ToolbarServiceGlobalSettings settings = obj as ToolbarServiceGlobalSettings;
            if (null != settings) {
                // A null or differently typed object falls through to false.
                return Equals(settings);
            }
            return false;
        }

        /// <summary>
        /// Settings object comparer
        /// </summary>
        /// <param name="obj">The other object to compare to</param>
        /// <returns>Boolean indicating whether another settings object is equal to this one (true) or not (false)</returns>
        public bool Equals(ToolbarServiceGlobalSettings settings) {
            // Dereferences settings without a null check, so callers must pass a non-null
            // instance.
            return (ProcessUserToolbarCommandsTimeoutSeconds == settings.ProcessUserToolbarCommandsTimeoutSeconds
                && PrepareUserToolbar_First_TimeoutSeconds == settings.PrepareUserToolbar_First_TimeoutSeconds
                && PrepareUserToolbar_Other_TimeoutSeconds == settings.PrepareUserToolbar_Other_TimeoutSeconds
                && ConfigurationPrecedence == settings.ConfigurationPrecedence);
        }

        /// <summary>
        /// Gets or sets a value indicating which group has config precedence
        /// </summary>
        public ToolbarConfigurationPrecedence ConfigurationPrecedence {
            get {
                return _configPrecendence;
            }
            set {
                // No range check. Any byte value, including undefined ones, is accepted.
                _configPrecendence = value;
            }
        }
        
        /// <summary>
        /// Gets or sets a value indicating number of seconds between product configuration publications.
        /// </summary>
        /// <remarks>This property handles the special case where the user product has not yet been downloaded with configurations. In this situation a "quick" zero time on disable/enable command channels and overwriting existing command flags may take place if this property is low. Thus in order to obtain "quick" configuration downloads in this situation then this property must initially be set by the administrator.</remarks>
        public int PrepareUserToolbar_First_TimeoutSeconds {
            get {
                return _prepareUserToolbar_First_TimeoutSeconds;
            }
            set {
                // No lower bound is enforced, so 0 or negative values pass through to whatever
                // schedules publications.
                _prepareUserToolbar_First_TimeoutSeconds = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating number of seconds between product configuration publications.
        /// </summary>
        /// <remarks>This property handles all situations where the situation caused by when the user product has not yet been downloaded with configurations does not occur.</remarks>
        public int PrepareUserToolbar_Other_TimeoutSeconds {
            get {
                return _prepareUserToolbar_Other_TimeoutSeconds;
            }
            set {
                // Same as the first timeout: any int is accepted as is.
                _prepareUserToolbar_Other_TimeoutSeconds = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating number of seconds between publications of any new command from the user's application
        /// </summary>
        /// <remarks>This value can be specified by the administrator for all users if certain values are desired.</remarks>
        public int ProcessUserToolbarCommandsTimeoutSeconds {
            get {
                return _processUserToolbarCommandsTimeoutSeconds;
            }
            set {
                // Any int is accepted. The default is 600 seconds, which is 10 minutes.
                _processUserToolbarCommandsTimeoutSeconds = value;
            }
        }

        /// <summary>
        /// Version property of the serializable object implementation
        /// </summary>
        public override uint Version {
            // Written into the stored data and passed back to DeserializeObjectDataCallback, so
            // raise it whenever the write layout changes.
            get {
                return VERSION;
            }
        }

        /// <summary>
        /// Serializes as JSON
        /// </summary>
        public void JsonSerialize(JsonWriter writer) {
            // DefaultLogoImage is output only. JsonDeserialize does not read it back, so it never
            // round-trips into this object.
            writer.Serialize(
                writer.CreateAttributeSerializer(@"FirstTimeoutSeconds", _prepareUserToolbar_First_TimeoutSeconds),
                writer.CreateAttributeSerializer(@"OtherTimeoutSeconds", _prepareUserToolbar_Other_TimeoutSeconds),
                writer.CreateAttributeSerializer(@"CommandsTimeoutSeconds", _processUserToolbarCommandsTimeoutSeconds),
                writer.CreateAttributeSerializer(@"ConfigPrecedence", (int)_configPrecendence),
                writer.CreateAttributeSerializer(@"DefaultLogoImage", ToolbarServiceUsergroupSettings.GetDefaultLogoJPEG()));
        }
        
        /// <summary>
        /// Deserializes as JSON
        /// </summary>
        public void JsonDeserialize(JsonReader reader) {
            // A missing attribute gets the matching DEFAULT_* value, so a partial JSON object
            // yields defaults for the absent fields. The precedence int is cast without checking
            // that it is 1 or 2.
            reader.Deserialize(
                reader.CreateAttributeDeserializer(@"FirstTimeoutSeconds", v => _prepareUserToolbar_First_TimeoutSeconds = v, DEFAULT_PREPARE_USER_TOOLBAR_FIRST_TIMEOUT_SECONDS, true),
                reader.CreateAttributeDeserializer(@"OtherTimeoutSeconds", v => _prepareUserToolbar_Other_TimeoutSeconds = v, DEFAULT_PREPARE_USER_TOOLBAR_OTHER_TIMEOUTS_SECONDS, true),
                reader.CreateAttributeDeserializer(@"CommandsTimeoutSeconds", v => _processUserToolbarCommandsTimeoutSeconds = v, DEFAULT_PROCESS_USER_TOOLBAR_COMMANDS_TIMEOUT_SECONDS, true),
                reader.CreateAttributeDeserializer(@"ConfigPrecedence", v => _configPrecendence = (ToolbarConfigurationPrecedence)v, (int)ToolbarConfigurationPrecedence.UserConfigurationHasPrecedence, true));
        }
        
        /// <summary>
        /// Returns a deep copy of this object
        /// </summary>
        /// <returns>Deep copy of this object</returns>
        public ToolbarServiceGlobalSettings Clone() {
            // Uses the private copy constructor, so the clone carries the four fields and nothing
            // set up by the base constructor from the source.
            return new ToolbarServiceGlobalSettings(this);
        }
    }

    /// <summary>
	/// Plugin service settings
	/// </summary>
	[Serializable()]
	public sealed class ToolbarServiceSettings : Settings, IPluginServiceSettings {
		/// <summary>
		/// Current serializable settings version
		/// </summary>
		private const uint VERSION = 3;

		/// <summary>
		/// Setting
		/// </summary>
		private ToolbarServiceGlobalSettings _globalSettings = new ToolbarServiceGlobalSettings();
		/// <summary>
		/// Setting
		/// </summary>
		private List<ToolbarServiceUsergroupSettings> _usergroupSettingsList = new List<ToolbarServiceUsergroupSettings>();

		/// <summary>
		/// Standard constructor
		/// </summary>
		public ToolbarServiceSettings() : base() { }
		/// <summary>
		/// Clone constructor
		/// </summary>
		private ToolbarServiceSettings(ToolbarServiceSettings clone) : base() {
            // The global settings are cloned, not shared, so editing the copy's timeouts does not
            // change the original.
            _globalSettings = clone._globalSettings.Clone();
			_usergroupSettingsList = clone._usergroupSettingsList.Clone();
		}

        /// <summary>
        /// Special serialization reader and serialization constructor
        /// </summary>
        private ToolbarServiceSettings(SerializationInfo info, StreamingContext context): base(info, context) { }

		/// <summary>
		/// Object data deserialization callback, filling custom data
		/// </summary>
		/// <param name="reader">Serialization reader to used for reading primitive types</param>
		/// <param name="version">The stored object data version</param>
		public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version) {
			// Version 3 stores the global settings as one nested object followed by a count and
			// the usergroup objects. This must mirror SerializeObjectDataCallback.
			if (version == 3) {
                _globalSettings = reader.ReadObject(_globalSettings) as ToolbarServiceGlobalSettings;
				// A missing count reads as 0, giving an empty list.
				int count = reader.ReadInt32(0);
				_usergroupSettingsList = new List<ToolbarServiceUsergroupSettings>(count);
				for (int nLoop = 0; nLoop != count; ++nLoop) {
					ToolbarServiceUsergroupSettings setting = reader.ReadObject(null) as ToolbarServiceUsergroupSettings;
					// Entries that do not come back as usergroup settings are dropped, so the list
					// can be shorter than the stored count.
					if (null != setting) {
						_usergroupSettingsList.Add(setting);
					}
				}
			}
			else if (version == 2) {
                // Version 2 stored the three timeouts inline, in this order, before the list.
                // Precedence did not exist, so it keeps its default.
                _globalSettings.PrepareUserToolbar_First_TimeoutSeconds = reader.ReadInt32(ToolbarServiceGlobalSettings.DEFAULT_PREPARE_USER_TOOLBAR_FIRST_TIMEOUT_SECONDS);
                _globalSettings.PrepareUserToolbar_Other_TimeoutSeconds = reader.ReadInt32(ToolbarServiceGlobalSettings.DEFAULT_PREPARE_USER_TOOLBAR_OTHER_TIMEOUTS_SECONDS);
                _globalSettings.ProcessUserToolbarCommandsTimeoutSeconds = reader.ReadInt32(ToolbarServiceGlobalSettings.DEFAULT_PROCESS_USER_TOOLBAR_COMMANDS_TIMEOUT_SECONDS);
				int count = reader.ReadInt32(0);
				_usergroupSettingsList = new List<ToolbarServiceUsergroupSettings>(count);
				for (int nLoop = 0; nLoop != count; ++nLoop) {
					ToolbarServiceUsergroupSettings setting = reader.ReadObject(null) as ToolbarServiceUsergroupSettings;
					if (null != setting) {
						_usergroupSettingsList.Add(setting);
					}
				}
			}
			else if (version == 1) {
				// Version 1 held only the usergroup list. The global settings stay at a freshly
				// constructed default.
				int count = reader.ReadInt32(0);
				_usergroupSettingsList = new List<ToolbarServiceUsergroupSettings>(count);
				for (int nLoop = 0; nLoop != count; ++nLoop) {
					ToolbarServiceUsergroupSettings setting = reader.ReadObject(null) as ToolbarServiceUsergroupSettings;
					if (null != setting) {
						_usergroupSettingsList.Add(setting);
					}
				}
			}
		}
		
		/// <summary>
		/// Object data serialization callback storing custom data
		/// </summary>
		/// <param name="writer">Serialization writer to use for writing primitive types</param>
		public override void SerializeObjectDataCallback(SerializationWriter writer) {
			// Writes the version 3 layout: global object, count, then each usergroup object in
			// list order.
			writer.WriteObject(_globalSettings);
			int count = _usergroupSettingsList.Count;
			writer.Write(count);
			for (int nLoop = 0; nLoop != count; ++nLoop) {
				writer.WriteObject(_usergroupSettingsList[nLoop]);
			}
		}

		/// <summary>
		/// Global internal setting list accessor
		/// </summary>
		internal ToolbarServiceGlobalSettings GlobalSettings {
			get {
				return _globalSettings;
			}
			set {
				_globalSettings = value;
			}
		}

		/// <summary>
		/// All internal setting list accessor
		/// </summary>
		internal List<ToolbarServiceUsergroupSettings> AllSettings {
			// Returns the live list, not a copy. Changes made through it change the stored
			// settings directly.
			get {
				return _usergroupSettingsList;
			}
		}

		/// <summary>
		/// Individual internal setting accessor, get
		/// </summary>
		/// <param name="usergroupID">Usergroup id</param>
		/// <returns>ToolbarServiceUsergroupSettings with specified usergroup id or default</returns>
		internal ToolbarServiceUsergroupSettings GetUsergroupSetting(Guid usergroupID) {
			// When no entry matches, returns a new default object that is not added to the list.
			// Changes to it are kept only after passing it to SetUsergroupSetting.
			int nIndex = GetRescanServiceUsergroupSettingIndex(usergroupID);
			if (-1 != nIndex) {
				return _usergroupSettingsList[nIndex];
			}
			return new ToolbarServiceUsergroupSettings(usergroupID);
		}
		/// <summary>
		/// Individual internal setting accessor, set
		/// </summary>
		/// <param name="setting">Usergroup setting</param>
		internal void SetUsergroupSetting(ToolbarServiceUsergroupSettings setting) {
			// Replaces an existing entry with the same usergroup ID or appends a new one. This
			// keeps one entry per ID as long as additions go through here and not through
			// AllSettings.
			int nIndex = GetRescanServiceUsergroupSettingIndex(setting.UsergroupID);
			if (-1 != nIndex) {
				_usergroupSettingsList[nIndex] = setting;
			}
			else {
				_usergroupSettingsList.Add(setting);
			}
		}

		/// <summary>
		/// Finds index of usergroup setting in collection
		/// </summary>
		/// <param name="usergroupID">Usergroup id</param>
		/// <returns>The index of the usergroup setting or -1 if not found</returns>
		private int GetRescanServiceUsergroupSettingIndex(Guid usergroupID) {
			// Linear scan that returns the first match, so if duplicates exist, later entries with
			// the same ID are never found.
			for (int nLoop = 0, count = _usergroupSettingsList.Count; nLoop != count; ++nLoop) {
				if (_usergroupSettingsList[nLoop].UsergroupID.Equals(usergroupID)) {
					return nLoop;
				}
			}
			return -1;
		}

		/// <summary>
		/// Version property of the serializable object implementation
		/// </summary>
		public override uint Version {
			get {
				return VERSION;
			}
		}

		/// <summary>
		/// Serializes as JSON
		/// </summary>
		public void JsonSerialize(JsonWriter writer) {
			writer.Serialize(
				writer.CreateAttributeSerializer(@"GlobalSettings", _globalSettings),
				writer.CreateAttributeSerializer(@"UsergroupSettings", _usergroupSettingsList));
		}
		
		/// <summary>
		/// Deserializes as JSON
		/// </summary>
		public void JsonDeserialize(JsonReader reader) {
			reader.Deserialize(
				reader.CreateAttributeDeserializer<ToolbarServiceGlobalSettings>(@"GlobalSettings", v => _globalSettings = v, null),
				reader.CreateAttributeDeserializer<ToolbarServiceUsergroupSettings>(@"UsergroupSettings", v => _usergroupSettingsList = v, null));
			// Absent JSON attributes leave these fields null. Both are replaced with empty
			// defaults so callers never receive null.
			if (null == _globalSettings) {
				_globalSettings = new ToolbarServiceGlobalSettings();
			}
			if (null == _usergroupSettingsList) {
				_usergroupSettingsList = new List<ToolbarServiceUsergroupSettings>();
			}
		}
		
		/// <summary>
		/// Returns a deep copy of this settings object
		/// </summary>
		public IPluginServiceSettings Clone() {
			return new ToolbarServiceSettings(this);
		}
		
		/// <summary>
		/// Validation
		/// </summary>
		public bool Validate() {
			// Always reports valid. No timeout or precedence range is checked here.
			return true;
		}
	}
}
