using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.Hosting;
using PellaLor.Common;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Platform;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.Filter.Sender;
using PellaLor.Common.Update;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Common.Web.Dialogs;
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.Pages.Administration.Update;
using PellaLor.Enterprise.Administration.Pages.Configuration.Policies;
using PellaLor.Enterprise.Plugin.v1.Client.Service.UpdateManager;
using PellaLor.Tests.Engine;
using PellaLor.Tests.Filters;
using PellaLor.Tests.Web;
using Xunit;

using InboundSenderFilter = PellaLor.Common.Policy.Filter.Sender.Inbound.SenderFilter;

namespace PellaLor.Tests.WebAdministration
{
	/// <summary>A request of the site: the page and query, the verb and the JSON it posts.</summary>
	public sealed class SiteWorkerRequest : SimpleWorkerRequest
	{
		private readonly string _verb;
		private readonly byte[] _body;

		public SiteWorkerRequest(string page, string query, string verb, string body, TextWriter output)
			: base("/", Path.GetTempPath(), page, query, output)
		{
			_verb = verb;
			_body = Encoding.UTF8.GetBytes(body ?? string.Empty);
		}

		public override string GetHttpVerbName() { return _verb; }
		public override byte[] GetPreloadedEntityBody() { return _body; }
		public override bool IsEntireEntityBodyIsPreloaded() { return true; }

		public override string GetKnownRequestHeader(int index)
		{
			switch (index)
			{
				case HeaderContentLength:
					return _body.Length.ToString();
				case HeaderContentType:
					return "application/json";
				default:
					return base.GetKnownRequestHeader(index);
			}
		}

		/// <summary>
		/// Sends the request of a signed-in administrator to the site's web method manager; returns the status and the
		/// body (false when no web method of the manager has the name).
		/// </summary>
		public static bool Send(TestWebMethodManager manager, string page, string query, string verb, string body, out int status, out string answer)
		{
			StringWriter output = new StringWriter();
			HttpContext context = new HttpContext(new SiteWorkerRequest(page, query, verb, body, output));
			context.User = new GenericPrincipal(new GenericIdentity("admin"), new string[0]);
			HttpContext.Current = context;
			try
			{
				bool handled = manager.ProcessRequest(context);
				context.Response.Flush();
				status = context.Response.StatusCode;
				answer = output.ToString();
				return handled;
			}
			finally
			{
				HttpContext.Current = null;
			}
		}

		/// <summary>Runs the request through the handler as the signed-in user of the security type; returns the status and the body.</summary>
		public static HttpErrorCodeEnum Handle(Func<TestRequestHandlerContext, HttpErrorCodeEnum> handler, string page, string query, string verb, string body,
			SecurityTypeEnum securityType, out string answer)
		{
			StringWriter output = new StringWriter();
			HttpContext context = new HttpContext(new SiteWorkerRequest(page, query, verb, body, output));
			context.User = new GenericPrincipal(new GenericIdentity("admin"), new string[0]);
			HttpContext.Current = context;
			try
			{
				TestRequestHandlerContext handlerContext = new TestRequestHandlerContext(context, securityType);
				handlerContext.UsergroupID = PluginUsergroupConstants.GLOBAL_USERGROUPID;
				HttpErrorCodeEnum result = handler(handlerContext);
				context.Response.Flush();
				answer = output.ToString();
				return result;
			}
			finally
			{
				HttpContext.Current = null;
			}
		}
	}

	/// <summary>The site's dialog manager, over the request context of the test's signed-in user.</summary>
	public sealed class SiteDialogManager : DialogManagerBase<TestRequestHandlerContext>
	{
		/// <summary>The dialog the site serves under the name (a plug-in dialog under its module GUID as hex).</summary>
		public BaseDialog<TestRequestHandlerContext> Find(string name)
		{
			BaseDialog<TestRequestHandlerContext> dialog;
			return _dialogHandlerMap.TryGetValue(name, out dialog) ? dialog : null;
		}

		/// <summary>The name of a plug-in's dialog, and the beginning of the names of its web methods: its module GUID's bytes as hex.</summary>
		public static string Name(Guid moduleGuid)
		{
			return Conversion.ConvertToHexString(moduleGuid.ToByteArray()).ToLowerInvariant();
		}
	}

	/// <summary>
	/// The service's side of the site's policy calls in this process: the filter settings of the policies that the
	/// policy manager keeps, read and set as the administration server of the service does; they pass the binary
	/// serialization of the calls over IPC.
	/// </summary>
	public sealed class PolicyAdministrationStandIn : RealProxy
	{
		private sealed class Factory : ClientAdministrationFactory<IEnterpriseAdminInteraction>
		{
			private readonly IEnterpriseAdminInteraction _interaction;

			public Factory(IEnterpriseAdminInteraction interaction)
				: base(false)
			{
				_interaction = interaction;
				Initialize();
			}

			protected override IEnterpriseAdminInteraction InteractionObject { get { return _interaction; } }
			protected override IEnterpriseAdminInteraction RecreateInteractionObjectInternal() { return _interaction; }
		}

		private readonly Func<IMethodCallMessage, object> _answer;

		private PolicyAdministrationStandIn(Func<IMethodCallMessage, object> answer)
			: base(typeof(IEnterpriseAdminInteraction))
		{
			_answer = answer;
		}

		/// <summary>Makes the stand-in the administration interface the site's calls go to; disposing it ends that.</summary>
		public static IDisposable Install()
		{
			return Install(null);
		}

		/// <summary>As <see cref="Install()"/>, with every call answered by the test instead (a new copy each time, as over IPC).</summary>
		public static IDisposable Install(Func<IMethodCallMessage, object> answer)
		{
			return new Factory((IEnterpriseAdminInteraction)new PolicyAdministrationStandIn(answer).GetTransparentProxy());
		}

		private static T Remoted<T>(T value)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				BinaryFormatter formatter = new BinaryFormatter();
				formatter.Serialize(stream, value);
				stream.Position = 0;
				return (T)formatter.Deserialize(stream);
			}
		}

		public override IMessage Invoke(IMessage message)
		{
			IMethodCallMessage call = (IMethodCallMessage)message;
			if (_answer != null)
			{
				return new ReturnMessage(_answer(call), null, 0, call.LogicalCallContext, call);
			}
			IMailFilter filter = PolicyManager.Current.GetPolicy((Guid)call.Args[0]).GetMailFilter((Guid)call.Args[1], (MailDirectionEnum)call.Args[2]);
			switch (call.MethodName)
			{
				case "GetFilterSettings":
					return new ReturnMessage(Remoted(filter.GetSettings()), null, 0, call.LogicalCallContext, call);
				case "SetFilterSettings":
					filter.SetSettings(Remoted((IMailFilterSettings)call.Args[3]));
					return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
				default:
					return new ReturnMessage(new NotSupportedException(call.MethodName + " is not asked by this test"), call);
			}
		}
	}

	/// <summary>
	/// The web administration of the plug-ins as the MailGateway site joins it: the dialogs it finds in the plug-in
	/// assemblies by module GUID, the console's web methods that read and store a filter's settings (and the update
	/// settings), and the plug-ins' own web methods.
	/// </summary>
	[Collection("Process state")]
	public class PluginAdministrationTests : IDisposable
	{
		private readonly string _root = Path.Combine(Path.GetTempPath(), "pluginadministration-" + Guid.NewGuid().ToString("N"));

		public PluginAdministrationTests()
		{
			// the installation whose App folder holds the site's templates, as the build lays them out in bin/App
			string templates = Path.Combine(TestEnvironment.BinPath, "App", "Templates");
			foreach (string file in Directory.GetFiles(templates, "*.html", SearchOption.AllDirectories))
			{
				string target = Path.Combine(_root, "App", "Templates", file.Substring(templates.Length + 1));
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(file, target);
			}
			Configuration.InstallationPath = _root;
		}

		public void Dispose()
		{
			Configuration.InstallationPath = null;
			Directory.Delete(_root, true);
		}

		/// <summary>
		/// The paths of the site's application, as the web server gives them to its requests: the site's cache keeps an
		/// entry for a time only there. Disposing it takes them back.
		/// </summary>
		private sealed class SiteApplication : IDisposable
		{
			public SiteApplication(string path)
			{
				AppDomain.CurrentDomain.SetData(".appPath", path);
				AppDomain.CurrentDomain.SetData(".appVPath", "/");
			}

			public void Dispose()
			{
				AppDomain.CurrentDomain.SetData(".appPath", null);
				AppDomain.CurrentDomain.SetData(".appVPath", null);
			}
		}

		/// <summary>The site's error log, which a refused request is published to: off, as its defaults have it.</summary>
		private sealed class SiteExceptionLog : ExceptionLog
		{
		}

		/// <summary>A GUID in a query string of the site: its bytes in Base64.</summary>
		private static string Base64(Guid guid)
		{
			return Uri.EscapeDataString(Convert.ToBase64String(guid.ToByteArray()));
		}

		[Fact]
		public void ASendersBlockedDomainAddedThroughTheFiltersPluginDialogAndWebMethodIsStoredWithThePolicy()
		{
			SenderFilterSettings settings = new SenderFilterSettings();
			settings.GlobalBlackListDomains = new[] { "bad.example" };
			using (FilterEngine engine = new FilterEngine(ProductHostTypeEnum.ESKD))
			using (PolicyAdministrationStandIn.Install())
			{
				engine.SetPolicy(MailDirectionEnum.Inbound, FilterEngine.Filter(InboundSenderFilter.MODULE_GUID, settings));
				Guid policyGuid = PolicyManager.Current.GetDefaultPolicy(PluginUsergroupConstants.DEFAULT_USERGROUPID).PolicyGUID;

				// the policy page opens the filter's dialog by the filter's module GUID: its form, in the language of the user
				BaseDialog<TestRequestHandlerContext> dialog = new SiteDialogManager().Find(SiteDialogManager.Name(InboundSenderFilter.MODULE_GUID));
				string form;
				Assert.Equal(HttpErrorCodeEnum.OK, SiteWorkerRequest.Handle(dialog.ProcessRequest, "dlg/senderfilter", "", "GET", null, SecurityTypeEnum.SolutionAdministration, out form));
				Assert.Contains("senderfilter", form);
				Assert.Contains("john.smith@example.com", form);

				// the dialog loads the policy's settings of the filter through the console's web method
				string query = "PolicyGuid=" + Base64(policyGuid) + "&FilterGuid=" + Base64(InboundSenderFilter.MODULE_GUID) + "&MailDirection=" + (int)MailDirectionEnum.Inbound;
				EnterprisePoliciesWebMethodHandler policies = new EnterprisePoliciesWebMethodHandler();
				string loaded;
				Assert.Equal(HttpErrorCodeEnum.OK, SiteWorkerRequest.Handle(policies.ProcessRequest, "wm/filtersettings", query, "GET", null, SecurityTypeEnum.SolutionAdministration, out loaded));
				Assert.Contains("\"bad.example\"", loaded);

				// and saves them changed: another blocked domain
				string changed = loaded.Replace("\"bad.example\"", "\"bad.example\",\"worse.example\"");
				string saved;
				Assert.Equal(HttpErrorCodeEnum.No_Content, SiteWorkerRequest.Handle(policies.ProcessRequest, "wm/filtersettings", query, "PUT", changed, SecurityTypeEnum.SolutionAdministration, out saved));

				SenderFilterSettings stored = (SenderFilterSettings)PolicyManager.Current.GetPolicy(policyGuid).GetMailFilter(InboundSenderFilter.MODULE_GUID, MailDirectionEnum.Inbound).GetSettings();
				Assert.Equal(new[] { "bad.example", "worse.example" }, stored.GlobalBlackListDomains);
				Assert.Equal(MailFilterResponseEnum.Block, engine.Process(FilterEngine.TextMail("Win", "You won", from: "offers@worse.example"), mailFrom: "offers@worse.example").Response);

				// a user who may not administer the policy does not change it
				Assert.Throws<PellaLor.Common.IO.Serialization.JSON.JSONException>(() =>
					SiteWorkerRequest.Handle(policies.ProcessRequest, "wm/filtersettings", query, "PUT", loaded, SecurityTypeEnum.User, out saved));
				Assert.Equal(2, ((SenderFilterSettings)PolicyManager.Current.GetPolicy(policyGuid).GetMailFilter(InboundSenderFilter.MODULE_GUID, MailDirectionEnum.Inbound).GetSettings()).GlobalBlackListDomains.Length);
			}
		}

		[Fact]
		public void ThePluginsWebMethodsCheckWhatTheirDialogsEnterAndRefuseOtherVerbsAndForgedUnlockLinks()
		{
			TestWebMethodManager site = new TestWebMethodManager(SecurityTypeEnum.SolutionAdministration);
			int status;
			string answer;

			// the IP address filter's dialog has an address, a name or a range checked before it adds it to a list
			string validate = "wm/" + SiteDialogManager.Name(PellaLor.Common.Policy.Filter.IPAddress.Inbound.IPAddressFilter.MODULE_GUID) + "validateipaddressentry";
			Assert.True(SiteWorkerRequest.Send(site, validate, "entry=192.0.2.1-192.0.2.9", "POST", null, out status, out answer));
			Assert.Equal(200, status);
			Assert.Contains("\"valid\":true", answer);
			Assert.Contains("\"IPAddressRanges\":[{\"Start\":\"192.0.2.1\",\"End\":\"192.0.2.9\"}]", answer);
			Assert.True(SiteWorkerRequest.Send(site, validate, "entry=192.0.2.1", "GET", null, out status, out answer));
			Assert.Equal(405, status);

			// the dump-to-file action's dialog has the folder it writes to checked: it must exist on the server
			string folder = "wm/" + SiteDialogManager.Name(new Guid("{61E45910-3BEA-42b4-B183-FBCE2F69B1BC}")) + "validatedirectorypath";
			Assert.True(SiteWorkerRequest.Send(site, folder, "entry=" + Uri.EscapeDataString(_root), "GET", null, out status, out answer));
			Assert.Contains("true", answer);
			Assert.True(SiteWorkerRequest.Send(site, folder, "entry=" + Uri.EscapeDataString(Path.Combine(_root, "missing")), "GET", null, out status, out answer));
			Assert.Contains("false", answer);
			Assert.True(SiteWorkerRequest.Send(site, folder, "entry=" + Uri.EscapeDataString(_root), "POST", null, out status, out answer));
			Assert.Equal(405, status);

			// the quarantine's unlock page releases a mail without a login only with the token its link was given
			TestWebMethodManager anyone = new TestWebMethodManager(SecurityTypeEnum.Unknown);
			string unlock = "wm/" + SiteDialogManager.Name(new Guid("{6D349EEB-3C6D-4700-AB92-54F59B219D2E}")) + "quarantineunlock";
			string data = Conversion.ConvertToHexString(Guid.NewGuid().ToByteArray()) + Conversion.ConvertToHexString(Guid.NewGuid().ToByteArray());
			Assert.True(SiteWorkerRequest.Send(anyone, unlock, "", "POST", "{\"Data\":\"" + data + "\",\"Sec\":\"0123\"}", out status, out answer));
			Assert.Equal(403, status);
			Assert.True(SiteWorkerRequest.Send(anyone, unlock, "", "POST", "{}", out status, out answer));
			Assert.Equal(400, status);
			// nor by the IDs of a mail of another user than the one logged in
			Assert.True(SiteWorkerRequest.Send(anyone, unlock, "", "POST", "{\"MailID\":\"" + Guid.NewGuid() + "\",\"UserID\":\"" + Guid.NewGuid() + "\"}", out status, out answer));
			Assert.Equal(401, status);
		}

		[Fact]
		public void TheIPAddressListsOfAFiltersSettingsComeBackUnchangedFromTheSite()
		{
			PellaLor.Common.Policy.Filter.IPAddress.IPAddressFilterSettings settings = new PellaLor.Common.Policy.Filter.IPAddress.IPAddressFilterSettings();
			settings.GlobalBlackList = PellaLor.Common.Policy.Filter.IPAddress.Datatypes.ExIPAddressEntryParser.Parse("192.0.2.0 - 192.0.2.255");
			Guid ipFilter = PellaLor.Common.Policy.Filter.IPAddress.Inbound.IPAddressFilter.MODULE_GUID;
			using (FilterEngine engine = new FilterEngine(ProductHostTypeEnum.ESKD))
			using (PolicyAdministrationStandIn.Install())
			{
				engine.SetPolicy(MailDirectionEnum.Inbound, FilterEngine.Filter(ipFilter, settings));
				Guid policyGuid = PolicyManager.Current.GetDefaultPolicy(PluginUsergroupConstants.DEFAULT_USERGROUPID).PolicyGUID;
				string query = "PolicyGuid=" + Base64(policyGuid) + "&FilterGuid=" + Base64(ipFilter) + "&MailDirection=" + (int)MailDirectionEnum.Inbound;
				EnterprisePoliciesWebMethodHandler policies = new EnterprisePoliciesWebMethodHandler();

				// the dialog shows the range it loaded, and saving the settings unchanged keeps it
				string loaded, saved;
				SiteWorkerRequest.Handle(policies.ProcessRequest, "wm/filtersettings", query, "GET", null, SecurityTypeEnum.SolutionAdministration, out loaded);
				Assert.Contains("\"Start\":\"192.0.2.0\"", loaded);
				Assert.Equal(HttpErrorCodeEnum.No_Content, SiteWorkerRequest.Handle(policies.ProcessRequest, "wm/filtersettings", query, "PUT", loaded, SecurityTypeEnum.SolutionAdministration, out saved));
				Assert.Equal(MailFilterResponseEnum.Reject, engine.Process(FilterEngine.TextMail("Hello", "Hi Bob"), senderIP: "192.0.2.77").Response);
			}
		}

		[Fact]
		public void TheAdministratorResetsTheFilterSettingsOfTheUserHeNamesNotHisOwn()
		{
			PellaLor.Tests.PolicyAction.TestUser bob = new PellaLor.Tests.PolicyAction.TestUser("bob@example.com", PluginUsergroupConstants.DEFAULT_USERGROUPID);
			List<IMethodCallMessage> deletes = new List<IMethodCallMessage>();
			EnterpriseCacheManager.ClearUserList();
			using (new SiteApplication(_root))
			using (PolicyAdministrationStandIn.Install(call =>
			{
				if (call.MethodName == "GetUserList")
					return new PluginUserList(new IPluginUser[] { bob });
				deletes.Add(call);
				return null;
			}))
			{
				string query = "FilterGuid=" + Base64(InboundSenderFilter.MODULE_GUID) + "&UniqueUserID=" + Base64(bob.UniqueID);
				string answer;
				Assert.Equal(HttpErrorCodeEnum.No_Content, SiteWorkerRequest.Handle(new EnterprisePoliciesWebMethodHandler().ProcessRequest, "wm/userfiltersettings", query, "DELETE", null, SecurityTypeEnum.SolutionAdministration, out answer));
			}
			EnterpriseCacheManager.ClearUserList();
			Assert.Equal("DeleteFilterUserSettings", Assert.Single(deletes).MethodName);
			Assert.Equal(bob.UniqueID, deletes[0].Args[0]);
			Assert.Equal(InboundSenderFilter.MODULE_GUID, deletes[0].Args[1]);
		}

		[Fact]
		public void UpdateSettingsRefusedByTheirCheckAreNotReadBackAsTheStoredOnes()
		{
			UpdateManagerService.UpdateSettings stored = new UpdateManagerService.UpdateSettings(new List<ProductUpdateSetting> { new EnterpriseProductUpdateSetting() });
			string query = "updateGuid=" + Base64(stored.GetIncludeUpdateSettings()[0].ModuleGUID);
			EnterpriseUpdateWebMethodHandler update = new EnterpriseUpdateWebMethodHandler();
			EnterpriseCacheManager.ClearUpdateManagerSettings();
			using (new SiteApplication(_root))
			using (new SiteExceptionLog())
			using (PolicyAdministrationStandIn.Install(call => call.MethodName == "GetUpdateManagerSettings" ? stored.Clone() : null))
			{
				string answer;
				Assert.Equal(HttpErrorCodeEnum.OK, SiteWorkerRequest.Handle(update.ProcessRequest, "wm/updateconfiguration", query, "GET", null, SecurityTypeEnum.SolutionAdministration, out answer));
				Assert.Contains("\"InitiationType\":1", answer);

				// an initiation type the update manager does not know is refused
				Assert.Throws<PellaLor.Common.IO.Serialization.JSON.JSONException>(() =>
					SiteWorkerRequest.Handle(update.ProcessRequest, "wm/updateconfiguration", query, "POST", "{\"InitiationType\":9}", SecurityTypeEnum.SolutionAdministration, out answer));

				// and the page reads the stored settings after it
				Assert.Equal(HttpErrorCodeEnum.OK, SiteWorkerRequest.Handle(update.ProcessRequest, "wm/updateconfiguration", query, "GET", null, SecurityTypeEnum.SolutionAdministration, out answer));
				Assert.Contains("\"InitiationType\":1", answer);
			}
			EnterpriseCacheManager.ClearUpdateManagerSettings();
		}
	}
}
