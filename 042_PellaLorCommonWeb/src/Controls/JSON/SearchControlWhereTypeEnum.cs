/*
 * Lists the match kinds a search control uses, each a distinct power of two.
 */
namespace PellaLor.Common.Web.Controls.JSON
{
	public enum SearchControlWhereTypeEnum
	{
		Equals = 1,

		StartsWith = 2,

		EndsWidth = 4,

		Contains = 8
	}
}
