/*
 * Holds the state of one SMTP transaction on the receiving side: sender, recipients, client
 * endpoint, raw message content and per-filter results. The abstract base assigns a fresh GUID and
 * a reader-writer lock. The sealed inbound type draws a numeric ID from TransactionDataProvider
 * and collects MAIL FROM and recipients until ReadyForData. It then takes the content through
 * SetContent and builds Mail from it on first use, while filter results are read and written under
 * the shared lock. The transaction can be saved to a line-based text file and reloaded, with the
 * message body stored in a separate file. Clear resets the per-message state so the same client
 * session can start another transaction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Threading;

using PellaLor.SMTP.Net.Mail;

namespace PellaLor.SMTP.Datatypes;

internal abstract class TransactionData : ExDisposable, ITransactionData
{
	/// <summary>
	/// Starts as "&lt;&gt;", the SMTP null reverse-path, when no sender is given; AddMailFrom and
	/// Clear can later set it to null.
	/// </summary>
	protected string   _mailFrom;
	protected Guid     _transactionGUID = Guid.Empty;
	/// <summary>
	/// In the code shown this lock guards only the filter-result dictionary; Dispose releases it
	/// once and nulls it, so a second Dispose does nothing.
	/// </summary>
	private IReaderWriterLock _syncObject;

	#region Constructors & Destructor

	protected TransactionData() : this(null)
	{
	}

	protected TransactionData(string mailFrom): base()
	{
		_syncObject = new ReaderWriterLock();

		_mailFrom = mailFrom?? "<>";
		_transactionGUID = Guid.NewGuid();
	}

	~TransactionData()
	{
		Dispose(false);
	}

	#endregion Constructors & Destructor

	#region ITransactionData Members

	public IReaderWriterLock SyncObject
	{
		get
		{
			return _syncObject;
		}
	}

	public Guid TransactionGUID
	{
		get
		{
			return _transactionGUID;
		}
	}

	public string MailFrom
	{
		get
		{
			return _mailFrom;
		}
	}

	public abstract long InboundTransactionID { get; }

	#endregion
	
	protected override void Dispose(bool disposing)
	{
		if (_syncObject != null)
		{
			_syncObject.Dispose();
			_syncObject = null;
		}
	}
}

internal sealed class InboundTransactionData: TransactionData, IInboundTransactionData
{
	/// <summary>
	/// Written as the first line by SaveTransactionToStore; LoadTransactionFromStore reads this
	/// layout and also the older layouts 1 to 3.
	/// </summary>
	private const int SCHEMA_VERSION = 4;
	
	/// <summary>
	/// Sender details handed to filters; its IP address is taken from the client endpoint both in
	/// the constructor and again in Clear.
	/// </summary>
	private MailFilterSenderData _senderData = new MailFilterSenderData();
	private long _inboundTransactionID;
	/// <summary>
	/// Keeps the order in which recipients were added, which is also the order they are saved in.
	/// </summary>
	private List<string> _receipients = new List<string>();
	private IASCIIStringBuffer _rfc822;
	private System.Net.IPEndPoint _clientIPEndPoint;
	private string _clientName;
	private DateTime _receiveTime = DateTime.Now;
	private IInboundMail _mail;
	private MailDirectionEnum _mailDirection = MailDirectionEnum.Incoming;

	private bool _ehloReceived;
	private Dictionary<IPair<Guid, Guid>, IMailFilterResult> _filterResults = new Dictionary<IPair<Guid, Guid>, IMailFilterResult>();

	#region Constructors and destructor

	internal InboundTransactionData() : base()
	{
		// The numeric ID is drawn from the provider here, so every inbound transaction has one
		// even before a client endpoint is known.
		_inboundTransactionID = TransactionDataProvider.GetNextInboundTransactionID();
	}

	public InboundTransactionData(System.Net.IPEndPoint clientIPEndPoint): this()
	{
		_clientIPEndPoint = clientIPEndPoint;
		_senderData.SenderIPAddress = _clientIPEndPoint.Address;
	}

	~InboundTransactionData()
	{
		Dispose();
	}

	#endregion Constructors and destructor

	#region Properties

	public MailFilterSenderData SenderData
	{
		get
		{
			return _senderData;
		}
	}

	public override long InboundTransactionID
	{
		get
		{
			return _inboundTransactionID;
		}
	}

	public bool EhloReceived
	{
		get => _ehloReceived;

		set => _ehloReceived = value;
	}

	/// <summary>
	/// Example: a valid AddMailFrom plus one AddReceipient gives true, but after Clear or a failed
	/// AddMailFrom, _mailFrom is null and this is false.
	/// </summary>
	public bool ReadyForData
	{
		get
		{
			return _mailFrom != null && _receipients.Count > 0;
		}
	}

	public bool IsInboundComplete
	{
		get
		{
			return ReadyForData && _rfc822 != null;
		}
	}

	public MailDirectionEnum MailDirection
	{
		get => _mailDirection;

		set => _mailDirection = value;
	}

	/// <summary>
	/// Built on first access from the current content and direction and then cached. Content set
	/// later is not picked up until Clear resets _mail. If content is null, Create may return null
	/// and the getter retries on the next access.
	/// </summary>
	public IInboundMail Mail
	{
		get
		{
			if (_mail == null)
			{
				_mail = InboundMail.Create(_rfc822, _mailDirection);

				if (_mail != null)
					_mail.SenderIPAddress = ClientIPEndPoint.Address;
			}

			return _mail;
		}
	}

	public System.Net.IPEndPoint ClientIPEndPoint
	{
		get => _clientIPEndPoint;
		set => _clientIPEndPoint = value;
	}

	public string ClientName
	{
		get => _clientName;
		set => _clientName = value;
	}

	public DateTime ReceiveTime
	{
		get { return _receiveTime; }
	}

	public List<string> Recipients
	{
		get
		{
			return _receipients;
		}
	}

	#endregion Properties

	#region Methods

	/// <summary>
	/// Only checks that the address converts to an SMTP address; it does not add it, which is left
	/// to AddReceipient.
	/// </summary>
	public bool AcceptRecipient(string emailAddr)
	{
		string validatedEmailAddr;
		return ValidateEmailAddress(emailAddr, out validatedEmailAddr);
	}

	private static bool ValidateEmailAddress(string emailAddr, out string validatedEmailAddr)
	{
		validatedEmailAddr = MailStrategy.ConvertToSMTPAddress(emailAddr);

		return validatedEmailAddr != null;
	}

	/// <summary>
	/// The converted address goes straight into _mailFrom, so a rejected address leaves _mailFrom
	/// null and the transaction not ReadyForData.
	/// </summary>
	public bool AddMailFrom(string emailAddr)
	{
		return ValidateEmailAddress(emailAddr, out _mailFrom);
	}

	/// <summary>
	/// No validation here; an exact duplicate string is skipped, so adding "a@x" twice keeps a
	/// single entry.
	/// </summary>
	public void AddReceipient(string emailAddr)
	{
		if (!_receipients.Contains(emailAddr))
			_receipients.Add(emailAddr);
	}

	/// <summary>
	/// Takes its own reference on the buffer; the matching Dispose happens in Clear.
	/// </summary>
	public void SetContent(IASCIIStringBuffer content)
	{
		_rfc822 = content;

		_rfc822.AddReference();
	}

	public IASCIIStringBuffer GetContent()
	{
		return _rfc822;
	}

	/// <summary>
	/// Returns false only when the file cannot be loaded; a line that does not parse throws from
	/// the Convert, Guid or IPAddress calls.
	/// </summary>
	internal bool LoadTransactionFromStore(string path)
	{
		bool result = true;
		string contentString = null;

		if (FileHelper.FileLoad(path, out contentString, _obfuscate, Encoding.UTF8))
		{
			using (StringReader reader = new StringReader(contentString))
			{
				int fileVersion;
				string version = reader.ReadLine();

				// A first line that is not a number (a GUID in version 1) falls back to version 1.
				if (!int.TryParse(version, out fileVersion))
					fileVersion = 1;

				if (fileVersion == SCHEMA_VERSION)
				{
					_transactionGUID     = new Guid(reader.ReadLine());
					_inboundTransactionID= Convert.ToInt64(reader.ReadLine());
					_mailFrom            =         reader.ReadLine();

					string ipAddressString = reader.ReadLine();
					string portString      = reader.ReadLine();
					// From version 4 on, address and port sit on separate lines.
					_clientIPEndPoint    = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(ipAddressString), Convert.ToInt32(portString));
					_clientName          =         reader.ReadLine();
					_receiveTime         = Conversion.FromFileTimeUtc(Convert.ToInt64(reader.ReadLine()));
					_receipients         = new List<string>();
					// The empty entries are dropped, so the blank line written for no recipients
					// reloads as an empty list.
					foreach (string recipient in reader.ReadLine().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
						_receipients.Add(recipient);

					_mailDirection       = (MailDirectionEnum)Convert.ToByte(reader.ReadLine());

					_senderData.HeloName = reader.ReadLine();
					_senderData.SenderIPAddress = System.Net.IPAddress.Parse(reader.ReadLine());

					// An empty line stands for the empty sender, matching how
					// SaveTransactionToStore writes EmailAddressData.Empty.
					string mailFrom = reader.ReadLine();
					if (!string.IsNullOrEmpty(mailFrom))
						_senderData.MailFrom = MailStrategy.SplitEmailAddress(mailFrom);
					else
						_senderData.MailFrom = MailStrategy.EmailAddressData.Empty;
				}
				else if (fileVersion == 3)
				{
					_transactionGUID = new Guid(reader.ReadLine());
					_inboundTransactionID = Convert.ToInt64(reader.ReadLine());
					_mailFrom = reader.ReadLine();

					string ipAddressString = reader.ReadLine();
					// Versions 1 to 3 stored "address:port" on one line, split at the first colon;
					// with no colon the port is 0.
					int i = ipAddressString.IndexOf(':');
					if (i != -1)
					{
						int port = Convert.ToInt32(ipAddressString.Substring(i + 1));
						ipAddressString = ipAddressString.Substring(0, i);

						_clientIPEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(ipAddressString), port);
					}
					else
						_clientIPEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(ipAddressString), 0);

					_clientName = reader.ReadLine();
					_receiveTime = Conversion.FromFileTimeUtc(Convert.ToInt64(reader.ReadLine()));
					_receipients = new List<string>();
					foreach (string recipient in reader.ReadLine().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
						_receipients.Add(recipient);

					_mailDirection = (MailDirectionEnum)Convert.ToByte(reader.ReadLine());

					_senderData.HeloName = reader.ReadLine();
					_senderData.SenderIPAddress = System.Net.IPAddress.Parse(reader.ReadLine());

					string mailFrom = reader.ReadLine();
					if (!string.IsNullOrEmpty(mailFrom))
						_senderData.MailFrom = MailStrategy.SplitEmailAddress(mailFrom);
					else
						_senderData.MailFrom = MailStrategy.EmailAddressData.Empty;
				}
				else if (fileVersion == 2)
				{
					_transactionGUID = new Guid(reader.ReadLine());
					_inboundTransactionID = Convert.ToInt64(reader.ReadLine());
					_mailFrom = reader.ReadLine();

					string ipAddressString = reader.ReadLine();
					int i = ipAddressString.IndexOf(':');
					if (i != -1)
					{
						int port = Convert.ToInt32(ipAddressString.Substring(i + 1));
						ipAddressString = ipAddressString.Substring(0, i);

						_clientIPEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(ipAddressString), port);
					}
					else
						_clientIPEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(ipAddressString), 0);

					_clientName = reader.ReadLine();
					_receiveTime = Conversion.FromFileTimeUtc(Convert.ToInt64(reader.ReadLine()));
					_receipients = new List<string>();
					foreach (string recipient in reader.ReadLine().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
						_receipients.Add(recipient);

					_mailDirection = (MailDirectionEnum)Convert.ToByte(reader.ReadLine());
				}
				else if (fileVersion == 1)
				{
					// In version 1 the first line holds the transaction GUID instead of a version number.
					_transactionGUID = new Guid(version);
					_inboundTransactionID = Convert.ToInt64(reader.ReadLine());
					_mailFrom = reader.ReadLine();

					string ipAddressString = reader.ReadLine();
					int i = ipAddressString.IndexOf(':');
					if (i != -1)
					{
						int port = Convert.ToInt32(ipAddressString.Substring(i + 1));
						ipAddressString = ipAddressString.Substring(0, i);

						_clientIPEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(ipAddressString), port);
					}
					else
						_clientIPEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(ipAddressString), 0);

					_clientName = reader.ReadLine();
					_receiveTime = Conversion.FromFileTimeUtc(Convert.ToInt64(reader.ReadLine()));
					_receipients = new List<string>();
					foreach (string recipient in reader.ReadLine().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
						_receipients.Add(recipient);

					// In version 1 inbound was the only mail direction.
					_mailDirection = MailDirectionEnum.Incoming;
				}
			}
		}
		else
			result = false;

		return result;
	}

	/// <summary>
	/// Writes, one per line: schema version, GUID, numeric ID, MAIL FROM, client address, client
	/// port, client name, receive time as file time, recipients, direction byte, HELO name, sender
	/// IP and sender address. LoadTransactionFromStore reads them back in that same order.
	/// </summary>
	internal bool SaveTransactionToStore(string path)
	{
		using (StringWriter writer = new StringWriter(new StringBuilder(256)))
		{
			writer.WriteLine(SCHEMA_VERSION);
			writer.WriteLine(_transactionGUID);
			writer.WriteLine(_inboundTransactionID);
			writer.WriteLine(_mailFrom);
			writer.WriteLine(_clientIPEndPoint.Address);
			writer.WriteLine(_clientIPEndPoint.Port);
			writer.WriteLine(_clientName);
			writer.WriteLine(Conversion.ToFileTimeUtc(_receiveTime));

			// Example: ["a@x", "b@y"] is written as "a@x;b@y" followed by a newline.
			int count = _receipients.Count;
			if (count > 0)
			{
				for (int i = 0; i < count; ++i)
				{
					if (i > 0)
						writer.Write(';');

					writer.Write(_receipients[i]);
				}

				writer.Write(writer.NewLine);
			}
			else
				writer.WriteLine();

			writer.WriteLine((byte)_mailDirection);
			writer.WriteLine(_senderData.HeloName);
			writer.WriteLine(_senderData.SenderIPAddress);
			writer.WriteLine(_senderData.MailFrom == MailStrategy.EmailAddressData.Empty ? string.Empty : _senderData.MailFrom.EmailAddress);

			return FileHelper.FileSave(path, writer.ToString(), _obfuscate, Encoding.UTF8);
		}
	}

	internal bool LoadMailFromStore(string path)
	{
		// Loads only the raw body into _rfc822; Mail is built from it on first access.
		return FileHelper.FileLoad(path, out _rfc822, _obfuscate);
	}

	internal bool SaveMailToStore(string path)
	{
		// Writes only after Mail has been built, so it returns false if Mail was never read.
		return _mail != null && FileHelper.FileSave(path, _mail, _obfuscate);
	}

	/// <summary>
	/// Looks for a result stored for the exact filter and policy first, then for the same filter
	/// under Guid.Empty as the policy.
	/// </summary>
	public IMailFilterResult GetFilterResult(Guid filterGUID, Guid policyGUID)
	{
		using (ReaderWriterLockManager lockmanager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Read))
		{
			IPair<Guid, Guid> filterResultKey = new Pair<Guid, Guid>(filterGUID, policyGUID);
			IMailFilterResult filterResult;

			if (_filterResults.TryGetValue(filterResultKey, out filterResult))
				return filterResult;
			
			// The same key object is reused for the fallback lookup, with only its policy part
			// replaced.
			filterResultKey.Second = Guid.Empty;

			if (_filterResults.TryGetValue(filterResultKey, out filterResult))
				return filterResult;
		}

		// With no stored result, callers get a new default MailFilterResult rather than null.
		return new MailFilterResult();
	}

	/// <summary>
	/// Replaces any result already stored for the same filter and policy pair.
	/// </summary>
	public void SetFilterResult(Guid filterGUID, Guid policyGUID, IMailFilterResult filterResult)
	{
		using (ReaderWriterLockManager lockmanager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
		{
			IPair<Guid, Guid> filterResultKey = new Pair<Guid, Guid>(filterGUID, policyGUID);

			if (!_filterResults.ContainsKey(filterResultKey))
				_filterResults.Add(filterResultKey, filterResult);
			else
				_filterResults[filterResultKey] = filterResult;
		}
	}

	public void ClearFilterResults()
	{
		ReaderWriterLockManager lockmanager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write);

		try
		{
			// Each stored result is disposed before the dictionary is emptied, so results must not
			// be used after this call.
			foreach (IMailFilterResult filterResult in _filterResults.Values)
				filterResult.Dispose();
			_filterResults.Clear();
		}
		finally
		{
			lockmanager.Dispose();
		}
	}

	/// <summary>
	/// Resets the per-message state but keeps the client endpoint, client name and IDs, so a new
	/// MAIL FROM can follow on the same connection. Relies on _clientIPEndPoint being set, since
	/// the sender data is rebuilt from its address.
	/// </summary>
	public void Clear()
	{
		if (_rfc822 != null)
		{
			_rfc822.Dispose();
			_rfc822 = null;
		}

		if (_mail != null)
		{
			_mail.Dispose();
			_mail = null;
		}

		if (_receipients != null)
			_receipients.Clear();

		if (_filterResults != null)
			ClearFilterResults();

		_senderData = new MailFilterSenderData();
		_senderData.SenderIPAddress = _clientIPEndPoint.Address;

		_mailFrom = null;
		_ehloReceived = false;
	}

	/// <summary>
	/// Clears the message state first, then drops the collections and lets the base release the
	/// lock.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		Clear();
		_receipients = null;
		_filterResults = null;

		base.Dispose(true);
	}

	#endregion Methods

	private static readonly bool _obfuscate;
	static InboundTransactionData()
	{
		_obfuscate = true;
		string Filename = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);

		if (FileHelper.FileExists(Filename))
		{
			using (ConfigurationFileManager mgr = new ConfigurationFileManager(Filename))
			{
				var section = mgr.GetSection("SMTPServer")[0].GetSection("Inbound")[0];
				_obfuscate = section.GetBoolean("Obfuscate", true);
			}
		}
	}
}
