/*
 * Stores and reads the SQL-backed state of extended SMTP filtering: honeypot candidate emails,
 * known user email addresses with a deprecated flag, hourly routing counters and greylisting
 * entries. Each public method takes an open connection and an optional transaction from the
 * caller, builds its own command on them and runs one or two statements. Table names are built
 * from a shared prefix, so one database can hold several sets of these tables. The only state kept
 * between calls is the day on which old routing statistics were last purged. Signatures and
 * compression come from static helpers on ExtendedSMTPFilteringDataManager.
 */
using System;
using System.Text;
using System.Data;
using System.Collections.Generic;
using System.Globalization;

using PellaLor.Common;
using PellaLor.Common.Threading;
using PellaLor.Common.Data.SqlServer;
using PellaLor.Common.Security;
using PellaLor.Common.IO.Compression;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Enterprise.Platform.IIS.SMTP;
using PellaLor.Enterprise.Platform.IIS.SMTP.IPC;
using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;

namespace PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data.SqlServer
{
	/// <summary>
	/// Base class for the SQL Server data provider. It never opens, commits or closes connections,
	/// because callers pass them in. Each method casts the given transaction to DbTransaction, so a
	/// transaction of another type leaves the command without one.
	/// </summary>
	public abstract class SqlServerExtendedSMTPFilteringDataProviderStub<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData, TDataManager, TDataProvider> : ISqlServerExtendedSMTPFilteringDataProviderStub<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData, TDataManager, TDataProvider>
		where TUserType : Enterprise.UserDirectory.IEnterpriseUser
		where TEventSinkExtendedSMTPFilteringReportEmailData : class, IEventSinkExtendedSMTPFilteringReportEmailData<TMailDataType>, new()
		where TDataManager : ExtendedSMTPFilteringDataManager<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData, TDataManager, TDataProvider>, new()
		where TDataProvider : class, IExtendedSMTPFilteringDataProvider<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData>
	{
		/// <summary>
		/// Server type used to build parameters in UpdateKnownEmailAddress, which gets a command
		/// rather than a connection.
		/// </summary>
		private readonly SqlServerTypeEnum _sqlServerType;
		private readonly IReaderWriterLock _syncObject;
		/// <summary>
		/// Goes in front of every table name inside square brackets, for example a prefix "X_"
		/// turns the table into [X_Greylisting].
		/// </summary>
		protected readonly string _tablePrefix;
		/// <summary>
		/// Local date of the last routing statistics purge. Starting at today means the first purge
		/// runs on the first routed email after the local date changes, not at startup.
		/// </summary>
		private DateTime _cleanupStatisticsTimeStamp = DateTime.Today;

		protected SqlServerExtendedSMTPFilteringDataProviderStub(SqlServerTypeEnum sqlServerType, IReaderWriterLock syncObject, string tablePrefix)
		{
			this._sqlServerType = sqlServerType;
			this._syncObject = syncObject;
			this._tablePrefix = tablePrefix;
		}

		#region Honeypot

		/// <summary>
		/// Records a message that reached honeypot addresses. The row key is the signature of the
		/// uncompressed bytes. A new signature inserts the compressed mail with its recipient list.
		/// A known signature only merges the new recipients into the stored list, so a repeated
		/// message keeps its first timeout and mail data.
		/// </summary>
		public void LogHoneypotCandidateEmail(TEventSinkExtendedSMTPFilteringReportEmailData reportEmailData, DateTime dtTimeoutUTC, SqlServerConnection connection, IDbTransaction transaction)
		{
			byte[] emailAsBytes = reportEmailData.MailDataAsBytes;
			CompressionTypeEnum compressionType = CompressionTypeEnum.GZip;

			using (SqlServerCommand cmd = new SqlServerCommand(connection))
			{
				cmd.Transaction = transaction as System.Data.Common.DbTransaction;
				// The @signature parameter added here stays on the command and is reused by the
				// INSERT or UPDATE below, so the same key is matched or written.
				cmd.CommandText = "SELECT originalrecipientaddresses FROM [" + this._tablePrefix + "HoneypotCandidates] WHERE signature=@signature;";
				SqlServerParameter param = new SqlServerParameter("@signature", SqlDbType.NVarChar, 32, connection);
				param.Value = ExtendedSMTPFilteringDataManager<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData, TDataManager, TDataProvider>.CreateSignature(emailAsBytes);
				cmd.Parameters.Add(param);
				// A missing row gives null here. The branch then inserts instead of updating.
				string originalRecipientAddresses = cmd.ExecuteScalar() as string;
				if (originalRecipientAddresses == null)
				{
					cmd.CommandText = "INSERT INTO [" + this._tablePrefix + "HoneypotCandidates] (signature, originalrecipientaddresses, timeoutUTC, compressionType, originalLength, mailDataLength, mailData) VALUES (@signature, @originalrecipientaddresses, @timeoutUTC, @compressionType, @originalLength, @mailDataLength, @mailData);";
					// Recipients are stored as one string with each address followed by a
					// semicolon, for example "a@x;b@y;". The capacity is only a size hint of about
					// 40 characters per address.
					StringBuilder sb = new StringBuilder(reportEmailData.HoneypotOriginalRecipientAddresses.Count * 40);
					foreach (string originalRecipientAddress in reportEmailData.HoneypotOriginalRecipientAddresses)
					{
						sb.Append(originalRecipientAddress);
						sb.Append(';');
					}

					param = new SqlServerParameter("@originalrecipientaddresses", SqlDbType.NVarChar, 4000, connection);
					param.Value = sb.ToString();
					cmd.Parameters.Add(param);
					param = new SqlServerParameter("@timeoutUTC", SqlDbType.BigInt, connection);
					param.Value = dtTimeoutUTC.ToFileTimeUtc();
					cmd.Parameters.Add(param);
					param = new SqlServerParameter("@originalLength", SqlDbType.BigInt, connection);
					// The original length is taken before compression. The mailDataLength
					// parameter further down holds the compressed length.
					param.Value = emailAsBytes.Length;
					cmd.Parameters.Add(param);
					// CompressEmail may change compressionType through the ref argument, so the
					// stored type is the one actually used and is written after this call.
					emailAsBytes = ExtendedSMTPFilteringDataManager<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData, TDataManager, TDataProvider>.CompressEmail(emailAsBytes, ref compressionType);
					// MSSQL gets the Image type for the blob, other server types get VarBinary.
					if (connection.SqlServerType == SqlServerTypeEnum.MSSQL)
					{
						param = new SqlServerParameter("@mailData", SqlDbType.Image, connection);
					}
					else
					{
						param = new SqlServerParameter("@mailData", SqlDbType.VarBinary, connection);
					}
					param.Value = emailAsBytes;
					cmd.Parameters.Add(param);
					param = new SqlServerParameter("@mailDataLength", SqlDbType.BigInt, connection);
					param.Value = emailAsBytes.Length;
					cmd.Parameters.Add(param);
					param = new SqlServerParameter("@compressionType", SqlDbType.TinyInt, connection);
					param.Value = compressionType;
					cmd.Parameters.Add(param);
					cmd.ExecuteNonQuery();
				}
				else
				{
					// The stored string is copied first, so existing entries keep their order and
					// the new addresses are appended. For example, stored "a@x;" with incoming a@x
					// and b@y gives "a@x;b@y;".
					StringBuilder sb = new StringBuilder(originalRecipientAddresses.Length + reportEmailData.HoneypotOriginalRecipientAddresses.Count * 40 + 1);
					sb.Append(originalRecipientAddresses);
					// The set holds both stored and newly added addresses. A duplicate inside the
					// incoming list is therefore appended once. Matching is case-sensitive.
					HashSet<string> existingOriginalRecipientAddresses = new HashSet<string>();
					foreach (string originalRecipientAddress in originalRecipientAddresses.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
					{
						existingOriginalRecipientAddresses.Add(originalRecipientAddress);
					}

					foreach (string originalRecipientAddress in reportEmailData.HoneypotOriginalRecipientAddresses)
					{
						if (!existingOriginalRecipientAddresses.Contains(originalRecipientAddress))
						{
							existingOriginalRecipientAddresses.Add(originalRecipientAddress);
							sb.Append(originalRecipientAddress);
							sb.Append(';');
						}
					}
					cmd.CommandText = "UPDATE [" + this._tablePrefix + "HoneypotCandidates] SET originalrecipientaddresses=@originalrecipientaddresses WHERE signature=@signature;";
					param = new SqlServerParameter("@originalrecipientaddresses", SqlDbType.NVarChar, 4000, connection);
					param.Value = sb.ToString();
					cmd.Parameters.Add(param);
					cmd.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Takes one honeypot candidate whose timeout lies before dtTimeoutUTC, deletes its row and
		/// returns it as new report data. It returns null when none is due. Only the first row read
		/// is used, so callers must call again to drain further due candidates.
		/// </summary>
		public TEventSinkExtendedSMTPFilteringReportEmailData GetReportCandidates(DateTime dtTimeoutUTC, SqlServerConnection connection, IDbTransaction transaction)
		{
			TEventSinkExtendedSMTPFilteringReportEmailData _EventSinkExtendedSMTPFilteringReportEmailData = default(TEventSinkExtendedSMTPFilteringReportEmailData);

			using (SqlServerCommand cmd = new SqlServerCommand(connection))
			{
				cmd.Transaction = transaction as System.Data.Common.DbTransaction;
				// Timeouts are stored as file-time ticks, so the less-than comparison is a plain
				// numeric one on the same scale used in LogHoneypotCandidateEmail.
				cmd.CommandText = "SELECT signature, originalrecipientaddresses, compressionType, mailDataLength, mailData FROM [" + this._tablePrefix + "HoneypotCandidates] WHERE timeoutUTC<@timeoutUTC;";
				SqlServerParameter param = new SqlServerParameter("@timeoutUTC", SqlDbType.BigInt, connection);
				param.Value = dtTimeoutUTC.ToFileTimeUtc();
				cmd.Parameters.Add(param);
				string signature = null;
				string originalRecipientAddresses = null;
				byte[] mailDataAsBytes = null;
				using (SqlServerDataReader reader = cmd.ExecuteReader(CommandBehavior.SingleResult) as SqlServerDataReader)
				{
					if (reader.Read())
					{
						signature = reader.GetString(0);
						originalRecipientAddresses = reader.GetString(1);
						CompressionTypeEnum compressionType = (CompressionTypeEnum)reader.GetInt32(2);
						int mailDataLength = reader.GetInt32(3);
						mailDataAsBytes = new byte[mailDataLength];
						// The blob is read into an array sized by the stored compressed length. It
						// is then decompressed with the stored compression type.
						reader.GetBytes(4, 0, mailDataAsBytes, 0, mailDataLength);
						if (mailDataAsBytes.Length != mailDataLength)
						{
							byte[] betterMailDataAsBytes = new byte[mailDataLength];
							Buffer.BlockCopy(mailDataAsBytes, 0, betterMailDataAsBytes, 0, mailDataLength);
							mailDataAsBytes = null;
							mailDataAsBytes = betterMailDataAsBytes;
						}
						mailDataAsBytes = ExtendedSMTPFilteringDataManager<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData, TDataManager, TDataProvider>.DecompressEmail(mailDataAsBytes, compressionType);
					}
				}

				// Non-null bytes mean a row was read, which also means signature and
				// originalRecipientAddresses were set.
				if (mailDataAsBytes != null)
				{
					// The parameters are cleared because the SELECT's @timeoutUTC would otherwise
					// stay on the DELETE command.
					cmd.Parameters.Clear();
					cmd.CommandText = "DELETE FROM [" + this._tablePrefix + "HoneypotCandidates] WHERE signature=@signature;";
					param = new SqlServerParameter("@signature", SqlDbType.NVarChar, 32, connection);
					param.Value = signature;
					cmd.Parameters.Add(param);
					cmd.ExecuteNonQuery();
					_EventSinkExtendedSMTPFilteringReportEmailData = new TEventSinkExtendedSMTPFilteringReportEmailData();
					// The returned data carries zero recipient counts. Only the mail bytes and the
					// honeypot recipient list are filled.
					_EventSinkExtendedSMTPFilteringReportEmailData.TotalRecipientCount = 0;
					_EventSinkExtendedSMTPFilteringReportEmailData.UnknownRecipientCount = 0;
					_EventSinkExtendedSMTPFilteringReportEmailData.MailDataAsBytes = mailDataAsBytes;
					// Splitting drops empty entries, so the trailing semicolon of the stored list
					// yields no empty address.
					_EventSinkExtendedSMTPFilteringReportEmailData.HoneypotOriginalRecipientAddresses.AddRange(originalRecipientAddresses.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
				}
				else
				{
					// With no due candidate, the call instead purges greylisting rows whose accept
					// time is more than 120 minutes in the past. Idle polls thus double as
					// greylisting cleanup.
					cmd.Parameters.Clear();
					cmd.CommandText = "DELETE FROM [" + this._tablePrefix + "Greylisting] WHERE acceptTimeUTC<@deleteTimeUTC;";
					param = new SqlServerParameter("@deleteTimeUTC", SqlDbType.BigInt, connection);
					param.Value = DateTime.UtcNow.AddMinutes(-120).ToFileTimeUtc();
					cmd.Parameters.Add(param);
					cmd.ExecuteNonQuery();
				}
			}

			return _EventSinkExtendedSMTPFilteringReportEmailData;
		}

		/// <summary>
		/// Removes a pending honeypot candidate. The signature is computed from the given bytes the
		/// same way LogHoneypotCandidateEmail computes it, so the same uncompressed message bytes
		/// must be passed to hit the row.
		/// </summary>
		public void RevokeEmail(byte[] eml, SqlServerConnection connection, IDbTransaction transaction)
		{
			using (SqlServerCommand cmd = new SqlServerCommand(connection))
			{
				cmd.Transaction = transaction as System.Data.Common.DbTransaction;
				cmd.CommandText = "DELETE FROM [" + this._tablePrefix + "HoneypotCandidates] WHERE signature=@signature;";
				SqlServerParameter param = new SqlServerParameter("@signature", SqlDbType.NVarChar, 32, connection);
				param.Value = ExtendedSMTPFilteringDataManager<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData, TDataManager, TDataProvider>.CreateSignature(eml);
				cmd.Parameters.Add(param);
				cmd.ExecuteNonQuery();
			}
		}

		#endregion

		#region Known email addresses

		/// <summary>
		/// Marks every address row of each given user as deprecated. An empty GUID in the array
		/// matches neither branch of UpdateKnownEmailAddress and is passed over. One command is
		/// shared across the loop.
		/// </summary>
		public void DeprecateUserEmailAddresses(Guid[] uniqueUserIDs, SqlServerConnection connection, IDbTransaction transaction)
		{
			using (SqlServerCommand cmd = new SqlServerCommand(connection))
			{
				cmd.Transaction = transaction as System.Data.Common.DbTransaction;
				for (int i = 0, iMax = uniqueUserIDs.Length; i != iMax; ++i)
				{
					this.UpdateKnownEmailAddress(uniqueUserIDs[i], null, true, cmd);
				}
			}
		}
		
		/// <summary>
		/// A user ID that is not empty, given with no address, updates all of that user's rows. A
		/// new row is inserted only when none matched and an address is given. When an address is
		/// given, the match is on ID and address together.
		/// </summary>
		private void UpdateKnownEmailAddress(Guid uniqueUserID, string emailAddress, bool isDeprecated, SqlServerCommand cmd)
		{
			// The shared command arrives holding parameters from the previous call or from the
			// caller, so they are dropped first.
			cmd.Parameters.Clear();
			SqlServerParameter param;
			// Neither branch runs when the user ID is empty and no address is given, so such a
			// call changes nothing.
			if (!uniqueUserID.Equals(Guid.Empty) && string.IsNullOrEmpty(emailAddress))
			{
				cmd.CommandText = "UPDATE [" + this._tablePrefix + "KnownEmailAddresses] SET isDeprecated=@isDeprecated WHERE uniqueUserID=@uniqueUserID;";
				param = new SqlServerParameter("@uniqueUserID", SqlDbType.UniqueIdentifier, this._sqlServerType);
				param.Value = uniqueUserID;
				cmd.Parameters.Add(param);
				param = new SqlServerParameter("@isDeprecated", SqlDbType.TinyInt, this._sqlServerType);
				param.Value = isDeprecated ? 1 : 0;
				cmd.Parameters.Add(param);
				cmd.ExecuteNonQuery();
			}
			else if (!string.IsNullOrEmpty(emailAddress))
			{
				// This match includes the user ID even when it is Guid.Empty, so an empty ID with
				// an address targets rows stored under the empty GUID.
				cmd.CommandText = "UPDATE [" + this._tablePrefix + "KnownEmailAddresses] SET isDeprecated=@isDeprecated WHERE uniqueUserID=@uniqueUserID AND emailAddress=@emailAddress;";
				param = new SqlServerParameter("@uniqueUserID", SqlDbType.UniqueIdentifier, this._sqlServerType);
				param.Value = uniqueUserID;
				cmd.Parameters.Add(param);
				param = new SqlServerParameter("@isDeprecated", SqlDbType.TinyInt, this._sqlServerType);
				param.Value = isDeprecated ? 1 : 0;
				cmd.Parameters.Add(param);
				param = new SqlServerParameter("@emailAddress", SqlDbType.NVarChar, 256, this._sqlServerType);
				param.Value = emailAddress;
				cmd.Parameters.Add(param);
				// Zero affected rows means the pair is unknown. The INSERT reuses the three
				// parameters already on the command, so the new row gets the same ID, address and
				// flag.
				if (cmd.ExecuteNonQuery() == 0)
				{
					cmd.CommandText = "INSERT INTO [" + this._tablePrefix + "KnownEmailAddresses] (uniqueUserID, emailAddress, isDeprecated) VALUES (@uniqueUserID, @emailAddress, @isDeprecated);";
					cmd.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Synchronises the table with the given list. Every row is first flagged deprecated, then
		/// each listed pair is cleared or inserted as not deprecated. Rows missing from the list
		/// end up deprecated and are not deleted. Example: table {A, B}, list {B, C} gives A
		/// deprecated, B active, C inserted active.
		/// </summary>
		public void UpdateKnownEmailAddresses(List<Pair<Guid, string>> knownEmailAddresses, SqlServerConnection connection, IDbTransaction transaction)
		{
			using (SqlServerCommand cmd = new SqlServerCommand(connection))
			{
				cmd.Transaction = transaction as System.Data.Common.DbTransaction;
				cmd.CommandText = "UPDATE [" + this._tablePrefix + "KnownEmailAddresses] SET isDeprecated=1;";
				cmd.ExecuteNonQuery();
				for (int i = 0, iMax = knownEmailAddresses.Count; i != iMax; ++i)
				{
					Pair<Guid, string> knownEmailAddress = knownEmailAddresses[i];
					// A pair with a user ID and an empty address reactivates all of that user's
					// rows through the first branch of UpdateKnownEmailAddress.
					UpdateKnownEmailAddress(knownEmailAddress.First, knownEmailAddress.Second, false, cmd);
				}
			}
		}

		/// <summary>
		/// Reports whether an address is known and flagged deprecated. An unknown address or a NULL
		/// flag gives false. If several users share the address, ExecuteScalar uses whichever row
		/// the server returns first.
		/// </summary>
		public bool IsDeprecatedEmailAddress(string emailAddress, SqlServerConnection connection, IDbTransaction transaction)
		{
			using (SqlServerCommand cmd = new SqlServerCommand(connection))
			{
				cmd.Transaction = transaction as System.Data.Common.DbTransaction;
				cmd.CommandText = "SELECT isDeprecated FROM [" + this._tablePrefix + "KnownEmailAddresses] WHERE emailAddress=@emailAddress;";
				SqlServerParameter param = new SqlServerParameter("@emailAddress", SqlDbType.NVarChar, 256, connection);
				param.Value = emailAddress;
				cmd.Parameters.Add(param);
				object o = cmd.ExecuteScalar();
				return !Functions.IsDbNull(o) && Convert.ToBoolean(o);
			}
		}

		#endregion

		#region Routing

		/// <summary>
		/// Adds one to the counter for the route type in the row keyed by original address,
		/// redirect address, day and hour, and inserts the row on the first hit. Once per local day
		/// it first purges old statistics.
		/// </summary>
		public void LogRoutedEmail(string originalRecipientAddress, string routedRecipientAddress, ExtendedSMTPFilteringStateEnum routeType, SqlServerConnection connection, IDbTransaction transaction)
		{
			DateTime now = DateTime.Now;
			// The key uses midnight of the current local date as the day value and the local hour
			// as the bucket. A message routed at 14:30 counts in the day's row with hour 14.
			long createTime = new DateTime(now.Year, now.Month, now.Day).ToFileTimeUtc();	// always store UTC values in the database
			int hour = now.Hour;
			bool cleanupStatistics = this._cleanupStatisticsTimeStamp != DateTime.Today;
			SqlServerCommand cmd = new SqlServerCommand(connection);
			try
			{
				cmd.Transaction = transaction as System.Data.Common.DbTransaction;
				// Remove old statistics
				if (cleanupStatistics)
				{
					// The purge runs inside the caller's transaction before the counter update.
					// Its failure is logged and swallowed in CleanupStatistics, so a counter can
					// still be recorded.
					this.CleanupStatistics(cmd);
					this._cleanupStatisticsTimeStamp = DateTime.Today;
				}

				// Update or insert the current statistic entry
				string updateIntelligentRoutingCount = "UPDATE [" + this._tablePrefix + "RoutingStatistics] SET intelligentRoutingCount=intelligentRoutingCount+1 WHERE originalrecipientaddress=@originalrecipientaddress AND redirectaddress=@redirectaddress AND createtime=@createtime AND hour=@hour;";
				string updateCatchAllCount = "UPDATE [" + this._tablePrefix + "RoutingStatistics] SET catchAllCount=catchAllCount+1 WHERE originalrecipientaddress=@originalrecipientaddress AND redirectaddress=@redirectaddress AND createtime=@createtime AND hour=@hour;";
				string updateWildcardAddressCount = "UPDATE [" + this._tablePrefix + "RoutingStatistics] SET wildcardAddressCount=wildcardAddressCount+1 WHERE originalrecipientaddress=@originalrecipientaddress AND redirectaddress=@redirectaddress AND createtime=@createtime AND hour=@hour;";
				switch (routeType)
				{
					case ExtendedSMTPFilteringStateEnum.IntelligentRouting:
						cmd.CommandText = updateIntelligentRoutingCount;
						break;
					case ExtendedSMTPFilteringStateEnum.CatchAll:
						cmd.CommandText = updateCatchAllCount;
						break;
					case ExtendedSMTPFilteringStateEnum.WildcardAddress:
						cmd.CommandText = updateWildcardAddressCount;
						break;
				}
				SqlServerParameter param = new SqlServerParameter("@originalrecipientaddress", SqlDbType.NVarChar, 256, connection);
				param.Value = originalRecipientAddress;
				cmd.Parameters.Add(param);
				param = new SqlServerParameter("@redirectaddress", SqlDbType.NVarChar, 256, connection);
				param.Value = routedRecipientAddress;
				cmd.Parameters.Add(param);
				param = new SqlServerParameter("@createtime", SqlDbType.BigInt, connection);
				param.Value = createTime;
				cmd.Parameters.Add(param);
				param = new SqlServerParameter("@hour", SqlDbType.TinyInt, connection);
				param.Value = hour;
				cmd.Parameters.Add(param);
				// No row updated means this key has not been seen in this hour. The insert then
				// starts the matching counter at 1 and the other two at 0, reusing the four
				// parameters already added.
				if (cmd.ExecuteNonQuery() == 0)
				{
					string sbInsertCommand = "INSERT INTO [" + this._tablePrefix + "RoutingStatistics] (createtime, hour, originalrecipientaddress, redirectaddress, intelligentRoutingCount, catchAllCount, wildcardAddressCount) VALUES (@createtime, @hour, @originalrecipientaddress, @redirectaddress,";
					string insertIntelligentRoutingCount = sbInsertCommand + " 1, 0, 0);";
					string insertCatchAllCount = sbInsertCommand + " 0, 1, 0);";
					string insertWildcardAddressCount = sbInsertCommand + " 0, 0, 1);";
					if (routeType == ExtendedSMTPFilteringStateEnum.IntelligentRouting)
					{
						cmd.CommandText = insertIntelligentRoutingCount;
					}
					else if (routeType == ExtendedSMTPFilteringStateEnum.CatchAll)
					{
						cmd.CommandText = insertCatchAllCount;
					}
					else if (routeType == ExtendedSMTPFilteringStateEnum.WildcardAddress)
					{
						cmd.CommandText = insertWildcardAddressCount;
					}
					cmd.ExecuteNonQuery();
				}
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
			}
		}

		private void CleanupStatistics(SqlServerCommand cmd)
		{
			try
			{
				// The cutoff is midnight 32 days before today, written into the SQL text as an
				// invariant-culture number rather than a parameter. The command is the caller's
				// shared one, so its CommandText is replaced here.
				cmd.CommandText = string.Format("DELETE FROM [" + this._tablePrefix + "RoutingStatistics] WHERE createtime<{0};", Conversion.ToFileTimeUtc(DateTime.Today.AddDays(-32)).ToString(CultureInfo.InvariantCulture));
				cmd.ExecuteNonQuery();
			}
			catch (Exception e)
			{
				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(e, ExceptionLevelEnum.Warning);
				}
			}
		}

		/// <summary>
		/// Gets statistics for all redirect addresses by passing a null address to the filtering
		/// overload.
		/// </summary>
		public ExtendedSMTPFilteringStatisticList<TUserType> GetRoutedEmailStatistics(DateTime startTime, DateTime endTime, SqlServerConnection connection, IDbTransaction transaction)
		{
			return this.GetRoutedEmailStatistics(startTime, endTime, null, connection, transaction);
		}

		/// <summary>
		/// Sums the three counters over a day and hour range, optionally for one redirect address.
		/// DateTime.MinValue or MaxValue leaves that side of the range open.
		/// </summary>
		public ExtendedSMTPFilteringStatisticList<TUserType> GetRoutedEmailStatistics(DateTime startTime, DateTime endTime, string routedRecipientAddress, SqlServerConnection connection, IDbTransaction transaction)
		{
			// Hourly rows are returned only when endTime is exactly 23 hours after startTime, for
			// example 00:00 to 23:00 of one day. Any other span groups the rows per day.
			bool returnHourValues = startTime.AddHours(23) == endTime;
			using (SqlServerCommand cmd = new SqlServerCommand(connection))
			{
				cmd.Transaction = transaction as System.Data.Common.DbTransaction;
				StringBuilder sbCommand = new StringBuilder(256);
				StringBuilder sbWhere = new StringBuilder(256);
				sbCommand.Append("SELECT createTime, originalrecipientaddress, redirectaddress, SUM(intelligentRoutingCount), SUM(catchAllCount), SUM(wildcardAddressCount)");
				if (returnHourValues)
				{
					sbCommand.Append(", hour");
				}
				sbCommand.Append(" FROM [" + this._tablePrefix + "RoutingStatistics] ");
				if (!string.IsNullOrEmpty(routedRecipientAddress))
				{
					sbWhere.Append("WHERE redirectaddress=@redirectaddress ");
					SqlServerParameter param = new SqlServerParameter("@redirectaddress", SqlDbType.NVarChar, 256, connection);
					param.Value = routedRecipientAddress;
					cmd.Parameters.Add(param);
				}
				if (startTime != DateTime.MinValue)
				{
					// The start bound keeps rows from the start day at or after the start hour,
					// plus all later days. For a start at 14:00, the start day's hours 0 to 13 are
					// excluded.
					sbWhere.AppendFormat("{0} ((createTime=@startTime AND hour>=@startHour) OR createTime>@startTime) ", sbWhere.Length == 0 ? "WHERE" : "AND");
					SqlServerParameter param = new SqlServerParameter("@startTime", SqlDbType.BigInt, connection);
					// The day parameter is the midnight of the given date, built the same way
					// LogRoutedEmail builds its key, so equality with stored createTime values
					// holds.
					param.Value = new DateTime(startTime.Year, startTime.Month, startTime.Day).ToFileTimeUtc();	// always store UTC values in the database
					cmd.Parameters.Add(param);
					param = new SqlServerParameter("@startHour", SqlDbType.TinyInt, connection);
					param.Value = startTime.Hour;
					cmd.Parameters.Add(param);
				}
				if (endTime != DateTime.MaxValue)
				{
					// The end bound keeps the end day's hours up to and including the end hour,
					// plus all earlier days.
					sbWhere.AppendFormat("{0} ((createTime=@endTime AND hour<=@endHour) OR createTime<@endTime)", sbWhere.Length == 0 ? "WHERE" : "AND");
					SqlServerParameter param = new SqlServerParameter("@endTime", SqlDbType.BigInt, connection);
					param.Value = new DateTime(endTime.Year, endTime.Month, endTime.Day).ToFileTimeUtc();	// always store UTC values in the database
					cmd.Parameters.Add(param);
					param = new SqlServerParameter("@endHour", SqlDbType.TinyInt, connection);
					param.Value = endTime.Hour;
					cmd.Parameters.Add(param);
				}
				// GROUP BY is appended to sbWhere even when that builder has no WHERE clause, so
				// the whole tail is joined onto the command in one step.
				sbWhere.Append(" GROUP BY createTime,");
				if (returnHourValues)
				{
					sbWhere.Append("hour,");
				}
				sbWhere.Append("originalrecipientaddress,redirectaddress ORDER BY createtime, hour");
				sbCommand.Append(sbWhere.ToString());
				cmd.CommandText = sbCommand.ToString();

				using (SqlServerDataReader reader = cmd.ExecuteReader() as SqlServerDataReader)
				{
					ExtendedSMTPFilteringStatisticList<TUserType> statistics = new ExtendedSMTPFilteringStatisticList<TUserType>();
					while (reader.Read())
					{
						ExtendedSMTPFilteringStatisticsEntry statisticsEntry = new ExtendedSMTPFilteringStatisticsEntry();
						// Column 0 is the day stored as a file time. For hourly results, the hour
						// in column 6 is added to it, so 14 gives that day at 14:00.
						statisticsEntry.CreateTimeUTC = DateTime.FromFileTimeUtc(reader.GetInt64(0));
						if (returnHourValues)
						{
							statisticsEntry.CreateTimeUTC = statisticsEntry.CreateTimeUTC.AddHours(reader.GetInt32(6));
						}
						statisticsEntry.OriginalRecipientAddress = reader.GetString(1);
						statisticsEntry.RedirectAddress = reader.GetString(2);
						// The SUM results are read as 64-bit integers and cast to the entry's
						// unsigned counters.
						statisticsEntry.IntelligentRoutingCount = (ulong)reader.GetInt64(3);
						statisticsEntry.CatchAllCount = (ulong)reader.GetInt64(4);
						statisticsEntry.WildcardAddressCount = (ulong)reader.GetInt64(5);
						statistics.Add(statisticsEntry);
					}

					return statistics;
				}
			}
		}

		#endregion

		#region Greylisting

		/// <summary>
		/// Applies greylisting to one sender, IP and recipient triple. The first sight stores an
		/// accept time greylistingAcceptSenderMinutes ahead and answers true. A retry before that
		/// time also answers true. A retry after it deletes the row and answers false. Because the
		/// row is deleted, a later message with the same triple starts greylisting again.
		/// </summary>
		public bool ShouldGreylist(string originalRecipientEmailAddress, MailFilterSenderData senderData, Int32 greylistingAcceptSenderMinutes, SqlServerConnection connection, IDbTransaction transaction)
		{
			bool shouldGreylist = true;
			DateTime utcNow = DateTime.UtcNow;
			// Only the sender address is lowercased. The recipient and the IP text go into the
			// hash as given, so recipients differing only in case produce different entries.
			string senderAddress = senderData.MailFrom.EmailAddress.ToLowerInvariant();
			string senderIPAddress = senderData.SenderIPAddress.ToString();
			// The three values are joined with "|" and hashed, giving a fixed key for the
			// 32-character column.
			string greylistingID = Hashing.MD5Hash(Functions.StringJoin("|", senderAddress, senderIPAddress, originalRecipientEmailAddress));
			using (SqlServerCommand cmd = new SqlServerCommand(connection))
			{
				cmd.Transaction = transaction as System.Data.Common.DbTransaction;
				cmd.CommandText = "SELECT TOP 1 acceptTimeUTC FROM [" + this._tablePrefix + "Greylisting] WHERE greylistingID=@greylistingID";
				SqlServerParameter param = new SqlServerParameter("@greylistingID", SqlDbType.NVarChar, 32, connection);
				param.Value = greylistingID;
				cmd.Parameters.Add(param);
				object o = cmd.ExecuteScalar();
				if (!Functions.IsDbNull(o))
				{
					DateTime acceptTimeUTC = DateTime.FromFileTimeUtc(Convert.ToInt64(o));
					if (acceptTimeUTC < utcNow)
					{
						// The DELETE reuses the @greylistingID parameter still on the command from
						// the SELECT.
						cmd.CommandText = "DELETE FROM [" + this._tablePrefix + "Greylisting] WHERE greylistingID=@greylistingID;";
						cmd.ExecuteNonQuery();
						shouldGreylist = false;
					}
				}
				else
				{
					cmd.CommandText = "INSERT INTO [" + this._tablePrefix + "Greylisting] (greylistingID, senderAddress, senderIPAddress, originalRecipientAddress, acceptTimeUTC) VALUES (@greylistingID, @senderAddress, @senderIPAddress, @originalRecipientAddress, @acceptTimeUTC);";
					param = new SqlServerParameter("@senderAddress", SqlDbType.NVarChar, 256, connection);
					param.Value = senderAddress;
					cmd.Parameters.Add(param);
					param = new SqlServerParameter("@senderIPAddress", SqlDbType.NVarChar, 256, connection);
					param.Value = senderIPAddress;
					cmd.Parameters.Add(param);
					param = new SqlServerParameter("@originalRecipientAddress", SqlDbType.NVarChar, 256, connection);
					param.Value = originalRecipientEmailAddress;
					cmd.Parameters.Add(param);
					param = new SqlServerParameter("@acceptTimeUTC", SqlDbType.BigInt, connection);
					// The accept time is stored in file-time ticks, the same scale that
					// GetReportCandidates compares against when it purges stale greylisting rows.
					param.Value = utcNow.AddMinutes(greylistingAcceptSenderMinutes).ToFileTimeUtc();
					cmd.Parameters.Add(param);
					cmd.ExecuteNonQuery();
				}
			}

			return shouldGreylist;
		}

		#endregion
	}
}
