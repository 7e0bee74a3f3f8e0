using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace PellaLor.Tests.EnterprisePrograms
{
	/// <summary>
	/// Runs in a process of the older line's installation (TestEnvironment.RunProbe), in a domain whose entry assembly is one of its programs (so
	/// that the line finds its installation): opens the system diagnostics (065's Form1, privileged, with the switches'
	/// test groups), runs the tests as its Next button does and, once they are done, sends the result as its support mail
	/// form does, which writes the ZIP. It names no type of the line, so that the test's own domain loads none.
	/// </summary>
	public sealed class DiagnosticsProbe : MarshalByRefObject
	{
		private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		/// <summary>
		/// The path of the ZIP the run wrote (null when none came within the time), the run's progress log, the headers of
		/// the result page's rows ("Result: " and the header) and the message the mail form answered the send with, and
		/// whether the form stayed open ("Mail: ").
		/// </summary>
		public string[] RunAndSend(string registryPath, int[] testGroups)
		{
			return WizardProbe.OnStaThread(() => Run(registryPath, testGroups));
		}

		private static string[] Run(string registryPath, int[] testGroups)
		{
			string previous = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registryPath);
			Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software").Close();
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", previous);
			string installation = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'));
			// the mail form builds the ZIP in the folder of TEMP, which Windows always sets: the installation's temp folder here
			string temp = Path.Combine(installation, "temp");
			Directory.CreateDirectory(temp);
			Environment.SetEnvironmentVariable("TEMP", temp);

			Assembly program = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SystemDiagnostics.exe"));
			Type formType = program.GetType("PellaLor.Enterprise.SystemDiagnostics.Form1");
			using (Form form = (Form)Activator.CreateInstance(formType))
			{
				formType.GetProperty("IsPriviliged").SetValue(form, true, null);
				// as its start does with the switches /1 ... /10: the groups given are checked, the others not
				for (int group = 1; group <= 10; group++)
					formType.GetMethod("SetCheckBox").Invoke(form, new object[] { group, Array.IndexOf(testGroups, group) != -1 });
				form.Show();
				Application.DoEvents();
				formType.GetMethod("_btnNext_Click").Invoke(form, new object[] { null, EventArgs.Empty });
				DateTime end = DateTime.Now.AddMinutes(2);
				while (((bool)formType.GetField("_isTestRunning", Private).GetValue(form) || formType.GetField("_wrkTimer", Private).GetValue(form) != null) && DateTime.Now < end)
				{
					Application.DoEvents();
					Thread.Sleep(50);
				}

				Type mailType = program.GetType("PellaLor.Enterprise.SystemDiagnostics.MailForm");
				string zip = Path.Combine(installation, "logs/SystemDiagnosticsResult.zip");
				Form mail = (Form)Activator.CreateInstance(mailType);
				((TextBox)mailType.GetField("_txtFrom", Private).GetValue(mail)).Text = "admin@example.test";
				((TextBox)mailType.GetField("_txtTo", Private).GetValue(mail)).Text = "helpdesk@example.test";
				((TextBox)mailType.GetField("_txtSubject", Private).GetValue(mail)).Text = "Diagnostics";
				((TextBox)mailType.GetField("_txtDescription", Private).GetValue(mail)).Text = "The result of a diagnostics run.";
				mail.Show();
				// the message box the send ends with (no mail server answers) is answered as a user does, by a thread of the
				// probe (Mono's message box keeps its text in its field msgbox_text)
				string answer = null;
				Thread user = new Thread(() =>
				{
					for (DateTime last = DateTime.Now.AddMinutes(1); answer == null && DateTime.Now < last; Thread.Sleep(50))
					{
						Form box = null;
						try
						{
							box = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.GetType().Name.Contains("MessageBox"));
						}
						catch (InvalidOperationException)
						{
							// the forms changed while they were read: read them again
						}
						if (box != null)
						{
							answer = (string)box.GetType().GetField("msgbox_text", Private).GetValue(box);
							box.Invoke(new MethodInvoker(box.Close));
						}
					}
				});
				user.Start();
				mailType.GetMethod("_btnSend_Click", Private).Invoke(mail, new object[] { null, EventArgs.Empty });
				Thread sending = (Thread)mailType.GetField("_wrkThread", Private).GetValue(mail);
				end = DateTime.Now.AddMinutes(1);
				while ((!File.Exists(zip) || sending.IsAlive || user.IsAlive) && DateTime.Now < end)
				{
					Application.DoEvents();
					Thread.Sleep(50);
				}
				Application.DoEvents();
				Type unitTest = program.GetType("PellaLor.Enterprise.SystemDiagnostics.UnitTest");
				object current = unitTest.GetProperty("Current").GetValue(null, null);
				System.Collections.Specialized.StringCollection log = (System.Collections.Specialized.StringCollection)unitTest.GetMethod("GetProgressLog").Invoke(current, null);
				object results = formType.GetField("_pnlResult", Private).GetValue(form);
				int rows = (int)results.GetType().GetProperty("Count").GetValue(results, null);
				string[] lines = new string[log.Count + 1 + rows + 1];
				lines[0] = File.Exists(zip) ? zip : null;
				log.CopyTo(lines, 1);
				for (int row = 0; row != rows; row++)
				{
					object item = results.GetType().GetMethod("GetItem").Invoke(results, new object[] { row });
					lines[log.Count + 1 + row] = "Result: " + item.GetType().GetProperty("Header").GetValue(item, null);
				}
				lines[lines.Length - 1] = "Mail: " + answer + (mail.Visible ? " (the form stays open)" : " (the form closed)");
				mail.Dispose();
				return lines;
			}
		}
	}
}
