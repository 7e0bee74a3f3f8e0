/*
 * Turns a full list of user groups into one sorted page of datagrid data. Create sorts by the
 * requested column and direction, slices out the requested page, and records the total count and
 * page number. The user directory type is carried along and written as an extra JSON attribute.
 */
using System;
using System.Collections.Generic;

using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Controls.Datagrid.JSON;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web;

using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Usergroups.JSON
{
	public sealed class UsergroupGridDataList : DataGridDataList<IUsergroup>
	{
		private readonly UserDirectoryTypeEnum _userDirectoryType;

		/// <summary>
		/// Private, so instances come only from Create.
		/// </summary>
		private UsergroupGridDataList(UserDirectoryTypeEnum userDirectoryType)
		{
			_userDirectoryType = userDirectoryType;
		}

		internal static UsergroupGridDataList Create(List<IUsergroup> usergroupList, UserDirectoryTypeEnum userDirectoryType, DataGridDataRequest ddr)
		{
			// List.Sort reorders the caller's list in place. Column 0 sorts by name, column 1 by
			// company name and column 2 by system from-address, all with culture-invariant
			// comparison in which null sorts before any string.
			usergroupList.Sort(delegate(IUsergroup u1, IUsergroup u2)
			{
				int result;
				switch (ddr.SortColumnIndex)
				{
					case 0:
						result = string.Compare(u1.Name, u2.Name, StringComparison.InvariantCulture);
						break;
					case 1:
						result = string.Compare(u1.CompanyName, u2.CompanyName, StringComparison.InvariantCulture);
						break;
					case 2:
						result = string.Compare(u1.SystemFromAddress, u2.SystemFromAddress, StringComparison.InvariantCulture);
						break;
					default:
						// Sort wraps this exception in an InvalidOperationException. With fewer
						// than two groups the comparison never runs, so an invalid index goes
						// unnoticed.
						throw new ArgumentOutOfRangeException("Invalid sort column index");
				}

				// Any direction other than ASC reverses the order by negating the comparison
				// result.
				if (ddr.SortDirection != SortDirectionEnum.ASC)
				{
					return result * -1;
				}

				return result;
			});

			// A PageSize of -1 returns every row. PageNumber is 1-based: with PageSize 10 and 25
			// groups, page 3 covers indices 20 to 24. A page past the end gives an empty page.
			int startIndex = (ddr.PageSize != -1) ? Math.Min((ddr.PageNumber - 1) * ddr.PageSize, usergroupList.Count) : 0;
			int endIndex = (ddr.PageSize != -1) ? Math.Min(ddr.PageNumber * ddr.PageSize, usergroupList.Count) : usergroupList.Count;

			UsergroupGridDataList uldl = new UsergroupGridDataList(userDirectoryType);
			// TotalCount is the size of the whole list, not of the page, so the grid can work out
			// how many pages exist.
			uldl.TotalCount = usergroupList.Count;
			uldl.PageNumber = ddr.PageNumber;
			// The array is sized to endIndex minus startIndex, and the loop below copies the
			// slice, in sorted order, into positions starting at zero.
			uldl.Data = new IUsergroup[endIndex - startIndex];

			int index = 0;
			for (int i = startIndex; i < endIndex; ++i)
			{
				uldl.Data[index] = usergroupList[i];
				++index;
			}

			return uldl;
		}

		/// <summary>
		/// Contributes one extra attribute, UserDirectoryType, written as the integer value of the
		/// enum.
		/// </summary>
		protected override JsonAttributeSerializer[] GetAttributeSerializers(JsonWriter writer)
		{
			return new JsonAttributeSerializer[] {
				writer.CreateAttributeSerializer("UserDirectoryType", (int)_userDirectoryType)
			};
		}
	}
}
