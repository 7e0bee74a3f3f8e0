/*
 * Registers and unregisters a pair of Exchange transport agents, prepares the rights a service
 * account needs, and reports whether the agents are installed, all by running Exchange management
 * cmdlets through PowerShell wrappers. Most public methods switch on the Exchange version.
 * Exchange 2007 opens a local runspace with the 2007 admin snap-in. Exchange 2010 and later first
 * try the local E2010 snap-in, then fall back to remote PowerShell over WS-Management, which needs
 * the URI and credentials stored by SetPowershellCredentials. The 2013, 2016 and 2019 methods
 * chain down to the 2010 path. Methods report success as a bool and keep the failure in
 * _exception, and many paths clear that field when they start, so read the Exception property
 * right after a false result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Security;
using PellaLor.Common;
using PellaLor.Common.Platform.Service;
using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Exchange.Platform.Exchange.Transport.Management;

using Exchange2007 = PellaLor.Exchange.Platform.Exchange.Transport.Management.Exchange2007;
using Exchange2010 = PellaLor.Exchange.Platform.Exchange.Transport.Management.Exchange2010;
using System.Threading;


namespace PellaLor.Exchange.Platform.Exchange.Transport
{
	public sealed class TransportRegistrationProvider : ITransportRegistrationProvider
	{
		/// <summary>
		/// Static, so every instance shares it; it is built lazily by
		/// EnsureTransportRegistrationDefinitionsList. Each entry is a three-string array: name
		/// suffix, factory type name and priority text. Every register, unregister and status pass
		/// walks the list in order, so the Routing agent is handled before the Receive agent.
		/// </summary>
		private static List<string[]> _transportAgentsRegistrationDefinitions;
		/// <summary>
		/// Last recorded failure. Catch blocks set it, and the CreatePowerShell methods and the
		/// routing handlers reset it to null at their start, so it reflects only the most recent
		/// operation that touched it.
		/// </summary>
		private Exception _exception;
		/// <summary>
		/// Stays null until SetPowershellCredentials runs. Remote runspace creation refuses to
		/// start while the URI, this name or the password is null.
		/// </summary>
		private string _username;
		private SecureString _password;
		/// <summary>
		/// Endpoint for the remote WS-Management connection. The fixed Exchange configuration name
		/// is added to it when each connection is built.
		/// </summary>
		private Uri _powerShellUri;
		/// <summary>
		/// Starts at int.MinValue. SetPowershellCredentials replaces it with a caller-supplied
		/// value, and a successful remote connection replaces it with the mechanism that worked.
		/// PowerShellAuthenticationMechanismTypes puts this value first in its try order.
		/// </summary>
		private int _powerShellAuthenticationType = int.MinValue;


		/// <summary>
		/// Resolves the factory assembly under the installation path's Transport subfolder. For
		/// example, an installation path of C:\App gives
		/// C:\App\Transport\PellaLor.Exchange.Platform.Exchange.Transport.Factory.dll, which is
		/// passed as -AssemblyPath to install-transportagent.
		/// </summary>
		private static string TransportRegistrationAssemblyPath()
		{
			return Path.Combine(Configuration.InstallationPath,
			                    Path.Combine("Transport", "PellaLor.Exchange.Platform.Exchange.Transport.Factory.dll"));
		}

		private static void EnsureTransportRegistrationDefinitionsList()
		{
			// The list is built once and then reused, so an edit to these definitions changes
			// registration, unregistration and both status checks together.
			if (_transportAgentsRegistrationDefinitions == null)
			{
				// 0 => Name
				// 1 => TransportAgentFactory
				// 2 => Priority
				_transportAgentsRegistrationDefinitions = new List<string[]>(2);

				// The agent name is registrationName plus this suffix. For example, "PellaLor"
				// becomes "PellaLorRouting" with priority 1.
				_transportAgentsRegistrationDefinitions.Add(new string[] { "Routing",
				                                            "PellaLor.Exchange.Platform.Exchange.Transport.Factory.Agent.RoutingAgentFactory",
				                                            "1" });
				// This agent becomes "PellaLorReceive" with priority 2. The priority text must
				// parse with Convert.ToInt32, or registration fails at the set-transportagent
				// step.
				_transportAgentsRegistrationDefinitions.Add(new string[] { "Receive",
				                                            "PellaLor.Exchange.Platform.Exchange.Transport.Factory.Agent.SmtpReceiveAgentFactory",
				                                            "2" });
			}
		}

		/// <summary>
		/// Returns the failure recorded by the last operation that set one. A later call may clear
		/// or replace it, so read it straight after the call that returned false.
		/// </summary>
		public Exception Exception
		{
			get
			{
				return _exception;
			}
		}

		/// <summary>
		/// Reports the mechanism that last opened a remote session, so a caller can keep it and
		/// pass it back through SetPowershellCredentials to try it first next time.
		/// </summary>
		public int PowerShellAuthenticationType
		{
			get
			{
				return _powerShellAuthenticationType;
			}
		}

		#region TestPowershellConnection

		/// <summary>
		/// True only when a runspace for the given version could be opened. Version values not
		/// listed return false without touching _exception.
		/// </summary>
		public bool TestPowershellConnection(ExchangeServerVersionEnum exchangeServerVersion)
		{
			switch (exchangeServerVersion)
			{
				case ExchangeServerVersionEnum.ExchangeEx2007:
					return TestPowershellConnectionEx2007();
				case ExchangeServerVersionEnum.ExchangeEx2010:
					return TestPowershellConnectionEx2010();
                case ExchangeServerVersionEnum.ExchangeEx2013:
                    return TestPowershellConnectionEx2013();
                case ExchangeServerVersionEnum.ExchangeEx2016:
                    return TestPowershellConnectionEx2016();
                case ExchangeServerVersionEnum.ExchangeEx2019:
                    return TestPowershellConnectionEx2019();
			}
			return false;
		}

		/// <summary>
		/// Must be called before any 2010-or-later operation that may need the remote fallback. The
		/// given authentication type becomes the first mechanism tried.
		/// </summary>
		public void SetPowershellCredentials(Uri powerShellUri, string username, SecureString password, int powerShellAuthenticationType)
		{
			_powerShellUri = powerShellUri;
			_username = username;
			_password = password;
			_powerShellAuthenticationType = powerShellAuthenticationType;
		}

		/// <summary>
		/// Success of opening the runspace is the whole test; no cmdlet is run. The finally block
		/// disposes whatever was created, whether the open succeeded or not.
		/// </summary>
		private bool TestPowershellConnectionEx2007()
		{
			Exchange2007.Runspace2007Wrapper runspace = null;
			Exchange2010.PSSnapInInfoWrapper snapIn = null;

			try
			{
				return CreatePowerShellEx2007(out runspace, out snapIn);
			}
			catch (Exception ex)
			{
				// CreatePowerShellEx2007 catches its own errors and reports them through
				// _exception, so this catch only sees failures outside that call.
				_exception = ex;
				return false;
			}
			finally
			{
				if (snapIn != null)
				{
					snapIn.Dispose();
					snapIn = null;
				}
				if (runspace != null)
				{
					runspace.Dispose();
					runspace = null;
				}
			}
		}

		private bool TestPowershellConnectionEx2010()
		{
			Exchange2007.Runspace2007Wrapper runspace = null;
			Exchange2010.PSSnapInInfoWrapper snapIn = null;
			Exchange2010.Runspace2010Wrapper runspaceEx2010 = null;
			Exchange2010.PowerShellWrapper powershellEx2010 = null;

			try
			{
				// The legacy snap-in is tried first, and remote PowerShell only if that fails. The
				// pair of locals belonging to the path not taken stays null, and the finally block
				// skips it.
				return CreatePowerShellEx2010(out runspace, out snapIn) || CreatePowerShellEx2010(out runspaceEx2010, out powershellEx2010);
			}
			catch (Exception ex)
			{
				// Wraps the error with the account name so the message shows which credentials
				// were used.
				_exception = new TransportRegistrationException("Failed to communicate with Powershell using \"" + _username + "\"", ex);
				return false;
			}
			finally
			{
				if (snapIn != null)
				{
					snapIn.Dispose();
					snapIn = null;
				}
				if (runspace != null)
				{
					runspace.Dispose();
					runspace = null;
				}
				if (powershellEx2010 != null)
				{
					powershellEx2010.Dispose();
					powershellEx2010 = null;
				}
				if (runspaceEx2010 != null)
				{
					runspaceEx2010.Dispose();
					runspaceEx2010 = null;
				}
			}
		}

		private bool TestPowershellConnectionEx2013()
		{
			// The 2013, 2016 and 2019 versions all end up on the 2010 legacy-then-remote check.
			return TestPowershellConnectionEx2010();
		}

		private bool TestPowershellConnectionEx2016()
		{
			return TestPowershellConnectionEx2013();
		}

		private bool TestPowershellConnectionEx2019()
		{
			return TestPowershellConnectionEx2016();
		}
		#endregion
		#region AddImpersonationRights

		/// <summary>
		/// Version values not listed return false and change nothing.
		/// </summary>
		public bool AddImpersonationRights(ExchangeServerVersionEnum exchangeServerVersion, string username)
		{
			switch (exchangeServerVersion)
			{
				case ExchangeServerVersionEnum.ExchangeEx2007:
					return AddImpersonationRightsEx2007(username);
				case ExchangeServerVersionEnum.ExchangeEx2010:
					return AddImpersonationRightsEx2010(username);
                case ExchangeServerVersionEnum.ExchangeEx2013:
                    return AddImpersonationRightsEx2013(username);
                case ExchangeServerVersionEnum.ExchangeEx2016:
                    return AddImpersonationRightsEx2016(username);
                case ExchangeServerVersionEnum.ExchangeEx2019:
                    return AddImpersonationRightsEx2019(username);
			}
			return false;
		}

		/// <summary>
		/// Ensures the account has a mailbox, then grants the two extended impersonation rights on
		/// every server reported as a client access server. The step text tracks progress so a
		/// failure message names the stage where it stopped.
		/// </summary>
		private bool AddImpersonationRightsEx2007(string username)
		{
			bool returnValue = true;
			Exchange2007.Runspace2007Wrapper runspace = null;
			Exchange2010.PSSnapInInfoWrapper snapIn = null;

			// The value held when an exception is thrown becomes the wrapping message, as "Step: "
			// plus this text.
			string step = null;

			try
			{
				returnValue = CreatePowerShellEx2007(out runspace, out snapIn);

				if (returnValue)
				{
					bool hasMailbox = false;

					step = "Check if user already has a mailbox (needed for Public Folder integration)";
					Exchange2007.CommandWrapper cmdGetUser = new Exchange2007.CommandWrapper("Get-User");
					cmdGetUser.AddParameter("Identity", username);

					Collection<PSObjectWrapper> users = runspace.InvokeCommand(cmdGetUser);
					if (users.Count > 0)
					{

						// The first returned object that carries RecipientType decides.
						// "UserMailbox" means a mailbox exists; any other value, such as "User",
						// leads to one being created.
						foreach (PSObjectWrapper user in users)
						{
							PSPropertyInfoWrapper psPropertyRecipientType = user.GetProperty("RecipientType");
							if (psPropertyRecipientType != null)
							{
								hasMailbox = Convert.ToString(psPropertyRecipientType.Value) == "UserMailbox";
								break;
							}
						}
					}

					if (!hasMailbox)
					{
						step = "Get mailbox database";
						cmdGetUser = new Exchange2007.CommandWrapper("Get-MailboxDatabase");
						users = runspace.InvokeCommand(cmdGetUser);
						if (users.Count > 0)
						{
							string databaseName = string.Empty;

							// The first database that exposes a Name is used as the home of the
							// new mailbox.
							foreach (PSObjectWrapper mailboxDatabase in users)
							{
								PSPropertyInfoWrapper psPropertyName = mailboxDatabase.GetProperty("Name");
								if (psPropertyName != null)
								{
									databaseName = Convert.ToString(psPropertyName.Value);
									break;
								}
							}

							if (!string.IsNullOrEmpty(databaseName))
							{
								step = "Create mailbox";
								cmdGetUser = new Exchange2007.CommandWrapper("Enable-Mailbox");
								cmdGetUser.AddParameter("Identity", username);
								cmdGetUser.AddParameter("Database", databaseName);
								users = runspace.InvokeCommand(cmdGetUser);
								// The new mailbox is hidden from address lists right after it is
								// created.
								step = "Hide from AddressBook";
								cmdGetUser = new Exchange2007.CommandWrapper("Set-Mailbox");
								cmdGetUser.AddParameter("Identity", username);
								cmdGetUser.AddParameter("HiddenFromAddressListsEnabled", true);
								users = runspace.InvokeCommand(cmdGetUser);
							}
							else
							{
								// A database list with no readable Name throws, and the catch
								// records the "Get mailbox database" step.
								throw new Exception("No mailbox database found");
							}
						}
						else
						{
							throw new Exception("No mailbox database found");
						}
					}
					step = "Get ExchangeServer";
					cmdGetUser = new Exchange2007.CommandWrapper("Get-ExchangeServer");
					users = runspace.InvokeCommand(cmdGetUser);
					if (users.Count > 0)
					{
						PSPropertyInfoWrapper psPropertyDistinguishedName;
						string distinguishedName;
						// Each server is checked. Only servers flagged as client access servers
						// with a non-empty distinguished name receive the two Add-ADPermission
						// calls. If no server qualifies, no permission is added and no error is
						// raised.
						foreach (PSObjectWrapper user in users)
						{
							PSPropertyInfoWrapper psPropertyIsClientAccessServer = user.GetProperty("IsClientAccessServer");
							if (psPropertyIsClientAccessServer != null && Convert.ToBoolean(psPropertyIsClientAccessServer.Value))
							{
								psPropertyDistinguishedName = user.GetProperty("DistinguishedName");
								if (psPropertyDistinguishedName != null)
								{
									distinguishedName = Convert.ToString(psPropertyDistinguishedName.Value);
									if (!String.IsNullOrEmpty(distinguishedName))
									{
										step = "Add-ADPermission ms-Exch-EPI-Impersonation";
										Exchange2007.CommandWrapper cmdAddADPermission = new Exchange2007.CommandWrapper("Add-ADPermission");
										cmdAddADPermission.AddParameter("Identity", distinguishedName);
										cmdAddADPermission.AddParameter("User", username);
										cmdAddADPermission.AddParameter("extendedRight", "ms-Exch-EPI-Impersonation");
										runspace.InvokeCommand(cmdAddADPermission);
										step = "Add-ADPermission ms-Exch-EPI-May-Impersonate";
										cmdAddADPermission = new Exchange2007.CommandWrapper("Add-ADPermission");
										cmdAddADPermission.AddParameter("Identity", distinguishedName);
										cmdAddADPermission.AddParameter("User", username);
										cmdAddADPermission.AddParameter("extendedRight", "ms-Exch-EPI-May-Impersonate");
										runspace.InvokeCommand(cmdAddADPermission);
									}
								}
							}
						}
					}
				}
				else
				{
					// Reached when the runspace could not be opened. The catch then replaces the
					// creation error in _exception with this one, wrapped with a null step.
					throw new Exception("Failed to create powershell object");
				}
			}
			catch (Exception ex)
			{
				_exception = new TransportRegistrationException("Step: " + step, ex);
				returnValue = false;
			}
			finally
			{
				if (snapIn != null)
				{
					snapIn.Dispose();
					snapIn = null;
				}
				if (runspace != null)
				{
					runspace.Dispose();
					runspace = null;
				}
			}

			return returnValue;
		}

		private bool AddImpersonationRightsEx2010(string username)
		{
			// The legacy path returns false both when the snap-in cannot load and when any cmdlet
			// fails. In either case the whole sequence runs again over remote PowerShell.
			return AddImpersonationRightsEx2010_LegacyPowerShell(username) || AddImpersonationRightsEx2010_RemotePowerShell(username);
		}

		/// <summary>
		/// Removes any assignment with the fixed name before creating it again, so repeated runs
		/// end with one assignment of ApplicationImpersonation to the user. Unlike the 2007 path,
		/// the mailbox is enabled without naming a database. Errors are wrapped with the step text
		/// and stored in _exception.
		/// </summary>
		private bool AddImpersonationRightsEx2010<TCOMMAND>(string username, ICommandInvoker<TCOMMAND> commandInvoker) where TCOMMAND : ICommand<TCOMMAND>
		{
			bool returnValue = true;

			string step = null;

			try
			{
				TCOMMAND cmd;

				step = "Remove existing ManagementRoleAssignment (if any)";
				cmd = commandInvoker.CreateCommand("Remove-ManagementRoleAssignment");
				cmd.AddParameter("Identity", "PellaLor Service Account Impersonation");
				cmd.AddParameter("Confirm", false);
				commandInvoker.InvokeCommand(cmd);

				step = "Create new ManagementRoleAssignment";
				cmd = commandInvoker.CreateCommand("New-ManagementRoleAssignment");
				cmd.AddParameter("Name", "PellaLor Service Account Impersonation");
				cmd.AddParameter("Role", "ApplicationImpersonation");
				cmd.AddParameter("User", username);
				commandInvoker.InvokeCommand(cmd);

				step = "Check if user already has a mailbox (needed for Public Folder integration)";
				cmd = commandInvoker.CreateCommand("Get-User");
				cmd.AddParameter("Identity", username);
				bool hasMailbox = false;
				Collection<PSObjectWrapper> users = commandInvoker.InvokeCommand(cmd);
				if (users.Count > 0)
				{
					PSPropertyInfoWrapper psPropertyRecipientType;

					foreach (PSObjectWrapper user in users)
					{
						psPropertyRecipientType = user.GetProperty("RecipientType");

						if (psPropertyRecipientType != null)
						{
							hasMailbox = Convert.ToString(psPropertyRecipientType.Value) == "UserMailbox";
							break;
						}
					}
				}
				if (!hasMailbox)
				{
					step = "Create mailbox";
					cmd = commandInvoker.CreateCommand("Enable-Mailbox");
					cmd.AddParameter("Identity", username);
					commandInvoker.InvokeCommand(cmd);
					// The new mailbox is hidden from address lists, as in the 2007 path.
					cmd = commandInvoker.CreateCommand("Set-Mailbox");
					cmd.AddParameter("Identity", username);
					cmd.AddParameter("HiddenFromAddressListsEnabled", true);
					commandInvoker.InvokeCommand(cmd);
				}
			}
			catch (Exception ex)
			{
				_exception = new TransportRegistrationException("Step: " + step, ex);
				returnValue = false;
			}

			return returnValue;
		}

		private bool AddImpersonationRightsEx2010_LegacyPowerShell(string username)
		{
			Exchange2007.Runspace2007Wrapper runspace = null;
			Exchange2010.PSSnapInInfoWrapper snapIn = null;
			try
			{
				// The cmdlets run only if the snap-in runspace opened. Disposal happens in the
				// finally block either way.
				return CreatePowerShellEx2010(out runspace, out snapIn) && AddImpersonationRightsEx2010(username, runspace);
			}
			finally
			{
				if (snapIn != null)
				{
					snapIn.Dispose();
					snapIn = null;
				}
				if (runspace != null)
				{
					runspace.Dispose();
					runspace = null;
				}
			}
		}

		private bool AddImpersonationRightsEx2010_RemotePowerShell(string username)
		{
			Exchange2010.Runspace2010Wrapper runspace = null;
			Exchange2010.PowerShellWrapper ps = null;
			try
			{
				// The remote session commands go through the PowerShell wrapper, which acts as the
				// command invoker here.
				return CreatePowerShellEx2010(out runspace, out ps) && AddImpersonationRightsEx2010(username, ps);
			}
			finally
			{
				if (ps != null)
				{
					ps.Dispose();
					ps = null;
				}
				if (runspace != null)
				{
					runspace.Dispose();
					runspace = null;
				}
			}
		}

		private bool AddImpersonationRightsEx2013(string username)
		{
			return AddImpersonationRightsEx2010(username);
		}

		private bool AddImpersonationRightsEx2016(string username)
		{
			return AddImpersonationRightsEx2013(username);
		}

		private bool AddImpersonationRightsEx2019(string username)
		{
			return AddImpersonationRightsEx2016(username);
		}

		#endregion
		#region AddPublicFolderOwnerRights

		/// <summary>
		/// The server argument reaches a cmdlet only on the 2007 and 2010 paths. The 2013 and later
		/// paths do not pass it. Version values not listed return false.
		/// </summary>
		public bool AddPublicFolderOwnerRights(string publicFolderPath, string server, string username, ExchangeServerVersionEnum exchangeServerVersion)
		{
			switch (exchangeServerVersion)
			{
				case ExchangeServerVersionEnum.ExchangeEx2007:
					return AddPublicFolderOwnerRightsEx2007(publicFolderPath, server, username);
				case ExchangeServerVersionEnum.ExchangeEx2010:
					return AddPublicFolderOwnerRightsEx2010(publicFolderPath, server, username);
                case ExchangeServerVersionEnum.ExchangeEx2013:
                    return AddPublicFolderOwnerRightsEx2013(publicFolderPath, server, username);
                case ExchangeServerVersionEnum.ExchangeEx2016:
                    return AddPublicFolderOwnerRightsEx2016(publicFolderPath, server, username);
                case ExchangeServerVersionEnum.ExchangeEx2019:
                    return AddPublicFolderOwnerRightsEx2019(publicFolderPath, server, username);
			}
			return false;
		}

		/// <summary>
		/// Queries the current client permission first and adds Owner only when the user does not
		/// hold it. If the runspace cannot open, the method returns false without throwing, and
		/// _exception keeps the creation error.
		/// </summary>
		private bool AddPublicFolderOwnerRightsEx2007(string publicFolderPath, string server, string username)
		{
			bool returnValue = true;
			Exchange2007.Runspace2007Wrapper runspace = null;
			Exchange2010.PSSnapInInfoWrapper snapIn = null;

			try
			{
				returnValue = CreatePowerShellEx2007(out runspace, out snapIn);

				if (returnValue)
				{
					Exchange2007.CommandWrapper cmd = new Exchange2007.CommandWrapper("Get-PublicFolderClientPermission");
					cmd.AddParameter("Identity", publicFolderPath);
					cmd.AddParameter("User", username);
					cmd.AddParameter("Server", server);
					bool isOwner = false;
					Collection<PSObjectWrapper> response = runspace.InvokeCommand(cmd);
					if (response.Count > 0)
					{
						PSPropertyInfoWrapper psPropertyAccessRights;
						foreach (PSObjectWrapper users in response)
						{
							psPropertyAccessRights = users.GetProperty("AccessRights");
							if (psPropertyAccessRights != null)
							{
                                // The first returned entry that carries AccessRights decides
                                // ownership; the remaining entries are not read.
                                isOwner = Exchange2007.PublicFolderAccessRightWrapper.IsOwner(psPropertyAccessRights);
								break;
							}
						}
					}
					if (!isOwner)
					{
						cmd = new Exchange2007.CommandWrapper("Add-PublicFolderClientPermission");
						cmd.AddParameter("Identity", publicFolderPath);
						cmd.AddParameter("AccessRights", "Owner");
						cmd.AddParameter("User", username);
						cmd.AddParameter("Server", server);
						response = runspace.InvokeCommand(cmd);
					}
				}
			}
			catch (Exception ex)
			{
				_exception = ex;
				returnValue = false;
			}
			finally
			{
				if (snapIn != null)
				{
					snapIn.Dispose();
					snapIn = null;
				}
				if (runspace != null)
				{
					runspace.Dispose();
					runspace = null;
				}
			}

			return returnValue;
		}

		private bool AddPublicFolderOwnerRightsEx2010(string publicFolderPath, string server, string username)
		{
			// Legacy first, then remote, mirroring the impersonation flow.
			return AddPublicFolderOwnerRightsEx2010_LegacyPowerShell(publicFolderPath, server, username) || AddPublicFolderOwnerRightsEx2010_RemotePowerShell(publicFolderPath, server, username);
		}

		/// <summary>
		/// Adds Owner without checking existing permissions first. Any cmdlet error is stored and
		/// yields false.
		/// </summary>
		private bool AddPublicFolderOwnerRightsEx2010<TCOMMAND>(string publicFolderPath, string server, string username, ICommandInvoker<TCOMMAND> commandInvoker) where TCOMMAND : ICommand<TCOMMAND>
		{
			try
			{
				TCOMMAND cmd = commandInvoker.CreateCommand("Add-PublicFolderClientPermission");
				cmd.AddParameter("Identity", publicFolderPath);
				cmd.AddParameter("AccessRights", "Owner");
				cmd.AddParameter("User", username);
				cmd.AddParameter("Server", server);
				commandInvoker.InvokeCommand(cmd);
				return true;
			}
			catch (Exception ex)
			{
				_exception = ex;
			}
			return false;
		}

		private bool AddPublicFolderOwnerRightsEx2010_LegacyPowerShell(string publicFolderPath, string server, string username)
		{
			Exchange2007.Runspace2007Wrapper runspace = null;
			Exchange2010.PSSnapInInfoWrapper snapIn = null;
			try
			{
				return CreatePowerShellEx2010(out runspace, out snapIn) && AddPublicFolderOwnerRightsEx2010(publicFolderPath, server, username, runspace);
			}
			finally
			{
				if (snapIn != null)
				{
					snapIn.Dispose();
					snapIn = null;
				}
				if (runspace != null)
				{
					runspace.Dispose();
					runspace = null;
				}
			}
		}

		private bool AddPublicFolderOwnerRightsEx2010_RemotePowerShell(string publicFolderPath, string server, string username)
		{
			Exchange2010.Runspace2010Wrapper runspace = null;
			Exchange2010.PowerShellWrapper ps = null;
			try
			{
				return CreatePowerShellEx2010(out runspace, out ps) && AddPublicFolderOwnerRightsEx2010(publicFolderPath, server, username, ps);
			}
			finally
			{
				if (ps != null)
				{
					ps.Dispose();
					ps = null;
				}
				if (runspace != null)
				{
					runspace.Dispose();
					runspace = null;
				}
			}
		}

		private bool AddPublicFolderOwnerRightsEx2013(string publicFolderPath, string server, string username)
		{
			// The server argument is dropped here; the later helpers run
			// Add-PublicFolderClientPermission without -Server.
			return AddPublicFolderOwnerRightsEx2013_LegacyPowerShell(publicFolderPath, username) || AddPublicFolderOwnerRightsEx2013_RemotePowerShell(publicFolderPath, username);
		}

		/// <summary>
		/// Same as the 2010 helper but without the Server parameter. The 2016 and 2019 helpers
		/// delegate to this one.
		/// </summary>
		private bool AddPublicFolderOwnerRightsEx2013<TCOMMAND>(string publicFolderPath, string username, ICommandInvoker<TCOMMAND> commandInvoker) where TCOMMAND : ICommand<TCOMMAND>
		{
			try
			{
				TCOMMAND cmd = commandInvoker.CreateCommand("Add-PublicFolderClientPermission");
				cmd.AddParameter("Identity", publicFolderPath);
				cmd.AddParameter("AccessRights", "Owner");
				cmd.AddParameter("User", username);
				commandInvoker.InvokeCommand(cmd);
				return true;
			}
			catch (Exception ex)
			{
				_exception = ex;
			}
			return false;
		}

		private bool AddPublicFolderOwnerRightsEx2013_LegacyPowerShell(string publicFolderPath, string username)
		{
			Exchange2007.Runspace2007Wrapper runspace = null;
			Exchange2010.PSSnapInInfoWrapper snapIn = null;
			try
			{
				return CreatePowerShellEx2013(out runspace, out snapIn) && AddPublicFolderOwnerRightsEx2013(publicFolderPath, username, runspace);
			}
			finally
			{
				if (snapIn != null)
				{
					snapIn.Dispose();
					snapIn = null;
				}
				if (runspace != null)
				{
					runspace.Dispose();
					runspace = null;
				}
			}
		}

		private bool AddPublicFolderOwnerRightsEx2013_RemotePowerShell(string publicFolderPath, string username)
		{
			Exchange2010.Runspace2010Wrapper runspace = null;
			Exchange2010.PowerShellWrapper ps = null;
			try
			{
				return CreatePowerShellEx2013(out runspace, out ps) && AddPublicFolderOwnerRightsEx2013(publicFolderPath, username, ps);
			}
			finally
			{
				if (ps != null)
				{
					ps.Dispose();
					ps = null;
				}
				if (runspace != null)
				{
					runspace.Dispose();
					runspace = null;
				}
			}
		}

		private bool AddPublicFolderOwnerRightsEx2016(string publicFolderPath, string server, string username)
		{
			return AddPublicFolderOwnerRightsEx2016_LegacyPowerShell(publicFolderPath, username) || AddPublicFolderOwnerRightsEx2016_RemotePowerShell(publicFolderPath, username);
		}

		private bool AddPublicFolderOwnerRightsEx2016<TCOMMAND>(string publicFolderPath, string username, ICommandInvoker<TCOMMAND> commandInvoker) where TCOMMAND : ICommand<TCOMMAND>
		{
			// Delegates to the 2013 command sequence.
			return AddPublicFolderOwnerRightsEx2013(publicFolderPath, username, commandInvoker);
		}

		private bool AddPublicFolderOwnerRightsEx2016_LegacyPowerShell(string publicFolderPath, string username)
		{
			Exchange2007.Runspace2007Wrapper runspace = null;
			Exchange2010.PSSnapInInfoWrapper snapIn = null;
			try
			{
				return CreatePowerShellEx2016(out runspace, out snapIn) && AddPublicFolderOwnerRightsEx2016(publicFolderPath, username, runspace);
			}
			finally
			{
				if (snapIn != null)
				{
					snapIn.Dispose();
					snapIn = null;
				}
				if (runspace != null)
				{
					runspace.Dispose();
					runspace = null;
				}
			}
		}

		private bool AddPublicFolderOwnerRightsEx2016_RemotePowerShell(string publicFolderPath, string username)
		{
			Exchange2010.Runspace2010Wrapper runspace = null;
			Exchange2010.PowerShellWrapper ps = null;
			try
			{
				return CreatePowerShellEx2016(out runspace, out ps) && AddPublicFolderOwnerRightsEx2016(publicFolderPath, username, ps);
			}
			finally
			{
				if (ps != null)
				{
					ps.Dispose();
					ps = null;
				}
				if (runspace != null)
				{
					runspace.Dispose();
					runspace = null;
				}
			}
		}

		private bool AddPublicFolderOwnerRightsEx2019(string publicFolderPath, string server, string username)
		{
			return AddPublicFolderOwnerRightsEx2019_LegacyPowerShell(publicFolderPath, username) || AddPublicFolderOwnerRightsEx2019_RemotePowerShell(publicFolderPath, username);
		}

		private bool AddPublicFolderOwnerRightsEx2019<TCOMMAND>(string publicFolderPath, string username, ICommandInvoker<TCOMMAND> commandInvoker) where TCOMMAND : ICommand<TCOMMAND>
		{
			// Delegates down the chain to the 2013 command sequence.
			return AddPublicFolderOwnerRightsEx2016(publicFolderPath, username, commandInvoker);
		}

		private bool AddPublicFolderOwnerRightsEx2019_LegacyPowerShell(string publicFolderPath, string username)
		{
			Exchange2007.Runspace2007Wrapper runspace = null;
			Exchange2010.PSSnapInInfoWrapper snapIn = null;
			try
			{
				return CreatePowerShellEx2019(out runspace, out snapIn) && AddPublicFolderOwnerRightsEx2019(publicFolderPath, username, runspace);
			}
			finally
			{
				if (snapIn != null)
				{
					snapIn.Dispose();
					snapIn = null;
				}
				if (runspace != null)
				{
					runspace.Dispose();
					runspace = null;
				}
			}
		}

		private bool AddPublicFolderOwnerRightsEx2019_RemotePowerShell(string publicFolderPath, string username)
		{
			Exchange2010.Runspace2010Wrapper runspace = null;
			Exchange2010.PowerShellWrapper ps = null;
			try
			{
				return CreatePowerShellEx2019(out runspace, out ps) && AddPublicFolderOwnerRightsEx2019(publicFolderPath, username, ps);
			}
			finally
			{
				if (ps != null)
				{
					ps.Dispose();
					ps = null;
				}
				if (runspace != null)
				{
					runspace.Dispose();
					runspace = null;
				}
			}
		}

		#endregion
		#region RegisterRoutingAgent

		/// <summary>
		/// Activator.CreateInstance requires serviceHandlerType to have a public parameterless
		/// constructor. The handler is created even when the version value matches no case.
		/// </summary>
		public bool RegisterRoutingAgent(string registrationName, Type serviceHandlerType, ExchangeServerVersionEnum exchangeServerVersion)
		{
			// The wrapper adapts the created object to the handler interface used for starting,
			// stopping and querying Windows services.
			ITransportRegistrationServiceHandler serviceHandler = new TransportRegistrationServiceHandlerWrapper(Activator.CreateInstance(serviceHandlerType));
			switch (exchangeServerVersion)
			{
				case ExchangeServerVersionEnum.ExchangeEx2007:
					return RoutingAgentRegistrationHandlerEx2007(registrationName, serviceHandler, true);
				case ExchangeServerVersionEnum.ExchangeEx2010:
					return RoutingAgentRegistrationHandlerEx2010(registrationName, serviceHandler, true);
                case ExchangeServerVersionEnum.ExchangeEx2013:
                    return RoutingAgentRegistrationHandlerEx2013(registrationName, serviceHandler, true);
                case ExchangeServerVersionEnum.ExchangeEx2016:
                    return RoutingAgentRegistrationHandlerEx2016(registrationName, serviceHandler, true);
                case ExchangeServerVersionEnum.ExchangeEx2019:
                    return RoutingAgentRegistrationHandlerEx2019(registrationName, serviceHandler, true);
			}
			return false;
		}

		/// <summary>
		/// Same dispatch as RegisterRoutingAgent, but with forRegistration false, so the handlers
		/// run the disable and uninstall sequence.
		/// </summary>
		public bool UnRegisterRoutingAgent(string registrationName, Type serviceHandlerType, ExchangeServerVersionEnum exchangeServerVersion)
		{
			ITransportRegistrationServiceHandler serviceHandler = new TransportRegistrationServiceHandlerWrapper(Activator.CreateInstance(serviceHandlerType));
			switch (exchangeServerVersion)
			{
				case ExchangeServerVersionEnum.ExchangeEx2007:
					return RoutingAgentRegistrationHandlerEx2007(registrationName, serviceHandler, false);
				case ExchangeServerVersionEnum.ExchangeEx2010:
					return RoutingAgentRegistrationHandlerEx2010(registrationName, serviceHandler, false);
                case ExchangeServerVersionEnum.ExchangeEx2013:
                    return RoutingAgentRegistrationHandlerEx2013(registrationName, serviceHandler, false);
                case ExchangeServerVersionEnum.ExchangeEx2016:
                    return RoutingAgentRegistrationHandlerEx2016(registrationName, serviceHandler, false);
                case ExchangeServerVersionEnum.ExchangeEx2019:
                    return RoutingAgentRegistrationHandlerEx2019(registrationName, serviceHandler, false);
			}
			return false;
		}

		/// <summary>
		/// Stops the transport service around the agent change and restarts it in the finally
		/// block. The runspace is opened first, so a failed open leaves the services untouched.
		/// </summary>
		private bool RoutingAgentRegistrationHandlerEx2007(string registrationName, ITransportRegistrationServiceHandler serviceHandler, bool forRegistration)
		{
			bool returnValue = true;
			// Cleared so that the _exception == null checks below reflect only this run.
			_exception = null;

			bool restartTransportServices = false;

			Exchange2007.Runspace2007Wrapper runspace = null;
			Exchange2010.PSSnapInInfoWrapper snapIn = null;

			string[] services = null;

			try
			{
				returnValue = CreatePowerShellEx2007(out runspace, out snapIn);

				if (returnValue)
				{
					// Dependent services are captured before the stop so they can be started again
					// afterwards.
					if (serviceHandler.IsServiceRunning("MSExchangeTransport"))
					{
						services = serviceHandler.GetDependentServices("MSExchangeTransport");
						serviceHandler.StopService("MSExchangeTransport");
					}
					// Set even when transport was not running, so the finally block starts it in
					// both cases.
					restartTransportServices = true;

					if (forRegistration)
					{
						// Passing _exception as the out argument writes the field directly; null
						// means every cmdlet step passed.
						RegisterRoutingAgentHandlerGeneric(registrationName, runspace, out _exception);
						returnValue = _exception == null;
					}
					else
					{
						UnRegisterRoutingAgentHandlerGeneric(registrationName, runspace, out _exception);
						returnValue = _exception == null;
					}
				}
				else
				{
					throw new Exception("Failed to create PowerShellEx2007 instance");
				}
			}
			catch (Exception ex)
			{
				_exception = ex;
				returnValue = false;
			}
			finally
			{
				if (snapIn != null)
				{
					snapIn.Dispose();
					snapIn = null;
				}
				if (runspace != null)
				{
					runspace.Dispose();
					runspace = null;
				}

				// The restart runs after the runspace is disposed. Its errors are swallowed so
				// they cannot replace the registration result.
				if (restartTransportServices)
				{
					try
					{
						serviceHandler.StartService("MSExchangeTransport");
						if (services != null && services.Length > 0)
						{
							// Starts the dependents from the last entry to the first; for example,
							// ["A","B","C"] starts C, then B, then A.
							for (int index = services.Length - 1; index != -1; --index)
							{
								serviceHandler.StartService(services[index]);
							}
						}
					}
					catch (Exception) { }
				}
			}

			return returnValue;
		}

		/// <summary>
		/// Same service stop and restart shape as the 2007 handler, but it tries the legacy snap-in
		/// first and the remote session second, and after unregistration it also recycles the
		/// PowerShell app pool.
		/// </summary>
		private bool RoutingAgentRegistrationHandlerEx2010(string registrationName, ITransportRegistrationServiceHandler serviceHandler, bool forRegistration)
		{
			bool returnValue = true;
			_exception = null;

			bool restartTransportServices = false;

			Exchange2007.Runspace2007Wrapper runspace2007 = null;
			Exchange2010.Runspace2010Wrapper runspace = null;
			Exchange2010.PowerShellWrapper powershell = null;
			Exchange2010.PSSnapInInfoWrapper snapIn = null;

			string[] services = null;

			try
			{
				// Makes sure WAS, W3SVC and WinRM are running before any runspace is opened, since
				// the remote fallback connects through them.
				serviceHandler.EnsureServiceIsRunning("WAS");
				serviceHandler.EnsureServiceIsRunning("W3SVC");
				serviceHandler.EnsureServiceIsRunning("WinRM");

				// Short-circuits: when the legacy runspace opens, no remote session is created
				// here, and powershell stays null.
				returnValue = CreatePowerShellEx2010(out runspace2007, out snapIn) || CreatePowerShellEx2010(out runspace, out powershell);
				if (returnValue)
				{
					if (serviceHandler.IsServiceRunning("MSExchangeTransport"))
					{
						services = serviceHandler.GetDependentServices("MSExchangeTransport");
						serviceHandler.StopService("MSExchangeTransport");
					}
					restartTransportServices = true;

					if (runspace2007 != null)
					{
						if (forRegistration)
						{
							RegisterRoutingAgentHandlerGeneric(registrationName, runspace2007, out _exception);
							returnValue = _exception == null;
						}
						else
						{
							UnRegisterRoutingAgentHandlerGeneric(registrationName, runspace2007, out _exception);
							returnValue = _exception == null;
						}
					}
					// Runs when the legacy pass failed or only a remote session exists. For
					// example, if the legacy runspace opens but install-transportagent fails,
					// returnValue is false, so a remote session is opened and the whole sequence
					// is repeated there.
					if (!returnValue || powershell != null)
					{
						if (powershell == null)
						{
							// This opening overwrites _exception, so the legacy failure is lost if
							// the remote attempt fails too.
							returnValue = CreatePowerShellEx2010(out runspace, out powershell);
						}
						if (powershell != null)
						{
							if (forRegistration)
							{
								RegisterRoutingAgentHandlerGeneric(registrationName, powershell, out _exception);
								returnValue = _exception == null;
							}
							else
							{
								UnRegisterRoutingAgentHandlerGeneric(registrationName, powershell, out _exception);
								returnValue = _exception == null;
							}
						}
					}
					// Both paths unavailable means no command ran at all.
					if (runspace2007 == null && powershell == null)
					{
						throw new TransportRegistrationException("RoutingAgentRegistrationHandlerEx2010 failed at step: Failed to create PowerShellEx2010 instance");
					}
					// Re-throws any leftover step failure, wrapped, so the outer catch reports it
					// uniformly.
					if (_exception != null)
					{
						throw new TransportRegistrationException("RoutingAgentRegistrationHandlerEx2010 failed", _exception);
					}
				}
				else
				{
					// The inner exception is the error left by the last remote connection attempt.
					throw new TransportRegistrationException("Failed to create PowerShellEx2010 instance", _exception);
				}
			}
			catch (Exception ex)
			{
				_exception = ex;
				returnValue = false;
			}
			finally
			{
				if (snapIn != null)
				{
					snapIn.Dispose();
					snapIn = null;
				}
				if (runspace2007 != null)
				{
					runspace2007.Dispose();
					runspace2007 = null;
				}
				if (powershell != null)
				{
					powershell.Dispose();
					powershell = null;
				}
				if (runspace != null)
				{
					runspace.Dispose();
					runspace = null;
				}

				if (restartTransportServices)
				{
					try
					{
						// After unregistration, recycles MSExchangePowerShellAppPool and restarts
						// WAS, or W3SVC when WAS is not running, before transport is started
						// again.
						if (!forRegistration)
						{
							serviceHandler.RecycleAppPool("MSExchangePowerShellAppPool");
							if (serviceHandler.IsServiceRunning("WAS"))
							{
								serviceHandler.RestartService("WAS");
							}
							else
							{
								serviceHandler.RestartService("W3SVC");
							}
						}
						serviceHandler.StartService("MSExchangeTransport");
						if (services != null && services.Length > 0)
						{
							for (int index = services.Length - 1; index != -1; --index)
							{
								serviceHandler.StartService(services[index]);
							}
						}
					}
					catch (Exception) { }
				}
			}

			return returnValue;
		}

		private bool RoutingAgentRegistrationHandlerEx2013(string registrationName, ITransportRegistrationServiceHandler serviceHandler, bool forRegistration)
		{
			return RoutingAgentRegistrationHandlerEx2010(registrationName, serviceHandler, forRegistration);
		}

		private bool RoutingAgentRegistrationHandlerEx2016(string registrationName, ITransportRegistrationServiceHandler serviceHandler, bool forRegistration)
		{
			return RoutingAgentRegistrationHandlerEx2013(registrationName, serviceHandler, forRegistration);
		}

		private bool RoutingAgentRegistrationHandlerEx2019(string registrationName, ITransportRegistrationServiceHandler serviceHandler, bool forRegistration)
		{
			return RoutingAgentRegistrationHandlerEx2016(registrationName, serviceHandler, forRegistration);
		}

		/// <summary>
		/// Orders the mechanisms for remote connections: the stored preference first, then the
		/// other three. When the stored value matches none of the four, as with the initial
		/// int.MinValue, the order is Default, Kerberos, Basic, Negotiate. A new array is built on
		/// each read.
		/// </summary>
		private int[] PowerShellAuthenticationMechanismTypes
		{
			get
			{
				if (_powerShellAuthenticationType == Exchange2010.AuthenticationMechanismWrapper.Basic)
				{
					// Basic, Default, Kerberos, Negotiate
					return new int[]{
                        Exchange2010.AuthenticationMechanismWrapper.Basic,
                        Exchange2010.AuthenticationMechanismWrapper.Default,
                        Exchange2010.AuthenticationMechanismWrapper.Kerberos,
                        Exchange2010.AuthenticationMechanismWrapper.Negotiate};
				}
				else if (_powerShellAuthenticationType == Exchange2010.AuthenticationMechanismWrapper.Default)
				{
					// Default, Basic, Kerberos, Negotiate
					return new int[]{
                        Exchange2010.AuthenticationMechanismWrapper.Default,
                        Exchange2010.AuthenticationMechanismWrapper.Basic,
                        Exchange2010.AuthenticationMechanismWrapper.Kerberos,
                        Exchange2010.AuthenticationMechanismWrapper.Negotiate};
				}
				else if (_powerShellAuthenticationType == Exchange2010.AuthenticationMechanismWrapper.Kerberos)
				{
					// Kerberos, Basic, Default, Negotiate
					return new int[]{
                        Exchange2010.AuthenticationMechanismWrapper.Kerberos,
                        Exchange2010.AuthenticationMechanismWrapper.Basic,
                        Exchange2010.AuthenticationMechanismWrapper.Default,
                        Exchange2010.AuthenticationMechanismWrapper.Negotiate};
				}
				else if (_powerShellAuthenticationType == Exchange2010.AuthenticationMechanismWrapper.Negotiate)
				{
					// Negotiate, Basic, Default, Kerberos
					return new int[]{
                        Exchange2010.AuthenticationMechanismWrapper.Negotiate,
                        Exchange2010.AuthenticationMechanismWrapper.Basic,
                        Exchange2010.AuthenticationMechanismWrapper.Default,
                        Exchange2010.AuthenticationMechanismWrapper.Kerberos};
				}
				else
				{
					// Fallback order, used when no preference matches.
					return new int[]{
						Exchange2010.AuthenticationMechanismWrapper.Default,
						Exchange2010.AuthenticationMechanismWrapper.Kerberos,
						Exchange2010.AuthenticationMechanismWrapper.Basic,
						Exchange2010.AuthenticationMechanismWrapper.Negotiate};
				}
			}
		}

		#endregion
		#region AddMailboxPermission

		/// <summary>
		/// Only Exchange 2007 does any work. Every other version returns false without touching
		/// _exception.
		/// </summary>
		public bool AddMailboxPermission(string mailbox, string username, ExchangeServerVersionEnum exchangeServerVersion)
		{
			switch (exchangeServerVersion)
			{
				case ExchangeServerVersionEnum.ExchangeEx2007:
					return AddMailboxPermissionEx2007(mailbox, username);
				case ExchangeServerVersionEnum.ExchangeEx2010:
                case ExchangeServerVersionEnum.ExchangeEx2013:
                case ExchangeServerVersionEnum.ExchangeEx2016:
                case ExchangeServerVersionEnum.ExchangeEx2019:
				default:
					return false;
			}
		}

		/// <summary>
		/// Grants FullAccess on the mailbox to the user. It returns false if the runspace cannot
		/// open or the cmdlet throws.
		/// </summary>
		private bool AddMailboxPermissionEx2007(string mailbox, string username)
		{
			bool returnValue = true;
			Exchange2007.Runspace2007Wrapper runspace = null;
			Exchange2010.PSSnapInInfoWrapper snapIn = null;

			try
			{
				returnValue = CreatePowerShellEx2007(out runspace, out snapIn);

				if (returnValue)
				{
					Exchange2007.CommandWrapper cmdAddMailboxPermission = new Exchange2007.CommandWrapper("Add-MailboxPermission");
					cmdAddMailboxPermission.AddParameter("Identity", mailbox);
					cmdAddMailboxPermission.AddParameter("User", username);
					cmdAddMailboxPermission.AddParameter("Accessrights", "FullAccess");
					runspace.InvokeCommand(cmdAddMailboxPermission);
				}
			}
			catch (Exception ex)
			{
				_exception = ex;
				returnValue = false;
			}
			finally
			{
				if (snapIn != null)
				{
					snapIn.Dispose();
					snapIn = null;
				}
				if (runspace != null)
				{
					runspace.Dispose();
					runspace = null;
				}
			}

			return returnValue;
		}

		#endregion
		#region CheckMailboxPermission

		/// <summary>
		/// Only Exchange 2007 is checked. Every other version returns false.
		/// </summary>
		public bool CheckMailboxPermission(string mailbox, string username, ExchangeServerVersionEnum exchangeServerVersion)
		{
			switch (exchangeServerVersion)
			{
				case ExchangeServerVersionEnum.ExchangeEx2007:
					return CheckMailboxPermissionEx2007(mailbox, username);
				case ExchangeServerVersionEnum.ExchangeEx2010:
                case ExchangeServerVersionEnum.ExchangeEx2013:
                case ExchangeServerVersionEnum.ExchangeEx2016:
                case ExchangeServerVersionEnum.ExchangeEx2019:
				default:
					return false;
			}
		}

		/// <summary>
		/// True only when the first returned entry that carries AccessRights holds FullAccess; an
		/// empty response gives false.
		/// </summary>
		private bool CheckMailboxPermissionEx2007(string mailbox, string username)
		{
			bool returnValue = true;
			Exchange2007.Runspace2007Wrapper runspace = null;
			Exchange2010.PSSnapInInfoWrapper snapIn = null;

			try
			{
				returnValue = CreatePowerShellEx2007(out runspace, out snapIn);
				if (returnValue)
				{
					// Starts at false and becomes true only when FullAccess is found.
					returnValue = false;
					Exchange2007.CommandWrapper cmd = new Exchange2007.CommandWrapper("Get-MailboxPermission");
					cmd.AddParameter("Identity", mailbox);
					cmd.AddParameter("User", username);
					Collection<PSObjectWrapper> response = runspace.InvokeCommand(cmd);
					if (response.Count > 0)
					{
						foreach (PSObjectWrapper result in response)
						{
							PSPropertyInfoWrapper psPropertyAccessRights = result.GetProperty("AccessRights");
							if (psPropertyAccessRights != null)
							{
								returnValue = false;
								// A non-array AccessRights value gives false. For example, an
								// array {"ReadPermission","FullAccess"} matches on its second
								// element and gives true.
								Array accessRights = psPropertyAccessRights.Value as Array;
								if (accessRights == null)
								{
									break;
								}

								foreach (object accessRight in accessRights)
								{
									if (accessRight.ToString() == "FullAccess")
									{
										returnValue = true;
										break;
									}
								}

								break;
							}
						}
					}
					else
					{
						returnValue = false;
					}
				}
			}
			catch (Exception ex)
			{
				_exception = ex;
				returnValue = false;
			}
			finally
			{
				if (snapIn != null)
				{
					snapIn.Dispose();
					snapIn = null;
				}
				if (runspace != null)
				{
					runspace.Dispose();
					runspace = null;
				}
			}

			return returnValue;
		}

		#endregion
		#region RoutingAgentRegistrationHandleGeneric

		/// <summary>
		/// Runs four passes over the definitions in a fixed order: install every agent, enable
		/// every agent, read each one back, then set each priority. A pass finishes for all agents
		/// before the next pass starts. Any failure stops the sequence and is returned through the
		/// out parameter instead of being thrown.
		/// </summary>
		private static void RegisterRoutingAgentHandlerGeneric<TCOMMAND>(string registrationName, ICommandInvoker<TCOMMAND> commandInvoker, out Exception exception)
			where TCOMMAND : class, ICommand<TCOMMAND>
		{
			// Builds the shared definition list if needed, since the loops below read it directly.
			EnsureTransportRegistrationDefinitionsList();

			string step = null;
			exception = null;

			try
			{
				TCOMMAND cmdRoutingAgentRegistration = default(TCOMMAND);

				foreach (string[] agentDefinition in _transportAgentsRegistrationDefinitions)
				{
					// The formatted text mirrors the cmdlet about to run, so a failure message
					// shows the exact name, path and factory involved.
					step = String.Format("Install-TransportAgent -name \"{0}\" -AssemblyPath \"{1}\" -TransportAgentFactory \"{2}\"", registrationName + agentDefinition[0], TransportRegistrationAssemblyPath(), agentDefinition[1]);
					cmdRoutingAgentRegistration = commandInvoker.CreateCommand("install-transportagent");
					cmdRoutingAgentRegistration.AddParameter("Name", registrationName + agentDefinition[0]);
					cmdRoutingAgentRegistration.AddParameter("AssemblyPath", TransportRegistrationAssemblyPath());
					cmdRoutingAgentRegistration.AddParameter("TransportAgentFactory", agentDefinition[1]);
					commandInvoker.InvokeCommand(cmdRoutingAgentRegistration);
				}
				foreach (string[] agentDefinition in _transportAgentsRegistrationDefinitions)
				{
					step = String.Format("enable-transportagent -Identity \"{0}\"", registrationName + agentDefinition[0]);
					cmdRoutingAgentRegistration = commandInvoker.CreateCommand("enable-transportagent");
					cmdRoutingAgentRegistration.AddParameter("Identity", registrationName + agentDefinition[0]);
					commandInvoker.InvokeCommand(cmdRoutingAgentRegistration);
				}
				// The get-transportagent results are discarded; this pass only fails if an agent
				// cannot be found or read.
				foreach (string[] agentDefinition in _transportAgentsRegistrationDefinitions)
				{
					step = String.Format("get-transportagent -Identity \"{0}\"", registrationName + agentDefinition[0]);
					cmdRoutingAgentRegistration = commandInvoker.CreateCommand("get-transportagent");
					cmdRoutingAgentRegistration.AddParameter("Identity", registrationName + agentDefinition[0]);
					commandInvoker.InvokeCommand(cmdRoutingAgentRegistration);
				}
				foreach (string[] agentDefinition in _transportAgentsRegistrationDefinitions)
				{
					step = String.Format("set-transportagent -Identity \"{0}\" -Priority \"{1}\"", registrationName + agentDefinition[0], Convert.ToInt32(agentDefinition[2]));
					cmdRoutingAgentRegistration = commandInvoker.CreateCommand("set-transportagent");
					cmdRoutingAgentRegistration.AddParameter("Identity", registrationName + agentDefinition[0]);
					cmdRoutingAgentRegistration.AddParameter("Priority", Convert.ToInt32(agentDefinition[2]));
					commandInvoker.InvokeCommand(cmdRoutingAgentRegistration);
				}
				// Cleared after the last pass; while a step is running it holds that step's text.
				step = null;
			}
			catch (Exception ex)
			{
				// Wraps with the step text when one is set; otherwise the raw exception is
				// returned.
				exception = step == null ? ex : new TransportRegistrationException("Step: " + step, ex);
			}
		}

		/// <summary>
		/// Disables every agent, then uninstalls every agent. Confirm set to false suppresses the
		/// cmdlet's confirmation prompt. A failure stops the sequence, so agents later in the list
		/// may stay installed.
		/// </summary>
		private static void UnRegisterRoutingAgentHandlerGeneric<TCOMMAND>(string registrationName, ICommandInvoker<TCOMMAND> commandInvoker, out Exception exception)
			where TCOMMAND : class, ICommand<TCOMMAND>
		{
			EnsureTransportRegistrationDefinitionsList();

			exception = null;

			string step = null;

			try
			{
				TCOMMAND cmdRoutingAgentUnRegistration = default(TCOMMAND);

				foreach (string[] agentDefinition in _transportAgentsRegistrationDefinitions)
				{
					step = String.Format("disable-transportagent -Identity \"{0}\" -Confirm false", registrationName + agentDefinition[0]);
					cmdRoutingAgentUnRegistration = commandInvoker.CreateCommand("disable-transportagent");
					cmdRoutingAgentUnRegistration.AddParameter("Identity", registrationName + agentDefinition[0]);
					cmdRoutingAgentUnRegistration.AddParameter("Confirm", false);
					commandInvoker.InvokeCommand(cmdRoutingAgentUnRegistration);
				}
				foreach (string[] agentDefinition in _transportAgentsRegistrationDefinitions)
				{
					step = String.Format("uninstall-transportagent -Identity \"{0}\" -Confirm false", registrationName + agentDefinition[0]);
					cmdRoutingAgentUnRegistration = commandInvoker.CreateCommand("uninstall-transportagent");
					cmdRoutingAgentUnRegistration.AddParameter("Identity", registrationName + agentDefinition[0]);
					cmdRoutingAgentUnRegistration.AddParameter("Confirm", false);
					commandInvoker.InvokeCommand(cmdRoutingAgentUnRegistration);
				}
				step = null;
			}
			catch (Exception ex)
			{
				exception = step == null ? ex : new TransportRegistrationException("Step: " + step, ex);
			}
		}

		#endregion
		#region CheckIntegrationStatus

		/// <summary>
		/// Version values not listed return Unknown, which is distinct from NotIntegrated.
		/// </summary>
		public TransportRegistrationIntegrationStatusEnum CheckIntegrationStatus(string registrationName, ExchangeServerVersionEnum exchangeServerVersion)
		{
			switch (exchangeServerVersion)
			{
				case ExchangeServerVersionEnum.ExchangeEx2007:
					return CheckIntegrationStatusEx2007(registrationName);
				case ExchangeServerVersionEnum.ExchangeEx2010:
					return CheckIntegrationStatusEx2010(registrationName);
                case ExchangeServerVersionEnum.ExchangeEx2013:
                    return CheckIntegrationStatusEx2013(registrationName);
                case ExchangeServerVersionEnum.ExchangeEx2016:
                    return CheckIntegrationStatusEx2016(registrationName);
                case ExchangeServerVersionEnum.ExchangeEx2019:
                    return CheckIntegrationStatusEx2019(registrationName);
			}
			return TransportRegistrationIntegrationStatusEnum.Unknown;
			
		}

		/// <summary>
		/// Reports Integrated only when every defined agent is found and every returned object has
		/// Enabled set to true. A runspace failure or any exception gives NotIntegrated. This
		/// version never reports FactoryMismatch.
		/// </summary>
		private TransportRegistrationIntegrationStatusEnum CheckIntegrationStatusEx2007(string registrationName)
		{
			bool integrated = true;
			Exchange2007.Runspace2007Wrapper runspace = null;
			Exchange2010.PSSnapInInfoWrapper snapIn = null;

			// Built before the loop below reads the shared list.
			EnsureTransportRegistrationDefinitionsList();

			try
			{
				integrated = CreatePowerShellEx2007(out runspace, out snapIn);
				if (integrated)
				{
					Exchange2007.CommandWrapper cmd;
					Collection<PSObjectWrapper> response;
					bool agentEnabled;
					PSPropertyInfoWrapper enabledPropertyInfo;
					foreach (string[] agentDefinition in _transportAgentsRegistrationDefinitions)
					{
						cmd = new Exchange2007.CommandWrapper("Get-TransportAgent");
						cmd.AddParameter("Identity", registrationName + agentDefinition[0]);
						response = runspace.InvokeCommand(cmd);
						// An agent with no result, or any returned object whose Enabled is missing
						// or false, marks the whole registration as not integrated.
						if (response.Count > 0)
						{
							foreach (PSObjectWrapper agent in response)
							{
								agentEnabled = false;
								enabledPropertyInfo = agent.GetProperty("Enabled");
								if (enabledPropertyInfo != null)
								{
									agentEnabled = Convert.ToBoolean(enabledPropertyInfo.Value);
								}
								if (!agentEnabled)
								{
									integrated = false;
								}
							}
						}
						else
						{
							integrated = false;
						}
					}
				}
			}
			catch (Exception ex)
			{
				_exception = ex;
				integrated = false;
			}
			finally
			{
				if (snapIn != null)
				{
					snapIn.Dispose();
					snapIn = null;
				}
				if (runspace != null)
				{
					runspace.Dispose();
					runspace = null;
				}
			}

			return integrated == false ? TransportRegistrationIntegrationStatusEnum.NotIntegrated : TransportRegistrationIntegrationStatusEnum.Integrated;
		}

		/// <summary>
		/// The legacy check returns false only when it catches an exception, which includes a
		/// failed snap-in load. Then the remote check runs, and its result replaces the legacy one.
		/// </summary>
		private TransportRegistrationIntegrationStatusEnum CheckIntegrationStatusEx2010(string registrationName)
		{
			TransportRegistrationIntegrationStatusEnum integrated;

			if (!CheckIntegrationStatusEx2010_LegacyPowerShell(registrationName, out integrated))
			{
				CheckIntegrationStatusEx2010_RemotePowerShell(registrationName, out integrated);
			}

			return integrated;
		}

		/// <summary>
		/// Expects the definition list to be built already; both callers ensure this. Exceptions
		/// propagate to the caller, so the method itself always returns true.
		/// </summary>
		private static bool CheckIntegrationStatusEx2010<TCOMMAND>(string registrationName, ICommandInvoker<TCOMMAND> commandInvoker, out TransportRegistrationIntegrationStatusEnum integrated)
			where TCOMMAND: class, ICommand<TCOMMAND>
		{
			integrated = TransportRegistrationIntegrationStatusEnum.Integrated;

			foreach (string[] agentDefinition in _transportAgentsRegistrationDefinitions)
			{
				TCOMMAND cmdGetTransportAgent = commandInvoker.CreateCommand("Get-TransportAgent");
				cmdGetTransportAgent.AddParameter("Identity", registrationName + agentDefinition[0]);

				Collection<PSObjectWrapper> response = commandInvoker.InvokeCommand(cmdGetTransportAgent);
				if (response.Count > 0)
				{
					foreach (PSObjectWrapper agent in response)
					{
						bool agentIsValid = false;
						bool agentEnabled = false;
						bool agentfactoryDifference = false;
						PSPropertyInfoWrapper psPropertyInfo;

						psPropertyInfo = agent.GetProperty("IsValid");
						if (psPropertyInfo != null)
						{
							agentIsValid = Convert.ToBoolean(psPropertyInfo.Value);
						}

						psPropertyInfo = agent.GetProperty("Enabled");
						if (psPropertyInfo != null)
						{
							agentEnabled = Convert.ToBoolean(psPropertyInfo.Value);
						}

						psPropertyInfo = agent.GetProperty("TransportAgentFactory");
						if (psPropertyInfo != null)
						{
							agentfactoryDifference = Convert.ToString(psPropertyInfo.Value) != agentDefinition[1];
						}

						// Later agents can overwrite an earlier status. For example, if Routing is
						// disabled (NotIntegrated) and Receive is valid and enabled but has a
						// different factory, the result ends as FactoryMismatch. A fully correct
						// later agent does not reset an earlier problem.
						if (!agentIsValid || !agentEnabled)
						{
							integrated = TransportRegistrationIntegrationStatusEnum.NotIntegrated;
						}
						else if (agentfactoryDifference)
						{
							integrated = TransportRegistrationIntegrationStatusEnum.FactoryMismatch;
						}
					}
				}
				else
				{
					integrated = TransportRegistrationIntegrationStatusEnum.NotIntegrated;
				}
			}
			
			return true;
		}

		/// <summary>
		/// Returns true when the check ran. On any error it stores the exception, reports
		/// NotIntegrated and returns false so the caller tries remote PowerShell.
		/// </summary>
		private bool CheckIntegrationStatusEx2010_LegacyPowerShell(string registrationName, out TransportRegistrationIntegrationStatusEnum integrated)
		{
			integrated = TransportRegistrationIntegrationStatusEnum.Integrated;
			Exchange2007.Runspace2007Wrapper runspace = null;
			Exchange2010.PSSnapInInfoWrapper snapIn = null;
			EnsureTransportRegistrationDefinitionsList();
			try
			{
				if (CreatePowerShellEx2010(out runspace, out snapIn))
				{
					return CheckIntegrationStatusEx2010(registrationName, runspace, out integrated);
				}
				else
				{
					throw new Exception("Failed to acquire PowerShellEx2010 instance");
				}
			}
			catch (Exception ex)
			{
				_exception = ex;
				integrated = TransportRegistrationIntegrationStatusEnum.NotIntegrated;
				return false;
			}
			finally
			{
				if (snapIn != null)
				{
					snapIn.Dispose();
					snapIn = null;
				}
				if (runspace != null)
				{
					runspace.Dispose();
					runspace = null;
				}
			}
		}

		/// <summary>
		/// The inner catch turns any failure into NotIntegrated, and the outer finally disposes the
		/// session in every case.
		/// </summary>
		private void CheckIntegrationStatusEx2010_RemotePowerShell(string registrationName, out TransportRegistrationIntegrationStatusEnum integrated)
		{
			EnsureTransportRegistrationDefinitionsList();			
			
			integrated = TransportRegistrationIntegrationStatusEnum.Integrated;
			
			Exchange2010.Runspace2010Wrapper runspace = null;
			Exchange2010.PowerShellWrapper powershell = null;
			try
			{
				try
				{
					if (CreatePowerShellEx2010(out runspace, out powershell))
					{
						CheckIntegrationStatusEx2010(registrationName, powershell, out integrated);
					}
					else
					{
						throw new Exception("Failed to acquire PowerShellEx2010 instance");
					}
				}
				catch (Exception ex)
				{
					_exception = ex;
					integrated = TransportRegistrationIntegrationStatusEnum.NotIntegrated;
				}
			}
			finally
			{
				if (powershell != null)
				{
					powershell.Dispose();
					powershell = null;
				}
				if (runspace != null)
				{
					runspace.Dispose();
					runspace = null;
				}
			}
		}

		private TransportRegistrationIntegrationStatusEnum CheckIntegrationStatusEx2013(string registrationName)
		{
			return CheckIntegrationStatusEx2010(registrationName);
		}

		private TransportRegistrationIntegrationStatusEnum CheckIntegrationStatusEx2016(string registrationName)
		{
			return CheckIntegrationStatusEx2013(registrationName);
		}

		private TransportRegistrationIntegrationStatusEnum CheckIntegrationStatusEx2019(string registrationName)
		{
			return CheckIntegrationStatusEx2016(registrationName);
		}
		#endregion
		#region CreatePowerShell

		/// <summary>
		/// Uses the 2007 admin snap-in and writes any creation error into _exception through the
		/// out argument.
		/// </summary>
		private bool CreatePowerShellEx2007(out Exchange2007.Runspace2007Wrapper runspace, out Exchange2010.PSSnapInInfoWrapper snapIn)
		{
			_exception = null;
			return CreatePowerShellEx2007("Microsoft.Exchange.Management.PowerShell.Admin", out runspace, out snapIn, out _exception);
		}

		/// <summary>
		/// Builds a runspace configuration, loads the named snap-in into it, then creates and opens
		/// the runspace. Failures are caught, wrapped and returned through the out parameter
		/// instead of being thrown.
		/// </summary>
		private static bool CreatePowerShellEx2007(string snapInClassName, out Exchange2007.Runspace2007Wrapper runspace, out Exchange2010.PSSnapInInfoWrapper snapIn, out Exception exception)
		{
			bool returnValue = true;
			exception = null;
			runspace = null;
			snapIn = null;

			Exchange2007.RunspaceConfigurationWrapper runspaceConfig = null;
			try
			{
				runspaceConfig = Exchange2007.RunspaceConfigurationWrapper.Create();
				Exception psSnapInException;
				// AddPSSnapIn reports problems through its out parameter instead of throwing, so
				// the error is rethrown here to reach the cleanup in the catch.
				snapIn = new Exchange2010.PSSnapInInfoWrapper(runspaceConfig.AddPSSnapIn(snapInClassName, out psSnapInException));
				if (psSnapInException != null)
				{
					throw psSnapInException;
				}

				runspace = Exchange2007.RunspaceFactory2007Wrapper.CreateRunspace(runspaceConfig);
				runspace.Open();
			}
			catch (Exception ex)
			{
				// On failure, disposes whatever was created so the caller receives nulls and does
				// not need to clean up.
				returnValue = false;
				exception = new TransportRegistrationException("CreatePowerShellEx2007", ex);
				if (snapIn != null)
				{
					snapIn.Dispose();
					snapIn = null;
				}
				if (runspace != null)
				{
					runspace.Dispose();
					runspace = null;
				}
			}

			return returnValue;
		}

		/// <summary>
		/// Retries loading the E2010 snap-in with 5-second pauses, restarting WinRM once after the
		/// second failed attempt. It returns true on the first success.
		/// </summary>
		private bool CreatePowerShellEx2010(out Exchange2007.Runspace2007Wrapper runspace, out Exchange2010.PSSnapInInfoWrapper snapIn)
		{
			int createPowershellRetries = 3;
			do
			{
				_exception = null;
				if (CreatePowerShellEx2007("Microsoft.Exchange.Management.PowerShell.E2010", out runspace, out snapIn, out _exception))
				{
					return true;
				}

				// Restart failures are ignored so the remaining attempts still run.
				if (--createPowershellRetries != 0)
				{
					if (createPowershellRetries == 1)
					{
						try { ServiceHelper.RestartService("WinRM"); }
						catch (Exception) { }
						
					}
					Thread.Sleep(5000);
				}
			}
			while (createPowershellRetries != -1);
			runspace = null;
			return false;
		}

		/// <summary>
		/// Opens a remote runspace against _powerShellUri with the stored credentials, trying each
		/// mechanism in PowerShellAuthenticationMechanismTypes order. It returns true on the first
		/// connection that opens.
		/// </summary>
		private bool CreatePowerShellEx2010(out Exchange2010.Runspace2010Wrapper runspace, out Exchange2010.PowerShellWrapper powershell)
		{
			_exception = null;
			runspace = null;
			powershell = null;	

			// Without credentials no connection is attempted, and the error is left in _exception.
			if (_powerShellUri == null || _username == null || _password == null)
			{
				_exception = new Exception("PowerShell credentials missing");
				return false;
			}

			foreach (int authType in PowerShellAuthenticationMechanismTypes)
			{
				// Each mechanism gets 10 attempts. WinRM is restarted once after the fifth
				// failure, and each failure except the tenth waits 5 seconds. With all four
				// mechanisms failing, that comes to 40 attempts.
				int createPowershellRetries = 10;
				do
				{
					try
					{
						Exchange2010.WSManConnectionInfoWrapper connectionInfo = new Exchange2010.WSManConnectionInfoWrapper(_powerShellUri, "http://schemas.microsoft.com/powershell/Microsoft.Exchange", new Exchange2010.PSCredentialsWrapper(_username, _password));
						connectionInfo.AuthenticationMechanism = authType;

						runspace = Exchange2010.RunspaceFactory2010Wrapper.CreateRunspace(connectionInfo);
						runspace.Open();

						powershell = Exchange2010.PowerShellWrapper.Create();
						powershell.Runspace = runspace;
						// Remembers the working mechanism so later connections try it first.
						_powerShellAuthenticationType = authType;
						_exception = null;
						return true;
					}
					catch (Exception ex)
					{
						// Each failure replaces the previous one, so after all attempts fail,
						// _exception holds only the last error.
						_exception = new TransportRegistrationException("CreatePowerShellEx2010 failed with \"" + _username + "\"", ex);
						if (powershell != null)
						{
							powershell.Dispose();
							powershell = null;
						}
						if (runspace != null)
						{
							runspace.Dispose();
							runspace = null;
						}
						if (--createPowershellRetries != 0)
						{
							if (createPowershellRetries == 5)
							{
								try { ServiceHelper.RestartService("WinRM"); }
								catch (Exception) { }
							}
							Thread.Sleep(5000);
						}
					}
				}
				while (createPowershellRetries != 0);
			}
			return false;
		}

		private bool CreatePowerShellEx2013(out Exchange2007.Runspace2007Wrapper runspace, out Exchange2010.PSSnapInInfoWrapper snapIn)
		{
			// The 2013, 2016 and 2019 creation methods chain down to the 2010 legacy and remote
			// creation methods.
			return CreatePowerShellEx2010(out runspace, out snapIn);
		}

		private bool CreatePowerShellEx2013(out Exchange2010.Runspace2010Wrapper runspace, out Exchange2010.PowerShellWrapper powershell)
		{
			return CreatePowerShellEx2010(out runspace, out powershell);
		}

		private bool CreatePowerShellEx2016(out Exchange2007.Runspace2007Wrapper runspace, out Exchange2010.PSSnapInInfoWrapper snapIn)
		{
			return CreatePowerShellEx2013(out runspace, out snapIn);
		}

		private bool CreatePowerShellEx2016(out Exchange2010.Runspace2010Wrapper runspace, out Exchange2010.PowerShellWrapper powershell)
		{
			return CreatePowerShellEx2013(out runspace, out powershell);
		}

		private bool CreatePowerShellEx2019(out Exchange2007.Runspace2007Wrapper runspace, out Exchange2010.PSSnapInInfoWrapper snapIn)
		{
			return CreatePowerShellEx2016(out runspace, out snapIn);
		}

		private bool CreatePowerShellEx2019(out Exchange2010.Runspace2010Wrapper runspace, out Exchange2010.PowerShellWrapper powershell)
		{
			return CreatePowerShellEx2016(out runspace, out powershell);
		}

		#endregion
		#region TransportRegistrationException
		/// <summary>
		/// Private to this class, so callers see it only as an Exception whose message carries the
		/// step or context text.
		/// </summary>
		private sealed class TransportRegistrationException : Exception
		{
			/// <summary>
			/// Private, so every instance must be created with a message.
			/// </summary>
			private TransportRegistrationException() {}
			public TransportRegistrationException(string message) : base(message) {}
			public TransportRegistrationException(string message, Exception innerException) : base(message, innerException) {}
		}
		#endregion
	}
}
