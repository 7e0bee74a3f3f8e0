/*
 * Holds one user group's antivirus filter settings in fields and keeps them in step with a one-row
 * table of four Int16 columns, stored through UserGroupConfiguration under the module key. The
 * constructor calls LoadSettings, which resets the fields to defaults, pulls the table through
 * GetSettings and decides whether the filter step runs. GetSettings builds a default row when
 * nothing is stored, rebuilds tables whose columns differ from the static schema, and forces
 * detection to None when the antivirus engine flag is off. SetSettings stores a new table and then
 * reloads. The instance lock is taken around each of these three methods.
 */
using System;
using System.Data;
using System.Collections.Specialized;

namespace PellaLor.Enterprise.Filters
{
    public class AntivirusFilterConfiguration : FilterConfiguration
    {
        internal const string SW_MODULE_GUID = "{E4D06AB7-0A7E-444d-A29F-021B3CC74C2F}";
        internal const string DATATABLE_NAME = "AntivirusFilterSettingsFenvonix";
        /// <summary>
        /// Built once by CreateDataSet and used only as a schema template; no rows are ever added
        /// to it, and callers get clones of its structure.
        /// </summary>
        private static DataSet DefaultSettings = null;

        /// <summary>
        /// LoadSettings and SetSettings take the writer side, GetSettings the reader side.
        /// </summary>
        private readonly Tools.ReaderWriterLock SyncObject = new Tools.ReaderWriterLock();

        private const CleanTypeEnum DEFAULT_CLEANTTYPE = CleanTypeEnum.ReplaceContentWithSafeContent;
        private const DetectionTypeEnum DEFAULT_DETECTIONTYPE = DetectionTypeEnum.Virus;
        private const ScanTypeEnum DEFAULT_SCANTYPE = ScanTypeEnum.Normal;
        private const HeuristicLevelEnum DEFAULT_HEURISTIC_LEVEL = HeuristicLevelEnum.Normal;
        private const bool DEFAULT_ENABLE_STATE = true;

        private CleanTypeEnum _cleanType = DEFAULT_CLEANTTYPE;
        private DetectionTypeEnum _detectionType = DEFAULT_DETECTIONTYPE;
        private ScanTypeEnum _scanType = DEFAULT_SCANTYPE;
        private HeuristicLevelEnum _heuristicLevel = DEFAULT_HEURISTIC_LEVEL;

        public AntivirusFilterConfiguration(int userGroupID)
            : base(userGroupID, SW_MODULE_GUID)
        {
            LoadSettings();
        }

        /// <summary>
        /// The enums use short as their underlying type, so a cast moves their values straight into
        /// and out of the Int16 columns.
        /// </summary>
        public enum ScanTypeEnum : short
        {
            Normal,
            Quick,
            Full
        }
        public enum HeuristicLevelEnum : short
        {
            Normal,
            Off,
            High
        }
        public enum CleanTypeEnum : short
        {
            ReplaceContentWithSafeContent,
            ReplaceContentWithSafeContentAttachOriginal,
			DeleteEmail,
            LeaveEmailIntact,
            // the name the filter (AntivirusFilter) gives the replacing of the infected content
            DeleteInfectedContent = ReplaceContentWithSafeContent
        }
        /// <summary>
        /// Bit flags: Virus and Spyware can combine, so 0x03 means both, and None (0) turns
        /// detection off.
        /// </summary>
        public enum DetectionTypeEnum : short
        {            
            Virus = 0x01,
            Spyware = 0x02,
            None = 0x00
        }

        public bool ScanSpyware
        {
            // Masks one bit: with detection 0x03, 0x03 & 0x02 = 0x02, so this is true; with 0x01
            // it is false.
            get { return ((_detectionType & DetectionTypeEnum.Spyware) == DetectionTypeEnum.Spyware); }
        }
        public bool ScanVirus
        {
            get { return ((_detectionType & DetectionTypeEnum.Virus) == DetectionTypeEnum.Virus); }
        }


        public override void LoadSettings()
        {
            try
            {
                SyncObject.AcquireWriterLock();
                // Fields are reset first, so if reading the stored table throws, the instance
                // keeps defaults rather than earlier values. GetSettings also uses these reset
                // values when it builds a row for a missing record.
                this._cleanType = DEFAULT_CLEANTTYPE;
                this._detectionType = DEFAULT_DETECTIONTYPE;
                this._scanType = DEFAULT_SCANTYPE;
                this._heuristicLevel = DEFAULT_HEURISTIC_LEVEL;

                DataSet settings = GetSettings();

                // Only the first row is read. The casts do no range check, so an unknown number is
                // kept as an unnamed enum value.
                DataRow dr = settings.Tables[0].Rows[0];
                this._cleanType = (CleanTypeEnum)Convert.ToInt16(dr["cleanType"]);
                this._detectionType = (DetectionTypeEnum)Convert.ToInt16(dr["detectionType"]);
                this._scanType = (ScanTypeEnum)Convert.ToInt16(dr["scanType"]);
                this._heuristicLevel = (HeuristicLevelEnum)Convert.ToInt16(dr["heuristicLevel"]);

                // The filter step runs only when the antivirus engine is present and at least one
                // detection bit is set; the post-filter step is off in both cases.
                if (Configuration.VIRUSfighterInstalled && this._detectionType != DetectionTypeEnum.None)
                {
                    DoFilterMessage = true;
                    DoPostFilterMessage = false;
                }
                else
                {
                    DoFilterMessage = false;
                    DoPostFilterMessage = false;
                }
            }
            finally
            {
                SyncObject.ReleaseWriterLock();
            }
        }


        #region GetSettings /  SetSettings
        public override DataSet GetSettings()
        {
            try
            {
                SyncObject.AcquireReaderLock();
                UserGroupConfiguration ugc = UserGroupConfiguration.GetUserGroupConfiguration(_userGroupID);
                DataSet ds = ugc.GetFilterConfiguration(SW_MODULE_GUID);

                // No stored record: a fresh table gets one row from the current fields. When
                // called from LoadSettings, those fields hold the defaults.
                if (ds == null)
                {
                    ds = CreateDataSet();
                    DataTable dt = ds.Tables[0];

                    // nincs rekord: felvisszük az alapbeállításokat
                    DataRow dr = dt.NewRow();
                    dr[0] = (short)this._cleanType;
                    dr[1] = (short)this._detectionType;
                    dr[2] = (short)this._scanType;
                    dr[3] = (short)this._heuristicLevel;

                    dt.BeginLoadData();
                    dt.Rows.Add(dr);
                    dt.EndLoadData();
                    // AcceptChanges marks the added row as unchanged, so the table reads as loaded
                    // data rather than a pending insert.
                    dt.AcceptChanges();
                }
                else
                {
                    // May replace ds with a rebuilt table; the row below is taken from whichever
                    // table results.
                    ValidateDataSetStructure(ref ds);

                    DataRow dr = ds.Tables[0].Rows[0];
                    // ha nem telepített a vírusüldöző
                    // akkor módosítsuk a settings dataset-ben a detectiontype-ot None-ra
                    if (!Configuration.VIRUSfighterInstalled)
                    {
                        // Without the engine, detection is forced to None in the returned data, so
                        // LoadSettings turns the filter off. AcceptChanges keeps the override from
                        // showing as a pending edit.
                        dr.BeginEdit();
                        dr["detectionType"] = (short)DetectionTypeEnum.None;
                        dr.EndEdit();
                        dr.AcceptChanges();
                    }
                }

                return ds;
            }
            finally
            {
                SyncObject.ReleaseReaderLock();
            }
        }
        public override void SetSettings(DataSet newSettings)
        {
            // Null input, input without tables and input without rows are all ignored, and the
            // current settings stay.
            if (newSettings == null || newSettings.Tables.Count == 0 || newSettings.Tables[0].Rows.Count == 0)
                return;
            try
            {
                SyncObject.AcquireWriterLock();
                UserGroupConfiguration ugc = UserGroupConfiguration.GetUserGroupConfiguration(_userGroupID);
                ugc.SetFilterConfiguration(SW_MODULE_GUID, newSettings);
                // Reloading after storing brings the fields and the filter switches in line with
                // what was saved.
                LoadSettings();
            }
            finally
            {
                SyncObject.ReleaseWriterLock();
            }
        }
        /// <summary>
        /// Refreshes user group configuration first, then resets values in this class.
        /// </summary>
        protected override void Refresh()
        {
            UserGroupConfiguration ugc = UserGroupConfiguration.GetUserGroupConfiguration(_userGroupID);
            ugc.GetFilterConfiguration(SW_MODULE_GUID, false);

            LoadSettings();
        }
        #endregion

        public static AntivirusFilterConfiguration GetFilterConfiguration(int userGroupID)
        {
            // Because of the as cast, this returns null when the shared lookup yields an object of
            // another type.
            return FilterConfiguration.GetFilterConfiguration(SW_MODULE_GUID, userGroupID) as AntivirusFilterConfiguration;
        }

        // hozzuk létre az adattáblát (amire a Dataset felépül)
        public static DataSet CreateDataSet()
        {
            // The schema is built once and kept. Each call returns Clone, which copies the columns
            // but no rows, so callers get an empty table to fill.
            if (DefaultSettings == null)
            {
                DefaultSettings = new DataSet();

                DataTable dt = DefaultSettings.Tables.Add(DATATABLE_NAME);
                dt.BeginInit();
                dt.Columns.Add("cleanType", Type.GetType("System.Int16"));
                dt.Columns.Add("detectionType", Type.GetType("System.Int16"));
                dt.Columns.Add("scanType", Type.GetType("System.Int16"));
                dt.Columns.Add("heuristicLevel", Type.GetType("System.Int16"));
                dt.EndInit();
                dt.AcceptChanges();
            }
            return DefaultSettings.Clone();
        }
        public static void SetDefaultSettings(ref DataSet ds)
        {
            // The table is looked up by name, so ds must come from CreateDataSet or carry the same
            // table name. One default row is appended after any rows already there.
            DataTable dt = ds.Tables[DATATABLE_NAME];

            // nincs rekord: felvisszük az alapbeállításokat
            DataRow dr = dt.NewRow();
            dr[0] = (short)DEFAULT_CLEANTTYPE;
            dr[1] = (short)DEFAULT_DETECTIONTYPE;
            dr[2] = (short)DEFAULT_SCANTYPE;
            dr[3] = (short)DEFAULT_HEURISTIC_LEVEL;

            dt.BeginLoadData();
            dt.Rows.Add(dr);
            dt.EndLoadData();
            dt.AcceptChanges();
        }
        /// <summary>
        /// Validálja, hogy a paraméterként beadott dataset megfelel-e az aktuális szerkezetnek.
        /// Ha nem, akkor létrehoz egy újat, és azt adja vissza.
        /// </summary>
        /// <param name="ds">Dataset amit ellenőrizni kell</param>
        private void ValidateDataSetStructure(ref DataSet ds)
        {
            if (DefaultSettings == null)
                CreateDataSet();

            // A rebuild is needed when the column count differs or any stored column name is
            // absent from the schema. For example, a table lacking heuristicLevel has three
            // columns against four.
            bool needToReCreate = (ds.Tables[0].Columns.Count != DefaultSettings.Tables[0].Columns.Count);
            if (!needToReCreate)
            {
                foreach (DataColumn col in ds.Tables[0].Columns)
                {
                    if (!DefaultSettings.Tables[0].Columns.Contains(col.ColumnName))
                    {
                        needToReCreate = true;
                        break;
                    }
                }
            }

            if (needToReCreate)
            {
                // The stored table must have at least one row, or this indexer throws; only its
                // first row is carried over.
                DataRow currentRow = ds.Tables[0].Rows[0];
                DataSet validSettings = CreateDataSet();
                SetDefaultSettings(ref validSettings);
                DataRow newRow = validSettings.Tables[0].Rows[0];
                newRow.BeginEdit();

                StringCollection validNames = new System.Collections.Specialized.StringCollection();
                foreach (DataColumn col in validSettings.Tables[0].Columns)
                {
                    validNames.Add(col.ColumnName.ToLower());
                }
                // Names are compared in lower case. Columns known to the schema keep their stored
                // values, unknown columns are dropped, and missing columns keep defaults. With
                // stored columns cleanType, scanType and one extra column, cleanType and scanType
                // are copied while detectionType and heuristicLevel stay at their defaults.
                foreach (DataColumn col in ds.Tables[0].Columns)
                {
                    if (validNames.Contains(col.ColumnName.ToLower()))
                    {
                        newRow[col.ColumnName] = currentRow[col.ColumnName];
                    }
                }

                newRow.EndEdit();
                newRow.AcceptChanges();
                ds = validSettings;
            }
        }

        /// <summary>
        /// These setters change only the in-memory values. They are not stored, and the next
        /// LoadSettings overwrites them.
        /// </summary>
        public CleanTypeEnum CleanType
        {
            get { return _cleanType; }
            set { _cleanType = value; }
        }

        public DetectionTypeEnum DetectionType
        {
            get { return _detectionType; }
            set { _detectionType = value; }
        }

        public ScanTypeEnum ScanType
        {
            get { return _scanType; }
            set { _scanType = value; }
        }

        public HeuristicLevelEnum HeuristicLevel
        {
            get { return _heuristicLevel; }
            set { _heuristicLevel = value; }
        }
    }
}
