/*
 * Schedules and runs automatic product updates for the SMTP service. CalculateUpdateTime collects
 * the update time grids of products set to automatic and sorts them into module GUID and time
 * pairs kept in _updateTimeList. It returns the time of the first pair, or DateTime.MaxValue when
 * no product qualifies. UpdateCallback later reads that list and returns the products that share
 * the first time. RunUpdateScript runs the base step, then extracts an out-of-process engine to
 * the temporary directory, saves the script beside it as updateScript.cmd and starts the engine
 * hidden to run it; each failure is only logged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ServiceProcess;
using System.IO;

using static PellaLor.Common.Configuration;
using PellaLor.Common;
using PellaLor.Common.Update;
using PellaLor.Common.Datatypes;
using static PellaLor.Common.Functions;
using PellaLor.Common.Threading;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.IO;
using PellaLor.Common.Platform;
using PellaLor.Common.Diagnostics;

namespace PellaLor.SMTP.Plugin.v1.Client.Service.UpdateManager
{
    public sealed class SMTPUpdateManagerService : UpdateManagerService
    {
        /* CONSTANTS */
        private const uint MISSED_UPDATECOUNT_THRESHOLD = 60;

        /* MEMBER VARIABLES */
        private List<Pair<Guid, DateTime>> _updateTimeList;

        /* INITIALIZATION */
        public SMTPUpdateManagerService()
        {
            // Starts empty, so UpdateCallback finds no due products before the first
            // CalculateUpdateTime call.
            _updateTimeList = new List<Pair<Guid, DateTime>>();
        }

        /* METHODS */
        protected override DateTime CalculateUpdateTime(UpdateManagerService.UpdateSettings settings)
        {
            // The lock on SyncObject is released in the finally block, even if building or sorting
            // the scheme throws.
            ReaderWriterLockManager lockManager
                = new ReaderWriterLockManager(SyncObject
                , ReaderWriterLockTypeEnum.Reader);
            try
            {
                Dictionary<Guid, bool[,]> updateSettingsScheme = new Dictionary<Guid, bool[,]>();
                foreach (ProductUpdateSetting setting in settings)
                {
                    // Only products that include update settings and use automatic initiation take
                    // part; Dictionary.Add throws if two of them share a ModuleGUID.
                    if (setting.IncludeUpdateSettings
                        && setting.InitiationType == ProductUpdateInitiationTypeEnum.Automatic)
                    {
                        updateSettingsScheme.Add(setting.ModuleGUID, setting.UpdateTime);
                    }
                }
                // Replaces the previous list; its first pair is taken as the next update time.
                _updateTimeList = TimeSelectionControl.SortTimeSelections<Guid>(updateSettingsScheme, TimeSelectionControl.ViewTypeEnum.CompressedDouble);

                return _updateTimeList.Count == 0 ? DateTime.MaxValue : _updateTimeList[0].Second;
            }
            finally
            {
                lockManager.Dispose();
            }
        }
        protected override List<ProductUpdateSetting> UpdateCallback()
        {
            List<ProductUpdateSetting> productsToUpdate = new List<ProductUpdateSetting>();
            // An empty list yields an empty result without reading the settings.
            if (_updateTimeList.Count != 0)
            {
                UpdateManagerService.UpdateSettings settings = GetSettings() as UpdateManagerService.UpdateSettings;

                // Collects only the pairs that share the first pair's time and stops at the first
                // different time; e.g. times 02:00, 02:00, 03:00 yield the first two products.
                DateTime updateTime = _updateTimeList[0].Second;
                foreach (Pair<Guid, DateTime> updateTimePair in _updateTimeList)
                {
                    if (updateTimePair.Second != updateTime)
                        break;

                    ProductUpdateSetting productUpdateSetting = settings.GetUpdateSetting(updateTimePair.First);
                    // If a product's setting has vanished or is no longer automatic since
                    // scheduling, the scan ends, and later pairs with the same time are skipped
                    // too.
                    if (productUpdateSetting == null
                        || productUpdateSetting.InitiationType != ProductUpdateInitiationTypeEnum.Automatic)
                    {
                        break;
                    }
                    productsToUpdate.Add(productUpdateSetting);
                }
            }
            return productsToUpdate;
        }
        protected override void RunUpdateScript(StringBuilder updateScript, string[] servicesToRestart)
        {
            // The base step runs first; the rest only proceeds when the engine resource can be
            // extracted.
            base.RunUpdateScript(updateScript, servicesToRestart);

            string oopedPath;
            if (Resources.ResourceInfo.Extract_OutOfProcessEngine(EnvironmentEx.GetPlatformTemporaryDirectory(), out oopedPath))
            {
                string updateScriptFile = Path.Combine(EnvironmentEx.GetPlatformTemporaryDirectory(), "updateScript.cmd");
                if (FileHelper.FileSave(updateScriptFile, updateScript.ToString(), false, Encoding.ASCII))
                {
                    StringBuilder servicesToRestartSB = new StringBuilder(128);
                    // For services svcA and svcB this builds ' /servicesToRestart:"svcA"+"svcB" ',
                    // with each name quoted and joined by plus signs; with no services the option
                    // is left out.
                    if (servicesToRestart != null && servicesToRestart.Length != 0)
                    {
                        servicesToRestartSB.Append(" /servicesToRestart:");
                        for (int i = 0; i != servicesToRestart.Length; ++i)
                        {
                            if (i != 0)
                                servicesToRestartSB.Append('+');

                            servicesToRestartSB.Append('\"');
                            servicesToRestartSB.Append(servicesToRestart[i]);
                            servicesToRestartSB.Append('\"');
                        }
                        servicesToRestartSB.Append(' ');
                    }

                    // The using block disposes only the Process object; the started engine keeps
                    // running on its own.
                    using (System.Diagnostics.Process p = new System.Diagnostics.Process())
                    {
                        System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                        startInfo.FileName = oopedPath;
                        // Arguments are the RunUpdate command, the quoted script path, the
                        // optional service list, and /log pointing at the OOP folder under the log
                        // path.
                        startInfo.Arguments = "RunUpdate \"" + updateScriptFile + "\"" + servicesToRestartSB.ToString() + "/log:\"" + Path.Combine(Configuration.LogPath, "OOP") + "\"";
                        startInfo.CreateNoWindow = true;
                        startInfo.UseShellExecute = true;
                        startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                        startInfo.LoadUserProfile = false;
                        p.EnableRaisingEvents = false;
                        p.StartInfo = startInfo;
                        p.Start();
                        startInfo = null;
                    }
                }
                else
                {
                    // A save failure is written to whichever of the activity and exception logs is
                    // enabled; nothing is thrown to the caller.
                    if (ActivityLog.Enabled)
                        ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Error, "SMTPUpdateManagerService :: RunUpdateScript :: Could not save update script");

                    if (ExceptionLog.Enabled)
                        ExceptionLog.Publish("SMTPUpdateManagerService :: RunUpdateScript :: Could not save update script");
                }
            }
            else
            {
                // The extraction failure is reported the same way, and no script is saved or run.
                if (ActivityLog.Enabled)
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Error, "SMTPUpdateManagerService :: RunUpdateScript :: Could not extract OOPE resource");

                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish("SMTPUpdateManagerService :: RunUpdateScript :: Could not extract OOPE resource");
            }
        }

        /* MEMBERS */
        public override Guid UpdateModuleGUID
        {
            get { return Guid.Empty; }
        }
    }
}
