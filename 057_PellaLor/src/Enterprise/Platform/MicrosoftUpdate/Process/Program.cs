/*
 * Writes the processor's reply lines for the command-line arguments to standard output, or only a
 * blank line if processing throws.
 */
using System;
using System.Diagnostics;
using PellaLor.Enterprise.Platform.MicrosoftUpdate;

namespace PellaLor.Enterprise.Platform.MicrosoftUpdate.Process
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			try
			{
				Console.Write(WUAProcessCommandProcessor.ProcessCommands(args));
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex);
				Console.WriteLine();
			}
		}
	}
}
