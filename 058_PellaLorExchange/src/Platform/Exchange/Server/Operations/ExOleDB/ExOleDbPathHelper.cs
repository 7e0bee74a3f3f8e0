namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.ExOleDB
{
	#region using

	using System;
	using ADODB;
	
	using PellaLor.Common;
	using PellaLor.Common.Diagnostics;
	using PellaLor.Exchange.Platform.Exchange.Sink;
	using PellaLor.Exchange.UserDirectory;
	using PellaLor.Exchange.UserDirectory.ExtendedProperties.ExOleDb;
	#endregion

	/// <summary>
	/// Provides helper methods for working with ExOleDB paths.
	/// </summary>
	internal static class ExOleDbPathHelper
	{
		#region Internal constant members

		private static readonly string[]  EXCHANGE_ITEMPATH_EX60_PARTS = new string[]
		{
			"file://./backofficestorage/",
			"/MBX/",
			"/",
		};

		private static readonly string[]  EXCHANGE_ITEMPATH_EX65_PARTS = new string[]
		{
			"file://./backofficestorage/ADMIN/",
			"/MBX/",
			"/",
		};

		private static readonly string[]  EXCHANGE_PFREG_ITEMPATH_EX65_PARTS = new string[]
		{
			"file://./backofficestorage/ADMIN/",
			"/Public Folders/NON_IPM_SUBTREE/",
			"/GlobalEvents/",
		};

		#endregion

		/// <summary>
		/// Strips some text in the end of the path related to the folder name
		/// </summary>
		/// <param name="path">path with the foldername as last</param>
		/// <returns>path minus the foldername</returns>
		internal static string GetParentFolderPath(string path)
		{
			// Skips trailing slashes first so "a/b/c/" yields "a/b", not "a/b/c". An empty path or
			// one made only of slashes throws here, because the index runs below zero.
			int trimpos = path.Length - 1;
			while (path[trimpos] == '/') trimpos--;
			// Find last seperator position.
			int pos = path.LastIndexOf('/', trimpos);
			// No separator left, so there is no parent; the caller gets an empty string, not null.
			if (pos == -1)
			{
				return string.Empty;
			}

			// The separator itself is dropped: "a/b/c" gives "a/b".
			return path.Substring(0, pos);
		}

		/// <summary>
		/// Formats the an item path for the user's Exchange mailbox.
		/// </summary>
		/// <param name="exchangeVersion">The exchange server's version.</param>
		/// <param name="pMailboxRelativeItem">The item share relative path.</param>
		/// <returns></returns>
		internal static string FormatItemPath(ExchangeServerVersionEnum exchangeVersion, IExchangeUser user, string pMailboxRelativeItem)
		{
			// Expects ExOleDb extended properties; any other type leaves extUser null and the next
			// line throws.
			ExchangeUserExtendedPropertiesExOleDb extUser = user.ExtendedProperties as ExchangeUserExtendedPropertiesExOleDb;
			String pMailboxUsername = extUser.MailboxUsername;
			String pMailboxDomainName = extUser.MailboxDomain;

			// Only Exchange2000 uses the path without the ADMIN segment; every other version gets
			// the ADMIN form.
			if (exchangeVersion == ExchangeServerVersionEnum.Exchange2000)
			{
				return EXCHANGE_ITEMPATH_EX60_PARTS[0] + pMailboxDomainName + EXCHANGE_ITEMPATH_EX60_PARTS[1] + pMailboxUsername + EXCHANGE_ITEMPATH_EX60_PARTS[2] + pMailboxRelativeItem;
			}
			else
			{
				return EXCHANGE_ITEMPATH_EX65_PARTS[0] + pMailboxDomainName + EXCHANGE_ITEMPATH_EX65_PARTS[1] + pMailboxUsername + EXCHANGE_ITEMPATH_EX65_PARTS[2] + pMailboxRelativeItem;
			}
		}

		/// <summary>
		/// Formats the an item path for the user's Exchange mailbox.
		/// </summary>
		/// <param name="exchangeVersion">The exchange server's version.</param>
		/// <param name="pMailboxUsername">The user's mailbox local user part.</param>
		/// <param name="pMailboxDomainName">The user's mailbox domain.</param>
		/// <param name="pMailboxRelativeItem">The item share relative path.</param>
		/// <returns></returns>
		internal static string FormatItemPath(ExchangeServerVersionEnum exchangeVersion, string pMailboxUsername, string pMailboxDomainName, string pMailboxRelativeItem)
		{
			// A blank or all-whitespace domain falls back to the local domain; a null domain
			// throws on Trim.
			pMailboxDomainName = pMailboxDomainName.Trim();
			if (pMailboxDomainName == String.Empty)
			{
				pMailboxDomainName = EventSinkActiveDirectoryUtil.LocalDomainName;
			}

			if (exchangeVersion == ExchangeServerVersionEnum.Exchange2000)
			{
				return EXCHANGE_ITEMPATH_EX60_PARTS[0] + pMailboxDomainName + EXCHANGE_ITEMPATH_EX60_PARTS[1] + pMailboxUsername + EXCHANGE_ITEMPATH_EX60_PARTS[2] + pMailboxRelativeItem;
			}
			else
			{
				return EXCHANGE_ITEMPATH_EX65_PARTS[0] + pMailboxDomainName + EXCHANGE_ITEMPATH_EX65_PARTS[1] + pMailboxUsername + EXCHANGE_ITEMPATH_EX65_PARTS[2] + pMailboxRelativeItem;
			}
		}

		/// <summary>
		/// Formats item path for the Public Folder specified in the variables.
		/// </summary>
		/// <param name="pPublicFolderName">Public Folder display name.</param>
		/// <param name="pDomainName">Public Folder domain</param>
		/// <param name="pRelativeItemPath">Public Folder relative item path</param>
		/// <returns>Public Folder global item path</returns>
		internal static string FormatPublicFolderItemPath(string pPublicFolderName, string pDomainName, string pRelativeItemPath)
		{
			return FormatPublicFolderItemPath(pPublicFolderName, pDomainName, pRelativeItemPath, string.Empty, false);
		}

		/// <summary>
		/// Formats item path for the Public Folder specified in the variables.
		/// </summary>
		/// <param name="user">the folder user</param>
		/// <param name="pRelativeItemPath">Public Folder relative item path</param>
		/// <returns>Public Folder global item path</returns>
		internal static string FormatPublicFolderItemPath(IExchangeUser user, string pRelativeItemPath)
		{
			ExchangeUserExtendedPropertiesExOleDb extUser = user.ExtendedProperties as ExchangeUserExtendedPropertiesExOleDb;

			return FormatPublicFolderItemPath(extUser.DisplayName, extUser.MailboxDomain, pRelativeItemPath, extUser.PublicFolderPrefixPath, false);
		}

		/// <summary>
		/// Formats item path for the Public Folder specified in the variables.
		/// </summary>
		/// <param name="pPublicFolderName">Public Folder display name.</param>
		/// <param name="pDomainName">Public Folder domain</param>
		/// <param name="pRelativeItemPath">Public Folder relative item path</param>
		/// <param name="pForRegigration">is for registration of this PF</param>
		/// <returns>Public Folder global item path</returns>
		internal static string FormatPublicFolderItemPath(string pPublicFolderName, string pDomainName, string pRelativeItemPath, bool pForRegigration)
		{
			return FormatPublicFolderItemPath(pPublicFolderName, pDomainName, pRelativeItemPath, string.Empty, pForRegigration);
		}

		/// <summary>
		/// Formats item path for the Public Folder specified in the variables.
		/// </summary>
		/// <param name="pPublicFolderName">Public Folder display name.</param>
		/// <param name="pDomainName">Public Folder domain</param>
		/// <param name="pRelativeItemPath">Public Folder relative item path</param>
		/// <param name="pMailboxPrefixPath">Prefix path e. g. Admin = true, Servername = true</param>
		/// <returns>Public Folder global item path</returns>
		internal static string FormatPublicFolderItemPath(string pPublicFolderName, string pDomainName, string pRelativeItemPath, string pMailboxPrefixPath, bool pForRegigration)
		{
			// A blank or all-whitespace domain falls back to the local domain; a null domain
			// throws on Trim.
			pDomainName = pDomainName.Trim();
			if (pDomainName == String.Empty)
			{
				pDomainName = EventSinkActiveDirectoryUtil.LocalDomainName;
			}

			string itempath = null;

			if (pForRegigration)
			{
				itempath = EXCHANGE_PFREG_ITEMPATH_EX65_PARTS[0] + pDomainName + EXCHANGE_PFREG_ITEMPATH_EX65_PARTS[1] + pMailboxPrefixPath + pPublicFolderName + EXCHANGE_PFREG_ITEMPATH_EX65_PARTS[2] + pRelativeItemPath;
			}
			else
			{
				// Outside registration, the folder name and domain are unused; the result is only
				// prefix, slash and relative path.
				itempath = pMailboxPrefixPath + "/" + pRelativeItemPath;
			}

			// Encode white-space in path, because EXOLEDB wants this
			if (itempath.StartsWith("http://", System.StringComparison.InvariantCultureIgnoreCase) || itempath.StartsWith("https://", System.StringComparison.InvariantCultureIgnoreCase))
			{
				// Urlencode global part of path
				if (itempath.IndexOf(' ') != -1)
				{
					// Encodes the whole URL, then restores ":" and "/" and turns form-style "+"
					// into "%20", so only spaces and other reserved characters stay escaped. The
					// replacements match lowercase escapes only.
					itempath = Functions.UrlEncode(itempath).Replace("%3a", ":").Replace("%2f", "/").Replace("+", "%20");
				}
			}

			return(itempath);
		}

		/// <summary>
		/// Determines if a folder exists
		/// </summary>
		internal static bool FolderExists(string path)
		{
			// An empty ID afterwards means "does not exist"; every failure, including access
			// errors, is also reported as false.
			string objectSID = String.Empty;

			ADODB.Connection conn = null;
			ADODB.Record rec = null;
			try
			{
				conn = ADOObjectPool.Current.GetConnectionObject();
				conn.Provider = "ExOLEDB.DataSource";
				conn.Open(path, String.Empty, String.Empty, (int) ConnectOptionEnum.adConnectUnspecified);

				rec = ADOObjectPool.Current.GetRecordObject();
				// adFailIfNotExists makes Open throw for a missing folder rather than create it,
				// so the catch handles the "not found" case.
				rec.Open(path, conn, ConnectModeEnum.adModeReadWrite,
					RecordCreateOptionsEnum.adFailIfNotExists,
					RecordOpenOptionsEnum.adOpenRecordUnspecified,
					String.Empty, String.Empty);

				byte[] tempSid = (byte[]) rec.Fields[ExOleDbMapiPropertyDefinitions.PropEntryID].Value;
				for (int i = 0; i < tempSid.Length; i++)
				{
					// Builds an uppercase hex string of the entry ID, two characters per byte.
					objectSID = objectSID + tempSid[i].ToString("X2");
				}
			}
			catch (Exception exc)
			{
				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(exc, ExceptionLevelEnum.Fatal);
				}
			}
			finally
			{
				// The record is closed before the connection it was opened on.
				ADOHelper.CloseRecord(ref rec, true);
				ADOHelper.CloseConnection(ref conn, true);
			}

			// Return existence of folder
			return !(String.IsNullOrEmpty(objectSID));
		}

		/// <summary>
		/// Creates a full public folder path if it does not exist and returns its PropEntryID
		/// </summary>
		/// <param name="path">folder path to create</param>
		/// <param name="folderName">name of folder</param>
		/// <param name="isHidden">should we create the folder hidden</param>
		internal static string CreateFolder(string path, string folderName, bool isHidden)
		{
			// Returns the entry ID as hex, or an empty string if the connection or creation
			// failed; errors are logged, not thrown.
			string objectSID = string.Empty;

			ADODB.Connection conn = ADOObjectPool.Current.GetConnectionObject();
			conn.Provider = "ExOLEDB.DataSource";
			try
			{
				conn.Open(path, String.Empty, String.Empty, (int) ConnectOptionEnum.adConnectUnspecified);
				// Creates only one level: the parent path must already be reachable for the
				// connection to open.
				objectSID = CreateFolder(ref conn, path + "/" + folderName, isHidden);
			}
			catch (Exception exc)
			{
				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(exc, ExceptionLevelEnum.Fatal);
				}
			}
			finally
			{
				ADOHelper.CloseConnection(ref conn, true);
			}
			return objectSID;
		}

		/// <summary>
		/// Creates a full public folder path if it does not exist and returns its PropEntryID
		/// </summary>
		/// <param name="connection">open connection to use</param>
		/// <param name="path">folder path to create</param>
		/// <param name="isHidden">should we create the folder hidden</param>
		internal static string CreateFolder(ref ADODB.Connection connection, string path, bool isHidden)
		{
			// Objectid not retrieved yet
			bool objidRetrieved = false;

			// Resulting folder objectsid (PropEntryID)
			string objectSID = string.Empty;

			// First tries to open an existing folder and adjust its hidden flag; only if that
			// fails does it create one.
			try
			{
				// Try and open the path first ... if it does
				// not exist an exception will be cast
				ADODB.Record rec = ADOObjectPool.Current.GetRecordObject();
				ADODB.Fields fields = null;

				try
				{
					rec.Open(path, connection, ConnectModeEnum.adModeReadWrite,
						RecordCreateOptionsEnum.adFailIfNotExists,
						RecordOpenOptionsEnum.adOpenRecordUnspecified,
						String.Empty, String.Empty);

					// Retrieve properties to check if this folder is set to hidden
					fields = rec.Fields;
				
					// Retrieve objectid
					byte[] tempSid = (byte[]) fields[ExOleDbMapiPropertyDefinitions.PropEntryID].Value;
					for (int i = 0; i < tempSid.Length; i++)
					{
						objectSID = objectSID + tempSid[i].ToString("X2");
					}

					// Set once the folder is opened and its ID read; only a failure before this
					// point leads to the create branch below.
					objidRetrieved = true;

					// If the folder is not hidden and we are supposed to create a hidden one
					// lets hide it
					if (Convert.ToBoolean(fields["DAV:ishidden"].Value) != isHidden)
					{
						fields["DAV:ishidden"].Value = isHidden;
						// The associated flag is kept equal to DAV:ishidden so both stay in sync.
						fields[ExOleDbMapiPropertyDefinitions.PropAssociated].Value = isHidden;
						fields.Update();
					}

					rec.Close();
				}
				catch (Exception)
				{
					// Ignore 
				}
				finally
				{
					// Set fields to null to allow rec to be closed
					fields = null;
					// Fields is cleared first so nothing still references the record when it is
					// closed.
					ADOHelper.CloseRecord(ref rec, true);
				}

				// Create the path if open failed
				if (!objidRetrieved)
				{
					bool isFolderCreated = false;

					// Create the temporary folder
					rec = ADOObjectPool.Current.GetRecordObject();
					try
					{
						// Without adCreateOverwrite, an item that failed to open above is kept;
						// the open fails instead.
						rec.Open(path,
							connection,
							ConnectModeEnum.adModeReadWrite,
							RecordCreateOptionsEnum.adCreateCollection,
							RecordOpenOptionsEnum.adOpenRecordUnspecified,
							String.Empty, String.Empty);

						// Retrieve properties and set folder class to IPF.Note (to avoid sync errors)
						fields = rec.Fields;
						fields["DAV:contentclass"].Value = "urn:content-classes:folder";
						// The IPF.Note folder class avoids sync errors, as the comment above says.
						fields["http://schemas.microsoft.com/exchange/outlookfolderclass"].Value = "IPF.Note";
						fields["DAV:ishidden"].Value = isHidden;
						fields.Update();

						rec.Close();
						isFolderCreated = true;
					}
					catch(Exception ex)
					{
						// Rethrown to the outer catch, which logs it and returns an empty ID;
						// rethrowing this way resets the stack trace.
						throw ex;
					}
					finally
					{
						ADOHelper.CloseRecord(ref rec, true);
					}

					// Retrieve PropEntryID (ObjectSid)
					if (isFolderCreated)
					{
						rec = ADOObjectPool.Current.GetRecordObject();
						try
						{
							// Reopened read-only after creation because the entry ID is read from
							// a fresh record.
							rec.Open(path, connection, ConnectModeEnum.adModeRead,
								RecordCreateOptionsEnum.adFailIfNotExists,
								RecordOpenOptionsEnum.adOpenRecordUnspecified,
								String.Empty, String.Empty);

							fields = rec.Fields;
							byte[] tempSid = (byte[]) fields[ExOleDbMapiPropertyDefinitions.PropEntryID].Value;
							objectSID = string.Empty;
							for (int i = 0; i < tempSid.Length; i++)
							{
								objectSID = objectSID + tempSid[i].ToString("X2");
							}

							rec.Close();
						}
						finally
						{
							ADOHelper.CloseRecord(ref rec, true);
						}
					}
				}
			}
			catch (Exception exce)
			{
				// Objectsid is empty if folder could not be created
				objectSID = string.Empty;

				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(new Exception("Could not create folder: " + path, exce));
				}
			}

			return objectSID;
		}

		/// <summary>
		/// Creates an EML path
		/// </summary>
		internal static string CreateEmlPath(string folderPath)
		{
			// A GUID in "D" form gives a unique name per call, e.g.
			// "folder/3f2504e0-4f89-11d3-9a0c-0305e82c3301.EML".
			return folderPath + "/" + Guid.NewGuid().ToString("D") + ".EML";
		}

		/// <summary>
		/// Creates an EML path
		/// </summary>
		internal static string CreateEmlFilename()
		{
			return Guid.NewGuid().ToString("D") + ".EML";
		}
	}
}
