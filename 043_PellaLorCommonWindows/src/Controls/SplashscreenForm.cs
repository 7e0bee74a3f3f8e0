using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace PellaLor.Common.Windows.Controls
{
	/// <summary>
	/// The splash screen that the applications show while they start: a borderless window with the product's name (and the
	/// caption of the application's form, when one is given), run on a thread of its own until CloseForm is called or,
	/// when a time is given, until that time has passed.
	/// </summary>
	public sealed class SplashscreenForm : Form
	{
		private static readonly object _lock = new object();
		private static SplashscreenForm _current;

		private SplashscreenForm(int millisecondsToShow, string caption)
		{
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.CenterScreen;
			ShowInTaskbar = false;
			TopMost = true;
			BackColor = Color.White;
			Size = new Size(400, 160);

			Label label = new Label();
			label.Dock = DockStyle.Fill;
			label.TextAlign = ContentAlignment.MiddleCenter;
			label.Font = new Font(FontFamily.GenericSansSerif, 14f, FontStyle.Bold);
			label.Text = WhitelabelConfiguration.ProductName + (String.IsNullOrEmpty(caption) ? String.Empty : Environment.NewLine + caption);
			Controls.Add(label);

			if (millisecondsToShow > 0)
			{
				System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
				timer.Interval = millisecondsToShow;
				timer.Tick += delegate { timer.Stop(); Close(); };
				timer.Start();
			}
		}

		/// <summary>
		/// Shows the splash screen until CloseForm is called.
		/// </summary>
		public static void ShowSplashScreen()
		{
			ShowSplashScreen(0, null);
		}

		/// <summary>
		/// Shows the splash screen for the given time at most.
		/// </summary>
		public static void ShowSplashScreen(int millisecondsToShow)
		{
			ShowSplashScreen(millisecondsToShow, null);
		}

		/// <summary>
		/// Shows the splash screen of the application whose form is given, until CloseForm is called.
		/// </summary>
		public static void ShowSplashScreen(Form applicationForm)
		{
			ShowSplashScreen(0, applicationForm);
		}

		/// <summary>
		/// Shows the splash screen of the application whose form is given, for the given time at most (0: until CloseForm).
		/// </summary>
		public static void ShowSplashScreen(int millisecondsToShow, Form applicationForm)
		{
			lock (_lock)
			{
				if (_current != null && !_current.IsDisposed)
					return;

				string caption = applicationForm == null ? null : applicationForm.Text;
				ManualResetEvent shown = new ManualResetEvent(false);
				Thread thread = new Thread(delegate()
				{
					SplashscreenForm form = new SplashscreenForm(millisecondsToShow, caption);
					form.Shown += delegate { shown.Set(); };
					_current = form;
					Application.Run(form);
				});
				thread.IsBackground = true;
				thread.SetApartmentState(ApartmentState.STA);
				thread.Start();
				shown.WaitOne(5000);
			}
		}

		/// <summary>
		/// Closes the splash screen, if it is shown.
		/// </summary>
		public static void CloseForm()
		{
			lock (_lock)
			{
				SplashscreenForm form = _current;
				_current = null;
				if (form != null && !form.IsDisposed)
				{
					try
					{
						form.BeginInvoke(new MethodInvoker(form.Close));
					}
					catch (InvalidOperationException)
					{
						// closed by its own timer meanwhile
					}
				}
			}
		}
	}
}
