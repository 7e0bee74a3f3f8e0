using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Windows
{
  /// <summary>
  /// Static class used for controlling display of console messages.
  /// </summary>
  [ComVisible(false)]
  public static class ConsoleManager
  {
    /// <summary>
    /// Writes the specified message as line in the console.
    /// </summary>
    /// <param name="message">The message.</param>
    public static void WriteLine(string message)
    {
      Console.WriteLine(message);
    }

    /// <summary>
    /// Writes the specified message as line in the console with the specified color.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="color">The color.</param>
    public static void WriteLine(string message, ConsoleColor color)
    {
      // The previous color is restored afterwards, but if WriteLine throws, the new color stays in
      // effect.
      ConsoleColor previous = Console.ForegroundColor;
      Console.ForegroundColor = color;
      Console.WriteLine(message);
      // Setting and restoring the color is not synchronized, so concurrent callers can leave the
      // console in the wrong color.
      Console.ForegroundColor = previous;
    }

    /// <summary>
    /// Writes the specified message as line in the console with green color (indicated success message).
    /// </summary>
    /// <param name="message">The message.</param>
    public static void WriteSuccessLine(string message)
    {
      WriteLine(message, ConsoleColor.Green);
    }

    /// <summary>
    /// Writes the specified message as line in the console with yellow color (indicates a warning).
    /// </summary>
    /// <param name="message">The message.</param>
    public static void WriteWarningLine(string message)
    {
      WriteLine(message, ConsoleColor.Yellow);
    }

    /// <summary>
    /// Writes the specified message as line in the console with red color (indicates an error).
    /// </summary>
    /// <param name="message">The message.</param>
    public static void WriteErrorLine(string message)
    {
      WriteLine(message, ConsoleColor.Red);
    }
  }
}
