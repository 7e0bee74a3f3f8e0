/*
 * Turns the helper's output lines into a linked chain of typed results, kept in the order the
 * lines were read. WUAProcessCommandConstants.GetCommand classifies each line. The payload starts
 * at character index 2, holding either a Base64-encoded serialized update list or a single flag
 * character.
 */
using System;
using System.IO;

using PellaLor.Common;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Enterprise.Platform.MicrosoftUpdate.Process
{
	abstract class WUAProcessCommandResult
	{
		WUAProcessCommandResult _chain;

		protected WUAProcessCommandResult()
		{
			_chain = null;
		}

		internal WUAProcessCommandResult Next()
		{
			return _chain;
		}

		private void Chain(
			WUAProcessCommandResult result
			)
		{
			WUAProcessCommandResult dest = this;
			while (dest._chain != null)
			{
				dest = dest._chain;
			}
			dest._chain = result;
		}

		/// <summary>
		/// Stops at end of stream or at the first line shorter than 3 characters. Lines with
		/// unrecognized commands are skipped. An ErrorOccurred line discards everything and returns
		/// null, and null is also returned when no line produced a result. Decoding errors
		/// propagate to the caller.
		/// </summary>
		internal static WUAProcessCommandResult ParseResult(
			StreamReader output
			)
		{
			WUAProcessCommandResult first = null;
			while (true)
			{
				string line = output.ReadLine();
				if (line == null ||
					line.Length < 3)
				{
					break;
				}
				WUAProcessCommandResult result = null;
				switch (WUAProcessCommandConstants.GetCommand(line))
				{
				case WUAProcessCommandEnum.GetUpdateList:
					result = (new WUAProcessGetUpdateListCommandResult(line));
					break;
				case WUAProcessCommandEnum.IsMicrosoftUpdateSupported:
				case WUAProcessCommandEnum.GetIsMicrosoftUpdateEnabled:
				case WUAProcessCommandEnum.SetIsMicrosoftUpdateEnabled:
					result = (new WUAProcessBinaryCommandResult(line));
					break;
				case WUAProcessCommandEnum.ErrorOccurred:
					return (null);
				}
				if (result != null)
				{
					if (first == null)
					{
						first = result;
					}
					else
					{
						first.Chain(result);
					}
				}
			}
			return (first);
		}
	}

	sealed class WUAProcessGetUpdateListCommandResult : WUAProcessCommandResult
	{
		internal readonly WindowsUpdateEntryList UpdateList;

		internal WUAProcessGetUpdateListCommandResult(
			string line
			)
		{
			// Invalid Base64 throws FormatException; a payload that deserializes to another type
			// leaves UpdateList null.
			byte[] data = Convert.FromBase64String(line.Substring(2));
			UpdateList = ObjectDeserializer.DeserializeObject(data) as WindowsUpdateEntryList;
		}
	}

	sealed class WUAProcessBinaryCommandResult : WUAProcessCommandResult
	{
		internal readonly bool Result;

		internal WUAProcessBinaryCommandResult(
			string line
			)
		{
			// Only '1' means true; ParseResult guarantees at least 3 characters, so index 2
			// exists.
			Result = line[2] == '1';
		}
	}
}
