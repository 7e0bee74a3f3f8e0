using System;
using System.Runtime.Serialization;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Exchange.UserDirectory.ExtendedProperties.ExOleDb
{
	/// <summary>
	/// Represents the settings of a mailbox that is reached through the Exchange OLE DB provider (Exchange 2000/2003):
	/// the paths of the folder its mails are moved to, of its inbox and of its junk e-mail folder, and the junk e-mail
	/// rule's stamp with the state of its retrieval.
	/// </summary>
	[Serializable]
	public sealed class ExchangeUserExtendedPropertiesExOleDb : Settings, IExchangeUserExtendedProperties
	{
		#region constructors, initialization

		/// <summary>
		/// Creates new Exchange specific settings
		/// </summary>
		public ExchangeUserExtendedPropertiesExOleDb()
			: base()
		{
		}

		/// <summary>
		/// Deserializes settings from Serialization Info
		/// </summary>
		/// <param name="info">serialization info</param>
		/// <param name="context">streaming context</param>
		private ExchangeUserExtendedPropertiesExOleDb(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
		#endregion
		#region implementation of PellaLor.Common.Data.Settings abstract class

		public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
		{
			if (version == 1 || version == 2)
			{
				_moveToFolderPath = reader.ReadString(String.Empty);
				_inboxPath = reader.ReadString(String.Empty);
				_junkEmailFolderPath = reader.ReadString(String.Empty);
				_junkEmailMoveStamp = reader.ReadInt32(Int32.MinValue);
				_junkEmailMoveStampDefined = (JunkEmailMoveStampStateEnum)reader.ReadByte((byte)JunkEmailMoveStampStateEnum.Unknown);
			}
			if (version == 2)
			{
				_mailboxUsername = reader.ReadString(String.Empty);
				_mailboxDomain = reader.ReadString(String.Empty);
				_displayName = reader.ReadString(String.Empty);
				_publicFolderPrefixPath = reader.ReadString(String.Empty);
			}
		}

		public override void SerializeObjectDataCallback(SerializationWriter writer)
		{
			// the order of version 1, which DeserializeObjectDataCallback reads
			writer.Write(_moveToFolderPath);
			writer.Write(_inboxPath);
			writer.Write(_junkEmailFolderPath);
			writer.Write(_junkEmailMoveStamp);
			writer.Write((byte)_junkEmailMoveStampDefined);
			// and what version 2 adds
			writer.Write(_mailboxUsername);
			writer.Write(_mailboxDomain);
			writer.Write(_displayName);
			writer.Write(_publicFolderPrefixPath);
		}
		#endregion

		/// <summary>
		/// Gets version of this class
		/// </summary>
		public override uint Version
		{
			get { return VERSION; }
		}

		/// <summary>
		/// Gets and sets the full path of the folder the mails are moved to
		/// </summary>
		public string MoveToFolderPath
		{
			get { return _moveToFolderPath; }
			set { _moveToFolderPath = value; }
		}

		/// <summary>
		/// Gets and sets the full path of the inbox
		/// </summary>
		public string InboxPath
		{
			get { return _inboxPath; }
			set { _inboxPath = value; }
		}

		/// <summary>
		/// Gets and sets the full path of the junk e-mail folder
		/// </summary>
		public string JunkEmailFolderPath
		{
			get { return _junkEmailFolderPath; }
			set { _junkEmailFolderPath = value; }
		}

		/// <summary>
		/// Gets and sets the user name and the domain of the mailbox in the store's paths (file://./backofficestorage/domain/MBX/user)
		/// </summary>
		public string MailboxUsername
		{
			get { return _mailboxUsername; }
			set { _mailboxUsername = value; }
		}

		public string MailboxDomain
		{
			get { return _mailboxDomain; }
			set { _mailboxDomain = value; }
		}

		/// <summary>
		/// Gets and sets the display name of a public folder, and the path its items lie under in the store
		/// </summary>
		public string DisplayName
		{
			get { return _displayName; }
			set { _displayName = value; }
		}

		public string PublicFolderPrefixPath
		{
			get { return _publicFolderPrefixPath; }
			set { _publicFolderPrefixPath = value; }
		}

		/// <summary>
		/// Gets and sets the junk e-mail rule's stamp
		/// </summary>
		public int JunkEmailMoveStamp
		{
			get { return _junkEmailMoveStamp; }
			set { _junkEmailMoveStamp = value; }
		}

		/// <summary>
		/// Gets and sets the state of the retrieval of the junk e-mail rule's stamp
		/// </summary>
		public JunkEmailMoveStampStateEnum JunkEmailMoveStampDefined
		{
			get { return _junkEmailMoveStampDefined; }
			set { _junkEmailMoveStampDefined = value; }
		}

		/// <summary>
		/// Duplicates this settings instance into new one without keeping references
		/// to current instance.
		/// </summary>
		public IExchangeUserExtendedProperties Clone()
		{
			return new ExchangeUserExtendedPropertiesExOleDb()
								{
									MoveToFolderPath = MoveToFolderPath,
									InboxPath = InboxPath,
									JunkEmailFolderPath = JunkEmailFolderPath,
									JunkEmailMoveStamp = JunkEmailMoveStamp,
									JunkEmailMoveStampDefined = JunkEmailMoveStampDefined,
									MailboxUsername = MailboxUsername,
									MailboxDomain = MailboxDomain,
									DisplayName = DisplayName,
									PublicFolderPrefixPath = PublicFolderPrefixPath,
								};
		}

		/// <summary>
		/// Creates textual representation of this class in the form "ExOleDb( MoveToFolderPath=XXX ; InboxPath=XXX ; JunkEmailFolderPath=XXX ; JunkEmailMoveStamp=XXX ; JunkEmailMoveStampDefined=XXX )"
		/// </summary>
		public override string ToString()
		{
			return "ExOleDb( MoveToFolderPath=" + _moveToFolderPath + " ; InboxPath=" + _inboxPath + " ; JunkEmailFolderPath=" + _junkEmailFolderPath + " ; JunkEmailMoveStamp=" + _junkEmailMoveStamp + " ; JunkEmailMoveStampDefined=" + _junkEmailMoveStampDefined + " )";
		}

		#region private and data

		private const uint VERSION = 2;
		private string _mailboxUsername = String.Empty;
		private string _mailboxDomain = String.Empty;
		private string _displayName = String.Empty;
		private string _publicFolderPrefixPath = String.Empty;

		private string _moveToFolderPath = string.Empty;
		private string _inboxPath = string.Empty;
		private string _junkEmailFolderPath = string.Empty;
		private int _junkEmailMoveStamp = Int32.MinValue;
		private JunkEmailMoveStampStateEnum _junkEmailMoveStampDefined = JunkEmailMoveStampStateEnum.Unknown;
		#endregion
	}
}
