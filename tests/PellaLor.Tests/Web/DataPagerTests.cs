using System.Web.UI.WebControls;
using PellaLor.Common.Web.Controls.Data;
using Xunit;

namespace PellaLor.Tests.Web
{
	/// <summary>
	/// The data grids' pager: the pages it links (a window of at most ten around the current one) and the page a click reports.
	/// </summary>
	public class DataPagerTests
	{
		[Theory]
		[InlineData(1, 3, 1, 3)]
		[InlineData(1, 25, 1, 10)]
		[InlineData(12, 25, 7, 16)]
		[InlineData(25, 25, 16, 25)]
		[InlineData(40, 25, 16, 25)]
		public void TheLinkedPagesAreAWindowAroundTheCurrentPage(int current, int pageCount, int first, int last)
		{
			int f;
			int l;
			DataPager.GetPageRange(current, pageCount, out f, out l);
			Assert.Equal(first, f);
			Assert.Equal(last, l);
		}

		[Fact]
		public void AClickReportsItsPageNumberAndPagesOutsideTheGridAreIgnored()
		{
			DataPager pager = new DataPager();
			pager.PageCount = 5;
			string reported = null;
			pager.Command += delegate(object sender, CommandEventArgs e) { reported = (string)e.CommandArgument; };

			pager.RaisePostBackEvent("6");
			pager.RaisePostBackEvent("0");
			pager.RaisePostBackEvent("x");
			Assert.Null(reported);

			pager.RaisePostBackEvent("3");
			Assert.Equal("3", reported);
		}
	}
}
