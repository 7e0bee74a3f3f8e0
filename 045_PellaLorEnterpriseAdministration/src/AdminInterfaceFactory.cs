/*
 * Keeps one process-wide connection to the administration server, built lazily by Current under a
 * lock on the class type. Current reads the server address from app settings, uses loopback when
 * it is missing or blank, and retries up to ten times. ReleaseObject drops the shared object so
 * the next Current call reconnects. GetServiceStatusInternal reports the Windows service state as
 * text, using the address last read by Current.
 */
using System;
using System.ServiceProcess;
using System.Net.Sockets;

using PellaLor.Enterprise.Web.Controls;
using PellaLor.Enterprise.Tools;

namespace PellaLor.Enterprise.Administration
{
	/// <summary>
	/// Summary description for AdminInterfaceFactory.
	/// </summary>
	public class AdminInterfaceFactory : IDisposable
	{
		/// <summary>
		/// AdminInterfaceFactory object.
		/// </summary>
		private static AdminInterface refObject = null;
		/// <summary>
		/// Replaced only when Current builds a connection, so ServerName and
		/// GetServiceStatusInternal see the configured address only after Current has run.
		/// </summary>
		private static string _servername = "127.0.0.1";
		#region properties
		public static string ServerName
		{
			get
			{
				return _servername;
			}
		}

		public static PellaLor.Enterprise.Administration.Exchange.IAdminInteraction Current
		{
			get
			{
				lock( typeof( AdminInterfaceFactory ) )
				{
				// try to get a remote object
				int leftTries = 10;
				// Nine failures are absorbed with a 500 ms pause each and the tenth rethrows, so
				// an unreachable server holds the lock for about 4.5 seconds.
				do
				{
					try
					{
						if( refObject == null )
						{
							if( ASPNetHelper.AppSettings[ "ConnectToServer" ] != null )
							{
								_servername = ASPNetHelper.AppSettings[ "ConnectToServer" ];

								if( _servername.Trim() == "" )
								{
									_servername = "127.0.0.1";
								}
							}

							refObject = new AdminInterface( _servername );
							refObject.HookObject();
						}

						return refObject.InteractionObject;
					}
					catch( Exception ex )
					{
						if( leftTries == 1 )
						{
							throw ex;
						}
						else
						{
							// Discarding a half-built object, such as one whose HookObject threw,
							// makes the next try build a fresh connection.
							if( refObject != null )
							{
								refObject.Dispose();
								refObject = null;
							}

							System.Threading.Thread.Sleep( 500 );
						}
					}
				}
				while( --leftTries > 0 );

				return refObject.InteractionObject;
				}
			}		
		}

		public static void ReleaseObject()
		{		
			lock( typeof( AdminInterfaceFactory ) )
			{
				if( refObject != null )
				{
					refObject.ReleaseObject();
					refObject = null;
				}
			}
		}
		#endregion // properties

		#region methods
		public static string GetServiceStatusInternal()
		{
			ServiceControllerStatus sfStatus = ServiceControllerStatus.Stopped;

			try
			{
				// Only the literal loopback string counts as local, so a configured name such as
				// localhost is still queried as a remote machine.
				if( _servername != "127.0.0.1" )
				{
					using( ServiceController sfService = new ServiceController( "PellaLor", _servername ) )
					{
                        sfStatus = sfService.Status;
					}
				}
				else
				{
					using( ServiceController sfService = new ServiceController( "PellaLor" ) )
					{
                        sfStatus = sfService.Status;
					}
				}

				switch( sfStatus )
				{
					case ServiceControllerStatus.ContinuePending: return "Continue pending"; 	
					case ServiceControllerStatus.Paused : return  "Paused";	
					case ServiceControllerStatus.PausePending: return "Pause pending"; 				
					case ServiceControllerStatus.Running: return "Running"; 			
					case ServiceControllerStatus.StartPending: return "Starting"; 		
					case ServiceControllerStatus.Stopped: return "Stopped"; 				
					case ServiceControllerStatus.StopPending: return "Stopping"; 		
				}
			}
			catch
			{
			}

			// Reached when the service query throws or the status is none of the listed values.
			return "Unknown";
		}

		/// <summary>
		/// Inherited Dispose function of IDisposable interface.
		/// </summary>
		public void Dispose()
		{
		}
		#endregion // methods
	}
}
