/*
 * Serves administration AJAX calls. The func query value is lowercased, looked up in a table of
 * known names that is built on first use, and dispatched to a static helper. Whatever string the
 * helper returns is written to a response marked not cacheable. Most helpers delegate to
 * AdminInterfaceFactory.Current, and several then clear the web cache through DataInterface.
 * AjaxSpecializedHandlerFactory sends requests whose handler-name value is Administration to this
 * handler and passes all others to the base factory.
 */
using System;
using System.Collections;
using System.Web;
using PellaLor.Enterprise.Web.Controls;
using System.ServiceProcess;

namespace PellaLor.Enterprise.Administration.Controls {

	/// <summary>
	/// Holds no instance state, since every method it calls is static, so one instance can serve
	/// many requests and IsReusable returns true.
	/// </summary>
	public class AjaxAdministration : IHttpHandler {

		public bool IsReusable { get { return true; } }

		public void ProcessRequest(HttpContext context) { ProcessRequestStatic(context); }

		/// <summary>
		/// Member names match the lowercase func strings used as keys in _requestFuncHash.
		/// </summary>
		private enum RequestFunctions {
			restartservice, queryservicestatus, updatecore, updatesem, updateowa,
			getupdatestatus, configurecom, encryptandsendcredentials, getcredentials,
			clearwebcache, removeowa, xpmenupanel, keepalive
		};

		/// <summary>
		/// Maps lowercase func names to RequestFunctions values. It is built on the first request
		/// and shared by every request after that.
		/// </summary>
		private static Hashtable _requestFuncHash;

		#region Implementating Methods
		public static void ProcessRequestStatic(HttpContext context) {
			// The table is filled in a local and assigned to the field only when complete, so a
			// reader sees either null or the full map. The 13 entries fit a capacity of 28 at load
			// factor 0.5.
			if (_requestFuncHash == null) {
				Hashtable hash = new Hashtable(28, 0.5F);
				hash.Add("restartservice", RequestFunctions.restartservice);
				hash.Add("queryservicestatus", RequestFunctions.queryservicestatus);
				hash.Add("updatecore", RequestFunctions.updatecore);
				hash.Add("updatesem", RequestFunctions.updatesem);
				hash.Add("updateowa", RequestFunctions.updateowa);
				hash.Add("getupdatestatus", RequestFunctions.getupdatestatus);
				hash.Add("configurecom", RequestFunctions.configurecom);
				hash.Add("encryptandsendcredentials", RequestFunctions.encryptandsendcredentials);
				hash.Add("getcredentials", RequestFunctions.getcredentials);
				hash.Add("clearwebcache", RequestFunctions.clearwebcache);
				hash.Add("removeowa", RequestFunctions.removeowa);
				hash.Add("xpmenupanel", RequestFunctions.xpmenupanel);
				hash.Add("keepalive", RequestFunctions.keepalive);
				_requestFuncHash = hash;
			}
			HttpRequest request = context.Request;
			HttpResponse response = context.Response;
			// Responses report live service state, so the browser and proxies are told not to
			// cache them.
			response.Cache.SetCacheability(HttpCacheability.NoCache);

			string func = request.QueryString["func"];
			// A missing or empty func produces no body at all. An unknown func writes an empty
			// string.
			if (func != null && func.Length != 0) {
				string ret = string.Empty;
				// Lowercasing makes the lookup case-insensitive, so func=KeepAlive finds
				// keepalive.
				func = func.ToLower();
				object funcId = _requestFuncHash[func];
				if (funcId != null) {
					switch ((RequestFunctions)funcId) {
						case RequestFunctions.restartservice:
							// Convert.ToString of a bool gives True or False, which the client
							// receives as text.
							ret = Convert.ToString(RestartServiceInternal());
							break;
						case RequestFunctions.queryservicestatus:
							ret = Convert.ToString(GetServiceStatusInternal());
							break;
						case RequestFunctions.updatecore:
							// updateType is parsed as a signed byte and cast to UpdateTypeEnum. A
							// missing value gives 0, and non-numeric or out-of-range text throws.
							UpdateCore((UpdateTypeEnum)Convert.ToSByte(request.QueryString["updateType"]));
							break;
						case RequestFunctions.updatesem:
							UpdateSEM((UpdateTypeEnum)Convert.ToSByte(request.QueryString["updateType"]));
							break;
						case RequestFunctions.updateowa:
							UpdateOWA((UpdateTypeEnum)Convert.ToSByte(request.QueryString["updateType"]));
							break;
						case RequestFunctions.getupdatestatus:
							ret = GetUpdateStatus();
							break;
						case RequestFunctions.configurecom:
							ConfigureCOM();
							break;
						case RequestFunctions.encryptandsendcredentials:
							ret = EncryptAndSendCredentials(request.QueryString["u"], request.QueryString["p"], request.QueryString["d"]);
							break;
						case RequestFunctions.getcredentials:
							GetCredentials(request.QueryString["pwd"]);
							break;
						case RequestFunctions.clearwebcache:
							ClearWebCache();
							break;
						case RequestFunctions.removeowa:
							RemoveOWA();
							break;
						case RequestFunctions.xpmenupanel:
							XPMenuPanel.ExpandCollapseXPMenuPanel(request.QueryString["id"], request.QueryString["cmd"], request.QueryString["sesid"], context);
							break;
						case RequestFunctions.keepalive:
							KeepAlive();
							break;
					}
				}
				// Actions that return nothing leave ret empty, so the client receives an empty
				// body.
				response.Write(ret);
			}
		}

		private static string GetServiceStatusInternal() {
			ServiceControllerStatus status = ServiceControllerStatus.Stopped;
			try {
				if (AdminInterfaceFactory.ServerName == "127.0.0.1") {
					using (ServiceController sc = new ServiceController("PellaLor")) {
						status = sc.Status;
					}
				} else {
					using (ServiceController sc = new ServiceController("PellaLor", AdminInterfaceFactory.ServerName)) {
						status = sc.Status;
					}
				}
				// A Running service is reported Running only if TestAdministrationConnection
				// succeeds. If that call throws, the result is Initializing.
				if (status == ServiceControllerStatus.Running) {
					try {
						AdminInterfaceFactory.Current.TestAdministrationConnection();
						return "Running";
					} catch (Exception) {
						return "Initializing";
					}
				}
				switch (status) {
					case ServiceControllerStatus.ContinuePending:
						return "Continue pending";
					case ServiceControllerStatus.Paused:
						return "Paused";
					case ServiceControllerStatus.PausePending:
						return "Pause pending";
					case ServiceControllerStatus.Running:
						return "Running";
					case ServiceControllerStatus.StartPending:
						return "Starting";
					case ServiceControllerStatus.Stopped:
						return "Stopped";
					case ServiceControllerStatus.StopPending:
						return "Stopping";
				}
			} catch { /* do nothing */	}
			return "Unknown";
		}

		private static void ClearWebCache() { DataInterface.ClearWebCache(); }

		/// <summary>
		/// Returns false if the restart throws. The web cache is cleared only after a restart that
		/// succeeds.
		/// </summary>
		private static bool RestartServiceInternal() {
			try {
				AdminInterfaceFactory.Current.RestartService();
				DataInterface.ClearWebCache();
				return true;
			} catch (Exception) {
				return false;
			}
		}

		/// <summary>
		/// All three update helpers pass the same 2057 and true to Update and differ only in
		/// product type. Only UpdateSEM clears the web cache afterwards.
		/// </summary>
		private static void UpdateCore(UpdateTypeEnum type) {
			AdminInterfaceFactory.Current.Update(UpdateProductTypeEnum.Core, type, 2057, true);
		}

		private static void UpdateSEM(UpdateTypeEnum type) {
			AdminInterfaceFactory.Current.Update(UpdateProductTypeEnum.SEM, type, 2057, true);
			DataInterface.ClearWebCache();
		}

		private static void UpdateOWA(UpdateTypeEnum type) {
			AdminInterfaceFactory.Current.Update(UpdateProductTypeEnum.OWA, type, 2057, true);
		}

		private static void RemoveOWA() {
			AdminInterfaceFactory.Current.RemoveOWA();
		}

		/// <summary>
		/// When the admin interface answers, its status is prefixed with Running:. If the call
		/// throws, the plain service status such as Stopped is returned, so the client can tell the
		/// two cases apart.
		/// </summary>
		private static string GetUpdateStatus() {
			string ret = null;
			try {
				ret = "Running:" + AdminInterfaceFactory.Current.GetUpdateStatus();
			} catch (Exception) {
				ret = GetServiceStatusInternal();
			}
			return ret;
		}

		private static void ConfigureCOM() {
			AdminInterfaceFactory.Current.ConfigureCOM();
			DataInterface.ClearWebCache();
		}

		/// <summary>
		/// Packs the three values into one row of a Credentials table inside a DataSet.
		/// AcceptChanges leaves that row Unchanged, and the method returns whatever
		/// SetUserAccountInfo reports.
		/// </summary>
		private static string EncryptAndSendCredentials(string username, string password, string domain) {
			System.Data.DataSet ds = new System.Data.DataSet();
			System.Data.DataTable dt = ds.Tables.Add("Credentials");
			dt.BeginInit();
			dt.Columns.Add("username", Type.GetType("System.String"));
			dt.Columns.Add("password", Type.GetType("System.String"));
			dt.Columns.Add("domain", Type.GetType("System.String"));
			dt.EndInit();
			System.Data.DataRow dr = dt.NewRow();
			dr[0] = username;
			dr[1] = password;
			dr[2] = domain;
			dt.BeginLoadData();
			dt.Rows.Add(dr);
			dt.EndLoadData();
			dt.AcceptChanges();

			return AdminInterfaceFactory.Current.SetUserAccountInfo(ds, true);
		}

		private static void GetCredentials(string pwd) {}

		/// <summary>
		/// Touches the user list, installation details and period statistics. Every exception is
		/// swallowed, so the response is always an empty body.
		/// </summary>
		private static void KeepAlive() {
			try {
				DataInterface.GetUserList(false, true);
				DataInterface.GetInstallationDetails(false, true);
				
				// When IsHostedExchange is true, statistics are requested once per user group,
				// skipping groups marked suspended or deleted. Otherwise they are requested once
				// with int.MinValue as the group id. DateTime.MinValue to MaxValue spans the whole
				// period.
				if (DataInterface.IsHostedExchange()) {
					PellaLor.Enterprise.Data.UserGroupListEx uglUserGroups = DataInterface.GetUserGroups(true);
					foreach (PellaLor.Enterprise.Data.UserGroupList.UserGroupRow row in uglUserGroups.UserGroup.Rows) {
						if (row.suspended == 0 && row.deleted == 0)
							AdminInterfaceFactory.Current.GetGlobalPeriodStatistics(DateTime.MinValue, DateTime.MaxValue, Convert.ToInt32(row.userGroupID));
					}
				} else {
					AdminInterfaceFactory.Current.GetGlobalPeriodStatistics(DateTime.MinValue, DateTime.MaxValue, int.MinValue);
				}
			} catch (Exception) {}
		}
		#endregion Implementating Methods
	}

	public class AjaxSpecializedHandlerFactory : AjaxHandlerFactory {
		public override IHttpHandler GetHandler(HttpContext context, string requestType, string url, string pathTranslated) {
			// The loop runs only once, and break is used to fall through to the base handler.
			while (true) {
				string handlerName = context.Request.QueryString[AjaxHandlerFactory.HandlerNameKey];
				if (handlerName != null) {
					// The literal Administration is interned, so IsInterned returns that same
					// string for an equal query value. Any other value gives a different string or
					// null, and neither matches.
					string hn = string.IsInterned(handlerName);
					if (hn == "Administration")
						return new AjaxAdministration();
				}
				break;
			}
			return base.GetHandler(context, requestType, url, pathTranslated);
		}
	}
}
