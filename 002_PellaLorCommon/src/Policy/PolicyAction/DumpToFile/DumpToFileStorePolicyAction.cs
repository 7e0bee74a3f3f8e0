namespace PellaLor.Common.Policy.PolicyAction.DumpToFile
{
    using System;
    using System.IO;
    using PellaLor.Common;
    using PellaLor.Common.Plugin.v1;
    using PellaLor.Common.Plugin.v1.UserDirectory;

    /// <summary>
    /// Policy plugin preserving mail transactions on filesystem
    /// </summary>
    public sealed class DumpToFileStorePolicyAction :
        PolicyAction
    {
        /// <summary>
        /// Plung-in GUID
        /// </summary>
        private const string SW_MODULE_GUID = "{61E45910-3BEA-42b4-B183-FBCE2F69B1BC}";

        /// <summary>
        /// Plug-in guid
        /// </summary>
        private static readonly Guid _moduleGuid = new Guid(SW_MODULE_GUID);

        /// <summary>
        /// Fixed action order
        /// </summary>
        private const int _actionOrder = 1000;

        /// <summary>
        /// Path where to dump all the messages
        /// </summary>
        private string _dumpPath = null;

        /// <summary>
        /// Gets a value indicating whether the DumpToFile is enabled to run
        /// </summary>
        private bool _enabled = true;


        /// <summary>
        /// Initializes a new instance of the DumpToFile class
        /// </summary>
        public DumpToFileStorePolicyAction()
            : base()
        {
        }

        /// <summary>
        /// Loads the plug-in settings from stream
        /// </summary>
        /// <param name="settings">Plug-in settings instance</param>
        protected override void LoadSettingsCallback(ISettings settings)
        {
            // A settings object of another type becomes null, which disables the action.
            this.LoadSettingsCallback(settings as DumpToFileStorePolicyActionSettings);
        }

        /// <summary>
        /// Loads the plug-in settings from field
        /// </summary>
        /// <param name="settings">DumpToFileStorePolicyAction settings instance</param>
        private void LoadSettingsCallback(DumpToFileStorePolicyActionSettings settings)
        {
            if (settings != null)
            {
                // The folder must already exist when settings are loaded; a missing folder is not
                // created and leaves the earlier path in place.
                if (!string.IsNullOrEmpty(settings.DumpPath) && Directory.Exists(settings.DumpPath))
                {
                    _dumpPath = settings.DumpPath;
                }
            }

            // Enabled follows whether any valid path has ever been stored, so a later invalid path
            // does not disable an earlier valid one.
            _enabled = !string.IsNullOrEmpty(_dumpPath);
        }

        /// <summary>
        /// Create default settings for plug-in
        /// </summary>
        /// <returns>A default settings instance</returns>
        protected override ISettings CreateDefaultSettings()
        {
            return new DumpToFileStorePolicyActionSettings();
        }

        /// <summary>
        /// Update plug-in guid
        /// </summary>
        public override Guid UpdateModuleGUID
        {
            get { return PolicyActionCommonConfiguration.UPDATE_MODULE_GUID; }
        }

        /// <summary>
        /// Gets if the plug-in is availeable for this license
        /// </summary>
        public override bool PluginAllowed
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets action execution order
        /// </summary>
        public override int ActionOrder
        {
            get { return _actionOrder; }
        }

        /// <summary>
        /// Gets if the DumpToFile is enabled to run
        /// </summary>
        public override bool Enabled
        {
            get { return _enabled; }
        }

        /// <summary>
        /// The applies the action
        /// </summary>
        /// <param name="user">Owner of the mail transaction</param>
        /// <param name="transaction">Mail transaction</param>
        /// <returns>Type of result, if the action did not work it should return an exceptional result</returns>
        protected override PolicyActionApplyActionResultEnum ApplyActionCallback(IPluginUser user, IMailTransaction transaction)
        {
            // The folder is checked again on each message because it may have been removed after
            // the settings were loaded.
            if (Directory.Exists(_dumpPath))
            {
                // A new GUID per message gives each dump its own .eml file name.
                string filename = Path.Combine(_dumpPath, Guid.NewGuid().ToString("D") + ".eml");
                FileStream file = null;

                try
                {
                    // CreateNew throws if the file already exists, so an existing file is never
                    // overwritten.
                    file = new FileStream(filename, FileMode.CreateNew, FileAccess.Write, FileShare.None, 4096);
                    transaction.Mail.WriteToStream(file); 
                    file.Flush();
                }
                catch (Exception ex)
                {
                    // Any write failure is wrapped with this module's GUID and passed to the
                    // caller.
                    throw new PolicyActionException(this.ModuleGUID, "DumpToFileStorePolicyAction :: ApplyActionCallback() failed", ex);
                }
                finally
                {
                    if (file != null)
                    {
                        file.Close();
                        file.Dispose();
                        file = null;
                    }
                }
            }
            else
            {
                // A missing folder is an error for this message, not a silent skip.
                throw new PolicyActionException(this.ModuleGUID, "Invalid path :: path=" + _dumpPath);
            }

            return PolicyActionApplyActionResultEnum.Success;
        }

        /// <summary>
        /// Plugin administration user interface component
        /// </summary>
        public override Type PluginAdmin
        {
            get { return typeof(DumpToFileStorePolicyActionAdministration); }
        }

        /// <summary>
        /// Get the short module description
        /// </summary>
        /// <param name="languageID">Language of the output</param>
        /// <returns>Module description</returns>
        public override string GetModuleDescription(int languageID)
        {
            return DumpToFileStoreTextResource.GetText(
                languageID,
                1);
        }

        /// <summary>
        /// Get the module full name
        /// </summary>
        /// <param name="languageID">Language of the output</param>
        /// <returns>Full module name</returns>
        public override string GetModuleFullName(int languageID)
        {
            return DumpToFileStoreTextResource.GetText(
                languageID, 0);
        }

        /// <summary>
        /// Gets a value indicating the GUID of the e-mail filter
        /// </summary>
        public override Guid ModuleGUID
        {
            get { return _moduleGuid; }
        }
    }
}
