namespace PellaLor.Enterprise.Administration
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.IO;

	using PellaLor.Enterprise.Web;
	using PellaLor.Enterprise.Web.Text;



	/// <summary>
	/// This class is a helper class that contains always used functions used
	/// by interface objects.
	/// </summary>
	public class DataFunctions
	{
		/// <summary>
		/// This function reads a property from a dataset.
		/// </summary>
		/// <param name="pDataset">The dataset from which the property is to be read.</param>
		/// <param name="pPropertyName">The name of the property.</param>
		/// <param name="pDefaultValue">The default value that is to be returned if the
		/// property was not found.</param>
		/// <returns>The property value or the default value if the property was not
		/// found.</returns>
		public static object GetProperty(ref DataSet pDataset, string pPropertyName,
			object pDefaultValue)
		{
			DataTable dataTable = pDataset.Tables[0];
			return GetProperty(ref dataTable, pPropertyName, pDefaultValue);
		}



		/// <summary>
		/// This function reads a property from a datatable.
		/// </summary>
		/// <param name="pDataTable">The datatable from which the property is read.</param>
		/// <param name="pPropertyName">The name of the property.</param>
		/// <param name="pDefaultValue">The default value if the property is not found.</param>
		/// <returns>The property value or the default value if the property was not
		/// found.</returns>
		public static object GetProperty(ref DataTable pDataTable, string pPropertyName,
			object pDefaultValue)
		{
			// Single quotes in the name are doubled so the name stays one string literal inside
			// the Select filter, e.g. O'Neil becomes 'O''Neil'. A null name gives Property=''
			// here.
			DataRow[] results = pDataTable.Select("Property='" +
				(pPropertyName == null ? null : pPropertyName.Replace("'", "''")) + "'");
			if ( results.Length > 0 )
			{
				// Only the first matching row is read, so if a name appears in more than one row,
				// the later rows are ignored.
				return results[0]["Value"];
			}
			else
			{
				return pDefaultValue;
			}
		}



		/// <summary>
		/// This function changes a property in a dataset.
		/// </summary>
		/// <param name="pDataSet">The dataset where the property should be changed.</param>
		/// <param name="pPropertyName">The name of the property.</param>
		/// <param name="pValue">The property value.</param>
		public static void SetProperty(ref DataSet pDataSet, string pPropertyName, object pValue)
		{
			DataTable dataTable = pDataSet.Tables[0];
			SetProperty(ref dataTable, pPropertyName, pValue);
		}



		/// <summary>
		/// This function changes a property in a datatable.
		/// </summary>
		/// <param name="pDataTable">The datatable where the property should be changed.</param>
		/// <param name="pPropertyName">The name of the property.</param>
		/// <param name="pValue">The property value.</param>
		public static void SetProperty(ref DataTable pDataTable, string pPropertyName, object pValue)
		{
			// Quotes are doubled here in the same way as in GetProperty, so reading and writing
			// match the same rows.
			DataRow[] results = pDataTable.Select("Property='" +
				(pPropertyName == null ? null : pPropertyName.Replace("'", "''")) + "'");
			if ( results.Length > 0 )
			{
				// Only the first matching row is changed; any duplicate rows keep their old
				// values.
				results[0]["Value"] = pValue;
			}
			else
			{
				// The array is placed by column position, so the table must have exactly the name
				// column first and the value column second.
				pDataTable.Rows.Add(new object[] {pPropertyName, pValue});
			}
		}



		/// <summary>
		/// This function reads a field value from a dataset.
		/// </summary>
		/// <param name="pDataSet">The input dataset.</param>
		/// <param name="pFieldName">The name of the field.</param>
		/// <param name="pDefaultValue">The default value if the field was not found.</param>
		/// <returns>The field value or the default value if the field was not found.</returns>
		public static object GetField(ref DataSet pDataSet, string pFieldName,
			object pDefaultValue)
		{
			DataTable dataTable = pDataSet.Tables[0];
			return GetField(ref dataTable, pFieldName, pDefaultValue);
		}



		/// <summary>
		/// This function reads a field value from a datatable. The datatable should only
		/// contain one data row. If there is more row in the datatable the first row
		/// will be used.
		/// </summary>
		/// <param name="pDataTable">The input datatable.</param>
		/// <param name="pFieldName">The name of the field.</param>
		/// <param name="pDefaultValue">The default value if the datatable has no rows.</param>
		/// <returns>The field value or the default value if the datatable has no rows.</returns>
		public static object GetField(ref DataTable pDataTable, string pFieldName,
			object pDefaultValue)
		{
			// An empty table gives the default, but a missing column is not caught and throws from
			// the row indexer.
			if ( pDataTable.Rows.Count > 0 )
			{
				DataRow row = pDataTable.Rows[0];
				return GetField(ref row, pFieldName);
			}
			else
			{
				return pDefaultValue;
			}
		}

		
		
		/// <summary>
		/// This function reads a field value from a datarow.
		/// </summary>
		/// <param name="pDataRow">The input datarow.</param>
		/// <param name="pFieldName">The name of the field.</param>
		/// <returns>The field value.</returns>
		public static object GetField(ref DataRow pDataRow, string pFieldName)
		{
			return pDataRow[pFieldName];
		}

		

		/// <summary>
		/// Sets a field value in a dataset. If the table does not exist in the dataset
		/// a new table is added to the supplied dataset.
		/// </summary>
		/// <param name="pDataSet">The input dataset.</param>
		/// <param name="pTableName">The table name in the dataset.</param>
		/// <param name="pFieldName">The name of the field.</param>
		/// <param name="pValue">The new value for the field.</param>
		public static void SetField(ref DataSet pDataSet, string pTableName, string pFieldName,
			object pValue)
		{
			// The name lookup returns null for an unknown table, so a new empty table is added
			// before the write.
			DataTable dataTable = pDataSet.Tables[pTableName];
			if ( dataTable == null )
			{
				// A table added here has no rows or columns, so the write that follows still needs
				// a row at index 0.
				dataTable = pDataSet.Tables.Add(pTableName);
			}
			SetField(ref dataTable, pFieldName, pValue);
		}

		

		/// <summary>
		/// Sets a field value in a dataset. The changed field value will be th first value
		/// in the first dataset table.
		/// </summary>
		/// <param name="pDataSet">The input dataset.</param>
		/// <param name="pFieldName">The name of the field.</param>
		/// <param name="pValue">The new value for the field.</param>
		public static void SetField(ref DataSet pDataSet, string pFieldName, object pValue) 
		{
			DataTable dataTable = pDataSet.Tables[0];
			SetField(ref dataTable, pFieldName, pValue);
		}
		


		/// <summary>
		/// Sets a field value in a datatable. The datatable should contain only one
		/// datarow.
		/// </summary>
		/// <param name="pDataTable">The input datatable.</param>
		/// <param name="pFieldName">The name of the field.</param>
		/// <param name="pValue">A new value for the field.</param>
		public static void SetField(ref DataTable pDataTable, string pFieldName, object pValue)
		{
			// The table must hold at least one row; with none, Rows[0] throws.
			DataRow row = pDataTable.Rows[0];
			row.BeginEdit();
			row[pFieldName] = pValue;
			row.EndEdit();
			// AcceptChanges marks the row as unchanged, so a data adapter update will not send
			// this value to the database.
			row.AcceptChanges();
		}



		/// <summary>
		/// This function reads the content of a resource file that is embedded as
		/// an embedded resource into any assembly.
		/// </summary>
		/// <param name="resourceName">The name of the resource with a,e path
		/// relative to the project root.</param>
		/// <returns>The resource file content or null if the resource was not
		/// found.</returns>
		public static byte[] LoadResourceFile(string resourceName)
		{
			byte[] fileContent = null;
			Stream fileStream = null;

			try
			{
				System.Reflection.Assembly currentAssembly =
					System.Reflection.Assembly.GetExecutingAssembly();
				// A missing resource gives a null stream; the Length access then throws, the catch
				// takes it, and null is returned.
				fileStream = currentAssembly.GetManifestResourceStream(resourceName);
				// The whole resource is read into a buffer of its stated length; this assumes the
				// stream length fits in an int.
				int length = (int)fileStream.Length;
				fileContent = new byte[length];
				fileStream.Read(fileContent, 0, length);
			}
			catch(Exception)
			{
			}
			finally
			{
				// The stream is closed even when reading fails, because the finally block always
				// runs.
				if ( fileStream != null )
				{
					fileStream.Close();
				}
			}

			return fileContent;
		}

		

		/// <summary>
		/// This function validates an email address.
		/// </summary>
		public static bool ValidateEmail(string email)
		{
			return Tools.CommonFunc.ValidateEmail(email);
		}

		

		/// <summary>
		/// This function validates a domain.
		/// </summary>
		public static bool ValidateDomain(string domain)
		{
			return Tools.CommonFunc.ValidateDomain(domain);
		}


		
		#region Text
		internal static readonly string TEXT_SECTION = "DataFunctions";
		/// <summary>
		/// The array index of each text is the text ID passed to GetText, so the order must stay in
		/// step with the cases below.
		/// </summary>
		internal static readonly string[] TEXT = new string[]
			{
				"Continue pending",
				"Paused",
				"Pause pending",
				"Running",
				"Starting",
				"Stopped",
				"Stopping",
				"Unknown"
			};
		#endregion



		/// <summary>
		/// This function returns a string representation of the service
		/// status. If the status is "stopped" then a red colourful text,
		/// otherwise the service status.
		/// </summary>
		/// <param name="serviceStatus">The service status.</param>
		/// <returns>A string representation of the service status.</returns>
		public static string TranslateServiceStatus(string serviceStatus, int languageID)
		{
			// The English status strings must match the incoming text exactly; any other value,
			// including null, falls to the default case and is shown as "Unknown".
			switch ( serviceStatus )
			{
				case "Continue pending" : serviceStatus =
					TextResourceBase.GetText(languageID, TEXT_SECTION, 0, TEXT[0]);
					break;
				case "Paused" : serviceStatus =
					TextResourceBase.GetText(languageID, TEXT_SECTION, 1, TEXT[1]);
					break;
				case "Pause pending" : serviceStatus =
					TextResourceBase.GetText(languageID, TEXT_SECTION, 2, TEXT[2]);
					break;
				case "Running" : serviceStatus =
					TextResourceBase.GetText(languageID, TEXT_SECTION, 3, TEXT[3]);
					break;
				case "Starting" : serviceStatus =
					TextResourceBase.GetText(languageID, TEXT_SECTION, 4, TEXT[4]);
					break;
				// Only the stopped state is wrapped in HTML, so the result must be written out as
				// markup, not encoded text.
				case "Stopped" : serviceStatus = string.Format(
					@"<font color=red>{0}</font>",
					TextResourceBase.GetText(languageID, TEXT_SECTION, 5, TEXT[5])
					);
					break;
				case "Stopping" : serviceStatus =
					TextResourceBase.GetText(languageID, TEXT_SECTION, 6, TEXT[6]);
					break;
				default : serviceStatus =
					TextResourceBase.GetText(languageID, TEXT_SECTION, 7, TEXT[7]);
					break;
			}
			return serviceStatus;
		}



		/// <summary>
		/// Common functions.
		/// </summary>
		/// <param name="page"> page</param>
		public static int GetCurrentLanguage(System.Web.UI.Page page, int userGroupID)
		{
			// The page argument is not used; the language always comes from the current HTTP
			// context.
			return GetCurrentLanguage(System.Web.HttpContext.Current, userGroupID);
		}
		


		/// <summary>
		/// Common functions.
		/// </summary>
		/// <param name="context"> context</param>
		public static int GetCurrentLanguage(System.Web.HttpContext context, int userGroupID)
		{
			object langStr = null;

			//CHeck QueryString
			langStr = context.Request.QueryString["langid"];
			if ( langStr != null )
			{
				// A value that is not a number makes Convert.ToInt32 throw a FormatException;
				// there is no fallback to the cookie or the default.
				return Convert.ToInt32(langStr);
			}
			// Check cookie
			else if ( context.Request.Cookies["SFLanguageID"] != null )
			{
				return
					Convert.ToInt32(context.Request.Cookies["SFLanguageID"].Value);
			}
			else // Get from server
			{
				return
					AdminInterfaceFactory.Current.GetDefaultLanguage(userGroupID);
			}
		}



		/// <summary>
		/// This function returns the current http context querystring with the specified
		/// name.
		/// </summary>
		public static object GetContextQueryStringParam(
			System.Web.HttpContext context,
			string name
			)
		{
			return context.Request.QueryString[name];
		}



		/// <summary>
		/// This function returns a boolean value for the viewstate of the page with the
		/// specified name.
		/// </summary>
		public static bool GetBooleanViewState(System.Web.UI.StateBag viewState,
			string name, bool defaultValue)
		{
			object value = viewState[name];
			if ( value != null )
			{
				// A stored value that cannot be read as a boolean throws instead of returning the
				// default.
				return Convert.ToBoolean(value);
			}
			else
			{
				return defaultValue;
			}
		}



		/// <summary>
		/// This function returns a string value for the viewstate of the page with the
		/// specified name.
		/// </summary>
		public static string GetStringViewState(System.Web.UI.StateBag viewState,
			string name, string defaultValue)
		{
			object value = viewState[name];
			if ( value != null )
			{
				return Convert.ToString(value);
			}
			else
			{
				return defaultValue;
			}
		}



		/// <summary>
		/// This function returns the current PellaLor version number in the form:
		/// 3.3.5 -> 3.3.5.0 -> "3350".
		/// </summary>
		public static string PellaLorVersion()
		{
			return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.
				ToString(4).Replace(".", "");
		}



		/// <summary>
		/// Compatibility function for avoiding errors when a new .net method is used
		/// when not .net 2.0 is not used.
		/// </summary>
		/// <param name="dt">The datetime to convert to filetime.</param>
		/// <returns>The filetime value.</returns>
		public static long ToFileTimeUtc(DateTime dt)
		{
			// When IsNET20 is set, the value is first changed to UTC; otherwise it is passed to
			// ToFileTimeUtc unchanged.
			if ( DataInterface.IsNET20 )
			{
				return dt.ToUniversalTime().ToFileTimeUtc();
			}
			else
			{
				return dt.ToFileTimeUtc();
			}
		}



		/// <summary>
		/// Compatibility function for avoiding errors when a new .net method is used
		/// when not .net 2.0 is not used.
		/// </summary>
		/// <param name="fileTimeUtc">The filetime to convert to datetime value.</param>
		/// <returns>The datetime value.</returns>
		public static DateTime FromFileTimeUtc(long fileTimeUtc)
		{
			// When IsNET20 is set, the result is converted to local time; otherwise it stays UTC.
			// This mirrors ToFileTimeUtc.
			if ( DataInterface.IsNET20 )
			{
				return DateTime.FromFileTimeUtc(fileTimeUtc).ToLocalTime();
			}
			else
			{
				return DateTime.FromFileTimeUtc(fileTimeUtc);
			}
		}
	}
}
