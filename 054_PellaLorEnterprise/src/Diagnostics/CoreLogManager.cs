/*
 * Exposes one shared manager that reads two boolean CoreLog settings from a configuration section
 * into a one-row DataSet, and forwards log text to the diagnostics unit-test logger. Callers reach
 * it through Current, which builds it on first use; GetSettings then reads the section loaded at
 * that construction.
 */
using System;
using System.Text;
using System.Runtime.Remoting;
using System.Configuration;
using System.Data;
using Microsoft.Win32;
using System.Reflection.Emit;

namespace PellaLor.Enterprise.Diagnostics
{
    public class CoreLogManager : IDisposable
    {
        public delegate void UpdateSettingsHandler(Object sender, DataSet newSettings);
        public event UpdateSettingsHandler OnUpdateSettings;
        private static CoreLogManager _instance = null;
        private static readonly string SW_REGISTRY_ROOT = "Software\\PellaLor\\Enterprise\\Settings\\CoreLog";
        /// <summary>
        /// The section is loaded once when the instance is built, so each GetSettings call reads
        /// this same object.
        /// </summary>
        private Configuration.ConfigurationSection _configuration = Configuration.GetSection(SW_REGISTRY_ROOT, false, true);
        private CoreLogManager()
        {
            _instance = this;
        }
        public static CoreLogManager Current
        {
            get  {
            if(_instance == null)   
            {
                    _instance = new CoreLogManager();
                }
                return _instance;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

        public DataSet GetSettings()
        {
            DataSet ret = new DataSet();

            DataTable tab = new DataTable();
            tab.BeginInit();
            tab.Columns.Add(new DataColumn("enablestatus", Type.GetType("System.Boolean")));
            tab.Columns.Add(new DataColumn("autodelete", Type.GetType("System.Boolean")));
            tab.EndInit();
            ret.Tables.Add(tab);

            DataRow row = tab.NewRow();
            // Missing keys fall back to false, so an empty section yields enablestatus=false and
            // autodelete=false.
            row[0] = _configuration.GetBoolean("enablestatus", false);
            row[1] = _configuration.GetBoolean("autodelete", false);
            tab.BeginLoadData();
            tab.Rows.Add(row);
            tab.EndLoadData();
            // Marks the added row Unchanged, so callers get a DataSet with no pending additions.
            tab.AcceptChanges();            

            return ret;
        }
        public static void LogMessage(ref StringBuilder message)
        {
            // Only the builder's current text is passed on; the builder itself is left unchanged.
            PellaLor.Enterprise.SystemDiagnostics.UnitTest.Current.LogCore(message.ToString());
        }
    }


}
