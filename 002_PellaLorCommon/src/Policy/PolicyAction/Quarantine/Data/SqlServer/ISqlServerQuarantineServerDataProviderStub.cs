using System;
using System.Collections.Generic;
using System.Data;

using PellaLor.Common.Data.SqlServer;
using PellaLor.Common.IO.Compression;

namespace PellaLor.Common.Policy.PolicyAction.Quarantine.Data.SqlServer
{
	/// <summary>
	/// ISqlServerQuarantineServerDataProviderStub
	/// </summary>
	interface ISqlServerQuarantineServerDataProviderStub
	{
		#region Internal methods
		/// <summary>
		/// Gets quarantine email count
		/// </summary>
		/// <param name="uniqueUserID"> Unique User Id </param>
		/// <returns>
		/// Count
		/// </returns>
		uint GetQuarantineEmailCount(Guid uniqueUserID, SqlServerConnection connection, IDbTransaction transaction);

		/// <summary>
		/// Delete quarantine mail
		/// </summary>
		/// <param name="mailIDs"> List of Mail Id(s) to be deleted </param>
		void DeleteQuarantineEmailList(Guid[] mailIDs, SqlServerConnection connection, IDbTransaction transaction);

		/// <summary>
		/// Finish mail fetching process
		/// </summary>
		/// <param name="uniqueUserId"> User Id </param>
		/// <param name="tableName"> Quarantine DB table name </param>
		/// <param name="connection"> Database Connection </param>
		/// <param name="transaction"> Database Transaction </param>
		void FinishGetQuarantinedEmailList(Guid uniqueUserId, string tableName, SqlServerConnection connection,
			IDbTransaction transaction);

		/// <summary>
		/// Gets quarantined email
		/// </summary>
		/// <param name="uniqueMailId"> Unique Mail id of the mail </param>
		/// <param name="uniqueUserId"> User id</param>
		/// <param name="mailData"> Mail data </param>
		/// <param name="compressionType"> Type of compression </param>
		/// <param name="originalLength"> original length</param>
		/// <param name="connection"> Quarantine Database connection </param>
		void GetQuarantinedEmail(Guid uniqueMailId, out Guid uniqueUserId, out byte[] mailData,
			out CompressionTypeEnum compressionType, out int originalLength, SqlServerConnection connection);

		/// <summary>
		/// Gets quarantined email list based on user id 
		/// </summary>
		/// <param name="uniqueUserId"> Unique User id </param>
		/// <param name="lastSeenEntryId"> last viewed record id </param>
		/// <param name="numberOfEntries"> total no. of record to be fetch </param>
		/// <param name="tableName"> Quarantine database table name</param>
		/// <param name="connection"> Quarantine Database connection </param>
		QuarantinedEmailList GetQuarantinedEmailList(Guid uniqueUserId, long lastSeenEntryId,
			int numberOfEntries, string tableName, SqlServerConnection connection);

		/// <summary>
		/// Gets quarantined email list. Basically at this stage, we are getting the ID of all mails for this User Email address
		/// </summary>
		/// <param name="uniqueUserId"> Unique user id </param>
		List<Guid> GetQuarantinedEmailIdList(Guid uniqueUserId, SqlServerConnection connection);

		/// <summary>
		/// Merge duplicate email list
		/// </summary>
		/// <param name="uniqueIdList"> Quarantined Mail ID </param>
		void MergeQuarantineEmailList(List<Guid> uniqueIdList, SqlServerConnection connection, IDbTransaction transaction);

		/// <summary>
		/// Prepared to get quarantine mail
		/// </summary>
		/// <param name="uniqueUserId"> Unique user id </param>
		/// <param name="forNotificationMail"> check whether mail is already sent </param>
		/// <param name="tableName"> database table name </param>
		/// <param name="connection"> database connection</param>
		void PrepareGetQuarantinedEmailList(Guid uniqueUserId, bool forNotificationMail, string tableName,
			SqlServerConnection connection, IDbTransaction transaction);

		/// <summary>
		/// Quarantining email messages
		/// </summary>
		/// <param name="emailData"> Quarantine Email Data list </param>
		/// <param name="connection"> Quarantine database connection </param>
		void QuarantineEmail(QuarantinedEmail[] emailData, SqlServerConnection connection, IDbTransaction transaction);

		/// <summary>
		/// Set quarantined email notification state
		/// </summary>
		/// <param name="uniqueUserId"> Unique User id </param>
		/// <param name="notificationState"> Notification state </param>
		/// <param name="tableName"> Quarantine database table name</param>
		/// <param name="connection"> Quarantine database Connection</param>
		void SetQuarantinedEmailNotificationState(Guid uniqueUserId,
			QuarantinedEmailNotificationStateEnum notificationState, string tableName, SqlServerConnection connection, IDbTransaction transaction);
		#endregion Internal methods
	}
}
