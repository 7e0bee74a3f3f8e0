using System;
using System.Data;
using System.Collections.Specialized;

using PellaLor.Enterprise.Tools;


namespace PellaLor.Enterprise.Filters 
{
	/// <summary>
	/// Trusted Sender Filter Configuration
	/// </summary>
	public class TrustedSenderFilterConfiguration : FilterConfiguration
	{
		#region private members

		// the synchronization access
		private readonly ReaderWriterLock SyncObject = new ReaderWriterLock();

		// the sw module guid of this filter
		internal const string SW_MODULE_GUID = "{C8D043F0-9B95-4556-9DFB-C7371EC947A4}";

		// default dataset used when creating a new dataset
		static DataSet DefaultSettings = null;
		// for program stability
		static internal readonly int DEFAULT_NUMBER_OF_EMAILS_BEFORE_TRUST = 4;
		// for program stability
		static internal readonly int DEFAULT_STANDBY_MINUTES = 2;		

		#endregion

		#region internal members

		/// <summary>
		/// This enum is used to determine if the trusted sender filter is enabled or not
		/// </summary>
		internal enum FILTER_ENABLE_STATUS : short 
		{
			UNKNOWN = -1, 
			DISABLED = 0, 
			ENABLED_TOOLBAR_USERS = 1, 
			ENABLED_FOR_ALL = 2,
			// the name the filter's administration control gives it
			ENABLED_ALL = ENABLED_FOR_ALL
		} 
		// this variable holds the current filter enable status for this user 
		internal FILTER_ENABLE_STATUS FilterEnableStatus 
			= FILTER_ENABLE_STATUS.UNKNOWN;

		// the number of times the user should send email to the recipient until the recipient is considered a trusted sender for that user
		internal int NoEmailsBeforeTrust = DEFAULT_NUMBER_OF_EMAILS_BEFORE_TRUST;

		// the number of minutes the email should be kept in the stand by queue to see if the user will make another attempt
		internal int StandbyMinutes = DEFAULT_STANDBY_MINUTES;

		#endregion
	
		#region dataset structure
		
		/// <summary>
		/// Returns an empty table with all the columns needed to store a Trusted Sender Filter Configuration
		/// </summary>
		public static DataSet CreateDataSet()
		{
			// The template is built once and shared. Callers always receive a clone with the same
			// columns and no rows, so the template itself is never filled.
			if (DefaultSettings == null ) 
			{
				DefaultSettings = new DataSet();	
				
				DataTable settings = DefaultSettings.Tables.Add();
				settings.BeginInit();
				settings.Columns.Add( "filterEnableStatus", Type.GetType("System.Int16") );	
				settings.Columns.Add("noEmailsBeforeTrust", Type.GetType("System.Int32") );
				settings.Columns.Add("standbyMinutes", Type.GetType("System.Int32") );
				settings.EndInit();
				settings.AcceptChanges();
			}
			// Clone copies the structure only. Callers must add a row before reading Rows[0].
			return ( DefaultSettings.Clone() );
		}

		/// <summary>
		/// Sets a set of default settings
		/// </summary>
		public static void SetDefaultSettings( ref DataSet ds ) 
		{
			// Falls back to the first table when no table has this name. CreateDataSet makes an
			// unnamed table, so the fallback is the usual path.
			DataTable settings = ds.Tables["TrustedSenderFilterSettings"];
			if ( settings == null ) 
			{
				settings = ds.Tables[0];
			}

			DataRow row = settings.NewRow();
			
			// Columns are set by position, so this order must match the column order in
			// CreateDataSet.
			row[0] = FILTER_ENABLE_STATUS.ENABLED_TOOLBAR_USERS;
			row[1] = DEFAULT_NUMBER_OF_EMAILS_BEFORE_TRUST;
			row[2] = DEFAULT_STANDBY_MINUTES;
			
			settings.BeginLoadData();
			settings.Rows.Add(row);
			settings.EndLoadData();
			settings.AcceptChanges();
		}

		/// <summary>
		/// Makes sure the Trusted Sender Filter Configuration dataset has the right structure (otherwise adapts it)
		/// </summary>
		private void ValidateDataSetStructure( ref DataSet ds )
		{
			// DefaultSettings may still be null if no dataset was created yet. The template is
			// needed below for the column comparison.
			if ( DefaultSettings == null ) 
			{
				CreateDataSet();
			}

			// The column count is compared first, so an extra or missing column triggers the
			// rebuild even when the names overlap.
			bool invalidColumns = ( ds.Tables[0].Columns.Count != DefaultSettings.Tables[0].Columns.Count );
			if (!invalidColumns)
			{
				foreach (DataColumn column in ds.Tables[0].Columns )
				{
					// Contains on a DataColumnCollection ignores case, so a stored column that
					// differs only in case is not treated as invalid.
					if ( ! DefaultSettings.Tables[0].Columns.Contains(column.ColumnName) ) 
					{
						invalidColumns = true;
						break;
					}
				}
			}

			if ( invalidColumns ) 
			{
				// Assumes the stored table has at least one row. An empty stored table throws
				// here.
				DataRow storedRow = ds.Tables[0].Rows[0];

				DataSet transformedDs = CreateDataSet();
				// Starting from defaults means any column missing from the stored data keeps its
				// default value.
				SetDefaultSettings( ref transformedDs );		
				DataRow transformedRow = transformedDs.Tables[0].Rows[0];
				transformedRow.BeginEdit();

				StringCollection columns = new StringCollection();
				foreach ( DataColumn column in transformedDs.Tables[0].Columns ) 
				{
					columns.Add( column.ColumnName.ToLower() );
				}
				
				foreach ( DataColumn column in ds.Tables[0].Columns ) 
				{
					// The lowercase lookup keeps values whose stored column names differ in case
					// from the expected ones.
					if ( columns.Contains( column.ColumnName.ToLower() ) ) 
					{
						transformedRow[column.ColumnName] = storedRow[column.ColumnName];
					}
				}

				transformedRow.EndEdit();
				transformedRow.AcceptChanges();

				// The repaired dataset replaces the caller's reference. It is not written back to
				// storage here.
				ds = transformedDs;
			}
		}
		#endregion

		#region constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="TrustedSenderFilterConfiguration"> TrustedSenderFilterConfiguration</see> class.
		/// </summary>
		/// <param name="userGroupID">The user group for which the filter configuration will be used.</param>
		public TrustedSenderFilterConfiguration( int userGroupID ) 
			: base( userGroupID, SW_MODULE_GUID ) 
		{
			LoadSettings();
		}

		#endregion

		#region protected and private methods

		/// <summary>
		/// Loads the filter settings from the database.
		/// </summary>
		public override void LoadSettings() 
		{			
			try 
			{
				SyncObject.AcquireWriterLock();								
		
				// default settings
                FilterEnableStatus = FILTER_ENABLE_STATUS.ENABLED_FOR_ALL;
				NoEmailsBeforeTrust = DEFAULT_NUMBER_OF_EMAILS_BEFORE_TRUST;
				StandbyMinutes = DEFAULT_STANDBY_MINUTES;

				// Defaults are assigned before reading because GetSettings builds its fallback row
				// from these fields when the user group has nothing stored, so a group without
				// settings loads the defaults.
				DataSet settings = GetSettings();
				
				// Only the first row is read, and it must exist. GetSettings always returns at
				// least one row for a fresh or repaired dataset.
				DataRow row = settings.Tables[0].Rows[0];
				
				// The stored short is cast without a range check, so a value outside -1 to 2
				// becomes an unnamed enum value.
				FilterEnableStatus = (FILTER_ENABLE_STATUS)Convert.ToInt16( row["filterEnableStatus"] );

				NoEmailsBeforeTrust = Convert.ToInt32( row["noEmailsBeforeTrust"] );

				StandbyMinutes = Convert.ToInt32( row["standbyMinutes"] );
								
				InitializeFilterProperties();
			} 
			finally 
			{
				SyncObject.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Loads the filter properties.
		/// </summary>
        /// <remarks>Important thing to remember is, the filtering is done at two level. First level is for deciding
        /// if the filter should be applied at the time when another filter has decided to spam a mail, second level
        /// is when only your filter has decided that a mail is a spam. So, we need to decide if you want to filter the
        /// email sent by user to the filter again. We are doing it by DoPostFilterMessage.
        /// </remarks>
		private void InitializeFilterProperties() 
		{
			if ( FilterEnableStatus == FILTER_ENABLE_STATUS.DISABLED ) 
			{
				DoFilterMessage = false;
				DoPostFilterMessage = false;
			}
            else
            {
                DoFilterMessage = true;
                DoPostFilterMessage = true;
            }
		}

		#endregion
		
		#region public methods and properties
		/// <summary>
		/// Returns the settings
		/// </summary>
		public override DataSet GetSettings() 
		{
			try 
			{
				SyncObject.AcquireReaderLock();
				
				DataSet ds = UserGroupConfiguration.GetUserGroupConfiguration( _userGroupID ).GetFilterConfiguration( SW_MODULE_GUID );

				if ( ds == null ) 
				{
					ds = CreateDataSet();

                    DataTable settings = ds.Tables[0];

                    DataRow row = settings.NewRow();

                    // The current field values are used, so the result depends on what
                    // LoadSettings assigned just before.
                    row[0] = this.FilterEnableStatus;
                    row[1] = this.NoEmailsBeforeTrust;
                    row[2] = this.StandbyMinutes;

                    settings.BeginLoadData();
                    settings.Rows.Add(row);
                    settings.EndLoadData();
                    settings.AcceptChanges();

				} 
				else 
				{
					// Stored data with an outdated column layout is mapped onto the expected
					// layout.
					ValidateDataSetStructure( ref ds );
				}

				return ds;
			} 
			finally 
			{
				SyncObject.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Saves the settings
		/// </summary>
		public override void SetSettings( DataSet newSettings )
		{			
			// Null or empty input is ignored, so stored settings cannot be cleared through this
			// method.
			if ( newSettings == null || newSettings.Tables.Count == 0 || newSettings.Tables[0].Rows.Count == 0 ) 
			{
				return;
			}
			
			try 
			{
				SyncObject.AcquireWriterLock();
				
				UserGroupConfiguration.GetUserGroupConfiguration( this._userGroupID ).SetFilterConfiguration( SW_MODULE_GUID, newSettings );

				// Reloading after the save keeps the in-memory fields in step with what was just
				// stored.
				LoadSettings();
			} 
			finally 
			{
				SyncObject.ReleaseWriterLock();
			}
		}

		#endregion

		protected override void Refresh()
		{
			// The false argument is passed to the user group configuration before the reload. Its
			// effect is decided there.
			UserGroupConfiguration.GetUserGroupConfiguration( this._userGroupID ).GetFilterConfiguration( SW_MODULE_GUID, false );
			LoadSettings();
		}

		/// <summary>
		/// Returns an instance of the filter configuration that is
		/// shared between all filters within the same application 
		/// domain AND the same user group.
		/// </summary>
		/// <param name="userGroupID"></param>
		/// <returns></returns>
		public static TrustedSenderFilterConfiguration GetFilterConfiguration( int userGroupID ) 
		{
			// The as cast yields null if the shared instance under this module id is of another
			// type.
			return ( GetFilterConfiguration( SW_MODULE_GUID, userGroupID ) as TrustedSenderFilterConfiguration );
		}

	}
}
