using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Specialized;

using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.IO;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Security;
using PellaLor.Common.Windows.Controls;
using PellaLor.Common.Diagnostics;

namespace PellaLor.Common.Windows.Applications.DatabaseConversion
{
    /// <summary>
    /// Lists the available database types and converts the stored data to the selected type.
    /// </summary>
    public class UCDatabaseConversion : UserControl 
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label _lblAvailableDatabaseTypes;
        private PellaLor.Common.Windows.Controls.DataRepeaterPanel _pnlDatabaseList;

        /// <summary>
        /// Raised when the selected database type or its configuration changes.
        /// </summary>
        public event EventHandler ConfigurationChanged;

        /// <summary>
        /// Creates the control and fills the list of database types.
        /// </summary>
        public UCDatabaseConversion()
        {
            this.InitializeComponent();

            this.InitializeDatabaseList();
        }

        /// <summary>
        /// Fills the panel with one view per supported database type.
        /// </summary>
        private void InitializeDatabaseList()
        {
            // Clearing first keeps a repeated call from listing each type twice. Each view is
            // wired to both handlers before it is added.
            _pnlDatabaseList.Controls.Clear();

            
            // Add SQLite
            DatabaseItemView view = null;
            view = new DatabaseItemView(
                DatabaseTypeEnum.SQLite,
                "SQLite",
                "SQLite is a small, self-contained, serverless, zero-configuration, transactional SQL database engine. " +
                "SQLite is the most widely deployed SQL database engine in the world. " +
                "This database type is the default used by " + WhitelabelConfiguration.ProductName,
                (Configuration.DatabaseType == DatabaseTypeEnum.SQLite));
            view.ConfigureDatabaseClicked += new DatabaseItemView.DatabaseButtonEventHandler(this.item_ConfigureDatabaseClicked);
            view.UseThisDatabaseClicked += new DatabaseItemView.DatabaseButtonEventHandler(this.item_UseThisDatabaseClicked);
            _pnlDatabaseList.Controls.Add(view);

            // Add SQL Server
            view = new DatabaseItemView(
                DatabaseTypeEnum.SQLServer,
                "Microsoft SQL Server",
                "Microsoft SQL Server is a full enterprise-ready database. " +
                "To use this, Microsoft SQL Server needs to already be available on the network.",
                (Configuration.DatabaseType == DatabaseTypeEnum.SQLServer));
            view.ConfigureDatabaseClicked += new DatabaseItemView.DatabaseButtonEventHandler(this.item_ConfigureDatabaseClicked);
            view.UseThisDatabaseClicked += new DatabaseItemView.DatabaseButtonEventHandler(this.item_UseThisDatabaseClicked);
            _pnlDatabaseList.Controls.Add(view);

        }

        /// <summary>
        /// Marks the given database type as the one to use.
        /// </summary>
        /// <param name="databaseType"></param>
        private void item_UseThisDatabaseClicked(DatabaseTypeEnum databaseType)
        {
            // At most one view is marked current. Clicking the view that is already current
            // changes nothing and raises no event.
            foreach (DatabaseItemView view in _pnlDatabaseList.Controls)
            {
                if (view.CurrentDatabaseType)
                {
                    if (view.DatabaseType == databaseType)
                    {
                        // Already set, just return quietly
                        break;
                    }
                    else
                    {
                        // Only 1 can be set, clear this one beacause another has been selected
                        view.CurrentDatabaseType = false;
                    }
                }
                else
                {
                    // The event fires only when a view newly becomes current, not when the old one
                    // is cleared.
                    if (view.DatabaseType == databaseType)
                    {
                        view.CurrentDatabaseType = true;

                        // Notify the change
                        if (this.ConfigurationChanged != null)
                        {
                            this.ConfigurationChanged(this, EventArgs.Empty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the configuration dialog for the given database type.
        /// </summary>
        /// <param name="databaseType"></param>
        private void item_ConfigureDatabaseClicked(DatabaseTypeEnum databaseType)
        {
            // These defaults are passed to the dialog when no view in the list has the requested
            // type.
            string description = "No description";
            string name = "No database";
            foreach (DatabaseItemView view in _pnlDatabaseList.Controls)
            {
                if (view.DatabaseType == databaseType)
                {
                    name = view.DatabaseTypeName;
                    description = view.DatabaseTypeDescription;
                    break;
                }
            }

            // Show configuration dialog
            if (databaseType == DatabaseTypeEnum.SQLite || databaseType == DatabaseTypeEnum.SQLServerCompact)
            {
                using (NoDatabaseConfigurationForm config = new NoDatabaseConfigurationForm(name, description))
                {
                    config.ShowDialog(this);
                }
            }
            else if (databaseType == DatabaseTypeEnum.SQLServer || databaseType == DatabaseTypeEnum.WhatIf)
            {
                using (SQLServerConfigurationForm config = new SQLServerConfigurationForm(databaseType, name, description))
                {
                    // Only an OK result counts as a configuration change.
                    if (config.ShowDialog(this) == DialogResult.OK)
                    {
                        // Notify the change
                        if (this.ConfigurationChanged != null)
                        {
                            this.ConfigurationChanged(this, EventArgs.Empty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Perform the conversion, any information that is inserted while "Current Database" is something else than
        /// what is set in <see cref="Configuration.DatabaseType"/> will be transfered. If any error occurs, the database system
        /// will not switch, and you can continue to use what is set in <see cref="Configuration.DatabaseType"/>
        /// </summary>
        /// <returns></returns>
        public bool PerformConversion()
        {
            // Get the current database type that is to be converted
            DatabaseTypeEnum destinationType = Configuration.DatabaseType;
            // The view marked as current is the target. If none is marked, the configured type is
            // kept and the method returns true without converting.
            foreach (DatabaseItemView view in _pnlDatabaseList.Controls)
            {
                if (view.CurrentDatabaseType)
                {
                    destinationType = view.DatabaseType;
                    break;
                }
            }

            // Run the conversion only if database was changed, if nothing changed then this wizard should never have appeared
            if (destinationType != Configuration.DatabaseType)
            {
                // The && operator short-circuits, so the destination is not tested once the source
                // test fails. Each failed test has already shown its own message.
                if (this.TestConnection(Configuration.DatabaseType) && this.TestConnection(destinationType))
                {
                    // Ok, both databases can connect at the moment

                    // Now, run the actual conversion
                    if (this.ConvertDatabaseType(Configuration.DatabaseType, destinationType))
                    {
                        // Ok, perform the actual change
                        Configuration.DatabaseType = destinationType;

                        // Done, all is ok and done
                        return true;
                    }
                }
            }
            else
            {
                // Nothing happened, we just set it.
                return true;
            }

            // Ok, if we still havn't bailed out, and returned true, something went wrong. 
            // Return false to tell that the change did not happen. 
            // Individual error messages should already have been prompted to the user (from where the check or error occured).
            return false;
        }

        /// <summary>
        /// Test the connection before continuing with the actual conversion
        /// </summary>
        /// <param name="databaseType"></param>
        /// <returns>True if the connection was successful, false if not.</returns>
        private bool TestConnection(DatabaseTypeEnum databaseType)
        {
            // Sqllite doesn't have to be tested, skip the test
            if (databaseType == DatabaseTypeEnum.SQLite || databaseType == DatabaseTypeEnum.SQLServerCompact)
            {
                // Always true, skip test
                return true;
            }

            // Load settings and then test the connection
            using (SqlSecureConnectionString connectionString = new SqlSecureConnectionString(databaseType))
            {
                // Stored connection settings that cannot be loaded count as a failed test. The
                // user is pointed to the Configure button.
                if (connectionString.LoadFromStore())
                {
                    string exception;
                    bool result = connectionString.TestConnection(out exception);

                    if (result == false)
                    {
                        if (ActivityLog.Enabled) ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Error, "Test Connection - " + "An error occurred during the connection test, of the database type " +
                                Enum.GetName(typeof(DatabaseTypeEnum), databaseType) + ". The error message was: " + exception);
                        MessageBox.Show(this, "An error occurred during the connection test. The error message was: " + exception,
                            "Connection test failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    return result;
                }
                else
                {
                    if (ActivityLog.Enabled) ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Error, "Test Connection - " + "Failed to load the connection properties of the database type " +
                        Enum.GetName(typeof(DatabaseTypeEnum), databaseType) + ". Please press the 'Configure' button to setup the correct connection properties.");
                    MessageBox.Show(this, "Failed to load the connection properties of the database type " +
                        Enum.GetName(typeof(DatabaseTypeEnum), databaseType) + "." + Environment.NewLine +
                        "Please press the 'Configure' button to setup the correct connection properties.",
                        "Connection test", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            return false;
        }

        /// <summary>
        /// Perform the actual conversion
        /// </summary>
        /// <param name="sourceDbType">The database type an instance is currently using</param>
        /// <param name="destionationDbType">The database type an instance will use in the future</param>
        /// <returns></returns>
        private bool ConvertDatabaseType(DatabaseTypeEnum sourceDbType, DatabaseTypeEnum destionationDbType)
        {
            // If the test method fails, error messages should already have been prompted to the user.
            bool result = false;
            bool errorOccurred = false;
            // This flag is set before the try and cleared at the end. Every exception inside the
            // try is caught, so the clearing line is always reached, including on the failure and
            // zero-objects paths.
            Configuration.DatabaseConversionRunning = true;

            string sourceDatabaseName = Enum.GetName(typeof(DatabaseTypeEnum), sourceDbType);
            string destinationDatabaseName = Enum.GetName(typeof(DatabaseTypeEnum), destionationDbType);

            try
            {
                // Now, we need to query for any plugins/database plugins available to use on this system.
                // We then need to cast these and store them in a logical mapping that we can use to convert the actual objects in the database. 
                // That way, if plugins are using concrete table names (ie, they are in SQLServer and need another name in SQLite), we can figure this out. 
                // During a database transition, we treat these as logical instances of each other.
                AssemblyInspector inspector = new AssemblyInspector(Configuration.DatabaseObjectPaths, new Type[] { typeof(IDatabaseObject) });
                inspector.RequiresMarshalByRef = false;

                int numberOfDatabaseObjectsFound = inspector.PerformSearch();
                // When no IDatabaseObject is found, result stays false. The caller then sees a
                // failed conversion with no message shown from here.
                if (numberOfDatabaseObjectsFound != 0)
                {
                    if (ActivityLog.Enabled)
                    {
                        ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Started, (new String('-', 100)));
                        ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Started, "Database Conversion commenced from type " +
                                sourceDatabaseName + " to " + destinationDatabaseName);
                    }

                    // Setup a map for logical database names
                    // Key: The logical database name of the IDatabaseObject. 
                    // A triplet where first is the type name, second is the assembly filename, and third is supported database for this object. 
                    Dictionary<string, List<Triplet<string, string, DatabaseTypeEnum>>> databaseMap =
                        new Dictionary<string, List<Triplet<string, string, DatabaseTypeEnum>>>();

                    // Builds the map from logical name to all implementations, one entry per
                    // database type. Only objects with IsSupportedBySolution set are added.
                    foreach (AssemblyInspector.AssemblyInformation assemblyInformation in inspector.FoundAssemblies)
                    {
                        foreach (string discoveredType in assemblyInformation.TypeNames)
                        {
                            IDatabaseObject tmpObject = null;
                            try
                            {
                                // An uninitialized instance is enough to read the logical name,
                                // support flag and database type. Real instances are created only
                                // later for the pair actually converted.
                                tmpObject = AssemblyInspector.CreateUninitializedObject(discoveredType, assemblyInformation.Filename) as IDatabaseObject;
                                if (tmpObject != null && tmpObject.IsSupportedBySolution)
                                {
                                    List<Triplet<string, string, DatabaseTypeEnum>> rawObjects;
                                    if (databaseMap.TryGetValue(tmpObject.DatabaseLogicalName, out rawObjects) == false)
                                    {
                                        rawObjects = new List<Triplet<string, string, DatabaseTypeEnum>>();
                                        databaseMap.Add(tmpObject.DatabaseLogicalName, rawObjects);
                                    }

                                    rawObjects.Add(new Triplet<string, string, DatabaseTypeEnum>(discoveredType, assemblyInformation.Filename, tmpObject.DatabaseType));
                                }
                            }
                            catch (Exception)
                            {
                                // Ignore any error, the objects in this solution should not cause exception, it means they're not supported on this platform, that's OK.
                            }
                            finally
                            {
                                tmpObject = null;
                            }
                        }
                    }

                    // Now we need actual instances of these, a set for the source type and destination type.
                    Action methodWorkInformation = null;

                    // Create a busy form (WaitForm) with animated 
                    using (BusyForm frm = new BusyForm())
                    {
                        frm.PaintBorder = true;
                        frm.WaitText = "Please wait";
                        frm.Start();
                        // The callback is assigned after Start and before ShowDialog. The
                        // conversion loop and the form shutdown both live inside it, so the dialog
                        // stays up until every logical database has been handled or one has
                        // failed.
                        frm.WorkCallback = methodWorkInformation = delegate()
                        {
                            // A logical name is converted only when both the source type and the
                            // destination type have an entry. For example, "X" with SQLite and
                            // SQLServer entries converts from SQLite to SQLServer, while a name
                            // with only a SQLite entry is skipped silently.
                            foreach (KeyValuePair<string, List<Triplet<string, string, DatabaseTypeEnum>>> currentPair in databaseMap)
                            {
                                Pair<string, string> sourcePair = null;
                                Pair<string, string> destinationPair = null;

                                // Find the source and destination objects for this logical database
                                foreach (Triplet<string, string, DatabaseTypeEnum> databaseContext in currentPair.Value)
                                {
                                    // Update Current pair, to be used in next step
                                    if (databaseContext.Third == sourceDbType)
                                    {
                                        sourcePair = new Pair<string, string>(databaseContext.First, databaseContext.Second);
                                    }
                                    else if (databaseContext.Third == destionationDbType)
                                    {
                                        destinationPair = new Pair<string, string>(databaseContext.First, databaseContext.Second);
                                    }
                                }

                                // Now we have created a logical map of the source database object and what the destination database for that object uses
                                // Let's do the actual conversion
                                if (sourcePair != null && destinationPair != null)
                                {
                                    IDatabaseObject sourceObject = null;
                                    IDatabaseObject destinationObject = null;
                                    try
                                    {
                                        sourceObject = AssemblyInspector.CreateInstance(sourcePair.First, sourcePair.Second) as IDatabaseObject;
                                        destinationObject = AssemblyInspector.CreateInstance(destinationPair.First, destinationPair.Second) as IDatabaseObject;
                                        if (sourceObject != null && destinationObject != null)
                                        {
                                            // Now, run the actual conversion
                                            bool methodResult = sourceObject.ConvertTo(destinationObject);
                                            if (methodResult == false)
                                            {
                                                string message = "Failed to convert the database " + currentPair.Key + 
                                                    " from type " + sourceDatabaseName + " to " + destinationDatabaseName;
                                                if (ActivityLog.Enabled)
                                                {
                                                    // Log detailed message
                                                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Error, message);
                                                }

                                                // Notify user
                                                MessageBox.Show(this, message, "Conversion failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                errorOccurred = true;
                                                // This break leaves the loop over logical names, so
                                                // later databases are not converted after the first
                                                // failure. The finally block still disposes both
                                                // objects.
                                                break;
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        if (sourceObject != null)
                                        {
                                            sourceObject.Dispose();
                                            sourceObject = null;
                                        }
                                        if (destinationObject != null)
                                        {
                                            destinationObject.Dispose();
                                            destinationObject = null;
                                        }
                                    }
                                }
                            }

                            // Stop and Close are marshalled to the form's thread whatever thread
                            // runs this callback. Closing the form is what ends the ShowDialog
                            // call below.
                            ControlsHelper.SyncInvoke(frm, new MethodInvoker(delegate()
                            {
                                frm.Stop();
                                frm.Close();
                            }));
                        };

                        // Show the form in "Busy" mode
                        frm.ShowDialog(this);
                    }


                    // Done!
                    result = (errorOccurred == false);
                }
            }
            catch (Exception ex)
            {
                // All handling of an exception, including the user message, happens only when
                // exception logging is enabled. Otherwise the failure is just the false return.
                if (ExceptionLog.Enabled)
                {
                    NameValueCollection parameters = new NameValueCollection(1);
                    parameters.Add("Method", "DatabaseConversion :: UCDatabaseConversion :: ConvertDatabaseType");
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Critical, parameters);

                    string message = "Failed to convert the database from type " + sourceDatabaseName + " to " + destinationDatabaseName;
                    if (ActivityLog.Enabled)
                    {
                        // Log detailed message
                        ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Error, "ConvertDatabaseType failed - " + message);
                    }

                    // Notify user
                    MessageBox.Show(this, message, "Conversion failed", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);

                    // An SQL Server Compact destination gets an extra hint after the generic
                    // message.
                    if (destionationDbType == DatabaseTypeEnum.SQLServerCompact)
                    {
                        if (ActivityLog.Enabled) ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Started, "ConvertDatabaseType failed - Most likely 'Microsoft SQL Server Compact 4.0' Issue. Please download and install 'Microsoft SQL Server Compact 4.0' runtime drivers from Microsoft Download Center");

                        // Guessing the error is MSSQLSERVERCE_Install.zip issue - since this is a common pitfall
                        MessageBox.Show(this, "Please download and install 'Microsoft SQL Server Compact 4.0' runtime drivers from Microsoft Download Center", "Most likely 'Microsoft SQL Server Compact 4.0' Issue", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                    }
                }
            }

            // Notify user of success, if success was earned.
            string text = "Succeeded to convert all the databases from type " + sourceDatabaseName + " to " + destinationDatabaseName;
            if (ActivityLog.Enabled)
            {
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Started, "Now: " + DateTime.Now);
                // The timestamp and closing separator are written whatever the outcome. The
                // success line is written only when result is true.
                if (result)
                {
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Started, text);
                }
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Started, (new String('-', 100)));
            }

            if (result)
            {
                MessageBox.Show(this, text, "Conversion succeeded", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            Configuration.DatabaseConversionRunning = false;

            // Return the result, true on success, false on error
            return result;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this._lblAvailableDatabaseTypes = new System.Windows.Forms.Label();
            this._pnlDatabaseList = new PellaLor.Common.Windows.Controls.DataRepeaterPanel();
            this.SuspendLayout();
            // 
            // _lblAvailableDatabaseTypes
            // 
            this._lblAvailableDatabaseTypes.AutoSize = true;
            this._lblAvailableDatabaseTypes.Location = new System.Drawing.Point(14, 13);
            this._lblAvailableDatabaseTypes.Name = "_lblAvailableDatabaseTypes";
            this._lblAvailableDatabaseTypes.Size = new System.Drawing.Size(125, 13);
            this._lblAvailableDatabaseTypes.TabIndex = 7;
            this._lblAvailableDatabaseTypes.Text = "Available database types";
            // 
            // _pnlDatabaseList
            // 
            this._pnlDatabaseList.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
                | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this._pnlDatabaseList.AutoScroll = true;
            this._pnlDatabaseList.Location = new System.Drawing.Point(10, 32);
            this._pnlDatabaseList.Name = "_pnlDatabaseList";
            this._pnlDatabaseList.Size = new System.Drawing.Size(574, 256);
            this._pnlDatabaseList.TabIndex = 3;
            // 
            // UCDatabaseConversion
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._lblAvailableDatabaseTypes);
            this.Controls.Add(this._pnlDatabaseList);
            this.Name = "UCDatabaseConversion";
            this.Size = new System.Drawing.Size(600, 302);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
