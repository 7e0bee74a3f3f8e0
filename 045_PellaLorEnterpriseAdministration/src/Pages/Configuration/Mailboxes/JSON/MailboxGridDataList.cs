/*
 * Builds one page of mailbox grid rows from a plugin user list. The first Create sorts the users
 * by the request's sort column and direction. When there are search results, it also moves to the
 * page that holds the first hit. The second Create then cuts that page out and wraps each user as
 * a MailboxGridData row. The instance also records the total count, the page number, the edit
 * right and the search result list. CanEdit and the search result list are written as extra JSON
 * attributes next to the base grid data.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Web.Controls.Datagrid.JSON;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Mailboxes.JSON
{
	public sealed class MailboxGridDataList : DataGridDataList<MailboxGridData>
	{
		public bool CanEdit
		{
			get;
			set;
		}

		public List<Guid> MailboxGuidSearchResultList
		{
			get;
			set;
		}

		/// <summary>
		/// Sorting happens before any paging, so page boundaries follow the requested order. A sort
		/// column index outside 0 to 4 throws ArgumentOutOfRangeException from inside the comparer
		/// while Sort runs.
		/// </summary>
		internal static MailboxGridDataList Create( PluginUserList userList, MailboxGridDataRequest ddr, 
			bool canEdit, List<Guid> mailboxGuidSearchResultList )
		{		
			userList = new PluginUserList( userList );
			userList.Sort( delegate( IPluginUser u1, IPluginUser u2 )
			{
				int result;

				switch( ddr.SortColumnIndex )
				{
					case 0:
						// Masking with Enabled keeps only that flag. Users are therefore ordered
						// by enabled or not, and other state bits do not split the groups.
						UserStateEnum us1 = u1.UserState & UserStateEnum.Enabled;
						UserStateEnum us2 = u2.UserState & UserStateEnum.Enabled;
						result = us1.CompareTo( us2 );
						break;

					case 1:
						UserStateEnum st1 = u1.UserState & UserStateEnum.Stealth;
						UserStateEnum st2 = u2.UserState & UserStateEnum.Stealth;
						result = st1.CompareTo( st2 );
						break;

					case 2:
						result = String.Compare( u1.Username , u2.Username , StringComparison.CurrentCultureIgnoreCase );
						break;

					case 3:
						result = String.Compare( u1.Name, u2.Name, StringComparison.CurrentCultureIgnoreCase );
						break;

					case 4:
						result = String.Compare( u1.PrimarySMTPAddress , u2.PrimarySMTPAddress , StringComparison.CurrentCultureIgnoreCase );
						break;

					default:
						throw new ArgumentOutOfRangeException( "Invalid sort column index" );
				}

				// Negating flips ascending into descending, and equal pairs stay at 0.
				if( ddr.SortDirection == SortDirectionEnum.Descending )
					result *= -1;

				return result;
			});

			int pageNumber = ddr.PageNumber;


			// The page jump happens only for an All search with a paged request and at least one
			// hit. For example, a first hit at index 23 with page size 10 gives 23 / 10 + 1 = page
			// 3. If the hit is not in the list, the requested page is kept.
			if( mailboxGuidSearchResultList != null && mailboxGuidSearchResultList.Count != 0
				&& ddr.PageNumber != -1
				&& ddr.SearchResultType == SearchResultTypeEnum.All )
			{
				Guid mguid = mailboxGuidSearchResultList[ 0 ];
				for( int i = 0; i != userList.Count; i++ )
				{
					if( userList[ i ].UniqueID == mguid )
					{
						pageNumber = i / ddr.PageSize + 1;
						break;
					}
				}
			}

			return Create( userList, ddr, canEdit, mailboxGuidSearchResultList, pageNumber );
		}

		private static MailboxGridDataList Create( PluginUserList userList, MailboxGridDataRequest ddr, bool canEdit, 
			List<Guid> mailboxGuidSearchResultList, int pageNumber )
		{
			// A page size of -1 means no paging, so the whole list is returned. The start index is
			// clamped to the count so that a page past the end cannot index out of range. For
			// example, page 1 at size 10 starts at 0.
			int startIndex = ddr.PageSize != -1 ? Math.Min( ( pageNumber - 1) * ddr.PageSize, userList.Count ) : 0;
			// The last page is cut at the list end, e.g. 23 mailboxes, size 10, page 3 gives
			// indexes 20 to 22. A page past the end has both indexes at the list end and is empty.
			int endIndex = ddr.PageSize != -1 ? Math.Min( pageNumber * ddr.PageSize, userList.Count ) : userList.Count;


            MailboxGridDataList mailboxList = new MailboxGridDataList();
            mailboxList.CanEdit = canEdit;
            mailboxList.TotalCount = userList.Count;
            mailboxList.PageNumber = pageNumber;
            mailboxList.MailboxGuidSearchResultList = mailboxGuidSearchResultList;

            // The array is sized to the page slice exactly, so an empty page yields an empty array
            // rather than null.
            mailboxList.Data = new MailboxGridData[endIndex - startIndex];


			int r = 0;
			for( int o = startIndex; o < endIndex; o++ )
			{
                mailboxList.Data[ r ] = new MailboxGridData( userList[ o ], ddr.IncludePolicyGuid );	
				r++;
			}

            return mailboxList;
		}

		/// <summary>
		/// The two attributes are added on top of whatever the base grid list serializes.
		/// </summary>
		protected override JsonAttributeSerializer[] GetAttributeSerializers( JsonWriter writer )
		{
			return new JsonAttributeSerializer[] {
				writer.CreateAttributeSerializer( "CanEdit", CanEdit, true ),
				writer.CreateAttributeSerializer( "MailboxGuidSearchResultList", MailboxGuidSearchResultList, true )
			};
		}
	}
}
