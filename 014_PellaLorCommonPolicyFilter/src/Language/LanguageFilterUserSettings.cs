using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using PellaLor.Common.Core;
using PellaLor.Common.IO;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources;
using PellaLor.Common.Resources.Text;
namespace PellaLor.Common.Policy.Filter.Language
{
    /// <summary>
    /// User setting object for language rule.
    /// </summary>
    [Serializable]
    public sealed class LanguageFilterUserSettings : LanguageFilterSettings, IMailFilterUserSettingsOutlookToolbar
    {
        #region CONSTRUCTORS

        /// <summary>
        /// The default constructor.
        /// </summary>
        public LanguageFilterUserSettings()
        {
        }

        /// <summary>
        /// The <see cref="ICloneable"/> constructor.
        /// </summary>
        /// <param name="clone">The setting to clone.</param>
        private LanguageFilterUserSettings(LanguageFilterUserSettings clone)
            : base(clone)
        {
            // The base constructor copies the shared fields; only the user-specific flag is copied
            // here.
            this._isNullSettings = clone._isNullSettings;
        }

        /// <summary>
        /// The <see cref="ISerializable"/> constructor.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        private LanguageFilterUserSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

        # region CONTANTS
        /// <summary>
        /// Prefix of every key written by GetConfigurationAsString, in the form
        /// "{guid}::KEY=value".
        /// </summary>
        private const string SEMv4_LANGUAGEFILTER_GUID = "{C3F1998C-982F-40ca-8B31-3EC3289939C4}";
        private const string KEY_LCIDS = "LCIDS";
        private const string KEY_MODE = "MODE";
        private const string KEY_SUPPORTEDLANGUAGES = "SUPPORTEDLANGUAGES";
        /// <summary>
        /// A toolbar value of "1" marks the settings as null, and ProcessToolbarCommand then leaves
        /// every field unchanged.
        /// </summary>
        private const string KEY_ISNULLSETTINGS = "ISNULL";
        private static readonly Guid MODULE_GUID = FilterCommonConfiguration.LANGUAGEFILTER_MODULE_GUID;
        #endregion

        #region MEMBER VARIABLES
        /// <summary>
        /// whether it is a new user (created during administration) or an existing user. 
        /// </summary> 

        private bool _isNullSettings;
        #endregion

        #region PROPERTIES
        public bool IsNullSettings { get { return this._isNullSettings; } set { this._isNullSettings = value; } }
        #endregion

        #region IMailFilterUserSettingsOutlookToolbar

        /// <summary>
        /// Return the global unique identifier of the module.
        /// </summary>
        public Guid ModuleGuid
        {
            get { return MODULE_GUID; }
        }

        /// <summary>
        /// The <see cref="IPluginOutlookAdministration"/> type to be used for managing the rule's GUI for a Outlook plug-in.
        /// </summary>
        public Type OutlookAdministration
        {
            get { return typeof(Toolbar.Outlook.LanguageFilterOutlookAdministration); }
        }

        /// <summary>
        /// Build the object data members from the default settings created by the system.
        /// </summary>
        public void Initialize()
        {
            using (LanguageCore core = LanguageCore.Current)
            {
                var list = new List<int>(40);
                uint lcid;
                // Asks for indexes 0, 1, 2 and so on until the core returns false or yields an
                // LCID of 0, which also ends the list.
                for (uint index = 0; core.GetSupportedLanguages(index, out lcid); index += 1)
                {
                    if (lcid != 0)
                    {
                        // Convert.ToInt32 throws OverflowException for an LCID above int.MaxValue.
                        list.Add(Convert.ToInt32(lcid));
                    }
                    else
                    {
                        break;
                    }
                }

                this.SupportedLanguages = list.ToArray();
            }
        }

        /// <summary>
        /// Returns a configuration string, be requested in order to log the current's configuration of this object.
        /// </summary>
        /// <returns>Current configuration of this settings instance.</returns>
        public string GetConfigurationAsString()
        {
            var sb = new StringBuilder(128);
            // Each array is written with a trailing comma, for example "1031,1033,". The parsers
            // drop the empty last entry.
            sb.AppendFormat("{0}::LCIDS={1}\r\n", SEMv4_LANGUAGEFILTER_GUID, ConvertArrayToString(this.LanguageIDs));
            sb.AppendFormat("{0}::MODE={1}\r\n", SEMv4_LANGUAGEFILTER_GUID, this.FilterState);
            sb.AppendFormat("{0}::SUPPORTEDLANGUAGES={1}\r\n", SEMv4_LANGUAGEFILTER_GUID, ConvertArrayToString(this.SupportedLanguages));

            // The ISNULL line only appears when the flag is set, so its absence means the flag is
            // false.
            if (this._isNullSettings)
            {
                sb.AppendFormat("{0}::ISNULL=1\r\n", SEMv4_LANGUAGEFILTER_GUID);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The toolbar administration was changed and need to be applied to the module settings object.
        /// </summary>
        /// <param name="direction">The direction which the toolbar administration is informing the data about.</param>
        /// <param name="user">The user whose data is to be synchronized.</param>
        /// <param name="keyValueSettings">The common and synchronized toolbar administration informing about settings parameters.</param>
        /// <param name="settingsUpdated"><c>true</c> if the settings object was updated and <c>false</c> if no update was required.</param>
        public void ProcessToolbarCommand(ToolbarCommandDirectionEnum direction, IPluginUser user, Dictionary<string, string> keyValueSettings, out bool settingsUpdated)
        {
            //default indicator for settings updated
            settingsUpdated = true;

            string keyValue;
            // Returns before any field is touched and reports no update.
            if (keyValueSettings.TryGetValue(KEY_ISNULLSETTINGS, out keyValue) && keyValue == "1")
            {
                settingsUpdated = false;
                return;
            }
            uint lcid;
            if (keyValueSettings.TryGetValue(KEY_LCIDS, out keyValue))
            {
                var list = new List<uint>();

                // Entries that are empty or not numbers are skipped without notice. For example,
                // "1031,,x,1033" gives [1031, 1033].
                foreach (string lcidString in keyValue.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries))
                {
                    if (uint.TryParse(lcidString, out lcid))
                    {
                        list.Add(lcid);
                    }
                }

                // The LanguageIDs setter sorts again; this sort is redundant but harmless.
                list.Sort();
                this.LanguageIDs = list.ToArray();
            }

            byte mode;
            // A mode outside 0 and 1, or one that is not numeric, keeps the current state instead
            // of failing.
            if (keyValueSettings.TryGetValue(KEY_MODE, out keyValue) && byte.TryParse(keyValue, out mode))
            {
                switch (mode)
                {
                    case FILTER_STATE_ONLY_PROCESS_SELECTED_LANGUAGES:
                    case FILTER_STATE_DONT_PROCESS_SELECTED_LANGUAGES:
                        this.FilterState = mode;
                        break;
                }
            }

            int lcidInt;
            if (keyValueSettings.TryGetValue(KEY_SUPPORTEDLANGUAGES, out keyValue))
            {
                var list = new List<int>();

                foreach (string lcidString in keyValue.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries))
                {
                    if (int.TryParse(lcidString, out lcidInt))
                    {
                        list.Add(lcidInt);
                    }
                }

                // Sorted here because the SupportedLanguages setter does not sort.
                list.Sort();
                this.SupportedLanguages = list.ToArray();
            }
        }

        /// <summary>
        /// Convert array into a string where each element is separated with a ','.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="array"></param>
        /// <returns></returns>
        private static string ConvertArrayToString<T>(T[] array)
        {
            var strBuilder = new StringBuilder(128);
            // An empty array gives "", and a null array throws.
            for (int index = 0, count = array.Length; index != count; index += 1)
            {
                strBuilder.Append(array[index]);
                strBuilder.Append(',');
            }
            return strBuilder.ToString();
        }

        /// <summary>
        /// Fire an toolbar event addressed to the rule.
        /// </summary>
        /// <param name="actionType">The action which has occurred from toolbar.</param>
        /// <param name="data">The data caused with the event.</param>
        /// <returns><c>true</c> if the rule \ module settings was updated in result of the event.</returns>
        public bool FireToolbarEvents(ToolbarCommandTypeEnum actionType, object data)
        {
            // Toolbar events never change these settings.
            return false;
        }

        /// <summary>
        /// Create an independent copy of this setting.
        /// </summary>
        /// <returns>A <see cref="IMailFilterUserSettings"/> object view of the copy.</returns>
        public new IMailFilterUserSettings Clone()
        {
            return new LanguageFilterUserSettings(this);
        }

        #endregion


    }
}
