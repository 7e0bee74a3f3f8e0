/*
 * Holds one user group's sender-filter settings: global white and black lists of addresses and
 * domains, a lock-down flag and whether internal mail is ignored. The settings travel as a one-row
 * DataSet whose columns are defined by CreateDataSet. GetSettings fetches that DataSet from the
 * user group store, or builds one from the current fields, and brings older layouts up to the
 * current columns. LoadSettings parses the row into lower-cased, sorted arrays plus one wildcard
 * flag per list, all under a writer lock on SyncObject. SetSettings stores a new DataSet and
 * reloads, and SortUserFilterProperties gives per-user lists the same split, lower-case and sort
 * treatment.
 */
using System;

namespace PellaLor.Enterprise.Filters
{
    public class SenderFilterConfiguration : FilterConfiguration
    {
        /// <summary>
        /// Key under which these settings are stored in the user group configuration and registered
        /// with the base class.
        /// </summary>
        internal const string SW_MODULE_GUID = "{6A87ADB0-C5AD-48CF-963D-C14F71732C5F}";
        /// <summary>
        /// Template shared by all instances and built once by CreateDataSet; callers only ever
        /// receive Clone copies of it, so its single table stays without rows.
        /// </summary>
        private static System.Data.DataSet DefaultSettings = null;

        /// <summary>
        /// The four lists start empty so GetSettings can join them before any load. After
        /// LoadSettings they are lower case and sorted, and an empty stored value becomes a
        /// one-element array holding "".
        /// </summary>
        internal string[] GlobalWhiteListEmail = new string[0];
        internal string[] GlobalWhiteListDomain = new string[0];
        internal string[] GlobalBlackListEmail = new string[0];

        internal string[] GlobalBlackListDomain = new string[0];
        internal bool IsLockedDowned = false;

        /// <summary>
        /// Each flag is true when at least one entry of the matching list contains '*' or '?';
        /// LoadSettings recomputes them on every call.
        /// </summary>
        internal bool GlobalWhiteListEmail_HasWildcard = false;
        internal bool GlobalWhiteListDomain_HasWildcard = false;
        internal bool GlobalBlackListEmail_HasWildcard = false;
        internal bool GlobalBlackListDomain_HasWildcard = false;
        internal bool IgnoreInternalEmails = true;

        /// <summary>
        /// Writer lock for LoadSettings and SetSettings, reader lock for GetSettings.
        /// </summary>
        private readonly PellaLor.Enterprise.Tools.ReaderWriterLock SyncObject = new PellaLor.Enterprise.Tools.ReaderWriterLock();

        public SenderFilterConfiguration(int userGroupID)
            : base(userGroupID, SW_MODULE_GUID)
        {
        }

        public override void LoadSettings()
        {
            try
            {
                // GetSettings, called next, takes a reader lock on this same SyncObject while this
                // writer lock is still held.
                this.SyncObject.AcquireWriterLock();

                System.Data.DataSet ds = this.GetSettings();
                // Only the first row of the first table is read, so a table with no rows throws
                // here.
                System.Data.DataRow r = ds.Tables[0].Rows[0];
                IgnoreInternalEmails = Convert.ToBoolean(r["IgnoreInternalEmails"]);
                this.IsLockedDowned = System.Convert.ToBoolean(r["LockDown"]);
                this.GlobalWhiteListEmail = System.Convert.ToString(r["GWLE"]).ToLower().Split(",".ToCharArray());
                this.GlobalWhiteListDomain = System.Convert.ToString(r["GWLD"]).ToLower().Split(",".ToCharArray());
                this.GlobalBlackListEmail = System.Convert.ToString(r["GBLE"]).ToLower().Split(",".ToCharArray());
                this.GlobalBlackListDomain = System.Convert.ToString(r["GBLD"]).ToLower().Split(",".ToCharArray());

                Array.Sort(this.GlobalWhiteListEmail);
                Array.Sort(this.GlobalWhiteListDomain);
                Array.Sort(this.GlobalBlackListEmail);
                Array.Sort(this.GlobalBlackListDomain);

                // Indexes 0 to 3 stand for white email, white domain, black email and black
                // domain. Each flag is cleared before its list is scanned, so a wildcard removed
                // from the settings does not leave a stale true.
                for (int currentList = 0; currentList != 4; currentList++)
                {
                    string[] entries = null;
                    switch (currentList)
                    {
                        case 0:
                            entries = this.GlobalWhiteListEmail;
                            this.GlobalWhiteListEmail_HasWildcard = false;
                            break;

                        case 1:
                            entries = this.GlobalWhiteListDomain;
                            this.GlobalWhiteListDomain_HasWildcard = false;
                            break;

                        case 2:
                            entries = this.GlobalBlackListEmail;
                            this.GlobalBlackListEmail_HasWildcard = false;
                            break;

                        case 3:
                            entries = this.GlobalBlackListDomain;
                            this.GlobalBlackListDomain_HasWildcard = false;
                            break;
                    }

                    for (int i = 0; i < entries.Length; i++)
                    {
                        string s = entries[i];
                        // Example: ["*.spam.com", "a.com"] in list 1 sets
                        // GlobalWhiteListDomain_HasWildcard at index 0.
                        if (s.IndexOfAny((@"*?").ToCharArray()) != -1)
                        {
                            switch (currentList)
                            {
                                case 0:
                                    {
                                        this.GlobalWhiteListEmail_HasWildcard = true;
                                    }
                                    break;

                                case 1:
                                    {
                                        this.GlobalWhiteListDomain_HasWildcard = true;
                                    }
                                    break;

                                case 2:
                                    {
                                        this.GlobalBlackListEmail_HasWildcard = true;
                                    }
                                    break;

                                case 3:
                                    {
                                        this.GlobalBlackListDomain_HasWildcard = true;
                                    }
                                    break;
                            }

                            // Leaves only the inner entry loop, because one wildcard is enough to
                            // set that list's flag; the outer loop goes on to the next list.
                            break;
                        }
                    }
                }
            }
            finally
            {
                this.SyncObject.ReleaseWriterLock();
            }

            // Runs after the lock is released; it sets _doFilterMessage to true and
            // _doPostFilterMessage to false.
            this.InitializeFilterProperties();
        }

        private void InitializeFilterProperties()
        {
            this._doFilterMessage = true;
            this._doPostFilterMessage = false;
        }

        /// <summary>
        /// Returns a schema-only clone with six columns and no rows, so callers must add a row
        /// themselves, for example through SetDefaultSettings.
        /// </summary>
        public static System.Data.DataSet CreateDataSet()
        {
            if (DefaultSettings == null)
            {
                DefaultSettings = new System.Data.DataSet();
                System.Data.DataTable t = DefaultSettings.Tables.Add();
                t.BeginInit();
                t.Columns.Add(new System.Data.DataColumn("GWLE", typeof(System.String)));
                t.Columns.Add(new System.Data.DataColumn("GWLD", typeof(System.String)));
                t.Columns.Add(new System.Data.DataColumn("GBLE", typeof(System.String)));
                t.Columns.Add(new System.Data.DataColumn("GBLD", typeof(System.String)));
                t.Columns.Add(new System.Data.DataColumn("LockDown", typeof(System.Boolean)));
                t.Columns.Add(new System.Data.DataColumn("IgnoreInternalEmails", typeof(System.Boolean)));
                t.EndInit();
            }

            return DefaultSettings.Clone();
        }

        /// <summary>
        /// Appends one row with empty lists, LockDown false and IgnoreInternalEmails true, then
        /// accepts it so the row is Unchanged. The table must already have the CreateDataSet
        /// columns.
        /// </summary>
        public static void SetDefaultSettings(ref System.Data.DataSet ds)
        {
            System.Data.DataTable dt = ds.Tables[0];

            System.Data.DataRow r;
            r = dt.NewRow();
            r["GWLE"] = "";
            r["GWLD"] = "";
            r["GBLE"] = "";
            r["GBLD"] = "";
            r["LockDown"] = false;
            r["IgnoreInternalEmails"] = true;

            dt.BeginLoadData();
            dt.Rows.Add(r);
            dt.EndLoadData();
            dt.AcceptChanges();
        }

        /// <summary>
        /// Treats the stored layout as outdated when its column count differs from the template or
        /// any of its column names is not in it. It then rebuilds a default row and copies across
        /// values whose lower-cased column names match. Stored-only columns are dropped and new
        /// columns keep their defaults. Example: a stored row without IgnoreInternalEmails has 5
        /// columns against 6, so the result carries the old values plus IgnoreInternalEmails =
        /// true.
        /// </summary>
        private void ValidateDataSetStructure(ref System.Data.DataSet ds)
        {
            // DefaultSettings is read directly below, so the template must exist first.
            if (DefaultSettings == null)
            {
                SenderFilterConfiguration.CreateDataSet();
            }

            bool isNewVersion = ds.Tables[0].Columns.Count != DefaultSettings.Tables[0].Columns.Count;
            if (!isNewVersion)
            {
                foreach (System.Data.DataColumn dc in ds.Tables[0].Columns)
                {
                    if (!DefaultSettings.Tables[0].Columns.Contains(dc.ColumnName))
                    {
                        isNewVersion = true;
                        break;
                    }
                }
            }

            if (isNewVersion)
            {
                // The stored table must hold at least one row for the migration to work.
                System.Data.DataRow oldRow = ds.Tables[0].Rows[0];
                System.Data.DataSet newDs = SenderFilterConfiguration.CreateDataSet();

                SenderFilterConfiguration.SetDefaultSettings(ref newDs);

                System.Data.DataRow newRow = newDs.Tables[0].Rows[0];
                newRow.BeginEdit();

                System.Collections.Specialized.StringCollection allColumns = new System.Collections.Specialized.StringCollection();
                foreach (System.Data.DataColumn dc in newDs.Tables[0].Columns)
                {
                    allColumns.Add(dc.ColumnName.ToLower());
                }
                foreach (System.Data.DataColumn oldColumn in ds.Tables[0].Columns)
                {
                    if (allColumns.Contains(oldColumn.ColumnName.ToLower()))
                    {
                        newRow[oldColumn.ColumnName] = oldRow[oldColumn.ColumnName];
                    }
                }
                newRow.EndEdit();
                newRow.AcceptChanges();
                // Replaces the caller's reference, so GetSettings returns the migrated DataSet.
                ds = newDs;
            }
        }

        /// <summary>
        /// Under a reader lock, returns the stored DataSet, migrated if needed. If nothing is
        /// stored, it builds a row from the current fields, which before any load means empty
        /// lists, LockDown false and IgnoreInternalEmails true.
        /// </summary>
        public override System.Data.DataSet GetSettings()
        {
            try
            {
                this.SyncObject.AcquireReaderLock();

                PellaLor.Enterprise.UserGroupConfiguration ugc = PellaLor.Enterprise.UserGroupConfiguration.GetUserGroupConfiguration(this._userGroupID);

                System.Data.DataSet ds = ugc.GetFilterConfiguration(SW_MODULE_GUID);
                if (ds == null)
                {
                    ds = SenderFilterConfiguration.CreateDataSet();

                    System.Data.DataTable dt = ds.Tables[0];

                    System.Data.DataRow r;
                    r = dt.NewRow();
                    // Joining with "," reverses the split in LoadSettings, so lists already loaded
                    // go back out lower-cased and sorted.
                    r["GWLE"] = string.Join(",", this.GlobalWhiteListEmail);
                    r["GWLD"] = string.Join(",", this.GlobalWhiteListDomain);
                    r["GBLE"] = string.Join(",", this.GlobalBlackListEmail);
                    r["GBLD"] = string.Join(",", this.GlobalBlackListDomain);
                    r["LockDown"] = this.IsLockedDowned;
                    r["IgnoreInternalEmails"] = this.IgnoreInternalEmails;

                    dt.BeginLoadData();
                    dt.Rows.Add(r);
                    dt.EndLoadData();
                    dt.AcceptChanges();
                }
                else
                    this.ValidateDataSetStructure(ref ds);
                return ds;
            }
            finally
            {
                this.SyncObject.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// A null DataSet, or one without tables or rows, is ignored without error. Otherwise the
        /// writer lock spans both the store write and LoadSettings, which takes the writer lock on
        /// the same object again.
        /// </summary>
        public override void SetSettings(System.Data.DataSet newSettings)
        {
            if (newSettings == null || newSettings.Tables.Count == 0 || newSettings.Tables[0].Rows.Count == 0)
                return;
            try
            {
                this.SyncObject.AcquireWriterLock();

                PellaLor.Enterprise.UserGroupConfiguration ugc = PellaLor.Enterprise.UserGroupConfiguration.GetUserGroupConfiguration(this._userGroupID);
                ugc.SetFilterConfiguration(SW_MODULE_GUID, newSettings);

                this.LoadSettings();
            }
            finally
            {
                this.SyncObject.ReleaseWriterLock();
            }
        }

        protected override void Refresh()
        {
            // Ignoring result of function.
            PellaLor.Enterprise.UserGroupConfiguration ugc = 
                PellaLor.Enterprise.UserGroupConfiguration.GetUserGroupConfiguration(this._userGroupID);
            // The returned DataSet is discarded; LoadSettings then reads the settings through
            // GetSettings.
            ugc.GetFilterConfiguration(SW_MODULE_GUID, false); 
            this.LoadSettings();
        }

        /// <summary>
        /// Yields null when the base lookup returns an object that is not a
        /// SenderFilterConfiguration.
        /// </summary>
        public static SenderFilterConfiguration GetFilterConfiguration(int userGroupID)
        {
            return FilterConfiguration.GetFilterConfiguration(SW_MODULE_GUID, userGroupID) as SenderFilterConfiguration;
        }

        /// <summary>
        /// Reads the per-user keys UWLE, UWLD, UBLE and UBLD. A missing key gives an empty array,
        /// while a key whose value is empty gives [""]. No wildcard flags are computed here.
        /// </summary>
        internal static void SortUserFilterProperties(System.Collections.Specialized.StringDictionary filterProperties, out string[] userWhiteListEmail, out string[] userWhiteListDomain, out string[] userBlackListEmail, out string[] userBlackListDomain)
        {
            userWhiteListEmail = new String[0];
            if (filterProperties.ContainsKey("UWLE"))
            {
                userWhiteListEmail = filterProperties["UWLE"].ToLower().Split(",".ToCharArray());
            }

            userWhiteListDomain = new String[0];
            if (filterProperties.ContainsKey("UWLD"))
            {
                userWhiteListDomain = filterProperties["UWLD"].ToLower().Split(",".ToCharArray());
            }

            userBlackListEmail = new String[0];
            if (filterProperties.ContainsKey("UBLE"))
            {
                userBlackListEmail = filterProperties["UBLE"].ToLower().Split(",".ToCharArray());
            }

            userBlackListDomain = new String[0];
            if (filterProperties.ContainsKey("UBLD"))
            {
                userBlackListDomain = filterProperties["UBLD"].ToLower().Split(",".ToCharArray());
            }

            Array.Sort(userWhiteListEmail);
            Array.Sort(userWhiteListDomain);
            Array.Sort(userBlackListEmail);
            Array.Sort(userBlackListDomain);
        }
    }
}
