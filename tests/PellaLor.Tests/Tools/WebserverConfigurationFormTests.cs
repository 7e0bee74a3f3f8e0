using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace PellaLor.Tests.Tools
{
	/// <summary>
	/// The web server's configuration form of 035 (`SFService.exe StartApplication WebserverConfiguration SFW3C.dll`), on the
	/// X display of the run (Xvfb).
	/// </summary>
	public class WebserverConfigurationFormTests
	{
		private const string WEBSERVER_SECTION = "<?xml version=\"1.0\"?><Root><Webserver><NetworkInterface>127.0.0.1</NetworkInterface>"
			+ "<AdministrationLocation>127.0.0.1</AdministrationLocation><Port>8123</Port><SecurityType>1</SecurityType></Webserver></Root>";

		[DllImport("libX11")]
		private static extern IntPtr XOpenDisplay(string name);
		[DllImport("libX11")]
		private static extern int XCloseDisplay(IntPtr display);
		[DllImport("libX11")]
		private static extern IntPtr XDefaultRootWindow(IntPtr display);
		[DllImport("libX11")]
		private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
		[DllImport("libX11")]
		private static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);
		[DllImport("libX11")]
		private static extern int XFree(IntPtr data);

		/// <summary>Whether a top-level window of the run's X display (DISPLAY) has this name.</summary>
		private static bool HasWindow(string name)
		{
			IntPtr display = XOpenDisplay(null);
			Assert.NotEqual(IntPtr.Zero, display);
			try
			{
				IntPtr root, parent, children;
				int count;
				XQueryTree(display, XDefaultRootWindow(display), out root, out parent, out children, out count);
				bool found = false;
				for (int i = 0; i != count && !found; i++)
				{
					IntPtr windowName;
					if (XFetchName(display, Marshal.ReadIntPtr(children, i * IntPtr.Size), out windowName) != 0 && windowName != IntPtr.Zero)
					{
						found = Marshal.PtrToStringAnsi(windowName) == name;
						XFree(windowName);
					}
				}
				if (children != IntPtr.Zero)
					XFree(children);
				return found;
			}
			finally
			{
				XCloseDisplay(display);
			}
		}

		[Fact]
		public void TheLauncherShowsTheFormUntilItIsClosed()
		{
			using (ToolInstallation installation = new ToolInstallation())
			{
				File.WriteAllText(installation.SharedConfiguration, WEBSERVER_SECTION);
				StringBuilder output = new StringBuilder();
				using (Process form = installation.Start("SFService.exe", "StartApplication WebserverConfiguration SFW3C.dll /-isWindowApp",
					(sender, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); }))
				{
					try
					{
						// the form, captioned with the product's name, is on the display
						bool shown = false;
						for (int attempt = 0; attempt != 100 && !shown && !form.HasExited; attempt++)
						{
							Thread.Sleep(200);
							shown = HasWindow("PellaLor Exchange Module");
						}
						lock (output)
						{
							Assert.True(shown, output.ToString());
							// (Mono's own notes on its process handles aside)
							Assert.Equal("", Regex.Replace(output.ToString(), @"^w32error-unix\.c: .*\r?\n", "", RegexOptions.Multiline));
						}
					}
					finally
					{
						TestEnvironment.Kill(form);
					}
				}
			}
		}
	}
}
