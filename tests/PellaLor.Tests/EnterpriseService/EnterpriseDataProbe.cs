extern alias enterprise;
using System;
using System.Data;
using enterprise::PellaLor.Enterprise;
using enterprise::PellaLor.Enterprise.Data;
using enterprise::PellaLor.Enterprise.MailServer;
using enterprise::PellaLor.Enterprise.Tools;
using enterprise::PellaLor.Enterprise.Tools.IO;
using enterprise::PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Tests.EnterpriseService
{
	/// <summary>
	/// Runs in an application domain of the older line's installation (for the data manager's work one whose entry
	/// assembly is its PellaLor.exe, so that the line finds its installation, its Data folder and its database as the
	/// service does). Its members name no type of the line, so that the test's own domain loads none.
	/// </summary>
	public sealed class EnterpriseDataProbe : MarshalByRefObject
	{
		/// <summary>
		/// Saves a setting, a user (his state and addresses) and a blocked message of his through the data manager over
		/// the provider its settings choose, and returns what the data manager then reads back: the setting, the user's
		/// state, the user found by his address and the blocked count of his statistics for today.
		/// </summary>
		public string[] SaveAndReadBack(string user, string address, string filter)
		{
			new DataManager();
			IDataManager data = IDataManager.Current;
			data.SetSEMSetting("licenseErrors", "3");
			data.SetUserState(user, USER_STATE.adFilterEnabled | USER_STATE.adAntivirusEnabled);
			data.SetUserEmails(user, new string[] { address });
			data.IncrementStatistics(STATISTICS_TYPE.adBlocked, user, "sender@example.test", filter, 1);

			long blocked = 0;
			foreach (DataRow row in data.GetPeriodUserStatistics(user, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1), 1).StatisticsData.Rows)
			{
				blocked += Convert.ToInt64(row["blocked"]);
			}
			// the state as its value (filter and antivirus enabled: 4 | 8)
			return new string[]
			{
				data.GetSEMSetting("licenseErrors"),
				((int)data.GetUserStateById(user)).ToString(),
				data.GetUserUniqueIdByEmail(address.ToUpper()),
				blocked.ToString()
			};
		}

		/// <summary>
		/// Records today a blocked message of a user by one filter and a processed one by another, and returns what the data
		/// manager then reads: his state found by his address, and today's statistics by the hour (of each row its time,
		/// filter, processed and blocked count, in the order of the filters).
		/// </summary>
		public string[] ReadTodaysStatistics(string user, string address, string[] filters)
		{
			new DataManager();
			IDataManager data = IDataManager.Current;
			data.SetUserState(user, USER_STATE.adToolbarEnabled);
			data.SetUserEmails(user, new string[] { address });
			data.IncrementStatistics(STATISTICS_TYPE.adBlocked, user, "sender@example.test", filters[0], 1);
			data.IncrementStatistics(STATISTICS_TYPE.adProcessed, user, "sender@example.test", filters[1], 1);
			System.Collections.Generic.List<string> read = new System.Collections.Generic.List<string>();
			read.Add(((int)data.GetUserStateByEmail(address)).ToString());
			foreach (DataRow row in data.GetPeriodUserStatistics(user, DateTime.Today, DateTime.Today.AddDays(1), 1).StatisticsData.Select("", "FilterGUID"))
			{
				read.Add(((DateTime)row["TimeStamp"]).ToString("yyyy-MM-dd HH:mm") + " " + row["FilterGUID"] + " " + row["Processed"] + " " + row["Blocked"]);
			}
			return read.ToArray();
		}

		/// <summary>
		/// Records a sender twice through the data manager as the trusted sender filter (033) learns one, the second time
		/// later, and returns what the filter then reads: whether he is found, his count and his first time (round-trip text).
		/// </summary>
		public string[] LearnTrustedSender(string address, DateTime first)
		{
			new DataManager();
			DateTime later = first.AddHours(1);
			IDataManager.Current.TrustedSenderFilter_AppendEmailAddress(ref address, ref first);
			address = address.ToUpper();
			IDataManager.Current.TrustedSenderFilter_AppendEmailAddress(ref address, ref later);
			int count = 0;
			DateTime received = DateTime.MinValue;
			bool found = IDataManager.Current.Trusted_SenderFilter_GetEmailData(ref address, ref count, ref received);
			return new string[] { found.ToString(), count.ToString(), received.ToString("o") };
		}

		/// <summary>
		/// Stores a filter's settings for a user group as its administration does (the user group's configuration, kept
		/// through the data manager): one row of the columns and values given.
		/// </summary>
		public void SetFilterSettings(int userGroupID, string moduleGuid, string[] columns, string[] values)
		{
			new DataManager();
			DataSet settings = new DataSet();
			DataTable table = settings.Tables.Add();
			foreach (string column in columns)
				table.Columns.Add(column, typeof(string));
			table.Rows.Add(values);
			UserGroupConfiguration.GetUserGroupConfiguration(userGroupID).SetFilterConfiguration(moduleGuid, settings);
		}

		/// <summary>
		/// Sets a user group's language through its configuration, as its administration does, and returns the folder of
		/// the installation's programs, where a probe of another domain finds the same database.
		/// </summary>
		public string SetUserGroupLanguage(int userGroupID, int language)
		{
			new DataManager();
			UserGroupConfiguration.GetUserGroupConfiguration(userGroupID).DefaultLanguage = language;
			return AppDomain.CurrentDomain.BaseDirectory;
		}

		/// <summary>A user group's language as its configuration reads it.</summary>
		public int UserGroupLanguage(int userGroupID)
		{
			new DataManager();
			return UserGroupConfiguration.GetUserGroupConfiguration(userGroupID).DefaultLanguage;
		}

		/// <summary>Stores a user's own settings of a filter (as his toolbar's "updatecfg" saves them) through the data manager.</summary>
		public void SetUserSettings(string user, string filterGuid, string[] keys, string[] values)
		{
			new DataManager();
			System.Collections.Specialized.StringDictionary settings = new System.Collections.Specialized.StringDictionary();
			for (int i = 0; i != keys.Length; i++)
				settings[keys[i]] = values[i];
			IDataManager.Current.SetUserSettings(user, filterGuid, settings);
		}
	
		/// <summary>
		/// Hands a mail to the service's connector over .NET remoting as 023's SMTP sink does: the SMTP check of its
		/// recipients and sender, then the mail saved (obscured) to a file of the folder given and its processing; returns
		/// the check's answer and the verdict's answer (empty when the mail goes through as it is).
		/// </summary>
		public string[] HandToConnector(string address, string messageID, string mail, string folder, string from, string[] to)
		{
			if (System.Runtime.Remoting.Channels.ChannelServices.GetChannel("tcp") == null)
				System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(new System.Runtime.Remoting.Channels.Tcp.TcpClientChannel(), false);
			IExchangeServer server = (IExchangeServer)Activator.GetObject(typeof(IExchangeServer), address);
			int check = server.DoSMTPCheck(to, from);
			string filename = System.IO.Path.Combine(folder, Guid.NewGuid().ToString("D") + ".tmp");
			MessageFileStore.SaveMessage(ref mail, filename, mail.Length);
			return new string[] { check.ToString(), server.ProcessSMTPMessage(messageID, filename, from, to) };
		}

		/// <summary>
		/// Calls the line's Exchange 2007 COM+ helper ("PellaLor.ExchangeServer2007", 052) late-bound as the sink
		/// registration and the server configuration do (COMWrapper), with the Exchange Management Shell journal given: it is
		/// made here as COM+ makes it, since Mono can't activate a ProgId. Installs the agent under the name, assembly and
		/// factory given, reads the server (its directory server and name) and its accepted domains, uninstalls the agent;
		/// returns each answer.
		/// </summary>
		public string[] CallExchangeServer2007(string journal, string name, string path, string factory)
		{
			string previous = System.Environment.GetEnvironmentVariable("EXCHANGE_MANAGEMENT_SHELL_JOURNAL");
			System.Environment.SetEnvironmentVariable("EXCHANGE_MANAGEMENT_SHELL_JOURNAL", journal);
			try
			{
				using (COMWrapper wrapper = new COMWrapper(Activator.CreateInstance(Type.GetType("PellaLor.Enterprise.Exchange.v8.ExchangeServer, PellaLor.Enterprise.Exchange.v8", true))))
				{
					object[] install = new object[] { name, path, factory };
					string installed = Convert.ToString(wrapper.callMethod("InstallTransportAgent", ref install, new bool[] { false, false, false }));
					object[] server = new object[5];
					string found = Convert.ToString(wrapper.callMethod("GetExchangeServer", ref server, new bool[] { true, true, true, true, true }));
					int domains = Convert.ToInt32(wrapper.callMethod("DomainNameCount"));
					object[] domain = new object[] { 0, null };
					wrapper.callMethod("GetDomainName", ref domain, new bool[] { false, true });
					object[] uninstall = new object[] { name };
					string uninstalled = Convert.ToString(wrapper.callMethod("UninstallTransportAgent", ref uninstall, new bool[] { false }));
					return new string[] { installed, found, Convert.ToString(server[0]), Convert.ToString(server[2]), domains.ToString(), Convert.ToString(domain[1]), uninstalled,
						Convert.ToString(wrapper.callMethod("GetLastErrorMessage")) };
				}
			}
			finally
			{
				System.Environment.SetEnvironmentVariable("EXCHANGE_MANAGEMENT_SHELL_JOURNAL", previous);
			}
		}

		/// <summary>
		/// Hands a mail saved to a mailbox to the service's connector over .NET remoting as 023's store sink (OnSyncSave, a
		/// new item delivered) does: the sink check of the item's store address, then, where the connector takes the mail
		/// over, the mail saved (obscured) to a file of the folder given, and its processing for the user the check named;
		/// returns the check's answer and the processing's (its rows of three, joined by '|').
		/// </summary>
		public string[] HandToStoreSink(string address, string itemUrl, string messageID, string mail, string folder)
		{
			if (System.Runtime.Remoting.Channels.ChannelServices.GetChannel("tcp") == null)
				System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(new System.Runtime.Remoting.Channels.Tcp.TcpClientChannel(), false);
			IExchangeServer server = (IExchangeServer)Activator.GetObject(typeof(IExchangeServer), address);
			string[] check = server.DoSinkProcessing(itemUrl, messageID);
			if (check == null)
				return new string[] { null, null };
			string filename = null;
			if (check[2] == "1")
			{
				filename = System.IO.Path.Combine(folder, Guid.NewGuid().ToString("D") + ".tmp");
				MessageFileStore.SaveMessage(ref mail, filename, mail.Length);
			}
			// the item's transport headers (the mail's own) are not empty, so the sink counts it as not yet spam filtered
			string[] verdict = server.ProcessSinkMessage2(check[0], itemUrl, messageID, filename, false);
			return new string[] { string.Join("|", check), verdict == null ? null : string.Join("|", verdict) };
		}
	}
}
