/*
 * Keeps the state of one outbound mail transaction and saves it to disk: the cloned message,
 * envelope sender and recipients, inbound and outbound IDs, routing flags and filter results. The
 * current format writes one file per transaction through TransactionWriter and TransactionReader.
 * It saves the mail before the transaction info, and on load reads the info before the mail,
 * because the loaded mail is given the stored sender. The Legacy_ methods read and write a
 * line-based text layout split over a .dat and a .wrk file instead. TransactionDataProvider builds
 * storage paths from the transaction GUID, hands out process-wide IDs, and wraps load, store,
 * update, move and delete for both outbound and inbound transactions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Policy;
using PellaLor.MailGateway.Net.Routing;

// Ignore Spelling: Quarantine

namespace PellaLor.MailGateway.Processing.Transaction
{

	#region  OutboundTransactionData

	#region OutboundTransactionData data handling (non-public)
	/// <summary>
	/// Owns its IPluginMail, filter result and header list and releases them in Dispose(bool);
	/// callers share an instance through AddReference and ReleaseReference.
	/// </summary>
	internal sealed class OutboundTransactionData : TransactionData, IMailTransaction
	{
		//static settings
		private const byte SCHEMA_VERSION = 3;
		/// <summary>
		/// Read once at type initialization with key "Outbound" and default true, then passed to
		/// every TransactionReader, TransactionWriter and FileHelper call in this class.
		/// </summary>
		internal static bool Obfuscate = InitializeObfuscate("Outbound", true);
		/// <summary>
		/// Extension of the single-file format; the path helpers append it to the 32-digit GUID.
		/// </summary>
		internal const string TransactionFileExtension = ".quo";

		#region private member values
		//private member values
		private IMailFilterResult _filterResult = null;
		private ReferenceCountedObjectList<MailHeaderItem> _filterResultMailHeaders = new ReferenceCountedObjectList<MailHeaderItem>(1);
		private IPluginMail _mail = null;
		private List<string> _mailTo = new List<string>();
		private long _inboundTransactionID = 0;
		/// <summary>
		/// The long.MinValue initializer never survives construction, because every constructor
		/// chain runs the parameterless constructor, which overwrites it.
		/// </summary>
		private long _outboundTransactionID = long.MinValue;
		private TransactionReferenceCounter _referenceCounter = null;
		private PolicyActionApplyActionResultEnum _policyActionResult = PolicyActionApplyActionResultEnum.NothingDone;
		/// <summary>
		/// Default flags for new transactions; any load overwrites them from the stored byte.
		/// </summary>
		private RoutingSettingEnum _routingSettings = RoutingSettingEnum.UseExistingRoutings | RoutingSettingEnum.DnsAutoDiscovery | RoutingSettingEnum.RetryOnFailure; //Default
		private DateTime _utcCreateTime = DateTime.UtcNow;
		private OutboundTransactionTypeEnum _transactionType = OutboundTransactionTypeEnum.FromLocalServer;
		#endregion

		/// <summary>
		/// Every constructor chain ends here. It draws a fresh outbound ID even when the object is
		/// about to be filled by a load, so each load uses up one ID before overwriting it with the
		/// stored value.
		/// </summary>
		internal OutboundTransactionData()
		{
			this._referenceCounter = new TransactionReferenceCounter(this);
			this._outboundTransactionID = TransactionDataProvider.GetNextOutboundTransactionID();
		}

		/// <summary>
		/// Clones the mail so the transaction owns a copy it can dispose without touching the
		/// caller's instance. A null mail throws here, and a clone that is not an IPluginMail
		/// leaves _mail null.
		/// </summary>
		private OutboundTransactionData(IPluginMail mail, string mailFrom) : this()
		{
			this._mailFrom = mailFrom;
			this._mail = mail.Clone() as IPluginMail;
		}

		/// <summary>
		/// Copies the entries into the transaction's own list; a null list makes AddRange throw
		/// ArgumentNullException.
		/// </summary>
		public OutboundTransactionData(IPluginMail mail, string mailFrom, List<string> mailTo) : this(mail, mailFrom)
		{
			this._mailTo.AddRange(mailTo);
		}

		/// <summary>
		/// Records the inbound transaction this one came from; the other constructors leave it at
		/// 0.
		/// </summary>
		public OutboundTransactionData(IPluginMail mail, string mailFrom, List<string> mailTo, long inboundTransactionID) : this(mail, mailFrom, mailTo)
		{
			this._inboundTransactionID = inboundTransactionID;
		}

		/// <summary>
		/// The finalizer passes false, so only the base cleanup runs and the owned mail, filter
		/// result and headers are left alone.
		/// </summary>
		~OutboundTransactionData()
		{
			this.Dispose(false);
		}

		public PolicyActionApplyActionResultEnum PolicyActionResult
		{
			get	{ return this._policyActionResult; }
			set { this._policyActionResult = value; }
		}

		public DateTime UtcCreateTime
		{
			get { return this._utcCreateTime; }
		}

		public OutboundTransactionTypeEnum TransactionType
		{
			get { return _transactionType; }
			set { _transactionType = value; }
		}

		public long ReferenceCount
		{
			get { return this._referenceCounter.ReferenceCount; }
		}

		/// <summary>
		/// Returns the live list rather than a copy, so changes made by callers are written by the
		/// next store or update.
		/// </summary>
		public List<string> MailTo
		{
			get { return this._mailTo; }
		}

		public override long InboundTransactionID
		{
			get { return this._inboundTransactionID; }
		}

		public long OutboundTransactionID
		{
			get	{ return this._outboundTransactionID; }
		}

		public IMailFilterResult FilterResult
		{
			get { return this._filterResult; }
			set { this._filterResult = value; }
		}

		public ReferenceCountedObjectList<MailHeaderItem> FilterResultMailHeaders
		{
			get { return this._filterResultMailHeaders; }
		}

		public IPluginMail Mail
		{
			get { return this._mail; }
		}

		public RoutingSettingEnum RoutingSetting
		{
			get { return this._routingSettings; }
			set { this._routingSettings = value; }
		}

		/// <summary>
		/// Disposes the current mail before taking the new one. The new mail is stored without
		/// cloning, so ownership passes to this transaction, which later disposes it in
		/// Dispose(bool) or in the next SetMail.
		/// </summary>
		public void SetMail(IPluginMail mail)
		{
			if (this._mail != null)
            {
                this._mail.Dispose();
				this._mail = null;
            }

			this._mail = mail;
		}

		/// <summary>
		/// Hashes on the inbound ID, so all outbound transactions created from one inbound
		/// transaction share a hash code.
		/// </summary>
		public override int GetHashCode()
		{
			return InboundTransactionID.GetHashCode();
		}

		#region Storage I/O
		/// <summary>
		/// Writes the mail and then the transaction info into one file created at path. Any
		/// exception, including one from Create, yields false, and the writer is disposed in every
		/// case. A partly written file is left for the caller to delete, as
		/// StoreOutboundTransactionData does.
		/// </summary>
		internal bool SaveTransactionToStore(string path)
		{

			TransactionWriter tWriter = null;
			try
			{
				tWriter = TransactionWriter.Create(path, Obfuscate);
				this.SaveMailToStore(tWriter);
				this.SaveTransactionInfoToStore(tWriter);

				return true;
			}
			catch
			{
				return false;
			}
			finally
			{
				if (tWriter != null)
				{
					tWriter.Dispose();
					tWriter = null;
				}
			}
		}

		/// <summary>
		/// Reads the info before the mail because LoadMailFromStore passes the loaded _mailFrom to
		/// AddSender. A null reader or any exception yields false.
		/// </summary>
		internal bool LoadTransactionFromStore(string path)
		{
			TransactionReader tReader = null;
			try
			{
				tReader = TransactionReader.Create(path, Obfuscate);
				if (tReader == null)
				{
					return false;
				}

				this.LoadTransactionInfoFromStore(tReader);
				this.LoadMailFromStore(tReader);

				return true;
			}
			catch
			{
				return false;
			}
			finally
			{
				if (tReader != null)
				{
					tReader.Dispose();
					tReader = null;
				}
			}
		}

		private void LoadTransactionInfoFromStore(TransactionReader reader)
		{
			reader.PrepareTransactionInfoRead();

			// On any version other than SCHEMA_VERSION the method returns without reading further.
			// Every field then keeps its constructor value, including the newly drawn outbound ID,
			// and the caller still goes on to load the mail.
			byte loadedSchemaVersion = reader.ReadByte();
			if (loadedSchemaVersion != SCHEMA_VERSION)
            {
                return;
            }

			// The order here must match SaveTransactionInfoToStore exactly: GUID, inbound ID,
			// outbound ID, sender, recipients, routing byte, type byte, create time.
			this._transactionGUID = reader.ReadGuid();
			this._inboundTransactionID = reader.ReadInt64();
			this._outboundTransactionID = reader.ReadInt64();
			this._mailFrom = reader.ReadString();
			this._mailTo = new List<string>();
			// Recipients come back as one string split on ';' with empty entries dropped. For
			// example, "a@x;;b@y" gives two recipients and "" gives an empty list.
			string[] values = reader.ReadString().Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
			foreach (string mailTo in values)
			{
				this._mailTo.Add(mailTo);
			}
			this._routingSettings = (RoutingSettingEnum)reader.ReadByte();
			this._transactionType = (OutboundTransactionTypeEnum)reader.ReadByte();
			// The create time is stored with DateTime.ToBinary, which keeps the Kind, so
			// FromBinary restores a UTC value.
			this._utcCreateTime = DateTime.FromBinary(reader.ReadInt64());
		}

		/// <summary>
		/// Reads the line-per-field text layout from a .dat file and returns true once the file
		/// loads, whatever the version line says. A version other than 1, 2 or 3 matches no case
		/// and leaves the fields unchanged. A missing line or a malformed number throws out of this
		/// method, since nothing here catches it.
		/// </summary>
		internal bool Legacy_LoadTransactionInfoFromStore(string path)
		{
			string valueString;
			if (FileHelper.FileLoad(path, out valueString, Obfuscate, StorageEncoding))
			{
				using (StringReader sReader = new StringReader(valueString))
				{
					// Version 3 includes the create time, version 2 stops after the type line, and
					// version 1 stops after the routing line. A transaction loaded from version 1
					// therefore keeps FromLocalServer and the time at which the object was built.
					int loadedVersion = Convert.ToInt32(sReader.ReadLine());
					switch (loadedVersion)
					{
						case SCHEMA_VERSION:
							this._transactionGUID = new Guid(sReader.ReadLine());
							this._inboundTransactionID = Convert.ToInt64(sReader.ReadLine());
							this._outboundTransactionID = Convert.ToInt64(sReader.ReadLine());
							this._mailFrom = sReader.ReadLine();
							this._mailTo = new List<string>();
							string[] values = sReader.ReadLine().Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
							foreach (string mailTo in values)
							{
								this._mailTo.Add(mailTo);
							}
							this._routingSettings = (RoutingSettingEnum)Convert.ToByte(sReader.ReadLine());
							this._transactionType = (OutboundTransactionTypeEnum)Convert.ToByte(sReader.ReadLine());
							this._utcCreateTime = DateTime.FromBinary(Convert.ToInt64(sReader.ReadLine()));
							break;
						case 2:
							this._transactionGUID = new Guid(sReader.ReadLine());
							this._inboundTransactionID = Convert.ToInt64(sReader.ReadLine());
							this._outboundTransactionID = Convert.ToInt64(sReader.ReadLine());
							this._mailFrom = sReader.ReadLine();
							this._mailTo = new List<string>();
							string[] values2 = sReader.ReadLine().Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
							foreach (string mailTo in values2)
							{
								this._mailTo.Add(mailTo);
							}
							this._routingSettings = (RoutingSettingEnum)Convert.ToByte(sReader.ReadLine());
							this._transactionType = (OutboundTransactionTypeEnum)Convert.ToByte(sReader.ReadLine());
							break;
						case 1:
							this._transactionGUID = new Guid(sReader.ReadLine());
							this._inboundTransactionID = Convert.ToInt64(sReader.ReadLine());
							this._outboundTransactionID = Convert.ToInt64(sReader.ReadLine());
							this._mailFrom = sReader.ReadLine();
							this._mailTo = new List<string>();
							string[] values3 = sReader.ReadLine().Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
							foreach (string mailTo in values3)
							{
								this._mailTo.Add(mailTo);
							}
							this._routingSettings = (RoutingSettingEnum)Convert.ToByte(sReader.ReadLine());
							break;
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Rewrites only the transaction info through TransactionWriter.Update and leaves the
		/// stored mail as it is; any exception yields false.
		/// </summary>
		internal bool UpdateTransactionInfoToStore(string path)
		{
			TransactionWriter tWriter = null;
			try
			{
				tWriter = TransactionWriter.Update(path, Obfuscate);
				this.SaveTransactionInfoToStore(tWriter);

				return true;
			}
			catch
			{
				return false;
			}
			finally
			{
				if (tWriter != null)
				{
					tWriter.Dispose();
					tWriter = null;
				}
			}
		}
		
		/// <summary>
		/// Always writes the current SCHEMA_VERSION first. Both flag enums are narrowed to one byte
		/// each, and LoadTransactionInfoFromStore reads them back in this order.
		/// </summary>
		private void SaveTransactionInfoToStore(TransactionWriter writer)
		{
			writer.Write(SCHEMA_VERSION);
			writer.Write(this._transactionGUID);
			writer.Write(this._inboundTransactionID);
			writer.Write(this._outboundTransactionID);
			writer.Write(this._mailFrom);
			writer.Write(this._mailTo);
			writer.Write((byte)this._routingSettings);
			writer.Write((byte)this._transactionType);
			writer.Write(this._utcCreateTime.ToBinary());
		}

		/// <summary>
		/// Builds the version 3 text layout in memory, one value per line, and saves it with a
		/// single FileHelper.FileSave call whose result is returned.
		/// </summary>
		internal bool Legacy_SaveTransactionInfoToStore(string path)
		{
			using (StringWriter sWriter = new StringWriter(new StringBuilder(256)))
			{
				sWriter.WriteLine(SCHEMA_VERSION);
				sWriter.WriteLine(this._transactionGUID.ToString());
				sWriter.WriteLine(this._inboundTransactionID);
				sWriter.WriteLine(this._outboundTransactionID);
				sWriter.WriteLine(this._mailFrom);
				// Recipients are joined with ';' on one line, so ["a@x", "b@y"] becomes "a@x;b@y".
				// An empty list still writes an empty line, so the lines that follow keep their
				// positions.
				int mailToCount = this._mailTo.Count;
				if (mailToCount > 0)
				{
					int index = 0;
					do
					{
						if (index != 0)
						{
							sWriter.Write(';');
						}

						sWriter.Write(this._mailTo[index]);
					}
					while (++index != mailToCount);

					sWriter.Write(sWriter.NewLine);
				}
				else
				{
					sWriter.WriteLine(string.Empty);
				}

				sWriter.WriteLine(Convert.ToString((byte)this._routingSettings));
				sWriter.WriteLine(Convert.ToString((byte)this._transactionType));
				sWriter.WriteLine(this._utcCreateTime.ToBinary());

				return FileHelper.FileSave(path, sWriter.ToString(), Obfuscate, StorageEncoding);
			}
		}

		/// <summary>
		/// The parsed mail is given the stored sender. Ownership moves to _mail only after
		/// construction and AddSender succeed, and clearing loadedMail makes the finally block
		/// dispose it only when one of those steps failed. The EML buffer is disposed in every
		/// case.
		/// </summary>
		private void LoadMailFromStore(TransactionReader reader)
		{
			reader.PrepareMailRead();

			ASCIIStringBuffer emlBuffer = null;
			PluginMail loadedMail = null;
			try
			{
				emlBuffer = reader.ReadEml();

				loadedMail = new PluginMail(emlBuffer);
				loadedMail.AddSender(this._mailFrom); //Sender location is location of mailFrom if MailFrom is empty 'allowed'
				this._mail = loadedMail;
				loadedMail = null;
			}
			finally
			{
				if (loadedMail != null)
				{
					loadedMail.Dispose();
					loadedMail = null;
				}
				if (emlBuffer != null)
				{
					emlBuffer.Dispose();
					emlBuffer = null;
				}
			}
		}

		/// <summary>
		/// Uses the same ownership hand-off as LoadMailFromStore but reads a separate .wrk file.
		/// Returns false when the file cannot be loaded or yields no buffer.
		/// </summary>
		internal bool Legacy_LoadMailFromStore(string path)
		{
			IASCIIStringBuffer emlBuffer = null;
			PluginMail loadedMail = null;
			try
			{
				if (FileHelper.FileLoad(path, out emlBuffer, Obfuscate))
				{
					if (emlBuffer != null)
					{
						loadedMail = new PluginMail(emlBuffer);
						loadedMail.AddSender(this._mailFrom); //Sender location is location of mailFrom if MailFrom is empty 'allowed'
						this._mail = loadedMail;
						loadedMail = null;

						return true;
					}
				}
			}
			finally
			{
				if (loadedMail != null)
				{
					loadedMail.Dispose();
					loadedMail = null;
				}
				if (emlBuffer != null)
				{
					emlBuffer.Dispose();
					emlBuffer = null;
				}
			}

			return false;
		}

		private void SaveMailToStore(TransactionWriter writer)
		{
			// Writes the whole mail through the writer; SaveTransactionToStore calls this before
			// writing the info block.
			writer.Write(this._mail);
		}

		internal bool Legacy_SaveMailToStore(string path)
		{
			// Returns false without writing when there is no mail.
			return ((this._mail != null) && (FileHelper.FileSave(path, this._mail, Obfuscate)));
		}
		#endregion

		/// <summary>
		/// Links the shared ReferenceCounter to this transaction: its DisposeReference override
		/// calls the transaction's DisposeReference, which runs the base disposal.
		/// </summary>
		private sealed class TransactionReferenceCounter : ReferenceCounter
		{
			private readonly OutboundTransactionData _transaction;

			public TransactionReferenceCounter(OutboundTransactionData transaction)
			{
				this._transaction = transaction;
			}

			protected override void DisposeReference(bool disposing)
			{ 
				this._transaction.DisposeReference();
			}
		}


		#region IMailTransaction
		/// <summary>
		/// Both calls delegate to the counter and return the count it reports.
		/// </summary>
		public long AddReference()
		{
			return this._referenceCounter.AddReference(); 
		}

		public long ReleaseReference()
		{
			return this._referenceCounter.ReleaseReference();
		}
		#endregion

		#region IDisposable
		/// <summary>
		/// Does not dispose the transaction directly; it disposes the reference counter, whose
		/// DisposeReference override leads back to DisposeReference here.
		/// </summary>
		public override void Dispose()
		{
			if (!this.IsDisposed)
			{
				this._referenceCounter.Dispose();
			}
		}
		#endregion
		
		#region IDisposable helpers
		/// <summary>
		/// Skips the base disposal once IsDisposed is set.
		/// </summary>
		public void DisposeReference()
		{
			if (!this.IsDisposed)
			{
				base.Dispose();
			}
		}

		/// <summary>
		/// When disposing is true, releases the owned filter result, header list and mail and drops
		/// the counter. Each field is set to null afterwards, so a repeated call skips it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this._filterResult != null)
                {
                    this._filterResult.Dispose();
                    this._filterResult = null;
                }

                if (this._filterResultMailHeaders != null)
				{
					this._filterResultMailHeaders.Dispose();
					this._filterResultMailHeaders = null;
				}

				if (this._mail != null)
                {
                    this._mail.Dispose();
                    this._mail = null;
                }

				this._referenceCounter = null;
			}

			base.Dispose(disposing);
		}
		#endregion
     }
	#endregion OutboundTransactionData data handling (non-public)

	#region static TransactionDataProvider
	/// <summary>
	/// Static helper shared by outbound and inbound transactions. It holds the ID counters and the
	/// storage path rules, and wraps load, store, update, move and delete with the right file
	/// extension.
	/// </summary>
	internal static class TransactionDataProvider
	{
		/// <summary>
		/// Both counters start at 0 and change only through Interlocked, so IDs are unique within
		/// one process run and start again at 0 on the next run.
		/// </summary>
		private static long _nextInboundTransactionID = 0;
		private static long _nextOutboundTransactionID = 0;

		/// <summary>
		/// Does nothing when the directory is null.
		/// </summary>
		private static void DeleteTransaction(Guid transactionGUID, string sourceDirectory, string fileExtension)
		{
			if (sourceDirectory != null)
			{
				string sourcePath = CreateTransactionStoragePath(sourceDirectory, transactionGUID, fileExtension);
				FileHelper.FileDelete(sourcePath);
			}
		}
		/// <summary>
		/// Deletes both the .dat info file and the .wrk mail file of the text layout.
		/// </summary>
		internal static void Legacy_DeleteTransaction(Guid transactionGUID, string sourceDirectory)
		{
			if (sourceDirectory != null)
			{
				string sourcePath = Legacy_CreateTransactionStoragePath(sourceDirectory, transactionGUID);
				FileHelper.FileDelete(sourcePath);
				string mailPath = Legacy_CreateMailStoragePath(sourceDirectory, transactionGUID);
				FileHelper.FileDelete(mailPath);
			}
		}

		internal static long GetNextOutboundTransactionID()
		{
			// Interlocked.Increment returns the new value, so subtracting 1 gives the value before
			// the call: the first ID is 0, the next 1, and so on.
			long id = System.Threading.Interlocked.Increment(ref _nextOutboundTransactionID) - 1;
			return id;
		}

		/// <summary>
		/// Returns null, after disposing the partly built object, when the file cannot be read; a
		/// null directory makes Path.Combine throw.
		/// </summary>
		internal static OutboundTransactionData LoadOutboundTransactionData(Guid transactionGUID, string sourceDirectory)
		{
			OutboundTransactionData newTransaction = new OutboundTransactionData();
			string sourcePath = CreateTransactionStoragePath(sourceDirectory, transactionGUID, OutboundTransactionData.TransactionFileExtension);
			if (!newTransaction.LoadTransactionFromStore(sourcePath))
			{
				newTransaction.Dispose();
				newTransaction = null;
			}
			return newTransaction;
		}

		internal static OutboundTransactionData Legacy_LoadOutboundTransactionData(Guid transactionGUID, string sourceDirectory)
		{
			OutboundTransactionData newTransaction = new OutboundTransactionData();
			string transactionSourcePath = Legacy_CreateTransactionStoragePath(sourceDirectory, transactionGUID);
			string mailSourcePath = Legacy_CreateMailStoragePath(sourceDirectory, transactionGUID);

			// Short-circuit evaluation means the mail file is read only when the info file loaded.
			if (!newTransaction.Legacy_LoadTransactionInfoFromStore(transactionSourcePath) || !newTransaction.Legacy_LoadMailFromStore(mailSourcePath))
			{
				newTransaction.Dispose();
				newTransaction = null;
			}
			return newTransaction;
		}

		/// <summary>
		/// Turns a false result into an exception so both failure routes share one cleanup. The
		/// partly written file is deleted, the error is logged when ExceptionLog is enabled, and
		/// false is returned.
		/// </summary>
		internal static bool StoreOutboundTransactionData(OutboundTransactionData transaction, string destinationPath)
		{
			string sourcePath = CreateTransactionStoragePath(destinationPath, transaction.TransactionGUID, OutboundTransactionData.TransactionFileExtension);
			try
			{
				if (transaction.SaveTransactionToStore(sourcePath))
                {
                    return true;
                }
                throw new Exception("Failed to store outbound transaction");
			}
			catch (Exception exception)
			{
				//If failed to store, clean up anything left
				FileHelper.FileDelete(sourcePath);

				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(exception, ExceptionLevelEnum.Error);
				}
				return false;
			}
		}

		/// <summary>
		/// Rewrites the info block of the existing file, whose name is built from the transaction's
		/// GUID inside sourcePath.
		/// </summary>
		internal static bool UpdateOutboundTransactionData(OutboundTransactionData transaction, string sourcePath)
		{
			return transaction.UpdateTransactionInfoToStore(CreateTransactionStoragePath(sourcePath, transaction.TransactionGUID, OutboundTransactionData.TransactionFileExtension));
		}

		internal static void DeleteOutboundTransactionData(OutboundTransactionData transaction, string sourceDirectory)
		{
			if (transaction != null)
			{
				DeleteTransaction(transaction.TransactionGUID, sourceDirectory, OutboundTransactionData.TransactionFileExtension);
			}
		}
		internal static void Legacy_DeleteOutboundTransactionData(OutboundTransactionData transaction, string sourceDirectory)
		{
			if (transaction != null)
			{
				Legacy_DeleteTransaction(transaction.TransactionGUID, sourceDirectory);
			}
		}

		/// <summary>
		/// Deletes by GUID alone, without needing a transaction object.
		/// </summary>
		internal static void DeleteOutboundTransactionData(Guid transactionGUID, string sourceDirectory)
		{
			DeleteTransaction(transactionGUID, sourceDirectory, OutboundTransactionData.TransactionFileExtension);
		}

		/// <summary>
		/// Returns false if any argument is null; otherwise returns the result of
		/// FileHelper.FileMove.
		/// </summary>
		internal static bool MoveOutboundTransactionData(OutboundTransactionData transaction, string sourceDirectory, string destinationDirectory)
		{
			if ((transaction != null) && (sourceDirectory != null) && (destinationDirectory != null))
			{
				string sourcePath = CreateTransactionStoragePath(sourceDirectory, transaction.TransactionGUID, OutboundTransactionData.TransactionFileExtension);
				string destinationPath = CreateTransactionStoragePath(destinationDirectory, transaction.TransactionGUID, OutboundTransactionData.TransactionFileExtension);

				return FileHelper.FileMove(sourcePath, destinationPath);
			}
			return false;
		}
		#endregion
	
		#region static InboundTransactionHandler

		/// <summary>
		/// Uses the same scheme as GetNextOutboundTransactionID on a separate counter, so inbound
		/// and outbound IDs can take the same values.
		/// </summary>
		internal static long GetNextInboundTransactionID()
		{
			long id = System.Threading.Interlocked.Increment(ref _nextInboundTransactionID) - 1;
			return id;
		}
		/// <summary>
		/// The inbound methods below mirror the outbound ones, using InboundTransactionData and its
		/// file extension.
		/// </summary>
		internal static InboundTransactionData LoadInboundTransactionData(Guid transactionGUID, string sourceDirectory)
		{
			InboundTransactionData newTransaction = new InboundTransactionData();
			string sourcePath = CreateTransactionStoragePath(sourceDirectory, transactionGUID, InboundTransactionData.TransactionFileExtension);
			if (!newTransaction.LoadTransactionFromStore(sourcePath))
			{
				newTransaction.Dispose();
				newTransaction = null;
			}
			return newTransaction;
		}

		internal static InboundTransactionData Legacy_LoadInboundTransactionData(Guid transactionGUID, string sourceDirectory)
		{
			InboundTransactionData newTransaction = new InboundTransactionData();
			string transactionSourcePath = Legacy_CreateTransactionStoragePath(sourceDirectory, transactionGUID);
			string mailSourcePath = Legacy_CreateMailStoragePath(sourceDirectory, transactionGUID);

			if (!newTransaction.Legacy_LoadTransactionInfoFromStore(transactionSourcePath) || !newTransaction.Legacy_LoadMailFromStore(mailSourcePath))
			{
				newTransaction.Dispose();
				newTransaction = null;
			}
			return newTransaction;
		}

		internal static bool StoreInboundTransactionData(InboundTransactionData transaction, string destinationPath)
		{
			string sourcePath = CreateTransactionStoragePath(destinationPath, transaction.TransactionGUID, InboundTransactionData.TransactionFileExtension);
			try
			{
				if (transaction.SaveTransactionToStore(sourcePath))
                {
                    return true;
                }
                throw new Exception("Failed to store inbound transaction");
			}
			catch (Exception exception)
			{
				//If failed to store, clean up anything left
				FileHelper.FileDelete(sourcePath);

				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(exception, ExceptionLevelEnum.Error);
				}
				return false;
			}
		}

		internal static bool UpdateInboundTransactionData(InboundTransactionData transaction, string sourcePath)
		{
			return transaction.UpdateTransactionInfoToStore(CreateTransactionStoragePath(sourcePath, transaction.TransactionGUID, InboundTransactionData.TransactionFileExtension));
		}

		internal static void DeleteInboundTransactionData(InboundTransactionData transaction, string sourceDirectory)
		{
			if (transaction != null)
			{
				DeleteTransaction(transaction.TransactionGUID, sourceDirectory, InboundTransactionData.TransactionFileExtension);
			}
		}
		internal static void Legacy_DeleteInboundTransactionData(InboundTransactionData transaction, string sourceDirectory)
		{
			if (transaction != null)
			{
				Legacy_DeleteTransaction(transaction.TransactionGUID, sourceDirectory);
			}
		}
		internal static bool MoveInboundTransactionData(InboundTransactionData transaction, string sourceDirectory, string destinationDirectory)
		{
			if ((transaction != null) && (sourceDirectory != null) && (destinationDirectory != null))
			{
				string sourcePath = CreateTransactionStoragePath(sourceDirectory, transaction.TransactionGUID, InboundTransactionData.TransactionFileExtension);
				string destinationPath = CreateTransactionStoragePath(destinationDirectory, transaction.TransactionGUID, InboundTransactionData.TransactionFileExtension);

				return FileHelper.FileMove(sourcePath, destinationPath);
			}
			return false;
		}
		#endregion

		#region Storage path helpers
		internal static string CreateTransactionStoragePath(string directory, Guid transactionGUID, string fileExtension)
		{
			// Format "N" gives the 32 hex digits without hyphens, so an outbound file is named <32
			// digits>.quo inside the directory.
			return Path.Combine(directory, transactionGUID.ToString("N")+fileExtension);
		}
		internal static string Legacy_CreateTransactionStoragePath(string directory, Guid transactionGUID)
		{
			// Text-layout names use the default hyphenated GUID form, with .dat for the info file
			// and .wrk for the mail file.
			return Path.Combine(directory, transactionGUID.ToString() + ".dat");
		}
		internal static string Legacy_CreateMailStoragePath(string directory, Guid transactionGUID)
		{
			return Path.Combine(directory, transactionGUID.ToString() + ".wrk");
		}

		internal static Guid GetTransactionGuidFromStorageFileName(string filename, string fileExtension)
		{
			// Matches 32 letters or digits directly followed by the extension. The backslash
			// escapes only the extension's first character, so a leading '.' is matched literally.
			// Returns Guid.Empty when the name does not match.
			System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"([0-9A-Za-z]{32})\" + fileExtension);
			System.Text.RegularExpressions.Match m = reg.Match(filename);

			if (!m.Success)
            {
                return Guid.Empty;
            }

            return new Guid(m.Groups[1].Value);
		}

		internal static Guid Legacy_GetTransactionGuidFromStorageFileName(string filename)
		{
			// Looks only for the .wrk mail file name in the hyphenated 8-4-4-4-12 form, and
			// returns Guid.Empty when it is not found.
			System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"([0-9A-Za-z]{8}-[0-9A-Za-z]{4}-[0-9A-Za-z]{4}-[0-9A-Za-z]{4}-[0-9A-Za-z]{12})\.wrk");
			System.Text.RegularExpressions.Match m = reg.Match(filename);

			if (!m.Success)
            {
                return Guid.Empty;
            }

            return new Guid(m.Groups[1].Value);
		}
		#endregion
	}

	#endregion OutboundTransactionData
}
