using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PellaLor.Common;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Update;
using PellaLor.Enterprise.Plugin.v1.Client.Service.UpdateManager;
using Xunit;

namespace PellaLor.Tests.NotifyUpdate
{
	/// <summary>
	/// The update manager of 044 as the plug-in service manager creates and starts it, against an
	/// update server on 127.0.0.1 (the app setting ProductUpdateServerUrl points at it) that
	/// answers in the plain XML form of the update core: it offers a newer MSI of the product.
	/// </summary>
	[Collection("Process state")]
	public class UpdateManagerTests : IDisposable
	{
		private static readonly Guid PRODUCT_GUID = new Guid(WhitelabelConfiguration.ProductUpdateGuid);

		private readonly HttpListener _listener;
		private readonly List<string> _requests = new List<string>();
		private readonly PluginServiceManager _serviceManager;

		public UpdateManagerTests()
		{
			// the product is at 5.0.7.6; the server offers 5.0.8.0
			string server;
			_listener = TestEnvironment.UpdateServer("5.0.8.0", out server, _requests);

			Configuration.AppSettings = new NameValueCollection { { "ProductUpdateServerUrl", server + "update" } };
			_serviceManager = new PluginServiceManager(true, new PluginManager(Configuration.PluginPaths));
			_serviceManager.StartPluginService(UpdateManagerService.MODULE_GUID);
		}

		public void Dispose()
		{
			_serviceManager.Dispose();
			_listener.Close();
			Configuration.AppSettings = null;
		}

		private IPluginService UpdateManager
		{
			get { return _serviceManager.GetPluginService(UpdateManagerService.MODULE_GUID); }
		}

		[Fact]
		public void TheUpdateManagerStartedAsAPluginServiceReportsTheProductUpdateOfTheUpdateServer()
		{
			Assert.IsType<EnterpriseUpdateManagerService>(UpdateManager);
			Assert.True(UpdateManager.IsStarted);

			object[] result = (object[])UpdateManager.PluginMethodInvocation("CheckForUpdate", new object[] { PRODUCT_GUID, 0 }, true);

			Assert.Equal(true, result[0]);
			Assert.Equal("setup.msi", result[1]);
			// the product asks under its update GUID, from the version it has
			Assert.Contains("product=" + PRODUCT_GUID.ToString("D").ToUpperInvariant() + "&lsn=" + Conversion.ConvertVersionNumberToLong("5.0.7.6"), _requests[0]);
		}

		[Fact]
		public void AModuleWhoseUpdatesAreOffIsNotChecked()
		{
			UpdateManagerService.UpdateSettings settings = (UpdateManagerService.UpdateSettings)UpdateManager.PluginMethodInvocation("GetSettings", null, true);
			settings.GetUpdateSetting(PRODUCT_GUID).InitiationType = ProductUpdateInitiationTypeEnum.Off;
			UpdateManager.PluginMethodInvocation("SetSettings", new object[] { settings }, false);

			object[] result = (object[])UpdateManager.PluginMethodInvocation("CheckForUpdate", new object[] { PRODUCT_GUID, 0 }, true);

			Assert.Equal(false, result[0]);
			Assert.Empty(_requests);
		}
	}
}
