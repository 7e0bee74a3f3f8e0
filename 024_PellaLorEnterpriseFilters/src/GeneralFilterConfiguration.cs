/*
 * Holds one user group's general filter settings and converts them between a stored one-row,
 * three-column DataSet, with the size in kilobytes, and in-memory fields, with the size in bytes.
 * LoadSettings reads the row through GetSettings and sets the processing flags. GetSettings builds
 * a set from the fields when none is stored, or migrates one whose columns differ from the schema.
 * SetSettings stores a new set and reloads it, and a reader-writer lock guards these steps.
 */
using System;
using System.Data;
using System.Collections.Specialized;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.MailServer;

namespace PellaLor.Enterprise.Filters
{
	public class GeneralFilterConfiguration : FilterConfiguration
	{
		internal const string SW_MODULE_GUID = "{0E80578D-63BA-4308-964C-D19335BC25B6}";
		internal const long DEFAULT_MAX_MESSAGESIZE = 250L;

		internal enum FILTER_ENABLE_STATUS : short
		{
			UNKNOWN = -1,
			DISABLED = (short) 0,
			ENABLED = (short) 1,
		}

		internal enum MAILPROCESSTYPE : short
		{
			PROCESS_ALL_MAILS = (short) 0,
			PROCESS_ONLY_BELOW = (short) 1,
		}

		internal FILTER_ENABLE_STATUS FilterEnableStatus = FILTER_ENABLE_STATUS.UNKNOWN;
		internal MAILPROCESSTYPE MailProcessType = MAILPROCESSTYPE.PROCESS_ALL_MAILS;
		/// <summary>
		/// In bytes: the default 256,000 becomes 250 kilobytes in GetSettings and 256,000 again in
		/// LoadSettings.
		/// </summary>
		internal long MailMaxSize = (256 * 1000L);
		private readonly ReaderWriterLock SyncObject = new ReaderWriterLock();

		public GeneralFilterConfiguration(int userGroupID) :
			base(userGroupID, SW_MODULE_GUID)
		{
			LoadSettings();
		}

		private void InitializeFilterProperties()
		{
			// Only DISABLED turns both flags off; ENABLED and UNKNOWN turn them on.
			if (FilterEnableStatus == FILTER_ENABLE_STATUS.DISABLED)
			{
				DoFilterMessage = false;
				DoPostFilterMessage = false;
				return;
			}
			DoFilterMessage = true;
			DoPostFilterMessage = true;
		}

		public override void LoadSettings()
		{
			try
			{
				SyncObject.AcquireWriterLock();
				FilterEnableStatus = FILTER_ENABLE_STATUS.ENABLED;
				MailMaxSize = 256 * 1000L;
				MailProcessType = MAILPROCESSTYPE.PROCESS_ONLY_BELOW;

				DataSet ds = GetSettings();

				DataRow dataRow = ds.Tables[0].Rows[0];
				FilterEnableStatus = (FILTER_ENABLE_STATUS) Convert.ToInt16(dataRow["filterEnableStatus"]);
				MailProcessType = (MAILPROCESSTYPE) Convert.ToInt16(dataRow["mailProcessType"]);
				// Stored kilobytes become bytes, so 250 gives 256,000.
				MailMaxSize = Convert.ToInt32(dataRow["mailMaxSize"] ) * 1024; // for k-bytes

				InitializeFilterProperties();
			}
			finally
			{
				SyncObject.ReleaseWriterLock();
			}
		}

		private static DataSet DefaultSettings = null;

		public static DataSet CreateDataSet()
		{
			// The schema is built once and cached. Callers get a Clone, which copies the three
			// columns but no rows, so editing a result never alters the template.
			if (DefaultSettings == null)
			{
				DefaultSettings = new DataSet();
				DataTable t = DefaultSettings.Tables.Add();
				t.BeginInit();
				t.Columns.Add("filterEnableStatus", Type.GetType("System.Int16"));
				t.Columns.Add("mailProcessType", Type.GetType("System.Int16"));
				t.Columns.Add("mailMaxSize", Type.GetType("System.Int32"));
				t.EndInit();
				t.AcceptChanges();
			}
			return DefaultSettings.Clone();
		}

		public static void SetDefaultSettings(ref DataSet ds)
		{
			// Writes by position, so it depends on the column order CreateDataSet defines. The new
			// row is enabled, only-below, 250 kilobytes.
			DataTable t = ds.Tables[0];
			DataRow dataRow = t.NewRow();
			dataRow[0] = FILTER_ENABLE_STATUS.ENABLED;
			dataRow[1] = MAILPROCESSTYPE.PROCESS_ONLY_BELOW;
			dataRow[2] = DEFAULT_MAX_MESSAGESIZE;
			t.BeginLoadData();
			t.Rows.Add(dataRow);
			t.EndLoadData();
			t.AcceptChanges();
		}

		private void ValidateDataSetStructure(ref DataSet ds)
		{
			if(DefaultSettings == null)
			{
				CreateDataSet();
			}
			// A stored set is rebuilt when its column count differs from the template or it has a
			// column the template lacks.
			bool changed = 
				(ds.Tables[0].Columns.Count !=
					DefaultSettings.Tables[0].Columns.Count);
			if (!changed)
			{
				foreach (DataColumn c in ds.Tables[0].Columns)
				{
					if(!DefaultSettings.Tables[0].Columns.Contains(c.ColumnName))
					{
						changed = true;
						break;
					}
				}
			}
			if(changed)
			{
				// The rebuilt row starts from defaults and takes each old value whose column name
				// matches ignoring case. For example, a set holding only filterEnableStatus and
				// mailMaxSize keeps both values and gets mailProcessType 1; extra columns are
				// dropped.
				DataRow oldDataRow = ds.Tables[0].Rows[0];
				DataSet newDS = CreateDataSet();
				SetDefaultSettings(ref newDS);
				DataRow newDataRow = newDS.Tables[0].Rows[0];
				newDataRow.BeginEdit();
				StringCollection sc = new StringCollection();
				foreach( DataColumn c in newDS.Tables[0].Columns)
				{
					sc.Add(c.ColumnName.ToLower());
				}
				foreach (DataColumn c in ds.Tables[0].Columns)
				{
					if(sc.Contains(c.ColumnName.ToLower()))
					{
						newDataRow[c.ColumnName] = oldDataRow[c.ColumnName];
					}
				}
				newDataRow.EndEdit();
				newDataRow.AcceptChanges();
				ds = newDS;
			}
		}

		public override DataSet GetSettings()
		{
			try
			{
				SyncObject.AcquireReaderLock();
				DataSet ds = (DataSet) UserGroupConfiguration.
					GetUserGroupConfiguration(_userGroupID).
					GetFilterConfiguration(SW_MODULE_GUID);
				// With nothing stored, the current fields become the row, so a first LoadSettings
				// reads back the defaults it has just set.
				if(ds == null)
				{
					ds = CreateDataSet();
					DataTable t = ds.Tables[0];
					DataRow dataRow = t.NewRow();

					dataRow[0] = Convert.ToInt16(FilterEnableStatus);
					dataRow[1] = Convert.ToInt16(MailProcessType);
					// save for k-bytes
					dataRow[2] = Convert.ToInt32(MailMaxSize / 1024L);

					t.BeginLoadData();
					t.Rows.Add(dataRow);
					t.EndLoadData();
					t.AcceptChanges();
				}
				else
				{
					ValidateDataSetStructure(ref ds);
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
			// Null sets, or sets with no table or no row, are ignored. Otherwise the set is stored
			// for the group and the fields are reloaded from it.
			if (newSettings != null &&
				newSettings.Tables.Count != 0 &&
				newSettings.Tables[0].Rows.Count != 0)
			{
				try
				{
					SyncObject.AcquireWriterLock();
					UserGroupConfiguration.
						GetUserGroupConfiguration(_userGroupID).
						SetFilterConfiguration(SW_MODULE_GUID, newSettings);
					LoadSettings();
				}
				finally 
				{
					SyncObject.ReleaseWriterLock();
				}
			}
		}

		protected override void Refresh()
		{
			UserGroupConfiguration.
				GetUserGroupConfiguration(_userGroupID).
				GetFilterConfiguration(SW_MODULE_GUID, false);
			LoadSettings();
		}

		public static GeneralFilterConfiguration GetFilterConfiguration(int userGroupID)
		{
			// Returns null when nothing is registered for the group or the object found has
			// another type; GeneralFilter.LoadSettings relies on that null to create one.
			return FilterConfiguration.
				GetFilterConfiguration(SW_MODULE_GUID, userGroupID)
				as GeneralFilterConfiguration;
		}
	}
}
