/*
 * Web methods that create, suspend and delete named user groups, acting only when DataInterface
 * reports a hosted setup and otherwise returning UNKNOWN_ERROR. Each loads the whole user group
 * table, edits rows in memory and writes the table back with SetUserGroups, reporting the outcome
 * as a ReturnCodes value instead of throwing. CreateSolution validates the name and
 * semicolon-separated domains, rejects clashes with existing groups, assigns the next id and can
 * push the domains into sender filter settings through AdminInterfaceFactory.Current.
 */
using System;
using System.ComponentModel;
using System.Data;

using System.Web;
using System.Web.Services;

using PellaLor.Enterprise.Tools;

namespace PellaLor.Enterprise.Administration.WebService
{
	/// <summary>
	/// Summary description for HostedAdministration.
	/// </summary>
	[WebService(Namespace="http://pellalor.com/SEM/webservices/")]
	public class HostedAdministration : System.Web.Services.WebService
	{
		#region enums
		/// <summary>
		/// Sent to callers as a byte; zero means UNKNOWN_ERROR, which also covers every caught
		/// exception and the non-hosted case.
		/// </summary>
		public enum ReturnCodes : byte
		{
			UNKNOWN_ERROR = 0,
			OK,
			NAME_INVALID,
			NAME_ALREADY_EXISTS,
			DOMAIN_INVALID,
			DOMAIN_NONE_PROVIDED,
			DOMAIN_ALREADY_EXISTS
		};
		#endregion // enums


		#region member variables
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		#endregion // member variables

		#region Constructors and destructors
		public HostedAdministration()
		{
			//CODEGEN: This call is required by the ASP.NET Web Services Designer
			InitializeComponent();
		}

		#region Component Designer generated code
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}
		#endregion


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>		
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion // Constructors and destructors

		#region Methods and query services

		/// <summary>
		/// Doubles single quotes so the value can sit inside a quoted DataTable.Select literal,
		/// e.g. O'Neil becomes O''Neil.
		/// </summary>
		private static string EscapeFilterValue( string value )
		{
			return value == null ? null : value.Replace( "'", "''" );
		}

		[WebMethod]
		public ReturnCodes CreateSolution( string name, string domains, bool addDomainsToSenderFilter )
		{
			if( DataInterface.IsHostedExchange() )
			{
				ReturnCodes rc = ReturnCodes.OK;

				try
				{
					// The class-wide lock keeps the duplicate checks and the insert together, so
					// two creates in this process cannot both pass the checks and take the same
					// new id.
					lock( typeof(HostedAdministration) )
					{
						if( name == null )
						{
							rc = ReturnCodes.NAME_INVALID;
						}
						else
						{
							name = name.Trim();
							if( name.Length == 0 )
							{
								rc = ReturnCodes.NAME_INVALID;
							}
						}					

						if( rc == ReturnCodes.OK )
						{
							if( domains == null )
							{
								rc = ReturnCodes.DOMAIN_INVALID;
							}
							else
							{
								domains = domains.Trim();
								// Removing semicolons before the length test also rejects lists
								// made only of separators, e.g. ";;".
								if( domains.Replace( ";", "" ).Trim().Length == 0 )
								{
									rc = ReturnCodes.DOMAIN_INVALID;
								}
								else
								{
									PellaLor.Enterprise.Data.UserGroupListEx data = DataInterface.GetUserGroups( false );

									// Ignores deleted and suspended groups, so a name can be
									// reused once its old group is suspended or deleted.
									DataRow[] testName = data.UserGroup.Select( "deleted=0 AND suspended=0 AND name='" + EscapeFilterValue( name ) + "'" );
									if( testName.Length > 0 )
									{
										rc = ReturnCodes.NAME_ALREADY_EXISTS;
									}
									else
									{
										string[] testDomains = CommonFunc.Split(domains.ToLower(), ";");

										foreach( Data.UserGroupList.UserGroupRow dataRow in data.UserGroup.Rows )
										{
											// Only deleted groups are skipped here, so suspended
											// groups keep their domains. Matching is exact after
											// lower-casing: Example.com clashes with a row holding
											// example.com;other.org.
											if( dataRow.deleted == 0 )
											{
												string[] domListFromRow = dataRow.domains.ToLower().Split( ';' );
												int lt = testDomains.Length;

												// The rc test stops at the first clash, and the
												// break below then ends the scan over rows.
												for( int i = 0 ; i != lt && rc == ReturnCodes.OK ; i++ )
												{
													foreach( string test in domListFromRow )
													{
														if( ( testDomains[i].ToLower() == test ) )
														{
															rc = ReturnCodes.DOMAIN_ALREADY_EXISTS;
														}
													}
												}

												if( rc != ReturnCodes.OK )
												{
													break;
												}
											}
										}

										if( rc == ReturnCodes.OK )
										{
											// One more than the highest id in the table, counting
											// deleted and suspended rows, or 0 for an empty table;
											// ids 3, 7 and 5 give 8.
											int newId = 0;
											foreach( Data.UserGroupList.UserGroupRow dataRow in data.UserGroup.Rows )
											{
												if( dataRow.userGroupID >= newId )
												{
													newId = dataRow.userGroupID + 1;
												}
											}

											// The domains are stored trimmed but in their original
											// case.
											data.UserGroup.AddUserGroupRow( newId, name, domains, "", 0, 0 );
											DataInterface.SetUserGroups( data );

											if( addDomainsToSenderFilter )
											{
												// add the set of domains to the Sender Filter domain list
												const string SENDER_FILTER_NODE_GUID = "{6A87ADB0-C5AD-48CF-963D-C14F71732C5F}";
												DataSet ds = AdminInterfaceFactory.Current.GetFilterSettings( SENDER_FILTER_NODE_GUID, newId );
												if( ds != null )
												{
													// Only the first row of the first table is edited; a
													// trailing separator is added and semicolons become
													// commas, so a.com;b.com is stored as a.com,b.com, .
													DataRow row = ds.Tables[0].Rows[0];
													row.BeginEdit();
													if( domains[domains.Length-1] != ';' )
													{
														domains += ";";
													}
													row["GWLD"] = domains.Replace( ";", "," );

													row.AcceptChanges();
													row.EndEdit();

													AdminInterfaceFactory.Current.SetFilterSettings( SENDER_FILTER_NODE_GUID, newId, ds );
												}
											}
										}
									}
								}
							}
						}
					}
				}
				catch( Exception )
				{
					// Also reached when a failure comes after SetUserGroups has saved the new
					// group, so this code does not mean nothing was written.
					rc = ReturnCodes.UNKNOWN_ERROR;
				}

				return rc;
			}
			else
			{
				return ReturnCodes.UNKNOWN_ERROR;
			}
		}

		[WebMethod]
		public ReturnCodes SuspendSolution( string name )
		{
			if( DataInterface.IsHostedExchange() )
			{
				ReturnCodes rc = ReturnCodes.OK;

				try
				{
					PellaLor.Enterprise.Data.UserGroupListEx data = DataInterface.GetUserGroups( true );
					// Every row with this name is marked, whatever its deleted or suspended state;
					// with no match the unchanged table is still saved and OK is returned.
					Data.UserGroupList.UserGroupRow[] rows = (Data.UserGroupList.UserGroupRow[])data.UserGroup.Select( "name='" + EscapeFilterValue( name ) + "'" );
					int lt = rows.Length;
					for( int i = 0 ; i != lt ; i++ )
					{
						rows[i].suspended = 1;
					}

					DataInterface.SetUserGroups( data );
				}
				catch( Exception )
				{
					rc = ReturnCodes.UNKNOWN_ERROR;
				}

				return rc;
			}
			else
			{
				return ReturnCodes.UNKNOWN_ERROR;
			}
		}

		[WebMethod]
		public ReturnCodes DeleteSolution( string name )
		{
			if( DataInterface.IsHostedExchange() )
			{
				ReturnCodes rc = ReturnCodes.OK;

				try
				{
					PellaLor.Enterprise.Data.UserGroupListEx data = DataInterface.GetUserGroups( true );
					// A soft flag only: the rows stay in the table and still count when
					// CreateSolution picks the next id.
					Data.UserGroupList.UserGroupRow[] rows = (Data.UserGroupList.UserGroupRow[])data.UserGroup.Select( "name='" + EscapeFilterValue( name ) + "'" );
					int lt = rows.Length;
					for( int i = 0 ; i != lt ; i++ )
					{
						rows[i].deleted = 1;
					}

					DataInterface.SetUserGroups( data );
				}
				catch( Exception )
				{
					rc = ReturnCodes.UNKNOWN_ERROR;
				}

				return rc;
			}
			else
			{
				return ReturnCodes.UNKNOWN_ERROR;
			}
		}

		#endregion // Methods and query services
	}
}
