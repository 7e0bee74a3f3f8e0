using System;
using System.Linq;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Enterprise.Data.Statistics;
using Xunit;

namespace PellaLor.Tests.Enterprise
{
	public class PeriodStatisticsTests
	{
		private static readonly Guid SenderFilter = new Guid("{11111111-0000-0000-0000-000000000001}");
		private static readonly Guid ContentFilter = new Guid("{11111111-0000-0000-0000-000000000002}");

		private static PeriodStatistics Counts(DateTime hour, Guid filter, long processed, long blocked)
		{
			return new PeriodStatistics(hour, processed, blocked, 0, 0, 0, 0, 0, 0, 0, filter, Guid.Empty, Guid.Empty,
				MailDirectionEnum.Inbound, MailFilterLicenseTypeRequiredEnum.AnyFilter);
		}

		[Fact]
		public void ProcessedMailCountsAreReadBackAsAPeriodList()
		{
			DateTime nine = new DateTime(2026, 12, 1, 9, 0, 0, DateTimeKind.Utc);
			DateTime ten = nine.AddHours(1);
			PeriodStatisticsList list = new PeriodStatisticsList();
			list.Add(Counts(ten, SenderFilter, 7, 2));
			list.Add(Counts(nine, SenderFilter, 10, 3));
			list.Add(Counts(nine, ContentFilter, 10, 1));
			// the total row of a period (no filter) is not summed into the filters' counts again
			list.Add(Counts(nine, Guid.Empty, 10, 4));

			PeriodStatisticsList periods = list.ConcatByTimeperiod();

			Assert.Equal(new[] { nine, ten }, periods.Select(p => p.TimeStamp).ToArray());
			Assert.Equal(20, periods[0].Processed);
			Assert.Equal(4, periods[0].Blocked);
			Assert.Equal(7, periods[1].Processed);

			PeriodStatistics total = PeriodStatisticsList.CreateTotalStatistics(list, nine, Guid.Empty, MailDirectionEnum.Inbound);
			Assert.Equal(10, total.Processed);
			Assert.Equal(4, total.Blocked);
		}

		[Fact]
		public void ATotalRowAfterTwoFilterRowsIsNotSummedIntoThePeriod()
		{
			DateTime nine = new DateTime(2026, 12, 1, 9, 0, 0, DateTimeKind.Utc);
			PeriodStatisticsList list = new PeriodStatisticsList();
			list.Add(Counts(nine, SenderFilter, 10, 3));
			list.Add(Counts(nine, ContentFilter, 10, 1));
			list.Add(Counts(nine, Guid.Empty, 10, 4));

			PeriodStatistics period = Assert.Single(list.ConcatByTimeperiod());

			Assert.Equal(20, period.Processed);
			Assert.Equal(4, period.Blocked);
		}

		[Fact]
		public void RowsOfOneFilterInOnePeriodAreGroupedAndTheListSelectsByFilterAndTime()
		{
			DateTime nine = new DateTime(2026, 12, 1, 9, 0, 0, DateTimeKind.Utc);
			PeriodStatisticsList list = new PeriodStatisticsList();
			list.Add(Counts(nine, SenderFilter, 4, 1));
			list.Add(Counts(nine.AddMinutes(30), SenderFilter, 6, 2));
			list.Add(Counts(nine, ContentFilter, 5, 0));

			// the same hour counts as one period
			PeriodStatisticsList grouped = list.GroupByTimePeriod((a, b) => a.Date == b.Date && a.Hour == b.Hour);

			PeriodStatistics sender = grouped.Single(p => p.FilterGUID == SenderFilter);
			Assert.Equal(10, sender.Processed);
			Assert.Equal(3, sender.Blocked);
			Assert.Equal(2, grouped.Count);
			Assert.Single(list.SelectFilterEntries(nine, nine.AddMinutes(10), SenderFilter));
		}
	}
}
