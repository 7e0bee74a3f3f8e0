/*
 * Keeps product keys in memory and mirrors them under one machine-wide registry key, where each
 * value name is a product key and its data is the checksummed key string. LoadKeys validates every
 * value and deletes the ones that fail. SaveKeys rewrites all values from the list. ActiveKeys
 * filters by the current time, and the DataSet methods flatten keys into one seven-column table.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using Microsoft.Win32;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Tools.Security;

namespace PellaLor.Enterprise
{
	public sealed class ProductKeyCollection : System.Collections.CollectionBase
	{
		#region Constants

		private const string SW_REGISTRY_ROOT = "Software\\PellaLor\\Enterprise\\Licensing";

		#endregion

		/// <summary>
		/// Any parse or checksum exception is published and turned into null, which LoadKeys treats
		/// as a key to remove.
		/// </summary>
		internal static ProductKey FromSumKey(string key, string sumKey, string identity, string machineIdentity)
		{
			try
			{
				return ProductKey.Parse(key, sumKey);
			}
			catch(Exception ex)
			{
				ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.Important);
			}
			return null;
		}

		internal static string CreateKeySum(ref ProductKey key, string identity, string machineIdentity)
		{
			return "";
		}

		public void LoadKeys(string identity, string machineIdentity)
		{
			// The key is opened writable because bad values are deleted during the scan; if it is
			// missing, nothing is loaded.
			RegistryKey basekey = Registry.LocalMachine.OpenSubKey(SW_REGISTRY_ROOT, true);
			if(basekey == null)
			{
				return;
			}
			string[] valueNames = basekey.GetValueNames();
			// Existing entries are not cleared first, so a second call adds each valid key again.
			foreach(string key in valueNames)
			{
				// A value that is not a string becomes null through the as cast. Parse then fails
				// on it, so it is removed like any other bad key.
				ProductKey prodKey = FromSumKey(key, basekey.GetValue(key, "") as string, identity, machineIdentity);
				if(prodKey == null)
				{
					ExceptionManager.PublishMessage("The product key " + key + " did not validate, it has been removed.", EventLogEntryType.Error);
					// bad key
					basekey.DeleteValue(key, false);
				}
				else
				{
					// good key
					this.Add(prodKey);
				}
			}
			basekey.Close();
		}

		public void SaveKeys(string identity, string machineIdentity)
		{
			RegistryKey basekey = Registry.LocalMachine.OpenSubKey(SW_REGISTRY_ROOT, true);
			if(basekey == null)
			{
				// After creating the key the method calls itself once, expecting the reopen to
				// find it.
				Registry.LocalMachine.CreateSubKey(SW_REGISTRY_ROOT);
				this.SaveKeys(identity, machineIdentity);
				return;
			}
			string[] valueNames = basekey.GetValueNames();
			try
			{
				// Old values are deleted first, so keys no longer in the list leave the registry.
				// A failure here is published, and writing still goes on.
				foreach(string key in valueNames)
				{
					basekey.DeleteValue(key, false);
				}
			}
			catch(Exception ex)
			{
				ExceptionManager.Publish(new Exception("Error while correcting existing keys", ex), Diagnostics.EXCEPTION_LOG_LEVEL.Important);
			}
			try
			{
				foreach(ProductKey key in List)
				{
					ProductKey aux = key;
					// A foreach variable cannot be passed by ref, hence the local copy.
					basekey.SetValue(key.Key, CreateKeySum(ref aux, identity, machineIdentity));
				}
			}
			catch(Exception ex)
			{
				ExceptionManager.Publish(new Exception("Error while updating key information", ex), Diagnostics.EXCEPTION_LOG_LEVEL.Important);
			}
			basekey.Close();
		}

		#region Public methods

		public int Add(ProductKey key)
		{
			return List.Add(key);
		}

		#endregion

		#region Public properties

		public ProductKey this[int index]
		{
			get
			{
				return List[index] as ProductKey;
			}
		}

		#endregion

		public ProductKey[] ActiveKeys()
		{
			ArrayList result = new ArrayList();
			foreach(ProductKey key in List)
			{
				// The test keeps a key whose start is at or before now and whose end is at or
				// after now, so both bounds are inclusive.
				if(key.StartDate.CompareTo(DateTime.Now) < 1)
				{
					// key started
					if(key.EndDate.CompareTo(DateTime.Now) > -1)
					{
						// key not expired
						result.Add(key);
					}
				}
			}
			return result.ToArray(typeof(ProductKey)) as ProductKey[];
		}
		public ProductKey[] AllKeys()
		{
			ArrayList result = new ArrayList();
			foreach(ProductKey key in List)
			{
				result.Add(key);
			}
			return result.ToArray(typeof(ProductKey)) as ProductKey[];
		}

		public DataSet ProductKeysAsDataSet()
		{
			DataSet ret = new DataSet("List-ProductKeys");
			DataTable productKeys = new DataTable("ProductKeys");
			// Notifications are suspended while rows load. AcceptChanges then marks every row
			// Unchanged, so the returned set carries no pending edits.
			productKeys.BeginInit();
			productKeys.Columns.Add("ProductKey", typeof(string));
			productKeys.Columns.Add("Start", typeof(DateTime));
			productKeys.Columns.Add("End", typeof(DateTime));
			productKeys.Columns.Add("Clients", typeof(long));
			productKeys.Columns.Add("Name", typeof(string));
			productKeys.Columns.Add("Data", typeof(string));
			productKeys.Columns.Add("Type", typeof(int));
			productKeys.EndInit();
			productKeys.BeginLoadData();
			foreach(ProductKey key in List)
			{
				// Values follow column order: MailboxCount's int goes into the long Clients
				// column, and the enum is cast to int for Type.
				productKeys.Rows.Add(new object[]{
					key.Key, key.StartDate,	key.EndDate, key.MailboxCount, key.KeyName, key.KeyData, (int)(key.Type)
				});
			}
			productKeys.EndLoadData();
			productKeys.AcceptChanges();
			ret.Tables.Add(productKeys);
			return ret;
		}

		public DataSet ActiveProductKeysAsDataSet()
		{
			DataSet ret = new DataSet("List-ProductKeys");
			DataTable productKeys = new DataTable("ProductKeys");
			productKeys.BeginInit();
			productKeys.Columns.Add("ProductKey", typeof(string));
			productKeys.Columns.Add("Start", typeof(DateTime));
			productKeys.Columns.Add("End", typeof(DateTime));
			productKeys.Columns.Add("Clients", typeof(long));
			productKeys.Columns.Add("Name", typeof(string));
			productKeys.Columns.Add("Data", typeof(string));
			productKeys.Columns.Add("Type", typeof(int));
			productKeys.EndInit();
			productKeys.BeginLoadData();
			// The schema and names match ProductKeysAsDataSet, but the rows come from the
			// ActiveKeys snapshot.
			ProductKey[] list = ActiveKeys();
			foreach(ProductKey key in list)
			{
				productKeys.Rows.Add(new object[]{
					key.Key, key.StartDate,	key.EndDate, key.MailboxCount, key.KeyName, key.KeyData, (int)(key.Type)
				});
			}
			productKeys.EndLoadData();
			productKeys.AcceptChanges();
			ret.Tables.Add(productKeys);
			return ret;
		}
	}
}
