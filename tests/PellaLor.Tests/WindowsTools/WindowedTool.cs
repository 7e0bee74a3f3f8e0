using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using PellaLor.Common.Service;
using PellaLor.Common.Windows;
using Xunit;

namespace PellaLor.Tests.WindowsTools
{
	/// <summary>
	/// A windowed tool of bin/PellaLor.Common.Windows.dll, started in this process as the launcher starts it
	/// (`SFService.exe StartApplicationEx name PellaLor.Common.Windows.dll /-isWindowApp`: its form runs on an STA thread of
	/// its own), on the X display of the tests (build.sh runs them under xvfb-run).
	/// </summary>
	internal sealed class WindowedTool : IDisposable
	{
		public static readonly string Assembly = Path.Combine(TestEnvironment.BinPath, "PellaLor.Common.Windows.dll");

		public readonly Form Form;

		private WindowedTool(Form form)
		{
			Form = form;
		}

		/// <summary>Starts the tool through the launcher and waits for its form to be shown; null when none is.</summary>
		public static WindowedTool Start(string name, params string[] parameters)
		{
			return StartFrom(Assembly, name, parameters);
		}

		/// <summary>Starts the tool of another assembly of bin/ (an edition's tools) as <see cref="Start"/> does.</summary>
		public static WindowedTool StartFrom(string assembly, string name, params string[] parameters)
		{
			List<Form> before = OpenForms();
			List<string> arguments = new List<string> { "StartApplicationEx", name, assembly, "/-isWindowApp" };
			foreach (string parameter in parameters)
			{
				arguments.Add("/parameters:" + parameter);
			}
			NConsoler.Run(typeof(ServiceManager), arguments.ToArray());

			Form form = WaitFor(f => !before.Contains(f) && f.Visible, TimeSpan.FromSeconds(20));
			return form == null ? null : new WindowedTool(form);
		}

		/// <summary>The forms that are open now, in all threads.</summary>
		public static List<Form> OpenForms()
		{
			while (true)
			{
				List<Form> forms = new List<Form>();
				try
				{
					foreach (Form form in Application.OpenForms)
					{
						forms.Add(form);
					}
					return forms;
				}
				catch (InvalidOperationException)
				{
					// the collection changed while it was read: read it again (a part of it would leave out forms)
				}
			}
		}

		/// <summary>Waits for an open form that matches.</summary>
		public static Form WaitFor(Func<Form, bool> match, TimeSpan timeout)
		{
			DateTime end = DateTime.UtcNow + timeout;
			do
			{
				foreach (Form form in OpenForms())
				{
					if (match(form))
					{
						return form;
					}
				}
				Thread.Sleep(50);
			} while (DateTime.UtcNow < end);
			return null;
		}

		/// <summary>Runs the function on the form's thread.</summary>
		public T OnForm<T>(Func<T> function)
		{
			if (!Form.InvokeRequired)
			{
				return function();
			}
			IAsyncResult call = Form.BeginInvoke(function);
			Assert.True(call.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(60)), "the form's thread does not answer");
			return (T)Form.EndInvoke(call);
		}

		/// <summary>The control of the name on the form.</summary>
		public T Control<T>(string name) where T : Control
		{
			return OnForm(() => (T)Form.Controls.Find(name, true)[0]);
		}

		/// <summary>Presses the button of the name; its handler runs on the form's thread while this returns.</summary>
		public void Click(string buttonName)
		{
			Button button = Control<Button>(buttonName);
			Form.BeginInvoke(new MethodInvoker(button.PerformClick));
		}

		/// <summary>Waits for a message box of the tool, closes it and gives its message (Mono's message box keeps it in
		/// its field msgbox_text); null when none was shown.</summary>
		public string CloseMessageBox(TimeSpan timeout)
		{
			Form box = WaitFor(f => f != Form && f.GetType().Name.IndexOf("MessageBox", StringComparison.Ordinal) >= 0, timeout);
			if (box == null)
			{
				return null;
			}
			System.Reflection.FieldInfo text = box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
			string message = text == null ? string.Empty : (string)text.GetValue(box);
			box.Invoke(new MethodInvoker(box.Close));
			return message;
		}

		/// <summary>Ends the tool: its form is disposed (not closed, which some tools answer by ending the process). A form
		/// whose thread has ended already (as the splash screen of a tool whose main window the test closed) stays as it
		/// is: Mono's Invoke would wait for that thread for ever.</summary>
		public void Dispose()
		{
			if (!Form.IsDisposed)
			{
				try
				{
					IAsyncResult disposal = Form.BeginInvoke(new MethodInvoker(Form.Dispose));
					disposal.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(10));
				}
				catch (ObjectDisposedException)
				{
				}
				catch (InvalidOperationException)
				{
				}
			}
		}
	}
}
