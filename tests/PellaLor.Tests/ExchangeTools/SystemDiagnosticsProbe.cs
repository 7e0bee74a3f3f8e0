using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PellaLor.Tests.WindowsTools;

namespace PellaLor.Tests.ExchangeTools
{
	/// <summary>
	/// Runs in a process of the Exchange edition's installation (TestEnvironment.RunProbe; its window disposes the
	/// singletons and the task timer of its domain when it closes): starts the system diagnostics through the launcher
	/// (`SFService.exe StartApplication SystemDiagnostics PellaLor.Exchange.dll`), checks the tests given, presses Next as
	/// the user does and, once the result page shows, gives the progress page's report.
	/// </summary>
	public sealed class SystemDiagnosticsProbe : MarshalByRefObject
	{
		private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		/// <summary>
		/// The progress page's items, each its title and then its lines (a tab before each), once the tests given (by
		/// class name) have run, then an empty line and the result page's items (the repairs the tests offer) so; the
		/// installation's registry (MONO_REGISTRY_PATH) is this domain's.
		/// </summary>
		public string[] Run(string registryPath, string[] tests)
		{
			// Mono takes the machine registry's folder once in each domain, at the first key
			string previous = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registryPath);
			Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software");
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", previous);

			using (WindowedTool tool = WindowedTool.StartFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PellaLor.Exchange.dll"), "SystemDiagnostics"))
			{
				if (tool == null)
					throw new InvalidOperationException("the system diagnostics showed no window");
				Form form = tool.Form;
				CheckedListBox list = (CheckedListBox)form.GetType().GetField("_clbPage0_UnitTests", Private).GetValue(form);
				tool.OnForm(() =>
				{
					for (int i = 0; i != list.Items.Count; i++)
						list.SetItemChecked(i, Array.IndexOf(tests, list.Items[i].GetType().Name) != -1);
					return 0;
				});
				tool.Click("_btnNext");

				FieldInfo currentPage = form.GetType().GetField("_currentPage", Private);
				DateTime end = DateTime.Now.AddMinutes(3);
				while (tool.OnForm(() => (int)currentPage.GetValue(form)) != 2 && DateTime.Now < end)
					Thread.Sleep(100);

				return tool.OnForm(() => Report(form.GetType().GetField("_rpnlProgress", Private).GetValue(form))
					.Concat(new[] { "" }).Concat(Report(form.GetType().GetField("_rpnlResults", Private).GetValue(form))).ToArray());
			}
		}

		private static string[] Report(object panel)
		{
			List<string> report = new List<string>();
			int count = (int)panel.GetType().GetProperty("Count").GetValue(panel, null);
			for (int i = 0; i != count; i++)
			{
				object item = panel.GetType().GetMethod("GetItem").Invoke(panel, new object[] { i });
				report.Add((string)item.GetType().GetField("_title", Private).GetValue(item));
				foreach (object line in (IEnumerable)item.GetType().GetField("_text", Private).GetValue(item))
					report.Add("\t" + (string)line.GetType().GetField("Line", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(line));
			}
			return report.ToArray();
		}
	}
}
