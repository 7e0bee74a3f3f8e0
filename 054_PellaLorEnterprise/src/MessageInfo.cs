using System;
using System.Collections;
using System.IO;
using PellaLor.Enterprise.Core;
using PellaLor.Enterprise.Filters;
using PellaLor.Enterprise.Tools.IO;

namespace PellaLor.Enterprise
{
	/// <summary>
	/// A message in work: its content, kept obscured in its file of the message work folder (MessageFileStore), the
	/// filters' results by filter GUID, the references of those who hold it (its maker, the engine's cache) and the handle
	/// of its session in the scanning core. The file is deleted when the last reference is released.
	/// </summary>
	public class MessageInfo : IMessageInfo
	{
		private readonly string _messageID;
		private readonly Hashtable _filterResults = Hashtable.Synchronized(new Hashtable());
		private readonly object _syncRoot = new object();
		private string _filename;
		private string _message;
		private DateTime _createTime = DateTime.Now;
		private long _references = 1;
		private uint _handle;
		private bool _hasHandle;

		public MessageInfo(string filename, string messageID)
		{
			_filename = filename;
			_messageID = messageID;
		}

		public DateTime CreateTime
		{
			set { _createTime = value; }
			get { return _createTime; }
		}

		public string MessageID
		{
			get { return _messageID; }
		}

		/// <summary>The message's text, read from its file on first use; setting it writes the file anew.</summary>
		public string Message
		{
			get
			{
				if (_message == null && !MessageFileStore.LoadMessage(_filename, out _message))
				{
					_message = "";
				}
				return _message;
			}
			set
			{
				_message = value ?? "";
				string message = _message;
				MessageFileStore.SaveMessage(ref message, _filename, message.Length);
				ReleaseHandle();
			}
		}

		public long MessageSize
		{
			get { return Message.Length; }
		}

		public void SetFilterResult(string filterGUID, IFilterResult filterResult)
		{
			_filterResults[filterGUID] = filterResult;
		}

		public IFilterResult GetFilterResult(string filterGUID)
		{
			return _filterResults[filterGUID] as IFilterResult;
		}

		public long AddReference()
		{
			return System.Threading.Interlocked.Increment(ref _references);
		}

		public long ReleaseReference()
		{
			long references = System.Threading.Interlocked.Decrement(ref _references);
			if (references == 0)
			{
				ReleaseHandle();
				if (_filename != null && File.Exists(_filename))
				{
					FileUtilities.DeleteFile(_filename);
				}
			}
			return references;
		}

		/// <summary>The handle of the message's session in the scanning core, opened on first use.</summary>
		public uint GetHandle()
		{
			lock (_syncRoot)
			{
				if (!_hasHandle)
				{
					_hasHandle = SessionHandler.Current.CreateFromMemory(GetContentRaw(), out _handle);
				}
				return _handle;
			}
		}

		public void ReleaseHandle()
		{
			lock (_syncRoot)
			{
				if (_hasHandle)
				{
					SessionHandler.Current.Release(_handle);
					_hasHandle = false;
				}
			}
		}

		public byte[] GetContentRaw()
		{
			return System.Text.Encoding.ASCII.GetBytes(Message);
		}

		/// <summary>Writes the stream's content (a store item's) into the message's file, which then holds the message.</summary>
		public void SaveMessage(ref ADODB.Stream stream)
		{
			long size;
			if (MessageFileStore.SaveMessage(ref stream, _filename, out size))
			{
				_message = null;
				ReleaseHandle();
			}
		}

		public void SaveMessage(ref string message)
		{
			Message = message;
		}

		public void CopyMessage(ref PellaLor.Enterprise.Web.IMail dstMail)
		{
			dstMail.RFC822 = Message;
		}

		/// <summary>The message is held in another file from now on.</summary>
		public void NewFileResource(string filename)
		{
			lock (_syncRoot)
			{
				if (filename != _filename)
				{
					FileUtilities.DeleteFile(_filename);
					_filename = filename;
					_message = null;
					ReleaseHandle();
				}
			}
		}

		public object SyncRoot
		{
			get { return _syncRoot; }
		}

		/// <summary>The message stays in the cache as long again as a new one.</summary>
		public void EnsureNonImminentCacheTimeout()
		{
			_createTime = DateTime.Now;
		}

		/// <summary>Its holder lets the message go (the cache holds its own reference).</summary>
		public void Dispose()
		{
			ReleaseReference();
		}
	}
}
