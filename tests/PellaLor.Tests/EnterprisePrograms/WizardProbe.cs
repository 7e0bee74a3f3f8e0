using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace PellaLor.Tests.EnterprisePrograms
{
	/// <summary>
	/// Runs in a process of the older line's installation (TestEnvironment.RunProbe): opens the post-installation wizard (019's
	/// PostInstallationForm with all its pages, as PostInstallation.exe does without switches) on a window thread and
	/// presses its Next button, as the user does. It names no type of the line, so that the test's own domain loads none.
	/// </summary>
	public sealed class WizardProbe : MarshalByRefObject
	{
		private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		/// <summary>
		/// The wizard's pages, by class, the first one and then the one shown after each press of Next, and at the end the
		/// answer the registration page shows. The installation's registry (MONO_REGISTRY_PATH) is this domain's; it holds
		/// the company, contact and e-mail that the registration page offers, as the installer leaves them.
		/// </summary>
		public string[] PressNext(string registryPath, int presses)
		{
			return OnStaThread(() => Walk(registryPath, presses));
		}

		/// <summary>
		/// The options (radio buttons) of the page shown after the first press of Next, the proxy page: each one's name and
		/// whether it lies within the page, and the page within the wizard's page panel ("name in" or "name out"), with the
		/// installation's registry.
		/// </summary>
		public string[] ProxyOptions(string registryPath)
		{
			return OnStaThread(() =>
			{
				string previous = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
				Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registryPath);
				Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software").Close();
				Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", previous);
				Type formType = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PostInstallation.exe")).GetType("PellaLor.Enterprise.PostInstallation.PostInstallationForm");
				using (Form form = (Form)Activator.CreateInstance(formType))
				{
					form.Show();
					Application.DoEvents();
					formType.GetMethod("_btnNext_Click", Private).Invoke(form, new object[] { null, EventArgs.Empty });
					Application.DoEvents();
					Control page = (Control)((Array)formType.GetField("_ctrPages", Private).GetValue(form)).GetValue((int)formType.GetField("_currentControl", Private).GetValue(form));
					List<string> options = new List<string>();
					foreach (Control panel in page.Controls)
						foreach (Control option in panel.Controls)
							if (option is RadioButton)
								options.Add(option.Name + (page.ClientRectangle.Contains(page.RectangleToClient(option.RectangleToScreen(option.ClientRectangle))) &&
									page.Parent.ClientRectangle.Contains(page.Bounds) ? " in" : " out"));
					return options.ToArray();
				}
			});
		}

		/// <summary>What run gives, run on a thread of its own in a single-threaded apartment, as windows need.</summary>
		internal static string[] OnStaThread(Func<string[]> run)
		{
			string[] result = null;
			Exception error = null;
			Thread thread = new Thread(() =>
			{
				try
				{
					result = run();
				}
				catch (Exception ex)
				{
					error = ex;
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();
			if (error != null)
				throw new InvalidOperationException(error.ToString());
			return result;
		}

		private static string[] Walk(string registryPath, int presses)
		{
			// Mono takes the machine registry's folder once in each domain, at the first key
			string previous = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registryPath);
			using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\PellaLor\Installation"))
			{
				key.SetValue("Company", "Example Ltd");
				key.SetValue("Contact", "Alice Smith");
				key.SetValue("Email", "alice@example.test");
			}
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", previous);

			Type formType = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PostInstallation.exe")).GetType("PellaLor.Enterprise.PostInstallation.PostInstallationForm");
			using (Form form = (Form)Activator.CreateInstance(formType))
			{
				form.Show();
				Application.DoEvents();
				Array pages = (Array)formType.GetField("_ctrPages", Private).GetValue(form);
				List<string> shown = new List<string>();
				for (int press = 0; ; press++)
				{
					shown.Add(pages.GetValue((int)formType.GetField("_currentControl", Private).GetValue(form)).GetType().Name);
					if (press == presses)
						break;
					formType.GetMethod("_btnNext_Click", Private).Invoke(form, new object[] { null, EventArgs.Empty });
					Application.DoEvents();
				}
				foreach (object page in pages)
					if (page.GetType().Name == "Registration")
						shown.Add((string)page.GetType().GetProperty("Result").GetValue(page, null));
				return shown.ToArray();
			}
		}
	}
}
