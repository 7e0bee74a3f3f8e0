using System;
using System.Net;
using System.Reflection;
using System.Text;
using PellaLor.Common.Core.Mail;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Platform;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Policy.Filter.CombinedSpamScore;
using PellaLor.Common.Policy.Filter.DNSBL;
using PellaLor.Common.Policy.Filter.IPAddress;
using PellaLor.Common.Policy.Filter.SPF;
using PellaLor.Common.Policy.Settings;
using PellaLor.Tests.Engine;

using InternalSenderFilter = PellaLor.Common.Policy.Filter.Sender.Internal.SenderFilter;
using SenderFilter = PellaLor.Common.Policy.Filter.Sender.Inbound.SenderFilter;
using TrustedSenderFilter = PellaLor.Common.Policy.Filter.TrustedSender.Outbound.TrustedSenderFilter;

namespace PellaLor.Tests.Filters
{
	/// <summary>
	/// The engine (<see cref="EngineHarness"/>) started on a product host as a new process of that
	/// product starts it: the host's resolver registered, the answers the filters keep once per
	/// process about the host forgotten, and the plug-in manager (which keeps only the plug-ins the
	/// host allows) made anew; licensed and logged in. Disposed, the host's resolver goes again.
	/// </summary>
	internal sealed class FilterEngine : IDisposable
	{
		private sealed class HostTypeResolver : ProductHostTypeResolver
		{
			private readonly ProductHostTypeEnum _hostType;

			public HostTypeResolver(ProductHostTypeEnum hostType)
			{
				_hostType = hostType;
			}

			public override ProductHostTypeEnum ProductHostType
			{
				get { return _hostType; }
			}

			protected override void Dispose(bool disposing)
			{
			}
		}

		/// <summary>The filters that ask about the host once per process, and what they keep of it.</summary>
		private static readonly Tuple<Type, string>[] HOST_ANSWERS =
		{
			Tuple.Create(typeof(IPAddressFilterBase), "_pluginAllowed"),
			Tuple.Create(typeof(TrustedSenderFilter), "_pluginAllowed"),
			Tuple.Create(typeof(DNSBLFilterBase), "_pluginAllowed"),
			Tuple.Create(typeof(SenderPolicyFrameworkFilterBase), "_pluginAllowed"),
			Tuple.Create(typeof(CombinedSpamScoreFilterBase), "_pluginAllowed"),
			Tuple.Create(typeof(SenderFilter), "_allowWhitelistOutboundEmailAddressesOption"),
			Tuple.Create(typeof(InternalSenderFilter), "_allowWhitelistOutboundEmailAddressesOption"),
		};

		private readonly EngineHarness _harness;

		/// <param name="hostType">The product host.</param>
		/// <param name="keepHostAnswers">Whether the filters keep the answers about the host that they were given before.</param>
		public FilterEngine(ProductHostTypeEnum hostType, bool keepHostAnswers = false)
		{
			if (keepHostAnswers)
			{
				ObjectContainer.RegisterSingleton<ProductHostTypeResolver>(new HostTypeResolver(hostType));
				ForgetPluginManager();
			}
			else
			{
				RunOnHost(hostType);
			}
			_harness = new EngineHarness();
			_harness.StoreLicense(EngineHarness.ValidLicense());
			_harness.Login();
		}

		/// <summary>
		/// Starts the filters on the host as a new process of that product would: the host's
		/// resolver registered, and the answers the filters keep once per process about the host not
		/// yet asked.
		/// </summary>
		public static void RunOnHost(ProductHostTypeEnum hostType)
		{
			ForgetHost();
			ObjectContainer.RegisterSingleton<ProductHostTypeResolver>(new HostTypeResolver(hostType));
		}

		private static void ForgetHost()
		{
			foreach (Tuple<Type, string> answer in HOST_ANSWERS)
			{
				answer.Item1.GetField(answer.Item2, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, TriState.Unknown);
			}
			ForgetPluginManager();
		}

		private static void ForgetPluginManager()
		{
			PluginManager pluginManager = ObjectContainer.RemoveSingleton<PluginManager>();
			if (pluginManager != null)
			{
				pluginManager.Dispose();
			}
		}

		/// <summary>Makes the filters (module GUID, settings) the default policy's filters of the direction, in this order.</summary>
		public void SetPolicy(MailDirectionEnum direction, params Tuple<Guid, IMailFilterSettings>[] filters)
		{
			PolicySettings policy = _harness.NewDefaultPolicy();
			foreach (Tuple<Guid, IMailFilterSettings> filter in filters)
			{
				policy.GetMailFilterSettings(direction).Add(new PolicyMailFilterSettings(filter.Item1, MailFilterLicenseTypeRequiredEnum.AnyFilter, filter.Item2));
			}
			_harness.SetPolicy(policy);
		}

		/// <summary>A filter of a policy.</summary>
		public static Tuple<Guid, IMailFilterSettings> Filter(Guid moduleGuid, IMailFilterSettings settings = null)
		{
			return Tuple.Create(moduleGuid, settings);
		}

		/// <summary>
		/// Processes the mail of the given header and body lines (a Message-ID is added) from the
		/// sender's address for one recipient; the user is the recipient of inbound mail, else the sender.
		/// </summary>
		public EngineHarness.Result Process(string eml, string mailFrom = "anna@example.org", string rcptTo = "bob@example.net",
			MailDirectionEnum direction = MailDirectionEnum.Inbound, string senderIP = "192.0.2.10")
		{
			using (CoreMail mail = new CoreMailInstantiator().Create(Encoding.ASCII.GetBytes("Message-ID: <" + Guid.NewGuid().ToString("N") + "@example.org>\r\n" + eml)))
			{
				EngineHarness.HarnessUser user = new EngineHarness.HarnessUser(direction == MailDirectionEnum.Inbound ? rcptTo : mailFrom);
				EngineHarness.Result result = _harness.Process(mail, user, mailFrom, rcptTo, direction, IPAddress.Parse(senderIP));
				if (!result.Processed)
				{
					throw new InvalidOperationException("the engine did not process the mail");
				}
				return result;
			}
		}

		/// <summary>A plain text mail.</summary>
		public static string TextMail(string subject, string body, string from = "anna@example.org", string to = "<bob@example.net>")
		{
			return "From: <" + from + ">\r\nTo: " + to + "\r\nSubject: " + subject + "\r\n"
				+ "MIME-Version: 1.0\r\nContent-Type: text/plain; charset=us-ascii\r\n\r\n" + body + "\r\n";
		}

		/// <summary>A mail with a text part and one attachment.</summary>
		public static string MailWithAttachment(string fileName, string contentType, byte[] content)
		{
			return "From: <anna@example.org>\r\nTo: <bob@example.net>\r\nSubject: the files\r\n"
				+ "MIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"b1\"\r\n\r\n"
				+ "--b1\r\nContent-Type: text/plain; charset=us-ascii\r\n\r\nHere they are.\r\n"
				+ "--b1\r\nContent-Type: " + contentType + "; name=\"" + fileName + "\"\r\nContent-Transfer-Encoding: base64\r\n"
				+ "Content-Disposition: attachment; filename=\"" + fileName + "\"\r\n\r\n"
				+ Convert.ToBase64String(content, Base64FormattingOptions.InsertLineBreaks) + "\r\n--b1--\r\n";
		}

		public void Dispose()
		{
			_harness.Dispose();
			ObjectContainer.RemoveSingleton<ProductHostTypeResolver>();
			ForgetHost();
		}
	}
}
