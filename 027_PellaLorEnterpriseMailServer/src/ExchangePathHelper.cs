using System;
using ADODB;
using System.Security.Principal;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Tools.COM.ADO;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.MailServer
{
	// Exchange version dependent paths 

	public class ExchangePathHelper
	{
        protected const string EXCHANGE_ITEMPATH_EX60 = "file://./backofficestorage/{0}/MBX/{1}/{2}";
        protected const string EXCHANGE_ITEMPATH_EX65 = "file://./backofficestorage/ADMIN/{0}/MBX/{1}/{2}";
        protected const string EXCHANGE_PFREG_ITEMPATH_EX65 = "file://./backofficestorage/ADMIN/{0}/Public Folders/NON_IPM_SUBTREE/{1}{2}/GlobalEvents/{3}";
        protected const string EXCHANGE_PF_ITEMPATH_EX65 = "file://./backofficestorage/ADMIN/{0}/Public Folders/{1}{2}/{3}";

        protected static StringFormatter _stringFormatterStatic = new StringFormatter();

		private ExchangePathHelper(){}

		public static string SPAMFOLDER_NAME = "PellaLor";

        /// <summary>
        /// Trailing slashes are dropped first. The last segment counts as a file only if it
        /// contains a dot. Example: "a/b/c.eml/" gives path "a/b" and file "c.eml"; "a/b/c" gives
        /// path "a/b/c" and file "". An empty or all-slash string makes the index go negative and
        /// throws.
        /// </summary>
        public static void SplitPath( string fullpath, out string path, out string file )
        {
			int i = fullpath.Length - 1;
            while (fullpath[i] == '/')
                --i;
            if( i != fullpath.Length-1 )
            {
                fullpath = fullpath.Substring( 0, i+1 );
            }
            int j = fullpath.LastIndexOf( '/', i );

            if( j == -1 )
            {
                path = fullpath;
                file = "";
                return;
            }

            file = j+1 != fullpath.Length ? fullpath.Substring( j + 1 ) : "";

            if( file.IndexOf( '.' ) == -1 )
            {
                path = fullpath;
                file = "";
                return;
            }
            path = fullpath.Substring( 0, j );
        }

        /// <summary>
        /// Example: "a/b/c/" gives "a/b". Returns "" when no slash is left before the last segment.
        /// </summary>
        public static string GetParentFolderPath( string path )
        {
			int i = path.Length - 1;
            while (path[i] == '/')
                --i;
            
			int j = path.LastIndexOf( '/', i );
			if( j == -1 )
			{
				return "";
			}
			return path.Substring( 0, j );
		}

		/// <summary>
		/// extract mailbox user name and path from a fil://./.. or file://.// URI
		/// </summary>
		/// <param name="pUri"></param>
		/// <param name="pUsername"></param>
		/// <param name="pDomain"></param>
		public static void ExtractUserDetailsFromString( string pUri, out string pUsername, out string pDomain )
		{
			string[] paths = pUri.Split('/');
			pUsername = ( paths[5].ToLower() != "public folders" ) ? paths[6] : paths[paths.Length-2];
			pDomain = paths[4];
		}

        /// <summary>
        /// extract mailbox user name and path from a fil://./.. or file://.// URI
        /// </summary>
        /// <param name="pUri"></param>
        /// <param name="pUsername"></param>
        /// <param name="pDomain"></param>
        public static void ExtractUserDetailsFromString(string pUri, out string pUsername, out string pDomain, out string pSubPath, out bool isPublicFolder)
        {
            string[] paths = pUri.Split('/');
            isPublicFolder = ( paths[5].ToLower() == "public folders" );
            pUsername = (isPublicFolder) ? paths[paths.Length - 2] : paths[6];
            pDomain = paths[4];
            pSubPath = "";
            if (isPublicFolder)
            {
                for (int i = 6; i < paths.Length - 2 ; i++)
                {
                    pSubPath += paths[i] + '/';
                }
            }
        }

		/// <summary>
		/// 
		/// returns the full URI path to the specified item in the
		/// required exchange version format
		/// </summary>
		/// <param name="pUser"></param>
		/// <param name="pMailboxRelativeItem"></param>
        public static string FormatItemPath( IUser pUser, string pMailboxRelativeItem )
		{
            string pMailboxUsername = pUser.MailboxUsername;
            string pMailboxDomainName = pUser.MailboxDomainName;

            if (pMailboxDomainName.Trim() == "")
            {
                if (ServerConfiguration.FixedMailboxDomain != "")
                {
                    pMailboxDomainName = ServerConfiguration.FixedMailboxDomain;
                }
                else
                {
                    pMailboxDomainName = ActiveDirectoryUtil.LocalDomainName;
                }
            }
			// Version 60 uses the form without ADMIN; every other version value uses the ADMIN
			// form.
			return _stringFormatterStatic.Format( 
                ( ServerConfiguration.Version == 60 ? EXCHANGE_ITEMPATH_EX60 : EXCHANGE_ITEMPATH_EX65 ),
                pMailboxDomainName, pMailboxUsername, pMailboxRelativeItem );
		}

		/// <summary>
		/// 
		/// returns the full URI path to the specified item in the
		/// required exchange version format
		/// </summary>
		/// <param name="pMailboxUsername"></param>
		/// <param name="pMailboxDomainName">use empty string for local domain</param>
		/// <param name="pMailboxRelativeItem"></param>
        public static string FormatItemPath(string pMailboxUsername, string pMailboxDomainName, string pMailboxRelativeItem)
		{
            if (pMailboxDomainName.Trim() == "")
            {
                if (ServerConfiguration.FixedMailboxDomain != "")
                {
                    pMailboxDomainName = ServerConfiguration.FixedMailboxDomain;
                }
                else
                {
                    pMailboxDomainName = ActiveDirectoryUtil.LocalDomainName;
                }
            }
			return _stringFormatterStatic.Format( 
                ( ServerConfiguration.Version == 60 ? EXCHANGE_ITEMPATH_EX60 : EXCHANGE_ITEMPATH_EX65 ), 
				pMailboxDomainName, pMailboxUsername, pMailboxRelativeItem );
		}

		/// <summary>
		/// 
		/// returns the full URI path to the specified item in the Public folders
		/// required exchange version format
		/// </summary>
		/// <param name="pPublicFolderName"></param>
		/// <param name="pDomainName">use empty string for local domain</param>
		/// <param name="pRelativeItemPath"></param>
		public static string FormatPublicFolderItemPath( string pPublicFolderName, string pDomainName, string pRelativeItemPath )
		{
            return FormatPublicFolderItemPath(pPublicFolderName, pDomainName, pRelativeItemPath, "", false);
        }

        /// <summary>
        /// 
        /// returns the full URI path to the specified item in the Public folders
        /// required exchange version format
        /// </summary>
        /// <param name="user"></param>
        /// <param name="pRelativeItemPath"></param>
        public static string FormatPublicFolderItemPath( IUser user, string pRelativeItemPath )
        {
            return FormatPublicFolderItemPath(user.DisplayName, user.MailboxDomainName, pRelativeItemPath, user.MailboxPrefixPath, false);
        }

        /// <summary>
        /// 
        /// returns the full URI path to the specified item in the Public folders
        /// required exchange version format
        /// </summary>
        /// <param name="pPublicFolderName"></param>
        /// <param name="pDomainName">use empty string for local domain</param>
        /// <param name="pRelativeItemPath"></param>
        public static string FormatPublicFolderItemPath( string pPublicFolderName, string pDomainName, string pRelativeItemPath, bool pForRegigration )
        {
            return FormatPublicFolderItemPath(pPublicFolderName, pDomainName, pRelativeItemPath, "", pForRegigration);
        }

        /// <summary>
        /// 
        /// returns the full URI path to the specified item in the Public folders
        /// required exchange version format
        /// </summary>
        /// <param name="pPublicFolderName"></param>
        /// <param name="pDomainName">use empty string for local domain</param>
        /// <param name="pRelativeItemPath"></param>
        public static string FormatPublicFolderItemPath(string pPublicFolderName, string pDomainName, string pRelativeItemPath, string pMailboxPrefixPath, bool pForRegigration)
        {
            if (pDomainName.Trim() == "")
            {
                if (ServerConfiguration.FixedMailboxDomain != "")
                {
                    pDomainName = ServerConfiguration.FixedMailboxDomain;
                }
                else
                {
                    pDomainName = ActiveDirectoryUtil.LocalDomainName;
                }
            }

            string uri = null;
            if (pForRegigration)
            {
                uri = _stringFormatterStatic.Format(pForRegigration ? EXCHANGE_PFREG_ITEMPATH_EX65 : EXCHANGE_PF_ITEMPATH_EX65,
                    pDomainName, pMailboxPrefixPath, pPublicFolderName, pRelativeItemPath);
            }
            else
            {
                uri = _stringFormatterStatic.Format(EXCHANGE_PF_ITEMPATH_EX65,
                    pDomainName, pMailboxPrefixPath, pPublicFolderName, pRelativeItemPath);
            }

            // Only http URIs containing a space are encoded. After encoding, ':' and '/' are
            // restored and '+' becomes %20, so the separators survive.
            if( uri.ToLower().StartsWith( "http://" ) && uri.IndexOf(' ') != -1 )
            {
                // will encode the whole string, need path only
                uri = CommonFunc.UrlEncode( uri ).Replace( "%3a", ":" ).Replace( "%2f", "/" ).Replace( "+", "%20" );
            }
            
            return uri;
        }

        #region exchange folder creation helper

        /// <summary>
        /// True only when the record opens and returns a non-empty entry ID in hex. Any error,
        /// including a missing folder, is logged and gives false.
        /// </summary>
        internal static bool FolderExists(string path)
        {
            string sUID = "";
            Connection conn = ADOObjectPool.Current.GetConnectionObject();
            // Provider="ExOLEDB.DataSource" rather than ADODB connection provider MSDAOSP
            conn.Provider = "ExOLEDB.DataSource";
            Record recResult = null;

            try
            {
                conn.Open(path, "", "", -1);
                // using OpenRecord on the URL looked like supplying (path, conn, -1, -1)
                // will cause some problems in Exchange2003
                recResult = ADOObjectPool.Current.GetRecordObject();
                recResult.Open(path,
                                conn,
                                ConnectModeEnum.adModeReadWrite,
                                RecordCreateOptionsEnum.adFailIfNotExists,
                                RecordOpenOptionsEnum.adOpenRecordUnspecified,
                                "",
                                "");

                // Each byte of the entry ID becomes two uppercase hex digits, so the result is
                // twice as long as the ID.
                byte[] bytArray = (byte[]) recResult.Fields["http://schemas.microsoft.com/mapi/proptag/0x0FFF0102"].Value;
                for (int i = 0, j = bytArray.Length; i != j; i++)
                {
                    sUID += bytArray[i].ToString("X2");
                }
                recResult.Close();
            }
            catch(Exception ex)
            {
                ExceptionManager.Publish( ex, EXCEPTION_LOG_LEVEL.Error, ServerConfiguration.GetExceptionDetails );
            }
            finally
            {
                ADOHelper.CloseRecord( ref recResult, true );
                ADOHelper.CloseConnection( ref conn, true );
            }
            return (sUID != "");
        }


        /// <summary>
        /// after creating a folder, it may be necessary to set content properties
        /// outlook2000 requires IPF.Note in folder content class property
        /// if it is contacts folder, IPF.Contact may be required
        /// </summary>
        /// <param name="path"></param>
        /// <param name="folderName"></param>
        /// <returns>Entry ID</returns>
        internal static string CreateFolder(string path, string folderName, bool isHidden)
        {
            string sUID = "";
            Connection conn = ADOObjectPool.Current.GetConnectionObject();
	    // Provider="ExOLEDB.DataSource" rather than ADODB connection provider MSDAOSP
	    conn.Provider = "ExOLEDB.DataSource";
            try
            {
                conn.Open(path, "", "", -1);
                sUID = CreateFolder( ref conn, path + "/" + folderName, isHidden );
            }
            catch(Exception ex)
            {
                ExceptionManager.Publish( ex, EXCEPTION_LOG_LEVEL.Error, ServerConfiguration.GetExceptionDetails );
            }
            finally
            {
                ADOHelper.CloseConnection( ref conn, true );
            }
            return sUID;
        }

        /// <summary>
        /// creates a folder (if not already present)
        /// 
        /// Open Record in ConnectModeEnum.adModeReadWrite will hide the possibility
        /// to read only
        /// </summary>
        /// <param name="path"></param>
        internal static string CreateFolder(ref Connection connection, string path, bool isHidden)
        {
            bool bOk = false;
			string sUID = "";
            try
            {
                // if folder already exists, simply return
                Record rec = ADOObjectPool.Current.GetRecordObject();
                Fields recFields = null;
                try
                {
                    rec.Open(path,
                                    connection,
                                    ConnectModeEnum.adModeReadWrite,
                                    RecordCreateOptionsEnum.adFailIfNotExists,
                                    RecordOpenOptionsEnum.adOpenRecordUnspecified,
                                    "",
                                    "");
					
                    recFields = rec.Fields;
                    byte[] bytArray = (byte[]) recFields["http://schemas.microsoft.com/mapi/proptag/0x0FFF0102"].Value;
                    for (int i = 0, j = bytArray.Length; i != j; i++)
                    {
						sUID += bytArray[i].ToString("X2");
                    }
					if( Convert.ToBoolean( recFields["DAV:ishidden"].Value ) != isHidden )
					{
						// Both the DAV property and the MAPI property are written, so the two
						// hidden flags stay consistent.
						recFields["DAV:ishidden"].Value = isHidden;
						recFields["http://schemas.microsoft.com/mapi/proptag/x67aa000b"].Value = isHidden;
						recFields.Update();
					}
                    rec.Close();
                    bOk = true;
                }
				catch
				{
				}
                finally
                {
                    recFields = null;
                    ADOHelper.CloseRecord( ref rec, true );
                }
                // create if not exist
                if( !bOk )
                {
                    bool bIsCreated = false;
                    rec = ADOObjectPool.Current.GetRecordObject();
                    try
                    {
                        // Without adCreateOverwrite, an existing folder at this path is never
                        // replaced; the open fails instead.
                        rec.Open(path,
                                        connection,
                                        ConnectModeEnum.adModeReadWrite,
                                        RecordCreateOptionsEnum.adCreateCollection,
                                        RecordOpenOptionsEnum.adOpenRecordUnspecified,
                                        "",
                                        "");

                        recFields = rec.Fields;
                        recFields["DAV:contentclass"].Value = "urn:content-classes:folder";
                        recFields["http://schemas.microsoft.com/exchange/outlookfolderclass"].Value = "IPF.Note";
                        recFields["DAV:ishidden"].Value = isHidden;
                        recFields.Update();
                        rec.Close();
                        bIsCreated = true;
                    }
                    catch( Exception ex )
                    {
                        throw ex;
                    }
                    finally
                    {
                        ADOHelper.CloseRecord( ref rec, true );
                    }

                    if( bIsCreated )
                    {
                        // Reopened read-only after creation because the entry ID is read from a
                        // fresh record.
                        rec = ADOObjectPool.Current.GetRecordObject();
                        try
                        {
                            rec.Open(path,
                                    connection,
                                    ConnectModeEnum.adModeRead,
                                    RecordCreateOptionsEnum.adFailIfNotExists,
                                    RecordOpenOptionsEnum.adOpenRecordUnspecified,
                                    "",
                                    "");

                            recFields = rec.Fields;
                            byte[] bytArray = (byte[]) recFields["http://schemas.microsoft.com/mapi/proptag/0x0FFF0102"].Value;
                            for (int i = 0, j = bytArray.Length; i != j; i++)
                            {
                                sUID += bytArray[i].ToString("X2");
                            }
                            rec.Close();
                        }
                        catch( Exception ex )
                        {
                            throw ex;
                        }
                        finally
                        {
                            ADOHelper.CloseRecord( ref rec, true );
                        }
                    }
                }
            }
            catch(Exception ex)
            {
				// Any failure returns "" and is published as an exception that names the path.
				sUID = "";
                ExceptionManager.Publish( 
					new Exception( "Could not create folder: " + path, ex ) );
            }
            return sUID;
		}
        /// <summary>
        /// create PellaLor folder or the spcecified folder parameter
        /// </summary>
        /// <param name="path"></param>
        internal static string CreateSPAMfolder(string path)
        {
			return CreateFolder( path, SPAMFOLDER_NAME, false );
        }

        /// <summary>
        /// create PellaLor folder or the spcecified folder parameter
        /// 
        /// this will create the folder every time, even if already exists
        /// as it does not check against open/read to user/domain on cache
        /// </summary>
        internal static string CreateSPAMfolder(ref Connection pOpenConnection, IUser pUser, bool pIsPublicFolder)
        {
            string sPath = "";
            if (pIsPublicFolder)
            {
                sPath = ExchangePathHelper.FormatPublicFolderItemPath(pUser, SPAMFOLDER_NAME);
            }
            else
            {
                sPath = ExchangePathHelper.FormatItemPath(pUser, SPAMFOLDER_NAME);
            }
			return CreateFolder( ref pOpenConnection, sPath, false );
        }

        /// <summary>
        /// create PellaLor folder or the spcecified folder parameter
        /// 
        /// this will create the folder every time, even if already exists
        /// as it does not check against open/read to user/domain on cache
        /// </summary>
        internal static string CreateSPAMfolder(IUser pUser, bool pIsPublicFolder)
        {
            string sUID = "";
            Connection conn = ADOObjectPool.Current.GetConnectionObject();
	    // Provider="ExOLEDB.DataSource" rather than ADODB connection provider MSDAOSP
	    conn.Provider = "ExOLEDB.DataSource";
            try
            {
                string sPath = "";
                if (pIsPublicFolder)
                {
                    sPath = ExchangePathHelper.FormatPublicFolderItemPath(pUser, "");
                }
                else
                {
                    sPath = ExchangePathHelper.FormatItemPath(pUser, "");
                }

                conn.Open(sPath, "", "", -1);
                sUID = CreateSPAMfolder( ref conn, pUser, pIsPublicFolder );
            }
            catch(Exception ex)
            {
                ExceptionManager.Publish( ex, EXCEPTION_LOG_LEVEL.Error, ServerConfiguration.GetExceptionDetails );
            }
            finally
            {
                ADOHelper.CloseConnection( ref conn, true );
            }
            return sUID;
		}

        #endregion
    }
}
