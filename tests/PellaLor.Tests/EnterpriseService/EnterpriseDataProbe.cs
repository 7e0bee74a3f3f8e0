extern alias enterprise;
using System;
using System.Data;
using enterprise::PellaLor.Enterprise;
using enterprise::PellaLor.Enterprise.Data;
using enterprise::PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Tests.EnterpriseService
{
	/// <summary>
	/// Runs in an application domain of the older line's installation, whose entry assembly is its PellaLor.exe (so that
	/// the line finds its installation, its Data folder and its database as the service does): the data manager's work
	/// there. Its members name no type of the line, so that the test's own domain loads none.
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
	}
}
