using System;
using ADODB;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Tools.COM.ADO;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.MailServer
{
	public class ExchangePathHelper
	{
		protected const string EXCHANGE_ITEMPATH_EX60 = @"file://./backofficestorage/{0}/MBX/{1}/{2}";
		protected const string EXCHANGE_ITEMPATH_EX65 = @"file://./backofficestorage/ADMIN/{0}/MBX/{1}/{2}";
        protected const string EXCHANGE_PFREG_ITEMPATH_EX65 = @"file://./backofficestorage/ADMIN/{0}/Public Folders/NON_IPM_SUBTREE/{1}{2}/GlobalEvents/{3}";
	    protected const string EXCHANGE_PF_ITEMPATH_EX65 = @"file://./backofficestorage/ADMIN/{0}/Public Folders/{1}{2}/{3}";

        protected static StringFormatter _stringFormatterStatic = new StringFormatter();
		public static string SPAMFOLDER_NAME = "PellaLor";

		private ExchangePathHelper() {}


		/// <summary>
		/// Split the full path to path and filename. But only if it really contains a filename!
		/// </summary>
		/// <param name="fullpath">such as ADMIN/example.local/MBX/jdoe/Inbox/RE:.eml</param>
		/// <param name="path">such as ADMIN/example.local/MBX/jdoe/Inbox</param>
		/// <param name="file">such as RE:.eml</param>
		public static void SplitPath(string fullpath, out string path, out string file)
		{
			// removing trailing '/' characters
			int lastCharIndex = fullpath.Length - 1;
			// Throws on an empty string or one made only of '/', because the index goes below
			// zero.
			while (fullpath[lastCharIndex] == '/')
			{
				lastCharIndex--;
			}
			if (lastCharIndex != (fullpath.Length - 1))
			{
				fullpath = fullpath.Substring(0, lastCharIndex + 1);
			}

			// splitting
			int lastSlashPos = fullpath.LastIndexOf('/', lastCharIndex);
			// With no '/' the whole input is treated as a path with no file.
			if (lastSlashPos == -1)
			{
				path = fullpath;
				file = "";
				return;
			}
			file = (lastSlashPos + 1 != fullpath.Length) ? fullpath.Substring(lastSlashPos + 1) : "";
			// A last segment without a '.' is treated as a folder. For example, "MBX/jdoe/Inbox"
			// returns path "MBX/jdoe/Inbox" and file "".
			if (file.IndexOf('.') == -1)
			{
				path = fullpath;
				file = "";
				return;
			}
			// Example: "MBX/jdoe/Inbox/a.eml/" gives path "MBX/jdoe/Inbox" and file "a.eml".
			path = fullpath.Substring(0, lastSlashPos);
		}

		/// <summary>
		/// Retrieves the parent path of a given path. Basically the method retrieves all of the path
		/// except the last segment.
		/// Example: For v60/users/test.user the parent path of the path is v60/users
		/// </summary>
		/// <param name="path">The child path of which you want to retrieve the parent path.</param>
		/// <returns>The parent path.</returns>
		public static string GetParentFolderPath(string path)
		{
			// removing trailing '/' characters
			int lastCharIndex = path.Length - 1;
			// Has the same empty or all-'/' limit as SplitPath. Trailing slashes are skipped by
			// search position only, so "a/b/" returns "a".
			while (path[lastCharIndex] == '/')
			{
				lastCharIndex--;
			}

			int lastSlashPos = path.LastIndexOf('/', lastCharIndex);
			if (lastSlashPos == -1)
			{
				// A single segment has no parent and returns "".
				return "";
			}
			return path.Substring(0, lastSlashPos);
		}

		public static void ExtractUserDetailsFromString(string pUri, out string pUsername, out string pDomain)
		{
			string uri = (string)pUri;
			string[] uriParts = uri.Split('/');				
			pUsername = (uriParts[5].ToLower() != "public folders" ? uriParts[6] : uriParts[uriParts.Length - 2]);
			pDomain = uriParts[4];
		}

		public static void ExtractUserDetailsFromString(string pUri, out string pUsername, out string pDomain, out string pSubPath, out bool isPublicFolder)
		{
			string uri = (string)pUri;
			string[] uriParts = uri.Split('/');				
			isPublicFolder = (uriParts[5].ToLower() == "public folders");
			// For public folders the name is the second-to-last segment, so the URI is expected to
			// end with "/".
			pUsername = (isPublicFolder ? uriParts[uriParts.Length - 2] : uriParts[6]);
			pDomain = uriParts[4];

			pSubPath = "";
			if(isPublicFolder)
			{
				// Collects segments from index 6 up to, but excluding, the folder-name segment,
				// each followed by '/'.
				for(int i=6;i<uriParts.Length-2;i++)
					pSubPath += uriParts[i] + '/';
			}
		}

		/// <summary>
		/// Format MAPI-Style path to item in user's mailbox.
		/// </summary>
		/// <param name="pUser">The user whose mailbox you want to access.</param>
		/// <param name="pMailboxRelativeItem">The path to the folder or item in the mailbox (such as "PellaLor/mymail.eml").</param>
		public static string FormatItemPath(IUser pUser, string pMailboxRelativeItem)
		{
			string username = pUser.MailboxUsername;
			string domain = pUser.MailboxDomainName;
			// An empty or blank mailbox domain falls back first to the configured fixed domain and
			// then to the local directory domain.
			if(domain.Trim() == "")
			{
				if(ServerConfiguration.FixedMailboxDomain != "")
				{
					domain = ServerConfiguration.FixedMailboxDomain;
				}
				else
				{
					domain = ActiveDirectoryUtil.LocalDomainName;
				}

			}

			// Version 60 uses the path without "ADMIN"; every other version value uses the ADMIN
			// form.
			return _stringFormatterStatic.Format((ServerConfiguration.Version==60) ? EXCHANGE_ITEMPATH_EX60 : EXCHANGE_ITEMPATH_EX65, 
				domain, username, pMailboxRelativeItem);
        }

		/// <summary>
		/// Format MAPI-Style path to item in user's mailbox.
		/// </summary>
		/// <param name="pMailboxUsername">The user whose mailbox you want to access.</param>
		/// <param name="pMailboxDomainName">The domain of the mailbox.</param>
		/// <param name="pMailboxRelativeItem">The path to the folder or item in the mailbox (such as "PellaLor/mymail.eml").</param>
		public static string FormatItemPath(string pMailboxUsername, string pMailboxDomainName, string pMailboxRelativeItem)
		{
			if(pMailboxDomainName.Trim() == "")
			{
				if(ServerConfiguration.FixedMailboxDomain != "")
				{
					pMailboxDomainName = ServerConfiguration.FixedMailboxDomain;
				}
				else
				{
					pMailboxDomainName = ActiveDirectoryUtil.LocalDomainName;
				}

			}

			return _stringFormatterStatic.Format((ServerConfiguration.Version==60) ? EXCHANGE_ITEMPATH_EX60 : EXCHANGE_ITEMPATH_EX65, 
				pMailboxDomainName, pMailboxUsername, pMailboxRelativeItem);
		}

        public static string FormatPublicFolderItemPath(string pPublicFolderName, string pDomainName, string pRelativeItemPath)
        {
            return FormatPublicFolderItemPath(pPublicFolderName, pDomainName, pRelativeItemPath, "", false);
        }

	    public static string FormatPublicFolderItemPath(IUser user, string pRelativeItemPath)
	    {
            return FormatPublicFolderItemPath(user.DisplayName, user.MailboxDomainName, pRelativeItemPath, user.MailboxPrefixPath,  false);
        }

        public static string FormatPublicFolderItemPath(string pPublicFolderName, string pDomainName, string pRelativeItemPath, bool pForRegigration)
        {
            return FormatPublicFolderItemPath(pPublicFolderName, pDomainName, pRelativeItemPath, "", pForRegigration);
        }

		/// <summary>
		/// Does not encode % in the string because the caller may already have encoded it!
		/// </summary>
        public static string FormatPublicFolderItemPath(string pPublicFolderName, string pDomainName, string pRelativeItemPath, string pMailboxPrefixPath, bool pForRegigration)
		{
			if(pDomainName.Trim() == "")
			{
				if(ServerConfiguration.FixedMailboxDomain != "")
				{
					pDomainName = ServerConfiguration.FixedMailboxDomain;
				}
				else
				{
					pDomainName = ActiveDirectoryUtil.LocalDomainName;
				}
			}
            string result = null;

            // Only the registration form uses a template. Otherwise the result is just prefix +
            // "/" + relative path, and the domain resolved above is not used.
            if (pForRegigration)
            {
                result = _stringFormatterStatic.Format(pForRegigration ? EXCHANGE_PFREG_ITEMPATH_EX65 : EXCHANGE_PF_ITEMPATH_EX65,
                    pDomainName, pMailboxPrefixPath, pPublicFolderName, pRelativeItemPath);
   
            }
            else
            {
                result = pMailboxPrefixPath + "/" + pRelativeItemPath;
            }

            // Only http URLs containing a space are encoded. ':' and '/' are restored and '+'
            // becomes "%20" so the path structure stays valid.
            if (result.ToLower().StartsWith("http://") && result.IndexOf(' ') != -1)
            {
                result = Tools.CommonFunc.UrlEncode(result).Replace("%3a", ":").Replace("%2f", "/").Replace("+", "%20");
            }
			return result;
		}
        /// <summary>
        /// Determines if a folder exists.
        /// </summary>
        /// <param name="path">The path to the folder that should be checked for existence. It should contain the trailing '/'. For example:
        ///                  'file://./backofficestorage/myserver.example/mbx/myusername/PellaLor/'</param>
		internal static bool FolderExists(string path)
		{
			/*
			 * Try access to a property. If this fails the folder does not exist.
			 */
            string folderId = ""; // this should be overridden by reading the folder's entry ID
            // We have to use this dirty trick with the Provider because we plan
            // to use ActiveConnection.Execute("DROP TABLE...") later to drop
            // tables and columns and such, which is obviously sensitive. But
            // passing "Provider=...;URL=..." to ActiveConnection.Open does not
            // work!
            ADODB.Connection connection = ADOObjectPool.Current.GetConnectionObject();
            // The provider is set before Open so the URL argument alone selects the store. This
            // lets the connection be used later for commands, which a "Provider=...;URL=..."
            // connection string does not allow.
            connection.Provider = "ExOLEDB.DataSource";
            ADODB.Record record = null;
            try
            {
                connection.Open(path, "", "", -1);                

                record = ADOObjectPool.Current.GetRecordObject();
                // Opened with adFailIfNotExists, so a missing folder throws here and folderId
                // stays empty, which the method reports as false.
                record.Open(path, connection, ConnectModeEnum.adModeReadWrite, RecordCreateOptionsEnum.adFailIfNotExists, RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");

                byte[] idBuffer = (byte[])record.Fields["http://schemas.microsoft.com/mapi/proptag/0x0FFF0102"].Value;
                for(int i=0, l=idBuffer.Length; i!=l; i++)
                {
                    folderId += idBuffer[i].ToString("X2");
                }
                record.Close();
            }
            catch (Exception x)
            {
                ExceptionManager.Publish(x, EXCEPTION_LOG_LEVEL.Important, ServerConfiguration.GetExceptionDetails);
            }
            finally
            {
                ADOHelper.CloseRecord(ref record, true);
                ADOHelper.CloseConnection(ref connection, true);
            }
            // Existence means a non-empty entry ID was read. Any failure, including a missing
            // folder, is logged and yields false.
            return folderId != "";
		}
		internal static string CreateFolder(string path, string folderName, bool isHidden)
		{
			string folderId = "";

            // We have to use this dirty trick with the Provider because we plan
            // to use ActiveConnection.Execute("DROP TABLE...") later to drop
            // tables and columns and such, which is obviously sensitive. But
            // passing "Provider=...;URL=..." to ActiveConnection.Open does not
            // work!
			ADODB.Connection connection = ADOObjectPool.Current.GetConnectionObject();
            connection.Provider = "ExOLEDB.DataSource";
            try
            {
                connection.Open(path, "", "", -1);

                // The child path is built with "/", so path should not end with "/".
                folderId = CreateFolder(ref connection, path + "/" + folderName, isHidden);
            }
            catch (Exception x)
            {
                ExceptionManager.Publish(x, EXCEPTION_LOG_LEVEL.Important, ServerConfiguration.GetExceptionDetails);
            }
            finally
            {
                ADOHelper.CloseConnection(ref connection, true);
            }
            return folderId;
		}

		/// <summary>
		/// Creates a folder. Needs a connection to the root folder of the path. Example: 'file://./backofficestorage/myserver.example/mbx/myusername/'
		/// </summary>
		internal static string CreateFolder(ref ADODB.Connection connection, string path, bool isHidden)
		{
			bool alreadyExists = false;
			string folderId = "";
            try
            {
                // Check folder's existence (the hard way)
                ADODB.Record record = ADOObjectPool.Current.GetRecordObject();
                ADODB.Fields fields = null;
                try
                {
                    record.Open(path, connection, ConnectModeEnum.adModeReadWrite, RecordCreateOptionsEnum.adFailIfNotExists, RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");
                    fields = record.Fields;
                    // read ID - if it doesn't exist, exception is thrown and we will
                    // interpret it as non-existing folder.
                    byte[] idBuffer = (byte[])fields["http://schemas.microsoft.com/mapi/proptag/0x0FFF0102"].Value;
                    // Each byte becomes two uppercase hex digits. For example, bytes 0x0A 0xFF
                    // give "0AFF", so the ID string is twice the buffer length.
                    for (int i = 0, l = idBuffer.Length; i != l; i++)
                    {
                        folderId += idBuffer[i].ToString("X2");
                    }
                    // An existing folder whose hidden flag differs from the request is updated in
                    // place instead of being recreated, so its entry ID and contents are kept.
                    if (Convert.ToBoolean(fields["DAV:ishidden"].Value) != isHidden)
                    {
                        fields["DAV:ishidden"].Value = isHidden;
                        // This MAPI flag is kept in step with DAV:ishidden only on update.
                        // Creation below sets DAV:ishidden alone.
                        fields["http://schemas.microsoft.com/mapi/proptag/x67aa000b"].Value = isHidden;
                        fields.Update();
                    }
                    record.Close();
                    alreadyExists = true;
                }
                catch
                {
                    // alreadyExists == false
                }
                finally
                {
                    // Actually, this "fields" variable points to an 
                    // Exchange-synthesized Fields object that is an integral
                    // part of the Record object and cannot live without it.
                    // The idea is we set the variable to null, and Record
                    // object is released in Finally part.
                    fields = null;
                    // Runs whether the existence check succeeded or threw, so the record is
                    // released before a second record is opened on the same connection below.
                    ADOHelper.CloseRecord(ref record, true);
                }

                // The branch is also taken when the folder exists but its ID or DAV:ishidden could
                // not be read, because any failure above leaves alreadyExists false.
                if (!alreadyExists)
                {
                    // Lets create the folder, wee!
                    bool taskSuccessful = false;
                    record = ADOObjectPool.Current.GetRecordObject();
                    try
                    {
                        // Without adCreateOverwrite, an existing folder at this path is never
                        // replaced; the open fails instead.
                        record.Open(path, connection, ConnectModeEnum.adModeReadWrite, RecordCreateOptionsEnum.adCreateCollection, RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");
                        fields = record.Fields;
                        fields["DAV:contentclass"].Value = "urn:content-classes:folder";
                        // "IPF.Note" makes the new folder a mail folder.
                        fields["http://schemas.microsoft.com/exchange/outlookfolderclass"].Value = "IPF.Note";
                        fields["DAV:ishidden"].Value = isHidden;
                        fields.Update();
                        record.Close();
                        taskSuccessful = true;
                    }
                    catch (Exception x0)
                    {
                        throw x0;
                    }
                    finally
                    {
                        ADOHelper.CloseRecord(ref record, true);					    
                    }
                    
                    // The ID is re-read in a separate read-only open after the create so that the
                    // value returned comes from the stored folder.
                    if (taskSuccessful)
                    {
                        // Read folder ID so we can log it.
                        record = ADOObjectPool.Current.GetRecordObject();
                        try
                        {
                            record.Open(path, connection, ConnectModeEnum.adModeRead, RecordCreateOptionsEnum.adFailIfNotExists, RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");
                            fields = record.Fields;
                            byte[] idBuffer = (byte[])fields["http://schemas.microsoft.com/mapi/proptag/0x0FFF0102"].Value;
                            for (int i = 0, l = idBuffer.Length; i != l; i++)
                            {
                                folderId += idBuffer[i].ToString("X2");
                            }
                            record.Close();
                        }
                        catch (Exception x2)
                        {
                            throw x2;
                        }
                        finally
                        {
                            ADOHelper.CloseRecord(ref record, true);
                        }
                    }// if(taskSuccessful)	
                }// if(!alreadyExists)
            }
            catch (Exception x1)// whole creation block
            {
                // Any failure in checking, creating or reading the ID clears the partial hex ID,
                // so callers see either a complete ID or an empty string.
                folderId = "";
                ExceptionManager.Publish(new Exception("Could not create folder: " + path, x1));
            }
            return folderId;
		}
		internal static string CreateSPAMfolder(string path)
		{
			// The shared-name folder is always created visible.
			return CreateFolder(path, SPAMFOLDER_NAME, false);
		}
		internal static string CreateSPAMfolder(ref ADODB.Connection pOpenConnection, IUser pUser, bool pIsPublicFolder)
		{
			string path = "";
			if(pIsPublicFolder)
			{
				path = ExchangePathHelper.FormatPublicFolderItemPath(pUser, SPAMFOLDER_NAME);
			} 
			else 
			{
				path = ExchangePathHelper.FormatItemPath(pUser, SPAMFOLDER_NAME);
			}
			// The caller's connection must already be open on the root returned by the same path
			// formatter for the user.
			return CreateFolder(ref pOpenConnection, path, false);
		}
		internal static string CreateSPAMfolder(IUser pUser, bool pIsPublicFolder)
		{
			string spamFolderId = "";
			
			// We have to use this dirty trick with the Provider because we plan
			// to use ActiveConnection.Execute("DROP TABLE...") later to drop
			// tables and columns and such, which is obviously sensitive. But
			// passing "Provider=...;URL=..." to ActiveConnection.Open does not
			// work!
			ADODB.Connection connection = ADOObjectPool.Current.GetConnectionObject();
			connection.Provider = "ExOLEDB.DataSource";
			try
			{
				string rootFolder = "";
				if(pIsPublicFolder)
				{
					// For public folders the root comes from the non-registration form, that is,
					// the user's prefix path followed by "/".
					rootFolder = ExchangePathHelper.FormatPublicFolderItemPath(pUser, "");
				} 
				else 
				{
					rootFolder = ExchangePathHelper.FormatItemPath(pUser, "");
				}
				connection.Open(rootFolder, "", "", -1);

				// This returns "" on failure. Errors inside the creation are logged there, and
				// connection errors are logged here.
				spamFolderId = CreateSPAMfolder(ref connection, pUser, pIsPublicFolder);
			}
			catch(Exception x)
			{
			    ExceptionManager.Publish(x,  EXCEPTION_LOG_LEVEL.Important, ServerConfiguration.GetExceptionDetails);
			}
			finally 
			{
				ADOHelper.CloseConnection(ref connection, true);
			}
			return spamFolderId;
		}
	}
}
