/*
 * Serves toolbar requests over EWS: it turns client-side message identifiers (OWA IDs,
 * conversation IDs or Outlook entry IDs) into EWS IDs through the injected interaction object,
 * then fetches the mails, and it also resolves a user's primary folder. Every call uses the user
 * and interaction object set in the constructor. Dispose sets both to null, so the instance must
 * not be used after disposal.
 */
using System;
using System.Collections.Generic;
using PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS;
using PellaLor.Exchange.Platform.Exchange.Server.Operations;
using PellaLor.Common;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Exchange.UserDirectory;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Operations.EWS
{
	/// <summary>
	/// Implements IToolbarServiceOperations.
	/// </summary>
	internal sealed class ToolbarOperationsEWS : ExDisposable, IToolbarServiceOperations
	{
		private IExchangeUser _user;
		private IEWSInteraction _interactionObject;

		private ToolbarOperationsEWS()
		{
		}

		internal ToolbarOperationsEWS(IExchangeUser user, IEWSInteraction interactionOject)
		{
			_user = user;
			_interactionObject = interactionOject;
		}

		#region IToolbarServiceOperations Members

		public AutoDisposableList<IMailboxMail> GetMessagesFromOWAIDs(string folderID, string[] msgIDs, bool isConversationId)
		{
			// The converted array replaces the input. A null or empty result counts as a
			// conversion failure and is thrown below, rather than returned as an empty list.
			msgIDs = _interactionObject.ConvertOWAidToEWSid(_user, msgIDs);
			if (msgIDs != null && msgIDs.Length > 0)
			{
				if (!isConversationId)
				{
					return _interactionObject.GetMails(msgIDs, true);
				}
				else
				{
					// Conversation IDs fetch mails per conversation instead of per message.
					return _interactionObject.GetMailsFromConversationIDs(msgIDs, true);
				}
			}
			else
			{
				throw new Exception("ToolbarOperationsEWS.GetMessagesFromOWAIDs() ; Failed to convert OWAIDs");
			}
		}

		public AutoDisposableList<IMailboxMail> GetMessagesFromOutlookEntryIDs(string[] entryIDs, string[] publicFolderEntryIDs)
		{
			// Unlike the OWA path, the conversion result goes straight to GetMails without a null
			// or empty check.
			entryIDs = _interactionObject.ConvertOutlookEntryidToEWSid(_user, entryIDs, publicFolderEntryIDs);
			return _interactionObject.GetMails(entryIDs, true);
		}

		public AutoDisposableList<IMailboxMail> GetMessagesFromOutlookEntryIDs(List<Outlook.v4.UserOutlookToolbarMailActionInformation> mailInformationList
			, MailboxFolderTypeEnum folderType, bool searchDeep)
		{
			// Flattens the list into two parallel arrays, so entryIDs[i] and pfEntryIDs[i] always
			// describe the same mail. The converter receives both arrays together.
			int len = mailInformationList.Count;

			// Construct entry ID arrays
			string[] entryIDs = new string[len];
			string[] pfEntryIDs = new string[len];

			for (int i = 0; i != len; i++)
			{
				entryIDs[i] = mailInformationList[i].EntryID;
				pfEntryIDs[i] = mailInformationList[i].SourcePublicFolderEntryId;
			}

			return GetMessagesFromOutlookEntryIDs(entryIDs, pfEntryIDs);
		}


		public PellaLor.Exchange.Platform.Exchange.Server.Operations.IMailboxFolder GetPrimaryFolderForUser()
		{
			IMailboxFolder primaryFolder = null;

			try
			{
                // Public folder users resolve to their public folder and all other users to their
                // Inbox. The second out value from GetPublicFolder is discarded.
                if (_user.UserType == Common.UserDirectory.UserTypeEnum.PublicFolder)
                {
                    // Use the public folder object
                    string _;
                    _interactionObject.GetPublicFolder(_user, out primaryFolder, out _);
                }
                else
                {
                    // Use the inbox
                    primaryFolder = _interactionObject.GetFolder(MailboxFolderTypeEnum.Inbox);
                }

                // Check
                if (primaryFolder == null)
                {
                    throw new Exception("ToolbarService :: GetPrimaryFolderForUser :: Unable to retrieve primary folder for user \"" + this._user.Username + "\"");
                }
            }
			catch (Exception)
			{
				// Any failure, including the null-folder exception thrown above, is swallowed
				// here. Callers therefore get null instead of an exception and must check for it.
				if (primaryFolder != null)
				{
					primaryFolder.Dispose();
					primaryFolder = null;
				}
			}

			return primaryFolder;
		}

		#endregion

		/// <summary>
		/// Disposes the interaction object passed to the constructor, so that object is owned by
		/// this instance from then on. The user is only dropped, not disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (this._interactionObject != null)
			{
				_interactionObject.Dispose();
				_interactionObject = null;
			}

			_user = null;
		}
	}
}
