using System;
using System.IO;
using System.Security.Principal;
using System.Web;
using System.Web.Hosting;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Controls.ClientCookieData;
using PellaLor.Common.Web.Plugins.JSON;
using PellaLor.Common.Web.WebMethods;
using PellaLor.Enterprise.Administration.WebMethods;
using Xunit;

namespace PellaLor.Tests.Web
{
	/// <summary>A site's request context, the console's web method context (/wm/name), with the user named by the test.</summary>
	public sealed class TestRequestHandlerContext : EnterpriseWebMethodContext
	{
		private readonly ClientCookieDataManager _cookieData;
		private readonly SecurityTypeEnum _userSecurityType;

		public TestRequestHandlerContext(HttpContext context, SecurityTypeEnum userSecurityType)
			: base(context)
		{
			_cookieData = new ClientCookieDataManager(context);
			_userSecurityType = userSecurityType;
		}

		public override ClientCookieDataManager ClientCookieData { get { return _cookieData; } }
		public override Guid UniqueUserID { get { return Guid.Empty; } }
		public override SecurityTypeEnum UserSecurityType { get { return _userSecurityType; } }
		public override Guid UserUsergroupID { get { return Guid.Empty; } }
		public override Guid UsergroupID { get; set; }
		public override void DisableCompression() { }
	}

	/// <summary>A site's web method that changes settings: it answers with its own name, and only to administrators.</summary>
	public sealed class SettingsWebMethodHandler : WebMethodRequestHandler<TestRequestHandlerContext>
	{
		public override string[] SupportedWebMethodNames { get { return new[] { "Settings" }; } }

		protected override HttpErrorCodeEnum ProcessRequestCallback(TestRequestHandlerContext handlerContext)
		{
			return JSONHelper.OutputJSON(handlerContext, "settings");
		}
	}

	/// <summary>A site's style sheet: cached by the browser under an etag of its version; counts how often it is built.</summary>
	public sealed class StyleSheetRequestHandler : BaseRequestHandler<TestRequestHandlerContext>
	{
		public int Built;

		public override bool RequiresAuthentication { get { return false; } }
		protected override bool SupportsCaching { get { return true; } }
		protected override string DefaultContentType { get { return "text/css"; } }

		protected override void GetBrowserCacheValues(TestRequestHandlerContext handlerContext, out string etag, out int secondsInCache)
		{
			etag = new EtagBuilder("site.css").Append(1).ToString();
			secondsInCache = 3600;
		}

		protected override HttpErrorCodeEnum ProcessRequestCallback(TestRequestHandlerContext handlerContext)
		{
			Built++;
			handlerContext.WriteContent("body{}");
			return HttpErrorCodeEnum.OK;
		}
	}

	/// <summary>A request of a browser that sends the etag and time of its cached copy.</summary>
	public sealed class ConditionalWorkerRequest : SimpleWorkerRequest
	{
		private readonly string _ifNoneMatch;
		private readonly string _ifModifiedSince;

		public ConditionalWorkerRequest(string page, TextWriter output, string ifNoneMatch, string ifModifiedSince)
			: base("/", Path.GetTempPath(), page, string.Empty, output)
		{
			_ifNoneMatch = ifNoneMatch;
			_ifModifiedSince = ifModifiedSince;
		}

		public override string GetKnownRequestHeader(int index)
		{
			switch (index)
			{
				case HeaderIfNoneMatch:
					return _ifNoneMatch;
				case HeaderIfModifiedSince:
					return _ifModifiedSince;
				default:
					return base.GetKnownRequestHeader(index);
			}
		}
	}

	/// <summary>A request of a browser that sends back the cookie the site set.</summary>
	public sealed class CookieWorkerRequest : SimpleWorkerRequest
	{
		private readonly string _cookie;

		public CookieWorkerRequest(string page, HttpCookie cookie)
			: base("/", Path.GetTempPath(), page, string.Empty, new StringWriter())
		{
			_cookie = cookie.Name + "=" + cookie.Value;
		}

		public override string GetKnownRequestHeader(int index)
		{
			return index == HeaderCookie ? _cookie : base.GetKnownRequestHeader(index);
		}
	}

	/// <summary>A site's web-method manager: the framework's own handlers and the site's settings handler.</summary>
	public sealed class TestWebMethodManager : WebMethodManager<TestRequestHandlerContext, IAdminInteraction>
	{
		private readonly SecurityTypeEnum _userSecurityType;

		public TestWebMethodManager(SecurityTypeEnum userSecurityType)
		{
			_userSecurityType = userSecurityType;
			AddWebMethodRequestHandler(new SettingsWebMethodHandler());
		}

		protected override IAdminInteraction GetAdminInteraction() { return null; }
		protected override PluginUserList GetUserList() { return null; }
		protected override WebMethodRequestHandler<TestRequestHandlerContext> GetTextResourceHandler() { return null; }

		protected override bool GetPolicyAccessAllowed(TestRequestHandlerContext handlerContext, PolicyPluginMethodCallRequestData requestData, bool isUserFilter, out bool administrationAllowed)
		{
			administrationAllowed = false;
			return false;
		}

		protected override TestRequestHandlerContext GetRequestHandlerContext(HttpContext context)
		{
			return new TestRequestHandlerContext(context, _userSecurityType);
		}
	}

	[Collection("Process state")]
	public sealed class WebMethodManagerTests
	{
		/// <summary>Runs a GET of the page through the manager; returns whether it handled it, the status and the body.</summary>
		private static bool Request(TestWebMethodManager manager, string page, IPrincipal user, out HttpResponse response, out string body)
		{
			StringWriter output = new StringWriter();
			HttpContext context = new HttpContext(new SimpleWorkerRequest("/", Path.GetTempPath(), page, string.Empty, output));
			if (user != null)
			{
				context.User = user;
			}
			HttpContext.Current = context;
			try
			{
				bool handled = manager.ProcessRequest(context);
				context.Response.Flush();
				response = context.Response;
				body = output.ToString();
				return handled;
			}
			finally
			{
				HttpContext.Current = null;
			}
		}

		private static IPrincipal LoggedIn()
		{
			return new GenericPrincipal(new GenericIdentity("admin"), new string[0]);
		}

		[Fact]
		public void WebMethodsAreDispatchedByNameAndGuardedByTheUsersSecurityType()
		{
			HttpResponse response;
			string body;

			// the administrator reaches the handler by its name, in any case
			Assert.True(Request(new TestWebMethodManager(SecurityTypeEnum.Administrator), "wm/settings", LoggedIn(), out response, out body));
			Assert.Equal(200, response.StatusCode);
			Assert.Contains("settings", body);

			// a user below the handler's security type gets a JSON error, as does a request without login
			Assert.True(Request(new TestWebMethodManager(SecurityTypeEnum.User), "wm/settings", LoggedIn(), out response, out body));
			Assert.Equal(401, response.StatusCode);
			Assert.Equal("application/json", response.ContentType);
			Assert.DoesNotContain("\"settings\"", body);
			Assert.True(Request(new TestWebMethodManager(SecurityTypeEnum.Administrator), "wm/settings", null, out response, out body));
			Assert.Equal(401, response.StatusCode);

			// a name no handler serves is left to the site
			Assert.False(Request(new TestWebMethodManager(SecurityTypeEnum.Administrator), "wm/unknown", LoggedIn(), out response, out body));
		}

		[Fact]
		public void ResourceIsNotBuiltAgainWhileTheBrowsersCopyOfItsEtagIsFresh()
		{
			StyleSheetRequestHandler handler = new StyleSheetRequestHandler();
			string etag = new BaseRequestHandler<TestRequestHandlerContext>.EtagBuilder("site.css").Append(1).ToString();
			string now = HttpStrategy.ConvertDateTimeToWebClientDateTime(DateTime.UtcNow);

			Assert.Equal(HttpErrorCodeEnum.Not_Modified, Handle(handler, etag, now));
			Assert.Equal(0, handler.Built);

			// another version, or a copy older than the time in cache, is built again
			string other = new BaseRequestHandler<TestRequestHandlerContext>.EtagBuilder("site.css").Append(2).ToString();
			Assert.Equal(HttpErrorCodeEnum.OK, Handle(handler, other, now));
			Assert.Equal(HttpErrorCodeEnum.OK, Handle(handler, etag, HttpStrategy.ConvertDateTimeToWebClientDateTime(DateTime.UtcNow.AddHours(-2))));
			Assert.Equal(HttpErrorCodeEnum.OK, Handle(handler, null, null));
			Assert.Equal(3, handler.Built);
		}

		[Fact]
		public void TheAddressAskedForBeforeTheLoginIsReadBackFromTheBrowsersCookie()
		{
			// the console keeps the address a browser asked for without a login, for after it
			const string address = "/reports?period=2024-01-01~2024-01-31";
			HttpContext first = new HttpContext(new SimpleWorkerRequest("/", Path.GetTempPath(), "reports", string.Empty, new StringWriter()));
			new ClientCookieDataManager(first).WriteString("LoginRedirectUrl", address, false);
			HttpCookie cookie = first.Response.Cookies[ClientCookieDataManager.CLIENT_DATA_COOKIE_NAME];
			Assert.Contains("+", cookie.Value);

			HttpContext next = new HttpContext(new CookieWorkerRequest("login", cookie));
			Assert.Equal(address, new ClientCookieDataManager(next).GetString("LoginRedirectUrl"));
		}

		private static HttpErrorCodeEnum Handle(StyleSheetRequestHandler handler, string ifNoneMatch, string ifModifiedSince)
		{
			HttpContext context = new HttpContext(new ConditionalWorkerRequest("site.css", new StringWriter(), ifNoneMatch, ifModifiedSince));
			return handler.ProcessRequest(new TestRequestHandlerContext(context, SecurityTypeEnum.User));
		}
	}
}
