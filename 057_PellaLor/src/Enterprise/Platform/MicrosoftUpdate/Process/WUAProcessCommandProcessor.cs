/*
 * Runs commands passed as command-line arguments and collects one reply line per handled command.
 * The first argument is the id of a parent process, and the tool exits as soon as that process
 * ends. The list and set commands take the following argument as their operand. Each reply is the
 * command character, a space and a payload.
 */
using System;
using System.Text;
using System.Diagnostics;
using PellaLor.Common.IO.Serialization;
using PellaLor.Enterprise.Platform.MicrosoftUpdate;

namespace PellaLor.Enterprise.Platform.MicrosoftUpdate.Process
{
	static class WUAProcessCommandProcessor
	{
		internal static string ProcessCommands(string[] args)
		{
			var buffer = new StringBuilder(32);
			System.Diagnostics.Process parentProcess = null;
			try
			{
				int length = args.Length;
				if (length != 0)
				{
					int index = 0;
					// args[0] must be a decimal id of a running process; otherwise Convert or
					// GetProcessById throws, and Main then prints only a blank line.
					parentProcess = System.Diagnostics.Process.GetProcessById(Convert.ToInt32(args[index++]));
					parentProcess.EnableRaisingEvents = true;
					parentProcess.Exited += parentProcess_Exited;
					for (; index != length; ++index)
					{
						string line = args[index];
						switch (WUAProcessCommandConstants.GetCommand(line))
						{
							case WUAProcessCommandEnum.GetUpdateList:
								// Advances past the operand so the loop's ++index lands on the
								// next command; a missing operand throws IndexOutOfRangeException.
								line = args[++index];
								buffer.Append(ProcessGetUpdateList(line));
								buffer.Append(Environment.NewLine);
								break;
							case WUAProcessCommandEnum.IsMicrosoftUpdateSupported:
								buffer.Append(ProcessIsMicrosoftUpdateSupported());
								buffer.Append(Environment.NewLine);
								break;
							case WUAProcessCommandEnum.GetIsMicrosoftUpdateEnabled:
								buffer.Append(ProcessGetIsMicrosoftUpdateEnabled());
								buffer.Append(Environment.NewLine);
								break;
							case WUAProcessCommandEnum.SetIsMicrosoftUpdateEnabled:
								line = args[++index];
								buffer.Append(ProcessSetIsMicrosoftUpdateEnabled(line));
								buffer.Append(Environment.NewLine);
								break;
							// ErrorOccurred is accepted here but adds no reply line.
							default:
								break;
						}
					}
				}
			}
			finally
			{
				// Unhooks the exit handler and releases the process handle whether or not a
				// command threw.
				if (parentProcess != null)
				{
					parentProcess.EnableRaisingEvents = false;
					parentProcess.Exited -= parentProcess_Exited;
					parentProcess.Dispose();
				}
			}
			return buffer.ToString();
		}

		private static void parentProcess_Exited(object sender, EventArgs e)
		{
			// Ends this process with exit code 0 the moment the parent exits, even in the middle
			// of a command.
			Environment.Exit(0);
		}

		private static string ProcessGetUpdateList(string operand)
		{
			uint languageID;
			if (uint.TryParse(operand, out languageID))
			{
				var updateList = WUAManager.GetUpdateList(languageID);
				// Base64 keeps the serialized list on one text line, for example "1 " followed by
				// the encoded bytes.
				byte[] buffer = ObjectSerializer.SerializeObjectToBytes(updateList);
				return WUAProcessCommandConstants.GetUpdateListCommand + " "
					+ Convert.ToBase64String(buffer);
			}
			throw new ArgumentException("Invalid languageID");
		}

		private static string ProcessIsMicrosoftUpdateSupported()
		{
			return WUAProcessCommandConstants.IsMicrosoftUpdateSupportedCommand + " "
				+ (WUAManager.IsMicrosoftUpdateSupported ? "1" : "0");
		}

		private static string ProcessGetIsMicrosoftUpdateEnabled()
		{
			return WUAProcessCommandConstants.GetIsMicrosoftUpdateEnabledCommand + " "
				+ (WUAManager.IsMicrosoftUpdateEnabled ? "1" : "0");
		}

		private static string ProcessSetIsMicrosoftUpdateEnabled(string operand)
		{
			// Any operand other than exactly "1" turns the setting off; the reply is "4 1"
			// whenever the setter returns without throwing.
			WUAManager.IsMicrosoftUpdateEnabled = (operand == "1");
			return WUAProcessCommandConstants.SetIsMicrosoftUpdateEnabledCommand + " 1";
		}

	}
}
