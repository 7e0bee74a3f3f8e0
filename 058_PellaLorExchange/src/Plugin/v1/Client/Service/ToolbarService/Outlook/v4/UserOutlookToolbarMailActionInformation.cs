/*
 * Carries the identifying data for one mail item acted on from the Outlook toolbar and turns a
 * list of such items into one pipe-separated string and back. The string is the item count in
 * decimal, then seven hex-encoded fields per item, each followed by '|'. Hex encoding keeps '|'
 * out of the field data, and a marker string stands in for a null subject or public-folder ID.
 * Instances are read-only once constructed.
 */
using System.Collections.Generic;
using System.Text;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4
{
    public sealed class UserOutlookToolbarMailActionInformation
    {
        /// <summary>
        /// Marker written in place of a null subject, source folder ID or destination folder ID; on
        /// parsing, a field equal to this text is turned back into null.
        /// </summary>
        private const string NULL_REFERENCE_STRING = "$[NULL]$";

        private readonly string _entryID;

        private readonly string _subject;

        private readonly string _messageID;

        private readonly byte[] _searchKey;

        private readonly string _sourcePublicFolderEntryId;

        private readonly string _destinationPublicFolderEntryId;

        private readonly bool _isPstUnicode;

        #region -- Constructor --

        private UserOutlookToolbarMailActionInformation()
        {
        }

        /// <summary>
        /// The search key array is stored as given, so later changes made through the caller's
        /// reference are visible through SearchKey.
        /// </summary>
        public UserOutlookToolbarMailActionInformation(string entryID, string subject, string messageID, byte[] searchKey, string sourcePublicFolderEntryId, string destinationPublicFolderEntryId, bool isPstUnicode)
        {
            _entryID = entryID;

            _subject = subject;

            _messageID = messageID;

            _searchKey = searchKey;

            _sourcePublicFolderEntryId = sourcePublicFolderEntryId;

            _destinationPublicFolderEntryId = destinationPublicFolderEntryId;

            _isPstUnicode = isPstUnicode;
        }

        #endregion

        #region -- Properties --

        public string EntryID
        {
            get { return _entryID; }
        }

        public string Subject
        {
            get { return _subject; }
        }

        public string MessageID
        {
            get { return _messageID; }
        }

        public byte[] SearchKey
        {
            get { return _searchKey; }
        }

        public string SourcePublicFolderEntryId
        {
            get
            {
                return _sourcePublicFolderEntryId;
            }
        }

        public string DestinationPublicFolderEntryId
        {
            get
            {
                return _destinationPublicFolderEntryId;
            }
        }

        public bool IsPstUnicode
        {
            get
            {
                return _isPstUnicode;
            }
        }

        #endregion

        #region -- Methods --

        /// <summary>
        /// For one item the output is "1|" followed by seven hex tokens, each ending in '|', which
        /// is the exact shape ParseMailActionInformation expects.
        /// </summary>
        public static string FormatMailActionInformation(List<UserOutlookToolbarMailActionInformation> list)
        {
            StringBuilder str = new StringBuilder(512);

            int lc = list.Count;
            // The count is written in plain decimal, not in hex, because the parser reads it with
            // int.TryParse.
            str.Append(lc);
            str.Append('|');

            for (int i = 0; i != lc; i++)
            {
                UserOutlookToolbarMailActionInformation muid = list[i];

                // Only the subject and the two folder IDs get the null marker, so EntryID and
                // MessageID must not be null; Encoding.GetBytes throws on a null string.
                string subStr = PellaLor.Common.Conversion.ConvertToHexString(Encoding.UTF8.GetBytes(muid.EntryID));
                str.Append(subStr);
                str.Append('|');

                subStr = PellaLor.Common.Conversion.ConvertToHexString(Encoding.UTF8.GetBytes(muid.Subject == null ? NULL_REFERENCE_STRING : muid.Subject));
                str.Append(subStr);
                str.Append('|');

                subStr = PellaLor.Common.Conversion.ConvertToHexString(Encoding.UTF8.GetBytes(muid.MessageID));
                str.Append(subStr);
                str.Append('|');

                // The search key is already bytes, so it is hex-encoded directly without a UTF-8
                // step.
                subStr = PellaLor.Common.Conversion.ConvertToHexString(muid.SearchKey);
                str.Append(subStr);
                str.Append('|');

                subStr = PellaLor.Common.Conversion.ConvertToHexString(Encoding.UTF8.GetBytes((muid.SourcePublicFolderEntryId == null ? NULL_REFERENCE_STRING : muid.SourcePublicFolderEntryId)));
                str.Append(subStr);
                str.Append('|');

                subStr = PellaLor.Common.Conversion.ConvertToHexString(Encoding.UTF8.GetBytes((muid.DestinationPublicFolderEntryId == null ? NULL_REFERENCE_STRING : muid.DestinationPublicFolderEntryId)));
                str.Append(subStr);
                str.Append('|');

                // The flag is written as its ToString text, "True" or "False", and then
                // hex-encoded like the other fields.
                subStr = PellaLor.Common.Conversion.ConvertToHexString(Encoding.UTF8.GetBytes(muid.IsPstUnicode.ToString()));
                str.Append(subStr);
                str.Append('|');
            }

            return str.ToString();
        }

        internal static List<UserOutlookToolbarMailActionInformation> ParseMailActionInformation(string str)
        {
            // Empty tokens are kept so an empty field stays in place; the empty token after the
            // trailing '|' is never read by the loop below.
            var split = str.Split(new[] { '|' }, System.StringSplitOptions.None);

            int lc;
            // A count of zero or a first token that is not a number gives an empty list.
            if (int.TryParse(split[0], out lc) && 0 != lc)
            {
                var returnList = new List<UserOutlookToolbarMailActionInformation>(lc);

                // Turns the item count into the number of field tokens, seven per item; with 2
                // items the loop reads split[1] through split[14].
                lc *= 7;

                for (int i = 0; i != lc;)
                {
                    // Pre-increment skips the count token at split[0], so the first field read is
                    // split[1], and after the seventh field i lands exactly on a multiple of 7.
                    string entryID = PellaLor.Common.Conversion.ConvertHexToString(split[++i]);
                    string subject = PellaLor.Common.Conversion.ConvertHexToString(split[++i]);
                    string messageID = PellaLor.Common.Conversion.ConvertHexToString(split[++i]);
                    var searchKey = PellaLor.Common.Conversion.ConvertHexToBytes(split[++i]);
                    string sourcePublicFolderEntryId = PellaLor.Common.Conversion.ConvertHexToString(split[++i]);
                    string destinationPublicFolderEntryId = PellaLor.Common.Conversion.ConvertHexToString(split[++i]);
                    bool isPstUnicode;
                    // If the decoded text is not "True" or "False", TryParse fails and the flag
                    // stays false.
                    bool.TryParse(PellaLor.Common.Conversion.ConvertHexToString(split[++i]), out isPstUnicode);

                    // Converts the marker back to null, undoing the substitution made in
                    // FormatMailActionInformation.
                    if (subject == NULL_REFERENCE_STRING)
                    {
                        subject = null;
                    }

                    if (sourcePublicFolderEntryId == NULL_REFERENCE_STRING)
                    {
                        sourcePublicFolderEntryId = null;
                    }

                    if (destinationPublicFolderEntryId == NULL_REFERENCE_STRING)
                    {
                        destinationPublicFolderEntryId = null;
                    }
                    
                    returnList.Add(new UserOutlookToolbarMailActionInformation(entryID, subject, messageID, searchKey, sourcePublicFolderEntryId, destinationPublicFolderEntryId, isPstUnicode));
                }

                return returnList;
            }

            return new List<UserOutlookToolbarMailActionInformation>(0);
        }

        #endregion
    }
}
