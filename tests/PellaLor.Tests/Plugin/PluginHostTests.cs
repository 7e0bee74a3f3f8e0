using System;
using System.Collections.Generic;
using System.IO;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.Server;
using Xunit;

namespace PellaLor.Tests.Plugin
{
	/// <summary>
	/// The plug-in manager and the plug-in service manager over a plug-in folder that holds a copy of
	/// this assembly. Its plug-in services below are allowed only while the environment variable
	/// ALLOW_VARIABLE is set by a test of this class, so the plug-in hosts of other tests do not use them.
	/// </summary>
	[Collection("Process state")]
	public class PluginHostTests : IDisposable
	{
		private static readonly Guid COUNTING_SERVICE_GUID = new Guid("{5D0C6B2E-7A41-4C8E-9B1F-2E6A7C3D4F01}");
		private static readonly Guid DUPLICATE_SERVICE_GUID = new Guid("{5D0C6B2E-7A41-4C8E-9B1F-2E6A7C3D4F02}");
		private static readonly Guid FORBIDDEN_SERVICE_GUID = new Guid("{5D0C6B2E-7A41-4C8E-9B1F-2E6A7C3D4F03}");
		private static readonly Guid SERVER_ONLY_SERVICE_GUID = new Guid("{5D0C6B2E-7A41-4C8E-9B1F-2E6A7C3D4F04}");

		private const string ALLOW_VARIABLE = "PELLALOR_TESTS_ALLOW_TEST_PLUGINS";

		public abstract class TestServiceBase : PluginService
		{
			public int StartCount;

			protected TestServiceBase()
				: base(null)
			{
			}

			public override bool PluginAllowed
			{
				get { return Environment.GetEnvironmentVariable(ALLOW_VARIABLE) == "1"; }
			}

			public override Guid UpdateModuleGUID
			{
				get { return Guid.Empty; }
			}

			public override string GetModuleDescription(int languageID)
			{
				return GetType().Name;
			}

			public override string GetModuleFullName(int languageID)
			{
				return GetType().Name;
			}

			public override IPluginServiceSettings CreateDefaultSettings()
			{
				return null;
			}

			protected override void LoadSettingsCallback(IPluginServiceSettings settings)
			{
			}

			protected override void StartPluginServiceCallback()
			{
				StartCount++;
			}

			protected override void StopPluginServiceCallback()
			{
			}

			[PluginMethodInvokeType(PluginInvokeTypeEnum.SingleInstanceRead)]
			public int GetStartCount()
			{
				return StartCount;
			}
		}

		public sealed class CountingService : TestServiceBase
		{
			public override Guid ModuleGUID
			{
				get { return COUNTING_SERVICE_GUID; }
			}
		}

		public sealed class DuplicateServiceA : TestServiceBase
		{
			public override Guid ModuleGUID
			{
				get { return DUPLICATE_SERVICE_GUID; }
			}
		}

		public sealed class DuplicateServiceB : TestServiceBase
		{
			public override Guid ModuleGUID
			{
				get { return DUPLICATE_SERVICE_GUID; }
			}
		}

		public sealed class ForbiddenService : TestServiceBase
		{
			public override Guid ModuleGUID
			{
				get { return FORBIDDEN_SERVICE_GUID; }
			}

			public override bool PluginAllowed
			{
				get { return false; }
			}
		}

		public sealed class ServerOnlyService : TestServiceBase
		{
			public override Guid ModuleGUID
			{
				get { return SERVER_ONLY_SERVICE_GUID; }
			}

			public override bool RunOnlyOnServer
			{
				get { return true; }
			}
		}

		private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

		public PluginHostTests()
		{
			string plugins = Path.Combine(_folder, "Plugins");
			Directory.CreateDirectory(plugins);
			File.Copy(typeof(PluginHostTests).Assembly.Location, Path.Combine(plugins, "PellaLor.Tests.dll"));
			Environment.SetEnvironmentVariable(ALLOW_VARIABLE, "1");
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable(ALLOW_VARIABLE, null);
			try
			{
				Directory.Delete(_folder, true);
			}
			catch (IOException)
			{
			}
		}

		private PluginManager CreatePluginManager()
		{
			return new PluginManager(new string[] { _folder, Path.Combine(_folder, "Plugins") });
		}

		[Fact]
		public void HostFindsTheServicesOfThePluginFolderAndStartsThem()
		{
			PluginManager pluginManager = CreatePluginManager();
			Assert.True(pluginManager.IsPluginService(COUNTING_SERVICE_GUID));

			PluginServiceManager serviceManager = new PluginServiceManager(true, pluginManager);
			try
			{
				serviceManager.Start();

				IPluginService service = serviceManager.GetPluginService(COUNTING_SERVICE_GUID);
				Assert.True(service.IsStarted);
				// the host calls a plug-in method by name; a second Start does not start it again
				serviceManager.StartPluginService(COUNTING_SERVICE_GUID);
				Assert.Equal(1, service.PluginMethodInvocation("GetStartCount", new object[0], true));

				serviceManager.Stop();
				Assert.False(service.IsStarted);
			}
			finally
			{
				serviceManager.Dispose();
			}
		}

		[Fact]
		public void PluginsNotAllowedOrRepeatingAModuleGuidAreNotUsed()
		{
			PluginManager pluginManager = CreatePluginManager();
			List<Guid> order = new List<Guid>(pluginManager.PluginOrder);

			Assert.Equal(PluginTypeEnum.Unknown, pluginManager.GetPluginType(FORBIDDEN_SERVICE_GUID));
			Assert.Null(pluginManager.NewPluginServiceInstance(FORBIDDEN_SERVICE_GUID));
			Assert.Equal(1, order.FindAll(guid => guid == DUPLICATE_SERVICE_GUID).Count);

			// a service that runs only on the server is not started on a client
			PluginServiceManager serviceManager = new PluginServiceManager(false, pluginManager);
			try
			{
				serviceManager.Start();
				Assert.False(serviceManager.GetPluginService(SERVER_ONLY_SERVICE_GUID).IsStarted);
				Assert.True(serviceManager.GetPluginService(COUNTING_SERVICE_GUID).IsStarted);
			}
			finally
			{
				serviceManager.Dispose();
			}
		}

		[Fact]
		public void PluginMethodsWithoutTheInvokeAttributeCannotBeCalledByName()
		{
			IPluginService service = CreatePluginManager().NewPluginServiceInstance(COUNTING_SERVICE_GUID);
			Assert.Throws<MissingMethodException>(() => service.PluginMethodInvocation("ToString", new object[0], true));
		}
	}
}
