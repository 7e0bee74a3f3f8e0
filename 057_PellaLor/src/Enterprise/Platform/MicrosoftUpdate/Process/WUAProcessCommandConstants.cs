/*
 * Maps the first character of a command token to a command value; the same characters also begin
 * each reply line the processor writes.
 */
using System;

namespace PellaLor.Enterprise.Platform.MicrosoftUpdate.Process
{
	static class WUAProcessCommandConstants
	{
		internal const char GetUpdateListCommand = '1';
		internal const char IsMicrosoftUpdateSupportedCommand = '2';
		internal const char GetIsMicrosoftUpdateEnabledCommand = '3';
		internal const char SetIsMicrosoftUpdateEnabledCommand = '4';
		internal const char ErrorOccurredCommand = '9';

		internal static WUAProcessCommandEnum GetCommand(string line)
		{
			// Only the first character counts, so "1abc" reads as GetUpdateList; an empty string
			// throws IndexOutOfRangeException rather than the ArgumentException below.
			switch (line[0])
			{
				case GetUpdateListCommand:
					return WUAProcessCommandEnum.GetUpdateList;
				case IsMicrosoftUpdateSupportedCommand:
					return WUAProcessCommandEnum.IsMicrosoftUpdateSupported;
				case GetIsMicrosoftUpdateEnabledCommand:
					return WUAProcessCommandEnum.GetIsMicrosoftUpdateEnabled;
				case SetIsMicrosoftUpdateEnabledCommand:
					return WUAProcessCommandEnum.SetIsMicrosoftUpdateEnabled;
				case ErrorOccurredCommand:
					return WUAProcessCommandEnum.ErrorOccurred;
				default:
					throw new ArgumentException("'" + line[0] + "' is an invalid command");
			}
		}
	}
}
