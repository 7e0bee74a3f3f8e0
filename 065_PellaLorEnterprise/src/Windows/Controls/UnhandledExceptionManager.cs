using System;
using System.Threading;
using System.Windows.Forms;

namespace PellaLor.Enterprise.Windows.Controls
{
	/// <summary>
	/// The last word on an exception that nothing caught in the line's programs: it is shown to the user (a window
	/// program) or written to the error output (a console program), and the program ends.
	/// </summary>
	public sealed class UnhandledExceptionManager
	{
		private static bool _consoleApp;

		private UnhandledExceptionManager()
		{
		}

		/// <summary>Hands the program's unhandled exceptions, of its threads and of its windows, to this manager.</summary>
		public static void AddHandler(bool consoleApp)
		{
			_consoleApp = consoleApp;
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
			if (!consoleApp)
			{
				Application.ThreadException += new ThreadExceptionEventHandler(OnThreadException);
			}
		}

		private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Report(e.ExceptionObject as Exception);
		}

		private static void OnThreadException(object sender, ThreadExceptionEventArgs e)
		{
			Report(e.Exception);
			System.Environment.Exit(1);
		}

		private static void Report(Exception ex)
		{
			string text = ex == null ? "Unknown error" : ex.Message + System.Environment.NewLine + System.Environment.NewLine + ex.StackTrace;
			if (_consoleApp)
			{
				Console.Error.WriteLine(text);
			}
			else
			{
				MessageBox.Show(text, "Unhandled error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
		}
	}
}
