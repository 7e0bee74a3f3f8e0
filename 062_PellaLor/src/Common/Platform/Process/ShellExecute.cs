namespace PellaLor.Common.Platform.Process
{
  using System.Diagnostics;
  using System.Runtime.InteropServices;

  /// <summary>
  /// Runs a program (or a script through the shell's file association) with its arguments, and
  /// optionally waits for it to end to read its exit code.
  /// </summary>
  [ComVisible(false)]
  public sealed class ShellExecute
  {
    private readonly string _fileName;
    private readonly string _arguments;
    private readonly bool _waitForExit;

    /// <summary>
    /// Initializes a new instance of the <see cref="ShellExecute"/> class.
    /// </summary>
    /// <param name="fileName">The program or script (quoted when its path has spaces).</param>
    /// <param name="arguments">The command line arguments.</param>
    /// <param name="waitForExit">Whether Launch waits for the program to end.</param>
    public ShellExecute(string fileName, string arguments, bool waitForExit)
    {
      _fileName = fileName;
      _arguments = arguments;
      _waitForExit = waitForExit;
    }

    /// <summary>
    /// The exit code of the program, known once Launch waited for it; -1 before.
    /// </summary>
    public int ExitCode { get; private set; } = -1;

    /// <summary>
    /// Starts the program through the shell, hidden, and waits for it when asked to.
    /// </summary>
    public void Launch()
    {
      ProcessStartInfo startInfo = new ProcessStartInfo(_fileName.Trim('"'), _arguments);
      startInfo.UseShellExecute = true;
      startInfo.WindowStyle = ProcessWindowStyle.Hidden;
      using (Process process = Process.Start(startInfo))
      {
        if (_waitForExit && process != null)
        {
          process.WaitForExit();
          ExitCode = process.ExitCode;
        }
      }
    }
  }
}
