/*
 * Console tool that switches the antivirus engine on or off in the shared configuration. It
 * accepts exactly one argument, "enable" or "disable", in any case and with an optional leading
 * "-" or "/". It returns 0 on success and 1 with an error line otherwise. The requested state is
 * written by setting one flag of Configuration.AntivirusEngineEnabled and clearing the other. The
 * product's service is restarted only when a flag actually changed and the service is running.
 */
using PellaLor.Common.Platform.Service;
using PellaLor.Common.Windows;
using PellaLor.Common;

namespace PellaLor.Common.Core.Windows.Applications.AntivirusEnableStateModifier
{
    using System;

    /// <summary>
    /// Entry point class; the base class calls ExecuteConsoleApplication with the command-line
    /// arguments.
    /// </summary>
    public sealed class AntivirusEnableStateModifierApplication : ConsoleApplicationEntryPoint
    {

        #region constants

        /// <summary>
        /// Passed to the base constructor and also returned by GetApplicationName.
        /// </summary>
        const string APPLICATION_NAME = "AntivirusEnableStateModifier";

        #endregion

        #region constructor

        public AntivirusEnableStateModifierApplication()
            : base(APPLICATION_NAME)
        {
        }

        #endregion

        #region method GetApplicationName
        protected override string GetApplicationName()
        {
            return APPLICATION_NAME;
        }
        #endregion

        #region method InitializeLanguageResources
        /// <summary>
        /// This tool loads no language resources.
        /// </summary>
        protected override void InitializeLanguageResources()
        {
        }
        #endregion

        #region method ExecuteConsoleApplication
        /// <summary>
        /// "/Disable" loses its "/" and matches "disable", so it returns 0. "--enable" keeps one
        /// "-" and does not match, and neither does any argument count other than one, so both
        /// return 1.
        /// </summary>
        protected override int ExecuteConsoleApplication(string[] args)
        {
            if (args.Length == 1)
            {
                string par = args[0];
                if (par.StartsWith("-", StringComparison.Ordinal) || par.StartsWith("/", StringComparison.Ordinal))
                {
                    // Only a single leading prefix character is removed.
                    par = par.Substring(1);
                }

                if (Functions.StringCompareIgnoreCase(par, "disable"))
                {
                    ManageAntivirusEnableState(Configuration.AntivirusEngineEnabledEnum.Disabled);
                    return 0;
                }

                if (Functions.StringCompareIgnoreCase(par, "enable"))
                {
                    ManageAntivirusEnableState(Configuration.AntivirusEngineEnabledEnum.Enabled);
                    return 0;
                }
            }

            ConsoleManager.WriteErrorLine("Parameter missing or unknown (disable / enable is valid parameters)");
            return 1;
        }
        #endregion

        // -------------------------------------------------------------
        // --- Private methods
        // -------------------------------------------------------------

        #region method ManageAntivirusEnableState
        static void ManageAntivirusEnableState(Configuration.AntivirusEngineEnabledEnum state)
        {
            // Nothing changes, and no restart happens, when the requested flag is already present.
            if (!EnumHelper<Enum>.CheckFlag(Configuration.AntivirusEngineEnabled, state))
            {
                bool changed = false;

                if (state==Configuration.AntivirusEngineEnabledEnum.Disabled)
                {
                    if (!(EnumHelper<Enum>.CheckFlag(Configuration.AntivirusEngineEnabled, Configuration.AntivirusEngineEnabledEnum.Disabled)))
                    {
                        // Sets the Disabled bit.
                        Configuration.AntivirusEngineEnabled |= Configuration.AntivirusEngineEnabledEnum.Disabled;
                        changed = true;
                    }

                    if (EnumHelper<Enum>.CheckFlag(Configuration.AntivirusEngineEnabled, Configuration.AntivirusEngineEnabledEnum.Enabled))
                    {
                        // Subtracting the enum value clears the Enabled bit only because the check
                        // above makes sure that bit is set.
                        Configuration.AntivirusEngineEnabled -= Configuration.AntivirusEngineEnabledEnum.Enabled;
                        changed = true;
                    }
                }
                else if (state == Configuration.AntivirusEngineEnabledEnum.Enabled)
                {
                    if (EnumHelper<Enum>.CheckFlag(Configuration.AntivirusEngineEnabled, Configuration.AntivirusEngineEnabledEnum.Disabled))
                    {
                        // Safe as bit removal for the same reason: the Disabled bit was just
                        // confirmed to be set.
                        Configuration.AntivirusEngineEnabled -= Configuration.AntivirusEngineEnabledEnum.Disabled;
                        changed = true;
                    }

                    if (!(EnumHelper<Enum>.CheckFlag(Configuration.AntivirusEngineEnabled, Configuration.AntivirusEngineEnabledEnum.Enabled)))
                    {
                        Configuration.AntivirusEngineEnabled |= Configuration.AntivirusEngineEnabledEnum.Enabled;
                        changed = true;
                    }
                }

                // A running service is restarted only after a real change. If the service is
                // stopped, the new setting is only written to configuration.
                if (changed && SolutionServiceHelper.IsPellaLorServiceRunning())
                {
                    SolutionServiceHelper.RestartPellaLorService();
                }
            }
        }
        #endregion
    }
}
