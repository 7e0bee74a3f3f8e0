using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace PellaLor.Tests.WindowsTools
{
	/// <summary>The tools of PellaLor.Common.Windows.dll that change the machine, run as programs in installations of their own.</summary>
	public class ProgramToolsTests
	{
		[Fact]
		public void TheRegistryLocatorPointsTheRegistryEditorAtTheProductsInstallationKey()
		{
			using (ToolsInstallation installation = new ToolsInstallation())
			{
				// the registry editor's key of the user (Mono's registry under the home: a folder per key)
				string regedit = Path.Combine(installation.Home, ".mono", "registry", "CurrentUser", "software", "microsoft", "windows", "currentversion", "applets", "regedit");
				Directory.CreateDirectory(regedit);

				// no registry editor can be started here: the tool writes the key, then reports the failed start
				Assert.Equal(1, installation.RunApplication("RegistryLocator"));

				XElement lastKey = System.Linq.Enumerable.Single(XDocument.Load(Path.Combine(regedit, "values.xml")).Root.Elements("value"), v => (string)v.Attribute("name") == "Lastkey");
				Assert.Matches(@"^Computer\\HKEY_LOCAL_MACHINE\\Software\\.+\\Installation$", lastKey.Value);
			}
		}

		[Fact]
		public void TheRegistryLocatorWritesTheKeyForAUserWhoNeverRanTheRegistryEditor()
		{
			using (ToolsInstallation installation = new ToolsInstallation())
			{
				Assert.Equal(1, installation.RunApplication("RegistryLocator"));

				string regedit = Path.Combine(installation.Home, ".mono", "registry", "CurrentUser", "software", "microsoft", "windows", "currentversion", "applets", "regedit");
				Assert.Contains("Installation", File.ReadAllText(Path.Combine(regedit, "values.xml")));
			}
		}

		[Fact]
		public void TheFrameworkToolsRunWithoutNgenWhereNoFrameworkFolderIsFoundAndTheNGenProcessorWantsOneVerb()
		{
			using (ToolsInstallation installation = new ToolsInstallation())
			{
				Assert.Equal(0, installation.RunApplication("NETFrameworkInstaller"));
				Assert.Equal(0, installation.RunApplication("NGenProcessor", "install"));
				Assert.Equal(1, installation.RunApplication("NGenProcessor"));
			}
		}

		[Fact]
		public void TheAntivirusDefinitionUpdaterPreparesTheDefinitionsAndStaysOpenWhenTheEngineIsNotUpdated()
		{
			using (ToolsInstallation installation = new ToolsInstallation())
			using (Process updater = installation.StartApplication("AntivirusDefinitionUpdater"))
			{
				try
				{
					// a successful update ends the tool two seconds after it; the antivirus stand-in answers "not connected",
					// so the tool shows the failure and waits for the user
					Assert.False(updater.WaitForExit(15000));
					Assert.True(Directory.Exists(Path.Combine(installation.Root, "Antivirus")));
				}
				finally
				{
					TestEnvironment.Kill(updater);
				}
			}
		}
	}
}
