using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using PellaLor.Common;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Platform;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.Filter.Bayesian.Stock;
using PellaLor.Common.Policy.Filter.Bayesian.Stock.Update;
using PellaLor.Common.Policy.Filter.CapsLock;
using PellaLor.Common.Policy.Filter.CombinedSpamScore;
using PellaLor.Common.Policy.Filter.DNSBL;
using PellaLor.Common.Policy.Filter.Language;
using PellaLor.Common.Policy.Filter.SPF;
using PellaLor.Common.Update;
using PellaLor.Tests.Engine;
using Xunit;

namespace PellaLor.Tests.Filters
{
	/// <summary>
	/// The spam filters of 014 on mails the tests write: their jobs through the engine's processing
	/// of a mail (<see cref="FilterEngine"/>), their rules through FilterMessage. DNS goes to a server on 127.0.0.1, the
	/// Bayesian database is one the test writes into the installation folder.
	/// </summary>
	[Collection("Process state")]
	public class SpamFilterTests : IDisposable
	{
		private readonly string _installation = Path.Combine(Path.GetTempPath(), "filters-" + Guid.NewGuid().ToString("N"));
		private readonly TestDnsServer _dns = new TestDnsServer();

		public SpamFilterTests()
		{
			Directory.CreateDirectory(_installation);
			Configuration.InstallationPath = _installation;
			Configuration.AppSettings = new NameValueCollection { { "DnsServers", _dns.Address } };
		}

		public void Dispose()
		{
			Configuration.AppSettings = null;
			Configuration.InstallationPath = null;
			_dns.Dispose();
			Directory.Delete(_installation, true);
		}

		private static readonly Guid DNSBL_FILTER = PellaLor.Common.Policy.Filter.DNSBL.Inbound.DNSBLFilter.MODULE_GUID;
		private static readonly Guid SPF_FILTER = PellaLor.Common.Policy.Filter.SPF.Inbound.SenderPolicyFrameworkFilter.MODULE_GUID;
		private static readonly Guid STOCK_FILTER = new Guid(PellaLor.Common.Policy.Filter.Bayesian.Stock.Inbound.StockFilter.MODULE_GUID);
		private static readonly Guid CAPS_FILTER = PellaLor.Common.Policy.Filter.CapsLock.Inbound.CapsLockFilter.MODULE_GUID;
		private static readonly Guid COMBINED_SCORE_FILTER = PellaLor.Common.Policy.Filter.CombinedSpamScore.Inbound.CombinedSpamScoreFilter.MODULE_GUID;

		/// <summary>The filter with its settings, bound to a policy as the plug-in host does.</summary>
		private static TFILTER Filter<TFILTER>(IMailFilterSettings settings) where TFILTER : MailFilter, new()
		{
			TFILTER filter = new TFILTER();
			if (settings != null)
			{
				filter.SetSettings(settings);
			}
			filter.InitializeMailFilter(Guid.NewGuid());
			return filter;
		}

		private static IMailFilterResult Run(MailFilter filter, FilterTransaction transaction)
		{
			filter.FilterMessage(transaction);
			return transaction.FilterResult;
		}

		private static DNSBLFilterSettings Blocklists(params string[] zones)
		{
			DNSBLFilterSettings settings = new DNSBLFilterSettings();
			settings.JsonDeserialize(new JsonReader("{\"Enabled\":true,\"Servers\":[" + string.Join(",", zones.Select(zone => "\"" + zone + "\"")) + "]}"));
			return settings;
		}

		private static string Header(IMailFilterResult result, string name)
		{
			MailHeaderItem header = result.MailHeaders.FirstOrDefault(item => item.Name == name);
			return header == null ? null : header.Value;
		}

		[Fact]
		public void AMailFromAnAddressOnADnsBlocklistIsSpam()
		{
			_dns.AddA("10.2.0.192.bl.example.org", "127.0.0.2");
			using (FilterEngine engine = new FilterEngine(ProductHostTypeEnum.IIS))
			{
				engine.SetPolicy(MailDirectionEnum.Inbound, FilterEngine.Filter(DNSBL_FILTER, Blocklists("bl.example.org", "other.example.net")));

				EngineHarness.Result result = engine.Process(FilterEngine.TextMail("Offer", "Buy now."), senderIP: "192.0.2.10");
				Assert.Equal(MailFilterResponseEnum.SpamMail, result.Response);
				Assert.Equal(DNSBL_FILTER, result.ReasonFilterGuid);
				Assert.Contains("192.0.2.10 listed on bl.example.org", result.Reason);
			}
		}

		[Fact]
		public void TheBlocklistsAreAskedForTheReversedAddressAndOnlyListingsAreRemembered()
		{
			_dns.AddA("10.2.0.192.bl.example.org", "127.0.0.2");
			FilterEngine.RunOnHost(ProductHostTypeEnum.IIS);
			using (MailFilter filter = Filter<PellaLor.Common.Policy.Filter.DNSBL.Inbound.DNSBLFilter>(Blocklists("bl.example.org")))
			{
				for (int i = 0; i != 2; i++)
				{
					using (FilterTransaction listed = new FilterTransaction("Offer", "Buy now.", senderIP: "192.0.2.10"))
					using (FilterTransaction unlisted = new FilterTransaction("Offer", "Buy now.", senderIP: "198.51.100.7"))
					{
						Run(filter, listed);
						Run(filter, unlisted);
					}
				}
			}
			Assert.Equal(new[] { "10.2.0.192.bl.example.org", "7.100.51.198.bl.example.org", "7.100.51.198.bl.example.org" }, _dns.Queries);
		}

		[Fact]
		public void AMailFromAnAddressThatTheSendersSpfRecordRefusesIsSpam()
		{
			_dns.AddTxt("example.org", "v=spf1 ip4:192.0.2.0/24 -all");
			using (FilterEngine engine = new FilterEngine(ProductHostTypeEnum.IIS))
			{
				engine.SetPolicy(MailDirectionEnum.Inbound, FilterEngine.Filter(SPF_FILTER));

				EngineHarness.Result result = engine.Process(FilterEngine.TextMail("Invoice", "See attached.", from: "billing@example.org"), mailFrom: "billing@example.org", senderIP: "198.51.100.7");
				Assert.Equal(MailFilterResponseEnum.SpamMail, result.Response);
				Assert.Equal(SPF_FILTER, result.ReasonFilterGuid);
			}
		}

		[Theory]
		[InlineData("v=spf1 ip4:192.0.2.0/24 ~all", "198.51.100.7", "SoftFail (incremental spam score: 35)", 35u)]
		[InlineData("v=spf1 ip4:192.0.2.0/24 -all", "192.0.2.77", "Pass", 0u)]
		[InlineData("v=spf1 ip4:192.0.2.0/24 ?all", "198.51.100.7", "Neutral", 0u)]
		[InlineData(null, "198.51.100.7", "None", 0u)]
		public void OnlyAHardSpfFailIsSpamASoftFailAddsToTheScore(string record, string ip, string header, uint score)
		{
			if (record != null)
			{
				_dns.AddTxt("example.org", record);
			}
			FilterEngine.RunOnHost(ProductHostTypeEnum.IIS);
			using (MailFilter filter = Filter<PellaLor.Common.Policy.Filter.SPF.Inbound.SenderPolicyFrameworkFilter>(null))
			using (FilterTransaction transaction = new FilterTransaction("Invoice", "See attached.", senderIP: ip, mailFrom: "billing@example.org"))
			{
				IMailFilterResult result = Run(filter, transaction);
				Assert.Equal(MailFilterResponseEnum.CleanMail, result.Result);
				Assert.Equal(score, result.Score);
				Assert.Equal(header, Header(result, "X-PellaLor-SPF"));
			}
		}

		/// <summary>
		/// A database of the stock filter (Stock.bin): tokens of 50 spam and 50 ham mails, counted
		/// by the part they were found in.
		/// </summary>
		private static byte[] StockDatabase()
		{
			Dictionary<string, int[]> tokens = new Dictionary<string, int[]>();
			foreach (string word in new[] { "stock", "shares", "ticker", "breakout", "investors", "soaring", "penny", "symbol", "profit", "explode" })
			{
				tokens["PLAIN*" + word] = new[] { 40, 0 };
			}
			tokens["Subject*stock"] = new[] { 45, 0 };
			tokens["Subject*alert"] = new[] { 30, 1 };
			foreach (string word in new[] { "meeting", "agenda", "tomorrow", "minutes", "room" })
			{
				tokens["PLAIN*" + word] = new[] { 0, 30 };
			}
			tokens["Subject*meeting"] = new[] { 1, 35 };

			MemoryStream data = new MemoryStream();
			using (BinaryWriter writer = new BinaryWriter(data, Encoding.UTF8))
			{
				writer.Write(1);
				writer.Write(50);
				writer.Write(50);
				writer.Write(tokens.Count);
				foreach (KeyValuePair<string, int[]> token in tokens)
				{
					writer.Write(token.Key);
					writer.Write(token.Value[0]);
					writer.Write(token.Value[1]);
				}
			}
			return data.ToArray();
		}

		/// <summary>The stock database in db\Bayesian of the installation, where the update module puts it.</summary>
		private void WriteStockDatabase()
		{
			string folder = Path.Combine(Path.Combine(_installation, "db"), "Bayesian");
			Directory.CreateDirectory(folder);
			File.WriteAllBytes(Path.Combine(folder, "Stock.bin"), StockDatabase());
		}

		[Fact]
		public void AStockPumpMailIsBlockedByTheBayesianClassifier()
		{
			WriteStockDatabase();
			using (FilterEngine engine = new FilterEngine(ProductHostTypeEnum.IIS))
			{
				engine.SetPolicy(MailDirectionEnum.Inbound, FilterEngine.Filter(STOCK_FILTER));

				EngineHarness.Result result = engine.Process(FilterEngine.TextMail("stock alert", "This penny stock is soaring: investors see the breakout, the ticker symbol will explode, buy shares for profit."));
				Assert.Equal(MailFilterResponseEnum.Block, result.Response);
				Assert.Equal(STOCK_FILTER, result.ReasonFilterGuid);
			}
		}

		[Fact]
		public void TheStockDatabaseIsUpdatedFromTheUpdateServer()
		{
			byte[] database = StockDatabase();
			string md5;
			using (MD5 hash = MD5.Create())
			{
				md5 = BitConverter.ToString(hash.ComputeHash(database)).Replace("-", "").ToLowerInvariant();
			}
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			string server = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();

			using (HttpListener listener = new HttpListener())
			{
				listener.Prefixes.Add(server);
				listener.Start();
				Thread thread = new Thread(() =>
				{
					for (int i = 0; i != 3; i++)
					{
						HttpListenerContext context;
						try { context = listener.GetContext(); }
						catch (HttpListenerException) { return; }
						byte[] body = context.Request.Url.AbsolutePath == "/files/Stock.bin" ? database
							: Encoding.UTF8.GetBytes("<ProductUpdate baseUrl=\"" + server + "files/\"><File name=\"Stock.bin\" lsn=\"7\" md5=\"" + md5 + "\" /></ProductUpdate>");
						context.Response.OutputStream.Write(body, 0, body.Length);
						context.Response.Close();
					}
				}) { IsBackground = true };
				thread.Start();
				try
				{
					// The steps of the update manager for one module.
					ProductUpdateSetting setting = new StockFilterBayesianClassifierUpdateSettings();
					Assert.Equal(0, setting.LastSeenNumber);
					ProductUpdateEngine engine = setting.CreateProductUpdateEngine();
					engine.Initialize(setting.BuildToolkitUpdateProductName(), setting.LastSeenNumber);
					engine.UpdateServerUrl = server + "update";
					engine.DownloadPath = Path.Combine(_installation, "download");

					bool updateAvailable, success;
					string description;
					Assert.True(engine.GetUpdateInformation(0, true, "", out updateAvailable, out description));
					Assert.True(updateAvailable);
					engine.PrepareCallback(engine.FileList, out success);
					Assert.True(success);
					engine.CreateUpdateScriptCallback(new UpdateScriptBuilder(), engine.FileList, out success);
					Assert.True(success);
					Assert.Equal(7, setting.LastSeenNumber);

					// Asked again, the server has nothing newer.
					engine = setting.CreateProductUpdateEngine();
					engine.Initialize(setting.BuildToolkitUpdateProductName(), setting.LastSeenNumber);
					engine.UpdateServerUrl = server + "update";
					Assert.True(engine.GetUpdateInformation(0, true, "", out updateAvailable, out description));
					Assert.False(updateAvailable);
				}
				finally
				{
					listener.Stop();
					thread.Join(5000);
				}
			}

			using (MailFilter filter = Filter<PellaLor.Common.Policy.Filter.Bayesian.Stock.Inbound.StockFilter>(null))
			using (FilterTransaction pump = new FilterTransaction("stock alert", "This penny stock is soaring: investors see the breakout, the ticker symbol will explode, buy shares for profit."))
			{
				Assert.Equal(MailFilterResponseEnum.Block, Run(filter, pump).Result);
			}
		}

		[Fact]
		public void AMailWrittenInCapitalLettersIsUnwanted()
		{
			using (FilterEngine engine = new FilterEngine(ProductHostTypeEnum.IIS))
			{
				engine.SetPolicy(MailDirectionEnum.Inbound, FilterEngine.Filter(CAPS_FILTER));

				EngineHarness.Result result = engine.Process(FilterEngine.TextMail("Hello", "BUY THIS AMAZING PRODUCT NOW, it is cheap"));
				Assert.Equal(MailFilterResponseEnum.Unwanted, result.Response);
				Assert.Equal(CAPS_FILTER, result.ReasonFilterGuid);
				Assert.Equal("Found 5 words in caps in Plain body out of a total of 8 = 62.50%", result.Reason);
			}
		}

		[Theory]
		[InlineData("WE ARE here for you", true)]       // 2 of 5 words: 40 %, the default threshold
		[InlineData("WE are here for you", false)]      // 20 %
		[InlineData("WE ARE HERE FOR", false)]          // fewer than the 5 words the filter needs
		[InlineData("I am A person at home", false)]    // one-letter words are no shouting
		public void TheCapsThresholdCountsWordsInCapitalsAgainstAllWords(string body, bool unwanted)
		{
			using (MailFilter filter = Filter<PellaLor.Common.Policy.Filter.CapsLock.Inbound.CapsLockFilter>(null))
			using (FilterTransaction transaction = new FilterTransaction("Hello", body))
			{
				Assert.Equal(unwanted ? MailFilterResponseEnum.Unwanted : MailFilterResponseEnum.Accepted, Run(filter, transaction).Result);
			}
		}

		[Fact]
		public void AMailWhoseCombinedSpamScoreReachesTheThresholdIsUnwanted()
		{
			// The combined score runs in a Windows service, the SPF filter (whose soft fail gives the
			// score) on a mail server host: each filter is asked about its own host.
			FilterEngine.RunOnHost(ProductHostTypeEnum.Win32Service);
			Assert.True(new PellaLor.Common.Policy.Filter.CombinedSpamScore.Inbound.CombinedSpamScoreFilter().PluginAllowed);
			_dns.AddTxt("example.org", "v=spf1 ip4:192.0.2.0/24 ~all");
			CombinedSpamScoreFilterSettings settings = new CombinedSpamScoreFilterSettings();
			settings.FilterThreshold = 35;
			using (FilterEngine engine = new FilterEngine(ProductHostTypeEnum.IIS, keepHostAnswers: true))
			{
				engine.SetPolicy(MailDirectionEnum.Inbound, FilterEngine.Filter(SPF_FILTER), FilterEngine.Filter(COMBINED_SCORE_FILTER, settings));

				EngineHarness.Result result = engine.Process(FilterEngine.TextMail("Offer", "Buy now.", from: "billing@example.org"), mailFrom: "billing@example.org", senderIP: "198.51.100.7");
				Assert.Equal(MailFilterResponseEnum.Unwanted, result.Response);
				Assert.Equal(COMBINED_SCORE_FILTER, result.ReasonFilterGuid);
				Assert.Equal("Combined spam score=35", result.Reason);
			}
		}

		[Fact]
		public void ACleanMailPassesAPolicyOfSeveralFilters()
		{
			_dns.AddA("10.2.0.192.bl.example.org", "127.0.0.2");
			_dns.AddTxt("example.org", "v=spf1 ip4:203.0.113.0/24 -all");
			WriteStockDatabase();
			LanguageFilterSettings language = new LanguageFilterSettings();
			language.FilterState = 1;
			language.LanguageIDs = new uint[] { 1031 };
			using (FilterEngine engine = new FilterEngine(ProductHostTypeEnum.IIS))
			{
				engine.SetPolicy(MailDirectionEnum.Inbound,
					FilterEngine.Filter(DNSBL_FILTER, Blocklists("bl.example.org")),
					FilterEngine.Filter(SPF_FILTER),
					FilterEngine.Filter(PellaLor.Common.Policy.Filter.Content.Inbound.ContentFilter.MODULE_GUID, PolicyFilterJobTests.ContentBlocking("cheap pills")),
					FilterEngine.Filter(PellaLor.Common.Policy.Filter.Language.Inbound.LanguageFilter.MODULE_GUID, language),
					FilterEngine.Filter(STOCK_FILTER),
					FilterEngine.Filter(CAPS_FILTER));

				// every filter of the policy is allowed on the host and runs
				Assert.Equal(6, PolicyManager.Current.GetDefaultPolicy(PluginUsergroupConstants.DEFAULT_USERGROUPID).GetFilters(MailDirectionEnum.Inbound).Count);
				EngineHarness.Result result = engine.Process(FilterEngine.TextMail("meeting", "The agenda for the meeting tomorrow is attached; the minutes of the last meeting follow, same room as always."), senderIP: "203.0.113.9");
				Assert.Equal(MailFilterResponseEnum.IsFalsePositive, result.Response);
				Assert.Equal(Guid.Empty, result.ReasonFilterGuid);
				Assert.True(result.Forward);
			}
		}
	}
}
