using System;
using System.Collections.Generic;

using PellaLor.Common.Data;
using PellaLor.Common.IO.Compression;

namespace PellaLor.Common.Policy.PolicyAction.Quarantine.Data
{
	/// <summary>
	/// Storage of quarantined mail per user. Methods taking an IQuarantineDatabaseConnection run on
	/// a connection from GetQuarantineDatabaseConnection, which goes back through
	/// ReleaseQuarantineDatabaseConnection.
	/// </summary>
	interface IQuarantineServerDataProvider : IDatabaseObject
	{
		/// <summary>
		/// Delete selected mail
		/// </summary>
		/// <param name="mailIDs"> List of Mail Id(s) to be deleted</param>
		void DeleteQuarantineEmailList(Guid[] mailIDs);

		/// <summary>
		/// Delete old mail
		/// </summary>
		/// <param name="uniqueUserID"> User Id</param>
		/// <param name="retentionDays"> Quarantine retention day</param>
		void DeleteQuarantineEmailList(Guid uniqueUserID, int retentionDays);

		/// <summary>
		/// Empty Quarantine mail list
		/// </summary>
		/// <param name="uniqueUserID"> User Id </param>
		void EmptyQuarantineEmailList(Guid uniqueUserID);

		/// <summary>
		/// Empty Quarantine mail list
		/// </summary>
		/// <param name="uniqueUserIDList"> User Ids </param>
		void EmptyQuarantineEmailList(List<Guid> uniqueUserIDList);

		/// <summary>
		/// Finish get Quarantine mail list 
		/// </summary>
		/// <param name="uniqueUserID"> User Id </param>
		/// <param name="dbConnection"> Quarantine database connection </param>
		bool FinishGetQuarantinedEmailList(Guid uniqueUserID, IQuarantineDatabaseConnection dbConnection);

		/// <summary>
		/// Gets quarantined email based on the mail id
		/// </summary>
		/// <param name="uniqueMailID"> Unique Mail id of the mail </param>
		/// <param name="uniqueUserID"> User id</param>
		/// <param name="mailData"> Mail data </param>
		/// <param name="compressionType"> Type of compression </param>
		/// <param name="originalLength"> original length</param>
		void GetQuarantinedEmail(Guid uniqueMailID, out Guid uniqueUserID, out Byte[] mailData,
			out CompressionTypeEnum compressionType, out int originalLength);

		/// <summary>
		/// Gets quarantined email list based on user id 
		/// </summary>
		/// <param name="uniqueUserID"> user id </param>
		/// <param name="lastSeenEntryID"> last viewed record id </param>
		/// <param name="numberOfEntries"> total no. of emails to be fetch </param>
		/// <param name="dbConnection"> Quarantine database connection </param>
		QuarantinedEmailList GetQuarantinedEmailList(Guid uniqueUserID, long lastSeenEntryID, int numberOfEntries,
			IQuarantineDatabaseConnection dbConnection);

		/// <summary>
		/// Gets quarantined email list. Basically at this stage, we are getting the ID of all mails for this User Email address
		/// </summary>
		/// <param name="uniqueUserID"> Unique User id </param>
		/// <returns>
		/// List of Mail IDs
		/// </returns>
		List<Guid> GetQuarantinedEmailIdList(Guid uniqueUserID);

		/// <summary>
		/// Merge duplicate email list
		/// </summary>
		/// <param name="uniqueIDList"> List of quarantined Mail Id </param>
		void MergeQuarantineEmailList(List<Guid> uniqueIDList);

		/// <summary>
		/// user email list
		/// </summary>
		/// <param name="uniqueUserID"> Unique user id </param>
		/// <param name="forNotificationMail"> check whether mail is already sent </param>
		/// <param name="dbConnection"> database connection </param>
		bool PrepareGetQuarantinedEmailList(Guid uniqueUserID, bool forNotificationMail,
			IQuarantineDatabaseConnection dbConnection);

		/// <summary>
		/// Quarantining email
		/// </summary>
		/// <param name="emailData"> Quarantine Email Data </param>
		void QuarantineEmail(QuarantinedEmail emailData);

		/// <summary>
		/// Quarantining email list
		/// </summary>
		/// <param name="emailData"> Quarantine Email Data list </param>
		void QuarantineEmail(QuarantinedEmail[] emailData);

		/// <summary>
		/// Set quarantined email notification state
		/// </summary>
		/// <param name="uniqueUserID"> Unique User id </param>
		/// <param name="notificationState"> Notification state </param>
		/// <param name="dbConnection"> Quarantine database connection</param>
		void SetQuarantinedEmailNotificationState(Guid uniqueUserID,
			QuarantinedEmailNotificationStateEnum notificationState, IQuarantineDatabaseConnection dbConnection);

		/// <summary>
		/// Compact Quarantine DB
		/// </summary>
		void Compact();

		/// <summary>
		/// Gets quarantine email count
		/// </summary>
		/// <param name="uniqueUserID"> Unique User Id </param>
		/// <returns>
		/// Email counts
		/// </returns>
		uint GetQuarantineEmailCount(Guid uniqueUserID);

		/// <summary>
		/// Gets quarantine database connection
		/// </summary>
		/// <returns>
		/// Quarantine database connection
		/// </returns>
		IQuarantineDatabaseConnection GetQuarantineDatabaseConnection();

		/// <summary>
		/// Releases quarantine database connection
		/// </summary>
		/// <param name="connection"> Quarantine database connection </param>
		void ReleaseQuarantineDatabaseConnection(IQuarantineDatabaseConnection connection);
	}
}
