// vi:ts=2:sw=2:expandtab:tw=72


namespace PellaLor.SMTP.Hosted
{
	using System;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Text;

	using PellaLor.Common;
	using PellaLor.Common.Datatypes;
	using PellaLor.Common.Net;
	using PellaLor.Common.Net.Mail;
	using PellaLor.Common.Policy;
	using PellaLor.Common.Security;
	using PellaLor.Common.UserDirectory;
	using PellaLor.Common.Plugin.v1.UserDirectory;
	using PellaLor.SMTP.Administration;
	using PellaLor.SMTP.Data.Schemas;
	using PellaLor.SMTP.Net;
	using PellaLor.SMTP.UserDirectory;
	/// <summary>
	/// Handles two web requests for a hosted trial: a validation pass that checks a posted contact
	/// email, name and free-text domain list and replies with the domains whose MX host resolves to
	/// an IP, and a creation pass that takes domain/ip pairs and builds a usergroup, mailbox, trial
	/// domains and a notification entry. Each pass parses the raw query string into a
	/// NameValueCollection, reads typed values from it, and writes every outcome to a
	/// HostedTrialSolutionXmlResponse whose XML is returned through the out parameter. Directory
	/// checks run under the user, usergroup or domain directory's reader or writer lock. Each lock
	/// is released as soon as its work is done and its variable set to null, so the finally blocks
	/// release only locks still held. The creation pass re-checks every posted pair against live MX
	/// lookups before creating anything.
	/// </summary>
	internal class HostedTrialSolutionManager
	{
		/// <summary>
		/// Severity passed to LogMessage; each non-zero value occupies its own bit, and PostedData
		/// marks lines that echo parsed request fields.
		/// </summary>
		internal enum LogLevelEnum : byte
		{
			Nothing = 0,
			Info = 1,
			Warning = 2,
			Error = 4,
			CriticalError = 8,
			Requests = 16,
			PostedData = 32,
		}

		/// <summary>
		/// Error codes go out through WriteErrorMsg and info codes through WriteInfoMsg; the two
		/// sets reuse the numbers 1 to 3, so a code is only meaningful together with the kind of
		/// message it was written as.
		/// </summary>
		private const int ERROR_CODE_DEFAULT = 0;
		private const int ERROR_CODE_QUERY_STRING_PARSING = 1;
		private const int ERROR_CODE_USERGROUP_NAME_EXISTS = 2;
		private const int ERROR_CODE_EMAIL_EXISTS = 3;
		private const int ERROR_CODE_ALL_DOMAINS_WRONG = 4;
		private const int ERROR_CODE_NO_MXRECORDS_FOUND = 5;
		private const int ERROR_CODE_NO_VALID_DOMAIN_FROM_EMAIL = 6;
		private const int ERROR_CODE_CONTACT_EMAIL_DOMAIN_EXIST = 7;

		private const int INFO_CODE_SOME_DOMAINS_WRONG = 1;
		private const int INFO_CODE_NO_MXRECORDS_FOR_SOME_DOMAINS = 2;
		private const int INFO_CODE_MXRECORD_DISCOVERED_FROM_EMAILS_DOMAIN = 3;

		private const int ERROR_CODE_INVALID_DOMAIN = 100;
		/// <summary>
		/// Sent by CreateHostedTrialSolution for any exception, with the exception message as the
		/// text.
		/// </summary>
		private const int DEBUG_ERROR_CODE_EXCEPTION_THROWN = 5000;


		private const string CLASS_NAME = "HostedTrialSolutionManager";

		private static readonly char[] InputDomainDelimiters = new char[]
		{
			'"', '+', '‘', '’', '£', '#', '%', '¤', ':', '?', ';', '@',
			'=', '&', '!', '{', '}', '\\', '|', '/', '~', '^', '[', ']',
			'`', ' ', ',', '\u0007', '\n', '\r'
		};

		internal HostedTrialSolutionManager()
		{
		}

		/// <summary>
		/// Reads Domains, Name and Email from the request. It refuses an email already used as a
		/// username or stored email, and a name already used for a usergroup. It then offers either
		/// the typed domains or the contact email's own domain, keeping only domains not taken by a
		/// usergroup and whose MX host resolves. It returns xmlResponse.ContainsErrors, so true
		/// means the reply carries at least one error. response is always set because the finally
		/// block builds it, also after an exception.
		/// </summary>
		internal bool ValidateTrialSolutionDataForCreation(string querystring,
			SMTPServerAdministrationInterface administrationInterface,
			out string response)
		{
			HostedTrialSolutionXmlResponse xmlResponse = new
				HostedTrialSolutionXmlResponse();
			string[] receivedDomains;
			string email = string.Empty;
			string companyName = string.Empty;
			bool somethingInDomainsToProtectField = false;

			PellaLor.SMTP.UserDirectory.UserDirectory userDirectory = null;
			UsergroupDirectory usergroupDirectory = null;

			try
			{
				// step 1.
				if (ParseQueryString(querystring,
					out receivedDomains,
					out email,
					out companyName,
					out somethingInDomainsToProtectField))
				{
					// The email is checked both as a username and as a stored email, with
					// Guid.Empty as the id argument, while the user directory reader lock is held.
					userDirectory = (PellaLor.SMTP.UserDirectory.UserDirectory)
						ObjectContainer.ResolveSingleton
						<PellaLor.SMTP.UserDirectory.UserDirectoryProvider>().Current;
					userDirectory.SyncObject.AcquireReaderLock();
					if (userDirectory.ValidateUsername(
						email, Guid.Empty))
					{
						LogMessage(LogLevelEnum.Error,
							CLASS_NAME, "Email already used as username :: "
							+ email);
						xmlResponse.WriteErrorMsg(ERROR_CODE_EMAIL_EXISTS,
							email);
					}
					else if (userDirectory.CheckEmailExist(email,
						Guid.Empty))
					{
						LogMessage(LogLevelEnum.Error,
							CLASS_NAME, "Email already used :: "
							+ email);
						xmlResponse.WriteErrorMsg(ERROR_CODE_EMAIL_EXISTS,
							email);
					}
					else
					{
						// Releasing and nulling here, before the usergroup lock is taken, keeps
						// the two reader locks from being held together and stops the finally
						// block from releasing the user lock a second time.
						userDirectory.SyncObject.ReleaseReaderLock();
						userDirectory = null;
						usergroupDirectory = (UsergroupDirectory)
							(ObjectContainer.ResolveSingleton
							<IUsergroupDirectoryProvider>().Current);
						usergroupDirectory.SyncObject.AcquireReaderLock();
						if (usergroupDirectory.ValidateUsergroupName(
							companyName))
						{
							LogMessage(LogLevelEnum.Error, CLASS_NAME,
								"Company name already used :: " + companyName);
							xmlResponse.WriteErrorMsg(ERROR_CODE_USERGROUP_NAME_EXISTS, companyName);
						}
						else
						{
							// The list reference is kept after the lock is released;
							// CheckOutDomains and TryToDiscoverMXRecordsFromEmail read it later.
							IUsergroupList usergroupList =
								usergroupDirectory.Usergroups;
							usergroupDirectory.SyncObject.ReleaseReaderLock();
							usergroupDirectory = null;

							// A non-empty Domains field whose tokens all fail validation gives an
							// empty array, so that case and a missing field both fall back to the
							// contact email's domain.
							if (somethingInDomainsToProtectField)
							{
								if (receivedDomains != null &&
									receivedDomains.Length != 0)
								{
									// we received one or more domains
									string[] usedDomains;
									string[] unusedDomains;
									// Every received domain lands in exactly one of the two
									// outputs, both lowercased and in reverse input order, so used
									// plus unused lengths always equal the received length.
									CheckOutDomains(receivedDomains,
										out usedDomains,
										out unusedDomains,
										usergroupList);

									// Example: received a.com and b.com, both already in some
									// usergroup's TopDomains, gives used length 2 equal to
									// received length 2, so the reply is one
									// ERROR_CODE_ALL_DOMAINS_WRONG listing "b.com, a.com".
									if (receivedDomains.Length ==
										usedDomains.Length)
									{
										// protected domains already used
										string domainsAlreadyUsed =
											BuildResponseString(usedDomains);
										LogMessage(LogLevelEnum.Error,
											CLASS_NAME,
											"All domains used :: " +
											domainsAlreadyUsed);
										xmlResponse.WriteErrorMsg(
											ERROR_CODE_ALL_DOMAINS_WRONG,
											domainsAlreadyUsed);
									}
									else
									{
										string[] undiscoveredDomains = null;
										// Only unused domains are looked up; each resolved one
										// becomes a valid entry with its IP and the rest go to
										// undiscoveredDomains, so the two results together cover
										// every unused domain.
										List<HostedTrialSolutionDomainData> validDomains =
											FindMXRecordsForDomains(
											unusedDomains,
											out undiscoveredDomains);

										// Equal lengths mean no unused domain resolved, so nothing
										// can be offered; when some domains were also already
										// used, both lists are written so each refused domain is
										// reported with its reason.
										if (undiscoveredDomains.Length ==
											unusedDomains.Length)
										{
											// found no valid domain records
											if (usedDomains.Length == 0)
											{
												string domainsWithNoMXRecords =
													BuildResponseString(
													undiscoveredDomains);
												LogMessage(LogLevelEnum.Error,
													CLASS_NAME,
													"No MX records found");
												xmlResponse.WriteErrorMsg(
													ERROR_CODE_NO_MXRECORDS_FOUND,
													domainsWithNoMXRecords);
											}
											else
											{
												string domainsAlreadyUsed =
													BuildResponseString(
													usedDomains);
												LogMessage(LogLevelEnum.Error,
													CLASS_NAME,
													"Already used domains :: " +
													domainsAlreadyUsed);
												xmlResponse.WriteErrorMsg(
													ERROR_CODE_ALL_DOMAINS_WRONG,
													domainsAlreadyUsed);

												string domainsWithNoMXRecords =
													BuildResponseString(
													undiscoveredDomains);
												LogMessage(LogLevelEnum.Error,
													CLASS_NAME,
													"No MX records found for these domains :: " +
													domainsWithNoMXRecords);
												xmlResponse.WriteErrorMsg(
													INFO_CODE_SOME_DOMAINS_WRONG,
													domainsWithNoMXRecords);
											}
										}
										else
										{
											// we have some undiscovered
											// records but we can continue
											// with the discovered ones
											if (undiscoveredDomains.Length !=
												0)
											{
												// Example: unused a.com resolves and c.com does not,
												// so an info message names c.com and the domain list
												// below holds only a.com with its IP.
												string domainsWithNoMXRecords =
													BuildResponseString(
													undiscoveredDomains);
												LogMessage(LogLevelEnum.Warning,
													CLASS_NAME,
													"No MX records fournd for these domains :: " +
													domainsWithNoMXRecords);
												xmlResponse.WriteInfoMsg(
													INFO_CODE_NO_MXRECORDS_FOR_SOME_DOMAINS,
													domainsWithNoMXRecords);
											}

											xmlResponse.WriteDomains(validDomains);
										}
									}
								}
								else
								{
									TryToDiscoverMXRecordsFromEmail(
										email, usergroupList, xmlResponse);
								}
							}
							else
							{
								TryToDiscoverMXRecordsFromEmail(
									email, usergroupList,
									xmlResponse);
							}
						}
					}
				}
				else
				{
					// parsing falied
					LogMessage(LogLevelEnum.Error,
						CLASS_NAME,
						"Parsing input data failed");
					xmlResponse.WriteErrorMsg(
						ERROR_CODE_QUERY_STRING_PARSING,
						string.Empty);
				}
			}
			catch (Exception e)
			{
				// The caller only sees ERROR_CODE_DEFAULT with empty text; the exception message
				// goes to the log alone.
				LogMessage(LogLevelEnum.CriticalError,
					CLASS_NAME, "SO FATAL ERROR THAT I HOPE I'LL NEVER GET ONE :: "
					+ e.Message);
				xmlResponse.WriteErrorMsg(ERROR_CODE_DEFAULT, string.Empty);
			}
			finally
			{
				// Only locks still held reach this point, because every normal release above also
				// sets its variable to null.
				if (userDirectory != null)
				{
					userDirectory.SyncObject.ReleaseReaderLock();
					userDirectory = null;
				}
				if (usergroupDirectory != null)
				{
					usergroupDirectory.SyncObject.ReleaseReaderLock();
					usergroupDirectory = null;
				}

				// Building the XML in finally gives the out parameter a value on every path,
				// including after an exception.
				response = xmlResponse.GenerateOutputXml();
			}

			return xmlResponse.ContainsErrors;
		}

		/// <summary>
		/// Checks only the contact email's own domain. It writes either one valid domain entry or
		/// one error, also when an exception is thrown.
		/// </summary>
		private static void TryToDiscoverMXRecordsFromEmail(string email,
			IUsergroupList usergroupList, HostedTrialSolutionXmlResponse xmlResponse)
		{
			try
			{
				LogMessage(LogLevelEnum.Info, CLASS_NAME,
					"Discovering mx records from email's domain :: " + email);
				// An address that cannot be split yields EmailAddressData.Empty and is reported
				// under ERROR_CODE_CONTACT_EMAIL_DOMAIN_EXIST with the whole email.
				MailStrategy.EmailAddressData emailAddressData = MailStrategy.SplitEmailAddress(email);
				if (emailAddressData != MailStrategy.EmailAddressData.Empty)
				{
					string domain = emailAddressData.Domain;
					string[] domains = { domain };
					string[] usedDomains;
					string[] unusedDomains;
					// The same used/unused check as for the Domains field, run on a one-element
					// array, so the domain is refused when any usergroup's TopDomains already
					// holds it.
					CheckOutDomains(domains,
						out usedDomains,
						out unusedDomains,
						usergroupList);

					if (usedDomains.Length != domains.Length)
					{
						// domain not used, let's search mx records
						string ip = TryToFindMXRecordForDomain(domain);
						if (!string.IsNullOrEmpty(ip))
						{
							// found correct mx record from domain of e-mail
							LogMessage(LogLevelEnum.Info,
								CLASS_NAME, string.Format(
								"IP Address: {0} discovered for domain: {1}", ip, domain));
							// Success writes an info message naming the domain, then a one-entry
							// domain list carrying the resolved IP.
							xmlResponse.WriteInfoMsg(
								INFO_CODE_MXRECORD_DISCOVERED_FROM_EMAILS_DOMAIN, domain);
							// fill list of domains just for consistency with the other type of usage of this method
							List<HostedTrialSolutionDomainData> domainList =
								new List<HostedTrialSolutionDomainData>(1);
							HostedTrialSolutionDomainData domainData =
								new HostedTrialSolutionDomainData();
							domainData.DomainName = domain;
							domainData.IP = ip;
							domainData.Valid = true;
							domainList.Add(domainData);
							xmlResponse.WriteDomains(domainList);
						}
						else
						{
							LogMessage(LogLevelEnum.Error,
								CLASS_NAME, "No domain from email: " + email);
							xmlResponse.WriteErrorMsg(
								ERROR_CODE_NO_VALID_DOMAIN_FROM_EMAIL, email);
						}
					}
					else
					{
						LogMessage(LogLevelEnum.Error,
							CLASS_NAME, string.Format(
							"Domain: {1} from email: {0} already used", email, domain));
						xmlResponse.WriteErrorMsg(
							ERROR_CODE_CONTACT_EMAIL_DOMAIN_EXIST, domain);
					}
				}
				else
				{
					LogMessage(LogLevelEnum.Error,
						CLASS_NAME, "No domain from email: " + email);
					xmlResponse.WriteErrorMsg(ERROR_CODE_CONTACT_EMAIL_DOMAIN_EXIST, email);
				}
			}
			catch (Exception e)
			{
				LogMessage(LogLevelEnum.CriticalError,
					CLASS_NAME, "FATAL ERROR " + e.Message);
				xmlResponse.WriteErrorMsg(ERROR_CODE_NO_VALID_DOMAIN_FROM_EMAIL, email);
			}
		}

		/// <summary>
		/// Walks the input from last to first and lowercases each domain before matching. A domain
		/// counts as used when any usergroup's TopDomains contains it; the search stops at the
		/// first such usergroup. Example: ["Shop.com", "x.org"] with x.org taken gives used
		/// ["x.org"] and unused ["shop.com"]. An empty input gives two empty arrays.
		/// </summary>
		private static void CheckOutDomains(string[] domains,
			out string[] usedDomains,
			out string[] unusedDomains,
			IUsergroupList list)
		{
			List<string> domainsUsedList = new List<string>(domains.Length);
			List<string> domainsUnusedList = new List<string>(domains.Length);

			int i = domains.Length;
			while (i-- != 0)
			{
				string domain = domains[i].ToLowerInvariant();
				bool domainUsed = false;
				foreach (IUsergroup usergroup in list)
				{
					if (usergroup.TopDomains.Contains(domain, false))
					{
						domainsUsedList.Add(domain);
						domainUsed = true;
						break;
					}
				}

				if (!domainUsed)
				{
					domainsUnusedList.Add(domain);
				}
			}

			usedDomains = domainsUsedList.ToArray();
			unusedDomains = domainsUnusedList.ToArray();
		}

		/// <summary>
		/// Keeps input order. Every domain ends up either in the returned list, marked Valid with
		/// its IP, or in undiscoveredDomains, so the two counts always add up to domains.Length.
		/// </summary>
		private static List<HostedTrialSolutionDomainData> FindMXRecordsForDomains(string[] domains,
			out string[] undiscoveredDomains)
		{
			List<HostedTrialSolutionDomainData> validDomains =
				new List<HostedTrialSolutionDomainData>(domains.Length);
			List<string> undiscoveredDomainList = new List<string>(domains.Length);
			undiscoveredDomains = null;
			foreach (string domain in domains)
			{
				string ip = TryToFindMXRecordForDomain(domain);
				if (string.IsNullOrEmpty(ip))
				{
					undiscoveredDomainList.Add(domain);
					continue;
				}
				HostedTrialSolutionDomainData domainData =
					new HostedTrialSolutionDomainData();
				domainData.DomainName = domain;
				domainData.IP = ip;
				domainData.Valid = true;
				validDomains.Add(domainData);
			}

			undiscoveredDomains = undiscoveredDomainList.ToArray();

			return validDomains;
		}

		/// <summary>
		/// Looks only at the first record MXLookup returns and resolves its exchange host to one
		/// address string. No records, a failed resolution or an exception all give string.Empty,
		/// which callers test with IsNullOrEmpty.
		/// </summary>
		private static string TryToFindMXRecordForDomain(string domain)
		{
			string ip = string.Empty;

			LogMessage(LogLevelEnum.Info, CLASS_NAME,
				"Discovering MX records for domain :: " + domain);
			List<MXRecord> mxRecords = MXLookup.GetMXRecords(domain);
			if (mxRecords == null || mxRecords.Count == 0)
			{
				LogMessage(LogLevelEnum.Error, CLASS_NAME,
					"No MX records found for domain :: " + domain);
				return string.Empty;
			}

			try
			{
				ip = IPConfig.GetIPFromDomainNameAsString(mxRecords[0].Exchange);
			}
			catch (Exception e)
			{
				LogMessage(LogLevelEnum.CriticalError,
					CLASS_NAME,
					"Getting IP address from mxRecords failed :: " + e.Message);
			}

			if (string.IsNullOrEmpty(ip))
			{
				return string.Empty;
			}

			LogMessage(LogLevelEnum.Info, CLASS_NAME, string.Format(
				"MX record {0} found for domain: {1}",
				ip, domain));

			return ip;
		}

		/// <summary>
		/// Returns true only after the usergroup, mailbox, domains, notification and login all
		/// succeed. A failed parse or an empty usergroup id writes ERROR_CODE_DEFAULT and returns
		/// false directly. A name or email conflict, and any other failure, throws into the catch
		/// block, which undoes what was created and writes DEBUG_ERROR_CODE_EXCEPTION_THROWN with
		/// the message.
		/// </summary>
		internal bool CreateHostedTrialSolution(string querystring,
			SMTPServerAdministrationInterface administrationInterface,
			out string response)
		{
			HostedTrialSolutionReceivedData data = null;
			Guid createdUsergroupGuid = Guid.Empty;
			Guid createdUserGuid = Guid.Empty;
			HostedTrialSolutionXmlResponse xmlResponse = new HostedTrialSolutionXmlResponse();

			ISMTPUser newUser = null;
			PellaLor.SMTP.UserDirectory.UserDirectory userDirectory = null;
			UsergroupDirectory usergroupDirectory = null;
			DomainDirectoryProvider.DomainDirectory domainDirectory = null;
			PluginUserList userList = null;

			try
			{
				if (ParseQueryString(querystring, out data))
				{	// querystring har parsed to data successfully
					userDirectory = (PellaLor.SMTP.UserDirectory.UserDirectory)
						ObjectContainer.ResolveSingleton<PellaLor.SMTP.UserDirectory.UserDirectoryProvider>().Current;
					// This writer lock stays held until the mailbox is stored, spanning usergroup
					// creation as well; the usergroup writer lock is taken while it is held.
					userDirectory.SyncObject.AcquireWriterLock();

					// The company name is checked against existing usernames here, not usergroup
					// names; a hit, like a used contact email, throws so the catch block reports
					// it.
					if (userDirectory.ValidateUsername(data.CompanyName, Guid.Empty))
					{
						LogMessage(LogLevelEnum.Error,
							CLASS_NAME, string.Format("Usergroup name already used: {0}",
							data.CompanyName));
						throw new Exception(string.Format("Usergroup name already used: {0}",
							data.CompanyName));
					}

					if (userDirectory.CheckEmailExist(data.ContactEmail, Guid.Empty))
					{
						LogMessage(LogLevelEnum.Error,
							CLASS_NAME, string.Format("Email already used: {0}", data.ContactEmail));
						throw new Exception(string.Format("Email already used: {0}", data.ContactEmail));
					}

					usergroupDirectory = (UsergroupDirectory)
						ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current;
					usergroupDirectory.SyncObject.AcquireWriterLock();

					// SetUsergroupParameters reads the global usergroup from usergroupDirectory,
					// so it must run while the usergroup writer lock is held.
					Usergroup newUsergroup = SetUsergroupParameters(data, usergroupDirectory);
					RoutingEntryData routingEntryData = FillRoutingEntryData(data.DomainIPList);
					
					LogMessage(LogLevelEnum.Info,
						CLASS_NAME, string.Format("Creating usergroup: {0}", data.CompanyName));
					// The id is stored before any later step can throw, so the catch block knows
					// to delete the usergroup; Guid.Empty is treated as failure below.
					createdUsergroupGuid = administrationInterface.CreateUsergroup(
						newUsergroup, routingEntryData);
					usergroupDirectory.SyncObject.ReleaseWriterLock();
					usergroupDirectory = null;

					if (createdUsergroupGuid != Guid.Empty)
					{
						// create mailbox
						userList = userDirectory.GetUserList();
						newUser = SetUserValues(data, newUsergroup);
						if (newUser != null)
						{
							// Captured now because LoginUsergroup needs the mailbox id at the end.
							createdUserGuid = newUser.UniqueID;
							userList.Add(newUser);
							userDirectory.SetUserList(userList);
							userDirectory.SyncObject.ReleaseWriterLock();
							userDirectory = null;

							domainDirectory = (DomainDirectoryProvider.DomainDirectory)
								ObjectContainer.ResolveSingleton<DomainDirectoryProvider>().Current;
							domainDirectory.SyncObject.AcquireWriterLock();

							foreach (HostedTrialSolutionDomainData domainData in data.DomainIPList)
							{
								// Each posted domain becomes a TrialSolution domain tied to the
								// new usergroup and expiring 21 days after today; the domain
								// directory writer lock is held around these AddDomain calls.
								Domain domain = new Domain(Guid.NewGuid(),
									domainData.DomainName, DomainTypeEnum.TrialSolution,
									Guid.Empty, DateTime.Today.AddDays(21), createdUsergroupGuid);
								administrationInterface.AddDomain(domain);
							}

							domainDirectory.SyncObject.ReleaseWriterLock();
							domainDirectory = null;

							NotificationListEx notificationList =
								administrationInterface.GetNotificationList();
							// Registers the contact email for ImportantInformation notifications
							// of the new usergroup by editing the whole notification list and
							// writing it back.
							notificationList.Notification.AddNotificationRow(Guid.NewGuid(),
								data.ContactEmail, (ushort)
								PellaLor.SMTP.Data.NotificationTypeEnum.ImportantInformation,
								createdUsergroupGuid);
							administrationInterface.SetNotificationList(notificationList);

							administrationInterface.LoginUsergroup(createdUsergroupGuid,
								createdUserGuid);

							xmlResponse.WriteSuccess();

							// Returning from inside try still runs the finally block, which builds
							// response before the caller sees it.
							return true;
						}
						else
						{
							xmlResponse.WriteErrorMsg(
								ERROR_CODE_DEFAULT, string.Format(
								"Failed to create mailbox {0} in usergroup {1}",
								data.ContactEmail, data.CompanyName));
							return false;
						}
					}
					else
					{
						xmlResponse.WriteErrorMsg(
							ERROR_CODE_DEFAULT, string.Format(
							"Failed to create usergroup {0}",
							data.CompanyName));
						return false;
					}
				}
				else
				{
					xmlResponse.WriteErrorMsg(
						ERROR_CODE_DEFAULT, "Failed to parse querystring");
					return false;
				}
			}
			catch (Exception ex)
			{
				// Undo runs in reverse step order. If the mailbox object exists, the user writer
				// lock is taken again when it was already released. A one-user list holding that
				// user with UserType VarCharge is then passed to SetUserList. Finally the
				// usergroup is deleted if one was created.
				if (newUser != null)
				{
					if (userDirectory == null)
					{
						userDirectory = (PellaLor.SMTP.UserDirectory.UserDirectory)
							ObjectContainer.ResolveSingleton<PellaLor.SMTP.UserDirectory.UserDirectoryProvider>().Current;
						userDirectory.SyncObject.AcquireWriterLock();
					}
					PluginUserList newUserList = new PluginUserList(1);
					newUser.UserType = UserTypeEnum.VarCharge;
					newUserList.Add(newUser);
					userDirectory.SetUserList(newUserList);
				}

				if (createdUsergroupGuid != Guid.Empty)
				{
					// something went wrong, delete usergroup
					administrationInterface.DeleteUsergroup(createdUsergroupGuid);
				}

				xmlResponse.WriteErrorMsg(
					DEBUG_ERROR_CODE_EXCEPTION_THROWN, ex.Message);

				return false;
			}
			finally
			{
				// Releases only locks still held, so each lock is released once whether the method
				// succeeded, failed early or went through the catch block.
				if (domainDirectory != null)
				{
					domainDirectory.SyncObject.ReleaseWriterLock();
					domainDirectory = null;
				}

				if (usergroupDirectory != null)
				{
					usergroupDirectory.SyncObject.ReleaseWriterLock();
					usergroupDirectory = null;
				}

				if (userDirectory != null)
				{
					userDirectory.SyncObject.ReleaseWriterLock();
					userDirectory = null;
				}

				response = xmlResponse.GenerateOutputXml();
			}
		}

		/// <summary>
		/// Splits on '&amp;', dropping empty pieces, and keeps a piece only if splitting it on '='
		/// gives exactly two parts, so "a=b=c" and "flag" are skipped. The value is trimmed before
		/// URL decoding. Add keeps repeated keys, so GetValues returns all of them while the
		/// indexer returns them comma-joined.
		/// </summary>
		private static NameValueCollection ParseQueryString(string querystring)
		{
			NameValueCollection result = new NameValueCollection();
			string[] pairs = querystring.Substring(
				0).Split(new char[]{'&'}, StringSplitOptions.RemoveEmptyEntries);

			string[] parts;
			foreach (string pair in pairs)
			{
				parts = pair.Split('=');
				if (parts.Length == 2)
				{
					result.Add(Functions.UrlDecode(parts[0]),
						Functions.UrlDecode(parts[1].Trim()));
				}
			}

			return result;
		}

		/// <summary>
		/// Validation-pass overload: builds the collection, then reads Domains, Name and Email from
		/// it.
		/// </summary>
		private static bool ParseQueryString(string querystring,
			out string[] receivedDomains,
			out string email,
			out string name,
			out bool somethingInDomainsToProtectField)
		{
			return ParseQueryString(
				ParseQueryString(querystring),
				out receivedDomains,
				out email,
				out name,
				out somethingInDomainsToProtectField);
		}

		private static bool ParseQueryString(NameValueCollection collection,
			out string[] domains,
			out string email,
			out string name,
			out bool somethingInDomainsToProtectField)
		{
			domains = null;
			email = null;
			name = null;
			somethingInDomainsToProtectField = false;

			List<string> domainList = new List<string>(15);
			// The flag records that the field had any text, separately from whether any token
			// survived, and the caller uses both.
			string field = collection["Domains"];
			if (!string.IsNullOrEmpty(field))
			{
				somethingInDomainsToProtectField = true;
				string[] domainsStr =
					field.Split(InputDomainDelimiters, StringSplitOptions.RemoveEmptyEntries);
				if (domainsStr.Length != 0)
				{
					LogMessage(LogLevelEnum.PostedData, CLASS_NAME,
						"Parsed domains :: " + BuildResponseString(domainsStr));
				}

				string strippedDomain;
				foreach (string domain in domainsStr)
				{
					if (MailStrategy.ValidateDomain(domain) &&
						!domainList.Contains(domain))
					{
						strippedDomain = domain;
						if (strippedDomain.StartsWith("www.", StringComparison.InvariantCultureIgnoreCase))
						{
							strippedDomain = strippedDomain.Substring(
								"www.".Length);
						}
						domainList.Add(strippedDomain);
					}
				}

				domains = domainList.ToArray();
			}

			field = collection["Name"];
			if (!string.IsNullOrEmpty(field))
			{
				name = field;
				LogMessage(LogLevelEnum.PostedData, CLASS_NAME,
					"Name :: " + name);
			}
			else
			{
				LogMessage(LogLevelEnum.Error, CLASS_NAME,
					"Name empty");
				return false;
			}

			field = collection["Email"];
			if (string.IsNullOrEmpty(field))
			{
				LogMessage(LogLevelEnum.Error, CLASS_NAME,
					"Email empty");
				return false;
			}

			if (!MailStrategy.ValidateEmail(field))
			{
				LogMessage(LogLevelEnum.Error, CLASS_NAME,
					"Email not valid :: " + field);
				return false;
			}

			email = field;
			LogMessage(LogLevelEnum.PostedData, CLASS_NAME,
				"Email :: " + email);

			return true;
		}

		/// <summary>
		/// Creation-pass overload: builds the collection and fills a
		/// HostedTrialSolutionReceivedData from it.
		/// </summary>
		private static bool ParseQueryString(string querystring, out HostedTrialSolutionReceivedData data)
		{
			return ParseQueryString(ParseQueryString(querystring), out data);
		}

		/// <summary>
		/// domain and ip are repeated keys read with GetValues and paired by position. Each pair
		/// needs a domain passing ValidateDomain and an ip that is an address and is one of the
		/// addresses of that domain's MX exchanges; one bad pair fails the whole request. Example:
		/// two domain values and one ip value fail the length check and return false.
		/// </summary>
		private static bool ParseQueryString(NameValueCollection collection,
			out HostedTrialSolutionReceivedData data)
		{
			data = new HostedTrialSolutionReceivedData();
			data.ValidDomainIPList = false;

			string[] domains = collection.GetValues("domain");
			string[] ips = collection.GetValues("ip");
			if (domains != null && domains.Length != 0 &&
				ips != null && domains.Length == ips.Length)
			{
				LogMessage(LogLevelEnum.PostedData, CLASS_NAME,
					"Domains :: " + BuildResponseString(domains));
				LogMessage(LogLevelEnum.PostedData, CLASS_NAME,
					"IP Addresses :: " + BuildResponseString(ips));

				// fill valid domain list
				data.ValidDomainIPList = true;
				List<HostedTrialSolutionDomainData> list =
					new List<HostedTrialSolutionDomainData>(domains.Length);
				// An invalid domain is skipped rather than added, and the Count check below turns
				// that skip into failure; a domain with a bad IP is added with Valid false and
				// fails through the flag.
				for (int i = 0; i != domains.Length; ++i)
				{
					string domain = domains[i];
					string ip = ips[i];
					if (ValidateDomain(domain))
					{
						HostedTrialSolutionDomainData domainData =
							new HostedTrialSolutionDomainData();
						domainData.DomainName = domain;
						domainData.IP = ip;
						if (ValidateIPAddress(ip) && MatchDomainAndIPAddress(domain, ip))
						{
							domainData.Valid = true;
						}

						list.Add(domainData);

						if (data.ValidDomainIPList && !domainData.Valid)
						{
							data.ValidDomainIPList = false;
						}
					}
				}
				data.DomainIPList = list;

				if (data.ValidDomainIPList &&
					data.DomainIPList.Count != domains.Length)
				{
					data.ValidDomainIPList = false;
				}

				if (!data.ValidDomainIPList)
				{
					LogMessage(LogLevelEnum.Error, CLASS_NAME,
						"DomainIPList not valid");
					return false;
				}
			}
			else
			{
				if (domains == null)
				{
					LogMessage(LogLevelEnum.Error, CLASS_NAME,
						"Domains field is null");
				}
				else if (domains.Length == 0)
				{
					LogMessage(LogLevelEnum.Error, CLASS_NAME,
						"Domains field is empty");
				}
				else if (ips == null)
				{
					LogMessage(LogLevelEnum.Error, CLASS_NAME,
						"IPs field is null");
				}
				else if (ips.Length == 0)
				{
					LogMessage(LogLevelEnum.Error, CLASS_NAME,
						"IPs field is empty");
				}
				else if (domains.Length != ips.Length)
				{
					LogMessage(LogLevelEnum.Error, CLASS_NAME,
						"Domains.Length != IPs.Length");
				}

				return false;
			}

			// After the pairs, Email, Lang, CompanyName, Address, City, Country and Contact are
			// required in this order, and Lang must be exactly two characters; the first miss
			// returns false with data only partly filled.
			string result = collection["Email"];
			if (!string.IsNullOrEmpty(result))
			{
				string email = result;
				if (ValidateEmail(email))
				{
					LogMessage(LogLevelEnum.PostedData, CLASS_NAME,
						string.Format("Email: {0}", email));
					data.ContactEmail = email;
				}
				else
				{
					LogMessage(LogLevelEnum.Error, CLASS_NAME,
						string.Format("Invalid email: {0}", email));
					return false;
				}
			}
			else
			{
				LogMessage(LogLevelEnum.Error, CLASS_NAME,
					"Empty email");
				return false;
			}

			result = collection["Lang"];
			if (!string.IsNullOrEmpty(result))
			{
				string language = result;
				if (language.Length == 2)
				{
					LogMessage(LogLevelEnum.PostedData, CLASS_NAME,
						string.Format("Language: {0}", language));
					data.Language = language;
				}
				else
				{
					LogMessage(LogLevelEnum.Error, CLASS_NAME,
						string.Format("Language length not valid: {0}", language));
					return false;
				}
			}
			else
			{
				LogMessage(LogLevelEnum.Error, CLASS_NAME,
					"Empty language");
				return false;
			}

			result = collection["CompanyName"];
			if (!string.IsNullOrEmpty(result))
			{
				data.CompanyName = result;
				LogMessage(LogLevelEnum.PostedData, CLASS_NAME,
					string.Format("Company name: {0}", data.CompanyName));
			}
			else
			{
				LogMessage(LogLevelEnum.Error, CLASS_NAME,
					"Empty company name");
				return false;
			}

			result = collection["Address"];
			if (!string.IsNullOrEmpty(result))
			{
				data.Address = result;
				LogMessage(LogLevelEnum.PostedData, CLASS_NAME,
					string.Format("Address: {0}", data.Address));
			}
			else
			{
				LogMessage(LogLevelEnum.Error, CLASS_NAME,
					"Empty address");
				return false;
			}

			result = collection["City"];
			if (!string.IsNullOrEmpty(result))
			{
				data.City = result;
				LogMessage(LogLevelEnum.PostedData, CLASS_NAME,
					string.Format("City: {0}", data.City));
			}
			else
			{
				LogMessage(LogLevelEnum.Error, CLASS_NAME,
					"Empty city");
				return false;
			}

			result = collection["Country"];
			if (!string.IsNullOrEmpty(result))
			{
				data.Country = result;
				LogMessage(LogLevelEnum.PostedData, CLASS_NAME,
					string.Format("Country: {0}", data.Country));
			}
			else
			{
				LogMessage(LogLevelEnum.Error, CLASS_NAME,
					"Empty country");
				return false;
			}

			result = collection["Contact"];
			if (!string.IsNullOrEmpty(result))
			{
				data.ContactName = result;
				LogMessage(LogLevelEnum.PostedData, CLASS_NAME,
					string.Format("Contact name: {0}", data.ContactName));
			}
			else
			{
				LogMessage(LogLevelEnum.Error, CLASS_NAME,
					"Empty contact name");
				return false;
			}

			// Optional fields: an unparsable Mailboxes value leaves 0, because TryParse sets its
			// out value to zero on failure. An invalid IPAddress is ignored, and ZipCode and State
			// are taken as given.
			result = collection["Mailboxes"];
			if (!string.IsNullOrEmpty(result))
			{
				uint approxCount = 0;
				uint.TryParse(result, out approxCount);
				data.ApproxEmailCount = approxCount;
				LogMessage(LogLevelEnum.PostedData, CLASS_NAME,
					string.Format("Approx email count: {0}", approxCount.ToString()));
			}

			result = collection["IPAddress"];
			if (!string.IsNullOrEmpty(result))
			{
				string ipAddress = result;
				if (ValidateIPAddress(ipAddress))
				{
					data.IPAddress = ipAddress;
					LogMessage(LogLevelEnum.PostedData, CLASS_NAME,
						string.Format("Request IP address: {0}", ipAddress));
				}
			}

			result = collection["ZipCode"];
			if (!string.IsNullOrEmpty(result))
			{
				data.ZipCode = result;
				LogMessage(LogLevelEnum.PostedData, CLASS_NAME,
					string.Format("Zip code: {0}", data.ZipCode));
			}

			result = collection["State"];
			if (!string.IsNullOrEmpty(result))
			{
				data.State = result;
				LogMessage(LogLevelEnum.PostedData, CLASS_NAME,
					string.Format("State: {0}", data.State));
			}

			return true;
		}

		/// <summary>
		/// True when ip equals, ignoring case, any address of any MX exchange of domain, checked in
		/// record order. A null record list gives false. The search ends at the first exchange that
		/// resolves to no address, so exchanges after it are not tried.
		/// </summary>
		private static bool MatchDomainAndIPAddress(string domain, string ip)
		{
			bool found = false;
			List<MXRecord> records = MXLookup.GetMXRecords(domain);
			if (records == null)
			{
				return false;
			}
			ip = ip.ToLower();
			foreach (MXRecord record in records)
			{
				string[] remoteIPs = IPConfig.GetIPsFromDomainNameAsString(record.Exchange);
				if (remoteIPs == null || remoteIPs.Length == 0)
				{
					break;
				};
				foreach (string remoteIP in remoteIPs)
				{
					if (remoteIP.ToLower() == ip)
					{
						found = true;
						break;
					}
				}

				if (found)
				{
					break;
				}
			}

			return found;
		}

		/// <summary>
		/// These wrappers are used by the creation parse; the validation parse calls MailStrategy
		/// directly.
		/// </summary>
		protected static bool ValidateDomain(string domain)
		{
			return MailStrategy.ValidateDomain(domain);
		}

		protected static bool ValidateEmail(string email)
		{
			return MailStrategy.ValidateEmail(email);
		}

		protected static bool ValidateIPAddress(string ipAddress)
		{
			return IPConfig.IsIPAddress(ipAddress);
		}

		/// <summary>
		/// Joins items with ", "; an empty array gives an empty string, and ["b.com", "a.com"]
		/// gives "b.com, a.com".
		/// </summary>
		private static string BuildResponseString(string[] items)
		{
			StringBuilder builder = new StringBuilder(256);
			foreach (string item in items)
			{
				if (builder.Length != 0)
				{
					builder.Append(", ");
				}

				builder.Append(item);
			}

			return builder.ToString();
		}

		private static void LogMessage(LogLevelEnum logLevel, string place,
			string message)
		{
		}

		/// <summary>
		/// Fills an in-memory usergroup from the request, copying admin module address, statistics,
		/// system sender and plugin settings from the global usergroup. TopDomains is cleared and
		/// refilled from DomainIPList; these are the entries CheckOutDomains compares posted
		/// domains against.
		/// </summary>
		private static Usergroup SetUsergroupParameters(HostedTrialSolutionReceivedData data, UsergroupDirectory usergroupDirectory)
		{
			// Based on global usergroup to make sure new values correspond to global usergroup
			IUsergroup global = usergroupDirectory.Usergroups.GetUsergroup(
				PluginUsergroupConstants.GLOBAL_USERGROUPID);

			Usergroup newUsergroup = new Usergroup();	// Create new usergroup based on global usergroup

			// set Usergroup Name
			newUsergroup.Name = data.CompanyName;

			// Admin module parameters
			newUsergroup.AdministrationModuleAddress = global.AdministrationModuleAddress;
			newUsergroup.AdministrationModulePort = global.AdministrationModulePort;

			// Usergroup company information
			newUsergroup.CompanyName = data.CompanyName;
			newUsergroup.CompanyContactEmail = data.ContactEmail;
			newUsergroup.CompanyContactFullName = data.ContactName;

			// Statistics 
			newUsergroup.StatisticalMoneyRatio = global.StatisticalMoneyRatio;
			newUsergroup.StatisticalCurrencySymbol = global.StatisticalCurrencySymbol;

			// System settings
			newUsergroup.SystemFromAddress = global.SystemFromAddress;
			newUsergroup.DefaultLanguageID = GetLCIDCode(data.Language);
			newUsergroup.EnableNewPluginsAutomatically = global.EnableNewPluginsAutomatically;
			newUsergroup.PluginsAllowed = global.PluginsAllowed;

			// Add the new usergroups main domains
			newUsergroup.DefaultUserState = UserStateEnum.TrialSolution;
			newUsergroup.TopDomains.Clear();
			foreach (HostedTrialSolutionDomainData domainData in data.DomainIPList)
			{
				newUsergroup.TopDomains.Add(domainData.DomainName);
			}

			// Initializes the new usergroup's extended properties
			newUsergroup.ExtendedProperties.Address = data.Address;
			newUsergroup.ExtendedProperties.City = data.City;
			newUsergroup.ExtendedProperties.Country = data.Country;
			newUsergroup.ExtendedProperties.State = data.State;
			newUsergroup.ExtendedProperties.ZipCode = data.ZipCode;
			newUsergroup.ExtendedProperties.ApproxEmailCount = data.ApproxEmailCount;

			return newUsergroup;
		}

		/// <summary>
		/// Produces two parallel arrays in list order, so Domains[i] is routed to
		/// SMTPIPAddresses[i].
		/// </summary>
		private static RoutingEntryData FillRoutingEntryData(List<HostedTrialSolutionDomainData> domainMxRecordData)
		{
			RoutingEntryData returnData = new RoutingEntryData();
			List<string> domains = new List<string>(domainMxRecordData.Count);
			List<string> ips = new List<string>(domainMxRecordData.Count);
			foreach (HostedTrialSolutionDomainData data in domainMxRecordData)
			{
				domains.Add(data.DomainName);
				ips.Add(data.IP);
			}
			returnData.Domains = domains.ToArray();
			returnData.SMTPIPAddresses = ips.ToArray();

			return returnData;
		}

		private static ISMTPUser SetUserValues(HostedTrialSolutionReceivedData data,
			Usergroup usergroup)
		{
			//	Mailbox username is based on contact e-mail address if this contact e-mail
			// is among domains entered by user. Otherwise, create a dummy username.
			string username = data.ContactEmail;
			// An email that cannot be split throws; by then the usergroup exists, so
			// CreateHostedTrialSolution's catch block deletes it.
			MailStrategy.EmailAddressData emailAddressData = MailStrategy.SplitEmailAddress(username);
			bool found = false;
			if (emailAddressData == MailStrategy.EmailAddressData.Empty)
			{
				LogMessage(LogLevelEnum.Error, CLASS_NAME,
					"GetDomainFromEmailAddress: null");
				throw new Exception("GetDomainFromEmailAddress: Null");
			}

			string domainName = emailAddressData.Domain;
			// The match uses ==, so it is exact and case-sensitive against the posted domain
			// names.
			for (int i = 0; i != data.DomainIPList.Count; ++i)
			{
				string domain = data.DomainIPList[i].DomainName;
				if (domainName == domain)
				{
					found = true;
					break;
				}
			}

			if (!found)
			{
				username = "sfhosted_admin_" + data.DomainIPList[0].DomainName + "@" + 
					data.DomainIPList[0].DomainName;
			}

			// Only the encrypted form of the generated password is stored on the user; the plain
			// value is not kept or returned.
			string password = SMTPDatabaseUserDirectory.EncryptPassword(Password.GeneratePassword());

			Guid policyGuid = PolicyManager.Current.GetDefaultPolicy(
				usergroup.UsergroupID).PolicyGUID;
			ISMTPUser newUser = new DatabaseDirectoryUser(
				Guid.NewGuid(),
				data.ContactEmail,
				data.ContactName,
				password,
				username,
				new string[] { },
				usergroup.UsergroupID,
				usergroup.DefaultUserState,
				UserTypeEnum.Normal,
				policyGuid,
				Guid.Empty,
				usergroup.DefaultLanguageID,
				SecurityTypeEnum.WebAdmin);

			return newUser;
		}
		/// <summary>
		/// Maps a two-letter code to an LCID, case-insensitively; any other length or code keeps
		/// 2057, so "DE" gives 1031 and "it" gives 2057.
		/// </summary>
		private static int GetLCIDCode(string langCode)
		{
			int lcidCode = 2057; // Default is English
			if (langCode.Length != 2)
			{
				return lcidCode;
			}
			
			langCode = langCode.ToLowerInvariant();
			switch (langCode)
			{
				case "cs":
					lcidCode = 1029; // Czech
					break;
				case "da":
					lcidCode = 1030; // Danish
					break;
				case "de":
					lcidCode = 1031; // German
					break;
				case "es":
					lcidCode = 3082; // Spanish
					break;
				case "fr":
					lcidCode = 1036; // French
					break;
				case "nl":
					lcidCode = 1043; // Dutch
					break;
			}

			return lcidCode;
		}
	}
}
