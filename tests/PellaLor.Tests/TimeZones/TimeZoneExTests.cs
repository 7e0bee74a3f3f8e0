using System;
using System.Collections.Generic;
using Microsoft.Win32;
using PellaLor.Common;
using Xunit;

namespace PellaLor.Tests.TimeZones
{
	/// <summary>
	/// TimeZoneEx reads the zones of the Windows registry; the test writes two of them into Mono's registry
	/// before the class first loads them, and removes them again.
	/// </summary>
	[Collection("Process state")]
	public class TimeZoneExTests
	{
		const string TimeZonesKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Time Zones";

		[Fact]
		public void AZoneGivesItsOffsetAndTheDaylightSavingPeriodOfAYear()
		{
			List<string> created = new List<string>();
			bool timeZonesKeyExisted = Registry.LocalMachine.OpenSubKey(TimeZonesKey) != null;
			try
			{
				// W. Europe: UTC+01:00, daylight saving from the last Sunday of March 02:00 to the last Sunday of October 03:00;
				// for 2006 a dynamic rule of its own: the first Sunday of April to the last Sunday of September
				WriteZone(created, "W. Europe Standard Time", "W. Europe Standard Time", "W. Europe Daylight Time", Tzi(-60, 0, -60, 10, 5, 3, 3, 5, 2));
				using (RegistryKey dynamicDst = Registry.LocalMachine.CreateSubKey(TimeZonesKey + @"\W. Europe Standard Time\Dynamic DST"))
				{
					dynamicDst.SetValue("2006", Tzi(-60, 0, -60, 9, 5, 3, 4, 1, 2), RegistryValueKind.Binary);
				}
				// Tokyo: UTC+09:00, no daylight saving
				WriteZone(created, "Tokyo Standard Time", "Tokyo Standard Time", "Tokyo Daylight Time", Tzi(-540, 0, 0, 0, 0, 0, 0, 0, 0));

				TimeZoneEx europe = TimeZoneEx.GetTimeZoneEx(TimeZoneTypeEnum.WestEuropeStandardTime);
				Assert.Equal("W. Europe Standard Time", europe.Id, ignoreCase: true);
				Assert.Equal(TimeSpan.FromHours(1), europe.StandardUtcOffset);

				System.Globalization.DaylightTime daylight = europe.GetDaylightChanges(2024);
				Assert.Equal(new DateTime(2024, 3, 31, 2, 0, 0), daylight.Start);
				Assert.Equal(new DateTime(2024, 10, 27, 3, 0, 0), daylight.End);
				Assert.Equal(TimeSpan.FromHours(1), daylight.Delta);

				daylight = europe.GetDaylightChanges(2006);
				Assert.Equal(new DateTime(2006, 4, 2, 2, 0, 0), daylight.Start);
				Assert.Equal(new DateTime(2006, 9, 24, 3, 0, 0), daylight.End);

				TimeZoneEx tokyo = TimeZoneEx.GetTimeZoneEx(TimeZoneTypeEnum.TokyoStandardTime);
				Assert.Equal(TimeSpan.FromHours(9), tokyo.StandardUtcOffset);
				Assert.Equal(TimeSpan.Zero, tokyo.GetDaylightChanges(2024).Delta);
				Assert.False(tokyo.IsDaylightSavingTime);
				Assert.Equal(TimeSpan.FromHours(9), tokyo.CurrentUtcOffset);

				// the zones are listed by UTC offset, the westernmost first
				Assert.Equal(new[] { europe, tokyo }, TimeZoneEx.GetTimeZones());
			}
			finally
			{
				foreach (string zone in created)
				{
					Registry.LocalMachine.DeleteSubKeyTree(TimeZonesKey + @"\" + zone, false);
				}
				if (!timeZonesKeyExisted)
				{
					Registry.LocalMachine.DeleteSubKeyTree(TimeZonesKey, false);
				}
			}
		}

		static void WriteZone(List<string> created, string keyName, string standardName, string daylightName, byte[] tzi)
		{
			Assert.Null(Registry.LocalMachine.OpenSubKey(TimeZonesKey + @"\" + keyName));
			created.Add(keyName);
			using (RegistryKey zone = Registry.LocalMachine.CreateSubKey(TimeZonesKey + @"\" + keyName))
			{
				zone.SetValue("Display", keyName);
				zone.SetValue("Std", standardName);
				zone.SetValue("Dlt", daylightName);
				zone.SetValue("Tzi", tzi, RegistryValueKind.Binary);
			}
		}

		/// <summary>The 44 bytes of a "Tzi" value: the biases, then the standard and daylight dates as recurring rules
		/// (month, week of the month with 5 for the last, hour, on a Sunday).</summary>
		static byte[] Tzi(int bias, int standardBias, int daylightBias, int standardMonth, int standardWeek, int standardHour, int daylightMonth, int daylightWeek, int daylightHour)
		{
			List<byte> bytes = new List<byte>();
			bytes.AddRange(BitConverter.GetBytes(bias));
			bytes.AddRange(BitConverter.GetBytes(standardBias));
			bytes.AddRange(BitConverter.GetBytes(daylightBias));
			foreach (int field in new[] { 0, standardMonth, 0, standardWeek, standardHour, 0, 0, 0, 0, daylightMonth, 0, daylightWeek, daylightHour, 0, 0, 0 })
			{
				bytes.AddRange(BitConverter.GetBytes((ushort)field));
			}
			return bytes.ToArray();
		}
	}
}
