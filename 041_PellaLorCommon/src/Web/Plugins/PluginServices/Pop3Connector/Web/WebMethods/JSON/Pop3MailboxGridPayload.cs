/*
 * Builds one page of the POP3 mailbox grid. It filters the stored rows by usergroup, sorts them by
 * the requested column and direction, and copies the requested page into a payload. The payload
 * also reports the total count and whether the caller may edit.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.Web.Controls.Datagrid.JSON;
using PellaLor.Common.PluginService.Pop3Connector.Data.Schemas;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Common.Web.Plugins.PluginServices.Pop3Connector.Web.WebMethods.JSON
{
    public sealed class Pop3MailboxGridPayload : DataGridDataList<Pop3MailboxGridData>
    {
        ///<summary>
        ///Private Fields
        ///</summary>
        private readonly bool _canEdit;
        ///<summary>
        ///Internal Constructors
        ///</summary>
        internal Pop3MailboxGridPayload(bool canEdit)
        {
            _canEdit = canEdit;
        }
        ///<summary>
        ///Overridden Methods From Base Class
        ///</summary>
        protected override JsonAttributeSerializer[] GetAttributeSerializers(JsonWriter writer)
        {
            // Adds CanEdit to the attributes the base list type writes.
            return new JsonAttributeSerializer[]
            {
                writer.CreateAttributeSerializer("CanEdit", _canEdit, true)
            };
        }
        ///<summary>
        ///Internal Methods
        ///</summary>
        internal static Pop3MailboxGridPayload Create(Pop3MailboxGridDataRequest request, bool canEdit, UserList userList, Guid usergroupID)
        {
            List<Pop3MailboxGridData> mailboxList = new List<Pop3MailboxGridData>();
            foreach (UserList.UserRow user in userList.User.Rows)
            {
                // The global usergroup sees every row; any other group sees only rows tagged with
                // its own ID.
                if (usergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID || user.usergroupID == usergroupID)
                {
                    mailboxList.Add(new Pop3MailboxGridData(user));
                }
            }
            mailboxList.Sort(delegate(Pop3MailboxGridData m1, Pop3MailboxGridData m2)
            {
                int result;
                // Column 0 is username, 1 is the server:port text and 2 is the last retrieval
                // time; any other index throws when a comparison runs.
                switch (request.SortColumnIndex)
                {
                    case 0: result = string.Compare(m1.Username, m2.Username, StringComparison.InvariantCulture); break;
                    case 1: result = string.Compare(m1.RemoteServer, m2.RemoteServer, StringComparison.InvariantCulture); break;
                    case 2: result = m1.LastRetrieval.CompareTo(m2.LastRetrieval); break;
                    default: throw new ArgumentOutOfRangeException("Invalid sort column index");
                }
                // Descending order negates the ascending result.
                return request.SortDirection == SortDirectionEnum.Descending ? -result : result;
            });
            {
                int pageNumber = request.PageNumber;
                // PageSize -1 returns every row; otherwise both indexes are clamped to the count.
                // With 25 rows and PageSize 10, page 3 gives 20 to 25, which is five rows, and
                // page 4 gives 25 to 25, an empty page. The page number is expected to be 1 or
                // more.
                int startIndex = (request.PageSize != -1) ? Math.Min((pageNumber - 1) * request.PageSize, mailboxList.Count) : 0;
                int endIndex = (request.PageSize != -1) ? Math.Min(pageNumber * request.PageSize, mailboxList.Count) : mailboxList.Count;
                Pop3MailboxGridPayload result = new Pop3MailboxGridPayload(canEdit);
                // TotalCount is the filtered count before paging, so the grid can size its pager.
                result.TotalCount = mailboxList.Count;
                result.PageNumber = request.PageNumber;
                result.Data = new Pop3MailboxGridData[endIndex - startIndex];
                mailboxList.CopyTo(startIndex, result.Data, 0, endIndex - startIndex);
                return result;
            }
        }
    }
}
