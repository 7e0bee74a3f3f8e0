/*
 * Groups the inputs of one statistics update (user id, sender address, mail size, filter results
 * and user group) so that IDataManager.IncrementStatistics can take many of them as one array.
 */
using System.Collections;


namespace PellaLor.Enterprise.Data
{
	public class StatisticsUpdateContainer
	{		

		public string pUniqueUserId;
		public string pSenderSMTPEmail;
		public long mailSizeInBytes;
		public System.Collections.ArrayList filterResults;
		public int userGroupID;

		/// <summary>
		/// Being private, this keeps other code from building a container without the five values.
		/// </summary>
		private StatisticsUpdateContainer()
		{
		}

		public StatisticsUpdateContainer(string pUniqueUserId, string pSenderSMTPEmail, long mailSizeInBytes, System.Collections.ArrayList filterResults, int userGroupID)
		{
			this.pUniqueUserId = pUniqueUserId;
			this.pSenderSMTPEmail = pSenderSMTPEmail;
			this.mailSizeInBytes = mailSizeInBytes;
			this.filterResults = filterResults;
			this.userGroupID = userGroupID;
		}
	}
}
