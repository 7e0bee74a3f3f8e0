using System;
using System.Linq;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.License;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Enterprise.License;
using PellaLor.Exchange.License;
using PellaLor.MailGateway.License;
using Xunit;

namespace PellaLor.Tests.License
{
	public class LicenseTests
	{
		// Key types of an edition, as the editions number them (2, 4, 8 ...); TRIAL is the flag 1.
		private static readonly LicenseKeyTypeEnum Gateway = (LicenseKeyTypeEnum)(byte)2;
		private static readonly LicenseKeyTypeEnum Antivirus = (LicenseKeyTypeEnum)(byte)4;
		private static readonly LicenseKeyTypeEnum Archive = (LicenseKeyTypeEnum)(byte)8;

		private static LicenseData MakeLicenseData(params LicenseData.ProductKeyData[] keys)
		{
			LicenseData data = new LicenseData();
			data.ProductKeys.AddRange(keys);
			return data;
		}

		private static LicenseData.ProductKeyData MakeKey(LicenseKeyTypeEnum type, uint mailboxes, double fromDays, double toDays)
		{
			DateTime now = DateTime.UtcNow;
			return new LicenseData.ProductKeyData(type, "AAAAAAAA-BBBB-CCCC-DDDDDDDDD", mailboxes, now.AddDays(fromDays), now.AddDays(toDays));
		}

		[Fact]
		public void ALicenseListIsJudgedValidExpiredAndInTrial()
		{
			LicenseDataList list = new LicenseDataList();
			list.Add(MakeLicenseData(MakeKey(Gateway, 50, -30, 300)));
			list.Add(MakeLicenseData(MakeKey(Antivirus, 50, -400, -35)));
			// a trial key as the services make it: TRIAL | type, the trial key and mailbox count
			list.Add(MakeLicenseData(new LicenseData.ProductKeyData((LicenseKeyTypeEnum)(LicenseKeyTypeEnum.TRIAL | (byte)Archive),
				LicenseData.ProductKeyData.TRIAL_KEY, LicenseData.ProductKeyData.TRIAL_MAILBOXCOUNT, DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(29))));

			LicenseKeyCheckStateEnum state;
			uint mailboxes;

			list.HasValidLicense(Gateway, out state, out mailboxes);
			Assert.Equal(LicenseKeyCheckStateEnum.ValidKey, state);
			Assert.Equal(50u, mailboxes);

			list.HasValidLicense(Antivirus, out state, out mailboxes);
			Assert.Equal(LicenseKeyCheckStateEnum.KeyExpired, state);
			Assert.Equal(0u, mailboxes);
			Assert.True(list[1].ProductKeys[0].IsExpired);

			// the trial key counts for its base type, with the trial mailboxes
			list.HasValidLicense(Archive, out state, out mailboxes);
			Assert.Equal(LicenseKeyCheckStateEnum.ValidKey, state);
			Assert.Equal(LicenseData.ProductKeyData.TRIAL_MAILBOXCOUNT, mailboxes);
			Assert.True(list[2].ProductKeys[0].InUse);

			// a type that includes TRIAL, or one with no key, finds nothing
			list.HasValidLicense(LicenseKeyTypeEnum.TRIAL | Archive, out state, out mailboxes);
			Assert.Equal(LicenseKeyCheckStateEnum.NoInformation, state);
			list.HasValidLicense((LicenseKeyTypeEnum)(byte)16, out state, out mailboxes);
			Assert.Equal(LicenseKeyCheckStateEnum.NoInformation, state);
			Assert.Equal(0u, mailboxes);
		}

		[Fact]
		public void AKeyInItsLastSevenDaysStaysValidAndIsFlaggedSoonExpiring()
		{
			LicenseDataList list = new LicenseDataList();
			list.Add(MakeLicenseData(MakeKey(Gateway, 10, -358, 5 - 1.0 / 24)));
			list.Add(MakeLicenseData(MakeKey(Antivirus, 10, -358, 8)));

			LicenseKeyCheckStateEnum state;
			uint mailboxes;
			list.HasValidLicense(Gateway, out state, out mailboxes);
			Assert.Equal(LicenseKeyCheckStateEnum.ValidKey | LicenseKeyCheckStateEnum.ActiveAndSoonExpires, state);
			Assert.Equal(10u, mailboxes);
			// whole days left, truncated: 4 days and 23 hours give 4
			Assert.Equal(4, list[0].ExpiresIn);

			list.HasValidLicense(Antivirus, out state, out mailboxes);
			Assert.Equal(LicenseKeyCheckStateEnum.ValidKey, state);
		}

		[Fact]
		public void OnlyValidKeysCountTowardsTheMailboxesAndTooManyActiveMailboxesAreFlagged()
		{
			LicenseDataList list = new LicenseDataList();
			list.Add(MakeLicenseData(MakeKey(Gateway, 50, -10, 100), MakeKey(Gateway, 100, -500, -100)));
			list.Add(MakeLicenseData(MakeKey(Gateway, 25, -10, 100)));

			LicenseKeyCheckStateEnum state;
			uint mailboxes;
			list.HasValidLicense(Gateway, 75, out state, out mailboxes, Guid.Empty);
			Assert.Equal(LicenseKeyCheckStateEnum.ValidKey | LicenseKeyCheckStateEnum.KeyExpired, state);
			Assert.Equal(75u, mailboxes);

			list.HasValidLicense(Gateway, 80, out state, out mailboxes, Guid.Empty);
			Assert.Equal(LicenseKeyCheckStateEnum.ValidKey | LicenseKeyCheckStateEnum.KeyExpired | LicenseKeyCheckStateEnum.TooManyMailboxesAdded, state);
			Assert.Equal(75u, mailboxes);
		}

		[Fact]
		public void AKeyNotYetStartedIsReservedNotValidButCountsForAnUpgrade()
		{
			LicenseData.ProductKeyData reserved = MakeKey(Gateway, 50, 60, 425);
			LicenseDataList list = new LicenseDataList();
			list.Add(MakeLicenseData(MakeKey(Gateway, 50, -305, 60), reserved));
			// trial keys are never counted for an upgrade
			list.Add(MakeLicenseData(MakeKey(LicenseKeyTypeEnum.TRIAL | Gateway, 100000, -1, 29)));

			Assert.True(reserved.IsReserved);
			LicenseKeyCheckStateEnum state;
			uint mailboxes;
			list.HasValidLicense(Gateway, out state, out mailboxes);
			Assert.Equal(LicenseKeyCheckStateEnum.ValidKey | LicenseKeyCheckStateEnum.KeyExpired, state);
			Assert.Equal(100050u, mailboxes);

			uint current, suggested, min, max;
			Assert.True(list.IsCandidateForMailboxCountUpgrade(Gateway, Guid.Empty, out current, out suggested, out min, out max));
			Assert.Equal(50u, current);
			Assert.Equal(100u, suggested);
			Assert.Equal(50u, min);
			Assert.Equal(100u, max);

			// the current key ending within a month suggests only its own mailboxes
			list[0].SetValidTo(Gateway, DateTime.UtcNow.AddDays(20));
			Assert.True(list.IsCandidateForMailboxCountUpgrade(Gateway, Guid.Empty, out current, out suggested, out min, out max));
			Assert.Equal(50u, suggested);
			Assert.Equal(100u, max);
		}

		/// <summary>
		/// The filter licences of the gateway's and the Exchange edition's lists: a filter that needs no licence is valid
		/// without a key; one that needs both (AnyFilter) needs the key of each, so neither no key nor the spam key alone
		/// licenses it, and the spam and antivirus keys together do.
		/// </summary>
		[Fact]
		public void AFilterThatNeedsBothLicencesNeedsTheKeyOfEach()
		{
			foreach (Tuple<EnterpriseLicenseDataList, LicenseKeyTypeEnum, LicenseKeyTypeEnum> edition in new[] {
				Tuple.Create<EnterpriseLicenseDataList, LicenseKeyTypeEnum, LicenseKeyTypeEnum>(new MailGatewayLicenseDataList(), MailGatewayLicenseKeyTypeEnum.SMTPGatewayServer, MailGatewayLicenseKeyTypeEnum.VIRUSfighterServer),
				Tuple.Create<EnterpriseLicenseDataList, LicenseKeyTypeEnum, LicenseKeyTypeEnum>(new ExchangeLicenseDataList(), ExchangeLicenseKeyTypeEnum.SEMServer, ExchangeLicenseKeyTypeEnum.VIRUSfighterServer) })
			{
				EnterpriseLicenseDataList list = edition.Item1;
				LicenseKeyCheckStateEnum state;
				uint mailboxes;
				list.HasValidLicense(MailFilterLicenseTypeRequiredEnum.None, out state, out mailboxes);
				Assert.Equal(LicenseKeyCheckStateEnum.ValidKey, state);

				list.HasValidLicense(MailFilterLicenseTypeRequiredEnum.AnyFilter, out state, out mailboxes);
				Assert.Equal(LicenseKeyCheckStateEnum.NoInformation, state);
				list.Add(MakeLicenseData(MakeKey(edition.Item2, 50, -30, 300)));
				list.HasValidLicense(MailFilterLicenseTypeRequiredEnum.AnyFilter, out state, out mailboxes);
				Assert.Equal(LicenseKeyCheckStateEnum.NoInformation, state);
				list.Add(MakeLicenseData(MakeKey(edition.Item3, 50, -30, 300)));
				list.HasValidLicense(MailFilterLicenseTypeRequiredEnum.AnyFilter, out state, out mailboxes);
				Assert.Equal(LicenseKeyCheckStateEnum.ValidKey, state);
			}
		}

		[Fact]
		public void ALicenseListIsStoredAndReadBackByTheFastSerialization()
		{
			LicenseData data = MakeLicenseData(MakeKey(Gateway, 50, -30, 300), MakeKey(LicenseKeyTypeEnum.TRIAL | Antivirus, 100000, -1, 29));
			data.ProductCode = "SFSMTP";
			data.IsPro = true;
			data.UserID = 42;
			data.LoginKey = "login";
			data.SubscriptionValidTo = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc);
			data.LicenseInfos.Add(new LicenseData.LicenseInfo { LicenseKeyType = Antivirus, IsDisabled = true });
			LicenseDataList list = new LicenseDataList();
			list.Add(data);

			byte[] bytes;
			using (SerializationWriter writer = new SerializationWriter(256))
			{
				writer.WriteObject(list);
				bytes = writer.ToArray();
			}
			LicenseDataList read;
			using (SerializationReader reader = new SerializationReader(bytes))
			{
				read = Assert.IsType<LicenseDataList>(reader.ReadObject());
			}

			LicenseData copy = Assert.Single(read);
			Assert.Equal("SFSMTP", copy.ProductCode);
			Assert.True(copy.IsPro);
			Assert.Equal(42UL, copy.UserID);
			Assert.Equal("login", copy.LoginKey);
			Assert.Equal(data.SubscriptionValidTo, copy.SubscriptionValidTo);
			Assert.Equal(data.ProductKeys.Select(k => k.KeyType.Value), copy.ProductKeys.Select(k => k.KeyType.Value));
			Assert.Equal(data.ValidTo, copy.ValidTo);
			Assert.True(copy.IsAnyLicenseTypeDisabled);
			Assert.Same(copy.LicenseInfos[0], copy.GetLicenseInfo(Antivirus));

			LicenseKeyCheckStateEnum state;
			uint mailboxes;
			read.HasValidLicense(Antivirus, out state, out mailboxes);
			Assert.Equal(LicenseKeyCheckStateEnum.ValidKey, state);
			Assert.Equal(100000u, mailboxes);
		}
	}
}
