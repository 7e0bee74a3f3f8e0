using System;
using System.Runtime.Serialization;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Exchange.UserDirectory.ExtendedProperties.EWS
{

	/// <summary>
	/// Represents an Exchange Web services (EWS) specific user settings to move messages
	/// from inbox to folders.
	/// </summary>
	[Serializable]
	public sealed class ExchangeUserExtendedPropertiesEWS : Settings, IExchangeUserExtendedProperties
	{
		#region constructors, initialization

		/// <summary>
		/// Creates new Exchange specific settings
		/// </summary>
		public ExchangeUserExtendedPropertiesEWS()
			: base()
		{
		}

		/// <summary>
		/// Deserializes settings from Serialization Info
		/// </summary>
		/// <param name="info">serialization info</param>
		/// <param name="context">streaming context</param>
		private ExchangeUserExtendedPropertiesEWS(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
		#endregion
		#region implementation of PellaLor.Common.Data.Settings abstract class

		/// <expdoc />
		/// <exbugs />
		public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
		{
			// Unknown versions read nothing and leave every field at its default. Stream order is
			// fixed per version and must match what was written for it.
			switch (version)
			{
				// latest serialization version (starting with PellaLor for Exchange 5.3)
				case 5:
					_moveToFolderID = reader.ReadString(String.Empty);
					_moveToFolderParentID = reader.ReadString(String.Empty);
					// Int32.MinValue marks a stamp that was never read or set.
					_junkEmailMoveStamp = reader.ReadInt32(Int32.MinValue);
					_junkEmailMoveStampDefined = reader.ReadBoolean(false);
					_publicFolderEntryID = reader.ReadString(String.Empty);
					break;
				// serialization version used in PellaLor for Exchange 5.2
				case 4:
					_moveToFolderID = reader.ReadString(String.Empty);
					_moveToFolderParentID = reader.ReadString(String.Empty);
					_junkEmailMoveStamp = reader.ReadInt32(Int32.MinValue);
					_junkEmailMoveStampDefined = reader.ReadBoolean(false);
					_publicFolderEntryID = reader.ReadString(String.Empty);
					// Version 4 stored one extra trailing string; it is read and discarded only to
					// keep the stream position right.
					reader.ReadString(String.Empty);
					break;
				// serialization version used in PellaLor for Exchange 5.1
				case 3:
					_moveToFolderID = reader.ReadString(String.Empty);
					_moveToFolderParentID = reader.ReadString(String.Empty);
					_junkEmailMoveStamp = reader.ReadInt32(Int32.MinValue);
					_junkEmailMoveStampDefined = reader.ReadBoolean(false);
					_publicFolderEntryID = reader.ReadString(String.Empty);
					break;
				// serialization version used in PellaLor for Exchange 2010 or PellaLor for Exchange 5.0 beta
				case 2:
					_moveToFolderID = reader.ReadString(String.Empty);
					_moveToFolderParentID = reader.ReadString(String.Empty);
					_junkEmailMoveStamp = reader.ReadInt32(Int32.MinValue);
					_junkEmailMoveStampDefined = reader.ReadBoolean(false);
					break;
				// serialization version used in PellaLor for Exchange 2007
				case 1:
					_moveToFolderID = reader.ReadString(String.Empty);
					_moveToFolderParentID = reader.ReadString(String.Empty);
					break;
			}
		}

		/// <expdoc />
		/// <exbugs />
		public override void SerializeObjectDataCallback(SerializationWriter writer)
		{
			// allways serialize version 5 (PellaLor for Exchange 5.3) of class we are saving here - remember to update accordingly constructor when storing new members !!!
			writer.Write(_moveToFolderID);
			// The write order must match case 5 of DeserializeObjectDataCallback; a new field
			// needs a new version and a new case.
			writer.Write(_moveToFolderParentID);
			writer.Write(_junkEmailMoveStamp);
			writer.Write(_junkEmailMoveStampDefined);
			writer.Write(_publicFolderEntryID);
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
		/// Gets and sets the MoveToFolderID
		/// </summary>
		public string MoveToFolderID
		{
			get { return _moveToFolderID; }
			set { _moveToFolderID = value; }
		}

		/// <summary>
		/// Gets and sets the folder ID of folder containing moveToFolder
		/// </summary>
		public string MoveToFolderParentID
		{
			get { return _moveToFolderParentID; }
			set { _moveToFolderParentID = value; }
		}

		/// <summary>
		/// Gets and sets the time stamp of when the move to folder was last set
		/// </summary>
		public int JunkEmailMoveStamp
		{
			get { return _junkEmailMoveStamp; }
			set { _junkEmailMoveStamp = value; }
		}

		/// <summary>
		/// Gets and sets whether the junk email move stamp has been set
		/// </summary>
		public bool JunkEmailMoveStampDefined
		{
			get { return _junkEmailMoveStampDefined; }
			set { _junkEmailMoveStampDefined = value; }
		}

		/// <summary>
		/// Gets and sets the MAPI EntryID of the public folder 
		/// </summary>
		public string PublicFolderEntryID
		{
			get { return _publicFolderEntryID; }
			set
			{
				// Entry IDs are kept in upper case so comparisons don't depend on case; null is
				// stored as is.
				if (value != null)
				{
					value = value.ToUpperInvariant();
				}
				_publicFolderEntryID = value;
			}
		}

		/// <summary>
		/// Duplicates this settings instance into new one without keeping references
		/// to current instance.
		/// </summary>
		public IExchangeUserExtendedProperties Clone()
		{
			// All members are strings, an int or a bool, so the copy shares no mutable state; the
			// public folder ID passes through the upper-casing setter again.
			return new ExchangeUserExtendedPropertiesEWS()
								{
									MoveToFolderID = MoveToFolderID,
									MoveToFolderParentID = MoveToFolderParentID,
									JunkEmailMoveStamp = JunkEmailMoveStamp,
									JunkEmailMoveStampDefined = JunkEmailMoveStampDefined,
									PublicFolderEntryID = PublicFolderEntryID,
								};
		}

		/// <summary>
		/// Creates textual representation of this class in the form "EWS( MoveToFolderID=XXX ; MoveToFolderParentID=XXX ; JunkEmailMoveStamp=XXX ; JunkEmailMoveStampDefined=XXX ; PublicFolderEntryID=XXX )"
		/// </summary>
		public override string ToString()
		{
			return "EWS( MoveToFolderID=" + _moveToFolderID + " ; MoveToFolderParentID=" + _moveToFolderParentID + " ; JunkEmailMoveStamp=" + _junkEmailMoveStamp + " ; JunkEmailMoveStampDefined=" + _junkEmailMoveStampDefined + " ; PublicFolderEntryID=" + _publicFolderEntryID + " )";
		}

		#region private and data

		private const uint VERSION = 5;

		private bool _junkEmailMoveStampDefined;

		private string _moveToFolderID = string.Empty;
		private string _moveToFolderParentID = string.Empty;
		private int _junkEmailMoveStamp = Int32.MinValue;
		private string _publicFolderEntryID = string.Empty;
		#endregion
	}
}
