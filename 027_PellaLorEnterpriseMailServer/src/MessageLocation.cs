using System;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.MailServer
{
	/// <summary>
	/// Identifies the location of a message and the user it belongs to.
	/// </summary>

	internal struct MessageLocation
	{
		private string _messageURI;
		private string _messageID;
		private IUser _user;

		/// <summary>
		/// Gets the URI of the message. 
		/// </summary>
		
		public string MessageURI
		{
			get { return _messageURI; }
		}


        /// <summary>
        /// Gets the MIME ID of a message
        /// </summary>
		
		public string MessageID
		{
			get { return _messageID; }
		}

        /// <summary>
        /// Gets the user associated with a message.
        /// </summary>

		public IUser User
		{
			get { return _user; }
		}

        /// <summary>
        /// Initializes a new instance of the MessageLocation struct.
        /// </summary>
        /// <param name="uniqueUserID">User unique ID</param>
        /// <param name="messageURI">message URI</param>
        /// <param name="messageID">message ID</param>

		public MessageLocation(string uniqueUserID, string messageURI, string messageID)
		{
			_messageURI = messageURI;
			_messageID = messageID;
			// The user is null when the directory does not know the ID.
			_user = EngineBase.Current.UserDirectory.GetUserFromUniqueID(uniqueUserID);
		}

        /// <summary>
        /// Initializes a new instance of the MessageLocation struct.
        /// </summary>
        /// <param name="messageURI">message URI</param>
        /// <param name="messageID">message ID</param>

		public MessageLocation(string messageURI, string messageID)
		{
			_messageURI = messageURI;
			_messageID = messageID;
			_user = null;

			string mailboxName = "";
			string domainName = "";

			string[] pathElements= messageURI.Split('/');

			// Element 5 is compared without regard to case.
			bool isPublicFolder = string.Compare(pathElements[5], "Public Folders", true) == 0;
       

			// This is a public folder, so determine the user based on the URI 
			// and not the friendly name. The problem is that we cannot distinguish
			// from which domain the items has been retrieved.
			// The message URI has following format:
			// "http://<server>/public/<account>/<public folders>/<folder1 >/../<folderN>/<messageID>}"
			if (!isPublicFolder) 
			{

				ExchangePathHelper.ExtractUserDetailsFromString( _messageURI, out mailboxName, out domainName );
				// The user is looked up from the mailbox and domain taken from the URI.
				_user = EngineBase.Current.UserDirectory[ mailboxName, domainName, USER_TYPE.PUBLIC_FOLDER ];

			}
			else 
			{
               // The text before the last '/' is the folder path and the text after it is the
               // message name.
               int sep = messageURI.LastIndexOf('/');
                if (sep != -1)
                {
                    _user = EngineBase.Current.UserDirectory.GetUserFromPublicFolderPath(messageURI.Substring(0, sep));
                }

			}

		}
	}
}
